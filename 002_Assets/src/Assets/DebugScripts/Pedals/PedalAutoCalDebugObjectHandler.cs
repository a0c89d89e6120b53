using UnityEngine;

namespace DebugScripts
{
    /// <summary>
    /// The debug view of one pedal's auto calibration: what blinks when an end stop is detected, and what shows a pending save.
    /// </summary>
    public class PedalAutoCalDebugObjectHandler : MonoBehaviour
    {
        public GameObject endstopDetectPositive;
        public GameObject endstopDetectNegative;
        public GameObject endstopSavePendingPositive;
        public GameObject endstopSavePendingNegative;
    }
}
