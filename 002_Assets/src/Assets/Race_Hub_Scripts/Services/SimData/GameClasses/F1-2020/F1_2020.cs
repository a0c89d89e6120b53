/*
 * Reads F1 2020 UDP packets for as long as the sim process runs, decodes each by its header, and
 * pushes the player car's flags, LEDs, gauges and input bars into GlobalSimData. The constructor
 * owns the receive loop and hands each datagram to ProcessPacket. ProcessPacket stores the newest
 * packet of each type in fields and calls ProcessPackageEveryFrame. That method publishes values
 * only once telemetry, status, motion and lap packets share one frame identifier, and then sets
 * refreshLCD. ProcessPacket turns that flag into a single OnSimDataUpdated call and clears it. A
 * change of session UID wipes the stored packets through Reset_All_Data.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Threading;
using static Race_Hub_Scripts.Services.Helpers.CoordinateSystem;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class F1_2020
    {
        /// <summary>
        /// The member order fixes the integer values, 0 for NONE through 8 for BLACK, and these are
        /// compared directly with the packet's m_vehicleFiaFlags byte, so reordering or inserting
        /// members changes which flag lights.
        /// </summary>
        internal enum FlagColours : int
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
        /// Each field holds the latest decoded packet of its type, and null means none has arrived
        /// since the last full reset; ProcessPackageEveryFrame needs all of them non-null before it
        /// does anything.
        /// </summary>
        private F12020UDPFormat.PacketMotionDataNew packetMotionDataNew;
        private F12020UDPFormat.PacketSessionDataNew packetSessionDataNew;
        private F12020UDPFormat.PacketLapDataNew packetLapDataNew;
        private F12020UDPFormat.PacketCarTelemetryDataNew packetCarTelemetryDataNew;
        private F12020UDPFormat.PacketCarStatusDataNew packetCarStatusDataNew;
        /// <summary>
        /// Holds the session packet seen last, so a change of session type, track or formula can
        /// trigger a partial reset.
        /// </summary>
        private F12020UDPFormat.PacketSessionDataNew lastPacketSessionDataNew;
        private F12020UDPFormat.PacketHeader header;
        /// <summary>
        /// Header of the previous packet; its zeroed default makes the first packet of a new
        /// session UID trigger Reset_All_Data.
        /// </summary>
        private F12020UDPFormat.PacketHeader headerOld;
        /// <summary>
        /// Latched state of the OSP LED, kept across frames so the LED does not flicker as rev
        /// lights dip.
        /// </summary>
        private bool OSP;
        /// <summary>
        /// Counts consecutive frames with zero rev lights while OSP is latched; OSP clears only
        /// after this passes 4.
        /// </summary>
        private int OSPCount;
        /// <summary>
        /// Set when a frame has been fully published, and read and cleared at the end of
        /// ProcessPacket so subscribers are notified once per completed frame.
        /// </summary>
        private bool refreshLCD;
        private Sim_ID simID = Sim_ID.F1_2020;

        /// <summary>
        /// Blocks for the life of the sim, since the loop runs until SimConnect.SimRunning reports
        /// the process gone, so constructing this object is the whole read session and the
        /// constructor returns only when the game exits.
        /// </summary>
        public F1_2020(List<string> ProcessNames)
        {
            // timedout becomes true once more than 2000 ms have passed since the last packet was
            // processed, and any later packet sets it back to false.
            bool timedout = true;
            int timer = Environment.TickCount;
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                try
                {
                    List<byte[]> data = Receive.GetData();

                    // A null batch means nothing is waiting; sleeping 1 ms keeps the polling loop
                    // from spinning a core at full load.
                    if (data == null)
                    {
                        if (!timedout)
                            if (timer + 2000 < Environment.TickCount)
                            {
                                timedout = true;
                            }
                        Thread.Sleep(1);
                        continue;
                    }

                    // The timer restarts after every packet, so the 2000 ms window counts from the
                    // most recent datagram and not from the start of the batch.
                    foreach (byte[] x in data)
                    {
                        ProcessPacket(x);
                        timer = Environment.TickCount;
                        timedout = false;
                    }
                }
                catch (Exception e)
                {
                    GlobalSimData.AddException(e);
                }
            }
        }

        /// <summary>
        /// Decodes one datagram. Non-2020 formats are dropped, the stored packet for the header's
        /// type is replaced and the frame publisher is called. OnSimDataUpdated fires only once
        /// session and car status data are usable.
        /// </summary>
        private void ProcessPacket(byte[] receiveBytes)
        {
            if (receiveBytes == null)
            {
                return;
            }
            try
            {
                header = ByteCaster.GetStructure<F12020UDPFormat.PacketHeader>(receiveBytes);

                // Datagrams in any other packet format are ignored before they can overwrite
                // stored state.
                if (header.m_packetFormat != 2020)
                {
                    return;
                }

                // A new session UID means a new session, so every stored packet is dropped; stale
                // packets from the old session cannot be mixed into the new one's frame match.
                if (header.m_sessionUID != headerOld.m_sessionUID)
                {
                    Reset_All_Data();
                }

                headerOld = header;

                switch (header.m_packetId)
                {
                    case F12020UDPFormat.PacketType.Motion:

                        F12020UDPFormat.PacketMotionData pMD = ByteCaster.GetStructure<F12020UDPFormat.PacketMotionData>(receiveBytes);
                        packetMotionDataNew = F12020UDPFormat.ToPacketMotionDataNew(pMD);
                        ProcessPackageEveryFrame();
                        break;
                    case F12020UDPFormat.PacketType.Session:
                        F12020UDPFormat.SessionData sD = ByteCaster.GetStructure<F12020UDPFormat.SessionData>(receiveBytes);
                        packetSessionDataNew = F12020UDPFormat.ToSessionDataNew(sD);
                        ProcessPacketSessionDataNew();
                        break;
                    case F12020UDPFormat.PacketType.Lap_Data:
                        F12020UDPFormat.PacketLapData pLD = ByteCaster.GetStructure<F12020UDPFormat.PacketLapData>(receiveBytes);
                        packetLapDataNew = F12020UDPFormat.ToPacketLapDataNew(pLD);
                        ProcessPackageEveryFrame();
                        break;
                    // Event packets leave through return and skip the refresh checks below, unlike
                    // the Final_Classification and Lobby_Info cases, which only break.
                    case F12020UDPFormat.PacketType.Event:
                        return;
                    case F12020UDPFormat.PacketType.Car_Telemetry:
                        F12020UDPFormat.PacketCarTelemetryData pCTDN = ByteCaster.GetStructure<F12020UDPFormat.PacketCarTelemetryData>(receiveBytes);
                        packetCarTelemetryDataNew = F12020UDPFormat.ToPacketCarTelemetryDataNew(pCTDN);
                        ProcessPackageEveryFrame();
                        break;
                    case F12020UDPFormat.PacketType.Car_Status:
                        F12020UDPFormat.PacketCarStatusData pCSD = ByteCaster.GetStructure<F12020UDPFormat.PacketCarStatusData>(receiveBytes);
                        packetCarStatusDataNew = F12020UDPFormat.ToPacketCarStatusDataNew(pCSD);
                        ProcessPackageEveryFrame();
                        break;

                    case F12020UDPFormat.PacketType.Final_Classification:
                        break;
                    case F12020UDPFormat.PacketType.Lobby_Info:
                        break;
                }


                // These checks return before refreshLCD is cleared, so a frame published while
                // session or status data is missing or unusable stays pending until a later packet
                // passes them.
                if (packetSessionDataNew == null)
                {
                    return;
                }

                if (packetSessionDataNew.m_sessionType == 0)
                {
                    return;
                }

                if (packetCarStatusDataNew == null)
                {
                    return;
                }

                // Guards the player index against the status array length so a malformed header
                // cannot index past the end.
                if (header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length)
                {
                    return;
                }

                if (lastPacketSessionDataNew != null)
                {
                    if (packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType || packetSessionDataNew.m_trackId != lastPacketSessionDataNew.m_trackId || packetSessionDataNew.m_formula != lastPacketSessionDataNew.m_formula)
                    {
                        // The false argument keeps the stored packets and only resets car
                        // dimensions and the OSP latch.
                        Reset_All_Data(false);
                    }
                }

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
        /// Runs after each motion, lap, telemetry or status packet but publishes only when all four
        /// carry the same frame identifier. In practice this happens on the arrival that completes
        /// a frame's set. All values are read at the player car index from each packet's own
        /// header.
        /// </summary>
        private void ProcessPackageEveryFrame()
        {
            if (packetSessionDataNew == null ||
                packetCarTelemetryDataNew == null ||
                packetCarStatusDataNew == null ||
                packetMotionDataNew == null ||
                packetLapDataNew == null
                )
            {
                return;
            }


            if (packetCarTelemetryDataNew.m_header.m_frameIdentifier == packetCarStatusDataNew.m_header.m_frameIdentifier &&
                packetCarTelemetryDataNew.m_header.m_frameIdentifier == packetMotionDataNew.m_header.m_frameIdentifier &&
                packetCarTelemetryDataNew.m_header.m_frameIdentifier == packetLapDataNew.m_header.m_frameIdentifier)
            {
                // Proximity warnings are forced off in the TT and OSQ session types, and while the
                // player sits in the pits at zero speed, where nearby cars would otherwise light
                // the side LEDs.
                if (packetSessionDataNew.m_sessionType == F12020UDPFormat.SessionType.TT || packetSessionDataNew.m_sessionType == F12020UDPFormat.SessionType.OSQ ||
                    (packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_pitStatus > 0 && packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed <= 0)) //PitStop
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                }
                else
                {
                    CarLeftRight();
                }


                // Each colour flag below is true only when this byte equals its enum value, so at
                // most one is set; any value outside 1, 2, 3, 5, 6, 7 and 8, including NONE and
                // SafetyCar, leaves all seven false.
                sbyte playerflag = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags;

                if (playerflag == (int)FlagColours.GREEN)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
                }

                if (playerflag == (int)FlagColours.BLACK)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);
                }

                if (playerflag == (int)FlagColours.BLUE)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
                }

                if (playerflag == (int)FlagColours.YELLOW)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
                }

                if (playerflag == (int)FlagColours.Double_YELLOW)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, false);
                }

                if (playerflag == (int)FlagColours.WHITE)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
                }

                if (playerflag == (int)FlagColours.CHEQUERED)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
                }

                // Safety car state comes from the session packet instead: 1 lights SafetyCar, 2
                // lights VSC, and any other value clears both.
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

                // Max RPM and max gear are written only on change, so the setters are not called
                // every frame.
                if (GlobalSimData.GetMaxRPM() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM)
                    GlobalSimData.SetMaxRPM(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM);

                // One is subtracted from m_maxGears, so a value of 8 gives a max gear of 7.
                if (GlobalSimData.GetMaxGear() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1)
                    GlobalSimData.SetMaxGear(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1);

                // Convert.ToBoolean turns any non-zero limiter status into true.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_pitLimiterStatus));

                if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed == 1)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, false);
                }

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));

                // Speed is passed as it arrives in km/h here, and is divided by 3.6 for the lockup
                // check further down.
                GlobalSimData.UpdateSpeedKPH(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed);

                GlobalSimData.UpdateRPM(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineRPM, true);

                GlobalSimData.UpdateGear(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_gear, "");

                // Above 94 percent OSP latches on and the rev value is pinned at 1. Each later
                // frame in that band resets OSPCount. Zero rev lights clear the latch on the sixth
                // frame in a row: OSPCount counts 1 to 5 over the first five, and the sixth sees 5
                // > 4.
                if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent > 94)
                {
                    if (!OSP)
                    {
                        OSP = true;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(1, false, 0));
                    }

                    OSPCount = 0;

                }
                else if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent == 0)
                {
                    if (OSP)
                    {
                        if (OSPCount > 4)
                        {
                            OSP = false;
                            OSPCount = 0;
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                        }
                        else
                        {
                            OSPCount++;
                        }
                    }
                }
                else
                {
                    if (OSP)
                    {
                        OSP = false;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                    }
                }

                // When OSP is off, the rev value is the percent plus 6 above 50, scaled to 0 to 1.
                // For example 60 becomes 0.66, 94 becomes 1.0 and 50 stays 0.5. On the frame OSP
                // is set, this is skipped, so the 1 written above is kept.
                if (!OSP)
                {
                    double per = packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent;
                    if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent > 50)
                        per = per + 6;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(per / 100, false, 0));
                }

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_throttle);

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brake);

                // Clutch is scaled from 0 to 100 into 0 to 1, so 50 becomes 0.5; throttle, brake
                // and steer are passed through unscaled.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_clutch / 100d);

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_steer);

                // Dividing by 3.6 converts km/h to m/s, so 180 km/h becomes 50, and the four wheel
                // speeds from the motion packet are passed with it.
                GlobalSimData.WheelLockups(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed / 3.6, packetMotionDataNew.m_wheelSpeedFL, packetMotionDataNew.m_wheelSpeedFR, packetMotionDataNew.m_wheelSpeedRL, packetMotionDataNew.m_wheelSpeedRR);

                refreshLCD = true;
            }
        }

        /// <summary>
        /// Records the session packet just decoded as the last one seen.
        /// </summary>
        private void ProcessPacketSessionDataNew()
        {
            lastPacketSessionDataNew = packetSessionDataNew;
        }

        private void ProcessPackageParticipantsEveryFiveSeconds()
        {
        }

        private void ProcessPacketCarSetupDataNew()
        {
        }

        private void ProcessPackageFinalClassification()
        {
        }

        private void ProcessPackageInLobbyTwicePerSecond()
        {
        }

        /// <summary>
        /// Builds the player's position and heading from the motion packet and a list of every
        /// other occupied car slot, then hands both to CheckCarLeftAndRight. The position is passed
        /// as X, Z, Y.
        /// </summary>
        private void CarLeftRight()
        {
            // Heading is the angle from the car's position to a point one step along its forward
            // vector, with the components divided by 32767f, plus 90 degrees. The same formula is
            // used for opponents so all angles share one reference.
            CarCoordinates player = new CarCoordinates(packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionX, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionZ, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionY)
            {
                Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionX, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionZ, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionX + packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirX / 32767f, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionZ + packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirZ / 32767f) + 90
            };

            List<CarCoordinates> opponents = new List<CarCoordinates>();

            for (int i = 0; i < packetMotionDataNew.m_carMotionData.Length; i++)
            {
                if (i != packetMotionDataNew.m_header.m_playerCarIndex)
                {
                    // A slot whose position and forward components are all zero is treated as
                    // empty and left out, so unused entries do not appear as cars at the origin.
                    if (packetMotionDataNew.m_carMotionData[i].m_worldPositionX != 0 ||
                        packetMotionDataNew.m_carMotionData[i].m_worldPositionZ != 0 ||
                        packetMotionDataNew.m_carMotionData[i].m_worldPositionY != 0.0f ||
                        packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX != 0 ||
                        packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ != 0 ||
                        packetMotionDataNew.m_carMotionData[i].m_worldForwardDirY != 0
                        )
                    {
                        CarCoordinates car = new CarCoordinates(packetMotionDataNew.m_carMotionData[i].m_worldPositionX, packetMotionDataNew.m_carMotionData[i].m_worldPositionZ, packetMotionDataNew.m_carMotionData[i].m_worldPositionY)
                        {
                            Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(packetMotionDataNew.m_carMotionData[i].m_worldPositionX, packetMotionDataNew.m_carMotionData[i].m_worldPositionZ, packetMotionDataNew.m_carMotionData[i].m_worldPositionX + packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX / 32767f, packetMotionDataNew.m_carMotionData[i].m_worldPositionZ + packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ / 32767f) + 90
                        };

                        opponents.Add(car);
                    }
                }
            }

            CoordinateSystem.CheckCarLeftAndRight(player, opponents);
        }

        /// <summary>
        /// With the default argument, it drops the session, lap, telemetry, status and last-session
        /// packets, zeroes headerOld and clears GlobalSimData. With false, it resets only the car
        /// dimensions and the OSP latch. The dimensions 2 and 4.4 are set again on every call.
        /// </summary>
        public void Reset_All_Data(bool clearPacketdata = true)
        {
            CoordinateSystem.SetCarDimensions(2f, 4.4f);

            OSP = false;

            if (clearPacketdata)
            {
                packetSessionDataNew = null;
                packetLapDataNew = null;
                packetCarTelemetryDataNew = null;
                packetCarStatusDataNew = null;
                lastPacketSessionDataNew = null;
                // A zeroed header means the next packet's session UID is compared against a
                // default value rather than the session just cleared.
                headerOld = new F12020UDPFormat.PacketHeader();
                GlobalSimData.Clear(3);
            }
        }
    }
}
