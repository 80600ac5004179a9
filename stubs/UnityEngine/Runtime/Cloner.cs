// Plain stand-in for Unity's engine: the serialized copy behind Object.Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies what Unity serializes: public and [SerializeField] fields (all state fields of the
    /// engine's own types), deeply through lists, arrays and [Serializable] classes; references
    /// into the copied hierarchy point at the copies, other objects are kept.
    /// </summary>
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        internal static Transform TransformOf(Object o) => o is GameObject g ? g.transform : ((Component)o).transform;

        internal static T Clone<T>(T original, Transform parent, bool setWorld, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var source = TransformOf(original);
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                var root = CopyTree(source.gameObject, map);
                root.name = source.gameObject.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Key is Component c)
                        CopyFields(c, pair.Value, map);
                var t = root.transform;
                if (parent != null)
                {
                    t._parent = parent;
                    parent._children.Add(t);
                }
                if (setWorld)
                {
                    t.position = position;
                    t.rotation = rotation;
                }
                else if (parent == null)
                {
                    t.localPosition = source.position;
                    t.localRotation = source.rotation;
                }
                Engine.RefreshTree(root);
                return (T)map[original];
            }
            if (original is Material material)
                return (T)(Object)new Material(material);
            var copy = (T)Create(original.GetType());
            CopyFields(original, copy, null);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject)
            {
                Engine.CallMessage(copy, "Awake");
                Engine.CallMessage(copy, "OnEnable");
            }
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var t = source.transform is RectTransform ? new RectTransform() : new Transform();
            var go = new GameObject(source.name, t);
            go.tag = source.tag;
            go.layer = source.layer;
            go._activeSelf = source._activeSelf;
            map[source] = go;
            map[source.transform] = t;
            for (int i = 1; i < source.components.Count; i++)
            {
                var c = source.components[i];
                if (c.destroyed)
                    continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b)
                    ((Behaviour)cc)._enabled = b._enabled;
                go.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform._children)
            {
                var childCopy = CopyTree(child.gameObject, map);
                childCopy.transform._parent = t;
                t._children.Add(childCopy.transform);
            }
            return go;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                if (type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component) ||
                    type == typeof(ScriptableObject) || type == typeof(Object))
                    break;
                foreach (var f in SerializedFields(type))
                    f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
            }
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields))
                return fields;
            bool engineType = type.Assembly == engineAssembly;
            var list = new List<FieldInfo>();
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral)
                    continue;
                if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                    continue;
                if (IsSerializable(f.FieldType))
                    list.Add(f);
            }
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t))
                return false;
            // Any struct passes here. Unity serializes a custom struct only when it is marked
            // [Serializable], so such a field is copied by this stub but not by Unity's
            // Instantiate.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t))
                return true;
            // Only one level is checked, so jagged arrays and lists of lists are copied here,
            // though Unity serializes neither.
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsClass && !t.IsAbstract && t.Assembly != typeof(object).Assembly &&
                   t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
                case string:
                    return value;
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    return copy;
                }
                case IList list when value.GetType().IsGenericType:
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                        copy.Add(CopyValue(item, map, depth));
                    return copy;
                }
            }
            var type = value.GetType();
            if (type.IsValueType)
                return value;
            if (depth >= 10 || typeof(Delegate).IsAssignableFrom(type))
                return null;
            var instance = Create(type);
            CopyFields(value, instance, map, depth + 1);
            return instance;
        }

        static object Create(Type type) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
    }
}
