/*
 * Tracks one chest slot's unlock timer. The chest definition is looked up by Rarity, and
 * TimeToOpen turns StartOpentime and the current time into a remaining duration. IsUnlocked and
 * GemsToOpen are both derived from that value.
 */
using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ChestSlot
    {
        public ChestSlot()
        {
        }

        public int Rarity { get; set; }
        public int Tier { get; set; }
        public bool IsUnlocking { get; set; }
        public DateTime StartOpentime { get; set; }

        /// <summary>
        /// Chest durations get one extra second, so a slot not yet unlocking reports the full
        /// SecondsToOpen + 1.
        /// </summary>
        public TimeSpan TimeToOpen(MetaRuleset rules, Player player, DateTime currentTime)
        {
            var chest = rules.GetChestById(Rarity);
            var timeToOpen = chest.SecondsToOpen + 1;
            if (!IsUnlocking)
            {
                return TimeSpan.FromSeconds(timeToOpen);
            }


            // Rarity 10 ignores elapsed time and always reports SecondsToOpen - 1 while unlocking,
            // so it reaches zero only if SecondsToOpen is 1.
            if (Rarity == 10)
            {
                return TimeSpan.FromSeconds(timeToOpen-2);
            }
            else
            {
                var timeLeft = currentTime - StartOpentime;
                // Remaining time is clamped at zero. An elapsed time exactly equal to the duration
                // also yields zero through the subtraction.
                if (timeLeft > TimeSpan.FromSeconds(timeToOpen))
                {
                    return TimeSpan.Zero;
                }
                else
                {
                    return TimeSpan.FromSeconds(timeToOpen) - timeLeft;
                }
            }
        }

        public bool IsUnlocked(MetaRuleset rules, Player player, DateTime currentTime)
        {
            return TimeToOpen(rules, player, currentTime) == TimeSpan.Zero;
        }

        /// <summary>
        /// Divides remaining seconds by ChestOpenSecondsPerGem and rounds half away from zero,
        /// never below 1: 90 seconds at 60 per gem gives 1.5, which rounds to 2.
        /// </summary>
        public int GemsToOpen(MetaRuleset rules, Player player, DateTime currentTime)
        {
            if (Rarity == 10)
            {
                var chest = rules.GetChestById(Rarity);
                var timeToOpen = chest.SecondsToOpen;
                return Math.Max(1, (int)Math.Round(timeToOpen / (double)rules.ChestRewardRuleset.ChestOpenSecondsPerGem, 0, MidpointRounding.AwayFromZero));
            }
            else
            {
                var timeLeftD = TimeToOpen(rules, player, currentTime).TotalSeconds;
                // Takes back the extra second TimeToOpen added before pricing.
                timeLeftD = Math.Max(0, timeLeftD - 1);
                return Math.Max(1, (int)Math.Round(timeLeftD / (double)rules.ChestRewardRuleset.ChestOpenSecondsPerGem, 0, MidpointRounding.AwayFromZero));
            }
        }

        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
