// Stands in for the Unity engine: the 3D, effect and sound components scripts drive (Animation,
// ParticleSystem, AudioSource, LineRenderer, ReflectionProbe) and Physics.Linecast. Nothing is drawn,
// played or simulated here; they keep their state (playing or not, values set).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationState
    {
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1f;
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> _states = new List<AnimationState> { new AnimationState() };
        public bool isPlaying { get; private set; }
        public bool Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// Always enumerates one default state whatever clips exist, unlike Unity, which gives one
        /// state per clip.
        /// </summary>
        public IEnumerator GetEnumerator() => _states.GetEnumerator();
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }
            public Color color { get; set; }
        }
        public class MainModule
        {
            public MinMaxGradient startColor { get; set; } = new MinMaxGradient(Color.white);
        }
        public MainModule main { get; } = new MainModule();
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;
        public void Clear() { }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop is called, even with no clip set, whereas Unity clears
        /// it when a non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];
        public int positionCount { get => _positions.Length; set => System.Array.Resize(ref _positions, value); }
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];
    }

    public class ReflectionProbe : Behaviour { }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
    }

    // No colliders here: nothing stands between two points.
    public static class Physics
    {
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) { hitInfo = default; return false; }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            var c = new Vector3[4];
            rect.GetWorldCorners(c);
            return screenPoint.x >= c[0].x && screenPoint.x <= c[2].x && screenPoint.y >= c[0].y && screenPoint.y <= c[2].y;
        }
    }

    // Image files: PNG width and height are read from its header; pixels stay as they were.
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // Only PNG data is recognised; JPEG data gives false here, though Unity loads JPEG
            // too.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int W(int o) => data[o] << 24 | data[o + 1] << 16 | data[o + 2] << 8 | data[o + 3];
            tex.Reinitialize(W(16), W(20));
            return true;
        }
    }
}
