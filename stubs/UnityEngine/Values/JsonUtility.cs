// Plain stand-in for UnityEngine.JsonUtility, handed on to System.Text.Json (fields only, as Unity's; enums as numbers).
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Options = MakeOptions(false);
        static readonly JsonSerializerOptions Pretty = MakeOptions(true);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json))
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            return JsonSerializer.Deserialize(json, type, Options);
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? Pretty : Options);

        static JsonSerializerOptions MakeOptions(bool indented)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(SerializedFieldsOnly);
            return new JsonSerializerOptions { IncludeFields = true, WriteIndented = indented, TypeInfoResolver = resolver };
        }

        static bool NotSerialized(FieldInfo field) => field.GetCustomAttribute<NonSerializedAttribute>() != null;

        /// <summary>Keeps what Unity serializes: public fields and [SerializeField] private ones, not properties nor [NonSerialized].</summary>
        static void SerializedFieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
                return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                object member = info.Properties[i].AttributeProvider;
                if (member is PropertyInfo || (member is FieldInfo f && NotSerialized(f)))
                    info.Properties.RemoveAt(i);
            }
            for (Type t = info.Type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetCustomAttribute<SerializeField>() == null || NotSerialized(field))
                        continue;
                    bool taken = false;
                    foreach (JsonPropertyInfo p in info.Properties)
                        taken |= p.Name == field.Name;
                    if (taken)
                        continue;
                    JsonPropertyInfo prop = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                    prop.Get = field.GetValue;
                    prop.Set = field.SetValue;
                    info.Properties.Add(prop);
                }
            }
        }
    }
}
