/*
 * Builds one card in the replay browser from a BattleHeader. The card shows the result colour and
 * label, the score, the victory-point change, the tier icon, the time since the match and both
 * players' profiles. When the local player took part, their side is shown first. The card reads
 * and writes the static ReplayUI.viewedBattles map, which decides whether the result area and
 * share button appear, and it checks clan state to grey out sharing. OnPressWatch records the view
 * and starts playback, OnSharePress checks clan state and asks the replay popup to open its share
 * dialog, itemAnimateIn replays the entry animation, and Update refreshes the relative time.
 */
using System;
using UnityEngine;
using DG.Tweening;
using TMPro;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class ReplayDisplayItem : MonoBehaviour
    {
        public BattleHeader header;
        public ReplayProfileUIItem[] replayProfiles;
        public RectTransform replayItemRect;
        public CanvasGroup replayItemFade;
        public TextMeshProUGUI scoreText;
        public TextMeshProUGUI vpText;
        public GameObject vpArea;
        public GameObject resultArea;
        public GameObject shareButton;
        public TextMeshProUGUI matchTimeText;
        public TextMeshProUGUI resultText;
        public Image bgImage;
        public Image tierIcon;
        public Color wonColor;
        public Color lostColor;
        public Color drawColor;


        /// <summary>
        /// This is 0 when the local player is in slot 0 and otherwise 1, including featured matches
        /// they did not play. OnPressWatch passes it to PlayReplay.
        /// </summary>
        private int playerHeaderIndex = -1;
        private bool shareEnabled;
        private Tweener fadeTween;
        private Tweener scaleTween;


        public void Initialize(BattleHeader header, PlayerModelCoordinator coordinator, bool isFeatured)
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            this.header = header;
            playerHeaderIndex = header.players[0].PlayerProfileID == pmc.player.PublicProfileID ? 0 : 1;
            // The default is slot 0 shown first. It becomes 1 only when the local player sits in
            // slot 1, so featured matches keep the header's order.
            int firstIndex = 0;

            bool draw = header.winningPlayer == WinningPlayer.Draw;
            int playerDD = header.player0DestructionPoints;
            int opponentDD = header.player1DestructionPoints;

            bool win = header.winningPlayer == WinningPlayer.Player0;
            int vpDelta = header.player0VictoryPointDelta;
            if (header.players[1].PlayerProfileID == pmc.player.PublicProfileID)
            {
                // Player is player 1, swap order of battle
                firstIndex = 1;
                playerDD = header.player1DestructionPoints;
                opponentDD = header.player0DestructionPoints;

                vpDelta = header.player1VictoryPointDelta;
                win = header.winningPlayer == WinningPlayer.Player1;
            }

            // Featured cards always use the win colour, with no result label and no victory-point
            // area, whatever the outcome.
            if (isFeatured)
            {
                bgImage.color = wonColor;
                resultText.text = string.Empty;
                vpArea.SetActive(false);
            }
            else
            {
                // Draw or defeat is set first and then overwritten when win is true, so a win
                // always shows the victory colour and label.
                bgImage.color = draw ? drawColor : lostColor;
                resultText.text = draw ? I2.Loc.ScriptLocalization.Get("Draw") : I2.Loc.ScriptLocalization.Get("Defeat");
                if (win)
                {
                    bgImage.color = wonColor;
                    resultText.text = I2.Loc.ScriptLocalization.Get("Victory");
                }
            }

            // The result is revealed only for matches the local player took part in or has already
            // watched through OnPressWatch.
            if (ReplayUI.viewedBattles.ContainsKey(header.matchGUID) || header.players[1].PlayerProfileID == pmc.player.PublicProfileID || header.players[0].PlayerProfileID == pmc.player.PublicProfileID)
            {
                resultArea.SetActive(true);
            }
            else
            {
                resultArea.SetActive(false);
            }

            int tierLevel = 0;
            // The higher of the two tiers chooses the icon, clamped to the sprites available. For
            // example, with tiers 3 and 7 and five icons, 7 is clamped to index 4.
            if (header.players[0].Tier >= header.players[1].Tier)
            {
                tierLevel = header.players[0].Tier;
            }
            else
            {
                tierLevel = header.players[1].Tier;
            }

            tierLevel = Mathf.Clamp(tierLevel, 0, SpriteManager.instance.tierIcons.Count - 1);
            tierIcon.sprite = SpriteManager.instance.tierIcons[tierLevel];

            scoreText.text = string.Format("{0} - {1}", playerDD, opponentDD);
            string elapsed = UIStringUtils.TimeAgo(header.matchTime);
            matchTimeText.text = elapsed;
            // Positive deltas get an explicit plus, so 12 becomes "+12"; zero and negative values
            // go through N0, so -5 stays "-5".
            vpText.text = vpDelta > 0 ? "+" + vpDelta : vpDelta.ToString("N0");

            // replayProfiles[0] always shows the side picked by firstIndex, and replayProfiles[1]
            // shows the other slot.
            replayProfiles[0].Initialize(pmc, header.players[firstIndex]);
            replayProfiles[1].Initialize(pmc, header.players[1 - firstIndex]);

            RefreshShareButton();
        }

        public void RefreshShareButton()
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            if (shareButton != null)
            {
                // This uses the same visibility rule as the result area: the button shows if the
                // player was in the match or has watched it.
                bool hasBeenWatched = header.players[0].PlayerProfileID == pmc.player.PublicProfileID || header.players[1].PlayerProfileID == pmc.player.PublicProfileID;
                shareButton.SetActive(hasBeenWatched || ReplayUI.viewedBattles.ContainsKey(header.matchGUID));
                // Sharing is enabled only when the player has a clan and the clan hub has not
                // already got this match. Otherwise the button stays visible with the grayscale
                // material, and OnSharePress reports the reason.
                shareEnabled = !string.IsNullOrEmpty(pmc.player.ClanID) && !pmc.mainMenu.clanScreen.clanHub.HasSharedReplay(header.matchGUID);
                Image i = shareButton.GetComponent<Image>();
                i.material = shareEnabled ? null : SpriteManager.instance.grayscaleMat;
            }
        }

        public void OnPressWatch()
        {
            // Only the first watch is recorded, so the stored time is when the replay was first
            // opened. SaveViewedBattles also drops entries older than seven days.
            if (!ReplayUI.viewedBattles.ContainsKey(header.matchGUID))
            {
                ReplayUI.viewedBattles.Add(header.matchGUID, GameMaster.instance.ClientTimeUTC());
                ReplayUI.SaveViewedBattles();
            }

            MainMenuUI.startingPage = 4;
            GameMaster.instance.PlayReplay(header.matchGUID, playerHeaderIndex);
        }

        public void OnSharePress()
        {
            if (GameMaster.instance != null && GameMaster.instance.pmc != null)
            {
                PlayerModelCoordinator pmc = GameMaster.instance.pmc;
                if (string.IsNullOrEmpty(pmc.player.ClanID))
                {
                    // Player is not in a clan - show warning pop-up
                    pmc.mainMenu.ShowFloatingText(I2.Loc.ScriptLocalization.Get("ReplayNotInClanError"), Color.white);
                    return;
                }
                else if (pmc.mainMenu.clanScreen.clanHub.HasSharedReplay(header.matchGUID))
                {
                    // Replay has already been shared - show warning pop-up
                    pmc.mainMenu.ShowFloatingText(I2.Loc.ScriptLocalization.Get("ReplayAlreadySharedError"), Color.white);
                    return;
                }
                else
                {
                    // ShowSharePopup stores this item's position in the popup's replayDisplayItems
                    // list and later uses it to read this header.
                    int replayHeaderIndex = GameMaster.instance.pmc.mainMenu.battleScreen.replayPopup.replayDisplayItems.IndexOf(this);
                    GameMaster.instance.pmc.mainMenu.battleScreen.replayPopup.ShowSharePopup(replayHeaderIndex);
                }
            }
        }

        public void itemAnimateIn()
        {
            // Killing without completing leaves the values where they stopped. They are then
            // reset, so selecting a tab mid-animation restarts the fade and scale from the
            // beginning.
            if (fadeTween != null)
            {
                fadeTween.Kill(false);
            }
            if (scaleTween != null)
            {
                scaleTween.Kill(false);
            }
            replayItemFade.alpha = 0;
            replayItemRect.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            // Both tweens last 0.8 s and end at alpha 1 and scale 0.95, not full size.
            fadeTween = replayItemFade.DOFade(1, 0.8f).SetEase(Ease.OutQuad);
            scaleTween = replayItemRect.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.8f).SetEase(Ease.OutQuad);
        }

        private void Update()
        {
            // The relative time is refreshed once every 300 frames (about every five seconds at 60
            // fps) instead of every frame.
            if (Time.frameCount % 300 == 0)
            {
                string elapsed = UIStringUtils.TimeAgo(header.matchTime);
                matchTimeText.text = elapsed;
            }
        }
    }
}
