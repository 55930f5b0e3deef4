/*
 * Collapses a two-point world-space line toward this object: StartCollapse stores the far end and
 * starts a coroutine that, each frame, pulls that end from endPoint to the object's position along
 * collapseCurve, then hides the line.
 */
using UnityEngine;
using System.Collections;

public class CollapsingTrail : MonoBehaviour {
	public float collapseDuration = 0.5f;
	public AnimationCurve collapseCurve = AnimationCurve.Linear(0, 0, 1, 1);

	public bool active { get; set; }

	public Vector3 endPoint { get; set; }

	private LineRenderer lineRenderer;
	private float collapseProgress = 0;
	
	public void StartCollapse(Vector3 end)
	{
		endPoint = end;
		lineRenderer = GetComponent<LineRenderer>();
		lineRenderer.sortingLayerName = "Effects";
		StartCoroutine(CollapseTrail());
	}

	IEnumerator CollapseTrail()
	{
		collapseProgress = 0;
		lineRenderer.useWorldSpace = true;
		lineRenderer.positionCount = 2;
		while (collapseProgress <= collapseDuration)
		{
			collapseProgress += Time.deltaTime;
			float t = collapseProgress / collapseDuration;
			// With the default linear curve and 0.5 s duration, after 0.25 s the far end sits
			// halfway between endPoint and the object.
			Vector3 endPosition = Vector3.Lerp(endPoint, transform.position, collapseCurve.Evaluate(t));
			lineRenderer.SetPosition(0, transform.position);
			lineRenderer.SetPosition(1, endPosition);
			yield return null;
		}
		lineRenderer.enabled = false;
	}
}
