/*
 * Plays the level-up popup as one DOTween timeline. Initialize resets every animated element, then
 * chains three phases into levelUpSequence: the level label counting up, then a nested stats
 * sequence in which four stat rows pop in and count from the old to the new castle and tower
 * values, then an optional kingdom-unlock sequence. Completing the whole chain sets
 * sequenceComplete, and Disable does nothing until that flag is set. OnBackButtonPress forces the
 * flag so the popup can be closed mid-animation. Disable then kills the timeline, hides the popup
 * and restores main-menu music and XP.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine.Analytics;
using System;

/// <summary>
/// Popup controller whose inspector fields are the animated rects, groups and labels, plus the Y
/// targets and curves that drive them. Position fields are anchored or local offsets, except
/// newKingdomTextMoveY.
/// </summary>
public class LevelUpUI : MonoBehaviour {

    public PopupHandler disabler;
    public RectTransform playerLevelContainer;
    public RectTransform levelUpRect;
    public float playerLevelStartY;
    public float playerLevelOffsetY;
    public RectTransform levelUpImageRect;
    public RectTransform playerLevelLableRect;
    public TextMeshProUGUI playerLevelLabel;
    public Image levelUpBrightness;
    public CanvasGroup castleStatsGroup;
    public TextMeshProUGUI castleHealthLabel;
    public TextMeshProUGUI castleAttackLabel;
    public TextMeshProUGUI castleHealthDiffLabel;
    public TextMeshProUGUI castleAttackDiffLabel;
    public CanvasGroup towerStatsGroup;
    public TextMeshProUGUI towerHealthLabel;
    public TextMeshProUGUI towerAttackLabel;
    public TextMeshProUGUI towerHealthDiffLabel;
    public TextMeshProUGUI towerAttackDiffLabel;
    public float statsStartY;
    public float statsOffsetY;
    public float newKingdomTextMoveY;
    public float levelTextStartY;
    public float levelIconStartY;
    public float levelTextEndY;
    public float levelIconEndY;
    public float statBoxStartPosY;
    public float statBoxEndingPosY;
    public CanvasGroup castleHitPointsGroup;
    public RectTransform castleHitpointsTitleRect;
    public RectTransform castletHitpointsRect;
    public RectTransform castleDifHitPointsRect;
    public CanvasGroup castleAttackPointsGroup;
    public RectTransform castleAttackpointsTitleRect;
    public RectTransform castletAttackpointsRect;
    public RectTransform castleDifAttackPointsRect;
    public CanvasGroup towerHitPointsGroup;
    public RectTransform towerHitpointsTitleRect;
    public RectTransform towertHitpointsRect;
    public RectTransform towerDifHitPointsRect;
    public CanvasGroup towerAttackPointsGroup;
    public RectTransform towerAttackpointsTitleRect;
    public RectTransform towertAttackpointsRect;
    public RectTransform towerDifAttackPointsRect;
    public float diffMoveY;
    public CanvasGroup kingdomGroup;
    public CanvasGroup kingdomDimmer;
    public Image kingdomImage;
    public CanvasGroup kingdomImageGroup;
    public CanvasGroup newKingdomText;
    public CanvasGroup newKingdomLight;
    public KingdomBonusUI kingdomBonusUI;
    public TextMeshProUGUI kingdomNameText;

	/// <summary>
	/// levelUpSequence is the outer chain that is played and killed. levelStatsSequence and
	/// kingdomSequence are nested inside it, so killing the outer one also stops them.
	/// </summary>
	private Sequence levelUpSequence;
	private Sequence levelStatsSequence;
    private Sequence kingdomSequence;

    /// <summary>
    /// Gate for Disable. It is set only by levelUpSequence's OnComplete or by OnBackButtonPress.
    /// </summary>
    private bool sequenceComplete = false;

	/// <summary>
	/// Live counter values that the DOTween.To getters and setters animate. They start at the old
	/// level's stats divided by 1000 and end at the new level's stats.
	/// </summary>
	private int castleHP;
	private int towerHP;
	private int castleDamage;
	private int towerDamage;

	/// <summary>
	/// Per-level gain added to each counter, computed from the already-truncated /1000 values.
	/// </summary>
	private int castleHPDiff;
	private int towerHPDiff;
	private int castleDamageDiff;
	private int towerDamageDiff;

    public AnimationCurve levelUpTextEase;
	public AnimationCurve playerLevelUpImageEase;
	public AnimationCurve levelTextEase;
	public AnimationCurve postLightIconEase;
    public AnimationCurve postLightLvlTextEase;
    public AnimationCurve levelUpTextTransYEase;
    public AnimationCurve levelUpIconTransYEase;
    public AnimationCurve statsContainerTransYEase;
    public ParticleSystem levelUpLightEffects;
    public ParticleSystem kingdomLightEffects;

	public string levelUpSound;
	public string statCounterSound;
    public string kingdomUnlockSound;
    public string levelUpAmbienceSfx;
    
	/// <summary>
	/// Builds and starts the whole popup timeline for newLevel. The label first shows newLevel and
	/// then switches to newLevel+1. Stats are read at index newLevel-1 for the old values and at
	/// index newLevel for the new ones. Example: newLevel 3 shows "3" then "4" and reads stat
	/// entries 2 and 3. Every element is reset here before tweening, so calling this again replays
	/// from a clean start.
	/// </summary>
	public void Initialize(int newLevel){

        // Cleared before anything else so the main menu does not queue this popup a second time.
        GameMaster.instance.pmc.mainMenu.levelUpPending = false;
		AudioManager.instance.PlayUISound(levelUpSound, 1f);

        sequenceComplete = false;

        //SequenceChain
        levelUpSequence = DOTween.Sequence().OnComplete(()=>
        {
            sequenceComplete = true;
        });

        //Information gathering
        if(newLevel <= 0)
        {
            newLevel = 1;
        }
        int rulesLevel = newLevel - 1;

        //Level labels
        playerLevelLabel.text = newLevel.ToString();
        levelUpRect.localPosition = new Vector2(0, levelTextStartY);
        levelUpImageRect.localPosition = new Vector2(0, levelIconStartY);
        playerLevelContainer.anchoredPosition = Vector2.zero;

        //Initial settings: Position, Scale and opacity
        levelUpRect.localScale = new Vector3(0, 0, 1);
        // Phase one timing: the text scales in over 0–0.47s, the icon over 0.117–0.537s and the
        // level label over 0.12–0.65s. An interval then holds until 1.0s.
        Tweener previousLevelLabel = levelUpRect.DOScale(1, 0.47f).SetEase(levelUpTextEase);
        levelUpSequence.Append(previousLevelLabel);

        // These two start at scale 0 and are shown only by the tweens below. Interrupting the
        // sequence before then leaves them invisible until the next Initialize.
        levelUpImageRect.localScale = new Vector3(0, 0, 0);
        Tweener lightBeaconImage = levelUpImageRect.DOScale(1, 0.42f).SetEase(playerLevelUpImageEase);
        levelUpSequence.Insert(0.117f, lightBeaconImage);


        playerLevelLableRect.localScale = new Vector3(0, 0, 0);
        Tweener newLevelLabel = playerLevelLableRect.DOScale(1, 0.53f).SetEase(levelTextEase);
        levelUpSequence.Insert(0.12f, newLevelLabel);

        levelUpSequence.AppendInterval(0.35f);

        // The brightness overlay is forced to alpha 0 so the fade-in below always starts from
        // transparent, whatever state the previous run left it in.
        Color tempFade = levelUpBrightness.color;
        tempFade.a = 0;
        levelUpBrightness.color = tempFade;

        // Runs 1.0–1.47s. The particle object is activated in OnPlay so the effect starts exactly
        // when the fade starts rather than at Initialize.
        Tweener lightBeaconImageFadeIn = levelUpBrightness.DOFade(1, 0.47f).SetEase(Ease.OutQuad).OnPlay(() => 
        {
            levelUpLightEffects.gameObject.SetActive(true);
            levelUpLightEffects.Play();
        });
        levelUpSequence.Append(lightBeaconImageFadeIn);

        // Joined to the fade, so it also runs 1.0–1.47s. Its OnComplete swaps the text to
        // newLevel+1 at the moment the brightness reaches full.
        Tweener levelLabelPunch = playerLevelLableRect.DOScale(1.15f, 0.47f).SetEase(Ease.InQuad).OnComplete(()=>
        {
            playerLevelLabel.text = (newLevel+1).ToString(); 
        }
        );
        levelUpSequence.Join(levelLabelPunch);
        levelUpSequence.AppendInterval(0.04f);

        // A zero-duration fade that snaps the overlay back to transparent at 1.51s, right after
        // the 0.04s pause.
        Tweener lightBeaconFlash = levelUpBrightness.DOFade(0, 0);

        levelUpSequence.Append(lightBeaconFlash);
        // The icon punch (1.51–1.64s) and the label settling back to scale 1 (joined, 1.51–1.98s)
        // play together. The 0.67s interval then ends phase one at 2.65s.
        Tweener increasedLevelImageScale = levelUpImageRect.DOPunchScale(new Vector3(0.15f, 0.15f, 0.15f), 0.13f).SetEase(postLightIconEase);
        levelUpSequence.Append(increasedLevelImageScale);

        Tweener increasedLevelLabelScale = playerLevelLableRect.DOScale(1, 0.47f).SetEase(postLightLvlTextEase);
        levelUpSequence.Join(increasedLevelLabelScale);

        levelUpSequence.AppendInterval(0.67f);

        //Level Stats
        levelStatsSequence = DOTween.Sequence();

        Tweener levelUpTextT = levelUpRect.DOLocalMoveY(levelTextEndY, 0.62f).SetEase(levelUpTextTransYEase);
        levelStatsSequence.Append(levelUpTextT);

        Tweener levelUpIconT = levelUpImageRect.DOLocalMoveY(levelIconEndY, 0.78f).SetEase(levelUpIconTransYEase);
        levelStatsSequence.Insert(0.12f, levelUpIconT);

        // The castle box starts at x −180 and the tower box at x 180. Both slide from
        // statBoxStartPosY to statBoxEndingPosY, with the tower box 0.12s behind.
        castleStatsGroup.GetComponent<RectTransform>().anchoredPosition = new Vector2(-180, statBoxStartPosY);
        Tweener cContainerT = castleStatsGroup.GetComponent<RectTransform>().DOAnchorPosY(statBoxEndingPosY, 1.07f).SetEase(statsContainerTransYEase);
        levelStatsSequence.Insert(0.4f, cContainerT);

        towerStatsGroup.GetComponent<RectTransform>().anchoredPosition = new Vector2(180, statBoxStartPosY);
        Tweener tContainerT = towerStatsGroup.GetComponent<RectTransform>().DOAnchorPosY(statBoxEndingPosY, 1.07f).SetEase(statsContainerTransYEase);
        levelStatsSequence.Insert(0.52f, tContainerT);

        //Levels going up. Setting labels, name and B4 values
        MetaRuleset rulesetMeta = GameMaster.instance.MetaRuleset;

        // The unit rules for the match's castle and tower units supply per-level stat lists. Each
        // list must have at least newLevel+1 entries, because both indexes below are read.
        UnitRule cStats = GameMaster.instance.BattleRuleset.GetUnitRule(GameMaster.instance.BattleRuleset.MatchRuleset.CastleUnit);
        UnitRule tStats = GameMaster.instance.BattleRuleset.GetUnitRule(GameMaster.instance.BattleRuleset.MatchRuleset.TowerUnit);

        // Integer division by 1000 truncates. Example: a maxHealth of 2500400 gives 2500.
        castleHP = cStats.Stats["maxHealth"][rulesLevel] / 1000;
        towerHP = tStats.Stats["maxHealth"][rulesLevel] / 1000;
        castleDamage = cStats.Stats["damage"][rulesLevel] / 1000;
        towerDamage = tStats.Stats["damage"][rulesLevel] / 1000;

        // The difference is taken after truncation. Example: 2750900 and 2500400 give 2750 − 2500
        // = 250, shown as "+250".
        castleHPDiff = (cStats.Stats["maxHealth"][newLevel] / 1000) - (cStats.Stats["maxHealth"][rulesLevel] / 1000);
        towerHPDiff = (tStats.Stats["maxHealth"][newLevel] / 1000) - (tStats.Stats["maxHealth"][rulesLevel] / 1000);
        castleDamageDiff = (cStats.Stats["damage"][newLevel] / 1000) - (cStats.Stats["damage"][rulesLevel] / 1000);
        towerDamageDiff = (tStats.Stats["damage"][newLevel] / 1000) - (tStats.Stats["damage"][rulesLevel] / 1000);

        // The labels are prefilled with the old values so they read correctly before the counters
        // start. ToString here has no digit grouping, while the counters below format with {0:n0}.
        castleHealthLabel.text = castleHP.ToString();
        castleHealthDiffLabel.text = "+" + castleHPDiff.ToString();
        towerHealthLabel.text = towerHP.ToString();
        towerHealthDiffLabel.text = "+" + towerHPDiff.ToString();

        castleAttackLabel.text = castleDamage.ToString();
        castleAttackDiffLabel.text = "+" + castleDamageDiff.ToString();
        towerAttackLabel.text = towerDamage.ToString();
        towerAttackDiffLabel.text = "+" + towerDamageDiff.ToString();

        // Counts castleHP from its old value to old + diff over 0.5s, rewriting the label on each
        // update with culture-dependent thousands separators. Built here but placed in the
        // sequence after the castle health row's inserts.
        Tweener cHealthT = DOTween.To(()=> castleHP, (x)=> castleHP = x, castleHP + castleHPDiff, 0.5f)
                            .OnUpdate(()=> 
                            {
                                castleHealthLabel.text = String.Format("{0:n0}", castleHP);
                            }
                            );

        Tweener tHealthT = DOTween.To(() => towerHP, (x) => towerHP = x, towerHP + towerHPDiff, 0.5f)
                            .OnUpdate(() =>
                            {
                                towerHealthLabel.text = String.Format("{0:n0}", towerHP);
                            }
                            );

        Tweener cAttackT = DOTween.To(() => castleDamage, (x) => castleDamage = x, castleDamage + castleDamageDiff, 0.5f)
                           .OnUpdate(() =>
                           {
                               castleAttackLabel.text = String.Format("{0:n0}", castleDamage);
                           }
                            );

        Tweener tAttackT = DOTween.To(() => towerDamage, (x) => towerDamage = x, towerDamage + towerDamageDiff, 0.5f)
                            .OnUpdate(() =>
                            {
                                towerAttackLabel.text = String.Format("{0:n0}", towerDamage);
                            }
                            );

        // Initial state of icons
        castleHitPointsGroup.alpha = 0;
        castleHitPointsGroup.GetComponent<RectTransform>().localScale = Vector3.zero;
        castleHitpointsTitleRect.GetComponent<CanvasGroup>().alpha = 0;
        castleHitpointsTitleRect.localScale = Vector2.zero;
        castletHitpointsRect.GetComponent<CanvasGroup>().alpha = 0;
        castletHitpointsRect.localScale = Vector2.zero;
        castleDifHitPointsRect.GetComponent<CanvasGroup>().alpha = 0;

        //Castle Hit Points Sequence
        Tweener chitpointsBox = castleHitPointsGroup.DOFade(1, 0.05f).OnPlay(()=> 
        {
            PlayStatSound();
            castleHitPointsGroup.GetComponent<RectTransform>().DOScale(1, 0.1f).OnComplete(() =>
            {
                castleHitPointsGroup.GetComponent<RectTransform>().DOShakeAnchorPos(0.15f, 8);
            });
        });
        levelStatsSequence.Insert(1.1f, chitpointsBox);

        Tweener chitpointsTitle = castleHitpointsTitleRect.GetComponent<CanvasGroup>().DOFade(1, 0.05f).OnPlay(()=> 
        {
            castleHitpointsTitleRect.DOScale(1, 0.1f).OnComplete(() =>
            {
                castleHitpointsTitleRect.DOShakeAnchorPos(0.15f, 5);
            });
        });
        levelStatsSequence.Insert(1.3f, chitpointsTitle);

        Tweener chitpointsCurr = castletHitpointsRect.GetComponent<CanvasGroup>().DOFade(1, 0.05f).OnPlay(() =>
        {
            castletHitpointsRect.DOScale(1, 0.1f).OnComplete(() =>
            {
                castletHitpointsRect.DOShakeAnchorPos(0.15f, 5);
            });
        });
        levelStatsSequence.Insert(1.5f, chitpointsCurr);

        // The diff label is first pushed down by diffMoveY and then tweened up by the same amount
        // relative to that, so it rises into place and ends where it started.
        Tweener chitpointsDif = castleDifHitPointsRect.GetComponent<CanvasGroup>().DOFade(1, 0.2f).OnPlay(() =>
        {
            castleDifHitPointsRect.anchoredPosition = new Vector2(castleDifHitPointsRect.anchoredPosition.x, castleDifHitPointsRect.anchoredPosition.y - diffMoveY);
            castleDifHitPointsRect.DOAnchorPosY(diffMoveY, 1).SetRelative(true).SetEase(Ease.OutCubic);
        });
        levelStatsSequence.Insert(1.7f, chitpointsDif);
        // Append places the counter at the current end of the nested sequence. The health row ends
        // at 1.9s, so the counter runs 1.9–2.4s. Moving any Insert time can shift where the
        // appended counters land.
        levelStatsSequence.Append(cHealthT);

        //Castle Attack
        castleAttackPointsGroup.alpha = 0;
        castleAttackPointsGroup.GetComponent<RectTransform>().localScale = Vector3.zero;
        castleAttackpointsTitleRect.GetComponent<CanvasGroup>().alpha = 0;
        castleAttackpointsTitleRect.localScale = Vector2.zero;
        castletAttackpointsRect.GetComponent<CanvasGroup>().alpha = 0;
        castletAttackpointsRect.localScale = Vector2.zero;
        castleDifAttackPointsRect.GetComponent<CanvasGroup>().alpha = 0;

        Tweener cattackpointsBox = castleAttackPointsGroup.DOFade(1, 0.05f).OnPlay(() =>
        {
            PlayStatSound();
            castleAttackPointsGroup.GetComponent<RectTransform>().DOScale(1, 0.1f).OnComplete(() =>
            {
                castleAttackPointsGroup.GetComponent<RectTransform>().DOShakeAnchorPos(0.15f, 8);
            });
        });
        // The castle attack row is inserted at 2.0–2.6s, overlapping the health counter. Its diff
        // fade ends at 2.8s, so cAttackT is appended at 2.8–3.3s.
        levelStatsSequence.Insert(2f, cattackpointsBox);

        Tweener cattackpointsTitle = castleAttackpointsTitleRect.GetComponent<CanvasGroup>().DOFade(1, 0.05f).OnPlay(() =>
        {
            castleAttackpointsTitleRect.GetComponent<RectTransform>().DOScale(1, 0.1f).OnComplete(() =>
            {
                castleAttackpointsTitleRect.GetComponent<RectTransform>().DOShakeAnchorPos(0.15f, 5);
            });
        });
        levelStatsSequence.Insert(2.2f, cattackpointsTitle);

        Tweener cattackpointsCurr = castletAttackpointsRect.GetComponent<CanvasGroup>().DOFade(1, 0.05f).OnPlay(() =>
        {
            castletAttackpointsRect.GetComponent<RectTransform>().DOScale(1, 0.1f).OnComplete(() =>
            {
                castletAttackpointsRect.GetComponent<RectTransform>().DOShakeAnchorPos(0.15f, 5);
            });
        });
        levelStatsSequence.Insert(2.4f, cattackpointsCurr);

        Tweener cattackpointsDif = castleDifAttackPointsRect.GetComponent<CanvasGroup>().DOFade(1, 0.2f).OnPlay(() =>
        {
            castleDifAttackPointsRect.anchoredPosition = new Vector2(castleDifAttackPointsRect.anchoredPosition.x, castleDifAttackPointsRect.anchoredPosition.y - diffMoveY);
            castleDifAttackPointsRect.DOAnchorPosY(diffMoveY, 1).SetRelative(true).SetEase(Ease.OutCubic);
        });
        levelStatsSequence.Insert(2.6f, cattackpointsDif);
        // From here on, the next counter starts where the last one ends.
        levelStatsSequence.Append(cAttackT);

        //Tower Hit Points

        towerHitPointsGroup.alpha = 0;
        towerHitPointsGroup.GetComponent<RectTransform>().localScale = Vector3.zero;
        towerHitpointsTitleRect.GetComponent<CanvasGroup>().alpha = 0;
        towerHitpointsTitleRect.localScale = Vector2.zero;
        towertHitpointsRect.GetComponent<CanvasGroup>().alpha = 0;
        towertHitpointsRect.localScale = Vector2.zero;
        towerDifHitPointsRect.GetComponent<CanvasGroup>().alpha = 0;

        Tweener thitpointsBox = towerHitPointsGroup.DOFade(1, 0.05f).OnPlay(() =>
        {
            PlayStatSound();
            towerHitPointsGroup.GetComponent<RectTransform>().DOScale(1, 0.1f).OnComplete(() =>
            {
                towerHitPointsGroup.GetComponent<RectTransform>().DOShakeAnchorPos(0.15f, 8);
            });
        });
        // The tower health row starts at 2.5s, before the castle attack counter finishes. Its diff
        // fade ends at 3.3s, which matches the sequence end, so tHealthT runs 3.3–3.8s.
        levelStatsSequence.Insert(2.5f, thitpointsBox);

        Tweener thitpointsTitle = towerHitpointsTitleRect.GetComponent<CanvasGroup>().DOFade(1, 0.05f).OnPlay(() =>
        {
            towerHitpointsTitleRect.GetComponent<RectTransform>().DOScale(1, 0.1f).OnComplete(() =>
            {
                towerHitpointsTitleRect.DOShakeAnchorPos(0.15f, 5);
            });
        });
        levelStatsSequence.Insert(2.7f, thitpointsTitle);

        Tweener thitpointsCurr = towertHitpointsRect.GetComponent<CanvasGroup>().DOFade(1, 0.05f).OnPlay(() =>
        {
            towertHitpointsRect.GetComponent<RectTransform>().DOScale(1, 0.1f).OnComplete(() =>
            {
                towertHitpointsRect.DOShakeAnchorPos(0.15f, 5);
            });
        });
        levelStatsSequence.Insert(2.9f, thitpointsCurr);

        Tweener thitpointsDif = towerDifHitPointsRect.GetComponent<CanvasGroup>().DOFade(1, 0.2f).OnPlay(() =>
        {
            towerDifHitPointsRect.anchoredPosition = new Vector2(towerDifHitPointsRect.anchoredPosition.x, towerDifHitPointsRect.anchoredPosition.y - diffMoveY);
            towerDifHitPointsRect.DOAnchorPosY(diffMoveY, 1).SetRelative(true).SetEase(Ease.OutCubic);
        });
        levelStatsSequence.Insert(3.1f, thitpointsDif);
        // Appended at 3.3s, after cAttackT and the tower diff fade end.
        levelStatsSequence.Append(tHealthT);


        //Tower Attack Points

        towerAttackPointsGroup.alpha = 0;
        towerAttackPointsGroup.GetComponent<RectTransform>().localScale = Vector3.zero;
        towerAttackpointsTitleRect.GetComponent<CanvasGroup>().alpha = 0;
        towerAttackpointsTitleRect.localScale = Vector2.zero;
        towertAttackpointsRect.GetComponent<CanvasGroup>().alpha = 0;
        towertAttackpointsRect.localScale = Vector2.zero;
        towerDifAttackPointsRect.GetComponent<CanvasGroup>().alpha = 0;

        Tweener tattackpointsBox = towerAttackPointsGroup.DOFade(1, 0.05f).OnPlay(() => 
        {
            PlayStatSound();
            towerAttackPointsGroup.GetComponent<RectTransform>().DOScale(1, 0.1f).OnComplete(() =>
            {
                towerAttackPointsGroup.GetComponent<RectTransform>().DOShakeAnchorPos(0.15f, 8);
            });
        });
        // The tower attack row runs 3.4–4.2s and tAttackT is appended at 4.2–4.7s. That makes the
        // nested stats sequence 4.7s long, so it ends at 7.35s on the outer clock.
        levelStatsSequence.Insert(3.4f, tattackpointsBox);

        Tweener tattackpointsTitle = towerAttackpointsTitleRect.GetComponent<CanvasGroup>().DOFade(1, 0.05f).OnPlay(() =>
        {
            towerAttackpointsTitleRect.DOScale(1, 0.1f).OnComplete(() =>
            {
                towerAttackpointsTitleRect.DOShakeAnchorPos(0.15f, 5);
            });
        });
        levelStatsSequence.Insert(3.6f, tattackpointsTitle);

        Tweener tattackpointsCurr = towertAttackpointsRect.GetComponent<CanvasGroup>().DOFade(1, 0.05f).OnPlay(() =>
        {
            towertAttackpointsRect.DOScale(1, 0.1f).OnComplete(() =>
            {
                towertAttackpointsRect.DOShakeAnchorPos(0.15f, 5);
            });
        });
        levelStatsSequence.Insert(3.8f, tattackpointsCurr);

        Tweener tattackpointsDif = towerDifAttackPointsRect.GetComponent<CanvasGroup>().DOFade(1, 0.2f).OnPlay(() =>
        {
            towerDifAttackPointsRect.anchoredPosition = new Vector2(towerDifAttackPointsRect.anchoredPosition.x, towerDifAttackPointsRect.anchoredPosition.y - diffMoveY);
            towerDifAttackPointsRect.DOAnchorPosY(diffMoveY, 1).SetRelative(true).SetEase(Ease.OutCubic);
        });
        levelStatsSequence.Insert(4f, tattackpointsDif);
        levelStatsSequence.Append(tAttackT);

        //Level Ups and Stats Complete. Set this off to SequenceChain
        levelUpSequence.Append(levelStatsSequence);

        //Kingdom Info
        kingdomImageGroup.alpha = 0;
        kingdomDimmer.alpha = 0;
        kingdomImageGroup.GetComponent<RectTransform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);
        newKingdomText.alpha = 0;
        newKingdomText.GetComponent<RectTransform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);
        newKingdomLight.alpha = 0;

        // KingdomAwards is indexed by newLevel, the same index as the new stats, and it must have
        // an entry at that index.
        if (rulesetMeta.KingdomAwards[newLevel] != KingdomId.None)
        {
            //Unlock Kingdoms Section

            kingdomSequence = DOTween.Sequence();

            // Moves the level block to playerLevelOffsetY and both stat boxes to statsOffsetY,
            // clearing space for the banner. This only happens on levels that award a kingdom.
            // Otherwise the containers keep the positions set above.
            Tweener levelChange = playerLevelContainer.DOAnchorPosY(playerLevelOffsetY, 0.6f).SetEase(Ease.InOutQuad);
            kingdomSequence.Append(levelChange);

            Tweener cStatsPosChange = castleStatsGroup.GetComponent<RectTransform>().DOAnchorPosY(statsOffsetY, 0.6f).SetEase(Ease.InOutQuad);
            kingdomSequence.Insert(0.05f, cStatsPosChange);

            Tweener tStatsPosChange = towerStatsGroup.GetComponent<RectTransform>().DOAnchorPosY(statsOffsetY, 0.6f).SetEase(Ease.InOutQuad);
            kingdomSequence.Insert(0.07f, tStatsPosChange);

            KingdomRule currKingdom = GameMaster.instance.BattleRuleset.GetKingdomRule(rulesetMeta.KingdomAwards[newLevel]);

            // The localization key is the enum name plus "_Name". The banner sprite is looked up
            // by the enum's integer value, so kingdomBanners must be ordered to match KingdomId.
            kingdomNameText.text = I2.Loc.ScriptLocalization.Get(currKingdom.KingdomId + "_Name");
            kingdomImage.sprite = SpriteManager.instance.kingdomBanners[(int)currKingdom.KingdomId];
            kingdomBonusUI.Initialize(currKingdom.KingdomId);

            // The banner fades and scales from 0.8 to 1 together at 0.25–0.62s. The dimmer fades
            // in and starts its particle effect over 0.25–0.82s.
            Tweener iconAppear = kingdomImageGroup.GetComponent<CanvasGroup>().DOFade(1, 0.37f).SetEase(Ease.OutCubic);
            kingdomSequence.Insert(0.25f, iconAppear);

            Tweener iconScale = kingdomImageGroup.GetComponent<RectTransform>().DOScale(1, 0.37f).SetEase(Ease.OutCubic);
            kingdomSequence.Insert(0.25f, iconScale);

            Tweener dimmerAppear = kingdomDimmer.DOFade(1, 0.57f).SetEase(Ease.OutQuad).OnPlay(()=>
            {
                kingdomLightEffects.gameObject.SetActive(true);
                kingdomLightEffects.Play();
            });
            kingdomSequence.Insert(0.25f, dimmerAppear);

            // DOMoveY moves in world space, so newKingdomTextMoveY is a world Y value rather than
            // an anchored offset like the other targets.
            Tweener textUp = newKingdomText.GetComponent<RectTransform>().DOMoveY(newKingdomTextMoveY, 0.77f).SetEase(Ease.OutQuad);
            kingdomSequence.Insert(0.38f, textUp);

            Tweener textAppear = newKingdomText.DOFade(1, 0.57f);
            kingdomSequence.Insert(0.58f, textAppear);

            Tweener lightAppear = newKingdomLight.DOFade(1, 0.57f);
            kingdomSequence.Insert(0.8f, lightAppear);


            // After the light finishes at 1.37s, a 3s hold keeps the banner on screen until 4.37s.
            // Only the dimmer fades out afterwards, over 4.37–4.87s. The banner, text and light
            // stay visible.
            kingdomSequence.AppendInterval(3);

            Tweener endKingdomDimmer = kingdomDimmer.DOFade(0, 0.5f);
            kingdomSequence.Append(endKingdomDimmer);

            // On the outer clock this makes the sound play at 8.0s, with the kingdom phase running
            // 8.0–12.87s. Without a kingdom the chain ends at 7.35s.
            levelUpSequence.AppendInterval(0.65f);
            levelUpSequence.AppendCallback(PlayKingdomUnlockSound);
            levelUpSequence.Append(kingdomSequence);
        }

        levelUpSequence.Play();
        AudioManager.instance.PlayNewMusic(levelUpAmbienceSfx);

        // An open info panel is closed so it does not sit over the popup. Every link in the chain
        // is checked first.
        if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null
            && GameMaster.instance.pmc.mainMenu.infoPanel != null && GameMaster.instance.pmc.mainMenu.infoPanel.gameObject.activeInHierarchy)
        {
            GameMaster.instance.pmc.mainMenu.infoPanel.OnClosePress();
        }

        // The popup is shown only after the timeline and music have been started.
        disabler.Show();
    }

    /// <summary>
    /// Shared by the OnPlay callback of each stat row box, so the sound marks each row appearing.
    /// </summary>
    void PlayStatSound()
    {
		AudioManager.instance.PlayUISound(statCounterSound, 1f);
    }

    /// <summary>
    /// Added as a sequence callback so the sound lines up with the start of the kingdom phase.
    /// </summary>
    void PlayKingdomUnlockSound()
    {
        AudioManager.instance.PlayUISound(kingdomUnlockSound, 1f);
    }

    /// <summary>
    /// Closing is ignored until the full timeline has completed, unless OnBackButtonPress has
    /// forced the flag. Killing the outer sequence also stops the nested stats and kingdom
    /// sequences, but not the scale and shake tweens started from OnPlay callbacks.
    /// </summary>
    public void Disable()
	{
        if (!sequenceComplete)
        {
            return;
        }

		if(levelUpSequence != null){
			levelUpSequence.Kill();
			levelUpSequence = null;
		}

		disabler.Hide();
        // Replaces the level-up ambience started in Initialize with the main-menu track.
        AudioManager.instance.PlayNewMusic(AudioManager.instance.mainMenuMusic);
        GameMaster.instance.pmc.mainMenu.RefreshXp(false);
	}

    /// <summary>
    /// Lets the back button close the popup at any point. Setting the flag first is what gets past
    /// Disable's guard.
    /// </summary>
    public void OnBackButtonPress()
    {
        sequenceComplete = true;
        StopAllCoroutines();
        Disable();
    }
}
