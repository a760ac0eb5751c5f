// Stand-in for the Unity engine, written from the game's calls: the base of every engine object,
// with the engine's null rule (a destroyed object equals null), Instantiate, Destroy and the finders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int id = ++lastId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public int GetInstanceID() { return id; }
        public override string ToString() { return (name ?? "") + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) { return Copy(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Copy(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Copy(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Copy(original, null, false, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Copy(original, parent, false, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Copy(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Copy(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Copy(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Copy(original, null, false, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Copy(original, parent, false, position, rotation); }

        static Object Copy(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if (source == null && original is Component comp) source = comp.gameObject;
            if (source == null)
            {
                // Unlike Unity, which gives the copy its own copies of the original's serialized
                // data, this stub makes a shallow clone, so lists, arrays and other reference
                // fields stay shared between the original and the copy.
                Object plain = (Object)original.MemberwiseClone();
                plain.id = ++lastId;
                plain.name = original.name + "(Clone)";
                return plain;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = CloneTree(source, map, pairs);
            foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map);
            copy.name = source.name + "(Clone)";

            Transform src = source.transform, t = copy.transform;
            Vector3 worldPos = src.position; Quaternion worldRot = src.rotation;
            if (parent != null)
            {
                t.parentT = parent;
                parent.children.Add(t);
            }
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (worldStays) { t.position = worldPos; t.rotation = worldRot; }

            Register(copy);
            GameObject.RefreshTree(copy);
            return map[original] as Object;
        }

        static void Register(GameObject go)
        {
            Player.objects.Add(go);
            foreach (Component c in go.components)
                if (c is MonoBehaviour mb) Player.behaviours.Add(mb);
            foreach (Transform child in go.transform.children) Register(child.gameObject);
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name, false);
            go.activeSelf = src.activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            foreach (Component c in src.components)
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                if (copy is Transform t)
                {
                    go.transform = t;
                    t.CopyLocal((Transform)c);
                }
                else
                {
                    if (copy is Behaviour b) b.enabledFlag = ((Behaviour)c).enabledFlag;
                    pairs.Add(new KeyValuePair<Component, Component>(c, copy));
                }
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CloneTree(child.gameObject, map, pairs);
                cc.transform.parentT = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        // Engine types keep all their fields; game types keep what the engine would serialize: public or
        // [SerializeField] fields, not [NonSerialized] or readonly. References (and listeners) into the copied
        // tree are pointed at the copies; lists, arrays and [Serializable] classes are copied, not shared.
        static readonly object Skip = new object();

        static readonly Dictionary<Type, FieldInfo[]> copiedFields = new Dictionary<Type, FieldInfo[]>();

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            Type type = src.GetType();
            if (!copiedFields.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (t.Assembly == typeof(Object).Assembly || Serialized(f)) list.Add(f);
                copiedFields[type] = fields = list.ToArray();
            }
            foreach (FieldInfo f in fields)
            {
                object v = CloneValue(f.GetValue(src), map, f.DeclaringType.Assembly == typeof(Object).Assembly);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (f.IsPublic) return true;
            foreach (object a in f.GetCustomAttributes(false))
                if (a is SerializeField) return true;
            return false;
        }

        static object CloneValue(object v, Dictionary<object, object> map, bool engine)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type vt = v.GetType();
            if (vt.IsValueType || v is string) return v;
            if (v is Delegate d)   // a listener on the copied tree calls the copy, as a prefab's persistent listener does
                return !engine ? Skip : d.Target != null && map.TryGetValue(d.Target, out object to) ? Delegate.CreateDelegate(d.GetType(), to, d.Method) : v;
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array arr)
            {
                Array na = Array.CreateInstance(vt.GetElementType(), arr.Length);
                map[v] = na;
                for (int i = 0; i < arr.Length; i++)
                {
                    object e = CloneValue(arr.GetValue(i), map, engine);
                    if (e == Skip) return engine ? v : Skip;
                    na.SetValue(e, i);
                }
                return na;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(vt);
                map[v] = nl;
                foreach (object item in (IList)v)
                {
                    object e = CloneValue(item, map, engine);
                    if (e == Skip) return engine ? v : Skip;
                    nl.Add(e);
                }
                return nl;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable) || vt.Assembly == typeof(Object).Assembly)
            {
                object copy = RuntimeHelpers.GetUninitializedObject(vt);
                map[v] = copy;
                for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
                {
                    bool eng = t.Assembly == typeof(Object).Assembly;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object fv = CloneValue(f.GetValue(v), map, true);
                        if (fv != Skip) f.SetValue(copy, fv);
                    }
                }
                return copy;
            }
            return engine ? v : Skip;
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Player.pendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.timeD + t));
        }
        public static void DestroyImmediate(Object obj) { DestroyNow(obj); }

        /// <summary>
        /// A plain Object such as a ScriptableObject is only flagged as destroyed here and gets no
        /// OnDisable or OnDestroy, unlike Unity, which sends both to a ScriptableObject it
        /// destroys.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go)
            {
                if (go.isAsset) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
                var all = new List<GameObject>();
                Collect(go, all);
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.lifeOn) { mb.lifeOn = false; mb.Message("OnDisable"); }
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.lifeAwake) mb.Message("OnDestroy");
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                        if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    }
                }
                Transform p = go.transform.parentT;
                if (!ReferenceEquals(p, null)) p.children.Remove(go.transform);
                go.transform.parentT = null;
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                if (comp is MonoBehaviour mb)
                {
                    if (mb.lifeOn) { mb.lifeOn = false; mb.Message("OnDisable"); }
                    if (mb.lifeAwake) mb.Message("OnDestroy");
                    mb.StopAllCoroutines();
                }
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
            }
            else obj.destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform c in go.transform.children) Collect(c.gameObject, all);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.keepOnLoad = true;
        }

        // ---- Finders: components on active objects (or active GameObjects), never assets ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] found = FindObjectsOfType(typeof(T));
            T[] result = new T[found.Length];
            Array.Copy(found, result, found.Length);
            return result;
        }
        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }
        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (GameObject go in Player.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (Component c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            return result.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }
}
