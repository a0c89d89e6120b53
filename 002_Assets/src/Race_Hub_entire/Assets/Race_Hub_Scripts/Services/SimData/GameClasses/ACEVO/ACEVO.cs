/*
 * Polls three shared-memory maps published by a racing simulator (graphics, physics and static
 * car/track data), decodes them into structs and pushes timing, lap, sector, flag, fuel, engine
 * and tyre values into GlobalSimData. The constructor runs the whole polling loop and returns only
 * when SimConnect reports the process gone. Each tick it opens the maps if needed, casts all
 * three, and when the physics cast reports fresh data runs ProcessPassiv, ProcessGrafic and
 * ProcessPhysic in that order. A shared reset flag, raised by any of them, makes ProcessGrafic
 * rebuild the session state. Raw buffers can also be appended to length-prefixed files and
 * replayed from them instead of shared memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Runtime.InteropServices;
using IniParser;
using IniParser.Model;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using IXNENORManager.RaceHub.SimData.SimClasses.AcdFile;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
	public class ACEVO
	{
		/// <summary>
		/// Packet IDs of the last graphics and physics packets consumed. An equal ID means nothing
		/// new, so processing is skipped. A smaller ID means the counter restarted and raises
		/// reset. Both are set to -1 on reset so the next packet is always taken.
		/// </summary>
		private int Old_Pack_physic = 0;
		private int Old_Pack_Grafic = 0;
		/// <summary>
		/// Unlimited_Laps is true when the session reports zero or fewer laps. Unlimited_Time is
		/// forced true in race sessions, so their remaining time goes out through the countdown
		/// path rather than on every packet.
		/// </summary>
		private bool Unlimited_Laps = false;
		private bool Unlimited_Time = false;

		/// <summary>
		/// Race start tracking, in enum order None, WaitingForCoutndown, countDown, Started;
		/// ProcessGrafic compares these states with &gt; so the order matters.
		/// </summary>
		private RaceState StartingState = RaceState.None;
		/// <summary>
		/// Seconds left when the session was initialised; Elapsedtime is TLeftAtStart - TimeLeft,
		/// e.g. 1800 at start and 1750 now gives 50 s elapsed.
		/// </summary>
		private double TLeftAtStart = 0;
		/// <summary>
		/// Completed laps seen on the previous graphics packet; a lower value on a later packet
		/// raises reset.
		/// </summary>
		private float oldLaps = 0;
		private bool Recording = false;
        /// <summary>
        /// Playback state: OffsetPlayback is the byte position of the next frame in the recorded
        /// physics/graphics file, and isWrittenStatic marks the static block as already written
        /// (recording) or loaded (playback).
        /// </summary>
        private bool Playback = false;
        private long OffsetPlayback = 0;
        private bool isWrittenStatic = false;
        /// <summary>
        /// Environment.TickCount deadline before which no new frame is recorded or replayed.
        /// </summary>
        private int RecordTicks = 0;
        /// <summary>
        /// Fixed once per instance, so every buffer recorded by this instance lands in the same
        /// pair of files.
        /// </summary>
        private string datestring_Rec = DateTime.Now.ToString("yyyy-MM-dd_[HH-mm-ss]");

		private SMMF_AC_Grafic Grafic = new SMMF_AC_Grafic();
		private SMMF_AC_Physic Physic = new SMMF_AC_Physic();
		private SMMF_AC_Static Passive = new SMMF_AC_Static();
        /// <summary>
        /// Starts true so the first graphics packet initialises the session before any data is
        /// published.
        /// </summary>
        private bool reset = true;

        public double Elapsedtime = 0;
        public double TimeLeft = 0;
        public int SessionID = -1;
        public string Session = "";
        public bool Finished = false;
        public bool HotLap = false;

		private bool inLap = false;
		private bool OutLap = false;
		private bool Penalty_Pending = false;

		/// <summary>
		/// Both stay null until the first physics packet after a reset; that packet only seeds
		/// them, so change events fire only on later differences.
		/// </summary>
		private LastValues lastValues = null;
		private LastERSValues lastERSValues = null;

        /// <summary>
        /// Set true by ProcessGrafic or ProcessPhysic when they consume a new packet; the loop
        /// raises the update event and clears it.
        /// </summary>
        private bool refreshLCD = false;

        /// <summary>
        /// A change in either name raises reset; TrackName carries the layout suffix appended in
        /// ProcessPassiv.
        /// </summary>
        private string CarName = "";
        private string TrackName = "";

        private string PlaybackStaticFile = "";
        private string PlaybackPhsXGfxFile = "";
        private string RecordFolder = "";

		/// <summary>
		/// Highest forward gear index: taken from the car data file, else from MaxGear.ini, and
		/// raised whenever a higher gear is seen.
		/// </summary>
		private int maxGear = 0;
        public bool isPaused = true;

        private AcdMain.AcdCarData acdCarData;
		
		/// <summary>
		/// Time of the last published update, compared with GlobalData.pauseTimeOut to switch to
		/// the Paused state.
		/// </summary>
		private DateTime lastReceivedDate;
		
		private Sim_ID simID = Sim_ID.ACEVO;

		public ACEVO(List<string> ProcessNames)
		{
			this.refreshLCD = false;
			this.CarName = "";
			this.TrackName = "";
			this.isPaused = true;
			this.acdCarData = new AcdMain.AcdCarData();
			// TC and ABS start with empty maps so code reading TcAbsDict finds both keys before
			// the first car data is loaded.
			this.acdCarData.TcAbsDict = new Dictionary<KeyShort, Dictionary<decimal, int>>();
			this.acdCarData.TcAbsDict[KeyShort.TC] = new Dictionary<decimal, int>();
			this.acdCarData.TcAbsDict[KeyShort.ABS] = new Dictionary<decimal, int>();
			bool bNeedLCDUpdate = false;
			this.lastReceivedDate = DateTime.Now;
			GlobalData.SetConnectionState(ConnectionState.Initializing);
			
			DateTime timeAtLoopStart = DateTime.Now;
			// Target tick of 10 ms: if an iteration took 3 ms, the next one sleeps 7 ms first;
			// iterations longer than 10 ms do not sleep.
			float requestedTickTime = 10f;
			
			while (SimConnect.SimRunning(ProcessNames, simID))
			{
				// manually limit the loop speed
				double timeSinceStart = (DateTime.Now - timeAtLoopStart).TotalMilliseconds;
				if (timeSinceStart < requestedTickTime)
				{
					Thread.Sleep((int)(requestedTickTime - timeSinceStart));
				}
				timeAtLoopStart = DateTime.Now;

				// Live mode opens each map lazily; a map that is still missing is retried on later
				// ticks, and Grafic.Open waits a second on each retry.
				if (!Playback)
				{                    
					if (!Grafic.isOpen)
						Grafic.Open();
					if (!Physic.isOpen)
						Physic.Open();
					if (!Passive.isOpen)
						Passive.Open();					
				}
				else
				{
					// In playback a frame is read only after the RecordTicks deadline, which
					// PhysX_GFX_Read pushes 5 ms ahead after each frame.
					if (RecordTicks < Environment.TickCount)
					{                        
						if (PhysX_GFX_Read())
							bNeedLCDUpdate = true;
					}
					else
					{
						Thread.Sleep(1);
						continue;
					}
				}

				// Processing needs all three maps open; in playback the readers mark themselves
				// open when a recorded buffer is cast.
				if (Grafic.isOpen && Passive.isOpen && Physic.isOpen)
				{
					if (!Playback)
						Grafic.CastData();

					if (!Playback)
					{
						Passive.CastData();
						// Only the physics cast result decides whether this tick counts as fresh;
						// the graphics and static results are ignored.
						bNeedLCDUpdate = Physic.CastData();
					}

					if (bNeedLCDUpdate) // Read physics 
					{
						// ProcessPassiv runs first so car, track or sector count changes raise
						// reset before ProcessGrafic rebuilds the session in the same tick.
						ProcessPassiv();
						ProcessGrafic();
						ProcessPhysic();

						// refreshLCD is true only if a new packet ID was consumed; otherwise, once
						// no update has been published for longer than pauseTimeOut, the state
						// becomes Paused.
						if (this.refreshLCD)
						{
							GlobalData.SetConnectionState(ConnectionState.Connected);
							this.lastReceivedDate = DateTime.Now;
							GlobalSimData.OnSimDataUpdated();
							this.refreshLCD = false;
						}
						else if (GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - this.lastReceivedDate > GlobalData.pauseTimeOut)
						{
							GlobalData.SetConnectionState(ConnectionState.Paused);
						}

						if (this.Recording)
						{
							// Recording happens after processing, so buffers are written only on
							// ticks where physics data was fresh.
							PhysX_GFX_2_File();
						}
					}
					else
					{
						// No fresh physics packet this tick: reported as paused at once, without
						// the timeout used above.
						this.isPaused = true;
						GlobalData.SetConnectionState(ConnectionState.Paused);
					}
				}
				else
				{
					this.isPaused = true;
					GlobalData.SetConnectionState(ConnectionState.Initializing);
				}
			}

			// Maps are released only in live mode; playback instead rewinds to the first recorded
			// frame.
			if (!Playback)
			{
				if (Grafic.isOpen)
					Grafic.Close();
				if (Physic.isOpen)
					Physic.Close();
				if (Passive.isOpen)
					Passive.Close();
			}
			else
				OffsetPlayback = 0;

			GlobalData.SetConnectionState(ConnectionState.Off);
		}

		private void ProcessGrafic()
		{
			try
			{
				// Same packet ID as the last one consumed: the game has not written new graphics
				// data.
				if (this.Old_Pack_Grafic == Grafic.Header.packetId)
				{
					return;
				}
				// A lower packet ID means the game restarted its counter, e.g. after loading a new
				// session.
				if (this.Old_Pack_Grafic > this.Grafic.Header.packetId)
				{
					this.reset = true;
				}

				if (this.oldLaps > Grafic.Data.completedLaps)
				{
					this.reset = true;
				}

				// sessionTimeLeft is in milliseconds and infinite when the session has no timer;
				// 90000 becomes 90 s.
				if (!float.IsInfinity(Grafic.Data.sessionTimeLeft))
				{
					this.TimeLeft = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000.0;
					//Start der Zeitrechnung
					if (this.SessionID == (int)AC_SESSION_TYPE.AC_RACE) // AC_RACE
					{
						// In a race a negative time left means the start has passed; the
						// StartingState guard makes HotLap and RaceStart fire only once per start.
						if (Grafic.Data.sessionTimeLeft < 0)
						{
							if (StartingState != RaceState.Started)
							{
								this.HotLap = true;
								StartingState = RaceState.Started;
								GlobalSimData.RaceStart();
							}
						}
						else
						{
							// While time left is positive the race is still counting down, so lap
							// flags are cleared and the countdown is published on every packet.
							this.StartingState = RaceState.countDown;
							this.inLap = false;
							this.OutLap = false;
							GlobalSimData.UpdateTimeLeft(new CustomTimes(this.TimeLeft, false, 1));
						}
					}
					// Elapsed time that falls by more than one second is treated as a restart,
					// e.g. stored 120 s against a new 100 s raises reset.
					if (this.Elapsedtime > this.TLeftAtStart - this.TimeLeft && this.Elapsedtime - 1.0 > this.TLeftAtStart - this.TimeLeft)
					{
						this.reset = true;
					}
					this.Elapsedtime = this.TLeftAtStart - this.TimeLeft;
				}
				else
				{
					// A race whose timer turns infinite after the countdown or start has begun is
					// treated as a new session.
					if (this.SessionID == (int)AC_SESSION_TYPE.AC_RACE && this.StartingState > RaceState.WaitingForCoutndown)// AC_RACE
					{
						this.reset = true;
					}
				}
				if (this.SessionID != (int)Grafic.Header.AC_SESSION_TYPE)
				{
					this.reset = true;
				}
				this.SessionID = (int)Grafic.Header.AC_SESSION_TYPE;
				// Maps the session type to the label used for GlobalSimData and for
				// CarTrackSessionChange; value 0 is the practice type.
				if (Grafic.Header.AC_SESSION_TYPE == 0)
				{
					this.Session = "Practice";
				}
				else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_QUALIFY)
				{
					this.Session = "Qualy";
				}
				else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_RACE)
				{
					this.Session = "Race";
				}
				else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_HOTLAP)
				{
					this.Session = "Hotlap";
				}
				else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_TIME_ATTACK)
				{
					this.Session = "TimeAttack";
				}
				else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_DRIFT)
				{
					this.Session = "Drift";
				}
				else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_DRAG)
				{
					this.Session = "Drag";
				}
				else
				{
					this.Session = "Unknown";
				}
				// Reset path: clears and rebuilds the whole session in GlobalSimData, then returns
				// without publishing this packet; Old_Pack_Grafic is -1, so the same packet is
				// processed normally on the next fresh tick.
				if (this.reset)
				{
					this.inLap = false;
					this.OutLap = true;
					GlobalSimData.Clear(Passive.Data.sectorCount, false, null);
					GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);
					GlobalSimData.SetMaxGear(this.maxGear);
					this.refreshLCD = false;

					GlobalSimData.CarTrackSessionChange(this.simID.ToString(), this.CarName, this.TrackName, this.Session);

					GlobalSimData.SetSessionName(this.Session);
					GlobalSimData.SetTrackName(this.TrackName);

					// The car name prefers the short name from the car data file, then its screen
					// name, then the raw model string from the static map.
					if (this.acdCarData.carData.carShortName != "")
						GlobalSimData.SetCarName(this.acdCarData.carData.carShortName);
					else if (this.acdCarData.carData.carScreenName != "")
						GlobalSimData.SetCarName(this.acdCarData.carData.carScreenName);
					else
						GlobalSimData.SetCarName(this.CarName);


					// The player is always registered as driver 1, with the current completed
					// laps.
					GlobalSimData.AddDriver(1, Grafic.Data.completedLaps, 1000.0, PersonalBestData.Unit.perMille, 1);
					GlobalSimData.SetPlayerID(1);
					this.TimeLeft = 0;
					this.Elapsedtime = 0;
					this.Penalty_Pending = false;
					// In a race the start time is taken from the countdown: infinite means
					// waiting, positive means counting down with TLeftAtStart captured, and zero
					// or negative means already started.
					if (this.SessionID == (int)AC_SESSION_TYPE.AC_RACE) // AC_RACE
					{
						this.Unlimited_Time = true;
						if (float.IsInfinity(Grafic.Data.sessionTimeLeft))
						{
							StartingState = RaceState.WaitingForCoutndown;
						}
						else if (Grafic.Data.sessionTimeLeft > 0f)
						{
							StartingState = RaceState.countDown;
							this.TLeftAtStart = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000.0;
						}
						else
						{
							StartingState = RaceState.Started;
							this.TLeftAtStart = 0;
						}
					}
					else
					{
						this.Unlimited_Time = false;
						StartingState = RaceState.None;
						// Outside races the timer at reset becomes both the start reference and
						// the current time left.
						if (!float.IsInfinity(Grafic.Data.sessionTimeLeft))
						{
							this.TLeftAtStart = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000.0;
							this.TimeLeft = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000.0;
						}
					}
					if (Grafic.Data.numberOfLaps > 0)
					{
						this.Unlimited_Laps = false;
					}
					else
					{
						this.Unlimited_Laps = true;
					}

					if (!this.Unlimited_Time)
					{
						if (!float.IsInfinity(Grafic.Data.sessionTimeLeft))
						{
							// Timed session length in seconds, e.g. 1200000 ms gives a 1200 s race
							// length.
							GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes((double)(Grafic.Data.sessionTimeLeft / 1000f))));
						}
					}

					if (!this.Unlimited_Laps)
					{
						// When a lap count is also present it is published after the time length.
						GlobalSimData.SetRaceLength(new RaceLength(Grafic.Data.numberOfLaps));
					}
					this.oldLaps = 0f;
					this.inLap = false;
					this.OutLap = false;
					this.Finished = false;
					this.HotLap = false;
					this.Old_Pack_Grafic = -1;
					this.Old_Pack_physic = -1;
					this.lastValues = null;
					this.lastERSValues = null;
					this.reset = false;
					return;
				}
				// Each flag key is true only when it matches the single flag value in the packet,
				// so at most one of them is active at a time.
				if (Grafic.Data.flag == AC_FLAG_TYPE.AC_BLACK_FLAG)
				{
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
				}
				else
				{
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);
				}
				if (Grafic.Data.flag == AC_FLAG_TYPE.AC_BLUE_FLAG)
				{
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
				}
				else
				{
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
				}
				if (Grafic.Data.flag == AC_FLAG_TYPE.AC_CHECKERED_FLAG)
				{
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
				}
				else
				{
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
				}
				if (Grafic.Data.flag == AC_FLAG_TYPE.AC_WHITE_FLAG)
				{
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
				}
				else
				{
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
				}
				if (Grafic.Data.flag == AC_FLAG_TYPE.AC_YELLOW_FLAG)
				{
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
				}
				else
				{
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
				}
				// The penalty flag latches Penalty_Pending until penaltyTime is no longer
				// positive; a flag arriving with penaltyTime 0 is set and cleared in the same
				// packet.
				if (Grafic.Data.flag == AC_FLAG_TYPE.AC_PENALTY_FLAG && !this.Penalty_Pending)
				{
					this.Penalty_Pending = true;
				}
				if (this.Penalty_Pending && !(Grafic.Data.penaltyTime > 0f))
				{
					this.Penalty_Pending = false;
				}
				// Outside races the lap counts as a hot lap only when it is neither an in-lap, an
				// out-lap nor after the finish.
				if (this.SessionID != (int)AC_SESSION_TYPE.AC_RACE)// AC_RACE
				{
					if (!this.inLap && !this.OutLap && !this.Finished)
					{
					this.HotLap = true;
					}
					else
					{
					this.HotLap = false;
					}
				}

				// The game reports completed laps, so the lap in progress is one more; with 4
				// completed and GlobalSimData still on lap 4, lap 4 is closed with iLastTime.
				int currentLap = Grafic.Data.completedLaps + 1;
				int playerID = 1; // Id im Array der Bounds
				int drivers_lap = GlobalSimData.GetDriversLapCount(playerID);
				if (drivers_lap < currentLap)
				{
					// Finished only once completed laps exceed the lap count, e.g. 11 completed in
					// a 10-lap race.
					if (Grafic.Data.numberOfLaps > 0 && Grafic.Data.completedLaps > Grafic.Data.numberOfLaps)
					{
						this.Finished = true;
					}
					GlobalSimData.AddLap(playerID, new CustomTimes((double)Grafic.Data.iLastTime), new CustomTimes((double)Grafic.Data.lastSectorTime), Grafic.Data.completedLaps, Confirmed.LapAndFinalSectorConfirmed);
				}

				int drivers_currentSector = GlobalSimData.GetDriversInSector(playerID);

				// Current Sector
				if (drivers_currentSector != Grafic.Data.currentSectorIndex + 1 )
				{
					// currentSectorIndex is zero-based while GlobalSimData counts from one, so
					// index 2 means sector 2 has just ended and lastSectorTime is stored for it;
					// index 0 is skipped because the lap close covers the last sector.
					int lastSectorNum = Grafic.Data.currentSectorIndex;
					if (lastSectorNum > 0)
					{
						GlobalSimData.AddCurrentSector(playerID, new CustomTimes((double)Grafic.Data.lastSectorTime), lastSectorNum, true);
					}
				}

				// Car-status
				PitState pits;
				// Being in the box takes precedence over being in the pit lane.
				if (Grafic.Data.isInPit > 0)
				{
					pits = PitState.Box;
				}
				else if (Grafic.Data.isInPitLane > 0)
				{
					pits = PitState.FastLane;
				}
				else
				{
					pits = PitState.None;
				}
				GlobalSimData.UpdateCurrentLapTime(playerID, new CustomTimes((double)Grafic.Data.iCurrentTime, false, 1), Grafic.Data.currentSectorIndex + 1, Grafic.Data.normalizedCarPosition, pits);

				// Tank capacity from the car data file is preferred; the static map value is used
				// when the file gives none.
				if (acdCarData.carData.MaxFuel > 0)
				{
					GlobalSimData.UpdateFuel(Physic.Data.fuel, acdCarData.carData.MaxFuel, Grafic.Data.completedLaps, Grafic.Data.normalizedCarPosition, this.HotLap);
				}
				else
				{
					GlobalSimData.UpdateFuel(Physic.Data.fuel, Passive.Data.maxFuel, Grafic.Data.completedLaps, Grafic.Data.normalizedCarPosition, this.HotLap);
				}

				GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(Grafic.Data.isInPitLane));

				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(Grafic.Data.position));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(this.Elapsedtime));
				// Outside races time left is published on every packet; races publish it only
				// during the countdown above.
				if (!Unlimited_Time)
				{
					GlobalSimData.UpdateTimeLeft(new CustomTimes(this.TimeLeft));
				}

				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, Grafic.Data.Compound_char_x33);
				// Bookkeeping comes last, so an exception earlier leaves the old packet ID and the
				// same packet is processed again on the next fresh tick.
				this.Old_Pack_Grafic = Grafic.Header.packetId;
                this.isPaused = false;
				this.oldLaps = Grafic.Data.completedLaps;
                this.refreshLCD = true;
			}
			catch (Exception e)
			{
				GlobalSimData.AddException(e);
			}
		}

		/// <summary>
		/// Publishes engine, input, energy, tyre, DRS and assist data from the physics packet,
		/// raising change events for assist and energy modes; any reset it raises is acted on by
		/// ProcessGrafic on a later tick.
		/// </summary>
		private void ProcessPhysic()
		{
			try
			{
				if (this.Old_Pack_physic == Physic.Data.packetId)
				{
					return;
				}
			
				if (this.Old_Pack_physic > Physic.Data.packetId)
				{
					this.reset = true;
				}
				
				// Energy data is published only for cars whose static data reports KERS or ERS;
				// kersCharge is a fraction, so 0.42 becomes 42 for the level.
				if (Passive.Data.hasKERS > 0 || Passive.Data.hasERS > 0)
				{
					GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(Physic.Data.kersCharge * 100d));
					GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, new CustomDouble(Physic.Data.kersCharge));


					if (this.lastERSValues != null)
					{
						if (this.lastERSValues.E_DeployMode != Physic.Data.ersPowerLevel)
						{
							this.lastERSValues.E_DeployMode = Physic.Data.ersPowerLevel;
							GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(lastERSValues.E_DeployMode));
							GlobalSimData.ERSDeployModeChange();
						}
						if (this.lastERSValues.E_HarvestMode != Physic.Data.ersRecoveryLevel)
						{
							this.lastERSValues.E_HarvestMode = Physic.Data.ersRecoveryLevel;
							GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_HarvestMode, new CustomInt(lastERSValues.E_HarvestMode));
							GlobalSimData.ERSHarvestModeChange();
						}
					}
					else
					{
						// First packet after a reset only seeds the deploy and harvest modes and
						// publishes them without change events.
						this.lastERSValues = new LastERSValues();
						this.lastERSValues.E_DeployMode = Physic.Data.ersPowerLevel;
						this.lastERSValues.E_HarvestMode = Physic.Data.ersRecoveryLevel;
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(lastERSValues.E_DeployMode));
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_HarvestMode, new CustomInt(lastERSValues.E_HarvestMode));
					}

					if (Passive.Data.hasKERS > 0)
					{						
						// KERS capacity arrives in joules and usage in kJ: kersMaxJ 400000 gives
						// 400 kJ, and with 150 kJ used 250 kJ are left, a bar of 0.625.
						CustomDouble kers_lap_left = new CustomDouble((Passive.Data.kersMaxJ / 1000d) - Physic.Data.kersCurrentKJ);
						double kers_left = kers_lap_left.val / (Passive.Data.kersMaxJ / 1000d);
					
						// KERS Work                            
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, kers_lap_left);

						// E Work
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble(Physic.Data.kersCurrentKJ));
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, kers_lap_left);

						// KERS Work                            
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, kers_left);
						// E Work
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, Physic.Data.kersCurrentKJ / (Passive.Data.kersMaxJ / 1000d));
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, kers_left);
					}
					else if (Passive.Data.hasERS > 0)
					{
						// ERS values are divided by 10: ersMaxJ 4000000 gives 4000 kJ, so 1000 kJ
						// used shows 100 used and 300 left, and the used fraction 0.25 feeds both
						// bars.
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomDouble(Physic.Data.kersInput * 100d));
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble(Physic.Data.kersCurrentKJ / 10d));
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, new CustomDouble(((Passive.Data.ersMaxJ / 1000d) - Physic.Data.kersCurrentKJ) / 10d));
												
						double E_LapLeft_Bar = Physic.Data.kersCurrentKJ / (Passive.Data.ersMaxJ / 1000d);

						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, new CustomDouble(Physic.Data.kersInput));
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, E_LapLeft_Bar);
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, E_LapLeft_Bar);
					}
				}

				if (this.lastValues != null)
				{
					// The ABS LED is lit only when the physics value is exactly 1.
					if (this.lastValues.ABS != Physic.Data.abs)
					{
						this.lastValues.ABS = Physic.Data.abs;
						GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, this.lastValues.ABS == 1);
						GlobalSimData.ABSChange();
					}
					// Brake bias changes are always published as a percentage, but the change
					// event is skipped when the old or new value is 0.
					if (this.lastValues.BBias != Physic.Data.BrakeBias)
					{
						float BBiasBack = this.lastValues.BBias;
						this.lastValues.BBias = Physic.Data.BrakeBias;
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(this.lastValues.BBias * 100f));
						if (BBiasBack != 0 && this.lastValues.BBias != 0)
							GlobalSimData.BrakeBiasChange();
					}
					if (this.lastValues.StbltyAss != Passive.Data.aidStability)
					{
						this.lastValues.StbltyAss = Passive.Data.aidStability;
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomDouble(this.lastValues.StbltyAss * 100d));
						GlobalSimData.StabilityAssistChange();
					}
					if (this.lastValues.TC != Physic.Data.tc)
					{
						this.lastValues.TC = Physic.Data.tc;
						GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, this.lastValues.TC == 1);
						GlobalSimData.TCChange();
					}
				}
				else
				{
					// Seeds the change-tracking values from the first packet after a reset so the
					// following packets compare against them.
					this.lastValues = new LastValues();
					this.lastValues.ABS = Physic.Data.abs;
					this.lastValues.BBias = Physic.Data.BrakeBias;
					this.lastValues.StbltyAss = Passive.Data.aidStability;
					this.lastValues.TC = Physic.Data.tc;
					GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(this.lastValues.BBias * 100d));
					GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomDouble(this.lastValues.StbltyAss, false, 2));
				}

				GlobalSimData.UpdateSpeedKPH(Physic.Data.speedKmh);

				// Max RPM is compared as an integer, so only whole-RPM changes are pushed.
				if (GlobalSimData.GetMaxRPM() != Convert.ToInt32(this.Physic.Data.currentMaxRpm))
				{
					GlobalSimData.SetMaxRPM(this.Physic.Data.currentMaxRpm);
				}
				GlobalSimData.UpdateRPM(this.Physic.Data.rpms, true);
				
				// The raw gear is shifted down by one, e.g. raw 3 is sent as 2; maxGear only grows
				// here.
				int gear = Physic.Data.gear - 1;
				if(gear > this.maxGear)
				{
					this.maxGear = gear;
					GlobalSimData.SetMaxGear(this.maxGear);
				}
				GlobalSimData.UpdateGear(gear, "");

				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, this.Physic.Data.gas);
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, this.Physic.Data.brake);
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, this.Physic.Data.Clutch);
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, Physic.Data.steerAngle);

				GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, Physic.Data.airTemp);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, Physic.Data.roadTemp);

				// Centre tread temperatures feed the main tyre keys; below, the inside value comes
				// from the Right array for left-side wheels and from the Left array for right-side
				// wheels, and outside the reverse.
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp, this.Physic.Data.TireTemp_Center.FrontLeft);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp, this.Physic.Data.TireTemp_Center.FrontRight);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp, this.Physic.Data.TireTemp_Center.RearLeft);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp, this.Physic.Data.TireTemp_Center.RearRight);
				

				GlobalSimData.UpdateTemperatureCelsius(KeyShort.FL_TyreTemp_Inside, this.Physic.Data.TireTemp_Right.FrontLeft);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.FR_TyreTemp_Inside, this.Physic.Data.TireTemp_Left.FrontRight);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.RL_TyreTemp_Inside, this.Physic.Data.TireTemp_Right.RearLeft);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.RR_TyreTemp_Inside, this.Physic.Data.TireTemp_Left.RearRight);

				GlobalSimData.UpdateTemperatureCelsius(KeyShort.FL_TyreTemp_Outside, this.Physic.Data.TireTemp_Left.FrontLeft);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.FR_TyreTemp_Outside, this.Physic.Data.TireTemp_Right.FrontRight);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.RL_TyreTemp_Outside, this.Physic.Data.TireTemp_Left.RearLeft);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.RR_TyreTemp_Outside, this.Physic.Data.TireTemp_Right.RearRight);
				

				// Wear maps raw 88 to 0 and 100 to 100: raw 94 gives (94-88)/0.12 = 50.0, and the
				// bar form divides by 12 instead, giving 0.5.
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomDouble((this.Physic.Data.tyreWear_x4.FrontLeft - 88f) / 0.12, false, 1));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomDouble((this.Physic.Data.tyreWear_x4.FrontRight - 88f) / 0.12, false, 1));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomDouble((this.Physic.Data.tyreWear_x4.RearLeft - 88f) / 0.12, false, 1));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomDouble((this.Physic.Data.tyreWear_x4.RearRight - 88f) / 0.12, false, 1));

				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, (this.Physic.Data.tyreWear_x4.FrontLeft - 88f) / 12.0);
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, (this.Physic.Data.tyreWear_x4.FrontRight - 88f) / 12.0);
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, (this.Physic.Data.tyreWear_x4.RearLeft - 88f) / 12.0);
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, (this.Physic.Data.tyreWear_x4.RearRight - 88f) / 12.0);


				GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI, this.Physic.Data.wheelsPressure_x4.FrontLeft);
				GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.PSI, this.Physic.Data.wheelsPressure_x4.FrontRight);
				GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.PSI, this.Physic.Data.wheelsPressure_x4.RearLeft);
				GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.PSI, this.Physic.Data.wheelsPressure_x4.RearRight);


				// DRS LEDs and values are only written for cars whose static data reports DRS.
				if (Passive.Data.hasDRS > 0)
				{
					GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, Convert.ToBoolean(this.Physic.Data.drsAvailable));
					GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(this.Physic.Data.drsEnabled));

					GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, Convert.ToBoolean(this.Physic.Data.drsAvailable));
					GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(this.Physic.Data.drsEnabled));
				}

				// Vehicle speed is converted from km/h to m/s by dividing by 3.6 and passed with
				// the four wheel angular speeds.
				GlobalSimData.WheelLockups(this.Physic.Data.speedKmh / 3.6, this.Physic.Data.wheelAngularSpeed_x4.FrontLeft, this.Physic.Data.wheelAngularSpeed_x4.FrontRight, this.Physic.Data.wheelAngularSpeed_x4.RearLeft, this.Physic.Data.wheelAngularSpeed_x4.RearRight);
				                
                this.Old_Pack_physic = Physic.Data.packetId;

                this.refreshLCD = true;

			}
			catch (Exception e)
			{
				GlobalSimData.AddException(e);
			}
		}
		
		/// <summary>
		/// Maps a temperature onto -2..2 using a window that must strictly rise from min through
		/// lowOptimal, optimal and highOptimal to max, otherwise null. With 40/70/85/100/130, 55
		/// gives 15/30-2 = -1.5, 80 gives 10/15-1 = -0.33, 95 gives 25/15-1 = 0.67 and 115 gives
		/// 15/30+1 = 1.5; below min is -2 and max or above is 2.
		/// </summary>
		private CustomDouble? GetNormalizedTemp (float temp, AcdMain.OptimalWindow optimalTemperature)
		{
			if (optimalTemperature == null)
			{
				return null;
			}
			if (optimalTemperature.lowOptimal <= optimalTemperature.min || optimalTemperature.optimal <= optimalTemperature.lowOptimal || optimalTemperature.highOptimal <= optimalTemperature.optimal || optimalTemperature.max <= optimalTemperature.highOptimal)
			{
				return null;
			}
			double normalizedTemp;
			if (temp < optimalTemperature.min)
			{
				normalizedTemp = -2;
			}
			else if (temp < optimalTemperature.lowOptimal)
			{
				double innerValue = (double)temp - optimalTemperature.min;
				double divisor = optimalTemperature.lowOptimal - (double)optimalTemperature.min;
				normalizedTemp = (innerValue / divisor) - 2;
			}
			else if (temp < optimalTemperature.highOptimal)
			{
				double innerValue = (double)temp - optimalTemperature.lowOptimal;
				double divisor = optimalTemperature.optimal - (double)optimalTemperature.lowOptimal;
				normalizedTemp = (innerValue / divisor) - 1;
			}
			else if (temp < optimalTemperature.max)
			{
				double innerValue = (double)temp - optimalTemperature.highOptimal;
				double divisor = optimalTemperature.max - (double)optimalTemperature.highOptimal;
				normalizedTemp = (innerValue / divisor) + 1;
			}
			else
			{
				normalizedTemp = 2;
			}
			return new CustomDouble(normalizedTemp, true, 2);
		}
		/// <summary>
		/// Detects car, track and sector count changes from the static map, loads per-car data on a
		/// car change and raises reset; it also clears GlobalSimData itself and keeps the max RPM
		/// from the static map in sync.
		/// </summary>
		private void ProcessPassiv()
		{
			try
			{
				if (this.CarName != this.Passive.Data.carModel_char_x33)
				{
					this.CarName = this.Passive.Data.carModel_char_x33;

					// A new car model reloads its data file, and the TC and ABS maps are re-added
					// if the loaded data lacks them.
					this.acdCarData = AcdMain.GetAcdCarData(this.Passive.Data.carModel_char_x33);

					if (!this.acdCarData.TcAbsDict.ContainsKey(KeyShort.TC))
					{
						this.acdCarData.TcAbsDict[KeyShort.TC] = new Dictionary<decimal, int>();
					}

					if (!this.acdCarData.TcAbsDict.ContainsKey(KeyShort.ABS))
					{
						this.acdCarData.TcAbsDict[KeyShort.ABS] = new Dictionary<decimal, int>();
					}

					// Gear count from the car data file wins; MaxGear.ini is consulted only when
					// the file gives none.
					if (acdCarData.gearMax > 0)
						maxGear = acdCarData.gearMax;
					else
						maxGear = Load_MaxGear();
					
					this.reset = true;
				}

				string trackName = Passive.Data.track_char_x33;

				try
				{
					// A non-empty layout is appended after an underscore, so one track with two
					// layouts gives two distinct track names and a reset when switching.
					string spezialConfiguration = Passive.Data.trackConfiguration_char_x33;

					if (spezialConfiguration != "")
					{
						trackName += "_" + spezialConfiguration;
					}
				}
				catch (Exception e)
				{
					GlobalSimData.AddException(e);
				}

				if (TrackName != trackName)
				{
					TrackName = trackName;
					reset = true;
				}

				// A differing sector count means GlobalSimData was sized for another track, so it
				// is cleared.
				if (GlobalSimData.GetSectorCount() != Passive.Data.sectorCount)
				{
					reset = true;
				}

				if (this.reset)
				{
					GlobalSimData.Clear(Passive.Data.sectorCount, false, null);
				}

				if (GlobalSimData.GetMaxRPM() != Passive.Data.maxRpm)
				{
					GlobalSimData.SetMaxRPM(Passive.Data.maxRpm);
				}

			}
			catch (Exception e)
			{
				GlobalSimData.AddException(e);
			}
		}

		/// <summary>
		/// Reads the gear count for CarName from the MaxGear section of MaxGear.ini under the car
		/// data path. It returns 3 when the file, section or key is missing, and 4 when reading or
		/// parsing fails; the number is parsed with the invariant culture.
		/// </summary>
		private int Load_MaxGear()
		{
			FileIniDataParser parser = new FileIniDataParser();
			string path = GlobalSimData.GetCarDataPath() + "AC\\";
			string fset = path + "MaxGear.ini";
			int res = 3;
			if (File.Exists(fset))
			{
				try
				{
					IniData iniData = parser.ReadFile(fset);
					string Section = "MaxGear";
					if (iniData.Sections.ContainsSection(Section) && iniData.Sections[Section].ContainsKey(CarName))
					{
						try
						{
							res = Convert.ToInt32(iniData.Sections[Section][CarName], System.Globalization.CultureInfo.InvariantCulture);
						}
						catch
						{
							res = 4;
						}
					}
				}
				catch
				{
					res = 4;
				}
			}
			return res;
		}

		/// <summary>
		/// Stores mGear for CarName in MaxGear.ini, creating the folder and a new ini if needed. It
		/// returns silently if the folder cannot be created, and rewrites the whole file with the
		/// updated section.
		/// </summary>
		private void Save_MaxGear(int mGear)
		{
			FileIniDataParser parser = new FileIniDataParser();
			string path = GlobalSimData.GetCarDataPath() + "AC\\";
			
			string fset = path + "MaxGear.ini";
			IniData iniData;
			if (File.Exists(fset))
			{
				iniData = parser.ReadFile(fset);
			}
			else
			{
				if (!Directory.Exists(path))
				{
					try
					{
						Directory.CreateDirectory(path);
					}
					catch
					{
						return;
					}
				}
				if (Directory.Exists(path))
				{
					iniData = new IniData();
				}
				else
				{
					return;
				}
			}
			string Section = "MaxGear";
			if (!iniData.Sections.ContainsSection(Section))
			{
				iniData.Sections.AddSection(Section);
			}
			iniData.Sections[Section][CarName] = mGear.ToString();
			parser.WriteFile(fset, iniData);
		}

		/// <summary>
		/// Appends the recording: the static block is written once per instance to the static file,
		/// then at most every 25 ms one frame follows, laid out as an Int32 length and physics
		/// bytes, then an Int32 length and graphics bytes, matching what PhysX_GFX_Read expects.
		/// </summary>
		private void PhysX_GFX_2_File()
		{
            if (!Directory.Exists(RecordFolder))
            {
                Directory.CreateDirectory(RecordFolder);
            }

            if (!isWrittenStatic)
            {
                byte[] staticBuffer = Passive.ReadFile_2_Buffer(686);
                using (var output = File.Open(RecordFolder + datestring_Rec + "_static.bin", FileMode.Append))
                {
                    using (var writer = new BinaryWriter(output))
                    {
                        writer.Write(staticBuffer.Length);
                        writer.Write(staticBuffer);
                    }
                    isWrittenStatic = true;
                }
            }
            if (RecordTicks < Environment.TickCount)
            {
                // all buffer are written with Int32 length in Front
                byte[] phxBuffer = Physic.ReadFile_2_Buffer(592);
                byte[] grfBuffer = Grafic.ReadFile_2_Buffer(304);

                using (var output = File.Open(RecordFolder + datestring_Rec + "_PhysX_GFX.bin", FileMode.Append))
                {
                    using (var writer = new BinaryWriter(output))
                    {
                        writer.Write(phxBuffer.Length);
                        writer.Write(phxBuffer);
                        writer.Write(grfBuffer.Length);
                        writer.Write(grfBuffer);
                    }
                    // A 25 ms gap gives at most 40 recorded frames per second.
                    RecordTicks = Environment.TickCount + 25; // 40 ticks per sec
                }
            }
		}
		/// <summary>
		/// Replays one recorded frame: loads the static block once, reads the frame at
		/// OffsetPlayback and advances the offset past it. It returns false at the end of the file
		/// or before the static block is loaded, and otherwise casts the buffers into the readers
		/// and allows the next frame after 5 ms.
		/// </summary>
		private bool PhysX_GFX_Read()
		{
            byte[] phxBuffer = null;
            byte[] grfBuffer = null;

            // read one Buffer of each Type and cast data.
            if (!isWrittenStatic)
            {
                using (var input = File.Open(PlaybackStaticFile, FileMode.Open))
                {
                    byte[] buffer;
                    using (var reader = new BinaryReader(input))
                    {
                        int length = reader.ReadInt32();
                        buffer = reader.ReadBytes(length);
                    }
                    if (buffer != null)
                    {
                        Passive.isOpen = true;
                        Passive.CastData(buffer);
                        isWrittenStatic = true;
                    }
                }
            }

            using (var input = File.Open(PlaybackPhsXGfxFile, FileMode.Open))
            {
                using (var reader = new BinaryReader(input))
                {
                    // End of the recording: no more frames, so the loop sees no fresh data.
                    if (OffsetPlayback >= reader.BaseStream.Length)
                        return false;

                    reader.BaseStream.Position = OffsetPlayback;

                    
                    int length = reader.ReadInt32();
                    phxBuffer = reader.ReadBytes(length);
                    int length2 = reader.ReadInt32();
                    grfBuffer = reader.ReadBytes(length2);

                    OffsetPlayback = reader.BaseStream.Position;
                }
            }
            if (phxBuffer != null && grfBuffer != null)
            {
                Physic.isOpen = true;
                Physic.CastData(phxBuffer);
                Grafic.isOpen = true;
                Grafic.CastData(grfBuffer);
                RecordTicks = Environment.TickCount + 5;
                // return true to say data changed and LCD needs update
                if (isWrittenStatic)
                    return true;
            }
            // else data did not change
            return false;
        }

		/// <summary>
		/// Values are cast straight from Int32 fields in shared memory, so their order and numbers
		/// (unknown -1, then 0 to 6) must match the game's layout.
		/// </summary>
		private enum AC_SESSION_TYPE
		{
			AC_UNKNOWN = -1,
			AC_PRACTICE,
			AC_QUALIFY,
			AC_RACE,
			AC_HOTLAP,
			AC_TIME_ATTACK,
			AC_DRIFT,
			AC_DRAG
		};

		/// <summary>
		/// Cast from the graphics packet's flag field; the implicit values 0 to 6 must follow this
		/// order.
		/// </summary>
		private enum AC_FLAG_TYPE
		{
			AC_NO_FLAG,
			AC_BLUE_FLAG,
			AC_YELLOW_FLAG,
			AC_BLACK_FLAG,
			AC_WHITE_FLAG,
			AC_CHECKERED_FLAG,
			AC_PENALTY_FLAG
		};

		/// <summary>
		/// Only AC_LIVE lets the graphics cast go on to decode the packet body.
		/// </summary>
		private enum AC_STATUS
		{
			AC_OFF,
			AC_REPLAY,
			AC_LIVE,
			AC_PAUSE
		};

		/// <summary>
		/// Order is significant: ProcessGrafic tests StartingState &gt; WaitingForCoutndown to
		/// detect a started or counting race.
		/// </summary>
		private enum RaceState
		{
			None,
			WaitingForCoutndown,
			countDown,
			Started
		}

		//--------------------------------------------------------------------
		// SM Structs 1 : https://www.assettocorsa.net/forum/index.php?faq/assetto-corsa-shared-memory-reference.58/
		// SM Structs 2 : https://assettocorsamods.net/threads/doc-shared-memory-reference.2570/
		//--------------------------------------------------------------------

		private struct Wheel
		{
			public float FrontLeft;
			public float FrontRight;
			public float RearLeft;
			public float RearRight;
		}
		private struct Wheel_threeFloats
		{
			public float FrontLeft_A;
			public float FrontLeft_B;
			public float FrontLeft_C;

			public float FrontRight_A;
			public float FrontRight_B;
			public float FrontRight_C;

			public float RearLeft_A;
			public float RearLeft_B;
			public float RearLeft_C;

			public float RearRight_A;
			public float RearRight_B;
			public float RearRight_C;
		}
		private struct threeFloats
		{
			public float one;
			public float two;
			public float three;
		}
		private struct fiveFloats
		{
			public float A;
			public float B;
			public float C;
			public float D;
			public float E;
		}

		/// <summary>
		/// First 12 bytes of the graphics map: packet ID, status and session type, each an Int32.
		/// </summary>
		private struct AC_Header
		{
			public int packetId;
			public AC_STATUS AC_STATUS;
			public AC_SESSION_TYPE AC_SESSION_TYPE;
		}

		/// <summary>
		/// Filled field by field in SMMF_AC_Grafic.CastData, whose offsets define the layout; the
		/// time strings and coordinates are skipped there and stay unset.
		/// </summary>
		private struct ACGraphic_New
		{
			public string currTime_char_x15;
			public string lastTime_char_x15;
			public string bestTime_char_x15;
			public string split_char_x15;
			public int completedLaps;
			public int position;
			public int iCurrentTime;
			public int iLastTime;
			public int iBestTime;
			public float sessionTimeLeft;
			public float distanceTraveled;
			public int isInPit;
			public int currentSectorIndex;
			public int lastSectorTime;
			public int numberOfLaps;
			public string Compound_char_x33;
			public float replayTimeMultiplier;
			public float normalizedCarPosition;
			public threeFloats carCoordinates_x3;
			public float penaltyTime;
			public AC_FLAG_TYPE flag;
			public int idealLineOn;
			public int isInPitLane;
			public float surfaceGrip;
			public int MandatoryPitDone;
			public float windSpeed;
			public float windDirection;
			public int isSetupMenuVisible;
			public int MainDisplayIndex;
		}

		/// <summary>
		/// Filled in one piece by ByteCaster.GetStructure, so field order and sizes are the byte
		/// layout; adding, removing or retyping a field shifts every later one.
		/// </summary>
		private struct ACPhysics_New
		{
			public int packetId; //0
			public float gas; //4
			public float brake; 
			public float fuel; 
			public int gear; 
			public int rpms; //20
			public float steerAngle; 
			public float speedKmh; 
			public threeFloats velocity_x3; 
			public threeFloats accG_x3;
			public Wheel wheelSlip_x4; 
			public Wheel wheelLoad_x4; 
			public Wheel wheelsPressure_x4; 
			public Wheel wheelAngularSpeed_x4; 
			public Wheel tyreWear_x4;
			public Wheel tyreDirtyLevel_x4; 
			public Wheel tyreCoreTemperature_x4; 
			public Wheel camberRAD_x4; 
			public Wheel suspensionTravel_x4; 
			public float drs;
			public float tc;
			public float heading;
			public float pitch;
			public float roll;
			public float cgHeight;
			//--------------------------------

			public fiveFloats carDamage_x5; 
			public int numberOfTyresOut; 
			public int pitLimiterOn; 
			public float abs; 
			public float kersCharge;
			public float kersInput;
			public int autoShifterOn;
			public float rideHeight_1;
			public float rideHeight_2;
			public float turboBoost; 
			public float ballast; 
			public float airDensity; 
			public float airTemp; 
			public float roadTemp; 
			public threeFloats localAngularVel; 
			public float finalFF; 
			public float performanceMeter; 
			public int engineBrake; 
			public int ersRecoveryLevel;
			public int ersPowerLevel;
			public int ersHeatCharging;
			public int ersIsCharging;
			public float kersCurrentKJ; 
			public int drsAvailable; 
			public int drsEnabled; 
			//--------------------------------

			public Wheel brakeTemp; 
			public float Clutch; 
			public Wheel TireTemp_Left;
			public Wheel TireTemp_Center;
			public Wheel TireTemp_Right;
			public int isAicontrolled;
			public Wheel_threeFloats TirecontactPoint;
			public Wheel_threeFloats TirecontactPoint_Normal;
			public Wheel_threeFloats TirecontactPoint_Heading;
			public float BrakeBias;
			public threeFloats loaclVelocity;

			public int P2P_Activation;
			public int P2P_Status;
			public float currentMaxRpm;
		}
		
		/// <summary>
		/// Filled field by field in SMMF_AC_Static.CastData; the suspension and tyre radius arrays
		/// are skipped there and stay unset.
		/// </summary>
		private struct ACStatic_New
		{
			public string smVersion_char_x15;
			public string acVersion_char_x15;
			public int numberOfSessions;
			public int numCars;
			public string carModel_char_x33;
			public string track_char_x33;
			public string playerName_char_x33;
			public string playerSurname_char_x33;
			public string playerNick_char_x33;
			public int sectorCount;
			public float maxTorque;
			public float maxPower;
			public int maxRpm;
			public float maxFuel;
			public Wheel suspensionMaxTravel_x4;
			public Wheel tyreRadius_x4;
			public float maxTurboBoost;
			public float airTemp_deprecated;
			public float roadTemp_deprecated;
			public int penaltiesEnabled;
			public float aidFuelRate;
			public float aidTireRate;
			public float aidMechanicalDamage;
			public float aidAllowTyreBlankets;
			public float aidStability;
			public int aidAutoClutch;
			public int aidAutoBlip;
			public int hasDRS;
			public int hasERS;
			public int hasKERS;
			public float kersMaxJ;
			public int engineBrakeSettingsCount;
			public int ersPowerControllerCount;
			public float trackSPlineLength;
			public string trackConfiguration_char_x33;
			public float ersMaxJ;
			public int isTimedRace;
			public int hasExtraLap;
			public string carSkin_char_x33;
			public int reversedGridPositions;
			public int PitWindowStart;
			public int PitWindowEnd;
			public int isOnline;
		}

		/// <summary>
		/// Reader for the graphics map; Header and Data hold the last decoded packet, and Open must
		/// succeed before reads or CastData return data.
		/// </summary>
		private class SMMF_AC_Grafic
		{
			public bool isOpen;
			public ACGraphic_New Data;
			public AC_Header Header;
			private string smName = "Local\\acpmf_graphics";
			private long smSize;
			private MemoryMappedFile mmf;
			private MemoryMappedViewAccessor accessor;
			private MemoryMappedViewStream ViewStr;
            private byte[] reusableReadBuffer;
            /// <summary>
            /// Set on the first Open call; every later Open waits a second before trying, which
            /// slows retries while the game is not running.
            /// </summary>
            private DateTime timeAtExceptionLog = DateTime.MinValue;

            public bool Open()
			{
                var delay = timeAtExceptionLog != DateTime.MinValue;
                if (!delay)
                    timeAtExceptionLog = DateTime.Now;
                
                try
				{
                    // Avoid Exception Spam
                    if (delay)
                        Thread.Sleep(1000);

                    mmf = MemoryMappedFile.OpenExisting(smName);
					ViewStr = mmf.CreateViewStream();
					smSize = ViewStr.Capacity;
					accessor = mmf.CreateViewAccessor();
					isOpen = true;					
				}
				catch
				{
					//Don't wanna Spam the Logs
					return false;
				}
				return true;
			}

			public void Close()
			{
				isOpen = false;
				ViewStr.Dispose();
				accessor.Dispose();
				mmf.Dispose();
			}

            /// <summary>
            /// Copies byteLength bytes from the map, returning the same reused array each time, so
            /// its contents are overwritten by the next call. The packet ID at offset 0 is read
            /// before and after the copy: begin 1001 is odd and retried, begin 1002 with end 1004
            /// is retried, and equal even IDs return the buffer. After 10 failed tries, or on a
            /// non-positive ID, it returns null.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                if (!isOpen)
                {
                    if (!Open())
                    {
                        return null;
                    }
                }            

                if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen)
                {
                    return null;
                }
                if(reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                {
                    reusableReadBuffer = new byte[byteLength];
                }

                // try & retry 10 times -> don't get stuck in a crap data loop
                int loopLimit = 10;
                while(loopLimit > 0)
                {                
                    // check for byte padding -> always even number
                    int packageIDBegin = accessor.ReadInt32(0);
				    if(packageIDBegin <= 0)
                    {
                        return null;
                    }

				    if ((packageIDBegin % 2 != 0 && packageIDBegin > 1))
                    {
                        System.Threading.Thread.Sleep(1);
					    loopLimit--;
				    }
                    else
                    {
                        ViewStr.Position = 0;
                        int numBytesRead = ViewStr.Read(reusableReadBuffer, 0, byteLength);                    
                        int packageIDEnd = accessor.ReadInt32(0);
                        if (packageIDBegin != packageIDEnd)
                        {
                            System.Threading.Thread.Sleep(1);
                            loopLimit--;
                        }
                        else
                        {
                            if (numBytesRead != byteLength)
                            {                            
                                return null;
                            }
                            else
                            {                        
                                return reusableReadBuffer;
                            }
                        }
                    }
                }

                return null;
            }
            /// <summary>
            /// Decodes a 304-byte graphics buffer from the map or from playback. Header is updated
            /// first, and a non-live status returns false before Data is touched, so Data keeps the
            /// last live packet.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
            {
                if (!isOpen)
                {
                    return false;
                }
                if (Buffer == null)
                {
                    Buffer = ReadFile_2_Buffer(304);
                }
                if (Buffer == null)
                {
                    return false;
				}
				int pointer = 0;

				Header.packetId = BitConverter.ToInt32(Buffer, pointer);
				pointer += sizeof(int);

				Header.AC_STATUS = (AC_STATUS)BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				Header.AC_SESSION_TYPE = (AC_SESSION_TYPE)BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				if (Header.AC_STATUS != AC_STATUS.AC_LIVE)
				{
					return false;
				}
				// Skips four 15-character UTF-16 time strings (4 × 30 bytes), from offset 12 to
				// 132.
				pointer += 120;

				Data.completedLaps = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				Data.position = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				Data.iCurrentTime = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				Data.iLastTime = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				Data.iBestTime = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				Data.sessionTimeLeft = BitConverter.ToSingle(Buffer, pointer);
				pointer += 4;

				Data.distanceTraveled = BitConverter.ToSingle(Buffer, pointer);
				pointer += 4;

				Data.isInPit = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				Data.currentSectorIndex = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				Data.lastSectorTime = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				Data.numberOfLaps = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

                // Tyre compound: 33 UTF-16 characters take 66 bytes, plus 2 bytes of alignment
                // padding.
                Data.Compound_char_x33 = Misc.Unicode_Array_2_String(Buffer, pointer, 33);
				pointer += 66;
				pointer += 2;

				Data.replayTimeMultiplier = BitConverter.ToSingle(Buffer, pointer);
				pointer += 4;

				Data.normalizedCarPosition = BitConverter.ToSingle(Buffer, pointer);
				pointer += 4;

				// Skips the three car coordinate floats.
				pointer += 12;

				Data.penaltyTime = BitConverter.ToSingle(Buffer, pointer);
				pointer += 4;

				Data.flag = (AC_FLAG_TYPE)BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				Data.idealLineOn = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				Data.isInPitLane = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				Data.surfaceGrip = BitConverter.ToSingle(Buffer, pointer);
				pointer += 4;

				Data.MandatoryPitDone = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				Data.windSpeed = BitConverter.ToSingle(Buffer, pointer);
				pointer += 4;

				Data.windDirection = BitConverter.ToSingle(Buffer, pointer);
				pointer += 4;

				Data.isSetupMenuVisible = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				// The last field ends at offset 304, the full buffer length used for live reads
				// and recording.
				Data.MainDisplayIndex = BitConverter.ToInt32(Buffer, pointer);
				pointer += 4;

				return true;
            }
        }

		/// <summary>
		/// Reader for the physics map; opened read-only, with the same packet-ID retry read as the
		/// graphics reader.
		/// </summary>
		private class SMMF_AC_Physic
		{
			public bool isOpen;
			public ACPhysics_New Data;
			private string smName = "Local\\acpmf_physics";
			private long smSize;
			private MemoryMappedFile mmf;
			private MemoryMappedViewAccessor accessor;
			private MemoryMappedViewStream ViewStr;
            private byte[] reusableReadBuffer;

            public bool Open()
			{
				try
				{
					mmf = MemoryMappedFile.OpenExisting(smName);
					ViewStr = mmf.CreateViewStream();
					smSize = ViewStr.Capacity;
					accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);
					isOpen = true;
				}
				catch
				{
					//Don't wanna Spam the Logs
					return false;
				}
				return true;
			}

			public void Close()
			{
				isOpen = false;
				ViewStr.Dispose();
				accessor.Dispose();
				mmf.Dispose();
			}

            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                if (!isOpen)
                {
                    if (!Open())
                    {
                        return null;
                    }
                }

                if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen)
                {
                    return null;
                }

                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                {
                    reusableReadBuffer = new byte[byteLength];
                }

                // try & retry 10 times -> don't get stuck in a crap data loop
                int loopLimit = 10;
                while (loopLimit > 0)
                {
                    // check for byte padding -> always even number
                    int packageIDBegin = accessor.ReadInt32(0);
                    if (packageIDBegin <= 0)
                    {
                        return null;
                    }

                    if ((packageIDBegin % 2 != 0 && packageIDBegin > 1))
                    {
                        System.Threading.Thread.Sleep(1);
                        loopLimit--;
                    }
                    else
                    {
                        ViewStr.Position = 0;
                        int numBytesRead = ViewStr.Read(reusableReadBuffer, 0, byteLength);

                        int packageIDEnd = accessor.ReadInt32(0);
                        if (packageIDBegin != packageIDEnd)
                        {
                            System.Threading.Thread.Sleep(1);
                            loopLimit--;
                        }
                        else
                        {
                            if (numBytesRead != byteLength)
                            {
                                return null;
                            }
                            else
                            {
                                return reusableReadBuffer;
                            }
                        }
                    }
                }

                return null;
            }
            /// <summary>
            /// Decodes a physics buffer, 800 bytes when read live. It returns false and keeps the
            /// previous Data when the ID is below 1 or every byte after the ID is zero; only a full
            /// successful cast replaces Data.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
			{
                if (!isOpen)
                {
                    return false;
                }

                if (Buffer == null)
                {
                    Buffer = ReadFile_2_Buffer(800);
                }              
                if (Buffer == null)
                {
                    return false;
                }

				int pointer = 0;
                int packageIdBegin = BitConverter.ToInt32(Buffer, pointer);
                pointer += 4;
                if (packageIdBegin < 1)
                    return false;

                // check if whole buffer is 0 to early exit because game doesn't send packages anymore
                bool earlyExit = true;
                for (int i = pointer; i < Buffer.Length; i++)
                {
                    if (Buffer[i] != 0)
                    {
			            earlyExit = false;
                        break;
                    }
                }
                if (earlyExit)
                    return false;

                ACPhysics_New newData = ByteCaster.GetStructure<ACPhysics_New>(Buffer);
                    
                if (newData.packetId < 1)
                    return false;

                Data = newData;
                return true;
            }
        }
        /// <summary>
        /// Reader for the static map; its read has no packet-ID check and does not reopen the map.
        /// </summary>
        private class SMMF_AC_Static 
		{
            public bool isOpen;
			public ACStatic_New Data;
			private string smName = "Local\\acpmf_static";
			private long smSize;
			private MemoryMappedFile mmf;
			private MemoryMappedViewAccessor accessor;
			private MemoryMappedViewStream ViewStr;
            private byte[] reusableReadBuffer;

            public bool Open()
			{
				try
				{
					mmf = MemoryMappedFile.OpenExisting(smName);
					ViewStr = mmf.CreateViewStream();
					smSize = ViewStr.Capacity;
					accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);
					isOpen = true;
				}
				catch
				{
					//Don't wanna Spam the Logs
					return false;
				}
				return true;
			}

			public void Close()
			{
				isOpen = false;
				ViewStr.Dispose();
				accessor.Dispose();
				mmf.Dispose();
			}

			/// <summary>
			/// Single copy of ByteLength bytes into a reused array; returns null if the view is
			/// shorter or the copy comes up short.
			/// </summary>
			public byte[] ReadFile_2_Buffer( int ByteLength )
			{				
				if (ViewStr.Length < ByteLength)
				{
					return null;
				}

                if (reusableReadBuffer == null || reusableReadBuffer.Length != ByteLength)
                {
                    reusableReadBuffer = new byte[ByteLength];
                }
                
                ViewStr.Position = 0;
                if (ViewStr.Read(reusableReadBuffer, 0, ByteLength) != ByteLength)
				{
					return null;
				}
				return reusableReadBuffer;
            }

			/// <summary>
			/// Decodes static data sequentially: strings are UTF-16, 2 bytes per character, and the
			/// last field ends at offset 656 of the 686-byte buffer.
			/// </summary>
			public bool CastData(byte[] buffer = null)
			{
				if (!isOpen)
				{
					return false;
				}
				if (buffer == null)
				{
					buffer = ReadFile_2_Buffer(686);
				}

				
				if (buffer == null)
				{
					return false;
				}
				int pointer = 0;
				Data.smVersion_char_x15 = Misc.Unicode_Array_2_String(buffer, pointer, 15);
				pointer += 30;

				Data.acVersion_char_x15 = Misc.Unicode_Array_2_String(buffer, pointer, 15);
				pointer += 30;

				Data.numberOfSessions = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.numCars = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.carModel_char_x33 = Misc.Unicode_Array_2_String(buffer, pointer, 33);
				pointer += 66;

				Data.track_char_x33 = Misc.Unicode_Array_2_String(buffer, pointer, 33);
				pointer += 66;

				Data.playerName_char_x33 = Misc.Unicode_Array_2_String(buffer, pointer, 33);
				pointer += 66;

				Data.playerSurname_char_x33 = Misc.Unicode_Array_2_String(buffer, pointer, 33);
				pointer += 66;

				Data.playerNick_char_x33 = Misc.Unicode_Array_2_String(buffer, pointer, 33);
				pointer += 66;
				// Two bytes of alignment padding after the five 33-character strings, so
				// sectorCount starts on a 4-byte boundary.
				pointer += 2;

				Data.sectorCount = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.maxTorque = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				Data.maxPower = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				Data.maxRpm = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.maxFuel = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				// Skips the two four-float arrays for suspension travel and tyre radius.
				pointer += 32;

				Data.maxTurboBoost = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				Data.airTemp_deprecated = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				Data.roadTemp_deprecated = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				Data.penaltiesEnabled = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.aidFuelRate = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				Data.aidTireRate = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				Data.aidMechanicalDamage = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				Data.aidAllowTyreBlankets = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				Data.aidStability = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				Data.aidAutoClutch = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.aidAutoBlip = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.hasDRS =  BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.hasERS = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.hasKERS = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.kersMaxJ = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				Data.engineBrakeSettingsCount = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.ersPowerControllerCount = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.trackSPlineLength = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				Data.trackConfiguration_char_x33 = Misc.Unicode_Array_2_String(buffer, pointer, 33);
				pointer += 66;
				pointer += 2;

				Data.ersMaxJ = BitConverter.ToSingle(buffer, pointer);
				pointer += 4;

				Data.isTimedRace = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.hasExtraLap = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.carSkin_char_x33 = Misc.Unicode_Array_2_String(buffer, pointer, 33);
				pointer += 66;

				Data.reversedGridPositions = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.PitWindowStart = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.PitWindowEnd = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				Data.isOnline = BitConverter.ToInt32(buffer, pointer);
				pointer += 4;

				return true;
			}
		}

		/// <summary>
		/// Previous assist and brake bias values from physics and static data, used to raise change
		/// events only when a value actually differs.
		/// </summary>
		private class LastValues
		{
			public float ABS;
			public float BBias;
			public float StbltyAss;
			public float TC;
		}
		/// <summary>
		/// Previous ERS deploy and harvest levels, compared on each physics packet to raise mode
		/// change events.
		/// </summary>
		private class LastERSValues
		{
			public int E_DeployMode;
			public int E_HarvestMode;
		}
	}
}
