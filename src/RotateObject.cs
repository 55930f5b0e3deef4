/*
 * Spins the object every frame, from Update or from LateUpdate as useLateUpdate selects. With
 * useRotateFunction it turns by rotation times rotationSpeed degrees per second in local or world
 * space. Otherwise it adds rotationSpeed degrees per second to the local Z angle and ignores
 * rotation.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour
{
	public bool useLateUpdate = false;
	public Vector3 rotation;
	public float rotationSpeed = 1.0f;
	public bool useLocalSpace = false;
	public bool useRotateFunction = false;

	// Update is called once per frame
	void Update()
	{
		if (!useLateUpdate)
		{
			if(useRotateFunction)
			{
				Space rotationSpace = useLocalSpace ? Space.Self : Space.World;
				transform.Rotate(rotation*rotationSpeed*Time.deltaTime, rotationSpace);
			}
			else
			{
				transform.localEulerAngles += Vector3.forward * Time.deltaTime * rotationSpeed;
			}
			
		}
	}

	void LateUpdate()
	{
		if (useLateUpdate)
		{
			if(useRotateFunction)
			{
				Space rotationSpace = useLocalSpace ? Space.Self : Space.World;
				transform.Rotate(rotation*rotationSpeed*Time.deltaTime, rotationSpace);
			}
			else
			{
				transform.localEulerAngles += Vector3.forward * Time.deltaTime * rotationSpeed;
			}	
		}
	}
}
