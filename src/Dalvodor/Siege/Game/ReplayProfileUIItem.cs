/*
 * Fills one player's panel in a replay card from a PlayerProfile: name, victory points, localized
 * kingdom name and banner, the deck's troop and spell cards, and the clan emblem and name. Sprite
 * lookups use the profile's numeric fields directly as list indices, so each value must fall
 * inside its sprite list.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ReplayProfileUIItem : MonoBehaviour
    {
        public Text nameText;
        public Image clanIcon;
        public Image clanBorder;
        public Image clanBackground;
        public Text clanName;
        public TextMeshProUGUI vpText;
        public TextMeshProUGUI kingdomText;
        public ProfileCardUI[] warriorCards;
        public ProfileCardUI[] spellCards;
        public Image kingdomImage;

        PlayerModelCoordinator pmc;


        public void Initialize(PlayerModelCoordinator coordinator, PlayerProfile p)
        {
            pmc = coordinator;
            nameText.text = p.GetDisplayName();
            vpText.text = p.VictoryPoints.ToString("N0");
            kingdomText.text = I2.Loc.ScriptLocalization.Get(((KingdomId)p.CurrentKingdom) + "_Name");
            kingdomImage.sprite = SpriteManager.instance.kingdomBanners[p.CurrentKingdom];

            int warriorLength = p.ActiveDeck.TroopCards.Length;
            // The loops run over the deck's lengths, so warriorCards and spellCards need at least
            // as many slots as the deck has cards, or indexing throws.
            for (int i = 0; i < warriorLength; i++)
            {
                PublicCard c = p.ActiveDeck.TroopCards[i];
                warriorCards[i].Initialize(pmc, c.CardId, c.Level);
            }
            int spellLength = p.ActiveDeck.SpellCards.Length;
            for (int i = 0; i < spellLength; i++)
            {
                PublicCard c = p.ActiveDeck.SpellCards[i];
                spellCards[i].Initialize(pmc, c.CardId, c.Level);
            }

            clanIcon.sprite = SpriteManager.instance.clanIcons[p.ClanIcon];
            clanBackground.sprite = SpriteManager.instance.clanBackgrounds[p.ClanBackground];
            clanBorder.sprite = SpriteManager.instance.clanBorders[p.ClanBorder];

            clanName.text = I2.Loc.ScriptLocalization.Get("No Clan");
            // A null ClanID keeps the localized "No Clan" label; any other value shows ClanName.
            if (p.ClanID != null)
            {
                clanName.text = p.ClanName;
            }
        }
    }
}
