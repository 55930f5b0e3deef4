/*
 * Moves the object back and forth along bounceDirection with a DOTween sequence that loops
 * forever. Start builds the sequence through Initialize, which leaves it paused. Start then plays
 * it unless scriptEnabled is set, in which case another caller must call Play. Play starts at once
 * or after initializationDelay, and Reset and OnDestroy rewind to the start pose.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class BouncingObject : MonoBehaviour
{
	public float bounceHeight = 20.0f;
	public float bounceTime = 1.0f;
	public Vector3 bounceDirection;
	public Ease bounceEase = Ease.Linear;
	public LoopType bounceLoop = LoopType.Yoyo;
	public float bounceDelay = 0;
	public bool timeScaleIndependant = true;
	public float initializationDelay = 0;

	public bool scriptEnabled = false;
	public bool playing { get; set; }

	private Sequence bounceSequence = null;
	private Tweener bounceTween = null;

	// Use this for initialization
	void Start()
	{
		Initialize();
		if (scriptEnabled)
			return;
		
		Play();
	}

	void OnDestroy()
	{
		if (null != bounceSequence)
		{
			bounceSequence.Goto(0);
			bounceSequence.Kill();
			bounceSequence = null;
		}
	}

	private IEnumerator DelayPlay()
	{
		yield return new WaitForSeconds(initializationDelay);
		bounceSequence.Play();
		playing = true;
	}

	public void Initialize()
	{

		bounceSequence = DOTween.Sequence();
		// SetRelative makes the move an offset from the current local position: direction (0,1,0)
		// and height 20 move it 20 units up over bounceTime, and the Yoyo loop brings it back.
		bounceTween = transform.DOLocalMove(bounceDirection*bounceHeight, bounceTime).SetRelative(true).SetEase(bounceEase)
			.SetUpdate(timeScaleIndependant);
		bounceSequence.Join(bounceTween);
		bounceSequence.SetLoops(-1, bounceLoop);
		bounceSequence.SetUpdate(timeScaleIndependant);
		bounceSequence.SetDelay(bounceDelay);
		if (!playing)
		{
			bounceSequence.Pause();
		}
	}

	public void Reset()
	{
		bounceSequence.Goto(0);
		playing = false;
	}

	public void Play()
	{
		if (initializationDelay == 0)
		{
			bounceSequence.Play();
			playing = true;
		}
		else
		{
			StartCoroutine(DelayPlay());
		}
	}
}
