// The start: commands of the clan jobs' leadership, settings and search buttons (17, 18): a member
// row's profile and its kick, promote, demote and message buttons, the clan's message box, the
// creation and options forms' fields, the browser's advanced search and the hub's replay rows.
// What the forms, the search options and the hub's replay popup show is printed as it changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Dalvodor.Siege.Game;
using UnityEngine;

namespace Siege.Host
{
    public partial class Commands
    {
        /// <summary>The location key whose row the region list gets pressed once it has built its rows.</summary>
        string pickLocation;

        /// <summary>
        /// Adds the clan leadership, settings, search and hub replay commands to the table. Each
        /// handler reports a problem by throwing CommandError, and Run prints that as "name:
        /// message".
        /// </summary>
        static void RegisterClans(Commands c)
        {
            // clan leadership (the clan info's member rows, the profile's clan buttons, the message box)
            c.Add("member", "<row>|kick|promote|demote|message", "taps a member row of the open clan info (its profile opens), or presses a clan button of that profile", a =>
            {
                string usage = "member <row>|kick|promote|demote|message";
                int row;
                // A numeric first argument taps a member row. Any other word falls through to the
                // profile's buttons below: "member 2" taps the second row, while "member kick"
                // presses kick.
                if (int.TryParse(Arg(a, 0, usage), NumberStyles.Integer, CultureInfo.InvariantCulture, out row))
                {
                    ClanInfoUI info = Clans().clanInfo;
                    if (!info.gameObject.activeSelf) throw new CommandError("no clan info is open (claninfo)");
                    // Rows are numbered from 1 for the user, so row 1 maps to rows[0].
                    List<ClanMemberEntryUI> rows = Rows<ClanMemberEntryUI>(info.content);
                    if (row < 1 || row > rows.Count) throw new CommandError("the clan info shows members 1.." + rows.Count);
                    rows[row - 1].OnPress();
                    // The profile is read right after the row's press in the same call. Only the
                    // clan buttons it shows at that moment are listed.
                    PlayerProfileUI opened = RequireMenu().playerProfileUI;
                    // ClanButton never returns null here, because the four words are exactly the
                    // ones it maps.
                    string[] buttons = new[] { "promote", "demote", "kick", "message" }.Where(b => ClanButton(opened, b).activeSelf).ToArray();
                    c.Print(buttons.Length == 0 ? "the profile shows no clan buttons" : "the profile's clan buttons: " + string.Join(", ", buttons));
                    return;
                }
                PlayerProfileUI profile = RequireMenu().playerProfileUI;
                string what = a[0].ToLowerInvariant();
                // ClanButton returns null for any word outside the four, and that null is the
                // usage check.
                GameObject button = ClanButton(profile, what);
                if (button == null) throw new CommandError("usage: " + usage);
                // This check comes after the null check, so a misspelt word reports the usage
                // rather than "no profile is open".
                if (!profile.disabler.IsDisplayed) throw new CommandError("no profile is open (member <row>)");
                if (!button.activeSelf) throw new CommandError("the profile shows no " + what + " button");
                if (what == "kick") profile.OnKickPress();
                else if (what == "promote") profile.OnPromotePress();
                else if (what == "demote") profile.OnDemotePress();
                else
                {
                    // A direct message only opens the box. The text is sent by a separate
                    // "message" command, which finds the box already open and uses it.
                    profile.OnDirectMessagePress();
                    c.Print("the message box is open (message <text> sends it)");
                }
            });
            c.Add("message", "[text]", "types in the open message box and presses send; with none open, the clan info's message button opens one to the whole clan first", a =>
            {
                ClanInfoUI info = Clans().clanInfo;
                // An open box is used as it stands, whether a profile's direct message opened it
                // or the clan-wide one did. ShowMessageUI runs only when no box is open.
                if (!info.messageUI.activeSelf)
                {
                    if (!info.gameObject.activeSelf) throw new CommandError("no clan info is open (claninfo)");
                    if (!info.messageButton.activeSelf) throw new CommandError("the clan info shows no message button (only your clan's leader and moderators have it)");
                    info.ShowMessageUI();
                }
                // Words are rejoined with single spaces. Commands.Split drops empty entries, so
                // "message  hi   all" sends "hi all".
                info.messageContent.text = string.Join(" ", a);
                info.SendMessage();
            });

            // clan settings (the creation form before createclan, the options screen)
            c.Add("clanoptions", "", "presses the open clan info's settings button (the clan options screen)", a =>
            {
                ClanInfoUI info = Clans().clanInfo;
                if (!info.gameObject.activeSelf) throw new CommandError("no clan info is open (claninfo)");
                if (!info.settingsButton.activeSelf) throw new CommandError("the clan info shows no settings button (only your clan's leader and moderators have it)");
                info.OnClanOptionsPress();
            });
            c.Add("clanform", "<field> ...", "sets a field of the clan options screen, or without a clan of the creation form: location <key>, recruitment|tier <up|down>, emblem <icon|border|background> <up|down>, description <text>; save presses the options' save button", a =>
            {
                string usage = "clanform location <key>|recruitment <up|down>|tier <up|down>|emblem <icon|border|background> <up|down>|description <text>|save";
                string what = Arg(a, 0, usage).ToLowerInvariant();
                // The word is checked before ClanForm runs. Without a clan, ClanForm presses the
                // browser's create tab, so a typo would otherwise switch screens.
                if (!new[] { "location", "recruitment", "tier", "emblem", "description", "save" }.Contains(what)) throw new CommandError("usage: " + usage);
                ClanCreationOptionsUI form = ClanForm();
                if (what == "location")
                {
                    // The key is validated against the region list before any press, so a bad key
                    // leaves the form untouched.
                    string key = LocationArg(a, usage, false);
                    // Pressing the location button only opens the region list. The row is pressed
                    // by WatchClans on a later frame, once the list has built its rows.
                    form.OnLocationPress();
                    c.pickLocation = key;
                }
                else if (what == "recruitment")
                {
                    if (Up(a, 1, usage)) form.OnRecruitmentIncrememntPress();
                    else form.OnRecruitmentDecrementPress();
                }
                else if (what == "tier")
                {
                    if (Up(a, 1, usage)) form.OnTierIncrememntPress();
                    else form.OnTierDecrementPress();
                }
                else if (what == "emblem")
                {
                    string part = Arg(a, 1, usage).ToLowerInvariant();
                    // Both the part and the direction are parsed before anything is pressed, so a
                    // missing or wrong word throws before the emblem picker opens.
                    bool up = Up(a, 2, usage);
                    if (part != "icon" && part != "border" && part != "background") throw new CommandError("usage: " + usage);
                    // Each call opens the picker, steps one part once and submits it, as a
                    // player's taps would. "emblem border up" moves the border one step.
                    form.ShowIconSelection();
                    if (part == "icon" && up) form.IncrementIconSelection();
                    else if (part == "icon") form.DecrementIconSelection();
                    else if (part == "border" && up) form.IncrementBorderSelection();
                    else if (part == "border") form.DecrementBorderSelection();
                    else if (up) form.IncrementBackgroundSelection();
                    else form.DecrementBackgroundSelection();
                    form.ClanIconSubmit();
                }
                else if (what == "description") form.clanDescriptionInput.text = string.Join(" ", a.Skip(1));
                else
                {
                    // The save button is expected on the options screen only. On the creation form
                    // the clan is created by createclan instead.
                    if (!form.saveButton.activeSelf) throw new CommandError("the creation form has no save button (createclan <name> creates the clan)");
                    form.OnSavePress();
                }
            });

            // the clan browser's advanced search (then clans or searchclans searches with it)
            c.Add("clanfilter", "<option> ...", "the clan browser's advanced search options: open|close, join (the clans-I-can-join cycle), sort, minmembers|maxmembers|minscore|maxscore <up|down>, location <key>", a =>
            {
                string usage = "clanfilter open|close|join|sort|minmembers <up|down>|maxmembers <up|down>|minscore <up|down>|maxscore <up|down>|location <key>";
                string what = Arg(a, 0, usage).ToLowerInvariant();
                BrowseClansUI browser = Clans().clanBrowser;
                // activeInHierarchy also fails when a parent screen is hidden, not only the
                // browser's own object.
                if (!browser.gameObject.activeInHierarchy) throw new CommandError("the clan browser is not open");
                // The advanced options container is checked first, because the open, close and
                // every other option work through it.
                if (browser.advancedOptionsContainer == null) throw new CommandError("the browser shows no advanced options row before its first search (clans)");
                if (what == "open" || what == "close")
                {
                    // Open and close only set the flag and return, without pressing anything. They
                    // are the only options allowed while the options are collapsed.
                    browser.optionsCollapsed = what == "close";
                    return;
                }
                // Every other option is refused while the options are collapsed, matching what a
                // player can reach on screen.
                if (browser.optionsCollapsed) throw new CommandError("the advanced options are collapsed (clanfilter open)");
                if (what == "join") browser.OnClansICanJoinPress();
                else if (what == "sort") browser.OnSortIncrememntPress();
                else if (what == "minmembers" && Up(a, 1, usage)) browser.OnMinMemberIncrementPress();
                else if (what == "minmembers") browser.OnMinMemberDecrementPress();
                else if (what == "maxmembers" && Up(a, 1, usage)) browser.OnMaxMemberIncrementPress();
                else if (what == "maxmembers") browser.OnMaxMemberDecrementPress();
                else if (what == "minscore" && Up(a, 1, usage)) browser.OnMinScoreIncrementPress();
                else if (what == "minscore") browser.OnMinScoreDecrementPress();
                else if (what == "maxscore" && Up(a, 1, usage)) browser.OnMaxScoreIncrementPress();
                else if (what == "maxscore") browser.OnMaxScoreDecrementPress();
                else if (what == "location")
                {
                    // The browser passes true, so "_Any" is accepted here as well as the region
                    // list's own keys.
                    string key = LocationArg(a, usage, true);
                    browser.OnLocationPress();
                    // As with the form's location, the row is pressed later by WatchClans once the
                    // list is ready.
                    c.pickLocation = key;
                }
                else throw new CommandError("usage: " + usage);
            });

            // replays shared in the clan hub (a replay row's watch and info buttons)
            c.Add("hubreplay", "<row> <watch|info>", "presses a shared replay row's watch or info button in the hub's feed (info opens the hub's replay popup)", a =>
            {
                string usage = "hubreplay <row> <watch|info>";
                // The feed's rows are gathered before the row number is parsed. The range error
                // can then name the current count, for example "1..3".
                List<ClanReplayMessageUI> rows = Rows<ClanReplayMessageUI>(Hub().content);
                int row = IntArg(a, 0, usage);
                if (row < 1 || row > rows.Count) throw new CommandError("the feed shows shared replays 1.." + rows.Count);
                string what = Arg(a, 1, usage).ToLowerInvariant();
                // "hubreplay 2 info" presses the second row's info button, which opens the hub's
                // replay popup.
                if (what == "watch") rows[row - 1].OnWatchPress();
                else if (what == "info") rows[row - 1].OnInfoPress();
                else throw new CommandError("usage: " + usage);
            });
        }

