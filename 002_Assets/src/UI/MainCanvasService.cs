using ServicesAndManagers;
using UnityEngine;

namespace UI
{
    // To use this, just have one of these in your scene and add the scene canvas RectTransform to its field.
    public class MainCanvasService : SingletonMonoBehaviour<MainCanvasService>
    {
        [SerializeField] private RectTransform mainCanvasRectTransform;
        
        /// <summary>
        /// Returns whatever was assigned in the inspector, or null if unset. Requires a scene
        /// instance.
        /// </summary>
        public static RectTransform GetMainCanvasRectTransform()
        {
            return Instance.mainCanvasRectTransform;
        }
    }
}
