// Stands in for the Unity engine: the player loop. Keeps the live objects, calls the MonoBehaviour
// messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy,
// OnApplicationQuit), runs coroutines, destroys at the end of the frame and clones for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> ToDestroy = new List<(Object, float)>();
        static readonly List<MonoBehaviour> Pending = new List<MonoBehaviour>();
        static int _defer;
        internal static Scene CurrentScene;
        static float _fixedTime;

        internal static void Clear()
        {
            foreach (var g in Objects.ToList()) if (g.transform.parent == null) DestroyNow(g);
            Objects.Clear(); Behaviours.Clear(); Coroutines.Clear(); ToDestroy.Clear(); Pending.Clear();
            _defer = 0; _fixedTime = 0; CurrentScene = default;
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo Find(Type t, string name)
        {
            if (Methods.TryGetValue((t, name), out var m)) return m;
            for (var k = t; m == null && k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return Methods[(t, name)] = m;
        }
        internal static void Call(MonoBehaviour mb, string name)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return;
            try
            {
                var r = m.Invoke(mb, null);
                if (r is IEnumerator e) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, mb); }
        }
        // SendMessage: a method of that name taking the value, or none; true if there is one.
        internal static bool Send(MonoBehaviour mb, string name, object value)
        {
            for (var k = mb.GetType(); k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                foreach (var m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (ps.Length > 1 || (ps.Length == 1 && value != null && !ps[0].ParameterType.IsInstanceOfType(value))) continue;
                    try { m.Invoke(mb, ps.Length == 0 ? null : new[] { value }); }
                    catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, mb); }
                    return true;
                }
            return false;
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb._awoken) { mb._awoken = true; Call(mb, "Awake"); }
            if (mb._enabled && !mb._destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
        }

        // ---- creation, activation ----
        internal static void BeginDefer() => _defer++;
        internal static void EndDefer()
        {
            if (--_defer > 0) return;
            var list = Pending.ToList(); Pending.Clear();
            foreach (var mb in list)
                if (!mb._destroyed && !mb._awoken && mb.gameObject.activeInHierarchy && !IsAsset(mb.gameObject)) Wake(mb);
        }
        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            FillSerialized(mb, 0);
            Behaviours.Add(mb);
            if (_defer > 0) Pending.Add(mb);
            else if (c.gameObject.activeInHierarchy && !IsAsset(c.gameObject)) Wake(mb);
        }
        // A prefab (EngineHost.Prefab) is an asset: no messages, not found, only copied by Instantiate.
        internal static bool IsAsset(GameObject g) => g.transform.root.gameObject._asset;

        internal static IEnumerable<GameObject> Tree(GameObject g)
        {
            yield return g;
            foreach (var c in g.transform._children.ToList())
                foreach (var d in Tree(c.gameObject)) yield return d;
        }
        internal static Dictionary<GameObject, bool> ActiveStates(GameObject g) => Tree(g).ToDictionary(x => x, x => x.activeInHierarchy);
        internal static void ActivationChanged(GameObject g, Dictionary<GameObject, bool> before)
        {
            foreach (var x in Tree(g))
            {
                var now = x.activeInHierarchy;
                if (!before.TryGetValue(x, out var was) || was == now) continue;
                foreach (var mb in x._components.OfType<MonoBehaviour>().ToList())
                {
                    if (mb._destroyed || Pending.Contains(mb) || IsAsset(x)) continue;
                    if (now) Wake(mb);
                    else
                    {
                        if (mb._awoken && mb._enabled) Call(mb, "OnDisable");
                        StopCoroutine(mb, null, null);
                    }
                }
            }
        }
        internal static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object =>
            Objects.Where(g => !g._destroyed && (includeInactive || g.activeInHierarchy) && !IsAsset(g))
                .SelectMany(g => g._components.Where(c => !c._destroyed).Cast<Object>().Prepend(g)).OfType<T>();

        // ---- destruction ----
        internal static void Destroy(Object obj, float delay) => ToDestroy.Add((obj, Time.time + delay));
        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject g)
            {
                foreach (var x in Tree(g).Reverse().ToList())
                {
                    foreach (var c in x._components.ToList()) DestroyComponent(c);
                    x._destroyed = true;
                    Objects.Remove(x);
                }
                g.transform._parent?._children.Remove(g.transform);
            }
            else if (obj is Transform) DestroyNow(((Component)obj).gameObject);
            else if (obj is Component c) { DestroyComponent(c); c.gameObject._components.Remove(c); }
            else obj._destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb._awoken && mb._enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable");
                if (mb._awoken) Call(mb, "OnDestroy");
                StopCoroutine(mb, null, null);
                Behaviours.Remove(mb);
                Pending.Remove(mb);
            }
            c._destroyed = true;
        }

        // ---- frame ----
        internal static void Frame()
        {
            RunStarts();
            if (Time.fixedDeltaTime > 0)
                for (int n = 0; _fixedTime + Time.fixedDeltaTime <= Time.time && n < 5; n++)
                {
                    _fixedTime += Time.fixedDeltaTime;
                    CallAll("FixedUpdate");
                }
            CallAll("Update");
            StepCoroutines(false);
            SceneManager.Progress();
            CallAll("LateUpdate");
            StepCoroutines(true);
            foreach (var d in ToDestroy.Where(d => d.at <= Time.time).ToList()) { ToDestroy.Remove(d); DestroyNow(d.obj); }
        }
        static void RunStarts()
        {
            foreach (var mb in Behaviours.ToList())
                if (!mb._started && mb._awoken && !mb._destroyed && mb.isActiveAndEnabled)
                { mb._started = true; Call(mb, "Start"); }
        }
        internal static void CallAll(string name)
        {
            foreach (var mb in Behaviours.ToList())
                if (mb._started && !mb._destroyed && mb.isActiveAndEnabled) Call(mb, name);
        }
        internal static void Broadcast0(string name)
        {
            foreach (var mb in Behaviours.ToList())
                if (!mb._destroyed && mb._awoken) Call(mb, name);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            Coroutines.Add(co);
            Step(co);
            return co;
        }
        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (var c in Coroutines.Where(c => c.owner == (object)owner && (co == null && routine == null || c == co || c.root == routine)).ToList())
            { c.done = true; Coroutines.Remove(c); }
        }
        static void Step(Coroutine co)
        {
            co.frame = Time.frameCount;
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; break; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, co.owner); co.done = true; break; }
                if (!moved) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator e) { co.stack.Push(e); continue; }
                co.wait = y;
                co.until = y is WaitForSeconds w ? Time.time + w.seconds : 0;
                return;
            }
            Coroutines.Remove(co);
        }
        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var co in Coroutines.ToList())
            {
                if (co.done || (co.wait is WaitForEndOfFrame) != endOfFrame) continue;
                bool ready = co.wait switch
                {
                    WaitForSeconds _ => Time.time >= co.until,
                    Coroutine c => c.done,
                    AsyncOperation a => a.isDone,
                    _ => co.frame < Time.frameCount || endOfFrame,
                };
                if (ready) Step(co);
            }
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays = false)
        {
            if (original is GameObject g) return CloneTree(g, parent, worldPositionStays);
            if (original is Component c)
            {
                var map = new Dictionary<Object, Object>();
                CloneTree(c.gameObject, parent, worldPositionStays, map);
                return map[c];
            }
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }
        static GameObject CloneTree(GameObject g, Transform parent, bool worldPositionStays, Dictionary<Object, Object> map = null)
        {
            map ??= new Dictionary<Object, Object>();
            BeginDefer();
            try
            {
                var root = Copy(g, map);
                root.name = g.name + "(Clone)";
                foreach (var (from, to) in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                    CopyFields(from, to, map);
                if (parent != null) root.transform.SetParent(parent, worldPositionStays);
                return root;
            }
            finally { EndDefer(); }
        }
        static GameObject Copy(GameObject g, Dictionary<Object, Object> map)
        {
            var n = new GameObject(g.name) { tag = g.tag, layer = g.layer };
            n._activeSelf = g._activeSelf;
            map[g] = n;
            var (a, b) = ((RectTransform)g.transform, (RectTransform)n.transform);
            map[a] = b;
            b.localPosition = a.localPosition; b.localRotation = a.localRotation; b.localScale = a.localScale;
            b.anchorMin = a.anchorMin; b.anchorMax = a.anchorMax; b.pivot = a.pivot; b.sizeDelta = a.sizeDelta;
            foreach (var c in g._components.Skip(1))
            {
                var k = n.AddComponent(c.GetType());
                if (c is Behaviour cb) ((Behaviour)k)._enabled = cb._enabled;
                map[c] = k;
            }
            foreach (Transform child in g.transform)
            {
                var cc = Copy(child.gameObject, map);
                cc.transform._parent = b; b._children.Add(cc.transform);
            }
            return n;
        }

        static readonly Assembly Stubs = typeof(World).Assembly;

        // As Unity's serializer does for a new component: serialized strings, arrays, lists and [Serializable]
        // objects of the script are never null.
        static void FillSerialized(object o, int depth)
        {
            for (var t = o.GetType(); t != null && t.Assembly != Stubs && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(o) != null || !Serializable(f.FieldType) || f.FieldType.IsValueType
                        || typeof(Object).IsAssignableFrom(f.FieldType) || f.IsDefined(typeof(SerializeReference))
                        || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    var ft = f.FieldType;
                    object v = ft == typeof(string) ? "" : ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0)
                        : ft.IsGenericType || (depth < 7 && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null && !(ft.Namespace ?? "").StartsWith("System")) ? Activator.CreateInstance(ft) : null;
                    if (v == null) continue;
                    f.SetValue(o, v);
                    if (!ft.IsGenericType && !ft.IsArray && ft != typeof(string)) FillSerialized(v, depth + 1);
                }
        }
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = from.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !Serializable(f.FieldType, true)) continue;
                    if (!(t.Assembly == Stubs || f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference)))) continue;
                    f.SetValue(to, CloneValue(f.GetValue(from), map, depth));
                }
        }
        // generics: a copy keeps the project's [Serializable] generic classes too (a list of key-value pairs), as Unity's serializer does
        static bool Serializable(Type t, bool generics = false) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)
            || (t.IsArray && t.GetArrayRank() == 1 && Serializable(t.GetElementType(), generics))
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0], generics))
            || ((!t.IsGenericType || generics && !(t.Namespace ?? "").StartsWith("System")) && (((t.Attributes & TypeAttributes.Serializable) != 0) || (t.IsValueType && t.Namespace == "UnityEngine")) && !typeof(Delegate).IsAssignableFrom(t));
        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map, depth), i);
                    return na;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(CloneValue(x, map, depth));
                    return nl;
            }
            var t = v.GetType();
            if (t.IsValueType || depth > 10) return v;
            var n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }
}
