/*
 * Sends any pointer press on this object to the assigned gameplay UI, which cancels the activation
 * UI.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class CancelActivationHandler : MonoBehaviour, IPointerDownHandler
    {
        public GameplayUI gameUI;

        public void OnPointerDown(PointerEventData eventData)
        {
            gameUI.CancelActivationUI();
        }
    }
}
