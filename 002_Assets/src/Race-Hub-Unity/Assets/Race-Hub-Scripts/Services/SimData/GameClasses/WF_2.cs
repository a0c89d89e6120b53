/*
 * Turns the UDP telemetry packets of one racing sim into updates of the shared GlobalSimData
 * model, on a polling loop that runs as long as the game process is alive. The constructor owns
 * the loop and hands each raw packet to ProcessPacket. ProcessPacket checks the common header,
 * then parses the packet into the struct for its type and sends it to a matching Process method.
 * The main packet drives session setup and player car data. Leaderboard, timing and sector packets
 * share several queues so that a lap or sector time is only written once the game reports it.
 */
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

using UDP = Race_Hub_Scripts.Services.SimData.UDP;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Must run on its own thread, because the constructor does not return until the game process
    /// stops. The received structs and the queue dictionaries are shared by every Process method,
    /// so the order in which packet types arrive changes what gets recorded.
    /// </summary>
    public class WF_2
    {
        /// <summary>
        /// Header of the last packet that passed the signature check. ProcessMain reads its status
        /// flags for the multiplayer test.
        /// </summary>
        private Header header;
        private Main main;
        /// <summary>
        /// Each isValid flag turns true once a packet of that type has been parsed since the last
        /// reset. ProcessParticipantsInfo refuses to run until both the main and the leaderboard
        /// flags are set.
        /// </summary>
        private bool isValidmain;
        private ParticipantsDamage participantsDamage;
        private bool isValidparticipantsDamage;
        private ParticipantsInfo participantsInfo;
        private bool isValidparticipantsInfo;
        private ParticipantsLeaderboard participantsLeaderboard;
        private bool isValidparticipantsLeaderboard;
        private ParticipantsMotion participantsMotion;
        private bool isValidparticipantsMotion;
        private ParticipantsTiming participantsTiming;
        private bool isValidparticipantsTiming;
        private ParticipantsTimingSectors participantsTimingSectors;
        private bool isValidparticipantsTimingSectors;
        /// <summary>
        /// Driver index mapped to leaderboard position, filled only for drivers that are no longer
        /// racing. It is rebuilt from scratch on every leaderboard packet.
        /// </summary>
        private Dictionary<int, int> posDictionary;
        /// <summary>
        /// Leaderboard position mapped to driver index, covering every active driver. It is rebuilt
        /// from scratch on every leaderboard packet.
        /// </summary>
        private ConcurrentDictionary<int, int> overallPosDictionary;
        private int playerIndex = -1;
        /// <summary>
        /// Driver index mapped to the sector number (1 or 2) whose time is still waiting to arrive
        /// in a sector-timing packet.
        /// </summary>
        private Dictionary<int, int> sectorTimesToAdd;
        /// <summary>
        /// Driver index mapped to the lap number that ProcessParticipantsLeaderboard has detected
        /// as completed but that has not yet been written with AddLap.
        /// </summary>
        private Dictionary<int, int> lapTimesToAdd;
        /// <summary>
        /// Driver index mapped to the lap number that was added as Unconfirmed. The entry stays
        /// until the game's timing data catches up and the lap can be replaced with its real time.
        /// </summary>
        private Dictionary<int, int> lapTimesToConfirm;
        /// <summary>
        /// These two fields hold the header times of the previous packet. If either time goes
        /// backwards, the session is treated as new and all data is reset.
        /// </summary>
        private int lastSessionTime;
        private int lastRaceTime;
        /// <summary>
        /// Race time of the last main packet that arrived without the green marshal flag. It is
        /// used to show the green flag for only a short window after the flag appears.
        /// </summary>
        private int lastGreenFlagchange;
        /// <summary>
        /// Set by Reset_All_Data and cleared by ProcessMain once session setup has run. While it is
        /// true, further resets are skipped and the next usable main packet performs the setup.
        /// </summary>
        private bool isReset;
        /// <summary>
        /// Set only at the end of a fully processed main packet. It makes ProcessPacket raise
        /// OnSimDataUpdated once for that packet.
        /// </summary>
        private bool refreshLCD;
        private string Session;
        private double TrackSize;
        private bool offLine;
        /// <summary>
        /// True only in the Banger game mode. It gates all lap and sector bookkeeping.
        /// </summary>
        private bool hasLapTimes;
        private int sectorCount;
        private LastValues lastValues;
        /// <summary>
        /// Starts as true and is set to true by any packet that shows the game is not in live play.
        /// Only a main packet that is processed to the end sets it back to false.
        /// </summary>
        private bool isPaused;
        private Sim_ID simID = Sim_ID.WF_2;
        private SimTickUtil simTickUtil = new SimTickUtil();

        /// <summary>
        /// Blocks in a receive loop for as long as SimConnect reports one of the given processes as
        /// running. An empty poll sleeps for 1 ms. After 2000 ms with no data while unpaused, the
        /// connection is marked Paused. After every processed packet, the connection state is
        /// matched to isPaused and the idle timer is restarted. Exceptions are recorded and the
        /// loop keeps going.
        /// </summary>
        public WF_2(List<string> ProcessNames)
        {
            isReset = false;
            refreshLCD = false;
            isPaused = true;
            // Called while isReset is still false, so the early-return guard in Reset_All_Data
            // does not skip this first clear.
            Reset_All_Data();
            var lastUpdateTime = Environment.TickCount;
            // simTickUtil.NewTickSleep paces each pass of the loop before the next receive.
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                simTickUtil.NewTickSleep();
                try
                {
                    // GetData returns a batch of raw datagrams, or null when nothing is waiting.
                    // The whole batch is handled within one pass of the loop.
                    var work = UDP.Receive.GetData();
                    if (work == null)
                    {
                        // Example: the last packet arrived at tick 10000. At tick 12001, 10000 +
                        // 2000 < 12001 holds, so the connection turns Paused. The state is only
                        // written when it actually changes.
                        if (!isPaused && lastUpdateTime + 2000 < Environment.TickCount)
                        {
                            isPaused = true;
                            if (GlobalData.ConnectionInfo != ConnectionState.Paused)
                            {
                                GlobalData.SetConnectionState(ConnectionState.Paused);
                            }
                        }
                        Thread.Sleep(1);
                        continue;
                    }
                    foreach (var rData in work)
                    {
                        ProcessPacket(rData);
                        // isPaused reflects the packet just processed, so a batch that mixes
                        // paused and live packets can switch the connection state more than once.
                        if (isPaused)
                        {
                            if (GlobalData.ConnectionInfo != ConnectionState.Paused)
                            {
                                GlobalData.SetConnectionState(ConnectionState.Paused);
                            }
                        }
                        else
                        {
                            if (GlobalData.ConnectionInfo != ConnectionState.Connected)
                            {
                                GlobalData.SetConnectionState(ConnectionState.Connected);
                            }
                        }
                        lastUpdateTime = Environment.TickCount;
                    }
                }
                catch (Exception e)
                { GlobalSimData.AddException(e); }
            }
            // Clears the shared model with one sector and no sector ends once the game process is
            // gone.
            GlobalSimData.Clear(1, false, null);
        }

        /// <summary>
        /// Parses the header first, then drops packets whose signature does not match, resets on a
        /// time rollback, and stops at any game state other than live racing. Only after these
        /// checks does it parse the full struct for the packet type and dispatch it. Exceptions are
        /// recorded and do not reach the receive loop.
        /// </summary>
        private void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes == null)
            {
                return;
            }
            try
            {
                // The header is read from the same bytes that are later parsed as the full packet
                // struct, so every packet type starts with this header layout.
                header = ByteCaster.GetStructure<Header>(receiveBytes);
                if (header.signature != 1869769584)
                {
                    return;
                }
                // Going backwards in either session time or race time means a restart or a new
                // session. Reset_All_Data runs before the new times are stored, so the comparison
                // always uses the previous packet's values.
                if (header.sessionTime < lastSessionTime || header.raceTime < lastRaceTime)
                {
                    Reset_All_Data();
                }
                lastSessionTime = header.sessionTime;
                lastRaceTime = header.raceTime;

                // Paused, replay, spectate and "not in race" all mark the data as paused and stop
                // here. Because of this, no packet of any type updates drivers in these states.
                if (header.statusFlags.HasFlag(GameStatusFlags.GAME_STATUS_PAUSED))
                {
                    isPaused = true;
                    return;
                }
                if (header.statusFlags.HasFlag(GameStatusFlags.GAME_STATUS_REPLAY))
                {
                    isPaused = true;
                    return;
                }
                if (header.statusFlags.HasFlag(GameStatusFlags.GAME_STATUS_SPECTATE))
                {
                    isPaused = true;
                    return;
                }
                if (!header.statusFlags.HasFlag(GameStatusFlags.GAME_STATUS_IN_RACE))
                {
                    isPaused = true;
                    return;
                }
                // Once a main packet has shown the "other" game mode, every non-main packet is
                // ignored. Main packets still get through, so they can detect a change of mode.
                if (header.packetType != PacketType.PACKET_TYPE_MAIN)
                {
                    if (isValidmain)
                    {
                        if (main.session.gameMode == GameMode.GAME_MODE_OTHER)
                        {
                            return;
                        }
                    }
                }
                // Each case stores the parsed struct and its isValid flag before calling the
                // handler. Later handlers read the latest struct of other types, such as
                // participantsLeaderboard.
                switch (header.packetType)
                {
                    case PacketType.PACKET_TYPE_MAIN:
                        main = ByteCaster.GetStructure<Main>(receiveBytes);
                        isValidmain = true;
                        ProcessMain();
                        break;

                    case PacketType.PACKET_TYPE_PARTICIPANTS_DAMAGE:
                        participantsDamage = ByteCaster.GetStructure<ParticipantsDamage>(receiveBytes);
                        isValidparticipantsDamage = true;
                        ProcessParticipantsDamage();
                        break;

                    case PacketType.PACKET_TYPE_PARTICIPANTS_INFO:
                        participantsInfo = ByteCaster.GetStructure<ParticipantsInfo>(receiveBytes);
                        isValidparticipantsInfo = true;
                        ProcessParticipantsInfo();
                        break;

                    case PacketType.PACKET_TYPE_PARTICIPANTS_LEADERBOARD:
                        participantsLeaderboard = ByteCaster.GetStructure<ParticipantsLeaderboard>(receiveBytes);
                        isValidparticipantsLeaderboard = true;
                        ProcessParticipantsLeaderboard();
                        break;

                    case PacketType.PACKET_TYPE_PARTICIPANTS_MOTION:
                        participantsMotion = ByteCaster.GetStructure<ParticipantsMotion>(receiveBytes);
                        isValidparticipantsMotion = true;
                        ProcessParticipantsMotion();
                        break;

                    case PacketType.PACKET_TYPE_PARTICIPANTS_TIMING:
                        participantsTiming = ByteCaster.GetStructure<ParticipantsTiming>(receiveBytes);
                        isValidparticipantsTiming = true;
                        ProcessParticipantsTiming();
                        break;

                    case PacketType.PACKET_TYPE_PARTICIPANTS_TIMING_SECTORS:
                        participantsTimingSectors = ByteCaster.GetStructure<ParticipantsTimingSectors>(receiveBytes);
                        isValidparticipantsTimingSectors = true;
                        ProcessParticipantsTimingSectors();

                        break;
                }
                // Only ProcessMain sets refreshLCD, so only a fully processed main packet triggers
                // a UI update. The flag is cleared after every packet.
                if (refreshLCD)
                {
                    GlobalSimData.OnSimDataUpdated();
                }
                refreshLCD = false;
            }
            catch (Exception e)
            {
                GlobalSimData.AddException(e);
            }
        }

        /// <summary>
        /// Handles the player car. On the first usable main packet after a reset, it sets up the
        /// session: mode, sectors, car/track identity, player driver and race length. On every
        /// packet, it pushes time, health, flags, engine, assists, inputs and tyres into
        /// GlobalSimData. It sets isPaused to false and requests a refresh only when it reaches the
        /// end.
        /// </summary>
        private void ProcessMain()
        {
            // The player must be in the race with physics running. Otherwise the packet only marks
            // the data as paused.
            if (!main.playerStatusFlags.HasFlag(PlayerStatusFlags.PLAYER_STATUS_IN_RACE))
            {
                isPaused = true;
                return;
            }
            if (!main.playerStatusFlags.HasFlag(PlayerStatusFlags.PLAYER_STATUS_PHYSICS_RUNNING))
            {
                isPaused = true;
                return;
            }
            if (isReset)
            {
                // In the "other" mode, isReset stays true, so setup is attempted again on the next
                // main packet.
                if(main.session.gameMode == GameMode.GAME_MODE_OTHER)
                {
                    isPaused = true;
                    return;
                }
                // offLine is only set here and is only cleared by Reset_All_Data. A session counts
                // as offline when neither the multiplayer client flag nor the server flag is set.
                if (!header.statusFlags.HasFlag(GameStatusFlags.GAME_STATUS_MULTIPLAYER_CLIENT)
                    && !header.statusFlags.HasFlag(GameStatusFlags.GAME_STATUS_MULTIPLAYER_SERVER))
                {
                    offLine = true;
                }
                // Only Banger is treated as having laps. Deathmatch and last-man-standing are
                // timed modes without lap records.
                if (main.session.gameMode == GameMode.GAME_MODE_BANGER)
                {
                    hasLapTimes = true;
                    Session = "Banger";
                }
                else if (main.session.gameMode == GameMode.GAME_MODE_DEATHMATCH)
                {
                    hasLapTimes = false;
                    Session = "Deathmatch";
                }
                else if (main.session.gameMode == GameMode.GAME_MODE_LAST_MAN_STANDING)
                {
                    hasLapTimes = false;
                    Session = "LastManStanding";
                }
                else
                {
                    hasLapTimes = false;
                    Session = "Unknown";
                }
                TrackSize = main.session.trackLength;
                // SectorEnds[0] is 0. Indices 1 and 2 are trackLength × fraction / 5. Example:
                // trackLength 3000 and sectorFract1 0.3 give 3000 × 0.3 / 5 = 180. An end that is
                // not greater than the previous one becomes -1, and every index above 2 stays at
                // -1.
                if (main.session.sectorCount > 0 && hasLapTimes)
                {
                    sectorCount = main.session.sectorCount;
                    var SectorEnds = new int[main.session.sectorCount];
                    SectorEnds[0] = 0;
                    for (var i = 1; i < SectorEnds.Length; i++)
                    {
                        var tempSectorEnd = -1;
                        if (i == 1)
                        {
                            tempSectorEnd = Convert.ToInt32(TrackSize * main.session.sectorFract1 / 5d);
                        }
                        else if (i == 2)
                        {
                            tempSectorEnd = Convert.ToInt32(TrackSize * main.session.sectorFract2 / 5d);
                        }
                        if (tempSectorEnd > SectorEnds[i - 1])
                        {
                            SectorEnds[i] = tempSectorEnd;
                        }
                        else
                        {
                            SectorEnds[i] = -1;
                        }
                    }

                    GlobalSimData.Clear(main.session.sectorCount, true, SectorEnds);
                }
                else
                {
                    sectorCount = 0;
                    GlobalSimData.Clear(1, true, null);
                }

                // Only the text before the first ':' of carId is passed on as the car identifier.
                string[] splits = main.participantPlayerInfo.carId.Split(':');
                if (offLine)
                {
                    GlobalSimData.CarTrackSessionChange(
                        simID.ToString(),
                        splits[0],
                        main.session.trackId,
                        Session,
                        "offline",
                        false
                        );
                }
                else
                {
                    GlobalSimData.CarTrackSessionChange(
                        simID.ToString(),
                        splits[0],
                        main.session.trackId,
                        Session,
                        "online_v2",
                        false
                        );
                }
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Track, main.session.trackName);
                playerIndex = main.participantPlayerInfo.participantIndex;
                // Lap count is lapCurrent - 1, so a player on lap 1 is registered with 0 laps.
                GlobalSimData.AddDriver(
                    playerIndex,
                    main.participantPlayerLeaderboard.lapCurrent - 1,
                    main.session.trackLength,
                    PersonalBestData.Unit.meters,
                    carClass: null
                    );
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, Session);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Car, main.participantPlayerInfo.carName);
                GlobalSimData.AddorUpdate_Drivers_InfoDict(playerIndex, KeyShort.Name, main.participantPlayerInfo.playerName);
                GlobalSimData.AddorUpdate_Drivers_InfoDict(playerIndex, KeyShort.Car, main.participantPlayerInfo.carName);

                GlobalSimData.SetPlayerID(playerIndex);
                GlobalSimData.SetMaxRPM(main.carPlayer.engine.rpmMax);
                GlobalSimData.SetMaxGear(main.carPlayer.driveline.gearMax);

                // Banger races are measured in laps. All other modes use eventLength as a time.
                if (main.session.gameMode == GameMode.GAME_MODE_BANGER)
                {
                    GlobalSimData.SetRaceLength(new RaceLength(main.session.laps));
                }
                else
                {
                    GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(main.session.eventLength, false)));
                }
                isReset = false;
            }

            // Time left is eventLength × 1000 minus raceTime. Example: eventLength 300 and
            // raceTime 120000 give 180000.
            if (main.session.gameMode == GameMode.GAME_MODE_DEATHMATCH || main.session.gameMode == GameMode.GAME_MODE_LAST_MAN_STANDING)
            {
                GlobalSimData.UpdateTimeLeft(new CustomTimes((main.session.eventLength * 1000) - main.header.raceTime, false));
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(main.header.sessionTime, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomInt(main.participantPlayerLeaderboard.health, false));
            // Health is divided by 100 to fill the bar. Example: health 75 gives 0.75.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, main.participantPlayerLeaderboard.health / 100d);
            // Green is lit only while raceTime is less than 5000 past the last packet without
            // green. Example: green absent at 10000, present at 12000 (lit) and present at 15500
            // (not lit). Right after a reset the reference is 0, so green shows until raceTime
            // 5000.
            if (main.marshalFlagsPlayer.HasFlag(MarshalFlags.MARSHAL_FLAGS_GREEN))
            {
                if (main.header.raceTime - lastGreenFlagchange < 5000)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
                }
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
                lastGreenFlagchange = main.header.raceTime;
            }
            if (main.marshalFlagsPlayer.HasFlag(MarshalFlags.MARSHAL_FLAGS_BLUE))
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
            }
            if (main.marshalFlagsPlayer.HasFlag(MarshalFlags.MARSHAL_FLAGS_LASTLAP))
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
            }
            if (main.marshalFlagsPlayer.HasFlag(MarshalFlags.MARSHAL_FLAGS_FINISH))
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
            }

            GlobalSimData.UpdateSpeedMeterPerSecond(main.carPlayer.driveline.speed);
            // The game's gear value is shifted down by one before it is passed on.
            GlobalSimData.UpdateGear(main.carPlayer.driveline.gear - 1, "");
            GlobalSimData.UpdateRPM(main.carPlayer.engine.rpm);
            // The over-shift LED is on only while rpm is strictly above the redline rpm.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, (main.carPlayer.engine.rpmRedline < main.carPlayer.engine.rpm));
            GlobalSimData.UpdateTemperatureKelvin(KeyShort.WaterTemp, main.carPlayer.engine.tempWater);
            GlobalSimData.UpdatePressure(KeyShort.OilPress, Unit_Pressure.kPa, main.carPlayer.engine.pressureOil);

            if (main.carPlayer.assists.flags.HasFlag(AssistFlags.ASSIST_FLAGS_ABS_ACTIVE))
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, false);
            }
            if (main.carPlayer.assists.flags.HasFlag(AssistFlags.ASSIST_FLAGS_TCS_ACTIVE))
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, false);
            }
            if (main.carPlayer.assists.flags.HasFlag(AssistFlags.ASSIST_FLAGS_ESC_ACTIVE))
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ESP_Active, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ESP_Active, false);
            }
            // After the first packet, each assist level is written and its change event is raised
            // only when the level differs from the stored one. The first packet after a reset
            // stores and writes all three levels without raising any change event.
            if (lastValues != null)
            {
                if (lastValues.ABS != main.carPlayer.assists.levelAbs)
                {
                    lastValues.ABS = main.carPlayer.assists.levelAbs;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt((int)lastValues.ABS, false));
                    GlobalSimData.ABSChange();
                }
                if (lastValues.TC != main.carPlayer.assists.levelTcs)
                {
                    lastValues.TC = main.carPlayer.assists.levelTcs;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt((int)lastValues.TC, false));
                    GlobalSimData.TCChange();
                }
                if (lastValues.StbltyAss != main.carPlayer.assists.levelEsc)
                {
                    lastValues.StbltyAss = main.carPlayer.assists.levelEsc;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomInt((int)main.carPlayer.assists.levelEsc, false));
                    GlobalSimData.StabilityAssistChange();
                }
            }
            else
            {//need to populate values
                lastValues = new LastValues();
                lastValues.ABS = main.carPlayer.assists.levelAbs;
                lastValues.TC = main.carPlayer.assists.levelTcs;
                lastValues.StbltyAss = main.carPlayer.assists.levelEsc;
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt((int)main.carPlayer.assists.levelAbs, false));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt((int)main.carPlayer.assists.levelTcs, false));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomInt((int)main.carPlayer.assists.levelEsc, false));
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, main.carPlayer.input.throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, main.carPlayer.input.brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, main.carPlayer.input.clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, main.carPlayer.input.steering);

            // KeyShort.Tyre_1_Temperature + i relies on the four tyre temperature keys being
            // consecutive enum values. The inner temperature is preferred and the tread
            // temperature is the fallback. If both are 0 or below, that tyre's previous value is
            // kept.
            for (byte i = 0; i < 4; i++)
            {
                int length = i;
                KeyShort sKey = KeyShort.Tyre_1_Temperature + i;
                if (main.carPlayer.tires[length].temperatureInner > 0)
                {
                    GlobalSimData.UpdateTemperatureKelvin(sKey, main.carPlayer.tires[length].temperatureInner);
                }
                else if (main.carPlayer.tires[length].temperatureTread > 0)
                {
                    GlobalSimData.UpdateTemperatureKelvin(sKey, main.carPlayer.tires[length].temperatureTread);
                }
            }
            // Uses the car speed and each tyre's rps, in tire array order 0 to 3, for lock-up
            // detection.
            GlobalSimData.WheelLockups(main.carPlayer.driveline.speed, main.carPlayer.tires[0].rps, main.carPlayer.tires[1].rps, main.carPlayer.tires[2].rps, main.carPlayer.tires[3].rps);

            isPaused = false;
            refreshLCD = true;
        }

        private void ProcessParticipantsDamage()
        { }

        /// <summary>
        /// Registers drivers that GlobalSimData does not yet know, with name and car. It needs a
        /// leaderboard packet for the lap count and a main packet for the track length, so it waits
        /// until both have arrived since the last reset.
        /// </summary>
        private void ProcessParticipantsInfo()
        {
            if (!isValidparticipantsLeaderboard)
            {
                return;
            }
            if (!isValidmain)
            {
                return;
            }

            var participantVisibility = participantsInfo.participantVisibility;
            var infoIDs = GlobalSimData.GetDriverIDs();
            for (var i = 0; i < participantsInfo.participantsInfo.Length; i++)
            {
                // Only indices within the info array length are used. The same index then selects
                // the driver's entry in the leaderboard array.
                if (participantsInfo.participantsInfo[i].participantIndex < participantsInfo.participantsInfo.Length
                    && participantsInfo.participantsInfo[i].participantIndex >= 0
                    )
                {
                    var oindex = participantsInfo.participantsInfo[i].participantIndex;
                    // Drivers already known are skipped, so names and cars are set only when a
                    // driver is first added.
                    if (!infoIDs.Contains(oindex))
                    {
                        string carName = participantsInfo.participantsInfo[i].carName;
                        string playerName = participantsInfo.participantsInfo[i].playerName;
                        GlobalSimData.AddDriver(
                            oindex,
                            participantsLeaderboard.participantsLeaderboard[oindex].lapCurrent - 1,
                            main.session.trackLength,
                            PersonalBestData.Unit.meters,
                            carClass: null
                            );
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(oindex, KeyShort.Name, playerName);
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(oindex, KeyShort.Car, carName);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the position maps from the leaderboard for drivers GlobalSimData already knows.
        /// It records a finishing status once per driver. It queues a completed lap when a racing
        /// driver's lap count moves on, or the final lap when a driver finishes successfully.
        /// Entries whose status is unused or 0 are ignored.
        /// </summary>
        private void ProcessParticipantsLeaderboard()
        {
            var participantVisibility = participantsLeaderboard.participantVisibility;
            posDictionary.Clear();
            overallPosDictionary.Clear();
            foreach (var oindex in GlobalSimData.GetDriverIDs())
            {
                if (oindex >= 0 && oindex < participantsLeaderboard.participantsLeaderboard.Length)
                {
                    if (participantsLeaderboard.participantsLeaderboard[oindex].status != Status.STATUS_UNUSED && participantsLeaderboard.participantsLeaderboard[oindex].status != 0)
                    {
                        // Keyed by position, so if two drivers report the same position, the one
                        // handled later wins.
                        overallPosDictionary[participantsLeaderboard.participantsLeaderboard[oindex].position] = oindex;
                        if (participantsLeaderboard.participantsLeaderboard[oindex].status != Status.STATUS_RACING)
                        {
                            // A finishing status is set only once. Later leaderboard packets still
                            // refresh the driver's position in posDictionary.
                            if (!GlobalSimData.GetDriversFinishedState(oindex))
                            {
                                string status;
                                if (participantsLeaderboard.participantsLeaderboard[oindex].status == Status.STATUS_FINISH_SUCCESS)
                                {
                                    status = "Fin";
                                    if (hasLapTimes)
                                    {
                                        // On a successful finish, the queued lap is lapCurrent
                                        // itself rather than lapCurrent - 1. Any pending sector
                                        // time is dropped because the lap will be written as a
                                        // whole.
                                        lapTimesToAdd[oindex] = participantsLeaderboard.participantsLeaderboard[oindex].lapCurrent;
                                        if (sectorTimesToAdd.ContainsKey(oindex))
                                        {
                                            sectorTimesToAdd.Remove(oindex);
                                        }
                                    }
                                }
                                else if (participantsLeaderboard.participantsLeaderboard[oindex].status == Status.STATUS_FINISH_ELIMINATED)
                                {
                                    status = "K.O";
                                }
                                else if (participantsLeaderboard.participantsLeaderboard[oindex].status == Status.STATUS_DNF_DQ)
                                {
                                    status = "DSQ";
                                }
                                else
                                {
                                    status = "DNF";
                                }
                                GlobalSimData.SetDriversFinishedState(oindex, status, false);
                            }
                            posDictionary[oindex] = participantsLeaderboard.participantsLeaderboard[oindex].position;
                        }
                        else
                        {
                            if (hasLapTimes)
                            {
                                var dlapCount = GlobalSimData.GetDriversLapCount(oindex);
                                // Example: the stored lap count is 2 and the leaderboard reports
                                // lapCurrent 3, so lap 2 is queued. lapCurrent 1 queues nothing,
                                // because no lap has been completed yet.
                                if (dlapCount != participantsLeaderboard.participantsLeaderboard[oindex].lapCurrent
                                    && participantsLeaderboard.participantsLeaderboard[oindex].lapCurrent > 1)
                                {
                                    lapTimesToAdd[oindex] = participantsLeaderboard.participantsLeaderboard[oindex].lapCurrent - 1;
                                    if (sectorTimesToAdd.ContainsKey(oindex))
                                    {
                                        sectorTimesToAdd.Remove(oindex);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Banger uses race-style positions from posDictionary plus gaps. The other modes use
            // the absolute overall order.
            if (main.session.gameMode == GameMode.GAME_MODE_BANGER)
            {
                GlobalSimData.UpdatePositionsRaceStyle(posDictionary);
                GlobalSimData.UpdateGapsRaceStyle(1);
            }
            else
            {
                GlobalSimData.UpdatePositionsOverallAbsolut(overallPosDictionary);
            }
        }

        private void ProcessParticipantsMotion()
        {
        }

        /// <summary>
        /// Works through the lap queues, then tracks the current sector and lap time of each driver
        /// still racing. Laps of finished drivers are still written or confirmed, but their sectors
        /// and current lap time are no longer updated.
        /// </summary>
        private void ProcessParticipantsTiming()
        {
            // Timing older than the last leaderboard packet is ignored, so that queued lap numbers
            // and timing data describe the same moment.
            if (participantsTiming.header.raceTime < participantsLeaderboard.header.raceTime)
            {
                return;
            }
            var participantVisibility = participantsTiming.participantVisibility;
            var IDs = GlobalSimData.GetDriverIDs();
            foreach (var oindex in IDs)
            {
                if (oindex >= 0 && oindex < participantsTiming.participantsTiming.Length)
                {
                    var timeStripStlap = participantsTiming.participantsTiming[oindex].lapTimeCurrent;
                    var lapProg = participantsTiming.participantsTiming[oindex].lapProgress;

                    if (GlobalSimData.GetDriversFinishedState(oindex))
                    {
                        if (lapTimesToAdd.ContainsKey(oindex))
                        {
                            // When lapNumTimingData differs from lapCurrent, the timing data has
                            // not caught up with the new lap yet. The driver's current stored lap
                            // time is added as Unconfirmed and the lap number moves to
                            // lapTimesToConfirm. When they match, lapTimeLast is added as
                            // confirmed if it is positive; otherwise the stored time is used.
                            if (participantsLeaderboard.participantsLeaderboard[oindex].lapNumTimingData != participantsLeaderboard.participantsLeaderboard[oindex].lapCurrent)
                            {
                                var lastLaptime = GlobalSimData.GetDriversLapTime(oindex);
                                GlobalSimData.AddLap(oindex, lastLaptime, lapTimesToAdd[oindex], Confirmed.Unconfirmed, false);
                                lapTimesToConfirm[oindex] = lapTimesToAdd[oindex];
                            }
                            else
                            {
                                if (participantsTiming.participantsTiming[oindex].lapTimeLast > 0)
                                {
                                    GlobalSimData.AddLap(oindex, new CustomTimes(participantsTiming.participantsTiming[oindex].lapTimeLast, false), lapTimesToAdd[oindex], Confirmed.LapAndFinalSectorConfirmed, false);
                                }
                                else
                                {
                                    var lastLaptime = GlobalSimData.GetDriversLapTime(oindex);
                                    GlobalSimData.AddLap(oindex, lastLaptime, lapTimesToAdd[oindex], Confirmed.LapAndFinalSectorConfirmed, false);
                                }
                            }
                            // The add queue entry is always removed once the lap is written. At
                            // most one of the add and confirm branches runs per packet.
                            lapTimesToAdd.Remove(oindex);
                        }
                        else if (lapTimesToConfirm.ContainsKey(oindex))
                        {
                            // The unconfirmed lap is replaced only when the timing data has caught
                            // up. Until then, the confirm entry stays and is checked again on
                            // every timing packet.
                            if (participantsLeaderboard.participantsLeaderboard[oindex].lapNumTimingData == participantsLeaderboard.participantsLeaderboard[oindex].lapCurrent)
                            {
                                if (participantsTiming.participantsTiming[oindex].lapTimeLast > 0)
                                {
                                    GlobalSimData.iRacingReplaceLap(oindex, new CustomTimes(participantsTiming.participantsTiming[oindex].lapTimeLast, false), lapTimesToConfirm[oindex]);
                                }
                                else
                                {
                                    var lastLaptime = GlobalSimData.GetDriversLapTime(oindex);
                                    GlobalSimData.iRacingReplaceLap(oindex, lastLaptime, lapTimesToConfirm[oindex]);
                                }
                                lapTimesToConfirm.Remove(oindex);
                            }
                        }
                    }
                    else
                    {
                        if (hasLapTimes)
                        {
                            if (lapTimesToAdd.ContainsKey(oindex))
                            {
                                if (participantsLeaderboard.participantsLeaderboard[oindex].lapNumTimingData != participantsLeaderboard.participantsLeaderboard[oindex].lapCurrent)
                                {
                                    var lastLaptime = GlobalSimData.GetDriversLapTime(oindex);
                                    GlobalSimData.AddLap(oindex, lastLaptime, lapTimesToAdd[oindex], Confirmed.Unconfirmed, false);
                                    lapTimesToConfirm[oindex] = lapTimesToAdd[oindex];
                                }
                                else
                                {
                                    if (participantsTiming.participantsTiming[oindex].lapTimeLast > 0)
                                    {
                                        GlobalSimData.AddLap(oindex, new CustomTimes(participantsTiming.participantsTiming[oindex].lapTimeLast, false), lapTimesToAdd[oindex], Confirmed.LapAndFinalSectorConfirmed, false);
                                    }
                                    else
                                    {
                                        var lastLaptime = GlobalSimData.GetDriversLapTime(oindex);
                                        GlobalSimData.AddLap(oindex, lastLaptime, lapTimesToAdd[oindex], Confirmed.LapAndFinalSectorConfirmed, false);
                                    }
                                }
                                lapTimesToAdd.Remove(oindex);
                            }
                            else if (lapTimesToConfirm.ContainsKey(oindex))
                            {
                                if (participantsLeaderboard.participantsLeaderboard[oindex].lapNumTimingData == participantsLeaderboard.participantsLeaderboard[oindex].lapCurrent)
                                {
                                    if (participantsTiming.participantsTiming[oindex].lapTimeLast > 0)
                                    {
                                        GlobalSimData.iRacingReplaceLap(oindex, new CustomTimes(participantsTiming.participantsTiming[oindex].lapTimeLast, false), lapTimesToConfirm[oindex]);
                                    }
                                    else
                                    {
                                        var lastLaptime = GlobalSimData.GetDriversLapTime(oindex);
                                        GlobalSimData.iRacingReplaceLap(oindex, lastLaptime, lapTimesToConfirm[oindex]);
                                    }
                                    lapTimesToConfirm.Remove(oindex);
                                }
                            }
                            var lastSet = GlobalSimData.GetDriversInSector(oindex);
                            int sector;
                            // With more than one sector, the sector is chosen by lapProgress
                            // against the two fractions. Example: sectorFract1 0.33, sectorFract2
                            // 0.66 and lapProgress 0.5 give sector 2. With 0 or 1 sectors, the
                            // driver is always in sector 1.
                            if (sectorCount > 1)
                            {
                                if (lapProg > main.session.sectorFract2)
                                {
                                    sector = 3;
                                }
                                else if (lapProg > main.session.sectorFract1)
                                {
                                    sector = 2;
                                }
                                else
                                {
                                    sector = 1;
                                }
                            }
                            else
                            {
                                sector = 1;
                            }
                            // Entering sector 2 or 3 queues the sector just left (1 or 2) so that
                            // its time can be read from the next sector-timing packet. Moving back
                            // to sector 1 queues nothing.
                            if (sector != lastSet && sector > 1)
                            {
                                sectorTimesToAdd[oindex] = sector - 1;
                            }
                            GlobalSimData.UpdateCurrentLapTime(oindex, new CustomTimes(timeStripStlap, false), sector, lapProg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes queued sector 1 or 2 times for drivers who are still racing, only in lap-based
        /// sessions, and skips data older than the last leaderboard. An entry stays queued until
        /// the game reports a positive time for that sector, so it is retried on later packets.
        /// </summary>
        private void ProcessParticipantsTimingSectors()
        {
            if (participantsTimingSectors.header.raceTime < participantsLeaderboard.header.raceTime)
            {
                return;
            }
            var participantVisibility = participantsTimingSectors.participantVisibility;
            if (hasLapTimes)
            {
                foreach (var oindex in GlobalSimData.GetDriverIDs())
                {
                    if (oindex >= 0 && oindex < participantsTimingSectors.participantsTimingSectors.Length)
                    {
                        if (!GlobalSimData.GetDriversFinishedState(oindex) && sectorTimesToAdd.ContainsKey(oindex))
                        {
                            if (sectorTimesToAdd[oindex] == 1)
                            {
                                if (participantsTimingSectors.participantsTimingSectors[oindex].sectorTimeCurrentLap1 > 0)
                                {
                                    GlobalSimData.AddCurrentSector(oindex, new CustomTimes(participantsTimingSectors.participantsTimingSectors[oindex].sectorTimeCurrentLap1, false), 1, false);
                                    sectorTimesToAdd.Remove(oindex);
                                }
                            }
                            else if (sectorTimesToAdd[oindex] == 2)
                            {
                                if (participantsTimingSectors.participantsTimingSectors[oindex].sectorTimeCurrentLap2 > 0)
                                {
                                    GlobalSimData.AddCurrentSector(oindex, new CustomTimes(participantsTimingSectors.participantsTimingSectors[oindex].sectorTimeCurrentLap2, false), 2, false);
                                    sectorTimesToAdd.Remove(oindex);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the shared model to one sector, invalidates all cached packets, recreates the
        /// queues and position maps, and restores session defaults. Setting isReset makes the next
        /// usable main packet run session setup again. Calls made while isReset is still true do
        /// nothing, so repeated time rollbacks before that setup do not clear the data again.
        /// </summary>
        private void Reset_All_Data()
        {
            if (isReset)
            {
                return;
            }
            GlobalSimData.Clear(1, true, null);
            isValidmain = false;
            isValidparticipantsDamage = false;
            isValidparticipantsInfo = false;
            isValidparticipantsLeaderboard = false;
            isValidparticipantsMotion = false;
            isValidparticipantsTiming = false;
            isValidparticipantsTimingSectors = false;
            lastRaceTime = 0;
            lastSessionTime = 0;
            lastGreenFlagchange = 0;
            sectorTimesToAdd = new Dictionary<int, int>();
            lapTimesToAdd = new Dictionary<int, int>();
            lapTimesToConfirm = new Dictionary<int, int>();
            posDictionary = new Dictionary<int, int>();
            overallPosDictionary = new ConcurrentDictionary<int, int>();
            lastValues = null;
            playerIndex = -1;
            TrackSize = 0;
            Session = "Unknown";
            offLine = false;
            hasLapTimes = false;
            sectorCount = 0;
            isReset = true;
        }

        /// <summary>
        /// Last seen assist levels for ABS, traction control and stability. They let ProcessMain
        /// raise the change events only when a level actually changes.
        /// </summary>
        private class LastValues
        {
            public AssistLevel ABS;
            public AssistLevel TC;
            public AssistLevel StbltyAss;
        }
    }
}
