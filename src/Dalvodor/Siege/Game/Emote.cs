/*
 * Animates one emote icon: it drifts up for the local player or down for the opponent, fades out
 * and then removes itself. SetupEmote starts the vertical and fade tweens. AlignHorizontally can
 * be called again and again to place the icon in a row of active emotes. Remove, reached from the
 * fade's completion or from OnDisable, stops the stored tweens, tells GameplayUI to drop the icon
 * and destroys its object.
 */
using UnityEngine;

using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using System;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game {
    public class Emote : MonoBehaviour {
        public Image sprite;
        public RectTransform rectTrans;
        public CanvasGroup canvG;

        public float tweenDuration;
        public Ease tweenEase;

        public AnimationCurve fadeEase;

        public float tweenSelfDistance = 200;
        public float tweenEnemyDistance = -350;

        public float maxVerticalOffset = 12;

        public float horizontalTweenDuration;
        public Ease horizontalTweenEase;

        public float horizontalTweenSpacing = 200;

        public float shakeDelay = 1;

        public Vector2 shakeStrength;
        public int vibrato = 10;
        public float randomness = 90;

        private const int AngryEmoteIndex = 10;

        private Tweener verticalTween;
        private Tweener horizontalTween;

        private GameplayUI gameplayUI;
        private bool isSelf;

        public void SetupEmote(bool isSelf, int emoteIndex, GameplayUI gameplayUI) {
            this.gameplayUI = gameplayUI;
            this.isSelf = isSelf;
            sprite.sprite = SpriteManager.instance.currentEmotes[emoteIndex];

            float tweenDistance = isSelf ? tweenSelfDistance : tweenEnemyDistance;

            // SetRelative adds the target to the starting y, so with tweenSelfDistance 200 and
            // maxVerticalOffset 12 the icon ends between 188 and 212 above where it began.
            verticalTween = DOTween.To(()=> { return rectTrans.anchoredPosition.y; }, x => rectTrans.anchoredPosition = new Vector2(rectTrans.anchoredPosition.x, x), tweenDistance + UnityEngine.Random.Range(-maxVerticalOffset, maxVerticalOffset), tweenDuration).SetEase(tweenEase).SetRelative();

            canvG.DOFade(0, tweenDuration).SetEase(fadeEase).OnComplete(Remove);

            if (emoteIndex == AngryEmoteIndex) {
                // Starts after shakeDelay and lasts the rest of tweenDuration, so with duration 3
                // and delay 1 it shakes for 2 seconds and stops when the fade ends.
                sprite.rectTransform.DOShakeAnchorPos(tweenDuration - shakeDelay, shakeStrength, vibrato, randomness).SetDelay(shakeDelay);
            }
        }

        public void AlignHorizontally(int tweenPosIndex, int activeTweens) {
            if (horizontalTween != null) {
                horizontalTween.Kill();
                horizontalTween = null;
            }

            // Centers the row on zero: with spacing 200 and 3 active emotes, indexes 0, 1 and 2 go
            // to -200, 0 and 200.
            float horizontalPosition = (-horizontalTweenSpacing * (activeTweens - 1) / 2) + (horizontalTweenSpacing * tweenPosIndex);

            horizontalTween = DOTween.To(() => { return rectTrans.anchoredPosition.x; }, x => rectTrans.anchoredPosition = new Vector2(x, rectTrans.anchoredPosition.y), horizontalPosition, horizontalTweenDuration).SetEase(horizontalTweenEase);
        }

        public void Remove() {
            if (horizontalTween != null) {
                horizontalTween.Kill();
                horizontalTween = null;
            }

            // Fields are nulled after killing, so a second call to Remove skips these kills.
            if (verticalTween != null) {
                verticalTween.Kill();
                verticalTween = null;
            }

            if (gameplayUI != null) {
                gameplayUI.TryRemoveEmote(this, isSelf);
            }

            // Unity's overloaded null check is true for an already destroyed component, so a
            // repeat call does not destroy the object a second time.
            if (this != null) {
                Destroy(gameObject);
            }
        }

        public void OnDisable() {
            Remove();
        }
    }
}
