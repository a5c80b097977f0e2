// Stand-in for part of Unity's engine API (UnityEngine.UIElements events), written for this project's callers; not Unity.
using System;

namespace UnityEngine.UIElements
{
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase : IDisposable
    {
        /// <summary>The element the event is sent to; SendEvent sets it when unset.</summary>
        public IEventHandler target { get; set; }

        /// <summary>Events are not pooled here; disposing only ends the event's use.</summary>
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        public static T GetPooled() => new T();
    }

    public class ClickEvent : EventBase<ClickEvent>
    {
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        /// <summary>Registers the callback for ChangeEvent&lt;T&gt; on the control; false when it is no element.</summary>
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement element)) return false;
            element.RegisterCallback(callback);
            return true;
        }
    }
}
