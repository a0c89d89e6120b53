/*
 * Models one LED of a sim device as a flat index plus a colour, a transmit flag and a colour
 * priority. The values are set directly or copied from another LED or an HIO_LED. WheelbaseLed
 * turns a position within equally long strips into that flat index before the base constructor
 * stores it.
 */
using UnityEngine;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;

namespace Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds
{
    public class SimDeviceLed
    {
        public int Index { get; protected set; }
        public Color Color { get; set; } = Color.black;
        
        public bool TransmitLed = true;

        public int ColorPriority;

        public SimDeviceLed(int index) => Index = index;

        public SimDeviceLed(HIO_LED hioLed) => SetData(hioLed);

        public void SetData(SimDeviceLed deviceLed)
        {
            Index = deviceLed.Index;
            Color = deviceLed.Color;
            TransmitLed = deviceLed.TransmitLed;
            ColorPriority = deviceLed.ColorPriority;
        }

        /// <summary>
        /// Copies everything except ColorPriority, which keeps its current value.
        /// </summary>
        public void SetData(HIO_LED hioLed)
        {
            Index = hioLed.Index;
            Color = hioLed.Color;
            TransmitLed = hioLed.TransmitLed;
        }
    }

    public class WheelbaseLed : SimDeviceLed
    {
        public int IndexInStrip { get; private set; }
        public int StripIndex { get; private set; }

        public WheelbaseLed(int indexInStrip, int stripIndex, int stripLenght) : base(CalculateTotalIndex(indexInStrip, stripIndex, stripLenght))
        {
            IndexInStrip = indexInStrip;
            StripIndex = stripIndex;
        }

        /// <summary>
        /// Strips are laid end to end: index 3 in strip 2 with length 10 gives 3 + 2 * 10 = 23.
        /// </summary>
        private static int CalculateTotalIndex(int indexInStrip, int stripIndex, int stripLenght) => indexInStrip + (stripIndex * stripLenght);
    }
}
