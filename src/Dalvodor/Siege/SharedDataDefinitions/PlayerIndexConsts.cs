namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	/// Player indices of the two sides: index 0 is the red side and index 1 the blue side.
	/// </summary>
	public static class PlayerIndexConsts
	{
		public const int BluePlayerIndex = 1;
	}
}
