/*
 * Receives clan chat connection failures, errors, log messages and incoming SiegeMessage objects.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public interface IClanChatEventHandler
	{
		void ConnectionFailed();

		void ConnectionError(string errorMessage);

		void ConnectionLogMessage(string errorMessage);

		void HandleSiegeMessage(SiegeMessage message);
	}
}
