/*
 * Popup that summarizes one battle from a BattleHeader, from the local player's side when they
 * took part. When the viewer is player 1, Show swaps player-0 and player-1 data, so the viewer
 * owns the scores, VP change and first profile slot. Otherwise player 0 takes that slot. Show then
 * colors the result and reveals the result area for viewed or own battles. It also picks the
 * higher tier's icon and fills the two profiles. The watch button uses the header kept by Show to
 * record and play the replay.
 */
using System;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class ClanReplayPopupUI : MonoBehaviour
    {
        private BattleHeader header;

        public ReplayProfileUIItem[] replayProfiles;
        public RectTransform replayItemRect;
        public CanvasGroup replayItemFade;

        public TextMeshProUGUI scoreText;
        public TextMeshProUGUI vpText;

        public GameObject vpArea;
        public GameObject resultArea;

        public TextMeshProUGUI matchTimeText;
        public TextMeshProUGUI resultText;
        public Image bgImage;

        public Image tierIcon;

        public Image buttonImage;

        public Color wonColor;
        public Color lostColor;
        public Color drawColor;

        private DateTime timeSent;

        public void Show(BattleHeader header)
        {
            this.header = header;

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            int playerIndex = 0;
            int p1Score = header.player0DestructionPoints;
            int p2Score = header.player1DestructionPoints;
            int vpChange = header.player0VictoryPointDelta;
            // Example: the viewer is players[1] with 300 destruction points against 120. Then
            // p1Score is 300, p2Score is 120 and vpChange is player 1's delta, so the score reads
            // 300 - 120.
            if (header.players[1].PlayerProfileID == pmc.player.PublicProfileID)
            {
                playerIndex = 1;
                p1Score = header.player1DestructionPoints;
                p2Score = header.player0DestructionPoints;
                vpChange = header.player1VictoryPointDelta;
            }

            // A replay the viewer took part in shows their result and VP change. Any other shows
            // the won color, an empty result and a hidden VP area.
            bool tookPart = header.players[playerIndex].PlayerProfileID == pmc.player.PublicProfileID;
            bool draw = header.winningPlayer == WinningPlayer.Draw;
            bool won = header.winningPlayer == (playerIndex == 0 ? WinningPlayer.Player0 : WinningPlayer.Player1);
            // A viewer who lost without a draw gets lostColor, and a draw gets drawColor.
            bgImage.color = !tookPart || won ? wonColor : draw ? drawColor : lostColor;
            resultText.text = tookPart ? ScriptLocalization.Get(won ? "Victory" : draw ? "Draw" : "Defeat") : string.Empty;
            vpArea.SetActive(tookPart);

            // Check if this is a replay that the player has viewed or if they are in the replay, in which conditions we show results
            if (ReplayUI.viewedBattles.ContainsKey(header.matchGUID) 
                || header.players[1].PlayerProfileID == pmc.player.PublicProfileID 
                || header.players[0].PlayerProfileID == pmc.player.PublicProfileID)
            {
                resultArea.SetActive(true);
            }
            else
            {
                resultArea.SetActive(false);
            }

            // Tier icon displays the highest Tier icon among the two players.
            int tier = 0;
            if (header.players[0].Tier >= header.players[1].Tier)
            {
                tier = header.players[0].Tier;
            }
            else
            {
                tier = header.players[1].Tier;
            }

            // Clamping keeps the index inside tierIcons, e.g. tier 9 with 6 icons uses index 5 and
            // a negative tier uses 0.
            tier = Mathf.Clamp(tier, 0, SpriteManager.instance.tierIcons.Count - 1);
            tierIcon.sprite = SpriteManager.instance.tierIcons[tier];
            
            scoreText.text = string.Format("{0} - {1}", p1Score, p2Score);
            string matchTimeStr = UIStringUtils.TimeAgo(header.matchTime);
            matchTimeText.text = matchTimeStr;
            // Gains get a plus sign, e.g. 15 shows +15, -8 shows -8 and 0 shows 0.
            vpText.text = vpChange > 0 ? "+" + vpChange : vpChange.ToString("N0"); 
            // Slot 0 gets the viewer, or player 0 when the viewer did not play; slot 1 gets the
            // other player.
            replayProfiles[0].Initialize(pmc, header.players[playerIndex]);
            replayProfiles[1].Initialize(pmc, header.players[1 - playerIndex]);

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void OnWatchPress()
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            if (pmc.mainMenu.clanScreen.clanHub.waitingForFriendlyBattle)
            {
                pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("FriendlyBattleWaitingError"), Color.white);
                return;
            }

            // This records the viewed battle the same way as the list entry's watch handler.
            if (!ReplayUI.viewedBattles.ContainsKey(header.matchGUID))
            {
                ReplayUI.viewedBattles.Add(header.matchGUID, GameMaster.instance.ClientTimeUTC());
                ReplayUI.SaveViewedBattles();
            }

            // The static starting page is set before playback starts; the list entry's watch
            // handler does not set it.
            MainMenuUI.startingPage = 4;
            GameMaster.instance.PlayReplay(header.matchGUID, 0);
        }

        public void SetButtonGreyscale(bool isGreyscale)
        {
            buttonImage.material = isGreyscale ? SpriteManager.instance.grayscaleMat : null;
        }
    }
}
