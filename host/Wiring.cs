using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Host
{
    /// <summary>
    /// What the editor's inspector did for the scenes: creates the objects, and fills every
    /// serialized reference that is still unset with the plainest object that holds the declared
    /// component (a scene object of that type if there is one, else a child named after the field).
    /// Prefabs are inactive templates (StandIn.Player.MakePrefab). Missing art is blank.
    /// </summary>
    public static class Wiring
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly Project = typeof(PELVOTIX.GameManager).Assembly;
        static readonly HashSet<Component> filled = new HashSet<Component>();
        /// <summary>Serialized references that the scene leaves empty on purpose (component, field name).</summary>
        public static readonly HashSet<(Component, string)> LeftEmpty = new HashSet<(Component, string)>();
        public static Transform Canvas { get; private set; }

        /// <summary>The screen-sized root canvas (screen space = world space) and the EventSystem.</summary>
        public static Transform NewCanvas()
        {
            var go = new GameObject("Canvas");
            var rt = go.AddComponent<RectTransform>();
            rt.sizeDelta = new Vector2(1920, 1080);
            rt.position = new Vector3(960, 540, 0);
            go.AddComponent<Canvas>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            filled.Clear();
            return Canvas = rt;
        }

        /// <summary>A UI object that fills its parent (the canvas by default), holding the given components.</summary>
        public static GameObject Add(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name);
            var rt = go.AddComponent<RectTransform>();
            rt.SetParent(parent ?? Canvas, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null) where T : Component => Add(name, parent, typeof(T)).GetComponent<T>();

        /// <summary>A prefab: a template that is never started itself; its clones are live.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            var go = Add(name, Canvas, components);
            go.transform.SetParent(null, false);
            StandIn.Player.MakePrefab(go);
            return go;
        }

        /// <summary>Fills the unset serialized references of every project component in the scene and its prefabs.</summary>
        public static void FillAll()
        {
            foreach (var go in StandIn.Player.Objects.ToList())
                foreach (var c in go.GetComponents<Component>())
                    if (c != null && c.GetType().Assembly == Project) Fill(c, 0);
        }

        public static void Fill(Component c, int depth)
        {
            if (!filled.Add(c)) return;
            for (var t = c.GetType(); t != null && t.Assembly == Project; t = t.BaseType)
            {
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || LeftEmpty.Contains((c, f.Name))) continue;
                    var value = f.GetValue(c);
                    if (value is UnityEngine.Object o ? o != null : value != null) continue;
                    var made = Make(f.FieldType, f.Name, c, depth);
                    if (made != null) f.SetValue(c, made);
                }
            }
        }

        static object Make(Type type, string name, Component owner, int depth)
        {
            bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            if (type == typeof(string)) return "";
            if (type == typeof(GameObject))
            {
                var go = Add(name, owner.transform);
                if (prefab) { go.transform.SetParent(null, false); StandIn.Player.MakePrefab(go); }
                return go;
            }
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                if (type.Assembly == Project && !prefab)
                {
                    var existing = StandIn.Player.Objects.Where(g => !StandIn.Player.IsPrefab(g)).Select(g => g.GetComponent(type)).FirstOrDefault(x => x != null);
                    if (existing != null) return existing;
                }
                if (depth > 3) return null;
                var go = Add(name, owner.transform);
                var component = type == typeof(RectTransform) ? go.transform : type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
                if (type.Assembly == Project) Fill(component, depth + 1);
                if (prefab) { go.transform.SetParent(null, false); StandIn.Player.MakePrefab(go); }
                return component;
            }
            if (type == typeof(Sprite)) return Sprite.Create(Blank(), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            if (type == typeof(Texture2D) || type == typeof(Texture)) return Blank();
            if (type == typeof(AnimationCurve)) return AnimationCurve.EaseInOut(0, 0, 1, 1);
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return ScriptableObject.CreateInstance(type);
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (typeof(UnityEventBase).IsAssignableFrom(type) && !type.IsAbstract) return Activator.CreateInstance(type);
            if (type.IsClass && type.IsSerializable && type.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(type)) return Activator.CreateInstance(type);
            return null;
        }

        /// <summary>A blank placeholder for missing art.</summary>
        public static Texture2D Blank(int width = 4, int height = 4)
        {
            var tex = new Texture2D(width, height);
            var pixels = Enumerable.Repeat(new Color32(255, 255, 255, 255), width * height).ToArray();
            tex.SetPixels32(pixels);
            tex.Apply();
            return tex;
        }
    }
}
