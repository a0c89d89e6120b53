/*
 * Static helpers convert speed, distance and volume between metric and imperial units with fixed
 * linear factors.
 */
namespace Race_Hub_Scripts.Services.Helpers
{
	public static class UnitConverter
	{
		public static double MeterPS_to_KilometresPH(double meterPerSecond)
		{
			return meterPerSecond * 3.6;
		}

		public static double MeterPS_to_MilesPH(double meterPerSecond)
		{
			// 2.236936 equals 3.6 / 1.609344 (about 2.2369363), so this agrees with converting to
			// km/h and then calling KilometersToMiles.
			return meterPerSecond * 2.236936;
		}

		public static double KilometersToMiles(double kilometresPH)
		{
			return kilometresPH / 1.609344;
		}

		public static double MilesToKilometers(double milesPH)
		{
			return milesPH * 1.609344;
		}

		public static double Liter_to_Gallons(double liters)
		{
			// 0.2641720524 is the reciprocal of 3.785411784 litres per gallon, making the two
			// volume methods inverses.
			return liters * 0.2641720524;
		}

		public static double Gallons_to_Liter(double gallons)
		{
			return gallons * 3.785411784;
		}
	}
}
