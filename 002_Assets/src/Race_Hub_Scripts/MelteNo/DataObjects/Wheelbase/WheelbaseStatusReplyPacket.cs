/*
 * Byte-exact map of the wheelbase status reply. Pack = 1 drops padding, so fields sit back to back
 * in declared order. For example, simucubeStatusBits starts at byte 3, after three one-byte
 * fields.
 */
using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Status reply of a wheelbase.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WheelbaseStatusReplyPacket
	{
		public byte reportID;
		public byte command;
		public byte SimuCubeStatus;
		public uint simucubeStatusBits;
		public uint simucubeStatusBits2;
		public uint motorfaults;
		public uint driveStatus;
		public uint motorFaultLocationID;
		public int actualAngle;
		public ushort gamepadAngle;
		public short torqueActual;
		public ushort activeProfileIndex;
		public ushort defaultProfileIndex;
		public ushort numberofprofiles;
		public byte defaultProfilesCount;
		public uint ffbEffectsInUse;
		public uint ffbEffectsInActiveUse;
		public byte canDeviceChangeCount;
	}
}
