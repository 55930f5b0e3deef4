using UnityEngine;

public class LookAtTransform : MonoBehaviour
{
	public Transform targetTransform;
	// Update is called once per frame
	void Update()
	{
		// Throws if targetTransform is not assigned.
		transform.LookAt(targetTransform);
	}
}
