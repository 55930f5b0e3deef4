/*
 * Slides this rect back and forth on its anchored x axis by bounceHeight, in a looping sequence.
 * Start builds the sequence through Initialize and plays it unless scriptEnabled is set, leaving
 * Play to another script. Play starts the loop at once or after initializationDelay, and Reset
 * rewinds it. OnDestroy rewinds and kills the sequence.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public float bounceHeight = 20;
	public float bounceDelay, bounceTime = 1f;
	public float initializationDelay;
	public Ease bounceEase = Ease.Linear;
	public LoopType bounceLoop = LoopType.Yoyo;
	public bool timeScaleIndependant = true, scriptEnabled;
	public bool playing { get; set; }
	
	private Sequence bounceSequence;
	private Tweener bounceTween;
	private RectTransform bounceRect;
	
	private void Awake()
	{
		bounceRect = GetComponent<RectTransform>();
	}

	private void Start()
	{
		Initialize();

		if(scriptEnabled)
		{
			return;
		}
			
		Play();
	}

	private void OnDestroy()
	{
		if(bounceSequence != null)
		{
			// Rewinding first puts the rect back at its starting position before the sequence is
			// killed. Nulling the field stops a second cleanup.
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
		
		// The relative target moves the rect by bounceHeight along x; with 20, it travels 20 units
		// right over bounceTime and, with Yoyo, back again.
		bounceTween = bounceRect.DOAnchorPos(new Vector2(bounceHeight, 0), bounceTime).SetEase(bounceEase).SetRelative().SetUpdate(timeScaleIndependant);
		bounceSequence.Join(bounceTween);
		bounceSequence.SetLoops(-1, bounceLoop);
		bounceSequence.SetUpdate(timeScaleIndependant);
		bounceSequence.SetDelay(bounceDelay);
		
		// Left paused until Play or DelayPlay starts it.
		if(!playing)
		{
			bounceSequence.Pause();
		}
	}
	
	public void Reset()
	{
		// Rewinds to the rect's starting offset.
		bounceSequence.Goto(0);
		playing = false;
	}
	
	public void Play()
	{
		// Exactly zero plays in the same frame; any other value waits in a coroutine first.
		if(initializationDelay == 0f)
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
