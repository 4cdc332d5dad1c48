// Stand-in for Unity's engine (not the real engine): a scene object holding components.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;

        public Transform transform { get; internal set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Deactivating here only clears the flag, whereas Unity also calls OnDisable on the
            // object's enabled scripts.
            active = value;
            if (value)
                UnityHost.Awaken(this);
        }

        /// <summary>
        /// The new() constraint is extra here; Unity's AddComponent&lt;T&gt; needs only T to be a
        /// Component.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            if (activeInHierarchy)
                UnityHost.Awaken(this);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            // Adding a RectTransform replaces the plain Transform, as in Unity.
            if (component is Transform newTransform)
            {
                newTransform.TakeOver(transform);
                components.Remove(transform);
                transform = newTransform;
            }
            components.Add(component);
            if (component is MonoBehaviour behaviour)
                UnityHost.Register(behaviour);
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                    return found;
            }
            return default(T);
        }

        // Itself and its active descendants, as Unity does without includeInactive.
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        void Collect<T>(List<T> found)
        {
            if (!active)
                return;
            foreach (Component component in components)
            {
                if (component is T match)
                    found.Add(match);
            }
            foreach (Transform child in transform.children)
                child.gameObject.Collect(found);
        }

        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray())
                UnityHost.Call(component, methodName);
        }
    }
}
