using System;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    /// <summary>
    /// The RPM LEDs of a wheel as a group: how many, their color while off, and the blink rate of the shift point.
    /// </summary>
    [Serializable]
    public class SteeringWheelRpmLedGroup
    {
        public readonly int ledCount;
        public LedColor inactiveColor = new LedColor();
        public ushort blinkRateMs;

        public SteeringWheelRpmLedGroup(int ledCount)
        {
            this.ledCount = ledCount;
        }
    }
}
