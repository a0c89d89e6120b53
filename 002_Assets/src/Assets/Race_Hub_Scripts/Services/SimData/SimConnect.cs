/*
 * Detects which supported simulator is running and runs one game session at a time on a background
 * worker. Each pass of the worker loop calls FindSimRunning, which reads the process list from
 * RunningProcsSMF shared memory, launches the helper service executable when nothing can be read
 * and no helper is alive, and maps process names through GlobalData.simProcessNames, falling back
 * to test or playback data. When a sim is found, the loop sets the global sim state, starts UDP
 * receive and forward if the sim has UDP info, and constructs the matching game class. The loop
 * treats the return of that constructor as the end of the session, then stops UDP and clears the
 * state. Start must run first; Stop sets a flag that blocks the automatic restart the completion
 * handler otherwise performs, at most once per second.
 */
using Race_Hub_Scripts.Services.SimData.UDP;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;

namespace Race_Hub_Scripts.Services.SimData
{
    public static class SimConnect
    {
        /// <summary>
        /// One worker for the whole process; it is wired once in the static constructor and
        /// restarted after every completion unless Stop was called.
        /// </summary>
        private static BackgroundWorker bkgrdWorkerCheckSimRunning = new BackgroundWorker();
        /// <summary>
        /// Set by Stop and cleared by Start; the loop, SimRunning and the completion handler all
        /// check it, so an intended stop is told apart from the worker simply finishing.
        /// </summary>
        private static bool stopBkgdWorker = false;
        /// <summary>
        /// Holds the last non-null list from shared memory; when GetData returns null (no new
        /// sequence number or nothing readable) the previous list is matched again, so a running
        /// sim stays detected between updates. It starts empty, so nothing matches before the first
        /// successful read.
        /// </summary>
        private static List<string> procList = new();
        /// <summary>
        /// Stays null until this class launches the helper; HasExited is checked before any
        /// relaunch.
        /// </summary>
        static Process processRaceHubService = null;

        static SimConnect()
        {
            // Required for CancelAsync in Stop; without it CancelAsync throws
            // InvalidOperationException.
            bkgrdWorkerCheckSimRunning.WorkerSupportsCancellation = true;
            bkgrdWorkerCheckSimRunning.DoWork += new DoWorkEventHandler(bkgrdWorkerCheckSimRunning_DoWork);
            bkgrdWorkerCheckSimRunning.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkgrdWorkerCheckSimRunning_RunWorkerCompleted);
        }

        public static void Start()
        {
            // RunningProcsSMF.Initialize may fail if the shared memory does not exist yet; GetData
            // calls Initialize again on each call until the header is read.
            Receive.Initialize();
            Forward.Initialize();
            RunningProcsSMF.Initialize();

            // Reset before starting so neither the loop nor the completion handler sees an earlier
            // Stop.
            stopBkgdWorker = false;
            // RunWorkerAsync throws InvalidOperationException on a busy worker, so a second Start
            // while the loop runs only re-initializes the receivers.
            if (!bkgrdWorkerCheckSimRunning.IsBusy)
            {
                bkgrdWorkerCheckSimRunning.RunWorkerAsync();
            }

        } //End of Start()

        public static void Stop()
        {
            // The flag and the cancellation request are only seen at the top of each loop pass, so
            // a game session already running is not ended by these two lines.
            stopBkgdWorker = true;
            bkgrdWorkerCheckSimRunning.CancelAsync();


            foreach (Process proc in Process.GetProcessesByName("RaceHub_Service"))
            {
                try
                {
                    // Asks each helper process to close instead of killing it; failures, such as a
                    // process that exited meanwhile, are ignored so every match is still tried.
                    proc.CloseMainWindow();
                }
                catch
                {
                }
            }
            // Runs after the worker is told to stop; a later GetData would reopen the shared
            // memory through Initialize.
            RunningProcsSMF.Close();

        } //End of Stop()

