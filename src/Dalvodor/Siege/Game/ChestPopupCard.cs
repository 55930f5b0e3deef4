/*
 * Fills one card tile of a chest popup with its art, quantity and drop chance, and shows the
 * card's details when it is clicked. Initialize activates the tile and stops after setting cardId
 * when the ruleset has no rule for the card. OnClick builds a PublicCard from the player's copy of
 * the card, or level 0 when the player has none. SetEmpty hides the emptyHider object that
 * Initialize turns on.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class ChestPopupCard : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI chanceText;
        public Image border;
        public Image innerBorder;
        public Image titanBorder;
        public Image icon;
        public TMPro.TextMeshProUGUI quantityText;
        public GameObject emptyHider;
        public CardId cardId { get; set; }
        
        public void Initialize(CardId card, int quantity, int chance)
        {
            gameObject.SetActive(true);
            
            cardId = card;
            
            if (emptyHider != null) {emptyHider.SetActive(true);}
            
            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            MetaCardRule c = rules.GetCardRule(cardId);
            // An unknown card keeps the art and texts from earlier use of the tile, but cardId is
            // already updated.
            if (c == null) {
                return;
            }

            // Card Art
            SpriteManager.instance.SetCardArt(cardId, icon, border, titanBorder);
            
            quantityText.text = "x" + quantity;

            // A chance of exactly 100 shows the "Guaranteed" text; any other value, such as 25,
            // fills the PercentChance format.
            if (chance == 100) {chanceText.text = I2.Loc.ScriptLocalization.Get("Guaranteed");}
            else {chanceText.text = string.Format(I2.Loc.ScriptLocalization.Get("PercentChance"), chance);}
            
        }

        public void OnClick()
        {
            Card cardInstance = GameMaster.instance.pmc.player.GetCardById(cardId, false);
            // An unowned card is shown at level 0, and the info panel is told the player does not
            // own it.
            PublicCard newCard = new PublicCard{CardId = cardId, Level = cardInstance == null ? 0 : cardInstance.Level};
            GameMaster.instance.pmc.mainMenu.infoPanel.InitializeCardUI(newCard, cardInstance != null);
        }

        public void SetEmpty() {
            emptyHider.SetActive(false);
        }
    }
}
