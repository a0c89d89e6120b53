using System;
using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.Utils
{
	/// <summary>
	/// Packets to bytes and back, as their memory is laid out (the packets are blittable).
	/// </summary>
	public static class StructExtensions
	{
		/// <summary>The bytes of the packet, cut or padded with zeros to the given size (its own size for 0).</summary>
		public static byte[] Serialize<T>(this T packet, uint size) where T : unmanaged
		{
			ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref packet, 1));
			byte[] result = new byte[size == 0 ? bytes.Length : (int)size];
			bytes.Slice(0, Math.Min(bytes.Length, result.Length)).CopyTo(result);
			return result;
		}

		/// <summary>
		/// The packet read from the bytes from the given index on (by default 1: after the byte that holds the
		/// result of the exchange); bytes missing at the end read as zeros.
		/// </summary>
		public static T Deserialize<T>(this byte[] data, int startIndex = 1) where T : unmanaged
		{
			T packet = default;
			if (data == null || startIndex >= data.Length) return packet;
			Span<byte> target = MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref packet, 1));
			data.AsSpan(startIndex, Math.Min(target.Length, data.Length - startIndex)).CopyTo(target);
			return packet;
		}
	}
}
