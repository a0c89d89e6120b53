/*
 * Plain settings for one analog input: integer settings start at -1, PinNumber at 0, ResponseCurve
 * at null.
 */
namespace Race_Hub_Scripts.Services.Helpers
{
	public class AnalogSettingsIni
	{
		public int CalibrationMax = -1;
		public int CalibrationMin = -1;
		public int DeadzoneMax = -1;
		public int DeadzoneMin = -1;
		public int Mode = -1;
		public int PinNumber;
		public byte[,] ResponseCurve;
		public bool ResponseCurveActive;
	}
}
