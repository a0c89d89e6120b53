// Stands in for the Unity engine: UnityEngine.Object, the base of everything the engine owns
// (a destroyed object compares equal to null, as in Unity).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        readonly int _id = ++_nextId;
        internal bool _destroyed;
        string _name;

        public virtual string name { get => _name ?? ""; set => _name = value; }
        public int GetInstanceID() => _id;
        /// <summary>
        /// Gives the short type name, as in Cube (GameObject), whereas Unity prints the
        /// namespace-qualified one, as in Cube (UnityEngine.GameObject).
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override int GetHashCode() => _id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null)) return !Alive(b);
            if (ReferenceEquals(b, null)) return !Alive(a);
            return false;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (Alive(obj)) World.Destroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (Alive(obj)) World.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.scene = SceneManagement.Scene.DontDestroy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)World.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)World.Clone(original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)World.Clone(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var c = (T)World.Clone(original, null);
            var t = (c as GameObject)?.transform ?? (c as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return c;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var c = Instantiate(original, position, rotation);
            ((c as GameObject)?.transform ?? (c as Component)?.transform)?.SetParent(parent, true);
            return c;
        }
        public static Object Instantiate(Object original) => World.Clone(original, null);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => World.FindAll<T>(includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => World.FindAll<T>(false).ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => World.FindAll<T>(includeInactive).ToArray();
        public static Object FindObjectOfType(Type type) => World.FindAll<Object>(false).FirstOrDefault(type.IsInstanceOfType);
    }

}
