// Stand-in for Unity's UnityEngine.Object: names, plain null comparison, and Instantiate's deep clone of a prefab hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }

        public static GameObject Instantiate(GameObject original, Transform parent) => CloneHierarchy(original, parent);

        // Clones the GameObject tree, then copies each component's fields, pointing references inside the tree at the clones.
        static GameObject CloneHierarchy(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var clone = CloneObjects(original, map);
            foreach (var pair in map)
            {
                if (pair.Key is not Component source || source is Transform) continue;
                CopyFields(source, pair.Value, typeof(Component), map);
            }
            if (parent != null) clone.transform.SetParent(parent);
            return clone;
        }

        static GameObject CloneObjects(GameObject original, Dictionary<Object, Object> map)
        {
            // The clone keeps the original's name here, while Unity's Instantiate appends
            // "(Clone)" to it.
            var clone = new GameObject(original.name);
            clone.SetActive(original.activeSelf);
            map[original] = clone;
            RectTransform from = original.transform as RectTransform, to = (RectTransform)clone.transform;
            map[from] = to;
            to.sizeDelta = from.sizeDelta;
            to.localPosition = from.localPosition;
            to.anchoredPosition = from.anchoredPosition;
            to.localScale = from.localScale;
            to.localEulerAngles = from.localEulerAngles;
            foreach (var component in original.Components)
            {
                if (component is Transform) continue;
                var copy = (Component)Activator.CreateInstance(component.GetType(), nonPublic: true);
                clone.Attach(copy);
                map[component] = copy;
            }
            for (int i = 0; i < from.childCount; i++)
                CloneObjects(from.GetChild(i).gameObject, map).transform.SetParent(to);
            return clone;
        }

        // Like Unity's serializer: lists and [Serializable] game classes are copied, references into the
        // cloned tree point at the clones, anything else is kept.
        static object Remap(object value, Dictionary<Object, Object> map)
        {
            var type = value?.GetType();
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case IList list when type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(type);
                    foreach (var item in list) newList.Add(Remap(item, map));
                    return newList;
                case not null when type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly:
                    var copy = Activator.CreateInstance(type, nonPublic: true);
                    CopyFields(value, copy, null, map);
                    return copy;
                default: return value;
            }
        }

        static void CopyFields(object source, object target, Type stop, Dictionary<Object, Object> map)
        {
            // Every instance field is copied, including private ones without SerializeField, while
            // Unity's Instantiate copies only serialized fields and leaves the others at their
            // initial values.
            for (var type = source.GetType(); type != stop && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(target, Remap(field.GetValue(source), map));
        }
    }
}
