/*
 * Reads F1 2019 UDP packets for as long as the game process runs and turns the player car's data
 * into shared values in GlobalSimData: flags, safety car state, max RPM and gear, speed, RPM,
 * gear, DRS, pit limiter, rev lights, pedal and steering bars, wheel lockups and cars alongside.
 * The constructor blocks in a receive loop and hands each datagram to ProcessPacket. ProcessPacket
 * reads the header, resets on a new session UID and stores the latest converted packet of each
 * type in a field. ProcessPackageEveryFrame publishes only when the telemetry, status, motion and
 * lap packets share one frame identifier. It sets refreshLCD, which ProcessPacket turns into one
 * OnSimDataUpdated call once its own checks pass.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using static Race_Hub_Scripts.Services.Helpers.CoordinateSystem;

using UDP = Race_Hub_Scripts.Services.SimData.UDP;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    using static F12019UDPFormat;

    public class F1_2019
    {
        /// <summary>
        /// Passed to SimConnect.SimRunning so the receive loop keeps running only while this
        /// simulator is detected.
        /// </summary>
        private readonly Sim_ID simID = Sim_ID.F1_2019;

        /// <summary>
        /// The ordinals matter: each value is compared as an int with the car status byte
        /// m_vehicleFiaFlags. GREEN is 1, BLUE 2, YELLOW 3, SafetyCar 4, WHITE 5, CHEQUERED 6,
        /// Double_YELLOW 7 and BLACK 8, so reordering the members would change which flag lights.
        /// </summary>
        internal enum FlagColours
        {
            NONE,
            GREEN,
            BLUE,
            YELLOW,
            SafetyCar,
            WHITE,
            CHEQUERED,
            Double_YELLOW,
            BLACK
        }

        /// <summary>
        /// Latest converted packet of each type. They are kept across calls because one frame's
        /// data arrives as separate datagrams and is only combined once all of them carry the same
        /// frame identifier.
        /// </summary>
        private PacketMotionDataNew packetMotionDataNew;
        private PacketSessionDataNew packetSessionDataNew;
        private PacketLapDataNew packetLapDataNew;
        private PacketCarTelemetryDataNew packetCarTelemetryDataNew;
        private PacketCarStatusDataNew packetCarStatusDataNew;
        private PacketSessionDataNew lastPacketSessionDataNew;

        /// <summary>
        /// header is the packet being decoded now. headerOld keeps the previous one so a change of
        /// m_sessionUID can be detected.
        /// </summary>
        private PacketHeader header;
        private PacketHeader headerOld;

        /// <summary>
        /// Latched over-shift state. OSPCount counts consecutive zero rev-light readings before the
        /// latch is released.
        /// </summary>
        private bool OSP = false;
        private int OSPCount = 0;
        /// <summary>
        /// Set by ProcessPackageEveryFrame after a complete frame is published. It is cleared only
        /// after ProcessPacket's session and status checks pass, so a pending refresh survives
        /// packets that fail those checks.
        /// </summary>
        private bool refreshLCD;

        /// <summary>
        /// Blocks the calling thread for the whole time the game runs. Each loop pass takes every
        /// datagram queued by UDP.Receive and processes them in arrival order. An exception in one
        /// pass is recorded and the loop goes on.
        /// </summary>
        public F1_2019(List<string> ProcessNames)
        {
            bool first = true;
            int now = Environment.TickCount;
            while(SimConnect.SimRunning(ProcessNames, simID))
            {
                try
                {
                    // A null result means nothing was received. The loop sleeps 1 ms so it does
                    // not spin, and it re-checks SimRunning on the next pass.
                    List<byte[]> bytes = UDP.Receive.GetData();
                    if (bytes == null)
                    {                        
                        // first becomes true again once more than 2000 ms have passed since the
                        // last processed packet, for example after a pause in the stream.
                        if (first != true)
                            if (now + 2000 < Environment.TickCount)
                                first = true;
                        Thread.Sleep(1);
                        continue;
                    }

                    foreach (byte[] item in bytes)
                    {
                        ProcessPacket(item);
                        // Each processed packet moves the 2000 ms idle window forward and clears
                        // first.
                        now = Environment.TickCount;
                        first = false;
                    }
                }
                catch (Exception ex)
                {
                    GlobalSimData.AddException(ex);
                }
            }
        }

        /// <summary>
        /// Decodes the header, then the typed body with ByteCaster, and dispatches on m_packetId.
        /// Event packets and unknown ids leave the stored packets unchanged. Only the listed packet
        /// types update state.
        /// </summary>
        private void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes == null)
                return;

            try
            {
                header = ByteCaster.GetStructure<PacketHeader>(receiveBytes);
                // Packets from any other game year's format are ignored before any state is
                // touched.
                if (header.m_packetFormat != 2019)
                    return;

                // headerOld starts as a default header, so the first accepted packet with a
                // non-zero session UID also triggers a full reset. A reset here wipes every stored
                // packet except motion, and GlobalSimData is cleared.
                if (header.m_sessionUID != headerOld.m_sessionUID)
                    Reset_All_Data();

                // Saved after the reset check, so the next packet is compared with this one.
                headerOld = header;

                switch (header.m_packetId)
                {
                    case PacketType.Motion:
                        PacketMotionData packetMotionData = ByteCaster.GetStructure<PacketMotionData>(receiveBytes);
                        packetMotionDataNew = ToPacketMotionDataNew(packetMotionData);
                        ProcessPackageEveryFrame();
                        break;
                    case PacketType.Session:
                        SessionData packetSessionData = ByteCaster.GetStructure<SessionData>(receiveBytes);
                        packetSessionDataNew = ToSessionDataNew(packetSessionData);
                        ProcessPacketSessionDataNew();
                        break;
                    case PacketType.Lap_Data:
                        PacketLapData packetLapDataDecoded = ByteCaster.GetStructure<PacketLapData>(receiveBytes);
                        packetLapDataNew = ToPacketLapDataNew(packetLapDataDecoded);
                        ProcessPackageEveryFrame();
                        break;
                    case PacketType.Event:
                        //Not used
                        return;
                    case PacketType.Car_Telemetry:
                        PacketCarTelemetryData packetCarTelemetryData = ByteCaster.GetStructure<PacketCarTelemetryData>(receiveBytes);
                        packetCarTelemetryDataNew = ToPacketCarTelemetryDataNew(packetCarTelemetryData);
                        ProcessPackageEveryFrame();
                        break;
                    case PacketType.Car_Status:
                        PacketCarStatusData packetCarStatusData = ByteCaster.GetStructure<PacketCarStatusData>(receiveBytes);
                        packetCarStatusDataNew = ToPacketCarStatusDataNew(packetCarStatusData);
                        ProcessPackageEveryFrame();
                        break;

                    default:
                        break;
                }

                // Nothing is pushed to the display until a session packet with a known session
                // type and a car status packet have arrived.
                if (packetSessionDataNew == null)
                    return;
                if (packetSessionDataNew.m_sessionType == SessionType.Unknown)
                    return;

                if (packetCarStatusDataNew == null)
                    return;
                // Guards the player index before any later lookup into the status array.
                if (header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length)
                    return;

                // A change of session type, track or formula between the current and the
                // remembered session packet clears only the over-shift latch. The stored packets
                // are kept.
                if (lastPacketSessionDataNew != null)
                    if (packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType
                        || packetSessionDataNew.m_trackId != lastPacketSessionDataNew.m_trackId
                        || packetSessionDataNew.m_formula != lastPacketSessionDataNew.m_formula)
                        Reset_All_Data(false);

                // Fires at most one update per ProcessPacket call, and only after
                // ProcessPackageEveryFrame has published a complete frame.
                if (refreshLCD)
                { 
                    GlobalSimData.OnSimDataUpdated(); 
                } 
                refreshLCD = false;
            }
            catch (Exception ex)
            {
                GlobalSimData.AddException(ex);
            }
        }

        /// <summary>
        /// Publishes player values only when all four per-frame packets exist and carry the same
        /// m_frameIdentifier. A frame with any of them missing or from another frame is skipped
        /// until the last of them arrives. Every array lookup uses the player index from that
        /// packet's own header.
        /// </summary>
        private void ProcessPackageEveryFrame()
        {
            if (packetSessionDataNew == null)
                return;
            if (packetCarTelemetryDataNew == null || packetCarStatusDataNew == null || packetMotionDataNew == null || packetLapDataNew == null)
                return;
            // For example, telemetry from frame 120 and status from frame 119 return here, and
            // publishing waits for status frame 120.
            if (packetCarTelemetryDataNew.m_header.m_frameIdentifier != packetCarStatusDataNew.m_header.m_frameIdentifier)
                return;
            if (packetCarTelemetryDataNew.m_header.m_frameIdentifier != packetMotionDataNew.m_header.m_frameIdentifier)
                return;
            if (packetCarTelemetryDataNew.m_header.m_frameIdentifier != packetLapDataNew.m_header.m_frameIdentifier)
                return;

            // Because && binds tighter than ||, the side indicators are switched off in time
            // trial, in OSQ sessions, or when the player is in the pit with speed 0 or less. In
            // every other case CarLeftRight computes them.
            if (packetSessionDataNew.m_sessionType == SessionType.TT || packetSessionDataNew.m_sessionType == SessionType.OSQ || packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_pitStatus > 0 && packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed <= 0)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
            }
            else
                CarLeftRight();

            // Each of the seven flag keys is set true only when the byte equals its ordinal, so at
            // most one is on. A value of 0, 4 or anything outside the enum turns all seven off.
            // Safety car state comes from the session packet further down instead.
            sbyte FlagData = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags;
            if (FlagData == (int)FlagColours.GREEN)
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);

            if (FlagData == (int)FlagColours.BLACK)
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);

            if (FlagData == (int)FlagColours.BLUE)
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);

            if (FlagData == (int)FlagColours.YELLOW)
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);

            if (FlagData == (int)FlagColours.Double_YELLOW)
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, false);

            if (FlagData == (int)FlagColours.WHITE)
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);

            if (FlagData == (int)FlagColours.CHEQUERED)
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);

            // A status of 1 marks a full safety car and 2 a virtual one. Any other value clears
            // both keys, so they are never both true.
            if (packetSessionDataNew.m_safetyCarStatus == 1)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, true);
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);

            }
            else if (packetSessionDataNew.m_safetyCarStatus == 2)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
            }

            // Written only when the value differs, so GlobalSimData sees a change only when the
            // car's limit changes.
            if (GlobalSimData.GetMaxRPM() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM)
                GlobalSimData.SetMaxRPM(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM);

            // Stored as m_maxGears minus one, so a car reporting 9 gears gives a max gear of 8.
            if (GlobalSimData.GetMaxGear() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1)
                GlobalSimData.SetMaxGear(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1);

            // Convert.ToBoolean maps any non-zero limiter status to on.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_pitLimiterStatus));

            if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed == 1)
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, true);
            else
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, false);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));

            GlobalSimData.UpdateSpeedKPH(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed);

            GlobalSimData.UpdateRPM(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineRPM);

            GlobalSimData.UpdateGear(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_gear);

            // Rev lights above 94 percent latch the over-shift LED and force OrigRevPercent to 1.
            // Any later reading above 94 keeps the latch and resets the zero counter.
            if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent > 94)
            {
                if(!OSP) 
                {
                    this.OSP = true;
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(1, false));
                }
                OSPCount = 0;
            }   
            else if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent == 0)
            {
                if (OSP)
                {
                    if(OSPCount > 4) 
                    { 
                        OSP = false;
                        OSPCount = 0;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                    }
                    else
                        OSPCount++;
                }
            }   
            else
            {
                // Any reading from 1 to 94 releases the latch at once, without the zero-reading
                // delay.
                if(OSP != false)
                {
                    OSP = false;
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                }
            }

            // While the latch holds, OrigRevPercent keeps the 1 set when it was latched.
            if(!OSP)
            {
                // Readings above 50 are shifted up by 6 before scaling to 0..1. For example, 60
                // becomes 0.66, 94 becomes 1.0, and 50 stays at 0.5.
                double percent = packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent;
                if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent > 50)
                    percent += 6;

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(percent / 100, false));
            }



            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_throttle);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brake);

            // Only the clutch is scaled by 100 here. Throttle, brake and steering are passed on as
            // received.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_clutch / 100d);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_steer);

            // Speed is in km/h, and dividing by 3.6 gives m/s for comparison with the four wheel
            // speeds from the motion packet.
            GlobalSimData.WheelLockups(
                packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed / 3.6,
                packetMotionDataNew.m_wheelSpeedFL,
                packetMotionDataNew.m_wheelSpeedFR,
                packetMotionDataNew.m_wheelSpeedRL,
                packetMotionDataNew.m_wheelSpeedRR);

            // Tells ProcessPacket that a complete frame was published and a display update is due.
            refreshLCD = true;
        }

        private void ProcessPacketSessionDataNew()
        {
            // Keeps a reference to the session packet for the session, track and formula
            // comparison in ProcessPacket.
            lastPacketSessionDataNew = packetSessionDataNew;
        }

        private void ProcessPackageParticipantsEveryFiveSeconds()
        {
            //Not used 
        }

        private void ProcessPacketCarSetupDataNew()
        {
            //Not used 
        }

        private void ProcessPackageFinalClassification()
        {
            //Not used 
        }
        
        private void ProcessPackageInLobbyTwicePerSecond()
        {
            //Not used 
        }

        /// <summary>
        /// Builds planar coordinates and headings for the player and every other populated car,
        /// then leaves the left/right decision to CoordinateSystem.CheckCarLeftAndRight.
        /// </summary>
        private void CarLeftRight()
        {
            // World Z is passed as the second coordinate and Y as the third, so X and Z form the
            // plane that the angle is computed in.
            CarCoordinates player = new CarCoordinates(
                packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionX,
                packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionZ,
                packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionY);

            // The forward direction is stored as a scaled short. Dividing by short.MaxValue brings
            // it to about -1..1, and adding it to the position gives a second point along the
            // heading. The heading is that line's angle plus 90.
            player.Angle =
                CoordinateSystem.GetAngleOfLineBetweenTwoPoints(
                    player.X, 
                    player.Y, 
                    player.X + (packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirX / (float)short.MaxValue), 
                    player.Y + (packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirZ / (float)short.MaxValue)) + 90;

            List<CarCoordinates> cars = new List<CarCoordinates>();
            for (int i = 0; i < packetMotionDataNew.m_carMotionData.Length; i++)
            {
                // The player is skipped. A slot whose position and forward direction are all zero
                // is treated as empty and left out, so unused car slots do not show up as
                // neighbours.
                if(i != packetMotionDataNew.m_header.m_playerCarIndex)
                    if (packetMotionDataNew.m_carMotionData[i].m_worldPositionX != 0 ||
                            packetMotionDataNew.m_carMotionData[i].m_worldPositionZ != 0 ||
                            packetMotionDataNew.m_carMotionData[i].m_worldPositionY != 0 ||
                            packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX != 0 ||
                            packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ != 0 ||
                            packetMotionDataNew.m_carMotionData[i].m_worldForwardDirY != 0)
                    {
                        CarCoordinates car = new CarCoordinates(
                        packetMotionDataNew.m_carMotionData[i].m_worldPositionX,
                        packetMotionDataNew.m_carMotionData[i].m_worldPositionZ,
                        packetMotionDataNew.m_carMotionData[i].m_worldPositionY);
                        // Uses the same heading construction as the player, so both angles share
                        // one reference.
                        car.Angle =
                        CoordinateSystem.GetAngleOfLineBetweenTwoPoints(
                            car.X,
                            car.Y,
                            car.X + (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX / (float)short.MaxValue),
                            car.Y + (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ / (float)short.MaxValue)) + 90;

                        cars.Add(car);
                    }
                        
            }

            CoordinateSystem.CheckCarLeftAndRight(player, cars);
        }

        /// <summary>
        /// Always clears the over-shift latch. With the default argument it also drops the stored
        /// session, lap, telemetry and status packets and the remembered session, and resets
        /// headerOld so the next header is compared with a default header. It then clears
        /// GlobalSimData. Passing false leaves all packet data and GlobalSimData as they are.
        /// </summary>
        public void Reset_All_Data(bool clearPacketdata = true)
        {
            OSP = false;
            if (clearPacketdata)
            {
                packetSessionDataNew = null;
                packetLapDataNew = null;
                packetCarTelemetryDataNew = null;
                packetCarStatusDataNew = null;
                lastPacketSessionDataNew = null;
                headerOld = new PacketHeader();

                GlobalSimData.Clear();
            }
        }
    }
}
