/*
 * Kinds of inbox entries, covering clan requests, invites, messages, kicks and awards.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{

	public enum InboxEntryType
	{
		JoinClanRequest,
		ClanInvite,
		ClanMessage,
		CustomerServiceMessage,
		KickNotification,
		PrestigeAward,
		ClanMessageDirect,
	}
}
