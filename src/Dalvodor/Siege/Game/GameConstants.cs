/*
 * Holds the fixed values the match simulation shares: scene indices, player and card counts, map
 * positions in Vector2Fixed coordinates, object flag bits and the predicates that test them, the
 * collision box grid, movement smoothing rates, spawn formations and lockstep timing. All fields
 * are const or static readonly. Several values depend on each other: unitBounds lines up with the
 * coordinate offsets and the box grid, and the frame and turn lengths fix the per-second counts.
 * Changing one of these means checking the others by hand.
 */
using System;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class GameConstants
    {
        public const int menuScene = 1;
        public const int relayScene = 2;
        public const int trainerScene = 3;
        public const int replayScene = 4;
        public const int noMansLandScene = 5;

        /// <summary>
        /// Per-player arrays, such as those in DeckDealer, are sized by playerCount, so 0 and 1 are
        /// the only indices into them.
        /// </summary>
        public const int playerCount = 2;
        public const int player0Index = 0;
        public const int player1Index = 1;

        /// <summary>
        /// Deck shape used by DeckDealer: four unit slots and eight spells, of which three are in
        /// hand at once, leaving five queued after the first deal.
        /// </summary>
        public const int unitsInDeck = 4;
        public const int spellsInDeck = 8;
        public const int cardsInHand = 3;

        public const long maximumMilliMana = 10000;
        /// <summary>
        /// On this scale 1000 means 1.0; PER_MIL and base1000 give the same scale as an int.
        /// </summary>
        public const long statMultiplierScale = 1000;
        /// <summary>
        /// The same thousandths scale as an int, for int arithmetic: 1000 is 100 percent.
        /// </summary>
        public const int PER_MIL = 1000;
        public const int base1000 = 1000;

        /// <summary>
        /// These are per-frame counts; at 20 game frames per second they come to 800 and 200 per
        /// second.
        /// </summary>
        public const Int32 targetSearchesPerFrame = 40;
        public const Int32 optionalTargetSearchesPerFrame = 10;

        /// <summary>
        /// Matches the front and back tower positions given for each side below.
        /// </summary>
        public const int towerCount = 2;

        /// <summary>
        /// Uses the same numbers as xCoordinateOffset and yCoordinateOffset; see there for how they
        /// line up with the box grid.
        /// </summary>
        public static readonly Vector2Fixed unitBounds = new Vector2Fixed(10000, 80000);

        /// <summary>
        /// One circular obstacle: a centre and a radius in the same units as the map positions.
        /// </summary>
        public struct NavigationBlockerDetail
        {
            public Vector2Fixed position;
            public long radius;
        }
        /// <summary>
        /// Twelve blockers, six for each half of the map. The second six repeat the first with y
        /// negated. The last two in each group also negate x, the same point reflection the tower
        /// positions use. The other pairs are symmetric in x, so either kind of mirroring gives the
        /// same set.
        /// </summary>
        public static readonly NavigationBlockerDetail[] navigationBlockerDetails =
            {
                // Blue
                new NavigationBlockerDetail() { position = new Vector2Fixed(-15000, 61000), radius = 10000 },
                new NavigationBlockerDetail() { position = new Vector2Fixed(15000, 61000), radius = 10000 },
                new NavigationBlockerDetail() { position = new Vector2Fixed(-11000, 51800), radius = 3500 },
                new NavigationBlockerDetail() { position = new Vector2Fixed(11000, 51800), radius = 3500 },
                new NavigationBlockerDetail() { position = new Vector2Fixed(-11000, 23000), radius = 3000 },
                new NavigationBlockerDetail() { position = new Vector2Fixed(11000, 44000), radius = 3000 },

                // Red
                new NavigationBlockerDetail() { position = new Vector2Fixed(-15000, -61000), radius = 10000 },
                new NavigationBlockerDetail() { position = new Vector2Fixed(15000, -61000), radius = 10000 },
                new NavigationBlockerDetail() { position = new Vector2Fixed(-11000, -51800), radius = 3500 },
                new NavigationBlockerDetail() { position = new Vector2Fixed(11000, -51800), radius = 3500 },
                new NavigationBlockerDetail() { position = new Vector2Fixed(11000, -23000), radius = 3000 },
                new NavigationBlockerDetail() { position = new Vector2Fixed(-11000, -44000), radius = 3000 }
            };

        /// <summary>
        /// Red is at negative y and blue at positive y. Each red tower is the blue one reflected
        /// through the origin: for example, blue front is at (-9000, 20000) and red front at (9000,
        /// -20000).
        /// </summary>
        public static readonly Vector2Fixed redCastlePosition = new Vector2Fixed(0, -70000);
        public static readonly Vector2Fixed redFrontTowerPosition = new Vector2Fixed(9000, -20000);
        public static readonly Vector2Fixed redBackTowerPosition = new Vector2Fixed(-9000, -41000);

        public static readonly Vector2Fixed blueCastlePosition = new Vector2Fixed(0, 70000);
        public static readonly Vector2Fixed blueFrontTowerPosition = new Vector2Fixed(-9000, 20000);
        public static readonly Vector2Fixed blueBackTowerPosition = new Vector2Fixed(9000, 41000);

        /// <summary>
        /// Bits 0-1 hold the team and bits 2-4 the physical layer; LayerMask 0x1C is OnGround |
        /// InAir | WispPhase. Search flags use the same bits to say which teams and layers a search
        /// accepts.
        /// </summary>
        [Flags]
        public enum ObjectFlags
        {
            None = 0x00,

            Team1 = 0x01,
            Team2 = 0x02,
            /// <summary>
            /// TeamMask covers both team bits, so ~TeamMask in the predicates below keeps every
            /// other bit.
            /// </summary>
            TeamMask = 0x03,

            OnGround = 0x04,
            InAir = 0x08,
            WispPhase = 0x10,
            LayerMask = 0x1C
        }

        /// <summary>
        /// Layer bits as ints, for search and avoidance flags.
        /// </summary>
        public const int FLAG_GROUND = (int)ObjectFlags.OnGround;
        public const int FLAG_FLYING = (int)ObjectFlags.InAir;

        /// <summary>
        /// Damage indices for IUnitDamage.SetDamageEffect: an effect set on a slot is applied by
        /// the ApplyDamage calls that use the same index. Index 0 is a unit's plain hit, 1 its
        /// second hit (e.g. a heavy swing or the Hydra's freeze head) and 2 its third (e.g. the
        /// Hydra's burn head or the Phantom's extra splash).
        /// </summary>
        public static class DamageEffectSlot
        {
            public const int EffectOnFear = 0;
            public const int EffectOnSplash = 1;
            public const int EffectOnAttack = 2;
        }

        /// <summary>
        /// Modes for IUnitVisualizer.SetAnimationMode. Mode 1 is a corrupted zombie lying down
        /// while it enters, and Running is the mode it acts in once it rises.
        /// </summary>
        public static class AnimationMode
        {
            public const int Running = 2;
        }

        /// <summary>
        /// Values follow declaration order, from None = 0 up to ValkyrieBuff = 30. Inserting a
        /// member anywhere but the end renumbers every later one, which changes the meaning of
        /// anything stored as an integer.
        /// </summary>
        public enum UnitEffectId
        {
            None,
            Frozen,
            Burning,
            Healing,
            NinjaBlink,
            SpawnAndDie,
            Wisp,
            Fear,
            Corrupted,
            Berserk,
            SpellImmunity,
            Stun,
            Contagion,
            DamageIncrease,
            Grow,
            Haste,
            HoldTheLine,
            Slow,
            Petrify,
            GravityWell,
            CorruptDamage,
            CorruptRadius,
            MartyrHeal,
            DamageTakenIncrease,
            Crystallize,
            BoarTowerBurn,
            Blizzard,
            Protection,
            HealingCircle,
            PortalSpawn,
            ValkyrieBuff
        }

        /// <summary>
        /// For coordinates within ±10000 in x and ±80000 in y, adding these offsets gives 0..20000
        /// and 0..160000. That is exactly boxesPerRow × boxDimension by boxesPerColumn ×
        /// boxDimension. Example: (-1000, 5000) becomes (9000, 85000), which divided by
        /// boxDimension gives 4 and 42.
        /// </summary>
        public const long xCoordinateOffset = 10000;
        public const long yCoordinateOffset = 80000;

        // The dimensions of all the boxes into which the map is divided
        public const long boxDimension = 2000;

        // The number of boxes per row
        public const int boxesPerRow = 10;

        // The number of boxes per column
        public const int boxesPerColumn = 80;

        // Objects with a radius less or equal to this limit are considered small for the purpose of coarse bucket/box collisions
        public const long maximumSmallObjectRadius = 1000;

        // Objects with a radius greater or equal to this limit are considered huge for the purpose of coarse bucket/box collisions
        public const long minimumHugeObjectRadius = 4000;

        public const bool doDistanceCheckForNeighbors = true;

        /// <summary>
        /// True only when the target shares at least one team bit and at least one non-team bit
        /// with the search flags, so a search with no team bits or no layer bits never matches.
        /// Example: search 0x06 (Team2 | OnGround) against target 0x0A (Team2 | InAir) shares team
        /// bit 0x02 but no layer bit, so it fails. Every bit outside TeamMask counts as physical
        /// here, not only the LayerMask bits.
        /// </summary>
        public static bool DoesTargetObjectMatchSearchFlags(
            int targetObjectFlags, int targetSearchFlags
        ) {
            return ((targetSearchFlags & ~((int)ObjectFlags.TeamMask)) & targetObjectFlags) != 0 &&
                ((targetSearchFlags & ((int)ObjectFlags.TeamMask)) & targetObjectFlags) != 0;
        }

        /// <summary>
        /// The team half of the test above, ignoring layers.
        /// </summary>
        public static bool DoesTargetObjectMatchTeamSearchFlags(
            int targetObjectFlags, int targetSearchFlags
        ) {
            return ((targetSearchFlags & ((int)ObjectFlags.TeamMask)) & targetObjectFlags) != 0;
        }

        /// <summary>
        /// The layer half of the test above, ignoring team; search flags with no non-team bits
        /// never match.
        /// </summary>
        public static bool DoesTargetObjectMatchPhysicalSearchFlags(
            int targetObjectFlags, int targetSearchFlags
        ) {
            return ((targetSearchFlags & ~((int)ObjectFlags.TeamMask)) & targetObjectFlags) != 0;
        }

        // The y-coordinate at which enemies should start paying attention to other enemies
        public const long enableAvoidanceY = 58000;

        // Don't update if objects are within this margin of each other
        public const long movementSlop = 250;
        public const long rotationMillidegreeSlop = 500;

        //smoothing constants
        public const int baseAccelerationRate = 1500;
        public const int baseDecelerationRate = 2000;
        public const int baseDecelDist = 3000;
        public const int baseMinMoveSpeed = 300;
        public const int titanMinMoveSpeed = 600;

        /// <summary>
        /// Nine spawn formations given as offsets; the outer index selects one. Most lists start at
        /// the centre column and alternate left then right before stepping to the next row. The
        /// first list is a 5 by 5 grid spaced 100 apart, with y running from 13200 down to 12800.
        /// Lists range from 1 to 26 entries, so an index that is valid in one list may be out of
        /// range in another.
        /// </summary>
        public static readonly Vector2Fixed[][] spawnPointOffsets = new Vector2Fixed[][]
        {
            new Vector2Fixed[]
            {
                new Vector2Fixed(0, 13200),
                new Vector2Fixed(-100, 13200),
                new Vector2Fixed(100, 13200),
                new Vector2Fixed(-200, 13200),
                new Vector2Fixed(200, 13200),
                new Vector2Fixed(0, 13100),
                new Vector2Fixed(-100, 13100),
                new Vector2Fixed(100, 13100),
                new Vector2Fixed(-200, 13100),
                new Vector2Fixed(200, 13100),
                new Vector2Fixed(0, 13000),
                new Vector2Fixed(-100, 13000),
                new Vector2Fixed(100, 13000),
                new Vector2Fixed(-200, 13000),
                new Vector2Fixed(200, 13000),
                new Vector2Fixed(0, 12900),
                new Vector2Fixed(-100, 12900),
                new Vector2Fixed(100, 12900),
                new Vector2Fixed(-200, 12900),
                new Vector2Fixed(200, 12900),
                new Vector2Fixed(0, 12800),
                new Vector2Fixed(-100, 12800),
                new Vector2Fixed(100, 12800),
                new Vector2Fixed(-200, 12800),
                new Vector2Fixed(200, 12800)
            },
            new Vector2Fixed[]
            {
                //size 1
                new Vector2Fixed(0, 9750)
            },
            new Vector2Fixed[]
            {
                //size 2
                new Vector2Fixed(0, 3100),
                new Vector2Fixed(-1600, 3100),
                new Vector2Fixed(1600, 3100),
                new Vector2Fixed(-3200, 3100),
                new Vector2Fixed(3200, 3100),
                new Vector2Fixed(0, 1500),
                new Vector2Fixed(-1600, 1500),
                new Vector2Fixed(1600, 1500),
                new Vector2Fixed(-3200, 1500),
                new Vector2Fixed(3200, 1500),
                new Vector2Fixed(0, 0),
                new Vector2Fixed(-1500, 0),
                new Vector2Fixed(1500, 0),
                new Vector2Fixed(-3000, 0),
                new Vector2Fixed(3000, 0),
                new Vector2Fixed(-4500, 1500),
                new Vector2Fixed(4500, 1500),
                new Vector2Fixed(-4500, 0),
                new Vector2Fixed(4500, 0),
                new Vector2Fixed(0, -1500),
                new Vector2Fixed(-1500, -1500),
                new Vector2Fixed(1500, -1500),
                new Vector2Fixed(-3000, -1500),
                new Vector2Fixed(3000, -1500),
                new Vector2Fixed(-4500, -1500),
                new Vector2Fixed(4500, -1500)
            },
            new Vector2Fixed[]
            {
                // size 3
                new Vector2Fixed(0, 1500),
                new Vector2Fixed(-1500, 1500),
                new Vector2Fixed(1500, 1500),
                new Vector2Fixed(-3000, 1500),
                new Vector2Fixed(3000, 1500),
                new Vector2Fixed(0, 0),
                new Vector2Fixed(-1500, 0),
                new Vector2Fixed(1500, 0),
                new Vector2Fixed(-3000, 0),
                new Vector2Fixed(3000, 0),
                new Vector2Fixed(0, -1500),
                new Vector2Fixed(-1500, -1500),
                new Vector2Fixed(1500, -1500),
                new Vector2Fixed(-3000, -1500),
                new Vector2Fixed(3000, -1500)
            },
            new Vector2Fixed[]
            {
                //size5
                new Vector2Fixed(0, 3000),
                new Vector2Fixed(-1500, 3000),
                new Vector2Fixed(1500, 3000),
                new Vector2Fixed(-3000, 3000),
                new Vector2Fixed(3000, 3000),
                new Vector2Fixed(-4500, 3000),
                new Vector2Fixed(4500, 3000),
                new Vector2Fixed(0, 1500),
                new Vector2Fixed(-1500, 1500),
                new Vector2Fixed(1500, 1500),
                new Vector2Fixed(-3000, 1500),
                new Vector2Fixed(3000, 1500),
                new Vector2Fixed(-4500, 1500),
                new Vector2Fixed(4500, 1500),
                new Vector2Fixed(0, 0),
                new Vector2Fixed(-1500, 0),
                new Vector2Fixed(1500, 0),
                new Vector2Fixed(-3000, 0),
                new Vector2Fixed(3000, 0),
                new Vector2Fixed(-4500, 0),
                new Vector2Fixed(4500, 0)
            },
            new Vector2Fixed[]
            {
                new Vector2Fixed(-1500, 1500),
                new Vector2Fixed(1500, 1500),

                new Vector2Fixed(0, 1500),
                new Vector2Fixed(0, 0),

                new Vector2Fixed(-1500, 0),
                new Vector2Fixed(1500, 0),

                new Vector2Fixed(0, -1500),
                new Vector2Fixed(-1500, -1500),
                new Vector2Fixed(1500, -1500)
            },
            new Vector2Fixed[]
            {
                new Vector2Fixed(190, 0),
                new Vector2Fixed(-190, 0),
                new Vector2Fixed(0, 560),
                new Vector2Fixed(0, -560),
                new Vector2Fixed(560, 190),
                new Vector2Fixed(-560, 190),
                new Vector2Fixed(560, -190),
                new Vector2Fixed(-560, -190),
                new Vector2Fixed(690, 0),
                new Vector2Fixed(-690, 0)
            },
            new Vector2Fixed[]
            {
                //size 8
                new Vector2Fixed(180, 0),
                new Vector2Fixed(-180, 0),
                new Vector2Fixed(0, 180),
                new Vector2Fixed(0, -180),
                new Vector2Fixed(250, 250),
                new Vector2Fixed(250, -250),
                new Vector2Fixed(-250, 250),
                new Vector2Fixed(-250, -250),
                new Vector2Fixed(440, 0),
                new Vector2Fixed(-440, 0),
                new Vector2Fixed(0, 440),
                new Vector2Fixed(0, -440),
                new Vector2Fixed(500, 250),
                new Vector2Fixed(500, -250),
                new Vector2Fixed(-500, 250),
                new Vector2Fixed(-500, -250),
                new Vector2Fixed(250, 500),
                new Vector2Fixed(250, -500),
                new Vector2Fixed(-250, 500),
                new Vector2Fixed(-250, -500)
            },
            new Vector2Fixed[]
            {
                //size10
                new Vector2Fixed(0, 400),
                new Vector2Fixed(0, -400),
                new Vector2Fixed(400, 0),
                new Vector2Fixed(-400, 0),
                new Vector2Fixed(900, 400),
                new Vector2Fixed(900, -400),
                new Vector2Fixed(-900, 400),
                new Vector2Fixed(-900, -400),
                new Vector2Fixed(400, 900),
                new Vector2Fixed(-400, 900),
                new Vector2Fixed(-400, -900),
                new Vector2Fixed(400, -900)
            }
        };

        /// <summary>
        /// Read on the statMultiplierScale, 1100 is 1.1 times, or 110 percent.
        /// </summary>
        public const Int32 autoStatMultiplier = 1100;

        /// <summary>
        /// Times are in milliseconds. A 200 lockstep turn holds 200 / 50 = 4 game frames; each
        /// second holds 1000 / 200 = 5 turns and 1000 / 50 = 20 frames. The derived counts are not
        /// computed, so changing a length means updating them by hand. The relay mode's 8 frames
        /// per turn cover 400.
        /// </summary>
        public const int LockstepTurnLength = 200;
        public const int GameFrameTurnLength = 50;
        public const int GameFramesPerLockstepTurn = 4;
        public const int LockstepsPerSecond = 5;
        public const int GameFramesPerSecond = 20;
        public const int RelayGameFramesPerLockstepTurn = 8;

        public const long spawnCycleResetMilliseconds = 1000;
    }
}
