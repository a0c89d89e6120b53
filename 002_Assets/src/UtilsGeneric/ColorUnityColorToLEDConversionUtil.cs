using UnityEngine;

namespace UtilsGeneric
{
	/// <summary>
	/// Conversion between colours as the program shows them and colours as the device LEDs take them.
	/// </summary>
	public static class ColorUnityColorToLEDConversionUtil
	{
		/// <summary>
		/// Colour to send to an LED for a colour as seen on screen: the LED's output is linear, so each channel is
		/// raised to the colour gamma and the intensity (alpha) to the intensity gamma.
		/// </summary>
		public static Color GetLEDColor(this Color color, float colorGamma = 2.2f, float intensityGamma = 2.2f)
		{
			return new Color(Mathf.Pow(Mathf.Clamp01(color.r), colorGamma), Mathf.Pow(Mathf.Clamp01(color.g), colorGamma),
				Mathf.Pow(Mathf.Clamp01(color.b), colorGamma), Mathf.Pow(Mathf.Clamp01(color.a), intensityGamma));
		}

		/// <summary>The colour as seen on screen for a colour sent to an LED (the inverse of <see cref="GetLEDColor"/>).</summary>
		public static Color GetUncompensatedLEDColorFromLEDColor(Color ledColor, float colorGamma = 2.2f, float intensityGamma = 2.2f)
		{
			return new Color(Mathf.Pow(Mathf.Clamp01(ledColor.r), 1f / colorGamma), Mathf.Pow(Mathf.Clamp01(ledColor.g), 1f / colorGamma),
				Mathf.Pow(Mathf.Clamp01(ledColor.b), 1f / colorGamma), Mathf.Pow(Mathf.Clamp01(ledColor.a), 1f / intensityGamma));
		}
	}
}
