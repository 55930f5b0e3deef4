

/*
 * Wraps the five numeric trigger values of a TriggerDeathRadiusStat in LongModifier objects after
 * the base constructor handles the explosion part; the two trigger flags get no modifier in this
 * class.
 */
namespace Dalvodor.Siege.Game
{
	public class TriggerDeathRadiusStatModifier : ExplosionDeathStatModifier
	{
		
		public LongModifier		triggerTimerDuration;
		public LongModifier		triggerTickDuration;
		public LongModifier		triggerCountdownMin;
		public LongModifier		triggerCountdownMax;
		public LongModifier		triggerRadius;

		public TriggerDeathRadiusStatModifier( TriggerDeathRadiusStat stat)
			: base( stat)
		{
			triggerTimerDuration		= new LongModifier( stat.triggerTimerDuration);
			triggerTickDuration			= new LongModifier( stat.triggerTickDuration);
			triggerCountdownMin			= new LongModifier( stat.triggerCountdownMin);
			triggerCountdownMax			= new LongModifier( stat.triggerCountdownMax);
			triggerRadius				= new LongModifier( stat.triggerRadius);
		}
	}
}
