using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	/// <summary>
	/// Colour and brightness of an LED as a wheel profile keeps it.
	/// </summary>
	[Serializable]
	public class LedColor
	{
		[XmlElement("Color")] public Color color;
		[XmlElement("Brightness")] public byte ledBrightness;

		public LedColor()
		{
		}

		public LedColor(Color color, byte ledBrightness)
		{
			this.color = color;
			this.ledBrightness = ledBrightness;
		}
	}
}
