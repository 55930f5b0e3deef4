/*
 * Loops an Image's alpha with DOTween. Awake caches the Image, and Start builds a paused looping
 * sequence around one relative fade tween. Start then plays it, unless scriptEnabled is set, in
 * which case outside code calls Reset and Play. Initialize must run before Reset or Play, because
 * both use fadeSequence.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections;

public class UIAlphaTweener : MonoBehaviour
{
    public bool playing { get; set; }
    public float fadeDelay, initializationDelay; // Starting delay
    public float fadeTarget = 20f, fadeTime = 1f; // relative alpha change, and how long it should take to get there
    public Ease fadeEase = Ease.Linear; // easing function
    public LoopType fadeLoop = LoopType.Yoyo; // loop type of the fade
    public bool timeScaleIndependant = true;
    public bool scriptEnabled = false; // If true, that means another script will use the Reset() and Play() methods
    
    private Sequence fadeSequence;
    private Tweener fadeTween;
    private Image fadeRect;
    
    private void Awake()
    {
        fadeRect = GetComponent<Image>();
    }

    private void Start()
    {
        Initialize();

        if (scriptEnabled)
            return;

        Play();
    }

    private void OnDestroy()
    {
        if (fadeSequence != null)
        {
            // Rewinding before Kill puts the Image back at its starting alpha.
            fadeSequence.Goto(0, false);
            fadeSequence.Kill(false);
            fadeSequence = null;
        }
    }
    
    private IEnumerator DelayPlay()
    {
        yield return new WaitForSeconds(initializationDelay);
        fadeSequence.Play();
        playing = true;
    }

    public void Initialize()
    {
        fadeSequence = DOTween.Sequence();
        // SetRelative makes fadeTarget an amount added to the Image's current alpha, not a final
        // alpha.
        fadeTween = fadeRect.DOFade(fadeTarget, fadeTime).SetRelative().SetEase(fadeEase).SetUpdate(timeScaleIndependant);

        fadeSequence.Join(fadeTween);
        // A loop count of -1 repeats forever, so the sequence only stops when paused, reset or
        // killed.
        fadeSequence.SetLoops(-1, fadeLoop);

        fadeSequence.SetUpdate(timeScaleIndependant);
        fadeSequence.SetDelay(fadeDelay);

        // playing is false unless set earlier, so a fresh sequence waits for Play.
        if (!playing)
            fadeSequence.Pause();
    }

    public void Reset()
    {
        fadeSequence.Goto(0, false);
        playing = false;
    }

    public void Play()
    {
        // Only an exact zero plays at once. Any other delay goes through DelayPlay, and playing
        // stays false until the wait ends.
        if (initializationDelay == 0)
        {
            fadeSequence.Play();
            playing = true;
        }
        else
        {
            StartCoroutine(DelayPlay());
        }
    }
}
