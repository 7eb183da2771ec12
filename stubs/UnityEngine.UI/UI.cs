// Stand-in for UnityEngine.UI (uGUI): the widgets keep their values (clamped as Unity clamps them);
// Button.Click() is the stand-in for a tap. Does NOT do: layout, drawing, raycasts, navigation,
// transitions, or the onValueChanged events of Toggle/Slider/Dropdown/Scrollbar.
using System.Collections.Generic;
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
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();

        // Stand-in: a tap. Invokes onClick if the button is active, enabled and interactable
        // (CanvasGroups above it included, as Unity checks them). Returns whether it did.
        public bool Click()
        {
            if (!enabled || !gameObject.activeInHierarchy || !interactable)
                return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.interactable)
                    return false;
            }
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
        public bool isOn { get; set; }
        public ToggleGroup group { get; set; }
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
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public Vector2 velocity { get; set; }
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

        // As Unity: ignored while there are no options, else clamped to them.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (options.Count > 0)
                    m_Value = value < 0 ? 0 : value >= options.Count ? options.Count - 1 : value;
            }
        }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); }

        public void AddOptions(List<string> options)
        {
            foreach (var s in options)
                this.options.Add(new OptionData(s, null));
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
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
