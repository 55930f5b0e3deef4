/*
 * Clan membership events: join, leave, kick, promote and demote.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum ClanActivityMessageType
	{
		Join,
		Leave,
		Kick,
		Promote,
		Demote
	}
}
