/*
 * Pairs a scene object with a display label, serializable for Inspector-edited lists.
 */
using System;
using UnityEngine;

namespace Mediators.LedRendering {
    [Serializable]
    public class GameObjectAndName {
        public GameObject gameObject;
        public string displayName;
    }
}
