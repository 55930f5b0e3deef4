/*
 * Holds the per-level tuning for the blizzard, filled from the rule's stat table at the card's
 * level after the radius-spell fields are set.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;


namespace Dalvodor.Siege.Game
{
    public class BlizzardCardStat : RadiusSpellCardStat
    {
        public int moveSpeedMultiplierDecrease;
        public int maxMoveSpeedMultiplierDecrease;
        public int attackSpeedMultiplierDecrease;
        public int freezeDuration;
        public int freezeDamage;
        public int freezeDamageVsTitans;
        public Vector2Fixed moveVector;
        public int speed;
        public int turnSpeed;
        public int maxMoveDuration;
        public int moveRadius;
        public int minDistToDestination;
        public BlizzardCardStat()
        {

        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            moveSpeedMultiplierDecrease = rule.Stats["moveSpeedMultiplierDecrease"][cardLevel];
            maxMoveSpeedMultiplierDecrease = rule.Stats["maxMoveSpeedMultiplierDecrease"][cardLevel];
            attackSpeedMultiplierDecrease = rule.Stats["attackSpeedMultiplierDecrease"][cardLevel];
            freezeDuration = rule.Stats["freezeDuration"][cardLevel];
            freezeDamage = rule.Stats["freezeDamage"][cardLevel];
            freezeDamageVsTitans = rule.Stats["freezeDamageVsTitans"][cardLevel];
            // speed and turnSpeed are per-second rates that BlizzardCard scales by the step
            // length; turnSpeed is in millidegrees.
            speed = rule.Stats["speed"][cardLevel];
            turnSpeed = rule.Stats["turnSpeed"][cardLevel];
            // maxMoveDuration is the time in ms after which BlizzardCard picks a new destination.
            // moveRadius limits how far from the cast point destinations can lie.
            maxMoveDuration = rule.Stats["maxMoveDuration"][cardLevel];
            moveRadius = rule.Stats["moveRadius"][cardLevel];
            // Player 0 gets Up and player 1 gets Down; any other index leaves moveVector
            // unchanged.
            if (playerIndex == 0)
            {
                moveVector = Vector2Fixed.Up;
            }
            else if (playerIndex == 1)
            {
                moveVector = Vector2Fixed.Down;
            }
        }


    }
}
