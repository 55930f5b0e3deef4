/*
 * Drives a match timer bar from the lockstep simulation frame count. Initialize converts ruleset
 * limits from milliseconds to seconds and places two marker sliders. Update fills the bar as the
 * elapsed share of the match, and past the limit as the share of overtime, hiding the markers.
 * While DoSuddenDeathAnimation tweens the bar to zero, Update stops writing the bar value; on
 * completion the fill takes the overtime color. Update does nothing until Initialize has supplied
 * a context.
 */
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege.Game;

using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

public class GameplayTimerUI : MonoBehaviour
{
	public Slider currentTimeSlider;

	public Slider startGameEndTimeSlider;
	public Slider endGameStartTimeSlider;

    public Color defaultBarColor;
    public Color overtimeBarColor;

	public float overtimeTweenDuration = 0.5f;
	public Ease overtimeTweenEase = Ease.Linear;

	private GameSimulationContext context;

	private float gameDuration;
	private float overtimeDuration;
    private bool cursorsActive = false;
    private bool tweenActive = false;

	public void Initialize(GameSimulationContext context)
	{
		this.context = context;
		gameDuration = context.ruleset.MatchRuleset.TimeLimit / 1000L;
		overtimeDuration = context.ruleset.MatchRuleset.OvertimeTimeLimit / 1000L;

		float startGameEndTime = context.ruleset.MatchRuleset.StartGameEndTime / 1000L;
		float endGameStartTime = context.ruleset.MatchRuleset.EndGameStartTime / 1000L;

		// Markers sit at their fraction of the match length, e.g. 30 s in a 120 s match gives
		// 0.25.
		startGameEndTimeSlider.normalizedValue = startGameEndTime / gameDuration;
		endGameStartTimeSlider.normalizedValue = endGameStartTime / gameDuration;

        tweenActive = false;

        Image img = currentTimeSlider.fillRect.GetComponent<Image>();
        img.color = defaultBarColor;
	}

	public void Update()
	{
		if ( context == null ) { return; }

		// Each simulation frame counts as 50 ms, so frame 2400 is 120 s.
		float simTime = context.lockstepSimulation.SimulationFrame * 50f / 1000f;
		if ( !tweenActive ) { currentTimeSlider.normalizedValue = simTime / gameDuration; }

        // Past the match limit the bar restarts as overtime progress: with a 120 s match and 60 s
        // of overtime, 150 s gives 0.5.
        if ( (simTime / gameDuration) > 1.0f )
        {
            startGameEndTimeSlider.normalizedValue = 0.0f;
            endGameStartTimeSlider.normalizedValue = 0.0f;

            if ( !tweenActive ) { currentTimeSlider.normalizedValue = (simTime - gameDuration) / overtimeDuration; }

            // The flag check means the cursors are toggled only when the state changes, not every
            // frame.
            if ( cursorsActive ) { SetSliderCursorActive(false); }
        }
        else
        {
            if ( !cursorsActive ) { SetSliderCursorActive(true); }
        }
    }
    
    public void DoSuddenDeathAnimation()
    {
        // Keeps Update from overwriting the slider value until the tween completes.
        tweenActive = true;

        currentTimeSlider.DOValue(0f, overtimeTweenDuration)
            .SetEase(overtimeTweenEase)
            .OnComplete(() =>
            {
                tweenActive = false;

                Image img = currentTimeSlider.fillRect.GetComponent<Image>();
                img.color = overtimeBarColor;
            });
    }

    public void SetSliderCursorActive(bool isActive)
    {
        startGameEndTimeSlider.targetGraphic.gameObject.SetActive(isActive);
        endGameStartTimeSlider.targetGraphic.gameObject.SetActive(isActive);

        cursorsActive = isActive;
    }
}
