/*
 * Shows a kingdom's benefit as an icon with an expandable description. Initialize builds the
 * localized text from the kingdom's rule stats and resets the panel. It then builds one paused,
 * reusable sequence that widens the container, fades it in and then fades in the benefit text.
 * ToggleDisplay plays that sequence forward and Retract plays it backwards. Once opening finishes,
 * a coroutine retracts the panel after autoRetractDelay unless the user closes it first.
 * StartTimeoutFade pulses the icon's alpha, and Disable kills both tweens before hiding the
 * object. Initialize must run before ToggleDisplay or Retract, since both use openSequence.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class KingdomBenefitUI : MonoBehaviour
{
    public Image benefitIcon;
    public TextMeshProUGUI benefitDescription;
    public RectTransform descriptionContainer;
    public CanvasGroup descriptionCanvG;
    public float openDistance = 440;
    private AnimState retractState;
    Sequence openSequence;
    Tweener timeoutFade;
    public float openTime;
    public float fadeTime;
    public float fadeDelay;
    public float autoRetractDelay;
    public Ease openEase;
    public bool isOpen { get; set; }
    
    
    public TextMeshProUGUI kingdomBenefitText;

    public float timeoutFadeCycleDuration;
    public float timeoutFadeTarget;
    public Ease timeoutFadeEase;
    bool isOpponentsUI;
    Vector2 startingSizeDelta;

    /// <summary>
    /// Stages of the open, wait and close cycle, held in retractState.
    /// </summary>
    enum AnimState
    {
        Begin,
        Entering,
        Delaying,
        Exiting
    }
    
    public void Initialize(KingdomId kingdomId, BattleRuleset rules, int startGameDuration, bool isOpponentsUI)
    {
        KingdomRule keyVal = rules.GetKingdomRule(kingdomId);
        string description;
        switch (kingdomId)
        {
            case KingdomId.AncientRuins:
                // Slot 0 is the start duration and slot 1 is the stat divided by 10, so a stat of
                // 250 shows as 25.
                description = string.Format(I2.Loc.ScriptLocalization.Get(kingdomId + "_Description"), startGameDuration,
                    keyVal.Stats["healthMultiplierIncrease"] / 10);
                break;
            case KingdomId.Desert:
                description = string.Format(I2.Loc.ScriptLocalization.Get(kingdomId + "_Description"), startGameDuration,
                    keyVal.Stats["damageMultiplierIncrease"] / 10);
                break;
            case KingdomId.Necropolis:
                // tickDuration is divided by 1000, so 5000 becomes 5; this value and the per-tick
                // mana fill slots 1 and 2.
                var dayNightCycleTickSeconds = keyVal.Stats["tickDuration"] / 1000;
                var manaIncreasPerCyclePerialm  = keyVal.Stats["manaIncreasePerTick"];
                description = string.Format(I2.Loc.ScriptLocalization.Get(kingdomId + "_Description"), startGameDuration, dayNightCycleTickSeconds, manaIncreasPerCyclePerialm);
                break;
            case KingdomId.Woodlands:
                description = string.Format(I2.Loc.ScriptLocalization.Get(kingdomId + "_Description"), startGameDuration,
                    keyVal.Stats["speedMultiplierIncrease"] / 10);
                break;
            case KingdomId.Volcano:
                description = string.Format(I2.Loc.ScriptLocalization.Get(kingdomId + "_Description"), startGameDuration,
                    keyVal.Stats["damageMultiplierIncrease"] / 10);
                break;
            default:
                // Any KingdomId without a case here throws, so each new kingdom needs its own
                // branch.
                throw new System.NotImplementedException();
        }
        
        // The icon array is indexed by the enum's integer value, so its order must follow
        // KingdomId.
        benefitIcon.sprite = SpriteManager.instance.kingdomBenefitIcons[(int)kingdomId];
        benefitDescription.text = description;

        // The first call records the container's authored size, and later calls restore it,
        // undoing the width left by an earlier open.
        if (startingSizeDelta == Vector2.zero)
        {
            startingSizeDelta = descriptionContainer.sizeDelta;
        }
        else
        {
            descriptionContainer.sizeDelta = startingSizeDelta;
        }
        descriptionCanvG.alpha = 0;
        kingdomBenefitText.alpha = 0;
        isOpen = false;
        retractState = AnimState.Begin;

        // Cancels any auto-retract timer still pending from an earlier setup.
        StopAllCoroutines();
        
        if (openSequence != null)
        {
            openSequence.Kill();
            openSequence = null;
        }

        openSequence = DOTween.Sequence();

        var returnSizeDelta = descriptionContainer.DOSizeDelta(new Vector2(openDistance, descriptionContainer.sizeDelta.y), openTime).SetEase(openEase);
        // The fade starts fadeDelay after the widening begins and runs alongside it.
        var returnAlpha = descriptionCanvG.DOFade(1f, fadeTime).SetDelay(fadeDelay);

        var infoFade = kingdomBenefitText.DOFade(1, 0.1f);
        
        openSequence.Join(returnSizeDelta);
        openSequence.Join(returnAlpha);
        // OnOpenComplete serves both directions and decides what to do from retractState.
        openSequence.OnComplete(OnOpenComplete);
        // The text fade is appended, so it runs only after the longer of the widen and the
        // container fade.
        openSequence.Append(infoFade);
        openSequence.Pause();
        // With auto-kill off, the sequence survives completion and can be played forward and
        // backward repeatedly.
        openSequence.SetAutoKill(false);

        this.isOpponentsUI = isOpponentsUI;
    }

    public void ToggleDisplay()
    {
        if (isOpen == false)
        {
            retractState = AnimState.Entering;
            openSequence.PlayForward();
            isOpen = true;

            // The tutorial event fires only for the local player's panel, not the opponent's.
            if (TutorialUI.instance != null && !isOpponentsUI)
            {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMatch,
                    TutorialUI.TutorialAction.OpenKingdomBenefit);
            }
            
        }
        else
        {
            Retract();
        }
    }

    public void OnOpenComplete()
    {
        // Entering moves on to Delaying and starts the auto-retract timer, while Exiting returns
        // to Begin.
        if (retractState == AnimState.Entering)
        {
            retractState = AnimState.Delaying;
            StartCoroutine(WaitForDelay());
        }
        else if (retractState == AnimState.Exiting)
        {
            retractState = AnimState.Begin;
        }
    }

    IEnumerator WaitForDelay()
    {
        yield return new WaitForSeconds(autoRetractDelay);
        // Retracts only if nothing has changed the state since the timer started.
        if (retractState == AnimState.Delaying)
        {
            retractState = AnimState.Exiting;
            Retract();
        }
    }

    public void Retract()
    {
        if (retractState == AnimState.Delaying)
        {
            // Stops the pending auto-retract so it cannot fire after a manual close;
            // StopAllCoroutines stops every coroutine on this behaviour.
            StopAllCoroutines();
        }

        retractState = AnimState.Exiting;
        // Jumping to the end first makes PlayBackwards reverse the full open, even if the open was
        // still playing.
        openSequence.Complete();
        openSequence.PlayBackwards();
        isOpen = false;
    }

    private void OnEnable()
    {
        // Restores full icon alpha, which StartTimeoutFade may have lowered.
        benefitIcon.color = new Color(benefitIcon.color.r, benefitIcon.color.g, benefitIcon.color.b, 1);
    }

    public void StartTimeoutFade()
    {
        timeoutFade = benefitIcon.DOFade(timeoutFadeTarget, timeoutFadeCycleDuration).SetEase(timeoutFadeEase);
        // Yoyo with -1 loops swings the alpha between its current value and timeoutFadeTarget
        // until the tween is killed.
        timeoutFade.SetLoops(-1, LoopType.Yoyo);
        timeoutFade.Play();
    }

    public void Disable()
    {
        // Kill(false) stops without completing, so faded and sized values stay where they are.
        if (openSequence != null)
            openSequence.Kill(false);
        if (timeoutFade != null)
            timeoutFade.Kill(false);
        StopAllCoroutines();
        gameObject.SetActive(false);
    }
}
