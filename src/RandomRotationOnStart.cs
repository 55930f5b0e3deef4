/*
 * Sets a random local rotation once, each angle drawn between its range's x and y.
 */
using UnityEngine;

public class RandomRotationOnStart : MonoBehaviour
{
	public Vector2 xRange;
	public Vector2 yRange;
	public Vector2 zRange;

	void Start()
	{
		transform.localEulerAngles = new Vector3(Random.Range(xRange.x, xRange.y), Random.Range(yRange.x, yRange.y), Random.Range(zRange.x, zRange.y));
	}
}
