/*
 * Plays a scroll by driving the material's _Offset float from 0 to 1 over scrollTime, showing the
 * mesh only while it runs. Start checks that a mesh and an _Offset property exist, and if not,
 * scrolling never starts. Play starts now or after startDelay, Update advances and ends the
 * scroll, and Stop hides it at once.
 */
using UnityEngine;
using System.Collections;

public class ScrollTexture : MonoBehaviour
{
	public bool playOnStart = false;
	public float scrollTime = 0.5f;
	public bool loop = false;
	public float startDelay = 0;
	public AnimationCurve scrollCurve = AnimationCurve.Linear(0, 0, 1, 1);

	public MeshRenderer mesh;

	private bool meshValid;
	private bool scrolling;
	private float scrollProgress = 0;
	private Material mat;

	private void Start()
	{
		meshValid = true;
		if (mesh == null)
		{
			meshValid = false;
		}
		else
		{
			mesh.sortingLayerName = "Effects";
			mat = mesh.material;
			if (mat == null || !mat.HasProperty("_Offset"))
			{
				meshValid = false;
			}
			else
			{
				mat.SetFloat("_Offset", 0);               
			}
			mesh.enabled = false;
		}

		if (playOnStart)
		{
			Play();
		}
	}

	void Update()
	{
		if (meshValid && scrolling)
		{
			scrollProgress += Time.deltaTime;
			// After 0.25 s of a 0.5 s scroll the offset is 0.5; the clamp makes the last frame
			// land exactly on 1.
			float t = Mathf.Clamp01(scrollProgress / scrollTime);
			mat.SetFloat("_Offset", t);
			if (t >= 1)
			{
				scrolling = false;
				mat.SetFloat("_Offset", 0);
				mesh.enabled = false;
				if (loop)
				{
					// Looping restarts through Play, so startDelay is waited again between loops.
					Play();
				}
			}
		}
	}

	public void Play()
	{
		if (startDelay > 0)
		{
			StartCoroutine(StartAfterDelay());
		}
		else
		{
			StartScroll();
		}
	}
	private IEnumerator StartAfterDelay()
	{
		yield return new WaitForSeconds(startDelay);
		StartScroll();
	}
    private void StartScroll()
    {
        if (!meshValid) return;
        mesh.enabled = true;
        scrolling = true;
        scrollProgress = 0;
    }

	public void Stop()
	{
		if (!meshValid) return;
		
		mesh.enabled = false;
		scrolling = false;
	}
}
