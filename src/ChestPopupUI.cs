using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ChestPopupUI : MonoBehaviour
{
    public RectTransform mainRect;
    [Header("Chest Drop")]
    public PopupHandler disabler;
    public GameObject chestContainer;
    public ChestUI chestUI;
    public Animator chestAnimator;
    public float chestDropDuration;
    public float chestOpenDelay;
    public float chestOpenDuration;
    public Transform chestEffectParent;
    public ParticleSystem[] chestEffects;
    public ParticleSystem megaOfferCardEffect;
    public string megaOfferCardSound;

    [Header("Face Down Card")]
    public float faceDownArrangeDuration = 0.5f;
    public float faceDownArrangeDelaySpread = 0.3f;
    public float faceDownMaxAngle = 30.0f;
    public float faceDownMaxWidth = 400.0f;
    public float faceDownMaxOffset = 20.0f;
    public AnimationCurve faceDownOffsetCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);
    public RectTransform faceDownCardPrefab;
    public RectTransform faceDownParent;

    [Header("Card Flipping")]
    public GameObject flipCard;
    public Animator flipCardAnimator;
    public Image flipCardFace;
    public Image flipCardBorder;
    public Image flipCardTitan;
    public TextMeshProUGUI flipCardQuantity, flipCardNameText, flipCardRarityText;
    public CanvasGroup flipCardNameGroup;
    public Canvas flipCardCanvas;
    public Image flipCardNameGlow;
    public float flipGoldDarken, flipCardDarken, flipNewDarken;
    public float flipBeginDuration, flipGoldShowDuration, flipCardShowDuration, flipTitanShowDuration, flipCompleteDuration;
    public Transform flipEffectsParent;
    public ParticleSystem[] flipEffects;
    public ParticleSystem[] newCardEffects;
    public CanvasGroup newCardBackground;

    [Header("Card Reward Display")]
    public ParticleSystem chestOpenGoldParticles;
    public ParticleSystem chestOpenGemParticles;
    public ParticleSystem upgradeCadeParticles;
    public Sequence rewardCardPunchSequence;
    public Sequence upgradeAvailableSequence;
    public AnimationCurve rewardLableAnimationCurve;
    public AnimationCurve upgradeCardLableAnimationPunchCurve;
    public ParticleSystem recieveCoinBursts;
    public ParticleSystem levelCardLableEffects;
    public GameObject rewardContainer;
    public GameObject rewardCard;
    public RectTransform rewardInfo;
    public RectTransform rewardProgress;
    public RectTransform rewardCardNumbers;
    public RectTransform rewardCardSliderBox;
    public TextMeshProUGUI rewardCardQuantity;
    public TextMeshProUGUI cardNameLabel;
    public TextMeshProUGUI cardRarityLabel;
    public TextMeshProUGUI cardLevelLabel;
    public Image cardFace;
    public Image cardTitan;
    public Image cardBorder;
    public Color goldRewardBorderColor, gemRewardBorderColor;

    //Card Counter
    public GameObject cardCounter;
    public TextMeshProUGUI cardQtyLabel;
    public Slider cardQtySlider;
    public Image cardQtyFill, cardQtyFillBG;
    public RectTransform upgradeLabel;
    public RectTransform upgradeLabelGlow;

    //Gold Counter
    public GameObject goldCounter;
    public Text goldQtyLabel;

    //Gem Counter
    public GameObject gemCounter;
    public Text gemQtyLabel;

    public ParticleSystem[] displayEffects;
    public float fillDuration;
    public Ease fillEase;
    public float fillDelay;
    public float punchDuration, punchSize;

    public float cardStackRotation, cardStackPosition;
    public RectTransform rewardCoinPrefab;

    public string[] openChestSounds;
    public string placeFaceDownCardSound, drawCardSound;
    public string[] flipCardSounds, newCardSounds;
    public string placeCardSound;
    public string[] placeCardImpactSounds;
    public string barFillUpSfx, chestOpenAmbienceSfx;
    public string goldSfx, gemSfx, cardIncreaseSfx, upgradeAvailableSound;

    private int currentGold, goldDiff;
    private int currentGem, gemDiff;
    private int currentCardQty, rewardCardQty;

    private int previousBounceNumber;

    //state tracking fields
    private bool canShowChest;
    private bool chestHidden;
    private bool chestDropping;
    private bool chestOpenPending;
    private bool chestOpening;
    private bool waitingForReward;
    private bool cardStackDisplayed;
    private bool goldDisplayed;
    private bool gemsDisplayed;
    private bool rewardQtyBouncing;
    private bool newCardShowing;
    private bool upgradeAvailablePlaying;
    private bool autoFlipPending;

    List<CardRewardObject> cardDiff = new List<CardRewardObject>();
    List<List<CardRewardObject>> cardDiffDraft = new List<List<CardRewardObject>>();
    List<List<int>> cardDraftChoices = new List<List<int>>();
    List<RectTransform> faceDownCards = new List<RectTransform>();
    List<RectTransform> collectedCards = new List<RectTransform>();
    List<CardRewardObject> cardQueue = new List<CardRewardObject>();
    List<ChestOpenPayload> chestQueue = new List<ChestOpenPayload>();
    int chestId, prestigeTier;
    Player player;

    ParticleSystem chestEffect, currentFlipEffect;
    Coroutine arrangeCardsCoroutine, autoFlipCardCoroutine;
    bool cardFlipping;
    Coroutine cardFlipCoroutine;
    Color[] flipCardOverlayColors;
    RectTransform flipCardNameRect;
    SpecialOfferUI offerSource;
    Tweener textTween, slideTween, bounceTween;
    Tweener rewardInfoSlide;
    Tweener flipCardNameFade, flipCardNameScale, upgradeCardLableScale;

    [Header("Draft")]
    public DraftChoiceUI draftButtonPrefab;
    public RectTransform draftButtonParent;
    public GameObject draftLabel;
    List<DraftChoiceUI> draftChoiceButtons = new List<DraftChoiceUI>();
    public float draftButtonFlipDuration;
    public AnimationCurve draftButtonSelectMove;
    bool draftSelectionPending;

    public void QueueRewards(List<CardRewardObject> cards, List<ChestOpenPayload> chests, Player player, SpecialOfferUI offerSource = null)
    {
        cardQueue.Clear();
        chestQueue.Clear();
        this.offerSource = offerSource;

        if (cards.Count <= 0 && chests.Count <= 0 && offerSource != null)
        {
            offerSource.carousel.FinishSpecialOfferRewardAnimation(offerSource);
            this.offerSource = null;
            return;
        }

        cardQueue.InsertRange(0, cards);
        chestQueue.InsertRange(0, chests);
        ShowNextQueuedReward(player);
    }

    void ShowNextQueuedReward(Player player)
    {
        
        if(GameMaster.instance == null || GameMaster.instance.pmc == null)
        {
            return;
        }
        if (cardQueue.Count > 0)
        {
            InitializeCardReward(cardQueue[0], player);
            cardQueue.RemoveAt(0);
        }
        else if (chestQueue.Count > 0)
        {
            Initialize(chestQueue[0].ChestId, 0);
            ReceiveChestReward(chestQueue[0].Reward, player);
            chestQueue.RemoveAt(0);
        }
        else
        {
            GameMaster.instance.pmc.mainMenu.challengeUI.challengeProgressUI.SetDividerCanvases(true);
            if (offerSource != null)
            {
                
                offerSource.carousel.FinishSpecialOfferRewardAnimation(offerSource);
                offerSource = null;
            }
            
        }
    }

    public void Initialize(int chestId, int prestigeTier)
    {
        ResetStateTrackingFields();
        if (chestEffect != null)
        {
            Destroy(chestEffect.gameObject);
        }
        if (faceDownCards != null && faceDownCards.Count > 0)
        {
            for (int i = faceDownCards.Count - 1; i >= 0; --i)
            {
                Destroy(faceDownCards[i].gameObject);
            }
            faceDownCards.Clear();
        }
        this.prestigeTier = prestigeTier;
        this.chestId = chestId;
        canShowChest = true;
        SetupUI();
    }


	public void InitializeCardReward(CardRewardObject cardReward, Player player)
	{
        ResetStateTrackingFields();
        canShowChest = false;
        chestHidden = true;
        SetupUI();
        waitingForReward = false;
		this.player = player;
		goldDiff = 0;
		gemDiff = 0;
		currentGold = player.PlayerProgress.Gold;
		currentGem = player.PlayerProgress.Gems;
		//quickly remove other queued chest rewards from current gold
		if (chestQueue != null && chestQueue.Count > 0)
		{
			foreach (ChestOpenPayload chestReward in chestQueue)
			{
				currentGold -= chestReward.Reward.Gold;
				currentGem -= chestReward.Reward.Gems;
			}
		}
        cardDiff = new List<CardRewardObject>();
        cardDiff.Add(cardReward);
		cardDiffDraft = new List<List<CardRewardObject>>();
		megaOfferCardEffect.Play();
        AudioManager.instance.PlayUISound(megaOfferCardSound, 1);
        mainRect.DOShakeAnchorPos(0.3f, strength: 24f, vibrato: 15, randomness: 90);
        FillFacedownCards();
	}

    public void SetupUI()
    {
        flipCardOverlayColors = new Color[7];
        for (int i = 0; i < flipCardOverlayColors.Length; ++i)
        {
            if (i == 0)
            {
                flipCardOverlayColors[i] = goldRewardBorderColor;
            }
            else if (i == 1)
            {
                flipCardOverlayColors[i] = gemRewardBorderColor;
            }
            else
            {
                flipCardOverlayColors[i] = SpriteManager.instance.cardRarityColor[(i - 2)];
            }
        }
        flipCardNameRect = flipCardNameGroup.GetComponent<RectTransform>();
        
        for (int i = collectedCards.Count - 1; i >= 0; --i)
        {
            GameObject cardToDestroy = collectedCards[i].gameObject;
            collectedCards.RemoveAt(i);
            Destroy(cardToDestroy);
        }
        if (chestEffect != null)
        {
            Destroy(chestEffect.gameObject);
        }
        ShowUI();
        AudioManager.instance.PlayNewMusic(chestOpenAmbienceSfx);
    }

    public void ReceiveChestReward(ChestReward chestReward, Player player)
    {
        bool chestWithDraftChoice = chestReward != null && chestReward.CardRewardChoices != null && chestReward.CardRewardChoices.Count > 0;
        if (chestWithDraftChoice)
        {
            cardDraftChoices.Add(new List<int>());
        }
        if (chestReward != null && chestReward.CardRewards != null && chestReward.CardRewards.Count < 1 && !chestWithDraftChoice) //if there are card options, assume there are no card rewards
        {
            new WebTraceMessage().Send("Client: Chest Reward Missing", "Client tried to open a chest, but there were no reward cards");
        }
        if (chestReward == null)
        {
            return;
        }
        waitingForReward = false;
        this.player = player;
        goldDiff = chestReward.Gold;
        gemDiff = chestReward.Gems;
        cardDiff = chestReward.CardRewards;
        cardDiffDraft = chestReward.CardRewardChoices;
        currentGold = chestWithDraftChoice ? player.PlayerProgress.Gold : player.PlayerProgress.Gold - goldDiff;
        currentGem = player.PlayerProgress.Gems - gemDiff;
        //quickly remove other queued chest rewards from current gold
        if (chestQueue != null && chestQueue.Count > 0)
        {
            foreach (ChestOpenPayload chestQueueReward in chestQueue)
            {
                if (chestQueueReward.Reward != chestReward)
                {
                    currentGold -= chestQueueReward.Reward.Gold;
                    currentGem -= chestQueueReward.Reward.Gems;
                }
            }
        }

        if (chestDropping)
        {
            chestOpenPending = true;
        }
        else
        {
            OnChestOpenBegin();
        }
    }

    public void ResetStateTrackingFields()
    {
        goldDiff = 0;
        gemDiff = 0;
        chestHidden = false;
        chestDropping = false;
        chestOpening = false;
        waitingForReward = false;
        cardFlipping = false;
        cardStackDisplayed = false;
        goldDisplayed = false;
        gemsDisplayed = false;
        rewardQtyBouncing = false;
        newCardShowing = false;
        previousBounceNumber = 0;
        autoFlipPending = false;
        if (cardDiff != null)
        {
            cardDiff.Clear();
        }
        if (cardDiffDraft != null)
        {
            cardDiffDraft.Clear();
        }
    }

    public void ShowUI()
    {
        if (GameMaster.instance == null || GameMaster.instance.pmc == null)
            return;
        GameMaster.instance.pmc.mainMenu.SetScrollLock(true, -70);
        disabler.Show();

        ResetUIDisplayState();

        if (canShowChest)
        {
            chestContainer.SetActive(true);
            chestUI = SpriteManager.instance.ReplaceChestUI(chestId, prestigeTier, chestUI);
            chestAnimator.SetTrigger("DropInChest");
            chestDropping = true;
            waitingForReward = true;
            StartCoroutine(DropChest());
        }
        else
        {
            chestContainer.SetActive(false);
        }
    }

    
    public void OnNextClick()
    {
        if (chestDropping || chestOpening || waitingForReward || autoFlipPending || draftSelectionPending)
        {
            return;
        }

        if (newCardShowing)
        {
            newCardShowing = false;
            if (currentFlipEffect != null)
            {
                Destroy(currentFlipEffect.gameObject);
            }
        }
        else if (faceDownCards.Count > 0)
        {
            if (cardFlipping)
            {
                OnCardFlipComplete();
            }
            else
            {
                OnCardFlipBegin();
            }
        }
        else
        {
            if (cardFlipping)
            {
                OnCardFlipComplete();
            }
            else
            {
                CloseUI();
            }
        }
    }

    public void CloseIfNotDrafting()
    {
        if (cardDiffDraft != null && cardDiffDraft.Count > 0 && (cardDiffDraft[0].Count > 0))
        {
            return;
        }
        CloseUI();
    }

    public void CloseUI()
    {
        if (GameMaster.instance == null || GameMaster.instance.pmc == null)
        {
            return;
        }
        if (cardDraftChoices.Count > 0)
        {
            if (cardQueue.Count == 0 && chestQueue.Count == 0)
            {
                new ApplyDraftChoices().Send(cardDraftChoices);
                cardDraftChoices.Clear();
            }
        }
        draftLabel.SetActive(false);
        GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -70);
        disabler.Hide();
        AudioManager.instance.PlayNewMusic(AudioManager.instance.mainMenuMusic);
        TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ChestUnlockUIClosed);
        TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ChestUnlockUIClosed);
        upgradeAvailableSequence.Kill();

        //These just get destroyed when it's done opening. Usually they are all destroyed already unless you're closing the UI during the middle of drawing cards.
        if (faceDownCards != null && faceDownCards.Count > 0)
        {
            for (int i = faceDownCards.Count - 1; i >= 0; --i)
            {
                GameObject cardToDestroy = faceDownCards[faceDownCards.Count - 1].gameObject;
                cardToDestroy.SetActive(false);
                faceDownCards.RemoveAt(faceDownCards.Count - 1);
                Destroy(cardToDestroy);
            }
        }

        ShowNextQueuedReward(player);
        GameMaster.instance.pmc.mainMenu.RefreshUIs(true);
    }

    private IEnumerator DropChest()
    {
        AudioManager.instance.PlayUISound(openChestSounds[chestId], 1);
        yield return new WaitForSeconds(chestDropDuration);
        chestDropping = false;

        if (chestOpenPending)
        {
            OnChestOpenBegin();
        }
    }

    public void OnChestOpenBegin()
    {
        if(gameObject.activeInHierarchy)
            StartCoroutine(OpenChest());
    }

    private IEnumerator OpenChest()
    {
        chestDropping = false;
        chestOpenPending = false;
        chestOpening = true;
        chestAnimator.SetTrigger("OpenChest");
        yield return new WaitForSeconds(chestOpenDelay);
        ShowOpenChest();
        yield return new WaitForSeconds(chestOpenDuration - chestOpenDelay);
        OnChestOpenEnd();
    }

    private void ShowOpenChest()
    {
        chestEffect = Instantiate(chestEffects[chestId], chestEffectParent);
        chestEffect.transform.localPosition = Vector3.zero;
        chestEffect.transform.localScale = Vector3.one;
        chestEffect.Play();
        mainRect.DOShakeAnchorPos(0.3f, strength: 24f, vibrato: 15, randomness: 90);
        FillFacedownCards();
        chestUI.ShowChestOpen();
    }

    public void OnChestOpenEnd()
    {
        chestOpening = false;
    }

    private IEnumerator HideChest()
    {
        chestHidden = true;
        chestAnimator.SetTrigger("HideChest");
        yield return new WaitForSeconds(0.5f);
        chestContainer.SetActive(false);
    }

    public void FillFacedownCards()
    {
        bool draftAvailable = cardDiffDraft != null && cardDiffDraft.Count > 0;
        int faceDownCount = cardDiff.Count + (goldDiff == 0 ? 0 : 1) + (gemDiff == 0 ? 0 : 1) + (draftAvailable ? cardDiffDraft[0].Count : 0);

        for (int i = 0; i < faceDownCount; ++i)
        {
            RectTransform faceDownCard = Instantiate(faceDownCardPrefab, faceDownParent);
            faceDownCard.localScale = Vector3.one;
            faceDownCard.anchoredPosition = new Vector2(0.0f, -200.0f);
            faceDownCards.Add(faceDownCard);
            AudioManager.instance.PlayUISound(placeFaceDownCardSound, 1);
        }

        ArrangeFaceDownCards();
    }

    private void ArrangeFaceDownCards()
    {
        faceDownParent.gameObject.SetActive(true);
        float delaySpread = faceDownArrangeDelaySpread / (float)(faceDownCards.Count);

        for (int i = 0; i < faceDownCards.Count; ++i)
        {
            float percent = i / (float)(faceDownCards.Count - 1);

            //special positions for 1 and 2 cards
            if (faceDownCards.Count == 1)
                percent = 0.5f;
            else if (faceDownCards.Count == 2)
                percent = (i + 1) * 0.33f;

            float posX = Mathf.Lerp(-faceDownMaxWidth, faceDownMaxWidth, percent);
            float posY = Mathf.Lerp(-faceDownMaxOffset, 0.0f, faceDownOffsetCurve.Evaluate(percent));
            int sequenceIndex = faceDownCards.Count - i - 1;
            faceDownCards[i].DOAnchorPos(new Vector2(posX, posY), faceDownArrangeDuration, true).SetDelay(sequenceIndex * delaySpread);
            faceDownCards[i].DOLocalRotate(new Vector3(0, 0, Mathf.Lerp(faceDownMaxAngle, -faceDownMaxAngle, percent)), faceDownArrangeDuration).SetDelay(sequenceIndex * delaySpread);
            faceDownCards[i].DOScale(1, faceDownArrangeDuration).SetDelay(sequenceIndex * delaySpread);
        }

        if (!canShowChest)
        {
            if (autoFlipCardCoroutine != null)
            {
                autoFlipPending = false;
                StopCoroutine(autoFlipCardCoroutine);
                autoFlipCardCoroutine = null;
            }
            autoFlipCardCoroutine = StartCoroutine(AutoFlipCard());
        }
    }

    private IEnumerator AutoFlipCard()
    {
        autoFlipPending = true;
        yield return new WaitForSeconds(faceDownArrangeDuration + faceDownArrangeDelaySpread);
        autoFlipPending = false;
        if (!cardFlipping)
        {
            OnNextClick();
        }
    }

    public void OnCardFlipBegin()
    {
        if (!chestHidden)
        {
            StartCoroutine(HideChest());
        }
        faceDownParent.gameObject.SetActive(true);

        GameObject cardToDestroy = faceDownCards[faceDownCards.Count - 1].gameObject;
        cardToDestroy.SetActive(false);
        faceDownCards.RemoveAt(faceDownCards.Count - 1);
        Destroy(cardToDestroy);
        upgradeAvailableSequence.Kill();
        ArrangeFaceDownCards();

        bool gold = goldDiff != 0 && !goldDisplayed;
        bool gems = gemDiff != 0 && !gemsDisplayed;
        bool cardDraft = cardDiffDraft != null && cardDiffDraft.Count > 0 && !gold && !gems && (cardDiff == null || cardDiff.Count == 0);
        if (!cardDraft)
        {
            cardFlipCoroutine = StartCoroutine(FlipRewardCard());
        }
        else
        {
            StartCoroutine(ShowDraftChoices());
        }

    }

    IEnumerator ShowDraftChoices()
    {
        draftSelectionPending = true;
        foreach (Transform oldButton in draftButtonParent)
        {
            Destroy(oldButton.gameObject);
        }
        draftChoiceButtons.Clear();
        for (int i = 0; i < cardDiffDraft.Count; ++i)
        {
            if (cardDiffDraft[i].Count > 0)
            {
                DraftChoiceUI newDraftChoice = Instantiate(draftButtonPrefab, draftButtonParent);
                draftChoiceButtons.Add(newDraftChoice);
                newDraftChoice.Initialize(this, i, cardDiffDraft[i][0]);
                newDraftChoice.button.enabled = false;
            }
        }
        for (int i = 0; i < draftChoiceButtons.Count; ++i)
        {
            DraftChoiceUI draftChoiceButton = draftChoiceButtons[i];
            draftChoiceButton.rect.anchoredPosition = new Vector2(50f, 350f);

            float maxWidth = 0f;
            switch (draftChoiceButtons.Count)
            {
                case 2:
                    maxWidth = 135f;
                    break;
                case 3:
                    maxWidth = 230f;
                    break;
            }
            float percent = i / (float)(draftChoiceButtons.Count - 1);
            float posX = Mathf.Lerp(-maxWidth, maxWidth, percent);
            draftChoiceButton.rect.DOAnchorPos(new Vector2(posX, 120f), draftButtonFlipDuration).SetEase(Ease.InOutBack);
            draftChoiceButton.rect.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -10f));
            draftChoiceButton.rect.DORotate(Vector3.zero, draftButtonFlipDuration);
            draftChoiceButton.cardBack.enabled = true;
            draftChoiceButton.rect.DOScaleX(0, draftButtonFlipDuration * 0.5f).SetEase(Ease.InQuad).OnComplete(() =>
            {
                draftChoiceButton.cardBack.enabled = false;
                draftLabel.SetActive(true);
            });
            draftChoiceButton.rect.DOScaleX(1, draftButtonFlipDuration * 0.5f).SetEase(Ease.OutQuad).SetDelay(draftButtonFlipDuration * 0.5f);
        }
        yield return new WaitForSeconds(draftButtonFlipDuration);
        foreach (var draftChoiceButton in draftChoiceButtons)
        {
            draftChoiceButton.button.enabled = true;
        }
    }

    public void OnCardDraftChoiceClick(int choice)
    {
        draftLabel.SetActive(false);
        cardDraftChoices[cardDraftChoices.Count - 1].Add(choice);
        draftSelectionPending = false;
        for (int i = 0; i < draftChoiceButtons.Count; ++i)
        {
            DraftChoiceUI draftChoiceButton = draftChoiceButtons[i];
            draftChoiceButton.button.enabled = false;
            if (i == choice)
            {
                draftChoiceButton.rect.DOScale(1.3f, flipBeginDuration).SetEase(draftButtonSelectMove);
                draftChoiceButton.rect.DOAnchorPos(new Vector2(0f, 120f), flipBeginDuration).OnComplete(() => Destroy(draftChoiceButton.gameObject));
            }
            else
            {
                draftChoiceButton.rect.DOScale(0.5f, flipBeginDuration).SetEase(Ease.OutQuad);
                draftChoiceButton.GetComponent<CanvasGroup>().DOFade(0, flipBeginDuration).SetEase(Ease.OutQuad);
                draftChoiceButton.rect.DOAnchorPos(new Vector2(draftChoiceButton.rect.anchoredPosition.x, 0f), flipBeginDuration).OnComplete(() => Destroy(draftChoiceButton.gameObject));
            }
        }
        
        if (cardDiff == null)
        {
            cardDiff = new List<CardRewardObject>();
        }
        else
        {
            cardDiff.Clear();
        }
		cardDiff.Add(cardDiffDraft[choice][0]);
		foreach (var item in cardDiffDraft)
		{
            if (item.Count > 0)
            {
                item.RemoveAt(0);
            }
		}
        flipCardCanvas.enabled = false;
        cardFlipCoroutine = StartCoroutine(FlipRewardCard());
    }

    private IEnumerator FlipRewardCard()
    {
        cardFlipping = true;
        newCardShowing = false;
        flipCard.SetActive(true);

        int rewardType = 0; //0 = gold, 1 = gem, 2 = common, 3 = rare, 4 = epic, 5 = mystical
        bool newCard = false;
        float flipDarken = 0f;
        float flipShowDuration = 1.0f;

        if (goldDiff != 0 && !goldDisplayed)
        {
            flipCardFace.sprite = SpriteManager.instance.goldCardSprite;
            flipCardFace.material = null;
            flipCardBorder.color = goldRewardBorderColor;
            flipCardBorder.sprite = SpriteManager.instance.cardRarityBorder[0];
            flipCardBorder.material = null;
            flipCardTitan.gameObject.SetActive(false);
            flipCardQuantity.text = "x"+goldDiff;
            flipCardNameRect.gameObject.SetActive(false);
            flipDarken = flipGoldDarken;
            flipShowDuration = flipGoldShowDuration;
        }
        else if (gemDiff != 0 && !gemsDisplayed)
        {
            flipCardFace.sprite = SpriteManager.instance.gemCardSprite;
            flipCardFace.material = null;
            flipCardBorder.color = gemRewardBorderColor;
            flipCardBorder.sprite = SpriteManager.instance.cardRarityBorder[0];
            flipCardBorder.material = null;
            flipCardTitan.gameObject.SetActive(false);
            flipCardQuantity.text = "x" + gemDiff;
            flipCardNameRect.gameObject.SetActive(false);
            flipDarken = flipGoldDarken;
            flipShowDuration = flipGoldShowDuration;
            rewardType = 1;
        }
        else
        {
            if (cardDiff.Count < 1)
            { //Safety check
                Debug.LogError("Client tried to flip a card in a chest, but the card list is empty");
                new WebTraceMessage().Send("Client: Flip Card Error", "Client tried to flip a card in a chest, but the card list is empty");
                CloseUI();
                yield break; //Just ignore the card and close
            }

			CardRewardObject cardReward = cardDiff[0];
            CardId cardId = cardReward.CardId;
            var ruleset = GameMaster.instance.MetaRuleset;
            var cardRule = ruleset.GetCardRule(cardId);

            flipCardQuantity.text = "x"+cardReward.Quantity;
            flipCardNameText.text = ScriptLocalization.Get(cardRule.CardId+"_Name");
            flipCardNameGlow.color = SpriteManager.instance.cardRarityColor[(int)cardRule.Rarity];
            flipCardRarityText.text = ScriptLocalization.Get("Rarity_"+(int)cardRule.Rarity);
            flipCardRarityText.color = SpriteManager.instance.cardRarityColor[(int)cardRule.Rarity];
            flipCardNameRect.localScale = new Vector3(0.5f, 1.0f, 1.0f);
            flipCardNameGroup.alpha = 0;
            flipCardNameRect.gameObject.SetActive(true);
            flipDarken = flipCardDarken;
            flipShowDuration = flipCardShowDuration;

            //kill old tweeners that haven't finished
            if (flipCardNameScale != null)
            {
                flipCardNameScale.Kill();
                flipCardNameScale = null;
            }
            flipCardNameScale = flipCardNameRect.DOScaleX(1,0.5f).SetEase(Ease.OutBack).SetDelay(flipBeginDuration).Play();

            //kill old tweeners that haven't finished
            if (flipCardNameFade != null)
            {
                flipCardNameFade.Kill();
                flipCardNameFade = null;
            }
            flipCardNameFade = flipCardNameGroup.DOFade(1,0.5f).SetDelay(flipBeginDuration).Play();

            if (cardReward.NewCard)
            {
                newCard = true;
                flipDarken = flipNewDarken;
                flipCardQuantity.text = ScriptLocalization.Get("New Card");
                for (int i = 0; i < displayEffects.Length; ++i)
                {
                    displayEffects[i].Stop();
                }
            }


            SpriteManager.instance.SetCardArt(cardId, flipCardFace, flipCardBorder, flipCardTitan);

            if (cardRule.Rarity == Rarity.Titan)
            {
                flipShowDuration = flipTitanShowDuration;
            }
            rewardType = 2 + (int)cardRule.Rarity;
        }

        flipCardAnimator.SetTrigger("Flip");
        flipCardAnimator.SetBool("Complete", false);

        if (rewardInfoSlide != null)
        {
            rewardInfoSlide.Kill();
            rewardInfoSlide = null;
        }
        rewardInfoSlide = rewardInfo.DOAnchorPosX(750, flipBeginDuration);
        AudioManager.instance.PlayUISound(drawCardSound, 1);
        yield return new WaitForSeconds(flipBeginDuration);

        flipCardCanvas.enabled = true;
        rewardInfo.gameObject.SetActive(false);
        PlayFlipEffects(rewardType, newCard);

        mainRect.DOShakeAnchorPos(0.5f, strength: 32f, vibrato: 20, randomness: 90);
        newCardBackground.gameObject.SetActive(true);
        newCardBackground.alpha = 0;

        if (newCard)
        {
            newCardShowing = true;
            newCardBackground.DOFade(flipDarken, 0.5f);
        }
        else
        {
            newCardBackground.DOFade(flipDarken, 0.2f);
            yield return new WaitForSeconds(flipShowDuration);
        }

        while (newCardShowing)
        {
            yield return null;
        }
        flipCardAnimator.SetBool("Complete", true);
        newCardBackground.DOFade(0, flipCompleteDuration);

        //kill old tweeners that haven't finished
        if (flipCardNameFade != null)
        {
            flipCardNameFade.Kill();
            flipCardNameFade = null;
        }
        flipCardNameFade = flipCardNameGroup.DOFade(0, flipCompleteDuration).Play();

        AudioManager.instance.PlayUISound(placeCardSound, 1);
        yield return new WaitForSeconds(flipCompleteDuration);
        OnCardFlipComplete();
    }

    private void PlayFlipEffects(int rewardType, bool newCard)
    {
        currentFlipEffect = Instantiate(newCard ? newCardEffects[rewardType] : flipEffects[rewardType], flipEffectsParent);
        currentFlipEffect.transform.localPosition = Vector3.zero;
        currentFlipEffect.transform.localScale = Vector3.one;
        currentFlipEffect.Play();
        AudioManager.instance.PlayUISound(newCard ? newCardSounds[rewardType] : flipCardSounds[rewardType], 1);
    }

    public void OnCardFlipComplete()
    {
        ResetUIDisplayState();
        if (cardFlipCoroutine != null)
        {
            StopCoroutine(cardFlipCoroutine);
        }
        cardFlipping = false;
        faceDownParent.gameObject.SetActive(true);
        rewardContainer.SetActive(true);
        rewardCard.SetActive(true);
        rewardInfo.gameObject.SetActive(true);
        rewardInfo.anchoredPosition = Vector2.zero;
        rewardQtyBouncing = false;

        if (cardStackDisplayed)
        {
            GameObject newCollected = Instantiate(rewardCard, rewardContainer.transform);
            newCollected.SetActive(true);
            newCollected.GetComponent<Canvas>().sortingLayerName = "Default";
            RectTransform newCollectedRect = newCollected.GetComponent<RectTransform>();
            newCollectedRect.SetSiblingIndex(rewardCard.GetComponent<RectTransform>().GetSiblingIndex());
            collectedCards.Add(newCollectedRect);
            ShiftCollectedCards();
        }
        else
        {
            cardStackDisplayed = true;
        }

        int soundIndex = 0;

        mainRect.DOShakeAnchorPos(0.2f, strength: 16f, vibrato: 15, randomness: 90);

        if (goldDiff != 0 && !goldDisplayed)
        {
            ShowGoldReward();
        }
        else if (gemDiff != 0 && !gemsDisplayed)
        {
            soundIndex = 1;
            ShowGemReward();
        }
        else if (cardDiff != null && cardDiff.Count > 0)
        {
            CardId card = cardDiff[0].CardId;
            var ruleset = GameMaster.instance.MetaRuleset;
            var cardRule = ruleset.GetCardRule(card);
            soundIndex = 2 + (int)cardRule.Rarity;
            ShowCardReward();
        }
        AudioManager.instance.PlayUISound(placeCardImpactSounds[soundIndex], 1);
    }

    private void ShiftCollectedCards()
    {
        Vector2 collectedPos = rewardCard.GetComponent<RectTransform>().anchoredPosition;
        foreach (RectTransform prevCollected in collectedCards)
        {
            prevCollected.DOLocalRotate(new Vector3(0, 0, Random.Range(-cardStackRotation, cardStackRotation)), 0.25f);
            prevCollected.DOAnchorPos(collectedPos + new Vector2(Random.Range(-cardStackPosition, cardStackPosition), Random.Range(-cardStackPosition, cardStackPosition)), 0.25f);
        }
    }

    public void ShowGoldReward()
    {
        goldDisplayed = true;
        goldCounter.SetActive(true);
        cardRarityLabel.gameObject.SetActive(false);
        cardLevelLabel.gameObject.SetActive(false);
        cardTitan.gameObject.SetActive(false);
        rewardCardQuantity.text = "x" + goldDiff;
        cardBorder.color = goldRewardBorderColor;
        cardBorder.sprite = SpriteManager.instance.cardRarityBorder[0];
        cardBorder.material = null;
        cardFace.sprite = SpriteManager.instance.goldCardSprite;
        cardFace.material = null;
        cardNameLabel.text = ScriptLocalization.Get("Gold");
        cardNameLabel.color = goldRewardBorderColor;
        goldQtyLabel.text = string.Format("{0:n0}", currentGold);

        chestOpenGoldParticles.Play();

        previousBounceNumber = currentGold;
        textTween = DOTween.To(() => currentGold, x => currentGold = x, currentGold + goldDiff, 2f).SetDelay(fillDelay).OnComplete(OnGoldOpenEnd).OnUpdate(() =>
        {
            goldQtyLabel.text = string.Format("{0:n0}", currentGold);
            if (!rewardQtyBouncing && previousBounceNumber != currentGold)
            {
                rewardQtyBouncing = true;
                bounceTween = rewardProgress.DOPunchScale(new Vector3(punchSize, punchSize, punchSize), punchDuration, 10, 1).OnComplete(() => {
                    rewardQtyBouncing = false;
                    previousBounceNumber = currentGold;
                    recieveCoinBursts.Play();
                });
                AudioManager.instance.PlayUISound(goldSfx, true);
            }
        });
        displayEffects[0].Play();
    }

    public void OnGoldOpenEnd()
    {
        chestOpenGoldParticles.Stop();
    }

    public void ShowGemReward()
    {
        gemsDisplayed = true;
        gemCounter.gameObject.SetActive(true);
        cardRarityLabel.gameObject.SetActive(false);
        cardLevelLabel.gameObject.SetActive(false);
        cardTitan.gameObject.SetActive(false);
        rewardCardQuantity.text = "x" + gemDiff;
        cardBorder.color = gemRewardBorderColor;
        cardBorder.sprite = SpriteManager.instance.cardRarityBorder[0];
        cardBorder.material = null;
        cardFace.sprite = SpriteManager.instance.gemCardSprite;
        cardFace.material = null;
        cardNameLabel.text = ScriptLocalization.Get("Gems");
        cardNameLabel.color = gemRewardBorderColor;
        gemQtyLabel.text = string.Format("{0:n0}", currentGem);

        chestOpenGemParticles.Play();

        previousBounceNumber = currentGem;
        textTween = DOTween.To(() => currentGem, x => currentGem = x, currentGem + gemDiff, 2f).SetDelay(fillDelay).OnComplete(OnGemsOpenEnd).OnUpdate(() =>
        {
            gemQtyLabel.text = string.Format("{0:n0}", currentGem);
            if (!rewardQtyBouncing && previousBounceNumber != currentGem)
            {
                rewardQtyBouncing = true;
                bounceTween = rewardProgress.DOPunchScale(new Vector3(punchSize, punchSize, punchSize), punchDuration, 10, 1).OnComplete(() => {
                    rewardQtyBouncing = false;
                    previousBounceNumber = currentGem;
                    chestOpenGemParticles.Play();
                });
                AudioManager.instance.PlayUISound(gemSfx, true);
            }
        });
        displayEffects[1].Play();
    }

    public void OnGemsOpenEnd()
    {
        chestOpenGemParticles.Stop();
    }

    public void ShowCardReward()
	{
		CardRewardObject cardReward = cardDiff[0];
		bool hasDraft = cardDiffDraft != null && cardDiffDraft.Count > 0;
        cardCounter.SetActive(true);
        CardId cardId = cardReward.CardId;
        var ruleset = GameMaster.instance.MetaRuleset;
        var cardRule = ruleset.GetCardRule(cardId);
        int cardLevel = 1;
        currentCardQty = 0;
        int finalQty = cardReward.Quantity;
        rewardCardQty = cardReward.Quantity;
        foreach (var card in player.PlayerProgress.Cards)
        {
            if (cardId == card.CardId)
            {
                if (!hasDraft)
                {
                    currentCardQty = card.Quantity - rewardCardQty;
                    finalQty = card.Quantity;
                }
                else
                {
                    currentCardQty = card.Quantity;
                    finalQty = card.Quantity + rewardCardQty;
                }
                cardLevel = card.DisplayLevel();
            }
        }

        //Quickly remove other queued card rewards from the current qty
        if ((cardQueue != null && cardQueue.Count > 0) || (chestQueue != null && chestQueue.Count > 0))
        {
            if (cardQueue != null && cardQueue.Count > 0)
            {
                foreach (CardRewardObject crw in cardQueue)
                {
                    if (crw.CardId == cardId)
                    {
                        currentCardQty -= crw.Quantity;
                    }
                }
            }
            if (chestQueue != null && chestQueue.Count > 0)
            {
                foreach (ChestOpenPayload chestReward in chestQueue)
                {
                    foreach (CardRewardObject crw in chestReward.Reward.CardRewards)
                    {
                        if (crw.CardId == cardId)
                        {
                            currentCardQty -= crw.Quantity;
                        }
                    }
                }
            }
        }

        int nextlevelcount = ruleset.CardLevelCounts[cardRule.Rarity][Mathf.Min(20, cardLevel + 1)];
        rewardCardQuantity.text = "x" + rewardCardQty;

        SpriteManager.instance.SetCardArt(cardId, cardFace, cardBorder, cardTitan);

        if (cardReward.NewCard)
        {
            rewardCardQuantity.text = ScriptLocalization.Get("New Card");
        }

        cardNameLabel.text = ScriptLocalization.Get(cardRule.CardId + "_Name");

        if (cardLevel == 20)
        {
            cardQtyLabel.text = ScriptLocalization.Get("MaxedOut") + " (" + currentCardQty + ")";
            cardQtySlider.normalizedValue = 1;
        }
        else
        {
            cardQtyLabel.text = currentCardQty + "/" + nextlevelcount;
            cardQtySlider.normalizedValue = (currentCardQty*1f) / (nextlevelcount*1f);
            slideTween = cardQtySlider.DOValue((finalQty*1f) / (nextlevelcount*1f), fillDuration).SetEase(fillEase).SetDelay(fillDelay).OnPlay(() => {
                AudioManager.instance.PlayUISound(barFillUpSfx, true);
            }).Play();
        }

        cardRarityLabel.text = ScriptLocalization.Get("Rarity_" + (int)cardRule.Rarity);
        cardRarityLabel.color = SpriteManager.instance.cardRarityColor[(int)cardRule.Rarity];
        cardLevelLabel.text = string.Format(ScriptLocalization.Get("LevelDisplay"), cardLevel);
        cardLevelLabel.color = SpriteManager.instance.cardRarityColor[(int)cardRule.Rarity];

        //kill old tweeners that haven't finished
        if (upgradeAvailableSequence != null)
        {
            upgradeAvailableSequence.Kill();
            upgradeAvailableSequence = null;
        }
        upgradeAvailablePlaying = false;
        ShowUpgradeAvailable(currentCardQty, nextlevelcount, currentCardQty);
        int prevCardQty = currentCardQty;

        previousBounceNumber = currentCardQty;
        textTween = DOTween.To(() => currentCardQty, x => currentCardQty = x, finalQty, fillDuration).SetDelay(fillDelay).SetEase(fillEase).OnUpdate(() => {
            ShowUpgradeAvailable(currentCardQty, nextlevelcount, prevCardQty);
            prevCardQty = currentCardQty;

            if(cardLevel == 20)
            {
                cardQtyLabel.text = ScriptLocalization.Get("MaxedOut") + " (" + currentCardQty + ")";
            }
            else
            {
                cardQtyLabel.text = currentCardQty + "/" + nextlevelcount;
            }

            if (!rewardQtyBouncing && previousBounceNumber != currentCardQty)
            {
                rewardQtyBouncing = true;
                rewardCardSliderBox.localScale = Vector3.one;
                rewardCardSliderBox.DOPunchScale(new Vector3(punchSize * 1.2f, punchSize * 1.2f, punchSize * 1.2f), punchDuration, 10, 1).SetDelay(0.04f);
                rewardCardNumbers.localScale = Vector3.one;
                bounceTween = rewardCardNumbers.DOPunchScale(new Vector3(punchSize * 2, punchSize * 2, punchSize * 2), punchDuration, 10, 1).OnComplete(() => {
                    rewardQtyBouncing = false;
                    previousBounceNumber = currentCardQty;
                });
                AudioManager.instance.PlayUISound(cardIncreaseSfx, true);
            }
        });
        cardDiff.Remove(cardReward); //This just removes the first element of the list
		displayEffects[2 + (int)cardRule.Rarity].Play();
	}

    void ShowUpgradeAvailable(int currentCardQty, int nextLevelCount, int prevCardQty)
    {
        if (currentCardQty < nextLevelCount)
        {
            cardQtyFill.color = SpriteManager.instance.XPBarNormal;
            cardQtyFillBG.sprite = SpriteManager.instance.normalUpgradeBG;
            upgradeLabel.gameObject.SetActive(false);
        }
        else
        {
            cardQtyFill.color = SpriteManager.instance.XPBarUpgrade;
            cardQtyFillBG.sprite = SpriteManager.instance.upgradeUpgradeBG;
            upgradeLabel.gameObject.SetActive(true);
            if (!upgradeAvailablePlaying)
            {
                upgradeAvailablePlaying = true;

                //label pop
                upgradeLabel.localScale = Vector3.one * 1.2f;

                //idle for after button label pops (looks nice)
                upgradeLabelGlow.localScale = Vector3.one;
                upgradeAvailableSequence = DOTween.Sequence();
                var punchTween = upgradeLabelGlow.DOPunchScale(new Vector3(0.02f, 0.02f, 0.02f), 0.4f, 0, 0).OnComplete(() =>
                {
                    levelCardLableEffects.Play();
                });
                upgradeAvailableSequence.Append(punchTween);
                upgradeAvailableSequence.AppendInterval(0.8f);
                upgradeAvailableSequence.SetLoops(-1);
                upgradeAvailableSequence.Pause();
                if (prevCardQty < nextLevelCount)
                {
                    upgradeCadeParticles.Play();
                    upgradeLabel.localScale = Vector3.zero;

                    upgradeLabel.DOScale(1.2f, 0.35f).SetEase(rewardLableAnimationCurve).SetDelay(0.55f).OnComplete(() => {
                        upgradeAvailableSequence.Play();
                    });
                    AudioManager.instance.PlayUISound(upgradeAvailableSound, 1);
                }
                else 
                {
                    upgradeAvailableSequence.Play();
                }
            }
        }
    }

    public void ResetUIDisplayState()
    {
        mainRect.anchoredPosition = Vector2.zero;
        rewardCard.SetActive(false);
        rewardProgress.localScale = Vector3.one;
        cardRarityLabel.gameObject.SetActive(true);
        cardLevelLabel.gameObject.SetActive(true);
        cardNameLabel.color = Color.white;
        if (textTween != null)
        {
            textTween.Kill();
            textTween = null;
        }
        if (slideTween != null)
        {
            slideTween.Kill();
            slideTween = null;
        }
        if (bounceTween != null)
        {
            bounceTween.Kill();
            bounceTween = null;
        }
        if (rewardInfoSlide != null)
        {
            rewardInfoSlide.Kill();
            rewardInfoSlide = null;
        }
        if (flipCardNameScale != null)
        {
            flipCardNameScale.Kill();
            flipCardNameScale = null;
        }
        if (flipCardNameFade != null)
        {
            flipCardNameFade.Kill();
            flipCardNameFade = null;
        }
        cardCounter.SetActive(false);
        goldCounter.SetActive(false);
        gemCounter.gameObject.SetActive(false);
        rewardInfo.anchoredPosition = Vector2.zero;
        rewardContainer.SetActive(false);
        faceDownParent.gameObject.SetActive(false);
        newCardBackground.gameObject.SetActive(false);
        flipCard.SetActive(false);
        flipCardNameRect.gameObject.SetActive(false);
        if (currentFlipEffect != null)
        {
            Destroy(currentFlipEffect.gameObject);
        }
        for (int i = 0; i < displayEffects.Length; ++i)
        {
            displayEffects[i].Stop();
        }
    }

}
