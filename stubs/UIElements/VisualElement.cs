// Stand-in for part of Unity's engine API (UnityEngine.UIElements), written for this project's callers; not Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public interface IEventHandler
    {
    }

    /// <summary>
    /// A node of the UI tree. Add/Insert/Remove/Clear/childCount/Children/indexer act on contentContainer;
    /// hierarchy acts on the element's own children (the real tree).
    /// </summary>
    public class VisualElement : IEventHandler
    {
        [Serializable]
        public class UxmlSerializedData
        {
            public virtual object CreateInstance() => new VisualElement();
        }

        /// <summary>The element's own children, whatever its contentContainer is.</summary>
        public readonly struct Hierarchy
        {
            readonly VisualElement m_Owner;
            internal Hierarchy(VisualElement owner) => m_Owner = owner;

            public int childCount => m_Owner.m_Children.Count;
            public VisualElement this[int index] => m_Owner.m_Children[index];
            public IEnumerable<VisualElement> Children() => m_Owner.m_Children.AsReadOnly();

            public void Add(VisualElement child) => Insert(-1, child);

            /// <summary>Detaches the child from its old parent first; index -1 appends.</summary>
            public void Insert(int index, VisualElement child)
            {
                if (child == null) throw new ArgumentNullException(nameof(child));
                if (child == m_Owner || child.Contains(m_Owner)) throw new ArgumentException("Cannot add an element to itself or to one of its descendants.");
                child.m_Parent?.m_Children.Remove(child);
                m_Owner.m_Children.Insert(index < 0 ? m_Owner.m_Children.Count : index, child);
                child.m_Parent = m_Owner;
            }

            public void Remove(VisualElement child)
            {
                if (child == null) throw new ArgumentNullException(nameof(child));
                if (child.m_Parent != m_Owner) throw new ArgumentException("This VisualElement is not my child");
                m_Owner.m_Children.Remove(child);
                child.m_Parent = null;
            }

            public void Clear()
            {
                foreach (var child in m_Owner.m_Children) child.m_Parent = null;
                m_Owner.m_Children.Clear();
            }
        }

        readonly List<VisualElement> m_Children = new List<VisualElement>();
        VisualElement m_Parent;
        readonly List<string> m_Classes = new List<string>();
        readonly List<(Type type, Delegate callback, TrickleDown phase, Action<EventBase> invoke)> m_Callbacks =
            new List<(Type, Delegate, TrickleDown, Action<EventBase>)>();

        public string name { get; set; }
        public VisualElement parent => m_Parent;
        public Hierarchy hierarchy => new Hierarchy(this);
        public virtual VisualElement contentContainer => this;

        public IStyle style { get; } = new InlineStyle();
        public VisualElementStyleSheetSet styleSheets { get; } = new VisualElementStyleSheetSet();

        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (m_Parent == null || m_Parent.enabledInHierarchy);
        public void SetEnabled(bool value) => enabledSelf = value;

        // Content-container routing, as UI Toolkit does for Foldout and ScrollView.
        VisualElement Content => contentContainer == this ? this : contentContainer.Content;
        public void Add(VisualElement child) => Content.hierarchy.Add(child);
        public void Insert(int index, VisualElement element) => Content.hierarchy.Insert(index, element);
        public void Remove(VisualElement element) => Content.hierarchy.Remove(element);
        public void Clear() => Content.hierarchy.Clear();
        public int childCount => Content.m_Children.Count;
        public VisualElement this[int key] => Content.m_Children[key];
        public VisualElement ElementAt(int index) => this[index];
        public IEnumerable<VisualElement> Children() => Content.m_Children.AsReadOnly();

        /// <summary>True when child is a direct or indirect descendant of this element (not this element itself).</summary>
        public bool Contains(VisualElement child)
        {
            for (var p = child?.m_Parent; p != null; p = p.m_Parent)
                if (p == this) return true;
            return false;
        }

        public void AddToClassList(string className)
        {
            if (!m_Classes.Contains(className)) m_Classes.Add(className);
        }

        /// <summary>Registering the same callback again for the same phase does nothing.</summary>
        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            if (m_Callbacks.Any(c => c.type == typeof(TEventType) && c.phase == useTrickleDown && c.callback.Equals(callback))) return;
            m_Callbacks.Add((typeof(TEventType), callback, useTrickleDown, e => callback((TEventType)e)));
        }

        /// <summary>
        /// Delivers the event to its target (this element when unset): trickle-down callbacks first, then
        /// the others. No propagation to ancestors. A target not enabled in hierarchy takes no ClickEvent.
        /// </summary>
        public void SendEvent(EventBase e)
        {
            if (e.target == null) e.target = this;
            var target = e.target as VisualElement ?? this;
            if (e is ClickEvent && !target.enabledInHierarchy) return;
            var type = e.GetType();
            foreach (var c in target.m_Callbacks.Where(c => c.type == type).OrderByDescending(c => c.phase).ToList())
                c.invoke(e);
        }
    }

    public static class UQueryExtensions
    {
        /// <summary>
        /// First element of type T, in tree order over the real hierarchy, starting with e itself (as UQuery
        /// does).
        /// </summary>
        public static T Q<T>(this VisualElement e) where T : VisualElement
        {
            if (e is T t)
                return t;
            for (int i = 0; i < e.hierarchy.childCount; i++)
                if (e.hierarchy[i].Q<T>() is T found) return found;
            return null;
        }
    }
}
