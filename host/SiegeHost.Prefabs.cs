// The start: the screen prefabs the menu scene's UIFactory and MainMenuUI instantiate, as the
// project's prefab assets would hold them: the components the code looks up and the arrays it
// indexes. Everything else is left to the engine's blank placeholders.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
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
        /// The main menu prefab: MainMenuUI with its page container, footer buttons and pills, and the
        /// page prefabs it instantiates (the battle page holds the options screen with one language
        /// toggle per language).
        /// </summary>
        static GameObject MainMenuPrefab()
        {
            GameObject menu = EngineLoop.CreatePrefab("MainMenuUI", typeof(MainMenuUI));
            MainMenuUI mainMenu = menu.GetComponent<MainMenuUI>();
            mainMenu.menuContainer = (RectTransform)PrefabChild(menu, "MenuContainer").transform;
            // The footer's five page buttons and the count pills over the first four.
            mainMenu.pageButtons = PrefabChildren<MainMenuFooterButtonUI>(menu, "PageButton", 5, typeof(Image), typeof(LayoutElement));
            mainMenu.pills = new RectTransform[4];
            mainMenu.pillLabels = new TextMeshProUGUI[4];
            for (int i = 0; i < 4; i++)
            {
                mainMenu.pills[i] = (RectTransform)PrefabChild(mainMenu.pageButtons[i].gameObject, "Pill").transform;
                mainMenu.pillLabels[i] = PrefabChild(mainMenu.pills[i].gameObject, "Label", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            }

            mainMenu.headerUI = PrefabChild(menu, "Header", typeof(HeaderStatAnimationUI)).GetComponent<HeaderStatAnimationUI>();
            mainMenu.shopPrefab = ShopPrefab();
            mainMenu.battleScreenPrefab = BattleScreenPrefab();
            mainMenu.challengesScreenPrefab = ChallengesPrefab();
            mainMenu.deckBuilderPrefab = DeckBuildingPrefab();
            MenuScreenPrefabs(mainMenu);
            return menu;
        }

        /// <summary>
        /// The shop page: the four card deal slots, a new-card effect per rarity, and the bought cards
        /// that fly from the buy popup (at most 10 a purchase; a new card's flight takes a second, in
        /// which the server's answer adds the card that its end reads).
        /// </summary>
        static ShopUI ShopPrefab()
        {
            ShopUI shop = EngineLoop.CreatePrefab("ShopUI", typeof(ShopUI)).GetComponent<ShopUI>();
            shop.maxPopUpCards = 10;
            shop.popUpCardNewMoveDuration = 1f;
            foreach (string slots in new[] { "cardButtons", "shopCards", "costTexts", "cardRarities", "cardManaBlocks", "cardBacks", "cardRarityContainers", "cardLabelBackgrounds" })
            {
                Fill(shop, slots, 4);
            }
            Fill(shop, "newCardEffects", (int)Rarity.MAX);
            return shop;
        }

        /// <summary>The challenges page: its row prefab, whose fee icon and loss boxes sit in containers of their own.</summary>
        static ChallengesUI ChallengesPrefab()
        {
            ChallengesUI challenges = EngineLoop.CreatePrefab("ChallengesUI", typeof(ChallengesUI)).GetComponent<ChallengesUI>();
            ChallengeEntryUI entry = EngineLoop.CreatePrefab("ChallengeEntryUI", typeof(ChallengeEntryUI)).GetComponent<ChallengeEntryUI>();
            entry.gemImage = PrefabChild(PrefabChild(entry.gameObject, "EntryFee"), "Gem", typeof(Image)).GetComponent<Image>();
            entry.lossBoxes = new GameObject[3];
            for (int i = 0; i < entry.lossBoxes.Length; i++)
            {
                entry.lossBoxes[i] = PrefabChild(PrefabChild(entry.gameObject, "LossSlot" + i), "LossBox");
            }
            challenges.challengeEntryPrefab = entry;
            challenges.challengeScrollContent = (RectTransform)PrefabChild(PrefabChild(challenges.gameObject, "Challenges"), "Content").transform;
            challenges.specialEventScrollContent = (RectTransform)PrefabChild(PrefabChild(challenges.gameObject, "SpecialEvents"), "Content").transform;
            ChallengeScreens(challenges);
            return challenges;
        }

        /// <summary>The deck page: its spell and troop tabs, each listing the cards of its type.</summary>
        static DeckBuildingUI DeckBuildingPrefab()
        {
            DeckBuildingUI deck = EngineLoop.CreatePrefab("DeckBuildingUI", typeof(DeckBuildingUI)).GetComponent<DeckBuildingUI>();
            deck.spellTabUI = PrefabChild(deck.gameObject, "SpellTab", typeof(DeckBuildingSpellTabUI)).GetComponent<DeckBuildingSpellTabUI>();
            deck.spellTabUI.tabCardType = CardType.Spell;
            deck.warriorTabUI = PrefabChild(deck.gameObject, "TroopTab", typeof(DeckBuildingWarriorTabUI)).GetComponent<DeckBuildingWarriorTabUI>();
            deck.warriorTabUI.tabCardType = CardType.Troop;
            Fill(deck, "deckSelectionButton", 3);
            return deck;
        }

        /// <summary>The battle page with the leaderboard, the news, the replay popup and the options screen with its language toggles.</summary>
        static BattleScreenUI BattleScreenPrefab()
        {
            BattleScreenUI battleScreen = EngineLoop.CreatePrefab("BattleScreenUI", typeof(BattleScreenUI)).GetComponent<BattleScreenUI>();
            ReplayScreens(battleScreen);
            battleScreen.leaderboardUI = PrefabChild(battleScreen.gameObject, "LeaderboardUI", typeof(LeaderboardUI)).GetComponent<LeaderboardUI>();
            battleScreen.newsUI = PrefabChild(battleScreen.gameObject, "NewsUI", typeof(NewsUI)).GetComponent<NewsUI>();
            OptionsUI options = PrefabChild(battleScreen.gameObject, "OptionsUI", typeof(OptionsUI)).GetComponent<OptionsUI>();
            battleScreen.optionsUI = options;
            options.langToggles = PrefabChild(options.gameObject, "Languages", typeof(ToggleGroup)).GetComponent<ToggleGroup>();
            foreach (string code in Languages)
            {
                PrefabChild(options.langToggles.gameObject, code, typeof(Toggle), typeof(LanguageSwitch)).GetComponent<LanguageSwitch>().Language = code;
            }
            return battleScreen;
        }

        /// <summary>
        /// Fills a prefab component's array or list field with count entries: for a component element
        /// type, children of the component's object carrying it (and the other components given); for
        /// an asset type, blank assets.
        /// </summary>
        static void Fill(Component owner, string field, int count, params Type[] others)
        {
            FieldInfo f = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Type element = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
            Array items = Array.CreateInstance(element, count);
            for (int i = 0; i < count; i++)
            {
                object item;
                if (element == typeof(GameObject)) item = PrefabChild(owner.gameObject, field + i, others);
                else if (typeof(Component).IsAssignableFrom(element)) item = PrefabChild(owner.gameObject, field + i, new[] { element }.Concat(others).ToArray()).GetComponent(element);
                else item = Activator.CreateInstance(element, true);
                items.SetValue(item, i);
            }
            if (f.FieldType.IsArray)
            {
                f.SetValue(owner, items);
            }
            else
            {
                IList list = (IList)Activator.CreateInstance(f.FieldType);
                foreach (object item in items) list.Add(item);
                f.SetValue(owner, list);
            }
        }

        /// <summary>
        /// The sprite atlas's lists (SpriteManager): every list or array of art or colours gets count
        /// blank entries, enough for each card, kingdom, rarity, tier and clan emblem the code indexes.
        /// </summary>
        static void FillArt(Component owner, int count)
        {
            foreach (FieldInfo f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                Type element = f.FieldType.IsArray ? f.FieldType.GetElementType()
                    : f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>) ? f.FieldType.GetGenericArguments()[0] : null;
                if (element != null && (typeof(UnityEngine.Object).IsAssignableFrom(element) || element == typeof(Color)))
                {
                    Fill(owner, f.Name, count);
                }
            }
        }

        /// <summary>Children inside a prefab, each carrying a T (and the other components given).</summary>
        static T[] PrefabChildren<T>(GameObject prefab, string name, int count, params Type[] others) where T : Component
        {
            T[] made = new T[count];
            for (int i = 0; i < count; i++)
            {
                made[i] = PrefabChild(prefab, name + i, new[] { typeof(T) }.Concat(others).ToArray()).GetComponent<T>();
            }
            return made;
        }

        /// <summary>A child object inside a prefab.</summary>
        static GameObject PrefabChild(GameObject prefab, string name, params Type[] components)
        {
            GameObject go = EngineLoop.CreatePrefab(name, components);
            go.transform.SetParent(prefab.transform, false);
            return go;
        }

        /// <summary>A live child object of a scene object.</summary>
        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name, components);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
