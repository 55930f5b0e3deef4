/*
 * Displays a victory-point reset value on a marker and fades the marker in or out by tweening a
 * CanvasGroup's alpha with DOTween. FadeIn and FadeOut each kill any running fade before starting
 * their own, so the most recent call decides the final alpha. isShowing takes the target state at
 * once, not when the fade completes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using I2.Loc;
using Dalvodor;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    public class SeasonResetMarkerUI : MonoBehaviour {
        
        public TextMeshProUGUI vpLabel;
        public RectTransform trans;

        public CanvasGroup canvG;

        public float fadeDuration;
        public Ease fadeEase;

        public bool isShowing { get; set; }
        public int victoryPointReset { get; set; }

        private Tweener fadeTween;

        public void Initialize(int victoryPointReset) {
            this.victoryPointReset = victoryPointReset;
            // "N0" gives group separators and no decimals, so 12500 shows as "12,500" under an
            // en-US culture.
            this.vpLabel.text = victoryPointReset.ToString("N0");
        }

        public void FadeIn() {
            if (fadeTween != null) {
                fadeTween.Kill();
                fadeTween = null;
            }
            
            isShowing = true;
            fadeTween = this.canvG.DOFade(1.0f, fadeDuration).SetEase(this.fadeEase);
        }
        
        public void FadeOut() {
            if (fadeTween != null) {
                fadeTween.Kill();
                fadeTween = null;
            }
            
            isShowing = false;
            fadeTween = this.canvG.DOFade(0.0f, fadeDuration).SetEase(this.fadeEase);
        }
    }
}
