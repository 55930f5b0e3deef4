namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Build indices of the scenes GameMaster loads; they must match the order of scenes in the
	/// build settings, as the scene constants in GameConstants do. The kingdom scenes follow
	/// GameConstants.noMansLandScene (5): kingdom k is scene 6 + k.
	/// </summary>
	public enum SceneIndex
	{
		Boot = 0,
		Menu = 1,
		BattleRelayGameCoordinator = 2,
		TrainerGameCoordinator = 3,
		ReplayGameCoordinator = 4,
	}
}
