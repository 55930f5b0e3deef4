/*
 * Holds the per-level tuning for the boulder, read from the rule's stat table at the card's level
 * after the radius-spell fields are set, with the roll direction chosen by player.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;


namespace Dalvodor.Siege.Game
{
    public class BoulderCardStat : RadiusSpellCardStat
    {
        public Vector2Fixed moveVector;
        /// <summary>
        /// Used per millisecond for rolling, and again as a multiplier in the push applied each
        /// step.
        /// </summary>
        public int speed;
        /// <summary>
        /// Push multipliers applied each step, for ordinary units and for titans.
        /// </summary>
        public int knockbackFactor;
        public int titanKnockbackFactor;
        /// <summary>
        /// impactDelay and damageTickDuration are in ms and are compared with BoulderCard's
        /// accumulated times.
        /// </summary>
        public int impactDelay;
        public int knockbackDuration;
        public int knockbackSpeed;
        public int damageTickDuration;
        public int damage;
        public int damageVsTitan;
        public int damageVsBuilding;
        public int explosionDamage;
        public int explosionDamageVsTitan;
        public int explosionDamageVsBuilding;
        /// <summary>
        /// Distances from the boulder centre within which a building or a titan sets off the
        /// explosion.
        /// </summary>
        public int explosionTriggerRadius;
        public int titanTriggerRadius;
        public bool explodeOnBuilding;
        public bool explodeOnTitan;
        public BoulderCardStat()
        {

        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            
            speed = rule.Stats["speed"][cardLevel];
            knockbackFactor = rule.Stats["knockbackFactor"][cardLevel];
            titanKnockbackFactor = rule.Stats["titanKnockbackFactor"][cardLevel];
            // Player 0 rolls Up and player 1 rolls Down; any other index leaves moveVector
            // unchanged.
            if (playerIndex == 0)
            {
                moveVector = Vector2Fixed.Up;
            }
            else if (playerIndex == 1)
            {
                moveVector = Vector2Fixed.Down;
            }
            damageTickDuration = rule.Stats["damageTickDuration"][cardLevel];
            damage = rule.Stats["damage"][cardLevel];
            damageVsTitan = rule.Stats["damageVsTitan"][cardLevel];
            damageVsBuilding = rule.Stats["damageVsBuilding"][cardLevel];
            explosionDamage = rule.Stats["explosionDamage"][cardLevel];
            explosionDamageVsTitan = rule.Stats["explosionDamageVsTitan"][cardLevel];
            explosionDamageVsBuilding = rule.Stats["explosionDamageVsBuilding"][cardLevel];
            explosionTriggerRadius = rule.Stats["explosionTriggerRadius"][cardLevel];
            titanTriggerRadius = rule.Stats["titanTriggerRadius"][cardLevel];
            impactDelay = rule.Stats["impactDelay"][cardLevel];
            knockbackDuration = rule.Stats["knockbackDuration"][cardLevel];
            knockbackSpeed = rule.Stats["knockbackSpeed"][cardLevel];
            // The table stores these as numbers; any nonzero value turns the trigger on.
            explodeOnBuilding = rule.Stats["explodeOnBuilding"][cardLevel] != 0;
            explodeOnTitan = rule.Stats["explodeOnTitan"][cardLevel] != 0;
        }

    }
}
