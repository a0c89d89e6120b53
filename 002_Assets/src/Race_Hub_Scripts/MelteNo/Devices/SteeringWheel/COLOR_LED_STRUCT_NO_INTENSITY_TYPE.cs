using System.Runtime.InteropServices;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Colour of one LED in an LED sequence command, without intensity.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct COLOR_LED_STRUCT_NO_INTENSITY_TYPE
	{
		public byte R;
		public byte G;
		public byte B;

		/// <summary>Takes the colour (0..1 a channel) as bytes.</summary>
		public void SetColor(Color color)
		{
			R = (byte)Mathf.Clamp(Mathf.RoundToInt(color.r * 255f), 0, 255);
			G = (byte)Mathf.Clamp(Mathf.RoundToInt(color.g * 255f), 0, 255);
			B = (byte)Mathf.Clamp(Mathf.RoundToInt(color.b * 255f), 0, 255);
		}
	}
}
