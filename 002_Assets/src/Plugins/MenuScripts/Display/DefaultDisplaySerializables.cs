/*
 * Holds the default values of a display profile: the chosen layout, brightness and backlight, and
 * the unit used for each measured quantity. It also holds the virtual button labels, sprites and
 * auto-close setting, and whether rotational elements and flag, assist and lap notifications are
 * on. The Serializable attribute lets Unity store its public fields.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

namespace Display.Profile
{
    [Serializable]
    public class DefaultDisplaySerializables {

        public int layoutIndex = 0;
        public float displayBrightness = 1;
        public bool displayBacklightState = true;
        public string layoutName = string.Empty;
        public DisplaySettingDistanceUnits DistanceUnit = 0;
        public DisplaySettingFuelUnits FuelUnit = 0;
        public DisplaySettingPressureUnits PressureUnit = 0;
        public DisplaySettingTemperatureUnits TemperatureUnit = 0;
        public DisplaySettingTimeUnits TimeUnit = 0;
        public string layoutVirtualButtonName = "Off";
        /// <summary>
        /// Starts with six labels, while the sprite list below starts empty.
        /// </summary>
        public List<string> layoutVirtualButtonStrings = new List<string>()
            { "+ 20 L", "+ 30 L", "Clr All", "Dry", "Wet", "Pit Conf" };

        public List<string> layoutVirtualButtonSprites = new List<string>();
        public bool layoutVirtualButtonAutoClose = true;
        
        public bool rotationalElements = true;
        public bool flagNotifications = true;
        public bool carAssistNotifications = true;
        public bool lapOverNotifications = true;
        
        public WheelInfoElementData wheelInfoElementData = new WheelInfoElementData();
    }
}
