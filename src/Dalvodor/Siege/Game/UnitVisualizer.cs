/*
 * Presents one simulated unit on screen. Init binds the component to a Unit, caches the animator
 * and shader property IDs the first time any instance runs, and sets up team colour, spawn audio
 * and effects, and camera shake. Each frame, Update copies the interpolated position and rotation,
 * scales the run animation to the walk speed and queues a health bar. Game events arrive through
 * the visualizer interfaces and become Animator or legacy Animation calls, audio, particles and
 * material colour changes. Pauses are counted in animPauseStack, so each pause needs a matching
 * unpause. Death ends in a coroutine that sinks the model and destroys the GameObject.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
	public class UnitVisualizer : MonoBehaviour, IUnitVisualizer, IUnitAttackVisualizer, IUnitMovementVisualizer, IProjectileUnitVisualizer, IUnityUnitVisualizer
	{
		/// <summary>
		/// Main renderer whose material is swapped or tinted for team colour, damage flash, effect
		/// materials and the death fade. Init reads its sharedMaterial, so it must be assigned.
		/// </summary>
		public Renderer teamRenderer;
		public Animator modelAnimator;
		/// <summary>
		/// Clips are looked up by name, so this component must hold Idle, Run, Attack, Attack2,
		/// Death and Celebration clips; buildingAnimation needs only Death.
		/// </summary>
		public Animation legacyAnimation;
		public Animation buildingAnimation;
		/// <summary>
		/// When true, SetAttackSpeed scales by attackAnimSpeedMod instead of the match ruleset
		/// multiplier.
		/// </summary>
		public bool overrideGlobalAttackSpeedMod = false;
		/// <summary>
		/// When true, PauseAnimation and UnpauseAnimation return at once, so animPauseStack never
		/// changes for this unit.
		/// </summary>
		public bool ignoreAnimPausing = false;
		public Transform projectileLaunchTransform;
		/// <summary>
		/// Also exposed as effectParentTransform, so attack effects fired at this unit aim here.
		/// </summary>
		public Transform projectileTargetTransform;
				
		/// <summary>
		/// Parent for the unitEffect instance; when null, the unit's own transform is used.
		/// </summary>
		public Transform unitEffectTransform;
		public bool useDamageColorFlash = true;
		/// <summary>
		/// Indexed by attack index. An attack shakes only when its entry exists and x is positive.
		/// </summary>
		public Vector3[] attackCamShakes; // (duration, speed, mag)
		/// <summary>
		/// The entrance shake runs only when its duration is positive; a positive delay routes it
		/// through DelayedCameraShake.
		/// </summary>
		public float entranceCamShakeDelay; // Sec.
		public float entranceCamShakeDuration; // Sec.
		public float entranceCamShakeSpeed;
		public float entranceCamShakeMag;
		public float deathCamShakeDelay; // Sec.
		public float deathCamShakeDuration; // Sec.
		public float deathCamShakeSpeed;
		public float deathCamShakeMag;
		/// <summary>
		/// HandleDeath calls AnimateDeath only when this is set.
		/// </summary>
		public bool hasDeathAnimation = false;
		/// <summary>
		/// Lowered during SinkUnit and exposed as shakeTransform. When null, the sink loop is
		/// skipped.
		/// </summary>
		public Transform sinkTransform;
		/// <summary>
		/// Divided by deathAnimMultiplier before waiting, e.g. 1 / 0.5 = 2 s for a unit that rolled
		/// 0.5.
		/// </summary>
		public float sinkDelay = 1f;
		public float sinkDuration = 1.5f;
		/// <summary>
		/// Units per second for sinkDuration seconds; the defaults sink 2 × 1.5 = 3 units.
		/// </summary>
		public float sinkSpeed = 2f;
		private Coroutine damageFlashReset = null;
		
		/// <summary>
		/// The play methods read Length on these arrays, so they must not be null; an empty array
		/// simply plays nothing.
		/// </summary>
		public AudioClip[] onSpawnAudioClips;
		public AudioClip[] onHitAudioClips;
		public AudioClip[] onAttackAudioClips;
		public AudioClip[] onDeathAudioClips;
		public AudioClip[] wingFlapAudioClips;
		public AudioSource audioSource;
		
		protected int pIndex;
		/// <summary>
		/// Either 0 or 1. It indexes teamColor.teamMaterial and picks the health bar side.
		/// </summary>
		protected int TeamSide;
		
		[HideInInspector]
		public Unit unit;
		public bool hideHealthBar;
		public bool useLargeHealthBar;
		/// <summary>
		/// Init joins at most one audio group, checking flap, then hit, then attack. Each play
		/// method uses the group only when its own flag is set.
		/// </summary>
		public bool playFlapAudioInAudioGroup;
		public bool playHitAudioInAudioGroup;
		public bool playAttackAudioInAudioGroup;
		/// <summary>
		/// Animator units get Variation 0 or 1 at random when this is true, otherwise the attack
		/// index; legacy units always pick at random.
		/// </summary>
		public bool randomizeAttackAnimation = true;
		/// <summary>
		/// Makes AttackStarted and AttackHitTarget pass -1, which asks the play methods for a
		/// random clip.
		/// </summary>
		public bool randomizeAttackAudio = true;
		public bool randomizeHitAudio = true;
		
		/// <summary>
		/// Active effect visualizers in order of arrival; the last one decides the unit's look.
		/// </summary>
		protected List<UnitEffectVisualizer> unitEffectVisualizers = new List<UnitEffectVisualizer>();
		
		/// <summary>
		/// These flags stop repeated AnimateIdle or AnimateRun calls from retriggering the same
		/// animation; AnimateAttack clears both.
		/// </summary>
		protected bool playingIdle;
		protected bool playingRun;
		protected bool canPlaySpawnEffect = true;
		/// <summary>
		/// Random 0.5 to 1 for units that are neither titans nor buildings, otherwise 1. It slows
		/// the death animation and lengthens the sink delay.
		/// </summary>
		protected float deathAnimMultiplier = 1.0f;
		
		protected UnitTeamColor teamColor;
		/// <summary>
		/// Captured in Init. SinkUnit compares the renderer's material with it to decide whether an
		/// instanced copy must be destroyed.
		/// </summary>
		protected Material baseMaterial;
		/// <summary>
		/// While true, Update stops overwriting the transform so DoKnockback can move the unit.
		/// </summary>
		private bool inKnockback = false;
		/// <summary>
		/// BlobShadow renderers, enabled and disabled together with the unit.
		/// </summary>
		protected MeshRenderer[] shadowMeshes;
		
		/// <summary>
		/// Set in Init only when the controller declares MoveSpeed, so Update never writes a
		/// parameter the Animator lacks.
		/// </summary>
		protected bool hasMoveSpeedParameter;
		
		/// <summary>
		/// Static and shared by every instance, filled by the first Init. While animAttackSpeedHash
		/// is 0, SetAttackSpeed sets the parameter by name.
		/// </summary>
		public static bool hashesSet { get; set; }
		public static int animVariationHash { get; set; }
		public static int animMoveSpeedHash { get; set; }
		public static int animAttackSpeedHash { get; set; }
		public static int animAttackHash { get; set; }
		public static int animSpecialAttackHash { get; set; }
		public static int animIdleHash { get; set; }
		public static int animMovingHash { get; set; }
		public static int animRunHash { get; set; }
		public static int animDeathHash { get; set; }
		public static int animCycleHash { get; set; }
		public static int animCelebrationHash { get; set; }
		public static int animModeHash { get; set; }
		public static bool shaderHashesSet { get; set; }
		public static int mainTexHash { get; set; }
		public static int colorHash { get; set; }
		public static int teamColorHash { get; set; }
		public static int damageColorHash { get; set; }
		public bool isAttacking { get; private set; }
		public bool isMoving { get; private set; }
		public bool isTitan { get; private set;  }
		/// <summary>
		/// Base animation speed that UnpauseAnimation restores once the pause count reaches zero.
		/// </summary>
		public float animSpeedMultiplier { get; set; }
		/// <summary>
		/// Starts at 1 and accumulates the deltas from HandleAttackSpeedChange.
		/// </summary>
		public float attackSpeedMultiplier { get; set; }
		/// <summary>
		/// Recomputed each frame in Update for walking units; it scales the Run clip and the
		/// MoveSpeed parameter.
		/// </summary>
		public float moveSpeedMultiplier { get; set; }
		public float attackAnimSpeedMod = 1.0f;
		/// <summary>
		/// Number of outstanding pauses. Idle, run, attack and celebration requests are ignored
		/// while it is above zero.
		/// </summary>
		public int animPauseStack { get; set; }
		/// <summary>
		/// Written to the damage colour property for 0.2 s per hit.
		/// </summary>
		public Color damageColor { get; set; }
		/// <summary>
		/// Colour the material fades to over 0.35 s after death.
		/// </summary>
		public Color deathColor { get; set; }
		/// <summary>
		/// Indexed by attack index; null or missing entries are skipped.
		/// </summary>
		public EffectPlayer[] attackWindupEffects { get; set; }
		public EffectPlayer[] attackEffects { get; set; }
		public ParticleSystem unitEffect { get; set; }
		public ParticleSystem spawnEffect { get; set; }
		public ParticleSystem deathEffect { get; set; }
		public Transform effectParentTransform 
		{ 
			get { return projectileTargetTransform; } 
		}
		public Transform shakeTransform 
		{ 
			get { return sinkTransform; } 
		}
		public Renderer unitTeamRenderer
		{
			get{ return teamRenderer; }
		}
		public float unitRadius 
		{ 
			// spRadius is in thousandths, e.g. 1500 becomes 1.5.
			get{ return unit.spRadius / 1000f; } 
		}
		public float unitMilliManaCost
		{
			// Returned as the raw milli value, unlike the other stat reads here, which are divided
			// by 1000.
			get { return this.unit.unitStatsModifier.unitStats.lifeStat.milliManaValue; }
		}
		public AudioSourceGroup audioGroup { get; set; }

		/// <summary>
		/// Sets defaults before Init, so Init's SetAttackSpeed starts from a multiplier of 1.
		/// </summary>
		protected virtual void Awake()
		{
			animSpeedMultiplier = 1.0f;
			attackSpeedMultiplier = 1.0f;
		}

		protected virtual void OnDestroy()
		{
			// HandleDeath also untracks, so a unit that dies and is then destroyed is untracked
			// twice.
			AudioManager.instance.UnTrackUnit(this);
		}

		/// <summary>
		/// Scales the requested speed by the per-unit or ruleset modifier, then writes it to the
		/// Animator parameter or to both legacy attack clips. With a ruleset value of 1500 and an
		/// input of 1, the result is 1.5.
		/// </summary>
		public virtual void SetAttackSpeed(float newAttackSpeed)
		{			      
			if (this.overrideGlobalAttackSpeedMod == true)
			{
				newAttackSpeed *= this.attackAnimSpeedMod;
			}
			else
			{
				// The ruleset multiplier is stored in thousandths.
				newAttackSpeed *= unit.gameSimulationContext.ruleset.MatchRuleset.AttackAnimSpeedMultiplier / 1000f;
			}

			if (modelAnimator != null)
			{
				if (animAttackSpeedHash != 0)
				{
					modelAnimator.SetFloat(animAttackSpeedHash, newAttackSpeed);
				}
				else
				{
					modelAnimator.SetFloat("AttackSpeed", newAttackSpeed);
				}
			}

			if (legacyAnimation != null)
			{
				// Both clips get the same speed because AnimateAttack may pick either one. The
				// legacy clips also fold in the base speed, which the Animator instead takes
				// through its own speed.
				legacyAnimation["Attack"].speed = newAttackSpeed * animSpeedMultiplier;
				legacyAnimation["Attack2"].speed = newAttackSpeed * animSpeedMultiplier;
			}			
		}
		
		/// <summary>
		/// Must run before the first Update, which dereferences unit. The hashes are set up first
		/// because SetAttackSpeed and the MoveSpeed scan both read them.
		/// </summary>
		public virtual void Init(Unit unit)
		{
			this.unit = unit;
            this.pIndex = unit.playerIndex;

			if (!hashesSet)
			{
				SetAnimHashes();
			}

			if (!shaderHashesSet)
			{
				SetShaderHashes();
			}

			// Rotation arrives in thousandths of a degree, e.g. 90000 becomes 90.
			transform.localEulerAngles = new Vector3(0f, unit.Rotation / 1000f, 0f);

			if (unit.unitStatsModifier.lifeStat.isTitan)
			{
				isTitan = true;
			}

			animSpeedMultiplier = 1f;
			SetAnimSpeed(animSpeedMultiplier);
			SetAttackSpeed(attackSpeedMultiplier);

			// Titans and buildings keep a multiplier of 1, so their death plays at full speed and
			// they are not turned randomly.
			if (!isTitan && !unit.unitStatsModifier.lifeStat.isBuilding)
			{
				deathAnimMultiplier = UnityEngine.Random.Range(0.5f, 1f);
			}

			if ( modelAnimator != null )
			{
				//Check to see if the model has the MoveSpeed parameter
				for ( int i = 0; i < modelAnimator.parameters.Length; ++i )
				{
					// Unity logs a warning when a missing parameter is set, which this scan lets
					// Update avoid.
					if ( modelAnimator.parameters[i].nameHash == animMoveSpeedHash )
					{	
						hasMoveSpeedParameter = true;
					}
				}
			}
			
			if (legacyAnimation != null)
			{
				// Playing once on layer 1 lets an attack run over the idle or run clip on the base
				// layer and then end.
				legacyAnimation[ "Attack" ].wrapMode = WrapMode.Once;
				legacyAnimation[ "Attack" ].layer = 1;

				legacyAnimation[ "Attack2" ].wrapMode = WrapMode.Once;
				legacyAnimation[ "Attack2" ].layer = 1;
			}

			// A material index of 0 maps to side 0; any other value maps to side 1.
			TeamSide = GameCoordinator.instance.teamMaterialIndex[unit.playerIndex] == 0 ? 0:1;

			teamColor = GetComponent<UnitTeamColor>();
			if ( teamColor != null )
			{
				teamColor.SetTeamColor( this, TeamSide );
			}
			// Captured after the team colour is applied, so SinkUnit can tell this material from
			// later instanced copies.
			baseMaterial = teamRenderer.sharedMaterial;

			
			AudioManager.instance.PlaySpawnSound(this, unit.playerIndex);
			AudioManager.instance.TrackUnit(this);
								
			if (spawnEffect != null && canPlaySpawnEffect)
			{
				ParticleSystem spawnInstance = GameObject.Instantiate(spawnEffect, transform.position, transform.rotation) as ParticleSystem;
				ParticleSystem.MainModule main = spawnInstance.main;
				// The spawn instance removes itself after its main duration.
				Destroy(spawnInstance.gameObject, main.duration);
			}
			
			if (unitEffect != null)
			{
				Transform parent = transform;
				if (unitEffectTransform != null)
				{
					parent = unitEffectTransform;
				}
				
				ParticleSystem instance = GameObject.Instantiate(unitEffect, parent.position, parent.rotation) as ParticleSystem;
                // Parented so it follows the unit. It is destroyed together with the unit's
                // GameObject.
                instance.transform.parent = parent;
			}
			
			if (entranceCamShakeDuration > 0)
			{
				if (entranceCamShakeDelay > 0)
				{
					StartCoroutine(DelayedCameraShake(entranceCamShakeDelay, entranceCamShakeDuration, entranceCamShakeSpeed, entranceCamShakeMag));
				}
				else
				{
					SiegeCameraControl.ShakeCameras(entranceCamShakeDuration, entranceCamShakeSpeed, entranceCamShakeMag);
				}
			}
			
			// Only the first true flag registers a group.
			if(playFlapAudioInAudioGroup)
			{
				audioGroup = AudioManager.instance.AddToAudioGroup(this, unit.playerIndex, wingFlapAudioClips);
			}
			else if(playHitAudioInAudioGroup)
			{
				audioGroup = AudioManager.instance.AddToAudioGroup(this, unit.playerIndex, onHitAudioClips);
			}
			else if(playAttackAudioInAudioGroup)
			{
				audioGroup = AudioManager.instance.AddToAudioGroup(this, unit.playerIndex, onAttackAudioClips);
			}

			BlobShadow shadow = GetComponentInChildren<BlobShadow>();
			if (shadow != null)
			{
				shadowMeshes = shadow.GetComponentsInChildren<MeshRenderer>();
			}
		}
		
		private static void SetAnimHashes()
		{
			animVariationHash = Animator.StringToHash("Variation");
			animMoveSpeedHash = Animator.StringToHash("MoveSpeed");
			animAttackSpeedHash = Animator.StringToHash("AttackSpeed");
			
			animAttackHash = Animator.StringToHash("Attack");
			animSpecialAttackHash = Animator.StringToHash("SpecialAttack");
			animIdleHash = Animator.StringToHash("Idle");
			animMovingHash = Animator.StringToHash("Moving");
			animRunHash = Animator.StringToHash("Run");
			animDeathHash = Animator.StringToHash("Death");
			animCycleHash = Animator.StringToHash("Cycle");
			animCelebrationHash = Animator.StringToHash("Celebration");
			animModeHash = Animator.StringToHash("AnimMode");
			hashesSet = true;
		}

		/// <summary>
		/// Speed 0 freezes every clip, which PauseAnimation relies on. Legacy Run and Attack clips
		/// combine the base speed with their own multipliers.
		/// </summary>
		public void SetAnimSpeed(float speedMultiplier)
		{			
			if (modelAnimator != null)
			{
				modelAnimator.speed = speedMultiplier;
			}

			if (legacyAnimation != null)
			{
				legacyAnimation["Idle"].speed = speedMultiplier;
				legacyAnimation["Run"].speed = speedMultiplier * moveSpeedMultiplier;
				legacyAnimation["Attack"].speed = speedMultiplier * attackSpeedMultiplier;
				legacyAnimation["Attack2"].speed = speedMultiplier * attackSpeedMultiplier;
			}
		}
		
		private static void SetShaderHashes()
		{
			mainTexHash = Shader.PropertyToID("_MainTex");
			colorHash = Shader.PropertyToID("_Color");
			teamColorHash = Shader.PropertyToID("_TeamColor");
			damageColorHash = Shader.PropertyToID("_DamageColor");
			shaderHashesSet = true;
		}
		
		/// <summary>
		/// Runs every frame and relies on Init having set unit.
		/// </summary>
		protected virtual void Update()
		{
			// Dead or knocked-back units keep their current transform, leaving it to SinkUnit or
			// DoKnockback.
			if ( unit.Alive && !inKnockback )
			{
				transform.position = GameCoordinator.instance.GetInterpolatedUnitPosition(unit);
				transform.eulerAngles = new Vector3( 0f, GameCoordinator.instance.GetInterpolatedUnitRotation(unit), 0f );

				//for normalizing movement animation
				WalkMovement walk = unit.unitMovement as WalkMovement;
				if ( walk != null )
				{
					//force the Run anim speed to be the Walk movement speed
					float currentSpeed = walk.currentSpeed / 1000f;
					if (unit.unitStatsModifier.movementStat.movementSpeed > 0)
					{
						float unitMovementDefaultSpeed = unit.unitStatsModifier.movementStat.movementSpeed / 1000f;
						//this stops the legs from moving really fast
						moveSpeedMultiplier = Mathf.Clamp(currentSpeed / unitMovementDefaultSpeed, 0.5f, 1.0f);
					}
					else
					{
						// A zero or negative stat would make the ratio meaningless, so the minimum
						// is used.
						moveSpeedMultiplier = 0.5f;
					}
					
					// Hidden units skip the write.
					if ( modelAnimator != null && hasMoveSpeedParameter && unitTeamRenderer.enabled )
					{
						modelAnimator.SetFloat(animMoveSpeedHash, moveSpeedMultiplier);
					}
					// Paused legacy units keep their Run clip at speed 0.
					if ( legacyAnimation != null && animPauseStack <= 0 )
					{
						legacyAnimation["Run"].speed = animSpeedMultiplier * moveSpeedMultiplier;
					}
				}
			}
			
			// Titans and buildings get the Titan bar; everything else gets None.
			bool isBuilding = unit.unitStatsModifier.lifeStat.isBuilding;
			bool bigBoy = unit.unitStatsModifier.lifeStat.isTitan || isBuilding;
			CameraHealthBars.HealthBarType type = bigBoy ? CameraHealthBars.HealthBarType.Titan : CameraHealthBars.HealthBarType.None;
			
			// Hack for decoy/spy
			if (unit.unitStatsModifier.unitStats.unitId == 35 || unit.unitStatsModifier.unitStats.unitId == 48)
			{
				// Forces None even for titans or buildings, though useLargeHealthBar below still
				// overrides it.
				type = CameraHealthBars.HealthBarType.None;
			}
		
			if (useLargeHealthBar)
			{
				type = CameraHealthBars.HealthBarType.Titan;
			}

			if (unit.doAvoidance && !hideHealthBar)
			{
				// Submitted again every frame. Both fractions are in thousandths, e.g. 750 becomes
				// 0.75.
				CameraHealthBars.AddHealthBar(transform.position, unit.unitLife.currentLifeFraction / 1000f, TeamSide, type, unit.unitLife.currentArmorFraction / 1000f);
			}
		}
	
		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void HandleHealthChange()
		{
		}

		/// <summary>
		/// Returns early without a GameMaster. The flash is skipped while the game UI is hidden.
		/// </summary>
		public virtual void HandleDamage()
		{
			if (GameMaster.instance == null)
				return;

			if ( useDamageColorFlash && GameMaster.instance != null && !GameMaster.instance.hideGameUI )
			{
				SetDamageColor();
			}
		}

		/// <summary>
		/// Plays audio and untracks first, then effects and shake, the death animation and colour
		/// fade, and finally the sink that destroys the object.
		/// </summary>
		public void HandleDeath()
		{
			PlayDeathAudio();
			
			AudioManager.instance.UnTrackUnit(this);
			
			if (deathEffect != null)
			{
				ParticleSystem deathInstance = GameObject.Instantiate(deathEffect, transform.position, transform.rotation) as ParticleSystem;
				ParticleSystem.MainModule main = deathInstance.main;
				Destroy(deathInstance.gameObject, main.duration);
			}
			
			if (deathCamShakeDuration > 0)
			{
				if (deathCamShakeDelay > 0)
				{
					StartCoroutine(DelayedCameraShake(deathCamShakeDelay, deathCamShakeDuration, deathCamShakeSpeed, deathCamShakeMag));
				}
				else
				{
					SiegeCameraControl.ShakeCameras(deathCamShakeDuration, deathCamShakeSpeed, deathCamShakeMag);
				}
			}
			
			if (hasDeathAnimation)
			{
				AnimateDeath();
			}
			
			if (useDamageColorFlash)
			{
				SetDeathColor();
			}

			RunDeathSequence();
		}
		
		/// <summary>
		/// Waits in scaled game time before shaking.
		/// </summary>
		private IEnumerator DelayedCameraShake(float delay, float duration, float speed, float mag)
		{
			yield return new WaitForSeconds(delay);
			SiegeCameraControl.ShakeCameras(duration, speed, mag);
		}

		/// <summary>
		/// Virtual so subclasses can replace the sink-and-destroy ending.
		/// </summary>
		public virtual void RunDeathSequence()
		{
			StartCoroutine(SinkUnit());
		}

		/// <summary>
		/// Waits the scaled delay, clears the rim colour, lowers sinkTransform, then destroys the
		/// object, either immediately or after the death clip finishes.
		/// </summary>
		protected IEnumerator SinkUnit()
		{
			yield return new WaitForSeconds(sinkDelay / deathAnimMultiplier);
			
			if (this.teamRenderer != null)
			{
				// Reading .material makes an instanced copy, which the destroy steps below release
				// when it differs from baseMaterial.
				this.teamRenderer.material.SetColor("_RimColor", new Color(0f,0f,0f,0f));
			}

			float sinkDelta = 0f;
			if ( sinkTransform == null )
			{
				// Starting at the full duration skips the loop when there is nothing to sink.
				sinkDelta = sinkDuration;
			}
			while (sinkDelta < sinkDuration)
			{
				sinkDelta += Time.deltaTime;
				sinkTransform.position -= Vector3.up * sinkSpeed * Time.deltaTime;
				yield return null;
			}

			// We keep the unit's root alive if it has non-devastating audio that should finish first!
			AudioCleanUp cleanupAudio = this.GetComponent<AudioCleanUp>();
			// sinkTransform must be a child distinct from the root, so hiding it leaves this
			// object alive to finish the clip.
			if(cleanupAudio != null &&
				cleanupAudio.shouldIgnoreDestruction &&
				this.onDeathAudioClips.Length > 0 &&
				this.onDeathAudioClips[0] != null &&
				this.sinkTransform != null &&
				this.sinkTransform != this.transform)
			{
				this.sinkTransform.gameObject.SetActive(false);
				// Time left in the clip after the sink, e.g. a 4 s clip with a 1.5 s sink gives
				// 2.5 s; shorter clips give 0.
				float audioTime = Mathf.Max(this.onDeathAudioClips[0].length - this.sinkDuration, 0);
				if (this.teamRenderer.material != baseMaterial)
					Destroy(this.teamRenderer.material, audioTime);
				Destroy(this.gameObject, audioTime);
			}
			else
			{
				if (this.teamRenderer.material != baseMaterial)
					Destroy(this.teamRenderer.material);

				Destroy(this.gameObject);
			}
		}

		/// <summary>
		/// Plays the windup effect, then the animation, then the attack audio.
		/// </summary>
		public virtual void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
		{
			PlayWindupEffects(attackIndex, otherUnit);
			AnimateAttack(attackIndex, otherUnit);
			PlayAttackAudio(randomizeAttackAudio ? -1 : attackIndex);
		}
		
		/// <summary>
		/// The EffectPlayer for an attack index is reused, so its target is reset on every attack.
		/// Out-of-range indices are ignored.
		/// </summary>
		protected void PlayWindupEffects(int attackIndex, IUnitVisualizer otherUnit)
		{
			// Play any windup effects.
			if (attackWindupEffects != null && attackWindupEffects.Length > attackIndex && attackWindupEffects[attackIndex] != null)
			{
				if (otherUnit != null)
				{
					IUnityUnitVisualizer visualizer = otherUnit as IUnityUnitVisualizer;
					if (visualizer != null)
					{
						attackWindupEffects[attackIndex].targetTransform = visualizer.effectParentTransform;
						attackWindupEffects[attackIndex].targetRadius = visualizer.unitRadius;
					}
				}
				attackWindupEffects[attackIndex].Play();
			}
		}
		
		/// <summary>
		/// Fires the hit effects and camera shake, then plays hit audio.
		/// </summary>
		public virtual void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit)
		{
			FireAttack(attackIndex, otherUnit);
			PlayHitAudio(randomizeHitAudio ? -1 : attackIndex);
		}
		
		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void AttackInterrupted(int attackIndex)
		{
		}
		
        /// <summary>
        /// A random Cycle value and start time keep identical units from animating in step. It does
        /// nothing while paused or already idle.
        /// </summary>
        public virtual void AnimateIdle()
        {
	       if (!playingIdle && animPauseStack <= 0)
	       {
		       if ( modelAnimator != null )
		       {
		       		modelAnimator.SetFloat(animCycleHash, UnityEngine.Random.value);
		       		modelAnimator.SetTrigger(animIdleHash);
		       		modelAnimator.SetBool(animMovingHash, false);
		       }
		       
		       if (legacyAnimation != null)
		       {
		       		legacyAnimation["Idle"].time = UnityEngine.Random.Range(0, legacyAnimation["Idle"].length);
		       		legacyAnimation.CrossFade("Idle", 0.25f);
		       }
			   
		       playingIdle = true;
		       playingRun = false;
		       isMoving = false;
	       }
        }

		/// <summary>
		/// Also clears isAttacking. It does nothing while paused or already running.
		/// </summary>
		public virtual void AnimateRun()
		{
	       if (!playingRun && animPauseStack <= 0)
	       {
		       if ( modelAnimator != null )
		       {
		       		modelAnimator.SetFloat(animCycleHash, UnityEngine.Random.value);
		       		modelAnimator.SetTrigger("Run");
		       		modelAnimator.SetBool(animMovingHash, true);
               }
               
		       if (legacyAnimation != null)
		       {
		       		legacyAnimation["Run"].time = UnityEngine.Random.Range(0, legacyAnimation["Run"].length);
		       		legacyAnimation.CrossFade("Run", 0.25f);
		       }
			   
		       playingIdle = false;
		       playingRun = true;
		       
		       isMoving = true;
		       
		       isAttacking = false;
	       }
        }

        /// <summary>
        /// Ignored for dead or paused units. Clearing the idle and run flags lets the next
        /// AnimateIdle or AnimateRun fire again.
        /// </summary>
        public virtual void AnimateAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
	       if (!unit.Alive) return;
	       if (animPauseStack > 0) return;
			   
		   if ( modelAnimator != null )
		   {
		  		modelAnimator.SetBool(animMovingHash, false);
		   }
		   playingIdle = false;
		   playingRun = false;
		   isMoving = false;
		   isAttacking = true;
			   
		   if ( modelAnimator != null )
		   {
		       if (randomizeAttackAnimation)
		       {
		       		modelAnimator.SetFloat(animVariationHash, UnityEngine.Random.Range(0, 2) == 0 ? 0 : 1);
		       }
		       else
		       {
		       		modelAnimator.SetFloat(animVariationHash, attackIndex);
		       }
		       modelAnimator.SetTrigger(animAttackHash);
		   }
               
		   if (legacyAnimation != null)
		   {
		       // Legacy units always choose between the two attack clips at random, whatever
		       // randomizeAttackAnimation says.
		       string attackName = UnityEngine.Random.Range(0, 2) == 0 ? "Attack" : "Attack2";
		       legacyAnimation.CrossFade(attackName, 0.25f);
		   }
        }

        public virtual void AnimateDeath()
        {
	       // Only units that rolled a multiplier below 0.99 are turned up to 45 degrees either
	       // way.
	       if (deathAnimMultiplier < 0.99f)
	       {
		       transform.Rotate(0f, Random.Range(-45f, 45f), 0f);
	       }
			   
		   if ( modelAnimator != null )
		   {
		       // Clearing pending triggers stops a queued idle, run or attack from firing after
		       // the death trigger.
		       modelAnimator.ResetTrigger(animIdleHash);
		       modelAnimator.ResetTrigger(animRunHash);
		       modelAnimator.ResetTrigger(animAttackHash);
		     
		       // A multiplier of 0.5 plays the whole controller at half speed.
		       modelAnimator.speed = deathAnimMultiplier;
		       modelAnimator.SetTrigger(animDeathHash);
		   }
		   
		   if (legacyAnimation != null)
		   {
			   	legacyAnimation["Death"].speed = deathAnimMultiplier;
		       	legacyAnimation.CrossFade("Death", 0.25f);
		   }
			   
		   if (buildingAnimation != null)
		   {
			    buildingAnimation["Death"].speed = 1f;
	       		buildingAnimation.CrossFade("Death", 0.1f);
		   }
	   }

        /// <summary>
        /// Plays the effect for this attack index aimed at the target's effect transform and
        /// radius, then shakes the cameras if configured.
        /// </summary>
        public virtual void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
	       // Play any universal attack effects
	       if (attackEffects != null && attackEffects.Length > attackIndex && attackEffects[attackIndex] != null)
	       {
	           if (otherUnit != null)
	           {
		           IUnityUnitVisualizer visualizer = otherUnit as IUnityUnitVisualizer;
		           if (visualizer != null)
		           {
		           		attackEffects[attackIndex].targetTransform = visualizer.effectParentTransform;
		           		attackEffects[attackIndex].targetRadius = visualizer.unitRadius;
		           }
	           }
	           attackEffects[attackIndex].Play();
	       }

			   if (attackCamShakes != null && attackCamShakes.Length > attackIndex && attackCamShakes[attackIndex].x > 0)
			   {
			      SiegeCameraControl.ShakeCameras(attackCamShakes[attackIndex].x,
				       attackCamShakes[attackIndex].y,
				       attackCamShakes[attackIndex].z);
			   }
        }
		
		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void SetAttackAnimationState()
		{
		}
		
		/// <summary>
		/// World-space offset from the unit's root to the launch point, or zero when no launch
		/// point is set.
		/// </summary>
		public virtual Vector3 GetProjectileOffset(int damageIndex)
		{
			if (null == projectileLaunchTransform)
			{
				return Vector3.zero;
			}

			return (projectileLaunchTransform.position - transform.position);
		}

		public virtual Vector3 GetProjectileTargetOffset()
		{
			if (null == projectileTargetTransform)
			{
				return Vector3.zero;
			}

			return (projectileTargetTransform.position - transform.position);
		}

		/// <summary>
		/// Empty; forced movement has no visual here.
		/// </summary>
		public void HandleForcedMovement(long duration)
        {
        }
		
		/// <summary>
		/// The delta is in thousandths and adds up, e.g. 1 + 250/1000 = 1.25, and a later -250
		/// brings it back to 1.
		/// </summary>
		public virtual void HandleAttackSpeedChange(long multiplier)
		{
			attackSpeedMultiplier += multiplier / 1000f;
			SetAttackSpeed(attackSpeedMultiplier);
		}

		/// <summary>
		/// Pairs one pause with one unpause after the given scaled time.
		/// </summary>
		private IEnumerator PauseAnimationForSeconds(float seconds)
		{
			PauseAnimation();
			yield return new WaitForSeconds(seconds);
			UnpauseAnimation();
		}

		/// <summary>
		/// Clears pending triggers so nothing fires on resume, then raises the count and freezes
		/// all clips.
		/// </summary>
		public virtual void PauseAnimation()
		{
			if (this.ignoreAnimPausing)
				return;
			
			if ( modelAnimator != null )
			{
                modelAnimator.ResetTrigger(animIdleHash);
                modelAnimator.ResetTrigger(animRunHash);
                modelAnimator.ResetTrigger(animAttackHash);
			}
			++animPauseStack;
			SetAnimSpeed( 0.0f );
		}

		/// <summary>
		/// The base speed comes back only when the count reaches zero. After two pauses and one
		/// unpause, the unit stays frozen. The clamp keeps extra unpauses from driving the count
		/// negative.
		/// </summary>
		public void UnpauseAnimation()
		{
			if (this.ignoreAnimPausing)
				return;
			
			--animPauseStack;

			if (animPauseStack <= 0)
			{
				animPauseStack = 0;

				SetAnimSpeed( animSpeedMultiplier );
			}
		}
		
		/// <summary>
		/// The newest visualizer is applied at once; a pausing one adds to the pause count.
		/// </summary>
		public void OnEffectVisualizerAdded(UnitEffectVisualizer visualizer)
		{
			unitEffectVisualizers.Add(visualizer);
			ApplyEffectVisualizerChanges(visualizer);
			
			if (visualizer.pauseUnitAnimation)
			{
				PauseAnimation();
			}
		}
		
		/// <summary>
		/// Starts from ResetMesh so a previous effect's hiding, material or colour does not carry
		/// over.
		/// </summary>
		private void ApplyEffectVisualizerChanges(UnitEffectVisualizer visualizer)
		{
			ResetMesh();
			
			if (visualizer.hideUnitMeshes)
			{
				HideUnit();
			}
			
			if (visualizer.changeUnitMaterial)
			{
				// Carries the current damage colour into the new material, defaulting to black, so
				// a flash in progress survives the swap.
				Color damageColor = Color.black;
				if (teamRenderer.material.HasProperty(damageColorHash))
				{
					damageColor = teamRenderer.material.GetColor(damageColorHash);
				}
				
				teamRenderer.material = visualizer.unitEffectMaterial;
				
				if (visualizer.useUnitTexture)
				{
					// Needs the UnitTeamColor component found in Init.
					teamRenderer.material.SetTexture(mainTexHash, teamColor.teamMaterial[TeamSide].GetTexture(mainTexHash));				
					
					if (teamRenderer.material.HasProperty(teamColorHash) && teamColor.teamMaterial[TeamSide].HasProperty(teamColorHash))
					{
						teamRenderer.material.SetColor(teamColorHash, teamColor.teamMaterial[TeamSide].GetColor(teamColorHash));
					}
				}
				
				if (teamRenderer.material.HasProperty(damageColorHash))
				{
					teamRenderer.material.SetColor(damageColorHash, damageColor);
				}				
			}
			
			if (visualizer.changeUnitColor)
			{
				teamRenderer.material.color = visualizer.meshColor;
			}
		}
		
		/// <summary>
		/// Reapplies the newest remaining visualizer, or restores the team look when none remain.
		/// </summary>
		public void OnEffectVisualizerRemoved(UnitEffectVisualizer visualizer)
		{
			unitEffectVisualizers.Remove(visualizer);
			
			if (unitEffectVisualizers.Count > 0)
			{
				ApplyEffectVisualizerChanges(unitEffectVisualizers[unitEffectVisualizers.Count - 1]);
			}
			else
			{
				ResetMesh();
			}
			
			// Unpauses only for visualizers that paused, which keeps the count balanced with
			// OnEffectVisualizerAdded.
			if (visualizer.pauseUnitAnimation)
			{
			
				UnpauseAnimation();
			}
		}		
		
		/// <summary>
		/// Assigns the shared team material, then reads .material to tint an instanced copy white.
		/// </summary>
		private void ResetMesh()
		{
			UnhideUnit();
			teamRenderer.sharedMaterial = teamColor.teamMaterial[TeamSide];
			teamRenderer.material.SetColor(colorHash, Color.white);
		}
		
		/// <summary>
		/// Each call starts its own reset, so overlapping hits each clear the colour 0.2 s after
		/// they landed.
		/// </summary>
		private void SetDamageColor()
		{
			teamRenderer.material.SetColor(damageColorHash, damageColor);
			StartCoroutine(ResetDamageColor());
		}
		
		private IEnumerator ResetDamageColor()
		{
				// Real time keeps the 0.2 s flash unaffected by Time.timeScale.
				float currentTime = Time.realtimeSinceStartup;

				float targetTime = currentTime + 0.2f;
				
				while (Time.realtimeSinceStartup < targetTime)
				{
					yield return null;
				}

				teamRenderer.material.SetColor(damageColorHash, Color.black);
		}
		
		private void SetDeathColor()
		{
			// Switches the shader before the fade so the colour, alpha included, drives the unlit
			// look.
			teamRenderer.material.shader = Shader.Find("Custom/Unlit-Alpha");
			StartCoroutine(DeathColorTransition(0.35f));
		}
		
		/// <summary>
		/// Lerps from white to deathColor. The loop runs one frame past the duration, so the last
		/// write uses the full death colour.
		/// </summary>
		private IEnumerator DeathColorTransition(float transitionDuration)
		{
			float progress = 0;
			while (progress <= transitionDuration)
			{
				progress += Time.deltaTime;
				Color currentDeathColor = Color.Lerp(Color.white, deathColor, Mathf.Clamp01(progress / transitionDuration));
				teamRenderer.material.SetColor(colorHash, currentDeathColor);
				yield return null;
			}
		}
		
		/// <summary>
		/// Passing -1 picks a random clip. With an empty array, Random.Range(0, 0) returns 0, and
		/// the Length check then skips playback. A given index must be within the array.
		/// </summary>
		public virtual void PlayAttackAudio(int ndx = -1)
		{
			int idx = ndx;
			if (ndx == -1)
			{
				idx = UnityEngine.Random.Range(0, onAttackAudioClips.Length);
			}
			
			if(onAttackAudioClips.Length > 0 && null != onAttackAudioClips[idx])
			{
				if (playAttackAudioInAudioGroup && audioGroup != null)
				{
					audioGroup.PlaySound(this, idx);
				}
				else
				{
					AudioManager.instance.Play3DAudio(audioSource, onAttackAudioClips[idx]);
				}
			}			
		}
		
		/// <summary>
		/// Returns null for an empty array or an empty slot.
		/// </summary>
		public AudioClip GetSpawnAudio()
		{
			int idx = UnityEngine.Random.Range(0, onSpawnAudioClips.Length);
			
			if(onSpawnAudioClips.Length > 0 && null != onSpawnAudioClips[idx])
			{
				return onSpawnAudioClips[idx];
			}
			return null;
		}
					
		public virtual void PlaySpawnAudio(AudioClip spawnClip)
		{
			AudioManager.instance.Play3DAudio(audioSource, spawnClip);
		}
		
		public virtual void PlayHitAudio(int ndx = -1)
		{
			int idx = ndx;
			if (ndx == -1)
			{
				idx = UnityEngine.Random.Range(0, onHitAudioClips.Length);
			}
			
			if(onHitAudioClips.Length > 0 && null != onHitAudioClips[idx])
			{
				if (playHitAudioInAudioGroup && audioGroup != null)
				{
					audioGroup.PlaySound(this, idx);
				}
				else
				{
					AudioManager.instance.Play3DAudio(audioSource, onHitAudioClips[idx]);
				}
			}
		}
		
		/// <summary>
		/// Always random and always played directly, never through an audio group.
		/// </summary>
		public virtual void PlayDeathAudio()
		{
			int idx = UnityEngine.Random.Range(0, onDeathAudioClips.Length);
			
			if(onDeathAudioClips.Length > 0 && null != onDeathAudioClips[idx])
			{
				AudioManager.instance.Play3DAudio(audioSource, onDeathAudioClips[idx]);
			}
		}
		
		public virtual void WingFlap()
		{
			int idx = UnityEngine.Random.Range(0, wingFlapAudioClips.Length);
			
			if (wingFlapAudioClips.Length > 0 && null != wingFlapAudioClips[idx])
			{
				if (playFlapAudioInAudioGroup && audioGroup != null)
				{
					audioGroup.PlaySound(this, idx);
				}
				else
				{
					AudioManager.instance.Play3DAudio(audioSource, wingFlapAudioClips[idx]);
				}
			}
		}

        /// <summary>
        /// Buildings ignore knockback. Duration and speed arrive in thousandths and are converted
        /// to seconds and units per second.
        /// </summary>
        public void ApplyVisualizerKnockback(Dalvodor.Lockstep.Math.Vector2Fixed direction, int knockbackDuration, int knockbackSpeed)
        {
	        if (unit.unitStatsModifier.lifeStat.isBuilding)
	        {
		        return;
	        }
	        
            StartCoroutine(DoKnockback(direction.ToVector3(), knockbackDuration / 1000.0f, knockbackSpeed / 1000.0f));
        }

        /// <summary>
        /// inKnockback holds off Update's position sync. The final step is trimmed so the total
        /// distance equals speed × duration: with 0.2 s frames and 0.5 s, the steps are 0.2, 0.2
        /// and 0.1. Translate moves in local space.
        /// </summary>
        private IEnumerator DoKnockback(Vector3 direction, float duration, float speed)
        {
            inKnockback = true;
            float timePassed = 0;
            while (timePassed < duration)
            {
                yield return null;
                timePassed += Time.deltaTime;
                transform.Translate(direction * speed * (timePassed > duration ? Time.deltaTime - (timePassed - duration) : Time.deltaTime));
            }
            inKnockback = false;
        }

        //! Play victory animation if winner, idle animation otherwise
		public virtual void PlayCelebration(bool winner)
		{
			// Paused units skip the celebration entirely.
			if ( animPauseStack > 0 )
				return;
			
			if ( winner )
			{
                if ( modelAnimator != null )
                {
	                modelAnimator.SetFloat(animCycleHash, UnityEngine.Random.value);
	                modelAnimator.SetTrigger(animCelebrationHash);
                }
                
                if (legacyAnimation != null)
                {
                	legacyAnimation["Celebration"].time = UnityEngine.Random.Range(0, legacyAnimation["Celebration"].length);
                	legacyAnimation.CrossFade("Celebration", 0.25f);
                }
			}
			else
			{
				AnimateIdle();
			}
		}
		
        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void AttackKilledEnemy(IUnitVisualizer otherUnit)
		{
        }
		
        /// <summary>
        /// Also makes Update skip the MoveSpeed write, since that write checks the renderer's
        /// enabled flag.
        /// </summary>
        public virtual void HideUnit()
        {
			if ( unitTeamRenderer != null )
			{
	        	unitTeamRenderer.enabled = false;
			}
			
			if (shadowMeshes != null && shadowMeshes.Length > 0)
			{
				for (int i = 0; i < shadowMeshes.Length; i++)
				{
					shadowMeshes[i].enabled = false;
				}
			}
        }
        
        public virtual void UnhideUnit()
        {
			if ( unitTeamRenderer != null )
			{
	        	unitTeamRenderer.enabled = true;
			}
			
			if (shadowMeshes != null && shadowMeshes.Length > 0)
			{
				for (int i = 0; i < shadowMeshes.Length; i++)
				{
					shadowMeshes[i].enabled = true;
				}
			}
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void SetAnimationMode( int mode )
        {

        }

		/// <summary>
		/// Explicit implementations exposing the Component transform and gameObject through the
		/// interface.
		/// </summary>
		Transform IUnityUnitVisualizer.transform
		{
			get { return this.transform; }
		}
		
		GameObject IUnityUnitVisualizer.gameObject
		{
			get { return this.gameObject; }
		}
	}
}
