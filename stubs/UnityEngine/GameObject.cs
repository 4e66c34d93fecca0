// Stand-in for the Unity engine (UnityEngine): GameObject, the holder of components, with activation and tags.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformValue;
        internal bool activeSelfValue = true;
        internal bool isAsset;
        internal bool dontDestroyOnLoad;
        private string tagValue = "Untagged";

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            transformValue = rectTransform ? new RectTransform() : new Transform();
            transformValue.go = this;
            this.components.Add(transformValue);
            EngineLoop.gameObjects.Add(this);
        }

        public Transform transform => transformValue;

        public GameObject gameObject => this;

        public string tag
        {
            get { return tagValue; }
            // Any string is accepted here, unlike Unity, which throws when the tag is not defined
            // in the project's tag list.
            set { tagValue = value; }
        }

        public bool CompareTag(string tag)
        {
            return tagValue == tag;
        }

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformValue; (object)t != null; t = t.parentValue)
                {
                    if (!t.go.activeSelfValue)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal GameObject Root
        {
            get
            {
                Transform t = transformValue;
                while ((object)t.parentValue != null)
                {
                    t = t.parentValue;
                }
                return t.go;
            }
        }

        // Prefab assets get no messages and are not part of any scene.
        internal bool IsAsset => Root.isAsset;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value || destroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            EngineLoop.HierarchyActivityChanged(this, wasActive);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found && !c.destroyed)
                {
                    return found;
                }
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            CollectComponents(found);
            return found.ToArray();
        }

        private void CollectComponents<T>(List<T> found)
        {
            foreach (Component c in components)
            {
                if (c is T match && !c.destroyed)
                {
                    found.Add(match);
                }
            }
        }

        // Children whose own active flag is off are skipped, as inactive objects are in Unity.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T found = GetComponent<T>();
            if (found != null)
            {
                return found;
            }
            foreach (Transform child in transformValue.children.ToArray())
            {
                if (includeInactive || child.go.activeSelfValue)
                {
                    found = child.go.GetComponentInChildren<T>(includeInactive);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            CollectInChildren(found);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found)
        {
            CollectComponents(found);
            foreach (Transform child in transformValue.children.ToArray())
            {
                if (child.go.activeSelfValue)
                {
                    child.go.CollectInChildren(found);
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform))
            {
                return transformValue is RectTransform rect ? rect : transformValue.BecomeRectTransform();
            }
            // Only the first type each RequireComponent names is read here; Unity's attribute can
            // name up to three types, and Unity adds each one that is missing.
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponentOfType(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            Component component = EngineClone.NewComponent(componentType);
            component.go = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                EngineSerialization.FillNulls(behaviour);
                if (!EngineLoop.Building && activeInHierarchy && !IsAsset)
                {
                    EngineLoop.AwakeAndEnable(behaviour);
                }
            }
            return component;
        }

        private Component GetComponentOfType(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }
    }
}
