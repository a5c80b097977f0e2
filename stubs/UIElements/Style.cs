// Stand-in for part of Unity's engine API (UnityEngine.UIElements styles), written for this project's callers; not Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
    public enum DisplayStyle { Flex, None }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }

    /// <summary>Inline style of an element; a property never set reads as StyleKeyword.Null.</summary>
    public interface IStyle
    {
        /// <summary>
        /// Only these eleven properties exist in this stub, unlike Unity's IStyle, which covers the
        /// full set of style properties.
        /// </summary>
        StyleEnum<DisplayStyle> display { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleEnum<Align> alignItems { get; set; }
        StyleLength height { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength borderTopLeftRadius { get; set; }
        StyleLength borderTopRightRadius { get; set; }
        StyleLength borderBottomLeftRadius { get; set; }
        StyleLength borderBottomRightRadius { get; set; }
    }

    sealed class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; } = StyleKeyword.Null;
        public StyleColor backgroundColor { get; set; } = StyleKeyword.Null;
        public StyleFloat flexGrow { get; set; } = StyleKeyword.Null;
        public StyleEnum<FlexDirection> flexDirection { get; set; } = StyleKeyword.Null;
        public StyleEnum<Align> alignItems { get; set; } = StyleKeyword.Null;
        public StyleLength height { get; set; } = StyleKeyword.Null;
        public StyleLength marginTop { get; set; } = StyleKeyword.Null;
        public StyleLength borderTopLeftRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderTopRightRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderBottomLeftRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderBottomRightRadius { get; set; } = StyleKeyword.Null;
    }

    // Each style value is either a value (keyword Undefined) or a keyword; equal when both parts are equal.
    public struct StyleEnum<T> where T : struct, IConvertible
    {
        public T value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static implicit operator StyleEnum<T>(StyleKeyword k) => new StyleEnum<T>(k);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.keyword == b.keyword && EqualityComparer<T>.Default.Equals(a.value, b.value);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !(a == b);
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    public struct StyleColor
    {
        public Color value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleColor(StyleKeyword k) { value = default; keyword = k; }
        public static implicit operator StyleColor(Color v) => new StyleColor(v);
        public static implicit operator StyleColor(StyleKeyword k) => new StyleColor(k);
        public static bool operator ==(StyleColor a, StyleColor b) => a.keyword == b.keyword && a.value == b.value;
        public static bool operator !=(StyleColor a, StyleColor b) => !(a == b);
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    public struct StyleFloat
    {
        public float value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword k) { value = 0; keyword = k; }
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public static implicit operator StyleFloat(StyleKeyword k) => new StyleFloat(k);
        public static bool operator ==(StyleFloat a, StyleFloat b) => a.keyword == b.keyword && a.value == b.value;
        public static bool operator !=(StyleFloat a, StyleFloat b) => !(a == b);
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    /// <summary>A length in pixels (Unity's Length units are not modelled).</summary>
    public struct StyleLength
    {
        public float value { get; set; }
        public StyleKeyword keyword { get; set; }
        public StyleLength(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword k) { value = 0; keyword = k; }
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);
        public static bool operator ==(StyleLength a, StyleLength b) => a.keyword == b.keyword && a.value == b.value;
        public static bool operator !=(StyleLength a, StyleLength b) => !(a == b);
        public override string ToString() => keyword == StyleKeyword.Undefined ? value + "px" : keyword.ToString();
    }

    /// <summary>
    /// In this stub a sheet holds no rules, unlike Unity's, which carries parsed selectors and
    /// properties.
    /// </summary>
    public class StyleSheet : ScriptableObject
    {
    }

    /// <summary>The style sheets attached to an element, kept in order of addition.</summary>
    public class VisualElementStyleSheetSet
    {
        readonly List<StyleSheet> m_Sheets = new List<StyleSheet>();

        /// <summary>
        /// Sheets are only stored: nothing reads m_Sheets, so adding one changes no element's style
        /// here. Unity restyles the element when a sheet is added. Null throws and duplicates are
        /// ignored, as in Unity.
        /// </summary>
        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet == null) throw new ArgumentNullException(nameof(styleSheet));
            if (!m_Sheets.Contains(styleSheet)) m_Sheets.Add(styleSheet);
        }
    }
}
