/*
 * Holds the data bound to a donation request entry: the clan message, its clan, and the donation
 * count to animate from.
 */
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class DonationRequestEntryData : VirtualEntryData
    {
        public SiegeMessage Message;
        public Clan Clan;
        public bool AnimateIncrease;
        public int previousDonationCount;
        
    }
}
