/*
 * Shows one card in the player's hand and animates it between fixed heights: resting, staged,
 * playing, hidden and a below-the-hand start point for draws. Each height is a multiple of the
 * card's own height, and DOTween moves the anchored y position between them. The position
 * animations first stop the running motion tweens, so two of them never fight over the card. When
 * a play or discard animation completes, it starts the draw animation, so the slot visibly
 * refills. Pointer and drag input goes through the static currentDragObject, so only the card
 * being dragged scrolls the cameras in Update and ends the drag. The isStaged, isHidden and
 * isPlaying flags decide what a tap or drag does.
 */
#region ================= Namespaces

using System;
using UnityEngine;
using UnityEngine.UI;


using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;

using DG.Tweening;
using TMPro;
using UnityEngine.EventSystems;

#endregion

/// <summary>
/// Unity's event system calls the pointer-up and drag handlers on this object, and OnBeginDrag
/// routes through the same tap logic as a plain press.
/// </summary>
public class CardUI : MonoBehaviour, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    //Components of the card
    public GameplayUI gameUI;
    public Image cardBorder;
    public Image titanBorder;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI manaCostText;
    public TextMeshProUGUI levelText;
    public Image cardArt;
    public Image cardEffectIcon;

    public Image dissolveMask;
    public Image dissolveColor;

    public Image manaGlow;

    /// <summary>
    /// Indexes both gameContext.playerProfiles and the mana manager, so it must match the seat
    /// whose deck and mana this card reads.
    /// </summary>
    int playerId;
    
    //These are used if def cards.
    public int cardIndex;
    
    //Current animation booleans
    bool isStaging, isUnstaging, isDrawing, isDiscarding, isPlaying;

    //AnimGraph variables
    public float stageunstageAnimDuration = 0.25f;
    public float drawdiscardAnimDuration = 0.25f;
    public float playAnimDuration = 0.25f;
    public float hidingAnimDuration = 0.25f;
    public float hidingDarkenPercent = 0.5f;
    
    public Ease stageEase, unstageEase, drawEase, discardEase, playYPosEase, playAlphaEase, hideEase;
    
    //Specific animation variables for the elixir burst.
    public float manaPopTweenSize = 0.15f;
    public float manaPopTweenDuration = 0.15f;

    //These will be multiplied by the height of the UI in offset
    float stagingHeightMultipler = 0.75f;
    float playingHeightMultipler = 1.25f;
    float defaultHeightMutliplier = 0.25f;
    float hidingHeightMutliplier = 0.125f;
    /// <summary>
    /// A negative multiplier puts the draw start point below the anchor, e.g. a 200-unit card
    /// starts at -50 and rises to the resting height of 50.
    /// </summary>
    float startingHeightMultiplier = -0.25f;
    
    //Tween storage
    Tween stageTween, unstageTween, drawTween, discardTween;
    Sequence playTweenSequence;
    Tween playTweenYPos, playTweenAlpha;
    Tween dissolveTweenAlpha, dissolveTweenColor;
    Sequence darkenTweenSequence;
    Tween hideTweenYPos, hideTweenDarkenArt, hideTweenDarkenTitle, hideTweenDarkenCost;
    
    public CardId cardId { get; set; }

    public bool isStaged { get; private set; }

    bool isHidden;
    public bool isPlayable { get; set; }
    bool playLock;
    /// <summary>
    /// Starts at -1 so the first SetPortraitCooldownRadial call always writes, because real fill
    /// values are never negative.
    /// </summary>
    float lastCooldownValue = -1;

    public RectTransform uiTrans;
    public CanvasGroup uiCanvG;

    public CanvasGroup borderCanvasGroup;
    
    public ParticleSystem playCardEffect;
    public Transform playCardEffectOrigin; // Testing hook for where the play effect should show up.

    public Image portraitCooldown;
    CardRule cardRule;
    GameSimulationContext context;
    public CanvasGroup tutorialHighlight;
    private Tweener highlightPulse;

    /// <summary>
    /// Static and shared by every card: it holds the one card being dragged, and each card's
    /// OnDrag, OnEndDrag and Update return early unless it is that card.
    /// </summary>
    public static GameObject currentDragObject;
    bool draggingUp;
    bool draggingDown;
    Vector2 lastPos;
    bool dragCancel;
    Rarity cardRarity;

    /// <summary>
    /// These three fields tell a quick tap apart from a real drag when the drag ends.
    /// </summary>
    float dragStartTime;
    Vector2 dragStartPos;
    bool passedDragThreshold;

    public void SetBasePosition()
    {
        // Keeps the current x and moves the card straight to resting height, with no tween.
        uiTrans.anchoredPosition = new Vector2(uiTrans.anchoredPosition.x, uiTrans.sizeDelta.y * defaultHeightMutliplier);
        
    }

    // This will return a scaling factor based on the aspect ratio of the user's screen is.
    public float screenAspectRatioFactor
    {
        // A 1920x1080 screen gives 1.777 / 3, about 0.59.
        get { return (float)Screen.width / (float)Screen.height / 3.0f; } // 3.0f seemed like a reasonable scale that I picked with my eyes.
    }

    void Awake()
    {
        // The auto-property is declared at the end of the class and would default to false, which
        // would block every press and drag.
        interactable = true;
    }

    void OnEnable()
    {
        // A disabled card could keep stale drag flags, and clearing the static drag object here
        // clears it for all cards. The scale reset undoes a punch tween cut off mid-way.
        draggingDown = false;
        draggingUp = false;
        dragCancel = false;
        currentDragObject = null;
        portraitCooldown.transform.parent.localScale = Vector3.one;
    }

    public void LoadCardUI(CardId card, CardRule rule, GameSimulationContext gameContext, int playerId)
    {
        // context is null only before the first load, so the draw animation plays here only once.
        // Later refills get their draw from the play and discard completion handlers.
        if (context == null)
        {
            StartCardDrawingAnimation();   
        }

        //Set the context
        this.playerId = playerId;
        context = gameContext;
        cardId = card;
        cardRule = rule;
        cardRarity = rule.Rarity;
        // While the play animation runs, the old art and text stay on the card that is dissolving.
        if (isPlaying == false)
        {
            SpriteManager.instance.SetCardArt(cardId, cardArt, cardBorder, titanBorder);

            manaCostText.text = rule.ManaCost.ToString();
            // Scans the active deck for this card id to find its level. If nothing matches,
            // levelText keeps its previous value, and if the id appears twice, the last match
            // wins.
            for (int i = 0; i < gameContext.playerProfiles[playerId].ActiveDeck.SpellCards.Length; i++)
            {
                if (gameContext.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId == cardId)
                {
                    // Stored levels are zero-based, so a stored level of 2 shows as 3 through the
                    // localized "LevelDisplay" format.
                    levelText.text = String.Format(I2.Loc.ScriptLocalization.Get("LevelDisplay"), gameContext.playerProfiles[playerId].ActiveDeck.SpellCards[i].Level + 1);
                }
            }
            titleText.text = I2.Loc.ScriptLocalization.Get(rule.CardId + "_Name");
        }
        // With one Xbox controller connected, only player 1's cards show the icon. Player 0 needs
        // two or more.
        if (playerId == 0 && XboxControllerCount() > 1)
        {
            cardEffectIcon.gameObject.SetActive(true);
        }
        else if (playerId == 1 && XboxControllerCount() > 0)
        {
            cardEffectIcon.gameObject.SetActive(true);
        }
        else
        {
            cardEffectIcon.gameObject.SetActive(false);
        }
        // A freshly loaded card starts unplayable: gray text, darkened art and no mana glow, until
        // the caller marks it playable.
        SetIsPlayableVisuals(false);
    }

    int XboxControllerCount()
    {
        string[] names = Input.GetJoystickNames();

        int count = 0;
        for (int x = 0; x < names.Length; x++)
        {
            // Empty joystick slots are skipped, and the "XBOX" match is case-sensitive.
            if (string.IsNullOrEmpty(names[x]) == false && names[x].Contains("XBOX"))
            {
                count += 1;
            }
        }
        return count;
    }

    #region Animation
    public void PlayCard()
    {
        TryPlayCard(false);
    }

    public void TryPlayCard(bool hotkeyActivated)
    {
        // The card does not stage itself here. It asks gameUI to display it by index and marks
        // that a play is pending.
        gameUI.DisplayCard(cardIndex);
        gameUI.WaitingForCardToBePlayed = true;
    }

    /// <summary>Checks whether the player has enough mana for this card.</summary>
    /// <returns>Whether the player has enough mana.</returns>
    public bool HaveManaForCard()
    {
        // Available mana is total minus spent. With 5.4 total and 2 spent, 3.4 remains, so a cost
        // of 3 passes and a cost of 4 fails.
        return cardRule.ManaCost <= context.manaManager.GetPlayerManaFloat(playerId) - context.manaManager.GetPlayerSpentManaFloat(playerId);
    }

    public int GetManaCost()
    {
        return cardRule.ManaCost;
    }

    public bool CardSpawnsUnit()
    {
        // Casting SpawnsUnit to UnitId turns the rule's value into the enum. None means the card
        // spawns nothing.
        return (UnitId)cardRule.SpawnsUnit != UnitId.None;
    }

    public bool CardPlayableZoneRestricted()
    {
        // Unit-spawning cards are zone-restricted unless listed below. Cards that spawn nothing
        // are unrestricted except Portal and Boulder.
        if ((UnitId)cardRule.SpawnsUnit != UnitId.None)
        {
            switch(cardRule.CardId)
            {
                case CardId.TitanKiller:
                case CardId.CorruptedPool:
                case CardId.Tentacle:
                case CardId.Ninjutsu:
                case CardId.BramblePatch:
                case CardId.Landmines:
                    return false;
                default:
                    return true;
                    
            }
        }
        else
        {
            switch (cardRule.CardId)
            {
                case CardId.Portal:
                case CardId.Boulder:
                    return true;
                default:
                    return false;
            }
        }
    }

    public bool CardZoneIsWholeField()
    {
        // Only FireStorm targets the whole field. Every other card id falls through to false.
        switch (cardRule.CardId)
        {
            case CardId.FireStorm:
                return true;
        }
        return false;
    }
    
    #region Staging
    public void StartCardStagingAnimation()
    {
        KillAllMotionTweens();
        // A 200-unit card staged with unitButtonTweenHeight 40 rises to 200 * 0.75 + 40 = 190.
        stageTween = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * stagingHeightMultipler + gameUI.unitButtonTweenHeight, stageunstageAnimDuration).SetEase(stageEase);
        stageTween.Play();
        gameUI.LowerUnitButtonContainer(true);
        // The argument tells the emote UI whether a drag is in progress.
        gameUI.LowerEmoteUI(currentDragObject != null);
        isStaged = true;
        AudioManager.instance.PlayUISound(gameUI.stageCardSfx);
        // highlightPulse is set only while this card has a tutorial highlight, so staging a
        // highlighted card ends all tutorial card highlights.
        if (TutorialUI.instance != null && highlightPulse != null)
        {
            TutorialUI.instance.StopCardHighlights();
        }
    }

    public void StartCardUnstagingAnimation()
    {
        KillAllMotionTweens();
        unstageTween = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * defaultHeightMutliplier, stageunstageAnimDuration).SetEase(unstageEase);
        unstageTween.Play();
        isStaged = false;
        AudioManager.instance.PlayUISound(gameUI.unstageCardSfx);
    }
    #endregion

    #region Drawing
    public void StartCardDrawingAnimation()
    {

        // Jumps below the hand and restores full alpha and opaque black dissolve images, undoing
        // the fade left by a play animation, before tweening up.
        uiTrans.anchoredPosition = new Vector2(uiTrans.anchoredPosition.x, uiTrans.sizeDelta.y * startingHeightMultiplier);
        uiCanvG.alpha = 1;
        dissolveMask.color = Color.black;
        dissolveColor.color = Color.black;

        KillAllMotionTweens();
        // SetUpdate(true) runs the draw on unscaled time, so it still finishes when Time.timeScale
        // is 0.
        drawTween = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * defaultHeightMutliplier, drawdiscardAnimDuration).SetEase(drawEase).SetUpdate(true);
        drawTween.Play();
        isStaged = false;
        AudioManager.instance.PlayUISound(gameUI.drawCardSfx);
    }
    #endregion

    #region Discarding
    public void StartCardDiscardingAnimation()
    {
        KillAllMotionTweens();
        // The discard only tweens back to resting height. Its OnComplete then chains the draw from
        // below, so the card appears to be replaced.
        discardTween = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * defaultHeightMutliplier, drawdiscardAnimDuration).SetEase(discardEase).OnComplete(() => { OnDiscardAnimComplete(); } );
        discardTween.Play();
        isStaged = false;
        AudioManager.instance.PlayUISound(gameUI.discardCardSfx);
    }

    public void OnDiscardAnimComplete()
    {
        StartCardDrawingAnimation();
    }
    #endregion

    #region Playing
     
    public void StartCardPlayingAnimation()
    {
        isPlaying = true;
        KillAllMotionTweens();

        // The three tweens are joined, so they run in parallel. The sequence completes when all of
        // them end, since each uses playAnimDuration.
        playTweenSequence = DOTween.Sequence();
        playTweenYPos = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * playingHeightMultipler + gameUI.unitButtonTweenHeight, playAnimDuration).SetEase(playYPosEase);
        dissolveTweenAlpha = dissolveMask.DOFade(0, playAnimDuration).SetEase(playAlphaEase);
        dissolveTweenColor = dissolveColor.DOFade(0, playAnimDuration).SetEase(playAlphaEase);

        playTweenSequence.Join(playTweenYPos);
        playTweenSequence.Join(dissolveTweenAlpha);
        playTweenSequence.Join(dissolveTweenColor);
        // The completion handler snaps the card back and starts the draw, so this sequence must
        // not be killed with completion if that chain is unwanted.
        playTweenSequence.OnComplete(() => OnPlayAnimComplete());
        playTweenSequence.Play();

        isStaged = false;
        AudioManager.instance.PlayUISound(gameUI.playCardSfx);


        // The spark effect is spawned only when both the origin and the prefab are assigned.
        if (playCardEffectOrigin != null && gameUI.playCardEffectPrefab != null)
        {
            var effect = GameObject.Instantiate(gameUI.playCardEffectPrefab, playCardEffectOrigin.position, playCardEffectOrigin.rotation);
            // Parenting to the card's parent keeps the effect from moving with the card's own
            // position tweens. The scale is then reset to one.
            effect.transform.parent = this.transform.parent;
            effect.transform.localScale = Vector3.one;

            // The rarity enum value is used as an index into sparkMaterials, so that array needs
            // an entry for every rarity.
            effect.GetComponent<ParticleSystemRenderer>().material = gameUI.sparkMaterials[(int)cardRarity];

            effect.Play();
            var main = effect.main;
            // The spawned effect is destroyed after one main duration, so looping settings on the
            // prefab will not keep it alive.
            Destroy(effect.gameObject, main.duration);
        }
    }

    public void OnPlayAnimComplete()
    {
        isPlaying = false;
        // Snaps to resting height before gameUI refreshes the hand. StartCardDrawingAnimation then
        // moves it below the hand to draw again.
        uiTrans.anchoredPosition = new Vector2(uiTrans.anchoredPosition.x, uiTrans.sizeDelta.y * defaultHeightMutliplier);

        gameUI.UpdateCardUI();
        StartCardDrawingAnimation();
    }

    public bool CardAnimInProgress()
    {
        // The hide tween is not checked, so a card moving to or from hidden counts as idle here.
        return stageTween.IsPlaying() || unstageTween.IsPlaying() || drawTween.IsPlaying() || discardTween.IsPlaying()  || playTweenSequence.IsPlaying();
    }

    /// <summary>
    /// Kill(false) stops a tween without jumping to its end, so OnComplete callbacks such as
    /// discard-to-draw never fire. For that reason a running play sequence is rolled back through
    /// OnPlayAnimInterrupt. The darken colour sequence is left running.
    /// </summary>
    public void KillAllMotionTweens()
    {
        if (hideTweenYPos != null)
        {
            hideTweenYPos.Kill(false);
        }

        if (stageTween != null)
        {
            stageTween.Kill(false);
        }
        if (unstageTween != null)
        {
            unstageTween.Kill(false);
        }
        if (drawTween != null)
        {
            drawTween.Kill(false);
        }
        if (discardTween != null)
        {
            discardTween.Kill(false);
        }
        if (playTweenSequence != null && playTweenSequence.IsPlaying())
        {
            OnPlayAnimInterrupt();
        }
        if (playTweenSequence != null)
        {
            playTweenSequence.Kill(false);
        }
    }

    public void OnPlayAnimInterrupt()
    {
        // Restores everything the play sequence changes: height, alpha and dissolve colours. It
        // then refreshes the hand through gameUI.
        uiTrans.anchoredPosition = new Vector2(uiTrans.anchoredPosition.x, uiTrans.sizeDelta.y * defaultHeightMutliplier);
        uiCanvG.alpha = 1;
        dissolveMask.color = Color.black;
        dissolveColor.color = Color.black;

        isPlaying = false;

        gameUI.UpdateCardUI();
    }
    #endregion

    #region Hiding

    public void StartCardHideAnim()
    {
        KillAllMotionTweens();

        StartCardDarkenAnim();
        // Hiding runs on unscaled time, like drawing, but the unhide tween below uses scaled time.
        hideTweenYPos = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * hidingHeightMutliplier + gameUI.unitButtonTweenHeight, hidingAnimDuration).SetEase(hideEase).SetUpdate(true);
        hideTweenYPos.Play();
        isHidden = true;
        isStaged = false;
    }

    public void StartCardUnhideAnim()
    {
        KillAllMotionTweens();

        // An unplayable card stays dark when it comes back from hidden.
        if (isPlayable)
        {
            StartCardUndarkenAnim();
        }
        hideTweenYPos = uiTrans.DOAnchorPosY(uiTrans.sizeDelta.y * defaultHeightMutliplier, hidingAnimDuration).SetEase(hideEase);
        hideTweenYPos.Play();
        isHidden = false;
        isStaged = false;
    }

    public void StartCardDarkenAnim()
    {
        if (darkenTweenSequence != null)
        {
            darkenTweenSequence.Kill(false);
        }
        darkenTweenSequence = DOTween.Sequence();

        // The three-argument Color keeps alpha at 1, so 0.5 halves the RGB brightness. The mana
        // cost text is left as it is, though undarken tweens it back to white.
        hideTweenDarkenArt = cardArt.DOColor(new Color(hidingDarkenPercent, hidingDarkenPercent, hidingDarkenPercent), hidingAnimDuration);
        hideTweenDarkenTitle = titleText.DOColor(new Color(hidingDarkenPercent, hidingDarkenPercent, hidingDarkenPercent), hidingAnimDuration);
        darkenTweenSequence.Join(hideTweenDarkenArt);
        darkenTweenSequence.Join(hideTweenDarkenTitle);
        darkenTweenSequence.Play();
    }

    public void StartCardUndarkenAnim()
    {
        if (darkenTweenSequence != null)
        {
            darkenTweenSequence.Kill(false);
        }
        darkenTweenSequence = DOTween.Sequence();

        hideTweenDarkenArt = cardArt.DOColor(new Color(1, 1, 1), hidingAnimDuration);
        hideTweenDarkenTitle = titleText.DOColor(new Color(1, 1, 1), hidingAnimDuration);
        hideTweenDarkenCost = manaCostText.DOColor(new Color(1, 1, 1), hidingAnimDuration);
        darkenTweenSequence.Join(hideTweenDarkenArt);
        darkenTweenSequence.Join(hideTweenDarkenTitle);
        darkenTweenSequence.Join(hideTweenDarkenCost);
        darkenTweenSequence.Play();
    }
    #endregion

    #region Playable
    public void SetIsPlayableVisuals(bool cardIsPlayable)
    {
        // A true value replays the mana pop each time, even if the card was already playable.
        isPlayable = cardIsPlayable;

        if (isPlayable == true)
        {
            manaGlow.gameObject.SetActive(true);
            titleText.color = Color.white;
            levelText.color = Color.white;
            // While hidden, only the text turns white. The art stays dark until
            // StartCardUnhideAnim undarkens it.
            if (isHidden == false)
            {
                StartCardUndarkenAnim();
            }
            // The punch uses a vibrato of 10. Its OnComplete forces the scale to exactly one, so a
            // punch that ends off-size still settles at full size.
            portraitCooldown.transform.parent.DOPunchScale(new Vector3(manaPopTweenSize, manaPopTweenSize, manaPopTweenSize), manaPopTweenDuration, 10).OnComplete(() => 
            {
                portraitCooldown.transform.parent.localScale = Vector3.one;
            });
        }
        else if (isPlayable == false)
        {
            manaGlow.gameObject.SetActive(false);
            titleText.color = Color.gray;
            levelText.color = Color.gray;
            StartCardDarkenAnim();
        }
    }

    public void SetPortraitCooldownRadial(float percentTimeLeft)
    {
        // Skips redundant fillAmount writes when the same percentage arrives frame after frame.
        if (lastCooldownValue != percentTimeLeft)
        {
            portraitCooldown.fillAmount = percentTimeLeft;
            lastCooldownValue = percentTimeLeft;
        }
    }
    #endregion

    #region Techniques

    public void StartTutorialHighlight()
    {
        if (highlightPulse != null)
        {
            highlightPulse.Kill(false);
            highlightPulse = null;
        }
        tutorialHighlight.alpha = 0.0f;
        // Fades from 0 to 0.5 over half a second and yoyos forever on unscaled time, until
        // StopTutorialHighlight kills it.
        highlightPulse = tutorialHighlight.DOFade(0.5f, 0.5f).SetUpdate(true).SetEase(Ease.InCubic).SetLoops(-1, LoopType.Yoyo);
    }

    public void StopTutorialHighlight()
    {
        if (highlightPulse != null)
        {
            highlightPulse.Kill(false);
            highlightPulse = null;
        }
        tutorialHighlight.alpha = 0.0f;
    }
    #endregion

    #region Controls
    public void OnCardPressUp(bool hotkeyActivated)
    {
        // Presses are ignored while the card is not interactable, while it is playing its play
        // animation and while it is hidden.
        if (this.interactable == false)
            return;


            if (isPlaying == true)
            return;
        if (isHidden == true)
            return;

        // Tapping a staged card cancels the pending activation. OnBeginDrag sets currentDragObject
        // before calling this, so a drag from a staged card goes on to TryPlayCard instead.
        if (isStaged == true && currentDragObject == null)
        {
            gameUI.CancelActivationUI();
            return;
        }

        TryPlayCard(hotkeyActivated);
        
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // During a replay the coordinator is a ReplayGameCoordinator, so all pointer input is
        // ignored.
        var coord = GameCoordinator.instance as ReplayGameCoordinator;
        if (coord != null)
        {
            return;
        }

        OnCardPressUp(false);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        var coord = GameCoordinator.instance as ReplayGameCoordinator;
        if (coord != null)
        {
            return;
        }

        if (playLock == true)
            return;
        if (this.interactable == false)
            return;
        if (isHidden == true)
            return;

        // The border dims to 0.2 while the card is dragged. OnEndDrag and OnApplicationFocus
        // restore it to 1.
        borderCanvasGroup.alpha = 0.2f;
        currentDragObject = this.gameObject;
        OnCardPressUp(false);
        dragStartTime = Time.unscaledTime;
        // The 60-pixel upward offset keeps the reticle above the finger. OnDrag applies the same
        // offset, so the 50-pixel threshold compares like with like.
        dragStartPos = eventData.position + new Vector2(0, 60);
        passedDragThreshold = false;

        if(TutorialUI.instance == null || TutorialUI.instance.InBattleHandholdingMode() == false)
        {
            gameUI.dragCancelFrame.SetActive(true);
        }
        
    }

    public void OnDrag(PointerEventData eventData)
    {
        if(currentDragObject != this.gameObject)
        {
            return;
        }

        var coord = GameCoordinator.instance as ReplayGameCoordinator;
        if (coord != null)
        {
            return;
        }

        if (playLock == true)
            return;
        draggingUp = false;
        draggingDown = false;
        dragCancel = false;

        lastPos = eventData.position + new Vector2(0, 60);

        // Once the drag moves more than 50 pixels from its start, it can no longer be read as a
        // tap.
        if (Vector2.Distance(dragStartPos, lastPos) > 50f)
        {
            passedDragThreshold = true;
        }

        // The zones use the raw pointer y. On a 1000-pixel screen, y 950 scrolls up, y 150 is only
        // in the cancel zone, and y 50 both scrolls down and cancels.
        if (eventData.position.y / Screen.height > 0.9f)
        {
            draggingUp = true;

        }

        if (eventData.position.y / Screen.height < 0.1f)
        {
            draggingDown = true;

        }

        // In tutorial hand-holding mode the cancel zone is disabled, matching the hidden cancel
        // frame in OnBeginDrag.
        if (TutorialUI.instance == null || TutorialUI.instance.InBattleHandholdingMode() == false)
        {
            if (eventData.position.y / Screen.height < 0.18f)
            {
                dragCancel = true;

            }
        }
        // The reticle is drawn at the offset position, not the raw pointer.
        gameUI.ShowDragSpellReticle((Vector3)lastPos, cardId, cardRule);

    }

    void OnApplicationFocus(bool focused)
    {
        // Losing focus mid-drag clears the same state as OnEndDrag but never plays the card.
        if (!focused && currentDragObject != null)
        {
            // The drag is cancelled if the user moves focus before releasing.
            borderCanvasGroup.alpha = 1f;
            currentDragObject = null;
            gameUI.EndDragSpellReticle();
            gameUI.CancelActivationUI();
            gameUI.HideCancelDrag();
            dragCancel = false;
            draggingUp = false;
            draggingDown = false;
        }
    }
    
    
    /// <summary>
    /// OnDrag fires only when the pointer moves, so the per-frame camera scroll here keeps going
    /// while the finger rests in an edge zone. The reticle is redrawn because the view under it
    /// moves.
    /// </summary>
    void Update()
    {
        if(currentDragObject != this.gameObject)
        {
            return;
        }
      
        if (TutorialUI.instance != null && TutorialUI.instance.InBattleHandholdingMode() == true)
        {
            return;
        }

        if (draggingUp == true)
        {
            // Each of the two siege cameras is scrolled only if it exists.
            if (SiegeCameraControl.siegeCameras[0] != null)
            {
                SiegeCameraControl.siegeCameras[0].ScrollUp();
            }
            
            if (SiegeCameraControl.siegeCameras[1] != null)
            {
                SiegeCameraControl.siegeCameras[1].ScrollUp();
            }

            gameUI.ShowDragSpellReticle((Vector3)lastPos, cardId, cardRule);
        }

        if (draggingDown == true)
        {
            if (SiegeCameraControl.siegeCameras[0] != null)
            {
                SiegeCameraControl.siegeCameras[0].ScrollDown();
            }

            if (SiegeCameraControl.siegeCameras[1] != null)
            {
                SiegeCameraControl.siegeCameras[1].ScrollDown();
            }

            gameUI.ShowDragSpellReticle((Vector3)lastPos, cardId, cardRule);
        }


        // The cancel overlay follows the dragCancel flag every frame, and in the cancel zone the
        // reticle is removed while the overlay shows.
        if (dragCancel == true)
        {
            gameUI.EndDragSpellReticle();
            gameUI.ShowCancelDrag();
        }
        else
        {
            gameUI.HideCancelDrag();
        }
    }

       

    public void OnEndDrag(PointerEventData eventData)
    {
        if (currentDragObject != this.gameObject)
        {
            return;
        }

        var coord = GameCoordinator.instance as ReplayGameCoordinator;
        if (coord != null)
        {
            return;
        }

        if (playLock == true)
            return;

        gameUI.dragCancelFrame.SetActive(false);

        // A release under 0.25 unscaled seconds that never moved 50 pixels is a tap, so it
        // cancels. After 0.1 s and 20 px it cancels, but after 0.1 s and 80 px it plays.
        if (Time.unscaledTime - dragStartTime < 0.25f && passedDragThreshold == false)
        {
            dragCancel = true;
        }

        borderCanvasGroup.alpha = 1f;

        currentDragObject = null;
        gameUI.EndDragSpellReticle();
        if (dragCancel == false)
        {
            // The play target is lastPos, which includes the 60-pixel offset, so it matches where
            // the reticle was shown.
            gameUI.PlayfieldClicked(lastPos);
        }
        else
        {
            gameUI.CancelActivationUI();
        }
        gameUI.HideCancelDrag();
        dragCancel = false;
    }
    #endregion
    #region Getters

    public float GetHidingOffset()
    {
        return uiTrans.sizeDelta.y * hidingHeightMutliplier;
    }

    public float GetDefaultOffset()
    {
        return uiTrans.sizeDelta.y * defaultHeightMutliplier;
    }

    #endregion
    #region Reset

    public void ResetUI()
    {
        // The colours are set directly and no tweens are killed, so a running darken sequence can
        // still overwrite them.
        isStaged = false;
        isHidden = false;
        cardArt.color = new Color(1, 1, 1);
        titleText.color= new Color(1, 1, 1);
        manaCostText.color = new Color(1, 1, 1);
        borderCanvasGroup.alpha = 1f;

    }
    #endregion
    #endregion

    /// <summary>
    /// Checked by OnCardPressUp and OnBeginDrag before they act. Awake sets it to true.
    /// </summary>
    public bool interactable { get; set; }

}
