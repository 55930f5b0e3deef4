/*
 * Build environment choice, with DEV at 0, STABLE at 1 and PRODUCTION at 2.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum GameConfiguration {
		DEV = 0,
		STABLE,
		PRODUCTION
	}
}
