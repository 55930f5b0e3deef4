/*
 * Fills a card-detail panel for one card: rarity colours, localized texts, card art, a grid of
 * stat rows, an optional popup with the stats of the warrior the card spawns, and, when progress
 * is shown, the XP bar and upgrade button. InitializeInfoPanel must run first, because later calls
 * dereference the coordinator it stores. InitializeCardUI builds everything and shows the panel
 * through the PopupHandler, and RefreshUI calls it again for the current card while the panel is
 * open. UpgradeCard levels the card with gold, or offers gems through a purchase popup when gold
 * is short; ShowUpgrade then opens the level-up view.
 */
using DG.Tweening;
using Newtonsoft.Json;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using SRF;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One stat row type: key names the stat looked up in the rules, and icon is drawn beside it. The
/// order of statConfigs sets the order of the rows.
/// </summary>
[Serializable]
public class InfoStatConfig
{
    public string key;
    public Sprite icon;
}

public class InfoPanelUI : MonoBehaviour
{
    private CardId cardId;
    private CardType cardType;
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
    public TextMeshProUGUI manaCost;
    public TextMeshProUGUI upgradeCostText;
    public TextMeshProUGUI upgradeCostContainerLabel;
    public TextMeshProUGUI upgradeRewardText;
    public Slider progresSlider;
    public TextMeshProUGUI levelProgressText;
    public Image cardIcon;
    public Image sliderFill;
    public Image fillBG;
    public Image levelUpArrow;
    public Image titanDecoration;

    public Image cardBG;
    public Image cardArtBG;
    public Image cardRarityBG;
    public Button useButton;
    public Button upgradeButton;
    public Image upgradeButtonBG;
    public Image upgradeCoin;
    public Material grayscaleMaterial;
    public InfoStatUI infoStatUiPrefab;
    public RectTransform statGrid;

    public CardLevelUpUI cardLevelUpUI { get; set; }
    public RectTransform warriorStatsPopup;
    public RectTransform warriorStatsContainer;
    public RectTransform warriorStatsPointer;
    public RectTransform warriorLeftPivotRect;
    public RectTransform warriorRightPivotRect;
    public TextMeshProUGUI warriorStatsTitle;
    public InfoStatUI[] warriorStatUis;

    public TextMeshProUGUI cardRarityText;
    public TextMeshProUGUI cardTypeText;

    public GameObject xpArea;
    public GameObject buttonArea;
    public GameObject upgradeRewardContainer;    

    public RectTransform foregroundContainer;
    public Image backgroundFade;
    public Image titleBanner;
    /// <summary>
    /// Record which warrior-popup pivot is open, so that CloseWarriorStatsPopup shrinks the
    /// matching one.
    /// </summary>
    public bool leftOpen;
    public bool rightOpen;
    public bool saleftOpen;
    public bool sarightOpen;
    /// <summary>
    /// Indexed by the numeric rarity, so it needs an entry for every rarity value.
    /// </summary>
    public Color[] rarityHighlights;

    /// <summary>
    /// Stores the coordinator used by CheckUseButtonNecessity, the progress section and the upgrade
    /// flow. Call it before the first InitializeCardUI.
    /// </summary>
    public void InitializeInfoPanel(PlayerModelCoordinator coordinator, CardLevelUpUI levelUpPopup)
    {
        pmc = coordinator;
        cardLevelUpUI = levelUpPopup;
    }

    public InfoStatConfig[] statConfigs;

    private PlayerModelCoordinator pmc;
    private bool showProgress;
    private PublicCard theCard;
    private int unitLevelStatIndex;
    private Sequence openSequence;
    public PopupHandler disabler;

