/*
 * Keeps at most one opponent unit card per slot. Each spawn removes that slot's old card, then
 * parents a new one under the matching position, starting at startingYOffset. Nothing is shown
 * while the tutorial delay timer is active.
 */
using UnityEngine;
using System.Collections.Generic;
using Dalvodor.Siege.Game;

public class OpponentSpawnDisplayUI : MonoBehaviour
{
    public RectTransform[] unitCardPositions;
    public OpponentUnitCardUI unitCardPrefab;

    public float startingYOffset;

    /// <summary>
    /// There are four slots, so cardIndex must be 0–3 and also valid for unitCardPositions.
    /// </summary>
    private OpponentUnitCardUI[] activeOpponentUIs = new OpponentUnitCardUI[4];

    public void ShowUnitSpawn(string cardLevel, Sprite cardIcon, int cardIndex)
    {
        if (TutorialUI.instance != null && TutorialUI.instance.delayTimerUI)
        {
            return;
        }

       ClearActiveUIs(cardIndex);

        OpponentUnitCardUI unitCardUI = Instantiate<OpponentUnitCardUI>(unitCardPrefab);
        RectTransform rectTransform = unitCardUI.GetComponent<RectTransform>();
        rectTransform.SetParent(unitCardPositions[cardIndex]);
        rectTransform.localScale = Vector3.one;
        rectTransform.anchoredPosition = new Vector2(0, startingYOffset);
        unitCardUI.Initialize(cardLevel, cardIcon);
        activeOpponentUIs[cardIndex] = unitCardUI;
    }

    public void ClearActiveUIs(int cardIndex)
    {
        // An empty slot is left unchanged. Otherwise the old card is removed and the slot is
        // cleared.
        if (activeOpponentUIs[cardIndex] != null)
        {
            activeOpponentUIs[cardIndex].Remove();
            activeOpponentUIs[cardIndex] = null;
        }
    }
}
