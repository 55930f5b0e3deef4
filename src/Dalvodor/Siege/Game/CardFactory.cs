/*
 * Builds per-player card statistics at match start and turns a played card into its in-game effect
 * inside the lockstep simulation. Initialize walks both players' active decks, caps each card's
 * level at the ruleset maximum, and stores one stat object per card id, registering spawned units
 * with the unit factory along the way. At play time, PlayCard looks up that stored stat, checks
 * the hand and spends mana through the shared context, records the play with the deck dealer and
 * the lockstep hash, and then dispatches by card id to a unit spawn or to PlaySpell. Initialize
 * must run before any other method, because every lookup reads the dictionaries it fills.
 */
using System.Collections.Generic;

using Dalvodor.Siege.SharedDataDefinitions;

using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One instance serves both players. The fixed array size and loop bound in Initialize mean
    /// player indices are 0 and 1.
    /// </summary>
    public class CardFactory
    {
        /// <summary>
        /// Simulation services are reached through this context: ruleset, unit factory, deck
        /// dealer, mana manager and lockstep hash. It stays null until Initialize runs.
        /// </summary>
        GameSimulationContext gameSimulationContext;

        /// <summary>
        /// Holds one dictionary per player, keyed by card id. Each id maps to the single stat
        /// object built for that player's deck at its capped level. PlayCard, PlaySpell,
        /// GetCardManaCost and the mana override all read or change these same instances.
        /// </summary>
        Dictionary<CardId, CardStat>[] playerCardStats;

        /// <summary>
        /// Does no setup. The factory cannot be used until Initialize supplies the context.
        /// </summary>
        public CardFactory()
        {

        }

        /// <summary>
        /// Rebuilds both players' dictionaries from scratch, so a second call discards earlier
        /// stats, including any overridden mana costs. Units are registered with the unit factory
        /// during this call, so the context must already hold that factory.
        /// </summary>
        public void Initialize( GameSimulationContext gameSimulationContext)
        {
            this.gameSimulationContext = gameSimulationContext;

            // store card stats for each player
            playerCardStats = new Dictionary<CardId, CardStat>[2];

            // Spell cards are processed before troop cards. Both lists go through the same
            // AddCardStat path, so the split only affects the order in which entries are added.
            for( int p=0; p<2; ++p)
            {
                playerCardStats[p] = new Dictionary<CardId, CardStat>();

                var activeDeck = gameSimulationContext.playerProfiles[p].ActiveDeck;
                // If the same card id appears twice across a player's spell and troop lists,
                // Dictionary.Add in the helpers throws ArgumentException and Initialize stops
                // partway.
                for( int i=0; i<activeDeck.SpellCards.Length; ++i)
                {
                    CardId cardId = activeDeck.SpellCards[i].CardId;
                    // The ruleset supplies the card's definition. Its CardId drives dispatch, its
                    // ManaCost feeds the unit cost, and its SpawnsUnit decides which unit is
                    // registered.
                    CardRule cardRule = gameSimulationContext.ruleset.GetCardRule( cardId);

                    // Add Card to dictionary
                    AddCardStat( cardRule, p, activeDeck.SpellCards[i].Level);
                }

                for( int i=0; i<activeDeck.TroopCards.Length; ++i)
                {
                    CardId cardId = activeDeck.TroopCards[i].CardId;
                    CardRule cardRule = gameSimulationContext.ruleset.GetCardRule( cardId);

                    // Add Card to dictionary
                    AddCardStat( cardRule, p, activeDeck.TroopCards[i].Level);
                }
            }
        }

        /// <summary>
        /// Any card whose rule names a spawned unit has that unit marked as required first, spells
        /// included. The stat type is then chosen by card id. The level is capped only from above:
        /// with a ruleset maximum of 10, a deck level of 12 becomes 10, while a level of 3 stays 3.
        /// </summary>
        void AddCardStat( CardRule cardRule, int playerIndex, int cardLevel)
        {
            // Add units involved with this card
            if( (UnitId)cardRule.SpawnsUnit != UnitId.None)
                gameSimulationContext.unitFactory.MarkUnitRequired( cardRule.SpawnsUnit);

            // Cards fall into three groups: units that appear at the castle, units placed on the
            // field, and every other id, which goes to the spell branch.
            switch( cardRule.CardId)
            {
                // Unit cards
                case CardId.Swordsman:
                case CardId.Dragonling:
                case CardId.Boar:
                case CardId.Ninja:
                case CardId.Werewolf:
                case CardId.Sorcerer:
                case CardId.Archer:
                case CardId.Huntress:
                case CardId.Ballista:
                case CardId.Bombard:
				case CardId.Minotaur:
                case CardId.Gorgon:
                case CardId.ShieldKnight:
                case CardId.Gyrocopter:
                case CardId.Banshee:
                case CardId.Armadillo:
                case CardId.Corrupted:
                case CardId.OrcBerserker:
                case CardId.Sniper:
                case CardId.Healer:
                case CardId.WitchDoctor:
                case CardId.Sapper:
                case CardId.Mortar:
                case CardId.Valkyrie:

                    // These cards get a castle-spawn stat, and their unit cost is split across the
                    // spawn count.
                    AddSpawnUnitAtCastleCardStat( cardRule, playerIndex, System.Math.Min(gameSimulationContext.ruleset.MatchRuleset.MaxCardLevel, cardLevel));
                    break;
                
                case CardId.SiegeGolem:
                case CardId.Hydra:
                case CardId.ManaTower:
                case CardId.SwordsmanTower:
                case CardId.WindElemental:
                case CardId.OrcThrasher:
                case CardId.AttackTower:
                case CardId.Martyr:
                case CardId.FireElemental:
                case CardId.Phantom:
                case CardId.ManaTroll:
                case CardId.Trebuchet:
                case CardId.TitanKiller:
                case CardId.CorruptedPool:
                case CardId.MonkeyKing:
                case CardId.Tentacle:
                case CardId.BoarTower:
                    // Field-placed units register one unit carrying the full scaled card cost.
                    AddSpawnUnitCardStat( cardRule, playerIndex, System.Math.Min(gameSimulationContext.ruleset.MatchRuleset.MaxCardLevel, cardLevel));
                    break;

                // Any id not listed above is treated as a spell. AddSpellCardStat throws
                // NotImplementedException for ids it does not know, so a new card must be added to
                // one of these groups.
                default:                        
                    AddSpellCardStat( cardRule, playerIndex, System.Math.Min(gameSimulationContext.ruleset.MatchRuleset.MaxCardLevel, cardLevel));
                    break;

            }

        }

        /// <summary>
        /// Builds and stores the stat, then registers the unit's stat for this player and level
        /// with the unit factory. The last argument is the mana cost scaled by 1000, so a 4-mana
        /// card passes 4000.
        /// </summary>
        void AddSpawnUnitCardStat( CardRule cardRule, int playerIndex, int cardLevel)
        {
            SpawnUnitCardStat cardStat = new SpawnUnitCardStat();
            cardStat.Initialize( cardRule, playerIndex, cardLevel);
            // Add is used rather than indexer assignment, so a duplicate card id throws instead of
            // overwriting.
            playerCardStats[playerIndex].Add( cardRule.CardId, cardStat);

            gameSimulationContext.unitFactory.AddUnitStat( cardStat.unitId, playerIndex, cardLevel, cardRule.ManaCost * 1000);
        }

        /// <summary>
        /// Works like AddSpawnUnitCardStat, except the scaled cost is divided by the stat's spawn
        /// count to give a per-unit share. For example, a 3-mana card spawning 2 units passes 3000
        /// / 2 = 1500. The stat must be initialized before this division, because spawnCount comes
        /// from it.
        /// </summary>
        void AddSpawnUnitAtCastleCardStat( CardRule cardRule, int playerIndex, int cardLevel)
        {

            SpawnUnitAtCastleCardStat cardStat = new SpawnUnitAtCastleCardStat();
            cardStat.Initialize( cardRule, playerIndex, cardLevel);
            playerCardStats[playerIndex].Add( cardRule.CardId, cardStat);

            gameSimulationContext.unitFactory.AddUnitStat( cardStat.unitId, playerIndex, cardLevel, cardRule.ManaCost * 1000 / cardStat.spawnCount);
        }

        /// <summary>
        /// Maps each spell card id to its own stat class, initializes it at the capped level and
        /// stores it. The class chosen here must be the type PlaySpell casts to for the same id;
        /// otherwise the cast there yields null.
        /// </summary>
        void AddSpellCardStat( CardRule cardRule, int playerIndex, int cardLevel)
        {
            switch( cardRule.CardId)
            {
                case CardId.Fireball:
                    FireballCardStat fireballCardStat = new FireballCardStat();
                    fireballCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, fireballCardStat);
                    break;
                
                case CardId.Coldsnap:
                    ColdsnapCardStat coldsnapCardStat = new ColdsnapCardStat();
                    coldsnapCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, coldsnapCardStat);
                    break;

                case CardId.Haste:
                    HasteCardStat hasteCardStat = new HasteCardStat();
                    hasteCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, hasteCardStat);
                    break;

                case CardId.ArcaneAegis:
                    ArcaneAegisCardStat arcaneAegisCardStat = new ArcaneAegisCardStat();
                    arcaneAegisCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, arcaneAegisCardStat);
                    break;

                case CardId.TidalWave:
                    TidalWaveCardStat tidalWaveCardStat = new TidalWaveCardStat();
                    tidalWaveCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, tidalWaveCardStat);
                    break;

                // units
                case CardId.SiegeGolem:
                case CardId.Hydra:
                case CardId.ManaTower:
                case CardId.SwordsmanTower:
                case CardId.WindElemental:
                case CardId.OrcThrasher:
                case CardId.AttackTower:
                case CardId.Martyr:
                case CardId.FireElemental:
                case CardId.Phantom:
                case CardId.ManaTroll:
                case CardId.Trebuchet:
                case CardId.TitanKiller:
                case CardId.CorruptedPool:
                case CardId.MonkeyKing:
                case CardId.Tentacle:
                case CardId.BoarTower:
                    CardStat spellStat = new CardStat();
                    spellStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, spellStat);
                    break;

                case CardId.ChainLightning:
                    ChainLightningCardStat chainLightningCardStat = new ChainLightningCardStat();
                    chainLightningCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, chainLightningCardStat);
                    break;

                case CardId.HealingRay:
                    HealingRayCardStat healingRayCardStat = new HealingRayCardStat();
                    healingRayCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, healingRayCardStat);
                    break;

                case CardId.Sludge:
                    SludgeCardStat sludgeCardStat = new SludgeCardStat();
                    sludgeCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, sludgeCardStat);
                    break;

                case CardId.HoldTheLine:
                    HoldTheLineCardStat holdTheLineCardStat = new HoldTheLineCardStat();
                    holdTheLineCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, holdTheLineCardStat);
                    break;

                case CardId.Reinforce:
                    ReinforceCardStat reinforceCardStat = new ReinforceCardStat();
                    reinforceCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, reinforceCardStat);
                    break;

                case CardId.ShieldBreak:
                    ShieldBreakCardStat shieldBreakCardStat = new ShieldBreakCardStat();
                    shieldBreakCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, shieldBreakCardStat);
                    break;

                case CardId.Enrage:
                    EnrageCardStat enrageCardStat = new EnrageCardStat();
                    enrageCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, enrageCardStat);
                    break;

                case CardId.Grow:
                    GrowCardStat growCardStat = new GrowCardStat();
                    growCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, growCardStat);
                    break;

                // The Retreat id uses the Recall stat class, and PlaySpell pairs it with
                // RecallCard to match.
                case CardId.Retreat:
                    RecallCardStat recallCardStat = new RecallCardStat();
                    recallCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, recallCardStat);
                    break;

                case CardId.Contagion:
                    ContagionCardStat contagionCardStat = new ContagionCardStat();
                    contagionCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, contagionCardStat);
                    break;

                case CardId.ArrowStorm:
                    ArrowStormCardStat arrowStormCardStat = new ArrowStormCardStat();
                    arrowStormCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, arrowStormCardStat);
                    break;
            

                case CardId.GravityWell:
                    GravityWellCardStat gravityWellCardStat = new GravityWellCardStat();
                    gravityWellCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, gravityWellCardStat);
                    break;
            

                case CardId.Wisp:
                    WispCardStat wispCardStat = new WispCardStat();
                    wispCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, wispCardStat);
                    break;
            

                case CardId.Ninjutsu:
                    // Ninjutsu, BramblePatch and Landmines all use SpawnMultiUnitsCardStat, but
                    // each id still gets its own instance.
                    SpawnMultiUnitsCardStat ninjutsuCardStat = new SpawnMultiUnitsCardStat();
                    ninjutsuCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, ninjutsuCardStat);
                    break;
            

                case CardId.Wall:
                    WallCardStat wallCardStat = new WallCardStat();
                    wallCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, wallCardStat);
                    break;
            

                case CardId.FireStorm:
                    FireStormCardStat fireStormCardStat = new FireStormCardStat();
                    fireStormCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, fireStormCardStat);
                    break;
            
                
                case CardId.BramblePatch:
                    SpawnMultiUnitsCardStat bramblePatchCardStat = new SpawnMultiUnitsCardStat();
                    bramblePatchCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, bramblePatchCardStat);
                    break;
            
                case CardId.Portal:
                    PortalCardStat portalCardStat = new PortalCardStat();
                    portalCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, portalCardStat);
                    break;
            
                case CardId.Blizzard:
                    BlizzardCardStat blizzardCardStat = new BlizzardCardStat();
                    blizzardCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, blizzardCardStat);
                    break;
            
                case CardId.Protection:
                    ProtectionCardStat protectionCardStat = new ProtectionCardStat();
                    protectionCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, protectionCardStat);
                    break;

                case CardId.Landmines:
                    SpawnMultiUnitsCardStat landminesCardStat = new SpawnMultiUnitsCardStat();
                    landminesCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, landminesCardStat);
                    break;
            
                case CardId.HealingCircle:
                    HealingCircleCardStat healingCircleCardStat = new HealingCircleCardStat();
                    healingCircleCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, healingCircleCardStat);
                    break;
            
                case CardId.Boulder:
                    BoulderCardStat boulderCardStat = new BoulderCardStat();
                    boulderCardStat.Initialize( cardRule, playerIndex, cardLevel);
                    playerCardStats[playerIndex].Add( cardRule.CardId, boulderCardStat);
                    break;

                // Reached for an id that neither this switch nor AddCardStat's unit groups cover.
                // The exception aborts Initialize.
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Reads the cost from the stored stat, so it reflects any override set by
        /// MakeSpellsCheapForScreenShots. A card id absent from that player's deck throws
        /// KeyNotFoundException.
        /// </summary>
        public int GetCardManaCost( CardId cardIdentifier, int playerIndex)
        {
            CardStat cardStat = playerCardStats[playerIndex][cardIdentifier];
            return cardStat.manaCost;
        }

        /// <summary>
        /// Overwrites manaCost on every stat of one player, units and spells alike, and leaves the
        /// other player's costs untouched. Because the stored instances are changed in place,
        /// PlayCard charges the new cost until Initialize rebuilds the dictionaries.
        /// </summary>
        public void MakeSpellsCheapForScreenShots( int cost, int playerIndex)
        {
            foreach( KeyValuePair<CardId, CardStat> cardStat in playerCardStats[playerIndex])
            {
                cardStat.Value.manaCost = cost;
            }
        }

        /// <summary>
        /// First clamps the point to the field rectangle. For the listed field-placed units, it
        /// then narrows the point further through the unit factory, passing that unit's radius.
        /// Every other card, including castle-spawn units and the remaining spells, keeps only the
        /// rectangle clamp.
        /// </summary>
        public Vector2Fixed RestrictCardToPlayableBounds( CardId cardIdentifier, int playerIndex, Vector2Fixed position)
        {
            position = RestrictSpellPosition( position);

            switch( cardIdentifier)
            {
                // most units
                case CardId.Hydra:
                case CardId.ManaTower:
                case CardId.SwordsmanTower:
                case CardId.WindElemental:
                case CardId.OrcThrasher:
                case CardId.AttackTower:
                case CardId.Martyr:
                case CardId.FireElemental:
                case CardId.Phantom:
                case CardId.ManaTroll:
                case CardId.Trebuchet:
                case CardId.MonkeyKing:
				case CardId.SiegeGolem:
				case CardId.Wall:
                case CardId.BoarTower:
                    // The as cast yields null when the stored stat is not a SpawnUnitCardStat, and
                    // the null check then leaves the rectangle-clamped position as it is. The
                    // dictionary lookup itself throws if the card is not in the player's deck.
                    SpawnUnitCardStat spawnUnitCardStat = playerCardStats[playerIndex][cardIdentifier] as SpawnUnitCardStat;
                    if(spawnUnitCardStat != null)
                    {
                        // The radius is fetched per player, because unit stats are registered per
                        // player and level in AddSpawnUnitCardStat.
                        long unitRadius = gameSimulationContext.unitFactory.GetUnitStatRadius( playerIndex, spawnUnitCardStat.unitId);
                        position = gameSimulationContext.unitFactory.RestrictSpawnPosition( playerIndex, position, unitRadius);
                    }
                    break;

                default:
                    break;
            }

            return position;
        }

        /// <summary>
        /// Clamps each axis independently into the range from -unitBounds to +unitBounds. With
        /// unitBounds.X of 10, an X of 14 becomes 10 and an X of -12 becomes -10; Y is handled the
        /// same way. A point already inside the range comes back unchanged.
        /// </summary>
        public Vector2Fixed RestrictSpellPosition( Vector2Fixed position)
        {
            if( position.X > GameConstants.unitBounds.X)
                position.X = GameConstants.unitBounds.X;
            if( position.X < -GameConstants.unitBounds.X)
                position.X = -GameConstants.unitBounds.X;
            if( position.Y > GameConstants.unitBounds.Y)
                position.Y = GameConstants.unitBounds.Y;
            if( position.Y < -GameConstants.unitBounds.Y)
                position.Y = -GameConstants.unitBounds.Y;

            return position;
        }

        /// <summary>
        /// The steps run in order: lookup, hand check, mana, hand update with hash, then the
        /// effect. This keeps every peer's simulation stepping identically.
        /// </summary>
        public void PlayCard( CardId cardIdentifier, int playerIndex, Vector2Fixed position)
        {
            // The lookup happens before the hand check, so an id missing from the player's
            // dictionary throws KeyNotFoundException rather than returning quietly.
            CardStat cardStat = playerCardStats[playerIndex][cardIdentifier];

            // Check if it's in the hand
            if( !gameSimulationContext.deckDealer.CardInHand( playerIndex, cardIdentifier))
            {
                // When the card is not in hand, nothing changes: no mana is requested and no hash
                // is applied.
                return;
            }

            // If SpendMana reports failure, the play is dropped before the deck dealer is touched,
            // so the card stays in hand.
            if( !gameSimulationContext.manaManager.SpendMana( playerIndex, GetCardManaCost(cardIdentifier, playerIndex)))
                return;

            // actually play the card
            // adjust deckDealer
            gameSimulationContext.deckDealer.CardWasPlayed( playerIndex, cardIdentifier);
            // The deck dealer is hashed after CardWasPlayed, so the contribution reflects the
            // updated hand. This happens before any effect is created.
            gameSimulationContext.lockstepSimulation.ApplyHashContribution( gameSimulationContext.deckDealer);

            // Dispatches by card id. The stored stat must be of the type each branch casts to, as
            // set up in AddCardStat and AddSpellCardStat.
            switch( cardIdentifier)
            {
                case CardId.Swordsman:
                case CardId.Dragonling:
                case CardId.Boar:
                case CardId.Ninja:
                case CardId.Werewolf:
                case CardId.Sorcerer:
                case CardId.Archer:
                case CardId.Huntress:
                case CardId.Ballista:
                case CardId.Bombard:
				case CardId.Minotaur:
                case CardId.Gorgon:
                case CardId.ShieldKnight:
                case CardId.Gyrocopter:
                case CardId.Banshee:
                case CardId.Armadillo:
                case CardId.Corrupted:
                case CardId.OrcBerserker:
                case CardId.Sniper:
                case CardId.Healer:
                case CardId.WitchDoctor:
                case CardId.Sapper:
                case CardId.Mortar:
                case CardId.Valkyrie:
                {
                    // Castle-spawn units ignore the position argument. The unit, count and pattern
                    // come from the stat built in Initialize.
                    SpawnUnitAtCastleCardStat spawnUnitAtCastleCardStat = cardStat as SpawnUnitAtCastleCardStat;

                    gameSimulationContext.unitFactory.SpawnUnitsAtCastle(
                        playerIndex, 
                        spawnUnitAtCastleCardStat.unitId, 
                        spawnUnitAtCastleCardStat.spawnCount, 
                        spawnUnitAtCastleCardStat.spawnPattern);
                    break;
                }

                case CardId.SiegeGolem:
                case CardId.Hydra:
                case CardId.ManaTower:
                case CardId.SwordsmanTower:
                case CardId.WindElemental:
                case CardId.OrcThrasher:
                case CardId.AttackTower:
                case CardId.Martyr:
                case CardId.FireElemental:
                case CardId.Phantom:
                case CardId.ManaTroll:
                case CardId.Trebuchet:
                case CardId.MonkeyKing:
                case CardId.BoarTower:
                {
                    // Spawns one unit at the given position. PlayCard applies no clamp of its own
                    // here, so the position is used as passed.
                    SpawnUnitCardStat spawnUnitCardStat = cardStat as SpawnUnitCardStat;
                    
                    gameSimulationContext.unitFactory.SpawnUnitOnField(
                        playerIndex, 
                        spawnUnitCardStat.unitId, 
                        position); 
                    break;
                }
                
                case CardId.TitanKiller:
                case CardId.CorruptedPool:
                case CardId.Tentacle:
                {
                    // These three ids use SpawnUnitOnFullField instead of SpawnUnitOnField. They
                    // are also absent from the radius-based clamp in RestrictCardToPlayableBounds.
                    SpawnUnitCardStat spawnUnitCardStat = cardStat as SpawnUnitCardStat;
                    gameSimulationContext.unitFactory.SpawnUnitOnFullField( playerIndex, spawnUnitCardStat.unitId, position); 
                    break;
                }

                // Spells
                case CardId.Fireball: 
                case CardId.ArcaneAegis:
                case CardId.TidalWave:
                case CardId.Haste: 
                case CardId.Grow:
                case CardId.HoldTheLine:
                case CardId.Reinforce:
                case CardId.Retreat: 
                case CardId.Sludge: 
                case CardId.ShieldBreak: 
                case CardId.HealingRay: 
                case CardId.Enrage:
                case CardId.Contagion:
                case CardId.Coldsnap:
                case CardId.ChainLightning:
                case CardId.ArrowStorm:
                case CardId.GravityWell:
                case CardId.Wisp:
                case CardId.Ninjutsu:
                case CardId.Wall:
                case CardId.FireStorm:
                case CardId.BramblePatch:
				case CardId.Portal:
                case CardId.Blizzard:
                case CardId.Protection:
                case CardId.Landmines:
                case CardId.HealingCircle:
                case CardId.Boulder:
                    // Wall is handled as a spell here, even though RestrictCardToPlayableBounds
                    // lists it with the field units.
                    PlaySpell( cardIdentifier, playerIndex, position);
                    break;

                default:
                    // An id that has a stored stat but no branch here throws after mana has been
                    // spent and the hand updated.
                    throw new System.NotImplementedException();
            }

        }

        /// <summary>
        /// Creates a fresh effect object for each cast and hands it the context, player, target
        /// position and that player's stored stat. Initialize is the only call made on the effect,
        /// and this method keeps no reference to it.
        /// </summary>
        void PlaySpell( CardId cardIdentifier, int playerIndex, Vector2Fixed position)
        {
            // add spell to the field
            switch( cardIdentifier)
            {
                case CardId.HealingRay:
                {
                    HealingRaySpell healingRay = new HealingRaySpell();
                    // The as cast returns null if the stored stat has another type, so each case's
                    // cast must match the class chosen in AddSpellCardStat.
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as HealingRayCardStat;
                    healingRay.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Fireball:
                {
                    FireballCard fireball = new FireballCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as FireballCardStat;
                    fireball.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Haste:
                {
                    HasteCard haste = new HasteCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as HasteCardStat;
                    haste.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Coldsnap:
                {
                    ColdsnapCard coldsnap = new ColdsnapCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as ColdsnapCardStat;
                    coldsnap.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.ArcaneAegis:
                {
                    ArcaneAegisCard arcaneAegis = new ArcaneAegisCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as ArcaneAegisCardStat;
                    arcaneAegis.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.ChainLightning:
                {
                    ChainLightningCard chainLightning = new ChainLightningCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as ChainLightningCardStat;
                    chainLightning.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.TidalWave:
                {
                    TidalWaveCard tidalWave = new TidalWaveCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as TidalWaveCardStat;
                    tidalWave.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Sludge:
                {
                    SludgeCard sludge = new SludgeCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as SludgeCardStat;
                    sludge.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.ShieldBreak:
                {
                    ShieldBreakCard shieldBreak = new ShieldBreakCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as ShieldBreakCardStat;
                    shieldBreak.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.HoldTheLine:
                {
                    HoldTheLineCard holdTheLine = new HoldTheLineCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as HoldTheLineCardStat;
                    holdTheLine.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Reinforce:
                {
                    ReinforceCard reinforce = new ReinforceCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as ReinforceCardStat;
                    reinforce.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Enrage:
                {
                    EnrageCard enrage = new EnrageCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as EnrageCardStat;
                    enrage.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Grow:
                {
                    GrowCard grow = new GrowCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as GrowCardStat;
                    grow.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Retreat:
                {
                    // Retreat plays the Recall effect, consistent with the RecallCardStat stored
                    // for it.
                    RecallCard recall = new RecallCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as RecallCardStat;
                    recall.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Contagion:
                {
                    ContagionCard contagion = new ContagionCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as ContagionCardStat;
                    contagion.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.ArrowStorm:
                { 
                    ArrowStormCard arrowStorm = new ArrowStormCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as ArrowStormCardStat;
                    arrowStorm.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.GravityWell:
                {
                    GravityWellCard gravityWell = new GravityWellCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as GravityWellCardStat;
                    gravityWell.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Wisp:
                {
                    WispCard wisp = new WispCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as WispCardStat;
                    wisp.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Ninjutsu:
                {
                    // Ninjutsu, BramblePatch and Landmines all create a SpawnMultiUnitsCard. Each
                    // reads its own SpawnMultiUnitsCardStat instance from the player's dictionary.
                    SpawnMultiUnitsCard ninjutsu = new SpawnMultiUnitsCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as SpawnMultiUnitsCardStat;
                    ninjutsu.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Wall:
                {
                    WallCard wall = new WallCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as WallCardStat;
                    // Wall is the only spell whose position goes through RestrictSpawnPosition
                    // here. It passes a radius of 0, unlike the unit radius used for field units
                    // in RestrictCardToPlayableBounds.
                    position = gameSimulationContext.unitFactory.RestrictSpawnPosition( playerIndex, position, 0);
                    wall.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.FireStorm:
                {
                    FireStormCard fireStorm = new FireStormCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as FireStormCardStat;
                    fireStorm.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.BramblePatch:
                {
                    SpawnMultiUnitsCard bramblePatch = new SpawnMultiUnitsCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as SpawnMultiUnitsCardStat;
                    bramblePatch.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Portal:
                {
                    PortalCard portal = new PortalCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as PortalCardStat;
                    portal.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Blizzard:
                {
                    BlizzardCard blizzard = new BlizzardCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as BlizzardCardStat;
                    blizzard.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Protection:
                {
                    ProtectionCard protection = new ProtectionCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as ProtectionCardStat;
                    protection.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Landmines:
                {
                    SpawnMultiUnitsCard landmines = new SpawnMultiUnitsCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as SpawnMultiUnitsCardStat;
                    landmines.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.HealingCircle:
                {
                    HealingCircleCard healingCircle = new HealingCircleCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as HealingCircleCardStat;
                    healingCircle.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                case CardId.Boulder:
                {
                    BoulderCard boulder = new BoulderCard();
                    var spellStat = playerCardStats[playerIndex][cardIdentifier] as BoulderCardStat;
                    boulder.Initialize( gameSimulationContext, playerIndex, position, spellStat);
                    break;
                }

                default:
                    // Unknown ids throw. By this point PlayCard has already spent the mana and
                    // updated the hand.
                    throw new System.NotImplementedException();
            }
        }        
    }
}
