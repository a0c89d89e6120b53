/*
 * Groups one steering wheel layout and its device types with LED grid positions, a position offset
 * and integer index maps.
 */
using Race_Hub_Scripts.MelteNo;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mediators.LedRendering
{
    /// <summary>
    /// Marked serializable so Unity can save and edit these public fields when they sit inside a
    /// serialized object.
    /// </summary>
    [Serializable]
    public class SteeringWheelLayoutAndLedMap
    {
        public SimDeviceWheelType wheelLayoutType;
        public List<SimDeviceClass> wheelTypes;
        public bool withDisplay;
        public Vector2Int[] wheelLedMap;
        public Vector2Int wheelLedMapOffset;
        public int[] indexMap;
        public List<int> flagLedSimHubMap;
    }
}
