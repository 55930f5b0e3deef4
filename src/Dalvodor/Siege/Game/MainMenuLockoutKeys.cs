namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Fixed handler ids for MainMenuUI.SetScrollLock. Popups lock with their own positive ids and
	/// the other fixed locks use -40 to -130 in steps of ten, so these take the free slots above
	/// them.
	/// </summary>
	public enum MainMenuLockoutKeys
	{
		LockedNetworkIssueDisplay = -10,
		LockedIsWaitingForMatch = -20,
	}
}
