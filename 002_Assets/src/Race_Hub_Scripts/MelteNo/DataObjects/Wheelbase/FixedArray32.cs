using System.Runtime.CompilerServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Values in a row inside a packet: eight of them, the 32 bytes of eight ints, so that addresses and values fit in one report.
	/// </summary>
	[InlineArray(8)]
	public struct FixedArray32<T> where T : unmanaged
	{
		/// <summary>First element; the others follow it in memory.</summary>
		public T FixedElementField;
	}
}
