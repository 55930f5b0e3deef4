using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the card level-up popup: the drop-in, the progress bar draining to zero, the card reveal,
/// the staggered stat rows, and then tap-to-skip or close.
/// </summary>
public class CardLevelUpUI : MonoBehaviour
{
	public PopupHandler disabler;
	public RectTransform mainRect;
	public CanvasGroup mainCanvasGroup;
	//upper, Name of the card being leveled up
	public TextMeshProUGUI cardName;
	public RectTransform cardNameRect;
	//Display Level number
	public TextMeshProUGUI cardLevel;
	//Text that shows the progress of the Card Fill
	public TextMeshProUGUI cardQty;
	//Progress Bar
	public Slider cardQtySlider;
	public RectTransform cardSliderRect;
	//rectTransform of card object
	public RectTransform cardRect;
	public Image cardFace;
	public Image cardTitan;
	public Image cardBorder;
	//An image the is prepped to the card floating in front of you to give the "fade-in" look.
	public Image cardBrightness;
	//Fade in dark background behind the card that just leveled up
	public CanvasGroup darkBackground;

	[Header("Stats")]
	//array of card stats and references
	public CardLevelUpStatUI[] statUis;

	//time for the whole UI to fade in
	public float dropInDuration;
	//The offset between the UI elements
	public float dropInOffset;
	//Size it starts at, never adjusted by anything
	public float dropInScale;
	public Ease dropInEase;

	//How long the progress bar should fill up for
	public float fillDuration;
	//After progress bar fills up, delay before showing stats/play fill shake/etc.
	public float fillDelay;
	public Ease fillEase;

	[Header("Effects")]
	//How much the card should scale up after it levels up
    public float cardPunchSize;
	//How long the pump and settle down after scale should take
	public float cardPunchDuration;

	//The delay between displaying individual upgrades
	public float statShowDelay;
	//Should be a _raycastnonUI card firework explosion effect
	public ParticleSystem levelUpEffect;
	//array for particle effects to display as the progress bar fills up 
	public ParticleSystem[] fillEffects;
	//array of effects to play when card gets leveled up 
	public ParticleSystem[] displayEffects;

	//How long the window closing animation should take
	public float closeWindowDuration;
	public Ease closeWindowScaleEase;

	[Header("Sound Effects")]
	//Index is the value of Rarity type. Use that to determine what sfx to play.
	public string[] levelUpSounds;
	public string statPopUpSound;
	public string barFillUpSfx;

    public string cardLevelUpAmbienceSfx;

	InfoPanelUI infoPanel;
	CardId cardId;
	PlayerModelCoordinator pmc;
	Card cardProgress;
	//Card start position to reference for shake
	Vector2 cardStartPos;

	int cardRarity;
	int currentQty;
	int maxQty;
	int cardStatCount;

	Sequence levelUpSequence;

	Coroutine levelUpCoroutine;

	bool canClose;
	bool sequenceSkipped;

	int pendingXP;

	public bool infoWasOpen { get; set; }

    void Awake()
	{
		// Cached once so the shakes can always put the card back at its layout position.
		cardStartPos = cardRect.anchoredPosition;

    }

