/*
 * A block that is marshalled with its fields in declaration order: a header struct, a presence
 * flag and a frame counter, followed by six fixed-size byte buffers for the display, the rev LEDs
 * and the flag LEDs.
 */
using UnityEngine;

using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct SimHubMmfMeta{
    public SimHubMmfRaceHubData RaceHubData;
    public bool SimHubPresent; // determines if the MMF is present at all
    public uint FrameCount;
    /// <summary>
    /// ByValArray puts exactly SizeConst bytes inline, so each rev LED buffer takes 60 bytes and
    /// each flag LED buffer 24 bytes.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1536000)]
    public byte[] DisplayBuffer1;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1536000)]
    public byte[] DisplayBuffer2;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15 * 4)]
    public byte[] RevLedBuffer1;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15 * 4)]
    public byte[] RevLedBuffer2;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12 * 2)]
    public byte[] FlagLedBuffer1;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12 * 2)]
    public byte[] FlagLedBuffer2;
}
