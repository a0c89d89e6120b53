/*
 * Builds one settings row per supported sim from GlobalData, keeps the row handlers in
 * GameSettingItemHandlers and lets other code hook callbacks onto every row. Init must run first:
 * it destroys the old rows, creates new ones from the display-name dictionary, and wires each
 * row's save-port button through a shared list of actions. Most Add methods attach the callback
 * directly to the rows that exist at call time, so they have to be called again after each Init,
 * while save-port actions are kept in SetupSavePortActions and so reach rebuilt rows.
 * SortActiveAndInactiveItemHandlers and UpdateItemHandlerAddAndRemoveButtonStates later refresh
 * row placement and button visibility from each row's state.
 */
using UnityEngine;
using System.Collections.Generic;
using Mediators;
using Race_Hub_Scripts.Services.SimData;
using System;
using System.Linq;
using UnityEngine.Events;

namespace UI.GameSettingItem
{
    public class GameSettingGameHandler : MonoBehaviour
    {
        private List<GameObject> gameSettingItems = new List<GameObject>();
        [SerializeField] private Transform gameSettingItemParent;
        [SerializeField] private Transform gameSettingItemParentInactive;

        /// <summary>
        /// Filled by InstantiateGameItems; when GlobalData returns no display names it keeps its
        /// previous contents and the rows are built from those.
        /// </summary>
        [NonSerialized] public List<GameSettingGame> games = new List<GameSettingGame>();
        /// <summary>
        /// Sims whose rows get legacy mode switched on in SortActiveAndInactiveItemHandlers, and
        /// only while the row is not in the not-detected state.
        /// </summary>
        [SerializeField] public List<Sim_ID> LegacyModeGames = new List<Sim_ID>();
        /// <summary>
        /// Sims listed here get overrideGuideState set and never get guideOnPluginInstall, even
        /// when their guide file exists.
        /// </summary>
        [SerializeField] public List<Sim_ID> OverrideInfoGames = new List<Sim_ID>();

        [SerializeField] private GameObject gameSettingItemPrefab;
        [SerializeField] public List<GameSettingItemHandler> GameSettingItemHandlers = new List<GameSettingItemHandler>();

        public List<GameSettingItemHandler> ItemHandlersActive = new List<GameSettingItemHandler>();
        public List<GameSettingItemHandler> ItemHandlersInactive = new List<GameSettingItemHandler>();

        /// <summary>
        /// Save-port callbacks are stored here rather than on the rows, so they outlive the row
        /// rebuild in Init; each stored action runs once per press, so adding the same action twice
        /// runs it twice.
        /// </summary>
        private List<Action<GameSettingItemHandler>> SetupSavePortActions = new List<Action<GameSettingItemHandler>>();
        
        /// <summary>
        /// Handed to every new row as its folderUserDefineDefault.
        /// </summary>
        private string folderUserDefineDefault = @"c:\";

        /// <summary>
        /// Static, so it is shared by every handler instance; it is false while Init rebuilds and
        /// true once all rows exist and have been reset.
        /// </summary>
        public static bool initialized = false;

        /// <summary>
        ///     Destroys the existing child items, instantiates an item for each game, wires up the save port
        ///     delegates and resets every item to the not detected state.
        /// </summary>
        public void Init()
        {
            // we have to do this because this game game handler gets redrawn.
            initialized = false;
            // Unity's Destroy takes effect at the end of the frame, so the old rows are still
            // children of both parents while the new rows are being created.
            DestroyChildren();

            InstantiateGameItems();

            // Must follow InstantiateGameItems because it walks the freshly filled
            // GameSettingItemHandlers.
            SetupSavePortConfigUnityActionWrapper();

            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                // Every row starts as not detected, so calling SortActiveAndInactiveItemHandlers
                // straight after Init would put all rows under the inactive parent.
                itemHandler.SetGameSettingType(GameSettingType.GameNotDetected);
            }

            initialized = true;
        }

