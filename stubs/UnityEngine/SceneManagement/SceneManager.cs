// Stands in for the Unity engine: SceneManagement. Scenes are not files here: each is a name and build
// index registered with an Action that builds its GameObjects (EngineHost.AddScene).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal static readonly Scene DontDestroy = new Scene { name = "DontDestroyOnLoad", buildIndex = -1, _loaded = true };
        internal static readonly Scene Assets = new Scene { name = "Assets", buildIndex = -1 };
        internal bool _loaded;
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get { var n = name; return _loaded && SceneManager.Loaded.Any(s => s.name == n); } }
        public bool IsValid() => name != null;
        public GameObject[] GetRootGameObjects() { var n = name; return World.Objects.Where(g => !g._destroyed && g.transform.parent == null && g.scene.name == n).ToArray(); }
        public static bool operator ==(Scene a, Scene b) => a.name == b.name && a.buildIndex == b.buildIndex;
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => (name ?? "").GetHashCode();
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> Registry = new List<(string, Action)>();
        internal static readonly List<Scene> Loaded = new List<Scene>();
        static readonly List<(AsyncOperation op, int index, LoadSceneMode mode, bool unload)> Queue = new List<(AsyncOperation, int, LoadSceneMode, bool)>();
        static Scene _active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings => Registry.Count;
        public static Scene GetActiveScene() => _active;

        internal static void Register(string name, Action build) => Registry.Add((name, build));
        internal static void Reset() { Registry.Clear(); Loaded.Clear(); Queue.Clear(); _active = default; sceneLoaded = null; }

        static int IndexOf(string name)
        {
            var i = Registry.FindIndex(r => r.name == name || r.name.EndsWith("/" + name));
            if (i < 0) throw new ArgumentException($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
            return i;
        }

        public static void LoadScene(string sceneName) => LoadScene(IndexOf(sceneName), LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(IndexOf(sceneName), mode);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        /// <summary>
        /// Unity finishes LoadScene in the next frame, but this stub builds the scene at once
        /// inside the call. It also raises sceneLoaded before LoadScene returns, with the new scene
        /// already active in Single mode.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Load(sceneBuildIndex, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(IndexOf(sceneName), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => LoadSceneAsync(IndexOf(sceneName), mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Queue.Add((op, sceneBuildIndex, mode, false));
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Queue.Add((op, IndexOf(sceneName), LoadSceneMode.Additive, true));
            return op;
        }

        // Called by the frame loop: a queued load reaches 0.9 and waits for allowSceneActivation, then builds.
        internal static void Progress()
        {
            foreach (var q in Queue.ToList())
            {
                if (!q.op.allowSceneActivation) { q.op.progress = 0.9f; continue; }
                Queue.Remove(q);
                if (q.unload) Unload(Registry[q.index].name); else Load(q.index, q.mode);
                q.op.Finish();
            }
        }

        static void Load(int index, LoadSceneMode mode)
        {
            var (name, build) = Registry[index];
            if (mode == LoadSceneMode.Single)
                foreach (var s in Loaded.ToList()) Unload(s.name);
            var scene = new Scene { name = name, buildIndex = index, _loaded = true };
            Loaded.Add(scene);
            var previous = World.CurrentScene;
            World.CurrentScene = scene;
            World.BeginDefer();
            try { build(); }
            catch (Exception ex) { Debug.LogException(ex); }
            finally { World.EndDefer(); World.CurrentScene = mode == LoadSceneMode.Single ? scene : previous; }
            if (mode == LoadSceneMode.Single || !_active.IsValid()) _active = scene;
            sceneLoaded?.Invoke(scene, mode);
        }

        static void Unload(string name)
        {
            var scene = Loaded.FirstOrDefault(s => s.name == name);
            if (!scene.IsValid()) return;
            foreach (var g in scene.GetRootGameObjects()) World.DestroyNow(g);
            Loaded.Remove(scene);
        }
    }
}
