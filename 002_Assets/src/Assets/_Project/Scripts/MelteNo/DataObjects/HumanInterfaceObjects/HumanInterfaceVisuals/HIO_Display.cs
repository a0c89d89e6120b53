using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public class HIO_Display : HumanInterfaceVisual
    {
        /// <summary>
        /// Resolution of the display, mostly so we can display different resolutions when testing
        /// For now it's always 8x8
        /// </summary>
        public Vector2Int Resolution { get; }

        /// <summary>
        /// Resolution is stored as given, with no size check.
        /// </summary>
        public HIO_Display(float orientation, Vector3 position, int index, Vector2Int resolution) : base(orientation, position, index)
        {
            Resolution = resolution;
        }
    }
}
