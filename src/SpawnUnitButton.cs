/*
 * Drives one troop-card button in the gameplay bar. Initialize must run first, because it stores
 * the forwarder, slot, context and parent UI that the other methods use. A press either reports
 * low mana or forwards a spawn command for the slot and darkens the portrait, which SpawnSuccess
 * or SpawnFailed later clears with a flash. An outside caller feeds the cooldown fraction to
 * SetPortraitCooldownRadial, which flips the button between its ready and grayed looks through
 * cooldownReady.
 */
using System;
using DG.Tweening;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpawnUnitButton : MonoBehaviour
{
    public CardId unitId { get; set; }

    public TextMeshProUGUI manaCostText;
    public TextMeshProUGUI levelText;
    public Image portrait;
    public Image portraitCooldown;
    public Image portraitDarken;
    public GameObject manaGlow;
    public Material grayscaleMaterial;
    public Image controllerImage;
    public UIFlasher successFlash;
    public UIFlasher failFlash;
    public CanvasGroup tutorialHighlight;
    public string playedSfx;
    public string failedSfx;
    public float manaPopTweenSize = 0.15f;
    public float manaPopTweenDuration = 0.15f;

    private int slotIndex = -1;
    private GameSimulationContext context;
    private ICommandForwarder commandForwarder;
    public Button myButton;
    private float lastFillAmount = -1;
    /// <summary>
    /// True while the cooldown fraction is zero; SpawnOnButtonPress refuses to spawn while it is
    /// false.
    /// </summary>
    private bool cooldownReady = true;

    private int manaCost;
    private GameplayUI gameplayUI;

    private Material portraitMaterial;

    private Tweener highlightPulse;

    public void Initialize(CardId unitId, ICommandForwarder commandForwarder, int slotIndex, GameSimulationContext simcontext, GameplayUI parentUI)
    {
        this.gameplayUI = parentUI;
        this.context = simcontext;

        this.commandForwarder = commandForwarder;
        this.unitId = unitId;
        this.slotIndex = slotIndex;

        CardRule unit = this.context.ruleset.GetCardRule(unitId);

        this.manaCost = unit.ManaCost;

        this.manaCostText.text = unit.ManaCost.ToString();
        SpriteManager.instance.SetCardArt(unitId, this.portrait);
        // Captured after the card art is set, so the grayscale swap in SetPortraitCooldownRadial
        // can restore it.
        this.portraitMaterial = this.portrait.material;

        // Player 0 gets the controller icon only with two or more XBOX devices and player 1 with
        // one or more; with a single controller, only player 1's buttons show it.
        if (this.commandForwarder.commandPlayerId == 0 && XboxControllerCount() > 1)
        {
            this.controllerImage.gameObject.SetActive(true);
        }
        else if (this.commandForwarder.commandPlayerId == 1 && XboxControllerCount() > 0)
        {
            this.controllerImage.gameObject.SetActive(true);
        }
        else
        {
            this.controllerImage.gameObject.SetActive(false);
        }

        // Finds the deck entry for this card and shows its stored Level plus one, so Level 0 reads
        // 1; with no match the text is left as is, and with duplicates the last match wins.
        for (int i = 0; i < simcontext.playerProfiles[commandForwarder.commandPlayerId].ActiveDeck.TroopCards.Length; i++)
        {
            if (simcontext.playerProfiles[commandForwarder.commandPlayerId].ActiveDeck.TroopCards[i].CardId == unitId)
            {
                this.levelText.text = (simcontext.playerProfiles[commandForwarder.commandPlayerId].ActiveDeck.TroopCards[i].Level + 1).ToString();
            }
        }

        this.portraitDarken.enabled = false;
        this.successFlash.Reset();
        this.failFlash.Reset();
    }

    int XboxControllerCount ()
    {
        var devices = Input.GetJoystickNames();
        var xboxControllers = 0;
        foreach (var device in devices)
        {
            // Unused joystick slots can come back as empty names and are skipped; the match on
            // XBOX is case-sensitive.
            if (string.IsNullOrEmpty(device))
            {
                continue;
            }

            if (device.Contains("XBOX"))
            {
                xboxControllers++;
            }
        }

        return xboxControllers;
    }

    public void SpawnOnButtonPress()
    {
        // A cooldown not yet back at zero is reported to the player as a low-mana warning with the
        // failure sound.
        if (!this.cooldownReady)
        {
            this.gameplayUI.ShowLowManaWarning(this.manaCost);
            AudioManager.instance.PlayUISound(this.failedSfx);
            return;
        }

        if (TutorialUI.instance != null)
        {
            // Only slots 0, 1 and 3 raise tutorial events, and slot 3 raises one for each of the
            // first two tutorial matches.
            switch (slotIndex)
            {
                case 0: TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.UnitOne);
                    break;
                case 1: TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.UnitTwo);
                    break;
                case 3: TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.UnitFour);
                    TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialSecondMatch, TutorialUI.TutorialAction.UnitFour);
                    break;
            }

            // A live pulse means this button was being highlighted, so every unit highlight is
            // stopped through the tutorial UI.
            if (this.highlightPulse != null)
            {
                TutorialUI.instance.StopUnitHighlights();
            }
        }
        

        this.gameplayUI.HideLowManaWarning();
        this.commandForwarder.PlayerActionSpawnUnit(slotIndex);
        // Stays dark until SpawnSuccess or SpawnFailed reports the outcome.
        this.portraitDarken.enabled = true;

        AudioManager.instance.PlayUISound(this.playedSfx);
    }

    public void SpawnSuccess()
    {
        this.successFlash.Flash();
        this.portraitDarken.enabled = false;
    }

    public void SpawnFailed()
    {
        this.failFlash.Flash();
        this.portraitDarken.enabled = false;
    }
     
    public void SetPortraitCooldownRadial(float percentTimeLeft)
    {
        if (this.lastFillAmount != percentTimeLeft)
        {
            this.portraitCooldown.fillAmount = percentTimeLeft;
            this.lastFillAmount = percentTimeLeft;
        }

        // Reaching zero after a cooldown, e.g. going from 0.4 down to 0, pops the parent with a
        // punch scale and restores the color portrait, mana glow and white level text.
        if (!this.cooldownReady && Mathf.Approximately(0, percentTimeLeft))
        {
            // Enabling cooldown ready
            this.portraitCooldown.transform.parent.DOPunchScale(new Vector3(manaPopTweenSize, manaPopTweenSize, manaPopTweenSize), manaPopTweenDuration, 10, 1);
            this.portrait.material = this.portraitMaterial;
            this.manaGlow.gameObject.SetActive(true);
            this.levelText.color = Color.white;
            this.cooldownReady = true;
        }

        // Any nonzero fraction while ready grays the button out, including the first one after
        // Initialize, since the flag starts true.
        if (this.cooldownReady && !Mathf.Approximately(0, percentTimeLeft))
        {
            this.portrait.material = this.grayscaleMaterial;
            this.manaGlow.gameObject.SetActive(false);
            this.levelText.color = Color.gray;
            this.cooldownReady = false;
        }
    }

    public void SetButtonInteractability(bool interactable)
    {
        // Toggles the Button component itself rather than its interactable flag.
        this.myButton.enabled = interactable;
    }

    public void StartTutorialHighlight()
    {
        // Killing an older pulse first keeps only one fade loop running on the canvas group.
        if (this.highlightPulse != null)
        {
            this.highlightPulse.Kill();
            this.highlightPulse = null;
        }

        this.tutorialHighlight.alpha = 0f;
        // Fades from 0 to 0.5 alpha over half a second and back, without end; SetUpdate(true) lets
        // it run independently of Unity's time scale.
        this.highlightPulse = this.tutorialHighlight.DOFade(0.5f, 0.5f).SetUpdate(true).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }

    public void StopTutorialHighlight()
    {
        if (this.highlightPulse != null)
        {
            this.highlightPulse.Kill();
            this.highlightPulse = null;
        }

        this.tutorialHighlight.alpha = 0f;
    }
}
