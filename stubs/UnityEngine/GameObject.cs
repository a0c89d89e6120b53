// Stands in for the Unity engine: GameObject, a named node holding a Transform and components,
// active or not in the hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true, _asset;
        internal Scene scene_;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            scene_ = World.CurrentScene;
            // Every object gets a RectTransform here, whereas a new Unity GameObject gets a plain
            // Transform.
            var t = new RectTransform();
            t._gameObject = this;
            _components.Add(t);
            World.Objects.Add(this);
            foreach (var c in components) AddComponent(c);
        }

        public Transform transform => (Transform)_components[0];
        public GameObject gameObject => this;
        public Scene scene { get => transform.root.gameObject.scene_; internal set => scene_ = value; }
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity rejects a tag not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored, whereas Unity only accepts layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            var before = World.ActiveStates(this);
            _activeSelf = value;
            World.ActivationChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            World.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => _components.FirstOrDefault(c => !c._destroyed && type.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        // The object called on is always searched (as the Unity documentation has it), a child when it is active up to that object.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            World.Tree(this).Where(g => includeInactive || ActiveUpTo(g, this)).SelectMany(g => g.GetComponents<T>()).ToArray();
        static bool ActiveUpTo(GameObject g, GameObject root)
        {
            for (var t = g.transform; t.gameObject != root; t = t.parent) if (!t.gameObject.activeSelf) return false;
            return true;
        }
        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        // Calls the named method on every MonoBehaviour of this object and of its parents that has one.
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            var received = false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var mb in t.gameObject.GetComponents<MonoBehaviour>())
                    received |= World.Send(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        /// <summary>
        /// Matches the name only, whereas Unity's Find also takes a path with slashes through the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name) =>
            World.Objects.FirstOrDefault(g => !g._destroyed && g.activeInHierarchy && g.name == name && !World.IsAsset(g));
    }
}
