using System;
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// <see cref="HumanInterfaceCompositeVisual"/> wrapper used for RPM (underglow strip) LED on sim hardware
    /// </summary>
    public class HIO_RPMLED : HumanInterfaceCompositeVisual
    {
        /// <summary>
        /// At which % of rpm to start showing the rpm as active
        /// Name saying limit is a bit weird, but we use it from older code, so kept it for compatibility
        /// </summary>
        public float ActiveLimit { get; private set; }

        /// <summary>
        /// At which % of rpm to start blinking, should always be above <see cref="ActiveLimit"/> value
        /// Name saying limit is a bit weird, but we use it from older code, so kept it for compatibility
        /// </summary>
        public float BlinkLimit { get; private set; }

        /// <summary>
        /// Base color for the rpm sweep
        /// </summary>
        public Color ColorActive { get; private set; }
        
        /// <summary>
        /// Color to flash between and user selected <see cref="ColorActive"/>
        /// </summary>
        public Color ColorBlink { get; private set; }
        
        /// <summary>
        /// Stripes on the outer side of the underglow strip, facing the driver
        /// <see cref="ColorActive"/> when pit limiter is active, but also on when it's off.
        /// Cancelling out one or the other, as one channel uses active, the other blink
        /// </summary>
        public Color ColorPitLimiter1 { get; private set; }
        
        /// <summary>
        /// Stripes on the inner side of the underglow strip, not facing the driver
        /// <see cref="ColorActive"/> when pit limiter is off, but also on when it's on.
        /// Cancelling out one or the other, as one channel uses active, the other blink
        /// </summary>
        public Color ColorPitLimiter2 { get; private set; }

        /// <summary>
        /// LEDs are not parented here; SetParentOnHIOs does that.
        /// </summary>
        public HIO_RPMLED(float orientation, Vector3 position, SimDeviceVisualMapping visualMapping, List<HIO_LED> HIOLEDs) : 
            base(orientation, position, visualMapping, HIOLEDs)
        {
        }

        /// <summary>
        /// Only the list is new. The copy shares the same HIO_LED instances, so changing an LED
        /// through the copy also changes the source.
        /// </summary>
        public HIO_RPMLED(HIO_RPMLED rpmLed) : base(rpmLed.Orientation, rpmLed.Position, rpmLed.VisualMapping, 
            new List<HIO_LED>(rpmLed.HIO_LEDs))
        {
            // Runs after the base constructor, so the copied limits and colors replace the
            // defaults.
            SetValuesFromOther(rpmLed);
        }

        /// <summary>
        /// At which % of rpm to start showing the rpm as active
        /// Name saying limit is a bit weird, but we use it from older code, so kept it for compatibility
        /// </summary>
        public bool SetLimitActive(float newLimit)
        {
            // Exact float comparison; returns true only when the value actually changed.
            if (ActiveLimit == newLimit)
                return false;
            
            ActiveLimit = newLimit;
            return true;
        }

        /// <summary>
        /// At which % of rpm to start blinking, should always be above <see cref="ActiveLimit"/> value
        /// Name saying limit is a bit weird, but we use it from older code, so kept it for compatibility
        /// </summary>
        public bool SetLimitBlink(float newLimit)
        {
            if (BlinkLimit == newLimit)
                return false;
            
            BlinkLimit = newLimit;
            return true;
        }

        /// <summary>
        /// Base color for the rpm sweep
        /// </summary>
        public bool SetColorActive(Color newColor)
        {
            // Unity's Color equality is approximate, so a very small color change counts as no
            // change and returns false.
            if (ColorActive == newColor)
                return false;
            
            ColorActive = newColor;
            return true;
        }

        /// <summary>
        /// Color to flash between and user selected <see cref="ColorActive"/>
        /// </summary>
        public bool SetColorBlink(Color newColor)
        {
            if (ColorBlink == newColor)
                return false;
            
            ColorBlink = newColor;
            return true;
        }

        /// <summary>
        /// Stripes on the outer side of the underglow strip, facing the driver
        /// <see cref="ColorPitLimiter1"/> when pit limiter is active, but they're also on when it's off.
        /// Cancelling out one or the other, as one channel uses active, the other blink
        ///
        /// Stripes on the inner side of the underglow strip, not facing the driver
        /// <see cref="ColorPitLimiter2"/> when pit limiter is off, but also on when it's on.
        /// Cancelling out one or the other, as one channel uses active, the other blink
        /// </summary>
        public bool SetColorPitLimiter(Color newColor1, Color newColor2)
        {
            // Both colors are written if either one differs.
            if (ColorPitLimiter1 == newColor1 && ColorPitLimiter2 == newColor2)
                return false;
            
            ColorPitLimiter1 = newColor1;
            ColorPitLimiter2 = newColor2;
            return true;
        }

        /// <summary>
        /// Sets all the values using the color value from other <see cref="HIO_RPMLED"/>
        /// </summary>
        /// <param name="rpmLed"></param>
        public void SetValuesFromOther(HIO_RPMLED rpmLed)
        {
            // Return values are ignored. Pit limiter colors are copied as stored, not derived
            // again from this LED's own index.
            SetLimitActive(rpmLed.ActiveLimit);
            SetLimitBlink(rpmLed.BlinkLimit);
            SetColorActive(rpmLed.ColorActive);
            SetColorBlink(rpmLed.ColorBlink);
            SetColorPitLimiter(rpmLed.ColorPitLimiter1, rpmLed.ColorPitLimiter2);
        }

        /// <summary>
        /// Pit limiter has different colors, based on the pit limiter being active or not
        /// These colors are column based, on when it's off you set the stripes facing the user, on when on, the non facing
        /// This means you can't set different colors for when the pit limiter is on or off
        ///
        /// If their index has the first bit set, the strip is facing the driver, now that is on the odd columns
        /// So we check if the first bit is flipped by using a bitwise AND operation on the index with the value 1
        ///
        /// For indices 0, 2, 4 and 6, the bit is not flipped, so it represents non-odd index. It has the active color
        /// For indices 1, 3, 5 and 7, the bit is flipped, so it represents an odd index. It has the blink color 
        /// </summary>
        public void SetPitLimiterColorsFromIndex()
        {
            // Reads ColorActive, so the active color must be set first. Example: index 6 & 1 = 0
            // gives (ColorActive, black); index 5 & 1 = 1 gives (black, ColorActive).
            if (!Convert.ToBoolean(VisualMapping.Index & 1))
            {
                SetColorPitLimiter(ColorActive, Color.black);
                return;
            }
            
            SetColorPitLimiter(Color.black, ColorActive);
        }

        public override void SetParentOnHIOs()
        {
            // Only the LEDs are linked here; each gets this composite as its parent.
            foreach (HIO_LED led in HIO_LEDs)
            {
                led.SetParentComposite(this);
            }
        }
    }
}