	public void Initialize(InfoPanelUI infoPanelInstance, CardId infoPanelCardId, PlayerModelCoordinator infoPanelPmc, int xpEarned)
    {
		pendingXP = xpEarned;
		canClose = false;
		sequenceSkipped = false;
		cardId = infoPanelCardId;
		pmc = infoPanelPmc;
		// Turn the scroll lock on while the popup is open; CloseWindow releases it with the same
		// offset.
		pmc.mainMenu.SetScrollLock(true, -60);
		infoPanel = infoPanelInstance;
		// Record whether the info panel was open before it gets closed, so that CloseWindow knows
		// to rebuild it with the new level.
		infoWasOpen = infoPanel.gameObject.activeInHierarchy;
		infoPanel.OnClosePress();
		pmc.mainMenu.cardLevelingUp = true;
		ResetUIDisplayState();

		var ruleset = GameMaster.instance.BattleRuleset;
		var cardRule = ruleset.GetCardRule(cardId);
		//grabs the card progress
		cardProgress = pmc.player.GetCardById(cardId);
		//grab card rarity for deciding effects color, fill qty, sound fx
		cardRarity = (int)cardRule.Rarity;

		cardName.text = ScriptLocalization.Get(cardId.ToString() + "_Name");
		//the formatted display level
		cardLevel.text = string.Format(ScriptLocalization.Get("LevelDisplay"), cardProgress.DisplayLevel());

		// The length of the progress bar Fill
		currentQty = maxQty = GameMaster.instance.MetaRuleset.CardLevelCounts[cardRule.Rarity][Mathf.Min(20, cardProgress.DisplayLevel() + 1)];
		cardQty.text = currentQty + "/" + maxQty;

		SpriteManager.instance.SetCardArt(cardId, cardFace, cardBorder, cardTitan);
		for (var i = 0; i < statUis.Length; i++)
		{
			statUis[i].gameObject.SetActive(false);
			statUis[i].revealer.SetActive(false);
		}

		// Card stats fill the slots first, then unit stats continue from the returned count, so
		// the slots stay contiguous from index 0.
		cardStatCount = InitializeCardStats(cardRule, cardProgress);

		//If the card shows a unit, grab the unit id and display those stat upgrades.
		if((UnitId)cardRule.SpawnsUnit != UnitId.None)
        {
			var unitRule = GameMaster.instance.BattleRuleset.GetUnitRule(cardRule.SpawnsUnit);
			cardStatCount = InitializeUnitStats(unitRule, cardProgress, cardStatCount);

			//set additional upgrades when found
			if (unitRule.SpawnsUnit != 0)
			{
				var horseUnitRule = GameMaster.instance.BattleRuleset.GetUnitRule(unitRule.SpawnsUnit);
				cardStatCount = InitializeUnitStats(horseUnitRule, cardProgress, cardStatCount);
			}
		}

		// levelUpSounds, fillEffects and displayEffects are all indexed by rarity, so each array
		// needs an entry for every rarity value.
		AudioManager.instance.PlayUISound(levelUpSounds[cardRarity]);

		StartLevelUpSequence();

        AudioManager.instance.PlayNewMusic(cardLevelUpAmbienceSfx);

        disabler.Show();
        HeaderStatAnimationUI.instance.CancelUpdateXPDisplay();
    }

