using UnityEngine;

/// <summary>
/// Names six buffers, two each for the display, the rev LEDs and the flag LEDs.
/// </summary>
public enum MmfBufferIndexType{
    DisplayBuffer1,
    DisplayBuffer2,
    RevLedBuffer1,
    RevLedBuffer2,
    FlagLedBuffer1,
    FlagLedBuffer2,
}
