/*
 * Moves a top-down test camera along z when the user drags with the mouse or a touch, and scrolls
 * it automatically while the mouse is held outside the camera's view. A drag turns the pointer
 * into a point on a horizontal ground plane and shifts the camera by the z distance from where the
 * drag began. Otherwise the camera eases toward a hidden chase target, which auto-scroll pushes
 * along -z. The camera and the target are each clamped to the x and z bounds.
 */
using System;
using UnityEngine;

public class GraphicsTestCamera : MonoBehaviour
{
	public Camera theCamera                        = null;
	public Transform cameraTransform               = null;
	public float dragSpeed                         = 2f;
	public float scrollSpeed                       = 15f;
	public float lerpSpeed                         = 4f;
	public float cameraSpeedUpDuration             = 0.5f;
	public float cameraEaseMagnitude               = 0.5f;
	private Vector3 dragOriginScreen               = new Vector3();
	private Vector3 dragOriginWorld                = new Vector3();
	public float boundsXMin                        = 0f;
	public float boundsXMax                        = 1000f;
	public float boundsZMin                        = 0f;
	public float boundsZMax                        = 1000f;
	private float timeCameraStart                  = 0f;
	private float easeFactor                       = 0f;
	private Transform chaseObject                  = null;
	public Plane groundPlane                       = new Plane();
	public float groundPlaneHeight                 = 0f;

	private void Awake()
	{
		//Lerp toward object
		chaseObject                                 = new GameObject().transform;
		// The chase target is a new root object starting at the camera's position, so the camera
		// begins at rest.
		chaseObject.name                            = "Chase Target";
		chaseObject.transform.position              = transform.position;

		//Ground plane for dragging
		groundPlane.SetNormalAndPosition(Vector3.up, new Vector3(0f, groundPlaneHeight, 0f));
	}

	private void Update()
	{
		// A mouse press inside the camera rect, or a touch that has just begun, starts a drag.
		if ((Input.GetMouseButtonDown(0) && theCamera.pixelRect.Contains(Input.mousePosition)) ||
			(Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
		{
			//Drag start
			Ray origin;
			if (Input.GetMouseButtonDown(0)) origin    = theCamera.ScreenPointToRay(Input.mousePosition);
			else origin                                = theCamera.ScreenPointToRay(Input.GetTouch(0).position);
			
			float enter                                = 0f;
			// If the ray misses the plane, the previous drag origin is kept.
			if (groundPlane.Raycast(origin, out enter)) dragOriginWorld = origin.GetPoint(enter);
		}
		else if ((Input.GetMouseButton(0) && theCamera.pixelRect.Contains(Input.mousePosition)) ||
			(Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved))
		{
			//Drag
			Ray origin;
			float enter                                = 0f;
			Vector3 dragPoint                          = dragOriginWorld;
			if (Input.GetMouseButton(0)) origin        = theCamera.ScreenPointToRay(Input.mousePosition);
			else origin                                = theCamera.ScreenPointToRay(Input.GetTouch(0).position);
			
			if (groundPlane.Raycast(origin, out enter))
			{
				dragPoint                        = origin.GetPoint(enter);

				// Only z follows the drag, inverted: moving the ground point 3 units toward +z
				// moves the camera 3 units toward -z, and x never changes.
				Vector3 deltaPosition            = new Vector3(0f, 0f, -(dragPoint.z - dragOriginWorld.z));

				// Movements of 0.25 units or less are ignored.
				if (Mathf.Abs(deltaPosition.z) > 0.25f)
				{
					transform.Translate(deltaPosition, Space.World);
					transform.position = new Vector3(
						Mathf.Clamp(transform.position.x, boundsXMin, boundsXMax),
						transform.position.y,
						Mathf.Clamp(transform.position.z, boundsZMin, boundsZMax));

					// The chase target is snapped to the camera so auto-tracking doesn't pull it
					// back once the drag ends.
					chaseObject.position = transform.position;
				}
			}
		}
		else
		{
			//Auto-track
			if (Input.GetMouseButton(0))
			{
				// Reaching here with the button held means the pointer is outside the camera rect,
				// which scrolls the target along -z.
				if (Time.time - timeCameraStart < cameraSpeedUpDuration)
				{
					// During the speed-up the factor rises linearly from half to all of
					// cameraEaseMagnitude: with a magnitude of 0.5 and a 0.5 s duration, 0.25 s in
					// gives (0.5 / 2 + 0.5) * 0.5 = 0.375 of scrollSpeed.
					easeFactor = (((Time.time - timeCameraStart) / cameraSpeedUpDuration) / 2f + 0.5f) * cameraEaseMagnitude;
					chaseObject.Translate(0f, 0f, Time.deltaTime * easeFactor * -scrollSpeed, Space.World);
				}
				else
				{
					// After the speed-up the target moves at the full scrollSpeed.
					chaseObject.Translate(0f, 0f, Time.deltaTime * -scrollSpeed, Space.World);
				}
			}

			// Moves the camera lerpSpeed * deltaTime of the remaining distance each frame, about
			// 6.4% at a speed of 4 and 60 fps.
			transform.position = Vector3.Lerp(transform.position, chaseObject.position, lerpSpeed * Time.deltaTime);
			// The target has no parent, so its local position is its world position, and the clamp
			// keeps it inside the bounds.
			chaseObject.localPosition = new Vector3(Mathf.Clamp(chaseObject.localPosition.x, boundsXMin, boundsXMax), chaseObject.localPosition.y, Mathf.Clamp(chaseObject.localPosition.z, boundsZMin, boundsZMax));
		}
	}
}
