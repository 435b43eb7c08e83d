// Stand-in for UnityEngine (engine core): Object with Unity's null semantics, GameObject/Component/Behaviour/
// MonoBehaviour with the lifecycle run by reflection, prefabs and the hierarchy clone, Transform/RectTransform, Time,
// and the stand-in-only static Engine (Step, NewPrefab, Clone, FlushDestroys, LiveColliders, Live<T>, Errors).
// Start runs before a component's first FixedUpdate or Update (pending Starts run before each fixed step and before
// Update). During FixedUpdate Time.time is the fixed time, during Update the scaled frame time (equal at timeScale 1).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
#pragma warning disable CS0660, CS0661
namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed partial class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed partial class DisallowMultipleComponent : Attribute { }
    /// <summary>
    /// Only Sphere is defined, while Unity's enum also has Capsule, Cylinder, Cube, Plane and Quad.
    /// </summary>
    public enum PrimitiveType { Sphere }
    public partial class Object
    {
        internal bool destroyed;
        string _name = "";
        public string name { get => this is Component c ? c.go?.name : _name; set { if (this is Component c) c.go.name = value; else _name = value; } }
        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public static void Destroy(Object obj) { if (!(obj is null)) Engine.pending.Add(obj); }
        public static void DestroyImmediate(Object obj) => Engine.Kill(obj);
        /// <summary>
        /// Copy casts its argument to GameObject, so instantiating a component or a
        /// ScriptableObject throws InvalidCastException here, while Unity clones the component's
        /// GameObject and returns the copied component, or copies the asset.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Copy(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Copy(original, position, rotation);
    }
    public partial class ScriptableObject : Object { public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true); }
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool isPrefab;
        public bool activeSelf { get; internal set; } = true;
        public int layer;
        public Transform transform { get; }
        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)), false)
        { foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t); }
        internal GameObject(string name, bool rect, bool prefab) { this.name = name; isPrefab = prefab; transform = rect ? new RectTransform() : new Transform(); transform.go = this; comps.Add(transform); }
        public bool activeInHierarchy => activeSelf && (transform._parent is null || transform._parent.go.activeInHierarchy);
        public void SetActive(bool value) { if (activeSelf == value) return; activeSelf = value; Engine.Refresh(this); }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && comps.Any(type.IsInstanceOfType)) return null;
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this; comps.Add(c);
            if (!isPrefab) { Engine.live.Add(c); (c as Behaviour)?.Sync(); }
            return c;
        }
        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => Walk(includeInactive).SelectMany(g => g.comps.OfType<T>()).FirstOrDefault();
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var c in transform.children.ToArray()) foreach (var g in c.go.Walk(includeInactive)) yield return g;
        }
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type + "");
            // The mesh has no vertices or triangles, while Unity's sphere primitive comes with a
            // full sphere mesh and material.
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type + "" };
            g.AddComponent<MeshRenderer>(); g.AddComponent<SphereCollider>();
            return g;
        }
    }
    public partial class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
    }
    public partial class Behaviour : Component
    {
        internal bool awoken, onEnabled, started;
        /// <summary>
        /// The value is always true and cannot be set, so a component can never be disabled, while
        /// Unity's enabled is settable and false stops Update and calls OnDisable.
        /// </summary>
        public bool enabled => true;
        internal void Sync()
        {
            if (destroyed || go.isPrefab) return;
            if (!awoken && go.activeInHierarchy) { awoken = true; Engine.Call(this, "Awake"); if (destroyed) return; }
            bool want = awoken && go.activeInHierarchy;
            if (want != onEnabled) { onEnabled = want; Engine.Call(this, want ? "OnEnable" : "OnDisable"); }
        }
    }
    public partial class MonoBehaviour : Behaviour { }
    public partial class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition, localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;
        public Transform parent => _parent;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        /// <summary>
        /// Only the names of direct children are matched exactly, while Unity's Transform.Find also
        /// follows paths such as "a/b".
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
        public bool IsChildOf(Transform p) { for (var t = this; !(t is null); t = t._parent) if (ReferenceEquals(t, p)) return true; return false; }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p is null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ws.x / ps.x, ws.y / ps.y, ws.z / ps.z);
            }
            if (!(p is null) && p.go.isPrefab) foreach (var g in go.Walk(true)) g.isPrefab = true;
            Engine.Refresh(go);
        }
        public Vector3 position { get => _parent is null ? localPosition : _parent.TransformPoint(localPosition); set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value); }
        public Quaternion rotation { get => _parent is null ? localRotation : _parent.rotation * localRotation; set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        public Vector3 lossyScale => _parent is null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 TransformPoint(Vector3 p) { var w = localRotation * Vector3.Scale(localScale, p) + localPosition; return _parent is null ? w : _parent.TransformPoint(w); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (!(_parent is null)) p = _parent.InverseTransformPoint(p);
            var q = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }
    }
    // Layout from anchors, pivot, anchoredPosition and sizeDelta only (localPosition is not linked to them).
    // A ContentSizeFitter on the object applies when rect is read.
    public sealed partial class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), pivot = new Vector2(.5f, .5f), anchoredPosition, sizeDelta = new Vector2(100f, 100f);
        bool fitting;
        internal Vector2 ParentSize => _parent is RectTransform p ? p.rect.size : Vector2.zero;
        public Rect rect
        {
            get
            {
                if (!fitting) { fitting = true; try { GetComponent<UI.ContentSizeFitter>()?.Fit(this); } finally { fitting = false; } }
                var span = anchorMax - anchorMin;
                var size = sizeDelta + (span == Vector2.zero ? Vector2.zero : Vector2.Scale(span, ParentSize));
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        internal Vector2 PivotInParent()
        {
            var pr = ((RectTransform)_parent).rect;
            Vector2 a0 = pr.min + Vector2.Scale(anchorMin, pr.size), a1 = pr.min + Vector2.Scale(anchorMax, pr.size);
            return a0 + Vector2.Scale(a1 - a0, pivot) + anchoredPosition;
        }
    }
    public static partial class Time
    {
        public static float time, deltaTime, fixedDeltaTime = 0.02f, timeScale = 1f;
    }
    public static partial class Engine
    {
        internal static readonly List<Component> live = new List<Component>();
        internal static readonly List<Object> pending = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static double acc, scaled, fixedT;
        const BindingFlags All = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        // Exceptions thrown by lifecycle methods: logged and kept here, and the frame goes on (as Unity does).
        public static readonly List<Exception> Errors = new List<Exception>();
        internal static IEnumerable<Collider> LiveColliders => Live<Collider>().Where(c => c.enabled && c.go.activeInHierarchy);
        internal static T[] Live<T>() => live.Where(c => !c.destroyed && !c.go.isPrefab).OfType<T>().ToArray();
        public static GameObject NewPrefab(string name) => new GameObject(name, false, true);
        public static void Step(float seconds)
        {
            for (double left = seconds; left > 1e-7;) { float frame = (float)Math.Min(Time.fixedDeltaTime, left); left -= frame; Frame(frame); }
        }
        static void Frame(float real)
        {
            FlushDestroys();
            float dt = real * Time.timeScale, fdt = Time.fixedDeltaTime;
            acc += dt; scaled += dt;
            while (acc >= fdt - 1e-9)
            {
                acc -= fdt; fixedT += fdt;
                Time.time = (float)fixedT; Time.deltaTime = fdt;
                Run("Start"); Run("FixedUpdate");
                foreach (var rb in Live<Rigidbody>()) if (rb.go.activeInHierarchy) rb.Integrate(fdt);
            }
            Time.time = (float)scaled; Time.deltaTime = dt;
            Run("Start"); Run("Update"); Run("LateUpdate");
            FlushDestroys();
        }
        // "Start" runs once on enabled components not started yet; the others on started ones.
        static void Run(string n)
        {
            foreach (var c in live.ToArray())
                if (c is Behaviour b && b.onEnabled && !b.destroyed && !b.go.isPrefab && b.started == (n != "Start")) { b.started = true; Call(b, n); }
        }
        internal static void Call(Component c, string n)
        {
            var key = (c.GetType(), n);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = c.GetType(); m == null && t != typeof(Component) && t != null; t = t.BaseType) m = t.GetMethod(n, All, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            try { m?.Invoke(c, null); }
            catch (TargetInvocationException e) { Errors.Add(e.InnerException); Console.WriteLine($"[Error  : Unity Log] {c.GetType().Name}.{n}: {e.InnerException}"); }
        }
        internal static void Refresh(GameObject g)
        {
            if (g.isPrefab || g.destroyed) return;
            foreach (var c in g.comps.ToArray()) (c as Behaviour)?.Sync();
            foreach (var t in g.transform.children.ToArray()) Refresh(t.go);
        }
        public static void FlushDestroys() { while (pending.Count > 0) { var now = pending.ToArray(); pending.Clear(); foreach (var o in now) Kill(o); } }
        static void Off(Behaviour b) { if (b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); } }
        internal static void Kill(Object o)
        {
            // A Transform is skipped silently here, while Unity refuses it and logs an error
            // saying the Transform component cannot be destroyed.
            if (o is null || o.destroyed || o is Transform) return;
            if (o is GameObject g)
            {
                var all = g.Walk(true).ToList();
                var cs = all.SelectMany(x => x.comps).OfType<Behaviour>().ToList();
                foreach (var b in cs) Off(b);
                foreach (var b in cs) if (b.awoken) Call(b, "OnDestroy");
                foreach (var x in all) { x.destroyed = true; foreach (var c in x.comps) c.destroyed = true; }
                live.RemoveAll(c => c.destroyed);
                g.transform._parent?.children.Remove(g.transform);
            }
            else if (o is Component c)
            {
                if (c is Behaviour b) { Off(b); if (b.awoken) Call(b, "OnDestroy"); }
                c.destroyed = true; c.go.comps.Remove(c); live.Remove(c);
            }
            else o.destroyed = true;
        }
        internal static Object Copy(Object o, Vector3? pos, Quaternion? rot) => Clone((GameObject)o, false, o.name + "(Clone)", pos, rot);
        // The hierarchy clone: serialized fields copied, references into the copied hierarchy remapped.
        internal static GameObject Clone(GameObject original, bool asPrefab, string name, Vector3? pos = null, Quaternion? rot = null)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            GameObject Make(GameObject s, Transform p)
            {
                var d = new GameObject(s.name, s.transform is RectTransform, true) { layer = s.layer, activeSelf = s.activeSelf };
                map[s] = d; map[s.transform] = d.transform; pairs.Add((s.transform, d.transform));
                if (!(p is null)) { d.transform._parent = p; p.children.Add(d.transform); }
                foreach (var c in s.comps)
                {
                    if (c is Transform) continue;
                    var n = (Component)Activator.CreateInstance(c.GetType(), true);
                    n.go = d; d.comps.Add(n); map[c] = n; pairs.Add((c, n));
                }
                foreach (var ch in s.transform.children) Make(ch.go, d.transform);
                return d;
            }
            var root = Make(original, null);
            root.name = name;
            foreach (var (a, b) in pairs) CopyFields(a, b, map);
            if (pos.HasValue) root.transform.position = pos.Value;
            if (rot.HasValue) root.transform.rotation = rot.Value;
            if (asPrefab) return root;
            foreach (var x in root.Walk(true).ToList()) { x.isPrefab = false; live.AddRange(x.comps.Where(c => !(c is Transform))); }
            Refresh(root);
            return root;
        }
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                list.AddRange(t.GetFields(All).Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType)));
            return fieldCache[type] = list.ToArray();
        }
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool Serializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (t.IsArray && t.GetArrayRank() == 1 && Serializable(t.GetElementType()))
            || (IsList(t) && Serializable(t.GetGenericArguments()[0]))
            || ((t.IsValueType || (t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false))) && !(t.Namespace ?? "").StartsWith("System"));
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map) { foreach (var f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map)); }
        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                // A null field stays null in the clone, while Unity's serializer does not keep
                // null for custom serializable classes and gives the clone a new default instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map), i);
                    return r;
                case IList l when IsList(v.GetType()):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) nl.Add(CopyValue(e, map));
                    return nl;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            object n = t.IsValueType ? v : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
            CopyFields(v, n, map);
            return n;
        }
    }
}
