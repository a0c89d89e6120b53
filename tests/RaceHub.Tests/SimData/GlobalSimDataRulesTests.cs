/*
 * Drives the static GlobalSimData directly, with no reader: each rules test clears it, adds the
 * drivers and feeds sectors, laps, time left or flags through its methods, then reads back bests,
 * counts and derived times. The last tests turn personal-best records into bytes and back, then
 * start and stop a UDP playback of a zipped recording made in a temp folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// The rules of GlobalSimData that the readers feed and the displays, LEDs and layouts read: laps, sectors,
    /// personal bests, time left and flags. GlobalSimData is static: the tests of it run one after another.
    /// </summary>
    [Collection("GlobalSimData")]
    public class GlobalSimDataRulesTests
    {
        /// <summary>
        /// Clear's second argument tells whether the game sends other cars' data; here it is off.
        /// </summary>
        private static void Session(int sectors)
        {
            GlobalSimData.Clear(sectors, false);
            GlobalSimData.AddDriver(1, 0, 1000);
            GlobalSimData.SetPlayerID(1);
        }

        /// <summary>
        /// Only sectors 1 and 2 are given; the last sector comes from the lap time, as the tests
        /// below show, for example 92.0 − 30 − 31 = 31.
        /// </summary>
        private static void Lap(int lapNumber, double s1, double s2, double lap, bool invalid = false, int driverID = 1)
        {
            GlobalSimData.AddCurrentSector(driverID, new CustomTimes(s1), 1);
            GlobalSimData.AddCurrentSector(driverID, new CustomTimes(s2), 2);
            GlobalSimData.AddLap(driverID, new CustomTimes(lap, invalid), lapNumber);
        }

        [Fact]
        public void ThePersonalBestLapIsTheFastestValidLap()
        {
            Session(3);
            Lap(1, 30, 31, 92.0);
            Lap(2, 30, 30, 90.5);
            Lap(3, 29, 30, 89.0, invalid: true);
            Lap(4, 30, 30, 91.0);

            // Four laps added give a count of 5, because the lap being driven after lap 4 counts
            // too.
            Assert.Equal(5, GlobalSimData.GetDriversLapCount(1));
            Assert.Equal(2, GlobalSimData.GetPlayerBestLapNum());
            // Lap 3's 89.0 is faster but invalid, so lap 2's 90.5 is the best.
            Assert.Equal(90500, GlobalSimData.GetPlayerBestLaptime().totalTimeInMS);
        }

        [Fact]
        public void TheLastSectorIsTheLapLessTheSectorsBeforeItAndBestSectorsComeFromAnyLap()
        {
            Session(3);
            Lap(1, 30.0, 31.0, 92.0);
            Lap(2, 29.5, 31.5, 91.5);

            // Lap 1's third sector: 92.0 − 30.0 − 31.0 = 31.0.
            Assert.Equal(31000, GlobalSimData.GetSectortime(1, 1, 3).totalTimeInMS);
            Assert.Equal(29500, GlobalSimData.GetPlayerBestSectorTime(1).totalTimeInMS);
            Assert.Equal(31000, GlobalSimData.GetPlayerBestSectorTime(2).totalTimeInMS);
            // Sector 3 is 31.0 on lap 1 and 91.5 − 29.5 − 31.5 = 30.5 on lap 2, so lap 2's value
            // is the best.
            Assert.Equal(30500, GlobalSimData.GetPlayerBestSectorTime(3).totalTimeInMS);
        }

        [Fact]
        public void WhereTheGameGivesNoSectorTimesASectorEndsWhenTheCarEntersTheNext()
        {
            Session(3);
            GlobalSimData.UpdateCurrentLapTime(1, new CustomTimes(10.0), 1, 0.1);
            // addSector closes the sector being left at the lap time given: entering sector 2 at
            // 31.2 s makes sector 1 31.2 s, and entering sector 3 at 62.0 s makes sector 2 62.0 −
            // 31.2 = 30.8 s.
            GlobalSimData.UpdateCurrentLapTime(1, new CustomTimes(31.2), 2, 0.35, addSector: true);
            GlobalSimData.UpdateCurrentLapTime(1, new CustomTimes(62.0), 3, 0.7, addSector: true);

            Assert.Equal(31200, GlobalSimData.GetSectortime(1, 0, 1).totalTimeInMS);
            Assert.Equal(30800, GlobalSimData.GetSectortime(1, 0, 2).totalTimeInMS);
            Assert.Equal(3, GlobalSimData.GetDriversInSector(1));
        }

        [Fact]
        public void ALapTimeTheGameCorrectsLaterReplacesTheLastSectorAndTheBestLap()
        {
            Session(3);
            Lap(1, 30, 31, 95.0);
            Lap(2, 30, 30, 92.0);

            // Lap 1 becomes 90.5. Its third sector, 95 − 61 = 34 before, is now 90.5 − 61 = 29.5,
            // and lap 1 now beats lap 2's 92.0.
            GlobalSimData.iRacingReplaceLap(1, new CustomTimes(90.5), 1);

            Assert.Equal(29500, GlobalSimData.GetSectortime(1, 1, 3).totalTimeInMS);
            Assert.Equal(1, GlobalSimData.GetPlayerBestLapNum());
            Assert.Equal(90500, GlobalSimData.GetPlayerBestLaptime().totalTimeInMS);
        }

        [Fact]
        public void TimeLeftIsKeptWithoutDecimals()
        {
            Session(1);
            GlobalSimData.UpdateTimeLeft(new CustomTimes(65.4));

            var timeLeft = (CustomTimes)GlobalSimData.GetValue_DataDictionary(KeyShort.TimeLeft);
            // The milliseconds keep the 0.4 s, while dec reads 0.
            Assert.Equal(65400, timeLeft.totalTimeInMS);
            Assert.Equal(0, timeLeft.dec);
        }

        [Fact]
        public void InATimedRaceTheLapsStillToDriveComeFromTheTimeLeftAndTheAverageLap()
        {
            Session(1);
            GlobalSimData.CarTrackSessionChange("Test", "car", "track", "Race");
            GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(600.0)));
            Lap(1, 30, 30, 90);
            Lap(2, 30, 30, 90);

            GlobalSimData.UpdateTimeLeft(new CustomTimes(200.0));

            GlobalData.SetConnectionState(ConnectionState.Connected);
            // 200 s left at 90 s a lap, on the line: two more laps after the one being driven
            Assert.Equal("3/5", GlobalSimData.GetValue_Player_InfoDict(KeyShort.Laps));
        }

        /// <summary>
        /// With the flag off, the other car's laps are still added but give no session best, which
        /// reads 0.
        /// </summary>
        [Theory]
        [InlineData(true, 89500)]   // the game sends the other cars' data
        [InlineData(false, 0)]      // it sends the player's car only: no session best
        public void TheSessionBestLapIsTheFastestValidLapOfAnyDriver(bool opponentsData, int sessionBestMs)
        {
            GlobalSimData.Clear(3, opponentsData);
            GlobalSimData.AddDriver(1, 0, 1000);
            GlobalSimData.SetPlayerID(1);
            GlobalSimData.AddDriver(2, 0, 1000);
            Lap(1, 30, 30, 91.0);
            Lap(1, 29, 30, 89.5, driverID: 2);
            Lap(2, 29, 29, 88.0, invalid: true, driverID: 2);

            // Driver 2's 88.0 is invalid, so its 89.5 is the session best when other cars' data is
            // sent.
            Assert.Equal(sessionBestMs, GlobalSimData.GetSessionBestLapTime().totalTimeInMS);
            // The player's best is their own 91.0 in both cases.
            Assert.Equal(91000, GlobalSimData.GetPlayerBestLaptime().totalTimeInMS);
        }

        // The player's 88.0 lap (its sectors 29 and 29) is the class best; the game takes it back (a flashback): the class best is
        // again the other GT3 car's 90.0 lap (its sectors 30 and 30)
        [Fact]
        public void WhenTheClassBestIsTakenBackTheClassBestIsTheNextBestOfTheClass()
        {
            GlobalSimData.Clear(3, true);
            GlobalSimData.AddDriver(1, 0, 1000, "GT3");
            GlobalSimData.SetPlayerID(1);
            GlobalSimData.AddDriver(2, 0, 1000, "GT3");
            Lap(1, 30, 30, 90.0, driverID: 2);
            Lap(1, 29, 29, 88.0);

            // After the player's sector is removed, the class value read falls back to driver 2's
            // 30.0 s.
            GlobalSimData.RemoveSector(1, 1, 1);
            Assert.Equal(30000, ((CustomTimes)GlobalSimData.GetValue_DataDictionary(KeyShort.ClassFastestS1 + 1)).totalTimeInMS);

            // With the player's lap 1 removed, the class best lap is driver 2's 90.0.
            GlobalSimData.RemoveLaps(1, 1);
            Assert.Equal(90000, ((CustomTimes)GlobalSimData.GetValue_DataDictionary(KeyShort.ClassBestLaptime)).totalTimeInMS);
        }

        [Fact]
        public void FlagsShowOnlyWhileTheGameIsConnected()
        {
            Session(1);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);

            GlobalData.SetConnectionState(ConnectionState.Connected);
            Assert.True(GlobalSimData.GetValue_FlagDictionary(FIA_Flags.YellowFlag));
            // A flag that was never set reads false.
            Assert.False(GlobalSimData.GetValue_FlagDictionary(FIA_Flags.BlueFlag));

            GlobalData.SetConnectionState(ConnectionState.Off);
            // Yellow is still set in the dictionary but reads false once the connection is Off.
            Assert.False(GlobalSimData.GetValue_FlagDictionary(FIA_Flags.YellowFlag));
        }

        [Fact]
        public void APersonalBestFileOfATrackWithANonAsciiNameIsReadBack()
        {
            // "ü" is outside ASCII, so the header's strings must survive ToByteArray and GetHeader
            // with non-ASCII text.
            var header = new PersonalBestData.PB_HeaderObject { type = "LapData", trackID = "Nürburgring", sessionType = "Race" };

            PersonalBestData.PB_HeaderObject read = PersonalBestData.GetHeader(PersonalBestData.ToByteArray(header));

            // The null-conditional turns a header that fails to read into a failed comparison
            // instead of an exception.
            Assert.Equal("Nürburgring", read?.trackID);
        }

        [Fact]
        public void APersonalBestLapDataFileWithoutALapTimeGivesBackItsData()
        {
            // No lap time is set on the object; its three times, 0, 1000 and 2000 ms, must come
            // back unchanged.
            byte[] file = PersonalBestData.PBestLapDataToBytes(new PersonalBestData.PB_LapDataObject
            {
                header = new PersonalBestData.PB_HeaderObject { type = "LapData", trackID = "Spa", sessionType = "Race" },
                dataObjectNoHeader = new PersonalBestData.DataObjectNoHeader { unit = PersonalBestData.Unit.meters, resolution = 5, timesInMS = new[] { 0, 1000, 2000 } },
            });

            Assert.Equal(new[] { 0, 1000, 2000 }, PersonalBestData.LoadLapData(file)?.dataObjectNoHeader.timesInMS);
        }

        // A recording played back and stopped by the user while it plays: the playback's worker ends, and its end stops the playback
        // once more (GlobalData.StopUDPPlayBack). The test's context runs that end and fails the test on an error in it.
        [Fact]
        public void APlaybackStoppedWhileItPlaysStopsWithoutAnError()
        {
            string folder = Path.Combine(Path.GetTempPath(), "racehub-playback-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "recording"));
            using (var bin = new BinaryWriter(File.Create(Path.Combine(folder, "recording", "frames.bin"))))
                for (int frame = 0; frame < 600; frame++) { bin.Write(4); bin.Write(frame); }
            // Without the base-directory option, frames.bin sits at the archive's root.
            ZipFile.CreateFromDirectory(Path.Combine(folder, "recording"), Path.Combine(folder, "recording.zip"));

            GlobalData.StartUDPPlayBack(Sim_ID.F1_2023, Path.Combine(folder, "recording.zip"));
            Assert.Equal(Sim_ID.F1_2023, GlobalData.playBackSim);
            // Stopped right after it starts; playBackSim goes from F1_2023 back to None.
            GlobalData.StopUDPPlayBack();

            Assert.Equal(Sim_ID.None, GlobalData.playBackSim);
            Directory.Delete(folder, true);
        }
    }
}
