// The start: commands of the battle jobs (4-11, 26): the buttons that start a battle (tutorial,
// trainer, online, challenge, friendly, replay, offline), the touches inside one (troop buttons,
// a card played on the field, the camera swipe, the end screen's close button) and what the
// battle screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;

namespace Siege.Host
{
    public partial class Commands
    {
        static void RegisterBattle(Commands c)
        {
            // With no argument the status is for player 0. An argument is parsed by IntArg, which
            // reports misuse with the given usage text.
            c.Add("battle", "[player]", "the battle on screen: time, mana, hand, troops, castles and towers, result (hot-seat: player 1's hand with 1)", a => c.BattleStatus(a.Length > 0 ? IntArg(a, 0, "battle [player]") : 0));

            // tutorial matches
            c.Add("tutorial", "", "starts the tutorial match the player is at (TutorialUI.CheckForTutorialFight)", a =>
            {
                RequirePlayer();
                // Only the first and second tutorial matches lead to a fight. Any other tutorial
                // state is refused before CheckForTutorialFight is reached, and the message names
                // the current state.
                if (TutorialUI.activeTutorial != Tutorial.TutorialFirstMatch && TutorialUI.activeTutorial != Tutorial.TutorialSecondMatch)
                    throw new CommandError("no tutorial match ahead (tutorial " + TutorialUI.activeTutorial + ")");
                TutorialUI.instance.CheckForTutorialFight();
            });
            c.Add("tap", "", "taps where a menu walkthrough of the tutorial points (the lit hole in its darkened frame)", a =>
            {
                RequirePlayer();
                TutorialUI tutorial = TutorialUI.instance;
                // The darkened frame being active is the sign that a walkthrough points somewhere.
                // OnFauxButtonPress then stands in for a tap on the lit hole.
                if (tutorial == null || !tutorial.darkenFrameContainer.gameObject.activeSelf) throw new CommandError("the tutorial points at nothing now");
                tutorial.OnFauxButtonPress();
            });
            c.Add("skiptutorial", "", "the tutorial's skip button (TutorialUI.ExitTutorial: the server ends the tutorial, the game restarts)", a =>
            {
                RequirePlayer();
                TutorialUI.instance.ExitTutorial();
            });

            // trainer
            c.Add("trainer", "[index]", "fights the bot: the deck page's trainer button, or GameMaster.PlayTrainer(index)", a =>
            {
                RequireMenu();
                // With no index, the deck page's own trainer button is pressed through the
                // player's main menu. With an index, PlayTrainer on the game is called directly
                // with that number.
                if (a.Length == 0) RequirePlayer().mainMenu.deckBuilder.FightTrainer();
                else RequireGame().PlayTrainer(IntArg(a, 0, "trainer [index]"));
            });

            // the offline hot-seat battle's reset button (LocalGameCoordinator.ResetPlayers)
            c.Add("resetplayers", "", "offline: gives both hot-seat players every card and the rules' starting deck (the offline scene's reset)", a =>
            {
                // The cast gives null outside the offline scene, so one null check covers both a
                // missing coordinator and one of another kind.
                LocalGameCoordinator local = GameCoordinator.instance as LocalGameCoordinator;
                // A simulation context that is already set means the hot-seat battle has started;
                // the reset is only offered before that.
                if (local == null || local.gameSimulationContext != null) throw new CommandError("only the offline scene before its battle has the reset");
                local.ResetPlayers();
            });

            // online battle through the relay (also the offline hot-seat battle)
            c.Add("fight", "", "the battle page's battle button (BattleScreenUI.TryStartBattle): an online battle, or the hot-seat battle offline", a =>
            {
                MainMenuUI menu = RequireMenu();
                // The menu is swiped to the battle page first, so the battle button is pressed
                // from the page that shows it.
                Swipe(menu, menu.ScrollToBattlePage);
                menu.battleScreen.TryStartBattle();
            });
            c.Add("cancel", "", "the loading screen's cancel button while waiting for an opponent", a =>
            {
                // A relay coordinator is the sign that matchmaking is in progress; any other
                // coordinator means there is nothing to cancel.
                if (!(GameCoordinator.instance is BattleRelayGameCoordinator)) throw new CommandError("not waiting for an opponent");
                LoadingUI.instance.CancelMatchmaking();
            });

            // challenges (the challenges page: an entry's press and its info popup, the progress screen's battle, info, reward and chest buttons)
            c.Add("challenge", "<sub-word> [ID|wins] [open]", "join ID: presses a challenge's entry, then its info popup's join button; info [ID]: the entry's (no ID: the progress screen's) info popup, then its close button; battle: starts a challenge battle; reward <wins> [open]: a progress bar reward's popup (open: presses the popup); onetime: collects an earned one-time reward; chest: claims the finished challenge's chest", a =>
            {
                // One usage string serves every error below, so each misuse shows the full list of
                // sub-words.
                string usage = "challenge <join ID|info [ID]|battle|reward <wins> [open]|onetime|chest>";
                MainMenuUI menu = RequireMenu();
                ChallengesUI challenges = ChallengesUI.instance;
                ChallengeProgressUI progress = challenges.challengeProgressUI;
                ChallengeInfoPopup popup = challenges.infoPopup;
                // Arg throws when the sub-word is missing. Lower-casing lets the sub-words match
                // in any case.
                string what = Arg(a, 0, usage).ToLowerInvariant();
                // Every sub-word first swipes to the challenges page, because all the buttons it
                // presses live there.
                Swipe(menu, menu.ScrollToChallengesPage);
                // The && binds tighter than ||, so this branch takes "join" or "info" with an ID.
                // For example, "info abc" lands here, and a bare "info" falls through to the
                // progress screen's branch below.
                if (what == "join" || what == "info" && a.Length > 1)
                {
                    string id = Arg(a, 1, usage);
                    // Entries are gathered from both the regular list and the special-event list.
                    // The match is a case-insensitive comparison against each entry's rule Id,
                    // which EntryRule reads.
                    List<ChallengeEntryUI> rows = Rows<ChallengeEntryUI>(challenges.challengeScrollContent).Concat(Rows<ChallengeEntryUI>(challenges.specialEventScrollContent)).ToList();
                    ChallengeEntryUI row = rows.FirstOrDefault(r => string.Equals(EntryRule(r).Id, id, StringComparison.OrdinalIgnoreCase));
                    // When no entry matches, the error lists every ID on the page, so the right
                    // one can be picked on the next try.
                    if (row == null) throw new CommandError("no challenge " + id + "; the page lists " + string.Join(" ", rows.Select(r => EntryRule(r).Id)));
                    row.OnEventPressed();
                    ChallengeState state = RequirePlayer().player.ChallengeState;
                    // If the pressed entry is the joined challenge and the progress screen came
                    // up, the current record is printed. The popup checks below then end the
                    // command.
                    if (EntryRule(row).Id == state.id && progress.gameObject.activeInHierarchy) c.Print("the entry opens the joined challenge's progress screen: " + state.Wins + " wins, " + state.Losses + " losses");
                    // else the entry refuses (floating text) or opens its info popup
                    if (!popup.popupHandler.IsDisplayed || popup.challengeRule != EntryRule(row)) return;
                    c.PrintChallengeInfo(popup);
                    if (what == "info")
                    {
                        popup.OnInfoPopupClosePress();
                        return;
                    }
                    // The join button's visibility is read from the parent of its gems container.
                    // PrintChallengeInfo uses the same test.
                    if (!popup.joinButtonGemsContainer.transform.parent.gameObject.activeSelf) throw new CommandError("the info popup shows no join button (a challenge is joined already)");
                    popup.OnJoinPress();
                }
                else if (what == "info")
                {
                    // The progress screen is active only while a challenge is joined, so the info
                    // button can only be pressed there.
                    if (!progress.gameObject.activeInHierarchy) throw new CommandError("the progress screen is not shown (no challenge joined)");
                    progress.OnInfoClick();
                    c.PrintChallengeInfo(popup);
                    popup.OnInfoPopupClosePress();
                }
                else if (what == "battle")
                {
                    if (string.IsNullOrEmpty(RequirePlayer().player.ChallengeState.id)) throw new CommandError("no challenge joined");
                    // A joined challenge without a battle button has ended; its chest has to be
                    // claimed instead.
                    if (!progress.battleButton.activeSelf) throw new CommandError("the progress screen shows no battle button (the challenge is over: claim its chest)");
                    progress.OnBattleButtonPress();
                }
                else if (what == "reward")
                {
                    int wins = IntArg(a, 1, usage);
                    // Dividers are only read while the progress screen is active. Otherwise the
                    // list is empty, so every wins value fails the check below.
                    List<ChallengeProgressDivider> dividers = progress.gameObject.activeInHierarchy ? Rows<ChallengeProgressDivider>(progress.progressBarSeparatorParent) : new List<ChallengeProgressDivider>();
                    // Wins count from 1: "reward 3" picks dividers[2]. A value of 0, a negative
                    // value or one above the divider count gives null.
                    ChallengeProgressDivider divider = wins >= 1 && wins <= dividers.Count ? dividers[wins - 1] : null;
                    // A divider only counts as a reward when its one-time container is shown;
                    // plain dividers are refused.
                    if (divider == null || !divider.dividerOneTimeContainer.activeSelf) throw new CommandError("the progress bar shows no reward at " + wins + " wins");
                    // With only the wins argument, the reward is pressed and described. A third
                    // argument is accepted only as "open".
                    if (a.Length < 3)
                    {
                        divider.OnRewardPress();
                        // The label is the reward's name plus either the reward amount or the
                        // chest amount, whichever art is shown, trimmed. When the collect label is
                        // up, the onetime sub-word is hinted.
                        c.Print(string.Format("reward at {0} wins: {1} ({2}){3}", wins, (divider.nameLabel.text + " " + (divider.rewardArtContainer.activeSelf ? divider.rewardAmountLabel.text : divider.chestAmountLabel.text)).Trim(),
                            divider.rewardState.ToString().ToLowerInvariant(), divider.collectLabel.gameObject.activeSelf ? "  collect: challenge onetime" : ""));
                        return;
                    }
                    if (a[2].ToLowerInvariant() != "open") throw new CommandError("usage: " + usage);
                    if (!divider.rewardDisplayPopup.activeSelf) throw new CommandError("the reward's popup is not open (challenge reward " + wins + ")");
                    divider.OnPopupPress();
                    // After the popup's press, the open screen is checked to report what it led
                    // to: first the chest unlock popup, then the card info panel, otherwise
                    // nothing.
                    if (menu.unlockChestPopup.myCanvas.IsDisplayed) c.PrintChestInfo();
                    else if (menu.infoPanel.disabler.IsDisplayed) c.PrintCardPanel();
                    else c.Print("the popup's press opens nothing (an earned reward, or gold or gems)");
                }
                else if (what == "onetime")
                {
                    // The pending reward is static on ChallengeProgressUI. It is only collected
                    // while its popup is visible on an active progress screen.
                    GenericRewardPayload reward = ChallengeProgressUI.pendingOneTimeReward;
                    if (reward == null || !progress.rewardPopupVisible || !progress.gameObject.activeInHierarchy) throw new CommandError("no earned one-time reward's popup is up on the progress screen");
                    // Missing chest or card lists are counted as 0 rather than dereferenced.
                    c.Print(string.Format("collecting the one-time reward: {0} gold, {1} gems, {2} chests, {3} cards", reward.GoldAwarded, reward.GemsAwarded,
                        reward.ChestPayloads == null ? 0 : reward.ChestPayloads.Count, reward.CardPayloads == null ? 0 : reward.CardPayloads.Count));
                    progress.OnOneTimeRewardProgressPress();
                }
                else if (what == "chest")
                {
                    ChallengeState state = RequirePlayer().player.ChallengeState;
                    if (string.IsNullOrEmpty(state.id)) throw new CommandError("no challenge joined");
                    ChallengeRule rule = RequireGame().CurrentChallenges.FindChallenge(state.id);
                    // The && binds before ||: over means losses have reached a nonzero MaxLosses,
                    // or wins have reached MaxWins, and a MaxLosses of 0 never ends the challenge
                    // by losses. For example, with MaxWins 12 and MaxLosses 3, 5 wins and 3 losses
                    // is over.
                    bool over = rule != null && (state.Losses >= rule.MaxLosses && rule.MaxLosses != 0 || state.Wins >= rule.MaxWins);
                    // The chest button is pressed either way. The message only reports whether the
                    // computed state lets the claim through.
                    progress.OnChallengeChestPress();
                    c.Print(over ? "claiming the challenge chest" : "refused: the challenge is not over (" + state.Wins + " wins, " + state.Losses + " losses)");
                }
                else throw new CommandError("usage: " + usage);
            });
            c.Add("draft", "<choice>", "picks a card of a draft chest's choices (the chest popup's draft buttons), then taps on as collect does", a =>
            {
                // Choices count from 0, left to right, as DraftChoices orders them.
                int choice = IntArg(a, 0, "draft <choice>");
                List<DraftChoiceUI> choices = DraftChoices(RequireMenu().chestPopupUI);
                if (choices.Count == 0) throw new CommandError("the chest popup shows no draft choices");
                if (choice < 0 || choice >= choices.Count) throw new CommandError("the choices are 0-" + (choices.Count - 1));
                choices[choice].OnPress();
                // This sets the same collecting flag the help text ties to collect, so the taps
                // after the pick carry on as they do there.
                c.collecting = true;
            });

            // friendly clan battle (the clan hub's friendly battle button; a clan mate's battle button on the challenge's row)
            c.Add("friendly", "[text]", "challenges the clan to a friendly battle from the clan hub, with the text typed in its chat field", a =>
            {
                ClanHubUI hub = Hub();
                // The note is only printed: the text is still written and the button still
                // pressed, so the hub gives its own answer.
                if (hub.waitingForFriendlyBattle) c.Print("refused: already waiting for a clan mate to accept (the hub shows the waiting notice)");
                // The arguments are joined with single spaces; with none, the chat field is
                // emptied.
                hub.messageInputField.text = string.Join(" ", a);
                hub.OnFriendlyBattlePress();
            });
            c.Add("accept", "", "presses the battle button on a clan mate's friendly battle challenge in the clan hub", a =>
            {
                ClanHubUI hub = Hub();
                string me = RequirePlayer().player.PublicProfileID;
                // The first friendly-battle row whose initiator is someone else is chosen, so the
                // player's own challenge is never accepted.
                FriendlyBattleMessageUI row = Rows<FriendlyBattleMessageUI>(hub.content).FirstOrDefault(r => r.data is FriendlyBattleEntryData && ((FriendlyBattleEntryData)r.data).Message.InitiatingPlayer != me);
                if (row == null) throw new CommandError("no clan mate's friendly battle challenge in the hub");
                // As in friendly, the waiting state is only reported; the battle button is pressed
                // regardless.
                if (hub.waitingForFriendlyBattle) c.Print("refused: waiting for an own challenge to be accepted (the hub shows the waiting notice)");
                row.OnBattlePress();
            });

            // jobs 10, 11: replays (the battle page's replay popup with its two tabs; a row's watch button; the replay controls)
            c.Add("replays", "[mine|featured]", "opens the replay popup (it fetches the list) and shows a tab's rows", a =>
            {
                ReplayUI popup = RequireMenu().battleScreen.replayPopup;
                // With no argument the player's own replays tab is shown.
                string tab = a.Length > 0 ? a[0].ToLowerInvariant() : "mine";
                if (tab != "mine" && tab != "featured") throw new CommandError("usage: replays [mine|featured]");
                // Show is only called when the popup is hidden, so running the command again just
                // switches tabs.
                if (!popup.disabler.IsDisplayed) popup.Show();
                if (tab == "mine") popup.SelectReplays();
                else popup.SelectFeatured();
                // Rows can be missing right after the popup opens, since the list comes from the
                // server; running the command again prints them once they arrive.
                c.PrintReplays(popup, tab == "featured");
            });
            c.Add("watch", "<row>", "presses the watch button of a row of the replay popup's open tab", a =>
            {
                // ReplayRow throws unless the popup is open and the index falls within the open
                // tab's rows.
                ReplayDisplayItem row = ReplayRow(IntArg(a, 0, "watch <row>"));
                row.OnPressWatch();
            });
            c.Add("share", "<row> <text>", "shares a row of the replay popup with the clan: its share button, then the message and the share popup's button", a =>
            {
                ReplayDisplayItem row = ReplayRow(IntArg(a, 0, "share <row> <text>"));
                ReplayUI popup = RequireMenu().battleScreen.replayPopup;
                row.OnSharePress();
                // If the share button did not bring up the share popup, the command ends without
                // writing a message.
                if (!popup.shareReplayPopup.activeSelf) return;
                // Every argument after the row number becomes the share message.
                popup.replayShareMessage.text = string.Join(" ", a.Skip(1));
                popup.OnSharePress();
            });
            c.Add("replayctl", "<pause|normal|fast|side|exit>", "the replay's controls: pause, normal or fast speed, the other side's view, exit", a =>
            {
                ReplayControlUI controls = ReplayControlUI.instance;
                // A replay coordinator, an existing control instance and active controls are all
                // required before any button is pressed.
                if (!(GameCoordinator.instance is ReplayGameCoordinator) || controls == null || !controls.uiDisabler.activeSelf) throw new CommandError("no replay with its controls on");
                string what = Arg(a, 0, "replayctl <pause|normal|fast|side|exit>").ToLowerInvariant();
                if (what == "pause") controls.PauseReplay();
                else if (what == "normal") controls.ReplayNormalSpeed();
                else if (what == "fast") controls.ReplayFastSpeed();
                else if (what == "side") controls.ChangeViewpointPlayer();
                else if (what == "exit") controls.ExitReplay();
                else throw new CommandError("usage: replayctl <pause|normal|fast|side|exit>");
            });

            // the headless replayer on a saved battle log
            c.Add("replayer", "<file>", "replays a saved battle log (BattleLog JSON) headless with GameReplayer on the game's battle rules and prints its result next to the log's", a =>
            {
                string file = Arg(a, 0, "replayer <file>");
                // The path is taken as given, relative to the process's working directory when not
                // absolute.
                if (!File.Exists(file)) throw new CommandError("no file " + file);
                BattleRuleset rules = RequireGame().BattleRuleset;
                if (rules == null) throw new CommandError("the battle rules are not loaded yet");
                // The log is read whole and deserialised with Json.NET into a BattleLog.
                BattleLog log = JsonConvert.DeserializeObject<BattleLog>(File.ReadAllText(file));
                GameReplayer replayer = new GameReplayer();
                // When ReplayGame returns false, its errors have already been printed through the
                // callback and nothing else is shown.
                if (!replayer.ReplayGame(log, rules, false, error => c.Print("replayer: " + error))) return;
                // The replayer's completion reason, winner, points and last frame are printed next
                // to the log header's own values, so any mismatch shows on one line. Invariant
                // culture keeps the numbers free of locale formats.
                c.Print(string.Format(CultureInfo.InvariantCulture, "replayed {0}: {1}, winner {2}, points {3}-{4}, last frame {5} (the log: {6}, winner {7}, points {8}-{9}, last frame {10})",
                    log.header.matchGUID, replayer.completionInfo.completedReason, replayer.completionInfo.winner, replayer.completionInfo.player0DestructionPoints, replayer.completionInfo.player1DestructionPoints, replayer.lastSimulationFrame,
                    log.header.completionReason, log.header.winningPlayer, log.header.player0DestructionPoints, log.header.player1DestructionPoints, log.lastSimulationFrame));
            });

            // inside a battle: the touches
            c.Add("spawn", "<slot> [player]", "presses a troop button (0-3) of the battle screen (hot-seat: of player 0 or 1)", a =>
            {
                // The optional player number sits at index 1, after the slot.
                GameplayUI ui = RequireBattleUI(a, 1);
                int slot = IntArg(a, 0, "spawn <slot> [player]");
                if (slot < 0 || slot >= ui.spawnButtons.Length) throw new CommandError("troop slots are 0-" + (ui.spawnButtons.Length - 1));
                SpawnUnitButton button = ui.spawnButtons[slot];
                // A button that is disabled or not interactable is refused before it is pressed.
                if (!button.myButton.enabled || !button.myButton.interactable) throw new CommandError("troop button " + slot + " is not active now");
                // The non-public cooldownReady field is read by reflection before the press,
                // because the press can change it. The value decides whether success or the mana
                // refusal is printed.
                bool ready = (bool)typeof(SpawnUnitButton).GetField("cooldownReady", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(button);
                button.SpawnOnButtonPress();
                c.Print(ready ? "recruiting " + button.unitId : "refused: " + button.unitId + " needs more mana (the battle screen shows the low-mana warning)");
            });
            c.Add("play", "<slot> <x> <z> [player]", "taps a card of the hand (0-2), then the field at ground point x z (metres; player 0's castle at z -70, player 1's at 70)", a =>
            {
                GameplayUI ui = RequireBattleUI(a, 3);
                string usage = "play <slot> <x> <z> [player]";
                int slot = IntArg(a, 0, usage);
                float x = FloatArg(a, 1, usage), z = FloatArg(a, 2, usage);
                if (slot < 0 || slot >= ui.cardDisplays.Length) throw new CommandError("hand slots are 0-" + (ui.cardDisplays.Length - 1));
                CardUI card = ui.cardDisplays[slot];
                // A card that is hidden or not interactable is refused before any tap.
                if (!card.interactable || !card.gameObject.activeInHierarchy) throw new CommandError("card " + slot + " cannot be tapped now");
                // Another card left staged (one the mana did not cover) is tapped again first: that puts it back.
                CardUI staged = ui.cardDisplays.FirstOrDefault(d => d.isStaged && d != card);
                // OnPointerUp with no event data stands in for the release of a tap on that card.
                if (staged != null) staged.OnPointerUp(null);
                // A card that is already staged is not tapped again, since a second tap would put
                // it back instead of playing it.
                if (!card.isStaged) card.OnPointerUp(null);
                // If the card is still not staged after the tap, the command reports why it may
                // have been refused: a replay, or another card that stayed staged.
                if (!card.isStaged)
                {
                    c.Print("refused: the card did not take the tap" + (GameCoordinator.instance is ReplayGameCoordinator ? " (a replay takes no touches)"
                        : staged != null && staged.isStaged ? " (" + staged.cardId + " is still staged: its play is on its way)" : ""));
                    return;
                }
                // Mana is checked before the field tap, because playing the card changes the mana
                // the check reads.
                bool enough = card.HaveManaForCard();
                // The field is tapped where the camera looks down on the ground point.
                ui.PlayfieldClicked(new Vector2(x, z));
                c.Print(enough ? "playing " + card.cardId + " at " + x.ToString(CultureInfo.InvariantCulture) + " " + z.ToString(CultureInfo.InvariantCulture)
                    : "refused: " + card.cardId + " costs " + card.GetManaCost() + " mana (the battle screen shows the low-mana warning)");
            });
            c.Add("scroll", "<base|middle|enemy> [player]", "swipes the battle camera to the own castle, the middle or the enemy castle", a =>
            {
                GameplayUI ui = RequireBattleUI(a, 1);
                // The camera is picked by the screen's player ID, so on the hot-seat battle each
                // player's own camera moves.
                SiegeCameraControl camera = SiegeCameraControl.siegeCameras[ui.playerId];
                string where = Arg(a, 0, "scroll <base|middle|enemy>").ToLowerInvariant();
                // Each target gets the same 0.5f argument.
                if (where == "base") camera.MoveToPlayerCastle(0.5f);
                else if (where == "middle") camera.MoveToCenter(0.5f);
                else if (where == "enemy") camera.MoveToOpponentCastle(0.5f);
                else throw new CommandError("usage: scroll <base|middle|enemy>");
            });
            c.Add("emote", "<index> [player]", "the battle screen's emote button, then an emote of its grid (0 Grin, 1 Laugh, 2 Tongue, 3 ThumbsUp, 4 Wink, 5 Cool, 6 Sleeping, 7 Meh, 8 Shocked, 9 Cry, 10 Angry)", a =>
            {
                GameplayUI ui = RequireEmoteUI(a, 1);
                int index = IntArg(a, 0, "emote <index> [player]");
                // The index must be a defined EmoteEmotion and must fall inside the grid's
                // children. The error's range comes from the count of enum values.
                if (!Enum.IsDefined(typeof(EmoteEmotion), index) || index >= ui.emoteButtonGrid.childCount) throw new CommandError("emotes are 0-" + (Enum.GetValues(typeof(EmoteEmotion)).Length - 1));
                // A closed grid is opened first through the emote button.
                if (!ui.emoteButtonGrid.gameObject.activeSelf) ui.OnEmoteSelectionPress();
                // If the grid is still closed after that, it has not opened yet (on the end screen
                // its button slides up first), so no emote is pressed this time.
                if (!ui.emoteButtonGrid.gameObject.activeSelf)
                {
                    c.Print("the end screen's emote grid opens once its button has slid up: emote again");
                    return;
                }
                // The grid's child at the index is taken as that emotion's button.
                ui.emoteButtonGrid.GetChild(index).GetComponent<EmoteButton>().OnPress();
            });
            c.Add("mute", "[player]", "the battle screen's emote mute button: the opponent's emotes are no longer shown (again to unmute)", a =>
            {
                GameplayUI ui = RequireEmoteUI(a, 0);
                ui.OnEmoteMutePress();
                // The non-public muteEmotes field is read by reflection after the press, so the
                // printed state is the new one.
                bool muted = (bool)typeof(GameplayUI).GetField("muteEmotes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui);
                c.Print(muted ? "the opponent's emotes are muted" : "the opponent's emotes are shown");
            });
            c.Add("continue", "[player]", "the end screen's close button (then the rewards screen takes the player back to the menu)", a =>
            {
                // OpenEndScreen returns null unless the end screen and its close button are both
                // up.
                EndGameUI end = OpenEndScreen(a.Length > 0 ? IntArg(a, 0, "continue [player]") : 0);
                if (end == null) throw new CommandError("no end screen on");
                end.CloseEndGameUI();
            });
            c.Add("exit", "", "leaves a trainer battle through its exit button (TrainerControlUI.ExitTrainer)", a =>
            {
                // The coordinator must be a trainer one, and the trainer controls must exist and
                // be active.
                if (!(GameCoordinator.instance is TrainerGameCoordinator) || TrainerControlUI.instance == null || !TrainerControlUI.instance.uiDisabler.activeSelf)
                    throw new CommandError("no trainer battle with its exit button on");
                TrainerControlUI.instance.ExitTrainer();
            });
        }

        /// <summary>The challenge a challenges page entry shows (its rule, which the entry keeps to itself).</summary>
        static ChallengeRule EntryRule(ChallengeEntryUI row)
        {
            // The non-public field "rule" is read by reflection, because the entry does not expose
            // it.
            return (ChallengeRule)typeof(ChallengeEntryUI).GetField("rule", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row);
        }

        /// <summary>
        /// Builds one line from the popup's labels and the rule's one-time rewards. The reward
        /// icons and amount labels are read by the same index as the rule's rewards.
        /// </summary>
        void PrintChallengeInfo(ChallengeInfoPopup popup)
        {
            ChallengeRule rule = popup.challengeRule;
            SpriteManager art = SpriteManager.instance;
            List<string> once = new List<string>();
            for (int i = 0; i < rule.OneTimeRewards.Count; i++)
            {
                Sprite icon = popup.oneTimeRewardIcons[i].sprite;
                // Each icon's sprite is compared with SpriteManager's card, chest and gem icons in
                // turn; any other sprite is reported as gold.
                once.Add((icon == art.cardIcon ? "card" : icon == art.chestIcon ? "chest" : icon == art.gemIcon ? "gems" : "gold") + " " + popup.oneTimeRewardAmountLabels[i].text + " at " + rule.OneTimeRewards[i].WinsRequired + " wins");
            }
            // When the join button is shown, its gems label is printed, with " gems" added only
            // while the gem image is visible.
            Print(string.Format("challenge info: {0} - {1} - {2}  guaranteed {3} gold {4} cards  top {5} gold {6} cards at {7} wins  one-time rewards: {8}  {9}",
                popup.infoChallengeTitle.text, popup.infoChallengeSubtitle.text, popup.infoChallengeDescription.text, popup.guaranteedWinsCoinsLabel.text, popup.guaranteedWinsCardsLabel.text,
                popup.topWinsCoinsLabel.text, popup.topWinsCardsLabel.text, rule.MaxWins, once.Count == 0 ? "none" : string.Join(", ", once),
                !popup.joinButtonGemsContainer.transform.parent.gameObject.activeSelf ? "(no join button)" : "join: " + popup.buttonGemsLabel.text + (popup.buttonGemsImage.gameObject.activeSelf ? " gems" : "")));
        }

        /// <summary>The chest popup's draft buttons while they wait for a pick, left to right (choice 0 first).</summary>
        static List<DraftChoiceUI> DraftChoices(ChestPopupUI popup)
        {
            // An empty list comes back unless the popup is displayed. Only buttons whose button is
            // enabled count, and their order is the hierarchy order GetComponentsInChildren gives.
            return popup.disabler.IsDisplayed ? popup.draftButtonParent.GetComponentsInChildren<DraftChoiceUI>().Where(b => b.button.enabled).ToList() : new List<DraftChoiceUI>();
        }

        /// <summary>The draft choices on screen (the cards the chest popup keeps to itself), or null.</summary>
        static string DraftText(ChestPopupUI popup)
        {
            List<DraftChoiceUI> choices = DraftChoices(popup);
            if (choices.Count == 0) return null;
            // The popup's non-public cardDiffDraft is read by reflection: one list of cards per
            // choice.
            List<List<CardRewardObject>> draft = (List<List<CardRewardObject>>)typeof(ChestPopupUI).GetField("cardDiffDraft", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(popup);
            // Button i is paired with draft list i, and the first card of that list names the
            // choice. For example, it prints "0. " followed by the card ID and the button's
            // quantity text.
            return "draft: pick a card (draft <choice>): " + string.Join(", ", choices.Select((b, i) => i + ". " + draft[i][0].CardId + " " + b.quantity.text));
        }

        /// <summary>A row of the replay popup's open tab, or a CommandError.</summary>
        static ReplayDisplayItem ReplayRow(int index)
        {
            ReplayUI popup = RequireMenu().battleScreen.replayPopup;
            // The popup must be displayed with its item list built; otherwise the hint points to
            // the replays command.
            if (!popup.disabler.IsDisplayed || popup.replayDisplayItems == null) throw new CommandError("the replay popup is not open (replays)");
            // The open tab is told by whether the featured display is active.
            bool featured = popup.featuredDisplay.activeSelf;
            ReplayDisplayItem[] rows = TabRows(popup, featured);
            // The error names the tab and its row count, so an empty tab reads as "has 0 rows".
            if (index < 0 || index >= rows.Length) throw new CommandError("the " + (featured ? "featured" : "my replays") + " tab has " + rows.Length + " rows");
            return rows[index];
        }

        static ReplayDisplayItem[] TabRows(ReplayUI popup, bool featured)
        {
            // Rows belong to a tab by their parent: those under the featured container or those
            // under the replays container.
            RectTransform container = featured ? popup.featuredContainer : popup.replaysContainer;
            // A null item list is treated as empty, and destroyed or null items are skipped.
            return (popup.replayDisplayItems ?? new List<ReplayDisplayItem>()).Where(r => r != null && r.transform.parent == container).ToArray();
        }

        void PrintReplays(ReplayUI popup, bool featured)
        {
            ReplayDisplayItem[] rows = TabRows(popup, featured);
            // An empty tab is reported as none yet, since the rows arrive from the server after
            // Show.
            Print((featured ? "featured" : "my replays") + ": " + (rows.Length == 0 ? "none (yet: the list comes from the server)" : rows.Length + " rows"));
            for (int i = 0; i < rows.Length; i++)
            {
                BattleHeader h = rows[i].header;
                // Each row prints both players' names, the bracket, score and match time, and the
                // result only while its area is shown. The match GUID identifies the battle.
                Print(string.Format(CultureInfo.InvariantCulture, "  {0}: {1} vs {2}  {3}  score {4}  {5}  {6}  match {7}", i, h.players[0].GetDisplayName(), h.players[1].GetDisplayName(),
                    h.matchBracket, rows[i].scoreText.text, rows[i].resultArea.activeSelf ? rows[i].resultText.text : "(result hidden)", rows[i].matchTimeText.text, h.matchGUID));
            }
        }

        /// <summary>
        /// The battle screen of a running battle (hot-seat: the screen of the player given at
        /// args[playerArg], 0 by default), or a CommandError.
        /// </summary>
        static GameplayUI RequireBattleUI(string[] args, int playerArg)
        {
            RequirePlayer();
            GameCoordinator coordinator = GameCoordinator.instance;
            // The player number is parsed only when that argument is present; otherwise it is 0.
            int player = args.Length > playerArg ? IntArg(args, playerArg, "player 0 or 1") : 0;
            // A second player's screen exists only in the hot-seat battle, so any nonzero player
            // elsewhere is refused.
            if (player != 0 && !(coordinator is LocalGameCoordinator)) throw new CommandError("only the hot-seat battle has a second player's screen");
            GameplayUI ui = BattleUI(player);
            // A missing coordinator, simulation or screen all mean there is no battle.
            if (coordinator == null || coordinator.gameSimulationContext == null || ui == null) throw new CommandError("no battle on");
            // A battle that exists but is not running (before the gates open or after the end) is
            // refused separately.
            if (!coordinator.gameSimulationContext.gameRunning) throw new CommandError("the battle is not running (gates closed or over)");
            return ui;
        }

        /// <summary>
        /// The battle screen whose emote button is up (in the battle and on its end screen; a
        /// tutorial match hides it), or a CommandError.
        /// </summary>
        static GameplayUI RequireEmoteUI(string[] args, int playerArg)
        {
            RequirePlayer();
            // The player number is parsed as in RequireBattleUI, but a running simulation is not
            // required, so the end screen also qualifies.
            int player = args.Length > playerArg ? IntArg(args, playerArg, "player 0 or 1") : 0;
            if (player != 0 && !(GameCoordinator.instance is LocalGameCoordinator)) throw new CommandError("only the hot-seat battle has a second player's screen");
            GameplayUI ui = BattleUI(player);
            // Both the emote button's container and the grid's parent must be active. When a
            // tutorial is on, the error adds that tutorials hide the button.
            if (GameCoordinator.instance == null || ui == null || !ui.emoteButtonContainer.parent.gameObject.activeSelf || !ui.emoteButtonGrid.parent.gameObject.activeSelf)
                throw new CommandError("the battle screen shows no emote button" + (TutorialUI.activeTutorial == Tutorial.None ? "" : " (a tutorial match hides it)"));
            return ui;
        }

        /// <summary>Each frame: the emotes the battle screens show (hot-seat: both players' screens).</summary>
        void WatchEmotes()
        {
            // Player 0 is always read. Player 1 is read only in the hot-seat battle; elsewhere its
            // screen is null and its text stays empty.
            for (int player = 0; player < 2; player++)
            {
                GameplayUI ui = player == 0 || GameCoordinator.instance is LocalGameCoordinator ? BattleUI(player) : null;
                string mine = ui == null ? "" : string.Join(" ", ui.selfActiveEmotes.Select(EmoteName));
                string theirs = ui == null ? "" : string.Join(" ", ui.opponentActiveEmotes.Select(EmoteName));
                // Watch receives null when neither side shows an emote. Otherwise it gets one
                // line: for example, a Grin shown by player 1 alone reads "player 1 emotes shown:
                // mine Grin".
                Watch("emotes " + player, mine == "" && theirs == "" ? null : (player == 0 ? "" : "player 1 ") + "emotes shown: "
                    + (mine == "" ? "" : "mine " + mine) + (mine != "" && theirs != "" ? "; " : "") + (theirs == "" ? "" : "the opponent's " + theirs));
            }
        }

        /// <summary>An emote's emotion: the index of its sprite among the emote set's.</summary>
        static string EmoteName(Emote emote)
        {
            // The sprite's position in the current emote set is cast to EmoteEmotion. A sprite not
            // in the set gives -1, which prints as that number.
            return ((EmoteEmotion)SpriteManager.instance.currentEmotes.IndexOf(emote.sprite.sprite)).ToString();
        }

        /// <summary>The battle screen of this device's player (hot-seat: of player 0 or 1, the screens the battle's cameras hold).</summary>
        static GameplayUI BattleUI(int player)
        {
            LocalGameCoordinator local = GameCoordinator.instance as LocalGameCoordinator;
            // On the hot-seat battle each scene camera control holds one player's screen; an index
            // outside the array gives null.
            if (local != null) return player >= 0 && player < local.sceneCameraControls.Length ? local.sceneCameraControls[player].gameplayUI : null;
            GameMaster gm = GameMaster.instance;
            // Elsewhere the single screen is reached through the game master's pmc, and null is
            // returned if either is missing.
            return gm == null || gm.pmc == null ? null : gm.pmc.gameplayUI;
        }

        /// <summary>The end screen when its close button is up (the battle over, the button not pressed yet).</summary>
        public static EndGameUI OpenEndScreen(int player = 0)
        {
            // Without a game master there is no screen to read, so null comes back at once.
            GameplayUI ui = GameMaster.instance == null ? null : BattleUI(player);
            if (ui == null) return null;
            // The non-public endGameUI field is read by reflection.
            EndGameUI end = (EndGameUI)typeof(GameplayUI).GetField("endGameUI", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui);
            // The screen counts as open only while it and its close button group are both active.
            return end != null && end.gameObject.activeSelf && end.closeButtonGroup.gameObject.activeSelf ? end : null;
        }

        /// <summary>
        /// Prints the battle's state in stages. It stops early when there is no coordinator or no
        /// simulation; otherwise it goes on to the hand, both sides' buildings, the result and any
        /// tutorial step.
        /// </summary>
        void BattleStatus(int player)
        {
            GameCoordinator coordinator = GameCoordinator.instance;
            if (coordinator == null)
            {
                Print("no battle scene");
                return;
            }
            // The line starts with the coordinator's type name; the relay's state is added for
            // online battles.
            StringBuilder line = new StringBuilder(coordinator.GetType().Name);
            BattleRelayGameCoordinator relay = coordinator as BattleRelayGameCoordinator;
            if (relay != null) line.Append(" ").Append(relay.state);
            GameSimulationContext context = coordinator.gameSimulationContext;
            if (context == null)
            {
                Print(line.Append(", no simulation yet").ToString());
                return;
            }
            RequirePlayer();
            // The screen's player ID is used when a screen exists. Otherwise the requested number
            // stands as the player.
            int me = BattleUI(player) == null ? player : BattleUI(player).playerId;
            long frame = context.lockstepSimulation.SimulationFrame;
            // Seconds are frames divided by the frame rate: frame 900 at 30 frames per second
            // prints 30.0 s.
            line.AppendFormat(CultureInfo.InvariantCulture, "  frame {0} ({1:0.0} s)  {2}", frame, frame / (float)context.lockstepSimulation.SimulationFramesPerSecond,
                context.gameComplete ? "over" : context.gameRunning ? "running" : "gates closed");
            // A time scale of 0 is reported as the tutorial's pause.
            if (Time.timeScale == 0f) line.Append(" (paused by the tutorial)");
            // The mana shown is total mana minus spent mana, both as floats.
            line.AppendFormat(CultureInfo.InvariantCulture, "  me player {0}  mana {1:0.0}", me, context.manaManager.GetPlayerManaFloat(me) - context.manaManager.GetPlayerSpentManaFloat(me));
            Print(line.ToString());

            StringBuilder hand = new StringBuilder("  hand");
            for (int i = 0; i < GameConstants.cardsInHand; i++)
            {
                CardId card = context.deckDealer.GetCardInSlot(me, i);
                // An empty slot (CardId.None) shows cost 0 instead of looking up a rule.
                hand.AppendFormat(" {0}:{1}({2})", i, card, card == CardId.None ? 0 : context.ruleset.GetCardRule(card).ManaCost);
            }
            hand.Append("  troops");
            for (int i = 0; i < GameConstants.unitsInDeck; i++)
            {
                // The troop slots are read the same way as the hand, up to the deck's unit count.
                CardId unit = context.deckDealer.GetUnitInSlot(me, i);
                hand.AppendFormat(" {0}:{1}({2})", i, unit, unit == CardId.None ? 0 : context.ruleset.GetCardRule(unit).ManaCost);
            }
            Print(hand.ToString());

            for (int side = 0; side < 2; side++)
            {
                // Side 0 reads the red castle and towers, side 1 the blue ones.
                Unit castle = side == 0 ? context.redCastleUnit : context.blueCastleUnit;
                Unit front = side == 0 ? context.redForeTowerUnit : context.blueForeTowerUnit;
                Unit back = side == 0 ? context.redBackTowerUnit : context.blueBackTowerUnit;
                // A missing profile prints "?" in place of a name.
                PlayerProfile profile = context.playerProfiles[side];
                Print(string.Format(CultureInfo.InvariantCulture, "  player {0} {1}{2}: castle {3}  towers {4} {5}  destroyed {6}",
                    side, profile == null ? "?" : profile.GetDisplayName(), side == me ? " (me)" : "", Life(castle), Life(front), Life(back), context.playerDestructionPoints[side]));
            }
            if (context.gameComplete)
            {
                // The frame hash is printed as 16 hex digits. The continue hint appears only while
                // player 0's end screen has its close button up.
                Print(string.Format(CultureInfo.InvariantCulture, "  result: {0}, winner {1}, frame {2}, frame hash {3:x16}{4}",
                    context.gameCompletedReason, context.winner, frame, context.lockstepSimulation.frameHashValue, OpenEndScreen() != null ? "  (end screen up: continue)" : ""));
            }
            if (TutorialUI.instance != null && (TutorialUI.activeTutorial == Tutorial.TutorialFirstMatch || TutorialUI.activeTutorial == Tutorial.TutorialSecondMatch))
            {
                // The tutorial step is the non-public completedTutorialActions counter, read by
                // reflection.
                int step = (int)typeof(TutorialUI).GetField("completedTutorialActions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(TutorialUI.instance);
                // The tutorial's text is added only while its label's parent is active.
                Print("  tutorial " + TutorialUI.activeTutorial + " step " + step
                    + (TutorialUI.instance.textLabel.transform.parent.gameObject.activeSelf ? ": " + TutorialUI.instance.textLabel.text : ""));
            }
        }

        static string Life(Unit unit)
        {
            // A missing unit prints "-" so the line keeps its shape.
            if (unit == null) return "-";
            // A live unit shows its current life divided by 1000 (invariant culture); a dead one
            // shows "down".
            return unit.Alive ? (unit.unitLife.currentLife / 1000).ToString(CultureInfo.InvariantCulture) : "down";
        }
    }
}
