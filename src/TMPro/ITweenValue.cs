/*
 * Internal tween target driven by a float percentage, with a duration, a time-scale option and a
 * validity check.
 */
namespace TMPro
{
	internal interface ITweenValue
	{
		void TweenValue( float floatPercentage );
		bool ignoreTimeScale { get; }
		float duration { get; }
		bool ValidTarget();
	}
}
