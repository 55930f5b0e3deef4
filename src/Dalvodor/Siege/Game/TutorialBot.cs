/*
 * Drives a scripted opponent for tutorial matches. The constructor rebuilds both players' hands
 * and, for tutorial 0 or 1, links a looping chain of PlannedAction steps. The first ThinkFrame
 * weakens the blue player's castle and towers once. After that, each frame first runs queued
 * one-shot actions, which ignore the pause flag. Unless paused or before frame 180, it then either
 * steps the planned chain or falls back to a random pick, wait for mana, target and cast loop.
 * Simulation frames are turned into milliseconds at 50 ms per frame, and nextActionMilliseconds is
 * a single deadline shared by the one-shot queue and the planned chain.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Dalvodor.Siege.Game
{
    public class TutorialBot : BotBase
    {
        #region Private Variables
        /// <summary>
        /// PickNextAction casts rng.Next(2) to this enum, so Warrior must stay 0 and Card must stay
        /// 1.
        /// </summary>
        public enum NextActionType
        {
            Warrior,
            Card,
            PauseAI,
            UnpauseAI,
        }

        /// <summary>
        /// A node in a singly linked action list. The delay is applied when a node becomes current,
        /// not when the previous node fires. Both tutorial chains link their last node back to the
        /// first, so they repeat forever.
        /// </summary>
        private class PlannedAction
        {
            public int millisecondDelayBeforeAction = 0;
            public NextActionType actionType = NextActionType.Warrior;
            public int actionIndex = 0;
            public Vector2Fixed actionPosition = new Vector2Fixed();
            public PlannedAction nextAction = null;
        }

        /// <summary>
        /// A value of -1 means nothing is picked yet. ThinkFrame calls PickNextAction on -1 and
        /// resets the value to -1 after acting, so a pick is kept across frames until there is
        /// enough mana.
        /// </summary>
        private int nextActionIndex = -1;
        private NextActionType nextActionType;
        private CardId nextActionCardId;
        private long nextActionManaNeeded;
        /// <summary>
        /// The frame before which the random loop does nothing. It starts at 0 and is pushed
        /// forward after each spawn or cast.
        /// </summary>
        private long nextActionSimulationFrame;
        /// <summary>
        /// An absolute simulation time in milliseconds (frame × 50). An action fires only once the
        /// current time is strictly greater than this value.
        /// </summary>
        private int nextActionMilliseconds = 0;
        /// <summary>
        /// Turned into frames by dividing by 50: 200 ms gives a 4-frame wait, and 1000 ms gives a
        /// 20-frame wait.
        /// </summary>
        private const int millisecondWaitAfterSpawningUnit = 200;
        private const int millisecondWaitAfterCastingSpell = 1000;

        //cached structure to avoid lots of unnecessary new allocation
        private List<Unit> Candidates = new List<Unit>(10);
        /// <summary>
        /// Scratch lists reused by every Find method. Each method clears them before filling, so
        /// their contents never carry over between calls.
        /// </summary>
        private List<Unit> Titans = new List<Unit>(4);

        /// <summary>
        /// Makes ApplyDamage run only on the first ThinkFrame.
        /// </summary>
        private bool appliedDamage = false;
        private int tutorialIndex;
        /// <summary>
        /// Measured in frames, not milliseconds: 180 frames × 50 ms = 9000 ms before planned or
        /// random actions start.
        /// </summary>
        private const int delayUntilFirstAction = 180;
        /// <summary>
        /// The current node of the planned chain. When it is null, the random loop runs instead.
        /// </summary>
        private PlannedAction plannedAction = null;
        /// <summary>
        /// The head of a FIFO queue of one-shot actions, appended by AddOneShotAction and consumed
        /// in ThinkFrame.
        /// </summary>
        private PlannedAction oneShotAction = null;
        #endregion

        #region Public Methods
        public TutorialBot(GameSimulationContext c, ICommandForwarder commandForwarder,int tutorialIndex) : base(c, commandForwarder)
        {
            context.log.Log("INTIALING AI: Tutorial Bot " +tutorialIndex);
            this.tutorialIndex = tutorialIndex;
            // Hands are set here, before any frame runs, so the first deal already uses the
            // tutorial layout.
            AdjustDecksAndRules();
        }
        /// <summary>
        /// When true, ThinkFrame still runs one-shot actions but skips planned and random ones.
        /// Both tutorial setups start paused, so an UnpauseAI one-shot or an outside set is needed
        /// before the chain starts.
        /// </summary>
        public bool pauseTutorialAI { get; set; }

        private void AdjustDecksAndRules()
        {
            var personalDeckTroops = new List<CardId>();
            var personalDeckSpells = new List<CardId>();
            // Player 1 keeps its own deck's troops and spells in deck order.
            foreach (var card in context.playerProfiles[1].ActiveDeck.TroopCards)
            {
                personalDeckTroops.Add(card.CardId);
            }
            foreach (var card in context.playerProfiles[1].ActiveDeck.SpellCards)
            {
                personalDeckSpells.Add(card.CardId);
            }
            context.deckDealer.SetHandForTutorial(1, personalDeckTroops.ToArray(), personalDeckSpells.ToArray());

            // Player 0's troops are moved into fixed slots: Swordsman 0, Archer 1, Werewolf 2,
            // Ballista 3.
            var deck = context.playerProfiles[0].ActiveDeck;
            //handle handling into correct slot
            var troopCards = new CardId[4];
            // A troop card that is missing from the deck leaves its slot None, and the loop
            // below fills that slot.
            foreach (var card in deck.TroopCards)
            {
                if (card != null && card.CardId != CardId.None)
                {
                    //try putting the troops first in the correct slots for the tutorial
                    if (card.CardId == CardId.Swordsman)
                        troopCards[0] = CardId.Swordsman;
                    if (card.CardId == CardId.Archer)
                        troopCards[1] = CardId.Archer;
                    if (card.CardId == CardId.Werewolf)
                        troopCards[2] = CardId.Werewolf;
                    if (card.CardId == CardId.Ballista)
                        troopCards[3] = CardId.Ballista;
                }
            }
            //handle rest of troops so we have no nulls in the deck
            int startingIndex = 0;
            // Each empty slot takes the next deck troop that is not one of the four fixed cards.
            // startingIndex keeps one card from filling two slots, and a slot stays None if
            // the deck runs out of such cards.
            for (int i = 0; i < troopCards.Length; i++)
            {
                // Example: deck troops [Swordsman, X, Ballista, Y] give [Swordsman, None, None,
                // Ballista] after the first loop. Slot 1 scans from 0, skips Swordsman, takes X
                // and sets startingIndex to 2. Slot 2 scans from 2, skips Ballista and takes Y.
                if (troopCards[i] == CardId.None)
                {
                    for (int j = startingIndex; j < deck.TroopCards.Length; j++)
                    {
                        if (deck.TroopCards[j] != null && deck.TroopCards[j].CardId != CardId.None
                            && deck.TroopCards[j].CardId!= CardId.Swordsman && deck.TroopCards[j].CardId != CardId.Archer
                            && deck.TroopCards[j].CardId != CardId.Werewolf && deck.TroopCards[j].CardId != CardId.Ballista)
                        {
                            troopCards[i] = deck.TroopCards[j].CardId;
                            startingIndex = j + 1;
                            break;
                        }
                    }
                }
            }

            // Any other tutorialIndex leaves player 0's hand unchanged and plannedAction null, so
            // the bot starts unpaused on the random loop.
            switch (tutorialIndex)
            {
                case 0:
                    context.gameTimeFrameHandler.OverrideGameTimeLimitForTutorial();
                    // Cancels the bonus on every kingdom bonus handler, not just one player's.
                    for (int i = 0; i < context.kingdomBonusFrameHandlers.Length; i++)
                    {
                        context.kingdomBonusFrameHandlers[i].CancelKingdomBonusForTutorial();
                    }

                    // Fireball is forced into the first spell slot. playerspellCount starts at 1
                    // and spells are added while it is at most 8, so up to eight other deck spells
                    // follow, nine entries in all.
                    var spellCards = new List<CardId>();
                    spellCards.Add(CardId.Fireball);
                    int playerspellCount = 1;
                    foreach (var card in deck.SpellCards)
                    {
                        if (card != null && card.CardId != CardId.None && card.CardId != CardId.Fireball && playerspellCount <= 8)
                        {
                            spellCards.Add(card.CardId);
                            playerspellCount++;
                        }
                    }

                    context.deckDealer.SetHandForTutorial(0, troopCards, spellCards.ToArray());

                    // Two-node cycle: slot 0, then slot 1, then back to slot 0. The first node's
                    // own 20000 ms delay is skipped the first time, because nextActionMilliseconds
                    // starts at 0. Its second node then fires one frame later, and slot 0 repeats
                    // 20000 ms after that.
                    plannedAction = new PlannedAction() { millisecondDelayBeforeAction = 20000, actionType = NextActionType.Warrior, actionIndex = 0, actionPosition = Vector2Fixed.Zero };
                    var third = new PlannedAction() { millisecondDelayBeforeAction = 0, actionType = NextActionType.Warrior, actionIndex = 1, nextAction = plannedAction };
                    plannedAction.nextAction=third;
                    pauseTutorialAI = true;
                    break;
                case 1:
                    var spells = new List<CardId>();
                    int count = 0;
                    // OrcThrasher is inserted at the start of the iteration after two spells have
                    // been kept. Example: kept spells [A, B, C] give [A, B, OrcThrasher, C]. If no
                    // deck entry follows the second kept spell, OrcThrasher is not added.
                    foreach (var card in deck.SpellCards)
                    {
                        if (count == 2)
                        {
                            spells.Add(CardId.OrcThrasher);
                            count++;
                        }
                        // count includes the inserted OrcThrasher, and spells are added while it
                        // is at most 8.
                        if (card != null && card.CardId != CardId.None && card.CardId != CardId.OrcThrasher && count <= 8)
                        {
                            spells.Add(card.CardId);
                            count++;
                        }
                    }
                    context.deckDealer.SetHandForTutorial(0, troopCards, spells.ToArray());
                    // The card slot is rolled once here, so every pass through the loop plays the
                    // same spell slot at the default actionPosition.
                    var thirdAct = new PlannedAction() { actionType = NextActionType.Card, actionIndex = rng.Next(3) };
                    var secAct = new PlannedAction() { actionType = NextActionType.Warrior, actionIndex = 3, nextAction = thirdAct };
                    var firstAct = new PlannedAction() { millisecondDelayBeforeAction = 20000, actionType = NextActionType.Warrior, actionIndex = 0, nextAction = secAct };
                    var initial = new PlannedAction() { actionType = NextActionType.Warrior, actionIndex = 1, nextAction = firstAct };
                    var fullAct = new PlannedAction() { millisecondDelayBeforeAction = 20000, actionType = NextActionType.Warrior, actionIndex = 0, nextAction = initial };
                    // Closing the cycle gives this order: slot 0 troop, slot 1, 20000 ms, slot 0,
                    // slot 3, card, 20000 ms, and repeat. The first node's delay is skipped at the
                    // start.
                    thirdAct.nextAction = fullAct;
                    plannedAction = fullAct;
                    pauseTutorialAI = true;
                    break;
            }
        }
        /// <summary>
        /// Changes tower health so the match starts further along. It runs once, from the first
        /// ThinkFrame.
        /// </summary>
        private void ApplyDamage()
        {
            appliedDamage = true;
            //adjust tower healths so it looks like the match is further along
            switch (tutorialIndex)
            {
                case 0:
                    //we don't need any balancing so we just get on with it!
                    context.blueCastleUnit.unitStatsModifier.lifeStat.maxHealth.SubtractMultiplier(500);
                    context.blueCastleUnit.unitLife.TakeDamage(context.blueCastleUnit, context.blueCastleUnit.unitLife.currentLife / 2);
                    for (int i = 0; i < context.unitTracker.activePlayerUnits[SharedDataDefinitions.PlayerIndexConsts.BluePlayerIndex].Count; i++)
                    {
                        var unit = context.unitTracker.activePlayerUnits[SharedDataDefinitions.PlayerIndexConsts.BluePlayerIndex][i];
                        if (unit.unitStatsModifier.unitStats.lifeStat.isTower)
                        {
                            // Towers are found by exact equality with the constant positions. The
                            // front tower takes damage equal to its current life, and the back
                            // tower is cut like the castle.
                            if(unit.Position == GameConstants.blueFrontTowerPosition)
                            {
                                unit.unitLife.TakeDamage(unit, unit.unitLife.currentLife);
                            } else if (unit.Position == GameConstants.blueBackTowerPosition)
                            {
                                unit.unitStatsModifier.lifeStat.maxHealth.SubtractMultiplier(500);
                                unit.unitLife.TakeDamage(unit, unit.unitLife.currentLife/2);
                            }
                        }
                    }
                    break;
                case 1:
                    context.blueCastleUnit.unitStatsModifier.lifeStat.maxHealth.SubtractMultiplier(500);
                    context.blueCastleUnit.unitLife.TakeDamage(context.blueCastleUnit, context.blueCastleUnit.unitLife.currentLife / 2);
                    for (int i = 0; i < context.unitTracker.activePlayerUnits[SharedDataDefinitions.PlayerIndexConsts.BluePlayerIndex].Count; i++)
                    {
                        var unit = context.unitTracker.activePlayerUnits[SharedDataDefinitions.PlayerIndexConsts.BluePlayerIndex][i];
                        // In tutorial 1, every blue tower gets the same cut as the castle,
                        // whatever its position.
                        if (unit.unitStatsModifier.unitStats.lifeStat.isTower)
                        {
                            unit.unitStatsModifier.lifeStat.maxHealth.SubtractMultiplier(500);
                            unit.unitLife.TakeDamage(unit, unit.unitLife.currentLife/2);
                        }
                    }
                    //deal with the unit stats for spawning
                    UnitStats stats = context.unitFactory.GetUnitStatForTutorial((int)SharedDataDefinitions.UnitId.SwordsmanTower, SharedDataDefinitions.PlayerIndexConsts.BluePlayerIndex);
                    // These stats are changed in place, so later spawns from this factory use the
                    // halved values.
                    stats.lifeStat.maxHealth = stats.lifeStat.maxHealth/2;
                    var childStats = stats.spawnStat.spawnedUnitStats;
                    // The child's max health comes from the already halved parent, not from its
                    // own value. A parent at 1000 becomes 500, and the child becomes 250.
                    childStats.lifeStat.maxHealth = stats.lifeStat.maxHealth / 2;
                    UnitStats stats2 = context.unitFactory.GetUnitStatForTutorial((int)SharedDataDefinitions.UnitId.Swordsman, SharedDataDefinitions.PlayerIndexConsts.BluePlayerIndex);
                    stats2.lifeStat.maxHealth = stats2.lifeStat.maxHealth / 2;
                    break;
            }
        }
        /// <summary>
        /// Queues an action to be performed once, after the given delay
        /// </summary>
        public void AddOneShotAction(NextActionType actType, int actIndex, Vector2Fixed actPosition, int actDelay)
        {
            PlannedAction newAction = new PlannedAction() {actionType=actType,actionIndex=actIndex,actionPosition = actPosition,millisecondDelayBeforeAction=actDelay};
            if (oneShotAction == null)
            {
                //this is the first one
                oneShotAction = newAction;
                // This overwrites the shared deadline, so it also postpones a pending planned
                // action.
                nextActionMilliseconds = (int)(context.lockstepSimulation.SimulationFrame*50)+oneShotAction.millisecondDelayBeforeAction;
            }else
            {
                var action = oneShotAction;
                while (action.nextAction != null)
                {
                    action = action.nextAction;
                }
                action .nextAction= newAction;
            }
        }

        public override void ThinkFrame()
        {
            if (!appliedDamage)
            {
                ApplyDamage();
            }
            if(oneShotAction != null)
            {
                // Strict greater-than means a zero delay fires on the next frame at the earliest,
                // never in the frame where it was scheduled.
                if(context.lockstepSimulation.SimulationFrame*50> nextActionMilliseconds)
                {
                    if (oneShotAction.actionType == NextActionType.Warrior)
                    {
                        commandForwarder.PlayerActionSpawnUnit(oneShotAction.actionIndex);
                    }
                    else if (oneShotAction.actionType == NextActionType.Card)
                    {
                        commandForwarder.PlayerActionPlayCard(oneShotAction.actionIndex, oneShotAction.actionPosition);
                    }
                    else if (oneShotAction.actionType == NextActionType.PauseAI)
                    {
                        pauseTutorialAI = true;
                    }
                    else if (oneShotAction.actionType == NextActionType.UnpauseAI)
                    {
                        pauseTutorialAI = false;
                    }

                    // When the queue empties and a planned chain exists, the deadline is reset to
                    // now plus the current planned node's delay. One-shots therefore push the
                    // planned chain back.
                    if (oneShotAction.nextAction != null)
                    {
                        oneShotAction = oneShotAction.nextAction;
                        nextActionMilliseconds = (int)(context.lockstepSimulation.SimulationFrame*50) + oneShotAction.millisecondDelayBeforeAction;
                    }else if(plannedAction != null)
                    {
                        nextActionMilliseconds = (int)(context.lockstepSimulation.SimulationFrame * 50) + plannedAction.millisecondDelayBeforeAction;
                        oneShotAction = null;
                    }
                    else
                    {
                        oneShotAction = null;
                    }
                }
            }
            // The pause is checked after the one-shots so a queued UnpauseAI can still run while
            // paused.
            if (pauseTutorialAI)
            {
                return;
            }
            // Compared in frames: no planned or random action runs before frame 180.
            if (context.lockstepSimulation.SimulationFrame < delayUntilFirstAction)
            {
                return;
            }
            //the bot can now handle planned actions :)
            if (plannedAction!=null)
            {
                if (context.lockstepSimulation.SimulationFrame*50 > nextActionMilliseconds)
                {
                    if (plannedAction.actionType == NextActionType.Warrior)
                    {
                        commandForwarder.PlayerActionSpawnUnit(plannedAction.actionIndex);
                    }else if (plannedAction.actionType == NextActionType.Card )
                    {
                        commandForwarder.PlayerActionPlayCard(plannedAction.actionIndex, plannedAction.actionPosition);
                    }else if(plannedAction.actionType==NextActionType.PauseAI)
                    {
                        pauseTutorialAI = true;
                    }else if (plannedAction.actionType == NextActionType.UnpauseAI)
                    {
                        pauseTutorialAI = false;
                    }

                    // Advances the chain and schedules the next node from the current time plus
                    // that node's delay. The built-in chains are cycles, so this never becomes
                    // null for them.
                    plannedAction = plannedAction.nextAction;
                    if (plannedAction!=null)
                    {
                        nextActionMilliseconds = (int)(context.lockstepSimulation.SimulationFrame*50) + plannedAction.millisecondDelayBeforeAction;
                    }
                }
            }else
            {
                // Random loop: it waits out the post-action frame delay, then keeps one pick until
                // it can be afforded.
                if (context.lockstepSimulation.SimulationFrame < nextActionSimulationFrame)
                {
                    return;
                }
                if (nextActionIndex == -1)
                {
                    PickNextAction();
                }
                if (nextActionManaNeeded <= Mana)
                {
                    if (nextActionType == NextActionType.Warrior)
                    {
                        commandForwarder.PlayerActionSpawnUnit(nextActionIndex);
                        nextActionSimulationFrame = context.lockstepSimulation.SimulationFrame + millisecondWaitAfterSpawningUnit / 50;
                    }
                    else
                    {
                        SpellTarget target = new SpellTarget();
                        // The slot is re-read because the hand may have changed while waiting for
                        // mana.
                        nextActionCardId = CardInSlot(nextActionIndex);
                        // Picks a targeting rule by card. Any card not listed, Fireball included,
                        // falls through to the damage targeting.
                        switch (nextActionCardId)
                        {
                            case CardId.Retreat:
                            case CardId.HealingRay:
                                target = FindUnitToHeal();
                                break;
                            case CardId.ArcaneAegis:
                            case CardId.Haste:
                            case CardId.Grow:
                            case CardId.Enrage:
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
                                target = FindBuildingAttackArea();
                                break;
                            case CardId.Phantom:
                            case CardId.SiegeGolem:
                            case CardId.Hydra:
                            case CardId.WindElemental:
                            case CardId.OrcThrasher:
                            case CardId.Martyr:
                            case CardId.FireElemental:
                                target = FindTitanSpawnArea();
                                break;
                            case CardId.Fireball:
                            default:
                                target = FindGoodTargetToHurt();
                                break;
                        }

                        // A null targetUnit means no target was found. No card is played and no
                        // wait is added, but the index is still reset below, so a fresh pick
                        // happens next frame.
                        if (target.targetUnit != null)
                        {
                            context.log.Log(string.Format("Casting at {0} @ {1}", target.targetUnit.unitStatsModifier.unitStats.unitId, target.position));
                            commandForwarder.PlayerActionPlayCard(nextActionIndex, target.position);
                            nextActionSimulationFrame = context.lockstepSimulation.SimulationFrame + millisecondWaitAfterCastingSpell / 50;
                        }
                        else
                        {
                            context.log.Log("... never mind, no good target for that!");
                        }
                    }
                    nextActionIndex = -1;
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Picks a type, a slot and a mana cost. A Phantom in any of the three card slots overrides
        /// the random choice.
        /// </summary>
        void PickNextAction()
        {
            // special rule: if phantom is in your hand, cast it asap
            for (int i = 0; i < 3; i++)
            {
                if (CardInSlot(i) == CardId.Phantom)
                {
                    nextActionType = NextActionType.Card;
                    nextActionIndex = i;
                    nextActionCardId = CardId.Phantom;
                    nextActionManaNeeded = ManaNeededForCard(nextActionCardId);
                    return;
                }
            }

            // pick random Warrior vs Card based on center area
            int teamUnitCount = context.unitTracker.activePlayerUnitCount[pindex];
            // More of its own units make spells more likely. With 4 units the ratio is 0.4: a
            // warrior comes from the first branch 60% of the time, and the 50/50 split gives a
            // card 20% of the time. At 10 or more units the ratio is at least 1, NextDouble never
            // exceeds it, and the split always applies.
            float centerAreaRatio = (float)teamUnitCount / 10f;
            if (rng.NextDouble() > centerAreaRatio)
            {
                nextActionType = NextActionType.Warrior;
            }
            else
            {
                // if the center area is occupied, 50/50 spawn or cast
                nextActionType = (NextActionType)rng.Next(2);
            }
            if (nextActionType == NextActionType.Warrior)
            {
                // There are four troop slots (0–3) and three card slots (0–2).
                nextActionIndex = rng.Next(4);
                nextActionCardId = UnitInSlot(nextActionIndex);
            }
            else
            {
                nextActionIndex = rng.Next(3);
                nextActionCardId = CardInSlot(nextActionIndex);
            }

            nextActionManaNeeded = ManaNeededForCard(nextActionCardId);
        }

        /// <summary>
        /// Holds a chosen target. targetUnit null means no target, and position is where the card
        /// is played.
        /// </summary>
        struct SpellTarget
        {
            public Unit targetUnit;
            public Vector2Fixed position;
        }

        /// <summary>
        /// Tries each rule in order and returns at the first hit. First a random living enemy
        /// titan. Then an enemy unit attacking one of our titans. Then a non-building enemy
        /// attacking one of our buildings. Last, one random enemy unit that is alive and not a
        /// building.
        /// </summary>
        SpellTarget FindGoodTargetToHurt()
        {
            Candidates.Clear();

            // specifically any titan comes first
            Candidates.Clear();
            // The tracked titan count lets the scan stop as soon as that many living titans are
            // found.
            int eTitanCount = context.unitTracker.activePlayerTitanCount[eindex];
            if (eTitanCount > 0)
            {
                foreach (var enemyUnit in context.unitTracker.activePlayerUnits[eindex])
                {
                    if (enemyUnit.unitStatsModifier.lifeStat.isTitan && enemyUnit.Alive)
                    {
                        Candidates.Add(enemyUnit);
                        eTitanCount--;
                        if (eTitanCount <= 0)
                        {
                            break;
                        }
                    }
                }
            }

            // select random titan from Candidates;
            if (Candidates.Count > 0)
            {
                Unit target = Candidates[rng.Next(Candidates.Count)];
                return new SpellTarget() { targetUnit = target, position = ExtrapolateUnitPosition(target) };
            }

            // otherwise go for enemy units attacking our titans
            Candidates.Clear();

            // Units in the starting or finishing attack phase are added twice, which doubles their
            // odds. One unit mid-attack and one not gives a list of three, so the attacking unit
            // is chosen 2/3 of the time.
            if (context.unitTracker.activePlayerTitanCount[pindex] > 0)
            {
                foreach (var enemyUnit in context.unitTracker.activePlayerUnits[eindex])
                {
                    if (enemyUnit.unitAttack.currentTarget != null && enemyUnit.doAvoidance &&
                        enemyUnit.Alive && !enemyUnit.unitAttack.currentTarget.unitStatsModifier.lifeStat.isBuilding &&
                        enemyUnit.unitAttack.currentTarget.unitStatsModifier.lifeStat.isTitan)
                    {
                        Candidates.Add(enemyUnit);
                        if (enemyUnit.unitAttack.currentAttackPhase == AttackPhase.StartingAttack ||
                            enemyUnit.unitAttack.currentAttackPhase == AttackPhase.FinishingAttack)
                        {
                            Candidates.Add(enemyUnit);
                        }
                    }
                }
            }

            if (Candidates.Count > 0)
            {
                Unit target = Candidates[rng.Next(Candidates.Count)];
                return new SpellTarget() { targetUnit = target, position = ExtrapolateUnitPosition(target) };
            }

            // Candidates needs no clear here: it is empty, because the previous step returned if
            // it had entries.
            foreach (var enemyUnit in context.unitTracker.activePlayerUnits[eindex])
            {
                if (enemyUnit.unitAttack.currentTarget != null && enemyUnit.doAvoidance &&
                    enemyUnit.Alive && !enemyUnit.unitStatsModifier.lifeStat.isBuilding &&
                    enemyUnit.unitAttack.currentTarget.unitStatsModifier.lifeStat.isBuilding)
                {
                    Candidates.Add(enemyUnit);
                }
            }

            // otherwise select a random unit attacking one of our buildings
            if (Candidates.Count > 0)
            {
                Unit target = Candidates[rng.Next(Candidates.Count)];
                return new SpellTarget() { targetUnit = target, position = ExtrapolateUnitPosition(target) };
            }

            // or, if all else fails, select a random enemy unit
            Unit individual = context.unitTracker.activePlayerUnits[eindex][rng.Next(context.unitTracker.activePlayerUnitCount[eindex])];
            if (individual != null && individual.Alive && !individual.unitStatsModifier.lifeStat.isBuilding)
            {
                return new SpellTarget() { targetUnit = individual, position = ExtrapolateUnitPosition(individual) };
            }
            else
            {
                return new SpellTarget() { targetUnit = null };
            }
        }
        /// <summary>
        /// Looks at own non-building units with currentLifeFraction below 500. Titans are
        /// preferred, and a random entry is taken from the group sorted by current life.
        /// </summary>
        SpellTarget FindUnitToHeal()
        {
            Candidates.Clear();
            Titans.Clear();
            foreach (var playerUnit in context.unitTracker.activePlayerUnits[pindex])
            {
                if (playerUnit.unitLife.currentLifeFraction < 500 && playerUnit.Alive && !playerUnit.unitStatsModifier.lifeStat.isBuilding)
                {
                    if (playerUnit.unitStatsModifier.lifeStat.isTitan)
                    {//prefer to put line towards titans
                        Titans.Add(playerUnit);
                    }else
                    {
                        Candidates.Add(playerUnit);
                    }
                }
            }
            // if there are titans, pick among them
            if (Titans.Count > 0)
            {
                var selection = Titans.OrderBy(u => u.unitLife.currentLife).ToList();
                Unit target = selection[rng.Next(Titans.Count)];
                return new SpellTarget() { targetUnit = target, position = ExtrapolateUnitPosition(target) };
            }
            else if (Candidates.Count > 0)
            {
                var selection = Candidates.OrderBy(u => u.unitLife.currentLife).ToList();
                Unit target = selection[rng.Next(Candidates.Count)];
                return new SpellTarget() { targetUnit = target, position = ExtrapolateUnitPosition(target) };
            }
            else
            {
                return new SpellTarget() { targetUnit = null };
            }
        }
        /// <summary>
        /// Same pattern as FindUnitToHeal, but for units with currentLifeFraction above 250, sorted
        /// by highest current life first.
        /// </summary>
        SpellTarget FindUnitToSupercharge()
        {
            //grow, haste, arcane aegis,enrage
            Candidates.Clear();
            Titans.Clear();

            //selection should be random of whats stored in candidates but prefer titans
            foreach (var playerUnit in context.unitTracker.activePlayerUnits[pindex])
            {
                if (playerUnit.unitLife.currentLifeFraction > 250 && playerUnit.Alive && !playerUnit.unitStatsModifier.lifeStat.isBuilding)
                {
                    if (playerUnit.unitStatsModifier.lifeStat.isTitan)
                    {//prefer to put line towards titans
                        Titans.Add(playerUnit);
                    }
                    else
                    {
                        Candidates.Add(playerUnit);
                    }
                }
            }
            if (Titans.Count > 0)
            {
                var selection = Titans.OrderByDescending(u => u.unitLife.currentLife).ToList();
                Unit target = selection[rng.Next(Titans.Count)];
                return new SpellTarget() { targetUnit = target, position = ExtrapolateUnitPosition(target) };
            }
            else if (Candidates.Count > 0)
            {
                var selection = Candidates.OrderByDescending(u => u.unitLife.currentLife).ToList();
                Unit target = selection[rng.Next(Candidates.Count)];
                return new SpellTarget() { targetUnit = target, position = ExtrapolateUnitPosition(target) };
            }
            else
            {
                return new SpellTarget() { targetUnit = null };
            }
        }
        /// <summary>
        /// Looks at own buildings with currentLifeFraction below 750. The building's own position
        /// is used as the target, with no extrapolation.
        /// </summary>
        SpellTarget FindBuildingToSupercharge()
        {
            //hold the line
            Candidates.Clear();
            foreach (var playerUnit in context.unitTracker.activePlayerUnits[pindex])
            {
                if (playerUnit.unitLife.currentLifeFraction < 750 && playerUnit.Alive && playerUnit.unitStatsModifier.lifeStat.isBuilding)
                {
                    Candidates.Add(playerUnit);
                }
            }

            if (Candidates.Count > 0)
            {
                var selection = Candidates.OrderBy(u => u.unitLife.currentLife).ToList();
                Unit target = selection[rng.Next(Candidates.Count)];
                return new SpellTarget() { targetUnit = target, position = target.Position };
            }
            else
            {
                return new SpellTarget() { targetUnit = null };
            }
        }

        SpellTarget FindBuildingSafeArea()
        {
            // Casts only while MyTowerCount is above zero. It keeps the castle's Y and picks one
            // of two fixed X values with equal odds.
            if (0 < MyTowerCount)//as long as we have a tower we can cast this
            {
                Vector2Fixed bestPos = MyCastle.Position;
                int rand = rng.Next(2);
                if (rand == 0)
                {
                    bestPos.X = 10000;
                }else
                {
                    bestPos.X = 80000;
                }
                return new SpellTarget() { targetUnit = MyCastle, position = bestPos };
            }
            return new SpellTarget() { targetUnit = null };
        }
        /// <summary>
        /// Multiplying by direction makes a larger Y mean further forward for both players. The
        /// spawn Y is the furthest-forward point among the castle and all own units. Example:
        /// player 1 with the castle at Y 100 and a unit at Y 40 gives -100 and -40; the max is -40,
        /// which maps back to Y 40. X is random in [-max, max), since the upper bound is exclusive.
        /// </summary>
        SpellTarget FindTitanSpawnArea()
        {
            long direction=pindex == 1 ? -1 : 1;
            long yPosition=MyCastle.Position.Y*direction;
            for(int i = 0; i < context.unitTracker.activePlayerUnits[pindex].Count; i++)
            {
                var position = context.unitTracker.activePlayerUnits[pindex][i].Position.Y*direction;
                yPosition = Math.Max(yPosition, position);
            }
            return new SpellTarget() { targetUnit = MyCastle, position = new Vector2Fixed(rng.Next(-context.ruleset.MatchRuleset.FieldSpawnMaximumX, context.ruleset.MatchRuleset.FieldSpawnMaximumX),yPosition*direction) };

        }

        SpellTarget FindBuildingAttackArea()
        {
            long direction = pindex == 1 ? -1 : 1;
            // The forward limit comes from a ruleset table indexed by the current enemy tower
            // count, mirrored into the same direction space as the Y values.
            long trueMaxZForEnemyTowerCount = context.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[EnemyTowerCount]*direction;
            long yPosition = MyCastle.Position.Y*direction;
            bool valid = false;
            for(int i = 0; i < context.unitTracker.activePlayerUnits[eindex].Count; i++)
            {
                var position = context.unitTracker.activePlayerUnits[eindex][i].Position.Y*direction;
                if (position < trueMaxZForEnemyTowerCount)
                {
                    // Keeps the lowest mirrored Y among enemy units below the limit. valid makes
                    // the first match replace the castle's starting Y, so the castle is never
                    // compared.
                    yPosition = valid ? Math.Min(yPosition,position) : position;
                    valid = true;
                }
            }
            // If no enemy unit is below the limit, there is no target.
            if (valid)
            {
                return new SpellTarget() { targetUnit = MyCastle, position = new Vector2Fixed(rng.Next(-context.ruleset.MatchRuleset.FieldSpawnMaximumX, context.ruleset.MatchRuleset.FieldSpawnMaximumX), yPosition*direction) };
            }
            else
            {
                return new SpellTarget() { targetUnit = null };
            }
        }
        #endregion
    }
}
