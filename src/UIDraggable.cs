using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

/// <summary>
/// Card that follows the pointer once dragged past a threshold and runs callbacks when the drag
/// ends.
/// </summary>
public class UIDraggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public Image graphicDisplay1; // image component to display the graphic
    public Image graphicDisplay2; // image component to display the graphic
    public Image graphicDisplay3; // image component to display the graphic
    public Text displayText1; // text component to display the text
	public Text displayText2; // text component to display the text
    public Text displayText3; // text component to display the text

    /// <summary>
    /// Set only through Initialize; false until it is called.
    /// </summary>
    private bool removeOnEnd; // Tells if we should remove the object once we end the drag or not

    public float minSwipePixelDistance = 40f; // The minimum distance a drag must be before the object follows the pointer
    private Vector2 dragVector;
    public Vector2 dragAnchor; // Offset from the pointer position while dragging

    List<Action> onDragEndCallback = new List<Action>(); // The callbacks that are triggered when the drag ends

    /// <summary>
    /// Null display slots are skipped, so a prefab can have fewer than three images or texts.
    /// </summary>
    public void Initialize(Sprite sprite1, Sprite sprite2, Sprite sprite3, string text1, string text2, string text3, bool removeObjectOnDragEnd)
    {
        if (graphicDisplay1 != null)
            graphicDisplay1.sprite = sprite1;
        if (graphicDisplay2 != null)
            graphicDisplay2.sprite = sprite2;
        if (graphicDisplay3 != null)
            graphicDisplay3.sprite = sprite3;
        if (displayText1 != null)
            displayText1.text = text1;
        if (displayText2 != null)
            displayText2.text = text2;
        if (displayText3 != null)
            displayText3.text = text3;
        removeOnEnd = removeObjectOnDragEnd;
    }
     
    public void OnBeginDrag(PointerEventData pointerEventData)
    {

    }

    public void OnEndDrag(PointerEventData pointerEventData)
    {
        // Callbacks run in the order added; null entries are skipped.
        if (onDragEndCallback != null && onDragEndCallback.Count > 0)
        {
            foreach (Action callback in onDragEndCallback)
            {
                if (callback != null)
                {
                    callback();
                }
            }
        }

        // Destroy runs after every callback, so callbacks can still read this object.
        if (removeOnEnd)
            GameObject.Destroy(this.gameObject);
    }

    public void OnDrag(PointerEventData pointerEventData)
    {
        // Distance from the press point, not from the last frame, so once past the threshold the
        // card keeps following.
        dragVector = pointerEventData.position - pointerEventData.pressPosition;
        if (dragVector.magnitude > minSwipePixelDistance)
        {
            // Pointer position is in screen pixels; dragAnchor is added in the same units.
            transform.position = pointerEventData.position + dragAnchor;
        }
    }

    /// <summary>
    /// Duplicates are kept and run once per add; nothing ever removes them.
    /// </summary>
    public void AddOnDragEndCallback(Action callback)
    {
        onDragEndCallback.Add(callback);
    }
}
