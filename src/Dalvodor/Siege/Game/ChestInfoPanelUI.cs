/*
 * Shows a small dialog listing what a chest guarantees: its card count and the minimum uncommon
 * and rare cards for a tier. OnInfoButtonPress acts as a toggle based on whether this object is
 * active. Closing scales the dialog down and then deactivates it. Opening fills the labels, then
 * either plays the button tween or shows the dialog at once. When tweenTarget is set, Initialize
 * must run first so the paused, reusable button tween exists. Disable resets everything without
 * animation.
 */
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class ChestInfoPanelUI : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI cardGuaranteeLabel;
        
        public RectTransform guaranteeContainer;
        public TMPro.TextMeshProUGUI uncommonGuaranteeLabel;
        public TMPro.TextMeshProUGUI rareGuaranteeLabel;
        
        public RectTransform infoDialogueRect;
        /// <summary>
        /// Built once by Initialize, kept alive with SetAutoKill(false) and paused, so it can be
        /// played forward and backward many times.
        /// </summary>
        private Tweener buttonTween;
        
        public RectTransform tweenTarget;
        public float tweenDisplacement;
        public float tweenDuration;
        public Ease tweenEase = Ease.Linear;
        /// <summary>
        /// The target's y before any tween runs; Disable restores it.
        /// </summary>
        private float initialYPos;

        public void Initialize() {
            if (tweenTarget != null) {
                initialYPos = tweenTarget.anchoredPosition.y;
                // The move is relative, so the target shifts by tweenDisplacement from its current
                // y over 0.5 s. When it finishes, the panel is activated and the dialog scales up
                // from zero.
                buttonTween = tweenTarget.DOAnchorPosY(tweenDisplacement, 0.5f).SetEase(Ease.InOutQuart).SetRelative();
                infoDialogueRect.localScale = new Vector3(0,0,0);
                buttonTween.OnComplete (() => {
                    gameObject.SetActive(true);
                    infoDialogueRect.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
                });
                buttonTween.SetAutoKill(false);
                buttonTween.Pause();
            }
        }

        public void OnInfoButtonPress(MetaRuleset rules, int chestId, int playerTier, bool doButtonTween = false) {
            // Opens dialogue
            if (gameObject.activeInHierarchy) {
                // If tween target exists, play the button move down tween
                if (buttonTween != null) {
                    // Jumping to the end first makes the backwards play start from the fully moved
                    // position.
                    buttonTween.Complete();
                    buttonTween.PlayBackwards();
                }
                
                // Play the open/close dialogue tween
                infoDialogueRect.DOScale(new Vector3(0, 0, 0), 0.2f).SetEase(Ease.InBack).OnComplete (() => {
                    // at the end of the button move down tween, close the dialog line
                    gameObject.SetActive(false);});
            } else{
                ChestContentsRarityRule chestContentsRule = rules.GetChestById(chestId);

                cardGuaranteeLabel.text = chestContentsRule.CardCountForTier(playerTier).ToString();

                int uncommonCardMin = chestContentsRule.MinimumCardCountForRarity(chestId, Rarity.Uncommon, playerTier, rules);
                int uncommonCardMax = chestContentsRule.MaximumCardCountForRarity(chestId, Rarity.Uncommon, playerTier, rules);
                int rareCardMin = chestContentsRule.MinimumCardCountForRarity(chestId, Rarity.Rare, playerTier, rules);
                int rareCardMax = chestContentsRule.MaximumCardCountForRarity(chestId, Rarity.Rare, playerTier, rules);
                
                // Debugging
                int epicCardMin = chestContentsRule.MinimumCardCountForRarity(chestId, Rarity.Titan, playerTier, rules);
                int epicCardMax = chestContentsRule.MaximumCardCountForRarity(chestId, Rarity.Titan, playerTier, rules);
                Debug.Log("Uncommon: " + uncommonCardMin + "-" + uncommonCardMax);
                Debug.Log("Rare: " + rareCardMin + "-" + rareCardMax);
                Debug.Log("Titan: " + epicCardMin + "-" + epicCardMax);
                
                uncommonGuaranteeLabel.text = uncommonCardMin.ToString();
                rareGuaranteeLabel.text = rareCardMin.ToString();
                // Rows with a zero minimum are hidden. For example, uncommon 2 and rare 0 shows
                // only the uncommon row, and the container stays visible.
                if (uncommonCardMin == 0) {
                    uncommonGuaranteeLabel.transform.parent.gameObject.SetActive(false);
                }
                else {
                    uncommonGuaranteeLabel.transform.parent.gameObject.SetActive(true);
                }

                if (rareCardMin == 0) {
                    rareGuaranteeLabel.transform.parent.gameObject.SetActive(false);
                }
                else {
                    rareGuaranteeLabel.transform.parent.gameObject.SetActive(true);
                }

                // The whole guarantee block is hidden only when both minimums are 0.
                if (rareCardMin + uncommonCardMin == 0) {
                    guaranteeContainer.gameObject.SetActive(false);
                }
                else {
                    guaranteeContainer.gameObject.SetActive(true);
                }
                // If tween target exists, play the button move up tween
                if (buttonTween != null) {
                    // The OnComplete callback set in Initialize activates the panel and scales the
                    // dialog in at the end of this move.
                    buttonTween.PlayForward();
                } else {
                    // If no tween target just open the dialog line
                    infoDialogueRect.localScale = Vector3.one;
                    gameObject.SetActive(true);
                }
            }
        }

        public void Disable() {
            gameObject.SetActive(false);
            if (tweenTarget != null) {
                if (buttonTween != null) {
                    // Rewind sends the reusable tween back to its start without killing it, and
                    // the next line also forces the stored y.
                    buttonTween.Rewind();
                }
                tweenTarget.anchoredPosition = 
                    new Vector2(tweenTarget.anchoredPosition.x, initialYPos);
            }
        }
    }
}
