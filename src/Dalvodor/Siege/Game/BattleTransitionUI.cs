/*
 * Plays the animated hand-off from a battle button to the loading screen, and plain full-screen
 * fades to and from black. TransitionToLoading resets the shield-and-swords group and builds one
 * sequence: the group flies to centre as the dimmer fades in, then a pause, then sound, particles
 * and the loading screen, then the swords split apart, and finally HideUI. ShowUI locks main-menu
 * scrolling and HideUI or OnDestroy unlocks it. FadeToBlack and FadeOut share two sequence fields
 * and kill both before starting, so the two fades never overlap.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class BattleTransitionUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened instance wins.
        /// </summary>
        public static BattleTransitionUI instance;

        public Canvas[] disablers;
        public Canvas mainCanvas;
        public Canvas shieldCanvas;
        public CanvasGroup shieldCanvasGroup;
        public CanvasGroup dimmer;
        public float fadeInDuration;
        public RectTransform shieldSwordRoot;
        public RectTransform shield;
        public RectTransform swordRight;
        public RectTransform swordLeft;
        public float moveToCenterDuration;
        public float pauseDuration;
        public float swordMoveDuration;
        public ParticleSystem hitCenterEffects;
        /// <summary>
        /// Used as custom eases for the flight to centre, so their shape sets the path the group
        /// takes.
        /// </summary>
        public AnimationCurve shieldMoveX;
        public AnimationCurve shieldMoveY;
        public AnimationCurve shieldScale;
        public string shieldBurstSound;

        private Sequence fadeInSequence;
        private Sequence fadeOutSequence;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
            {
                GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -80);
            }
        }

        public float TransitionToLoading(Vector3 battleButtonPosition)
        {
            ShowUI();
            // Only x and y follow the button; the root keeps its own z.
            shieldSwordRoot.transform.position = new Vector3(battleButtonPosition.x, battleButtonPosition.y, shieldSwordRoot.transform.position.z);
            // Resets scales a previous run left behind: the root ends at 2.5 and the shield at
            // 0.7.
            shieldSwordRoot.localScale = Vector3.one * 0.96f;
            shield.localScale = Vector3.one;

            // Puts both swords back at centre and unrotated, undoing the last run's split.
            swordRight.anchoredPosition = Vector2.zero;
            swordRight.eulerAngles = Vector3.zero;

            swordLeft.anchoredPosition = Vector2.zero;
            swordLeft.eulerAngles = Vector3.zero;

            dimmer.alpha = 0;
            shieldCanvasGroup.alpha = 1;

            var sequence = DOTween.Sequence();
            // The Joins run together with this tween; the next Append waits for the longest of
            // them, so a fadeInDuration longer than moveToCenterDuration stretches this step.
            sequence.Append(shieldSwordRoot.DOAnchorPosX(0, moveToCenterDuration).SetEase(shieldMoveX));
            sequence.Join(shieldSwordRoot.DOAnchorPosY(64, moveToCenterDuration).SetEase(shieldMoveY));
            sequence.Join(shieldSwordRoot.DOScale(Vector3.one * 2.5f, moveToCenterDuration).SetEase(Ease.InQuad));
            sequence.Join(dimmer.DOFade(1, fadeInDuration));
            sequence.AppendInterval(pauseDuration);
            // Fires once the group has reached centre and paused, just as the swords start to
            // split.
            sequence.AppendCallback(() =>
            {
                AudioManager.instance.PlayUISound(shieldBurstSound, 1f);
                hitCenterEffects.Play();
                LoadingUI.instance.ShowInitialLoad(0);
                LoadingUI.instance.DisplayMyLoadingScreen();
            });
            // The swords fly to mirrored points (300 and -300 in x, -32 in y) while turning half a
            // turn in opposite directions.
            sequence.Append(swordRight.DOAnchorPos(new Vector2(300, -32), swordMoveDuration).SetEase(Ease.OutQuad));
            sequence.Join(swordRight.DORotate(new Vector3(0, 0, -180), swordMoveDuration).SetEase(Ease.OutQuad));
            sequence.Join(swordLeft.DOAnchorPos(new Vector2(-300, -32), swordMoveDuration).SetEase(Ease.OutQuad));
            sequence.Join(swordLeft.DORotate(new Vector3(0, 0, 180), swordMoveDuration).SetEase(Ease.OutQuad));
            sequence.Join(shield.DOScale(Vector2.one * 0.7f, swordMoveDuration).SetEase(shieldScale));
            // The dimmer clears in half the sword time, so the loading screen shows before the
            // swords stop.
            sequence.Join(dimmer.DOFade(0, swordMoveDuration * 0.5f).SetEase(Ease.OutCubic));
            sequence.AppendCallback(() =>
            {
                HideUI();
            });
            sequence.Play();

            // Total length, callbacks adding none; with moveToCenter 0.5, fadeIn 0.3, pause 0.2
            // and swordMove 0.6 this is 0.5 + 0.2 + 0.6 = 1.3 seconds.
            return sequence.Duration();
        }

        public void FadeToBlack()
        {
            KillFadeSequences();
            fadeInSequence = DOTween.Sequence();
            mainCanvas.enabled = true;
            // Hides the shield so only the dimmer shows; mainCanvas stays on once the fade ends.
            shieldCanvas.enabled = false;
            dimmer.alpha = 0;
            fadeInSequence.Append(dimmer.DOFade(1, 0.4f).SetEase(Ease.OutCubic));
            fadeInSequence.Play();
        }

        public void FadeOut()
        {
            KillFadeSequences();
            fadeOutSequence = DOTween.Sequence();
            mainCanvas.enabled = true;
            shieldCanvas.enabled = false;
            // Always starts from full black, whatever alpha the dimmer had.
            dimmer.alpha = 1;
            fadeOutSequence.Append(dimmer.DOFade(0, 0.4f).SetEase(Ease.OutCubic));
            fadeOutSequence.AppendCallback(() =>
            {
                // Turns the overlay off once the dimmer is clear.
                mainCanvas.enabled = false;
            });
            fadeOutSequence.Play();
        }

        public void KillFadeSequences()
        {
            // Each sequence is killed and cleared, so a second call does nothing.
            if (fadeInSequence != null)
            {
                fadeInSequence.Kill();
                fadeInSequence = null;
            }

            if (fadeOutSequence != null)
            {
                fadeOutSequence.Kill();
                fadeOutSequence = null;
            }
        }

        public void ShowUI()
        {
            GameMaster.instance.pmc.mainMenu.SetScrollLock(true, -80);
            mainCanvas.enabled = true;
            shieldCanvas.enabled = true;
        }
        public void HideUI()
        {

            if (GameMaster.instance.pmc.mainMenu != null)
            {
                GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -80);
            }
            mainCanvas.enabled = false;
            shieldCanvas.enabled = false;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape counts as a back press only while the loading disabler or this overlay is
                // showing.
                if (LoadingUI.instance.disablerObject.enabled || mainCanvas.enabled)
                {
                    LoadingUI.instance.backbuttonhit = true;
                }
            }
        }
    }
}
