using System;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat;
using Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// Wreckfest 2 over UDP: with Wreckfest 2 the sim that runs, the receiver listens on the port the program's setting
    /// names and the WF_2 reader turns the game's main packets, sent to 127.0.0.1, into the session (a deathmatch runs
    /// on time: time left), track, gear (sent from reverse 0) and RPM; the game paused, the connection shows paused and
    /// the paused packets are not read.
    /// </summary>
    [Collection("GlobalSimData")]
    public class Wreckfest2ReaderTests
    {
        /// <summary>
        /// A main packet. Only the status flags and the gear differ between the two the test sends.
        /// </summary>
        private static byte[] Packet(GameStatusFlags status, byte gear)
        {
            var main = new Main
            {
                header = new Header { signature = 1869769584, packetType = PacketType.PACKET_TYPE_MAIN, statusFlags = status, sessionTime = 70000, raceTime = 60000 },
                playerStatusFlags = PlayerStatusFlags.PLAYER_STATUS_IN_RACE | PlayerStatusFlags.PLAYER_STATUS_PHYSICS_RUNNING,
                session = new Session { trackId = "loop", trackName = "Speedway Loop", trackLength = 900, gameMode = GameMode.GAME_MODE_DEATHMATCH, eventLength = 300 },
                participantPlayerInfo = new ParticipantInfo { participantIndex = 2, carId = "hatch:1", carName = "Hatch", playerName = "Player" },
                participantPlayerLeaderboard = new ParticipantLeaderboard { position = 1, lapCurrent = 1, health = 80 },
                carPlayer = new CarPlayer
                {
                    driveline = new Driveline { gear = gear, gearMax = 6, speed = 20 },
                    engine = new Engine { rpm = 4500, rpmMax = 7000, rpmRedline = 6500, tempWater = 363.15f },
                    tires = new Tire[4],
                },
            };
            return StructUtil.Serialize(main);
        }

        [Fact]
        public void TheReaderTurnsMainPacketsIntoSessionGearAndRpmAndSkipsThemWhilePaused()
        {
            // Racing packets send gear 3 and paused ones gear 6, so a paused packet that was read
            // would change the gear shown.
            byte[] racing = Packet(GameStatusFlags.GAME_STATUS_IN_RACE, 3);
            byte[] paused = Packet(GameStatusFlags.GAME_STATUS_IN_RACE | GameStatusFlags.GAME_STATUS_PAUSED, 6);

            using var game = UdpGame.Start(Sim_ID.WF_2, 21100, names => new WF_2(names));
            // The gear is sent with reverse as 0, so 3 sent shows as 2. Both the gear and the
            // connected state must show before the asserts run.
            game.SendUntil(() => GlobalSimData.GetGear() == 2 && GlobalData.ConnectionInfo == ConnectionState.Connected, racing);

            Assert.Equal(2, GlobalSimData.GetGear());
            Assert.Equal(4500, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM)).val);
            Assert.Equal("Speedway Loop", GlobalSimData.GetValue_DataDictionary(KeyShort.Track));
            // The deathmatch game mode shows as the session name.
            Assert.Equal("Deathmatch", GlobalSimData.GetValue_DataDictionary(KeyShort.Session));
            // eventLength 300 s less raceTime 60000 ms leaves 240000 ms.
            Assert.Equal(240000, ((CustomTimes)GlobalSimData.GetValue_DataDictionary(KeyShort.TimeLeft)).totalTimeInMS);

            // The same receiver and reader go on. The loop ends once the connection shows paused.
            game.SendUntil(() => GlobalData.ConnectionInfo == ConnectionState.Paused, paused);

            Assert.Equal(ConnectionState.Paused, GlobalData.ConnectionInfo);
            // Still 2, not the 5 that the paused packets' gear 6 would give, so they were not
            // read.
            Assert.Equal(2, GlobalSimData.GetGear());
        }
    }
}
