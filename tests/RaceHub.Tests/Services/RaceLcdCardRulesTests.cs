/*
 * Checks three helpers of the card code by calling them with fixed inputs: packing a UTC date into
 * four bytes and rebuilding it, splitting a file name into a tag and a number, and mapping a tag
 * to its game. No device or shared state is involved.
 */
using System;
using Race_Hub_Scripts.Services.IXNENOR;
using Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace RaceHub.Tests.Services
{
    public class RaceLcdCardRulesTests
    {
        [Fact]
        public void CardDate_KeepsYearDayAndSecondInFourBytes()
        {
            var date = new DateTime(2024, 12, 31, 23, 59, 58, DateTimeKind.Utc);
            byte[] bytes = DateFunctions.getBytesFromDateTime(date);

            Assert.Equal(4, bytes.Length);
            Assert.Equal(24, bytes[3] >> 1); // year since 2000 in the upper 7 bits
            // The date is rebuilt twice, once from the four bytes and once from the timestamp
            // form, and each must give back the same instant to the second.
            Assert.Equal(date, DateFunctions.Reconstruct_Date(bytes).ToUniversalTime());
            Assert.Equal(date, DateFunctions.Reconstruct_Date(DateFunctions.getTimestampFromDateTime(date)).ToUniversalTime());
        }

        [Fact]
        public void FileName_GivesTagAndNumber()
        {
            Assert.Equal(Tuple.Create("font", 3), FileNameHelpers.GetTag("font3", true));
            Assert.Equal(Tuple.Create("font", 12), FileNameHelpers.GetTag("Font_12.gci", true));
            // A long number is cut to its first five digits here: 123456789 gives 12345.
            Assert.Equal(Tuple.Create("BGI", 12345), FileNameHelpers.GetTag("BGI123456789", true));
            // Without the true argument no number is read, so "AC_1" gives the tag "AC_" with 0.
            Assert.Equal(Tuple.Create("AC_", 0), FileNameHelpers.GetTag("AC_1"));
        }

        [Fact]
        public void FileTag_NamesItsGame()
        {
            Assert.Equal(Sim_ID.AC, FileNameHelpers.GetID("AC_"));
            Assert.Equal(Sim_ID.F1_2015, FileNameHelpers.GetID("F1_15-"));
            // A tag that names no game gives Sim_ID.None rather than an exception.
            Assert.Equal(Sim_ID.None, FileNameHelpers.GetID("font"));
        }
    }
}
