/*
 * Picks team-specific colors, materials and particle sets for a non-building unit before the
 * shared effect setup runs. Side 0 uses the _Red arrays and side 1 the _Blue ones. A side array
 * replaces the shared one only when it is non-empty, so an empty side array keeps the shared
 * default.
 */
namespace Dalvodor.Siege.Game
{
    using UnityEngine;

    public class UnitEffectVisualizerTeamColor : UnitEffectVisualizer
    {
        public Color[] meshColors;

        public Material[] unitEffectMaterials;

        public ParticleSystem[] playOnAdd_Red;
        public ParticleSystem[] playOnRemove_Red;
        public ParticleSystem[] stopOnRemove_Red;

        public ParticleSystem[] playOnTick_Red;

        public ParticleSystem[] playOnAdd_Blue;
        public ParticleSystem[] playOnRemove_Blue;
        public ParticleSystem[] stopOnRemove_Blue;

        public ParticleSystem[] playOnTick_Blue;

        public override void Init(Unit unit)
        {
            if (!unit.unitStatsModifier.lifeStat.isBuilding)
            {
                // Any material index other than 0 counts as side 1: index 0 gives side 0 and index
                // 3 gives side 1. When its flag is set, meshColors or unitEffectMaterials needs an
                // entry for that side.
                int teamSide = (GameCoordinator.instance.teamMaterialIndex[unit.playerIndex] == 0) ? 0 : 1;

                if (this.changeUnitColor)
                {
                    this.meshColor = this.meshColors[teamSide];
                }

                if (this.changeUnitMaterial)
                {
                    this.unitEffectMaterial = this.unitEffectMaterials[teamSide];
                }

                if ((teamSide == 0) && (this.playOnAdd_Red.Length > 0))
                {
                    this.playOnAdd = this.playOnAdd_Red;
                }
                if ((teamSide == 1) && (this.playOnAdd_Blue.Length > 0))
                {
                    this.playOnAdd = this.playOnAdd_Blue;
                }

                if ((teamSide == 0) && (this.playOnRemove_Red.Length > 0))
                {
                    this.playOnRemove = this.playOnRemove_Red;
                }
                if ((teamSide == 1) && (this.playOnRemove_Blue.Length > 0))
                {
                    this.playOnRemove = this.playOnRemove_Blue;
                }

                if ((teamSide == 0) && (this.stopOnRemove_Red.Length > 0))
                {
                    this.stopOnRemove = this.stopOnRemove_Red;
                }
                if ((teamSide == 1) && (this.stopOnRemove_Blue.Length > 0))
                {
                    this.stopOnRemove = this.stopOnRemove_Blue;
                }

                if ((teamSide == 0) && (this.playOnTick_Red.Length > 0))
                {
                    this.playOnTick = this.playOnTick_Red;
                }
                if ((teamSide == 1) && (this.playOnTick_Blue.Length > 0))
                {
                    this.playOnTick = this.playOnTick_Blue;
                }
            }
            // The swaps must come first because base.Init plays playOnAdd. For buildings they are
            // skipped and the shared arrays stay.
            base.Init(unit);
        }
    }
}
