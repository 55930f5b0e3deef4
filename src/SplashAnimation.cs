/*
 * Plays the startup splash: with the disabler object active, a DOTween sequence fades in and out
 * one logo and then the other, and calls Hide when done; if the game has already started up, Hide
 * runs at once.
 */
using DG.Tweening;
using Dalvodor.Siege.Game;
using UnityEngine;
using UnityEngine.UI;

public class SplashAnimation : MonoBehaviour
{
    public static SplashAnimation instance;
    public CanvasGroup simuLogo;
    public Image lightTPLogo;
    public GameObject disabler;
    public GameObject chinaHealthWarning;
    public bool IsAnimating { get; set; } = false;
    private void Awake()
    {
        chinaHealthWarning.SetActive(false);
        instance = this;
    }

    private void Start()
    {
        if (GameMaster.hasAlreadyStartedUp)
        {
            Hide();
        }
        else
        {
            disabler.SetActive(true);
            Sequence sequence = DOTween.Sequence();
            Tweener fadeInCore = simuLogo.DOFade(1f, 0.25f);
            Tweener fadeInTPCore = lightTPLogo.DOColor(Color.white, 0.25f);
            Tweener fadeOutCore = simuLogo.DOFade(0f, 0.25f);
            Tweener fadeOutTPCore = lightTPLogo.DOColor(Color.clear, 0.25f);

            // Timeline: 0.25 s wait, 0.25 s fade in, 1 s hold, 0.25 s fade out, 0.25 s wait, then
            // the same for the second logo, 3.5 s in total.
            sequence.AppendInterval(0.25f)
                    .Append(fadeInCore)
                    .AppendInterval(1f)
                    .Append(fadeOutCore)
                    .AppendInterval(0.25f)
                    .Append(fadeInTPCore)
                    .AppendInterval(1f)
                    .Append(fadeOutTPCore)
                    .OnComplete(Hide)
            ;
            sequence.Play();
            IsAnimating = true;
        }
    }
    /// <summary>
    /// Reached directly on restart or as the sequence's completion callback.
    /// </summary>
    public void Hide()
    {
        IsAnimating = false;
        disabler.SetActive(false);
    }
}
