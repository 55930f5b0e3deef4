/*
 * Gives the owning player manaIncreasePerTick mana every tickDuration of simulated time while the
 * kingdom bonus window is open. The stats are read after base.Initialize because kingdomRule is
 * loaded there.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class ExtraManaKingdomBonus : KingdomBonusFrameHandler
    {
        private int tickDuration;
        private int manaIncreasePerTick;
        private int manaTickCooldown;

        public ExtraManaKingdomBonus() : base()
        {
        }

        public override void Initialize(GameSimulationContext context, KingdomId kingdomId, int playerIndex)
        {
            base.Initialize(context, kingdomId, playerIndex);

            this.tickDuration = kingdomRule.Stats["tickDuration"];
            this.manaIncreasePerTick = kingdomRule.Stats["manaIncreasePerTick"];

            manaTickCooldown = tickDuration;
        }

        /// <summary>
        /// The check comes before the decrement. With tickDuration 1000 and 50 per frame, the
        /// cooldown reaches 0 after 20 frames, so the first grant comes on frame 21 and later
        /// grants come every 20 frames.
        /// </summary>
        public override void OnFrameBegin()
        {
            if (manaTickCooldown <= 0)
            {
                context.manaManager.AddMana(playerIndex, manaIncreasePerTick);
                manaTickCooldown = tickDuration;
            }

            manaTickCooldown -= GameConstants.GameFrameTurnLength;
        }

        public override void OnKingdomBonusEnd()
        {
        }

        public override void OnUnitSpawn(Unit unit)
        {
        }
    }
}
