using Race_Hub_Scripts.Services.Analog;

namespace Mediators.Pedals
{
    /// <summary>
    /// Calibration range of a pedal of one mechanical variant: the range the travel must cover in calibration,
    /// where it starts, and the padding kept at both ends.
    /// </summary>
    [System.Serializable]
    public class CalibrationValuesContainer
    {
        public float CalibrationRangeMin;
        public float CalibrationRangeMax;

        public int CalibrationRangeNeeded;
        public float CalibrationStartRangeScale = 1.0f;

        public ushort CalibrationPaddingMinVal;
        public ushort CalibrationPaddingMaxVal;

        public PedalPosition PedalPosition;
    }
}
