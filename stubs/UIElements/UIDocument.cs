// Stand-in for part of Unity's engine API (UnityEngine.UIElements UIDocument and UXML attributes), written for this project's callers; not Unity.
using System;

namespace UnityEngine.UIElements
{
    /// <summary>Holds the root of a UI tree; the root is created on first use.</summary>
    public class UIDocument : MonoBehaviour
    {
        VisualElement m_Root;
        public VisualElement rootVisualElement => m_Root ??= new VisualElement();
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class UxmlElementAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class UxmlAttributeAttribute : Attribute
    {
        public UxmlAttributeAttribute(string name) => this.name = name;
        public string name { get; set; }
    }
}
