/*
 * Fills and animates a popup comparing the player's current champion chest with the chest one id
 * above it, plus the points progress toward that upgrade. Show must run first. It stores the
 * coordinator that the press handlers and Hide use, builds a DOTween pop-in sequence and fills
 * both content panels from MetaRuleset for the player's tier. When the current chest is the one
 * named "Champion7", the next-chest panel and progress bar are hidden. Hide closes the popup,
 * refreshes the battle screen and kills the sequence built by Show.
 */
using System;
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class ChampionChestUI : MonoBehaviour
    {
        public PopupHandler disabler;
        
        /* Upgrade 2 */
        // Contents //
        public ChestUI currentChestUI;
        public TMPro.TextMeshProUGUI currentCardAmtLabel;
        public TMPro.TextMeshProUGUI currentGoldAmtLabel;
        public TMPro.TextMeshProUGUI currentGemAmtLabel;
        public ChestInfoPanelUI currentChestInfo;
        
        public RectTransform upgradeProgressContainer;
        public RectTransform currentChestContainer;
        public RectTransform nextChestContainer;
        public RectTransform bigArrowRect; 
        
        /// <summary>
        /// Rebuilt on every Show and killed in Hide.
        /// </summary>
        public DG.Tweening.Sequence championChestPopupSequence;
        public AnimationCurve championChestPopupCurve;
        public AnimationCurve bigArrowPopupCurve;
        // Upgrade Bar //
        public TMPro.TextMeshProUGUI upgradeProgressLabel;
        public Slider upgradeProgressSlider;
        // Contents //
        public ChestUI nextChestUI;
        public TMPro.TextMeshProUGUI nextCardAmtLabel;
        public TMPro.TextMeshProUGUI nextGoldAmtLabel;
        public TMPro.TextMeshProUGUI nextGemAmtLabel;
        public ChestInfoPanelUI nextChestInfo;
        //Note: No locked labels on Champion Chests
        
        private PlayerModelCoordinator pmc;
        /// <summary>
        /// Chest ids cached by Show for the info-button handlers; nextChestId is always
        /// currentChestId + 1.
        /// </summary>
        private int currentChestId;
        private int nextChestId;


        /* UPGRADE 2 */
        public void Show(PlayerModelCoordinator coordinator) {
            
            pmc = coordinator;
            
            // The player's Tier value is used as the tier for every card, gold and gem lookup
            // below.
            int displayTier = pmc.player.PlayerProgress.Tier; // WARNING: Confusing naming here. 'tier' should be renamed to 'displayTier'
            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            currentChestId = pmc.player.CurrentChampionChestRarity(rules);
            nextChestId = currentChestId + 1;
            
            // All three elements start at zero scale so the sequence can grow them in.
            currentChestContainer.localScale = new Vector3(0,0,0);
            nextChestContainer.localScale = new Vector3(0,0,0);
            bigArrowRect.localScale = new Vector3(0,0,0);
            
            championChestPopupSequence = DOTween.Sequence();
            Tweener currentChestTween = currentChestContainer.DOScale(new Vector3(1, 1, 1), 0.35f).SetEase(championChestPopupCurve);
            Tweener nextChestTween = nextChestContainer.DOScale(new Vector3(1, 1, 1), 0.35f).SetEase(championChestPopupCurve);
            Tweener bigArrowTween = bigArrowRect.DOScale(new Vector3(1, 1, 1), 0.3f).SetEase(bigArrowPopupCurve);
            
            // Timeline: the current chest scales from 0 to 0.35 s, the next chest from 0.055 to
            // 0.405 s and the arrow from 0.3 to 0.6 s, each with its own curve.
            championChestPopupSequence.Append(currentChestTween);
            championChestPopupSequence.Insert(0.055f, nextChestTween);
            championChestPopupSequence.Insert(0.3f, bigArrowTween);

            // CONTENTS UI //
            // Current Chest
            ChestContentsRarityRule currentChestContentsRule = rules.GetChestById(currentChestId);
            // The bump count also indexes the points table for the progress bar below.
            int currentBumpCount = pmc.player.ChampionChestRarityBump;
            // ReplaceChestUI returns the ChestUI to use from now on, so the field is reassigned
            // with its result.
            currentChestUI = SpriteManager.instance.ReplaceChestUI(currentChestId, 0, currentChestUI);
            currentCardAmtLabel.text = currentChestContentsRule.CardCountForTier(displayTier).ToString();
            int cGoldMin = currentChestContentsRule.GoldMinForTier(displayTier);
            int cGoldMax = currentChestContentsRule.GoldMaxForTier(displayTier);
            //If Max == Min then show single value, if not then give range
            currentGoldAmtLabel.text = cGoldMin == cGoldMax ? cGoldMin.ToString() : $"{cGoldMin}-{cGoldMax}";
            // Gems are always shown as a range starting at 0, up to the tier's value.
            currentGemAmtLabel.text = $"{0}-{currentChestContentsRule.GemsForTier(displayTier)}";
            
            // The chest whose id is found under the name "Champion7" gets no next chest and no
            // progress bar.
            if (currentChestId != rules.GetChestIDByName("Champion7")) { // If not max level, show upgrade bar
                // Upgrade Progress -> should only appear if its not at max level
                ChestContentsRarityRule nextChestContentsRule = rules.GetChestById(nextChestId);
                // cache vars
                int progress = pmc.player.ChampionChestPoints;
                // The points needed come from the table entry for the current bump count.
                int required = rules.ChestRewardRuleset.ChampionUpgradePointsRequired[currentBumpCount];
                //Set Upgrade Progress Bar
                upgradeProgressLabel.text = $"{progress}/{required}";
                // The fraction fills the slider. For example, 30 points of 120 required gives
                // 0.25.
                upgradeProgressSlider.normalizedValue = progress / (float)required;

                // Next Chest
                nextChestUI = SpriteManager.instance.ReplaceChestUI(nextChestId, 0, nextChestUI);
                nextCardAmtLabel.text = nextChestContentsRule.CardCountForTier(displayTier).ToString();
                int nGoldMin = nextChestContentsRule.GoldMinForTier(displayTier);
                int nGoldMax = nextChestContentsRule.GoldMaxForTier(displayTier);
                //If Max == Min then show single value, if not then give range
                nextGoldAmtLabel.text = nGoldMin == nGoldMax ? nGoldMin.ToString() : $"{nGoldMin}-{nGoldMax}";
                nextGemAmtLabel.text = $"{0}-{nextChestContentsRule.GemsForTier(displayTier)}";
                
                nextChestContainer.gameObject.SetActive(true);
                upgradeProgressContainer.gameObject.SetActive(true);
            } else {
                nextChestContainer.gameObject.SetActive(false);
                upgradeProgressContainer.gameObject.SetActive(false);
            }
            
            // Both info panels are initialized on every Show, even when the next-chest panel is
            // hidden.
            currentChestInfo.Initialize();
            nextChestInfo.Initialize();

            disabler.Show();
        }

        public void Hide() {
            disabler.Hide();
            
            // Hacky fix for the fact that this UI shows on top of the Store UI and needs to update that UI when closed 
            if(pmc != null) pmc.mainMenu.battleScreen.RefreshUI();

            // Hides dialogue
            currentChestInfo.Disable();
            // Both info panels are reset so they reopen closed on the next Show.
            nextChestInfo.Disable();
            
            // Kills pop-up sequence
            championChestPopupSequence.Kill();
        }

        public void OnCurrentChestInfoPress() { 
            // Opens the chest popup for the cached current chest at the player's tier. The
            // next-chest handler differs only in passing nextChestId.
            pmc.mainMenu.unlockChestPopup.Show(pmc, ScriptLocalization.Get("Champion_Name"), currentChestId, pmc.player.PlayerProgress.Tier, Int32.MaxValue, false, false);
        }

        public void OnNextChestInfoPress() { 
            pmc.mainMenu.unlockChestPopup.Show(pmc, ScriptLocalization.Get("Champion_Name"), nextChestId, pmc.player.PlayerProgress.Tier, Int32.MaxValue, false, false);
        }
        
        public void OnOpenNowPress() {
            // The open request is sent only when not in offline mode, but the popup closes in both
            // cases.
            if(!GameMaster.instance.offlineMode) new OpenChampionChestWebRequest().Send();
            Hide();
        }
    }
}
