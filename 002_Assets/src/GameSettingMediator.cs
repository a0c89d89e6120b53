/*
 * Drives the game settings screen, tying each sim item in the UI to the shared GlobalData store
 * for install paths, plugin enable state, UDP receive and forwarding ports, CSV auto-delete and
 * the 360 Hz wheelbase mode. Start registers the port-save action, builds the table of wheelbase
 * device id strings and waits in a coroutine until GlobalData is initialized. After that, it
 * rebuilds every item and starts two per-frame polls: one refreshes status icons and one refreshes
 * the running-sim text. Each button callback writes through GlobalData, shows a result dialog and
 * usually calls RebuildGameSettingItems so the UI is re-read from stored state. For the sims
 * listed in simAndDeviceConfigPathDict, it also checks the game's device_defines XML and can add
 * or rename wheelbase entries in it.
 */
using LibUsbDotNet.DeviceNotify;
using MenuHandling.DialogBoxes;
using MyBox;
using Race_Hub_Scripts;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TMPro;
using UI.GameSettingItem;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;


namespace Mediators
{
    /// <summary>
    /// Singleton mediator; static members such as GetGameNameFromID reach it through
    /// SingletonMonoBehaviour&lt;GameSettingMediator&gt;.Instance, so they need a live instance in
    /// the scene.
    /// </summary>
    public class GameSettingMediator : SingletonMonoBehaviour<GameSettingMediator>
    {
        /// <summary>
        /// Owns the list of games and their item handlers; every read and every action registration
        /// in this class goes through it.
        /// </summary>
        [SerializeField] private GameSettingGameHandler gameHandler;
        [SerializeField] private TextMeshProUGUI gameDetectedText;
        /// <summary>
        /// Each label in this list gets the same detected or not-detected wheel text from
        /// GetCurrentDetectedSim.
        /// </summary>
        [SerializeField] private List<TextMeshProUGUI> gameDetectedWheelInfoText = new List<TextMeshProUGUI>();

        //localization
        [SerializeField] private LocalizedString gameDetectedlocalizedStr;
        /// <summary>
        /// Appended after " | " and followed by the localized connection state in the running-sim
        /// line.
        /// </summary>
        [SerializeField] private LocalizedString gameDetectedStatuslocalizedStr;
        [SerializeField] private LocalizedString gameDetectedWheelInfo;
        [SerializeField] private LocalizedString gameNotDetectedWheelInfo;

        /// <summary>
        /// Titles and texts for the port, plugin, patch and folder-change dialogs; the install and
        /// port-guide entries are passed unresolved to SpawnUserAskDialog, and the others are
        /// resolved with GetLocalizedString before the dialog is spawned.
        /// </summary>
        [SerializeField] private LocalizedString gameErrorTitleInput;
        [SerializeField] private LocalizedString gameErrorTitleOutput;
        [SerializeField] private LocalizedString gameSuccessTitleInputOutput;
        [SerializeField] private LocalizedString gamePluginInstallSuccessTitle;
        [SerializeField] private LocalizedString gamePluginInstallFailTitle;
        [SerializeField] private LocalizedString gamePluginUninstallSuccessTitle;
        [SerializeField] private LocalizedString gamePluginUninstallFailTitle;
        [SerializeField] private LocalizedString gamePortGuideText;
        [SerializeField] private LocalizedString gameGuideOkButtonText;
        [SerializeField] private LocalizedString gameGuideCancelButtonText;
        [SerializeField] private LocalizedString gamePatchSuccessTitle;
        [SerializeField] private LocalizedString gamePatchSuccessText;
        [SerializeField] private LocalizedString gamePatchFailTitle;
        [SerializeField] private LocalizedString gamePatchFailText;
        [SerializeField] private LocalizedString gameFolderChangeSuccessTitle;
        [SerializeField] private LocalizedString gameFolderChangeSuccessText;
        [SerializeField] private LocalizedString gameFolderChangeFailTitle;
        [SerializeField] private LocalizedString gameFolderChangeFailText;

        /// <summary>
        /// Maps the is_enabled result of an install attempt to dialog text; uninstall uses its own
        /// localizer because the same enum value needs different wording there.
        /// </summary>
        [SerializeField] private EnumLocalizer<is_enabled> pluginResultLocalizer;
        [SerializeField] private EnumLocalizer<is_enabled> pluginUninstallResultLocalizer;
        /// <summary>
        /// Turns a PortResult into the message for the input-port or forwarding dialogs.
        /// </summary>
        [SerializeField] private EnumLocalizer<PortResult> portResultLocalizer;
        [SerializeField] private EnumLocalizer<ConnectionState> connectionStateLocalizer;

        /// <summary>
        /// Settings warning icon; UpdateItemHandlerInfoState enables it when a port-setup game
        /// reports StateReason.ConfigNotFound.
        /// </summary>
        [SerializeField] Image RHSettingsWarningIcon;

        /// <summary>
        /// Starts at Sim_ID.Max, so the first poll in GetCurrentDetectedSim writes the UI unless
        /// GlobalData.SimRunning is itself Max.
        /// </summary>
        Sim_ID lastSimRunning = Sim_ID.Max;

        /// <summary>
        /// Re-entrancy guard for UpdateItemHandlerInfoState; the per-frame coroutine skips its call
        /// while this is set.
        /// </summary>
        bool updatingInfoState = false;

        /// <summary>
        /// Holds the 360 Hz compatible and active bits read from the wheelbase each frame; its id
        /// picks which item handler shows them.
        /// </summary>
        ThreeSixtyHzState iRacing360HzState = new ThreeSixtyHzState();

        /// <summary>
        /// Paired with lastSimRunning so the running-sim text is rebuilt only when either value
        /// changes.
        /// </summary>
        ConnectionState lastConnectionState;

