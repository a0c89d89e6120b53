/*
 * A record copy of one variant's calibration range, padding and start scale; being a record, two
 * instances compare equal when all their fields match.
 */
namespace Mediators.Pedals
{
    /// <summary>
    /// Calibration range a pedal's calibration works in, taken from the calibration values of its variant.
    /// </summary>
    public record PedalCalibrationRangeInfo
    {
        public float CalibrationRangeMin;
        public float CalibrationRangeMax;

        /// <summary>
        /// Float here though the container holds an int; the constructor widens it.
        /// </summary>
        public float CalibrationRangeNeeded;
        public ushort CalibrationPaddingMinVal;
        public ushort CalibrationPaddingMaxVal;

        public float CalibrationStartRangeScale;

        /// <summary>
        /// Leaves every field zero, including CalibrationStartRangeScale, which the container
        /// defaults to 1.
        /// </summary>
        public PedalCalibrationRangeInfo()
        {
        }

        /// <summary>
        /// The container must not be null.
        /// </summary>
        public PedalCalibrationRangeInfo(CalibrationValuesContainer calibrationValuesContainer)
        {
            CalibrationRangeMin = calibrationValuesContainer.CalibrationRangeMin;
            CalibrationRangeMax = calibrationValuesContainer.CalibrationRangeMax;
            CalibrationRangeNeeded = calibrationValuesContainer.CalibrationRangeNeeded;
            CalibrationPaddingMinVal = calibrationValuesContainer.CalibrationPaddingMinVal;
            CalibrationPaddingMaxVal = calibrationValuesContainer.CalibrationPaddingMaxVal;
            CalibrationStartRangeScale = calibrationValuesContainer.CalibrationStartRangeScale;
        }
    }
}
