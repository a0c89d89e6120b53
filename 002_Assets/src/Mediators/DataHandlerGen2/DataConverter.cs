/*
 * Converts values between a front-end form used by the UI and a back-end form used by the device.
 * DataConverterNormalized maps a back-end int inside a configurable min/max range to a normalized
 * float and back, using NormalizationUtil. DataConverterPassthrough returns every value unchanged.
 * The empty base class exists so DataHandlerGen2ReturnObject can constrain its converter type to
 * these classes.
 */
namespace Mediators.DataHandlerGen2
{
    public abstract class DataConverterBase
    {
    }

    public class DataConverterNormalized : DataConverterBase
    {
        private int minValueBackEnd;
        private int maxValueBackEnd;

        /// <summary>
        /// The range given here is read on every conversion, so the setters below change the
        /// results of all later calls, including calls made through delegates already bound to this
        /// instance.
        /// </summary>
        public DataConverterNormalized(int minValueBackEnd, int maxValueBackEnd)
        {
            this.minValueBackEnd = minValueBackEnd;
            this.maxValueBackEnd = maxValueBackEnd;
        }

        public int ConvertFrontEndToBackEnd(float frontEndValue)
        {
            return ConvertFrontEndToBackEndInternal(frontEndValue);
        }

        public float ConvertBackEndToFrontEnd(int backEndValue)
        {
            return ConvertBackEndToFrontEndInternal(backEndValue);
        }

        private int ConvertFrontEndToBackEndInternal(float frontEndValue)
        {
            // GetRawValue scales the normalized value into the back-end range, and the cast to int
            // drops any fractional part. The final true argument is passed through as given.
            return (int)NormalizationUtil.GetRawValue(frontEndValue, minValueBackEnd, maxValueBackEnd, true);
        }

        private float ConvertBackEndToFrontEndInternal(int backEndValue)
        {
            return NormalizationUtil.GetNormalizedValue(backEndValue, minValueBackEnd, maxValueBackEnd);
        }

        /// <summary>
        /// Setting min and max together avoids an intermediate state where only one bound has
        /// changed. That state could leave min above max between SetMinValue and SetMaxValue calls.
        /// </summary>
        public void SetMinMaxValues(int minValueBackEnd, int maxValueBackEnd)
        {
            this.minValueBackEnd = minValueBackEnd;
            this.maxValueBackEnd = maxValueBackEnd;
        }

        public void SetMinValue(int minValueBackEnd)
        {
            this.minValueBackEnd = minValueBackEnd;
        }

        public void SetMaxValue(int maxValueBackEnd)
        {
            this.maxValueBackEnd = maxValueBackEnd;
        }
    }

    public class DataConverterPassthrough : DataConverterBase
    {
        /// <summary>
        /// Front-end and back-end types are the same T, so this converter suits values that the UI
        /// and the device share directly.
        /// </summary>
        public T ConvertFrontEndToBackEnd<T>(T frontEndValue)
        {
            return frontEndValue;
        }

        public T ConvertBackEndToFrontEnd<T>(T backEndValue)
        {
            return backEndValue;
        }
    }
}
