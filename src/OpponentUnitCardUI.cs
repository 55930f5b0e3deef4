/*
 * Opponent card popup that slides its RectTransform to the anchor origin while fading in, waits
 * removeDelay seconds, then fades out and destroys itself. AnimState records which phase is
 * running, so that Remove can cut the wait short.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using DG.Tweening;

public class OpponentUnitCardUI : MonoBehaviour {
    public TextMeshProUGUI cardLevel;
    public Image cardIcon;

    public float enterTweenDuration;
    public Ease enterTweenEase;
    public float fadeTweenDuration;
    private Tweener enterTweener;
    public Ease fadeTweenEase;
    private Tweener fadeTweener;
    public float removeDelay;

    private AnimState state;
    enum AnimState { Begin, Entering, Delaying, Exiting }

    public void Initialize(string cardLevel, Sprite cardIcon) {
        this.cardLevel.text = cardLevel;
        this.cardIcon.sprite = cardIcon;
        DOEnter();
    }

    public void DOEnter() {
        RectTransform rect = GetComponent<RectTransform>();
        CanvasGroup group = GetComponent<CanvasGroup>();

        // Completion of the move tween starts the delay; the fade-in has its own duration and
        // nothing waits for it.
        enterTweener = rect
            .DOAnchorPos(Vector2.zero, enterTweenDuration)
            .SetEase(enterTweenEase)
            .OnComplete(new TweenCallback(OnEnterComplete));
        fadeTweener = group
            .DOFade(1f, fadeTweenDuration)
            .SetEase(fadeTweenEase);

        enterTweener.Play();
        fadeTweener.Play();

        state = AnimState.Entering;
    }

    public void OnEnterComplete() {
        state = AnimState.Delaying;

        // A coroutine can only start on an active object; if the card is inactive here, it stays
        // in Delaying until Remove is called.
        if (gameObject.activeInHierarchy) {
            StartCoroutine(WaitForDelay());
        }
    }

    IEnumerator WaitForDelay() {
        yield return new WaitForSeconds(removeDelay);
        state = AnimState.Exiting;
        Remove();
    }

    public void Remove() {
        // Calling Remove during the wait stops the pending WaitForDelay, so that coroutine cannot
        // call Remove a second time.
        if (state == AnimState.Delaying) {
            StopAllCoroutines();
            state = AnimState.Exiting;
        }

        if (fadeTweener != null) {
            // Kills the fade-in, or an earlier fade-out, before the new fade-out replaces it.
            fadeTweener.Kill(false);
        }

        CanvasGroup group = GetComponent<CanvasGroup>();
        fadeTweener = group
            .DOFade(0f, fadeTweenDuration)
            .SetEase(enterTweenEase)
            .OnComplete(new TweenCallback(OnRemoveComplete));
    }

    public void OnRemoveComplete() {
        Destroy(gameObject);
    }
}
