/*
 * Shows one card of a viewed deck and, on click, opens the card info panel for it. Initialize
 * stores the id, level and coordinator that OnClick needs, so it must run before any click.
 */
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ProfileCardUI : MonoBehaviour
    {
        public RectTransform contentRoot;

        CardId cardId;
        PlayerModelCoordinator pmc;
        public Image cardImage;
        public Image border;
        public Image titanDecoration;
        int cardLevel;

        public void Initialize(PlayerModelCoordinator coordinator, CardId cId, int level)
        {
            cardId = cId;
            cardLevel = level;
            pmc = coordinator;

            SpriteManager.instance.SetCardArt(cId, cardImage, border, titanDecoration);
        }

        public void OnClick()
        {
            PublicCard card = new PublicCard { CardId = cardId, Level = cardLevel };
            pmc.mainMenu.infoPanel.InitializeCardUI(card, false);

        }
    }
}