    /// <summary>
    /// Builds the panel for card and shows it. When showProg is true, progress, upgrade and
    /// stat-upgrade texts come from the player's owned copy. If either ruleset has no rule for the
    /// card, it returns early, after cardId and theCard are already updated but before anything
    /// else changes or is shown.
    /// </summary>
    public void InitializeCardUI(PublicCard card, bool showProg = false)
    {
        rightOpen = false;
        leftOpen = false;

        theCard = card;
        showProgress = showProg;
        cardId = theCard.CardId;
        var metaCardRule = GameMaster.instance.MetaRuleset.GetCardRule(cardId);
        if (metaCardRule == null) { return; }
        var cardRule = GameMaster.instance.BattleRuleset.GetCardRule(cardId);
        if (cardRule == null) { return; }

        cardType = metaCardRule.CardType;
        // Both backgrounds and the banner are tinted by indexing colour tables with the rarity's
        // integer value.
        cardBG.color = SpriteManager.instance.cardHighlightColor[(int)metaCardRule.Rarity];
        cardRarityBG.color = SpriteManager.instance.cardHighlightColor[(int)metaCardRule.Rarity];
        titleBanner.color = rarityHighlights[(int)metaCardRule.Rarity];

        // The open animation plays only when the panel is not yet shown, so a refresh while it is
        // open does not replay it. A running sequence is killed first, so two tweens never drive
        // the same fade and scale.
        if (!disabler.IsDisplayed)
        {
            if (openSequence != null)
            {
                openSequence.Kill();
                openSequence = null;
            }
            openSequence = DOTween.Sequence();
            // Fades the backdrop from alpha 0 to 0.75 over 0.5 s while the content scales from 0.7
            // to 1 over 0.25 s, both started together by Join.
            var c = backgroundFade.color;
            c.a = 0.0f;
            backgroundFade.color = c;
            Tweener fadeAni = backgroundFade.DOFade(0.75f, 0.5f).SetEase(Ease.OutQuint);
            openSequence.Append(fadeAni);
            foregroundContainer.localScale = Vector3.one * 0.7f;
            Tweener scaleAni = foregroundContainer.DOScale(1.0f, 0.25f).SetEase(Ease.OutBack);
            openSequence.Join(scaleAni);
            openSequence.Play();
        }

        // Rarity keys use the numeric value, for example "Rarity_2", while type keys use the enum
        // name.
        cardRarityText.text = ScriptLocalization.Get("Rarity_" + (int)metaCardRule.Rarity);
        cardTypeText.text = ScriptLocalization.Get("CardType_" + metaCardRule.CardType);

        xpArea.SetActive(showProgress);
        buttonArea.SetActive(showProgress);
        
        Card progressData = null;
        if (showProgress)
        {
            // progressData stays null when progress is hidden or the card is not owned; the stat
            // builders only dereference it when it is set.
            progressData = pmc.player.GetCardById(cardId);

            // An upgradable card switches the XP bar, its background and the arrow to the upgrade
            // sprites; every other case, including an unowned card, gets the normal ones.
            if (progressData != null && progressData.CanUpgrade(GameMaster.instance.MetaRuleset))
            {
                sliderFill.color = SpriteManager.instance.XPBarUpgrade;
                fillBG.sprite = SpriteManager.instance.upgradeUpgradeBG;
                levelUpArrow.sprite = SpriteManager.instance.upgradeUpgradeArrow;
            }
            else
            {
                sliderFill.color = SpriteManager.instance.XPBarNormal;
                fillBG.sprite = SpriteManager.instance.normalUpgradeBG;
                levelUpArrow.sprite = SpriteManager.instance.normalUpgradeArrow;
            }
        }

        description.text = ScriptLocalization.Get(metaCardRule.CardId + "_Description");
        manaCost.text = cardRule.ManaCost.ToString();

        SpriteManager.instance.SetCardArt(cardId, cardIcon, cardArtBG, titanDecoration);

        //clear the stats first to protect against multiple clicks
        statGrid.DestroyChildren();

        // A card that spawns a unit takes one of three layouts. If the card rule has
        // spawnedUnitLevel, the popup shows the spawned unit. If instead the unit rule has it, the
        // popup shows the unit that unit spawns, and the unit's own rows are added. Otherwise
        // there are card and unit rows with no popup. Tongue units skip the first case, and
        // EnforcerMech skips the second.
        if ((UnitId)cardRule.SpawnsUnit != UnitId.None)
        {
            var unitRule = GameMaster.instance.BattleRuleset.GetUnitRule(cardRule.SpawnsUnit);

            //set card level stats
            if (cardRule.Stats.ContainsKey("spawnedUnitLevel") && unitRule.UnitId != UnitId.Tongue && unitRule.UnitId != UnitId.TongueT5)
            {
                InitializeCardStatValues(cardRule, progressData, theCard.Level);
                
                // The level table is indexed by card level. For example, if spawnedUnitLevel[2] is
                // 3, a level-2 card shows the popup with the unit stats at index 2.
                InitializeWarriorStatPopup(unitRule, progressData, cardRule.Stats["spawnedUnitLevel"][theCard.Level] - 1); //minus one to get to the zero index of unitRule's stats
            }
            else if (unitRule.Stats.ContainsKey("spawnedUnitLevel") && unitRule.UnitId != UnitId.EnforcerMech)
            {
                InitializeCardStatValues(cardRule, progressData, theCard.Level);
                InitializeUnitStatValues(cardRule, unitRule, progressData, theCard.Level);

                var boostedUnitRule = GameMaster.instance.BattleRuleset.GetUnitRule(unitRule.SpawnsUnit);
                InitializeWarriorStatPopup(boostedUnitRule, progressData, unitRule.Stats["spawnedUnitLevel"][theCard.Level] - 1); //minus one to get to the zero index of unitRule's stats
            }
            else
            {
                InitializeCardStatValues(cardRule, progressData, theCard.Level);
                InitializeUnitStatValues(cardRule, unitRule, progressData, theCard.Level);
            }

            // For Stomper, a second set of unit rows, for the unit it spawns, is appended to the
            // same grid after its own rows.
            if((UnitId)cardRule.SpawnsUnit == UnitId.Stomper)
            {
                var berserkerRule = GameMaster.instance.BattleRuleset.GetUnitRule(unitRule.SpawnsUnit);
                InitializeUnitStatValues(cardRule, berserkerRule, progressData, theCard.Level);
            }
        }
        else
        {
            InitializeCardStatValues(cardRule, progressData, theCard.Level);
        }
        
        // Both open flags were cleared at the top, so this takes the left-pivot branch: that pivot
        // shrinks and the popup is deactivated when the tween completes.
        CloseWarriorStatsPopup();
        CheckUseButtonNecessity();
        disabler.Show();

        if (showProgress)
        {
            // Runs after Show, once the stat rows are in place.
            ShowProgressInfo(progressData, GameMaster.instance.MetaRuleset);
        }

        // Levels are zero-based in data and shown one-based: Level 0 is formatted into the
        // LevelDisplay string as 1.
        title.text = string.Format(ScriptLocalization.Get("LevelDisplay"), theCard.Level + 1) + " " + ScriptLocalization.Get(metaCardRule.CardId + "_Name");
    }

