

/*
 * Wraps the three wall decay values of a WallDecayLifeStat in LongModifier objects after the base
 * life modifier is built from the same stat.
 */
namespace Dalvodor.Siege.Game
{
	public class WallDecayLifeStatModifier : LifeStatModifier
	{
		public LongModifier		millihealthRemovedPerSecond;
		public LongModifier 	friendlyDecayRadius;
		public LongModifier 	friendlyDecayMultiplier;

		public WallDecayLifeStatModifier( WallDecayLifeStat stat)
			: base( stat)
		{
			millihealthRemovedPerSecond		= new LongModifier( stat.millihealthRemovedPerSecond);
			friendlyDecayRadius				= new LongModifier( stat.friendlyDecayRadius);
			friendlyDecayMultiplier			= new LongModifier( stat.friendlyDecayMultiplier);
		}
	}
}
