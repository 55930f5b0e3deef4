using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Scene component that GameMaster keeps a reference to for the China-region build. Nothing
	/// in the game reads from it yet, so it holds no state.
	/// </summary>
	public class ChinaCensor : MonoBehaviour
	{
	}
}
