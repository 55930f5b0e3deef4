using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class ChestUnlockUI : MonoBehaviour
{
    public GameObject[] enableOnChestInSlot;
    public GameObject[] enableOnChestCountdown;
    public GameObject[] enableOnChestUnlocked;
    public TextMeshProUGUI countdownTimerLabel;
    public TextMeshProUGUI gemsToUnlockLabel;
    public TextMeshProUGUI timeToOpenLabel;
    public ChestUI chestUI;
    public Image countdownMask;
    public ParticleSystem dustEffect;
    public string recieveChestSound;
    public Sequence chestOpenBounceSequence;
    public Sequence chestOpenSequence;
    public Sequence tabOpenSequence;
    public Sequence tabOpenContainerSequence;
    public AnimationCurve chestBounceEase;
    public AnimationCurve openChestTabEase;
    public AnimationCurve startChestCountdownTabPunch;
    public RectTransform countdownInProgressFlash;
    public RectTransform chestParent;

    private Sequence countdownSequence;

    public ChestSlot chestSlot;
    private int index;
    private PlayerModelCoordinator pmc;

    private Coroutine chestUpdateCoroutine;

    private bool countdownSequencePlaying;
    private bool chestOpenSequencePlaying;

    // Chest tab opening start position, need to store for animation, will get reset otherwise
    private Vector2 chestStartPos;
    private Vector3 chestStartScale;
    private RectTransform chestTabRect;

    private void Awake()
    {
        chestStartPos = chestParent.anchoredPosition;
        chestStartScale = chestParent.transform.localScale;
        // Index 3 of enableOnChestCountdown is taken as the tab, so that array needs at least four
        // entries.
        chestTabRect = enableOnChestCountdown[3].GetComponent<RectTransform>();
    }

    public void Initialize(PlayerModelCoordinator coordinator, ChestSlot chest, int chestIndex, bool showEffects = false)
    {
        pmc = coordinator;
        chestSlot = chest;
        index = chestIndex;

        // Need to reset here for opening anim, else the Sequence gets reset to 0, 0 at the start of anim
        chestParent.anchoredPosition = chestStartPos;
        chestParent.transform.localScale = chestStartScale;

        if (SpriteManager.instance != null && chest != null)
        {
            // The returned ChestUI replaces the current one, so countdownMask must read its sprite
            // afterwards.
            chestUI = SpriteManager.instance.ReplaceChestUI(chest.Rarity, 0, chestUI);   
        }
        countdownMask.sprite = chestUI.GetImageSprite();

        if (showEffects)
        {
            dustEffect.Play();
            AudioManager.instance.PlayUISound(recieveChestSound);
        }

        // StartCoroutine fails on an inactive object; an existing loop is stopped first so only
        // one update loop runs.
        if (gameObject.activeInHierarchy)
        {
            if (chestUpdateCoroutine != null)
            {
                StopCoroutine(chestUpdateCoroutine);
            }
            chestUpdateCoroutine = StartCoroutine(DoChestUpdate());
        }
    }

    /// <summary>
    /// Polls once a second for as long as the object is active; a null slot hides the chest and
    /// clears both state flags before elements are refreshed.
    /// </summary>
    IEnumerator DoChestUpdate()
    {
        while (true)
        {
            if (chestSlot != null)
            {
                UpdateChest();
            }
            else
            {
                isUnlocking = false;
                isUnlocked = false;
                chestUI.gameObject.SetActive(false);
            }
            SetAllDynamicElements();
            yield return new WaitForSeconds(1);
        }
    }
    private bool isUnlocked = false;
    private bool isUnlocking = false;
    /// <summary>
    /// isUnlocked doubles as a one-shot latch, so the tutorial event fires once per unlock and is
    /// re-armed whenever the slot is not unlocking.
    /// </summary>
    void UpdateChest()
    {
        if (gameObject == null)
        {
            isUnlocked = false;
            return;
        }
        if (chestSlot == null)
        {
            isUnlocked = false;
            return;
        }
        if (GameMaster.instance == null || GameMaster.instance.MetaRuleset == null)
        {
            isUnlocked = false;
            return;
        }

        chestUI.gameObject.SetActive(true);

        if (chestSlot.IsUnlocking)
        {
            isUnlocking = true;
            var unlocked = chestSlot.IsUnlocked(
                GameMaster.instance.MetaRuleset,
                pmc.player,
                GameMaster.instance.ClientTimeUTC()
            );

            if (unlocked)
            {
                countdownInProgressFlash.gameObject.SetActive(false);
                
                // isUnlocked is set whether or not a TutorialUI exists; the event only fires on the
                // first pass of an unlock.
                if (TutorialUI.instance != null && !isUnlocked)
                {
                    TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ChestUnlocked);
                }
                isUnlocked = true;
                
                StopCountdownAnim();
                if (!chestOpenSequencePlaying)
                    PlayChestOpenAnim();
            }
            else
            {
                countdownInProgressFlash.gameObject.SetActive(true);

                if (chestOpenSequencePlaying)
                    StopChestOpenAnim();

                // Returning here skips the labels and the countdown start, but the flash is
                // already shown.
                if (pmc == null)
                    return;
                var secondsToUnlock = pmc.TimeToOpenChestSlot(index);

                countdownTimerLabel.text = UIStringUtils.TimeStringForSeconds(secondsToUnlock);

                var gemsToUnlock = chestSlot.GemsToOpen(
                    GameMaster.instance.MetaRuleset,
                    pmc.player,
                    GameMaster.instance.ClientTimeUTC()
                );
                gemsToUnlockLabel.text = gemsToUnlock.ToString();

                // Guarded by the flag because PlayCountdownAnim restarts the tab punch and flash
                // every time it runs.
                if (!countdownSequencePlaying)
                    PlayCountdownAnim();
            }
        }
        else
        {
            isUnlocked = false;
            isUnlocking = false;

            countdownInProgressFlash.gameObject.SetActive(false);

            if (chestOpenSequencePlaying)
                StopChestOpenAnim();

            if (countdownSequencePlaying)
                StopCountdownAnim();

            if (pmc == null)
                return;

            var secondsToUnlock = pmc.TimeToOpenChestSlot(index);
            timeToOpenLabel.text = UIStringUtils.TimeStringForSeconds(secondsToUnlock, false);
        }
    }

    public void PlayCountdownAnim()
    {
        // Kill any previous loop so repeated calls never stack flash tweens.
        StopCountdownAnim();

        // Tab Punch
        chestTabRect.DOPunchPosition(new Vector3(0, 10, 0), 0.4f, 0, 1, false).SetEase(startChestCountdownTabPunch);
        chestTabRect.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.45f, 0, 1).SetEase(startChestCountdownTabPunch);

        countdownSequence = DOTween.Sequence();

        // Countdown flash
        countdownInProgressFlash.anchoredPosition = new Vector2(0, countdownInProgressFlash.anchoredPosition.y);

        // With the flash reset to x 0, one pass to x 300 takes 3 seconds and loops forever via
        // Restart.
        var appendTween = countdownInProgressFlash.DOAnchorPosX(300, 3).SetEase(Ease.Linear);

        countdownSequence.Append(appendTween);
        countdownSequence.SetLoops(-1, LoopType.Restart);

        countdownSequencePlaying = true;
    }

    private void StopCountdownAnim()
    {
        if (countdownSequence != null)
        {
            countdownSequence.Kill();
            countdownSequence = null;
        }
        countdownSequencePlaying = false;
    }

    public void PlayChestOpenAnim()
    {
        // chestOpenSequence and tabOpenContainerSequence are killed on stop; the bounce and tab
        // sequences are nested inside them.
        StopChestOpenAnim();

        // Single anim to overarch everything
        // Chest Opening Sequence
        chestOpenSequence = DOTween.Sequence().SetLoops(-1, LoopType.Yoyo);

        // Chest Bouncing sequence
        chestOpenBounceSequence = DOTween.Sequence();

        // Tab Opening Sequences
        tabOpenContainerSequence = DOTween.Sequence().SetLoops(-1, LoopType.Yoyo);
        tabOpenSequence = DOTween.Sequence().SetLoops(-1, LoopType.Yoyo);

        // First thing first, the tab will want to pop off only to be 
        // pulled back into place by a very simple spring behaviour
        tabOpenSequence.AppendInterval(0.55f); // Let it settle so it can pop off 
        // Index 1 of enableOnChestUnlocked is the tab; SetRelative moves it 10 units up from where
        // it currently sits.
        var tabOpening = enableOnChestUnlocked[1].GetComponent<RectTransform>().
            DOAnchorPos(new Vector2(0, 10f), 0.15f).SetRelative()
            .SetEase(Ease.OutCubic);
        tabOpenSequence.Append(tabOpening);

        // Second, we sequence the bounce which will get intertwined with the tab opening and chest bounce up
        // The bounce myt going either direction is referred to as stretch because of the elastic behaviour in play
        var bounceUpStretch = chestParent.DOScale(
            new Vector2(0.5f, 1.5f), 0.25f).SetEase(chestBounceEase);
        chestOpenBounceSequence.Append(bounceUpStretch);

        var chestBounce = chestParent.DOAnchorPos(new Vector2(0, 20), 0.25f).SetRelative().SetEase(Ease.OutCubic);
        // Inserted at 0.15s, the move overlaps the last 0.1s of the 0.25s stretch, so this nested
        // sequence lasts 0.4s.
        chestOpenBounceSequence.Insert(0.15f, chestBounce);

        // Lastly, we sequence the bounce with the rest of the chest opening animation which also includes the tab opening
        chestOpenSequence.AppendInterval(0.3f);
        // 0.3s pause plus the 0.4s bounce gives a 0.7s cycle that yoyos back and forth.
        chestOpenSequence.Append(chestOpenBounceSequence);

        tabOpenContainerSequence.Append(tabOpenSequence);

        chestOpenSequencePlaying = true;
    }

    private void StopChestOpenAnim()
    {
        if (chestOpenSequence != null)
        {
            chestOpenSequence.Kill();
            chestOpenSequence = null;
        }
        if (tabOpenContainerSequence != null)
        {
            tabOpenContainerSequence.Kill();
            tabOpenContainerSequence = null;
        }
        
        chestOpenSequencePlaying = false;
    }

    /// <summary>
    /// The three groups are mutually exclusive: waiting in slot, counting down, unlocked; all are
    /// hidden with no chest.
    /// </summary>
    public void SetAllDynamicElements()
    {
        foreach (var obj in enableOnChestInSlot)
            obj.SetActive(chestSlot != null && !isUnlocking);

        foreach (var obj in enableOnChestCountdown)
            obj.SetActive(chestSlot != null && isUnlocking && !isUnlocked);

        foreach (var obj in enableOnChestUnlocked)
            obj.SetActive(chestSlot != null && isUnlocking && isUnlocked);
        
        // This is the empty chest slot pieces 
        // Only set this to false if chest is null, enable otherwise
        enableOnChestInSlot[0].SetActive(!(chestSlot == null));
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }
}
