/*
 * Shows one entry in a replay list and starts that replay when pressed. Initialize works out which
 * header slot belongs to the local player, shows the opponent's name and the match time, and tints
 * the background and border by whether that player won, lost or drew. OnPress asks GameMaster to
 * play the replay from the local player's side, using the slot index saved during Initialize.
 */
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;


namespace Dalvodor.Siege.Game
{
    public class ReplayButtonUI : MonoBehaviour
    {
        public TextMeshProUGUI opponentNameLabel;
        public TextMeshProUGUI matchTimeLabel;
        public Image background;
        public Image border;

        public Color victoryColor;
        public Color lossColor;
        public Color drawColor;

        public float backgroundAlpha;

        BattleHeader header;
        /// <summary>
        /// -1 until Initialize runs; after that it is 0 or 1, the local player's slot in
        /// header.players.
        /// </summary>
        int playerHeaderIndex = -1;

        public void Initialize(BattleHeader header, PlayerModelCoordinator pmc)
        {
            this.header = header;
            // Any profile that is not in slot 0 is taken to be slot 1, so the opponent is always
            // the other entry, 1 - playerHeaderIndex.
            playerHeaderIndex = header.players[0].PlayerProfileID == pmc.player.PublicProfileID ? 0 : 1;

            opponentNameLabel.text = string.Format("vs {0}", header.players[1 - playerHeaderIndex].GetDisplayName());
            matchTimeLabel.text = header.matchTime.ToString("g");


            // Update icons
            switch (header.winningPlayer)
            {
                case (WinningPlayer.Draw):
                    // The background takes the result colour's RGB with a fixed backgroundAlpha,
                    // while the border keeps the full colour.
                    background.color = new Color(drawColor.r, drawColor.g, drawColor.b, backgroundAlpha);
                    border.color = drawColor;
                    break;
                // A Player0 win counts as a victory only when the local player is slot 0. For
                // example, with playerHeaderIndex 1 this case shows the loss colours.
                case (WinningPlayer.Player0):
                    if (playerHeaderIndex == 0)
                    {
                        background.color = new Color(victoryColor.r, victoryColor.g, victoryColor.b, backgroundAlpha);
                        border.color = victoryColor;
                    }
                    else
                    {
                        background.color = new Color(lossColor.r, lossColor.g, lossColor.b, backgroundAlpha);
                        border.color = lossColor;
                    }
                    break;
                case (WinningPlayer.Player1):
                    if (playerHeaderIndex == 1)
                    {
                        background.color = new Color(victoryColor.r, victoryColor.g, victoryColor.b, backgroundAlpha);
                        border.color = victoryColor;
                    }
                    else
                    {
                        background.color = new Color(lossColor.r, lossColor.g, lossColor.b, backgroundAlpha);
                        border.color = lossColor;
                    }
                    break;
            }
        }

        public void OnPress()
        {
            GameMaster.instance.PlayReplay(header.matchGUID, playerHeaderIndex);
        }
    }
}
