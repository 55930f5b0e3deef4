/*
 * Four login states: not logged in, logged in, logged in on another device, and banned.
 */
namespace Dalvodor.Siege.Game
{
	public enum LoginState {
		NotLoggedIn,
		LoggedIn,
		LoggedInDifferentDevice,
		Banned
	}
}