    void StartLevelUpSequence()
    {
        // Kill any earlier sequence so a re-initialize doesn't leave two sequences tweening the
        // same objects.
        if (levelUpSequence != null)
        {
			levelUpSequence.Kill();
			levelUpSequence = null;
        }

		levelUpSequence = DOTween.Sequence();

		//fade in background and ui
		mainCanvasGroup.alpha = 0;
		var canvasGroup = mainCanvasGroup.DOFade(1, dropInDuration);
		levelUpSequence.Append(canvasGroup);

		//Drop in Card name
		cardNameRect.localScale = Vector3.one * dropInScale;
		var nameObject = cardNameRect.DOScale(1, dropInDuration).SetEase(dropInEase);
		levelUpSequence.Join(nameObject);

		//drop in progress bar
		cardSliderRect.localScale = Vector3.one * dropInScale;
		var barObject = cardSliderRect.DOScale(1, dropInDuration + dropInOffset).SetEase(dropInEase);
		levelUpSequence.Join(barObject);

		//drop in card
		cardRect.localScale = Vector3.one * dropInScale;
		var cardObject = cardRect.DOScale(1, dropInDuration + dropInOffset * 2).SetEase(dropInEase);
		levelUpSequence.Join(cardObject);

		//Add successfull level up additions to progress bar
		var tween = cardQtySlider.DOValue(0, fillDuration).SetEase(fillEase).OnPlay(() =>
		{
			AudioManager.instance.PlayUISound(barFillUpSfx, true);
            levelUpEffect.gameObject.SetActive(true);
			levelUpEffect.Play();
		});
		levelUpSequence.Append(tween);

		//display textual update of progress qty
		var phantom = DOTween.To(() => currentQty, x => currentQty = x, 0, fillDuration).
			SetEase(fillEase).OnUpdate(() =>
			 {
				 cardQty.text = currentQty + "/" + maxQty;
			 });
		levelUpSequence.Join(phantom);

		//shake the card object
		var cardShake = cardRect.DOShakeAnchorPos(fillDuration, 10, 30, 90).SetEase(fillEase).OnComplete(() =>
		{
			cardRect.anchoredPosition = cardStartPos;
		});
		levelUpSequence.Join(cardShake);


		//removes the white highlight, ready for the "reveal" of the card
		var brightnessObject = cardBrightness.DOColor(Color.white, fillDuration).SetEase(fillEase).OnComplete(() =>
		{
			cardBrightness.color = Color.black;

			for (var i = 0; i < fillEffects.Length; i++)
			{
				fillEffects[i].Stop();
			}

			displayEffects[cardRarity].gameObject.SetActive(true);
            displayEffects[cardRarity].Play();

            // Only the main shake is left untracked by the sequence; ResetUIDisplayState later
            // resets its anchored position.
            mainRect.DOShakeAnchorPos(0.3f, 24, 15, 90, true);

			//display level, update once the card has been filled up
			cardLevel.text = string.Format(ScriptLocalization.Get("LevelDisplay"), cardProgress.DisplayLevel() + 1);
		});
		levelUpSequence.Join(brightnessObject);

		var darkBrightessObject = darkBackground.DOFade(1, fillDuration).SetEase(fillEase).OnComplete(() =>
		{
			darkBackground.alpha = 0;

        });
		levelUpSequence.Join(darkBrightessObject);


		// Appended, so it runs after every fill tween above. Closing stays blocked until this
		// punch completes; a tap before then skips instead.
		var localScaleObject = cardRect.DOPunchScale(Vector3.one * cardPunchSize, cardPunchDuration).OnComplete(() =>
			{
				canClose = true;
				if (TutorialUI.instance != null)
				{
					TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.CardUpgraded);
				}
			});
		levelUpSequence.Append(localScaleObject);

		fillEffects[cardRarity].gameObject.SetActive(true);
		fillEffects[cardRarity].Play();

		levelUpSequence.Play();

