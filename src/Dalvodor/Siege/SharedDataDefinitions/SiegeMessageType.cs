/*
 * Message kinds for chat, replays, donations, clan management, friendly battles and heartbeats.
 * Values follow declaration order, so inserting an entry shifts every later number.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum SiegeMessageType {
		Chat,
		ShareReplay,
		DonationRequest,
		SystemNotification,
		ConnectionAccepted,
		PlayerUpdated,
		ClanUpdated,
		DisplayClientMessage,
		RequestAuthentication,
		LeaveClan,
		KickPlayer,
		PromotePlayer,
		DemotePlayer,
		JoinFriendlyBattle,
		HeartBeat,
		InvitePlayer,
		DonateCardToRequest,
		ChangeClanOptions,
		SendClanMessage,
		LoadMoreChatHistory
	}
}
