/*
 * Plays a looping on-screen hand hint that demonstrates a tap or a vertical swipe. Initialize
 * resets the pointer, fades the group in and grows the hand, and then builds a paused looping
 * sequence. When the fade finishes, the glow flash plays; when the grow finishes, the loop starts.
 * Tween callbacks ShowHandDown and ShowHandUp swap the two hand images and show or hide the ring
 * or arrow for currentAction. Every tween here uses SetUpdate(true), so it runs on unscaled time
 * and keeps moving while Time.timeScale is 0.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIPointer : MonoBehaviour
{
	public enum UIPointerAction { Tap, SwipeUp, SwipeDown }

	public CanvasGroup mainGroup;
	public RectTransform pointerRoot;
	public RectTransform handDownRect, handUpRect;
	public Image handUpFlash;
	public Image touchRing;
	public Image swipeUpArrow, swipeDownArrow;
	public Ease ringScaleEase = Ease.Linear;
	/// <summary>
	/// Anchored positions the hand travels between in each loop: raised at handUpPos, pressing at
	/// handDownPos.
	/// </summary>
	public Vector2 handUpPos, handDownPos;
	public float handDownRot;
	public float handTouchDuration;
	public float swipeDistance;
	public float swipeDuration;
	public float fadeInDuration;
	public bool playing { get; set; }
	
	private Sequence mainSequence;
	private UIPointerAction currentAction;
	/// <summary>
	/// Resting position captured in Awake and restored by Reset; it can differ from handUpPos.
	/// </summary>
	private Vector2 handStartPos;
	private RectTransform touchRingRect;
	/// <summary>
	/// Starting colour for the arrows, so each fade-in goes from alpha 0 to 0.7.
	/// </summary>
	private Color transparentWhite = new Color(1, 1, 1, 0);

	private void Awake()
	{
		handStartPos = handUpRect.anchoredPosition;
		touchRingRect = touchRing.GetComponent<RectTransform>();
	}

	public void Initialize(UIPointerAction action)
	{
		currentAction = action;

		Reset();

		// The hand starts at quarter size and grows to full size with OutBack overshoot over
		// fadeInDuration. The group fades in over 60% of that time, so with fadeInDuration 0.5 the
		// fade takes 0.3 s and the grow takes 0.5 s.
		handUpRect.localScale = Vector3.one * 0.25f;
		handUpRect.anchoredPosition = handUpPos;
		handUpFlash.color = new Color(handUpFlash.color.r, handUpFlash.color.g, handUpFlash.color.b, 0f);
		
		mainGroup.DOFade(1, fadeInDuration * 0.6f).SetUpdate(true).OnComplete(PlayGlowFlash).Play();
		handUpRect.DOScale(1, fadeInDuration).SetUpdate(true).SetEase(Ease.OutBack).OnComplete(PlayMainSequence).Play();
		
		mainSequence = DOTween.Sequence();
		mainSequence.SetUpdate(true);
		// -1 repeats the loop indefinitely.
		mainSequence.SetLoops(-1);
		
		// When the move down completes, it swaps in the pressing-hand image. The rotation below is
		// fixed at 10 degrees about z.
		var moveDown = handUpRect.DOAnchorPos(handDownPos, handTouchDuration).OnComplete(ShowHandDown);
		var rotateDown = handUpRect.DORotate(new Vector3(0, 0, 10), handTouchDuration);
		var moveUp = handUpRect.DOAnchorPos(handUpPos, handTouchDuration);
		var rotateUp = handUpRect.DORotate(Vector3.zero, handTouchDuration);
		// Each loop opens with a pause of handTouchDuration. A swipe loop lasts
		// 3·handTouchDuration + 2·swipeDuration; for example, 0.4 and 0.6 give 2.4 s.
		mainSequence.AppendInterval(handTouchDuration);

		if (action == UIPointerAction.SwipeUp)
		{
			// SetRelative lifts pointerRoot by swipeDistance from where it stands, while the
			// return tween goes back to an absolute y of 0. The swipe therefore repeats cleanly
			// only when pointerRoot rests at y 0. Finishing the lift raises the hand and fades the
			// arrow.
			var moveUpTween = pointerRoot.DOAnchorPosY(swipeDistance, swipeDuration).SetEase(Ease.InOutSine).SetRelative().OnComplete(ShowHandUp);
			var moveDownTween = pointerRoot.DOAnchorPosY(0, swipeDuration).SetEase(Ease.InOutSine);
			
			mainSequence.Append(moveDown);
			mainSequence.Join(rotateDown);

			mainSequence.Append(moveUpTween);
				
			mainSequence.Append(moveUp);
			mainSequence.Join(rotateUp);
				
			mainSequence.Append(moveDownTween);
		}
		else if (action == UIPointerAction.SwipeDown)
		{
			// Mirror of the upward swipe: the first tween lowers pointerRoot by swipeDistance, and
			// the second brings it back to y 0.
			var moveUpTween = pointerRoot.DOAnchorPosY(-swipeDistance, swipeDuration).SetEase(Ease.InOutSine).SetRelative().OnComplete(ShowHandUp);
			var moveDownTween = pointerRoot.DOAnchorPosY(0, swipeDuration).SetEase(Ease.InOutSine);
			
			mainSequence.Append(moveDown);
			mainSequence.Join(rotateDown);

			mainSequence.Append(moveUpTween);
				
			mainSequence.Append(moveUp);
			mainSequence.Join(rotateUp);
				
			mainSequence.Append(moveDownTween);
		}
		else
		{
			// The ring grows to 2.5× and fades to alpha 0 over 0.5 s. ShowHandUp then restores
			// scale 1 and white, so every loop starts from the same ring.
			var scaleRing = touchRingRect.DOScale(2.5f, 0.5f).SetEase(ringScaleEase).OnComplete(ShowHandUp);
			var fadeRing = touchRing.DOFade(0, 0.5f);

			mainSequence.Append(moveDown);
			mainSequence.Join(rotateDown);

			mainSequence.Append(scaleRing);
			mainSequence.Join(fadeRing);
			
			mainSequence.Append(moveUp);
			mainSequence.Join(rotateUp);
		}

		// Held until PlayMainSequence is called by the intro grow's completion.
		mainSequence.Pause();
	}

	private void ShowHandUp()
	{
		handUpRect.gameObject.SetActive(true);
		handDownRect.gameObject.SetActive(false);

		// Undoes what ShowHandDown turned on for the same action.
		switch(currentAction)
		{
			case UIPointerAction.Tap: 
				touchRing.gameObject.SetActive(false);
				touchRingRect.localScale = Vector3.one; 
				touchRing.color = Color.white; 
				break;
			case UIPointerAction.SwipeUp: 
				// The arrow fades out over 0.3 s and is deactivated only after the fade ends.
				swipeUpArrow.DOFade(0, 0.3f).SetUpdate(true).OnComplete(() => swipeUpArrow.gameObject.SetActive(false)).Play(); 
				break;
			case UIPointerAction.SwipeDown: 
				swipeDownArrow.DOFade(0, 0.3f).SetUpdate(true).OnComplete(() => swipeDownArrow.gameObject.SetActive(false)).Play(); 
				break;
		}
	}

	private void ShowHandDown()
	{
		handUpRect.gameObject.SetActive(false);
		handDownRect.gameObject.SetActive(true);

		switch(currentAction)
		{
			case UIPointerAction.Tap:
				touchRing.gameObject.SetActive(true);
				break;
			case UIPointerAction.SwipeUp: 
			swipeUpArrow.gameObject.SetActive(true);
			// The alpha is reset to 0 before each fade to 0.7, so the arrow fades in from
			// invisible on every loop.
			swipeUpArrow.color = transparentWhite;
			swipeUpArrow.DOFade(0.7f, 0.3f).SetUpdate(true).Play(); 
				break;
			case UIPointerAction.SwipeDown: 
			swipeDownArrow.gameObject.SetActive(true); 
			swipeDownArrow.color = transparentWhite;
			swipeDownArrow.DOFade(0.7f, 0.3f).SetUpdate(true).Play();
			break;

		}
	}

	/// <summary>
	/// Hides the group, restores the raised hand at its Awake position and rewinds the loop to its
	/// start.
	/// </summary>
	public void Reset()
	{
		mainGroup.alpha = 0;
		ShowHandUp();
		
		handUpRect.localScale = Vector3.one;
		handUpRect.anchoredPosition = handStartPos;
		mainSequence.Goto(0);
		playing = false;
	}

	public void PlayMainSequence()
	{
		mainSequence.Play();
	}

	private void PlayGlowFlash()
	{
		// Keeps the image's RGB and sets alpha to 1, then tweens alpha back to 0 over 0.4 s.
		handUpFlash.color = new Color(handUpFlash.color.r, handUpFlash.color.g, handUpFlash.color.b, 1f);
		handUpFlash.DOColor(new Color(handUpFlash.color.r, handUpFlash.color.g, handUpFlash.color.b, 0f), 0.4f).SetUpdate(true).Play();
	}
}
