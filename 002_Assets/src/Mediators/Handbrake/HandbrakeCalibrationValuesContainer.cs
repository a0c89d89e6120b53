/*
 * Holds handbrake calibration settings in two shapes: a serializable class that Unity can store
 * together with a pedal position, and a record with the same range, padding and scale values. The
 * record is either created empty or filled by copying those values from a pedal calibration
 * container.
 */
using Race_Hub_Scripts.Services.Analog;
using UnityEngine;

namespace Mediators.Handbrake
{
    [System.Serializable]
    public class HandbrakeCalibrationValuesContainer
    {
        public float CalibrationRangeMin;
        public float CalibrationRangeMax;

        public int CalibrationRangeNeeded;
        /// <summary>
        /// New instances start this at 1.0, while every other numeric field starts at zero.
        /// </summary>
        public float CalibrationStartRangeScale = 1.0f;

        public ushort CalibrationPaddingMinVal;
        public ushort CalibrationPaddingMaxVal;

        public PedalPosition PedalPosition;
    }

    public record HandbrakeCalibrationRangeInfo
    {
        public float CalibrationRangeMin;
        public float CalibrationRangeMax;

        public float CalibrationRangeNeeded;
        public ushort CalibrationPaddingMinVal;
        public ushort CalibrationPaddingMaxVal;

        public float CalibrationStartRangeScale;

        public HandbrakeCalibrationRangeInfo()
        {
        }

        /// <summary>
        /// Copies six values field by field. The record keeps no pedal position, and it holds the
        /// needed range as a float where the serializable class uses an int.
        /// </summary>
        public HandbrakeCalibrationRangeInfo(Pedals.CalibrationValuesContainer calibrationValuesContainer)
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