        /// <summary>A clan button of the profile by its command word, or null.</summary>
        static GameObject ClanButton(PlayerProfileUI profile, string what)
        {
            return what == "kick" ? profile.kickButton : what == "promote" ? profile.promoteButton : what == "demote" ? profile.demoteButton : what == "message" ? profile.directMessageButton : null;
        }

        /// <summary>The open clan options screen; without a clan the creation form, opened as the browser's create tab does.</summary>
        static ClanCreationOptionsUI ClanForm()
        {
            // The options screen wins whenever it is showing, so a player with a clan edits it
            // there.
            ClanUI clan = Clans();
            if (clan.clanOptions.isShowing) return clan.clanOptions;
            // A player who has a clan but has not opened the options screen is refused. Only a
            // player with no clan ID gets the creation form.
            if (!string.IsNullOrEmpty(RequirePlayer().player.ClanID)) throw new CommandError("the clan options are not open (clanoptions)");
            // Each call without a clan presses the create tab again before returning the creation
            // form.
            clan.clanBrowser.OnCreateTabPress();
            return clan.clanCreation;
        }

        static bool Up(string[] args, int index, string usage)
        {
            // The word is lower-cased, so "UP" gives true and "Down" gives false, while "left"
            // throws the usage.
            string way = Arg(args, index, usage).ToLowerInvariant();
            if (way != "up" && way != "down") throw new CommandError("usage: " + usage);
            return way == "up";
        }

