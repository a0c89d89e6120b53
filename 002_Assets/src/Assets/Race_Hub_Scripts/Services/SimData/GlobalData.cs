/*
 * Builds and holds one static registry of supported sims keyed by Sim_ID, and offers guarded
 * getters and setters over it for install paths, enabled state, UDP ports and forwarding, plugin
 * data and FFB patch data. The static constructor calls InitializeSimList once. That method
 * hard-codes each SupportedSim, then merges in detected installs, stored UDP ports, show-always
 * flags and enabled state from the Tools helpers, builds the lowercase process-name lookup and
 * loads the available-data tables before it sets isInitialized. Most accessors return a neutral
 * value (null, empty, false, Unknown or UnknownError) before initialization or for an ID with no
 * entry. Setters that persist go through the Tools or UDP.Forward helpers first, passing
 * identifyerGD, and update the cached SupportedSim afterwards. Running-sim and connection changes
 * reach subscribers through SimRunningChangedEvent and ConnectionStateChangedEvent.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using Task = System.Threading.Tasks.Task;
using GameSettingItem = UI.GameSettingItem;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData.UDP;

namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// All state is static and shared by every caller. The static constructor fills it before the
    /// first member access, so there is no instance to create and no separate load call is
    /// required.
    /// </summary>
    public static class GlobalData
    {
        /// <summary>
        /// Raised only from SetConnectionState, and only when the state actually differs from the
        /// stored one. The sender argument is null because the class has no instance.
        /// </summary>
        public static event EventHandler<ConnectionState> ConnectionStateChangedEvent;
        /// <summary>
        /// Set to false at the start of InitializeSimList and to true as its very last step. The
        /// public accessors check it and return a neutral value while it is false.
        /// </summary>
        static bool isInitialized = false;

        /// <summary>
        /// Non-zero random number drawn once in InitializeSimList. It is passed to every Tools and
        /// UDP.Forward call that persists or changes configuration. CompareIdentifyer checks a
        /// supplied number against it and treats 0 as never matching.
        /// </summary>
        static int identifyerGD = 0;

        /// <summary>
        /// Lookup from lowercased process name to Sim_ID, built near the end of InitializeSimList.
        /// Callers must lowercase a process name before looking it up. A name listed by two sims
        /// maps to whichever sim was enumerated first.
        /// </summary>
        public static Dictionary<string, Sim_ID> simProcessNames;

        /// <summary>
        /// Master table with one SupportedSim per Sim_ID registered in InitializeSimList. An ID not
        /// added there is treated as unsupported by every accessor. The setters below mutate these
        /// entries in place rather than replacing them.
        /// </summary>
        static Dictionary<Sim_ID, SupportedSim> simDict;

        /// <summary>
        /// Backing value for SimRunning. StartUDPPlayBack reads it directly and refuses to start
        /// playback unless it is Sim_ID.None.
        /// </summary>
        private static Sim_ID _simRunning = Sim_ID.None;
        public static Sim_ID SimRunning {
            get
            {
                return _simRunning;
            }
            // Every assignment raises SimRunningChangedEvent, even when the new value equals the
            // old one. SetConnectionState, by contrast, filters out unchanged states.
            set
            {
                _simRunning = value;
                OnSimRunningChangedEvent(_simRunning);
            }
        }

        /// <summary>
        /// True for any value other than Sim_ID.None; the conditional expression just returns the
        /// result of the comparison.
        /// </summary>
        public static bool IsASimRunning { get { return ((SimRunning != Race_Hub_Scripts.Services.SimData.Sim_ID.None) ? true : false); } }
        /// <summary>
        /// Starts at Off. Only SetConnectionState writes it, so ConnectionInfo is read-only for
        /// other classes.
        /// </summary>
        private static ConnectionState _connectionInfo = ConnectionState.Off;
        public static ConnectionState ConnectionInfo { get { return _connectionInfo; } }
        /// <summary>
        /// Two seconds by default. As a public static field, any assignment elsewhere changes it
        /// for every reader at once.
        /// </summary>
        public static TimeSpan pauseTimeOut = new TimeSpan(0, 0, 2);

        /// <summary>
        /// Ten seconds by default; shared and writable in the same way as pauseTimeOut.
        /// </summary>
        public static TimeSpan errorTimeOut = new TimeSpan(0, 0, 10);

        /// <summary>
        /// The sim whose recorded UDP data is being replayed, or None. It takes PlaybackUDP.Start's
        /// return value, and StopUDPPlayBack resets it to None before it stops the player.
        /// </summary>
        public static Sim_ID playBackSim = Sim_ID.None;
        /// <summary>
        /// Public shared values with no logic in this class. They start at false and 0 and keep
        /// whatever other code assigns to them.
        /// </summary>
        public static bool GenerateData = false;

        public static bool RpmOverride = false;
        public static int rpmValue = 0;
        public static int maxRPMValue = 0;

        /// <summary>
        /// Per-sim tables of available telemetry keys, LED events and flags. They are loaded from
        /// Helpers.AvailableData as the last step of InitializeSimList, and a sim missing from a
        /// table makes that table's getter return null.
        /// </summary>
        static Dictionary<Sim_ID, Dictionary<KeyShort, TemporaryObjects.availableNew>> dataDict;
        static Dictionary<Sim_ID, Dictionary<LED_EventNew, TemporaryObjects.availableNew>> LED_dict;
        static Dictionary<Sim_ID, Dictionary<FIA_Flags, TemporaryObjects.availableNew>> Flag_Dict;

        /**
         *  Events
         */
        public static event EventHandler<Sim_ID> SimRunningChangedEvent;
        

        /// <summary>
        /// Logs the new state through ErrorInformer before notifying subscribers. The log entry is
        /// therefore written even when no handler is attached.
        /// </summary>
        private static void OnConnectionStateChangedEvent(ConnectionState e)
        {
            ErrorInformer.AddMessage("ConnectionState: " + e.ToString());
            ConnectionStateChangedEvent?.Invoke(null, e);
        }
        /// <summary>
        /// With no subscribers the null-conditional invoke does nothing; the sender is null because
        /// there is no instance.
        /// </summary>
        private static void OnSimRunningChangedEvent(Sim_ID e)
        {
            SimRunningChangedEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Runs once, before the first use of any GlobalData member, so the sim table, stored
        /// settings and detected installs are loaded on first touch. An exception thrown here makes
        /// the type unusable for the rest of the process, because later accesses rethrow a
        /// TypeInitializationException.
        /// </summary>
        static GlobalData()
        {
            InitializeSimList();
        }

        /// <summary>
        /// Only resets SimRunning to None, which raises SimRunningChangedEvent. It does not rebuild
        /// the sim table; the static constructor has already done that by the time this method can
        /// run.
        /// </summary>
        public static void Initialize()
        {
            SimRunning = Race_Hub_Scripts.Services.SimData.Sim_ID.None;
        }

        /// <summary>
        /// Builds the sim table in a fixed order: hard-coded entries, the random identifier,
        /// detected installations, stored UDP ports, then per sim the lowercase process names,
        /// show-always flag and enabled state, and finally the available-data tables. Installation
        /// info must exist before show-always can mark a sim installed. Both come before the
        /// enabled-state check, which receives the fully merged SupportedSim.
        /// </summary>
        static void InitializeSimList()
        {
            // Reset first, so an accessor reached while the table is being rebuilt sees the
            // uninitialized state instead of reading a half-filled table.
            isInitialized = false;
            identifyerGD = 0;
            simDict = new Dictionary<Sim_ID, SupportedSim>();
            SupportedSim newSim;

            // Base folder for the per-sim .pdf info files. Each infoPath is this string, plus the
            // Sim_ID name, plus ".pdf". No separator is inserted, so GetCommonDataPath must supply
            // the trailing one.
            string CommonDataPath = Race_Hub_Scripts.Services.SoftwareUpdate.SoftwareUpdateService.GetCommonDataPath();

            // Each entry follows the same pattern: a fresh SupportedSim, its ID and names,
            // install-detection info, the process names used to spot it running, optional UDP,
            // plugin, FFB-patch, info-file and setup-type data, then Add. Dictionary.Add throws on
            // a repeated key, so each Sim_ID can be registered only once. Fields left unset keep
            // the SupportedSim defaults.
            newSim = new SupportedSim(); //Supported Sim, AC
            newSim.ID = Sim_ID.AC;
            newSim.DisplayName = "Assetto Corsa";
            newSim.Win_DisplayName = "Assetto Corsa";
            // Process names are listed here mostly without the .exe extension. All of them are
            // lowercased later, so their casing in these lists does not affect lookup.
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Assetto Corsa", new List<string>() { "acs.exe", "acs_pro.exe", "ac_pro.exe", "acs_x86.exe" }, "assettocorsa");
            newSim.ProcessNames.Add("acs");
            newSim.ProcessNames.Add("acs_pro");
            newSim.ProcessNames.Add("ac_pro");
            newSim.ProcessNames.Add("acs_x86");
            simDict.Add(newSim.ID, newSim);

            // ACC
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.ACC;
            newSim.DisplayName = "Assetto Corsa Competizione";
            newSim.Win_DisplayName = "Assetto Corsa Competizione";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Assetto Corsa Competizione", new List<string>() { "acc.exe" }, "Assetto Corsa Competizione");
            newSim.ProcessNames.Add("acc");
            // gameSettingType decides which setup kind GetGameSettingType reports for this sim.
            // Entries that never set it report the SupportedSim default.
            newSim.gameSettingType = GameSettingItem.GameSettingType.DriveFileSetup;
            simDict.Add(newSim.ID, newSim);

            // AC EVO
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.ACEVO;
            newSim.DisplayName = "Assetto Corsa EVO";
            newSim.Win_DisplayName = "Assetto Corsa EVO";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Assetto Corsa EVO", new List<string>() { "AssettoCorsaEVO.exe" }, "Assetto Corsa EVO");
            newSim.ProcessNames.Add("AssettoCorsaEVO");
            simDict.Add(newSim.ID, newSim);

            // ACR
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.ACR;
            newSim.DisplayName = "Assetto Corsa Rally";
            newSim.Win_DisplayName = "Assetto Corsa Rally";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Assetto Corsa Rally", new List<string>() { "acr.exe" }, "Assetto Corsa Rally");
            newSim.ProcessNames.Add("acr");
            simDict.Add(newSim.ID, newSim);


            // AMS
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.AMS;
            newSim.DisplayName = "Automobilista";
            newSim.Win_DisplayName = "Automobilista";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Automobilista", new List<string>() { "AMS.exe" }, "Automobilista");
            newSim.ProcessNames.Add("AMS");

            // A non-null plugInInfo marks the sim as plugin-based. SetSimInstallationPath then
            // accepts a manual path for it, and install-path changes refresh its enabled state.
            // The dictionary maps each DLL file name to its sub-folder under the install path.
            newSim.plugInInfo = new PlugInInfo();
            newSim.plugInInfo.dllNames_SubDir["RaceHub_rFactor_SMF_x86.dll"] = @"Plugins\";
            newSim.gameSettingType = GameSettingItem.GameSettingType.PluginSetup;
            simDict.Add(newSim.ID, newSim);

            // AMS 2
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.AMS_2;
            newSim.DisplayName = "Automobilista 2";
            newSim.Win_DisplayName = "Automobilista 2";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Automobilista 2", new List<string>() { "AMS2AVX.exe", "AMS2.exe" }, "Automobilista 2");
            newSim.ProcessNames.Add("AMS2AVX");
            // The ID must already be set here, because its enum name becomes part of the info file
            // name; for example, Sim_ID.AMS_2 yields CommonDataPath + "AMS_2.pdf".
            newSim.infoPath = CommonDataPath + newSim.ID.ToString() + ".pdf";
            newSim.gameSettingType = GameSettingItem.GameSettingType.ManualSetup;
            simDict.Add(newSim.ID, newSim);


            // ATS
            newSim = new SupportedSim();
            // For this entry the ID is assigned just before Add. That works because nothing in
            // between reads newSim.ID. Entries that build infoPath or receiveDataFormat from the
            // ID must set it first.
            newSim.DisplayName = "American Truck Simulator";
            newSim.Win_DisplayName = "American Truck Simulator";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("American Truck Simulator", new List<string>() { @"bin\win_x64\amtrucks.exe", @"bin\win_x86\amtrucks.exe", "amtrucks.exe" }, "American Truck Simulator");
            newSim.ProcessNames.Add("amtrucks");
            newSim.plugInInfo = new PlugInInfo();
            // The x64 and x86 builds each get their own DLL name and their own plugins sub-folder
            // under the install path.
            newSim.plugInInfo.dllNames_SubDir["RaceHub_ETS2_ATS_SMF_x64.dll"] = @"bin\win_x64\plugins\";
            newSim.plugInInfo.dllNames_SubDir["RaceHub_ETS2_ATS_SMF_x86.dll"] = @"bin\win_x86\plugins\";
            newSim.gameSettingType = GameSettingItem.GameSettingType.PluginSetup;

            // fill the rest
            newSim.ID = Sim_ID.ATS;
            simDict.Add(newSim.ID, newSim);


            // ETS2
            newSim = new SupportedSim();
            // Same layout and plugin DLL names as the Sim_ID.ATS entry above; only the names,
            // executable paths and process name differ.
            newSim.DisplayName = "Euro Truck Simulator 2";
            newSim.Win_DisplayName = "Euro Truck Simulator 2";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Euro Truck Simulator 2", new List<string>() { @"bin\win_x64\eurotrucks2.exe", @"bin\win_x86\eurotrucks2.exe", "eurotrucks2.exe" }, "Euro Truck Simulator 2");
            newSim.ProcessNames.Add("eurotrucks2");
            newSim.plugInInfo = new PlugInInfo();
            newSim.plugInInfo.dllNames_SubDir["RaceHub_ETS2_ATS_SMF_x64.dll"] = @"bin\win_x64\plugins\";
            newSim.plugInInfo.dllNames_SubDir["RaceHub_ETS2_ATS_SMF_x86.dll"] = @"bin\win_x86\plugins\";
            newSim.gameSettingType = GameSettingItem.GameSettingType.PluginSetup;

            // fill the rest
            newSim.ID = Sim_ID.ETS2;
            simDict.Add(newSim.ID, newSim);

            // BeamNG
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.BeamNG;
            newSim.DisplayName = "BeamNG.drive";
            newSim.Win_DisplayName = "BeamNG.drive";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("BeamNG.drive", new List<string>() { "BeamNG.drive.exe", "BeamNG.drive.ini" }, "BeamNG.drive");
            newSim.ProcessNames.Add("BeamNG.drive");
            newSim.ProcessNames.Add("BeamNG.drive.exe");
            // UDP_Port starts as the standard port. It is replaced later in InitializeSimList if
            // Tools.UDPConfig has a stored port for this sim, while Standard_UDP_Port keeps the
            // built-in value. No forwardDataFormat list is created for this entry.
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20800;
            newSim.udpInfo.receiveDataFormat = newSim.ID.ToString();
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            // This plugInInfo has no DLL entries but is still non-null. Sim_ID.BeamNG therefore
            // takes the plugin branches in SetSimInstallationPath and RemoveSimInstallationPath,
            // which also switch its output off through SetEnabledState when the path changes.
            newSim.plugInInfo = new PlugInInfo();
            newSim.gameSettingType = GameSettingItem.GameSettingType.PluginSetup;
            simDict.Add(newSim.ID, newSim);

            // DiRT4
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.Dirt4;
            newSim.DisplayName = "DiRT 4";
            newSim.Win_DisplayName = "DiRT 4";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("DiRT 4", new List<string>() { "dirt4.exe" }, "DiRT 4");
            newSim.ProcessNames.Add("dirt4");
            newSim.udpInfo = new UDPInfo();
            // Port 20777 is the standard for many of the entries below. Each sim still keeps its
            // own UDP_Port, which SetUDPReceivePort or a stored setting can change for that sim
            // alone.
            newSim.udpInfo.Standard_UDP_Port = 20777;
            // The format string is the ID's enum name, so Sim_ID.Dirt4 gives "Dirt4". The forward
            // list then holds that same single format.
            newSim.udpInfo.receiveDataFormat = newSim.ID.ToString();
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add(newSim.ID.ToString());
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);

            // DR1
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.DirtR;
            newSim.DisplayName = "DiRT Rally";
            newSim.Win_DisplayName = "DiRT Rally";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("DiRT Rally", new List<string>() { "drt.exe" }, "DiRT Rally");
            newSim.ProcessNames.Add("drt");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = newSim.ID.ToString();
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add(newSim.ID.ToString());
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);

            // DR2
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.DR2;
            newSim.DisplayName = "DiRT Rally 2.0";
            newSim.Win_DisplayName = "DiRT Rally 2.0";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("DiRT Rally 2.0", new List<string>() { "dirtrally2.exe" }, "DiRT Rally 2.0");
            newSim.ProcessNames.Add("dirtrally2");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = newSim.ID.ToString();
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add(newSim.ID.ToString());
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            // Holds a file path relative to the install folder. Like plugInInfo, a non-null
            // patchInfoFFB lets SetSimInstallationPath accept a manual path even though this sim
            // has no plugin.
            newSim.patchInfoFFB = new PatchInfoFFB();
            newSim.patchInfoFFB.SubDir.Add(@"input\devices\device_defines.xml");
            simDict.Add(newSim.ID, newSim);

            // F1_2019
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.F1_2019;
            newSim.DisplayName = "F1 2019";
            newSim.Win_DisplayName = "F1 2019";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("F1 2019", new List<string>() { "F1_2019.exe", "F1_2019_dx12.exe", "F1_2019_dx11.exe" }, "F1 2019");
            newSim.ProcessNames.Add("F1_2019_dx12");
            newSim.ProcessNames.Add("F1_2019");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            // This family of entries uses a year string as the data format instead of the ID's
            // enum name.
            newSim.udpInfo.receiveDataFormat = "2019";
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add("2019");
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);


            // F1_2020
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.F1_2020;
            newSim.DisplayName = "F1 2020";
            newSim.Win_DisplayName = "F1 2020";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("F1 2020", new List<string>() { "F1_2020.exe", "F1_2020_dx12.exe", "F1_2020_dx11.exe" }, "F1 2020");
            newSim.ProcessNames.Add("F1 2020 Executable");
            newSim.ProcessNames.Add("F1_2020_dx12");
            newSim.ProcessNames.Add("F1_2020");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = "2020";
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add("2020");
            // The forward list holds several formats, newest first. By contrast, the
            // Sim_ID.F1_2023, F1_2024 and F1_2025 entries each list a single format.
            newSim.udpInfo.forwardDataFormat.Add("2019");
            newSim.udpInfo.forwardDataFormat.Add("2018");
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);

            // F1_2021
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.F1_2021;
            newSim.DisplayName = "F1 2021";
            newSim.Win_DisplayName = "F1 2021";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("F1 2021", new List<string>() { "F1_2021.exe", "F1_2021_dx12.exe", "F1_2021_dx11.exe" }, "F1 2021");
            newSim.ProcessNames.Add("F1_2021_dx12");
            newSim.ProcessNames.Add("F1_2021");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = "2021";
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add("2021");
            newSim.udpInfo.forwardDataFormat.Add("2020");
            newSim.udpInfo.forwardDataFormat.Add("2019");
            newSim.udpInfo.forwardDataFormat.Add("2018");
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);

            // F1_2022
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.F1_2022;
            newSim.DisplayName = "F1 2022";
            newSim.Win_DisplayName = "F1® 22";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("F1® 22", new List<string>() { "F1_22.exe", "F1_22_dx12.exe", "F1_22_dx11.exe" }, "F1 22");
            newSim.ProcessNames.Add("F1_22");
            newSim.ProcessNames.Add("F1_22.exe");
            newSim.ProcessNames.Add("F1_22_dx11");
            newSim.ProcessNames.Add("F1_22_dx12");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = "2022";
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add("2022");
            newSim.udpInfo.forwardDataFormat.Add("2021");
            newSim.udpInfo.forwardDataFormat.Add("2020");
            newSim.udpInfo.forwardDataFormat.Add("2019");
            newSim.udpInfo.forwardDataFormat.Add("2018");
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);

            // F1_2023
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.F1_2023;
            newSim.DisplayName = "F1 2023";
            newSim.Win_DisplayName = "F1® 23";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("F1® 23", new List<string>() { "F1_23.exe", "F1_23_dx12.exe", "F1_23_dx11.exe" }, "F1 23");
            newSim.ProcessNames.Add("F1_23");
            newSim.ProcessNames.Add("F1_23.exe");
            newSim.ProcessNames.Add("F1_23_dx11");
            newSim.ProcessNames.Add("F1_23_dx12");
            newSim.ProcessNames.Add("F1_23_Trial");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = "2023";
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add("2023");
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);



            // F1_2024
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.F1_2024;
            newSim.DisplayName = "F1 2024";
            newSim.Win_DisplayName = "F1® 24";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("F1® 24", new List<string>() { "F1_24.exe", "F1_24_dx12.exe", "F1_24_dx11.exe" }, "F1 24");
            newSim.ProcessNames.Add("F1_24");
            newSim.ProcessNames.Add("F1_24.exe");
            newSim.ProcessNames.Add("F1_24_dx11");
            newSim.ProcessNames.Add("F1_24_dx12");
            newSim.ProcessNames.Add("F1_24_Trial");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = "2024";
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add("2024");
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);

            // F1_2025
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.F1_2025;
            newSim.DisplayName = "F1 2025";
            newSim.Win_DisplayName = "F1® 25";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("F1® 25", new List<string>() { "F1_25.exe", "F1_25_dx12.exe", "F1_25_dx11.exe" }, "F1 25");
            newSim.ProcessNames.Add("F1_25");
            newSim.ProcessNames.Add("F1_25.exe");
            newSim.ProcessNames.Add("F1_25_dx11");
            newSim.ProcessNames.Add("F1_25_dx12");
            // These longer names must equal the running process name exactly after lowercasing;
            // lookup in simProcessNames is an exact dictionary match.
            newSim.ProcessNames.Add("F1_2025_VS2022_win64_steam_relea");
            newSim.ProcessNames.Add("F1_2025_VS2022_win64_steam_profi");
            newSim.ProcessNames.Add("F1_2025_VS2022_win64_steam_debug");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = "2026";
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add("2026");
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);


             // FMS7
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.FMS_7;
            newSim.DisplayName = "Forza Motorsport 7";
            newSim.Win_DisplayName = "Forza Motorsport 7";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Forza Motorsport 7", new List<string>() { "ForzaMotorsport7.exe" }, "Forza Motorsport 7");
            newSim.ProcessNames.Add("Forza Motorsport 7");
            newSim.ProcessNames.Add("ForzaMotorsport7");
            // The start-up loop later overwrites isEnabled with the result from
            // Tools.DataOutputConfig. This preset only matters to code that reads the SupportedSim
            // before that point, such as the CheckEnabledState call that receives it.
            newSim.isEnabled = is_enabled.Info;
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = "CarDash";
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add("CarDash");
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.infoPath = CommonDataPath + newSim.ID.ToString() + ".pdf";
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);

            // FMS
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.FMS;
            newSim.DisplayName = "Forza Motorsport";
            newSim.Win_DisplayName = "Forza Motorsport";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Forza Motorsport", new List<string>() { "forza_steamworks_release_final.exe", "forza_gaming.desktop.x64_release_final.exe", $"forza_motorsport.exe", "forza.exe", $"ForzaMotorsport.exe", @"Forza_Motorsport.exe", $"forza_motorsport.exe" }, "Forza Motorsport");
            newSim.ProcessNames.Add("forza_steamworks_release_final");
            newSim.ProcessNames.Add("forza_gaming.desktop.x64_release_final.exe");
            newSim.ProcessNames.Add("forza_gaming.desktop.x64_release_final");
            newSim.ProcessNames.Add("forza_gaming.desktop.x64_release");
            newSim.ProcessNames.Add("Forza Motorsport");
            newSim.ProcessNames.Add("ForzaMotorsport");
            newSim.isEnabled = is_enabled.Info;
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = "CarDash";
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add("CarDash");
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.infoPath = CommonDataPath + newSim.ID.ToString() + ".pdf";
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);

            // Forza Horizon 6
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.FH_6;
            newSim.DisplayName = "Forza Horizon 6";
            newSim.Win_DisplayName = "Forza Horizon 6";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Forza Horizon 6", new List<string>() { "forzahorizon6.exe" }, "ForzaHorizon6");
            newSim.ProcessNames.Add("forzahorizon6");
            newSim.ProcessNames.Add("Forza Horizon 6");
            newSim.ProcessNames.Add("ForzaHorizon6");
            newSim.isEnabled = is_enabled.Info;
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = "CarDash";
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add("CarDash");
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.infoPath = CommonDataPath + newSim.ID.ToString() + ".pdf";
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);


            // Grid2
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.Grid2;
            newSim.DisplayName = "GRID 2";
            newSim.Win_DisplayName = "GRID 2";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("GRID 2", new List<string>() { "grid2.exe", "grid2_avx.exe" }, "grid 2");
            newSim.ProcessNames.Add("grid2_avx");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = newSim.ID.ToString();
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add(newSim.ID.ToString());
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);

            // GridA
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.GridA;
            newSim.DisplayName = "GRID Autosport";
            newSim.Win_DisplayName = "GRID Autosport";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("GRID Autosport", new List<string>() { "GRIDAutosport_avx.exe", "GRIDAutosport.exe" }, "GRID Autosport");
            newSim.ProcessNames.Add("GRIDAutosport_avx");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = newSim.ID.ToString();
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add(newSim.ID.ToString());
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);

            // GRID19
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.GRID19;
            newSim.DisplayName = "GRID (2019)";
            newSim.Win_DisplayName = "GRID (2019)";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("GRID (2019)", new List<string>() { "Grid_dx12.exe", "Grid_dx11.exe" }, "GRID (2019)");
            newSim.ProcessNames.Add("Grid_dx12");
            newSim.ProcessNames.Add("Grid_dx11");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = newSim.ID.ToString();
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add(newSim.ID.ToString());
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            newSim.patchInfoFFB = new PatchInfoFFB();
            newSim.patchInfoFFB.SubDir.Add(@"input\devices\device_defines.xml");
            simDict.Add(newSim.ID, newSim);

            // GridL
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.GridL;
            newSim.DisplayName = "GRID Legends";
            newSim.Win_DisplayName = "GRID Legends";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("GRID Legends", new List<string>() { "GridLegends.exe" }, "GRID Legends");
            newSim.ProcessNames.Add("GRID Legends Executable");
            newSim.ProcessNames.Add("GridLegends");
            newSim.ProcessNames.Add("GRID Legends");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = newSim.ID.ToString();
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add(newSim.ID.ToString());
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            newSim.patchInfoFFB = new PatchInfoFFB();
            newSim.patchInfoFFB.SubDir.Add(@"input\devices\device_defines.xml");
            simDict.Add(newSim.ID, newSim);

            // iRace
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.iRace;
            newSim.gameSettingType = GameSettingItem.GameSettingType.iRace360Setup;
            newSim.DisplayName = "iRacing";
            newSim.Win_DisplayName = "iRacing.com Race Simulation";
            // This overload takes a list of names instead of a single one. There is no udpInfo,
            // plugInInfo or patchInfoFFB, so SetSimInstallationPath returns null for this sim.
            newSim.predefinedInstallInfo = new PredefinedInstallInfo(new List<string>() { "iRacing.com Race Simulation", "iRacing" }, new List<string>() { "iRacingLocalServer64.exe", "iRacingSim64DX12.exe", "iRacingSim64DX11.exe", "iRacingSim64DX10.exe" }, "iRacing");
            newSim.ProcessNames.Add("iRacingLocalServer64");
            newSim.ProcessNames.Add("iRacingSim64DX12");
            newSim.ProcessNames.Add("iRacingSim64DX11");
            newSim.ProcessNames.Add("iRacingSim64DX10");
            simDict.Add(newSim.ID, newSim);

            // KartK
            newSim = new SupportedSim();
            newSim.DisplayName = "KartKraft";
            newSim.Win_DisplayName = "KartKraft";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("KartKraft", new List<string>() { "project_k.exe", @"project_k\Binaries\Win64\project_k-Win64-Shipping.exe" }, "KartKraft");
            newSim.ProcessNames.Add("KartKraft");
            newSim.ProcessNames.Add("project_k-Win64-Shipping");
            newSim.ProcessNames.Add("project_k");
            newSim.udpInfo = new UDPInfo();
            // Uses standard port 20100 instead of 20777 and a literal format string. That is why
            // the ID can be assigned late without affecting receiveDataFormat.
            newSim.udpInfo.Standard_UDP_Port = 20100;
            newSim.udpInfo.receiveDataFormat = "KartKraft";
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add("KartKraft");
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;

            // fill the rest
            newSim.ID = Sim_ID.KartK;
            simDict.Add(newSim.ID, newSim);


            // LMU
            newSim = new SupportedSim();
            newSim.DisplayName = "Le Mans Ultimate";
            newSim.Win_DisplayName = "Le Mans Ultimate";
            // This overload takes a list as its last argument instead of a single string.
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Le Mans Ultimate", new List<string>() { "Le Mans Ultimate.exe", "Le Mans Ultimate Mod Mode.exe" }, new List<string>() { "Le Mans Ultimate", "LM100" });
            newSim.ProcessNames.Add("Le Mans Ultimate");
            newSim.ProcessNames.Add("Le Mans Ultimate Mod Mode");
            // fill the rest
            newSim.ID = Sim_ID.LMU;
            newSim.infoPath = CommonDataPath + newSim.ID.ToString() + ".pdf";

            simDict.Add(newSim.ID, newSim);


            // pCARS
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.pCARS;
            newSim.DisplayName = "Project CARS";
            newSim.Win_DisplayName = "Project CARS";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Project CARS", new List<string>() { "pCARS64.exe", "pCARS.exe" }, "pCars");
            newSim.ProcessNames.Add("pCARS");
            newSim.ProcessNames.Add("pCARS32");
            newSim.ProcessNames.Add("pCARS64");
            newSim.infoPath = CommonDataPath + newSim.ID.ToString() + ".pdf";
            newSim.gameSettingType = GameSettingItem.GameSettingType.ManualSetup;
            simDict.Add(newSim.ID, newSim);

            // pCARS_2
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.pCARS_2;
            newSim.DisplayName = "Project CARS 2";
            newSim.Win_DisplayName = "Project CARS 2";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Project CARS 2", new List<string>() { "pCARS2.exe", "pCARS2AVX.exe" }, "Project CARS 2");
            newSim.ProcessNames.Add("pCARS2AVX");
            newSim.ProcessNames.Add("pCARS2");
            newSim.infoPath = CommonDataPath + newSim.ID.ToString() + ".pdf";
            newSim.gameSettingType = GameSettingItem.GameSettingType.ManualSetup;
            simDict.Add(newSim.ID, newSim);

            // pCARS3
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.pCARS_3;
            newSim.DisplayName = "Project CARS 3";
            newSim.Win_DisplayName = "Project CARS 3";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Project CARS 3", new List<string>() { "pCARS3.exe" }, "Project CARS 3");
            newSim.ProcessNames.Add("pCARS3");
            newSim.ProcessNames.Add("Project CARS 3");
            newSim.infoPath = CommonDataPath + newSim.ID.ToString() + ".pdf";
            newSim.gameSettingType = GameSettingItem.GameSettingType.ManualSetup;
            simDict.Add(newSim.ID, newSim);

            // No udpInfo, plugInInfo, patchInfoFFB or gameSettingType is set, so this sim has none
            // of the UDP or plugin setup paths.
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.R3E;
            newSim.DisplayName = "RaceRoom Racing Experience";
            newSim.Win_DisplayName = "RaceRoom Racing Experience ";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo(@"RaceRoom Racing Experience ", new List<string>() { "RRRE.exe", @"Game\x64\RRRE64.exe" }, "raceroom racing experience");
            newSim.ProcessNames.Add("rrre");
            newSim.ProcessNames.Add("rrre32");
            newSim.ProcessNames.Add("rrre64");
            simDict.Add(newSim.ID, newSim);

            // RBR
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.RBR;
            newSim.DisplayName = "Richard Burns Rally";
            newSim.Win_DisplayName = "Richard Burns Rally";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Richard Burns Rally", new List<string>() { "RichardBurnsRally.exe", "RichardBurnsRally_SSE.exe", "RichardBurnsRally_NoSSE.exe" }, "Richard Burns Rally");
            newSim.ProcessNames.Add("RichardBurnsRally_SSE");
            newSim.ProcessNames.Add("RichardBurnsRally_NoSSE");
            newSim.isEnabled = is_enabled.Info;
            newSim.infoPath = CommonDataPath + newSim.ID.ToString() + ".pdf";
            newSim.gameSettingType = GameSettingItem.GameSettingType.ManualSetup;
            simDict.Add(newSim.ID, newSim);

            //  rFactor
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.rFactor;
            newSim.DisplayName = "rFactor";
            newSim.Win_DisplayName = "rFactor (remove only)";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo(@"rFactor (remove only)", new List<string>() { "rFactor.exe" }, "rFactor");
            newSim.ProcessNames.Add("rfactor");
            newSim.plugInInfo = new PlugInInfo();
            newSim.plugInInfo.dllNames_SubDir["RaceHub_rFactor_SMF_x86.dll"] = @"Plugins\";
            newSim.gameSettingType = GameSettingItem.GameSettingType.PluginSetup;
            simDict.Add(newSim.ID, newSim);

            //  rFactor  demo
            newSim = new SupportedSim();
            // No process names are added, so this sim never appears in simProcessNames and cannot
            // be matched from a running process name through that lookup.
            newSim.ID = Sim_ID.rFactor_Demo;
            newSim.DisplayName = "rFactor Demo";
            newSim.Win_DisplayName = "rFactor Demo";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("rFactor Demo", new List<string>() { "rFactor.exe" }, "rFactor");
            newSim.plugInInfo = new PlugInInfo();
            newSim.plugInInfo.dllNames_SubDir["RaceHub_rFactor_SMF_x86.dll"] = @"Plugins\";
            newSim.gameSettingType = GameSettingItem.GameSettingType.PluginSetup;
            simDict.Add(newSim.ID, newSim);

            //  rFactor (Steam)
            newSim = new SupportedSim();
            // Like Sim_ID.rFactor_Demo, this entry has no process names, and it shares the same
            // plugin DLL and sub-folder.
            newSim.ID = Sim_ID.rFactor_Steam;
            newSim.DisplayName = "rFactor (Steam)";
            newSim.Win_DisplayName = "rFactor";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("rFactor", new List<string>() { "rFactor.exe" }, "rFactor");
            newSim.plugInInfo = new PlugInInfo();
            newSim.plugInInfo.dllNames_SubDir["RaceHub_rFactor_SMF_x86.dll"] = @"Plugins\";
            newSim.gameSettingType = GameSettingItem.GameSettingType.PluginSetup;
            simDict.Add(newSim.ID, newSim);

            // rF2
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.rF2;
            newSim.DisplayName = "rFactor 2";
            newSim.Win_DisplayName = "rFactor 2";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("rFactor 2", new List<string>() { @"Bin64\rFactor2.exe", @"Bin64\rFactor2 Mod Mode.exe", "rFactor2.exe" }, "rFactor 2");
            newSim.ProcessNames.Add("rfactor2");
            newSim.ProcessNames.Add("rFactor2 Mod Mode");
            newSim.plugInInfo = new PlugInInfo();
            // Only a 64-bit DLL is listed, in a plugins folder under Bin64.
            newSim.plugInInfo.dllNames_SubDir["RaceHub_rF2_SMM_x64.dll"] = @"Bin64\Plugins\";
            newSim.infoPath = CommonDataPath + newSim.ID.ToString() + ".pdf";
            newSim.gameSettingType = GameSettingItem.GameSettingType.PluginSetup;
            simDict.Add(newSim.ID, newSim);

            // WRC
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.WRC;
            newSim.DisplayName = "EA SPORTS™ WRC";
            newSim.Win_DisplayName = "EA SPORTS™ WRC";

            newSim.predefinedInstallInfo = new PredefinedInstallInfo("EA SPORTS™ WRC", new List<string>() { @"WRC\Binaries\Win64\WRC.exe", @"WRC\Binaries\Win64\WRC_Trial.exe" }, "EA SPORTS WRC");
            newSim.ProcessNames.Add("WRC");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = "wrc";
            newSim.udpInfo.forwardDataFormat = new List<string>();
            // The forward list reuses receiveDataFormat, so changing that literal changes both
            // values together.
            newSim.udpInfo.forwardDataFormat.Add(newSim.udpInfo.receiveDataFormat);
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            newSim.patchInfoFFB = new PatchInfoFFB();
            newSim.patchInfoFFB.SubDir.Add(@"WRC\Content\input\Windows\devices\device_defines.xml");
            simDict.Add(newSim.ID, newSim);

            // WRC G
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.WRC_G;
            newSim.DisplayName = "WRC Generations";
            newSim.Win_DisplayName = "WRC Generations - The FIA WRC Official Game";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("WRC Generations - The FIA WRC Official Game", new List<string>() { @"WRC Generations - The FIA WRC Official Game\WRCG.exe" }, "WRC Generations - The FIA WRC Official Game");
            newSim.ProcessNames.Add("WRCG");
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = newSim.ID.ToString();
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add(newSim.udpInfo.receiveDataFormat);
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.infoPath = CommonDataPath + newSim.ID.ToString() + ".pdf";
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);

            // WF_2
            newSim = new SupportedSim();
            newSim.ID = Sim_ID.WF_2;
            newSim.DisplayName = "Wreckfest 2";
            newSim.Win_DisplayName = "Wreckfest 2";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Wreckfest 2", new List<string>() { "Wreckfest2.exe" }, "Wreckfest 2");
            newSim.ProcessNames.Add("Wreckfest2");
            newSim.ProcessNames.Add("Wreckfest2.exe");
            newSim.infoPath = CommonDataPath + newSim.ID.ToString() + ".pdf";
            newSim.udpInfo = new UDPInfo();
            newSim.udpInfo.Standard_UDP_Port = 20777;
            newSim.udpInfo.receiveDataFormat = newSim.ID.ToString();
            newSim.udpInfo.forwardDataFormat = new List<string>();
            newSim.udpInfo.forwardDataFormat.Add(newSim.udpInfo.receiveDataFormat);

            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.PortSetup;
            simDict.Add(newSim.ID, newSim);


            newSim = new SupportedSim();
            newSim.ID = Sim_ID.PMR;
            newSim.DisplayName = "Project Motor Racing";
            newSim.Win_DisplayName = "Project Motor Racing";
            newSim.predefinedInstallInfo = new PredefinedInstallInfo("Project Motor Racing", new List<string>() { "ProjectMotorRacing.exe" }, "PMR Project Motor Racing");
            newSim.ProcessNames.Add("ProjectMotorRacing 64bit");
            newSim.ProcessNames.Add("ProjectMotorRacing 64bit (D3D12)");
            newSim.ProcessNames.Add("ProjectMotorRacingGame");
            newSim.ProcessNames.Add("ProjectMotorRacing");
            newSim.ProcessNames.Add("ProjectMotorRacing.exe");
            newSim.infoPath = CommonDataPath + newSim.ID.ToString() + ".pdf";
            newSim.udpInfo = new UDPInfo();
            // Standard port 7576 differs from the 20777 shared by most UDP entries. No
            // forwardDataFormat list is created for this sim.
            newSim.udpInfo.Standard_UDP_Port = 7576;
            newSim.udpInfo.receiveDataFormat = newSim.ID.ToString();
            newSim.udpInfo.UDP_Port = newSim.udpInfo.Standard_UDP_Port;
            newSim.gameSettingType = GameSettingItem.GameSettingType.ManualSetup;
            simDict.Add(newSim.ID, newSim);

            // random number identifyer initialization
            System.Random random = new System.Random();
            // Random.Next(int.MinValue, int.MaxValue) returns a value from int.MinValue up to
            // int.MaxValue - 1. The loop redraws until the value is non-zero, because
            // CompareIdentifyer treats 0 as no identifier. A fresh value is drawn on each run of
            // InitializeSimList.
            while (identifyerGD == 0)
            {
                identifyerGD = random.Next(int.MinValue, int.MaxValue);
            }

            //  sim info found on system
            Dictionary<Sim_ID, PredefinedInstallInfo> allSims = new Dictionary<Sim_ID, PredefinedInstallInfo>();
            // Only sims with predefinedInstallInfo are offered to detection. Every entry above
            // sets one; an entry without it would simply stay undetected.
            foreach (KeyValuePair<Sim_ID, SupportedSim> pair in simDict)
            {
                if (pair.Value.predefinedInstallInfo != null)
                    allSims.Add(pair.Key, pair.Value.predefinedInstallInfo);
            }
            // FindGamesNew returns install info only for the sims it reports. The loop stores each
            // result on its SupportedSim, and sims absent from the result keep their default
            // installationInfo.
            Dictionary<Sim_ID, InstallationInfo> simInstallationInfos = Tools.InstallationCheck.FindGamesNew(allSims);
            foreach (KeyValuePair<Sim_ID, InstallationInfo> pair in simInstallationInfos)
            {
                simDict[pair.Key].installationInfo = pair.Value;
            }

            // UDP ports configured
            Dictionary<Sim_ID, int> allUDPPorts = Tools.UDPConfig.GetUDPReceiveConfig(identifyerGD);
            // Overrides the default UDP_Port with any stored port. Entries for IDs missing from
            // simDict, or for sims without udpInfo, are ignored. For example, a stored 20778 for
            // Sim_ID.DR2 makes its UDP_Port 20778 while Standard_UDP_Port stays 20777.
            foreach (KeyValuePair<Sim_ID, int> pair in allUDPPorts)
            {
                if (simDict.ContainsKey(pair.Key))
                {
                    if (simDict[pair.Key].udpInfo != null)
                        simDict[pair.Key].udpInfo.UDP_Port = pair.Value;
                }
            }

            // create lower case dictionary
            simProcessNames = new Dictionary<string, Sim_ID>();
            // Second pass over every sim. Install info and UDP ports are already merged, so the
            // checks below see them.
            foreach (KeyValuePair<Sim_ID, SupportedSim> pair in simDict)
            {
                // Lowercases the stored names in place, so GetProcessNames also returns lowercase.
                // For example, "ABC_Dx12" becomes "abc_dx12".
                for (int i = 0; i<pair.Value.ProcessNames.Count; i++) { pair.Value.ProcessNames[i] = pair.Value.ProcessNames[i].ToLower(); }
                foreach (string name in pair.Value.ProcessNames)
                {
                    // A duplicate name is skipped without error, so the first sim enumerated that
                    // lists a name owns it in the lookup.
                    if (!simProcessNames.ContainsKey(name))
                        simProcessNames.Add(name, pair.Key);
                }

                // show always
                pair.Value.showAlways = Tools.InstallationCheck.GetAlwaysShow(identifyerGD, pair.Key);
                // When show-always is stored for the sim, it counts as installed. An empty
                // InstallationInfo is created if detection found nothing, and isInstalled is
                // forced to true. Install_Path stays as detected, or unset.
                if (pair.Value.showAlways)
                {
                    if (pair.Value.installationInfo == null)
                        pair.Value.installationInfo = new InstallationInfo();

                    pair.Value.installationInfo.isInstalled = true;
                }

                // enabled state
                // auto
                Tools.DataOutputConfig.EnabledStatusObject enabledStatus = Tools.DataOutputConfig.CheckEnabledState(simDict[pair.Key]);

                // try if it can be enabled
                if ((enabledStatus.enabled == is_enabled.Disabled) && enabledStatus.safeToEnable)
                {
                    // A sim reported as Disabled but marked safeToEnable is switched on
                    // automatically at start-up, and the cache takes the result of that attempt.
                    // In every other case the checked state and reason are stored as observed.
                    // Either way isEnabled is overwritten, and the last argument here is true,
                    // whereas the public SetEnabledState passes false.
                    Tools.DataOutputConfig.EnabledStatusObject setEnabledState = Tools.DataOutputConfig.SetEnabledState(identifyerGD, simDict[pair.Key], true, true);
                    pair.Value.isEnabled = setEnabledState.enabled;
                    pair.Value.enabledStateReason = setEnabledState.enabledStateReason;
                }
                else
                {
                    // Includes the case where the sim is Disabled and enabling is not marked safe;
                    // it then stays Disabled with the reported reason.
                    pair.Value.isEnabled = enabledStatus.enabled;
                    pair.Value.enabledStateReason = enabledStatus.enabledStateReason;
                }
            }

            // Init available
            dataDict = Helpers.AvailableData.GetDictionary();
            // These tables come from Helpers.AvailableData, separately from simDict. A Sim_ID
            // present in one can be absent from another, so each getter checks its own table's
            // keys.
            LED_dict = Helpers.AvailableData.GetLEDDictionary();
            Flag_Dict = Helpers.AvailableData.GetFlagDictionary();

            // Set last, so the guarded accessors return real data only after every step above has
            // completed.
            isInitialized = true;
        }

        /// <summary>
        /// Equivalent to returning isInitialized directly.
        /// </summary>
        public static bool IsInitialized()
        {
            return (isInitialized ? true : false);
        }

        /// <summary>
        /// Stores and announces the state only on an actual change. Setting the current value again
        /// does nothing, so subscribers and the log see each transition once.
        /// </summary>
        public static void SetConnectionState(Race_Hub_Scripts.Services.SimData.ConnectionState state)
        {
            if (_connectionInfo != state)
            {
                _connectionInfo = state;
                OnConnectionStateChangedEvent(_connectionInfo);
            }
        }

        /// <summary>
        /// Playback is refused without any message when a live sim is running, the ID is unknown,
        /// or the sim has no udpInfo; only UDP sims can be replayed. playBackSim takes
        /// PlaybackUDP.Start's return value, not sim_ID directly.
        /// </summary>
        public static void StartUDPPlayBack(Sim_ID sim_ID, string recordFilePath)
        {
            if (_simRunning != Sim_ID.None)
                return;

            if (!simDict.ContainsKey(sim_ID))
                return;

            if (simDict[sim_ID].udpInfo == null)
                return;

            playBackSim = Assets.Race_Hub_Scripts.Services.SimData.Tools.PlaybackUDP.Start(sim_ID, recordFilePath);
        }

        /// <summary>
        /// Clears playBackSim before it stops the player, and logs the sim before and after. No
        /// check is made that playback was active, so calling this while idle still calls
        /// PlaybackUDP.Stop.
        /// </summary>
        public static void StopUDPPlayBack()
        {
            ErrorInformer.AddMessage("PlaybackUDP.Stop: " + playBackSim.ToString());
            playBackSim = Sim_ID.None;
            Assets.Race_Hub_Scripts.Services.SimData.Tools.PlaybackUDP.Stop();
            ErrorInformer.AddMessage("playBackSim: " + playBackSim.ToString());
        }

        /**
         * Data available for the telemetry and (optionally) as description for forwarding
         */
        public static Dictionary<KeyShort, TemporaryObjects.availableNew> GetDataDictionary(Sim_ID ID)
        {
            // Returns the shared inner dictionary itself, so a change a caller makes to it affects
            // every other caller. Null means either not initialized or no data table for the ID.
            if (!isInitialized)
                return null;

            if (!dataDict.ContainsKey(ID))
                return null;

            return dataDict[ID];
        }

        public static Dictionary<LED_EventNew, TemporaryObjects.availableNew> GetLEDDictionary(Sim_ID ID)
        {
            // Same lookup as GetDataDictionary, against the LED event table. It returns the shared
            // inner dictionary, or null.
            if (!isInitialized)
                return null;

            if (!LED_dict.ContainsKey(ID))
                return null;

            return LED_dict[ID];
        }

        public static Dictionary<FIA_Flags, TemporaryObjects.availableNew> GetFlagDictionary(Sim_ID ID)
        {
            // Same lookup as GetDataDictionary, against the flag table. It returns the shared
            // inner dictionary, or null.
            if (!isInitialized)
                return null;

            if (!Flag_Dict.ContainsKey(ID))
                return null;

            return Flag_Dict[ID];
        }

        public static List<string> GetProcessNames(Sim_ID id)
        {
            // Copies the names into a new list, so callers can change the result without affecting
            // simDict. After start-up the names are lowercase. An empty list covers both the
            // not-initialized case and an unknown ID.
            var names = new List<string>();
            if (!isInitialized)
                return names;

            if (!simDict.ContainsKey(id))
                return names;

            foreach (var name in simDict[id].ProcessNames)
            {
                names.Add(name);
            }

            return names;
        }

        public static bool GetShowAlways(Sim_ID id)
        {
            if (!isInitialized)
                return false;

            // Returns false for unknown IDs as well as before initialization, so false does not
            // prove that the sim is registered.
            return simDict.ContainsKey(id) ? simDict[id].showAlways : false;
        }

        /**
         *  Sets the install detection mode and returns result
         */
        public static PortResult SetShowAlways(Sim_ID id, bool state)
        {
            if (!isInitialized)
                return PortResult.UnknownError;

            if(simDict.ContainsKey(id))
            {
                // An unchanged request returns AlreadySet without touching the store. Otherwise
                // the store is written first, and the cached flag follows only on AlreadySet or
                // Success, so any other result leaves both unchanged. Only showAlways changes:
                // installationInfo.isInstalled, which start-up forced to true for show-always
                // sims, is left as it is.
                if (state == simDict[id].showAlways)
                    return PortResult.AlreadySet;

                PortResult result = Tools.InstallationCheck.SetAlwaysShow(identifyerGD, id, state);

                if(result == PortResult.AlreadySet || result == PortResult.Success)
                    simDict[id].showAlways = state;

                return result;
            }

            return PortResult.UnknownError;
        }

        /**
         * Sim is installed or set manually/show always
         */
        public static bool IsInstalled(Sim_ID id)
        {
            if (!isInitialized)
                return false;

            // True when detection found the sim, a manual path was set, or show-always forced
            // isInstalled at start-up. A sim with no installationInfo counts as not installed.
            return (simDict.ContainsKey(id) && simDict[id].installationInfo != null && simDict[id].installationInfo.isInstalled ? true : false);
        }

        public static string GetSimInstallationPath(Sim_ID id)
        {
            if (!isInitialized)
                return null;

            // Returns null for an unknown or undetected sim. A show-always sim can hold an
            // InstallationInfo whose Install_Path is null, so null also occurs for sims that count
            // as installed.
            if (simDict.ContainsKey(id) && simDict[id].installationInfo != null)
            {
                return (simDict[id].installationInfo.Install_Path);
            }

            return null;
        }

        public static string SetSimInstallationPath(Sim_ID id, string installationPath)
        {

            // Returns the install path in effect after the call, or null. Sims with neither
            // plugInInfo nor patchInfoFFB are rejected at once; Sim_ID.AC, for example, returns
            // null. Otherwise detection is rerun for this sim, the given path is normalized, a
            // detected path equal to it is returned unchanged, and any other path is persisted
            // through InstallationCheck and then cached.
            if (simDict.ContainsKey(id))
            {
                // does it need a plugIn?, No data files for plugIn, or no install path
                if ((simDict[id].plugInInfo == null) && simDict[id].patchInfoFFB == null)
                    return null;

                Dictionary<Sim_ID, PredefinedInstallInfo> potentialSims = new Dictionary<Sim_ID, PredefinedInstallInfo>();
                if (simDict[id].predefinedInstallInfo != null)
                    potentialSims.Add(id, simDict[id].predefinedInstallInfo);

                // When FindGamesNew reports this sim, its installationInfo is replaced with the
                // fresh result. A previously cached manual path or show-always marking is
                // overwritten before the comparison below.
                var installResult = Tools.InstallationCheck.FindGamesNew(potentialSims);

                // update info as if the sim is set
                foreach (KeyValuePair<Sim_ID, InstallationInfo> pair in installResult)
                {
                    simDict[pair.Key].installationInfo = pair.Value;
                    ErrorInformer.AddMessage(pair.Key.ToString() + ", InstallationInfo: " + simDict[pair.Key].installationInfo.isInstalled.ToString() + ", Path: " + simDict[pair.Key].installationInfo.Install_Path);
                }

                // Passed through Misc.AddDirSlash before the comparison, so both the comparison
                // and the stored value use the form that helper produces.
                installationPath = Misc.AddDirSlash(installationPath);
                
                // If the requested path equals the freshly detected one, nothing is persisted and
                // that path is returned.
                if(simDict[id].installationInfo != null && simDict[id].installationInfo.Install_Path == installationPath)
                {
                    ErrorInformer.AddMessage(id.ToString() + ", installationInfo.Install_Path Already set " + simDict[id].installationInfo.Install_Path);

                    return simDict[id].installationInfo.Install_Path;
                }

                // The sim's exeSubPaths are passed along. A null result means the path was not
                // accepted; the cached path, or null, is then returned and the cache is left
                // unchanged.
                var newPath = Tools.InstallationCheck.SetSimInstallationPath(identifyerGD, id, installationPath, simDict[id].predefinedInstallInfo.exeSubPaths);

                if (newPath == null)
                {
                    return simDict[id].installationInfo != null ? simDict[id].installationInfo.Install_Path : null;
                }

                if (simDict[id].installationInfo == null)
                    simDict[id].installationInfo = new InstallationInfo();

                // For Sim_ID.BeamNG, output is switched off through SetEnabledState while
                // installationInfo still holds the old path, before the new one is written. The
                // returned status is not used, so its isEnabled is refreshed only by the
                // CheckEnabledState call below.
                if(id == Sim_ID.BeamNG)
                {
                    ErrorInformer.AddErrorMessage("On RemoveSimInstallationPath: " + simDict[id].installationInfo.Install_Path + " Call DataOutputConfig.SetEnabledState, to disable/Uninstall Mod");
                    Tools.DataOutputConfig.SetEnabledState(identifyerGD, simDict[id], false, false);
                }

                // The cache is updated only after the store accepted the path. isInstalled becomes
                // true even if detection had not found the sim. For plugin sims only isEnabled is
                // refreshed; enabledStateReason keeps its previous value.
                simDict[id].installationInfo.Install_Path = newPath;
                simDict[id].installationInfo.isInstalled = true;
                if (simDict[id].plugInInfo != null)
                    simDict[id].isEnabled = Tools.DataOutputConfig.CheckEnabledState(simDict[id]).enabled;

                return simDict[id].installationInfo.Install_Path;
            }

            return null;
        }

        public static void RemoveSimInstallationPath(Sim_ID id)
        {
            // Unknown IDs are ignored. The stored path is removed first, then cached install info
            // is cleared, and for plugin sims isEnabled is rechecked. A show-always sim also loses
            // isInstalled here, because isInstalled is set to false without checking showAlways.
            if (simDict.ContainsKey(id))
            {
                Tools.InstallationCheck.RemoveSimInstallationPath(identifyerGD, id);

                if (simDict[id].installationInfo != null)
                {
                    // Runs while Install_Path still holds the old value, so the disable call still
                    // sees where the sim was installed; the two lines below clear it afterwards.
                    if (id == Sim_ID.BeamNG)
                    {
                        ErrorInformer.AddErrorMessage("On RemoveSimInstallationPath: " + simDict[id].installationInfo.Install_Path + " Call DataOutputConfig.SetEnabledState, to disable/Uninstall Mod");
                        Tools.DataOutputConfig.SetEnabledState(identifyerGD, simDict[id], false, false);
                    }
                    simDict[id].installationInfo.Install_Path = null;
                    simDict[id].installationInfo.isInstalled = false;
                }

                if (simDict[id].plugInInfo != null)
                    simDict[id].isEnabled = Tools.DataOutputConfig.CheckEnabledState(simDict[id]).enabled;
            }
        }

        public static string GetInfoPath(Sim_ID id)
        {
            if (!isInitialized)
                return null;

            // Returns null for sims that set no infoPath as well as for unknown IDs. The path is
            // only a string; whether the file exists is not checked here.
            if (simDict.ContainsKey(id))
                return simDict[id].infoPath;

            return null;
        }

        public static GameSettingItem.GameSettingType GetGameSettingType(Sim_ID id)
        {
            if (!isInitialized)
                return GameSettingItem.GameSettingType.NoSetup;

            // NoSetup covers both the not-initialized case and an unknown ID. A registered sim
            // with no explicit setting returns the SupportedSim default.
            if (simDict.ContainsKey(id))
                return simDict[id].gameSettingType;

            return GameSettingItem.GameSettingType.NoSetup;
        }

        /**
         *  Get enabled status
         */
        public static EnabledInfoObject GetEnabledState(Sim_ID id)
        {
            // Each call re-reads the current state through CheckEnabledState and writes it into
            // the cache before it builds the result, so the answer does not rest on the start-up
            // value. AccessDenied as the reason marks the not-initialized case, and Unknown marks
            // an unknown ID. lastChangeStateResult is copied from the cache and not changed here.
            EnabledInfoObject enabledInfo = new EnabledInfoObject();
            if (!isInitialized)
            {
                enabledInfo.isEnabled = is_enabled.Unknown;
                enabledInfo.enabledStateReason = StateReason.AccessDenied;
                enabledInfo.lastChangeStateResult = ChangeStateResult.none;
                return enabledInfo;
            }

            if (simDict.ContainsKey(id))
            {
                Tools.DataOutputConfig.EnabledStatusObject observedEnabledState = Tools.DataOutputConfig.CheckEnabledState(simDict[id]);
                simDict[id].isEnabled = observedEnabledState.enabled;
                simDict[id].enabledStateReason = observedEnabledState.enabledStateReason;

                enabledInfo.isEnabled = simDict[id].isEnabled;
                enabledInfo.enabledStateReason = simDict[id].enabledStateReason;
                enabledInfo.lastChangeStateResult = simDict[id].lastChangeStateResult;

                return enabledInfo;
            }

            enabledInfo.isEnabled = is_enabled.Unknown;
            enabledInfo.enabledStateReason = StateReason.Unknown;
            enabledInfo.lastChangeStateResult = ChangeStateResult.none;
            return enabledInfo;
        }

        public static EnabledInfoObject SetEnabledState(Sim_ID id, bool enable)
        {
            // Applies the change through Tools.DataOutputConfig and caches the returned state and
            // reason. The last argument is false, whereas start-up auto-enabling passes true.
            // Not-initialized and unknown-ID results use the same AccessDenied and Unknown reasons
            // as GetEnabledState.
            EnabledInfoObject enabledInfo = new EnabledInfoObject();
            if (!isInitialized)
            {
                enabledInfo.isEnabled = is_enabled.Unknown;
                enabledInfo.enabledStateReason = StateReason.AccessDenied;
                enabledInfo.lastChangeStateResult = ChangeStateResult.none;
                return enabledInfo;
            }

            if (simDict.ContainsKey(id))
            {
                Tools.DataOutputConfig.EnabledStatusObject observedEnabledState = Tools.DataOutputConfig.SetEnabledState(identifyerGD, simDict[id], enable, false);
                simDict[id].isEnabled = observedEnabledState.enabled;
                simDict[id].enabledStateReason = observedEnabledState.enabledStateReason;

                enabledInfo.isEnabled = simDict[id].isEnabled;
                enabledInfo.enabledStateReason = simDict[id].enabledStateReason;
                enabledInfo.lastChangeStateResult = simDict[id].lastChangeStateResult;

                return enabledInfo;
            }

            enabledInfo.isEnabled = is_enabled.Unknown;
            enabledInfo.enabledStateReason = StateReason.Unknown;
            enabledInfo.lastChangeStateResult = ChangeStateResult.none;
            return enabledInfo;
        }

        public static UDPInfo GetUDPinfo(Sim_ID id)
        {
            if (!isInitialized)
                return null;

            // Passes the cached udpInfo through Misc.CopyUDPInfo instead of returning it directly.
            // The port it carries reflects stored overrides and SetUDPReceivePort.
            if (simDict.ContainsKey(id))
                return Misc.CopyUDPInfo(simDict[id].udpInfo);

            return null;
        }

        public static PortResult SetUDPReceivePort(Sim_ID simID, int portNew)
        {
            // No range check is made here; PortInputValidate is the helper that checks text
            // against Network.simPortRange. The port is persisted first, and the cached UDP_Port
            // changes only on Success, so any other PortResult leaves the cache matching the
            // store. For example, Success for 20778 on Sim_ID.DR2 makes GetUDPinfo report 20778.
            if (!isInitialized)
                return PortResult.UnknownError;

            if (!simDict.ContainsKey(simID))
                return PortResult.UnknownError;

            PortResult result = Tools.UDPConfig.SetUDPReceivePort(identifyerGD, simID, portNew);

            if (result != PortResult.Success)
            {
                return result;
            }

            simDict[simID].udpInfo.UDP_Port = portNew;

            return result;
        }

        public static List<UDPForwarding> GetUDPForwardingList(Sim_ID simID)
        {
            // Returns an empty list before initialization. Otherwise the list comes straight from
            // UDP.Forward; forwarding entries are not cached in simDict.
            if (!isInitialized)
                return new List<UDPForwarding>();

            return Race_Hub_Scripts.Services.SimData.UDP.Forward.GetUDPForwardingList(simID);
        }

        public static UDPForwarding AddUDPForwarding(Sim_ID simID, UDPForwarding forwarding)
        {
            // Before initialization, the caller's own object is returned with result set to
            // UnknownError, so that instance is modified. Otherwise UDP.Forward.AddForwarding does
            // the work with identifyerGD, and the address, port and result are logged before
            // Forward's returned object is handed back.
            if (!isInitialized)
            {
                forwarding.result = PortResult.UnknownError;
                return forwarding;
            }

            UDPForwarding forwardingResult = Race_Hub_Scripts.Services.SimData.UDP.Forward.AddForwarding(identifyerGD, simID, forwarding);
            ErrorInformer.AddMessageWithTrace("AddUDPForwarding: " + forwarding.IP_Str + ":" + forwarding.port + " = " + forwardingResult.result, "GlobalData line 2819");
            return forwardingResult;
        }

        public static UDPForwarding RemoveUDPForwarding(Sim_ID simID, UDPForwarding forwarding)
        {
            // Mirrors AddUDPForwarding: the same not-initialized handling on the passed object,
            // then UDP.Forward.RemoveForwarding with identifyerGD, followed by a log entry with
            // address, port and result.
            if (!isInitialized)
            {
                forwarding.result = PortResult.UnknownError;
                return forwarding;
            }

            UDPForwarding forwardingResult = Race_Hub_Scripts.Services.SimData.UDP.Forward.RemoveForwarding(identifyerGD, simID, forwarding);
            ErrorInformer.AddMessageWithTrace("RemoveUDPForwarding: " + forwarding.IP_Str + ":" + forwarding.port + " = " + forwardingResult.result, "GlobalData line 2813");

            return forwardingResult;
        }

        public static PlugInInfo GetPLugIninfo(Sim_ID id)
        {
            if (!isInitialized)
                return null;

            // Passes the cached plugInInfo through Misc.CopyPlugInInfo instead of returning it
            // directly; sims registered without plugin data have a null plugInInfo.
            if (simDict.ContainsKey(id))
                return Misc.CopyPlugInInfo(simDict[id].plugInInfo);

            return null;
        }

        public static is_enabled GetAutoDeleteState(Sim_ID id)
        {
            if (!isInitialized)
                return is_enabled.Unknown;

            // Only Sim_IDs declared strictly after Sim_ID.AMS and before Sim_ID.Max get a real
            // answer, so this relies on the declaration order of Sim_ID. Adding or moving enum
            // members changes which sims qualify, and Sim_ID.AMS itself returns Unknown.
            if ((id <= Sim_ID.AMS) || (id >= Sim_ID.Max))
                return is_enabled.Unknown;

            if (simDict.ContainsKey(id))
                return Tools.DataOutputConfig.GetAutoDeleteState(id);

            return is_enabled.Unknown;
        }

        public static is_enabled SetAutoDeleteState(Sim_ID id, bool enable)
        {
            if (!isInitialized)
                return is_enabled.Unknown;

            // Same ID range and guards as GetAutoDeleteState. The change is made through
            // DataOutputConfig with identifyerGD, and its result is returned directly; nothing is
            // cached in simDict.
            if ((id <= Sim_ID.AMS) || (id >= Sim_ID.Max))
                return is_enabled.Unknown;

            if (simDict.ContainsKey(id))
                return Tools.DataOutputConfig.SetAutoDeleteState(identifyerGD, id, enable);

            return is_enabled.Unknown;
        }

        public static PatchInfoFFB GetPatchInfoFFB(Sim_ID id)
        {
            if (!isInitialized)
                return null;

            // Returns the cached PatchInfoFFB itself, so a caller that edits its SubDir list
            // changes the shared entry. It returns null for sims without FFB patch data.
            if (simDict.ContainsKey(id))
                return simDict[id].patchInfoFFB;

            return null;
        }

        public static Dictionary<Sim_ID, string> GetSimDisplayNamesDictionary()
        {
            // Builds a new dictionary on each call, using DisplayName rather than Win_DisplayName.
            // It is empty before initialization.
            Dictionary<Sim_ID, string> simDisplayNames = new Dictionary<Sim_ID, string>();
            if (!isInitialized)
                return simDisplayNames;

            foreach (KeyValuePair<Sim_ID, SupportedSim> pair in simDict)
            {
                simDisplayNames.Add(pair.Key, pair.Value.DisplayName);
            }

            return simDisplayNames;
        }

        // check if sim is in the dictionary
        public static bool IsSimSupported(Sim_ID id)
        {
            // A Sim_ID counts as supported only if InitializeSimList registered it. Values with no
            // entry, such as Sim_ID.None and Sim_ID.Max, return false.
            if (!isInitialized)
                return false;

            if (simDict.ContainsKey(id))
                return true;

            return false;
        }

        public static bool CompareIdentifyer(int num, bool isInitializingFunction = false)
        {
            // True only when num equals a non-zero identifyerGD. isInitializingFunction lets the
            // check pass before isInitialized is set, as while InitializeSimList is still running.
            // 0 never matches: identifyerGD is 0 only before it is drawn, and the non-zero test
            // rejects that.
            if ((isInitialized || isInitializingFunction) && identifyerGD != 0 && num == identifyerGD)
                return true;

            return false;
        }



        /**
         * Some Validation methodes
         */
        // for udp
        public static int PortInputValidate(string input)
        {
            int num;

            // Returns the port, or -1 on failure, so -1 can never be a valid result. int.TryParse
            // accepts surrounding spaces and a sign, so " 20777 " gives 20777 if it lies inside
            // Network.simPortRange. "abc", null, or a number beyond the int range fails parsing
            // and gives -1.
            if (!int.TryParse(input, out num))
            {
                return -1;
            }

            // Both ends of the range are inclusive, so a value equal to Min or Max is accepted and
            // returned.
            if (num < Network.simPortRange.Min || num > Network.simPortRange.Max)
            {
                return -1;
            }

            return num;
        }
    }
}
