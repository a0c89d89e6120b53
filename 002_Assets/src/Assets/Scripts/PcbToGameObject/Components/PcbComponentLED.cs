/*
 * Inspector data for a PCB LED: its visual mapping, LED index, whether it is transmitted, and a
 * brightness scale from 0 to 1.
 */
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace PcbToGameObject
{
    [System.Serializable]
    public class PcbComponentLED : PcbComponent
    {
        public SimDeviceVisualMapping visualMapping;
        public int LEDIndex;
        public bool transmitLED = true;
        [Range(0, 1f)]
        public float LuminosityScale = 1f;
        

    }
}
