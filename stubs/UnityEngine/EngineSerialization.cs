// Stand-in for the Unity engine (UnityEngine): Unity's serializer rules (which fields it keeps, and that it leaves none of them null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class EngineSerialization
    {
        private const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, FieldInfo[]> copiedFields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngineType(Type type)
        {
            string ns = type.Namespace;
            return ns != null && (ns == "UnityEngine" || ns.StartsWith("UnityEngine.") || ns == "TMPro" || ns.StartsWith("TMPro."));
        }

        private static bool IsSystemType(Type type)
        {
            string ns = type.Namespace ?? "";
            return ns == "System" || ns.StartsWith("System.");
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        // Types Unity's serializer can hold in a field.
        internal static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive)
            {
                return type != typeof(IntPtr) && type != typeof(UIntPtr);
            }
            if (type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializableElement(type.GetElementType());
            }
            if (IsList(type))
            {
                return IsSerializableElement(type.GetGenericArguments()[0]);
            }
            // [SerializeReference] is not looked at here, so interface and abstract fields are
            // never serialized, unlike Unity, which serializes such a field by reference when it
            // carries that attribute.
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || type.IsPointer || type.IsGenericParameter || IsSystemType(type))
            {
                return false;
            }
            return IsEngineType(type) || (type.Attributes & TypeAttributes.Serializable) != 0;
        }

        private static bool IsSerializableElement(Type type)
        {
            return !type.IsArray && !IsList(type) && IsSerializableType(type);
        }

        // Public or [SerializeField], not static, readonly, const or [NonSerialized], of a type the serializer holds.
        internal static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
            {
                return false;
            }
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
            {
                return false;
            }
            return IsSerializableType(field.FieldType);
        }

        // The serialized fields of a type, base classes included.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (!serializedFields.TryGetValue(type, out FieldInfo[] fields))
            {
                List<FieldInfo> found = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(DeclaredFields))
                    {
                        if (IsSerializedField(field))
                        {
                            found.Add(field);
                        }
                    }
                }
                fields = found.ToArray();
                serializedFields[type] = fields;
            }
            return fields;
        }

        // What a copy keeps: every field declared by an engine class (not the object model's own bookkeeping), the serialized fields of game classes.
        internal static FieldInfo[] CopiedFields(Type type)
        {
            if (!copiedFields.TryGetValue(type, out FieldInfo[] fields))
            {
                List<FieldInfo> found = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                {
                    if (t == typeof(Component) || t == typeof(Transform) || t == typeof(MonoBehaviour))
                    {
                        continue;
                    }
                    bool engine = IsEngineType(t);
                    foreach (FieldInfo field in t.GetFields(DeclaredFields))
                    {
                        if (engine ? !field.IsLiteral : IsSerializedField(field))
                        {
                            found.Add(field);
                        }
                    }
                }
                fields = found.ToArray();
                copiedFields[type] = fields;
            }
            return fields;
        }

        internal static object CreateBlank(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        // Unity's serializer never leaves a serialized string, array, list or [Serializable] object null.
        internal static void FillNulls(object target, int depth = 0)
        {
            // Filling stops seven levels of nesting below the target in this stub, while Unity's
            // serializer goes down ten levels before its depth limit stops it.
            if (target == null || depth > 7)
            {
                return;
            }
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                Type type = field.FieldType;
                object value = field.GetValue(target);
                if (value == null)
                {
                    value = BlankValue(type);
                    if (value == null)
                    {
                        continue;
                    }
                    field.SetValue(target, value);
                }
                if (value is IList list)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        object item = list[i];
                        if (NeedsFilling(item))
                        {
                            FillNulls(item, depth + 1);
                            list[i] = item;
                        }
                    }
                }
                else if (NeedsFilling(value))
                {
                    FillNulls(value, depth + 1);
                    if (type.IsValueType)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static bool NeedsFilling(object value)
        {
            if (value == null)
            {
                return false;
            }
            Type type = value.GetType();
            return !(type == typeof(string) || type.IsPrimitive || type.IsEnum || value is Object || IsEngineType(type));
        }

        private static object BlankValue(Type type)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return null;
            }
            return CreateBlank(type);
        }
    }
}
