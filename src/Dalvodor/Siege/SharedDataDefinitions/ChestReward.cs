/*
 * Holds the contents of an opened chest (gold, gems, fixed card grants and optional draft choice
 * sets) and credits them to a Player. When CardRewardChoices has entries, ApplyRewardsToPlayer
 * credits nothing and instead queues the whole object on the player's PendingDraftRewards.
 * ApplyDraftChoices later credits gold, gems, the picked cards and the fixed CardRewards in one
 * pass. Without choice sets, ApplyRewardsToPlayer credits everything at once. The private helpers
 * fill CardRewards with fixed tutorial grants, pick a weighted option rule, and reorder rewards by
 * rarity priority.
 */
using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ChestReward
    {
        /// <summary>
        /// Errors and CardRewards start as empty lists. CardRewardChoices stays null until it is
        /// set, and the apply methods treat null the same as empty.
        /// </summary>
        public ChestReward()
        {
            Errors = new List<string>();
            CardRewards = new List<CardRewardObject>();
        }

        public int Gold { get; set; }
        public int Gems { get; set; }
        public List<CardRewardObject> CardRewards { get; set; }
        /// <summary>
        /// The outer index picks one option set and the inner index picks a slot, so
        /// ApplyDraftChoices reads CardRewardChoices[choice][slot]. SortRewards expects every inner
        /// list to have as many entries as the first.
        /// </summary>
        public List<List<CardRewardObject>> CardRewardChoices { get; set; }
        public int GemsSpent { get; set; }

        public List<string> Errors { get; set; }

        /// <summary>
        /// Grants Swordsman and Fireball with the copy count their rarity's CardLevelCounts row
        /// holds at the Intermediate level index. It also adds OrcThrasher with zero copies and
        /// NewCard set, which marks it new without adding copies.
        /// </summary>
        private void CreateTutorialOneCardRewards(MetaRuleset rules, Player player)
        {
            var swordsmanRule = rules.GetCardRule(CardId.Swordsman);
            var swordsmanCount = rules.CardLevelCounts[swordsmanRule.Rarity][(int)CardLevel.Intermediate];
            var cardAward = new CardRewardObject
            {
                CardId = CardId.Swordsman,
                Quantity = swordsmanCount,
                Rarity = swordsmanRule.Rarity
            };
            CardRewards.Add(cardAward);

            var fireballRule = rules.GetCardRule(CardId.Fireball);
            var fireballCount = rules.CardLevelCounts[fireballRule.Rarity][(int)CardLevel.Intermediate];
            cardAward = new CardRewardObject
            {
                CardId = CardId.Fireball,
                Quantity = fireballCount,
                Rarity = fireballRule.Rarity
            };
            CardRewards.Add(cardAward);

            var OrcThrasherRule = rules.GetCardRule(CardId.OrcThrasher);
            cardAward = new CardRewardObject
            {
                CardId = CardId.OrcThrasher,
                Quantity = 0,
                NewCard = true,
                Rarity = OrcThrasherRule.Rarity
            };
            CardRewards.Add(cardAward);
        }

        /// <summary>
        /// Adds Sorcerer and GravityWell as zero-copy grants flagged NewCard, so crediting them
        /// through the apply methods changes no quantities.
        /// </summary>
        private void CreateTutorialTwoCardRewards(MetaRuleset rules)
        {
            var sorcererRule = rules.GetCardRule(CardId.Sorcerer);
            var cardAward = new CardRewardObject
            {
                CardId = CardId.Sorcerer,
                Quantity = 0,
                NewCard = true,
                Rarity = sorcererRule.Rarity
            };
            cardAward.CardId = CardId.Sorcerer;
            cardAward.Quantity = 0;
            cardAward.NewCard = true;
            CardRewards.Add(cardAward);

            var gravityWellRule = rules.GetCardRule(CardId.GravityWell);
            cardAward = new CardRewardObject
            {
                CardId = CardId.GravityWell,
                Quantity = 0,
                NewCard = true,
                Rarity = gravityWellRule.Rarity
            };
            cardAward.CardId = CardId.GravityWell;
            cardAward.Quantity = 0;
            cardAward.NewCard = true;
            CardRewards.Add(cardAward);
        }

        /// <summary>
        /// Weighted pick: rolls 0 to totalWeight-1, then subtracts each option's RewardChance until
        /// the roll falls below one. With chances 50, 30, 20 and a roll of 65: 65 is not below 50,
        /// leaving 15, which is below 30, so the second option wins. Returns null if the list is
        /// empty or if the roll outlasts the summed chances, which happens when totalWeight exceeds
        /// that sum.
        /// </summary>
        private static ChestRewardOptionRule ChooseAReward(List<ChestRewardOptionRule> possibleRewards, int totalWeight, Random _rnd)
        {
            var dieRoll = _rnd.Next(0, totalWeight);

            ChestRewardOptionRule reward = null;
            foreach (var rewardPossibility in possibleRewards)
            {
                if (dieRoll < rewardPossibility.RewardChance)
                {
                    reward = rewardPossibility;
                    break;
                }
                else
                {
                    dieRoll -= rewardPossibility.RewardChance;
                }
            }

            return reward;
        }

        public void ApplyRewardsToPlayer(Player p)
        {
            // Draft rewards are deferred: the whole object, gold and gems included, waits on the
            // player until choices arrive, so nothing is credited here.
            if (CardRewardChoices != null && CardRewardChoices.Count > 0)
            {
                if (p.PendingDraftRewards == null)
                {
                    p.PendingDraftRewards = new List<ChestReward>();
                }
                p.PendingDraftRewards.Add(this);
                return;
            }
            
            // Gold and gems are credited before the null check, so a reward with no card list
            // still pays out currency.
            p.PlayerProgress.Gold += Gold;
            p.PlayerProgress.Gems += Gems;

            if (CardRewards == null)
            {
                return;
            }

            // Quantity and TotalReceived grow by the same amount; zero-quantity grants leave both
            // unchanged.
            foreach (var cardReward in CardRewards)
            {
                var playerCard = p.GetCardById(cardReward.CardId, true);
                playerCard.Quantity += cardReward.Quantity;
                playerCard.TotalReceived += cardReward.Quantity;
            }
        }

        /// <summary>
        /// Finishes a deferred draft reward by crediting gold and gems, then the picked cards, then
        /// the fixed CardRewards. Gold and gems are paid even when there are no choice sets.
        /// </summary>
        public void ApplyDraftChoices(List<int> choices, Player p)
        {
            p.PlayerProgress.Gold += Gold;
            p.PlayerProgress.Gems += Gems;

            if (CardRewardChoices == null || CardRewardChoices.Count == 0)
            {
                return;
            }

            // choices[i] names the option set for slot i, so choices [1, 0] take
            // CardRewardChoices[1][0] and CardRewardChoices[0][1]. The loop stops at the first
            // index out of range. Cards from earlier slots stay credited, and the fixed
            // CardRewards are still applied afterwards.
            for(int i=0; i<choices.Count; i++)
            {
                var choice = choices[i];
                if (choice < CardRewardChoices.Count && i < CardRewardChoices[choice].Count)
                {
                    var cardReward = CardRewardChoices[choice][i];
                    var playerCard = p.GetCardById(cardReward.CardId, true);
                    playerCard.Quantity += cardReward.Quantity;
                    playerCard.TotalReceived += cardReward.Quantity;
                }
                else
                {
                    break;
                }
            }

            if (CardRewards == null)
            {
                return;
            }

            foreach (var cardReward in CardRewards)
            {
                var playerCard = p.GetCardById(cardReward.CardId, true);
                playerCard.Quantity += cardReward.Quantity;
                playerCard.TotalReceived += cardReward.Quantity;
            }
        }

        /// <summary>
        /// Orders CardRewards ascending by the priority SharedConstants.ToRarityPriority gives,
        /// after a first pass by quantity. Rarity comes from the card rule looked up by CardId, not
        /// from the reward's stored Rarity.
        /// </summary>
        private void SortRewards(MetaRuleset rules)
        {
            if(CardRewards != null)
            {
                CardRewards.Sort((rewardA, rewardB) => rewardA.Quantity.CompareTo(rewardB.Quantity));
                CardRewards.Sort((rewardA, rewardB) =>
                {
                    MetaCardRule rarityA = rules.GetCardRule(rewardA.CardId);
                    MetaCardRule rarityB = rules.GetCardRule(rewardB.CardId);
                    return SharedConstants.ToRarityPriority(rarityA.Rarity).CompareTo(SharedConstants.ToRarityPriority(rarityB.Rarity));
                });
            }
            // Choice sets are reordered by slot, not by set. Slots are gathered into columns
            // (column j holds entry j of every set), and the columns are sorted by the quantity
            // and then the rarity of their entry from the first set. The columns are then written
            // back, so all sets move their slots together: with sets [a0, a1] and [b0, b1], if a1
            // ranks ahead of a0, both sets become [a1, a0] and [b1, b0].
            if(CardRewardChoices != null && CardRewardChoices.Count > 0)
            {
                List<List<CardRewardObject>> sortedChoices = new List<List<CardRewardObject>>();
                // The column count comes from the first set's length.
                for (int i = 0; i < CardRewardChoices[0].Count; i++)
                {
                    sortedChoices.Add(new List<CardRewardObject>());
                }
                for(int i = 0; i < CardRewardChoices.Count; i++)
                {
                    for(int j=0; j<CardRewardChoices[i].Count; j++)
                    {
                        sortedChoices[j].Add(CardRewardChoices[i][j]);
                    }
                }
                sortedChoices.Sort((rewardA, rewardB) => rewardA[0].Quantity.CompareTo(rewardB[0].Quantity));
                sortedChoices.Sort((rewardA, rewardB) =>
                {
                    MetaCardRule rarityA = rules.GetCardRule(rewardA[0].CardId);
                    MetaCardRule rarityB = rules.GetCardRule(rewardB[0].CardId);
                    return SharedConstants.ToRarityPriority(rarityA.Rarity).CompareTo(SharedConstants.ToRarityPriority(rarityB.Rarity));
                });
                for (int i = 0; i < sortedChoices.Count; i++)
                {
                    for(int j = 0; j<sortedChoices[i].Count; j++)
                    {
                        CardRewardChoices[j][i] = sortedChoices[i][j];
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the whole reward, Errors included, to JSON with Newtonsoft.Json.
        /// </summary>
        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

    }
}