        /// <summary>
        /// Set by GetCurrentDetectedSim to whether GlobalData reports a sim other than Sim_ID.None;
        /// readable from other classes without an instance.
        /// </summary>
        public static bool simIsRunning;

        /// <summary>
        /// Maps a generated device id string to the name written into device_defines; filled once
        /// in Start, and used as the full list of devices each checked file must contain.
        /// </summary>
        Dictionary<string, string> codemastersDeviceIdsAndNames = new Dictionary<string, string>();
        //let's manually define the paths since the game files don't match the folder names
        private Dictionary<Sim_ID, CodemastersDeviceConfig> simAndDeviceConfigPathDict =
            new Dictionary<Sim_ID, CodemastersDeviceConfig>
        {
            { Sim_ID.DR2, new CodemastersDeviceConfig(@"input\devices\device_defines.xml", "simucube2_pro")},
            { Sim_ID.GRID19, new CodemastersDeviceConfig(@"input\devices\device_defines.xml", "simucube2_pro")},
            { Sim_ID.GridL, new CodemastersDeviceConfig(@"input\devices\device_defines.xml", "simucube2_pro")},
            { Sim_ID.Dirt4, new CodemastersDeviceConfig(@"input\devices\device_defines.xml", "tm_tx")},
            { Sim_ID.WRC, new CodemastersDeviceConfig(@"WRC\Content\input\Windows\devices\device_defines.xml", "simucube2_pro")},
        };

        /// <summary>
        /// The device id table is built before the init coroutine starts because
        /// SetupGameItemMissingDeviceDefineButtons, run from RebuildGameSettingItems, compares each
        /// file against it; a missing GlobalData only logs here, and the coroutine does the
        /// waiting.
        /// </summary>
        private void Start()
        {
            if (!GlobalData.IsInitialized())
            {
                ErrorInformer.AddMessage("Global Data not initialized!!");
            }
            // Registered once here rather than in RebuildGameSettingItems, unlike the other button
            // actions.
            gameHandler.AddGameSavePortButtonActions(SaveGamePorts);
            GenerateCodemastersDeviceIdStrings();
            StartCoroutine(InitAfterGlobalDataIsReady());
            // These are set after StartCoroutine, which can already have run
            // RebuildGameSettingItems synchronously; that is harmless because only Update reads
            // this state.
            iRacing360HzState.id = Sim_ID.iRace;
            iRacing360HzState.activeState = false;
        }

        private void Update()
        {
            // Runs every frame, so a connected wheelbase pushes its 360 Hz bits into the UI
            // continuously rather than on change.
            Update360hzWheelbaseState();
        }
        /// <summary>
        /// Does nothing without a current wheelbase; otherwise, it copies the COMPATIBLE_360 bit
        /// into state and the ACTIVE_360 bit into activeState before updating the item.
        /// </summary>
        private void Update360hzWheelbaseState()
        {
            RenroTorWheelbase wheelbase = WheelbaseDataMediator.GetCurrentRenroTorWheelbase();
            if (wheelbase != null)
            {
                iRacing360HzState.state = wheelbase[WheelbaseSimucubeStatusBits2.COMPATIBLE_360].Status;
                iRacing360HzState.activeState = wheelbase[WheelbaseSimucubeStatusBits2.ACTIVE_360].Status;
                HandleNew360HzStateInUI(iRacing360HzState, wheelbase);
            }
        }

        /// <summary>
        /// Polls once per frame until GlobalData is ready, then builds the items, starts both
        /// polling coroutines and hooks wheelbase connect and disconnect so the 360 Hz availability
        /// follows the device.
        /// </summary>
        private IEnumerator InitAfterGlobalDataIsReady()
        {
            //wait for global data to get ready
            while (!GlobalData.IsInitialized())
            {
                yield return new WaitForEndOfFrame();
            }
            RebuildGameSettingItems();
            StartCoroutine(GetCurrentDetectedSim());
            StartCoroutine(UpdateInformationIconsPeriodically());
            SingletonMonoBehaviour<WheelbaseDataMediator>.Instance.AddNewWheelbaseAction(() => Update360HzState(true));
            SingletonMonoBehaviour<WheelbaseDataMediator>.Instance.AddRemoveWheelbaseAction(() => Update360HzState(false));
        }

