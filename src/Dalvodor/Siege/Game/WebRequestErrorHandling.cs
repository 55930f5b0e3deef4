/*
 * Policies for how a web request reacts to errors and timeouts.
 */
namespace Dalvodor.Siege.Game {
	public enum WebRequestErrorHandling {
		FireAndForget,
		ErrorRestart,
		TimeoutRetry,
		TimeoutRetryErrorRestart,
		ClanChatRetry,
	}
}
