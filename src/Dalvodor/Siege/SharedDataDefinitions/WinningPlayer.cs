/*
 * Match result: Draw is 0, so Player0 is 1 and Player1 is 2.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum WinningPlayer {
		Draw = 0,
		Player0,
		Player1
	}
}
