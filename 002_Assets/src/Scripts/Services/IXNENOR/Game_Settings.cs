/*
 * Holds one game's settings with their default values: a beep flag, layout IDs, LED and LCD
 * brightness ranges, per-colour LED minimums and maximums, sound volume, contrast, blink time,
 * further on/off flags, per-event display values and a list of LED mappings.
 */
using System;
using System.Collections.Generic;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    public class Game_Settings
    {
        public bool OSP_Beep;
        public List<UInt16> Layout_IDs = new List<UInt16>();
        /// <summary>
        /// The default LED_Brightness of 45 sits inside the 1 to 199 range given by
        /// Min_LED_Brightness and Max_LED_Brightness.
        /// </summary>
        public int LED_Brightness = 45;
        public int LED_Brightness_Steps = 199;
        public int Max_LED_Brightness = 199;
        public int Min_LED_Brightness = 1;
        public int Max_LCD_Brightness = 16;
        public int Min_LCD_Brightness = 1;
        public byte SoundVolume = 64;
        public int LCD_Contrast = 12;

        public int Green_LED_Min = 1;
        public int Green_LED_Max = 64;
        public int Red_LED_Min = 2;
        public int Red_LED_Max = 128;
        public int Blue_LED_Min = 3;
        public int Blue_LED_Max = 128;
        public int Yellow_LED_Min = 3;
        public int Yellow_LED_Max = 128;

        /// <summary>
        /// A second LCD brightness range, 4 to 16, kept beside Min_LCD_Brightness and
        /// Max_LCD_Brightness, which span 1 to 16.
        /// </summary>
        public int Min_LCD_Bright_v2 = 4;
        public int Max_LCD_Bright_v2 = 16;
        public double Global_Brightness = 0.4;
        public int BlinkTime = 20;

        public bool Neutral_OSP = true;
        public bool MaxGear_OSP = true;

        public int Display_BBias = 1000;
        public int Display_EngineMode = 2000;
        public int Display_Tires = 3000;
        public int Display_FuelAdd = 1000;
        public int Display_PitLane = 7000;
        public bool Display_Full_Pitlane = true;
        public int Display_Wing = 1000;
        public int Display_DrivingAid = 3000;
        public int Display_TC = 1000;
        public int Display_ABS = 1000;
        public int Display_StbltyAss = 1000;

        public List<TemporaryLEDObjects.LED_Map> Mappings_LED = new List<TemporaryLEDObjects.LED_Map>();
    }
}
