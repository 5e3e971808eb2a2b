// Stand-in for Unity's JsonUtility with its rules: fields only (public or [SerializeField], not [NonSerialized]),
// [Serializable] nested types, arrays and List<T>, enums as numbers, no dictionaries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            using JsonDocument doc = JsonDocument.Parse(json);
            // Invalid JSON makes JsonDocument.Parse throw a JsonException in this stub, where
            // Unity throws an ArgumentException. A UnityEngine.Object type (such as a
            // MonoBehaviour) gives an empty, unattached instance with no fields read. Unity throws
            // instead and asks for FromJsonOverwrite.
            return Read(doc.RootElement, type, New(type), 0);
        }

        static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Supported(f.FieldType));
        }

        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool Supported(Type t)
        {
            Type e = ElementType(t);
            if (e != null)
            {
                return ElementType(e) == null && Supported(e);
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
                (t.IsSerializable || t.IsValueType && t.Assembly == typeof(Object).Assembly) && !typeof(Delegate).IsAssignableFrom(t) &&
                t.Assembly != typeof(object).Assembly && !t.FullName.StartsWith("System.");
        }

        static void Populate(JsonElement e, object target, int depth)
        {
            if (e.ValueKind != JsonValueKind.Object)
            {
                return;
            }
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (e.TryGetProperty(f.Name, out JsonElement v))
                {
                    f.SetValue(target, Read(v, f.FieldType, f.GetValue(target), depth + 1));
                }
            }
        }

        static object Read(JsonElement v, Type t, object current, int depth)
        {
            try
            {
                if (t == typeof(string))
                {
                    return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Number ? v.GetRawText() : current;
                }
                if (t == typeof(bool))
                {
                    return v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False ? v.GetBoolean() : current;
                }
                if (t.IsEnum)
                {
                    return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, v.GetInt64()) : current;
                }
                if (t.IsPrimitive)
                {
                    if (v.ValueKind != JsonValueKind.Number)
                    {
                        return current;
                    }
                    return t == typeof(float) || t == typeof(double) ? Convert.ChangeType(v.GetDouble(), t)
                        : Convert.ChangeType(v.TryGetInt64(out long l) ? l : (long)v.GetDouble(), t);
                }
                if (typeof(Object).IsAssignableFrom(t) || depth > 10)
                {
                    return current;
                }
                Type et = ElementType(t);
                if (et != null)
                {
                    if (v.ValueKind != JsonValueKind.Array)
                    {
                        return current;
                    }
                    var items = v.EnumerateArray().Select(x => Read(x, et, et.IsValueType ? Activator.CreateInstance(et) : et == typeof(string) || typeof(Object).IsAssignableFrom(et) ? null : New(et), depth + 1)).ToList();
                    if (t.IsArray)
                    {
                        Array a = Array.CreateInstance(et, items.Count);
                        for (int i = 0; i < items.Count; i++)
                        {
                            a.SetValue(items[i], i);
                        }
                        return a;
                    }
                    var list = (IList)Activator.CreateInstance(t);
                    items.ForEach(x => list.Add(x));
                    return list;
                }
                if (v.ValueKind != JsonValueKind.Object)
                {
                    return current;
                }
                object target = current ?? New(t);
                Populate(v, target, depth);
                return target;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidOperationException)
            {
                return current;
            }
        }
    }
}
