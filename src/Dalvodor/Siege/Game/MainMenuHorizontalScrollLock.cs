/*
 * Locks the main menu's horizontal movement while a drag on this object is in progress, provided
 * CanLock is true when the drag begins. The lock is released when that same drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dalvodor.Siege.Game {
    public class MainMenuHorizontalScrollLock : MonoBehaviour, IBeginDragHandler, IEndDragHandler {

        public bool CanLock { get; set; }

        /// <summary>
        /// Records whether this drag set the lock, so the end of a drag clears only a lock it set
        /// itself.
        /// </summary>
        private bool lockedThisDrag;

        public void OnBeginDrag(PointerEventData eventData) {
            if(GameMaster.instance == null
            || GameMaster.instance.pmc == null
            || GameMaster.instance.pmc.mainMenu == null
            || !CanLock) {
                return;
            }
            GameMaster.instance.pmc.mainMenu.mainMenuHorizontalLocked = true;
            lockedThisDrag = true;
        }

        /// <summary>
        /// The lock set on begin is cleared even if CanLock turns false mid-drag.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData) {
            bool wasLocked = lockedThisDrag;
            lockedThisDrag = false;
            if(GameMaster.instance == null
            || GameMaster.instance.pmc == null
            || GameMaster.instance.pmc.mainMenu == null
            || !wasLocked) {
                return;
            }
            GameMaster.instance.pmc.mainMenu.mainMenuHorizontalLocked = false;
        }
    }
}