        /// <summary>A key of the region list (the browser's list also offers _Any).</summary>
        static string LocationArg(string[] args, string usage, bool any)
        {
            // The key is always the second argument, after the sub-command's word, in both
            // clanform and clanfilter.
            string key = Arg(args, 1, usage);
            // A key missing from GameMaster's location code strings is refused, unless any is true
            // and the key is exactly "_Any".
            if (!GameMaster.GetLocationCodeStrings().ContainsKey(key) && !(any && key == "_Any")) throw new CommandError("the region list has no " + key + " (keys such as " + (any ? "_Any " : "") + "_International Continent_EU Country_FR)");
            return key;
        }

        /// <summary>
        /// The field is non-public, so it is looked up once through reflection and read for each
        /// region row.
        /// </summary>
        static readonly FieldInfo SelectionValue = typeof(ListSelectionEntryUI).GetField("selectionValue", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Each frame: presses the region list's row once the list has built its rows, and prints
        /// the clan forms, the browser's advanced options and the hub's replay popup as they change.
        /// </summary>
        void WatchClans(ClanUI clan)
        {
            ListSelectionUI list = clan.selectionUI;
            // A key is handled only when the region list and its entry container are both active,
            // so a key set while the list is still opening waits for a later frame.
            if (pickLocation != null && list.gameObject.activeSelf && list.entryContainer.gameObject.activeSelf)
            {
                // GetComponentsInChildren(true) also searches inactive rows. The first row whose
                // selection value equals the key is chosen.
                ListSelectionEntryUI row = list.entryContainer.GetComponentsInChildren<ListSelectionEntryUI>(true).FirstOrDefault(r => (string)SelectionValue.GetValue(r) == pickLocation);
                // The key is cleared before the press, so each location command tries once. When
                // no row matches, nothing is pressed and nothing retries.
                pickLocation = null;
                if (row != null) row.OnButtonPress();
            }
            // When both screens are showing, the options screen is described, as in ClanForm.
            ClanCreationOptionsUI form = clan.clanOptions.isShowing ? clan.clanOptions : clan.clanCreation.isShowing ? clan.clanCreation : null;
            // The emblem parts are shown as their positions in SpriteManager's icon, border and
            // background collections, found with IndexOf.
            Watch("clan form", form == null ? null : string.Format("clan form: {0}  location {1}  recruitment {2}  minimum tier {3}  emblem icon {4} border {5} background {6}  description {7}",
                form.title.text, form.locationText.text, form.recruitmentTypeLabel.text, form.minimumTierLabel.text, SpriteManager.instance.clanIcons.IndexOf(form.clanIcon.sprite),
                SpriteManager.instance.clanBorders.IndexOf(form.clanBorder.sprite), SpriteManager.instance.clanBackgrounds.IndexOf(form.clanBackground.sprite), form.clanDescriptionInput.text));
            BrowseClansUI browser = clan.clanBrowser;
            AdvancedOptionsUI options = browser.advancedOptionsContainer;
            // The text is null when the browser is off screen, the options are collapsed, or the
            // container is not built yet, which are the same cases the clanfilter command refuses.
            Watch("clan filter", !browser.gameObject.activeInHierarchy || browser.optionsCollapsed || options == null ? null : string.Format("clan search options: {0}  sort {1}  members {2}-{3}  score {4}-{5}  location {6}",
                options.canJoinLabel.text, options.sortLabel.text, options.minMembersLabel.text, options.maxMembersLabel.text, options.minScoreLabel.text, options.maxScoreLabel.text, options.locationText.text));
            ClanReplayPopupUI replay = clan.clanHub.replayPopup;
            // The two profile entries are read as the two sides. The score, the result and any
            // victory points are added only while the popup's result area is active.
            Watch("hub replay", !replay.gameObject.activeInHierarchy ? null : string.Format("hub replay: {0} vs {1}  {2}  {3}", replay.replayProfiles[0].nameText.text, replay.replayProfiles[1].nameText.text, replay.matchTimeText.text,
                replay.resultArea.activeSelf ? "score " + replay.scoreText.text + "  " + replay.resultText.text + (replay.vpArea.activeSelf ? "  victory points " + replay.vpText.text : "") : "(result hidden until watched)"));
        }
    }
}
