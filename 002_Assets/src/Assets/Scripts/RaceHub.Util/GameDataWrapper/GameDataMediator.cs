using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.Utils;
using DeepCopy;
using Display;
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.CustomGameDataHandlers;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    /// <summary>
    /// Main class that handles the logic for GameData declaration, retrieval, and filtering.
    /// There has to be a mapping for all three of the full shadow dictionary backend enums (KeyShort and FiaFlags, Led_EventNew) in the data mediator scene in the editor.
    /// Custom game data handlers can be declared in code in the _dictCustomGameDataHandlers field.
    /// IMPORTANT: GameDataMediator scene has to be loaded in first for this to work in all scenes.
    /// </summary>
    public class GameDataMediator : SingletonMonoBehaviour<GameDataMediator>
    {
        /// <summary>
        /// Declarations used to convert Game Data Identifiers into backend shadow dictionary enums to get backend data.
        /// </summary>
        [SerializeField]
        private List<SerializableEnumPair<GameDataIdentifier, KeyShort>> listKeyShortMap;
        /// <summary>
        /// Declarations used to convert Game Data Identifiers into backend shadow dictionary enums to get backend data.
        /// </summary>
        [SerializeField]
        private List<SerializableEnumPair<GameDataIdentifier, FIA_Flags>> listFiaFlagMap;
        /// <summary>
        /// Declarations used to convert Game Data Identifiers into backend shadow dictionary enums to get backend data.
        /// </summary>
        [SerializeField]
        private List<SerializableEnumPair<GameDataIdentifier, LED_EventNew>> listLedEventNewMap;
        /// <summary>
        /// GameDataIdentifiers that are driver-specific
        /// </summary>
        [SearchableEnum]
        [SerializeField]
        private List<GameDataIdentifier> driverSpecificIdentifiers;
        /// <summary>
        /// Keyshorts that have deltatime data available
        /// </summary>
        [SearchableEnum]
        [SerializeField]
        private List<GameDataIdentifier>                    listDeltaTimeKeyShorts;
        /// <summary>
        /// GameDataIdentifiers that are compatible with events
        /// </summary>
        [SearchableEnum]
        [SerializeField]
        private List<GameDataIdentifier>                    eventCompatibleIdentifiers;
        /// <summary>
        /// List that contains human-friendly names for declared GameDataIdentifiers.
        /// </summary>
        [SerializeField]
        private List<SerializableKeyValuePair<GameDataIdentifier, LocalizedString>> listGameDataNames;
        /// <summary>
        /// Declarations of custom data handlers, listed here to avoid the use of lookups for custom handlers.
        /// </summary>
        private readonly Dictionary<(GameDataIdentifier, GameDataType), GameDataHandler>                    _dictCustomGameDataHandlers = new ()
        {
            { (GameDataIdentifier.Gear,          GameDataType.Float),  new GameDataHandlerFloatGear() },
            { (GameDataIdentifier.SystemTime,    GameDataType.String), new GameDataHandlerStringSystemTime() },
            { (GameDataIdentifier.TimeLeft,      GameDataType.String), new GameDataHandlerStringTimeLeft() },
            { (GameDataIdentifier.OptimalShiftPoint,      GameDataType.Bool), new GameDataHandlerBoolOsp() },
        };
        /// <summary>
        /// List of data handlers that contain event subscribers - checked every late update to update data and all actions
        /// </summary>
        private readonly List<GameDataHandler>                                  _gameDataHandlersWithSubscriptions = new ();
        /// <summary>
        /// Dictionary of lists of data handlers for specific drivers that contain event subscribers - checked every late update to update data and all actions
        /// </summary>
        private readonly Dictionary<int, List<GameDataHandler>>                 _driverGameDataHandlersWithSubscriptions = new ();

        /// <summary>
        /// Dictionary of GameDataIDs to mapped backend IDs. Private, but instantiated in the Awake method.
        /// </summary>
        private Dictionary<GameDataIdentifier, Enum> _dictGameIdentifierToBackendEnumMap;
        /// <summary>
        /// Dictionary of mapped backend IDs to GameDataIDs. Private, but instantiated in the Awake method.
        /// </summary>
        private Dictionary<Enum, GameDataIdentifier> _dictBackendEnumToGameIdentifierMap;
        /// <summary>
        /// Dictionary that maps which dictionary to get dictionary stuff from based on game data mediator scene.
        /// </summary>
        private readonly Dictionary<Type, GameDataType>                 _gameDataTypeMap = new ()
        {
            { typeof(bool),          GameDataType.Bool },
            { typeof(double),        GameDataType.Double},
            { typeof(CustomDouble),  GameDataType.CustomDouble },
            { typeof(float),         GameDataType.Float },
            { typeof(CustomInt),     GameDataType.CustomInt },
            { typeof(string),        GameDataType.String },
            { typeof(CustomTimes),   GameDataType.Time },
            { typeof(int),           GameDataType.Int }
        };
        /// <summary>
        /// Fast lookup/reference for GDID 
        /// </summary>
        private Dictionary<GameDataIdentifier, bool>            dictDriverIdentifierMap;
        /// <summary>
        /// Contains all GameDataHandler information that applies to the player - use a dictionary instead of having so many fields that clutter up this class!
        /// </summary>
        private Dictionary<GameDataIdentifier, GameDataHandlerString>   driverStringHandlersBaseDict;
        /// <summary>
        /// Contains all GameDataHandler information that applies to the player - use a dictionary instead of having so many fields that clutter up this class!
        /// </summary>
        private Dictionary<GameDataIdentifier, GameDataHandlerFloat>    driverFloatHandlersBaseDict;
        /// <summary>
        /// Contains all GameDataHandler information that applies to the player - use a dictionary instead of having so many fields that clutter up this class!
        /// </summary>
        private Dictionary<GameDataIdentifier, GameDataHandlerBool> driverBoolHandlersBaseDict;
        /// <summary>
        /// Contains all GameDataHandler information that applies to the player - use a dictionary instead of having so many fields that clutter up this class!
        /// </summary>
        private Dictionary<GameDataIdentifier, GameDataHandlerTime> driverTimeHandlersBaseDict;
        /// <summary>
        /// Per-driver copies of the driver-specific string handlers, keyed by driver id.
        /// </summary>
        private Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerString>> dictDriverStringHandlers;
        /// <summary>
        /// Per-driver copies of the driver-specific float handlers, keyed by driver id.
        /// </summary>
        private Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerFloat>> dictDriverFloatHandlers;
        /// <summary>
        /// Per-driver copies of the driver-specific bool handlers, keyed by driver id.
        /// </summary>
        private Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerBool>> dictDriverBoolHandlers;
        /// <summary>
        /// Per-driver copies of the driver-specific time handlers, keyed by driver id.
        /// </summary>
        private Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerTime>> dictDriverTimeHandlers;
        #region Serialized Lists of GameDataHandlers

        /// <summary>
        /// List of string handlers that are used in the GD Mediator scene - new GameDataHandlers must be added here.
        /// </summary>
        [SerializeField]
        private List<GameDataHandlerString> gameDataHandlerString;
        /// <summary>
        /// List of float handlers that are used in the GD Mediator scene - new GameDataHandlers must be added here.
        /// </summary>
        [SerializeField]
        private List<GameDataHandlerFloat>  gameDataHandlerFloat;
        /// <summary>
        /// List of bool handlers that are used in the GD Mediator scene - new GameDataHandlers must be added here.
        /// </summary>
        [SerializeField]
        private List<GameDataHandlerBool>   gameDataHandlerBool;
        /// <summary>
        /// List of time handlers that are used in the GD Mediator scene - new GameDataHandlers must be added here.
        /// </summary>
        [SerializeField]
        private List<GameDataHandlerTime>   gameDataHandlerTime;

        /// <summary>
        /// This returns the mediator's own list, so changes made by callers change the mediator's
        /// data.
        /// </summary>
        public static List<GameDataIdentifier> EventCompatibleIdentifiers => Instance.eventCompatibleIdentifiers;
        
        /// <summary>
        /// These stay null until Awake runs, so reading them earlier throws NullReferenceException.
        /// </summary>
        public static Dictionary<GameDataIdentifier, GameDataHandlerString> DictStringHandlers { get; private set; }
        public static Dictionary<GameDataIdentifier, GameDataHandlerFloat> DictFloatHandlers { get; private set; }
        public static Dictionary<GameDataIdentifier, GameDataHandlerBool> DictBoolHandlers { get; private set; }
        public static Dictionary<GameDataIdentifier, GameDataHandlerTime> DictTimeHandlers { get; private set; }
        
        #endregion
        
        /// <summary>
        /// When a game data event happens, fire it off with the relevant data.
        /// This data will be a gamedataidentifier, and a driver ID. Could contain sim ID too, but this is not currently done.
        /// </summary>
        public static event EventHandler<GameDataEventArgs> GameDataEvent;
        #region Initializing and Awake
        
        /// <summary>
        /// Initial setup for the class. Essentially declares dictionaries that allow lookups for all of the various enums tied to game data.
        /// </summary>
        private void Awake()
        {
            #region Initialize ENUM ID Int Identifiers
            _dictGameIdentifierToBackendEnumMap = new Dictionary<GameDataIdentifier, Enum>();
            // All three maps are merged into one dictionary keyed by GameDataIdentifier. An
            // identifier should be mapped in only one of the three lists.
            DictionaryUtil.AddSerializableEnumPairListToDict(listKeyShortMap,     _dictGameIdentifierToBackendEnumMap);
            DictionaryUtil.AddSerializableEnumPairListToDict(listFiaFlagMap,      _dictGameIdentifierToBackendEnumMap);
            DictionaryUtil.AddSerializableEnumPairListToDict(listLedEventNewMap,  _dictGameIdentifierToBackendEnumMap);

            _dictBackendEnumToGameIdentifierMap = new Dictionary<Enum, GameDataIdentifier>();
            // The reverse map lets backend events be turned into identifiers in OnGameDataEvent
            // and GetGameDataIdentifier.
            DictionaryUtil.AddSerializableEnumPairListToDictReversePair(listKeyShortMap,    _dictBackendEnumToGameIdentifierMap);
            DictionaryUtil.AddSerializableEnumPairListToDictReversePair(listFiaFlagMap,     _dictBackendEnumToGameIdentifierMap);
            DictionaryUtil.AddSerializableEnumPairListToDictReversePair(listLedEventNewMap, _dictBackendEnumToGameIdentifierMap);
            #endregion
         
            #region Initialize Handler Dictionaries
            
            dictDriverStringHandlers = new Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerString>>();
            dictDriverFloatHandlers = new Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerFloat>>();
            dictDriverBoolHandlers = new Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerBool>>();
            dictDriverTimeHandlers = new Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerTime>>();
            
               dictDriverIdentifierMap = new Dictionary<GameDataIdentifier, bool>();
               // Every declared GameDataIdentifier gets an entry here, so the indexer in
               // GetDriverDictAndId never misses for a declared value.
               foreach (var id in (GameDataIdentifier[])Enum.GetValues(typeof(GameDataIdentifier)))
               {
                    dictDriverIdentifierMap[id] = driverSpecificIdentifiers.Contains(id);   
               }

            #endregion
            
            #region Initialize Game Data Handlers
            
            /*
             * Brute-force, in field initialization is not possible to do general maps of dictionaries, so a lot of boilerplate needed to be done.
             * Alternatives were building master dictionaries and types separately, but when pulling actual handling class is required, master map is faster because no type lookup is needed.
             * So, rather than storing multiple copies of the same game data dictionary, which are only 1-1 mappings, make a master dictionary that can be lookup up quickly.
             */
            DictStringHandlers = gameDataHandlerString.ToDictionary(x => x.DataIdentifier);
            // ToDictionary throws ArgumentException on a duplicate DataIdentifier, which stops the
            // rest of Awake. Each identifier may appear at most once per inspector handler list.
            DictFloatHandlers = gameDataHandlerFloat.ToDictionary(x => x.DataIdentifier);
            DictBoolHandlers = gameDataHandlerBool.ToDictionary(x => x.DataIdentifier);
            DictTimeHandlers = gameDataHandlerTime.ToDictionary(x => x.DataIdentifier);

            driverStringHandlersBaseDict = new Dictionary<GameDataIdentifier, GameDataHandlerString>();
            driverFloatHandlersBaseDict = new Dictionary<GameDataIdentifier, GameDataHandlerFloat>();
            driverBoolHandlersBaseDict = new Dictionary<GameDataIdentifier, GameDataHandlerBool>();
            driverTimeHandlersBaseDict = new Dictionary<GameDataIdentifier, GameDataHandlerTime>();
            // The base dictionaries hold the same instances as the static dictionaries and serve
            // as templates for the per-driver copies. An identifier with handlers in several type
            // lists ends up in several base dictionaries.
            foreach (var identifier in driverSpecificIdentifiers)
            {
                if (DictStringHandlers.TryGetValue(identifier, out var foundString))
                {
                    driverStringHandlersBaseDict[identifier] = foundString;
                }

                if (DictBoolHandlers.TryGetValue(identifier, out var foundBool))
                {
                    driverBoolHandlersBaseDict[identifier] = foundBool;
                }

                if (DictFloatHandlers.TryGetValue(identifier, out var foundFloat))
                {
                    driverFloatHandlersBaseDict[identifier] = foundFloat;
                }

                if (DictTimeHandlers.TryGetValue(identifier, out var foundTime))
                {
                    driverTimeHandlersBaseDict[identifier] = foundTime;
                }
            }
            
            SetupCustomGameDataHandlers();
            // This must run after SetupCustomGameDataHandlers, because the custom handlers only
            // get their identifier and DataType there. Both are needed for the backend lookup and
            // for the error suppression in IdentifyBackendEnumForGameHandlerEnumerable.
            IdentifyBackendEnumsForAllGameDataHandlers();

            #endregion
        }
        
        /// <summary>
        /// Subscribe events to this class so it knows when to reset game data and quit out, into the relevant methods.
        /// </summary>
        private void Start()
        {
            // These subscriptions last until QuitAction removes them at application quit.
            GlobalData.SimRunningChangedEvent += OnGlobalDataOnSimRunningChangedEvent;
            GlobalSimData.CarNameChangedEvent += OnGlobalSimDataOnCarNameChangedEvent;
            ApplicationQuitManager.AddApplicationQuitAction(QuitAction);
        }
        #endregion
        
        #region Subscribers and Events
        /// <summary>
        /// A car change resets all game data, the same as a sim change.
        /// </summary>
        private void OnGlobalSimDataOnCarNameChangedEvent(object sender, string s)
        {
            //IMPORTANT: Even though I'm pretty sure this fixes issues with not having up-to-date data after switching track scenes, keep an eye on it.
            GameDataHandler.OnResetGamedataEvent();
        }

        private void OnGlobalDataOnSimRunningChangedEvent(object sender, Sim_ID id)
        {
            GameDataHandler.OnResetGamedataEvent();
        }
        
        /// <summary>
        /// Every game frame, process handlers with subscriptions that are still dirty - to catch race hub subscribers that change more than once per frame.
        /// The actual backend dictionaries aren't cleared until the next update so this works, even though it's called later in the frame.
        /// </summary>
        private void LateUpdate()
        {
            // Polling has to come before the reset. That way handlers already read earlier this
            // frame are skipped, and every flag starts clear for the next frame.
            HandleNonUpdatedDataHandlersWithSubscriptions();
            ResetAllGameDataHandlerDirtyFlags();
        }
        
        /// <summary>
        /// Method to notify the handlers of the application quitting and unsubscribe from events.
        /// </summary>
        private void QuitAction()
        {
            GameDataHandler.OnApplicationQuit();
            // This unsubscribes exactly the handlers added in Start.
            GlobalData.SimRunningChangedEvent -= OnGlobalDataOnSimRunningChangedEvent;
            GlobalSimData.CarNameChangedEvent -= OnGlobalSimDataOnCarNameChangedEvent;
        }
        
        #endregion
        
        #region Awake Methods

        /// <summary>
        /// Set the identifier and type of the predefined custom game data handlers declared in this class.
        /// </summary>
        private void SetupCustomGameDataHandlers()
        {
            foreach (var checkedPair in _dictCustomGameDataHandlers)
            {
                // The tuple key is the only source of a custom handler's identifier and type, so
                // the key must match the handler.
                checkedPair.Value.SetDataIdentifier(checkedPair.Key.Item1);
                checkedPair.Value.DataType = checkedPair.Key.Item2;
            }
        }
        #endregion
        
        #region Handler Calling

        /// <summary>
        /// Go through all handlers that are contained in the subscription lists, and get updates on their data if that data hasn't been otherwise set.
        /// Check if any are dirty - meaning they had their event triggered more than once, running through scene changes of another issue.
        /// </summary>
        private void HandleNonUpdatedDataHandlersWithSubscriptions()
        {
            // While no sim runs, nothing is polled, but LateUpdate still resets the dirty flags.
            if (GlobalData.IsASimRunning)
            {
                foreach (var handler in _gameDataHandlersWithSubscriptions)
                {
                    // Handlers already read this frame through a getter are skipped, so each
                    // subscribed handler is fetched at most once more here.
                    if (!handler.DataChangedThisFrame)
                    {
                        GetGameDataForHandler(handler, DictEnums.DEFAULT, false, -1);
                    }
                }

                foreach (var driverDictPair in _driverGameDataHandlersWithSubscriptions)
                {
                    foreach (var handler in driverDictPair.Value)
                    {
                        if (!handler.DataChangedThisFrame)
                        {
                            // Driver handlers are polled with the driver id they were subscribed
                            // under.
                            GetGameDataForHandler(handler, DictEnums.DEFAULT, true, driverDictPair.Key );
                        }
                    }
                }
            }
        }
        #endregion
        #region Data Acquisition
        /// <summary>
        /// A driverId of -1 means the player. If there is no player id, the result is -1 and the
        /// call fails.
        /// </summary>
        private static bool GetDriverId(int driverId, out int idActual)
        {
            if (driverId == -1)
            {
                idActual = GlobalSimData.GetPlayerID() ?? -1;
            }
            else
            {
                // Ids from 0 up to and including the driver count are accepted. With 20 drivers,
                // driverId 20 passes, while 21 becomes -1 and fails. A negative id other than -1,
                // such as -5, is kept as -5 and fails the check below.
                idActual = driverId <= GlobalSimData.GetDriversCount() ? driverId : -1;
            }

            return idActual > -1;
        }
        private static (bool success, Dictionary<GameDataIdentifier, T> driverDict) GetDriverDictAndId<T>(int driverId, out int idActual, Dictionary<GameDataIdentifier, T> baseDictionary, IDictionary<int, Dictionary<GameDataIdentifier, T>> driverDictionaries, GameDataIdentifier id) where T : GameDataHandler
        {
            // Identifiers not listed in driverSpecificIdentifiers never resolve a driver, so they
            // always use the shared handler dictionaries whatever driverId is passed.
            if (!Instance.dictDriverIdentifierMap[id])
            {
                idActual = -1;
                return (false, null);
            }
            if (!GetDriverId(driverId, out idActual))
            {
                return (false, null);
            }

            if (!driverDictionaries.ContainsKey(idActual))
            {
                // Per-driver dictionaries are built lazily. The first request for a driver id
                // builds its dictionary from the base dictionary through DeepCopier, and later
                // requests reuse that same dictionary.
                driverDictionaries[idActual] = DeepCopier.Copy(baseDictionary);
            }
            return (true, driverDictionaries[idActual]);
        }       
        private static bool IdentifyAndUpdateGameDataHandler<T>(
            int    driverId, 
            GameDataIdentifier id, 
            DictEnums              dictionary,
            GameDataType                        gameDataType,
            Dictionary<GameDataIdentifier, T>       nonDriverDict,
            Dictionary<GameDataIdentifier, T>       baseDriverDict,
            IDictionary<int, Dictionary<GameDataIdentifier, T>>       driverDictionaries,
            out T dataHandler
            ) where T : GameDataHandler, new()
        {
            var customHandlerChecked = Instance._dictCustomGameDataHandlers.TryGetValue((id, gameDataType), out var customHandler);
            dataHandler = null;

            var foundDriverDict = GetDriverDictAndId(driverId, out var idActual, baseDriverDict, driverDictionaries, id);
            // isDriver stays false for custom handlers, so they never read per-driver data.
            var isDriver = false;
            // Don't try to remake the custom handler - this was done in the data mediator's awake.
            if (customHandlerChecked)
            {
                // The custom handler registered under (id, gameDataType) must derive from T for
                // that type, or this cast throws InvalidCastException. For example,
                // GameDataHandlerFloatGear must be a GameDataHandlerFloat. Custom handlers skip
                // the sim-running check and the driver lookup, so the same instance answers for
                // every driver.
                dataHandler = (T)customHandler;
            }
            else
            {
                isDriver = foundDriverDict.success;
                Dictionary<GameDataIdentifier, T> dictTemp;
                if (isDriver)
                {
                    dictTemp = foundDriverDict.driverDict;
                }
                else
                {
                    dictTemp = nonDriverDict;
                }
                // Handlers are exclusively declared in the inspector, with the names being the GameDataIdentifiers
                // Because of this, there must be some kind of link. This explains why the handlers are stored in dictionaries, not just declared individually.
                // Internally, there are more and more complicated  dictionary containing various information that is identified by data type and / or driver id.
                // The external ones, however, are always 1:1 Game identifier - handler mappings that contain all relevant handler info.
                // To facilitate this, some if statements check if certain dictionaries contain certain identifiers, adding new handlers if they don't already exist.
                if (!dictTemp.ContainsKey(id))
                {
                    // A missing handler is created, mapped and stored in dictTemp. dictTemp may be
                    // one of the static DictXHandlers or a driver's dictionary, so these
                    // dictionaries grow at runtime beyond what the inspector lists hold.
                    var temp = new T();
                    temp.SetDataIdentifier(id);
                    Instance.IdentifyBackendEnumForGameDataHandler(temp);
                    dictTemp[id] = temp;
                    dataHandler = temp;
                }

                // The new handler stays registered even when no sim is running. Only the data
                // fetch is skipped, and the caller gets its default value.
                if (!GlobalData.IsASimRunning) 
                    return false;
                dataHandler = dictTemp[id];
            }

            if (dataHandler.BackendEnum == null)
                return false;
            // A handler already read this frame is not fetched again until LateUpdate resets its
            // flags.
            if (!dataHandler.DataChangedThisFrame)
            {
                // idActual is -1 for identifiers that are not driver-specific. It only matters on
                // the DRIVERDELTADICT path.
                Instance.GetGameDataForHandler(dataHandler, dictionary, isDriver, idActual);
            }
            return true;
        }
        /// <summary>
        /// Attempt to get string game data for a given GameDataIdentifier from the data mediator.
        /// This should also sends the given value to all subscribers whose events have been triggered - they will receive a copy of this data type and value BEFORE the getter is finished.
        /// </summary>
        /// <param name="id">Game Data Identifier, listed in enums.</param>
        /// <param name="dictionary">Game Data Dictionary. The choice is so you can select whether to get standard game data, or game data from a delta-time trigger etc. </param>
        /// <param name="driverId"></param>
        /// <returns>If successful, the UI-friendly game data. Otherwise, returns an empty string.</returns>
        public static string GetGameDataString(GameDataIdentifier id, DictEnums dictionary = DictEnums.DEFAULT, int driverId = -1)
        {
            // On failure the caller gets an empty string, not null.
            return IdentifyAndUpdateGameDataHandler(driverId, id, dictionary, GameDataType.String, DictStringHandlers,
                Instance.driverStringHandlersBaseDict, Instance.dictDriverStringHandlers,
                out var tempHandler)
                ? tempHandler.GetUIFriendlyGameData()
                : string.Empty;
        }

        /// <summary>
        /// Attempt to get float game data for a given GameDataIdentifier from the data mediator.
        /// This should also sends the given value to all subscribers whose events have been triggered - they will receive a copy of this data type and value BEFORE the getter is finished.
        /// </summary>
        /// <param name="id">Game Data Identifier, listed in enums.</param>
        /// <param name="dictionary">Game Data Dictionary. The choice is so you can select whether to get standard game data, or game data from a delta-time trigger etc. </param>
        /// <param name="driverId"></param>
        /// <returns>If successful, the UI-friendly game data. Otherwise, returns 0.</returns>
        public static float GetGameDataFloat(GameDataIdentifier id, DictEnums dictionary = DictEnums.DEFAULT, int driverId = -1)
        {
            // On failure the caller gets 0, which cannot be told apart from a real zero reading.
            return IdentifyAndUpdateGameDataHandler(driverId, id, dictionary, GameDataType.Float, DictFloatHandlers,
                Instance.driverFloatHandlersBaseDict, Instance.dictDriverFloatHandlers,
                out var tempHandler)
                ? tempHandler.GetUIFriendlyGameData()
                : 0;
        }

        /// <summary>
        /// Attempt to get bool game data for a given GameDataIdentifier from the data mediator.
        /// This should also sends the given value to all subscribers whose events have been triggered - they will receive a copy of this data type and value BEFORE the getter is finished.
        /// </summary>
        /// <param name="id">Game Data Identifier, listed in enums.</param>
        /// <param name="dictionary">Game Data Dictionary. The choice is so you can select whether to get standard game data, or game data from a delta-time trigger etc. </param>
        /// <param name="driverId"></param>
        /// <returns>If successful, the UI-friendly game data. Otherwise, returns false.</returns>
        public static bool GetGameDataBool(GameDataIdentifier id, DictEnums dictionary = DictEnums.DEFAULT, int driverId = -1)
        {
            return IdentifyAndUpdateGameDataHandler(driverId, id, dictionary, GameDataType.Bool, DictBoolHandlers,
                       Instance.driverBoolHandlersBaseDict, Instance.dictDriverBoolHandlers,
                       out var tempHandler) && tempHandler.GetUIFriendlyGameData();
        }

        /// <summary>
        /// Attempt to get time game data for a given GameDataIdentifier from the data mediator.
        /// This should also sends the given value to all subscribers whose events have been triggered - they will receive a copy of this data type and value BEFORE the getter is finished.
        /// </summary>
        /// <param name="id">Game Data Identifier, listed in enums.</param>
        /// <param name="dictionary">Game Data Dictionary. The choice is so you can select whether to get standard game data, or game data from a delta-time trigger etc. </param>
        /// <param name="driverId"></param>
        /// <returns>If successful, the UI-friendly game data. Otherwise, returns default times.</returns>
        public static CustomTimes GetGameDataTime(GameDataIdentifier id, DictEnums dictionary = DictEnums.DEFAULT, int driverId = -1)
        {
            // On failure the caller gets a new CustomTimes rather than null.
            return IdentifyAndUpdateGameDataHandler(driverId, id, dictionary, GameDataType.Time, DictTimeHandlers,
                Instance.driverTimeHandlersBaseDict, Instance.dictDriverTimeHandlers,
                out var tempHandler)
                ? tempHandler.GetUIFriendlyGameData() 
                : new CustomTimes();
        }
        /// <summary>
        /// Attempts to set appropriate game data for a game data handler by using the backend enum for the handler and identifying it's data type.
        /// The handler can and usually will be updated again if it's method is called again due to something in the shadow dictionaries getting updated, causing the game data's action to run again.
        /// This is also when subscribers get their events.
        /// </summary>
        /// <param name="dataHandler">Handler to be set with the most up-to-date game data.</param>
        /// <param name="dictionary">Type of dictionary to get game data from, currently only one option was needed: delta time dictionaty</param>
        /// <param name="driverId"></param>
        private void GetGameDataForHandler(GameDataHandler dataHandler, DictEnums dictionary, bool isDriver = false, int driverId = 0)
        {
            // Handlers without a backend enum are never read.
            if (dataHandler.BackendEnum == null) return;
            // this data cannot come from the encapsulated object shadow dictionaries
            if (dictionary == DictEnums.DRIVERDELTADICT)
            {
                // The delta dictionary request is checked before isDriver, so it applies to driver
                // and non-driver handlers alike. Unboxing BackendEnum to KeyShort throws
                // InvalidCastException if the handler is mapped to FIA_Flags or LED_EventNew, so
                // DRIVERDELTADICT may only be used with KeyShort-mapped identifiers.
                var data = GlobalSimData.GetValue_Drivers_DeltaDictionary(driverId, (KeyShort)dataHandler.BackendEnum);
                if (!IdentifyGameDataTypeForHandler(data, dataHandler)) return;
                SetObjectBasedOnGameDataHandlerDataType(data, dataHandler);
                return;
            }
            if (isDriver)
            {
                GetDriverGameDataForDataHandler(dataHandler, driverId);
                return;
            }
            var type = dataHandler.BackendEnum.GetType();
            object data2 = null;
            // Only keyshort requires dictionary disambiguation sometimes
            // Not all game data has dictionary disambiguation, such as driver name keyshorts, drivers can never have more than one name unlike delta time.
            if (type == typeof(KeyShort)) 
            {
                // Identifiers listed as delta-time keyshorts are read only from the delta
                // dictionary, never from the data or info dictionaries.
                if (listDeltaTimeKeyShorts.Contains(dataHandler.DataIdentifier))
                {
                    data2 = GlobalSimData.GetValue_DeltaDictionary((KeyShort) dataHandler.BackendEnum);
                }
                else
                {
                    // need to favor data dictionary over info dictionary since info dictionary now holds historical "previous" values, not just the one previous value
                    // so we only use values from the info dictionary if the data dictionary is null
                    data2 = GlobalSimData.GetValue_DataDictionary((KeyShort)dataHandler.BackendEnum) ?? 
                            GlobalSimData.GetValue_Player_InfoDict((KeyShort)dataHandler.BackendEnum);
                }
            }
            // other enums have no disambiguation, just grab the right object
            else if (type == typeof(LED_EventNew))
                data2 = GlobalSimData.GetValue_LedDictionary((LED_EventNew) dataHandler.BackendEnum);
            else if (type == typeof(FIA_Flags))
                 data2 = GlobalSimData.GetValue_FlagDictionary((FIA_Flags) dataHandler.BackendEnum);
            // A backend enum of any other type leaves data2 null. The handler is then marked
            // Unknown and nothing is set.
            if (!IdentifyGameDataTypeForHandler(data2, dataHandler)) return;
            SetObjectBasedOnGameDataHandlerDataType(data2, dataHandler);
        }
        private void GetDriverGameDataForDataHandler(
            GameDataHandler dataHandler, int driverId)
        {
            // Only KeyShort has per-driver data. Handlers mapped to other enum types are left
            // unchanged for drivers.
            if (dataHandler.BackendEnum.GetType() == typeof(KeyShort))
            {
                var data = GlobalSimData.GetValue_Drivers_InfoDict(driverId,
                    (KeyShort) dataHandler.BackendEnum);
                if (!IdentifyGameDataTypeForHandler(data, dataHandler)) return;
                SetObjectBasedOnGameDataHandlerDataType(data, dataHandler);
            }
        }
        
        /// <summary>
        /// Call the appropriate method to set game data for a handler based on it's type.
        /// </summary>
        /// <param name="data">The game data to be set</param>
        /// <param name="dataHandler">The handler where the game data is to be set</param>
        private void SetObjectBasedOnGameDataHandlerDataType(object data, GameDataHandler dataHandler)
        {
            // Null data leaves the handler's previous value in place.
            if (data == null)
            {
                return;
            }
            switch (dataHandler.DataType)
            {
                case GameDataType.Float:
                    dataHandler.HandleNewFloat((float)data);
                    break;
                case GameDataType.String:
                    dataHandler.HandleNewString((string)data);
                    break;
                case GameDataType.Bool:
                    dataHandler.HandleNewBool((bool)data);
                    break;
                case GameDataType.Time:
                    dataHandler.HandleNewTime((CustomTimes)data);
                    break;
                case GameDataType.Double:
                    dataHandler.HandleNewDouble((double)data);
                    break;
                case GameDataType.CustomDouble:
                    dataHandler.HandleNewDouble((CustomDouble)data);
                    break;
                case GameDataType.CustomInt:
                    dataHandler.HandleNewCustomInt((CustomInt)data);
                    break;
                case GameDataType.Int:
                    dataHandler.HandleNewInt((int)data);
                    break;
                // Unknown is set when the fetched data was null or unmatched. Reaching here means
                // no cast is defined for the type.
                case GameDataType.Unknown:
                default:
                    ErrorInformer.AddErrorWithTrace(
                        $"Game Data Type does not have a defined cast | {dataHandler}");
                    break;
            }
        }
        /// <summary>
        /// Identify the game data type of the given data object and set it on the handler.
        /// </summary>
        /// <param name="data">The game data whose type is identified</param>
        /// <param name="dataHandler">The handler that receives the identified data type</param>
        /// <returns>True if the data type was identified, false otherwise.</returns>
        private bool IdentifyGameDataTypeForHandler(object data, GameDataHandler dataHandler)
        {
            if (data == null)
            {
                dataHandler.DataType = GameDataType.Unknown;
                return false;
            }
            var type = data.GetType();

            if (!_gameDataTypeMap.TryGetValue(type, out var dataType))
            {
                ErrorInformer.AddErrorMessage(
                    "Unknown sim data object type: " + type.Name + " | Game Data Map may need an update. "
                    + dataHandler.DataIdentifier);
                return false;
            }

            // The handler's DataType is set from the runtime type of the data, not from the
            // handler class, and it overwrites whatever was there before, including the type
            // SetupCustomGameDataHandlers gave a custom handler. A GameDataHandlerString fed a
            // boxed float is switched to Float and routed to HandleNewFloat. The lookup is an
            // exact type match, so a boxed long or a subclass of CustomDouble is not found; in
            // that case an error is logged and DataType is left as it was.
            dataHandler.DataType = dataType;
            return true;
        }
        
        /// <summary>
        /// Map the game data handlers to their relevant dictionaries by game data id.
        /// </summary>
        private void IdentifyBackendEnumsForAllGameDataHandlers()
        {
            
            IdentifyBackendEnumForGameHandlerEnumerable(DictStringHandlers.Values);
            IdentifyBackendEnumForGameHandlerEnumerable(DictFloatHandlers.Values);
            IdentifyBackendEnumForGameHandlerEnumerable(DictBoolHandlers.Values);
            IdentifyBackendEnumForGameHandlerEnumerable(DictTimeHandlers.Values);
            IdentifyBackendEnumForGameHandlerEnumerable(_dictCustomGameDataHandlers.Values);
            foreach (var custom in _dictCustomGameDataHandlers)
            {
                if (custom.Value.BackendEnum == null)
                {
                    // This fallback gives custom handlers without an inspector mapping a non-null
                    // BackendEnum, so they pass the null checks in
                    // IdentifyAndUpdateGameDataHandler and GetGameDataForHandler. Their
                    // shadow-dictionary reads then go through KeyShort.Gear.
                    custom.Value.BackendEnum = KeyShort.Gear;
                }
            }
        }

        /// <summary>
        /// Maps game data handlers to their relevant dictionaries of a specific type by enum. Types are currently: float, string, bool and time.
        /// </summary>
        /// <param name="dataHandlers">Game Data Handlers of a specific type in backend-enum form, not game form.</param>
        private void IdentifyBackendEnumForGameHandlerEnumerable(IEnumerable<GameDataHandler> dataHandlers)
        {
            foreach (var dataHandler in dataHandlers)
            {
                // The mapping call runs first and sets BackendEnum when one exists. The error is
                // only logged when there is no mapping and the handler is not one of the custom
                // handlers.
                if (!IdentifyBackendEnumForGameDataHandler(dataHandler) &&
                    !_dictCustomGameDataHandlers.ContainsKey((
                        dataHandler.DataIdentifier, dataHandler.DataType)))
                {
                    ErrorInformer.AddErrorMessage("No backend enum found for data handler with IDs: " +
                                                  $"{dataHandler.DataIdentifier} | {dataHandler.DataType}");
                }
            }
        }

        /// <summary>
        /// Set the backend id enum pulled from the inspector map for the relevant shadow dictionaries on the given handler.
        /// </summary>
        /// <param name="dataHandler"></param>
        /// <returns>True if a backend enum was found for the handler's identifier.</returns>
        private bool IdentifyBackendEnumForGameDataHandler(GameDataHandler dataHandler)
        {
            // On a miss the handler's BackendEnum is left as it was.
            if (!_dictGameIdentifierToBackendEnumMap.TryGetValue(dataHandler.DataIdentifier,
                out var tempEnum)) return false;
            dataHandler.BackendEnum = tempEnum;
            return true;
        }

        #endregion
        
        #region Miscellaneous
        /// <summary>
        /// Reset all the dirty flags - for all gamedataHandlers, every frame.
        /// </summary>
        public static void ResetAllGameDataHandlerDirtyFlags ()
        {
            ResetAllGameDataHandlerDirtyFlagsForEnumerable(DictStringHandlers.Values);
            ResetAllGameDataHandlerDirtyFlagsForEnumerable(DictFloatHandlers.Values);
            ResetAllGameDataHandlerDirtyFlagsForEnumerable(DictBoolHandlers.Values);
            ResetAllGameDataHandlerDirtyFlagsForEnumerable(DictTimeHandlers.Values);
            // Custom handlers are reset here as well, since they are not in the static
            // dictionaries unless also listed in the inspector.
            ResetAllGameDataHandlerDirtyFlagsForEnumerable(Instance._dictCustomGameDataHandlers.Values);
            // Per-driver copies are separate instances, so their flags need their own reset.
            foreach (var stringDictDriver in Instance.dictDriverStringHandlers.Values)
            {
                ResetAllGameDataHandlerDirtyFlagsForEnumerable(stringDictDriver.Values);
            }
            foreach (var floatDictDriver in Instance.dictDriverFloatHandlers.Values)
            {
                ResetAllGameDataHandlerDirtyFlagsForEnumerable(floatDictDriver.Values);
            }
            foreach (var boolDictDriver in Instance.dictDriverBoolHandlers.Values)
            {
                ResetAllGameDataHandlerDirtyFlagsForEnumerable(boolDictDriver.Values);
            }
            foreach (var timeDictDriver in Instance.dictDriverTimeHandlers.Values)
            {
                ResetAllGameDataHandlerDirtyFlagsForEnumerable(timeDictDriver.Values);
            }
        }
        /// <summary>
        /// Does the actual handler looping (in many lines of code) done by ResetAllGameDataHandlerDirtyFlags().
        /// </summary>
        /// <param name="dataHandlers"></param>
        private static void ResetAllGameDataHandlerDirtyFlagsForEnumerable(
            IEnumerable<GameDataHandler> dataHandlers)
        {
            foreach (var checkedHandler in dataHandlers)
            {
                checkedHandler.ResetDataStates();
            }
        }
        #region Game Identifier Stuff
        public static void OnGameDataEvent(Enum backendId, int driverId)
        {
            // An unmapped backend enum logs an error, and no event is raised.
            if (!Instance._dictBackendEnumToGameIdentifierMap.TryGetValue(backendId, out var id))
            {
                ErrorInformer.AddErrorWithTrace(
                    "Unknown backend enum used for game data event: " + backendId);
                return;
            }
            GameDataEventArgs args = new(){DriverId = driverId, Id = id};
            // The sender is the mediator instance. With no subscribers, this does nothing.
            GameDataEvent?.Invoke(Instance, args);
        }
        
        public static void FlipGameDataBool(GameDataIdentifier id)
        {
            // Flipping is only allowed while the Test sim is running; otherwise this does nothing.
            if (GlobalData.SimRunning != Sim_ID.Test)
            {
                return;
            }

            // This indexer throws KeyNotFoundException for an identifier without a backend
            // mapping.
            var backendId = Instance._dictGameIdentifierToBackendEnumMap[id];
            // The current value is read through the normal getter, and its negation is written
            // into the shadow dictionary that matches the backend enum's type. The handler is not
            // written to directly.
            var valCurrent = GetGameDataBool(id);

            if (backendId.GetType() == typeof(LED_EventNew))
            {
                GlobalSimData.AddorUpdate_LedDictionary((LED_EventNew) backendId, !valCurrent);
            }
            else if (backendId.GetType() == typeof(FIA_Flags))
            {
                GlobalSimData.AddorUpdate_FlagDictionary((FIA_Flags) backendId, !valCurrent);
            }
            else if (backendId.GetType() == typeof(KeyShort))
            {
                GlobalSimData.AddorUpdate_DataDictionary((KeyShort) backendId, !valCurrent);
            }
        }
        
        /// <summary>
        /// Returns the game data identifier from the given enum.
        /// </summary>
        /// <param name="val"></param>
        /// <param name="suppressErrors"></param>
        /// <returns></returns>
        public static GameDataIdentifier GetGameDataIdentifier(Enum val, bool suppressErrors = false)
        {
            // When the lookup misses, GameDataIdentifier.None is returned, with or without an
            // error logged.
            if (Instance._dictBackendEnumToGameIdentifierMap.TryGetValue(val, out var retVal)) return retVal;
            if (!suppressErrors) ErrorInformer.AddErrorWithTrace(
                $"Game Data Mediator game identifier map has no entry for {val}");
            return GameDataIdentifier.None;
        }

        /// <summary>
        /// Returns the human-friendly name from the given game data ID.
        /// </summary>
        /// <param name="identifier">Game data ID, which are listed out in enums.</param>
        /// <returns>Human friendly name. Can be null if none is found, an error case that should be avoided.</returns>
        public static LocalizedString GetGameDataIdentifierHumanFriendlyName(
            GameDataIdentifier identifier)
        {
            LocalizedString localizedString = null;
            // The loop does not break, so when an identifier is listed more than once, the last
            // entry wins.
            foreach (var serializedString in Instance.listGameDataNames)
            {
                if (serializedString.Key == identifier) {
                    localizedString = serializedString.Value;
                }
            }
            // A missing name is logged and null is returned, so callers must handle null.
            if (localizedString == null)
            {
                ErrorInformer.AddErrorMessage("Attempted to get human friendly name for Game Data Identifier " +
                                              identifier + ", but didn't find any. Did you add the name to the listGameDataNames?");
            }
            return localizedString;
        }

        public static string GetGameDataIdentifierHumanFriendlyNameAsString(GameDataIdentifier identifier)
        {
            var nameString = string.Empty;
            var localizedName = GetGameDataIdentifierHumanFriendlyName(identifier);
            // When no name is found, the result is an empty string.
            if (localizedName != null)
            {
                nameString = localizedName.GetLocalizedString();
            }

            return nameString;
        }
        /// <summary>
        /// Convert between the game data identifiers and keyshort backend dictionary ids enums. Used for deltatime.
        /// </summary>
        /// <param name="identifier">Game data identifier</param>
        /// <returns>Keyshort shadow dictionary enum.</returns>
        public static KeyShort GetKeyShortFromGameDataIdentifier(GameDataIdentifier identifier)
        {
            if (Instance._dictGameIdentifierToBackendEnumMap.TryGetValue(identifier,
                out var keyShort) && keyShort.GetType() == typeof(KeyShort)) return (KeyShort)keyShort;
            // KeyShort.None means not found. It is also returned when the identifier maps to
            // FIA_Flags or LED_EventNew.
            return KeyShort.None;
        }
        /// <summary>
        /// Convert between the game data identifiers and FiaFlag backend dictionary ids enums.
        /// </summary>
        /// <param name="identifier">Game data identifier</param>
        /// <returns>FiaFlag shadow dictionary enum.</returns>
        public static FIA_Flags GetFiaFlagsFromGameDataIdentifier(GameDataIdentifier identifier)
        {
            if (Instance._dictGameIdentifierToBackendEnumMap.TryGetValue(identifier,
                out var keyShort) && keyShort.GetType() == typeof(FIA_Flags)) return (FIA_Flags)keyShort;
            // FIA_Flags.Max is used as the not-found result. It is also returned when the
            // identifier maps to another enum type.
            return FIA_Flags.Max;
        }
        
        #region Event Subscriptions

        public static Action<T> AddSubscriptionToGameDataHandler<T>(GameDataIdentifier identifier, Action<T> action, int driverId = -1)
        {
            if (!GetDictionaryForGameDataTypeAndDriverId<T>(identifier, driverId, out var tempDict))
            {
                return null;
            }
            // The same delegate is returned on success so the caller can keep it for removal; null
            // means the subscription was not added.
            return AddSubscriptionToGenericGameDataHandler(identifier, action, tempDict, driverId) ? action : null;
        }

        private static bool AddSubscriptionToGenericGameDataHandler<T>(GameDataIdentifier identifier, Action<T> action,
            IDictionary<GameDataIdentifier, GameDataHandler> dictionary, int driverId = -1)
        {
            // False when no handler of type T exists for the identifier in the chosen dictionary.
            if (!dictionary.TryGetValue(identifier, out var dataHandler))
            {
                return false;
            }

            dataHandler.AddActionToSubscriptionList(action);
            
            // differentiate list by driver or no driver
            if (driverId == -1 && !Instance._gameDataHandlersWithSubscriptions.Contains(dataHandler))
            {
                // driverId -1 puts the handler in the shared polling list, which is read without
                // driver data.
                Instance._gameDataHandlersWithSubscriptions.Add(dataHandler);
                return true;
            }

            if (driverId != -1 && !Instance._gameDataHandlersWithSubscriptions.Contains(dataHandler))
            {
                // The per-driver polling list is created on the first subscription for that driver
                // id.
                if (!Instance._driverGameDataHandlersWithSubscriptions.ContainsKey(driverId))
                {
                    Instance._driverGameDataHandlersWithSubscriptions[driverId] = new List<GameDataHandler>();
                }

                Instance._driverGameDataHandlersWithSubscriptions[driverId].Add(dataHandler);
                return true;
            }

            // True whenever the action was attached, even if the polling lists were already up to
            // date.
            return true;
        }

        #region Event Unsubcription

        private static bool RemoveSubscriptionFromGameDataHandler<T>(GameDataIdentifier identifier, Action<T> action, int driverId = -1)
        {
            if (!GetDictionaryForGameDataTypeAndDriverId<T>(identifier, driverId, out var tempDict))
            {
                return false;
            }
            //handles the case where no handler exists for the identifier
            if (!tempDict.TryGetValue(identifier, out var dataHandler))
            {
                return false;
            }
            // False when the action was not on the handler's subscription list.
            if (!dataHandler.RemoveActionFromSubscriptionList(action, out var subscriptionListSize))
            {
                return false;
            }

            // A handler stays in its polling list while it still has actions. It is removed only
            // when its last action goes.
            if (subscriptionListSize != 0)
            {
                return true;
            }
            if (driverId == -1)
                Instance._gameDataHandlersWithSubscriptions.Remove(dataHandler);
            else Instance._driverGameDataHandlersWithSubscriptions[driverId].Remove(dataHandler);
            return true;
        }

        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Using the GamedataIdentifier and the type from the explicit generic modifier, find the dictionary that should be used to create or update a game data handler event.
        /// </summary>
        /// <param name="tempDict">Relevant dictionary for the given identifier and data type.</param>
        /// <param name="driverId"></param>
        /// <param name="identifier">Game data ID</param>
        /// <typeparam name="T">A Game data type like string or float.</typeparam>
        /// <returns>True if a dictionary that would be used to store the game data objects was found for the type provided by the generic modifier.
        /// Returns false if the type is unknown or used in an unexpected way.</returns>
        private static bool GetDictionaryForGameDataTypeAndDriverId<T>(
            GameDataIdentifier identifier, int driverId, out IDictionary<GameDataIdentifier,GameDataHandler> tempDict)
        {
            // A type missing from _gameDataTypeMap returns false without logging. Only Float,
            // String, Bool and Time have handler dictionaries; other mapped types such as Double
            // or Int reach the default branch and log an error.
            if (!Instance._gameDataTypeMap.TryGetValue(typeof(T), out var dataType))
            {
                tempDict = null;
                return false;
            }
            switch (dataType)
            {
                case GameDataType.Float:
                    var result = GetDriverDictAndId(driverId, out var id, Instance.driverFloatHandlersBaseDict, Instance.dictDriverFloatHandlers, identifier);
                    var floatDict = result.success ? result.driverDict : DictFloatHandlers;
                    // If the identifier has no handler yet, the matching getter creates and
                    // registers one first, so the copy made on the next line contains it.
                    if (!floatDict.TryGetValue(identifier, out _)) GetGameDataFloat(identifier, DictEnums.DEFAULT, driverId);
                    // ToDictionary builds a new dictionary on every call, so later additions to it
                    // never reach the source. The handler objects themselves are shared, so
                    // subscriptions added through it land on the live handlers.
                    tempDict = floatDict.ToDictionary(pair => pair.Key, pair => (GameDataHandler) pair.Value);
                    return true;
                case GameDataType.String:
                    var resultString = GetDriverDictAndId(driverId, out var idS, Instance.driverStringHandlersBaseDict, Instance.dictDriverStringHandlers, identifier);
                    var stringDict = resultString.success ? resultString.driverDict : DictStringHandlers;
                    if (!stringDict.TryGetValue(identifier, out _)) GetGameDataString(identifier, DictEnums.DEFAULT, driverId);
                    tempDict = stringDict.ToDictionary(pair => pair.Key, pair => (GameDataHandler) pair.Value);
                    return true;
                case GameDataType.Bool:
                    var resultBool = GetDriverDictAndId(driverId, out var idB, Instance.driverBoolHandlersBaseDict, Instance.dictDriverBoolHandlers, identifier);
                    var boolDict = resultBool.success ? resultBool.driverDict : DictBoolHandlers;
                    if (!boolDict.TryGetValue(identifier, out _)) GetGameDataBool(identifier, DictEnums.DEFAULT, driverId);
                    tempDict = boolDict.ToDictionary(pair => pair.Key, pair => (GameDataHandler) pair.Value);
                    return true;
                case GameDataType.Time:
                    var resultTime = GetDriverDictAndId(driverId, out var idT, Instance.driverTimeHandlersBaseDict, Instance.dictDriverTimeHandlers, identifier);
                    var timeDict = resultTime.success ? resultTime.driverDict : DictTimeHandlers;
                    if (!timeDict.TryGetValue(identifier, out _)) GetGameDataTime(identifier, DictEnums.DEFAULT, driverId);
                    tempDict = timeDict.ToDictionary(pair => pair.Key, pair => (GameDataHandler) pair.Value);
                    return true;
                default:
                    ErrorInformer.AddErrorWithTrace(
                        $"Can't add game data handler subscription since no dictionary is specified for type {dataType}");
                    tempDict = null;
                    return false;
            }
        }
        #endregion

    }
}