    /// <summary>
    /// Fills the XP bar and upgrade controls. For an unowned card (null progressData) it hides the
    /// reward and the button and stops there.
    /// </summary>
    private void ShowProgressInfo(Card progressData, MetaRuleset rules)
    {
        upgradeRewardContainer.SetActive(progressData != null);
        upgradeButton.gameObject.SetActive(progressData != null);
        if (progressData == null) { return; }

        progresSlider.value = progressData.ProgressBarValue(rules);
        levelProgressText.text = progressData.ProgressBarDisplayText(rules);

        // A next level exists while DisplayLevel + 1 is below the number of level rules. With 20
        // rules, display level 18 reads rule 19, and display level 19 hides the button and reward.
        if (progressData.DisplayLevel() + 1 < rules.CardLevelsRule.Count)
        {
            var nextLevelRule = rules.CardLevelsRule[progressData.DisplayLevel() + 1];
            upgradeCostText.text = nextLevelRule.UpgradeGoldCost.ToString();
            // The cost turns to the shop's can't-afford colour when the cost exceeds the player's
            // gold.
            upgradeCostText.color = nextLevelRule.UpgradeGoldCost > pmc.player.PlayerProgress.Gold ? pmc.mainMenu.Shop.cantAffordColor : pmc.mainMenu.Shop.canAffordColor;
            // "N0" prints the XP reward with group separators and no decimals, for example 1500 as
            // "1,500" in an English culture.
            upgradeRewardText.text = nextLevelRule.XPForUpgrade.ToString("N0");
            upgradeButton.gameObject.SetActive(true);
            upgradeRewardContainer.SetActive(true);
        }
        else
        {
            upgradeButton.gameObject.SetActive(false);
            upgradeRewardContainer.SetActive(false);
        }

        // When the card can't upgrade, the Button component is disabled and the button art is
        // greyed with the shared material; a null material restores the default.
        if (progressData.CanUpgrade(rules))
        {
            upgradeButton.enabled = true;
            upgradeButtonBG.material = null;
            upgradeCoin.material = null;
        }
        else
        {
            upgradeButton.enabled = false;
            upgradeButtonBG.material = grayscaleMaterial;
            upgradeCoin.material = grayscaleMaterial;
        }
    }

