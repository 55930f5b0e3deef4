/*
 * Moves a RectTransform up and down with DOTween. Awake caches the RectTransform, and Start builds
 * a paused, endlessly looping sequence around one relative anchored-position tween. Start then
 * plays it, unless scriptEnabled hands control of Reset and Play to other code. Initialize must
 * run before either of those, since both use bounceSequence.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class UIBouncer : MonoBehaviour
{
    public bool playing { get; set; }
    public float bounceDelay, initializationDelay; // Starting delay
    public float bounceHeight = 20f, bounceTime = 1f; // how far up it should go, and how long it should take to get there
    public Ease bounceEase = Ease.Linear; // easing function
    public LoopType bounceLoop = LoopType.Yoyo; // loop type of the movement
    public bool timeScaleIndependant = true;
    public bool scriptEnabled = false; // If true, that means another script will use the Reset() and Play() methods
    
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

        if (scriptEnabled)
            return;

        Play();
    }

    private void OnDestroy()
    {
        if (bounceSequence != null)
        {
            // Going back to the start before Kill returns the rect to its original anchored
            // position.
            bounceSequence.Goto(0, false);
            bounceSequence.Kill(false);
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
        // With SetRelative, the tween adds bounceHeight to the current anchored Y. For example,
        // starting at y 100 with height 20, the Yoyo loop moves it between 100 and 120.
        bounceTween = bounceRect.DOAnchorPos(new Vector2(0, bounceHeight), bounceTime).SetRelative().SetEase(bounceEase).SetUpdate(timeScaleIndependant);

        bounceSequence.Join(bounceTween);
        bounceSequence.SetLoops(-1, bounceLoop);

        bounceSequence.SetUpdate(timeScaleIndependant);
        // The sequence waits bounceDelay once it starts playing. This is separate from
        // initializationDelay, which holds off the Play call itself.
        bounceSequence.SetDelay(bounceDelay);
        
        if (!playing)
            bounceSequence.Pause();
    }

    public void Reset()
    {
        bounceSequence.Goto(0, false);
        playing = false;
    }

    public void Play()
    {
        // Any nonzero initializationDelay goes through the DelayPlay coroutine, and playing turns
        // true only once that wait is over.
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
