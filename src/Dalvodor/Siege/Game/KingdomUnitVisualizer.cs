/*
 * Adapts a castle and its towers to the unit visualizer interfaces without deriving from
 * UnitVisualizer. Each Init stores the unit and looks up the shared scene visualizer in
 * GameCoordinator's kingdomAssetTrackers: the castle by player index, and a tower by its board
 * position. Attacks, death and projectile offsets then forward to that visualizer. Update adds a
 * health bar every frame while the unit is alive. The castle also reports damage to GameplayUI and
 * takes both of its player's towers down with it on death. Many interface members are empty or
 * return null or -1.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class KingdomCastleUnitVisualizer : MonoBehaviour, IUnitVisualizer, IUnitAttackVisualizer, IProjectileUnitVisualizer, IUnityUnitVisualizer
	{
		public Unit unit;

		/// <summary>
		/// The shared castle view for this unit's player; everything that shows the castle goes
		/// through it.
		/// </summary>
		private KingdomCastleVisualizer visualizer;
		/// <summary>
		/// Team material index for the unit's player, passed to the health bar.
		/// </summary>
		protected int TeamSide;
		#region implemented abstract members of UnitVisualizer

		public Transform effectParentTransform
		{
			get {
				// Effects aimed at the castle attach to the visualizer's projectile target rather
				// than to this object.
				return visualizer.projectileTargetTransform;
			}
		}

		public Transform shakeTransform
		{
			get
			{
				return null;
			}
		}

		public Renderer unitTeamRenderer
		{
			get
			{
				return null;
			}
		}

		//health bar offset vector based on team number
		private Vector3[] healthBarOffset = new Vector3[]
		{
			new Vector3(0, 8, 10),
			new Vector3(0, 8, -10)
		};

		#endregion

		#region IUnitVisualizer implementation

		public float unitRadius
		{
			get
			{
				// Divides spRadius by 1000 and halves it: a spRadius of 4000 gives 2.0, half of
				// what a tower reports for the same spRadius.
				return (unit.spRadius / 1000.0f) * 0.5f;
			}
		}

		public float unitMilliManaCost
		{
			get
			{
				return -1;
			}
		}

		public bool isTitan
		{
			get
			{
				return false;
			}
		}

		public void Init(Unit unit)
		{
			this.unit = unit;
			// The visualizer must be found before anything forwards to it, so Init has to run
			// before any attack, death or projectile query.
			SetVisualizer();
			TeamSide = GameCoordinator.instance.teamMaterialIndex[unit.playerIndex];
		}

		public void SetVisualizer()
		{
			visualizer = GameCoordinator.instance.kingdomAssetTrackers[unit.playerIndex].castle;
		}

		public void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
		{
			visualizer.DisplayAttack(attackIndex, otherUnit);
		}

		public void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit)
		{
		}

		public void AttackInterrupted(int attackIndex)
		{
		}

		public void HandleDamage()
		{
			// Because of these null checks and the GameplayUI cast, damage is ignored when no
			// coordinator or UI exists, or when the UI is of another type.
			if (GameCoordinator.instance != null && GameCoordinator.instance.gameUI != null)
			{
				GameplayUI gameplayUI = GameCoordinator.instance.gameUI as GameplayUI;
				if (gameplayUI != null)
				{
					gameplayUI.CastleDamaged(unit.playerIndex);
				}
			}
		}

		public void HandleDeath()
		{
			// The castle shows its own death first. The towers of the same player then show
			// theirs, each skipped when the tracker array is too short or the tower is null.
			visualizer.DisplayDeath();
			if (GameCoordinator.instance != null && GameCoordinator.instance.kingdomAssetTrackers != null && GameCoordinator.instance.kingdomAssetTrackers.Length > unit.playerIndex)
			{
				if (GameCoordinator.instance.kingdomAssetTrackers[unit.playerIndex].backTower != null)
				{
					GameCoordinator.instance.kingdomAssetTrackers[unit.playerIndex].backTower.DisplayDeath();
				}
				if (GameCoordinator.instance.kingdomAssetTrackers[unit.playerIndex].frontTower != null)
				{
					GameCoordinator.instance.kingdomAssetTrackers[unit.playerIndex].frontTower.DisplayDeath();
				}
			}
		}

		public void HandleHealthChange()
		{
		}

		public void HandleForcedMovement(long duration)
		{
		}

		public void HandleAttackSpeedChange(long multiplier)
		{
		}

		#endregion

		#region IProjectileUnitVisualizer implementation

		public Vector3 GetProjectileOffset(int damageIndex)
		{
			return visualizer.GetProjectileOffset(damageIndex);
		}

		public Vector3 GetProjectileTargetOffset()
		{
			return visualizer.GetProjectileTargetOffset();
		}

		#endregion

		void Update()
		{
			if (unit.Alive)
			{
				// healthBarOffset has two entries, so playerIndex must be 0 or 1; the two sides
				// mirror the bar's z offset at +10 and -10, at a height of 8.
				Vector3 position = this.transform.position + healthBarOffset[unit.playerIndex];
				// The life fraction is divided by GameConstants.base1000 before it is drawn; no
				// bar is added once the unit has died.
				CameraHealthBars.AddHealthBar(position, unit.unitLife.currentLifeFraction / (float)GameConstants.base1000, TeamSide, CameraHealthBars.HealthBarType.Castle);
			}
		}

		#region IUnitVisualizer implementation


		public void OnEffectVisualizerAdded(UnitEffectVisualizer visualizer)
		{
		}

		public void OnEffectVisualizerRemoved(UnitEffectVisualizer visualizer)
		{
		}

		public void PlayCelebration(bool winner)
		{
		}

        public void SetAnimationMode(int mode)
        {
        }

        #endregion

        public virtual void AttackKilledEnemy(IUnitVisualizer otherUnit)
        {
        }

        public void HideUnit() { }
        public void UnhideUnit() { }
        /// <summary>
        /// Explicit implementations expose the MonoBehaviour's transform and gameObject through
        /// IUnityUnitVisualizer.
        /// </summary>
        Transform IUnityUnitVisualizer.transform { get { return this.transform; } } GameObject IUnityUnitVisualizer.gameObject { get { return this.gameObject; } } 
    }

	public class KingdomTowerUnitVisualizer : MonoBehaviour, IUnitVisualizer, IUnitAttackVisualizer, IProjectileUnitVisualizer, IUnityUnitVisualizer
	{
		public Unit unit;

		/// <summary>
		/// The shared tower view that SetVisualizer picks from the unit's position.
		/// </summary>
		private KingdomTowerVisualizer visualizer;
		protected int TeamSide;

		#region implemented abstract members of UnitVisualizer

		public Transform effectParentTransform
        {
			get {
				return visualizer.projectileTargetTransform;
			}
		}

		public Transform shakeTransform
		{
			get
			{
				return null;
			}
		}

		public Renderer unitTeamRenderer
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region IUnitVisualizer implementation

		public float unitRadius
		{
			get
			{
				// Unlike the castle, this uses the full spRadius over 1000 with no halving: 4000
				// gives 4.0.
				return unit.spRadius / 1000.0f;
			}
		}

		public float unitMilliManaCost
		{
			get
			{
				return -1;
			}
		}

		public bool isTitan
		{
			get
			{
				return false;
			}
		}

		public void Init(Unit unit)
		{
			this.unit = unit;
			SetVisualizer();
			TeamSide = GameCoordinator.instance.teamMaterialIndex[unit.playerIndex];
		}

		public void SetVisualizer()
		{
			// Red positions map to tracker 0 and blue positions to tracker 1; the position also
			// selects the front or back tower.
			if (unit.Position == GameConstants.redFrontTowerPosition)
			{
				visualizer = GameCoordinator.instance.kingdomAssetTrackers[0].frontTower;
			}
			else if (unit.Position == GameConstants.redBackTowerPosition)
			{
				visualizer = GameCoordinator.instance.kingdomAssetTrackers[0].backTower;
			}
			else if (unit.Position == GameConstants.blueFrontTowerPosition)
			{
				visualizer = GameCoordinator.instance.kingdomAssetTrackers[1].frontTower;
			}
			else if (unit.Position == GameConstants.blueBackTowerPosition)
			{
				visualizer = GameCoordinator.instance.kingdomAssetTrackers[1].backTower;
			}
			else
			{
				// Any other position only logs an error and assigns nothing.
				unit.gameSimulationContext.log.LogError("Tower visualizer created in unknown position, everything is bad!");
			}
		}

		public void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
		{
            visualizer.DisplayAttack(attackIndex, otherUnit);
		}

		public void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit)
		{
		}

		public void AttackInterrupted(int attackIndex)
		{
		}

		public void HandleDamage()
		{
		}

		public void HandleDeath()
		{
			// A tower shows only its own death; the castle's HandleDeath also reaches the towers
			// through the trackers.
			visualizer.DisplayDeath();
		}

		public void HandleHealthChange()
		{
		}

		public void HandleForcedMovement(long duration)
		{
		}

		public void HandleAttackSpeedChange(long multiplier)
		{
		}

		#endregion

		#region IProjectileUnitVisualizer implementation

		public Vector3 GetProjectileOffset(int damageIndex)
		{
			return visualizer.GetProjectileOffset(damageIndex);
		}

		public Vector3 GetProjectileTargetOffset()
		{
			return visualizer.GetProjectileTargetOffset();
		}

		#endregion

		void Update()
		{
			if (unit.Alive)
			{
				// The bar sits at the tower's own position with no offset, and its fill is scaled
				// by base1000 as for the castle.
				CameraHealthBars.AddHealthBar(this.transform.position, unit.unitLife.currentLifeFraction / (float)GameConstants.base1000, TeamSide, CameraHealthBars.HealthBarType.Tower);
			}
		}

		#region IUnitVisualizer implementation


		public void OnEffectVisualizerAdded(UnitEffectVisualizer visualizer)
		{
		}

		public void OnEffectVisualizerRemoved(UnitEffectVisualizer visualizer)
		{
		}

		public void PlayCelebration(bool winner)
		{
		}

        public void SetAnimationMode(int mode)
        {
        }
        #endregion

        public virtual void AttackKilledEnemy(IUnitVisualizer otherUnit)
        {
        }
        public void HideUnit() { }
        public void UnhideUnit() { }
        Transform IUnityUnitVisualizer.transform { get { return this.transform; } } GameObject IUnityUnitVisualizer.gameObject { get { return this.gameObject; } } 
    }
}
