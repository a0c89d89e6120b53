// Stand-in for MyBox's helper types (CollectionWrapper<T>, Singleton<T>).
using System;
using UnityEngine;

namespace MyBox
{
    [Serializable]
    public class CollectionWrapper<T>
    {
        public T[] Value = Array.Empty<T>();
    }

    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour { }
}
