using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Two ways to hide global UI elements. Prefer CanvasDisable: deactivating GameObjects tears
	/// down hierarchy that buttons and sounds rely on.
	/// </summary>
	public enum UIDisableType
	{
		/// <summary>
		/// For every global UI element, get their controller and enable/disable a canvas component
		/// (This is the preferred method, as it does not trigger Awake/Start code, nor does it break persistent children)
		/// </summary>
		CanvasDisable,

		/// <summary>
		/// For a global UI element, call SetActive(false)
		/// (This method is not preferred, because it causes buttons and sounds to break from destroyed hierarchy, although children of this object can be preserved by calling DontDestroyOnLoad() on the child)
		/// </summary>
		GameObjectDeactivate,
	}
}
