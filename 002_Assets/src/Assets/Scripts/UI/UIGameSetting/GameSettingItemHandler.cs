/*
 * Drives one settings row for a single game: it shows the game's title, status icons, plugin and
 * drive-setup buttons, a 360 Hz toggle and two UDP port fields, and other code plugs in behaviour
 * through the Add...Action methods. Install, uninstall and path changes run the registered
 * callback lists with this handler as the argument. Editing a port field validates the text,
 * writes the result back, hides and locks the check icons and enables the save button.
 * SaveButtonStateCheck then compares the fields with the stored UDP config every frame until they
 * match, which disables the button and unlocks the icons. Path, plugin, drive-setup and save
 * events set enabledStateChanged to true, and nothing in this class clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace UI.GameSettingItem
{
    using Button = UnityEngine.UI.Button;
    public class GameSettingItemHandler : MonoBehaviour
    {
        /// <summary>
        /// The game this row represents; click handlers read simID, gameSettingType, gameName and
        /// GameSaveInfo from it when they fire, so SetGame must have run before the user interacts.
        /// </summary>
        public GameSettingGame game;

        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private SubPanelSelector<GameSettingType> subPanelSelector;
        [SerializeField] private ColorStyleNames inactiveTextColor;
        [SerializeField] private ColorStyleNames activeTextColor;
        [SerializeField] private TextMeshProUGUI noSetupText;
        
        [SerializeField] public Button buttonFindFolder;
        [SerializeField] public Button buttonSaveConfig;
        [SerializeField] public Button buttonOpenGuide;
        [SerializeField] public Button buttonAdd;
        [SerializeField] public Button ButtonRemove;

        [SerializeField] public Button buttonInstallPlugin;
        [SerializeField] public Button buttonUninstallPlugin;
        /// <summary>
        /// Backing field for PluginInstalled; Start copies its value onto the install and uninstall
        /// buttons once, and the setter keeps them in sync afterwards.
        /// </summary>
        private bool pluginInstalled = false;

  

        [SerializeField] public Button buttonPatch;

        [SerializeField] public ToggleButtonHandler button360Hz;
        [SerializeField] public TextMeshProUGUI text360HzActive;
        [SerializeField] public TextMeshProUGUI text360HzInactive;
        [SerializeField] public GameObject text360HzGroup;

        [SerializeField] public Button buttonDriveSetupEnable;
        [SerializeField] public Button buttonDriveSetupDisable;

        [SerializeField] public Button buttonSupportedEffects;

        [SerializeField] public ToggleButtonHandler toggleButtonDeleteCSV;
        
        /// <summary>
        /// Starts as GameNotDetected until SetGameSettingType chooses a sub-panel and title colour.
        /// </summary>
        private GameSettingType gameSettingType = GameSettingType.GameNotDetected;
        public GameSettingType GameSettingType
        {
            get { return gameSettingType; }
        }

        /// <summary>
        /// Callbacks kept as lists instead of button listeners, so each runs with this handler as
        /// its argument; they run in the order they were added.
        /// </summary>
        private List<Action<GameSettingItemHandler>> installButtonActions = new List<Action<GameSettingItemHandler>>();
        private List<Action<GameSettingItemHandler>> uninstallButtonActions = new List<Action<GameSettingItemHandler>>();
        private List<Action<GameSettingItemHandler>> pathUpdatedActions = new List<Action<GameSettingItemHandler>>();

        /// <summary>
        /// Starts true and is set true again by path, plugin, drive-setup and matched-save events;
        /// this class only ever sets it, never clears it.
        /// </summary>
        public bool enabledStateChanged = true;

        /// <summary>
        /// The setter keeps exactly one of the install and uninstall buttons visible; clicking
        /// those buttons does not change this value by itself.
        /// </summary>
        public bool PluginInstalled
        {
            get
            {
                return pluginInstalled;
            }
            set
            {
                pluginInstalled = value;
                buttonInstallPlugin.gameObject.SetActive(!pluginInstalled);
                buttonUninstallPlugin.gameObject.SetActive(pluginInstalled);
            }
        }

        /// <summary>
        /// The listener wiring here runs once per row, so Start must not be called again or every
        /// listener would fire twice.
        /// </summary>
        private void Start()
        {
            SetupPluginInstallButtons();
            SetupGamePathDialog();
            AddOpenGuideConfigAction(OpenGuide);

            // The save button stays disabled until a port field is edited.
            buttonSaveConfig.interactable = false;
            checkChangeNotAllowed = false;


            inputFieldPortIn.onEndEdit.AddListener(PortInputChangeIn);
            inputFieldPortIn.onDeselect.AddListener(PortInputChangeIn);
            inputFieldPortOut.onEndEdit.AddListener(PortInputChangeOut);
            inputFieldPortOut.onDeselect.AddListener(PortInputChangeOut);

            // Clicking save reruns the comparison, so the button turns grey as soon as the stored
            // ports equal the fields.
            buttonSaveConfig.onClick.AddListener(SaveButtonStateCheck);

            buttonInstallPlugin.gameObject.SetActive(!pluginInstalled);
            buttonUninstallPlugin.gameObject.SetActive(pluginInstalled);

            // game.simID is read at click time, so the dialog follows whichever game SetGame set
            // last.
            buttonSupportedEffects.onClick.AddListener(() => GameDataSupportedService.SpawnGameEffectDialog(game.simID));

            // Both 360 Hz labels stay hidden until Set360ActiveState shows one of them.
            text360HzActive.gameObject.SetActive(false);
            text360HzInactive.gameObject.SetActive(false);

            // These run alongside any actions added through AddDriveSetupEnableAction or
            // AddDriveSetupDisableAction.
            buttonDriveSetupDisable.onClick.AddListener(() => { this.enabledStateChanged = true; });
            buttonDriveSetupEnable.onClick.AddListener(() => { this.enabledStateChanged = true; });
        }
        /// <summary>
        /// Example: stored port 20777 and In field "20777" give UDPportSet = true; with no
        /// forwarding entries and an empty Out field, UDPforwardSet is also true, so the button is
        /// disabled, the icons unlock and polling stops. Any mismatch keeps the button enabled and
        /// starts polling.
        /// </summary>
        private void SaveButtonStateCheck()
        {
            bool UDPportSet = GlobalData.GetUDPinfo(game.simID).UDP_Port == GlobalData.PortInputValidate(inputFieldPortIn.text);

            bool UDPforwardSet = false;
            List<UDPForwarding> UDPFoward = GlobalData.GetUDPForwardingList(game.simID);
            // Only the first forwarding entry is compared with the Out field.
            if (UDPFoward.Count > 0)
            {
                UDPforwardSet = UDPFoward[0].port == GlobalData.PortInputValidate(inputFieldPortOut.text);
            }
            else if (UDPFoward.Count == 0 && inputFieldPortOut.text == string.Empty)
            {
                UDPforwardSet = true;
            }

            if (UDPportSet && UDPforwardSet)
            {
                buttonSaveConfig.interactable = false;
                checkChangeNotAllowed = false;
                saveButtonStateCheckRunning = false;
                this.enabledStateChanged = true;
            }
            else
            {
                // This is called again on every mismatch, and the running flag inside the
                // coroutine stops copies from stacking.
                StartCoroutine(SaveButtonStateCheckPeriodic());
            }

            // set not interactable when config not found
            if (GlobalData.GetEnabledState(game.simID).enabledStateReason == StateReason.ConfigNotFound)
                buttonSaveConfig.interactable = false;
        }

        private bool saveButtonStateCheckRunning = false;
        /// <summary>
        /// Rechecks at the end of each frame while the save button is enabled. A match makes
        /// SaveButtonStateCheck clear the flag and disable the button, which ends the loop. Nested
        /// StartCoroutine calls made during the check exit at once because of the guard.
        /// </summary>
        private IEnumerator SaveButtonStateCheckPeriodic()
        {
            if (saveButtonStateCheckRunning)
                yield break;
            saveButtonStateCheckRunning = true;
            while (buttonSaveConfig.interactable)
            {
                yield return new WaitForEndOfFrame();
                if(saveButtonStateCheckRunning)
                    SaveButtonStateCheck();
            }
            saveButtonStateCheckRunning = false;
        }

        public void SetGameSettingType(GameSettingType type)
        {
            gameSettingType = type;
            subPanelSelector.SetPanelActive(gameSettingType);
            if (gameSettingType == GameSettingType.GameNotDetected)
            {
                SetTitleColor(inactiveTextColor);
            }
            else
            {
                SetTitleColor(activeTextColor);
            }
        }

        /// <summary>
        /// The label group follows the toggle state; withoutNotify is passed through to the toggle.
        /// </summary>
        public void Set360ButtonState(bool state, bool withoutNotify = false)
        {
            button360Hz.SetButtonState(state, withoutNotify);
            text360HzGroup.SetActive(state);
        }

        public void Set360ActiveState(bool state)
        {
            text360HzActive.gameObject.SetActive(state);
            text360HzInactive.gameObject.SetActive(!state);
        }

        /// <summary>
        /// True from a port edit until the ports match the stored config; while it is true,
        /// SetCheckState and SetCheckGrayState do nothing, so the check icons stay hidden.
        /// </summary>
        private bool checkChangeNotAllowed = false;
        [SerializeField] public Image check;
        [SerializeField] public Image checkGray;

        [SerializeField] public Image unknown;
        [SerializeField] public Image info;
        [SerializeField] public Image warning;
        [SerializeField] public Image FFBwarning;
        [SerializeField] public TextMeshProUGUI legacyMode;

        [SerializeField] public TMP_InputField inputFieldPortIn;
        [SerializeField] public TMP_InputField inputFieldPortOut;

        [SerializeField] private ToolTipInstantiator toolTipInput;
        [SerializeField] private ToolTipInstantiator toolTipOutput;
        [SerializeField] public ToolTipInstantiator tooltipPath;

        public void SetCheckState(bool state)
        {
            if (!checkChangeNotAllowed)
                check.gameObject.SetActive(state);
        }

        public void SetCheckGrayState(bool state)
        {
            if (!checkChangeNotAllowed)
                checkGray.gameObject.SetActive(state);
        }

        public void Set360HzGroupAvailableState(bool state)
        {
            text360HzGroup.SetActive(state);
        }

        /// <summary>
        /// Hiding the toggle also hides its label group, while showing it leaves the group as it
        /// was.
        /// </summary>
        public void Set360HzAvailableState(bool state)
        {
            button360Hz.gameObject.SetActive(state);
            if (!state)
            {
                Set360HzGroupAvailableState(state);
            }
        }

        public void SetWarningState(bool state)
        {
            warning.gameObject.SetActive(state);
        }   

        public void SetUnknownState(bool state)
        {
            unknown.gameObject.SetActive(state);
        }

        public void SetInfoState(bool state)
        {
            info.gameObject.SetActive(state);
        }

        public void SetAddButtonState(bool state)
        {
            buttonAdd.gameObject.SetActive(state);
        }

        public void SetRemoveButtonState(bool state)
        {
            ButtonRemove.gameObject.SetActive(state);
        }

        public void SetLegacyModeState(bool state)
        {
            legacyMode.gameObject.SetActive(state);
        }

        /// <summary>
        /// The force-feedback warning and the patch button are always shown or hidden together.
        /// </summary>
        public void SetPatchState(bool state)
        {
            FFBwarning.gameObject.SetActive(state);
            buttonPatch.gameObject.SetActive(state);
        }

        public void SetDeviceDefineButtonInteractable(bool interactable)
        {
           ErrorInformer.AddMessage("Device define button for: " + this.name);
        }

        public void SetGame(GameSettingGame newGame)
        {
            game = newGame;
            UpdateGameName();
        }

        private void UpdateGameName()
        {
            title.text = game.gameName;
        }

        private void UpdateGamePath(string newGamePath)
        {
            newGamePath = Misc.AddDirSlash(newGamePath);
            game.GameSaveInfo.gamePath = newGamePath;
            this.enabledStateChanged = true;
        }

        public void SetTitleColor(ColorStyleNames colorStyle)
        {
            title.color = ColorStyleUtil.GetColorFromStyle(colorStyle);
        }

        public void AddSavePortConfigAction(UnityAction action)
        {
            buttonSaveConfig.onClick.AddListener(action);
        }

        public void AddOpenGuideConfigAction(UnityAction action)
        {
            buttonOpenGuide.onClick.AddListener(action);
        }

        public void AddGameAddButtonAction(UnityAction action)
        {
            buttonAdd.onClick.AddListener(action);
        }

        public void AddGameRemoveButtonAction(UnityAction action)
        {
            ButtonRemove.onClick.AddListener(action);
        }

        public void AddGamePatchAction(UnityAction action)
        {
            buttonPatch.onClick.AddListener(action);
        }

        /// <summary>
        /// Wraps the caller's action so it receives the toggle's new bool state.
        /// </summary>
        public void Add360HzAction(UnityAction<bool> action)
        {
            button360Hz.AddToToggleButtonDelegate(state => action(state));
        }

        public void AddInstallButtonAction(Action<GameSettingItemHandler> action)
        {
            this.installButtonActions.Add(action);
        }

        public void AddUninstallButtonAction(Action<GameSettingItemHandler> action)
        {
            this.uninstallButtonActions.Add(action);
        }

        public void AddPathUpdateAction(Action<GameSettingItemHandler> action)
        {
            this.pathUpdatedActions.Add(action);
        }

        public void AddDriveSetupEnableAction(Action<GameSettingItemHandler> action)
        {
            // Passes this row to the callback, so one handler can serve every game row.
            buttonDriveSetupEnable.onClick.AddListener(() => { action(this); });
        }

        public void AddDriveSetupDisableAction(Action<GameSettingItemHandler> action)
        {
            buttonDriveSetupDisable.onClick.AddListener(() => { action(this); });
        }

        public void AddDriveSetupToggleCSVDeleteAction(Action<GameSettingItemHandler, bool> action)
        {
            toggleButtonDeleteCSV.AddToToggleButtonDelegate(state => action(this, state));
        }

        /// <summary>
        /// A negative port clears the field. SetTextWithoutNotify writes the value without firing
        /// the field's change listeners.
        /// </summary>
        public void SetUDPInPortInUI(int port)
        {
            if (port < 0) // Make empty
			{
                inputFieldPortIn.SetTextWithoutNotify(string.Empty);
                return;
            }

            inputFieldPortIn.SetTextWithoutNotify(port.ToString());
        }

        public void SetUDPOutPortsInUI(int port)
        {
            if (port < 0) // Make empty
            {
                inputFieldPortOut.SetTextWithoutNotify(string.Empty);
                return;
            }

            inputFieldPortOut.SetTextWithoutNotify(port.ToString());
        }

        #region Config Folder Section

        public void SetFolderButtonState(bool state)
        {
            buttonFindFolder.gameObject.SetActive(state);
        }

        private void SetupPluginInstallButtons()
        {
            // Runs the registered actions in order and then sets the flag; the visibility of the
            // plugin buttons only changes when something sets PluginInstalled.
            this.buttonInstallPlugin.onClick.AddListener(() =>
            {
                ActionUtil.RunActionListWithArguments(this.installButtonActions, this);
                this.enabledStateChanged = true;
            });
            this.buttonUninstallPlugin.onClick.AddListener(() =>
            {
                ActionUtil.RunActionListWithArguments(this.uninstallButtonActions, this);
                this.enabledStateChanged = true;
            });
        }


        public string folderUserDefineDefault;

        public void SetupGamePathDialog()
        {
            buttonFindFolder.onClick.AddListener(StartFolderUpdate);
            buttonAdd.onClick.AddListener(StartFolderUpdate);
        }

        /// <summary>
        /// Together with the PluginSetup type, this sends StartFolderUpdate to the folder picker.
        /// </summary>
        public bool isFFBPatchGame = false;

        /// <summary>
        /// Both the find-folder and add buttons lead here. Plugin or FFB-patch games open a picker
        /// that starts at the current path, ignore a cancelled (empty) selection and store only the
        /// first folder chosen. Other games only set show-always for the sim, and in both cases the
        /// path actions run afterwards.
        /// </summary>
        private void StartFolderUpdate()
        {
            if (game.gameSettingType == GameSettingType.PluginSetup || isFFBPatchGame)
            {
                FileSelectWrapper.OpenFolderPanelWithAction($"Please select the {game.gameName} root path", game.GameSaveInfo.gamePath, false,
                (string[] newPath) =>
                {
                    if (newPath.Length == 0)
                        return;
                    UpdateGamePath(newPath[0]);
                    ActionUtil.RunActionListWithArguments(this.pathUpdatedActions, this);
                });
            }
            else
            {
                GlobalData.SetShowAlways(game.simID, true);
                ActionUtil.RunActionListWithArguments(pathUpdatedActions, this);
            }
        }

        // input port function
        private void PortInputChangeIn(string input)
        {
            // Starts at -1, so input typed while this sim is running is ignored. An invalid or
            // ignored value falls back to the stored port; for example, typing 5000 while the sim
            // runs with 20777 stored puts 20777 back in the field. With no stored info the field
            // is cleared.
            int inputResult = -1;
            if (this.game.gameSettingType != GameSettingType.PortSetup)
                SetUDPInPortInUI(inputResult);
            if (game.simID != GlobalData.SimRunning)  // Make sure Sim is closed first
                inputResult = GlobalData.PortInputValidate(input);
            if (inputResult < 0)
            {
                UDPInfo normalPort = GlobalData.GetUDPinfo(game.simID);
                if (normalPort != null)
                    inputResult = normalPort.UDP_Port;
            }
            SetUDPInPortInUI(inputResult);

            // The icons are hidden first and then locked, so SetCheckState calls from elsewhere
            // cannot show them again until SaveButtonStateCheck finds a match.
            check.gameObject.SetActive(false);
            checkGray.gameObject.SetActive(false);
            checkChangeNotAllowed = true;

            buttonSaveConfig.interactable = true;
            SaveButtonStateCheck();
        }

        // output port function
        private void PortInputChangeOut(string input)
        {
            // Unlike the In field, this field has no check for a running sim.
            if (this.game.gameSettingType != GameSettingType.PortSetup)
                SetUDPOutPortsInUI(-1);
            int inputResult = GlobalData.PortInputValidate(input);
            if (inputResult < 0)
            {
                List<UDPForwarding> forwardingPort = GlobalData.GetUDPForwardingList(game.simID);
                // An empty field stays -1 and clears the field, which SaveButtonStateCheck counts
                // as a match only when no forwarding entries exist; invalid non-empty text falls
                // back to the first stored forwarding port.
                if (forwardingPort.Count > 0 && input != string.Empty)
                    inputResult = forwardingPort[0].port;
            }
            SetUDPOutPortsInUI(inputResult);

            check.gameObject.SetActive(false);
            checkGray.gameObject.SetActive(false);
            checkChangeNotAllowed = true;

            buttonSaveConfig.interactable = true;
            SaveButtonStateCheck();
        }

        // opens the setup guide website
        private void OpenGuide()
        {
            // Opens game.gameGuidePath with the platform's default handler.
            Application.OpenURL(game.gameGuidePath);
        }

        #endregion

        #region ToolTip

        public void EnableInputToolTip()
        {
            toolTipInput.ShowToolTip();
        }

        public void DisableInputToolTip()
        {
            toolTipInput.HideToolTip();
        }

        public void EnableOutputToolTip()
        {
            toolTipOutput.ShowToolTip();
        }

        public void DisableOutputToolTip()
        {
            toolTipOutput.HideToolTip();
        }

        #endregion
    }

    public class ThreeSixtyHzState
    {
        public bool state;
        public bool activeState;
        public Sim_ID id;
    }
}
