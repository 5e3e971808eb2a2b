// Stand-in for Unity's UnityEngine.Object (lifetime, Instantiate as a deep copy) and ScriptableObject, written from what src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = --lastId;
        string nameValue = "";
        internal bool destroyed, destroying;

        public string name
        {
            get => this is Component c ? c.gameObject?.name : nameValue;
            set
            {
                if (this is Component c)
                {
                    c.gameObject.name = value;
                }
                else
                {
                    nameValue = value;
                }
            }
        }

        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => id;

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!(obj is null))
            {
                Player.destroys.Add((obj, Time.time + t));
            }
        }

        public static void DestroyImmediate(Object obj) => Player.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A non-root object is marked here with no check, whereas Unity only honours
            // DontDestroyOnLoad for root GameObjects and warns otherwise.
            if (go != null)
            {
                go.keepOnLoad = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            Cloner.Clone(original, parent, instantiateInWorldSpace);

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        /// <summary>
        /// Only components of active, undestroyed objects are searched, so asking for
        /// typeof(GameObject) returns an empty array here, while Unity returns the active
        /// GameObjects themselves.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type) => Player.objects.Where(g => !g.destroyed && g.activeInHierarchy)
            .SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray<Object>();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Player.Call(so, "Awake");
            Player.Call(so, "OnEnable");
            return so;
        }
    }

    // Instantiate: copies the hierarchy, then the fields as Unity's serializer would (all fields of the
    // stand-ins' own types), remapping references to objects inside the copied hierarchy.
    static class Cloner
    {
        static readonly object Skip = new object();

        internal static T Clone<T>(T original, Transform parent, bool worldStays) where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<Object, Object>();
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map, false, 0);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            bool fromPrefab = src.transform.root.go.prefab;
            GameObject root = CloneTree(src, map);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, pair.Value, map, fromPrefab, 0);
                }
            }
            root.name = src.name + "(Clone)";
            root.transform.SetParent(parent, worldStays);
            root.SetActive(src.activeSelfValue);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform.GetType(), false) { tag = src.tag, layer = src.layer };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyGeometry(src.transform);
            foreach (Component c in src.components.Skip(1).Where(c => !c.destroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).enabledValue = b.enabledValue;
                }
                map[c] = copy;
                go.Attach(copy);
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CloneTree(child.go, map);
                cc.transform.parentT = go.transform;
                go.transform.children.Add(cc.transform);
                cc.activeSelfValue = child.go.activeSelfValue;
            }
            return go;
        }

        static bool Stop(Type t) => t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) ||
            t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool fromPrefab, int depth)
        {
            for (Type t = src.GetType(); !Stop(t); t = t.BaseType)
            {
                bool all = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (all || !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    {
                        object v = CopyValue(f.GetValue(src), map, fromPrefab, depth);
                        if (v != Skip)
                        {
                            f.SetValue(dst, v);
                        }
                    }
                }
            }
        }

        static bool IsUnityEvent(Type t)
        {
            for (; t != null; t = t.BaseType)
            {
                if (t.FullName == "UnityEngine.Events.UnityEventBase")
                {
                    return true;
                }
            }
            return false;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, bool fromPrefab, int depth)
        {
            // A null field keeps null in the copy, even when its type is a [Serializable] class;
            // Unity's serializer gives such a field a new default instance instead.
            if (v == null || v is string || v is ValueType)
            {
                return v;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out Object m) ? m : o;
            }
            Type t = v.GetType();
            if (IsUnityEvent(t))
            {
                return CopyEvent(v, map, fromPrefab);
            }
            if (v is Delegate || depth > 10)
            {
                return Skip;
            }
            if (v is Array a)
            {
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CopyValue(a.GetValue(i), map, fromPrefab, depth + 1);
                    r.SetValue(e == Skip ? a.GetValue(i) : e, i);
                }
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    object e = CopyValue(item, map, fromPrefab, depth + 1);
                    r.Add(e == Skip ? item : e);
                }
                return r;
            }
            if (t.IsSerializable && t.Assembly != typeof(object).Assembly && !t.FullName.StartsWith("System."))
            {
                // The copy is built from the value's runtime type, so a subclass instance stays a
                // subclass; Unity's serializer rebuilds a plain [Serializable] field as its
                // declared type.
                object r = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, r, map, fromPrefab, depth + 1);
                return r;
            }
            return Skip;
        }

        // A fresh event without runtime listeners; a prefab's listeners stand for the persistent
        // (inspector) calls, so they are kept, retargeted to the copies when they point inside the hierarchy.
        static object CopyEvent(object ev, Dictionary<Object, Object> map, bool fromPrefab)
        {
            object fresh = Activator.CreateInstance(ev.GetType(), true);
            FieldInfo list = null;
            for (Type t = ev.GetType(); t != null && list == null; t = t.BaseType)
            {
                list = t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(f => f.FieldType == typeof(List<Delegate>));
            }
            if (fromPrefab && list != null && list.GetValue(ev) is List<Delegate> calls)
            {
                list.SetValue(fresh, calls.Select(d => d.Target is Object o && map.TryGetValue(o, out Object m)
                    ? Delegate.CreateDelegate(d.GetType(), m, d.Method) : d).ToList());
            }
            return fresh;
        }
    }
}
