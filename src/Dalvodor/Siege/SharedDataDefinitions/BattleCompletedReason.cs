/*
 * Why a battle ended: normal completion, a lost connection, or a bad state.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum BattleCompletedReason
	{
		GameComplete,
		LostConnection,
		BadState
	}
}