        private void DestroyChildren()
        {
            foreach (Transform child in gameSettingItemParent)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in gameSettingItemParentInactive)
            {
                Destroy(child.gameObject);
            }
        }  

        /// <summary>
        /// Like the other Add methods that loop over GameSettingItemHandlers, this reaches only the
        /// rows present now; rows created by a later Init do not get the action.
        /// </summary>
        public void AddGameInstallPluginButtonActions(Action<GameSettingItemHandler> action)
        {
            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                itemHandler.AddInstallButtonAction(action);
            }
        }

        public void AddGameUninstallPluginButtonActions(Action<GameSettingItemHandler> action)
        {
            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                itemHandler.AddUninstallButtonAction(action);
            }
        }

        public void AddGamePathUpdateActions(Action<GameSettingItemHandler> action)
        {
            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                itemHandler.AddPathUpdateAction(action);
            }
        }

        /// <summary>
        /// Only stores the action; the row hookup is done by SetupSavePortConfigUnityActionWrapper,
        /// so this can be called before or after Init.
        /// </summary>
        public void AddGameSavePortButtonActions(Action<GameSettingItemHandler> action)
        {
            SetupSavePortActions.Add(action);
        }

        public void AddGameAddButtonAction(UnityAction<GameSettingItemHandler> action)
        {
            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                GameSettingItemHandler itemHandlerLocal = itemHandler;
                // The row button passes no argument, so the lambda closes over the row and hands
                // it to the action, which tells the caller which row was pressed.
                itemHandler.AddGameAddButtonAction((() =>
                {
                    action.Invoke(itemHandlerLocal);
                }));
            }
        }

        public void AddGameRemoveButtonAction(UnityAction<GameSettingItemHandler> action)
        {
            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                GameSettingItemHandler itemHandlerLocal = itemHandler;
                itemHandler.AddGameRemoveButtonAction((() =>
                {
                    action.Invoke(itemHandlerLocal);
                }));
            }
        }

        public void AddGamePatchButtonAction(UnityAction<GameSettingItemHandler> action)
        {
            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                GameSettingItemHandler itemHandlerLocal = itemHandler;
                itemHandler.AddGamePatchAction((() =>
                {
                    action.Invoke(itemHandlerLocal);
                }));
            }
        }

        /// <summary>
        /// Only the toggle state is forwarded, so the action cannot tell which row raised it.
        /// </summary>
        public void Add360HzButtonAction(UnityAction<bool> action)
        {
            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                itemHandler.Add360HzAction((state =>
                {
                    action.Invoke(state);
                }));
            }
        }

        /// <summary>
        ///     Attaches an action to each item's drive setup enable button.
        /// </summary>
        /// <param name="action">The action to add</param>
        public void AddGameDriveSetupEnableAction(Action<GameSettingItemHandler> action)
        {
            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                itemHandler.AddDriveSetupEnableAction(action);
            }
        }

        public void AddGameDriveSetupDisableAction(Action<GameSettingItemHandler> action)
        {
            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                itemHandler.AddDriveSetupDisableAction(action);
            }
        }

        /// <summary>
        ///     Attaches an action to each item's drive setup CSV delete toggle.
        /// </summary>
        /// <param name="action">The action to add</param>
        public void AddGameDriveSetupCSVDeleteAction(Action<GameSettingItemHandler, bool> action)
        {
            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                itemHandler.AddDriveSetupToggleCSVDeleteAction(action);
            }
        }

        private void SetupSavePortConfigUnityActionWrapper()
        {
            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                GameSettingItemHandler handler = itemHandler;
                // Each row gets one wrapper that, on press, runs every action in
                // SetupSavePortActions with that row, in the order they were added.
                itemHandler.AddSavePortConfigAction(() =>
                {
                    SavePortConfigUnityActionWrapper(handler);
                });
            }
        }

        private void SavePortConfigUnityActionWrapper(GameSettingItemHandler itemHandler)
        {
            foreach (Action<GameSettingItemHandler> action in SetupSavePortActions)
            {
                action.Invoke(itemHandler);
            }
        }

        private void InstantiateGameItems()
        {
            Dictionary<Sim_ID, string> displayedGamesDictionary =GlobalData.GetSimDisplayNamesDictionary();
            if (displayedGamesDictionary.Count > 0)
            {
                // Re-inserted in display-name order, which is the order the rows are then created
                // in.
                displayedGamesDictionary = displayedGamesDictionary.ToList().OrderBy(pair => pair.Value).ToDictionary(x => x.Key, x => x.Value);
                
                List<GameSettingGame> sceneInstantiatedGameItems = new List<GameSettingGame>();
                foreach (KeyValuePair<Sim_ID, string> kvp in displayedGamesDictionary)
                {
                    var simID = kvp.Key;
                    // Rennsport gets no row.
                    if (!simID.Equals(Sim_ID.Rennsport))
                    {
                        GameSettingGame gameSettingGame = new GameSettingGame
                        {
                            gameName = displayedGamesDictionary[simID],
                            simID = simID,
                            gameSettingType = GlobalData.GetGameSettingType(simID),
                            gameGuidePath = GlobalData.GetInfoPath(simID)
                        };

                        bool fileExists = System.IO.File.Exists(gameSettingGame.gameGuidePath);
                        bool guideNotPopulated = string.IsNullOrEmpty(gameSettingGame.gameGuidePath);
                        bool guideMarkedForOverride = OverrideInfoGames.Contains(gameSettingGame.simID);
                        
                        // guideOnPluginInstall is true only when the path is set, the file exists
                        // and the sim is not in OverrideInfoGames; an existing guide file for a
                        // sim listed in OverrideInfoGames still gives false.
                        if (!fileExists || guideNotPopulated || guideMarkedForOverride)
                        {
                            gameSettingGame.guideOnPluginInstall = false;
                        }
                        else
                        {
                            gameSettingGame.guideOnPluginInstall= true;
                        }

                        gameSettingGame.overrideGuideState = OverrideInfoGames.Contains(gameSettingGame.simID);
                        
                        gameSettingGame.GameSaveInfo.gameName = displayedGamesDictionary[simID];
                        gameSettingGame.GameSaveInfo.gamePath =
                            GlobalData.GetSimInstallationPath(simID);
                        gameSettingGame.userSelectableFolder = true;
                        sceneInstantiatedGameItems.Add(gameSettingGame);
                    }
                }

                // The list is replaced only when there were display names to build from.
                games = sceneInstantiatedGameItems;
            }

            // Handlers from the previous build are dropped before the new rows are added.
            GameSettingItemHandlers.Clear();
            foreach (GameSettingGame game in games)
            {
                // New rows always go under the active parent; SortActiveAndInactiveItemHandlers
                // moves them later.
                GameObject gameSettingItemController =
                    Instantiate(gameSettingItemPrefab, gameSettingItemParent);
                gameSettingItemController.name = "GameSettingItem " + game.gameName;
                var itemHandler = gameSettingItemController.GetComponent<GameSettingItemHandler>();
                itemHandler.SetGame(game);
                itemHandler.folderUserDefineDefault = folderUserDefineDefault;

                var enabledState = GlobalData.GetEnabledState(game.simID);
                var CSVDeleteState = GlobalData.GetAutoDeleteState(game.simID);

                bool isEnabled = enabledState.isEnabled == is_enabled.Enabled;
                bool isCSVDeletedEnabled = CSVDeleteState == is_enabled.Enabled;

                // Exactly one of the two drive-setup buttons is shown: Disable when the sim's
                // stored state is Enabled, Enable otherwise.
                itemHandler.buttonDriveSetupDisable.gameObject.SetActive(isEnabled);
                itemHandler.buttonDriveSetupEnable.gameObject.SetActive(!isEnabled);

                itemHandler.toggleButtonDeleteCSV.SetButtonState(isCSVDeletedEnabled, true);

                is_enabled itemEnabledStateState = GlobalData.GetEnabledState(itemHandler.game.simID).isEnabled;
                // PluginInstalled is only written for plugin-setup sims; for other setting types
                // it is left untouched.
                if (game.gameSettingType == GameSettingType.PluginSetup)
                {
                    itemHandler.PluginInstalled = itemEnabledStateState == is_enabled.Enabled;
                }

                GameSettingItemHandlers.Add(itemHandler);
                gameSettingItems.Add(gameSettingItemController);
            }
        }

        /// <summary>
        /// Both lists are rebuilt from scratch from each row's current setting type, and a
        /// not-detected row always has legacy mode turned off.
        /// </summary>
        public void SortActiveAndInactiveItemHandlers()
        {
            ItemHandlersActive.Clear();
            ItemHandlersInactive.Clear();
            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                if (itemHandler.GameSettingType == GameSettingType.GameNotDetected)
                {
                    ItemHandlersInactive.Add(itemHandler);
                    itemHandler.SetLegacyModeState(false);
                }
                else
                {
                    ItemHandlersActive.Add(itemHandler);

                    itemHandler.SetLegacyModeState(LegacyModeGames.Contains(itemHandler.game.simID));
                }
            }

            // Rows are re-parented only after every row has been classified, so the two containers
            // end up matching the two lists.
            foreach (GameSettingItemHandler itemHandler in ItemHandlersActive)
            {
                itemHandler.transform.SetParent(gameSettingItemParent);
            } 
            foreach (GameSettingItemHandler itemHandler in ItemHandlersInactive)
            {
                itemHandler.transform.SetParent(gameSettingItemParentInactive);
            }
        }

        /// <summary>
        /// For each row, Add is shown only when the sim is neither installed nor marked
        /// show-always, and Remove is shown exactly when it is show-always; pathDict is consulted
        /// only through its keys, for the folder button.
        /// </summary>
        public void UpdateItemHandlerAddAndRemoveButtonStates(Dictionary<Sim_ID, CodemastersDeviceConfig> pathDict)
        {
            foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
            {
                var gameEnabled = GlobalData.IsInstalled(itemHandler.game.simID);
                bool isExistingPatch = pathDict.Keys.Contains(itemHandler.game.simID);
                bool showAlways = GlobalData.GetShowAlways(itemHandler.game.simID);
                itemHandler.SetFolderButtonState(gameEnabled &&
                                                 itemHandler.game.gameSettingType == GameSettingType.PluginSetup |
                                                 isExistingPatch);
                itemHandler.SetAddButtonState(!gameEnabled && !showAlways);
                itemHandler.SetRemoveButtonState(showAlways);
            }
        }
    }
}
