// The start: commands of the battle jobs (4-11, 26): the buttons that start a battle (tutorial,
// trainer, online, challenge, friendly, replay, offline), the touches inside one (troop buttons,
// a card played on the field, the camera swipe, the end screen's close button) and what the
// battle screen shows.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Siege.Host
{
    public partial class Commands
    {
        static void RegisterBattle(Commands c)
        {
            c.Add("battle", "", "the battle on screen: time, mana, hand, troops, castles and towers, result", a => c.BattleStatus());

            // job 4: tutorial matches
            c.Add("tutorial", "", "starts the tutorial match the player is at (TutorialUI.CheckForTutorialFight)", a =>
            {
                RequirePlayer();
                if (TutorialUI.activeTutorial != Tutorial.TutorialFirstMatch && TutorialUI.activeTutorial != Tutorial.TutorialSecondMatch)
                    throw new CommandError("no tutorial match ahead (tutorial " + TutorialUI.activeTutorial + ")");
                TutorialUI.instance.CheckForTutorialFight();
            });
            c.Add("tap", "", "taps where a menu walkthrough of the tutorial points (the lit hole in its darkened frame)", a =>
            {
                RequirePlayer();
                TutorialUI tutorial = TutorialUI.instance;
                if (tutorial == null || !tutorial.darkenFrameContainer.gameObject.activeSelf) throw new CommandError("the tutorial points at nothing now");
                tutorial.OnFauxButtonPress();
            });
            c.Add("skiptutorial", "", "the tutorial's skip button (TutorialUI.ExitTutorial: the server ends the tutorial, the game restarts)", a =>
            {
                RequirePlayer();
                TutorialUI.instance.ExitTutorial();
            });

            // job 5: trainer
            c.Add("trainer", "[index]", "fights the bot: the deck page's trainer button, or GameMaster.PlayTrainer(index)", a =>
            {
                RequireMenu();
                if (a.Length == 0) RequirePlayer().mainMenu.deckBuilder.FightTrainer();
                else RequireGame().PlayTrainer(IntArg(a, 0, "trainer [index]"));
            });

            // job 6: online battle through the relay (also the offline hot-seat battle, job 26)
            c.Add("fight", "", "the battle page's battle button (BattleScreenUI.TryStartBattle): an online battle, or the hot-seat battle offline", a =>
            {
                MainMenuUI menu = RequireMenu();
                menu.ScrollToBattlePage();
                menu.battleScreen.TryStartBattle();
            });
            c.Add("cancel", "", "the loading screen's cancel button while waiting for an opponent", a =>
            {
                if (!(GameCoordinator.instance is BattleRelayGameCoordinator)) throw new CommandError("not waiting for an opponent");
                LoadingUI.instance.CancelMatchmaking();
            });

            // inside a battle: the touches
            c.Add("spawn", "<slot>", "presses a troop button (0-3) of the battle screen", a =>
            {
                GameplayUI ui = RequireBattleUI();
                int slot = IntArg(a, 0, "spawn <slot>");
                if (slot < 0 || slot >= ui.spawnButtons.Length) throw new CommandError("troop slots are 0-" + (ui.spawnButtons.Length - 1));
                SpawnUnitButton button = ui.spawnButtons[slot];
                if (!button.myButton.enabled || !button.myButton.interactable) throw new CommandError("troop button " + slot + " is not active now");
                bool ready = (bool)typeof(SpawnUnitButton).GetField("cooldownReady", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(button);
                button.SpawnOnButtonPress();
                c.Print(ready ? "recruiting " + button.unitId : "refused: " + button.unitId + " needs more mana (the battle screen shows the low-mana warning)");
            });
            c.Add("play", "<slot> <x> <z>", "taps a card of the hand (0-2), then the field at ground point x z (metres; own castle at z -70, enemy's at 70)", a =>
            {
                GameplayUI ui = RequireBattleUI();
                string usage = "play <slot> <x> <z>";
                int slot = IntArg(a, 0, usage);
                float x = FloatArg(a, 1, usage), z = FloatArg(a, 2, usage);
                if (slot < 0 || slot >= ui.cardDisplays.Length) throw new CommandError("hand slots are 0-" + (ui.cardDisplays.Length - 1));
                CardUI card = ui.cardDisplays[slot];
                if (!card.interactable || !card.gameObject.activeInHierarchy) throw new CommandError("card " + slot + " cannot be tapped now");
                if (!card.isStaged) card.OnPointerUp(null);
                bool enough = card.HaveManaForCard();
                // The field is tapped where the camera looks down on the ground point.
                ui.PlayfieldClicked(new Vector2(x, z));
                c.Print(enough ? "playing " + card.cardId + " at " + x.ToString(CultureInfo.InvariantCulture) + " " + z.ToString(CultureInfo.InvariantCulture)
                    : "refused: " + card.cardId + " costs " + card.GetManaCost() + " mana (the battle screen shows the low-mana warning)");
            });
            c.Add("scroll", "<base|middle|enemy>", "swipes the battle camera to the own castle, the middle or the enemy castle", a =>
            {
                GameplayUI ui = RequireBattleUI();
                SiegeCameraControl camera = SiegeCameraControl.siegeCameras[ui.playerId];
                string where = Arg(a, 0, "scroll <base|middle|enemy>").ToLowerInvariant();
                if (where == "base") camera.MoveToPlayerCastle(0.5f);
                else if (where == "middle") camera.MoveToCenter(0.5f);
                else if (where == "enemy") camera.MoveToOpponentCastle(0.5f);
                else throw new CommandError("usage: scroll <base|middle|enemy>");
            });
            c.Add("continue", "", "the end screen's close button (then the rewards screen takes the player back to the menu)", a =>
            {
                EndGameUI end = OpenEndScreen();
                if (end == null) throw new CommandError("no end screen on");
                end.CloseEndGameUI();
            });
            c.Add("exit", "", "leaves a trainer battle through its exit button (TrainerControlUI.ExitTrainer)", a =>
            {
                if (!(GameCoordinator.instance is TrainerGameCoordinator) || TrainerControlUI.instance == null || !TrainerControlUI.instance.uiDisabler.activeInHierarchy)
                    throw new CommandError("no trainer battle with its exit button on");
                TrainerControlUI.instance.ExitTrainer();
            });
        }

        /// <summary>The battle screen of a running battle, or a CommandError.</summary>
        static GameplayUI RequireBattleUI()
        {
            PlayerModelCoordinator pmc = RequirePlayer();
            GameCoordinator coordinator = GameCoordinator.instance;
            if (coordinator == null || coordinator.gameSimulationContext == null || pmc.gameplayUI == null) throw new CommandError("no battle on");
            if (!coordinator.gameSimulationContext.gameRunning) throw new CommandError("the battle is not running (gates closed or over)");
            return pmc.gameplayUI;
        }

        /// <summary>The end screen when its close button is up (the battle over, the button not pressed yet).</summary>
        public static EndGameUI OpenEndScreen()
        {
            GameMaster gm = GameMaster.instance;
            if (gm == null || gm.pmc == null || gm.pmc.gameplayUI == null) return null;
            EndGameUI end = (EndGameUI)typeof(GameplayUI).GetField("endGameUI", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gm.pmc.gameplayUI);
            return end != null && end.gameObject.activeSelf && end.closeButtonGroup.gameObject.activeSelf ? end : null;
        }

        void BattleStatus()
        {
            GameCoordinator coordinator = GameCoordinator.instance;
            if (coordinator == null)
            {
                Print("no battle scene");
                return;
            }
            StringBuilder line = new StringBuilder(coordinator.GetType().Name);
            BattleRelayGameCoordinator relay = coordinator as BattleRelayGameCoordinator;
            if (relay != null) line.Append(" ").Append(relay.state);
            GameSimulationContext context = coordinator.gameSimulationContext;
            if (context == null)
            {
                Print(line.Append(", no simulation yet").ToString());
                return;
            }
            int me = RequirePlayer().gameplayUI.playerId;
            long frame = context.lockstepSimulation.SimulationFrame;
            line.AppendFormat(CultureInfo.InvariantCulture, "  frame {0} ({1:0.0} s)  {2}", frame, frame / (float)context.lockstepSimulation.SimulationFramesPerSecond,
                context.gameComplete ? "over" : context.gameRunning ? "running" : "gates closed");
            if (Time.timeScale == 0f) line.Append(" (paused by the tutorial)");
            line.AppendFormat(CultureInfo.InvariantCulture, "  me player {0}  mana {1:0.0}", me, context.manaManager.GetPlayerManaFloat(me) - context.manaManager.GetPlayerSpentManaFloat(me));
            Print(line.ToString());

            StringBuilder hand = new StringBuilder("  hand");
            for (int i = 0; i < GameConstants.cardsInHand; i++)
            {
                CardId card = context.deckDealer.GetCardInSlot(me, i);
                hand.AppendFormat(" {0}:{1}({2})", i, card, card == CardId.None ? 0 : context.ruleset.GetCardRule(card).ManaCost);
            }
            hand.Append("  troops");
            for (int i = 0; i < GameConstants.unitsInDeck; i++)
            {
                CardId unit = context.deckDealer.GetUnitInSlot(me, i);
                hand.AppendFormat(" {0}:{1}({2})", i, unit, unit == CardId.None ? 0 : context.ruleset.GetCardRule(unit).ManaCost);
            }
            Print(hand.ToString());

            for (int player = 0; player < 2; player++)
            {
                Unit castle = player == 0 ? context.redCastleUnit : context.blueCastleUnit;
                Unit front = player == 0 ? context.redForeTowerUnit : context.blueForeTowerUnit;
                Unit back = player == 0 ? context.redBackTowerUnit : context.blueBackTowerUnit;
                PlayerProfile profile = context.playerProfiles[player];
                Print(string.Format(CultureInfo.InvariantCulture, "  player {0} {1}{2}: castle {3}  towers {4} {5}  destroyed {6}",
                    player, profile == null ? "?" : profile.GetDisplayName(), player == me ? " (me)" : "", Life(castle), Life(front), Life(back), context.playerDestructionPoints[player]));
            }
            if (context.gameComplete)
            {
                Print(string.Format(CultureInfo.InvariantCulture, "  result: {0}, winner {1}, frame {2}, frame hash {3:x16}{4}",
                    context.gameCompletedReason, context.winner, frame, context.lockstepSimulation.frameHashValue, OpenEndScreen() != null ? "  (end screen up: continue)" : ""));
            }
            if (TutorialUI.instance != null && (TutorialUI.activeTutorial == Tutorial.TutorialFirstMatch || TutorialUI.activeTutorial == Tutorial.TutorialSecondMatch))
            {
                int step = (int)typeof(TutorialUI).GetField("completedTutorialActions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(TutorialUI.instance);
                Print("  tutorial " + TutorialUI.activeTutorial + " step " + step
                    + (TutorialUI.instance.textLabel.transform.parent.gameObject.activeSelf ? ": " + TutorialUI.instance.textLabel.text : ""));
            }
        }

        static string Life(Unit unit)
        {
            if (unit == null) return "-";
            return unit.Alive ? (unit.unitLife.currentLife / 1000).ToString(CultureInfo.InvariantCulture) : "down";
        }
    }
}
