// Stand-in for UnityEngine.UI and UnityEngine.Events: the UI components the game uses, with their UnityEvents.
// Input reaches them through the host methods marked "host API" (a click, typing, dragging a slider).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg) { foreach (var l in listeners.ToArray()) l(arg); }
    }
}

namespace UnityEngine
{

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
        public int sortingOrder;
    }

}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public virtual void SetNativeSize() { }
    }


    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public float fillAmount = 1f;
        public override void SetNativeSize()
        {
            if (sprite != null && rectTransform != null) rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
        public bool IsInteractable() { return interactable; }
        internal bool Usable { get { return isActiveAndEnabled && IsInteractable(); } }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>Host API: the player's click; ignored when the button is hidden or not interactable, as in Unity.</summary>
        public bool Click()
        {
            if (!Usable) return false;
            try { onClick.Invoke(); } catch (Exception e) { Engine.Report(e); }
            return true;
        }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        ToggleGroup groupRef;
        bool on;

        public ToggleGroup group
        {
            get { return groupRef; }
            set { if (groupRef) groupRef.toggles.Remove(this); groupRef = value; if (value) { value.toggles.Add(this); if (on) value.NotifyToggleOn(this); } }
        }
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                if (!value && groupRef && !groupRef.toggles.Any(t => t != this && t.on)) return;
                on = value;
                if (value && groupRef) groupRef.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>Host API: the player's click on the toggle.</summary>
        public bool Click()
        {
            if (!Usable) return false;
            try { isOn = !isOn; } catch (Exception e) { Engine.Report(e); }
            return true;
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public void NotifyToggleOn(Toggle toggle) { foreach (var t in toggles.ToArray()) if (t != toggle) t.isOn = false; }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new SubmitEvent();
        public Text textComponent;
        public Graphic placeholder;
        string value = "";
        public string text
        {
            get { return value; }
            set { this.value = value ?? ""; if (textComponent) textComponent.text = this.value; }
        }
        public bool isFocused { get; private set; }

        /// <summary>Host API: the player types text into the field and ends editing.</summary>
        public bool Type(string typed)
        {
            if (!Usable) return false;
            isFocused = true;
            try
            {
                text = typed;
                isFocused = false;
                onEndEdit.Invoke(text);
            }
            catch (Exception e) { Engine.Report(e); }
            return true;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0f, maxValue = 1f;
        float current;
        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (current == v) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>Host API: the player drags the slider to a value.</summary>
        public bool Drag(float to)
        {
            if (!Usable) return false;
            try { value = to; } catch (Exception e) { Engine.Report(e); }
            return true;
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public bool horizontal = true, vertical = true;
        public Vector2 velocity;
        /// <summary>
        /// Only stored here; in Unity, setting it scrolls the content and reading it is computed
        /// from where the content sits.
        /// </summary>
        public Vector2 normalizedPosition;
        public float horizontalNormalizedPosition { get { return normalizedPosition.x; } set { normalizedPosition.x = value; } }
        public float verticalNormalizedPosition { get { return normalizedPosition.y; } set { normalizedPosition.y = value; } }
    }

    /// <summary>
    /// These layout groups arrange nothing here, unlike Unity's, which size and place their child
    /// rect transforms.
    /// </summary>
    public abstract class LayoutGroup : MonoBehaviour { }
    public class VerticalLayoutGroup : LayoutGroup { }
    public class HorizontalLayoutGroup : LayoutGroup { }
}
