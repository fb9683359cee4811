// Stand-in for the Unity engine (not rebuilt): UnityEvent, the event system and the UI and TextMeshPro components.
// There is no renderer: the components hold their values; toggles, groups, sliders and raycasts behave as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    /// <summary>
    /// UnityEvents keep runtime listeners as delegates and skip any listener whose target Object
    /// has been destroyed, and CopyTo rebinds listeners onto clones through an instance-id map.
    /// Toggles in a group switch the others off through NotifyToggleOn. GraphicRaycaster collects
    /// raycast-target graphics depth first and reports them in reverse order of collection.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> listeners = new List<Delegate>();
        internal IEnumerable<Delegate> Live => listeners.Where(d => !(d.Target is Object o) || o).ToList();

        internal void CopyTo(UnityEventBase other, Dictionary<int, Object> map)
        {
            foreach (var d in listeners)
            {
                if (d.Target is Object o && map.TryGetValue(o.GetInstanceID(), out var clone))
                    other.listeners.Add(Delegate.CreateDelegate(d.GetType(), clone, d.Method));
                else other.listeners.Add(d);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction d in Live) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in Live) d(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current => Object.FindObjectsOfType<EventSystem>().FirstOrDefault();
        public int pixelDragThreshold { get; set; } = 10;
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is not kept here, while Unity's BaseEventData stores it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public float distance { get; set; }
        public int depth { get; set; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; } = FontStyle.Normal;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public Events.UnityEvent onClick { get; set; } = new Events.UnityEvent();
    }

    [Serializable] public class ToggleEvent : Events.UnityEvent<bool> { }

    public class Toggle : Selectable
    {
        bool isOnValue;
        ToggleGroup groupValue;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn { get => isOnValue; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public ToggleGroup group
        {
            get => groupValue;
            set
            {
                groupValue?.toggles.Remove(this);
                groupValue = value;
                if (value == null) return;
                value.toggles.Add(this);
                if (isOnValue) value.NotifyToggleOn(this, true);
            }
        }

        void Set(bool value, bool notify)
        {
            if (groupValue != null && !value && isOnValue && !groupValue.allowSwitchOff && groupValue.toggles.Count(t => t.isOnValue) <= 1) return;
            if (isOnValue == value) return;
            isOnValue = value;
            if (value) groupValue?.NotifyToggleOn(this, notify);
            if (notify) onValueChanged.Invoke(value);
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }

        internal void NotifyToggleOn(Toggle on, bool notify)
        {
            foreach (var t in toggles.Where(t => t != on && t.isOn).ToList())
            {
                if (notify) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }
    }

    [Serializable] public class SliderEvent : Events.UnityEvent<float> { }

    public class Slider : Selectable
    {
        float valueField;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float value
        {
            get => valueField;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (v == valueField) return;
                valueField = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    [Serializable] public class InputFieldEvent : Events.UnityEvent<string> { }

    public class InputField : TextInput { }

    // What InputField and TMP_InputField share in this stand-in.
    public abstract class TextInput : Selectable
    {
        string textValue = "";
        public InputFieldEvent onValueChanged { get; set; } = new InputFieldEvent();
        public string text
        {
            get => textValue;
            set
            {
                if (textValue == (value ?? "")) return;
                textValue = value ?? "";
                onValueChanged.Invoke(textValue);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content { get; set; }
        public Vector2 normalizedPosition { get; set; }
        public float verticalNormalizedPosition { get => normalizedPosition.y; set => normalizedPosition = new Vector2(normalizedPosition.x, value); }
    }

    public class Mask : MonoBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public class RectMask2D : MonoBehaviour
    {
        public Vector4 padding { get; set; }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    public class AspectRatioFitter : MonoBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }

    // Finds the active raycast-target graphics of its canvas under a screen point, topmost first.
    public class GraphicRaycaster : MonoBehaviour
    {
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // Mask and RectMask2D are not consulted, so a graphic that a mask clips away can still
            // be hit here, unlike Unity.
            var drawn = new List<Graphic>();
            Collect(transform, drawn);
            int depth = drawn.Count;
            foreach (var g in Enumerable.Reverse(drawn))
                if (g.rectTransform.WorldRect.Contains(eventData.position))
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, depth = depth-- });
        }

        static void Collect(Transform t, List<Graphic> drawn)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && !group.blocksRaycasts) return;
            foreach (var g in t.GetComponents<Graphic>())
                if (g.enabled && g.raycastTarget && g.rectTransform != null) drawn.Add(g);
            foreach (var child in t.children.ToList()) Collect(child, drawn);
        }
    }
}

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : UnityEngine.UI.TextInput { }
}
