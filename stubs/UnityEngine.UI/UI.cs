// Stand-in for UnityEngine.UI (uGUI): the widgets keep their values (clamped as Unity clamps them);
// Toggle and Dropdown fire onValueChanged when isOn or value changes, a ToggleGroup keeps one toggle on,
// a Dropdown's caption shows the chosen option. Button.Click(), Toggle.Click() and Dropdown.Pick() stand in
// for taps, ScrollRect.Swipe() for a drag. Does NOT do: layout, drawing, raycasts, navigation, transitions,
// scroll inertia, velocity or bounds, or the onValueChanged events of Slider/Scrollbar.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color disabledColor;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        // Unity's default disabled tint (200,200,200,128).
        public ColorBlock colors { get; set; } = new ColorBlock { disabledColor = new Color(0.784f, 0.784f, 0.784f, 0.502f) };

        // Stand-in: whether a tap reaches it: active, enabled and interactable, CanvasGroups above it
        // included (as Unity checks them).
        protected bool Tappable()
        {
            if (!enabled || !gameObject.activeInHierarchy || !interactable)
                return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.interactable)
                    return false;
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();

        // Stand-in: a tap. Invokes onClick if the tap reaches the button. Returns whether it did.
        public bool Click()
        {
            if (!Tappable())
                return false;
            onClick.Invoke();
            return true;
        }
    }

    public class Slider : Selectable
    {
        float m_MinValue, m_MaxValue = 1f, m_Value;

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; this.value = m_Value; } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }

        public virtual float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); }
        }
    }

    public class Toggle : Selectable
    {
        bool m_IsOn;

        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();
        public ToggleGroup group { get; set; }

        // As Unity: a change fires onValueChanged; in an active group the last toggle on stays on, and one
        // turned on turns the group's others off first.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                if (group != null && group.enabled && group.gameObject.activeInHierarchy && enabled && gameObject.activeInHierarchy)
                {
                    var others = FindObjectsOfType<Toggle>().Where(t => t.group == group && t != this).ToList();
                    if (m_IsOn || !others.Any(t => t.isOn))
                    {
                        m_IsOn = true;
                        foreach (var t in others)
                            t.isOn = false;
                    }
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        // Stand-in: a tap. Flips isOn if the tap reaches the toggle. Returns whether it did.
        public bool Click()
        {
            if (!Tappable())
                return false;
            isOn = !isOn;
            return true;
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
    }

    public class Scrollbar : Selectable
    {
        float m_Value;

        public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content { get; set; }
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public Vector2 velocity { get; set; }

        float m_Swipe;   // pixels of a swipe still to drag

        // Stand-in: a swipe: the mouse button held on it drags the content `pixels` to the right, 50 a frame
        // (in LateUpdate), then lets go.
        public void Swipe(float pixels)
        {
            m_Swipe += pixels;
            Input.mouseHeld = true;
        }

        void LateUpdate()
        {
            if (m_Swipe == 0)
                return;
            float step = Mathf.Clamp(m_Swipe, -50, 50);
            content.anchoredPosition += new Vector2(step, 0);
            m_Swipe -= step;
            Input.mouseHeld = m_Swipe != 0;
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        int m_Value;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Text captionText { get; set; }
        public UnityEvent<int> onValueChanged { get; set; } = new UnityEvent<int>();

        // As Unity: ignored while there are no options or when unchanged, else clamped to them, shown in
        // the caption and announced by onValueChanged.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (options.Count == 0 || value == m_Value)
                    return;
                m_Value = value < 0 ? 0 : value >= options.Count ? options.Count - 1 : value;
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = m_Value < options.Count ? options[m_Value].text : "";
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options) { AddOptions(options.Select(s => new OptionData(s, null)).ToList()); }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        // Stand-in: a tap on the dropdown, then on the option shown as `option` in its list. Returns
        // whether the taps reached it and there was such an option.
        public bool Pick(string option)
        {
            int i = options.FindIndex(o => o.text == option);
            if (!Tappable() || i < 0)
                return false;
            value = i;
            return true;
        }
    }

    public abstract class Graphic : MonoBehaviour
    {
        Color m_Color = Color.white;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

        public virtual void SetMaterialDirty() { }

        public virtual void SetVerticesDirty() { }

        protected virtual void OnPopulateMesh(VertexHelper vh) { }
    }

    public class Text : Graphic
    {
        string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }

        // Stand-in estimate (no font): half an em per character.
        public virtual float preferredWidth { get { return m_Text.Length * 7f; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class VertexHelper
    {
        public void Clear() { }
    }
}
