using System;
using Race_Hub_Scripts.Services.IXNENOR;
using RaceHub.Stubs.Devices;
using Xunit;

namespace RaceHub.Tests.Services
{
    [Collection("Engine")]
    public class RaceLcdPartitionRulesTests
    {
        [Theory]
        [InlineData("intact", true)]
        [InlineData("second copy left while writing", false)]   // its write state is not ok
        [InlineData("second copy of another date", false)]      // the copies were last modified at other times
        [InlineData("older protocol", false)]                   // both tables of version 0.1.0, below the 0.2.0 the program reads
        [InlineData("no table", false)]
        public void TheRawPartitionIsTakenOnlyWhenBothTableCopiesAreSoundAndAgree(string card, bool taken)
        {
            using var usb = new RaceLcdOnUsb();
            var lcd = usb.StandIn;
            lcd.FormatRawPartition(Guid.NewGuid(), new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc));
            // One file is added so that the table of contents has an entry to report.
            lcd.AddRawFile("AC_1", "gci", new byte[100], 480, 272);
            switch (card)
            {
                // Byte 14 of the sector after the second copy's start is set to 1, the state named
                // in that case.
                case "second copy left while writing": lcd.Sectors[StandInRaceLCD.SecondPartition + 1][14] = 1; break;
                // A date one day later is written at byte 38 of the second copy's first sector, so
                // the two copies' dates differ.
                case "second copy of another date": StandInRaceLCD.DateBytes(new DateTime(2024, 5, 2)).CopyTo(lcd.Sectors[StandInRaceLCD.SecondPartition], 38); break;
                // Both copies get the same changed byte 25, so they still agree with each other
                // and only their version is below the minimum.
                case "older protocol": lcd.Sectors[StandInRaceLCD.FirstPartition][25] = lcd.Sectors[StandInRaceLCD.SecondPartition][25] = 1; break;
                case "no table": lcd.Sectors.Remove(StandInRaceLCD.FirstPartition); lcd.Sectors.Remove(StandInRaceLCD.SecondPartition); break;
            }
            var sdCard = usb.Device.sdCardService;
            sdCard.SetSyncing(true);

            // 0.2.0 is the lowest table version the read accepts.
            var info = PartitionFunctions.Read_Raw_Partition_Info(sdCard, new Version(0, 2, 0));

            Assert.Equal(taken, info.OK);
            if (taken)
            {
                Assert.Equal((StandInRaceLCD.FirstPartition, StandInRaceLCD.SecondPartition), (info.Sect_1.ThisPartitionAddress, info.Sect_1.OtherPartitionAddress));
                // The table of contents starts two sectors after the first copy, and its last
                // entry index 0 is the single file added.
                Assert.Equal((StandInRaceLCD.FirstPartition + 2, 0), (info.Sect_2.TOC_Address, info.Sect_2.Last_TOC_Entry)); // one file
            }
        }
    }
}
