// Stand-in for part of Unity's engine API (GameObject and components), written for this project's callers; not Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject(string name) { this.name = name; }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default;
        }

        /// <summary>Calls the parameterless method of that name, of any visibility, on every component; logs an error when none has it.</summary>
        public void SendMessage(string methodName)
        {
            if (!Broadcast(methodName)) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal bool Broadcast(string methodName)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m == null) continue;
                    m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
                    received = true;
                    break;
                }
            }
            return received;
        }

        /// <summary>Used by Instantiate on a fresh memberwise copy: gives it copies of the original's components.</summary>
        internal void CopyComponentsFrom(GameObject original)
        {
            components = new List<Component>();
            foreach (Component c in original.components)
            {
                var copy = (Component)c.Clone();
                copy.gameObject = this;
                components.Add(copy);
            }
        }
    }
}
