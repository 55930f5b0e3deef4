/*
 * Spins the rect about z by rotationSpeed degrees per scaled second, so at 90 it makes a quarter
 * turn each second.
 */
using UnityEngine;

public class UIRotator : MonoBehaviour
{
	public float rotationSpeed;

	private RectTransform rectTransform;

	private void Awake()
	{
		rectTransform = this.GetComponent<RectTransform>();
	}

	private void Update()
	{
		rectTransform.localEulerAngles += Vector3.forward * Time.deltaTime * rotationSpeed;
	}
}