        /// <summary>
        /// Returns true only if the sim detected right now equals ID, and false once Stop has been
        /// called. Each call polls shared memory through FindSimRunning, sharing procList and the
        /// sequence number with the worker loop; a call that finds no new data simply reuses
        /// procList.
        /// </summary>
        public static bool SimRunning(List<string> processNames, Sim_ID ID)
        {
            if (stopBkgdWorker)
            {
                return false;
            }
            if (ID == FindSimRunning(processNames))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Records that the last fallback chose Test, so that turning GenerateData off sets the
        /// connection state to Off once rather than on every pass.
        /// </summary>
        private static bool WasGeneratingData = false;
        /// <summary>
        /// Names are lowercased before lookup, so simProcessNames keys and the processNames filter
        /// must be lowercase. Example: procList {"Explorer", "ACC"}, a key "acc" and no filter;
        /// "explorer" is skipped, "acc" matches and its Sim_ID is returned. With a filter that
        /// lacks "acc", the loop goes on and the result stays None unless a later name passes.
        /// </summary>
        private static Sim_ID FindSimRunning(List<string> processNames = null)
        {
            Sim_ID result = Sim_ID.None;

            // Null here covers both "no new data" and "shared memory unreadable"; only the second
            // case ever leads to the launch below, and only when no helper is alive.
            var readSM = RunningProcsSMF.GetData();
            if (readSM != null)
            {
                procList = readSM;
            }
            else if (processRaceHubService == null || processRaceHubService.HasExited)
            {
                // Checking by process name as well as the tracked handle avoids a second copy when
                // the helper was started elsewhere.
                if (Process.GetProcessesByName("RaceHub_Service").Length == 0)
                {
                    ErrorInformer.AddErrorMessage("Starting RaceHub_Service");
                    // The common data path is concatenated directly, so it must end in a path
                    // separator.
                    processRaceHubService = Process.Start(SoftwareUpdateService.GetCommonDataPath() + "RaceHub_Service.exe");
                }
            }


            // List order decides: the first known sim name that passes the filter wins.
            foreach (string procName in procList)
            {
                // An exception while matching one name is logged and the next name is still tried.
                try
                {
                    if (GlobalData.simProcessNames.ContainsKey(procName.ToLower()))
                    {
                        if (processNames == null)
                        {
                            result = GlobalData.simProcessNames[procName.ToLower()];
                            break;
                        }
                        else if (!processNames.Contains(procName.ToLower())) continue;
                        
                        result = GlobalData.simProcessNames[procName.ToLower()];
                        break;
                    }
                }
                catch (Exception e)
                {
                    ErrorInformer.AddErrorMessage("SimConnect | Exception");
                    ErrorInformer.AddException(e);
                }
            } //End foreach

            // Fallback order when no sim process matches: data generation gives Test, otherwise a
            // playback sim is used, otherwise a Test run that just ended is noticed once and the
            // connection state is set to Off.
            if(result == Sim_ID.None)
            {
                if (GlobalData.GenerateData)
                {
                    result = Sim_ID.Test;
                    WasGeneratingData = true;
                }
                else if (GlobalData.playBackSim != Sim_ID.None)
                {
                    result = GlobalData.playBackSim;
                }
                else if (WasGeneratingData)
                {
                    WasGeneratingData = false;  //Sim Data Generation was just turned off
                    GlobalData.SetConnectionState(ConnectionState.Off);
                }
            }

            return result;
        } //End of FindSimRunning()

        /// <summary>
        /// MinValue makes the first restart start immediately, since the elapsed time is far above
        /// the limit.
        /// </summary>
        private static DateTime dateTimeLastBackgroundWorkerStart = DateTime.MinValue;
        private const int TimeoutBkgrdWorkerRestartSeconds = 1;
        /// <summary>
        /// Runs when DoWork returns, either by leaving its loop or by throwing. Unless Stop was
        /// called, it waits for the worker to report not busy, because RunWorkerAsync on a busy
        /// worker throws, and then schedules the restart.
        /// </summary>
        private static void bkgrdWorkerCheckSimRunning_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ErrorInformer.AddMessage("SimConnect | RunWorkerCompleted");
            if (!stopBkgdWorker)
            {
                while(bkgrdWorkerCheckSimRunning.IsBusy)
                {
                    ErrorInformer.AddMessage("SimConnect | RunWorker isBusy");
                }
                ErrorInformer.AddMessage("SimConnect | RestartBackgroundWorker");
                RunWorkerAsyncWithTimeout();
            }
        }

