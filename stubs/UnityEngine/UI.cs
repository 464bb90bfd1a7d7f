// Stand-in for Unity's UI package (UnityEngine.UI, UnityEngine.EventSystems): graphics, buttons, toggles, raycasts.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Mask : MonoBehaviour
    {
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool theIsOn;

        // Setting a new value tells the listeners, as a tap does.
        public bool isOn
        {
            get { return theIsOn; }
            set { if (theIsOn == value) return; theIsOn = value; onValueChanged.Invoke(value); }
        }
    }

    // Finds the graphics under this object whose screen rectangle holds the pointer.
    public class GraphicRaycaster : BaseRaycaster
    {
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // Hits are added in hierarchy order with only gameObject set; Unity's GraphicRaycaster
            // sorts its hits by depth, topmost first, and also fills in depth, distance and
            // module.
            foreach (var g in GetComponentsInChildren<Graphic>().Where(g => g.raycastTarget && g.rectTransform != null))
                if (RectTransformUtility.ScreenRect(g.rectTransform).Contains(eventData.position))
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }

    public class BaseRaycaster : MonoBehaviour
    {
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
