/*
 * Wall card stats: on top of the spawn-many-units stats, reads the entrance offset and the minimum
 * gap size for the card level from the rule's stat table.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class WallCardStat : SpawnMultiUnitsCardStat
    {
        public long entranceOffsetMilliseconds;
        public int minimumGapSize;
        
        public WallCardStat() : base() { }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel) 
        {
            base.Initialize(rule, playerIndex, cardLevel);

            this.entranceOffsetMilliseconds = rule.Stats["entranceOffsetMilliseconds"][cardLevel];
            // minimumGapSize sets how many adjacent dead segments end the wall.
            this.minimumGapSize = rule.Stats["minimumGapSize"][cardLevel];
        }
    }
}
