// Stand-in for UnityEngine.JsonUtility (the Unity engine is not here): Unity's serializer field rules
// over Newtonsoft.Json. Only fields are written and read: public ones and non-public ones marked
// [SerializeField]; not properties, [NonSerialized], static, const or readonly fields. A field is kept
// when its type is a primitive, string, enum, a [Serializable] class/struct (Unity's own structs such
// as Vector3 count), or a one-dimensional T[] / List<T> of those; dictionaries, other collections,
// abstract types, interfaces and UnityEngine.Object references are skipped. Enums are written as
// their integer value. A null string, list or nested class is written as "", [] or a fresh object
// (the engine has no null for them), nesting stops at depth 10. FromJson creates the object with its
// constructor and sets only the fields present in the text; ISerializationCallbackReceiver's
// OnBeforeSerialize / OnAfterDeserialize are called around writing / reading each object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private const int MaxDepth = 10;
        private static readonly UnityFieldContractResolver s_resolver = new UnityFieldContractResolver();
        [ThreadStatic] private static int s_writeDepth;

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var text = new StringWriter(CultureInfo.InvariantCulture) { NewLine = "\n" };
            using (var writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                writer.IndentChar = ' ';
                s_writeDepth = 0;
                // A value that is not a class or struct, such as an array, a list or a number, is
                // written by Newtonsoft as is (an int array becomes "[1,2]"), while Unity gives
                // "{}" for it.
                CreateSerializer().Serialize(writer, obj);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) throw new ArgumentException("JSON parse error: The document is empty.");
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (!IsComposite(type) || type.IsAbstract || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");

            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.Culture = CultureInfo.InvariantCulture;
                    do
                    {
                        if (!reader.Read()) throw new ArgumentException("JSON parse error: The document is empty.");
                    } while (reader.TokenType == JsonToken.Comment);
                    if (reader.TokenType != JsonToken.StartObject)
                        throw new ArgumentException("JSON must represent an object type.");

                    object target = CreateInstance(type);
                    CreateSerializer().Populate(reader, target);
                    return target;
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        private static JsonSerializer CreateSerializer() => new JsonSerializer
        {
            ContractResolver = s_resolver,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Culture = CultureInfo.InvariantCulture,
        };

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        // A class or struct whose fields are written as a JSON object.
        private static bool IsComposite(Type t) =>
            !t.IsPrimitive && !t.IsEnum && !t.IsArray && !t.IsInterface && !t.IsPointer && !t.ContainsGenericParameters
            && t != typeof(string) && t != typeof(object) && t != typeof(decimal) && !IsList(t)
            && !typeof(Delegate).IsAssignableFrom(t)
            && (t.Namespace == null || !(t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal)));

        private static bool IsSerializableClassOrStruct(Type t)
        {
            if (!IsComposite(t) || t.IsAbstract || typeof(Object).IsAssignableFrom(t)) return false;
            if ((t.Attributes & TypeAttributes.Serializable) != 0) return true;
            return t.IsValueType && t.Namespace == "UnityEngine"; // the engine's own structs (Vector3, Color...)
        }

        private static bool IsSerializableFieldType(Type t)
        {
            if (t.IsEnum || t == typeof(string)) return true;
            if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElementType(t.GetElementType());
            if (IsList(t)) return IsSerializableElementType(t.GetGenericArguments()[0]);
            return IsSerializableClassOrStruct(t);
        }

        private static bool IsSerializableElementType(Type t) => !t.IsArray && !IsList(t) && IsSerializableFieldType(t);

        // The engine's own Object classes (MonoBehaviour, ScriptableObject...) hold no serialized user fields.
        private static bool IsEngineObjectClass(Type t) =>
            typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly && t.Namespace == "UnityEngine";

        private sealed class UnityFieldContractResolver : DefaultContractResolver
        {
            public UnityFieldContractResolver()
            {
                IgnoreSerializableInterface = true;
                IgnoreSerializableAttribute = true;
                IgnoreIsSpecifiedMembers = true;
                IgnoreShouldSerializeMembers = true;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                if (!IsComposite(objectType)) return base.CreateContract(objectType);

                JsonObjectContract contract = CreateObjectContract(objectType);
                contract.Converter = null;
                contract.OverrideCreator = null;
                contract.CreatorParameters.Clear();
                contract.ExtensionDataSetter = null;
                contract.ExtensionDataGetter = null;
                contract.DefaultCreatorNonPublic = false;
                contract.DefaultCreator = objectType.IsAbstract ? null : () => CreateInstance(objectType);
                contract.OnSerializingCallbacks.Add((o, c) =>
                {
                    s_writeDepth++;
                    if (o is ISerializationCallbackReceiver receiver) receiver.OnBeforeSerialize();
                });
                contract.OnSerializedCallbacks.Add((o, c) => s_writeDepth--);
                contract.OnDeserializedCallbacks.Add((o, c) =>
                {
                    if (o is ISerializationCallbackReceiver receiver) receiver.OnAfterDeserialize();
                });
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    if (IsEngineObjectClass(t)) break;
                    chain.Add(t);
                }
                chain.Reverse(); // base class fields first

                var properties = new List<JsonProperty>();
                var names = new HashSet<string>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (Type t in chain)
                {
                    foreach (FieldInfo field in t.GetFields(flags))
                    {
                        if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized) continue;
                        if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) continue;
                        if (!IsSerializableFieldType(field.FieldType)) continue;
                        if (!names.Add(field.Name)) continue;

                        JsonProperty property = base.CreateProperty(field, MemberSerialization.Fields);
                        property.PropertyName = field.Name;
                        property.UnderlyingName = field.Name;
                        property.Ignored = false;
                        property.Readable = true;
                        property.Writable = true;
                        property.Converter = null;
                        property.ValueProvider = new FieldValueProvider(field);
                        property.ObjectCreationHandling = ObjectCreationHandling.Replace;
                        property.NullValueHandling = NullValueHandling.Ignore;
                        property.DefaultValueHandling = DefaultValueHandling.Include;
                        properties.Add(property);
                    }
                }
                return properties;
            }
        }

        // Reads and writes one field; stands a fresh value for a null one when writing, as the engine does.
        private sealed class FieldValueProvider : IValueProvider
        {
            private readonly FieldInfo m_field;

            public FieldValueProvider(FieldInfo field) { m_field = field; }

            public void SetValue(object target, object value) => m_field.SetValue(target, value);

            public object GetValue(object target)
            {
                object value = m_field.GetValue(target);
                Type type = m_field.FieldType;
                bool nestedClass = !type.IsValueType && IsSerializableClassOrStruct(type);
                if (nestedClass && s_writeDepth >= MaxDepth) return null;
                if (value != null) return value;
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                if (IsList(type)) return Activator.CreateInstance(type);
                if (nestedClass) return CreateInstance(type);
                return null;
            }
        }
    }
}
