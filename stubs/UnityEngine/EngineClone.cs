// Stand-in for the Unity engine (UnityEngine): Instantiate's copying of objects and hierarchies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class EngineClone
    {
        // Originals to their copies: objects of the cloned hierarchy and the plain objects copied with them.
        private readonly Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

        internal static Component NewComponent(Type type)
        {
            return (Component)EngineSerialization.CreateBlank(type);
        }

        internal static Object Instantiate(Object original, Transform parent, bool withParent, Tuple<Vector3, Quaternion> placement)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            EngineClone clone = new EngineClone();
            GameObject source = original is Component component ? component.gameObject : original as GameObject;
            if (source == null)
            {
                Object copy = (Object)EngineSerialization.CreateBlank(original.GetType());
                clone.map[original] = copy;
                clone.CopyFields(original, copy, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            List<GameObject[]> pairs = new List<GameObject[]>();
            GameObject root = clone.Shell(source, null, pairs);
            root.name = source.name + "(Clone)";
            Transform rootTransform = root.transformValue;
            if (withParent && parent != null)
            {
                rootTransform.Attach(parent);
            }
            else
            {
                rootTransform.localPosition = source.transformValue.position;
                rootTransform.localRotation = source.transformValue.rotation;
                rootTransform.localScale = source.transformValue.lossyScale;
            }
            if (placement != null)
            {
                rootTransform.position = placement.Item1;
                rootTransform.rotation = placement.Item2;
            }
            clone.CopyComponents(pairs);
            if (!EngineLoop.Building && root.activeInHierarchy && !root.IsAsset)
            {
                EngineLoop.Activate(root);
            }
            return (Object)clone.map[original];
        }

        private GameObject Shell(GameObject source, Transform parent, List<GameObject[]> pairs)
        {
            GameObject copy = new GameObject(source.name, source.transformValue is RectTransform);
            copy.activeSelfValue = source.activeSelfValue;
            copy.tag = source.tag;
            copy.transformValue.CopyPlacement(source.transformValue);
            copy.transformValue.Attach(parent);
            map[source] = copy;
            map[source.transformValue] = copy.transformValue;
            pairs.Add(new[] { source, copy });
            foreach (Transform child in source.transformValue.children.ToArray())
            {
                Shell(child.go, copy.transformValue, pairs);
            }
            return copy;
        }

        private void CopyComponents(List<GameObject[]> pairs)
        {
            foreach (GameObject[] pair in pairs)
            {
                foreach (Component c in pair[0].components)
                {
                    if (!(c is Transform) && !c.destroyed)
                    {
                        Component copy = NewComponent(c.GetType());
                        copy.go = pair[1];
                        pair[1].components.Add(copy);
                        map[c] = copy;
                    }
                }
            }
            foreach (GameObject[] pair in pairs)
            {
                foreach (Component c in pair[0].components)
                {
                    if (map.TryGetValue(c, out object copy))
                    {
                        CopyFields(c, copy, 0);
                    }
                }
            }
            foreach (GameObject[] pair in pairs)
            {
                foreach (Component c in pair[1].components)
                {
                    if (c is MonoBehaviour behaviour)
                    {
                        EngineSerialization.FillNulls(behaviour);
                    }
                }
            }
        }

        private void CopyFields(object source, object target, int depth)
        {
            foreach (FieldInfo field in EngineSerialization.CopiedFields(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), depth));
            }
        }

        // Objects of the cloned hierarchy become their copies; lists, arrays and [Serializable] objects are copied deeply.
        private object CopyValue(object value, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out object mapped) ? mapped : obj;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            // Unity does not serialize plain delegates, so its clone gets none of them; this stub
            // copies them and points listeners on cloned objects at the copies.
            if (value is Delegate del)
            {
                return Remap(del);
            }
            if (depth > 12)
            {
                return value;
            }
            if (type.IsValueType)
            {
                if (!EngineSerialization.IsEngineType(type))
                {
                    CopyFields(value, value, depth + 1);
                }
                return value;
            }
            // An object met twice maps to one copy, so shared references stay shared; Unity
            // serializes plain classes by value, so its clone would hold separate copies.
            if (map.TryGetValue(value, out object done))
            {
                return done;
            }
            if (value is Array array)
            {
                // Multidimensional arrays are shared with the original here; Unity does not
                // serialize them, so its clone would not receive them.
                if (array.Rank != 1)
                {
                    return value;
                }
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, depth + 1));
                }
                return copy;
            }
            // Dictionaries with a parameterless constructor are copied entry by entry here; Unity
            // does not serialize dictionaries, so its clone would not carry their entries over.
            if (value is IDictionary dictionary && type.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (DictionaryEntry entry in dictionary)
                {
                    copy[CopyValue(entry.Key, depth + 1)] = CopyValue(entry.Value, depth + 1);
                }
                return copy;
            }
            if (EngineSerialization.IsEngineType(type) || EngineSerialization.IsSerializableType(type))
            {
                object copy = EngineSerialization.CreateBlank(type);
                map[value] = copy;
                CopyFields(value, copy, depth + 1);
                return copy;
            }
            return value;
        }

        // A listener on an object of the cloned hierarchy calls the copy instead.
        private Delegate Remap(Delegate del)
        {
            Delegate result = null;
            foreach (Delegate part in del.GetInvocationList())
            {
                Delegate mapped = part;
                if (part.Target is Object target && map.TryGetValue(target, out object copy))
                {
                    mapped = Delegate.CreateDelegate(part.GetType(), copy, part.Method);
                }
                result = Delegate.Combine(result, mapped);
            }
            return result;
        }
    }
}
