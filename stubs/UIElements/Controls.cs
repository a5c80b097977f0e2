// Stand-in for part of Unity's engine API (UnityEngine.UIElements controls), written for this project's callers; not Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum SliderDirection { Horizontal, Vertical }

    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = string.Empty;
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) => this.text = text;
    }

    /// <summary>A ClickEvent sent to an enabled button raises clicked.</summary>
    public class Button : TextElement
    {
        public event Action clicked;

        public Button() : this(null) { }
        public Button(Action clickEvent)
        {
            clicked += clickEvent;
            RegisterCallback<ClickEvent>(_ => clicked?.Invoke());
        }
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
    }

    /// <summary>Its children live in an inner content element (hierarchy[0]).</summary>
    public class ScrollView : VisualElement
    {
        readonly VisualElement m_Content = new VisualElement { name = "unity-content-container" };
        public ScrollView() => hierarchy.Add(m_Content);
        public override VisualElement contentContainer => m_Content;
    }

    /// <summary>
    /// Children live in an inner content element (hierarchy[0]) whose display follows value (false hides
    /// it). A ClickEvent on the foldout flips value.
    /// </summary>
    public class Foldout : VisualElement, INotifyValueChanged<bool>
    {
        readonly VisualElement m_Content = new VisualElement { name = "unity-content" };
        bool m_Value = true;

        public Foldout()
        {
            hierarchy.Add(m_Content);
            RegisterCallback<ClickEvent>(_ => value = !value);
        }

        public override VisualElement contentContainer => m_Content;
        public string text { get; set; }

        public bool value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                using var e = ChangeEvent<bool>.GetPooled(m_Value, value);
                SetValueWithoutNotify(value);
                e.target = this;
                SendEvent(e);
            }
        }

        public void SetValueWithoutNotify(bool newValue)
        {
            m_Value = newValue;
            m_Content.style.display = newValue ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }

    /// <summary>
    /// A labelled field. Setting value stores it, then sends ChangeEvent to the field when the stored value
    /// changed; SetValueWithoutNotify only stores.
    /// </summary>
    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        TValueType m_Value;

        protected BaseField(string label) => this.label = label;

        public string label { get; set; }

        public TValueType value
        {
            get => m_Value;
            set
            {
                var previous = m_Value;
                SetValueWithoutNotify(value);
                if (EqualityComparer<TValueType>.Default.Equals(previous, m_Value)) return;
                using var e = ChangeEvent<TValueType>.GetPooled(previous, m_Value);
                e.target = this;
                SendEvent(e);
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => m_Value = newValue;
    }

    /// <summary>A ClickEvent on an enabled toggle flips value.</summary>
    public class Toggle : BaseField<bool>
    {
        public Toggle() : this(null) { }
        public Toggle(string label) : base(label) => RegisterCallback<ClickEvent>(_ => value = !value);

        /// <summary>The text shown beside the check mark.</summary>
        public string text { get; set; }
    }

    public class TextField : BaseField<string>
    {
        public TextField(string label) : base(label) => SetValueWithoutNotify(string.Empty);
    }

    public class IntegerField : BaseField<int>
    {
        public IntegerField(string label, int maxLength = -1) : base(label) => this.maxLength = maxLength;
        /// <summary>Maximum number of characters typed in; -1 for no limit.</summary>
        public int maxLength { get; set; }
    }

    public class FloatField : BaseField<float>
    {
        public FloatField(string label, int maxLength = -1) : base(label) => this.maxLength = maxLength;
        public int maxLength { get; set; }
    }

    public class EnumField : BaseField<Enum>
    {
        public EnumField(string label, Enum defaultValue) : base(label) => SetValueWithoutNotify(defaultValue);
    }

    public class Vector2Field : BaseField<Vector2>
    {
        public Vector2Field(string label) : base(label) { }
    }

    public class Vector3Field : BaseField<Vector3>
    {
        public Vector3Field(string label) : base(label) { }
    }

    public class Vector4Field : BaseField<Vector4>
    {
        public Vector4Field(string label) : base(label) { }
    }

    /// <summary>
    /// value is kept between lowValue and highValue (either may be the larger). Changing the range clamps
    /// value again through the value setter, so a clamp that changes it sends a ChangeEvent.
    /// </summary>
    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        TValueType m_Low, m_High;

        protected BaseSlider(string label, TValueType start, TValueType end, SliderDirection direction, float pageSize) : base(label)
        {
            m_Low = start;
            m_High = end;
            this.direction = direction;
            this.pageSize = pageSize;
            SetValueWithoutNotify(value);
        }

        public TValueType lowValue
        {
            get => m_Low;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_Low, value)) return;
                m_Low = value;
                this.value = this.value;
            }
        }

        public TValueType highValue
        {
            get => m_High;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_High, value)) return;
                m_High = value;
                this.value = this.value;
            }
        }

        public bool showInputField { get; set; }
        public SliderDirection direction { get; set; }
        public float pageSize { get; set; }

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            TValueType min = m_Low, max = m_High;
            if (min.CompareTo(max) > 0) (min, max) = (max, min);
            base.SetValueWithoutNotify(newValue.CompareTo(min) < 0 ? min : newValue.CompareTo(max) > 0 ? max : newValue);
        }
    }

    public class Slider : BaseSlider<float>
    {
        public Slider(string label, float start = 0, float end = 10, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0)
            : base(label, start, end, direction, pageSize) { }
    }

    public class SliderInt : BaseSlider<int>
    {
        public SliderInt(string label, int start = 0, int end = 10, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0)
            : base(label, start, end, direction, pageSize) { }
    }
}
