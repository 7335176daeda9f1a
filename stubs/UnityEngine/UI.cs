// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems) and
// TextMeshPro's TMPro: the controls the scripts use, which notify only on a change, as Unity's do.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected List<Delegate> calls = new List<Delegate>();

        /// <summary>A copy for a cloned tree: listeners on objects inside it call their clones.</summary>
        internal UnityEventBase CloneFor(IDictionary<Object, Object> map)
        {
            var e = (UnityEventBase)MemberwiseClone();
            // Every listener is copied, including those added with AddListener; Unity's
            // Instantiate copies only persistent listeners set in the editor.
            e.calls = calls.Select(d => d.Target is Object t && map.TryGetValue(t, out var n) ? Delegate.CreateDelegate(d.GetType(), n, d.Method) : d).ToList();
            return e;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (UnityAction a in calls.ToList()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToList()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public Vector2 position;
        public InputButton button;
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        public Rect GetPixelAdjustedRect() => rectTransform.rect;
    }

    /// <summary>Takes the press, as Unity's selectables do, so that a press on a control's label
    /// reaches the control.</summary>
    public class Selectable : MonoBehaviour, IPointerDownHandler
    {
        public bool interactable = true;
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
        internal List<Toggle> toggles = new List<Toggle>();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        ToggleGroup m_Group;
        bool m_IsOn;

        public ToggleGroup group
        {
            get => m_Group;
            // The toggle is never removed from its previous group, whereas Unity's setter
            // unregisters it from the old group first.
            set { m_Group = value; value?.toggles.Add(this); }
        }

        /// <summary>In a group that allows no switch-off, the last toggle on stays on; turning one
        /// on turns the others off.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                if (!value && m_Group != null && !m_Group.allowSwitchOff && !m_Group.toggles.Any(t => t != this && t.m_IsOn)) return;
                m_IsOn = value;
                if (value && m_Group != null)
                    foreach (var t in m_Group.toggles.Where(t => t != this)) t.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        float m_Min, m_Max = 1, m_Value;

        public float minValue { get => m_Min; set { m_Min = value; Set(m_Value); } }
        public float maxValue { get => m_Max; set { m_Max = value; Set(m_Value); } }
        public float value { get => m_Value; set => Set(value); }

        void Set(float v)
        {
            v = Mathf.Clamp(v, m_Min, m_Max);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        public enum CharacterValidation { None = 0, Decimal = 2 }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public CharacterValidation characterValidation;
        public bool readOnly;
        internal static Object focused;
        string m_Text = "";

        public bool isFocused => focused == this;

        public string text
        {
            get => m_Text;
            set
            {
                var v = "";
                foreach (var c in value ?? "") if (Valid(v, c)) v += c;
                if (v == m_Text) return;
                m_Text = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>Decimal validation: digits, a leading minus and one decimal point.</summary>
        bool Valid(string s, char c) => characterValidation == CharacterValidation.None || char.IsDigit(c) ||
            c == '-' && s.Length == 0 || (c == '.' || c == ',') && s.IndexOfAny(new[] { '.', ',' }) < 0;

        /// <summary>A typed key, dropped when validation refuses it.</summary>
        internal void Append(char c, bool replace)
        {
            var s = replace ? "" : m_Text;
            if (Valid(s, c)) text = s + c;
        }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public bool readOnly;
        string m_Text = "";

        public bool isFocused => InputField.focused == this;

        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == (value ?? "")) return;
                m_Text = value ?? "";
                onValueChanged.Invoke(m_Text);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        int m_Value;

        public int value
        {
            get => m_Value;
            set
            {
                value = Mathf.Clamp(value, 0, options.Count - 1);
                if (value == m_Value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>The caption is read from value whenever the screen is printed, so there is
        /// nothing to redraw here.</summary>
        public void RefreshShownValue() { }
    }
}
