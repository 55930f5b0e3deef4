/*
 * Checks the player's rule methods against one metaruleset read from metarules.json in the host's
 * data directory. The methods cover card level-ups paid with gold or with gems, unlocking chests
 * one at a time, the free chest timer and its cap, and deck copies. NewPlayer builds a player with
 * empty card and achievement lists and grants the cards it is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Host;
using Xunit;

namespace Siege.Tests
{
    /// <summary>
    /// The shared rules the menu jobs rest on, where they can break: card level-up costs, one chest
    /// unlocking at a time, the free chest timer and deck copies.
    /// </summary>
    public class SharedRulesTests
    {
        /// <summary>
        /// Read once per class and only read by the tests.
        /// </summary>
        static readonly MetaRuleset Rules = JsonConvert.DeserializeObject<MetaRuleset>(File.ReadAllText(Path.Combine(SiegeHost.FindDataDir(), "metarules.json")));

        static Player NewPlayer(params CardId[] cards)
        {
            Player p = new Player { PlayerProgress = new PlayerProgress { Cards = new List<Card>(), Achievements = new List<Achievement>() } };
            foreach (CardId card in cards)
            {
                // Passing true grants the card, so later lookups without the flag find it.
                p.GetCardById(card, true);
            }
            return p;
        }

        [Fact]
        public void LevelUpCardSpendsTheCardsAndGoldOrGemsForTheMissingGoldAndRefusesWithoutEnoughCards()
        {
            // Fireball gets one card and 3 gold more than the level-up needs, so the spend can be
            // checked by what is left: 1 card, 3 gold, and experience equal to the rule's
            // XPForUpgrade, since it starts at 0.
            int cost = Rules.GetNextCardUpgradeCost(CardId.Fireball, 2);
            int cards = Rules.CardLevelCounts[Rarity.Common][2];
            Player p = NewPlayer(CardId.Fireball, CardId.Haste);
            p.GetCardById(CardId.Fireball).Quantity = cards + 1;
            p.PlayerProgress.Gold = cost + 3;

            UpgradeCardPayload paid = p.LevelUpCard(Rules, CardId.Fireball, false);

            Assert.True(paid.Succeeded);
            Assert.Equal(cost, paid.goldSpent);
            Assert.Equal(3, p.PlayerProgress.Gold);
            Assert.Equal(1, p.GetCardById(CardId.Fireball).Quantity);
            Assert.Equal(2, p.GetCardById(CardId.Fireball).DisplayLevel());
            Assert.Equal(Rules.CardLevelsRule[2].XPForUpgrade, p.PlayerProgress.Experience);

            // Haste is refused here for too few cards, even with gems allowed.
            Assert.False(p.LevelUpCard(Rules, CardId.Haste, true).Succeeded);

            p.GetCardById(CardId.Haste).Quantity = cards;
            // With enough cards but only 3 gold and gems not allowed, the level-up is still
            // refused.
            Assert.False(p.LevelUpCard(Rules, CardId.Haste, false).Succeeded);
            p.PlayerProgress.Gems = 50;
            // The gem price is computed before the upgrade, while the player still holds 3 gold.
            // The upgrade then spends those 3 gold plus that many gems, leaving 0 gold.
            int gems = Rules.StoreRules.GemsRequiredForGoldBalance(cost, p.PlayerProgress);
            UpgradeCardPayload withGems = p.LevelUpCard(Rules, CardId.Haste, true);

            Assert.True(withGems.Succeeded);
            Assert.Equal(gems, withGems.gemsSpent);
            Assert.Equal(3, withGems.goldSpent);
            Assert.Equal(50 - gems, p.PlayerProgress.Gems);
            Assert.Equal(0, p.PlayerProgress.Gold);
        }

        [Fact]
        public void OnlyOneChestUnlocksAtATimeAndAnEmptySlotNever()
        {
            Player p = NewPlayer();
            ChestSlot[] slots = p.PlayerProgress.CurrentChests;
            slots[0] = new ChestSlot { Rarity = (int)ChestRarity.Silver };
            slots[1] = new ChestSlot { Rarity = (int)ChestRarity.Gold };

            // Slot 2 is empty and is refused. Slot 0 starts, and slot 1 is then held back while
            // slot 0 unlocks.
            Assert.False(p.StartUnlockChest(2, Rules));
            Assert.True(p.StartUnlockChest(0, Rules));
            Assert.False(p.StartUnlockChest(1, Rules));

            // a chest that finished unlocking no longer holds the others back
            slots[0].StartOpentime = DateTime.UtcNow.AddSeconds(-Rules.GetChestById((int)ChestRarity.Silver).SecondsToOpen - 2);
            // Setting slot 0's start back by its opening time plus two seconds makes it finished,
            // so slot 1 may start.
            Assert.True(p.StartUnlockChest(1, Rules));
        }

        [Fact]
        public void FreeChestsArmTheTimerFirstCarryTheOvershootAndStopAtTwo()
        {
            TimeSpan interval = TimeSpan.FromMinutes(Rules.ChestRewardRuleset.FreeChestMinutes);
            Player p = NewPlayer();

            // A new player's first call only arms the timer: it reports a change, grants no chest,
            // and sets the next time in the future. A second call right away changes nothing.
            Assert.True(p.ProcessFreeChests(Rules));
            Assert.Equal(0, p.FreeChestCount);
            Assert.True(p.NextFreeChest > DateTime.UtcNow);
            Assert.False(p.ProcessFreeChests(Rules));

            // Sixty minutes overdue gives one chest, and the next is due in the interval less
            // those sixty minutes, checked to within a minute either way.
            p.NextFreeChest = DateTime.UtcNow - TimeSpan.FromMinutes(60);
            Assert.True(p.ProcessFreeChests(Rules));
            Assert.Equal(1, p.FreeChestCount);
            Assert.InRange(p.NextFreeChest - DateTime.UtcNow, interval - TimeSpan.FromMinutes(61), interval - TimeSpan.FromMinutes(59));

            p.FreeChestCount = 0;
            // Overdue by a whole interval and a minute gives two chests at once. At two, both the
            // check and the processing stop reporting more.
            p.NextFreeChest = DateTime.UtcNow - interval - TimeSpan.FromMinutes(1);
            Assert.True(p.ProcessFreeChests(Rules));
            Assert.Equal(2, p.FreeChestCount);
            Assert.False(p.CheckFreeChests(Rules));
            Assert.False(p.ProcessFreeChests(Rules));
        }

        [Fact]
        public void ADeckCopyNeedsFourTroopsAndEightSpellsAllOwnedAndNoneTwice()
        {
            List<CardId> troops = new List<CardId> { CardId.Swordsman, CardId.Archer, CardId.Werewolf, CardId.Ballista };
            List<CardId> spells = new List<CardId> { CardId.Fireball, CardId.Haste, CardId.SiegeGolem, CardId.AttackTower, CardId.ManaTower, CardId.SwordsmanTower, CardId.OrcThrasher, CardId.GravityWell };
            Player p = NewPlayer(CardId.Swordsman, CardId.Archer, CardId.Werewolf, CardId.Ballista, CardId.Fireball, CardId.Haste, CardId.SiegeGolem, CardId.AttackTower, CardId.ManaTower, CardId.SwordsmanTower, CardId.OrcThrasher, CardId.GravityWell);

            Assert.True(p.CanCopyDeck(troops, spells));
            // Three troops, a repeated Swordsman, or a spell never granted (Phantom at index 7)
            // each make the copy fail.
            Assert.False(p.CanCopyDeck(troops.GetRange(0, 3), spells));
            Assert.False(p.CanCopyDeck(new List<CardId> { CardId.Swordsman, CardId.Archer, CardId.Werewolf, CardId.Swordsman }, spells));
            List<CardId> unowned = new List<CardId>(spells);
            unowned[7] = CardId.Phantom;
            Assert.False(p.CanCopyDeck(troops, unowned));
        }
    }
}
