// Stand-in for UnityEngine.UI, UnityEngine.EventSystems and UnityEngine.Events (Unity UI), and for
// UnityEngine.UI.Extensions' UI_InfiniteScroll (Unity UI Extensions asset): components that hold
// the values the game sets and draw nothing, with Unity's type hierarchy.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender, MaxUpdateValue }

    public class Graphic : UIBehaviour
    {
        Material mat;
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        /// <summary>
        /// The first read creates a new Material, whereas Unity gives the shared default UI
        /// material when none is set.
        /// </summary>
        public virtual Material material { get { return mat ?? (mat = new Material()); } set { mat = value; } }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class RawImage : MaskableGraphic
    {
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        /// <summary>
        /// This fires only when code calls Invoke on it; this Button has no pointer handling,
        /// unlike Unity's, which invokes onClick on a click.
        /// </summary>
        public UnityEngine.Events.UnityEvent onClick { get; set; } = new UnityEngine.Events.UnityEvent();
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    public class ToggleGroup : UIBehaviour
    {
        public void SetAllTogglesOff()
        {
            foreach (Toggle t in GetComponentsInChildren<Toggle>(true)) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        float current;
        /// <summary>
        /// Changing minValue or maxValue here leaves the stored value unclamped, whereas Unity's
        /// setters clamp the value again to the new range.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public RectTransform fillRect { get; set; }
        public float value { get { return current; } set { current = Mathf.Clamp(value, minValue, maxValue); } }
        public float normalizedValue
        {
            get { return Mathf.InverseLerp(minValue, maxValue, current); }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }
    }

    public class Dropdown : Selectable
    {
        public int value { get; set; }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
        public int characterLimit { get; set; }
        public bool isFocused { get { return false; } }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        /// <summary>
        /// Only stored: Unity's ScrollRect moves its content to match the position, but here the
        /// content stays where it is.
        /// </summary>
        public Vector2 normalizedPosition { get; set; }
        public float verticalNormalizedPosition
        {
            get { return normalizedPosition.y; }
            set { normalizedPosition = new Vector2(normalizedPosition.x, value); }
        }    }

    public class LayoutElement : UIBehaviour
    {
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup { }
    public class RectMask2D : UIBehaviour { }
    public class GraphicRaycaster : UIBehaviour { }
}

namespace UnityEngine.UI.Extensions
{
    /// <summary>Pages through the children of the ScrollRect content on the same object; moves at once.</summary>
    public class UI_InfiniteScroll : MonoBehaviour
    {
        public int _itemCount { get; private set; }
        public int currentPage { get; private set; }
        public bool isMoving { get { return false; } }
        public float lastMove { get; private set; }

        public void Init()
        {
            ScrollRect scroll = GetComponent<ScrollRect>();
            _itemCount = scroll != null && scroll.content != null ? scroll.content.childCount : 0;
            currentPage = 0;
        }

        public void ScrollToNextPage(int pages)
        {
            currentPage += pages;
            lastMove = Time.unscaledTime;
        }
    }
}
