// Stand-in for MyBox's extension methods (MyString, MyCollections, MyMath, MyColor, MyUI, MyCoroutines) as the program uses them.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MyBox
{
    public static class MyString
    {
        public static bool IsNullOrEmpty(this string str) => string.IsNullOrEmpty(str);
        public static bool NotNullOrEmpty(this string str) => !string.IsNullOrEmpty(str);
    }

    public static class MyCollections
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;
        public static bool NotNullOrEmpty<T>(this ICollection<T> collection) => !collection.IsNullOrEmpty();

        public static int FirstIndex<T>(this IList<T> source, Predicate<T> predicate)
        {
            for (int i = 0; i < source.Count; i++)
                if (predicate(source[i])) return i;
            return -1;
        }
    }

    public static class MyMath
    {
        public static int RoundToInt(this float val) => Mathf.RoundToInt(val);
    }

    public static class MyColor
    {
        /// <summary>The colour as rich text writes it: #RRGGBB.</summary>
        public static string ToHex(this Color color) =>
            "#" + ((int)Math.Round(Mathf.Clamp01(color.r) * 255)).ToString("X2") + ((int)Math.Round(Mathf.Clamp01(color.g) * 255)).ToString("X2") + ((int)Math.Round(Mathf.Clamp01(color.b) * 255)).ToString("X2");
    }

    public static class MyUI
    {
        public static void SetHeight(this RectTransform transform, float height) =>
            transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    public static class MyCoroutines
    {
        private class CoroutineOwner : MonoBehaviour { }

        private static MonoBehaviour _owner;

        private static MonoBehaviour Owner
        {
            get
            {
                if (_owner == null)
                {
                    var go = new GameObject("MyCoroutines");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    _owner = go.AddComponent<CoroutineOwner>();
                }
                return _owner;
            }
        }

        /// <summary>Runs the action once the coroutine has finished.</summary>
        public static void OnComplete(this Coroutine coroutine, Action onComplete) => Owner.StartCoroutine(WaitFor(coroutine, onComplete));

        private static IEnumerator WaitFor(Coroutine coroutine, Action onComplete)
        {
            yield return coroutine;
            onComplete?.Invoke();
        }
    }
}
