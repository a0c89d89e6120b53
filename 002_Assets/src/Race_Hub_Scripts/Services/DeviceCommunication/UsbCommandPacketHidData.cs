using System.Runtime.CompilerServices;

namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	/// <summary>
	/// The 61 data bytes of a <see cref="UsbCommandPacketHid"/>.
	/// </summary>
	[InlineArray(61)]
	public struct UsbCommandPacketHidData
	{
		/// <summary>First data byte; the others follow it in memory.</summary>
		public byte FixedElementField;
	}
}
