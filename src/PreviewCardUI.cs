/*
 * Shows a short preview of a played card. LoadCardUI fills in the art, cost, level and title and
 * places the card at its origin. It then shrinks the card to nothing while a coroutine hides it
 * after half a second.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using System.Collections;
using I2.Loc;

public class PreviewCardUI : MonoBehaviour {
    public GameplayUI gameUI;

    public Image cardBorder;
    public Image titanBorder;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI manaCostText;
    public TextMeshProUGUI levelText;
    public Image cardArt;

    public Image manaGlow;

    //Animation variables
    int playerId;
    public CardId cardId { get; set; }
    public Canvas canvas;
    bool isAnimating = false;
    float timeLeft;
    public RectTransform uiTrans { get; set;  }
    public CanvasGroup uiCanvG { get; set; }

    /// <summary>
    /// Starts invisible until a card is loaded.
    /// </summary>
    private void Awake() {
        uiTrans = GetComponent<RectTransform>();
        uiCanvG = GetComponent<CanvasGroup>();
        uiCanvG.alpha = 0;
    }

    public void LoadCardUI(CardId card, CardRule rule, GameSimulationContext gameContext, int pId, Vector3 destination, RectTransform origin) {
        cardId = card;
        playerId = pId;

        SpriteManager.instance.SetCardArt(cardId, cardArt, cardBorder, titanBorder);

        manaCostText.text = rule.ManaCost.ToString();

        // The level comes from the matching spell card in the player's deck and is shown
        // one-based. If the card is not a spell in that deck, the text keeps its previous value.
        for(int i = 0; i < gameContext.playerProfiles[playerId].ActiveDeck.SpellCards.Length; i++)
        {
            if(gameContext.playerProfiles[playerId].ActiveDeck.SpellCards[i].CardId == cardId)
            {
                levelText.text = string.Format(ScriptLocalization.Get("LevelDisplay"), gameContext.playerProfiles[playerId].ActiveDeck.SpellCards[i].Level + 1);
            }
        }

        titleText.text = ScriptLocalization.Get(rule.CardId + "_Name");

        uiTrans.localScale = Vector3.one;
        uiTrans.localRotation = Quaternion.identity;

        uiCanvG.alpha = 1;

        // Parenting to origin first places the card half its own size away from origin's anchor
        // point. Reparenting then keeps that world position under the in-game overlay.
        uiTrans.SetParent(origin);
        uiTrans.anchoredPosition = new Vector2(uiTrans.sizeDelta.x/2f, uiTrans.sizeDelta.y/2f);

        uiTrans.SetParent(gameUI.inGameDisabler.GetComponent<RectTransform>());

        // SetUpdate(true) runs the 0.5 s shrink on unscaled time, while HideAfterDelay counts
        // scaled time.
        uiTrans.DOScale(Vector3.zero, 0.5f).SetUpdate(true);

        StartCoroutine(HideAfterDelay());
    }

    IEnumerator HideAfterDelay () {
        timeLeft = 0.5f;
		while (timeLeft > 0) {
			timeLeft -= Time.deltaTime;
			yield return null;
		}
	
		uiCanvG.alpha = 0;
	}

    /// <summary>
    /// The lerp factor is the remaining hide time, which Vector2.Lerp clamps to 0..1. At 0.5 the
    /// card moves halfway, so (0,0) toward (100,0) gives (50,0). Once the timer ends, the card
    /// stays put.
    /// </summary>
    public void MoveToPos(Vector3 destination) {
        Vector2 destinationFormatted = new Vector2(destination.x,destination.y);
        uiTrans.anchoredPosition = Vector2.Lerp(uiTrans.anchoredPosition, destinationFormatted, timeLeft);
	}
}
