/*
 * Shows one draft card choice: Initialize stores the chest popup and the choice's index and sets
 * the art and label, and OnPress passes that index back to the popup.
 */
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DraftChoiceUI : MonoBehaviour {
    public RectTransform rect;
    public Image cardBack;
    public Image cardFace;
    public Image cardBorder;
    public Image titanBorder;
    public TextMeshProUGUI quantity;
    public Button button;

    ChestPopupUI chestUI;

    int index;

    public void Initialize(ChestPopupUI chestPopupUI, int index, CardRewardObject card) {
        chestUI = chestPopupUI;
        this.index = index;

        SpriteManager.instance.SetCardArt(card.CardId, cardFace, cardBorder, titanBorder);

        if (card.NewCard) {
            quantity.text = ScriptLocalization.Get("New Card");
        } else {
            // An existing card with Quantity 3 shows x3; a new card shows the localized New Card
            // text instead.
            quantity.text = "x" + card.Quantity;
        }
    }

    public void OnPress() {
        chestUI.OnCardDraftChoiceClick(index);
    }
}
