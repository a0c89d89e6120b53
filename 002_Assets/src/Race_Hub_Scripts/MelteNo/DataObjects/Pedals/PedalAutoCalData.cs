using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Pedals
{
	/// <summary>
	/// Automatic calibration state of one pedal: counters of end stops found at either end, and whether a new end is waiting to be saved.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct PedalAutoCalData
	{
		public byte endStopDetectCounterPos;
		public byte endStopDetectCounterNeg;
		public byte savePendingPos;
		public byte savePendingNeg;
	}
}
