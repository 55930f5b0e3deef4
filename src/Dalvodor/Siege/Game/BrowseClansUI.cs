/*
 * Drives the clan browser panel. Show sets the tabs, top edges and the blue or green colour scheme
 * depending on whether the player has a clan, and may start a default search. Searches go out as
 * web requests: a default search by the player's country or continent, a name search, or an
 * advanced filtered search. GotClans turns a result list into virtual list entries followed by one
 * advanced-options row. The other handlers step or clamp the advanced filters held in the public
 * fields and copy each value into advancedOptionsContainer, which must be set before they run;
 * OnSearchPress reads those fields when the options are expanded.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// ClearContents, Initialize, AddData and defaultEntryHeight come from VirtualListScroller.
    /// </summary>
    public class BrowseClansUI : VirtualListScroller
    {
        //member data
        public AdvancedOptionsUI advancedOptionsContainer{get;set;}

        /// <summary>
        /// Member filter bounds; the step and set handlers keep them within 1 &lt;= minMembers
        /// &lt;= maxMembers &lt;= 50.
        /// </summary>
        public int minMembers = 10;
        public int maxMembers = 40;
        /// <summary>
        /// These are indices into SharedConstants.clanScoreSearchThresholds, not scores; the
        /// handlers keep 0 &lt;= minScoreIndex &lt;= maxScoreIndex &lt;= the last index.
        /// </summary>
        public int minScoreIndex = 4;
        public int maxScoreIndex = 19;
        /// <summary>
        /// Empty until Show fills it; after that it holds a key in the form GetLocationInfo parses,
        /// such as "_Any" or "Country_" followed by a code.
        /// </summary>
        public string locationString = string.Empty;
        public Dalvodor.Siege.SharedDataDefinitions.ClanSearchSortOrder sortOrder = Dalvodor.Siege.SharedDataDefinitions.ClanSearchSortOrder.Score;
        public Dalvodor.Siege.SharedDataDefinitions.ClanRecruitmentSearch recruitmentSearch = Dalvodor.Siege.SharedDataDefinitions.ClanRecruitmentSearch.OnlyPublic;

        private const int defaultMinMembers = 10;
        private const int defaultMaxMembers = 40;
        private const int defaultMinScore = 2000;
        private const int defaultMaxScore = 9000;
        private const bool defaultIsOpenSearch = true;
        private const bool defaultIsClosedSearch = false;
        private const bool defaultIsPrivateSearch = false;

        public ClanEntryUI clanEntryPrefab;

        public InputField clanSearchInput;
        public RectTransform entryContainer;

        public RectTransform homeTabForeground;
        public RectTransform creationTabForeground;
        public RectTransform browseTabForeground;

        public GameObject rightTopEdge;
        public GameObject creationLeftTopEdge;
        public GameObject browseLeftTopEdge;
        public GameObject clanPrompt;
        public GameObject homeTab;
        public GameObject creationTab;
        public GameObject browseTab;
        public GameObject hubTab;
        public GameObject noResultsContainer;

        public Image browseTabBackground;
        public Image creationTabBackground;

        public Image loadingImage;

        /// <summary>
        /// Both lists are recoloured together whenever the panel switches between the blue scheme
        /// for a player without a clan and the green scheme.
        /// </summary>
        public List<Image> darkBackgroundImages;
        public List<Image> lightBackgroundImages;

        public Color blueLightBackground;
        public Color blueDarkBackground;

        public Color greenLightBackground;
        public Color greenDarkBackground;

        /// <summary>
        /// While true, OnSearchPress ignores the advanced fields and either searches by name or
        /// runs the default search.
        /// </summary>
        public bool optionsCollapsed = true;

        /// <summary>
        /// Set by RunDefaultSearch, so Show triggers the automatic default search only once.
        /// </summary>
        public bool initialSearchMade { get; set; }

        public void Show()
        {
            PlayerModelCoordinator commander = GameMaster.instance.pmc;

            // Defaults the location filter to the player's own country key (a code "FR" gives
            // "Country_FR") and falls back to "_Any" when no info or country code is loaded.
            if (string.IsNullOrEmpty(locationString))
            {
                var playerInfo = GameMaster.instance.pmc.player.Info;

                if (playerInfo != null && !string.IsNullOrEmpty(playerInfo.CountryCode))
                {
                    locationString = string.Format("Country_{0}", playerInfo.CountryCode);
                }
                else
                {
                    locationString = "_Any";
                }
            }
            //set up the browse clan UI based on whether or not this player is in a clan.
            if (string.IsNullOrEmpty(commander.player.ClanID))
            {
                //prompt UI to set up a clan
                clanPrompt.SetActive(true);
                // A player without a clan sees the creation and home tabs, the right-side top edge
                // and the blue scheme, with the creation tab moved first among its siblings.
                creationTab.SetActive(true);
                browseTab.SetActive(false);
                homeTab.SetActive(true);
                hubTab.SetActive(false);

                creationTab.transform.SetAsFirstSibling();

                creationLeftTopEdge.SetActive(false);
                browseLeftTopEdge.SetActive(false);
                rightTopEdge.SetActive(true);

                foreach(var image in darkBackgroundImages)
                    image.color = blueDarkBackground;

                foreach (var image in lightBackgroundImages)
                    image.color = blueLightBackground;
            }
            else
            {
                // A clan member instead gets the browse and hub tabs, with the hub moved first,
                // the browse-side top edge and the green scheme.
                clanPrompt.SetActive(false);
                creationTab.SetActive(false);
                homeTab.SetActive(false);
                browseTab.SetActive(true);
                hubTab.SetActive(true);

                hubTab.transform.SetAsFirstSibling();

                creationLeftTopEdge.SetActive(false);
                browseLeftTopEdge.SetActive(true);
                rightTopEdge.SetActive(false);

                foreach (var image in darkBackgroundImages)
                    image.color = greenDarkBackground;

                foreach (var image in lightBackgroundImages)
                    image.color = greenLightBackground;
            }

            // When offline, no search is sent and the collapse state is left as it was.
            if (!GameMaster.instance.offlineMode)
            {
                // Auto-searches only once, and only while the main menu is on the Browse tier
                // page.
                if (!initialSearchMade && GameMaster.instance.pmc.mainMenu.currentTierPage == (int)MainMenuUI.TierPage.Browse)
                {
                    RunDefaultSearch(string.Empty);
                }

                optionsCollapsed = true;
            }

            // Hidden on every show; GotClans turns it back on when a search returns nothing.
            noResultsContainer.SetActive(false);

            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Sends the default search when online, then clears the list and shows the loading image;
        /// the clearing and the loading state happen whether or not a request went out.
        /// </summary>
        public void RunDefaultSearch(string matchString)
        {
            if (!GameMaster.instance.offlineMode)
            {
                var playerInfo = GameMaster.instance.pmc.player.Info;
                // Info may not be loaded yet, as Show also allows.
                var countryCode = playerInfo != null ? playerInfo.CountryCode : null;
                var continentCode = playerInfo != null ? playerInfo.ContinentCode : null;

                // Missing codes are sent as empty strings, never as null.
                var locName = string.IsNullOrEmpty(countryCode) ? string.Empty : countryCode;
                var conName = string.IsNullOrEmpty(continentCode) ? string.Empty : continentCode;

                // Having a country code selects a Country search; without one the search is
                // International, even when a continent code is present.
                var locationType = string.IsNullOrEmpty(countryCode) ? SharedDataDefinitions.ClanLocationType.International : SharedDataDefinitions.ClanLocationType.Country;

                new SearchClansDefaultWebRequest().Send(locationType, locName, conName, Dalvodor.Siege.SharedDataDefinitions.ClanSearchSortOrder.Score);
            }

            // Removes list children except the two containers named here, which survive the clear.
            ClearContents(new List<string>() {"AdvancedSearchContainer", "NoResultsContainer"});
            noResultsContainer.SetActive(false);
            loadingImage.gameObject.SetActive(true);
            initialSearchMade = true;
        }

        /// <summary>
        /// Hides the loading image, shows the no-results container for a null or empty list, builds
        /// one ClanEntry per clan at defaultEntryHeight, and appends the advanced-options row last.
        /// </summary>
        public void GotClans(List<Dalvodor.Siege.SharedDataDefinitions.Clan> clans)
        {
            loadingImage.gameObject.SetActive(false);

            if (clans == null || clans.Count == 0)
            {
                noResultsContainer.SetActive(true);
            }

            // The no-results container is spared by name, so turning it on before clearing still
            // leaves it showing.
            ClearContents(new List<string>() { "AdvancedSearchContainer", "NoResultsContainer" });

            var viewingData = new List<VirtualEntryData>();

            if (clans != null)
            {
                foreach (var clan in clans)
                {
                    var newEntryData = new ClanEntry()
                    {
                        Pmc = GameMaster.instance.pmc,
                        Clan = clan,
                        EntryHeight = defaultEntryHeight,
                    };

                    viewingData.Add(newEntryData);
                }
            }

            // Initialize replaces the list data first; the options row is added afterwards, so it
            // comes after the clans, or stands alone when there are none.
            Initialize(viewingData);

            // Uses prefab index 1 and a fixed height of 75 instead of the clan entry layout.
            AddData(new AdvancedOptionsEntry()
            {
                EntryHeight = 75,
                UiPrefabIndex = 1,
                BrowseClansUi = this
            }, true);
        }

        /// <summary>
        /// Does nothing if clan creation is already showing; otherwise it opens creation, switches
        /// to the creation top edge, moves the home tab first among its siblings and applies the
        /// green scheme.
        /// </summary>
        public void OnCreateTabPress()
        {
            if (!GameMaster.instance.pmc.mainMenu.clanScreen.clanCreation.isShowing)
            {
                GameMaster.instance.pmc.mainMenu.clanScreen.ShowClanCreation();

                creationLeftTopEdge.SetActive(true);
                browseLeftTopEdge.SetActive(false);
                rightTopEdge.SetActive(false);

                homeTab.transform.SetAsFirstSibling();

                foreach (var image in darkBackgroundImages)
                    image.color = greenDarkBackground;

                foreach (var image in lightBackgroundImages)
                    image.color = greenLightBackground;
            }
        }

        /// <summary>
        /// Steps back one level: from clan creation to the layout for a player without a clan, from
        /// the browser to an active hub, or to the clan home screen when the player has a clan
        /// name.
        /// </summary>
        public void OnHomeTabPress()
        {
            PlayerModelCoordinator commander = GameMaster.instance.pmc;

            // first check to see if we're currently showing clan creation
            // if so, go back to the "no clan" screen
            if (commander.mainMenu.clanScreen.clanCreation.isShowing)
            {
                // Restores the same layout Show uses for a player without a clan.
                commander.mainMenu.clanScreen.clanCreation.Hide();

                creationLeftTopEdge.SetActive(false);
                browseLeftTopEdge.SetActive(false);
                rightTopEdge.SetActive(true);

                creationTab.transform.SetAsFirstSibling();

                foreach (var image in darkBackgroundImages)
                    image.color = blueDarkBackground;

                foreach (var image in lightBackgroundImages)
                    image.color = blueLightBackground;
            }
            // else, if this player is a member of a clan, and is on the browse screen, then go back to the home tab for the player's clan
            else if (commander.mainMenu.clanScreen.clanHub.gameObject.activeSelf)
            {
                // The hub is already active, so hiding this panel is enough.
                Hide();
            }
            else if (!string.IsNullOrEmpty(commander.player.ClanName))
            {
                this.Hide();
                commander.mainMenu.clanScreen.ShowHomeScreen();
            }

        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// A player without a clan ID can't close the panel this way.
        /// </summary>
        public void OnHidePress()
        {
            if (!string.IsNullOrEmpty(GameMaster.instance.pmc.player.ClanID))
            {
                Hide();
            }
        }

        /// <summary>
        /// Cycles the recruitment filter: any value below 3 steps to the next one, and 3 (the last
        /// of four) wraps to All. The label key is built from the numeric value, for example
        /// "RecruitmentSearch2".
        /// </summary>
        public void OnClansICanJoinPress()
        {
            var numEnumValues = 4;
            var valAsInt = (int)recruitmentSearch + 1;

            if (valAsInt >= numEnumValues)
            {
                recruitmentSearch = Dalvodor.Siege.SharedDataDefinitions.ClanRecruitmentSearch.All;
            }
            else
            {
                recruitmentSearch = (Dalvodor.Siege.SharedDataDefinitions.ClanRecruitmentSearch)valAsInt;
            }

            advancedOptionsContainer.canJoinLabel.text = I2.Loc.ScriptLocalization.Get(string.Format("RecruitmentSearch{0}", (int)recruitmentSearch));
        }

        /// <summary>
        /// Cycles the sort order the same way, wrapping from 3 to NameAZ, and shows the localized
        /// "SortOrder" label for the new numeric value.
        /// </summary>
        public void OnSortIncrememntPress()
        {
            var numEnumValues = 4;
            var valAsInt = (int)sortOrder + 1;

            if (valAsInt == numEnumValues)
            {
                sortOrder = Dalvodor.Siege.SharedDataDefinitions.ClanSearchSortOrder.NameAZ;
            }
            else
            {
                sortOrder = (Dalvodor.Siege.SharedDataDefinitions.ClanSearchSortOrder)valAsInt;
            }

            advancedOptionsContainer.sortLabel.text = I2.Loc.ScriptLocalization.Get(string.Format("SortOrder{0}", (int)sortOrder));
        }

        /// <summary>
        /// Steps minMembers up and wraps from maxMembers back to 1; with a maximum of 40, 39 goes
        /// to 40 and then 40 goes to 1. The label and the input are both updated so they agree.
        /// </summary>
        public void OnMinMemberIncrementPress()
        {
            if (minMembers == maxMembers)
            {
                minMembers = 1;
            }
            else
            {
                minMembers++;
            }

            advancedOptionsContainer.minMembersLabel.text = minMembers.ToString();
            advancedOptionsContainer.minMembersInput.text = minMembers.ToString();
        }

        /// <summary>
        /// Steps down and wraps from 1 to maxMembers, so the value stays within 1..maxMembers.
        /// </summary>
        public void OnMinMemberDecrementPress()
        {
            if (minMembers == 1)
            {
                minMembers = maxMembers;
            }
            else
            {
                minMembers--;
            }

            advancedOptionsContainer.minMembersLabel.text = minMembers.ToString();
            advancedOptionsContainer.minMembersInput.text = minMembers.ToString();
        }

        /// <summary>
        /// Steps maxMembers up to a hard cap of 50, then wraps to minMembers; with a minimum of 10,
        /// 50 becomes 10.
        /// </summary>
        public void OnMaxMemberIncrementPress()
        {
            if (maxMembers == 50)
            {
                maxMembers = minMembers;
            }
            else
            {
                maxMembers++;
            }

            advancedOptionsContainer.maxMembersLabel.text = maxMembers.ToString();
            advancedOptionsContainer.maxMembersInput.text = maxMembers.ToString();
        }

        /// <summary>
        /// Steps down and wraps from minMembers up to 50.
        /// </summary>
        public void OnMaxMemberDecrementPress()
        {
            if (maxMembers == minMembers)
            {
                maxMembers = 50;
            }
            else
            {
                maxMembers--;
            }

            advancedOptionsContainer.maxMembersLabel.text = maxMembers.ToString();
            advancedOptionsContainer.maxMembersInput.text = maxMembers.ToString();
        }

        /// <summary>
        /// Steps the minimum score index and wraps from maxScoreIndex to 0; the label and input
        /// show the threshold value at that index, not the index itself.
        /// </summary>
        public void OnMinScoreIncrementPress()
        {
            if (minScoreIndex == maxScoreIndex)
            {
                minScoreIndex = 0;
            }
            else
            {
                minScoreIndex++;
            }

            advancedOptionsContainer.minScoreLabel.text = Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[minScoreIndex].ToString();
            advancedOptionsContainer.minScoreInput.text = Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[minScoreIndex].ToString();
        }

        /// <summary>
        /// Wraps from 0 up to maxScoreIndex.
        /// </summary>
        public void OnMinScoreDecrementPress()
        {
            if (minScoreIndex == 0)
            {
                minScoreIndex = maxScoreIndex;
            }
            else
            {
                minScoreIndex--;
            }

            advancedOptionsContainer.minScoreLabel.text = Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[minScoreIndex].ToString();
            advancedOptionsContainer.minScoreInput.text = Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[minScoreIndex].ToString();
        }

        /// <summary>
        /// Steps the maximum score index up to the table's last entry, then wraps to minScoreIndex.
        /// </summary>
        public void OnMaxScoreIncrementPress()
        {
            if (maxScoreIndex == Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds.Length - 1)
            {
                maxScoreIndex = minScoreIndex;
            }
            else
            {
                maxScoreIndex++;
            }

            advancedOptionsContainer.maxScoreLabel.text = Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[maxScoreIndex].ToString();
            advancedOptionsContainer.maxScoreInput.text = Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[maxScoreIndex].ToString();
        }

        /// <summary>
        /// Wraps from minScoreIndex up to the table's last index.
        /// </summary>
        public void OnMaxScoreDecrementPress()
        {
            if (maxScoreIndex == minScoreIndex)
            {
                maxScoreIndex = Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds.Length - 1;
            }
            else
            {
                maxScoreIndex--;
            }

            advancedOptionsContainer.maxScoreLabel.text = Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[maxScoreIndex].ToString();
            advancedOptionsContainer.maxScoreInput.text = Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[maxScoreIndex].ToString();
        }

        /// <summary>
        /// Offers "_Any" plus every location code from GameMaster as selectable keys with display
        /// names, and reports the choice to OnLocationSelection.
        /// </summary>
        public void OnLocationPress()
        {
            var locationStrings = GameMaster.GetLocationCodeStrings();

            var data = new Dictionary<object, string>();

            data.Add("_Any", I2.Loc.ScriptLocalization.Get("_Any"));

            foreach(var pair in locationStrings)
            {
                // Dictionary.Add throws on a duplicate key, so the location codes must not repeat
                // or include "_Any".
                data.Add(pair.Key, pair.Value);
            }

            GameMaster.instance.pmc.mainMenu.clanScreen.selectionUI.Show(data, I2.Loc.ScriptLocalization.Get("SelectRegion"), OnLocationSelection);
        }

        /// <summary>
        /// Ignores any selection that isn't a string; a string key is stored as the location filter
        /// and its localized text is shown.
        /// </summary>
        public void OnLocationSelection(object locationObj)
        {
            var locationStr = locationObj as string;

            if (locationStr != null)
            {
                locationString = locationStr;
                advancedOptionsContainer.locationText.text = I2.Loc.ScriptLocalization.Get(locationString);
            }
        }

        /// <summary>
        /// Chooses between three searches: collapsed options with text run a name search over the
        /// widest filters, collapsed options with no text run the default search, and expanded
        /// options send the advanced filters.
        /// </summary>
        public void OnSearchPress()
        {
            noResultsContainer.SetActive(false);

            //check the search options
            if (optionsCollapsed)
            {
                if (!string.IsNullOrEmpty(clanSearchInput.text))
                {
                    // The widest filters are the whole score table, any location, 1 to 50 members,
                    // all recruitment types, sorted by score.
                    new SearchClansWebRequest().Send(clanSearchInput.text,
                                            Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[0],
                                            Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds.Length - 1],
                                            SharedDataDefinitions.ClanLocationType.All,
                                            string.Empty,
                                            string.Empty,
                                            1,
                                            50,
                                            true,
                                            true,
                                            true,
                                            Dalvodor.Siege.SharedDataDefinitions.ClanSearchSortOrder.Score);
                }
                else
                {
                    RunDefaultSearch(string.Empty);
                }
            }
            else
            {
                // Example: "Continent_EU" gives a Continent search with continent code "EU" and an
                // empty country.
                var locationInfo = GetLocationInfo(locationString);
                // A recruitment value of 0 sets all three flags; any other value sets only its
                // matching flag.
                var isOpenSearch = ((int)recruitmentSearch == 0 || recruitmentSearch == SharedDataDefinitions.ClanRecruitmentSearch.OnlyPublic);
                var isPrivateSearch = ((int)recruitmentSearch == 0 || recruitmentSearch == SharedDataDefinitions.ClanRecruitmentSearch.OnlyPrivate);
                var isClosedSearch = ((int)recruitmentSearch == 0 || recruitmentSearch == SharedDataDefinitions.ClanRecruitmentSearch.OnlyClosed);

                
                // Unlike the collapsed path, the text is sent as is, even when empty.
                new SearchClansWebRequest().Send(clanSearchInput.text,
                                        Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[minScoreIndex],
                                        Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[maxScoreIndex],
                                        locationInfo.Key,
                                        locationInfo.Key == SharedDataDefinitions.ClanLocationType.Country ? locationInfo.Value : string.Empty,
                                        locationInfo.Key == SharedDataDefinitions.ClanLocationType.Continent ? locationInfo.Value : string.Empty,
                                        minMembers,
                                        maxMembers,
                                        isOpenSearch,
                                        isPrivateSearch,
                                        isClosedSearch,
                                        sortOrder);
                
            }
        }

        /// <summary>
        /// Turns a location key into a search type and code: "_International" and "_Any" map
        /// directly, "Continent_X" and "Country_X" give X as the code, and any other string falls
        /// back to International with no code.
        /// </summary>
        public static KeyValuePair<SharedDataDefinitions.ClanLocationType,string> GetLocationInfo(string locationString)
        {
            if (locationString == "_International")
            {
                //international
                return new KeyValuePair<SharedDataDefinitions.ClanLocationType, string>(SharedDataDefinitions.ClanLocationType.International, string.Empty);
            }
            else if (locationString == "_Any")
            {
                return new KeyValuePair<SharedDataDefinitions.ClanLocationType, string>(SharedDataDefinitions.ClanLocationType.All, string.Empty);
            }
            else
            {
                // Only the first two '_' tokens are used, so "Country_US" gives Country and "US".
                // A "Continent" or "Country" key with no underscore throws on tokens[1], and a
                // null key throws on Split.
                var tokens = locationString.Split('_');

                switch (tokens[0])
                {
                    //location token from CountryData
                    case ("Continent"):
                        return new KeyValuePair<SharedDataDefinitions.ClanLocationType, string>(SharedDataDefinitions.ClanLocationType.Continent, tokens[1]);

                    //users might search for clans in other language countries they're not aware exist
                    case ("Country"):
                        return new KeyValuePair<SharedDataDefinitions.ClanLocationType, string>(SharedDataDefinitions.ClanLocationType.Country, tokens[1]);

                    default:
                        return new KeyValuePair<SharedDataDefinitions.ClanLocationType, string>(SharedDataDefinitions.ClanLocationType.International, string.Empty);

                }
            }
        }

        /// <summary>
        /// Clamps typed input to 1..maxMembers (with a maximum of 40, 55 becomes 40 and 0 becomes
        /// 1), then copies the result to the label and the input.
        /// </summary>
        public void OnMinPlayersSet(int value)
        {
            if (value > maxMembers)
            {
                value = maxMembers;
            }
            else if (value < 1)
            {
                value = 1;
            }

            minMembers = value;

            advancedOptionsContainer.minMembersLabel.text = minMembers.ToString();
            advancedOptionsContainer.minMembersInput.text = minMembers.ToString();
        }

        /// <summary>
        /// Clamps typed input to minMembers..50.
        /// </summary>
        public void OnMaxPlayersSet(int value)
        {
            if (value > 50)
            {
                value = 50;
            }
            else if (value < minMembers)
            {
                value = minMembers;
            }

            maxMembers = value;

            advancedOptionsContainer.maxMembersLabel.text = maxMembers.ToString();
            advancedOptionsContainer.maxMembersInput.text = maxMembers.ToString();
        }

        /// <summary>
        /// Rounds a typed score down to a threshold index no higher than maxScoreIndex, assuming
        /// the thresholds ascend; a value below the first threshold, or above the one at
        /// maxScoreIndex, falls back to index 0.
        /// </summary>
        public void OnMinScoreSet(int value)
        {
            var val = 0;

            // Example with neighbouring thresholds 1500 and 2000 at indices 3 and 4: typing 1800
            // picks 3, and typing 2000 picks 4 when checking index 3.
            for(int i = 0; i < maxScoreIndex; ++i)
            {
                //is value equal to constant index
                if (SharedConstants.clanScoreSearchThresholds[i] == value)
                {
                    val = i;
                    break;
                }

                //is value equal to the next index (meaning increment index by 1)
                if (SharedConstants.clanScoreSearchThresholds[i + 1] == value)
                {
                    val = i + 1;
                    break;
                }

                //is value not equal to either?
                if (value > SharedConstants.clanScoreSearchThresholds[i] && value < SharedConstants.clanScoreSearchThresholds[i + 1])
                {
                    val = i;
                    break;
                }
            }

            minScoreIndex = val;

            advancedOptionsContainer.minScoreLabel.text = Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[minScoreIndex].ToString();
            advancedOptionsContainer.minScoreInput.text = Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[minScoreIndex].ToString();
        }

        /// <summary>
        /// Uses the same rounding but scans the whole table; input that matches no threshold or
        /// interval, such as a value above the last threshold, keeps the current maxScoreIndex.
        /// </summary>
        public void OnMaxScoreSet(int value)
        {
            var val = maxScoreIndex;

            // Stops one entry short of the end because each step also reads entry i + 1.
            for (int i = 0; i < SharedConstants.clanScoreSearchThresholds.Length - 1; ++i)
            {
                //is value equal to constant index
                if (SharedConstants.clanScoreSearchThresholds[i] == value)
                {
                    val = i;
                    break;
                }

                //is value equal to the next index (meaning increment index by 1)
                if (SharedConstants.clanScoreSearchThresholds[i + 1] == value)
                {
                    val = i + 1;
                    break;
                }

                //is value not equal to either?
                if (value > SharedConstants.clanScoreSearchThresholds[i] && value < SharedConstants.clanScoreSearchThresholds[i + 1])
                {
                    val = i;
                    break;
                }
            }

            maxScoreIndex = val;

            advancedOptionsContainer.maxScoreLabel.text = Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[maxScoreIndex].ToString();
            advancedOptionsContainer.maxScoreInput.text = Dalvodor.Siege.SharedDataDefinitions.SharedConstants.clanScoreSearchThresholds[maxScoreIndex].ToString();
        }
    }
}
