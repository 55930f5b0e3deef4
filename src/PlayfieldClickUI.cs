/*
 * Turns pointer events on the playfield into flags on GameplayUI and a click call. A press sets
 * both flags, a drag clears the down flag but keeps the click flag, and a release clears both.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayfieldClickUI : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {
    public Dalvodor.Siege.Game.GameplayUI gameplayUI;
    Vector2 startClickPos;
    public float maxDisplacement = 0.025f;

    public void OnPointerDown(PointerEventData eventData) {
        startClickPos = eventData.pressPosition;

        gameplayUI.playfieldClickDown = true;
        gameplayUI.playfieldClick = true;
    }

    public void OnDrag(PointerEventData eventData) {
        startClickPos = eventData.pressPosition;

        gameplayUI.playfieldClickDown = false;
        gameplayUI.playfieldClick = true;
    }

    public void OnPointerUp(PointerEventData eventData) {
        // A release counts as a click only if it lands within maxDisplacement of the press
        // position.
        if ((eventData.position - startClickPos).magnitude <= maxDisplacement) {
            gameplayUI.PlayfieldClicked();
        }

        startClickPos = Vector2.zero;

        gameplayUI.playfieldClickDown = false;
        gameplayUI.playfieldClick = false;
    }
}
