using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public interface IUnitMovementVisualizer
	{
		/// <summary>
		/// Stand around with hands at side
		/// </summary>
		void AnimateIdle();

		/// <summary>
		/// Move towards self.Seeking
		/// </summary>
		void AnimateRun();

		/// <summary>
		/// Same values as IUnitLife.TakeDamageAndKnockback, but duration comes before speed here,
		/// the reverse of that order.
		/// </summary>
		void ApplyVisualizerKnockback( Vector2Fixed direction, int knockbackDuration, int knockbackSpeed );
	}
}
