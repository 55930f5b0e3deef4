/*
 * Loops this rect's scale toward scaleSize and back, using scaleLoop. Start builds the sequence
 * through Initialize and plays it unless scriptEnabled is set, in which case another script must
 * call Play. Play starts either at once or after initializationDelay. playing mirrors whether the
 * loop was started, and Reset rewinds the loop and clears that flag.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class UIScaler : MonoBehaviour
{
	public Vector3 scaleSize = Vector3.one;
	public float scaleTime = 1f, scaleDelay = 1f;
	public float initializationDelay;
	public Ease scaleEase = Ease.Linear;
	public LoopType scaleLoop = LoopType.Yoyo;
	public bool timeScaleIndependant = true, scriptEnabled;
	public bool playing { get; set; }
	
	private Sequence scaleSequence;
	private Tweener scaleTween;
	private RectTransform scaleRect;
	
	private void Awake()
	{
		scaleRect = GetComponent<RectTransform>();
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

	private IEnumerator DelayPlay()
	{
		// WaitForSeconds counts scaled time, while the tween itself can run on unscaled time when
		// timeScaleIndependant is set.
		yield return new WaitForSeconds(initializationDelay);
		scaleSequence.Play();
		playing = true;
	}

	public void Initialize()
	{
		scaleSequence = DOTween.Sequence();
		
		scaleTween = scaleRect.DOScale(scaleSize, scaleTime).SetEase(scaleEase).SetUpdate(timeScaleIndependant);
		scaleSequence.Join(scaleTween);
		scaleSequence.SetLoops(-1, scaleLoop);
		scaleSequence.SetUpdate(timeScaleIndependant);
		// Waits scaleDelay before the scaling starts.
		scaleSequence.SetDelay(scaleDelay);
		
		// Rebuilding while playing is true leaves the new sequence running.
		if(!playing)
		{
			scaleSequence.Pause();
		}
	}
	
	public void Reset()
	{
		scaleSequence.Goto(0);
		playing = false;
	}
	
	public void Play()
	{
		if(initializationDelay == 0f)
		{
			scaleSequence.Play();
			playing = true;
		}
		else
		{
			StartCoroutine(DelayPlay());
		}		
	}
}
