// Stand-in for Unity's GameObject, Component, Behaviour and MonoBehaviour, written from what src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true, keepOnLoad, prefab;

        /// <summary>
        /// Any tag string is accepted in this stub, unlike Unity, where setting a tag that is not
        /// defined in the project's tag list gives an error.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored in this stub, unlike Unity, which only accepts layers in the range 0
        /// to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, typeof(Transform), true) { }

        internal GameObject(string name, Type transformType, bool active)
        {
            this.name = name;
            activeSelfValue = active;
            var t = (Transform)Activator.CreateInstance(transformType, true);
            t.go = this;
            components.Add(t);
            Player.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => Active(false);

        // A prefab is never active in the scene, but lookups inside it follow its own active flags.
        internal bool Active(bool insidePrefab)
        {
            for (Transform t = transform; t != null; t = t.parentT)
            {
                if (!t.go.activeSelfValue || t.go.prefab && !insidePrefab)
                {
                    return false;
                }
            }
            return true;
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelfValue = value;
            Player.HierarchyChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType == typeof(RectTransform) && !(transform is RectTransform) ? RectTransform.Replace(transform) : null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type of a RequireComponent is added in this stub, unlike Unity,
                // where the attribute can name up to three types and all are added.
                if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null)
                {
                    AddComponent(rc.m_Type0);
                }
            }
            return Attach((Component)Activator.CreateInstance(componentType, true));
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is Behaviour b)
            {
                Player.Added(b);
            }
            return c;
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
            {
                foreach (GameObject g in child.go.Tree())
                {
                    yield return g;
                }
            }
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        // The object it is called on is always searched; its children only when active (or includeInactive).
        IEnumerable<Component> InChildren(Type type, bool includeInactive) =>
            Tree().Where(g => includeInactive || g == this || g.Active(true)).SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c));

        IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parentT)
            {
                if (includeInactive || t.go.Active(true))
                {
                    foreach (Component c in t.go.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)))
                    {
                        yield return c;
                    }
                }
            }
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component GetComponentInParent(Type type, bool includeInactive = false) => InParent(type, includeInactive).FirstOrDefault();
        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject g in Player.objects.ToArray())
            {
                if (g.destroyed || !g.activeInHierarchy || g.name != path[path.Length - 1])
                {
                    continue;
                }
                Transform t = g.transform;
                int i = path.Length - 1;
                while (i > 0 && t.parentT != null && t.parentT.go.name == path[i - 1])
                {
                    t = t.parentT;
                    i--;
                }
                if (i == 0 && (!name.StartsWith("/") || t.parentT == null))
                {
                    return g;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true, enabledState, awoken, started, pending, ended;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                if (value)
                {
                    Player.Wake(this);
                }
                else if (enabledState)
                {
                    enabledState = false;
                    Player.Call(this, "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => enabledValue && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartRoutine(this, routine);

        public Coroutine StartCoroutine(string methodName)
        {
            var m = Player.FindMethod(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in routines.ToArray())
            {
                c.Kill();
            }
        }

        public void Invoke(string methodName, float time) => Player.invokes.Add((this, methodName, Time.time + time));
    }
}
