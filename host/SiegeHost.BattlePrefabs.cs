// The start: the battle screen prefab the menu scene's UIFactory instantiates (GameplayUI), as the
// project's prefab asset would hold it: the arrays the code indexes (mana crystals, troop buttons,
// the hand's cards) and the parts whose own references the code follows (the timer's sliders).
// Everything else is left to the engine's blank placeholders.
using System;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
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
    }
}
