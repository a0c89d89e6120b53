/*
 * Generates race telemetry itself and publishes it through GlobalSimData, using a loop in the
 * constructor that moves one simulated car around a 5797 m lap at up to about 60 updates a second.
 * On each tick the loop picks an engine mode and steps rpm, gear, speed, distance, brake
 * temperatures, energy and battery values in a CodeMasterExtended instance. It also places nine
 * cars at fixed gaps behind the player, then hands the instance to ProcessData. ProcessData
 * publishes the values, and while the isReset flag set by Reset is true it first registers the
 * session, the drivers and fixed setup values. When SimConnect reports the test sim stopped, the
 * loop ends and Reset clears the shared data again.
 */
using System;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.Helpers;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// All work happens inside the constructor, which blocks its caller until SimConnect.SimRunning
    /// returns false, so creating an instance runs the whole session.
    /// </summary>
    public class Test
    {

        /// <summary>
        /// Rev-light fill from 0 to 100, recomputed in ProcessData on each tick when the RPM
        /// override is off.
        /// </summary>
        private int rev_lights_percent;

        //Code Masters Extended Mode Data Structure.  All floating point data

        private String TrackName = "Monza";

        /// <summary>
        /// Mutable state of the simulated car, with one instance for the whole run. rpm is held in
        /// tenths of real rpm (the code compares rpm * 10 with the maximum), speed is in metres per
        /// second, Meter is metres into the current lap, and each 1000 of KERS is one step of
        /// E_LapLeft.
        /// </summary>
        class CodeMasterExtended
        {
            public float timeElapsed;
            public float lapTimeCurrent;
            /// <summary>
            /// On passing Tracksize the overshoot is kept, so a reading of 5800 m becomes 3 m into
            /// the next lap.
            /// </summary>
            public double Meter;
            /// <summary>
            /// 80 tenths means the car starts at 800 real rpm.
            /// </summary>
            public float rpm = 80;
            public float distance;
            /// <summary>
            /// 400000 gives an E_LapLeft of 400; the value refills to this amount at every lap end.
            /// </summary>
            public float KERS = 400000;
            public float maxKers = 400000;
            public float Fuel = 140;
            public float maxFuel = 140;
            public float speed;
            public float wheel_speed_bl;
            public float wheel_speed_br;
            public float wheel_speed_fl;
            public float wheel_speed_fr;
            /// <summary>
            /// Float starting at 0 and cast to int to index CircumferenceRatio; slot 0 there stays
            /// 0, so the car cannot move until the start sets gear 1.
            /// </summary>
            public float gear;
            public float laps;
            public float drs;
            public float sector;
            public float BrakeTemps_bl = 500;
            public float BrakeTemps_br = 500;
            public float BrakeTemps_fl = 500;
            public float BrakeTemps_fr = 500;
            public float LapsCompleted;
            public float LapsTotal = 53;
            public float LastLapTime;
            /// <summary>
            /// Lap length in metres; ProcessData also registers every driver with this length.
            /// </summary>
            public float Tracksize = 5797;
            public float maxEngineRPM = 18850;
            public float maxGear = 8;
            public float TyreTemps_fl = 80;
            public float TyreTemps_Outside_fl = 81;
            public float TyreTemps_Inside_fl = 79;
            public float TyreTemps_fr = 80;
            public float TyreTemps_Outside_fr = 81;
            public float TyreTemps_Inside_fr = 79;
            public float TyreTemps_rl = 80;
            public float TyreTemps_Outside_rl = 81;
            public float TyreTemps_Inside_rl = 79;
            public float TyreTemps_rr = 80;
            public float TyreTemps_Outside_rr = 81;
            public float TyreTemps_Inside_rr = 79;
            public float AirTemp = 25.7f;
            public float TrackTemp = 36.4f;
            public float OilTemp = 110;
            public float WaterTemp = 100;
            public float WaterPress = 5.5f;
            public float BBias = 55;
            public int E_DeployMode;
            public int E_HarvestMode;
            public float E_LapLeft;
            public float E_LapUsed;
            public double E_LapUsed_Percent;
            public double E_LapLeft_Percent;
            /// <summary>
            /// Battery store, clamped to 0..800000 on each tick; brake harvesting adds to it and
            /// KERS drops take from it.
            /// </summary>
            public double Bat_Charge = 400;
            public int ABS = 1;
            public int TC = 2;
            public int TC_F = 1;
            public int TC_R = 3;
            public int FuelAdd = 75;
            public double tireWear;
            public double StbltyAss = 0.7;
            public int Adj_F_Wing = 4;
            public int ThrtlShap = 2;
            public int ARB_F = 2;
            public int ARB_R = 2;
            public int WJ_L = -20;
            public int WJ_R = 20;
            public int Diff_1 = 1;
            public int Diff_2 = 2;
            public int Diff_3 = 3;
        }

        //Car Positions.  We're going to have ten drivers and ten cars
		private OtherCar[] AllCars;
		/// <summary>
		/// Never assigned, so it stays 0 and the player is reported as driver 0, matching
		/// AllCars[0].
		/// </summary>
		private int idx_MyCar;
		/// <summary>
		/// KERS from the previous tick as an int; it starts at 0, so the first tick takes nothing
		/// from the battery.
		/// </summary>
		private int OldKers;
        /// <summary>
        /// Label of the current mode; only the value "Brake" changes behaviour, by turning on
        /// battery harvesting.
        /// </summary>
        private string EngineMode;
		/// <summary>
		/// Fuel map chosen by the FlTargDelt check, 1 when saving and 3 when pushing; it is 0 until
		/// the first switch, giving deploy mode 0 and harvest mode 4.
		/// </summary>
		private int nextFuel;

        //Reset the game
        private bool isReset = false;
        /// <summary>
        /// Set at the end of ProcessData and cleared after each tick, so OnSimDataUpdated is not
        /// raised for a tick whose ProcessData threw.
        /// </summary>
        private bool refreshLCD = false;
        /// <summary>
        /// False for the first two seconds; while false the gear stays 0 and no mode logic runs.
        /// </summary>
        private bool started = false;

		/// <summary>
		/// Reset is called before the loop so that isReset is true and the first ProcessData call
		/// performs the one-time registration.
		/// </summary>
		public Test()
		{
			//set up the connection and check to see if it worked.

			AllCars = new OtherCar[10];//All cars info

			CodeMasterExtended data = new CodeMasterExtended();
			DateTime start = DateTime.Now;
			Reset();

			double OldFuelValue = 0;
			bool KersChopping = false;
			// MaxRpm is 18850, and the later MaxRpm / 60 is integer division, giving 314.
			int MaxRpm = Convert.ToInt16(data.maxEngineRPM);
			float OverHeatRate = 0.03f;
            float CooldownRate = 0.03f;
            float lastReset = 0;
			// With 0.66 the next two lines give 0.33 and a circumference of 2π × 0.33 ≈ 2.0735 m,
			// which turns wheel revolutions per second into metres per second.
			double TyreCircumference = 0.66;
			double WheelDiameterInFeet = TyreCircumference / 2;
			double CalculatedWheelCircCM = 2 * (Math.PI * (WheelDiameterInFeet));
            // Slot g holds wheel revolutions per engine revolution for gear g, chosen so that
            // MaxRpm in that gear gives the listed km/h; slot 0 is left at 0.
            double[] CircumferenceRatio = new double[9];
        
            // Gear 1: 70 / 3.6 = 19.44 m/s, / 2.0735 = 9.378 wheel rev/s, / 314 = 0.0299. At 18850
            // rpm that gives 314.2 × 0.0299 × 2.0735 ≈ 19.5 m/s, about 70 km/h.
            CircumferenceRatio[1] = (70.0f / 3.6) / CalculatedWheelCircCM / (MaxRpm / 60);
            CircumferenceRatio[2] = (130.0f / 3.6) / CalculatedWheelCircCM / (MaxRpm / 60);
            CircumferenceRatio[3] = (180.0f / 3.6) / CalculatedWheelCircCM / (MaxRpm / 60);
            CircumferenceRatio[4] = (240.0f / 3.6) / CalculatedWheelCircCM / (MaxRpm / 60);
            CircumferenceRatio[5] = (280f / 3.6) / CalculatedWheelCircCM / (MaxRpm / 60);
            CircumferenceRatio[6] = (310f / 3.6) / CalculatedWheelCircCM / (MaxRpm / 60);
            CircumferenceRatio[7] = (330f / 3.6) / CalculatedWheelCircCM / (MaxRpm / 60);
            CircumferenceRatio[8] = (345f / 3.6) / CalculatedWheelCircCM / (MaxRpm / 60);


            // Scale for rpm gain and fuel burn: 1.5 when pushing and 0.5 when saving, swapped by
            // the FlTargDelt check.
            float backgroundAccum = 1.5f;
			EngineMode = "Fast";

			// Durations in seconds for modes 1, 2 and 3. Each switch redraws them with
			// rnd.Next(min, current), whose upper bound is exclusive, so they shrink toward 5, 1
			// and 2 and stay there until the fuel-mode check sets them back.
			int thisCarCorningTime = 12, thisCarCoolingDownTime = 10, thisCarCruisingTime = 10; //set each cars time accumulations
			// Current mode: 1 accelerates, 2 brakes or lifts, and any other value cruises.
			int nextSwitchStamp = 1;
			// Time at which the current mode began; mode durations are measured from here.
			float cummulative_time = 0;

            


			// Elapsed seconds at the last processed tick, used for the 17 ms throttle and as the
			// time step for distance.
			double lastStamp = 0;

			// AllCars holds structs, so assigning through the index writes into the array element
			// itself.
			AllCars[0].Driver = "Player";
			AllCars[0].Car = "Car " + (1).ToString();
			AllCars[1].Driver = "2nd Driver";
			AllCars[2].Driver = "3rd Driver";

            // From index 3 on, the name is built from index + 1, so index 3 becomes "4th Driver";
            // all nine get "Car " + (index + 1).
            for (int driver_counter = 1; driver_counter < AllCars.Length; driver_counter++)
            { // skip 0 as this will be us!
                if (driver_counter > 2)
                {
                    AllCars[driver_counter].Driver = (driver_counter + 1).ToString() + "th Driver";
                }
                AllCars[driver_counter].Car = "Car " + (driver_counter + 1).ToString();
            }


            //Set the connection state.
            GlobalData.SetConnectionState(ConnectionState.Connected);


			while (SimConnect.SimRunning(null, Sim_ID.Test))
			{
				// Any exception in a tick is swallowed, and the loop carries on with the next
				// pass.
				try
				{
					data.drs = 0.0f;
					TimeSpan sp = DateTime.Now - start;
					data.timeElapsed = (float)sp.TotalSeconds;
					if (lastStamp + 0.017 < data.timeElapsed)
					{ // do not hammer this app.  17ms is 60hz so no point in doing it more!
						// The start happens once, after two seconds. Gear 1 is engaged so the car
						// can move, and cummulative_time is set 10 s ahead, so the timed switch
						// out of mode 1 cannot come before 10 + 12 = 22 s after the start.
						if (!started && data.timeElapsed > 2)
						{
							started = true;
							lastReset = data.timeElapsed;
                            cummulative_time = lastReset + 10; //because we have a 10 second delay for race start
                            data.gear = 1;
							//we have a simulated 5 second delay at the start of the race, so make sure all the cars are haning about for that period.
							for (int driver_counter = 1; driver_counter < AllCars.Length; driver_counter++)
							{
								// The other cars' lap timers start here; the player's lap timer
								// runs from lastReset.
								AllCars[driver_counter].LapStartET = data.timeElapsed;
							}

							GlobalSimData.RaceStart();
						}


						//Work out which sector we are in.
						if (data.Meter < 1972)
						{
							// 1972 m and 3790.9 m split the lap into three sectors. This check
							// runs before Meter is advanced, so a lap ends on the tick after the
							// car passes Tracksize.
							data.sector = 0;
						}
						else if (data.Meter < 3790.9)
						{
							data.sector = 1;
						}
						else if (data.Meter < data.Tracksize)
						{
							data.sector = 2;
						}
						else
						{
                            // On a completed lap the counters advance and KERS refills.
                            // OldFuelValue of -1 closes any KERS drain window, and the lap timer
                            // restarts.
                            data.laps++;
							data.LapsCompleted++;
							data.LastLapTime = data.lapTimeCurrent;
							data.KERS = 400000;
                            OldFuelValue = -1;
                            lastReset = data.timeElapsed;
							data.sector = 0;
							data.Meter = data.Meter - data.Tracksize;
						}

						Random rnd = new Random();
						if (started)
						{
							// The lap timer runs from lastReset, which is the start time on the
							// first lap and the lap-end time after that.
							data.lapTimeCurrent = data.timeElapsed - lastReset;

							//Normally we check to see this afger we have modified the RPM but we dont know what driving mode we are in yet so we dont care about it until the next tick.


							//Set the driving mode
							if (nextSwitchStamp == 1)
							{
								// Mode 1 ends after thisCarCorningTime seconds and moves to 2 or
								// 3, because rnd.Next(2, 4) returns 2 or 3.
								if (data.timeElapsed - cummulative_time > thisCarCorningTime)
								{
									cummulative_time = data.timeElapsed;
									nextSwitchStamp = (rnd.Next(2, 4));
									thisCarCorningTime = rnd.Next(5, thisCarCorningTime);
									thisCarCoolingDownTime = rnd.Next(1, thisCarCoolingDownTime);
                                    thisCarCruisingTime = rnd.Next(2, thisCarCruisingTime);
								}
							}
							else if (nextSwitchStamp == 2)
							{
								if (data.timeElapsed - cummulative_time > thisCarCoolingDownTime)
								{
									cummulative_time = data.timeElapsed;
									// A draw of 2 is folded into 1, so after mode 2 the next mode
									// is 1 two times in three and 3 otherwise.
									nextSwitchStamp = (rnd.Next(1, 4));//1,3 so 2 is not possible!
                                    if (nextSwitchStamp == 2)
                                    {
                                        nextSwitchStamp = 1;
                                    }


									thisCarCorningTime = rnd.Next(5, thisCarCorningTime);
									thisCarCoolingDownTime = rnd.Next(1, thisCarCoolingDownTime);
                                    thisCarCruisingTime = rnd.Next(2, thisCarCruisingTime);
								}
							}
							else
							{
                                if (data.timeElapsed - cummulative_time > thisCarCruisingTime)
                                {
                                    cummulative_time = data.timeElapsed;
                                    // A draw of 3 is folded into 2, so after mode 3 the next mode
                                    // is 1 one time in three and 2 otherwise.
                                    nextSwitchStamp = (rnd.Next(1, 4));
                                    //1,2 so 3 is not possible!
                                    if (nextSwitchStamp > 2)
                                    {
                                        nextSwitchStamp = 2;
                                    }

                                    thisCarCorningTime = rnd.Next(5, thisCarCorningTime);
                                    thisCarCoolingDownTime = rnd.Next(1, thisCarCoolingDownTime);
                                    thisCarCruisingTime = rnd.Next(2, thisCarCruisingTime);
                                }
                            }

							if (nextSwitchStamp == 1)
							{
								if (data.rpm * 10 < MaxRpm) //Is the rpm less than max RPM?
								{
									// A speed of 0 would divide by zero in the rpm step below, so
									// it is raised to 1 m/s.
									if (data.speed == 0)
									{
										data.speed = 1;
									}
									EngineMode = "Accelerate";
									// The gain is inversely proportional to speed: at 1 m/s it is
									// 3 / (3.6 / 350) × 1.5 ≈ 437 tenths, and at 97 m/s (350 km/h)
									// it is about 4.5 tenths.
									data.rpm += 3f / (float)(data.speed * 3.6 / 350) * backgroundAccum;

                                    // Burn per tick grows as rpm falls, because it is scaled by
                                    // MaxRpm / rpm × 10.
                                    data.Fuel -= (float)(0.003f * (MaxRpm / data.rpm * 10) / 500) * backgroundAccum;

									if (data.gear > 1)
									{
										// OldFuelValue holds the lap time of the last upshift, so
										// above first gear KERS drains by 1000 per tick for 0.5 s
										// after each upshift.
										if (OldFuelValue + 0.5 > data.lapTimeCurrent) //is this a new fuel value?
										{
											data.KERS -= 1000;

											if (data.KERS < 1000)//KERS is empty!!!
											{
												data.KERS = 0;//KERS is empty!
											}
										}
									}

								}
								// These rates heat or cool the brakes later in this tick.
								OverHeatRate = data.speed / 150;
                                CooldownRate = data.speed / 300;
                            }

							else if (nextSwitchStamp == 2)
							{
								// Slowing continues only above 6000 real rpm; below that the car
								// goes back to mode 1, and no rate is set this tick.
								if (data.rpm * 10 > 6000)
								{
									// When saving fuel and within 0.5 s of cummulative_time, the
									// car lifts gently. Otherwise it brakes, with an rpm drop 100
									// times larger and front heating five times faster.
									if (KersChopping && data.timeElapsed - 0.5 < cummulative_time)
									{
										EngineMode = "Lift'n'Cost";
										data.rpm -= 0.03f * (data.speed / 10);
										OverHeatRate = data.speed / 150;
                                        CooldownRate = data.speed / 300;
                                    }
                                    else
                                    {
                                        EngineMode = "Brake";
                                        data.rpm -= 3f * (data.speed / 10);
                                        OverHeatRate = data.speed / 30;
                                        CooldownRate = data.speed / 60;
                                    }
								}
								else
								{
									//extra safety net for those times when the wheel speed is over target but so is rpm.

									nextSwitchStamp = 1;


								}
							}
							else
							{
                                // Cruising adds a fixed 1 × backgroundAccum tenths per tick and
                                // burns a third of the accelerate rate at the same rpm.
                                EngineMode = "Cruise";
                                data.rpm += 1 * backgroundAccum;
                                data.Fuel -= (float)(0.001f * (MaxRpm / data.rpm * 10) / 500) * backgroundAccum;
                                OverHeatRate = data.speed / 150;
                                CooldownRate = data.speed / 300;
                            }

							// At 345 km/h the mode is forced to 2, overriding the timers.
							if (data.speed * 3.6 >= 345) // top speed reached!
							{
								nextSwitchStamp = 2; //brake!
							}
						}

						// On an upshift, the new rpm is the engine speed that the current wheel
						// speed gives in the new gear, and the lap time is stored to open the KERS
						// drain window; in eighth gear rpm is left unchanged.
						if (data.rpm * 10 >= MaxRpm)
						{//Time to gear change!
							if (data.gear < 8)
							{
								data.gear++;
                                data.rpm = data.wheel_speed_fl / (float)CircumferenceRatio[(int)data.gear] * 6;
                                OldFuelValue = data.lapTimeCurrent;
                            }
                        }
						else if (data.gear > 1 && data.wheel_speed_fl / (float)CircumferenceRatio[(int)data.gear] * 6 < 1000)
						{
							// The downshift happens when the rpm the current gear gives at this
							// wheel speed falls below 1000 tenths (10000 real rpm); rpm is then
							// recomputed for the lower gear, which raises it.
							data.gear--;
                            data.rpm = data.wheel_speed_fl / (float)CircumferenceRatio[(int)data.gear] * 6;
                        }


                        // Wheel rev/s is engine rev/s (rpm × 10 / 60) × the ratio, and m/s is
                        // wheel rev/s × the circumference. In gear 0 the ratio is 0, so speed
                        // stays 0 before the start.
                        data.wheel_speed_fl = data.rpm * 10 / 60 * (float)CircumferenceRatio[(int)data.gear];

						data.speed = data.wheel_speed_fl * (float)CalculatedWheelCircCM;



						// Distance integrates speed over the time since the last processed tick.
						data.Meter = data.Meter + (data.speed * (float)(data.timeElapsed - lastStamp));

						// Completed laps plus the lap fraction: 3 laps and 2898.5 m gives 3.5.
						data.distance = data.LapsCompleted + (float)(data.Meter / data.Tracksize);
						// Front brakes heat and rear brakes warm only while braking without fuel
						// saving; in every other case all four cool at the same rates.
						if (nextSwitchStamp == 2 && !KersChopping)
						{
							data.BrakeTemps_fr += OverHeatRate;
							data.BrakeTemps_fl += OverHeatRate;
							data.BrakeTemps_br += CooldownRate;
							data.BrakeTemps_bl += CooldownRate;
						}
						else
						{
							data.BrakeTemps_fr -= OverHeatRate;
							data.BrakeTemps_fl -= OverHeatRate;
							data.BrakeTemps_br -= CooldownRate;
							data.BrakeTemps_bl -= CooldownRate;
						}


						//add to or subtract 500. Stops temps exceeding range.
						if (data.BrakeTemps_fr > 1000)
						{
							// Temperatures wrap, dropping by 500 above 1000 and rising by 500
							// below 50, so they stay roughly between 50 and 1000 without clamping.
							data.BrakeTemps_fr = data.BrakeTemps_fr - 500;

						}
						else
						{
							if (data.BrakeTemps_fr < 50)
							{
								data.BrakeTemps_fr = data.BrakeTemps_fr + 500;
							}
						}

						if (data.BrakeTemps_fl > 1000)
						{
							data.BrakeTemps_fl = data.BrakeTemps_fl - 500;

						}
						else
						{
							if (data.BrakeTemps_fl < 50)
							{
								data.BrakeTemps_fl = data.BrakeTemps_fl + 500;
							}
						}

						if (data.BrakeTemps_br > 1000)
						{
							data.BrakeTemps_br = data.BrakeTemps_br - 500;

						}
						else
						{
							if (data.BrakeTemps_br < 50)
							{
								data.BrakeTemps_br = data.BrakeTemps_br + 500;
							}
						}

						if (data.BrakeTemps_bl > 1000)
						{
							data.BrakeTemps_bl = data.BrakeTemps_bl - 500;

						}
						else
						{
							if (data.BrakeTemps_bl < 50)
							{
								data.BrakeTemps_bl = data.BrakeTemps_bl + 500;
							}
						}


						//Reset the stepping rate to something small.
						OverHeatRate = (float)0.003;
						// This applies on the next tick whenever the mode code sets no rate, such
						// as before the start or in mode 2 below 6000 rpm.
						CooldownRate = (float)0.003;


						// FlTargDelt is read back from the shared dictionary. Only a CustomDouble
						// counts; any other type leaves dvalue at 0, which changes nothing.
						var newDelta = GlobalSimData.GetValue_DataDictionary(KeyShort.FlTargDelt);
						double dvalue = 0;
						//Lets do some stuff
						if (newDelta != null)
						{
							if(newDelta.GetType() == (typeof(CustomDouble)))
							{
                                dvalue=((CustomDouble)newDelta).val;
							}

							// Only a value below -1 switches to saving, and only a value above 1
							// switches back; anything in between keeps the current mode.
							// backgroundAccum is only ever 0.5 or 1.5, so these checks act as a
							// mode test.
							if (backgroundAccum >= 1.0f && dvalue < -1)
							{
								backgroundAccum = 0.5f;
								//Save Some fuel
								KersChopping = true;
                                nextFuel = 1;
								thisCarCorningTime = (12);
								thisCarCoolingDownTime = (5);
								thisCarCruisingTime = (12);
							}

							if (backgroundAccum <= 1.0f && dvalue > 1)
							{
								backgroundAccum = 1.5f;
								KersChopping = false;
                                nextFuel = 3;
								thisCarCorningTime = (12);
								thisCarCoolingDownTime = (10);
								thisCarCruisingTime = (10);
							}
						}

                        // Deploy and harvest always sum to 4: saving gives 1 and 3, and pushing
                        // gives 3 and 1.
                        data.E_DeployMode = nextFuel;
                        data.E_HarvestMode = 4 - nextFuel;
                        // KERS in thousands: 400000 gives 400 left and 0 used, and the percentages
                        // below are fractions of 400 from 0 to 1.
                        data.E_LapLeft = (int)data.KERS / 1000;
                        data.E_LapUsed = 400 - (int)data.KERS / 1000;
                        data.E_LapUsed_Percent = data.E_LapUsed / (double) 400;
                        data.E_LapLeft_Percent = data.E_LapLeft / (double)400 ;
                        // Tyre life falls by 0.01 per completed lap from 1.0, reaching 0.47 after
                        // 53 laps, and is floored at 0.
                        data.tireWear = (100f - data.LapsCompleted) / 100d;
                        if (data.tireWear < 0)
						{
							data.tireWear = 0;
						}

						//Deal with battery power
						if (EngineMode == "Brake")
						{
							
							// Harvesting happens only in "Brake" mode, adding 200 per harvest step
							// per tick.
							data.Bat_Charge += data.E_HarvestMode * 200;

						}

						// Each drop in KERS since the last tick is taken from the battery; the
						// refill at lap end raises KERS, so it takes nothing.
						if (data.KERS < OldKers)
						{
							data.Bat_Charge -= OldKers - (int)data.KERS;
						}

						if (data.Bat_Charge < 0)
						{
							data.Bat_Charge = 0;
						}

						if (data.Bat_Charge > 800000)
						{
							data.Bat_Charge = 800000;
						}

						OldKers = (int)data.KERS;
						//------------------------

						AllCars[0].totalDistance = data.distance;
						// The player's entry mirrors the car state, so it goes through the same
						// lap and position reporting as the other cars.
						AllCars[0].LapsCompleted = (int)data.LapsCompleted;
						AllCars[0].LapDist = data.distance - data.LapsCompleted;
						AllCars[0].LastLapTime = data.LastLapTime;
						AllCars[0].sector = (int)data.sector;
						AllCars[0].LapStartET = lastReset;


                        for (int driver_counter = 1; driver_counter < AllCars.Length; driver_counter++)
						{
							// Each car is placed driver_counter × 0.003 laps behind the car before
							// it, so car i trails the player by 0.003 × i(i+1)/2 laps: car 3 by
							// 0.018 laps (about 104 m) and car 9 by 0.135 laps (about 783 m).
							// oldLapsCompleted detects when this placement crosses a lap line.
							int oldLapsCompleted = AllCars[driver_counter].LapsCompleted;
							//Where is this car

							AllCars[driver_counter].totalDistance = AllCars[driver_counter - 1].totalDistance - driver_counter * 0.003;



							//To stop the leaders at a distance, update the actual cars only.

							if (AllCars[driver_counter].totalDistance > 0)
							{
								// Only cars with a positive distance get a lap, a lap fraction and
								// a sector; cars still behind the line keep their earlier values.
								AllCars[driver_counter].LapsCompleted = (int)Math.Floor(AllCars[driver_counter].totalDistance);
								AllCars[driver_counter].LapDist = AllCars[driver_counter].totalDistance - AllCars[driver_counter].LapsCompleted;

								if (oldLapsCompleted < AllCars[driver_counter].LapsCompleted)
								{
									// A new lap closes the car's lap timer and starts the next
									// one.
									AllCars[driver_counter].LastLapTime = data.timeElapsed - AllCars[driver_counter].LapStartET;
									AllCars[driver_counter].LapStartET = data.timeElapsed;
								}
                                //where are we on track?
                                if (AllCars[driver_counter].LapDist > 0.65395)
								{
									// 0.65395 and 0.3401 of a lap match the player's 3790.9 m and
									// 1972 m boundaries on a 5797 m lap.
									AllCars[driver_counter].sector = 2;
								}
								else
								{
									if (AllCars[driver_counter].LapDist > 0.3401)
									{
										AllCars[driver_counter].sector = 1;
									}
									else
									{
										AllCars[driver_counter].sector = 0;
									}
								}
                            }




                        }




						// lastStamp is set before ProcessData, so the next tick's time step is
						// measured from here.
						lastStamp = data.timeElapsed;
                        ProcessData(data);



						if (refreshLCD)
						{
							GlobalSimData.OnSimDataUpdated();
                        }

                        refreshLCD = false;

                    }
					else
					{
						// A short sleep between throttle checks keeps the loop from spinning.
						System.Threading.Thread.Sleep(2);
					}

				}
				catch (Exception)
				{
				}
			}

			// isReset is cleared first, so the Reset below runs even if the one-time setup never
			// happened, and the shared data is cleared after the loop ends.
			isReset = false;//We should have disconnected by this point unless we were reset!
			Reset();
        }

        /// <summary>
        /// Publishes rpm from GlobalData instead of from the simulated car. It aligns the shared
        /// maximum, lights the shift LED above 97% of it, and pushes the rpm value.
        /// </summary>
        private void RpmOverride()
        {
            if(GlobalSimData.GetMaxRPM() != GlobalData.maxRPMValue)
            {
                GlobalSimData.SetMaxRPM(GlobalData.maxRPMValue);
            }

            if(GlobalData.rpmValue/GlobalData.maxRPMValue > 0.97)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, false);
            }

            GlobalSimData.UpdateRPM(GlobalData.rpmValue, true);
        }

		/// <summary>
		/// Copies the car state into GlobalSimData once per tick. The first call after Reset also
		/// registers the session and drivers, and every call ends by setting refreshLCD so the
		/// constructor raises OnSimDataUpdated.
		/// </summary>
		private void ProcessData(CodeMasterExtended data)
		{
			if (isReset)
			{
				//Do all this on the first pass...then not again!!!
				String carclass = "Mercedes";
				String session = "Race";
                string hashedCarClass = "TID_13";
                String driverID = "";
                GlobalSimData.CarTrackSessionChange("Test", carclass, hashedCarClass, session, driverID, false);
				GlobalSimData.SetRaceLength(new RaceLength(53));


                // Every car, the player included, is registered under its array index with
                // Tracksize in metres and its name; the lap and position calls below look drivers
                // up by these indexes.
                for (int driver_counter = 0; driver_counter < AllCars.Length; driver_counter++)
				{ //at the start we are going to set some thigns up.
				  // Lots of models use these to work out lap times etc etc.
                    GlobalSimData.AddDriver(driver_counter, 0, data.Tracksize, PersonalBestData.Unit.meters, 5, null);
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driver_counter, KeyShort.Name, AllCars[driver_counter].Driver);
                }

				GlobalSimData.SetPlayerID(idx_MyCar);
                GlobalSimData.SetMaxRPM(data.maxEngineRPM);
                GlobalSimData.SetMaxGear((int)data.maxGear);
                GlobalSimData.SetCarClassName(carclass);
                GlobalSimData.SetSessionName(session);
				GlobalSimData.SetTrackName(TrackName);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.CarClass, carclass);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, session);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Track, TrackName);

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.AirTemp, new CustomDouble(data.AirTemp, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TrackTemp, new CustomDouble(data.TrackTemp, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FuelAdd, new CustomDouble(75, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(data.ABS));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(data.BBias, false, 1));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(data.TC));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC_F, new CustomInt(1));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC_R, new CustomInt(3));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC_Cut, new CustomInt(4));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomDouble(data.StbltyAss, false, 1));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Adj_F_Wing, new CustomInt(data.Adj_F_Wing));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Change_FL, "No Change");
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Change_FR, "No Change");
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Change_RL, "Prime");
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Change_RR, "Prime");
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Option");
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OilTemp, new CustomDouble(data.OilTemp, false, 0));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.WaterPress, new CustomDouble(data.WaterPress, false, 0));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.WaterTemp, new CustomDouble(data.WaterTemp, false, 0));
				// Cleared so this block runs only once per Reset.
				isReset = false;
			}

            if (GlobalData.RpmOverride)
            {
                RpmOverride();
            }
            else
            {

                if (GlobalSimData.GetMaxRPM() != data.maxEngineRPM)
                {
                    GlobalSimData.SetMaxRPM(data.maxEngineRPM);
                }

                // The lights start at 65% of max rpm and are full at 95%, since 3.3333 maps a 0.3
                // span to 1. For 15000 rpm: 15000 / 18850 = 0.7958, (0.7958 - 0.65) × 3.3333 × 100
                // ≈ 48.6, rounded to 49.
                rev_lights_percent = Convert.ToInt16((((data.rpm * 10 / data.maxEngineRPM) - 0.65) * 3.3333) * 100);

                if (rev_lights_percent > 100)
                {
                    rev_lights_percent = 100;
                }
                else if (rev_lights_percent < 0)
                {
                    rev_lights_percent = 0;
                }
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble((double)rev_lights_percent / 100));

                // The shift light comes on above 97% of max, about 18285 rpm.
                if (data.rpm * 10 / data.maxEngineRPM > 0.97)
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, false);
                }


                // rpm is multiplied by 10 to give real rpm.
                GlobalSimData.UpdateRPM(data.rpm * 10, true);
            }
            GlobalSimData.UpdateGear((int)data.gear);
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(data.timeElapsed, false, 1));
			GlobalSimData.UpdateSpeedKPH(data.speed * 3.6);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FuelMap, new CustomInt(nextFuel));

            // Fraction of full KERS from 0 to 1: 200000 of 400000 gives 0.5, published as 50 and
            // as 0.5 for the bar keys.
            double kersPer = data.KERS / data.maxKers;
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(kersPer * 100, false, 2));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, kersPer);
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomDouble(data.E_LapLeft, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, kersPer);
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble(data.E_LapUsed, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, new CustomDouble(data.E_LapUsed_Percent, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, new CustomDouble(data.E_LapLeft, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, new CustomDouble(data.E_LapLeft_Percent, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_HarvestMode, new CustomInt(data.E_HarvestMode, false));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(data.E_DeployMode, false));



			// One wear value is published for all four tyres, as a percentage and as a fraction
			// from 0 to 1.
			double PercentWear = data.tireWear * 100;

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomDouble(PercentWear, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomDouble(PercentWear, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomDouble(PercentWear, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomDouble(PercentWear, false, 0));

			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, new CustomDouble((data.tireWear), false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, new CustomDouble((data.tireWear), false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, new CustomDouble((data.tireWear), false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, new CustomDouble((data.tireWear), false, 0));

			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLBrakeTemp, new CustomDouble(data.BrakeTemps_fl, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRBrakeTemp, new CustomDouble(data.BrakeTemps_fr, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLBrakeTemp, new CustomDouble(data.BrakeTemps_bl, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRBrakeTemp, new CustomDouble(data.BrakeTemps_br, false, 0));

			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLTyretemp, new CustomDouble(data.TyreTemps_fl, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRTyretemp, new CustomDouble(data.TyreTemps_fr, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLTyretemp, new CustomDouble(data.TyreTemps_rl, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRTyretemp, new CustomDouble(data.TyreTemps_rr, false, 0));

			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FL_TyreTemp_Inside, new CustomDouble(data.TyreTemps_Inside_fl, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FR_TyreTemp_Inside, new CustomDouble(data.TyreTemps_Inside_fr, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RL_TyreTemp_Inside, new CustomDouble(data.TyreTemps_Inside_rl, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RR_TyreTemp_Inside, new CustomDouble(data.TyreTemps_Inside_rr, false, 0));

			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FL_TyreTemp_Outside, new CustomDouble(data.TyreTemps_Outside_fl, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FR_TyreTemp_Outside, new CustomDouble(data.TyreTemps_Outside_fr, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RL_TyreTemp_Outside, new CustomDouble(data.TyreTemps_Outside_rl, false, 0));
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RR_TyreTemp_Outside, new CustomDouble(data.TyreTemps_Outside_rr, false, 0));

			// The four normalised keys first get a placeholder and are then overwritten below with
			// values from the brake temperatures.
			CustomDouble testD = new CustomDouble(0, true, 2);
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLNormalizedTyretemp, testD);
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRNormalizedTyretemp, testD);
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLNormalizedTyretemp, testD);
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRNormalizedTyretemp, testD);

			double val;

			// Maps brake temperature so that 500 gives 0, 250 gives -1 and 1000 gives 2; rear-left
			// uses bl and rear-right uses br.
			val = (((data.BrakeTemps_fl - 250) / 250) - 1);
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLNormalizedTyretemp, val);

			val = (((data.BrakeTemps_fr - 250) / 250) - 1);
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRNormalizedTyretemp, val);

			val = (((data.BrakeTemps_bl - 250) / 250) - 1);
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLNormalizedTyretemp, val);

			val = (((data.BrakeTemps_br - 250) / 250) - 1);
			GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRNormalizedTyretemp, val);

			int value;
			bool UpdatePositions = false;

			// For each registered driver with at least one recorded lap, a lap is added when the
			// stored count is below the car's LapsCompleted + 1, using its LastLapTime. Drivers
			// whose count is 0 are skipped.
			foreach (int driverIndex in GlobalSimData.GetDriverIDs())
			{
                value = GlobalSimData.GetDriversLapCount(driverIndex);
                if (value > 0)
                {
                    if (value < AllCars[driverIndex].LapsCompleted + 1)
                    {
                        UpdatePositions = true;
                        GlobalSimData.AddLap(driverIndex, new CustomTimes(AllCars[driverIndex].LastLapTime, false, 3), AllCars[driverIndex].LapsCompleted, Confirmed.LapAndFinalSectorConfirmed, false);
                        value = GlobalSimData.GetDriversLapCount(driverIndex);//index 1 car in player's system
                    }

                    if (AllCars[driverIndex].LapDist > 0)
                    {
                        // The current lap time runs from the car's LapStartET and sectors are
                        // passed 1-based; a true return marks positions for recalculation.
                        bool posupdated = GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes((double)((data.timeElapsed - AllCars[driverIndex].LapStartET)), false, 1), AllCars[driverIndex].sector+1, AllCars[driverIndex].LapDist, PitState.None, true);
                        if (posupdated)
                        {
                            UpdatePositions = true;
                        }
                    }
                }
            }

			// Positions and gaps are recomputed only when a lap was added or a current-lap update
			// reported a change.
			if(UpdatePositions)
			{
                GlobalSimData.UpdatePositionsRaceStyle();
                GlobalSimData.UpdateGapsRaceStyle(1);
			}

			// Fuel is reported with completed laps and the fraction of the current lap.
			GlobalSimData.UpdateFuel(data.Fuel, data.maxFuel, (int)data.LapsCompleted, data.distance - data.LapsCompleted, true, false);

            float fLapNumber = data.laps;
			float fMaxLaps = data.LapsTotal;

			// This is the last step, so the flag stays false if anything above throws.
			refreshLCD = true;
			
		}

		/// <summary>
		/// Clears the shared sim data and marks the start as not yet happened. The isReset guard
		/// turns repeat calls into no-ops until ProcessData finishes its one-time setup and clears
		/// the flag.
		/// </summary>
		private void Reset()
		{
			if (isReset)//Do nothing if we have already done a reset.
			{
				return;
			}

			GlobalSimData.Clear(3); //this clears

            started = false;


			isReset = true;
			
		}

		//Class to store all cars/driver data.
		private struct OtherCar
		{   public double totalDistance;
            /// <summary>
            /// LapDist is the fraction of the current lap, from 0 up to below 1, and totalDistance
            /// is completed laps plus that fraction.
            /// </summary>
            public double LapDist;
            public float LapStartET;
            public float LastLapTime;
            public int LapsCompleted;
            public int sector;
            public string Driver;
            public string Car;
		}
	}
}
