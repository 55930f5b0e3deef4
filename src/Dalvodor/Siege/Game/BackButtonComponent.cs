using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Decides where the Android back button goes: popups register their handler while shown, and
	/// a back press goes to the handler registered last, which is the popup on top.
	/// </summary>
	public class BackButtonComponent : MonoBehaviour
	{
		private static List<BackButtonComponent> registeredHandlers = new List<BackButtonComponent>();

		/// <summary>
		/// What a back press does for this popup, usually closing it.
		/// </summary>
		public UnityEvent onBackButton = new UnityEvent();

		/// <summary>
		/// Returns false when no popup is registered, so the caller handles the press itself.
		/// </summary>
		public static bool ActivateBackButton()
		{
			if (registeredHandlers.Count == 0)
			{
				return false;
			}

			registeredHandlers[registeredHandlers.Count - 1].onBackButton.Invoke();
			return true;
		}

		/// <summary>
		/// Registering again moves the handler back to the top.
		/// </summary>
		public void Register()
		{
			registeredHandlers.Remove(this);
			registeredHandlers.Add(this);
		}

		public void Unregister()
		{
			registeredHandlers.Remove(this);
		}
	}
}
