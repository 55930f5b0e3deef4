/*
 * Shows a localized message when the opponent disconnects or reconnects during a relay battle.
 * BattleStart hooks the coordinator's two events, and OnBattleExit removes them. A disconnect
 * message stays on screen until it is replaced, while a reconnect message is hidden after
 * fadeDelay seconds by setting the text alpha to zero.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using I2.Loc;
using System.Collections;
using Dalvodor.Siege.Game;

public class PlayerConnectNotificationUI : MonoBehaviour
{
    public static PlayerConnectNotificationUI instance;

    BattleRelayGameCoordinator coordinator;

    public TextMeshProUGUI opponentConnectionDisplay;

    Tweener fadeTweener;
    Coroutine clearRoutine;
    public float fadeDelay;
    public float fadeDuration;
    public Ease fadeEase;

    private void Awake()
    {
        // Keeps the first instance; later instances do not replace it.
        if (instance == null) { instance = this; }
    }

    public void BattleStart()
    {
        // Subscribes only when the current coordinator is a BattleRelayGameCoordinator; for any
        // other type the cast gives null and no events are hooked.
        coordinator = GameCoordinator.instance as BattleRelayGameCoordinator;
        if (coordinator != null)
        {
            coordinator.onOpponentDisconnect += OnOpponentDisconnect;
            coordinator.onOpponentReconnect += OnOpponentReconnect;
        }
    }

    public void OnOpponentDisconnect()
    {
        opponentConnectionDisplay.text = ScriptLocalization.Get("OpponentDisconnected");

        // Cancels a pending clear left by an earlier reconnect, which would otherwise hide this
        // disconnect notice after fadeDelay.
        if (clearRoutine != null) { StopCoroutine(clearRoutine); clearRoutine = null; }

        if (fadeTweener != null)
        {
            fadeTweener.Kill();
            fadeTweener = null;
        }

        // Only the alpha changes; the text keeps its colour and is made fully visible.
        opponentConnectionDisplay.color = new Color(opponentConnectionDisplay.color.r,
            opponentConnectionDisplay.color.g,
            opponentConnectionDisplay.color.b, 1);
    }

    public void OnOpponentReconnect()
    {
        opponentConnectionDisplay.text = ScriptLocalization.Get("OpponentReconnected");

        if (fadeTweener != null)
        {
            fadeTweener.Kill();
            fadeTweener = null;
        }

        opponentConnectionDisplay.color = new Color(opponentConnectionDisplay.color.r,
           opponentConnectionDisplay.color.g,
           opponentConnectionDisplay.color.b, 1);

        // A disconnect notice stays visible; only a reconnect clears itself. An earlier clear
        // coroutine is stopped, so it cannot hide a newer message early.
        if (clearRoutine != null) { StopCoroutine(clearRoutine); }
        clearRoutine = StartCoroutine(AlphaInSeconds());
    }

    public void ClearText()
    {
        // Hides the text at once by setting its alpha to 0, leaving the text content in place.
        opponentConnectionDisplay.color = new Color(opponentConnectionDisplay.color.r,
           opponentConnectionDisplay.color.g,
           opponentConnectionDisplay.color.b, 0);
    }

    IEnumerator AlphaInSeconds() {
        yield return new WaitForSeconds(fadeDelay);
        ClearText();
    }

    public void OnBattleExit()
    {
        // Uses the coordinator stored by BattleStart; if none was found, nothing is removed.
        if (coordinator != null)
        {
            coordinator.onOpponentDisconnect -= OnOpponentDisconnect;
            coordinator.onOpponentReconnect -= OnOpponentReconnect;
        }
    }
}
