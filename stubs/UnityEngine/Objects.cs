// Stand-in for the Unity engine's objects: Object, GameObject, Component, Behaviour, MonoBehaviour
// and Transform. Only the members that the plug-in, the game stand-in and the example host call.
// Messages such as Awake, OnDisable and OnDestroy are called by name, as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>The live, active components (or game objects) of that type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in GameObject.live.ToArray())
            {
                if (type.IsInstanceOfType(go)) found.Add(go);
                found.AddRange(go.components.Where(type.IsInstanceOfType));
            }
            return found.ToArray();
        }

        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                go.SendMessage("OnDisable"); go.SendMessage("OnDestroy");
                go.components.Clear();
                GameObject.live.Remove(go);
            }
            else if (obj is Component c)
            {
                c.Send("OnDisable"); c.Send("OnDestroy");
                c.gameObject.components.Remove(c);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
            live.Add(this);
        }

        /// <summary>Nothing deactivates an object here: a live object is active.</summary>
        public bool activeInHierarchy => live.Contains(this);

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            c.Send("Awake");
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        /// <summary>Calls the named method on every component that has one.</summary>
        public void SendMessage(string methodName)
        {
            foreach (Component c in components.ToArray()) c.Send(methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public Component GetComponent(Type type) => gameObject.GetComponent(type);

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Component c = t.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        internal void Send(string methodName)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 forward { get; set; } = new Vector3(0, 0, 1);
        /// <summary>Turned a quarter to the right of forward about the vertical axis.</summary>
        public Vector3 right => new Vector3(forward.z, 0, -forward.x);
        public Transform parent { get; set; }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parent) if (t == other) return true;
            return false;
        }
    }
}
