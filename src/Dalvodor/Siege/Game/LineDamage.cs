using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Damages the target and every other valid unit in a lineLength by lineWidth rectangle that
    /// runs from the attacker toward the target. Each unit hit also gets the damage effect set
    /// for the same damage index. The line size comes from a LineDamageStatModifier or a
    /// LineMultiDamageStatModifier.
    /// </summary>
    public class LineDamage : IUnitDamage
    {
        private Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();

        private RectangleSearch rectangleSearch = new RectangleSearch();

        public LineDamage()
        {
        }

        public void Initialize(Unit unit)
        {
        }

        public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
        {
            damageEffects[damageIndex] = damageEffect;
        }

        public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
        {
            IDamageEffect damageEffect;
            damageEffects.TryGetValue(damageIndex, out damageEffect);

            Vector2Fixed start;
            long lineLength;
            long lineWidth;
            GetLine(unit, toUnit, out start, out lineLength, out lineWidth);
            Vector2Fixed forward = (toUnit.Position - unit.Position).Normalized;
            // Centred half its length ahead of its start, so the line runs from there out to lineLength.
            rectangleSearch.SetParameters(start + forward * (lineLength / 2), lineLength, lineWidth, Vector2Fixed.Heading(unit.Position, toUnit.Position));

            SimpleDamage.ApplyDamageBasedOnTargetType(unit, toUnit);
            if (damageEffect != null)
            {
                damageEffect.ApplyDamageEffect(unit, toUnit);
            }

            foreach (Unit targetUnit in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(rectangleSearch, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
            {
                if (targetUnit != null && targetUnit != toUnit)
                {
                    SimpleDamage.ApplyDamageBasedOnTargetType(unit, targetUnit);
                    if (damageEffect != null)
                    {
                        damageEffect.ApplyDamageEffect(unit, targetUnit);
                    }
                }
            }
        }

        /// <summary>The line starts at the attacker and runs toward the target.</summary>
        protected virtual void GetLine(Unit unit, Unit toUnit, out Vector2Fixed start, out long lineLength, out long lineWidth)
        {
            start = unit.Position;
            LineDamageStatModifier lineStat = unit.unitStatsModifier.damageStat as LineDamageStatModifier;
            if (lineStat != null)
            {
                lineLength = lineStat.lineLength;
                lineWidth = lineStat.lineWidth;
                return;
            }
            LineMultiDamageStatModifier lineMultiStat = unit.unitStatsModifier.damageStat as LineMultiDamageStatModifier;
            lineLength = lineMultiStat.lineLength;
            lineWidth = lineMultiStat.lineWidth;
        }
    }
}
