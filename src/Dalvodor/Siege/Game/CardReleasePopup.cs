/*
 * Shows a popup that animates one newly released card into view, queuing any further cards until
 * it is closed. Show fills the card UI, opens the disabler and builds a single DOTween sequence: a
 * fly-in with scale and spin, a hit burst with the header fading in, a pause, a
 * contract-and-reveal with the footer fading in, the name effects, and finally the button.
 * SkipOpenSequence snaps to that end state, and Hide tears everything down and moves on to the
 * next queued card. The static instance, the queue and the sequence are shared by these calls.
 */
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class CardReleasePopup : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so whichever popup woke last is the one reached through it.
        /// </summary>
        public static CardReleasePopup instance;

        public DeckBuildingCardUI newCard;
        public PopupHandler disabler;

        public RectTransform card;
        public Canvas cardCanvas;
        public Canvas headerCanvas;
        public Vector2 cardStartPos;
        public float cardMoveDuration;
        public AnimationCurve cardMoveXCurve;
        public AnimationCurve cardMoveYCurve;
        public float cardStartScale;
        public AnimationCurve cardScaleCurve;
        public float cardRotation;
        public float cardContractDuration;
        public AnimationCurve cardPunchCurve;
        public ParticleSystem cardHitEffect;
        public ParticleSystem cardRevealEffect;
        public ParticleSystem[] cardNameEffects;

        public Button button;
        public RectTransform buttonRoot;
        public CanvasGroup buttonCanvasGroup;

        public float headerFadeDuration;
        public CanvasGroup headerCanvasGroup;

        public float footerFadeDuration;
        public CanvasGroup footerCanvasGroup;
        
        /// <summary>
        /// The card on display; ClickCard and Hide both read it.
        /// </summary>
        private CardId theCard;
        /// <summary>
        /// A queued card stays in this list while it is displayed, and Hide removes it by value
        /// before showing the next head.
        /// </summary>
        private List<CardId> cardQueue = new List<CardId>();
        private Sequence cardShowSequence;
        /// <summary>
        /// These four values are captured in Awake from the authored layout, so every animation
        /// ends at the scene's own placement and alpha.
        /// </summary>
        private Vector2 cardFinalPos;
        private Vector3 cardFinalRot;
        private float headerAlpha;
        private float footerAlpha;
        private Color dimmerColor;
        private bool showSequencePlaying;
        /// <summary>
        /// Set as soon as Show passes the tutorial check, even when the card is only queued, and
        /// cleared in Hide.
        /// </summary>
        public bool pendingNewCardReleasePopup { get; set; }

        void Awake()
        {
            instance = this;

            cardFinalPos = card.anchoredPosition;
            cardFinalRot = card.localEulerAngles;

            headerAlpha = headerCanvasGroup.alpha;
            footerAlpha = footerCanvasGroup.alpha;
        }

        public void Show(CardId theNewCard)
        {
            // During a tutorial the card is dropped, not queued.
            if(TutorialUI.activeTutorial != Tutorial.None)
            {
                return;
            }

            pendingNewCardReleasePopup = true;

            // The popup is already open, so this card waits until Hide picks it up.
            if(disabler.IsDisplayed)
            {
                cardQueue.Add(theNewCard);
                return;
            }

            theCard = theNewCard;

            newCard.Initialize(GameMaster.instance.pmc, GameMaster.instance.MetaRuleset.GetCardRule(theNewCard), GameMaster.instance.BattleRuleset.GetCardRule(theNewCard), 0, DeckBuildingCardUI.DisplayLocation.Deck);
            newCard.manaCostBlock.SetActive(false);

            disabler.Show();
            
            cardCanvas.enabled = true;
            headerCanvas.enabled = true;

            // Killing the old sequence keeps two sequences from driving the same transforms.
            if (cardShowSequence != null)
            {
                cardShowSequence.Kill();
                cardShowSequence = null;
            }

            cardShowSequence = DOTween.Sequence();

            // Each start value is set directly before its tween, because DOTween animates from the
            // current value.
            card.anchoredPosition = cardStartPos;
            cardShowSequence.Append(card.DOAnchorPosX(cardFinalPos.x, cardMoveDuration).SetEase(cardMoveXCurve));
            cardShowSequence.Join(card.DOAnchorPosY(cardFinalPos.y, cardMoveDuration).SetEase(cardMoveYCurve));

            card.localScale = Vector3.one * cardStartScale;
            cardShowSequence.Join(card.DOScale(Vector3.one, cardMoveDuration).SetEase(cardScaleCurve));

            // The card is pre-rotated by minus cardRotation and then rotated by plus cardRotation
            // in additive mode, so it lands on the authored angle; with a final z of 0 and
            // cardRotation 30, it starts at -30 and ends at 0.
            card.localEulerAngles = new Vector3(cardFinalRot.x, cardFinalRot.y, cardFinalRot.z - cardRotation);
            cardShowSequence.Join(card.DORotate(new Vector3(0, 0, cardRotation), cardMoveDuration, RotateMode.LocalAxisAdd).SetEase(Ease.InQuad));

            cardShowSequence.AppendCallback(() =>
            {
                cardHitEffect.Play();
            });

            // The punch (10 vibrations, elasticity 1) runs alongside the header fade over
            // headerFadeDuration.
            cardShowSequence.Append(card.DOPunchScale(Vector3.one * 0.15f, headerFadeDuration, 10, 1));

            headerCanvasGroup.alpha = 0;
            cardShowSequence.Join(headerCanvasGroup.DOFade(headerAlpha, headerFadeDuration).SetEase(Ease.InSine));

            cardShowSequence.AppendInterval(1);

            // The card shrinks to 0.85 here, and the next group grows it back to 1 on
            // cardPunchCurve while the footer fades in and the header fades out.
            cardShowSequence.Append(card.DOScale(Vector3.one * 0.85f, cardContractDuration));

            cardShowSequence.AppendCallback(() =>
            {
                cardRevealEffect.Play();
            });

            footerCanvasGroup.alpha = 0;
            cardShowSequence.Append(footerCanvasGroup.DOFade(footerAlpha, footerFadeDuration).SetEase(Ease.InSine));
            cardShowSequence.Join(headerCanvasGroup.DOFade(0, footerFadeDuration).SetEase(Ease.InSine));
            cardShowSequence.Join(card.DOScale(Vector3.one, footerFadeDuration).SetEase(cardPunchCurve));

            cardShowSequence.AppendCallback(() =>
            {
                for (int n = 0; n < cardNameEffects.Length; n++)
                {
                    cardNameEffects[n].Play();
                }
            });

            cardShowSequence.AppendInterval(1);

            // The button stays disabled until its fade completes, so it cannot be pressed while
            // invisible.
            button.enabled = false;
            buttonCanvasGroup.alpha = 0;
            cardShowSequence.Append(buttonCanvasGroup.DOFade(1, footerFadeDuration).OnComplete(() =>
            {
                button.enabled = true;
            }));

            buttonRoot.localScale = Vector3.one * 0.25f;
            cardShowSequence.Join(buttonRoot.DOScale(1, footerFadeDuration).SetEase(Ease.OutBack));

            cardShowSequence.Play();
            showSequencePlaying = true;

            // Main menu scrolling is locked while the popup is up; Hide releases it with the same
            // -90 argument.
            GameMaster.instance.pmc.mainMenu.SetScrollLock(true, -90);
        }

        public void SkipOpenSequence()
        {
            // Outside a running sequence there is nothing to skip.
            if (!showSequencePlaying)
                return;
            
            if (cardShowSequence != null)
            {
                cardShowSequence.Kill();
                cardShowSequence = null;
                showSequencePlaying = false;
            }

            // These values match the state the full sequence ends in; the header ends at 0 because
            // the sequence fades it out.
            card.anchoredPosition = cardFinalPos;
            card.localEulerAngles = cardFinalRot;
            card.localScale = Vector3.one;

            headerCanvasGroup.alpha = 0;
            footerCanvasGroup.alpha = footerAlpha;

            cardHitEffect.Stop();
            cardHitEffect.Clear();

            // Only the reveal effect is kept, started if it is not already running; the hit and
            // name bursts are cleared.
            if(!cardRevealEffect.isPlaying)
            {
                cardRevealEffect.Play();
            }

            for (int n = 0; n < cardNameEffects.Length; n++)
            {
                cardNameEffects[n].Stop();
                cardNameEffects[n].Clear();
            }

            button.enabled = true;
            buttonCanvasGroup.alpha = 1;

            buttonRoot.localScale = Vector3.one;
        }

        public void ClickCard()
        {
            // The info panel receives the card at level 0, the same level Show uses for the card
            // UI.
            PublicCard theCard = new PublicCard();
            theCard.CardId = this.theCard;
            theCard.Level = 0;

            GameMaster.instance.pmc.mainMenu.infoPanel.InitializeCardUI(theCard, false);
        }

        public void Hide()
        {
            // This removes the displayed card if it was shown from the queue; a card shown
            // directly was never queued.
            if (cardQueue.Contains(theCard))
            {
                cardQueue.Remove(theCard);
            }

            disabler.Hide();

            if (cardShowSequence != null)
            {
                cardShowSequence.Kill();
                cardShowSequence = null;
            }

            cardCanvas.enabled = false;
            headerCanvas.enabled = false;

            cardHitEffect.Stop();
            cardHitEffect.Clear();

            cardRevealEffect.Stop();
            cardRevealEffect.Clear();

            for (int n = 0; n < cardNameEffects.Length; n++)
            {
                cardNameEffects[n].Stop();
                cardNameEffects[n].Clear();
            }

            pendingNewCardReleasePopup = false;

            GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -90);
            
            // The next card is started only after the popup has been hidden and scrolling
            // released, so Show opens it from a clean state.
            if (cardQueue.Count > 0)
            {
                Show(cardQueue[0]);
            }
        }
    }
}
