using System;
using System.Collections.Generic;
using AwesomeCharts;
using Race_Hub_Scripts.Services.Analog;

namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// One analog input of a pedal set, handbrake or shifter as the device keeps it: calibration range in sensor
	/// units, deadzones in percent of the travel (as the deadzone commands take them), its response curve (the output at each of the
	/// 101 evenly spaced points of the travel that the page's map draws, 0..65535 as the map gives it) and
	/// whether the curve is used, and where the pedal sits.
	/// </summary>
	public class AnalogPin
	{
		public const int ResponseCurvePointCount = 101;

		/// <summary>Index of the pin on its device.</summary>
		public int pinNumber;

		/// <summary>The straight response curve the editor shows for a pin without its own: a point at each tenth of the
		/// travel, on the chart's 0..1 scale.</summary>
		public static List<LineEntry> DefaultResponseCurveEntries
		{
			get
			{
				var entries = new List<LineEntry>();
				for (var i = 0; i <= 10; i++)
				{
					entries.Add(new LineEntry { Position = i / 10f, Value = i / 10f });
				}

				return entries;
			}
		}

		public ushort CalibrationMin;
		public ushort CalibrationMax = ushort.MaxValue;
		public ushort DeadzoneMin;
		public ushort DeadzoneMax;
		public ushort[] ResponseCurve = new ushort[ResponseCurvePointCount];
		public bool ResponseCurveActive;
		public PedalPosition PedalPosition;
		public List<LineEntry> responseCurveUiData = DefaultResponseCurveEntries;

		/// <summary>Inner deadzone in percent of the travel.</summary>
		public int DeadzoneMinPercent => DeadzoneMin;

		/// <summary>Outer deadzone in percent of the travel.</summary>
		public int DeadzoneMaxPercent => DeadzoneMax;

		public AnalogPin()
		{
			for (var i = 0; i < ResponseCurvePointCount; i++)
			{
				ResponseCurve[i] = (ushort)(ushort.MaxValue * i / (ResponseCurvePointCount - 1));
			}
		}

		/// <summary>The calibration values and deadzones as they are now.</summary>
		public ReadOnlyAnalogPin GetCalibrationsAndDeadzone()
		{
			return new ReadOnlyAnalogPin(CalibrationMin, CalibrationMax, DeadzoneMin, DeadzoneMax, DeadzoneMinPercent, DeadzoneMaxPercent);
		}
	}
}
