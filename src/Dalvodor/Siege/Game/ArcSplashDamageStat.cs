using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Unit;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Expands on DamageStat by applying a cone shape to the area of effect
	/// </summary>
	public class ArcSplashDamageStat : DamageStat
	{
		/// <summary>
		/// Cone width in thousandths of a degree.
		/// </summary>
		public readonly int arcSplashMillidegrees;

		public ArcSplashDamageStat(UnitRule rule, UnitStats stats)
			: base(rule, stats)
		{
			this.arcSplashMillidegrees = (int)rule.Stats["arcSplashMillidegrees"][stats.level];
		}
	}

	/// <summary>
	/// Adds a scalable arc width on top of the damage modifiers.
	/// </summary>
	public class ArcSplashDamageStatModifier : DamageStatModifier
	{
		public IntModifier arcSplashMillidegrees;

		public ArcSplashDamageStatModifier(ArcSplashDamageStat stat) : base(stat)
		{
			this.arcSplashMillidegrees = new IntModifier(stat.arcSplashMillidegrees);
		}
	}
}
