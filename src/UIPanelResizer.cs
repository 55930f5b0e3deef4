/*
 * Sets this panel's height once from the root Canvas. The height is the canvas height plus the
 * panel's own anchored Y, minus 68, minus the canvas width divided by footerButtonsAspectRatio.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIPanelResizer : MonoBehaviour
{
    const float footerButtonsAspectRatio = 6.07f;

    // Use this for initialization
    void Start()
    {
        RectTransform thisRect = GetComponent<RectTransform>();
        float shopFrameYPos = 0;

        Transform tt = this.transform;
        // This walks to the topmost transform, which must hold the Canvas.
        while( tt.parent != null )
        {
            tt = tt.parent;
        }
        Canvas canvas = tt.GetComponent<Canvas>();
        RectTransform rectr = canvas.gameObject.GetComponent<RectTransform>();
        // Example: a 1080 by 1920 canvas with anchored Y 0 gives about 1920 - 68 - 177.9 = 1674.
        thisRect.sizeDelta = new Vector2(thisRect.sizeDelta.x, rectr.sizeDelta.y + thisRect.anchoredPosition.y - shopFrameYPos 
            - 68 - rectr.sizeDelta.x/footerButtonsAspectRatio);
    }
}
