/*
 * Carries one clan-channel message: a type plus optional fields, of which each type fills only
 * some. The comments on the fields name the cases they serve. ToString serializes to JSON.
 * IsPersistentMessage sorts message types into persistent and non-persistent.
 */
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using System;


namespace Dalvodor.Siege.SharedDataDefinitions
{
	public class SiegeMessage
	{
		public SiegeMessage()
		{
		}

		//Guid
		public String id { get; set; }
		public SiegeMessageType messageType { get; set; }
		public String ClanId { get; set; }
		public String InitiatingPlayer { get; set; }
		public ClanRank InitiatingPlayerRank { get; set; }
		public DateTime Date { get; set; }

		public String MessageHeader { get; set; }
		public String MessageText { get; set; }


		public String PlayerName { get; set; }

		public String ReplayID { get; set; }

		/// <summary>
		/// Fields for donation requests: the requested card, how many may be given in total, and
		/// how many have been donated so far.
		/// </summary>
		public CardId CardRequest { get; set; }
		public int TotalAllowed { get; set; }
		public int TotalDonated { get; set; }
		public String TargetPlayerId { get; set; }

		public String chatGUID { get; set; }


		//Used when a clan session inititial connection is established
		public String sessionToken { get; set; }

		//Used when destructive actions are taken on other players for systemNotification messages
		public String affectedPlayerId { get; set; }
		public String affectedPlayerName { get; set; }
		public ClanRank affectedPlayerRank { get; set; }


		//Used when deleting a message with clanRequests
		public String targetSiegeMessageId { get; set; }

		public ClanOptions newClanOptions { get; set; }

		public bool isHistoricalMessage { get; set; }

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}

		/// <summary>
		/// Returns true for four types. Every other listed type, and any value not listed, falls
		/// through to false, so a new type is non-persistent until a case is added. A null message
		/// throws.
		/// </summary>
		public static bool IsPersistentMessage(SiegeMessage message)
		{
			switch (message.messageType)
			{
				case SiegeMessageType.Chat:
				case SiegeMessageType.ShareReplay:
				case SiegeMessageType.DonationRequest:
				case SiegeMessageType.SystemNotification:
					return true;

				case SiegeMessageType.ConnectionAccepted:
				case SiegeMessageType.PlayerUpdated:
				case SiegeMessageType.ClanUpdated:
				case SiegeMessageType.DisplayClientMessage:
				case SiegeMessageType.RequestAuthentication:
				case SiegeMessageType.LeaveClan:
				case SiegeMessageType.KickPlayer:
				case SiegeMessageType.PromotePlayer:
				case SiegeMessageType.DemotePlayer:
				case SiegeMessageType.JoinFriendlyBattle:
				case SiegeMessageType.HeartBeat:
				case SiegeMessageType.InvitePlayer:
				case SiegeMessageType.DonateCardToRequest:
				case SiegeMessageType.ChangeClanOptions:
				case SiegeMessageType.SendClanMessage:
				case SiegeMessageType.LoadMoreChatHistory:
				default:
					return false;
			}
		}
	}
}
