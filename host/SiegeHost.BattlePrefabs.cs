// The start: the battle screen prefab the menu scene's UIFactory instantiates (GameplayUI), the
// challenges page's progress screen and the battle page's replay popup, as the project's prefab assets would hold them: the arrays the
// code indexes (mana crystals, troop buttons, the hand's cards, loss marks) and the parts whose own
// references the code follows (the timer's sliders, the rows it lays out). Everything else is left
// to the engine's blank placeholders.
using System;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Siege.Host
{
    public partial class SiegeHost
    {
        /// <summary>
        /// The battle screen: ten mana crystals, a button per troop of the deck (with its flashes),
        /// a display per card of the hand, a card-play spark per rarity, a place per troop for the opponent's spawns, and the
        /// match timer with its sliders' fill bars and handles.
        /// </summary>
        static GameObject GameplayPrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("GameplayUI", typeof(GameplayUI));
            GameplayUI ui = prefab.GetComponent<GameplayUI>();
            Fill(ui, "filledManaSlots", 10);
            Fill(ui, "manaCrystalFill", 10);
            Fill(ui, "spawnButtons", GameConstants.unitsInDeck);
            foreach (SpawnUnitButton button in ui.spawnButtons)
            {
                button.successFlash = PrefabChild(button.gameObject, "SuccessFlash", typeof(Image), typeof(UIFlasher)).GetComponent<UIFlasher>();
                button.failFlash = PrefabChild(button.gameObject, "FailFlash", typeof(Image), typeof(UIFlasher)).GetComponent<UIFlasher>();
            }
            Fill(ui, "cardDisplays", GameConstants.cardsInHand);
            for (int i = 0; i < ui.cardDisplays.Length; i++)
            {
                ui.cardDisplays[i].cardIndex = i;
                ui.cardDisplays[i].gameUI = ui;
            }
            Fill(ui, "sparkMaterials", Enum.GetValues(typeof(Rarity)).Length);
            ui.opponentSpawnDisplayUI = PrefabChild(prefab, "OpponentSpawns", typeof(OpponentSpawnDisplayUI)).GetComponent<OpponentSpawnDisplayUI>();
            Fill(ui.opponentSpawnDisplayUI, "unitCardPositions", GameConstants.unitsInDeck);

            ui.gameplayTimerUI = PrefabChild(prefab, "Timer", typeof(GameplayTimerUI)).GetComponent<GameplayTimerUI>();
            foreach (string slider in new[] { "currentTimeSlider", "startGameEndTimeSlider", "endGameStartTimeSlider" })
            {
                Slider s = PrefabChild(ui.gameplayTimerUI.gameObject, slider, typeof(Slider)).GetComponent<Slider>();
                s.fillRect = (RectTransform)PrefabChild(s.gameObject, "Fill", typeof(Image)).transform;
                s.targetGraphic = PrefabChild(s.gameObject, "Handle", typeof(Image)).GetComponent<Image>();
                typeof(GameplayTimerUI).GetField(slider).SetValue(ui.gameplayTimerUI, s);
            }
            return prefab;
        }

        /// <summary>
        /// The challenges page's progress screen: the wins count in its box inside the wins row
        /// (the screen lays out that row), a mark for each of the three losses in its slot, the
        /// reward chest in its container and the progress bar that holds the win dividers.
        /// </summary>
        static void ChallengeScreens(ChallengesUI challenges)
        {
            ChallengeProgressUI progress = EngineLoop.CreatePrefab("ChallengeProgressUI", typeof(ChallengeProgressUI)).GetComponent<ChallengeProgressUI>();
            GameObject winsRow = PrefabChild(PrefabChild(progress.gameObject, "WinsRow"), "Wins");
            progress.winsLabel = PrefabChild(winsRow, "Count", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            progress.lossMarks = new RectTransform[3];
            for (int i = 0; i < progress.lossMarks.Length; i++)
            {
                progress.lossMarks[i] = (RectTransform)PrefabChild(PrefabChild(progress.gameObject, "LossSlot" + i), "LossMark", typeof(Image)).transform;
            }
            progress.rewardChestContainer = PrefabChild(progress.gameObject, "RewardChest");
            PrefabChild(progress.rewardChestContainer, "Chest", typeof(ChestUI));
            progress.progressBarSeparatorParent = (RectTransform)PrefabChild(progress.gameObject, "ProgressBar").transform;
            challenges.challengeProgressPagePrefab = progress;
        }

        /// <summary>
        /// The battle page's replay popup (its own popup handler), with the row prefab of its two
        /// lists: each row shows both players' profiles with their decks' cards.
        /// </summary>
        static void ReplayScreens(BattleScreenUI battleScreen)
        {
            ReplayUI replays = OwnPopups(PrefabChild(battleScreen.gameObject, "ReplayUI", typeof(ReplayUI)).GetComponent<ReplayUI>());
            ReplayDisplayItem row = EngineLoop.CreatePrefab("ReplayDisplayItem", typeof(ReplayDisplayItem)).GetComponent<ReplayDisplayItem>();
            Fill(row, "replayProfiles", 2);
            foreach (ReplayProfileUIItem profile in row.replayProfiles)
            {
                Fill(profile, "warriorCards", GameConstants.unitsInDeck);
                Fill(profile, "spellCards", 8);
            }
            replays.replayPrefab = row;
            battleScreen.replayPopup = replays;
        }
    }
}
