using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // Life stat, for generality; can be shared between objects (towers, enemies, ...)
    public class LifeStat {
        // defense (max health)
        public long maxHealth;

        // is building?
        public readonly bool isBuilding;

        // is titan?
        public readonly bool isTitan;

        // how long it takes for enemy to enter play field
        public readonly long enterPlayfieldMilliseconds;

        public readonly long enterPlayfieldMaxOffset;

        // disable avoidance until the unit reaches the playfield
        public readonly bool noAvoidanceOnSpawn;
        
        // whether this lifestat is a castle
        public bool isCastle;
        
        // whether this lifestat is a tower
        public bool isTower;
        
        // whether this lifestat is a manatower
        public bool isManaTower;
        
        // mana gained on death
        public readonly int milliManaValue;

        public LifeStat(UnitRule rule, UnitStats stats, int milliManaValue) {
            // This field is not readonly, so it can be changed after construction.
            maxHealth = rule.Stats["maxHealth"][stats.level];
            // Any nonzero value counts as true. isBuilding and isTitan are required keys.
            isBuilding = !(rule.Stats["isBuilding"][stats.level] == 0);
            isTitan = !(rule.Stats["isTitan"][stats.level] == 0);
            // The optional keys below are left at the default value of 0 or false when missing.
            if(rule.Stats.ContainsKey("enterPlayfieldMilliseconds")) {
                enterPlayfieldMilliseconds = rule.Stats["enterPlayfieldMilliseconds"][stats.level];
            }
            if(rule.Stats.ContainsKey("enterPlayfieldMaxOffset")){
                enterPlayfieldMaxOffset = rule.Stats["enterPlayfieldMaxOffset"][stats.level];
            }
            
            if(rule.Stats.ContainsKey("noAvoidanceOnSpawn")){
                noAvoidanceOnSpawn = !(rule.Stats["noAvoidanceOnSpawn"][stats.level] == 0);
            }
            
            if(rule.Stats.ContainsKey("isCastle")){
                isCastle = !(rule.Stats["isCastle"][stats.level] == 0);
            }
            
            if(rule.Stats.ContainsKey("isTower")){
                isTower = !(rule.Stats["isTower"][stats.level] == 0);
            }
            
            if(rule.Stats.ContainsKey("isManaTower")){
                isManaTower = !(rule.Stats["isManaTower"][stats.level] == 0);
            }
            
            // This value is passed in by the caller, not read from the rule table.
            this.milliManaValue = milliManaValue;
        }
    }
}
