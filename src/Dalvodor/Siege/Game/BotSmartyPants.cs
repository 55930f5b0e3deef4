/*
 * Computer opponent that, on each simulation frame, decides whether to spawn a unit or play a
 * card, picks where the card goes, and issues the action through the command forwarder. ThinkFrame
 * first updates the tower and castle event flags that feed the emote AI. It then does nothing
 * until nextActionSimulationFrame. After that, PickNextAction chooses a slot and a mana threshold,
 * and once mana reaches it the action is issued, with a Find* method supplying the card's target.
 * Waits are computed in milliseconds and divided by 50 to become frames. DisplayTier widens the
 * delays, mana padding and aim error at low tiers, and the human's win count adds extra waiting
 * and caps titan cards. LoadNextEmote stores an emote that ThinkFrame sends once its frame
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class BotSmartyPants : BotBase
    {
        /// <summary>
        /// Base pause after a spawn, in milliseconds; ThinkFrame adds a random part and the gimp
        /// wait, then divides the sum by 50 to get frames.
        /// </summary>
        const int millisecondWaitAfterSpawningUnit = 200;
        /// <summary>
        /// Base pause after a card is actually played; it is used the same way as the spawn pause.
        /// </summary>
        const int millisecondWaitAfterCastingSpell = 1000;
        /// <summary>
        /// Both castles' currentLifeFraction is compared against this in CheckBuildingState; either
        /// one falling below it raises the MatchEnd emote event once.
        /// </summary>
        const long castleLossThreshhold = 50;
        const long gameStartEventDelay = 500;

        /// <summary>
        /// Exclusive bound of the random extra delay in ms, max(9 - DisplayTier, 1) * 100: tier 3
        /// gives 600, and tier 9 or higher gives 100.
        /// </summary>
        int millisecondExtraWaitRange;

        /// <summary>
        /// Handicap from 0 to 5 based on the human player's wins; it lengthens every post-action
        /// wait and restricts titan cards in PickNextAction.
        /// </summary>
        int AIGimpLevel = 0;
        int millisecondExtraGimpWait = 0;

        public BotSmartyPants(GameSimulationContext c, ICommandForwarder commandForwarder) : base(c, commandForwarder)
        {
            // The first action comes no earlier than frame 30 to 79: 1500 to 3999 ms, divided by
            // 50.
            nextActionSimulationFrame = (1500 + rng.Next(2500)) / 50;

            // Smaller displaytiers = longer waits
            millisecondExtraWaitRange = Math.Max(9 - DisplayTier, 1) * 100;

            // The emote AI receives this bot at creation; CheckBuildingState and EmoteReceived
            // feed it events.
            emoteAI = new BotEmoteAI();
            emoteAI.Initialize(this);

            // Fewer than 5 wins gives gimp level 5 - wins (0 wins gives 5, 4 wins gives 1). Each
            // level adds 1500 ms to every wait, so level 5 adds 7500 ms, or 150 frames.
            int wins = HumanPlayerProfile.Wins;
            AIGimpLevel = (wins < 5) ? (5-wins) : 0;
            millisecondExtraGimpWait = AIGimpLevel * 1500;
        }

        /// <summary>
        /// Slot index of the pending action, or -1 when none is picked; ThinkFrame resets it after
        /// every attempt, so the next due frame picks afresh.
        /// </summary>
        int nextActionIndex = -1;

        public enum NextActionType { Warrior, Card };
        NextActionType nextActionType;
        CardId nextActionCardId;
        /// <summary>
        /// Mana the bot waits for before acting: the card's cost, raised to a random padding value
        /// in PickNextAction.
        /// </summary>
        long nextActionManaNeeded;

        /// <summary>
        /// Absolute simulation frame before which no spawn or card is issued; only a pending emote
        /// can fire earlier.
        /// </summary>
        long nextActionSimulationFrame;

        /// <summary>
        /// Frame at which loadedEmoteIndex is sent; the index stays -1 while nothing is pending.
        /// </summary>
        long nextEmoteSimulationFrame;
        int loadedEmoteIndex = -1;
        const int laughEmoteTargetAmount = 10;

        BotEmoteAI emoteAI;

        string nextActionName { get { return nextActionType == NextActionType.Card ? "cast" : "spawn"; } }
        string nextActionNameIC { get { return nextActionType == NextActionType.Card ? "Cast" : "Spawn"; } }

        /// <summary>
        /// If mana is short when an action is due, the picked action is kept and only the emote
        /// check runs, so the bot retries on every later frame until it can pay.
        /// </summary>
        public override void ThinkFrame()
        {
            // Runs before the wait check, so tower and castle events are noticed on every frame
            // and not only on action frames.
            CheckBuildingState();

            if (context.lockstepSimulation.SimulationFrame < nextActionSimulationFrame)
            {
                if (loadedEmoteIndex >= 0 && context.lockstepSimulation.SimulationFrame >= nextEmoteSimulationFrame)
                {
                    context.networkMessenger.SendEmoteMessage(context.lockstepSimulation.LockStepTurnID, loadedEmoteIndex);
                    loadedEmoteIndex = -1;
                }
                return;
            }
            // An action picked earlier but still unaffordable is kept, so the bot does not reroll
            // while saving mana.
            if (nextActionIndex == -1)
            {
                PickNextAction();
            }
            if (nextActionManaNeeded <= Mana)
            {
                if (nextActionType == NextActionType.Warrior)
                {
                    commandForwarder.PlayerActionSpawnUnit(nextActionIndex);
                    // Example: a range of 200 with a roll of 150 and gimp 0 gives (200 + 0 + 150)
                    // / 50 = 7 frames of wait.
                    nextActionSimulationFrame = context.lockstepSimulation.SimulationFrame + (millisecondWaitAfterSpawningUnit + rng.Next(millisecondExtraWaitRange) + millisecondExtraGimpWait) / 50;
                }
                else
                {
                    SpellTarget target = new SpellTarget();
                    int difficultyGimp = 0;
                    // Reads the card in the slot at cast time, so the target search below matches
                    // the card that PlayerActionPlayCard plays.
                    nextActionCardId = CardInSlot(nextActionIndex);
                    // Each card family has its own target finder; every finder returns a default
                    // SpellTarget with a null targetUnit when it finds nothing.
                    switch (nextActionCardId)
                    {
                        case CardId.Retreat:
                        case CardId.HealingRay:
                        case CardId.HealingCircle:
                            target = FindUnitToHeal();
                            break;
                        case CardId.ArcaneAegis:
                        case CardId.Haste:
                        case CardId.Grow:
                        case CardId.Enrage:
                        case CardId.Protection:
                            target = FindUnitToSupercharge();
                            break;
                        case CardId.HoldTheLine:
                        case CardId.Reinforce:
                            target = FindBuildingToSupercharge();
                            break;
                        case CardId.ManaTower:
                            target = FindBuildingSafeArea();
                            break;
                        case CardId.AttackTower:
                        case CardId.Portal:
                        case CardId.Landmines:
                            target = FindBuildingAttackArea();
                            break;
                        case CardId.Wall:
                            target = FindBuildingDefenseArea();
                            break;
                        case CardId.Martyr:
                        case CardId.FireElemental:
                        case CardId.Phantom:
                        case CardId.ManaTroll:
                        case CardId.WindElemental:
                        case CardId.Hydra:
                        case CardId.OrcThrasher:
                        case CardId.SiegeGolem:
                        case CardId.MonkeyKing:
                            target = FindTitanSpawnArea();
                            break;
                        case CardId.TitanKiller:
                            target = FindGoodTargetToHurt();
                            // TitanKiller gets a spread factor of at least 300 instead of the
                            // tier-based 1 to 8, giving a much wider aim error.
                            difficultyGimp = 300;
                            break;
                        default:
                            target = FindGoodTargetToHurt();
                            break;
                    }

                    // With no target, nothing is played and no new wait is set; nextActionIndex
                    // still resets below, so the next frame picks a new action.
                    if (target.targetUnit != null)
                    {
                        // The aim error factor is max(difficultyGimp, max(9 - DisplayTier, 1)) *
                        // 100, and the Y range is four times the X range. Tier 6 gives X in
                        // -300..299 and Y in -1200..1199; TitanKiller gives ranges of 30000 and
                        // 120000.
                        int dispTierComponent = Math.Max(difficultyGimp, Math.Max(9 - DisplayTier, 1)) * 100;
                        int xRange = dispTierComponent;
                        int yRange = dispTierComponent * 4;
                        int xAdj = (rng.Next(xRange * 2)) - xRange;
                        int yAdj = (rng.Next(yRange * 2)) - yRange;
                        // The offset is applied after the finder has chosen the point, so even a
                        // unit-based target is cast at a shifted position.
                        target.position += new Vector2Fixed(xAdj, yAdj);
                        commandForwarder.PlayerActionPlayCard(nextActionIndex, target.position);
                        nextActionSimulationFrame = context.lockstepSimulation.SimulationFrame + (millisecondWaitAfterCastingSpell + rng.Next(millisecondExtraWaitRange) + millisecondExtraGimpWait) / 50;
                    }
                }

                nextActionIndex = -1;
            }
            else if (loadedEmoteIndex >= 0 && context.lockstepSimulation.SimulationFrame >= nextEmoteSimulationFrame)
            {
                // Reached when an action is due but mana is short, so a pending emote still goes
                // out while the bot waits.
                context.networkMessenger.SendEmoteMessage(context.lockstepSimulation.LockStepTurnID, loadedEmoteIndex);
                loadedEmoteIndex = -1;
            }
        }

        /// <summary>
        /// Result of the Find* methods, where a null targetUnit means no target. Area finders put
        /// MyCastle in targetUnit, which makes ThinkFrame accept their position.
        /// </summary>
        private struct SpellTarget
        {
            public Unit targetUnit;
            public Vector2Fixed position;
        }

        /// <summary>
        /// Covers the same cards that ThinkFrame sends to FindTitanSpawnArea; PickNextAction uses
        /// it to apply the titan cap.
        /// </summary>
        private bool IsTitanCard(CardId cardId)
        {
            switch (cardId)
            {
                case CardId.Martyr:           return true;
                case CardId.FireElemental:    return true;
                case CardId.Phantom:          return true;
                case CardId.ManaTroll:        return true;
                case CardId.WindElemental:    return true;
                case CardId.OrcThrasher:      return true;
                case CardId.SiegeGolem:       return true;
                case CardId.Hydra:            return true;
                case CardId.MonkeyKing:       return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each flag lets its tower event fire only once; the "lost" flags track this bot's towers
        /// and the "destroyed" flags track the enemy's.
        /// </summary>
        bool lostFrontTower;
        bool lostBackTower;
        bool destroyedFrontTower;
        bool destroyedBackTower;
        bool gameStartEmoteTrigger = false;

        /// <summary>
        /// Set once when either castle drops below castleLossThreshhold, so MatchEnd is raised a
        /// single time.
        /// </summary>
        bool gameOverImminent = false;

        /// <summary>
        /// Turns building deaths into one-shot emote events; player index 0 owns the red towers and
        /// fights blue, and index 1 is the reverse.
        /// </summary>
        void CheckBuildingState()
        {
            // MatchBegin is raised once, on the first call at or after frame 10.
            if (!gameStartEmoteTrigger && context.lockstepSimulation.SimulationFrame >= 10)
            {
                emoteAI.OnEmoteEvent(EmoteEvent.MatchBegin, 0);
                gameStartEmoteTrigger = true;
            }

            if (pindex == 0)
            {
                {
                    if (!lostFrontTower && !context.redForeTowerUnit.Alive)
                    {
                        lostFrontTower = true;
                        emoteAI.OnEmoteEvent(EmoteEvent.LostOwnTower, 0);
                    }

                    if (!lostBackTower && !context.redBackTowerUnit.Alive)
                    {
                        lostBackTower = true;
                        emoteAI.OnEmoteEvent(EmoteEvent.LostOwnTower, 0);
                    }
                }
                if (!destroyedFrontTower && !context.blueForeTowerUnit.Alive)
                {
                    destroyedFrontTower = true;
                    emoteAI.OnEmoteEvent(EmoteEvent.DestroyedEnemyTower, 0);
                }
                if (!destroyedBackTower && !context.blueBackTowerUnit.Alive)
                {
                    destroyedBackTower = true;
                    emoteAI.OnEmoteEvent(EmoteEvent.DestroyedEnemyTower, 0);
                }

            }
            else
            {
                {
                    if (!lostFrontTower && !context.blueForeTowerUnit.Alive)
                    {
                        lostFrontTower = true;
                        emoteAI.OnEmoteEvent(EmoteEvent.LostOwnTower, 0);
                    }

                    if (!lostBackTower && !context.blueBackTowerUnit.Alive)
                    {
                        lostBackTower = true;
                        emoteAI.OnEmoteEvent(EmoteEvent.LostOwnTower, 0);
                    }
                }
                if (!destroyedFrontTower && !context.redForeTowerUnit.Alive)
                {
                    destroyedFrontTower = true;
                    emoteAI.OnEmoteEvent(EmoteEvent.DestroyedEnemyTower, 0);
                }
                if (!destroyedBackTower && !context.redBackTowerUnit.Alive)
                {
                    destroyedBackTower = true;
                    emoteAI.OnEmoteEvent(EmoteEvent.DestroyedEnemyTower, 0);
                }
            }

            if (!gameOverImminent)
            {
                if (context.redCastleUnit.unitLife.currentLifeFraction < castleLossThreshhold ||
                    context.blueCastleUnit.unitLife.currentLifeFraction < castleLossThreshhold)
                {
                    gameOverImminent = true;
                    emoteAI.OnEmoteEvent(EmoteEvent.MatchEnd,0);
                }

            }
        }

        void CheckLikelyTargetCount()
        {
            var commandQueue = context.commandQueue.GetCommandForFrame(context.lockstepSimulation);
        }

        /// <summary>
        /// Only emotes from the other player reach the emote AI, and their emote index is passed
        /// along.
        /// </summary>
        public override void EmoteReceived(int playerIndex, int emoteIndex)
        {
            if (pindex != playerIndex)
            {
                emoteAI.OnEmoteEvent( EmoteEvent.EmoteReceived, emoteIndex);
            }
        }

        /// <summary>
        /// Let rat be the own unit count divided by 10. A roll above rat means Warrior; otherwise a
        /// coin flip decides. With 0 units the bot always spawns, with 5 units it spawns 75% of the
        /// time, and with 10 or more it is a 50/50 choice.
        /// </summary>
        void PickNextAction()
        {
            var rat = context.unitTracker.activePlayerUnitCount[pindex] / 10f;

            // Alive titans on each side feed the TitanKiller check and the titan cap below.
            int myTitanCount = 0;
            foreach (var unit in context.unitTracker.activePlayerUnits[pindex])
            {
                if (unit.unitStatsModifier.lifeStat.isTitan && unit.Alive)
                {
                    myTitanCount++;
                }
            }
            int hisTitanCount = 0;
            foreach (var unit in context.unitTracker.activePlayerUnits[eindex])
            {
                if (unit.unitStatsModifier.lifeStat.isTitan && unit.Alive)
                {
                    hisTitanCount++;
                }
            }

            if (rng.NextDouble() > rat)
            {
                nextActionType = NextActionType.Warrior;
            }
            else
            {
                nextActionType = (NextActionType)rng.Next(2);
            }

            if (nextActionType == NextActionType.Warrior)
            {
                // Units are drawn from four slots, and cards from three.
                nextActionIndex = rng.Next(4);
                nextActionCardId = UnitInSlot(nextActionIndex);
            }
            else
            {
                // The first five draws may be rejected by the filters; the sixth draw is kept
                // whatever it is, so the loop always ends.
                int giveupcount = 0;
                while (true) {
                    nextActionIndex = rng.Next(3);
                    nextActionCardId = CardInSlot(nextActionIndex);
                    giveupcount++;

                    context.log.Log(String.Format("Thinking about {0} [{1}] (GL: {2})",nextActionCardId.ToString(),IsTitanCard(nextActionCardId),AIGimpLevel));

                    if (giveupcount < 6)
                    {
                        // TitanKiller is redrawn while the enemy has no titans.
                        if (nextActionCardId == CardId.TitanKiller && hisTitanCount == 0) continue;

                        if (IsTitanCard(nextActionCardId))
                        {
                            // Titan cap by gimp level: level 1 casts only with up to 2 own titans,
                            // level 2 with up to 1, and level 3 with none. Level 4 also rejects
                            // rolls 51 to 99 out of 0 to 99. Level 5 rejects every titan card, and
                            // level 0 has no cap.
                            switch (AIGimpLevel)
                            {
                                case 1:
                                    if (myTitanCount >= 3)
                                        continue;
                                    break;
                                case 2:
                                    if (myTitanCount >= 2)
                                        continue;
                                    break;
                                case 3:
                                    if (myTitanCount >= 1)
                                        continue;
                                    break;
                                case 4:
                                    if (myTitanCount >= 1 || rng.Next(100) > 50)
                                        continue;
                                    break;
                                case 5:
                                    continue;
                            }
                        }
                    }
                    break;
                }
            }

            // Warriors and cards share ManaNeededForCard, using the unit id from UnitInSlot or the
            // card id from CardInSlot.
            nextActionManaNeeded = ManaNeededForCard(nextActionCardId);

            // Random floor on the mana wait, a roll below max(12 - DisplayTier, 3). At tier 4 the
            // roll is 0 to 7, so a 3-mana card may wait for up to 7 mana; at tier 9 and up the
            // roll is 0 to 2.
            var manaInflation = rng.Next(Math.Max(12 - DisplayTier, 3));
            nextActionManaNeeded = Math.Max(nextActionManaNeeded, manaInflation);
        }

        /// <summary>
        /// Scratch lists shared by the finders; each finder clears them before use, and only the
        /// picked Unit leaves the method.
        /// </summary>
        List<Unit> Candidates = new List<Unit>(10);
        List<Unit> Titans = new List<Unit>(4);

        /// <summary>
        /// Priority order: enemy titans, then enemy units attacking a titan while this bot has
        /// titans, then enemy units attacking a building, then any random enemy unit. Unit
        /// positions are extrapolated.
        /// </summary>
        SpellTarget FindGoodTargetToHurt()
        {
            // First look for enemy titans
            Candidates.Clear();
            Candidates.Clear();
            // Counts down, so the scan stops once as many alive titans as the tracker reports have
            // been collected.
            var titanCandidatesLeft = context.unitTracker.activePlayerTitanCount[eindex];

            if (titanCandidatesLeft > 0)
            {
                foreach (var unit in context.unitTracker.activePlayerUnits[eindex])
                {
                    if (unit.unitStatsModifier.lifeStat.isTitan && unit.Alive)
                    {
                        Candidates.Add(unit);
                        titanCandidatesLeft--;
                        if (titanCandidatesLeft <= 0) break;
                    }
                }
            }

            if (Candidates.Count > 0) {
                var ult = Candidates[rng.Next(Candidates.Count)];
                return new SpellTarget() { targetUnit = ult, position = ExtrapolateUnitPosition(ult) };
            }

            // Then look for units attacking my titans
            Candidates.Clear();
            // Runs only while this bot has titans; any enemy unit whose current target is a
            // non-building titan qualifies.
            if (context.unitTracker.activePlayerTitanCount[pindex] > 0)
            {
                foreach (var unit in context.unitTracker.activePlayerUnits[eindex])
                {
                    if (unit.unitAttack.currentTarget != null && unit.doAvoidance && unit.Alive && !unit.unitAttack.currentTarget.unitStatsModifier.lifeStat.isBuilding && unit.unitAttack.currentTarget.unitStatsModifier.lifeStat.isTitan)
                    {
                        Candidates.Add(unit);
                        // Units in the start or finish phase of an attack are added twice, which
                        // doubles their chance of being picked.
                        if (unit.unitAttack.currentAttackPhase == AttackPhase.StartingAttack ||
                            unit.unitAttack.currentAttackPhase == AttackPhase.FinishingAttack)
                        {
                            Candidates.Add(unit);
                        }
                    }
                }
            }

            if (Candidates.Count > 0) {
                var ult = Candidates[rng.Next(Candidates.Count)];
                return new SpellTarget() { targetUnit = ult, position = ExtrapolateUnitPosition(ult) };
            }

            // Then look for units attacking my buildings
            Candidates.Clear();
            // Here the attacker itself must not be a building, while its target must be one.
            foreach (var unit in context.unitTracker.activePlayerUnits[eindex])
            {
                if (unit.unitAttack.currentTarget != null && unit.doAvoidance && unit.Alive && !unit.unitStatsModifier.lifeStat.isBuilding && unit.unitAttack.currentTarget.unitStatsModifier.lifeStat.isBuilding)
                {
                    Candidates.Add(unit);
                }
            }

            if (Candidates.Count > 0) {
                var ult = Candidates[rng.Next(Candidates.Count)];
                return new SpellTarget() { targetUnit = ult, position = ExtrapolateUnitPosition(ult) };
            }


            // Fallback pick of one random enemy unit; a dead or building pick yields no target
            // rather than a redraw.
            Unit suThread = null;

            if (context.unitTracker.activePlayerUnitCount[eindex] > 0)
            {
                suThread = context.unitTracker.activePlayerUnits[eindex][rng.Next(context.unitTracker.activePlayerUnitCount[eindex])];
            }

            if (suThread == null || !suThread.Alive || suThread.unitStatsModifier.lifeStat.isBuilding) {
                return new SpellTarget();
            }
                        

            return new SpellTarget() { targetUnit = suThread, position = ExtrapolateUnitPosition(suThread) };
        }

        /// <summary>
        /// Considers own alive non-building units with currentLifeFraction below 500. Qualifying
        /// titans are always chosen over other units, and the pick within the group is random.
        /// </summary>
        SpellTarget FindUnitToHeal()
        {
            Candidates.Clear();
            Titans.Clear();
            foreach (var unit in context.unitTracker.activePlayerUnits[pindex])
            {
                if (unit.unitLife.currentLifeFraction < 500 && unit.Alive && !unit.unitStatsModifier.lifeStat.isBuilding)
                {
                    if (unit.unitStatsModifier.lifeStat.isTitan)
                    {
                        Titans.Add(unit);
                    }
                    else
                    {
                        Candidates.Add(unit);
                    }
                }
            }

            if (Titans.Count > 0)
            {
                var ts = Titans.OrderBy(u => u.unitLife.currentLife).ToList();
                var ult = ts[rng.Next(Titans.Count)];
                return new SpellTarget() { targetUnit = ult, position = ExtrapolateUnitPosition(ult) };
            }

            if (Candidates.Count > 0)
            {
                var cs = Candidates.OrderBy(u => u.unitLife.currentLife).ToList();
                var ult = cs[rng.Next(Candidates.Count)];
                return new SpellTarget() { targetUnit = ult, position = ExtrapolateUnitPosition(ult) };
            }

            return new SpellTarget();
        }

        /// <summary>
        /// Same shape as FindUnitToHeal but for buffs: own alive non-building units above 250, with
        /// titans first.
        /// </summary>
        SpellTarget FindUnitToSupercharge()
        {
            Candidates.Clear();
            Titans.Clear();
            foreach (var unit in context.unitTracker.activePlayerUnits[pindex])
            {
                if (unit.unitLife.currentLifeFraction > 250 && unit.Alive && !unit.unitStatsModifier.lifeStat.isBuilding)
                {
                    if (unit.unitStatsModifier.lifeStat.isTitan)
                    {
                        Titans.Add(unit);
                    }
                    else
                    {
                        Candidates.Add(unit);
                    }
                }
            }

            if (Titans.Count > 0)
            {
                var ts = Titans.OrderByDescending(u => u.unitLife.currentLife).ToList();
                var ult = ts[rng.Next(Titans.Count)];
                return new SpellTarget() { targetUnit = ult, position = ExtrapolateUnitPosition(ult) };
            }

            if (Candidates.Count > 0)
            {
                var cs = Candidates.OrderByDescending(u => u.unitLife.currentLife).ToList();
                var ult = cs[rng.Next(Candidates.Count)];
                return new SpellTarget() { targetUnit = ult, position = ExtrapolateUnitPosition(ult) };
            }

            return new SpellTarget();
        }

        /// <summary>
        /// Considers own alive buildings below 750; the target is the building's current position,
        /// not an extrapolated one.
        /// </summary>
        SpellTarget FindBuildingToSupercharge()
        {
            Candidates.Clear();
            foreach (var unit in context.unitTracker.activePlayerUnits[pindex])
            {
                if (unit.unitLife.currentLifeFraction < 750 && unit.Alive && unit.unitStatsModifier.lifeStat.isBuilding)
                {
                    Candidates.Add(unit);
                }
            }

            if (Candidates.Count > 0)
            {
                var cs = Candidates.OrderBy(u => u.unitLife.currentLife).ToList();
                var ult = cs[rng.Next(Candidates.Count)];
                return new SpellTarget() { targetUnit = ult, position = ult.Position };
            }

            return new SpellTarget();
        }

        /// <summary>
        /// Needs at least one own tower; the point uses the castle's Y, with X set to one of two
        /// fixed values chosen 50/50.
        /// </summary>
        SpellTarget FindBuildingSafeArea()
        {
            if (MyTowerCount > 0)
            {
                var resultPosition = MyCastle.Position;
                if (rng.Next(2) == 0)
                {
                    resultPosition.X = 10000;
                }
                else
                {
                    resultPosition.X = 80000;
                }

                return new SpellTarget() { targetUnit = MyCastle, position = resultPosition };
            }
            return new SpellTarget();
        }

        /// <summary>
        /// spawnSign flips player 1's Y axis, so the largest signed value is the most forward own
        /// unit, starting from the castle. Example: player 1 with the castle at Y -2000 and units
        /// at -5000 and -8000 gives a signed maximum of 8000, so the result is Y -8000.
        /// </summary>
        SpellTarget FindTitanSpawnArea()
        {
            var spawnSign = (pindex == 1) ? -1 : 1;
            var maxZ = MyCastle.Position.Y * spawnSign;
            for (int t = 0; t < context.unitTracker.activePlayerUnits[pindex].Count; ++t)
            {
                var newZ = context.unitTracker.activePlayerUnits[pindex][t].Position.Y * spawnSign;
                maxZ = Math.Max(maxZ, newZ);
            }

            return new SpellTarget() { targetUnit = MyCastle, position = new Vector2Fixed(rng.Next(-context.ruleset.MatchRuleset.FieldSpawnMaximumX, context.ruleset.MatchRuleset.FieldSpawnMaximumX), maxZ * spawnSign) };
        }

        /// <summary>
        /// Lands on the enemy unit with the smallest signed Y among those below the spawn limit for
        /// the current enemy tower count; with no such unit there is no target. Both values are
        /// multiplied by the same sign, so the comparison and minimum share one frame before
        /// converting back.
        /// </summary>
        SpellTarget FindBuildingAttackArea()
        {
            var enemySign = (pindex == 1) ? -1 : 1;
            var spawnLimit = context.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[EnemyTowerCount] * enemySign;
            var spawnZ = MyCastle.Position.Y * enemySign;
            bool foundEnemy = false;
            for (int e = 0; e < context.unitTracker.activePlayerUnits[eindex].Count; ++e)
            {
                var newZ = context.unitTracker.activePlayerUnits[eindex][e].Position.Y * enemySign;
                if (newZ < spawnLimit)
                {
                    spawnZ = foundEnemy ? Math.Min(spawnZ, newZ) : newZ;
                    foundEnemy = true;
                }
            }

            if (foundEnemy)
            {
                return new SpellTarget() { targetUnit = MyCastle, position = new Vector2Fixed(rng.Next(-context.ruleset.MatchRuleset.FieldSpawnMaximumX, context.ruleset.MatchRuleset.FieldSpawnMaximumX), spawnZ * enemySign) };
            }
            return new SpellTarget();
        }

        /// <summary>
        /// enemySign here is -1 for player 0, the opposite of the other finders, so player 0's
        /// offset adds spRadius to Y. With two or more towers it uses the front tower, then the
        /// back tower, and otherwise a fixed Y.
        /// </summary>
        SpellTarget FindBuildingDefenseArea()
        {
            var enemySign = (pindex == 0) ? -1 : 1;
            if (MyTowerCount > 1)
            {
                var frontTower = (pindex == 0) ? context.redForeTowerUnit : context.blueForeTowerUnit;
                var foundPosition = frontTower.Position;
                foundPosition.X = rng.Next(-context.ruleset.MatchRuleset.FieldSpawnMaximumX, context.ruleset.MatchRuleset.FieldSpawnMaximumX);
                foundPosition.Y -= frontTower.spRadius * enemySign;
                return new SpellTarget() { targetUnit = MyCastle, position = foundPosition };
            }
            if (MyTowerCount > 0)
            {
                var backTower = (pindex == 0) ? context.redBackTowerUnit : context.blueBackTowerUnit;
                var foundPosition = backTower.Position;
                foundPosition.X = rng.Next(-context.ruleset.MatchRuleset.FieldSpawnMaximumX, context.ruleset.MatchRuleset.FieldSpawnMaximumX);
                foundPosition.Y -= backTower.spRadius * enemySign;
                return new SpellTarget() { targetUnit = MyCastle, position = foundPosition };
            }

            var inTheMiddle = new Vector2Fixed(rng.Next(-context.ruleset.MatchRuleset.FieldSpawnMaximumX, context.ruleset.MatchRuleset.FieldSpawnMaximumX), 58000 * enemySign);
            return new SpellTarget() { targetUnit = MyCastle, position = inTheMiddle };
        }

        /// <summary>
        /// Queues one emote for ThinkFrame to send at targetFrame; a new call replaces any pending
        /// one, and a negative index leaves nothing pending.
        /// </summary>
        public void LoadNextEmote(int ndx, long targetFrame)
        {
            loadedEmoteIndex = ndx;
            nextEmoteSimulationFrame = targetFrame;
        }
    }
}
