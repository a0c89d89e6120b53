/*
 * Polls a shared-memory telemetry block for the ETS2 and ATS sim IDs and copies each new frame
 * into the app-wide GlobalSimData store. All of the work runs inside the constructor. For a
 * matching ID it resets the global data once, then loops roughly every 10 ms while SimConnect
 * reports the process running. Each pass checks that the mapped file is open and that its layout
 * version is readable, then calls ProcessData. ProcessData skips frames whose packet counter has
 * not moved; otherwise it converts speed, fuel and distance units, publishes the values and sets
 * refreshLCD, which the loop uses to raise the update event and mark the connection Connected.
 * When the process exits, the file is closed and the connection state becomes Off.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices; 
using static Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile.ETS_2_ATS;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.Helpers;


namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Constructing an instance holds the caller's thread for the whole sim session, because the
    /// polling loop runs inside the constructor.
    /// </summary>
    public class ETS_2_ATS_SMF 
    {
        /// <summary>
        /// Reader for the mapped telemetry file; its data field holds the latest frame once
        /// CastData has returned true.
        /// </summary>
        private Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile.ETS_2_ATS.ETS_2_ATS_SMF sMF_Telem = null;
        /// <summary>
        /// Layout version this reader understands. The loop compares it with the plugin's
        /// backwards-compatible version and with the plugin's own version before it reads any
        /// frame.
        /// </summary>
        private Version readVersion = new Version(1, 0, 0, 5);
        private Version backwardsCompatibleVersion;
        private Version plugInVersion;
        private Version sdkVersion;
        public bool isPaused = true;
        /// <summary>
        /// Packet counter of the last frame that was published. If the counter has not changed,
        /// there is no new frame to process.
        /// </summary>
        public ulong lastPacketCount;
        public string Session;
        /// <summary>
        /// Set by ProcessData only after a fresh frame has been published, and cleared on every
        /// loop pass.
        /// </summary>
        private bool refreshLCD;
        private Sim_ID simID;
        private int maxGear;
        private DateTime lastReceivedDate;
        /// <summary>
        /// Environment.TickCount taken at construction. The loop compares this value plus 2000 ms
        /// against the current tick count.
        /// </summary>
        private int lastreceiveTicks;
        double fuelDelta, fuel_range, fuel_Avg;
        /// <summary>
        /// Keeps the last nonzero consumption average, so a zero reading from the plugin does not
        /// blank the consumption display.
        /// </summary>
        float original_fuel_Avg;
        Unit_Speed speedUnit;
        Unit_Fuel fuelDisplayUnit;
        double fuelWeightPerLiter;
        double navigation_distance;
        /// <summary>
        /// Guards Reset so that it clears the global data only once per instance.
        /// </summary>
        bool isReset;

        /// <summary>
        /// An ID other than ETS2 or ATS falls through the switch without doing anything, so no
        /// reader is created and the constructor returns at once.
        /// </summary>
        public ETS_2_ATS_SMF(List<string> ProcessNames, Sim_ID ID)
        {
           
            switch (ID)
            {
                case Sim_ID.ETS2:
                case Sim_ID.ATS:
                    simID = ID;
                    refreshLCD = false;
                    isPaused = true;

                    lastreceiveTicks = Environment.TickCount;

                    sMF_Telem = new Assets.Race_Hub_Scripts.Services.SimData.SharedMemoryFile.ETS_2_ATS.ETS_2_ATS_SMF();
                    lastReceivedDate = DateTime.Now;

                    // Initializing is announced first. Reset then clears the global store and
                    // seeds default values before any telemetry arrives.
                    GlobalData.SetConnectionState(ConnectionState.Initializing);
                    Reset();

                    

                    DateTime lastUpdate = DateTime.Now;
                    // Target time in ms for one pass of the loop.
                    float delayTime = 10;

                    while (SimConnect.SimRunning(ProcessNames, simID)) // loop until process is closed
                    {
                        // adjust delay to account for the time it took to process telemetry
                        double timeElapsed = (DateTime.Now - lastUpdate).TotalMilliseconds;
                        // Only the rest of the 10 ms budget is slept. For example, if a pass took
                        // 3 ms the loop sleeps 7 ms, and if it took 12 ms there is no sleep.
                        if (timeElapsed < delayTime)
                        {
                            Thread.Sleep((int)(delayTime - timeElapsed));
                        }
                        lastUpdate = DateTime.Now;

                        try
                        {
                            if (sMF_Telem.IsOpen())
                            {
                                // CastData must succeed and the plugin's running flag must be
                                // nonzero before any version check or data read.
                                if (sMF_Telem.CastData() && Convert.ToBoolean(sMF_Telem.data.running))
                                {
                                    plugInVersion = new Version(sMF_Telem.data.plugInVersionBytes[0], sMF_Telem.data.plugInVersionBytes[1], sMF_Telem.data.plugInVersionBytes[2], sMF_Telem.data.plugInVersionBytes[3]);
                                    backwardsCompatibleVersion = new Version(sMF_Telem.data.backwardsCompatibleBytes[0], sMF_Telem.data.backwardsCompatibleBytes[1], sMF_Telem.data.backwardsCompatibleBytes[2], sMF_Telem.data.backwardsCompatibleBytes[3]);
                                    sdkVersion = new Version(sMF_Telem.data.sdkVersionMajor, sMF_Telem.data.sdkVersionMinor);

                                    // The frame's layout is newer than this reader can handle. The
                                    // loop marks itself paused and retries once a second without
                                    // reading data.
                                    if (readVersion < backwardsCompatibleVersion)
                                    {
                                        isPaused = true;
                                        Thread.Sleep(1000);

                                        continue;
                                    }

                                    // The plugin is older than the layout this reader expects, so
                                    // it is handled the same way: pause, wait one second and
                                    // retry.
                                    if (readVersion > plugInVersion)
                                    {
                                        isPaused = true;
                                        Thread.Sleep(1000);

                                        continue;
                                    }



                                    ProcessData();
                                    // Because refreshLCD is true only for a fresh packet, the
                                    // update event, the Connected state and the lastReceivedDate
                                    // timestamp advance only when new data actually arrived.
                                    if (refreshLCD)
                                    {
                                        GlobalSimData.OnSimDataUpdated();

                                        GlobalData.SetConnectionState(ConnectionState.Connected);
                                        lastReceivedDate = DateTime.Now;

                                    }
                                    refreshLCD = false;
                                    // The tick count is compared against the value stored at
                                    // construction, so once about 2 seconds have passed this
                                    // branch sets isPaused on every pass.
                                    if (lastreceiveTicks + 2000 < Environment.TickCount)
                                    {
                                        isPaused = true;
                                    }
                                }
                                else
                                {
                                    // Either the cast failed or the game reports that it is not
                                    // running.
                                    isPaused = true;
                                }
                                


                            }
                            else
                            {
                                // The mapped file is not available. The state drops back to
                                // Initializing and the loop waits 2 seconds before trying again.
                                isPaused = true;
                                GlobalData.SetConnectionState(ConnectionState.Initializing);
                                Thread.Sleep(2000);
                            }

                            // update connection state if game is paused based on last received game update
                            
                            if (isPaused)
                            {
                                // Paused is set only once, and only after no fresh frame has
                                // arrived for longer than GlobalData.pauseTimeOut. A later fresh
                                // frame sets Connected again.
                                if (GlobalData.ConnectionInfo != ConnectionState.Paused)
                                {
                                    if (DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                                    {
                                        GlobalData.SetConnectionState(ConnectionState.Paused);
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // Any error is recorded and the loop carries on with the next pass, so
                            // one bad frame does not end polling.
                            GlobalSimData.AddException(ex);
                        }
                    }


                    // The loop has ended because the sim process is gone, so the mapping is
                    // released.
                    if (sMF_Telem != null) sMF_Telem.Close();

                    GlobalData.SetConnectionState(ConnectionState.Off);
                    break;
            }
        }

        private void ProcessData()
        {
            // skip updating display if packet count hasn't changed
            if (lastPacketCount == sMF_Telem.data.packetCount)
            {
                // An extra 5 ms wait on an unchanged packet, added on top of the loop's own delay.
                Thread.Sleep(5);
                return;
            }

            //Session Details
            
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Car, sMF_Telem.data.truck_name);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.CarClass, sMF_Telem.data.truck_brand);

            // The BestLpt key carries the trailer text for this sim.
            if(sMF_Telem.data.trailer_connected)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BestLpt, "Trailer");
            }
            else
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BestLpt, "No Trailer");
            }

            // Max RPM and gear count are pushed only when they differ from the stored values.
            if (GlobalSimData.GetMaxRPM() != sMF_Telem.data.rpm_limit)
            {
                GlobalSimData.SetMaxRPM(sMF_Telem.data.rpm_limit);
            }

            if(GlobalSimData.GetMaxGear() != sMF_Telem.data.forward_gear_count)
            {
                GlobalSimData.SetMaxGear((int)sMF_Telem.data.forward_gear_count);
            }

            if(sMF_Telem.data.delivery_time != 0)
            {
                // The remaining delivery time is (delivery_time - game_time) * 60. For example,
                // delivery 600 and game time 540 gives 60 * 60 = 3600 for the TimeSpan value.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.LastLpt, new CustomTimes((sMF_Telem.data.delivery_time-sMF_Telem.data.game_time)*60d, false, 0, false, TimeType.TimeSpan));
            }
            else
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.LastLpt, new CustomTimes());
            }
            
            // A zero navigation time publishes an empty CustomTimes rather than a zero duration.
            if (sMF_Telem.data.navigation_time != 0)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.CurLpt, new CustomTimes(sMF_Telem.data.navigation_time, false, 0, false, TimeType.TimeSpan));
            }
            else
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.CurLpt, new CustomTimes());
            }
            // next_rest_stop is scaled by 60 in the same way as the delivery time, with no check
            // for zero.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TimeLeft, new CustomTimes(sMF_Telem.data.next_rest_stop * 60d, false, 0, false, TimeType.TimeSpan)); 
            GlobalSimData.UpdateRPM(sMF_Telem.data.rpm,true);
            GlobalSimData.UpdateGear(sMF_Telem.data.gear, "");

            GlobalSimData.UpdateSpeedMeterPerSecond(sMF_Telem.data.speed);


            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, sMF_Telem.data.throttle);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, sMF_Telem.data.brake);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, sMF_Telem.data.clutch);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, sMF_Telem.data.steering);

           
            // Fuel level as a fraction of tank capacity, for the bar display.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Fuel_Bar, sMF_Telem.data.fuel / sMF_Telem.data.fuel_capacity);
            GlobalSimData.UpdateFuelDisplayValues(KeyShort.Fuel, sMF_Telem.data.fuel);


            speedUnit = GlobalSimData.GetSpeedUnit();
            fuelDisplayUnit = GlobalSimData.GetFuelDisplayUnit();
            // A zero average keeps the previous nonzero value.
            if (sMF_Telem.data.fuel_Avg != 0)
            {
               original_fuel_Avg = sMF_Telem.data.fuel_Avg;
            }

            //speed
            if (speedUnit == Unit_Speed.MPH)
            {
                fuel_range = UnitConverter.KilometersToMiles(sMF_Telem.data.fuel_range);
                fuel_Avg = UnitConverter.MilesToKilometers(original_fuel_Avg);
                // Navigation distance arrives in metres, so it is divided by 1000 before any miles
                // conversion. For example, 12500 m becomes 12.5 km.
                navigation_distance = UnitConverter.KilometersToMiles(sMF_Telem.data.navigation_distance_in_meters / 1000d);
            }
            else
            {
                fuel_range = sMF_Telem.data.fuel_range;
                fuel_Avg = original_fuel_Avg;
                navigation_distance = sMF_Telem.data.navigation_distance_in_meters / 1000d;
            }

            //fuel
            if (fuelDisplayUnit == Unit_Fuel.Gallons)
            {
                // The gallon conversion is applied after the speed-unit step, so a rate already
                // converted per mile is converted again for volume.
                fuel_Avg = UnitConverter.Liter_to_Gallons(fuel_Avg);
            }
            else if (fuelDisplayUnit == Unit_Fuel.Kilo)
            {
                //In Liters
                fuelWeightPerLiter = GlobalSimData.GetFuelWeightperLiter();
                // Kilo mode multiplies litres by the weight per litre held in GlobalSimData. Reset
                // seeds this with 0.75 through SetOriginalFuelUnit.
                fuel_Avg = fuel_Avg * fuelWeightPerLiter; //convert to Kilograms
            }
            else
            {
                //Liters
            }

            

            // Range is shown divided by 100 and the average multiplied by 100. For example, a
            // range of 850 shows 8.50, and an average of 0.33 shows 33.00.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FlLpsLeft, new CustomDouble((fuel_range / 100), false, 2));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FlConsAVG, new CustomDouble(fuel_Avg * 100, false, 2));

            if (sMF_Telem.data.navigation_distance_in_meters != 0)
            {
                // With an active route, the delta is the fuel range minus the remaining route
                // distance, scaled by 1/100. For example, (850 - 300) / 100 = 5.5, which is
                // positive when the range exceeds the route.
                double fuelChange = fuel_range - navigation_distance;
                fuelDelta = fuelChange / 100;
            }
            else
            {
                fuelDelta = fuel_range / 100;
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FlLpsDelt, new CustomDouble(fuelDelta, true, 2));
            // The bar value is a tenth of the delta. For example, a delta of 5.5 gives 0.55.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FlLpsD_D_Bar, 10 * fuelDelta / 100);

            // The Laps key carries the remaining navigation distance, shown with one decimal.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Laps, new CustomDouble(navigation_distance, false, 1));

            // One average wheel wear drives all four wheels. The value is inverted to give what
            // remains: wear of 0.12 gives 0.88 on the bars and 88 on the numeric fields.
            CustomDouble wearVal = new CustomDouble(1- sMF_Telem.data.wear_wheels_avg, false, 0);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, wearVal);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, wearVal);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, wearVal);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, wearVal);
            CustomDouble wearVal2 = new CustomDouble(wearVal.val * 100, false, 0);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, wearVal2);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, wearVal2);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, wearVal2);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, wearVal2);

            //Temps and pressures
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, sMF_Telem.data.brake_temperature);
            // A single brake temperature is used for all four corners.
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, sMF_Telem.data.brake_temperature);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, sMF_Telem.data.brake_temperature);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, sMF_Telem.data.brake_temperature);

            GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, sMF_Telem.data.oil_temperature);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, sMF_Telem.data.water_temperature);

            // Oil pressure is passed in with PSI as its source unit.
            GlobalSimData.UpdatePressure(KeyShort.OilPress, Unit_Pressure.PSI, sMF_Telem.data.oil_pressure);


            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.isOverheating, Convert.ToBoolean(sMF_Telem.data.water_temperature_warning));
            // Ignition and engine flags are negated, so these LEDs light when the ignition or
            // engine is off.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Ignition_Off, !Convert.ToBoolean(sMF_Telem.data.ignition_on));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Engine_Off, !Convert.ToBoolean(sMF_Telem.data.engine_on));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Lowfuel, Convert.ToBoolean(sMF_Telem.data.fuel_warning));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.HandBrake, Convert.ToBoolean(sMF_Telem.data.parking_brake));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ParkingLights, Convert.ToBoolean(sMF_Telem.data.light_parking));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LowBeam, Convert.ToBoolean(sMF_Telem.data.light_low_beam));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.HighBeam, Convert.ToBoolean(sMF_Telem.data.light_high_beam));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.HeadLights, Convert.ToBoolean(sMF_Telem.data.light_beacon));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Left_Indicator, Convert.ToBoolean(sMF_Telem.data.indicator_left));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Right_Indicator, Convert.ToBoolean(sMF_Telem.data.indicator_right));


            // The counter is stored only after every value is published. If an exception
            // interrupts the method earlier, the same packet is processed again on the next pass.
            lastPacketCount = sMF_Telem.data.packetCount;
            refreshLCD = true;
        }

        /// <summary>
        /// Runs once per instance. It clears the global store, sets litres with 0.75 weight per
        /// litre, a max gear of 4 and a max RPM of 1500, then announces a session change under the
        /// sim ID's name with the session name "Unknown".
        /// </summary>
        private void Reset()
        {
            if (isReset)
            {
                return;
            }

            GlobalSimData.Clear(1);

            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);

            Session = "Unknown";

            maxGear = 4;
            GlobalSimData.SetMaxGear(maxGear);

            GlobalSimData.SetMaxRPM(1500);

            refreshLCD = false;
            GlobalSimData.CarTrackSessionChange(simID.ToString(), "", "", Session, "",false);
            isReset = true;
        }
    }
}
