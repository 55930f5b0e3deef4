// Stand-in for UnityEngine (Unity engine): Instantiate's copy and the serializer's part in it, and
// blank placeholders for the game's missing art (null serialized references).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloning
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 7;

        sealed class ByReference : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        /// <summary>
        /// Copies the object, its children and components; serialized field values are copied (references
        /// into the copied hierarchy point at the copies), then null references get placeholders, then
        /// the copies are woken (Awake/OnEnable) unless a scene is building.
        /// </summary>
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (source == null)
            {
                Object copy = original.ShallowCopy();
                copy.destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            List<MonoBehaviour> outer = EngineLoop.deferred;
            if (outer == null) EngineLoop.deferred = new List<MonoBehaviour>();
            bool wasInert = EngineLoop.creatingInert;
            EngineLoop.creatingInert = false;
            var map = new Dictionary<object, object>(new ByReference());
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root;
            try
            {
                root = CopyTree(source, map, pairs);
            }
            finally
            {
                EngineLoop.creatingInert = wasInert;
            }
            root.objectName = source.objectName + "(Clone)";
            Transform rt = root.transform;
            if (parent != null) rt.SetParent(parent, worldPositionStays && !setPose);
            if (setPose)
            {
                rt.position = position;
                rt.rotation = rotation;
            }
            else if (parent != null && worldPositionStays)
            {
                rt.position = source.transform.position;
                rt.rotation = source.transform.rotation;
            }
            foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map);
            foreach (var pair in pairs) FillPlaceholders(pair.Value);

            if (outer == null)
            {
                List<MonoBehaviour> woken = EngineLoop.deferred;
                EngineLoop.deferred = null;
                Wake(woken);
            }
            return (Object)map[original];
        }

        internal static void Wake(List<MonoBehaviour> list)
        {
            foreach (MonoBehaviour mb in list) mb.pendingAwake = false;
            foreach (MonoBehaviour mb in list) mb.Refresh();
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.objectName, false);
            go.placeholder = src.placeholder;
            go.SetActiveQuiet(src.activeSelf);
            go.layer = src.layer;
            map[src] = go;
            var st = (RectTransform)src.transform;
            var dt = (RectTransform)go.transform;
            map[st] = dt;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            dt.sizeDelta = st.sizeDelta;
            dt.pivot = st.pivot;
            dt.anchorMin = st.anchorMin;
            dt.anchorMax = st.anchorMax;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component d = go.AddComponent(c.GetType());
                map[c] = d;
                pairs.Add(new KeyValuePair<Component, Component>(c, d));
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject copy = CopyTree(child.gameObject, map, pairs);
                copy.transform.parentTransform = dt;
                copy.sceneData = null;
                dt.children.Add(copy.transform);
            }
            return go;
        }

        static bool IsEngineType(Type t)
        {
            string ns = t.Namespace ?? "";
            return ns.StartsWith("UnityEngine", StringComparison.Ordinal) || ns.StartsWith("TMPro", StringComparison.Ordinal);
        }

        /// <summary>Unity serializes public fields and [SerializeField] ones, unless static, readonly or [NonSerialized].</summary>
        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return CanSerialize(f.FieldType, 0);
        }

        static bool CanSerialize(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && depth == 0 && CanSerialize(t.GetElementType(), 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return depth == 0 && CanSerialize(t.GetGenericArguments()[0], 1);
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsValueType && IsEngineType(t)) return true;
            return t.IsSerializable && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && t != typeof(string) && !t.IsArray && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t)
                && !t.IsAbstract && t.IsSerializable && !typeof(IEnumerable).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
        }

        /// <summary>Engine components copy all their state; game scripts copy their serialized fields (the rest keeps its initial value).</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour) || t == typeof(Behaviour)) continue;
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsStatic || f.IsInitOnly || (!engine && !IsSerialized(f))) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map, 0));
                }
            }
            var sb = src as Behaviour;
            if (sb != null) ((Behaviour)dst).enabled = sb.enabled;
        }

        static object Remap(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            var obj = value as Object;
            if (obj != null)
            {
                if (IsSharedBlank(obj)) return null;
                object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Type t = value.GetType();
            if (t.IsArray)
            {
                var src = (Array)value;
                Array arr = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(Remap(src.GetValue(i), map, depth + 1), i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(Remap(item, map, depth + 1));
                return list;
            }
            if (depth < MaxDepth && (IsSerializableClass(t) || (t.IsValueType && !t.IsPrimitive && !t.IsEnum && !IsEngineType(t) && t.IsSerializable)))
            {
                object copy = t.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(t);
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(Fields))
                        if (!f.IsStatic) f.SetValue(copy, Remap(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }

        /// <summary>
        /// Missing art: each serialized field of a game script that the scene or prefab left null gets what
        /// Unity's serializer would give: a blank placeholder for a UnityEngine.Object type, an empty array
        /// or list, "" for a string, a new object for a [Serializable] class (filled the same way); a missing
        /// AnimationCurve becomes Linear(0, 0, 1, 1), the default the game's own fields use.
        /// </summary>
        internal static void FillPlaceholders(object target, int depth = 0, bool shared = false, GameObject owner = null)
        {
            if (depth > MaxDepth) return;
            if (owner == null && target is Component) owner = ((Component)target).gameObject;
            for (Type t = target.GetType(); t != null && t != typeof(object) && !IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!IsSerialized(f)) continue;
                    Type ft = f.FieldType;
                    object value = f.GetValue(target);
                    if (typeof(Object).IsAssignableFrom(ft))
                    {
                        if (ReferenceEquals(value, null)) f.SetValue(target, shared ? SharedBlank(ft) : Placeholder(ft, f.Name, owner));
                    }
                    else if (value != null)
                    {
                        if (IsSerializableClass(ft)) FillPlaceholders(value, depth + 1, shared, owner);
                    }
                    else if (ft == typeof(AnimationCurve)) f.SetValue(target, AnimationCurve.Linear(0f, 0f, 1f, 1f));
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (IsSerializableClass(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        object made = Activator.CreateInstance(ft);
                        FillPlaceholders(made, depth + 1, shared, owner);
                        f.SetValue(target, made);
                    }
                }
            }
        }

        /// <summary>
        /// A blank, inert asset of the type: a GameObject, or a new GameObject carrying a blank component of
        /// that type (asked for another component, it gains a blank one), or a blank asset object. Null
        /// when the type is abstract. A blank component's own references hold the shared blanks, so
        /// the game's calls through it find blank parts rather than nulls. The owner is the object
        /// whose field it fills.
        /// </summary>
        internal static Object Placeholder(Type type, string name, GameObject owner = null)
        {
            Object made = Blank(type, name);
            var component = made as Component;
            if (component != null) FillPlaceholders(component, 0, true);
            GameObject go = component != null ? component.gameObject : made as GameObject;
            if (go != null) go.transform.root.gameObject.owner = owner;
            return made;
        }

        static readonly Dictionary<Type, Object> sharedBlanks = new Dictionary<Type, Object>();
        static readonly HashSet<object> sharedSet = new HashSet<object>(new ByReference());

        /// <summary>The one blank of the type that every reference inside a blank holds (made once per type).</summary>
        static Object SharedBlank(Type type)
        {
            Object blank;
            if (sharedBlanks.TryGetValue(type, out blank)) return blank;
            blank = Blank(type, "Blank " + type.Name);
            sharedBlanks[type] = blank;
            if (ReferenceEquals(blank, null)) return null;
            sharedSet.Add(blank);
            var component = blank as Component;
            if (component != null)
            {
                sharedSet.Add(component.gameObject);
                FillPlaceholders(component, 0, true);
            }
            return blank;
        }

        /// <summary>A shared blank is not copied into an instance; the copy gets a placeholder of its own.</summary>
        static bool IsSharedBlank(Object obj) { return sharedSet.Contains(obj); }

        internal static void ClearSharedBlanks()
        {
            sharedBlanks.Clear();
            sharedSet.Clear();
        }

        static Object Blank(Type type, string name)
        {
            if (type.IsAbstract) return null;
            if (type == typeof(Object)) type = typeof(GameObject);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                bool was = EngineLoop.creatingInert;
                EngineLoop.creatingInert = true;
                try
                {
                    var go = new GameObject(name, true) { placeholder = true };
                    // Blank art sits in a blank parent, as a prefab's parts sit in its hierarchy.
                    var holder = new GameObject(name + " parent", true) { placeholder = true };
                    go.transform.parentTransform = holder.transform;
                    holder.transform.children.Add(go.transform);
                    if (type == typeof(GameObject)) return go;
                    return go.AddComponent(type);
                }
                finally { EngineLoop.creatingInert = was; }
            }
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }
}
