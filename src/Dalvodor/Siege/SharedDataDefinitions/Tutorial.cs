/*
 * Tutorial stages: None at 0, then two match steps and two metagame steps.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum Tutorial
	{
		None,
		TutorialFirstMatch,
		TutorialSecondMatch,
		TutorialFirstMetagame,
		TutorialSecondMetagame,
	}
}