        /// <summary>
        /// The delay runs on the thread pool so the completion handler returns at once. Example:
        /// the last start was 0.3 s ago, so it sleeps 1000 - 300 = 700 ms; after a full second or
        /// more it starts at once. The timestamp is set before starting, so the next restart is
        /// measured from this one.
        /// </summary>
        private static void RunWorkerAsyncWithTimeout()
        {
            Task.Run(() =>
            {
                TimeSpan aTimeSpan = DateTime.UtcNow - dateTimeLastBackgroundWorkerStart;
                if (aTimeSpan.TotalSeconds < TimeoutBkgrdWorkerRestartSeconds)
                {
                    Thread.Sleep((int)(TimeoutBkgrdWorkerRestartSeconds * 1000 - aTimeSpan.TotalMilliseconds));
                }
                dateTimeLastBackgroundWorkerStart = DateTime.UtcNow;
                bkgrdWorkerCheckSimRunning.RunWorkerAsync();
                return;

            });
        }


        /// <summary>
        /// Each pass handles one session: detect, set state, run the game class, tear down, then
        /// detect again. The loop ends only on cancellation or the stop flag, both checked at the
        /// top of a pass.
        /// </summary>
        private static void bkgrdWorkerCheckSimRunning_DoWork(object sender, DoWorkEventArgs e)
        {
            ErrorInformer.AddMessage("SimConnect | StartBackgroundWorker");
            while (!bkgrdWorkerCheckSimRunning.CancellationPending)
            {
                if (stopBkgdWorker) break;

                var SimRunning = FindSimRunning();
                
                if (SimRunning == Sim_ID.None)
                {
                    // No sim found: poll again after half a second.
                    Thread.Sleep(500);
                    continue;
                }

                // Test sessions run with an empty name list; any other sim needs at least one
                // configured process name, or detection is retried after half a second.
                List<string> processNames = GlobalData.GetProcessNames(SimRunning);
                if (SimRunning != Sim_ID.Test)
                {
                    if (processNames.Count == 0)
                    {
                        Thread.Sleep(500);
                        continue;
                    }
                }
                // The sim ID is set and old data cleared before the game class starts, so it never
                // sees values from the previous session.
                GlobalSimData.SetSimID(SimRunning);
                GlobalSimData.Clear(0, false);

                try
                {
                    // A failure here is logged and the session still starts.
                    GlobalData.SimRunning = SimRunning;
                    ErrorInformer.AddMessage("SimConnect | StartSim: " + GlobalData.SimRunning.ToString());
                }
                catch
                {
                    ErrorInformer.AddErrorMessage("Couldn't set SimRunning: SimConnect | StartSim: " + GlobalData.SimRunning.ToString());     //Should never happen
                }

                bool supportsUDP = false;
                // supportsUDP remembers whether receive and forward were started, so only those
                // are stopped after the session.
                if (GlobalData.GetUDPinfo(SimRunning) != null)
                {
                    supportsUDP = true;
                    Receive.Start();
                    Forward.Start();
                }

                // Some classes serve several sims and take the Sim_ID to tell them apart. A Sim_ID
                // with no case runs no session: the loop tears down at once and detects again.
                switch (SimRunning)
                {
                    case (Sim_ID.Test):
                        {
                            Test aTest = new Test();
                            // Cleared after the Test session returns, so the next pass does not
                            // pick Test again; WasGeneratingData is still true, so that next pass
                            // sets the connection state to Off.
                            GlobalData.GenerateData = false;
                            break;
                        }
                    case (Sim_ID.AC):
                        {
                            AC anAC = new AC(processNames);

                            break;
                        }
                    case (Sim_ID.ACC):
                        {
                            ACC anACC = new ACC(processNames);

                            break;
                        }
                    case (Sim_ID.ACEVO):
                        {
                            ACEVO_EarlyAccess anACEVO = new ACEVO_EarlyAccess(processNames);

                            break;
                        }
                    case (Sim_ID.ACR):
                        {
                            ACR_EarlyAccess aACR = new ACR_EarlyAccess(processNames);

                            break;
                        }
                    case (Sim_ID.AMS):
                        {
                            rFactor_AMS anAMS = new rFactor_AMS(processNames, Sim_ID.AMS);

                            break;
                        }
                    case (Sim_ID.AMS_2):
                        {
                            pCARS_23_AMS_2 anAMS_2 = new pCARS_23_AMS_2(processNames, Sim_ID.AMS_2);

                            break;
                        }
                    case (Sim_ID.ATS):
                        {
                            ETS_2_ATS_SMF aATS = new ETS_2_ATS_SMF(processNames, Sim_ID.ATS);

                            break;
                        }
                    case (Sim_ID.ETS2):
                        {
                            ETS_2_ATS_SMF anETS2 = new ETS_2_ATS_SMF(processNames, Sim_ID.ETS2);

                            break;
                        }
                    case (Sim_ID.BeamNG):
                        {
                            BeamNG aBeamNG = new BeamNG(processNames);

                            break;
                        }
                    case (Sim_ID.Dirt4):
                        {
                            Dirt4 aDirt4 = new Dirt4(processNames);

                            break;
                        }
                    case (Sim_ID.DirtR):
                        {
                            DirtR aDirtR = new DirtR(processNames);

                            break;
                        }
                    case (Sim_ID.DR2):
                        {
                            DR2 aDR2 = new DR2(processNames);

                            break;
                        }
                    case (Sim_ID.F1_2019):
                        {
                            F1_2019 aF1_19 = new F1_2019(processNames);

                            break;
                        }
                    case (Sim_ID.F1_2020):
                        {
                            F1_2020 aF1_20 = new F1_2020(processNames);

                            break;
                        }
                    case (Sim_ID.F1_2021):
                        {
                            F1_2021 aF1_21 = new F1_2021(processNames);

                            break;
                        }
                    case (Sim_ID.F1_2022):
                        {
                            F1_2022 aF1_22 = new F1_2022(processNames);

                            break;
                        }
                    case (Sim_ID.F1_2023):
                        {
                            F1_2023 aF1_23 = new F1_2023(processNames);

                            break;
                        }
                    case (Sim_ID.F1_2024):
                        {
                            F1_2024 aF1_24 = new F1_2024(processNames);

                            break;
                        }
                    case (Sim_ID.F1_2025):
                        {
                            F1_2025_edition_2026 aF1_25 = new F1_2025_edition_2026(processNames);

                            break;
                        }
                    case (Sim_ID.FMS_7):
                        {
                            FMS_7 aFMS_7 = new FMS_7(processNames);

                            break;
                        }
                    case (Sim_ID.FMS):
                        {
                            FMS aFMS = new FMS(processNames);

                            break;
                        }
                    case (Sim_ID.FH_6):
                        {
                            FH_6 aFH6 = new FH_6(processNames);

                            break;
                        }
                    case (Sim_ID.Grid2):
                        {
                            Grid2 aGrid2 = new Grid2(processNames);

                            break;
                        }
                    case (Sim_ID.GridA):
                        {
                            GridA aGridA = new GridA(processNames);

                            break;
                        }
                    case (Sim_ID.GRID19):
                        {
                            GRID_19 aGRID19 = new GRID_19(processNames);

                            break;
                        }
                    case (Sim_ID.GridL):
                        {
                            GRID_Legends aGridL = new GRID_Legends(processNames);

                            break;
                        }
                    case (Sim_ID.iRace):
                        {
                            iRace aiRace = new iRace(processNames);
                            
                            break;
                        }
                    case (Sim_ID.KartK):
                        {
                            KartK aKartK = new KartK(processNames);

                            break;
                        }
                    case (Sim_ID.LMU):
                        {
                            LMU_SMF aLMU = new LMU_SMF(processNames);

                            break;
                        }
                    case (Sim_ID.pCARS):
                        {
                            pCARS aPcars = new pCARS(processNames);

                            break;
                        }
                    case (Sim_ID.pCARS_2):
                        {
                            pCARS_23_AMS_2 apcars_2 = new pCARS_23_AMS_2(processNames, Sim_ID.pCARS_2);

                            break;
                        }
                    case (Sim_ID.pCARS_3):
                        {
                            pCARS_23_AMS_2 apcars_3 = new pCARS_23_AMS_2(processNames, Sim_ID.pCARS_3);

                            break;
                        }
                    case (Sim_ID.PMR):
                        {
                            PMR aPMR = new PMR(processNames);

                            break;
                        }
                    case (Sim_ID.R3E):
                        {
                            R3E aR3E = new R3E(processNames);

                            break;
                        }
                    case (Sim_ID.RBR):
                        {
                            RBR aRBR = new RBR(processNames);

                            break;
                        }
                    case (Sim_ID.Rennsport):
                        {
                            Rennsport aRennsport = new Rennsport(processNames);

                            break;
                        }
                    case (Sim_ID.rFactor):
                        {
                            rFactor_AMS arF = new rFactor_AMS(processNames, Sim_ID.rFactor);

                            break;
                        }
                    case (Sim_ID.rF2):
                        {
                            rF2_LMU vF2 = new rF2_LMU(processNames, Sim_ID.rF2);

                            break;
                        }
                    case (Sim_ID.WRC):
                        {
                            WRC aWRC = new WRC(processNames);

                            break;
                        }
                    case (Sim_ID.WRC_G):
                        {
                            WRC_G aWRC_G = new WRC_G(processNames);

                            break;
                        }
                    case (Sim_ID.WF_2):
                        {
                            WF_2 aWF_2 = new WF_2(processNames);

                            break;
                        }
                }

                if (supportsUDP)
                {
                    Receive.Stop();
                    Forward.Stop();
                }
                // Teardown in the reverse order of setup: UDP stopped, missing keys logged,
                // SimRunning reset to None and data cleared before the next detection.
                GlobalSimData.WriteKeyNotFoundToLog();
                ErrorInformer.AddMessage("SimConnect | StopSim: " + GlobalData.SimRunning.ToString());
                GlobalData.SimRunning = Sim_ID.None;
                GlobalSimData.Clear(0, false);



            } //End of While()

            // Reached only on cancellation or Stop; missing keys are logged once more on the way
            // out.
            GlobalSimData.WriteKeyNotFoundToLog();
            ErrorInformer.AddMessage("SimConnect | Out of While Loop");

        } //End of bkgrdWorkerCheckSimRunning_DoWork


    } //End of class SimConnect

    /// <summary>
    /// Plain holder with no behavior; playerIdChanged is nullable so "no player changed" differs
    /// from player id 0.
    /// </summary>
    public class DataChangedObject
    {
        public Dictionary<KeyShort, object> changedDict;
        public int? playerIdChanged;

        public bool enterPits;
        public bool exitPits;
    }
} //End of namespace Race_Hub_Scripts.Services.SimData