        /// <summary>
        /// Endless loop, one pass per frame; the heavy work is skipped inside
        /// UpdateItemHandlerInfoState for items whose enabledStateChanged flag is clear.
        /// </summary>
        private IEnumerator UpdateInformationIconsPeriodically()
        {
            while (true)
            {
                if (updatingInfoState == false)
                {
                    UpdateItemHandlerInfoState();
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Copies each game's stored install path into its save info and shows the game's own
        /// setting type when it is installed or pinned with show-always; otherwise it shows
        /// GameNotDetected, and the handler then re-sorts items into active and inactive groups.
        /// </summary>
        private void DetectAndCheckGamePaths()
        {
            foreach (var game in gameHandler.games)
            {
                game.GameSaveInfo.gamePath = GlobalData.GetSimInstallationPath(game.simID);
                bool state = GlobalData.IsInstalled(game.simID) || GlobalData.GetShowAlways(game.simID);
                SetGameState(game, state);
            }

            gameHandler.SortActiveAndInactiveItemHandlers();
        }

        /// <summary>
        /// Full refresh used after nearly every user action: it re-inits the handler, marks items
        /// whose sim has a device-defines entry as patch games, reloads paths, ports and icons,
        /// sets up patch buttons and re-registers every callback.
        /// </summary>
        private void RebuildGameSettingItems()
        {
            gameHandler.Init();
            foreach (var gameItemHandler in gameHandler.GameSettingItemHandlers)
            {
                // isFFBPatchGame is later read by GamePathChange to decide whether a folder change
                // must report success or failure.
                gameItemHandler.isFFBPatchGame = simAndDeviceConfigPathDict.Keys.Contains(gameItemHandler.game.simID);
            }
            DetectAndCheckGamePaths();
            GetGamePortsCurrentAll();
            // Runs before the button actions are added below, so the first icon pass sees the
            // freshly detected setting types.
            UpdateItemHandlerInfoState(true);
            SetupGameItemMissingDeviceDefineButtons();
            gameHandler.AddGameInstallPluginButtonActions(GamePluginInstall);
            gameHandler.AddGameUninstallPluginButtonActions(GamePluginUninstall);
            gameHandler.AddGamePathUpdateActions(GamePathChange);
            gameHandler.AddGameAddButtonAction(GameAdd);
            gameHandler.AddGameRemoveButtonAction(GameRemove);
            gameHandler.AddGamePatchButtonAction(GamePatch);
            gameHandler.Add360HzButtonAction(OnClick360Hz);
            gameHandler.AddGameDriveSetupEnableAction(SetGameDriveModeEnabled);
            gameHandler.AddGameDriveSetupDisableAction(SetGameDriveModeDisabled);
            gameHandler.AddGameDriveSetupCSVDeleteAction(SetGameDriveCSVAutoDeleteMode);
            gameHandler.UpdateItemHandlerAddAndRemoveButtonStates(simAndDeviceConfigPathDict);
        }

        #region State Handling
        /// <summary>
        /// Applies the result to every handler with the same simID, not only the first match.
        /// </summary>
        private void SetGameState(GameSettingGame game, bool state)
        {
            foreach (var item in gameHandler.GameSettingItemHandlers)
            {
                if (item.game.simID == game.simID)
                {
                    //display it if the sim is installed
                    if (state)
                    {
                        item.SetGameSettingType(game.gameSettingType);
                    }
                    else
                    {
                        item.SetGameSettingType(GameSettingType.GameNotDetected);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the edited path through GlobalData and compares the returned path with the
        /// requested one; a dialog appears only for plugin-setup or patch games. For example, a
        /// port-setup game that is not a patch game gets no dialog either way, but the items are
        /// still rebuilt.
        /// </summary>
        private void GamePathChange(GameSettingItemHandler itemHandler)
        {
            var shouldReportFailure = (itemHandler.game.gameSettingType == GameSettingType.PluginSetup) | itemHandler.isFFBPatchGame;
            string retrieved_path = GlobalData.SetSimInstallationPath(itemHandler.game.simID, itemHandler.game.GameSaveInfo.gamePath);
            // Non-short-circuit & and | on bools give the same result here as && and ||; failure
            // means an empty return or a path that differs from what was asked.
            if ((string.IsNullOrEmpty(retrieved_path) || retrieved_path != itemHandler.game.GameSaveInfo.gamePath) & shouldReportFailure)
            {
                DialogBoxHandler.SpawnConfirmationDialog(gameFolderChangeFailTitle.GetLocalizedString(), gameFolderChangeFailText.GetLocalizedString());
            }
            else if(shouldReportFailure)
            {
                DialogBoxHandler.SpawnConfirmationDialog(gameFolderChangeSuccessTitle.GetLocalizedString(), gameFolderChangeSuccessText.GetLocalizedString());
            }
            RebuildGameSettingItems();
        }

        /// <summary>
        /// The rebuild after the path dialog lets the new path flow into detection and the
        /// device-defines check.
        /// </summary>
        private void GameAdd(GameSettingItemHandler itemHandler)
        {
            itemHandler.SetupGamePathDialog();
            RebuildGameSettingItems();
        }

        /// <summary>
        /// Clears both the show-always flag and the stored path, so after the rebuild the item
        /// falls back to GameNotDetected unless GlobalData still reports the sim as installed.
        /// </summary>
        private void GameRemove(GameSettingItemHandler itemHandler)
        {
            var simId = itemHandler.game.simID;
            GlobalData.SetShowAlways(simId, false);
            GlobalData.RemoveSimInstallationPath(simId);
            RebuildGameSettingItems();
        }

        /// <summary>
        /// The patch itself runs in the action added by SetupGameItemMissingDeviceDefineButtons;
        /// this callback only refreshes the items.
        /// </summary>
        private void GamePatch(GameSettingItemHandler itemHandler)
        {
            RebuildGameSettingItems();
        }

        private void OnClick360Hz(bool state)
        {
            // Only forwards the request to the wheelbase; the button is corrected later from the
            // wheelbase bits in HandleNew360HzStateInUI.
            WheelbaseDataMediator.Set360HzStateInWheelbase(state);
        }

        private void Update360HzState(bool state)
        {
            // First throws when no handler has Sim_ID.iRace, so the null check below only guards a
            // matched handler.
            var iRaceGame = gameHandler.GameSettingItemHandlers.First(x => x.game.simID == Sim_ID.iRace);
            if (iRaceGame != null)
            {
                iRaceGame.Set360HzAvailableState(state);
            }
        }

        /// <summary>
        /// Syncs the 360 Hz button to the compatible bit only when the two differ, and persists the
        /// new value in the iRacing360Hz bool setting at the same time, so the setting is written
        /// once per change rather than every frame.
        /// </summary>
        private void HandleNew360HzStateInUI(ThreeSixtyHzState state, RenroTorWheelbase wheelbase)
        {
            GameSettingItemHandler b = SingletonMonoBehaviour<GameSettingMediator>.Instance.gameHandler.GameSettingItemHandlers.First(x => x.game.simID == state.id);
            if (b == null)
            {
                ErrorInformer.AddErrorWithTrace("Could not find game setting handler for " + state.id, null);
                return;
            }
            if(state.state != b.button360Hz.GetButtonState())
            {
                b.Set360ButtonState(state.state, true);
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.iRacing360Hz, state.state);
            }
            // The active indicator is updated only when the wheelbase lists the feature as
            // supported; group and availability states are set on every call.
            bool _360hzAvailable = wheelbase.SupportedFeatures[WheelbaseFeatureType.iRacing360Hz];
            if (_360hzAvailable)
            {
                b.Set360ActiveState(state.activeState);
            }
            b.Set360HzGroupAvailableState(state.state);
            b.Set360HzAvailableState(_360hzAvailable);
        }

        /// <summary>
        /// Enables the sim through GlobalData and treats both Enabled and Info as success. Games
        /// that have a guide get a question dialog that always shows the Info message and opens
        /// gameGuidePath on OK. The others get a confirmation, and failures add the reason and last
        /// change result to the text.
        /// </summary>
        private void GamePluginInstall(GameSettingItemHandler itemHandler)
        {
            ErrorInformer.AddMessage("Installing plugin for " + itemHandler.game.gameName);

            var enableStateInfo = GlobalData.SetEnabledState(itemHandler.game.simID, true);
            var enabledResult = enableStateInfo.isEnabled;
            var reason = enableStateInfo.enabledStateReason;
            var lastResult = enableStateInfo.lastChangeStateResult;

            // guideOnPluginInstall is checked first, so a failed install on a guide game falls
            // through to the else branch and still shows the failure dialog.
            if (itemHandler.game.guideOnPluginInstall && (enabledResult == is_enabled.Enabled || enabledResult == is_enabled.Info))
            {
                DialogBoxHandler.SpawnUserAskDialog(gamePluginInstallSuccessTitle, pluginResultLocalizer.GetLocalizedString(is_enabled.Info), gameGuideOkButtonText, gameGuideCancelButtonText, () =>
                {
                    Application.OpenURL(itemHandler.game.gameGuidePath);
                });
                itemHandler.PluginInstalled = true;
            }
            else
            {
                if (enabledResult == is_enabled.Enabled || enabledResult == is_enabled.Info)
                {
                    DialogBoxHandler.SpawnConfirmationDialog(gamePluginInstallSuccessTitle.GetLocalizedString(), pluginResultLocalizer.GetLocalizedStringToString(enabledResult));
                    itemHandler.PluginInstalled = true;
                }
                else
                {
                    DialogBoxHandler.SpawnConfirmationDialog(gamePluginInstallFailTitle.GetLocalizedString(),
                        pluginResultLocalizer.GetLocalizedStringToString(enabledResult) + "\n\n" + "current state: " + reason.ToString() + "\n\n" + "last chenge result: " + lastResult.ToString());
                    itemHandler.PluginInstalled = false;
                }
            }

            ErrorInformer.AddMessage("Plugin enabling " + itemHandler.game.gameName + " Result: " + enabledResult + " enabledStateReason: " + reason);
        }

        /// <summary>
        /// Only is_enabled.Disabled counts as a successful uninstall; any other result keeps
        /// PluginInstalled true and shows the reason and last change result.
        /// </summary>
        private void GamePluginUninstall(GameSettingItemHandler itemHandler)
        {
            ErrorInformer.AddMessage("Uninstalling plugin for " + itemHandler.game.gameName);

            var disableStateInfo = GlobalData.SetEnabledState(itemHandler.game.simID, false);
            var disabledResult = disableStateInfo.isEnabled;
            var reason = disableStateInfo.enabledStateReason;
            var lastResult = disableStateInfo.lastChangeStateResult;

            if (disabledResult == is_enabled.Disabled)
            {
                DialogBoxHandler.SpawnConfirmationDialog(gamePluginUninstallSuccessTitle.GetLocalizedString(), pluginUninstallResultLocalizer.GetLocalizedStringToString(disabledResult));
                itemHandler.PluginInstalled = false;
            }
            else
            {
                DialogBoxHandler.SpawnConfirmationDialog(gamePluginUninstallFailTitle.GetLocalizedString(),
                    pluginUninstallResultLocalizer.GetLocalizedStringToString(disabledResult) + "\n\n" + "current state: " + reason.ToString() + "\n\n" + "last chenge result: " + lastResult.ToString());
                itemHandler.PluginInstalled = true;
            }
        }

        /// <summary>
        /// Both results start as UnknownError, so a skipped step shows as an error. For example, an
        /// input text that validates to 0 or a sim without UDP info leaves inputResult at
        /// UnknownError, and the input-port error dialog appears first.
        /// </summary>
        private void SaveGamePorts(GameSettingItemHandler itemHandler)
        {
            PortResult inputResult = PortResult.UnknownError;
            PortResult forwardingResult = PortResult.UnknownError;

            //validate Input Port
            int inPort = GlobalData.PortInputValidate(itemHandler.inputFieldPortIn.text);
            if (inPort > 0
                && GlobalData.GetUDPinfo(itemHandler.game.simID) != null)
            {
                //if simID == KartK disable game before changing port:
                if (itemHandler.game.simID == Sim_ID.KartK)
                {
                    GlobalData.SetEnabledState(itemHandler.game.simID, false);
                }

                //set the new UDP by retrieving it from UDP info of the game
                inputResult = GlobalData.SetUDPReceivePort(itemHandler.game.simID, inPort);

                //after setting the UDP Port enable the game again
                _ = GlobalData.SetEnabledState(itemHandler.game.simID, true).isEnabled;
            }

            //validate OutputPort
            int outPort = GlobalData.PortInputValidate(itemHandler.inputFieldPortOut.text);

            //first remove every single UDP Forwardings
            var udpForwardings = GlobalData.GetUDPForwardingList(itemHandler.game.simID);
            // All existing forwardings are removed even when the output field is invalid, so an
            // empty or zero output port clears forwarding for the sim.
            foreach (UDPForwarding udpForwarding in udpForwardings)
            {
                _ = GlobalData.RemoveUDPForwarding(itemHandler.game.simID, udpForwarding);
            }

            // At most one forwarding is kept: a loopback target on outPort using the game's
            // receive data format. If the sim has no UDP info, forwardingResult stays
            // UnknownError.
            if (outPort > 0)
            {
                //Then create a new one with the out port
                UDPInfo gameUDPInfo = GlobalData.GetUDPinfo(itemHandler.game.simID);
                if (gameUDPInfo != null)
                {
                    UDPForwarding newForwarding = new UDPForwarding
                    {
                        port = outPort,
                        IP_Str = "127.0.0.1",
                        active = true,
                        format = gameUDPInfo.receiveDataFormat
                    };
                    forwardingResult = GlobalData.AddUDPForwarding(itemHandler.game.simID, newForwarding).result;
                }
            }
            else
            {
                // No output port means clearing was the whole request, so it counts as success.
                forwardingResult = PortResult.Success;
            }

            SpawnResultDialog(inputResult, forwardingResult, itemHandler.game);

            // Re-reads the stored ports so the fields show what GlobalData actually holds rather
            // than what was typed.
            GetGamePortsCurrent(itemHandler);
        }

        /// <summary>
        /// Reports only the first problem in the order input, then forwarding; AlreadySet counts as
        /// success. With both ports fine, guide games that do not override the guide get a question
        /// dialog that opens the guide, and the rest get a success message built from inputResult.
        /// </summary>
        private void SpawnResultDialog(PortResult inputResult, PortResult forwardResult, GameSettingGame game)
        {
            if (inputResult != PortResult.Success && inputResult != PortResult.AlreadySet)
            {
                DialogBoxHandler.SpawnConfirmationDialog(gameErrorTitleInput.GetLocalizedString(), portResultLocalizer.GetLocalizedStringToString(inputResult));
            }
            else if (forwardResult != PortResult.Success && forwardResult != PortResult.AlreadySet)
            {
                DialogBoxHandler.SpawnConfirmationDialog(gameErrorTitleOutput.GetLocalizedString(), portResultLocalizer.GetLocalizedStringToString(forwardResult));
            }
            else if (game.guideOnPluginInstall && !game.overrideGuideState)
            {
                DialogBoxHandler.SpawnUserAskDialog(gameSuccessTitleInputOutput, gamePortGuideText, gameGuideOkButtonText, gameGuideCancelButtonText, () =>
                {
                    Application.OpenURL(game.gameGuidePath);
                });
            }
            else
            {
                DialogBoxHandler.SpawnConfirmationDialog(gameSuccessTitleInputOutput.GetLocalizedString(), portResultLocalizer.GetLocalizedStringToString(inputResult));
            }
        }

        /// <summary>
        /// Linear search over the handler's games; it returns an empty string when no game has the
        /// id.
        /// </summary>
        public static string GetGameNameFromID(Sim_ID id)
        {
            foreach (var game in SingletonMonoBehaviour<GameSettingMediator>.Instance.gameHandler.games)
            {
                if (game.simID == id)
                {
                    return game.gameName;
                }
            }

            return string.Empty;
        }
        #endregion

        #region UDP Part

        /// <summary>
        /// Without UDP info, a port-setup item is switched to GameNotDetected; other setting types
        /// are left as they are.
        /// </summary>
        private void GetGamePortsCurrent(GameSettingItemHandler itemHandler)
        {
            UDPInfo gameUDPInfo = GlobalData.GetUDPinfo(itemHandler.game.simID);
            if (gameUDPInfo == null)
            {
                if (itemHandler.game.gameSettingType == GameSettingType.PortSetup)
                {
                    ErrorInformer.AddMessage("No UDP info found for " + itemHandler.game.gameName);
                    itemHandler.SetGameSettingType(GameSettingType.GameNotDetected);
                }
            }
            else
            {
                itemHandler.SetUDPInPortInUI(gameUDPInfo.UDP_Port);
                List<UDPForwarding> udpForwardings = GlobalData.GetUDPForwardingList(itemHandler.game.simID);
                // Only the first forwarding is shown, which matches SaveGamePorts keeping at most
                // one; -1 is passed when there is none.
                if (udpForwardings.Count > 0)
                {
                    itemHandler.SetUDPOutPortsInUI(udpForwardings[0].port);
                }
                else
                {
                    itemHandler.SetUDPOutPortsInUI(-1);
                }
            }
        }

        private void GetGamePortsCurrentAll()
        {
            foreach (var itemHandler in gameHandler.GameSettingItemHandlers)
            {
                GetGamePortsCurrent(itemHandler);
            }
        }
        #endregion

        #region DriveFile Part

        /// <summary>
        /// The enable and disable buttons are swapped before GlobalData is called, and the returned
        /// state is not checked, so the buttons reflect the request.
        /// </summary>
        private void SetGameDriveModeEnabled(GameSettingItemHandler itemHandler)
        {
            itemHandler.buttonDriveSetupEnable.gameObject.SetActive(false);
            itemHandler.buttonDriveSetupDisable.gameObject.SetActive(true);
            GlobalData.SetEnabledState(itemHandler.game.simID, true);
        }

        private void SetGameDriveModeDisabled(GameSettingItemHandler itemHandler)
        {
            itemHandler.buttonDriveSetupEnable.gameObject.SetActive(true);
            itemHandler.buttonDriveSetupDisable.gameObject.SetActive(false);
            GlobalData.SetEnabledState(itemHandler.game.simID, false);
        }

        /// <summary>
        /// Enabled turns the toggle on; Disconnect, Disabled and Info turn it off; any other result
        /// leaves the toggle as it was.
        /// </summary>
        private void SetGameDriveCSVAutoDeleteMode(GameSettingItemHandler itemHandler, bool state)
        {
            is_enabled deleteCSVState = GlobalData.SetAutoDeleteState(itemHandler.game.simID, state);

            if (deleteCSVState == is_enabled.Enabled)
            {
                itemHandler.toggleButtonDeleteCSV.SetButtonState(true);
            }
            else if (deleteCSVState == is_enabled.Disconnect || deleteCSVState == is_enabled.Disabled || deleteCSVState == is_enabled.Info)
            {
                itemHandler.toggleButtonDeleteCSV.SetButtonState(false);
            }
        }
        #endregion

        /// <summary>
        /// Only handlers flagged with enabledStateChanged are processed, and each flag is cleared
        /// before the state is read, so a change raised during the pass is picked up on a later
        /// frame.
        /// </summary>
        private void UpdateItemHandlerInfoState(bool forceUpdate = false)
        {
            //if it is already updating don't throw a warning
            if (updatingInfoState)
            {
                return;
            }

            updatingInfoState = true;

            foreach (var _itemHandler in gameHandler.GameSettingItemHandlers)
            {
                if (_itemHandler.enabledStateChanged)
                {
                    _itemHandler.enabledStateChanged = false;

                    var enableStateInfo = GlobalData.GetEnabledState(_itemHandler.game.simID);
                    var enabledState = enableStateInfo.isEnabled;
                    var reason = enableStateInfo.enabledStateReason;

                    //set it to be default state
                    _itemHandler.SetCheckGrayState(false);
                    _itemHandler.SetInfoState(false);
                    _itemHandler.SetUnknownState(false);
                    _itemHandler.SetWarningState(false);

                    // Inactive handlers get the reset but none of the type-specific icons.
                    if (!gameHandler.ItemHandlersInactive.Contains(_itemHandler))
                    {
                        switch (_itemHandler.game.gameSettingType)
                        {
                            // NoSetup, iRace360Setup and DriveFileSetup show the check on success;
                            // PortSetup and PluginSetup split Enabled (check) from Info (gray
                            // check plus info); ManualSetup never shows the plain check, only gray
                            // plus info.
                            case GameSettingType.NoSetup:
                                if (enabledState == is_enabled.Enabled || enabledState == is_enabled.Info)
                                {
                                    _itemHandler.SetCheckState(true);
                                }
                                break;

                            case GameSettingType.PortSetup:
                                if (enabledState == is_enabled.Enabled)
                                {
                                    _itemHandler.SetCheckState(true);
                                }
                                else if (enabledState == is_enabled.Info)
                                {
                                    _itemHandler.SetCheckGrayState(true);
                                    _itemHandler.SetInfoState(true);
                                }
                                // The warning follows the reason on every pass, while the settings
                                // icon below is only switched on.
                                _itemHandler.SetWarningState(reason == StateReason.ConfigNotFound);
                                if (reason == StateReason.ConfigNotFound)
                                {
                                    RHSettingsWarningIcon.enabled = true;
                                }
                                break;

                            case GameSettingType.PluginSetup:
                                if (enabledState == is_enabled.Enabled)
                                {
                                    _itemHandler.SetCheckState(true);
                                    if (_itemHandler.game.guideOnPluginInstall)
                                    {
                                        _itemHandler.SetInfoState(true);
                                    }
                                }
                                else if (enabledState == is_enabled.Info)
                                {
                                    _itemHandler.SetCheckGrayState(true);
                                    _itemHandler.SetInfoState(true);
                                }
                                break;

                            case GameSettingType.ManualSetup:
                                if (enabledState == is_enabled.Enabled || enabledState == is_enabled.Info)
                                {
                                    _itemHandler.SetCheckGrayState(true);
                                    _itemHandler.SetInfoState(true);
                                }
                                break;

                            case GameSettingType.iRace360Setup:
                                if (enabledState == is_enabled.Enabled || enabledState == is_enabled.Info)
                                {
                                    _itemHandler.SetCheckState(true);
                                }
                                break;
                            case GameSettingType.DriveFileSetup:
                                // Reads the state a second time through GlobalData instead of
                                // using enabledState from above.
                                is_enabled result = GlobalData.GetEnabledState(_itemHandler.game.simID).isEnabled;
                                if (result == is_enabled.Enabled)
                                {
                                    _itemHandler.SetCheckState(true);
                                }
                                break;
                        }

                        //if not connected to any pluginData source
                        if (enabledState == is_enabled.Disconnect && _itemHandler.game.gameSettingType != GameSettingType.GameNotDetected)
                        {
                            _itemHandler.SetUnknownState(true);
                            if (_itemHandler.game.guideOnPluginInstall)
                            {
                                _itemHandler.SetInfoState(true);
                            }
                        }

                        //if an override on the guide state is set
                        if (_itemHandler.game.overrideGuideState == true)
                        {
                            _itemHandler.SetInfoState(true);
                        }
                    }
                }
            }

            updatingInfoState = false;
        }

        /// <summary>
        /// Polls every frame but rewrites the labels only when the running sim or the connection
        /// state changed since the last write. For a running sim, the text is the display name (or
        /// "Test"), then the detected string, " | ", the status string and the localized connection
        /// state.
        /// </summary>
        private IEnumerator GetCurrentDetectedSim()
        {
            while (true)
            {
                if (GlobalData.SimRunning == lastSimRunning && GlobalData.ConnectionInfo == lastConnectionState)
                {
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                //ONLY Update the UI if the state has changed
                if (GlobalData.SimRunning != Sim_ID.None)
                {
                    // The display-name dictionary is indexed directly, so a running sim without an
                    // entry there throws.
                    string str = (GlobalData.SimRunning == Sim_ID.Test) ? "Test" : GlobalData.GetSimDisplayNamesDictionary()[GlobalData.SimRunning];

                    string myString = str + " " + gameDetectedlocalizedStr.GetLocalizedString() + " | " + gameDetectedStatuslocalizedStr.GetLocalizedString() + " " +
                                      connectionStateLocalizer.GetLocalizedStringToString(GlobalData.ConnectionInfo);

                    gameDetectedText.text = myString;
                    foreach (TextMeshProUGUI gameDetectedWheelInfoText in gameDetectedWheelInfoText)
                    {
                        gameDetectedWheelInfoText.text = gameDetectedWheelInfo.GetLocalizedString();
                    }
                    simIsRunning = true;
                }
                else
                {
                    gameDetectedText.text = string.Empty;
                    foreach (TextMeshProUGUI gameDetectedWheelInfoText in gameDetectedWheelInfoText)
                    {
                        gameDetectedWheelInfoText.text = gameNotDetectedWheelInfo.GetLocalizedString();
                    }

                    simIsRunning = false;
                }

                // Both values are stored after the write, so the next frame skips until either
                // changes again.
                lastSimRunning = GlobalData.SimRunning;
                lastConnectionState = GlobalData.ConnectionInfo;

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Keeps only device collections whose key is a RenroTorWheelbase implementation and builds
        /// one id string per Pid and Vid pair.
        /// </summary>
        private void GenerateCodemastersDeviceIdStrings()
        {
            var wheelbaseTypes = TypeUtil.GetImplementationsOf<RenroTorWheelbase>().ToList();
            foreach (var deviceCollection in GlobalDeviceManager
                .RenroTorDeviceIdsDict
                .Where(x => wheelbaseTypes.Contains(x.Key))
                .Select(keyValuePair => keyValuePair.Value))
            {
                foreach (var deviceId in deviceCollection.deviceIds)
                {
                    // Pid comes first, then Vid, each as four upper-case hex digits, followed by a
                    // fixed tail; for example, Pid 0x1234 with Vid 0xABCD gives
                    // "{1234ABCD-0000-0000-0000-504944564944}".
                    var idString = $"{{{deviceId.Pid:X4}{deviceId.Vid:X4}-0000-0000-0000-504944564944}}";
                    // Dictionary.Add throws if two collections yield the same id string.
                    codemastersDeviceIdsAndNames.Add(idString, FormatDeviceNameForDeviceDefines(deviceCollection.deviceName));
                }
            }
        }

        /// <summary>
        /// Runs the device-defines check in add and rename mode, once for each game in the handler,
        /// using that game's install path.
        /// </summary>
        private void CheckCodemastersGamesForMissingDeviceDefines(Sim_ID simID)
        {
            //run through all games (games that exist in the selection gui)
            //check if the current game is codemasters
            foreach (var gameSettingGame in gameHandler.games)
            {
                if (simAndDeviceConfigPathDict.Keys.Contains(simID))
                {
                    //if it is codemasters check if all codemasters device ids are in the file
                    CheckForMissingDevicesForCodemastersSim(simID, simAndDeviceConfigPathDict[simID], gameSettingGame.GameSaveInfo.gamePath, true, true);
                }
            }
        }

        /// <summary>
        /// Every item starts with the patch button off. For each sim with a device-defines entry,
        /// it runs the check in rename-only mode, which can already rewrite names on disk. When
        /// devices are still missing, it enables the button for active items and attaches the
        /// add-missing action.
        /// </summary>
        private void SetupGameItemMissingDeviceDefineButtons()
        {
            foreach (var itemHandler in gameHandler.GameSettingItemHandlers)
            {
                itemHandler.SetPatchState(false);
                Sim_ID simID = itemHandler.game.simID;
                if (simAndDeviceConfigPathDict.ContainsKey(simID))
                {
                    bool driveFilePatchingAvailable = simAndDeviceConfigPathDict.ContainsKey(simID);
                    // True here means the file is missing, unreadable or lacks at least one
                    // generated id.
                    bool missingDeviceDefines = CheckForMissingDevicesForCodemastersSim(simID, simAndDeviceConfigPathDict[simID], itemHandler.game.GameSaveInfo.gamePath, false, true);
                    if (driveFilePatchingAvailable & missingDeviceDefines)
                    {
                        //set the button to enable
                        if (gameHandler.ItemHandlersActive.Contains(itemHandler))
                        {
                            itemHandler.SetPatchState(true);
                        }
                        //and assign an action function to add the missing devices
                        itemHandler.AddGamePatchAction(() =>
                        {
                            // The re-check in add mode returns false once every device is present
                            // or has been added, which selects the success dialog; the following
                            // rebuild re-runs the setup so the button turns off after a successful
                            // patch.
                            if (CheckForMissingDevicesForCodemastersSim(simID, simAndDeviceConfigPathDict[simID], itemHandler.game.GameSaveInfo.gamePath, true, true))
                            {
                                DialogBoxHandler.SpawnConfirmationDialog(gamePatchFailTitle.GetLocalizedString(), gamePatchFailText.GetLocalizedString());
                            }
                            else
                            {
                                DialogBoxHandler.SpawnConfirmationDialog(gamePatchSuccessTitle.GetLocalizedString(), gamePatchSuccessText.GetLocalizedString());
                            }
                            RebuildGameSettingItems();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when devices are still missing or the file cannot be used, and false when
        /// all generated ids are present or were just added. Any edit first needs a one-time .bak
        /// copy beside the file. installPath is joined to the relative path by plain concatenation,
        /// so it must end with a separator.
        /// </summary>
        private bool CheckForMissingDevicesForCodemastersSim(Sim_ID simID, CodemastersDeviceConfig deviceConfig, string installPath, bool addMissingDevices = false, bool adjustNamesIfChanged = false)
        {
            var fullPath = installPath + deviceConfig.pathToDeviceDefines;
            if (!File.Exists(fullPath))
            {
                return true;
            }
            // The backup is made only once, before the first write-capable call; a failed copy
            // aborts without touching the file.
            if(!File.Exists(fullPath + ".bak") && (addMissingDevices || adjustNamesIfChanged))
            {
                try
                {
                    File.Copy(fullPath, fullPath + ".bak");
                }
                catch (System.Exception e)
                {
                    ErrorInformer.AddErrorMessage("Failed to take backup of device defines.");
                    ErrorInformer.AddException(e);
                    return true;
                }
            }

            using (var reader = StreamReaderWrapper.GetStreamReader(param => new StreamReader(param), fullPath, out System.Exception exception))
            {
                // An exception from opening the reader is reported through the out parameter
                // rather than thrown, and it ends the check as missing.
                if (exception != null)
                {
                    return true;
                }
                XDocument deviceDefinesDoc;
                try
                {
                    deviceDefinesDoc = XDocument.Load(reader);
                }
                catch(System.Exception e)
                {
                    ErrorInformer.AddErrorMessage($"Error while loading {simID} device defines document");
                    ErrorInformer.AddException(e);
                    return true;
                }
                XElement root = deviceDefinesDoc.Root;
                XElement existingDeviceToCopy = null;
                var identifiedDevices = new Dictionary<string, string>();
                bool shouldWriteFile = false;
                if (root == null)
                {
                    return true;
                }
                // Each top-level element is a device entry; the one whose name equals
                // existingDeviceToCopyName is kept as a template for any entries added later.
                foreach (var task in root.Elements())
                {
                    var deviceFound = false;
                    foreach (var attribute in task.Attributes())
                    {
                        var nameAttribute = task.Attribute("name");
                        if(nameAttribute != null && nameAttribute.Value.Equals(deviceConfig.existingDeviceToCopyName))
                        {
                            existingDeviceToCopy = task;
                        }
                        // Matches the entry's id attribute against every generated id string; a
                        // match records the id, renames the entry when its name differs and
                        // renaming is allowed, and stops scanning that entry's attributes.
                        if (attribute.Name.ToString().Equals("id"))
                        {
                            foreach (var idDictionary in codemastersDeviceIdsAndNames)
                            {
                                if (idDictionary.Key.Equals(attribute.Value))
                                {
                                    deviceFound = true;
                                    identifiedDevices[idDictionary.Key] = idDictionary.Value;
                                    //adjust the name if needed
                                    string deviceNameINUDPDefines = idDictionary.Value;
                                    if (nameAttribute != null && nameAttribute.Value != deviceNameINUDPDefines && adjustNamesIfChanged)
                                    {
                                        nameAttribute.Value = deviceNameINUDPDefines;
                                        shouldWriteFile = true;
                                    }
                                    break;
                                }
                            }

                            if (deviceFound)
                            {
                                break;
                            }
                        }
                    }
                }
                // The reader is closed before any save, because SaveXDocument reopens the same
                // path for writing.
                reader.Close();
                // identifiedDevices is keyed by id, so duplicate entries in the file count once;
                // equal counts mean every generated id was found, and only renamed names need
                // saving.
                if (identifiedDevices.Count == codemastersDeviceIdsAndNames.Count)
                {
                    if(shouldWriteFile)
                    {
                        SaveXDocument(fullPath, deviceDefinesDoc);
                    }
                    return false;
                }
                // Without a template entry or without permission to add, the check falls through
                // and reports missing devices.
                if (existingDeviceToCopy != null && addMissingDevices)
                {
                    List<string> notFoundDeviceIds = codemastersDeviceIdsAndNames.Keys
                        .Where(codemastersDeviceIdString => !identifiedDevices.Keys.Contains(codemastersDeviceIdString)).ToList();
                    foreach (var notFoundDeviceId in notFoundDeviceIds)
                    {
                        string deviceNameINUDPDefines = codemastersDeviceIdsAndNames[notFoundDeviceId];
                        // Each missing device gets a deep copy of the template, with its id and
                        // name attributes overwritten when present, appended under the root.
                        var xElementToAdd = new XElement(existingDeviceToCopy);
                        var idAttribute = xElementToAdd.Attribute("id");
                        if(idAttribute != null)
                            idAttribute.Value = notFoundDeviceId;
                        var nameAttribute = xElementToAdd.Attribute("name");
                        if(nameAttribute != null)
                            nameAttribute.Value = deviceNameINUDPDefines;
                        root.Add(xElementToAdd);
                    }
                    SaveXDocument(fullPath, deviceDefinesDoc);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// An exception from opening the writer is rethrown, and
        /// CheckForMissingDevicesForCodemastersSim does not catch it, so it reaches that method's
        /// caller.
        /// </summary>
        private static void SaveXDocument(string fullPath, XDocument deviceDefinesDoc)
        {
            using (var writer = StreamWriterWrapper.GetStreamWriter(param => new StreamWriter(param), fullPath, out System.Exception 
                       exception))
            {
                if (exception != null)
                {
                    throw exception;
                }
                deviceDefinesDoc.Save(writer);
                writer.Close();
            }            
        }

        /// <summary>
        /// Prefixes a fixed word and a space to the collection's device name; the result is the
        /// name each matched entry must carry, so changing it makes rename mode rewrite existing
        /// entries.
        /// </summary>
        string FormatDeviceNameForDeviceDefines(string deviceName)
        {
            return "Calvelin " + deviceName;
        }
    }
}
