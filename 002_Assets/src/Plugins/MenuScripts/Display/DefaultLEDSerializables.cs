/*
 * Stores per-device LED defaults (color, brightness and on/off) as serializable key-value lists,
 * plus brightness factors for wheel zones and idle mode. GetDefaultColor looks a device up by key
 * and falls back to white.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

namespace Display.Profile
{
    [Serializable]
    public class DefaultLEDSerializables
    {
        public List<SerializableKeyValuePair<SimDeviceType, Color>> deviceDefaultColor = new();
        public List<SerializableKeyValuePair<SimDeviceType, float>> deviceDefaultBrightness = new();
        public List<SerializableKeyValuePair<SimDeviceType, bool>> deviceDefaultLedToggle = new();
        
        public float steeringwheelBrightnessZoneButtons = 1;
        public float steeringwheelBrightnessZoneRev = 1;
        public float steeringwheelBrightnessZoneFlag = 1;
        public float idleModeBrightness = 1;

        /// <summary>
        /// Reports the defaults as missing when the color or brightness list is null or empty; the
        /// toggle list is not checked.
        /// </summary>
        public bool IsNull()
        {
            return (deviceDefaultColor.IsNullOrEmpty() || deviceDefaultBrightness.IsNullOrEmpty());
        }

        public Color GetDefaultColor(SimDeviceType deviceType)
        {
            // Takes the first pair for the device, so a later duplicate key is ignored; when there
            // is no match, an error is reported and white is returned.
            var result = deviceDefaultColor.FirstOrDefault(x => x.Key == deviceType);
            if (result is null)
            {ErrorInformer.AddErrorMessage($"DefaultLEDSerializables do not contain a default color for device type: {deviceType}");
                return Color.white;
            }
            
            return result.Value;
        }
    }
}
