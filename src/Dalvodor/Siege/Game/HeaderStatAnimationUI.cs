/*
 * Plays the header reward animations for XP, gold and gems. A floating amount label rises from a
 * button, copies of an icon spread out and fly to a header target, and once the flight time has
 * passed the header count ticks up in steps with a punch-scale, a flash and pitched sounds. Gold
 * and gems run in two stages: the floating label's 0.3-second callback launches the icon burst and
 * the delayed tick-up. XP starts its single icon and its tick-up at once. Each currency keeps a
 * list of pending amounts and a base total that is reset from the caller's old total only when
 * that list is empty, so overlapping rewards build on one another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Scene singleton reached through instance. It must sit under a Canvas, because Start takes
    /// the parent Canvas, and that canvas's camera and rect drive all positioning.
    /// </summary>
    public class HeaderStatAnimationUI : MonoBehaviour
    {

        /// <summary>
        /// Set in Awake, so if several copies wake, the last one to do so is the one callers reach.
        /// </summary>
        public static HeaderStatAnimationUI instance;
        public MainMenuUI mainMenu;
        public Button goldStoreButton;
        public Button gemStoreButton;
        public TextMeshProUGUI floatingTextPrefab;
        public Image xpIconPrefab;
        public Image goldIconPrefab;
        public Image gemIconPrefab;
        public RectTransform goldIconPurchaseScale;
        public RectTransform gemsIconPurchaseScale;
        public RectTransform xpIconPurchaseScale;
        public RectTransform xpIconTarget;
        public RectTransform goldIconTarget;
        public RectTransform gemsIconTarget;
        public Image recieveGoldFlash;
        public Image recieveGemFlash;
        public ParticleSystem xpTrailParticles;
        public Color xpTextColor;
        public Color goldTextColor;
        public Color gemsTextColor;
        /// <summary>
        /// Holds only the most recently built floating-label sequence, whether it was for gold,
        /// gems or XP; Disable kills it.
        /// </summary>
        public Sequence goldAmountTextSequence;
        /// <summary>
        /// False while the newest floating-label sequence is still running; Disable will not hide
        /// the object until it is true.
        /// </summary>
        bool goldTextSequenceComplete;
        public AnimationCurve floatingTextEaseCurve;
        public AnimationCurve floatingTextScaleEaseCurve;
        public AnimationCurve xpPathXEaseCurve;
        public AnimationCurve xpPathYEaseCurve;
        public ParticleSystem goldUpdateParticleSystem;
        public ParticleSystem gemUpdateParticleSystem;
        public ParticleSystem xpUpdateParticleSystem;

        /// <summary>
        /// Added to the button position to place the floating label: left for XP, centered for
        /// gold, right for gems, 48 units up.
        /// </summary>
        public Vector3 xpIconSpawnDisplacement = new Vector3(-48, 48, 0);
        public Vector3 goldIconSpawnDisplacement = new Vector3(0, 48, 0);
        public Vector3 gemsIconSpawnDisplacement = new Vector3(48, 48, 0);
        public float iconSpawnDisplacementVariance = 15;
        /// <summary>
        /// spreadDuration + moveDuration (1.4s by default) is also the wait before every tick-up,
        /// so changing either one shifts when the header counts up.
        /// </summary>
        public float moveDuration = 1;
        public float spreadDuration = 0.40f;
        /// <summary>
        /// Gap between icon launches and also between tick-up steps.
        /// </summary>
        public float spawnDelayInterval = 0.1f;
        public Ease moveEase = Ease.InQuad;

        /// <summary>
        /// Random ranges for a gem icon's starting tilt, its extra spin while spreading, and that
        /// spin's duration.
        /// </summary>
        public float gemRotMin, gemRotMax;
        public float gemRotAmtMin, gemRotAmtMax;
        public float gemRotDurMin, gemRotDurMax;

        Canvas canvas;
        /// <summary>
        /// Handles of pending XP tick-ups, so CancelUpdateXPDisplay can stop them before they touch
        /// the header.
        /// </summary>
        List<Coroutine> xpUpdateCoroutines = new List<Coroutine>();
        /// <summary>
        /// The running gem tick-up, kept so a newer gem reward can stop it part way.
        /// </summary>
        Coroutine gemTextAnimation = null;

        public Image xpFill;
        public Color xpFillColor;
        public Color xpFlashColor;
        public Sequence xpFillflashSequence;
        /// <summary>
        /// Amount of the gem tick-up held in gemTextAnimation, used to book it as finished if it is
        /// stopped early.
        /// </summary>
        private int lastGemAmount = 0;
        /// <summary>
        /// True from the start of UpdateGemDisplay until its amount has been booked, either at its
        /// end or by WaitForGemMove stopping it.
        /// </summary>
        private bool updateGemDisplayRunning = false;

        public float floatingTextHeight;

        public string xpRewardSpawnSound;
        public string xpRewardMoveSound;
        public string xpRewardApplySound;

        public string goldRewardSpawnSound;
        public string goldRewardMoveSound;
        public string goldRewardApplySound;

        public string gemRewardSpawnSound;
        public string gemRewardMoveSound;
        public string gemRewardApplySound;

        /// <summary>
        /// Current pitch per currency, and the time until which the next apply sound counts as part
        /// of the same run and climbs in pitch.
        /// </summary>
        float xpPitch, goldPitch, gemPitch;
        float xpPitchCooldown, goldPitchCooldown, gemPitchCooldown;
        public float xpStartingPitch = 0.8f, goldStartingPitch = 0.8f, gemStartingPitch = 0.8f;
        public float xpPitchIncrease = 0.01f, goldPitchIncrease = 0.01f, gemPitchIncrease = 0.01f;
        /// <summary>
        /// Apply sounds of each currency still playing; while the count is above five, new ones are
        /// skipped.
        /// </summary>
        int goldSfxCount = 0, gemSfxCount = 0;
        /// <summary>
        /// Shared by all three currencies, so a spawn or move sound that starts while another is
        /// playing is skipped, not queued.
        /// </summary>
        bool spawnSoundPlaying = false;
        bool moveSoundPlaying = false;

        /// <summary>
        /// Last gold button position. The icon burst launched later from the floating label reads
        /// this field, so a newer gold reward moves where earlier pending icons start.
        /// </summary>
        public Vector3 goldButtonOrigin;
        /// <summary>
        /// Pending gold amounts, one entry per reward with a positive amount, removed oldest first
        /// as each tick-up ends.
        /// </summary>
        List<int> goldDiffs = new List<int>();
        private List<int> gemDiffs = new List<int>();
        /// <summary>
        /// Base that the gold tick-up adds onto. It is taken from the caller's old total only when
        /// no gold reward is pending, and then raised by each finished tick-up.
        /// </summary>
        public int playerOldGoldTotal { get; set; }
        public int playerOldGemTotal = 0;
        public Vector3 gemButtonOrigin;

        /// <summary>
        /// Icons in flight per currency. A count rises when a spawn is scheduled and falls when
        /// that icon reaches its target.
        /// </summary>
        int activeGoldCount = 0, activeGemCount = 0;
        const int activeGoldMax = 50, activeGemMax = 50;
        /// <summary>
        /// Apply sounds aimed for per gem tick-up: the sound plays on every (steps / 3)th step.
        /// </summary>
        const int soundsPerSpawn = 3;
        /// <summary>
        /// Margin in canvas units kept between a floating label and the canvas side edges.
        /// </summary>
        const int floatingTextSideBuffer = 64;

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            canvas = GetComponentInParent<Canvas>();
        }

        /// <summary>
        /// Flashes the XP bar: to the flash color in 0.12s, back to the fill color from 0.8s, a
        /// second quick flash at 0.84s, and back again from 0.88s. Both alphas are forced to 1
        /// first, because the sequence's completion drops the flash alpha to 0.1.
        /// </summary>
        void StartXpFillflashSequence()
        {
            xpFlashColor.a = 1;
            xpFillColor.a = 1;
            xpFillflashSequence = DOTween.Sequence();
            xpFillflashSequence.Append(xpFill.DOColor(xpFlashColor, 0.12f));
            // Insert returns the sequence, so this OnComplete belongs to the whole sequence, not
            // to the single color tween.
            xpFillflashSequence.Insert(0.8f, xpFill.DOColor(xpFillColor, 0.17f)).OnComplete(() => { xpFlashColor.a = 0.1f; });
            xpFillflashSequence.Insert(0.84f, xpFill.DOColor(xpFlashColor, 0.1f));
            xpFillflashSequence.Insert(0.88f, xpFill.DOColor(xpFillColor, 0.2f));
        }

        /// <summary>
        /// Waits delay seconds on a coroutine of this object, then runs AnimateXP with the same
        /// arguments.
        /// </summary>
        public void AnimateXPAmountDelayed(int amount, Vector3 buttonOrigin, int prevXP, float delay)
        {
            StartCoroutine(AnimateXPAmountAfterDelay(amount, buttonOrigin, prevXP, delay));
        }

        IEnumerator AnimateXPAmountAfterDelay(int amount, Vector3 buttonOrigin, int prevXP, float delay)
        {
            yield return new WaitForSeconds(delay);

            AnimateXP(amount, buttonOrigin, prevXP);
        }

        /// <summary>
        /// Starts one XP reward. prevXP is stored on the menu as the base only when no XP amount is
        /// pending there. The amount is queued on the menu's list, one XP icon flies from
        /// buttonOrigin, and the header tick-up is scheduled spreadDuration + moveDuration later.
        /// The floating label's 0.3s callback only plays the apply sound.
        /// </summary>
        public void AnimateXP(int amount, Vector3 buttonOrigin, int prevXP)
        {
            if (mainMenu.xpDiffs.Count == 0)
            {
                mainMenu.prevXP = prevXP;
            }

            mainMenu.xpDiffs.Add(amount);
            AnimateIconToTarget(xpIconPrefab, xpIconTarget, buttonOrigin, xpIconSpawnDisplacement, iconSpawnDisplacementVariance, xpIconPurchaseScale, xpRewardMoveSound);
            // Kept so CancelUpdateXPDisplay can stop this tick-up while it is still waiting.
            xpUpdateCoroutines.Add(StartCoroutine(UpdateXPDisplay(amount)));
            StartCoroutine(PlayMoveSfxOnSpreadComplete(xpRewardMoveSound));
            xpTrailParticles.Play();
            AnimateFloatingText(amount, buttonOrigin, xpIconSpawnDisplacement, xpTextColor, PlayXpSound);
            StartCoroutine(PlaySpawnSfx(xpRewardSpawnSound));
        }

        /// <summary>
        /// Applies the XP amount to the header at the moment the icon should have arrived, then
        /// flashes the bar and plays the update particles.
        /// </summary>
        IEnumerator UpdateXPDisplay(int amount)
        {
            yield return new WaitForSeconds(spreadDuration + moveDuration);
            mainMenu.IncrementXPUI(amount);
            StartXpFillflashSequence();
            xpUpdateParticleSystem.Play();

            // Visual update
            if (mainMenu.xpText.rectTransform.parent.parent.localScale == Vector3.one)
            {
                // A punch starts only while the header is at rest scale. An active punch moves the
                // scale off one, so rapid rewards do not stack punches, and the completion snaps
                // the scale back to exactly one.
                mainMenu.xpText.rectTransform.parent.parent
                    .DOPunchScale(new Vector3(0.15f, 0.15f, 0.15f), spawnDelayInterval, 10).OnComplete(() =>
                    {
                        mainMenu.xpText.rectTransform.parent.parent.localScale = Vector3.one;
                    }).Play();

                PlayXpSound();
            }
        }
        
        /// <summary>
        /// Stops every XP tick-up still waiting or running and forgets the handles; amounts already
        /// queued on the menu's list are left untouched here.
        /// </summary>
        public void CancelUpdateXPDisplay()
        {
            foreach(Coroutine c in xpUpdateCoroutines)
            {
                if (c != null)
                {
                    StopCoroutine(c);
                }
            }

            xpUpdateCoroutines.Clear();
        }

        /// <summary>
        /// Calls less than 0.5s apart form one run whose pitch climbs by xpPitchIncrease each time;
        /// after a longer gap the pitch restarts at xpStartingPitch. With the defaults, three calls
        /// 0.2s apart play at 0.8, 0.81 and 0.82.
        /// </summary>
        public void PlayXpSound()
        {
            if (Time.time - xpPitchCooldown > 0)
            {
                xpPitch = xpStartingPitch;
            }
            else
            {
                xpPitch += xpPitchIncrease;
            }

            xpPitchCooldown = Time.time + 0.5f;

            AudioManager.instance.PlayUISound(xpRewardApplySound, xpPitch);
        }

        /// <summary>
        /// Gold reward with no gem reward alongside it, so a callback given with a zero amount runs
        /// at once.
        /// </summary>
        public void AnimateGoldAmount(int amount, int oldTotal, Vector3 buttonOrigin, Action callback = null)
        {
            AnimateGoldAmount(amount, oldTotal, buttonOrigin, 0, callback);
        }

        /// <summary>
        /// gemAmount only decides when the callback runs for a zero or negative gold amount. For a
        /// positive amount, the floating label's 0.3s callback starts AnimateGold, which carries
        /// the callback on to the end of the tick-up.
        /// </summary>
        public void AnimateGoldAmount(int amount, int oldTotal, Vector3 buttonOrigin, int gemAmount, Action callback = null)
        {
            // The base is reset only when nothing is pending, so a second reward arriving
            // mid-animation keeps counting from the first one's base.
            if (goldDiffs.Count == 0)
            {
                playerOldGoldTotal = oldTotal;
            }

            if (amount > 0)
            {
                goldDiffs.Add(amount);
            }
            // Stored even for a zero amount, and read later by AnimateGold for every icon.
            goldButtonOrigin = buttonOrigin;

            // A zero or negative amount is not queued and gets no icons, text or tick-up; it
            // returns here.
            if (amount <= 0)
            {
                if(callback != null)
                {
                    if(gemAmount <= 0)
                    {
                        callback();
                    }
                    else
                    {
                        // 1.7s with the defaults: the floating label's 0.3s callback plus the 1.4s
                        // wait before a tick-up. This matches the delay from a reward call to the
                        // start of its tick-up.
                        StartCoroutine(RunCallbackAfterDelay(() => callback(), spreadDuration + moveDuration + 0.3f));
                    }
                }
                    

                return;
            }

            AnimateFloatingText(amount, buttonOrigin, goldIconSpawnDisplacement, goldTextColor, () => { AnimateGold(amount, callback); });
            StartCoroutine(PlaySpawnSfx(goldRewardSpawnSound));
            goldUpdateParticleSystem.Play();

        }

        IEnumerator RunCallbackAfterDelay(Action callback, float delay)
        {
            yield return new WaitForSeconds(delay);
            callback();
        }

        /// <summary>
        /// Launches the icon burst and the delayed tick-up for one gold amount. The icon count
        /// grows with the amount: the amount itself up to 15, then 15 up to 1000, 30 up to 10000,
        /// else 50. For example, 500 gold spawns 15 icons launched 0 to 1.4s apart at the default
        /// 0.1s interval.
        /// </summary>
        public void AnimateGold(int amt, Action callback = null)
        {
            int maxIterations = 0;
            if(amt <= 15)
            {
                maxIterations = amt;
            }
            else if(amt <= 1000)
            {
                maxIterations = 15;
            }
            else if(amt <= 10000)
            {
                maxIterations = 30;
            }
            else
            {
                maxIterations = 50;
            }

            for (int i = 0; i < Mathf.Min(amt, maxIterations); i++)
            {
                // Spawning is allowed while at most activeGoldMax icons are counted, so up to 51
                // can be scheduled or in flight. Skipped icons are not retried, and the tick-up
                // still applies the full amount.
                if (activeGoldCount <= activeGoldMax)
                {
                    StartCoroutine(AnimateGoldIconToTarget(i * spawnDelayInterval, goldButtonOrigin));
                    activeGoldCount++;
                }
            }


            StartCoroutine(PlayMoveSfxOnSpreadComplete(goldRewardMoveSound));
            // The callback runs only after the last tick-up step and the bookkeeping.
            StartCoroutine(UpdateGoldDisplay(amt, callback));
        }

        public void SetGoldAmount(int amount)
        {
            mainMenu.SetGoldUI(amount);
        }

        /// <summary>
        /// Delays one icon's launch. position is the value passed in when the coroutine started, so
        /// a later change to goldButtonOrigin does not move this icon.
        /// </summary>
        IEnumerator AnimateGoldIconToTarget(float delay, Vector3 position)
        {
            yield return new WaitForSeconds(delay);
            AnimateIconToTarget(goldIconPrefab, goldIconTarget, position, goldIconSpawnDisplacement, iconSpawnDisplacementVariance, goldIconPurchaseScale, goldRewardMoveSound);
        }

        /// <summary>
        /// Waits until the icons should have arrived, then counts the header up from
        /// playerOldGoldTotal to playerOldGoldTotal + amount, with steps spawnDelayInterval apart.
        /// Each step shows amount * (i + 1) / steps with integer division, so the last step always
        /// lands on the full amount. For example, 100 gold in 15 steps shows +6, +13, ... +100.
        /// Amounts above 100000 get no steps and go straight to the bookkeeping.
        /// </summary>
        IEnumerator UpdateGoldDisplay(int amount, Action callback = null)
        {
            yield return new WaitForSeconds(spreadDuration + moveDuration);
            
            // Some iterations
            if (amount <= 1000)
            {
                // Up to 1000: 15 steps, or fewer when the amount itself is under 15, matching the
                // icon count.
                for (int i = 0; i < Mathf.Min(amount, 15); i++)
                {
                    // The base is read on every step, so if another gold tick-up finishes
                    // meanwhile, the shown value jumps by that reward too.
                    SetGoldAmount(amount * (i + 1) / Mathf.Min(amount, 15) + playerOldGoldTotal);

                    // Visual update
                    if (mainMenu.goldText.rectTransform.parent.parent.localScale == Vector3.one)
                    {
                        

                        mainMenu.goldText.rectTransform.parent.parent
                            .DOPunchScale(new Vector3(0.07f, 0.07f, 0.07f), 0.1f, 0).OnComplete(() =>
                            {
                                mainMenu.goldText.rectTransform.parent.parent.localScale = Vector3.one;
                            }).Play();

                        // A quick flash of the gold overlay to 0.4 alpha and back out, plus the
                        // apply sound, on each step that also punches.
                        recieveGoldFlash.DOFade(0.4f, 0.04f).SetEase(Ease.OutQuad).OnComplete(() => { recieveGoldFlash.DOFade(0, 0.05f).SetEase(Ease.InQuad); });
                        PlayGoldSound();
                    }
                    yield return new WaitForSeconds(spawnDelayInterval);
                }
            }
            else if (amount <= 10000)
            {
                // Up to 10000: 30 steps, the same count as the icons spawned.
                for (int i = 0; i < Mathf.Min(amount, 30); i++)
                {
                    SetGoldAmount(amount * (i + 1) / Mathf.Min(amount, 30) + playerOldGoldTotal);

                    // Visual update
                    if (mainMenu.goldText.rectTransform.parent.parent.localScale == Vector3.one)
                    {
                        mainMenu.goldText.rectTransform.parent.parent
                            .DOPunchScale(new Vector3(0.07f, 0.07f, 0.07f), 0.1f, 0).OnComplete(() =>
                            {
                                mainMenu.goldText.rectTransform.parent.parent.localScale = Vector3.one;
                            }).Play();

                        recieveGoldFlash.DOFade(0.4f, 0.04f).SetEase(Ease.OutQuad).OnComplete(() => { recieveGoldFlash.DOFade(0, 0.05f).SetEase(Ease.InQuad); });
                        PlayGoldSound();
                    }
                    yield return new WaitForSeconds(spawnDelayInterval);
                }
            }
            else if (amount <= 100000)
            {
                // Up to 100000: 50 steps, again matching the icon count.
                for (int i = 0; i < Mathf.Min(amount, 50); i++)
                {
                    SetGoldAmount(amount * (i + 1) / Mathf.Min(amount, 50) + playerOldGoldTotal);

                    // Visual update
                    if (mainMenu.goldText.rectTransform.parent.parent.localScale == Vector3.one)
                    {
                        mainMenu.goldText.rectTransform.parent.parent
                            .DOPunchScale(new Vector3(0.07f, 0.07f, 0.07f), 0.1f, 0).OnComplete(() =>
                            {
                                mainMenu.goldText.rectTransform.parent.parent.localScale = Vector3.one;
                            }).Play();

                        recieveGoldFlash.DOFade(0.4f, 0.04f).SetEase(Ease.OutQuad).OnComplete(() => { recieveGoldFlash.DOFade(0, 0.05f).SetEase(Ease.InQuad); });
                        PlayGoldSound();
                    }
                    yield return new WaitForSeconds(spawnDelayInterval);
                }
            }

            // Makes this amount part of the base, drops the oldest pending entry and, once nothing
            // is pending, hands the header to the menu's RefreshGold.
            playerOldGoldTotal += amount;

            if (goldDiffs.Count > 0)
            {
                goldDiffs.RemoveAt(0);
            }
            if (goldDiffs.Count == 0)
            {
                mainMenu.RefreshGold();
            }

            callback?.Invoke();
        }

        /// <summary>
        /// Same pitch run as PlayXpSound, but skipped while more than five gold apply sounds are
        /// still playing. Each sound that does play holds one count slot for the length of its
        /// clip.
        /// </summary>
        public void PlayGoldSound()
        {
            if(goldSfxCount > 5)
            {
                return;
            }

            if (Time.time - goldPitchCooldown > 0)
            {
                goldPitch = goldStartingPitch;
            }
            else
            {
                goldPitch += goldPitchIncrease;
            }

            goldPitchCooldown = Time.time + 0.5f;

            StartCoroutine(SetGoldSfxCount());

            AudioManager.instance.PlayUISound(goldRewardApplySound, goldPitch);

        }

        /// <summary>
        /// Holds one goldSfxCount slot for the length of the apply clip, looked up by name through
        /// the audio manager.
        /// </summary>
        IEnumerator SetGoldSfxCount()
        {
            goldSfxCount++;
            yield return new WaitForSeconds(AudioManager.instance.FindAudioClipByName(goldRewardApplySound).length);
            goldSfxCount--;
        }

        /// <summary>
        /// Waits delay seconds, then runs AnimateGemAmount with the same arguments.
        /// </summary>
        public void AnimateGemAmountDelayed(int amount, int oldTotal, Vector3 buttonOrigin, float delay)
        {
            StartCoroutine(AnimateGemAmountAfterDelay(amount, oldTotal, buttonOrigin, delay));
        }

        IEnumerator AnimateGemAmountAfterDelay(int amount, int oldTotal, Vector3 buttonOrigin, float delay)
        {
            yield return new WaitForSeconds(delay);
            AnimateGemAmount(amount, oldTotal, buttonOrigin);
        }

        /// <summary>
        /// Zero or negative amounts return before any bookkeeping, so unlike gold they touch
        /// neither the base total nor the stored origin, and take no callback. A positive amount is
        /// queued, and its floating label's 0.3s callback starts AnimateGems.
        /// </summary>
        public void AnimateGemAmount(int amount, int oldTotal, Vector3 buttonOrigin)
        {
            if (amount <= 0)
            {
                return;
            }

            if (gemDiffs.Count == 0)
            {
                playerOldGemTotal = oldTotal;
            }

            gemDiffs.Add(amount);
            gemButtonOrigin = buttonOrigin;

            AnimateFloatingText(amount, buttonOrigin, gemsIconSpawnDisplacement, gemsTextColor, () => { AnimateGems(amount); });
            StartCoroutine(PlaySpawnSfx(gemRewardSpawnSound));
            gemUpdateParticleSystem.Play();
        }

        /// <summary>
        /// Plays the spawn sound at normal pitch and holds the shared flag for the clip's length; a
        /// call during that time, for any currency, plays nothing.
        /// </summary>
        IEnumerator PlaySpawnSfx(string spawnSfx)
        {
            if (AudioManager.instance != null && !string.IsNullOrEmpty(spawnSfx) && spawnSoundPlaying == false)
            {
                spawnSoundPlaying = true;
                AudioManager.instance.PlayUISound(spawnSfx, 1);
                yield return new WaitForSeconds(AudioManager.instance.FindAudioClipByName(spawnSfx).length);
                spawnSoundPlaying = false;
            }
        }

        /// <summary>
        /// The icon count is tuned for six exact amounts: 40, 250, 600, 1250, 3250 and 7000. Any
        /// other positive amount gets a single icon. The tick-up is started through WaitForGemMove
        /// once the flight time has passed.
        /// </summary>
        public void AnimateGems(int amount)
        {
            int numIterations;

            if(amount == 40) { numIterations = 7; }
            else if (amount == 250) { numIterations = 13; }
            else if (amount == 600) { numIterations = 17; }
            else if (amount == 1250) { numIterations = 25; }
            else if (amount == 3250) { numIterations = 30; }
            else if (amount == 7000) { numIterations = 35; }
            else { numIterations = 1; }


            for (int i = 0; i < Mathf.Min(amount, numIterations); i++)
            {
                // Same cap as gold: up to 51 gem icons counted at once; skipped icons are not
                // retried.
                if (activeGemCount <= activeGemMax)
                {
                    StartCoroutine(AnimateGemsIconToTarget(i * spawnDelayInterval, gemButtonOrigin));
                    activeGemCount++;
                }
            }

            StartCoroutine(PlayMoveSfxOnSpreadComplete(gemRewardMoveSound));
            StartCoroutine(WaitForGemMove(amount));
        }

        /// <summary>
        /// Only one gem tick-up runs at a time. If an earlier one is still counting when this
        /// flight ends, it is stopped and its amount is booked at once through OnGemAnimationStop.
        /// The base then includes it before the new tick-up starts from it.
        /// </summary>
        private IEnumerator WaitForGemMove(int amount)
        {
            yield return new WaitForSeconds(spreadDuration + moveDuration);
            if (gemTextAnimation != null && updateGemDisplayRunning)
            {
                StopCoroutine(gemTextAnimation);
                OnGemAnimationStop(lastGemAmount);
                updateGemDisplayRunning = false;
            }
            lastGemAmount = amount;
            gemTextAnimation = StartCoroutine(UpdateGemDisplay(amount));
        }

        /// <summary>
        /// Counts the gem header up from playerOldGemTotal, with steps spawnDelayInterval apart and
        /// integer division so the last step shows the full amount. Only amounts under 41 and the
        /// exact amounts 250, 600, 1250, 3250 and 7000 have steps. Any other amount skips straight
        /// to OnGemAnimationStop without setting the header here.
        /// </summary>
        IEnumerator UpdateGemDisplay(int amount)
        {
            updateGemDisplayRunning = true;
            // Some iterations
            if (amount < 41)
            {
                // Up to 7 steps. For example, 40 gems shows +5, +11, +17, +22, +28, +34, +40.
                for (int i = 0; i < Mathf.Min(amount, 7); i++)
                {
                    mainMenu.SetGemUI(amount * (i + 1) / Mathf.Min(amount, 7) + playerOldGemTotal);

                    // Visual update
                    if (mainMenu.gemsText.rectTransform.parent.parent.localScale == Vector3.one)
                    {
                        mainMenu.gemsText.rectTransform.parent.parent
                            .DOPunchScale(new Vector3(0.07f, 0.07f, 0.07f), 0.1f, 0).OnComplete(() =>
                            {
                                mainMenu.gemsText.rectTransform.parent.parent.localScale = Vector3.one;
                            }).Play();

                        recieveGemFlash.DOFade(0.4f, 0.025f).SetEase(Ease.OutQuad).OnComplete(() => { recieveGemFlash.DOFade(0, 0.03f).SetEase(Ease.InQuad); });

                        // Sound on every (steps / 3)th step, and on every step when that quotient
                        // is zero. For 7 steps, 7 / 3 = 2, so sounds play at i = 0, 2, 4, 6. For 2
                        // gems, 2 / 3 = 0 becomes 1 and both steps play.
                        if ((i % Mathf.Max(1, Mathf.Min(amount, 7) / soundsPerSpawn)) == 0)
                        {
                            PlayGemSound();
                        }
                    }
                    yield return new WaitForSeconds(spawnDelayInterval);
                }
            }

            if (amount == 250)
            {
                for (int i = 0; i < Mathf.Min(amount, 13); i++)
                {
                    mainMenu.SetGemUI(amount * (i + 1) / Mathf.Min(amount, 13) + playerOldGemTotal);

                    // Visual update
                    if (mainMenu.gemsText.rectTransform.parent.parent.localScale == Vector3.one)
                    {
                        mainMenu.gemsText.rectTransform.parent.parent
                            .DOPunchScale(new Vector3(0.07f, 0.07f, 0.07f), 0.1f, 0).OnComplete(() =>
                            {
                                mainMenu.gemsText.rectTransform.parent.parent.localScale = Vector3.one;
                            }).Play();

                        recieveGemFlash.DOFade(0.4f, 0.025f).SetEase(Ease.OutQuad).OnComplete(() => { recieveGemFlash.DOFade(0, 0.03f).SetEase(Ease.InQuad); });

                        // 13 / 3 = 4, so sounds play at i = 0, 4, 8, 12.
                        if ((i % (Mathf.Min(amount, 13) / soundsPerSpawn)) == 0)
                        {
                            PlayGemSound();
                        }
                    }
                    yield return new WaitForSeconds(spawnDelayInterval);
                }
            }

            if (amount == 600)
            {
                for (int i = 0; i < Mathf.Min(amount, 17); i++)
                {
                    mainMenu.SetGemUI(amount * (i + 1) / Mathf.Min(amount, 17) + playerOldGemTotal);

                    // Visual update
                    if (mainMenu.gemsText.rectTransform.parent.parent.localScale == Vector3.one)
                    {
                        mainMenu.gemsText.rectTransform.parent.parent
                            .DOPunchScale(new Vector3(0.07f, 0.07f, 0.07f), 0.1f, 0).OnComplete(() =>
                            {
                                mainMenu.gemsText.rectTransform.parent.parent.localScale = Vector3.one;
                            }).Play();

                        recieveGemFlash.DOFade(0.4f, 0.025f).SetEase(Ease.OutQuad).OnComplete(() => { recieveGemFlash.DOFade(0, 0.03f).SetEase(Ease.InQuad); });

                        // 17 / 3 = 5, so sounds play at i = 0, 5, 10, 15.
                        if ((i % (Mathf.Min(amount, 17) / soundsPerSpawn)) == 0)
                        {
                            PlayGemSound();
                        }
                    }
                    yield return new WaitForSeconds(spawnDelayInterval);
                }
            }

            if (amount == 1250)
            {
                for (int i = 0; i < Mathf.Min(amount, 25); i++)
                {
                    mainMenu.SetGemUI(amount * (i + 1) / Mathf.Min(amount, 25) + playerOldGemTotal);

                    // Visual update
                    if (mainMenu.gemsText.rectTransform.parent.parent.localScale == Vector3.one)
                    {
                        mainMenu.gemsText.rectTransform.parent.parent
                            .DOPunchScale(new Vector3(0.07f, 0.07f, 0.07f), 0.1f, 0).OnComplete(() =>
                            {
                                mainMenu.gemsText.rectTransform.parent.parent.localScale = Vector3.one;
                            }).Play();

                        recieveGemFlash.DOFade(0.4f, 0.025f).SetEase(Ease.OutQuad).OnComplete(() => { recieveGemFlash.DOFade(0, 0.03f).SetEase(Ease.InQuad); });

                        // 25 / 3 = 8, so sounds play at i = 0, 8, 16, 24.
                        if ((i % (Mathf.Min(amount, 25) / soundsPerSpawn)) == 0)
                        {
                            PlayGemSound();
                        }
                    }
                    yield return new WaitForSeconds(spawnDelayInterval);
                }
            }


            if (amount == 3250)
            {
                for (int i = 0; i < Mathf.Min(amount, 30); i++)
                {
                    mainMenu.SetGemUI(amount * (i + 1) / Mathf.Min(amount, 30) + playerOldGemTotal);

                    // Visual update
                    if (mainMenu.gemsText.rectTransform.parent.parent.localScale == Vector3.one)
                    {
                        mainMenu.gemsText.rectTransform.parent.parent
                            .DOPunchScale(new Vector3(0.07f, 0.07f, 0.07f), 0.1f, 0).OnComplete(() =>
                            {
                                mainMenu.gemsText.rectTransform.parent.parent.localScale = Vector3.one;
                            }).Play();

                        recieveGemFlash.DOFade(0.4f, 0.025f).SetEase(Ease.OutQuad).OnComplete(() => { recieveGemFlash.DOFade(0, 0.03f).SetEase(Ease.InQuad); });

                        // 30 / 3 = 10, so sounds play at i = 0, 10, 20.
                        if ((i % (Mathf.Min(amount, 30) / soundsPerSpawn)) == 0)
                        {
                            PlayGemSound();
                        }
                    }
                    yield return new WaitForSeconds(spawnDelayInterval);
                }
            }


            if (amount == 7000)
            {
                for (int i = 0; i < Mathf.Min(amount, 35); i++)
                {
                    mainMenu.SetGemUI(amount * (i + 1) / Mathf.Min(amount, 35) + playerOldGemTotal);

                    // Visual update
                    if (mainMenu.gemsText.rectTransform.parent.parent.localScale == Vector3.one)
                    {
                        mainMenu.gemsText.rectTransform.parent.parent
                            .DOPunchScale(new Vector3(0.07f, 0.07f, 0.07f), 0.1f, 0).OnComplete(() =>
                            {
                                mainMenu.gemsText.rectTransform.parent.parent.localScale = Vector3.one;
                            }).Play();

                        recieveGemFlash.DOFade(0.4f, 0.025f).SetEase(Ease.OutQuad).OnComplete(() => { recieveGemFlash.DOFade(0, 0.03f).SetEase(Ease.InQuad); });

                        // 35 / 3 = 11, so sounds play at i = 0, 11, 22, 33.
                        if ((i % (Mathf.Min(amount, 35) / soundsPerSpawn)) == 0)
                        {
                            PlayGemSound();
                        }
                    }
                    yield return new WaitForSeconds(spawnDelayInterval);
                }
            }

            {OnGemAnimationStop(amount); }
            // Cleared here after a full run; after a stop, WaitForGemMove clears it instead.
            updateGemDisplayRunning = false;
        }

        /// <summary>
        /// Books a finished or stopped gem tick-up: adds its amount to the base, drops the oldest
        /// pending entry and, once none is pending, calls the menu's RefreshGems.
        /// </summary>
        private void OnGemAnimationStop(int amount)
        {
            playerOldGemTotal += amount;

            if (gemDiffs.Count > 0)
            {
                gemDiffs.RemoveAt(0);
            }
            if (gemDiffs.Count == 0)
            {
                mainMenu.RefreshGems();
            }
        }

        /// <summary>
        /// Delays one gem icon's launch; as with gold, the origin is the value passed in when the
        /// coroutine started.
        /// </summary>
        IEnumerator AnimateGemsIconToTarget(float delay, Vector3 position)
        {
            yield return new WaitForSeconds(delay);
            AnimateIconToTarget(gemIconPrefab, gemsIconTarget, position, gemsIconSpawnDisplacement, iconSpawnDisplacementVariance, gemsIconPurchaseScale, gemRewardMoveSound);
        }

        /// <summary>
        /// Same rules as PlayGoldSound: skipped above five playing gem apply sounds, with pitch
        /// climbing within 0.5s runs.
        /// </summary>
        public void PlayGemSound()
        {
            if (gemSfxCount > 5)
            {
                return;
            }

            if (Time.time - gemPitchCooldown > 0)
            {
                gemPitch = gemStartingPitch;
            }
            else
            {
                gemPitch += gemPitchIncrease;
            }

            gemPitchCooldown = Time.time + 0.5f;

            StartCoroutine(SetGemSfxCount());

            AudioManager.instance.PlayUISound(gemRewardApplySound, gemPitch);

        }

        IEnumerator SetGemSfxCount()
        {
            gemSfxCount++;
            yield return new WaitForSeconds(AudioManager.instance.FindAudioClipByName(gemRewardApplySound).length);
            gemSfxCount--;
        }

        /// <summary>
        /// Creates one flying icon by cloning iconAnimScale's object, and picks the flight style by
        /// comparing it with the three purchase-scale fields. Each icon spreads from origin to a
        /// random nearby point over spreadDuration while fading in and growing. It then travels to
        /// a point on the target's edge over moveDuration, shrinking to 1.2, and finally fades out
        /// and destroys itself.
        /// </summary>
        void AnimateIconToTarget(Image iconPrefab, RectTransform target, Vector3 origin, Vector3 spawnDisplacement, float displacementVariance, RectTransform iconAnimScale, string moveSfx)
        {

            Vector3 worldMin, worldMax, worldCenter;

            // The target's corners are found by going to screen space, stepping out by the rect
            // size around the pivot, and mapping back into the target's plane. worldMin gets the
            // left x and top y, worldMax the right x and bottom y.
            Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, target.position);

            RectTransformUtility.ScreenPointToWorldPointInRectangle(target, screenPos +
                new Vector2(-target.pivot.x * target.rect.width, (1 - target.pivot.y) * target.rect.height), canvas.worldCamera, out worldMin);

            RectTransformUtility.ScreenPointToWorldPointInRectangle(target, screenPos +
                new Vector2((1 - target.pivot.x) * target.rect.width, -target.pivot.y * target.rect.height), canvas.worldCamera, out worldMax);

            RectTransformUtility.ScreenPointToWorldPointInRectangle(target, new Vector2(Screen.width / 2f, Screen.height / 2f), canvas.worldCamera, out worldCenter);

            // Gold and gems land on the target's right edge at a random height; the x range has
            // equal bounds, so x is fixed. XP lands on the left edge the same way.
            Vector3 targetOffset = new Vector3(UnityEngine.Random.Range(worldMax.x, worldMax.x), UnityEngine.Random.Range(worldMin.y, worldMax.y), 0);
            Vector3 xpTargetOffset = new Vector3(UnityEngine.Random.Range(worldMin.x, worldMin.x), UnityEngine.Random.Range(worldMin.y, worldMax.y), 0);

            RectTransform iconObj = Instantiate(iconAnimScale.gameObject).GetComponent<RectTransform>();
            // Random jitter of up to plus or minus displacementVariance on each axis, 15 by
            // default; gold and gems triple it.
            Vector3 iconObjOffset = new Vector3(UnityEngine.Random.Range(-displacementVariance, displacementVariance), UnityEngine.Random.Range(-displacementVariance, displacementVariance), 0);

            if(iconAnimScale == xpIconPurchaseScale)
            {
                iconObj.transform.SetParent(transform);
                iconObj.transform.localScale = Vector3.one;
                iconObj.transform.position = origin;

                iconObj.transform.DOMove(origin + iconObjOffset, spreadDuration).SetEase(Ease.OutCirc).OnStart(() => {
                    iconObj.GetComponentInChildren<Image>().DOFade(1, 0.05f).Play();

                    iconObj.transform.DOScale(2, spreadDuration).SetEase(Ease.OutCubic).Play();
                }).OnComplete(() =>
                {
                    iconObj.transform.DOScale(1.2f, moveDuration).Play();
                    // XP moves X and Y as two separate tweens, each with its own curve, so the
                    // path bends instead of running straight.
                    iconObj.transform.DOMoveX(xpTargetOffset.x, moveDuration).SetEase(xpPathXEaseCurve);
                    iconObj.transform.DOMoveY(xpTargetOffset.y, moveDuration).SetEase(xpPathYEaseCurve).OnComplete(() =>
                    {
                        iconObj.GetComponentInChildren<Image>().DOFade(0, 0.05f).OnComplete(() => { Destroy(iconObj.gameObject); });
                    });
                });
            }
            if (iconAnimScale == goldIconPurchaseScale)
            {
                iconObj.transform.SetParent(transform);
                iconObj.transform.localScale = Vector3.one;
                iconObj.transform.position = origin;

                iconObj.transform.DOMove(origin + iconObjOffset * 3, spreadDuration).SetEase(Ease.OutCirc).OnStart(() => {
                    iconObj.GetComponentInChildren<Image>().DOFade(1, 0.05f).Play();

                    iconObj.transform.DOScale(2, spreadDuration).SetEase(Ease.OutCubic).Play();
                }).OnComplete(() =>
                {
                    iconObj.transform.DOScale(1.2f, moveDuration).Play();
                    iconObj.transform.DOMove(targetOffset, moveDuration).SetEase(Ease.InCubic).OnComplete(() =>
                    {
                        iconObj.GetComponentInChildren<Image>().DOFade(0, 0.05f).OnComplete(() => { Destroy(iconObj.gameObject); });
                        // Lowered once the icon arrives, freeing room under activeGoldMax for
                        // later bursts.
                        activeGoldCount--;
                    });
                });

            }

            if(iconAnimScale == gemsIconPurchaseScale)
            {
                iconObj.transform.SetParent(transform);
                iconObj.transform.localScale = Vector3.one;
                iconObj.transform.position = origin;
                // Gems start at a random tilt, spin by a random amount while spreading, and grow
                // to a random scale between 1.5 and 2.5 instead of 2.
                iconObj.transform.localRotation = Quaternion.Euler(0,0,UnityEngine.Random.Range(gemRotMin,gemRotMax));

                iconObj.transform.DOMove(origin + iconObjOffset * 3, spreadDuration).SetEase(Ease.OutCirc).OnStart(() => {
                    iconObj.GetComponentInChildren<Image>().DOFade(1, 0.05f).Play();

                    iconObj.transform.DOScale(UnityEngine.Random.Range(1.5f, 2.5f), spreadDuration).SetEase(Ease.OutCubic).Play();
                    iconObj.transform.DORotate(new Vector3(0, 0, UnityEngine.Random.Range(gemRotAmtMin, gemRotAmtMax)), UnityEngine.Random.Range(gemRotDurMin, gemRotDurMax)).SetEase(Ease.InQuart);
                }).OnComplete(() =>
                {
                    iconObj.transform.DOScale(1.2f, moveDuration).Play();
                    iconObj.transform.DOMove(targetOffset, moveDuration).SetEase(Ease.InCubic).OnComplete(() =>
                    {
                        iconObj.GetComponentInChildren<Image>().DOFade(0, 0.05f).OnComplete(() => { Destroy(iconObj.gameObject); });
                        // Lowered once the gem arrives, freeing room under activeGemMax.
                        activeGemCount--;
                    });
                });

            }
           
        }

        /// <summary>
        /// Plays the move sound as soon as the coroutine starts. It uses the same
        /// skip-while-playing rule as PlaySpawnSfx, but with its own shared flag.
        /// </summary>
        IEnumerator PlayMoveSfxOnSpreadComplete(string moveSfx)
        {
            if (AudioManager.instance != null && !string.IsNullOrEmpty(moveSfx) && moveSoundPlaying == false)
            {
                moveSoundPlaying = true;
                AudioManager.instance.PlayUISound(moveSfx, 1);
                yield return new WaitForSeconds(AudioManager.instance.FindAudioClipByName(moveSfx).length);
                moveSoundPlaying = false;
            }
        }

        /// <summary>
        /// Spawns a label showing the amount with group separators and no decimals; 12500 reads
        /// 12,500 under an English culture. It rises by floatingTextHeight over moveDuration while
        /// fading in and growing to 2.2. From 0.7s it settles to scale 2, fades out over 0.5s and
        /// destroys itself. OnComplete is called 0.3s in, not at the end.
        /// </summary>
        void AnimateFloatingText(int amount, Vector3 origin, Vector3 spawnDisplacement, Color textColor, TweenCallback OnComplete=null)
        {
            TextMeshProUGUI floatText = Instantiate(floatingTextPrefab);
            RectTransform floatTextRT = floatText.GetComponent<RectTransform>();
            RectTransform canvasRT = canvas.GetComponent<RectTransform>();

            floatText.transform.SetParent(transform);
            floatText.transform.localScale = Vector3.zero;
            floatText.transform.position = origin + spawnDisplacement;

            // Keeps the label inside the canvas sides. For example, with a 1080-wide canvas and a
            // 200-wide label, x is clamped to between -276 and 276.
            floatTextRT.anchoredPosition3D = new Vector3(Mathf.Clamp(floatTextRT.anchoredPosition3D.x, -canvasRT.rect.width / 2 + floatTextRT.sizeDelta.x + floatingTextSideBuffer, canvasRT.rect.width / 2 - floatTextRT.sizeDelta.x - floatingTextSideBuffer), floatTextRT.anchoredPosition3D.y, floatTextRT.anchoredPosition3D.z);
            floatText.GetComponent<CanvasGroup>().alpha = 0;
            floatText.color = textColor;
            floatText.text = amount.ToString("N0");

            // Each new label resets the flag, so the flag tracks only the newest label.
            goldTextSequenceComplete = false;

            goldAmountTextSequence = DOTween.Sequence().OnComplete(
                () =>
                {
                    goldTextSequenceComplete = true;
                });

            goldAmountTextSequence.Append(floatText.transform.DOMoveY(floatingTextHeight, moveDuration).SetEase(floatingTextEaseCurve).SetRelative(true));
            goldAmountTextSequence.Join(floatText.GetComponent<CanvasGroup>().DOFade(1, 0.5f).SetEase(floatingTextScaleEaseCurve).OnPlay(() => { floatText.transform.DOScale(2.2f, 0.6f).SetEase(floatingTextScaleEaseCurve).Play(); }));
            goldAmountTextSequence.Insert(0.7f, floatText.transform.DOScale(2, 0.5f).SetEase(Ease.Linear));
            goldAmountTextSequence.Insert(0.7f, floatText.GetComponent<CanvasGroup>().DOFade(0, 0.5f).OnComplete(() => { Destroy(floatText.gameObject); }));

            goldAmountTextSequence.InsertCallback(0.3f, OnComplete);   
        }

        /// <summary>
        /// Hides this object only once the newest floating label has finished; while one is
        /// animating the call does nothing, so a caller that wants the object hidden must call
        /// again later.
        /// </summary>
        public void Disable() {
            if(goldTextSequenceComplete == false)
            {
                return;
            }
            else
            {
                if (goldAmountTextSequence != null)
                {
                    goldAmountTextSequence.Kill();
                    goldAmountTextSequence = null;
                }
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the mouse position when a mouse is present, else the first touch, else the
        /// screen center.
        /// </summary>
        private Vector3 GetInputPos()
        {
            Vector3 pos = new Vector3(Screen.width / 2f, Screen.height / 2f);
                if (Input.mousePresent)
                {
                    pos = Input.mousePosition;
                }
                else if (Input.touchCount > 0)
                {
                    pos = Input.touches[0].position;
                }

            return pos;
        }
        
    }
}
