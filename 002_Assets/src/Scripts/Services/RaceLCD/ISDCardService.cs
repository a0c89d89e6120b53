/*
 * Reads and writes the analog mode and the calibration limits for each pin; setters take ushort
 * limits and return a bool.
 */
namespace QuavaVex.Services.RaceLCD {
    public interface ISDCardService {
        int GetAnalogMode(int pinNum);
        int GetCalibrationMax(int pinNum);
        bool SetCalibrationMax(int pinNum, ushort Value);
        bool SetCalibrationMin(int pinNum, ushort Value);
        bool SetAnalogMode(int pinNum, int mode);
    }
}
