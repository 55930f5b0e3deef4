/*
 * Slides a container open to a fixed width and fades in its contents, then retracts it after a
 * realtime delay. A single paused, reusable DOTween sequence is played forward to open and
 * backward to close. retractState tracks the cycle: Entering → Delaying on completion → Exiting on
 * retract → Begin on rewind. ToggleDisplay and Retract switch direction. Reset jumps the sequence
 * back to the start.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;

public class ExpandingMenuUI : MonoBehaviour
{
    public bool isOpen { get; set; }
    public RectTransform expandingContainer;
    public CanvasGroup fadeCanvasGroup;
    public GameObject advanceFrameButton;

    public float openTime = 0.08125f;
    public float openDistance = 500.0f;
    public float fadeTime = 0.0415f;
    public float fadeDelay = 0.75f;
    public float autoRetractDelay = 5f;
    public Ease openEase = Ease.Linear;


    private Sequence openSequence;

    /// <summary>
    /// Each phase decides what OnOpenComplete does when the sequence reaches either end.
    /// </summary>
    public enum AnimState
    {
        Begin,
        Entering,
        Delaying,
        Exiting
    }
    public AnimState retractState;

    private void Awake()
    {
        SetSequence();
    }

    public void SetSequence()
    {
        // Both tweens are joined to start together. The fade waits 0.75 s, so it begins after the
        // 0.08125 s widening, making a full run about 0.79 s.
        openSequence = DOTween.Sequence();
        Tween openTween = expandingContainer.DOSizeDelta(new Vector2(openDistance, expandingContainer.sizeDelta.y), openTime).SetEase(openEase);
        Tween fadeTween = fadeCanvasGroup.DOFade(1.0f, fadeTime).SetDelay(fadeDelay);

        openSequence.Join(openTween);
        openSequence.Join(fadeTween);
        // OnRewind reuses the same handler, so reaching the start after PlayBackwards moves
        // Exiting to Begin.
        openSequence.OnComplete(OnOpenComplete);
        openSequence.OnRewind(OnOpenComplete);
        openSequence.Pause();
        // Not auto-killed and paused, so the same sequence can be replayed in both directions.
        // SetUpdate(true) keeps it running when the time scale is zero.
        openSequence.SetAutoKill(false);
        openSequence.SetUpdate(true);
    }

    public void ToggleDisplay()
    {
        if (isOpen)
        {
            Retract();
        }
        else
        {
            retractState = AnimState.Entering;
            openSequence.PlayForward();
            isOpen = true;
        }
    }

    /// <summary>
    /// Completion while Entering starts the auto-retract wait. Completion or rewind while Exiting
    /// ends the cycle.
    /// </summary>
    public void OnOpenComplete()
    {
        if (retractState == AnimState.Entering)
        {
            retractState = AnimState.Delaying;
            StartCoroutine(WaitForDelay());
        }
        else if (retractState == AnimState.Exiting)
        {
            retractState = AnimState.Begin;
        }

    }

    IEnumerator WaitForDelay()
    {
        // Realtime, so a zero time scale does not stall the auto-retract.
        yield return new WaitForSecondsRealtime(autoRetractDelay);

        // A manual Retract or Reset during the wait changes the state, so the wait does not
        // retract a second time.
        if (retractState == AnimState.Delaying)
        {
            retractState = AnimState.Exiting;
            Retract();
        }
    }

    public void Retract()
    {
        // Cancels a pending auto-retract. When called from WaitForDelay, the state is already
        // Exiting, so the running coroutine is not stopped here.
        if (retractState == AnimState.Delaying)
        {
            StopAllCoroutines();
        }
        retractState = AnimState.Exiting;
        // Jumps to the fully open end first so backward play always starts from the open width.
        openSequence.Complete();
        openSequence.PlayBackwards();
        isOpen = false;
    }

    /// <summary>
    /// Goto(0) puts the container back at the start of the sequence without animating. The null
    /// check covers a call before Awake has built it.
    /// </summary>
    public void Reset()
    {
        if (openSequence != null)
        {
            openSequence.Goto(0);
        }
        
        retractState = AnimState.Begin;
        isOpen = false;

        StopAllCoroutines();
    }
}
