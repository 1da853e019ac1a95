// Stands in for the engine's UI package widgets (UnityEngine.UI), CanvasGroup and Font: state only, nothing drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class CanvasGroup : MonoBehaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Font : Object { }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        public Image image
        {
            // With no target graphic this falls back to the object's own Image, while Unity's
            // getter gives null then.
            get => targetGraphic != null ? targetGraphic as Image : GetComponent<Image>();
            set => targetGraphic = value;
        }

        // False when the widget or a canvas group above it is not interactable, as the engine decides clicks.
        public bool IsInteractable()
        {
            if (!interactable) return false;
            // Walks every ancestor; Unity stops the walk at a canvas group that ignores parent
            // groups.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.interactable) return false;
            }
            return true;
        }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            // With no event system this still calls OnSelect, while Unity's Select then does
            // nothing.
            if (es != null) es.SetSelectedGameObject(gameObject);
            else OnSelect(null);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable
    {
        /// <summary>
        /// Nothing in this class invokes onClick, while Unity's Button invokes it on a pointer
        /// click or submit.
        /// </summary>
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        [SerializeField] bool m_IsOn;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (notify) onValueChanged.Invoke(value);
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public float value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (v == m_Value) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    // Shared state of the single-line and TMP input fields: text within characterLimit, focus for the host's typing.
    public abstract class InputFieldBase : Selectable
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] int m_CharacterLimit;
        public int caretPosition;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); text = m_Text; } }

        public string text
        {
            get => m_Text;
            set
            {
                string v = value ?? "";
                if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
                Mirror(v);
                if (v == m_Text) return;
                m_Text = v;
                caretPosition = Math.Min(caretPosition, v.Length);
                onValueChanged.Invoke(v);
            }
        }

        protected virtual void Mirror(string v) { }

        public bool isFocused => EngineHost.focused == this;
        public void ActivateInputField() { EngineHost.focused = this; }
        public void DeactivateInputField() { if (isFocused) EngineHost.focused = null; }
        public void MoveTextEnd(bool shift) { caretPosition = m_Text.Length; }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { base.OnDeselect(eventData); DeactivateInputField(); }
        void OnDisable() => DeactivateInputField();
    }

    public class InputField : InputFieldBase { }

    /// <summary>
    /// Holds no options, value or change event, all of which Unity's Dropdown has.
    /// </summary>
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public Vector2 normalizedPosition;
    }
}