		//start display the upgrades for each stats
		levelUpCoroutine = StartCoroutine(LevelUpSequence());
	}

	IEnumerator LevelUpSequence()
    {
		// Wait for the drop-in and the fill to finish before revealing stats. This must be kept in
		// step with the durations used in StartLevelUpSequence.
		yield return new WaitForSeconds(fillDuration + fillDelay + dropInDuration + dropInOffset * 2);

		//show stat upgrades, count depends on how many stats the card increments
		var statsShown = 0;

		while(statsShown < cardStatCount)
        {
			statUis[statsShown].gameObject.SetActive(true);
            statUis[statsShown].ShowStat();
			AudioManager.instance.PlayUISound(statPopUpSound);
			statsShown++;
			yield return new WaitForSeconds(statShowDelay);
		}		
	}
	
	/// <summary>
	/// If a long animation is happening, then the player clicks at the screen, just skip the sequence.
	/// </summary>
	void SkipLevelUpSequence()
    {
        if (!sequenceSkipped)
        {
			sequenceSkipped = true;
			canClose = true;
			if (TutorialUI.instance != null)
			{
				TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.CardUpgraded);
			}

			//stops sequence and puts everything where it's supposed to be
			ResetUIDisplayState();
			cardQtySlider.value = 0;
			cardQty.text = 0 + "/" + maxQty;
			displayEffects[cardRarity].gameObject.SetActive(true);
			displayEffects[cardRarity].Play();

			mainRect.DOShakeAnchorPos(0.3f, 24, 15, 90, true);

			cardLevel.text = string.Format(ScriptLocalization.Get("LevelDisplay"), cardProgress.DisplayLevel() + 1);
            for (var i = 0; i < cardStatCount; i++)
			{
				statUis[i].ShowStat(false);
			}
		}			
	}

	void StopLevelUpEffects()
    {
		for (var i = 0; i < fillEffects.Length; i++)
		{
			fillEffects[i].Stop();
			fillEffects[i].Clear();
			fillEffects[i].gameObject.SetActive(false);
		}

		for (var i = 0; i < displayEffects.Length; i++)
		{
			displayEffects[i].Stop();
			displayEffects[i].Clear();
			displayEffects[i].gameObject.SetActive(false);
		}

		levelUpEffect.Stop();
		levelUpEffect.gameObject.SetActive(false);
	}

	/// <summary>
	/// Activates the Stat slots that the card levelling up uses. Skips the rest.
	/// </summary>
	int InitializeCardStats(CardRule cardRule, Card card)
    {
		if (GameMaster.instance == null || GameMaster.instance.BattleRuleset == null)
		{
			return 0;
		}

		var matchRuleset = GameMaster.instance.BattleRuleset.MatchRuleset;
		var statCount = 0;
		//Test for each possible stat that the levelling card has, ex: health, defense, freeze, etc. 
		foreach (var statConfig in infoPanel.statConfigs)
        {
			var key = statConfig.key;
			var value = Card.GetCardStatValue(key, cardRule, card.Level, matchRuleset);
			if (!string.IsNullOrEmpty(value))
			{
				//Check if it's upgradable
				var upgrade = card.UpgradeForStat(key, GameMaster.instance.MetaRuleset, GameMaster.instance.BattleRuleset);
				if (!string.IsNullOrEmpty(upgrade))
				{
					//get card stat value for next level up as well
					var endValue =  Card.GetCardStatValue(key, cardRule, card.Level + 1, matchRuleset);

					//1. string key, qty number included
					//2. Icon
					//3. Value of stat before upgrade
					//4. Upgraded value
					statUis[statCount].Initialize(key, statConfig.icon, value, upgrade, endValue);
					statUis[statCount].gameObject.SetActive(true);
					statUis[statCount].revealer.SetActive(false);

					statCount++;

					// Stop once every slot is used, because extra upgradable stats have nowhere to
					// go.
					if (statCount >= statUis.Length)
					{
						break;
					}
				}
			}
		}

		return statCount;
    }

	/// <summary>
	/// Initialize in a similar way. Card levelling up spawns a unit and that unit has stats that increment with a card level. Initializes the slot after the card's possible upgrades.
	/// </summary>
	int InitializeUnitStats(UnitRule unitRule, Card card, int statUICount)
	{
		// This returns 0 rather than statUICount, which also discards the count of card stats
		// passed in.
		if (GameMaster.instance == null || GameMaster.instance.BattleRuleset == null)
		{
			return 0;
		}

		var matchRuleset = GameMaster.instance.BattleRuleset.MatchRuleset;
		foreach (var statConfig in infoPanel.statConfigs)
		{
			var key = statConfig.key;
			var value = Card.GetUnitStatValue(key, unitRule, card.Level, matchRuleset);
			if (!string.IsNullOrEmpty(value))
			{
				//Check if it's upgradable
				var upgrade = card.UpgradeForUnitStat(key, GameMaster.instance.MetaRuleset, GameMaster.instance.BattleRuleset);
				if (!string.IsNullOrEmpty(upgrade))
				{
					var endValue = Card.GetUnitStatValue(key, unitRule, card.Level + 1, matchRuleset);
					if (statUICount >= statUis.Length)
					{
						break;
					}
					statUis[statUICount].Initialize(key, statConfig.icon, value, upgrade, endValue);
					statUis[statUICount].gameObject.SetActive(true);
					statUis[statUICount].revealer.SetActive(false);
					statUICount++;

					// statUICount may already equal statUis.Length when this is called, so the
					// write above is guarded as well.
					if (statUICount >= statUis.Length)
					{
						break;
					}
				}
			}
		}

		return statUICount;
	}

	public void CloseWindow()
    {
		// Ignore the close when the popup is inactive. A close during the animation is turned into
		// a skip.
		if(!gameObject.activeSelf)
        {
			return;
        }

        if (!canClose)
        {
			SkipLevelUpSequence();
			return;
        }

		//Prevents the scrollview from snapping back and become draggable
		pmc.mainMenu.SetScrollLock(false, -60);

		if (infoWasOpen)
        {
			//Get the leveled up card progress
			cardProgress = pmc.player.GetCardById(cardId);

			//make a card publiccard
			var publicCard = new PublicCard
			{
				CardId = cardId,
				Level = cardProgress.Level
			};

			//update the info panel with the newly updated card
			pmc.mainMenu.infoPanel.InitializeCardUI(publicCard, true);
		}

		StopLevelUpEffects();

		StartCoroutine(CloseWindowSequence());

		if (TutorialUI.instance != null)
		{
			TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.CardUpgradeUIClosed);
		}
		//attempt to grab the most updated player progress while card level up ui closes (but regardless since this "leveledUp pop-up" window is on top).
		pmc.RefreshRemotePlayer(pmc.player);
		//update the info panel since the in-memory deck in info panel is stale
		pmc.mainMenu.infoPanel.RefreshUI();

		AudioManager.instance.PlayNewMusic(AudioManager.instance.mainMenuMusic);
    }

	IEnumerator CloseWindowSequence()
    {
		// Clear canClose so repeated presses during the fade-out can't start the close again; they
		// get routed to the skip, which sequenceSkipped may already block.
		canClose = false;
		pmc.mainMenu.RefreshXp(true);

		mainRect.DOScale(0.9f, closeWindowDuration).SetEase(closeWindowScaleEase);
		mainCanvasGroup.DOFade(0, closeWindowDuration);

		yield return new WaitForSeconds(closeWindowDuration);

		//resets pos,rotations, and everything to do with the UI
		ResetUIDisplayState();

        if (HeaderStatAnimationUI.instance != null)
        {
            // The pending XP is animated only after the popup has faded, flying from the info
            // panel's upgrade reward container.
            HeaderStatAnimationUI.instance.AnimateXP(pendingXP, HeaderStatAnimationUI.instance.mainMenu.infoPanel.upgradeRewardContainer.transform.position, pmc.mainMenu.prevXP);
        }

        pmc.mainMenu.cardLevelingUp = false;
        disabler.Hide();
	}
 
	public void ResetUIDisplayState()
    {
        // The coroutine handle is not cleared after stopping, and stopping a finished coroutine is
        // harmless.
        if(levelUpCoroutine != null)
        {
			StopCoroutine(levelUpCoroutine);
		}

        if (levelUpSequence != null)
        {
			levelUpSequence.Kill();
			levelUpSequence = null;
		}

		mainRect.anchoredPosition = Vector2.zero;
		mainRect.localScale = Vector3.one;
		mainCanvasGroup.alpha = 1;
		darkBackground.alpha = 0;
		cardBrightness.color = Color.black;
		// A slider value of 1 is the full bar the fill tween drains from.
		cardQtySlider.value = 1;
		cardRect.localScale = Vector3.one;
		cardRect.anchoredPosition = cardStartPos;

		for (var i = 0; i < fillEffects.Length; i++)
		{
			fillEffects[i].Stop();
		}

		for (var i = 0; i < displayEffects.Length; i++)
		{
			displayEffects[i].Stop();
		}
	}

	//for going back from the card level up screen
	public void OnBackButtonPress()
    {
		// Forcing canClose skips the skip path, so the back button always closes even
		// mid-animation.
		canClose = true;
		StopAllCoroutines();
		CloseWindow();
    }
}
