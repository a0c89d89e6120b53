// Stands in for the Unity engine: the asset and scene-graphics objects scripts hold and pass around
// (ScriptableObject, TextAsset, Resources, Sprite, textures, Material, Shader, renderers, Camera,
// Canvas, CanvasGroup). Nothing is drawn here; they keep the values set on them.
using System;
using System.IO;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only a parameterless Awake is called here. Unity's CreateInstance also calls OnEnable.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.GetType().GetMethod("Awake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(so, null);
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(_bytes);
        public byte[] bytes => _bytes;
        public override string ToString() => text;
    }

    // Resources.Load reads files under Application.dataPath/Resources (a TextAsset from any file there);
    // LoadAll also finds the assets (prefabs) the project holds in a Resources folder, as EngineHost.AddResource lays them there.
    public static class Resources
    {
        static readonly System.Collections.Generic.List<(string folder, Object asset)> _held = new System.Collections.Generic.List<(string folder, Object asset)>();
        internal static void Hold(string folder, Object asset) => _held.Add((folder, asset));
        internal static void Reset() => _held.Clear();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            var dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            var file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*");
            if (file.Length == 0 || !type.IsAssignableFrom(typeof(TextAsset))) return null;
            return new TextAsset(File.ReadAllBytes(file[0])) { name = Path.GetFileName(path) };
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var held = new System.Collections.Generic.List<T>();
            foreach (var (folder, asset) in _held)
                if (folder == path && (asset as T ?? (asset as GameObject)?.GetComponent(typeof(T)) as T) is T found) held.Add(found);
            var dir = Path.Combine(Application.dataPath, "Resources", path);
            if (!Directory.Exists(dir) || !typeof(T).IsAssignableFrom(typeof(TextAsset))) return held.ToArray();
            held.AddRange(Array.ConvertAll(Directory.GetFiles(dir), f => (T)(Object)new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileNameWithoutExtension(f) }));
            return held.ToArray();
        }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum KeyCode { None = 0, RightArrow = 275, LeftArrow = 276 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        /// <summary>The texture's pixels, row by row from the bottom, as a GPU readback gives them.</summary>
        internal virtual Color32[] Pixels32() => new Color32[width * height];
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;
        public TextureFormat format { get; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat; _pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color; }
        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();
        public void Apply(bool updateMipmaps = true) { }
        public bool Reinitialize(int w, int h) { width = w; height = h; _pixels = new Color[w * h]; return true; }
        internal override Color32[] Pixels32() => Array.ConvertAll(_pixels, c => (Color32)c);
    }

    // A render texture keeps its pixels; nothing draws into it here (a camera's render leaves it as it is), so it stays blank.
    public class RenderTexture : Texture
    {
        Color32[] _pixels;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        internal override Color32[] Pixels32() => _pixels is { } p && p.Length == width * height ? p : _pixels = new Color32[width * height];
        public static RenderTexture active { get; set; }
        public bool Create() => true;
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public Vector4 border { get; set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
        /// <summary>
        /// The pixelsPerUnit argument is ignored here. Unity uses it to size the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader carrying the given name. Unity returns null when no shader
        /// of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly System.Collections.Generic.Dictionary<string, object> _values = new System.Collections.Generic.Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; foreach (var kv in source._values) _values[kv.Key] = kv.Value; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }
        public void SetColor(string name, Color value) => _values[name] = value;
        public Color GetColor(string name) => _values.TryGetValue(name, out var v) ? (Color)v : default;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
    }
    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns any Camera object found. Unity returns the first enabled camera tagged
        /// "MainCamera", or null.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
        public static Action<Camera> onPostRender;
        public Rect pixelRect { get; set; } = new Rect(0, 0, Screen.width, Screen.height);
        // Nothing is projected here: world and screen points are the same.
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public void Render() => onPostRender?.Invoke(this);
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
