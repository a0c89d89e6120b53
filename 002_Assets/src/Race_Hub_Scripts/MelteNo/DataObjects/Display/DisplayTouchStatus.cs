/*
 * Holds the state of a display touch report. The packed status byte is split into event, type and
 * detect flag. Raw touch coordinates are stored next to their fraction of the display resolution.
 * Both setters return whether the incoming value differed from the stored one.
 */
using System.Numerics;
using Race_Hub_Scripts.MelteNo.Devices.Display;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Display
{
    public class DisplayTouchStatus
    {
        public Vector2 DisplayResolution;
        
        public byte ReportId;
        
        public byte TouchStatusUnion;
        public DISPLAY_TOUCH_EVENT TouchEvent;
        public DISPLAY_TOUCH_TYPE TouchType;
        public bool Detect;

        private byte[] auxData = new byte[4];

        public Vector2 TouchInputRaw;
        public Vector2 TouchInputNormalized;

        public DisplayTouchStatus(Vector2 displayResolution)
        {
            DisplayResolution = displayResolution;
        }
        
        public bool SetTouchCoordinates(ushort xPos, ushort yPos)
        {
            var changed = xPos != TouchInputRaw.X || yPos != TouchInputRaw.Y;

            TouchInputRaw.X = xPos;
            TouchInputRaw.Y = yPos;
            
            // Divides by the resolution given at construction, so x 400 on an 800-wide display
            // gives 0.5.
            TouchInputNormalized.X = TouchInputRaw.X / DisplayResolution.X;
            TouchInputNormalized.Y = TouchInputRaw.Y / DisplayResolution.Y;

            return changed;
        }

        public bool SetDataFromTouchStatus(byte status)
        {
            var changed = TouchStatusUnion != status;
            TouchStatusUnion = status;
            // The low four bits give the event, bits 4 to 6 the type, and the top bit the detect
            // flag; 0x93 gives event 3, type 1, detect true.
            TouchEvent = (DISPLAY_TOUCH_EVENT)(status & 0x0F);
            TouchType = (DISPLAY_TOUCH_TYPE)((status & 0x70) >> 4);
            Detect = ((status & 0x80) >> 7) != 0;

            return changed;
        }
    }
}