    /// <summary>
    /// Rebuilds the open panel for the current card, for example after player data changes. It does
    /// nothing when no card is set or the panel is hidden.
    /// </summary>
    public void RefreshUI()
    {
        if (cardId == CardId.None)
        {
            return;
        }
        
        if (!disabler.IsDisplayed)
        {
            return;
        }

        var card = pmc.player.GetCardById(cardId);
        var progData = new PublicCard { CardId = cardId };

        // The level is taken, in order of preference, from the card already displayed, then from
        // the owned card, else 0.
        if (card != null && theCard != null)
        {
            progData.Level = theCard.Level;
        }
        else if (card != null)
        {
            progData.Level = card.Level;
        }
        else
        {
            progData.Level = 0;
        }

        InitializeCardUI(progData, showProgress);
    }

    /// <summary>
    /// The use button appears only when the player owns the card, the current deck lacks it, and
    /// the main menu is on tier page 1.
    /// </summary>
    private void CheckUseButtonNecessity()
    {
        useButton.gameObject.SetActive(pmc.player.HasCard(cardId) && !pmc.player.Decks[pmc.player.CurrentDeck].ContainsCard(cardId, cardType) && GameMaster.instance.pmc.mainMenu.currentTierPage == 1);
    }

    /// <summary>
    /// Adds one grid row for each stat config that has a non-empty value for unitRule at cardLevel;
    /// metaCardRule only supplies the rarity tint. The final Initialize argument is true here,
    /// which separates unit rows from card rows.
    /// </summary>
    private void InitializeUnitStatValues(CardRule metaCardRule, UnitRule unitRule, Card card, int cardLevel)
    {
        if (GameMaster.instance == null || GameMaster.instance.BattleRuleset == null)
        {
            return;
        }

        var matchRules = GameMaster.instance.BattleRuleset.MatchRuleset;
        foreach (var config in statConfigs)
        {
            var value = Card.GetUnitStatValue(config.key, unitRule, cardLevel, matchRules);
            if (!string.IsNullOrEmpty(value))
            {
                var statUI = Instantiate(infoStatUiPrefab, statGrid);
                statUI.GetComponent<Image>().color = SpriteManager.instance.cardHighlightColor[(int)metaCardRule.Rarity];
                
                var upgrade = string.Empty;
                // Upgrade previews need both progress mode and an owned card; otherwise the row
                // shows only its value.
                if (showProgress && card != null)
                {
                    upgrade = card.UpgradeForUnitStat(config.key, GameMaster.instance.MetaRuleset, GameMaster.instance.BattleRuleset);
                }
                
                statUI.Initialize(config.key, config.icon, value, upgrade, true);
                // The spawnedUnitLevel row gets the button that opens the warrior popup and a
                // title naming the unit that unitRule spawns.
                if (config.key == "spawnedUnitLevel")
                {
                    statUI.warriorStatsButton.gameObject.SetActive(true);
                    statUI.title.text = GetWarriorLevelStatTitle((UnitId)unitRule.SpawnsUnit);
                }

                // For Zombie, Snek and Ghost, the spawn time is relabelled as a resurrect time.
                if (config.key == "spawnInMilliseconds")
                {
                    if (unitRule.UnitId == UnitId.Zombie || unitRule.UnitId == UnitId.Snek || unitRule.UnitId == UnitId.Ghost)
                    {
                        statUI.title.text = ScriptLocalization.Get("ResurrectTime");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the card-level rows in the same way as InitializeUnitStatValues, but reads the values
    /// from cardRule, uses UpgradeForStat for the preview and passes false to Initialize.
    /// </summary>
    private void InitializeCardStatValues(CardRule cardRule, Card card, int cardLevel)
    {
        if (GameMaster.instance == null || GameMaster.instance.BattleRuleset == null)
        {
            return;
        }

        var matchRules = GameMaster.instance.BattleRuleset.MatchRuleset;
        List<string> alreadyInstantiatedAttributes = new List<string>();

        foreach (var config in statConfigs)
        {
            var value = Card.GetCardStatValue(config.key, cardRule, cardLevel, matchRules);

            if (!string.IsNullOrEmpty(value))
            {
                var statUI = Instantiate(infoStatUiPrefab, statGrid);
                statUI.GetComponent<Image>().color = SpriteManager.instance.cardHighlightColor[(int)cardRule.Rarity];

                alreadyInstantiatedAttributes.Add(config.key);
                var upgrade = string.Empty;

                if (showProgress && card != null)
                {
                    upgrade = card.UpgradeForStat(config.key, GameMaster.instance.MetaRuleset, GameMaster.instance.BattleRuleset);
                }

                statUI.Initialize(config.key, config.icon, value, upgrade, false);
                if (config.key == "spawnedUnitLevel")
                {
                    statUI.warriorStatsButton.gameObject.SetActive(true);
                    statUI.title.text = GetWarriorLevelStatTitle((UnitId)cardRule.SpawnsUnit);
                }
            }
        }
    }

    /// <summary>
    /// Returns the generic spawnedUnitLevel title, with unit-specific keys for Ghost, Swordsman and
    /// Zombie.
    /// </summary>
    private string GetWarriorLevelStatTitle(UnitId unitId)
    {
        var title = ScriptLocalization.Get("spawnedUnitLevel");
        switch (unitId)
        {
            case UnitId.Ghost:
                title = ScriptLocalization.Get("NinjaLevel");
                break;
            case UnitId.Swordsman:
                title = ScriptLocalization.Get("SwordsmanLevel");
                break;
            case UnitId.Zombie:
                title = ScriptLocalization.Get("ZombieLevel");
                break;
        }

        return title;
    }

    /// <summary>
    /// Fills the fixed warriorStatUis slots in statConfigs order with the non-empty stats of
    /// unitRule at the given index, then hides the slots left over. For example, with 4 slots and 6
    /// values, the first 4 are filled and the loop stops.
    /// </summary>
    private void InitializeWarriorStatPopup(UnitRule unitRule, Card card, int cardLevel)
    {
        if (GameMaster.instance == null || GameMaster.instance.BattleRuleset == null)
        {
            return;
        }

        var matchRules = GameMaster.instance.BattleRuleset.MatchRuleset;
        warriorStatsTitle.text = ScriptLocalization.Get(unitRule.UnitId + "_Name");
        int statsPopulated = 0;

        foreach (var config in statConfigs)
        {
            var value = Card.GetUnitStatValue(config.key, unitRule, cardLevel, matchRules);
            if (!string.IsNullOrEmpty(value))
            {
                // True once statsPopulated reaches the slot count, so no slot is indexed past the
                // end of the array.
                if(warriorStatUis.Length - 1 < statsPopulated)
                {
                    break;
                }

                var upgrade = string.Empty;
                // Unlike the grid rows, an upgrade value appears here only when the owned card can
                // upgrade.
                if (showProgress && card != null && card.CanUpgrade(GameMaster.instance.MetaRuleset))
                {
                    upgrade = Card.GetUnitStatUpgradeValue(config.key, unitRule, cardLevel, matchRules);
                }

                warriorStatUis[statsPopulated].Initialize(config.key, config.icon, value, upgrade, true);
                statsPopulated++;
            }
        }

        for (int i = statsPopulated; i < warriorStatUis.Length; i++)
        {
            warriorStatUis[i].gameObject.SetActive(false);
        }
    }

    public void OnClosePress()
    {
        DisableUI();
    }

    /// <summary>
    /// Routes the card to the spell or warrior tab of the deck builder by its type, then closes the
    /// panel.
    /// </summary>
    public void OnUsePress()
    {
        if (cardType == CardType.Spell)
        {
            pmc.mainMenu.deckBuilder.spellTabUI.OnUseButtonPress(cardId);
        }
        else
        {
            pmc.mainMenu.deckBuilder.warriorTabUI.OnUseButtonPress(cardId);
        }

        DisableUI();
    }

    /// <summary>
    /// Ignored while a player or card level-up is pending or playing, and at display level 20.
    /// </summary>
    public void UpgradeCard()
    {
        if (pmc.mainMenu.levelUpPending || pmc.mainMenu.cardLevelUpPending || pmc.mainMenu.cardLevelingUp)
        {
            return;
        }
        var card = pmc.player.GetCardById(cardId);
        var currentLevel = card.DisplayLevel();
        if (currentLevel == 20)
        {
            return;
        }

        var nextLevel = currentLevel + 1;
        var upgradeCost = GameMaster.instance.MetaRuleset.GetNextCardUpgradeCost(cardId, nextLevel);
        // When gold is short, a popup offers the gems needed to cover the balance; the level-up
        // runs only from its callback, with true passed to LevelUpCard. Otherwise it runs at once
        // with false.
        if (pmc.player.PlayerProgress.Gold < upgradeCost)
        {
            var gemCost = GameMaster.instance.MetaRuleset.StoreRules.GemsRequiredForGoldBalance(upgradeCost, pmc.player.PlayerProgress);

            PurchaseCoinsForGemsPopup.instance.ShowPopup(gemCost, () =>
            {
                // The pending flag is set before LevelUpCard, and ShowCardLevelUpUI clears it
                // again.
                pmc.mainMenu.cardLevelUpPending = true;
                pmc.LevelUpCard(cardId, true);
            }, pmc);
            return;
        }

        pmc.mainMenu.cardLevelUpPending = true;
        pmc.LevelUpCard(cardId, false);
    }

    /// <summary>
    /// Skipped while a player level-up is pending; otherwise it closes any shop popup and opens the
    /// card level-up view with the XP earned.
    /// </summary>
    public void ShowUpgrade(int xpEarned)
    {
        if (pmc.mainMenu.levelUpPending)
        {
            return;
        }

        ShowCardLevelUpUI(xpEarned);
    }

    private void ShowCardLevelUpUI(int xpEarned)
    {
        pmc.mainMenu.Shop.ClosePopup();
        cardLevelUpUI.gameObject.SetActive(true);
        cardLevelUpUI.Initialize(this, cardId, pmc, xpEarned);
        pmc.mainMenu.cardLevelUpPending = false;
    }

    private void DisableUI()
    {
        // Resets the stat grid's ScrollRect to the top, since Vector2.up is normalized position
        // (0, 1). The grid's parent must carry a ScrollRect.
        statGrid.parent.GetComponent<ScrollRect>().normalizedPosition = Vector2.up;
        CloseWarriorStatsPopup();
        disabler.Hide();
    }

    public void ShowWarriorStatsPopup(RectTransform button)
    {
        // Moves the popup to the pressed button's height and keeps its current x.
        warriorStatsContainer.position = new Vector3(warriorStatsContainer.position.x, button.position.y, 0);
        warriorStatsPopup.gameObject.SetActive(true);

        // An odd unitLevelStatIndex grows the right pivot from zero, and an even one grows the
        // left; the other pivot is set to full scale and the matching flag is raised.
        if (unitLevelStatIndex % 2 == 1)
        {
            warriorRightPivotRect.localScale = new Vector3(0, 0, 0);
            warriorLeftPivotRect.localScale = new Vector3(1, 1, 1);
            warriorRightPivotRect.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack);
            rightOpen = true;
        }
        else
        {
            warriorLeftPivotRect.localScale = new Vector3(0, 0, 0);
            warriorRightPivotRect.localScale = new Vector3(1, 1, 1);
            warriorLeftPivotRect.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack);
            leftOpen = true;
        }
    }

    public void CloseWarriorStatsPopup()
    {
        // The open pivot shrinks to zero over 0.2 s, and the popup is deactivated only when the
        // tween finishes. When neither flag is set, the left branch runs.
        if (rightOpen)
        {
            warriorRightPivotRect.DOScale(new Vector3(0, 0, 0), 0.2f).SetEase(Ease.InBack).OnComplete(() =>
            {
                warriorStatsPopup.gameObject.SetActive(false);
            });
            rightOpen = false;
        }
        else
        {
            warriorLeftPivotRect.DOScale(new Vector3(0, 0, 0), 0.2f).SetEase(Ease.InBack).OnComplete(() =>
            {
                warriorStatsPopup.gameObject.SetActive(false);
            });
            leftOpen = false;
        }
    }
}
