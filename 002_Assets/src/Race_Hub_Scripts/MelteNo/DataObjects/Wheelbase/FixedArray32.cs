using System.Runtime.CompilerServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Thirty-two values in a row inside a packet.
	/// </summary>
	[InlineArray(32)]
	public struct FixedArray32<T> where T : unmanaged
	{
		/// <summary>First element; the others follow it in memory.</summary>
		public T FixedElementField;
	}
}
