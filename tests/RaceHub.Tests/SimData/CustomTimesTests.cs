/*
 * Checks how CustomTimes renders lap, delta and time-left values as display text: cut rather than
 * rounded at fewer decimals, dashes when no time is known, a sign on deltas, and an hour prefix
 * past sixty minutes.
 */
using Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// How the times that GlobalSimData holds (lap, sector, delta, time left) are shown on the displays.
    /// </summary>
    public class CustomTimesTests
    {
        [Fact]
        public void ALapTimeShownWithFewerDecimalsIsCutNotCarriedIntoAWrongDigit()
        {
            // 83.95 s at one decimal must show 1:23.9 and 83.995 s at two must show 1:23.99; a
            // rounding formatter would give 1:24.0 and 1:24.00.
            Assert.Equal("1:23.9", new CustomTimes(83.95, false, 1).ToString());
            Assert.Equal("1:23.99", new CustomTimes(83.995, false, 2).ToString());
            Assert.Equal("1:23.9", new CustomTimes(83.95, false, 1).ToString(8, 1));
        }

        [Fact]
        public void ATimeAHairUnderAWholeSecondCarriesIntoTheSecond()
        {
            // At the default three decimals, 83.9996 s is expected to become 1:24.000, carrying
            // into the seconds.
            Assert.Equal("1:24.000", new CustomTimes(83.9996).ToString());
        }

        [Fact]
        public void ATimeNotYetKnownShowsDashes()
        {
            Assert.Equal("-:--.---", new CustomTimes(TimeType.isLap).ToString());
            Assert.Equal("-.---", new CustomTimes(TimeType.isdelta).ToString());
        }

        [Fact]
        public void ADeltaShowsItsSign()
        {
            Assert.Equal("-0.250", new CustomTimes(-0.25, false, 3, true).ToString());
            Assert.Equal("+0.250", new CustomTimes(0.25, false, 3, true).ToString());
        }

        [Fact]
        public void ATimeLeftOverAnHourShowsHoursMinutesAndSeconds()
        {
            // 3725.5 s is 1 h, 2 min and 5.5 s.
            Assert.Equal("1h02:05.5", new CustomTimes(3725.5, false, 1).ToString());
        }
    }
}
