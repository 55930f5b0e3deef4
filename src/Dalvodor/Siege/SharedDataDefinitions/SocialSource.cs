/*
 * Social platforms listed by name, numbered 0 to 2.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum SocialSource
	{
		Facebook, GameCenter, GooglePlay
	}
}
