// Stand-in for the Unity engine (UnityEngine): JsonUtility, Unity's field rules on top of Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        });

        public static T FromJson<T>(string json)
        {
            T result;
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                // No check rejects types derived from UnityEngine.Object here, unlike Unity, whose
                // FromJson throws for such types.
                result = serializer.Deserialize<T>(reader);
            }
            EngineSerialization.FillNulls(result);
            return result;
        }

        /// <summary>
        /// Only the two-argument form exists in this stub; Unity also has ToJson(object), which
        /// writes the JSON without indentation.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            StringWriter text = new StringWriter();
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                serializer.Serialize(writer, obj);
            }
            return text.ToString();
        }

        // Public fields and [SerializeField] private ones, of types Unity serializes; no properties.
        private sealed class UnityFieldResolver : DefaultContractResolver
        {
            private static readonly ObjectReferenceConverter objectReference = new ObjectReferenceConverter();

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return new List<MemberInfo>(EngineSerialization.SerializedFields(objectType));
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                Type type = ((FieldInfo)member).FieldType;
                if (typeof(Object).IsAssignableFrom(type))
                {
                    property.Converter = objectReference;
                }
                else if ((type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType())) || (type.IsGenericType && typeof(Object).IsAssignableFrom(type.GetGenericArguments()[0])))
                {
                    property.ItemConverter = objectReference;
                }
                return property;
            }
        }

        // Unity writes a reference to an engine object as its instance id and cannot read one back.
        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object obj && obj ? obj.instanceId : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                reader.Skip();
                return null;
            }
        }
    }
}
