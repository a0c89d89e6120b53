/*
 * Singleton that decides when notifications from possibleNotifications spawn, replay and stop.
 * There are three triggers. A GameDataEvent spawns every notification whose identifier matches the
 * event. Each Update polls the BOOL notifications, spawning, idling or replaying them, then checks
 * earlier detections for stops and changes. A profile change clears all notifications and spawns
 * the STRING notifications, recording their values. The two detected lists link each spawn to
 * these later checks.
 */
using System.Collections.Generic;
using Display;
using ProfileManagement;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using ServicesAndManagers;
using UnityEngine;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

public class DisplayNotificationHandler : SingletonMonoBehaviour<DisplayNotificationHandler>
{
    [SerializeField] private List<DisplayNotificationData> possibleNotifications;
    /// <summary>
    /// Identifiers of BOOL notifications that were spawned, appended on each spawn. The list is
    /// checked every frame so each notification can be stopped once its bool goes false.
    /// </summary>
    private List<GameDataWrapper.GameDataIdentifier> boolIdentifiersDetected = new List<GameDataWrapper.GameDataIdentifier>();
    /// <summary>
    /// Identifier and last seen string value for each STRING notification spawned after a profile
    /// change, used as the baseline for change detection.
    /// </summary>
    private List<SerializableKeyValuePair<GameDataWrapper.GameDataIdentifier, string>> stringIdentifiersDetected = new List<SerializableKeyValuePair<GameDataWrapper.GameDataIdentifier, string>>();

    private void Start()
    {
        ProfileManagerHandler.Display.AddProfileChangeAction(OnProfileChanged);
        GameDataMediator.GameDataEvent += OnGameDataEvent;
    }

    private void Update()
    {
        CheckGameDataBools();
        CheckIdentifiersDetected();
    }

    private void OnProfileChanged()
    {
        // Everything is destroyed first, so the string notifications are spawned fresh for the new
        // profile.
        MediatorDisplayLayout.DestroyAllNotifications();
        CheckGameDataStrings();
    }
    
    private void OnGameDataEvent(object sender, GameDataEventArgs gameDataEventArgs)
    {
        foreach (var notification in possibleNotifications)
        {
            // Every entry with a matching identifier spawns, so several configurations for one
            // identifier all appear.
            if (notification.identifier == gameDataEventArgs.Id)
            {
                MediatorDisplayLayout.SpawnDisplayNotification(notification, notification.type);
            }
        }
    }
    private void CheckGameDataBools()
    {
        foreach (var notification in possibleNotifications)
        {
            if (notification.dataType != DisplayNotificationDataType.BOOL)
            { continue; }
            
            // Holds the existing notification for this identifier and type, or null when none
            // exists.
            var isNotificationPlaying = MediatorDisplayLayout.GetNotificationIfExists(notification.identifier, notification.type);
            if (GameDataMediator.GetGameDataBool(notification.identifier, DictEnums.DEFAULT))
            {
                // When the bool is true: with no notification yet, it is spawned and remembered.
                // If a higher-priority one of the same type exists, it drops to idle. If it has
                // ended or never played, its initial state replays. Otherwise it is left alone. A
                // false bool is handled in CheckBoolIdentifiersDetected.
                if (isNotificationPlaying == null)
                {
                    boolIdentifiersDetected.Add(notification.identifier);
                    MediatorDisplayLayout.SpawnDisplayNotification(notification, notification.type);
                }
                else if (MediatorDisplayLayout.DoesHigherPriorityNotificationOfTypeExist(notification))
                {
                    isNotificationPlaying.PlayIdleState();
                }
                else if (isNotificationPlaying.currentState == LayoutNotificationStates.END || isNotificationPlaying.currentState == LayoutNotificationStates.NONE)
                {
                    isNotificationPlaying.PlayInitialState();
                }
             
            }
        }
    }

    private void CheckGameDataStrings()
    {
        // Both the local baseline and the mediator's notification list are cleared before
        // respawning, so stale entries from the previous profile are dropped.
        stringIdentifiersDetected.Clear();
        MediatorDisplayLayout.Instance.listOfNotification.Clear();
        foreach (var notification in possibleNotifications)
        {
            if (notification.dataType != DisplayNotificationDataType.STRING)
            { continue; }

            string notificationValue = GameDataMediator.GetGameDataString(notification.identifier, DictEnums.DEFAULT);
            // Spawned only when absent; the value read just before becomes the baseline for
            // CheckStringIdentifiersChanged.
            if (MediatorDisplayLayout.NotificationExists(notification.identifier,  notification.type) == false)
            {
                SerializableKeyValuePair<GameDataWrapper.GameDataIdentifier, string> kvp = new SerializableKeyValuePair<GameDataWrapper.GameDataIdentifier, string>
                {
                    Key = notification.identifier,
                    Value = notificationValue
                };

                stringIdentifiersDetected.Add(kvp);
                MediatorDisplayLayout.SpawnDisplayNotification(notification, notification.type);
            }
        }
    }

    private void CheckIdentifiersDetected()
    {
        CheckBoolIdentifiersDetected();
        CheckStringIdentifiersChanged();
    }

    private void CheckBoolIdentifiersDetected()
    {
        // Bool notifications are stopped only while a sim is running.
        if (!GlobalData.IsASimRunning)
        {
            return;
        }

        foreach (GameDataWrapper.GameDataIdentifier identifier in boolIdentifiersDetected)
        {
            if (MediatorDisplayLayout.IsNotificationWithIdentifierPlaying(identifier) && !GameDataMediator.GetGameDataBool(identifier, DictEnums.DEFAULT))
            {
                MediatorDisplayLayout.StopDisplayNotification(identifier);
            }
        }
    }

    /// <summary>
    /// This is there to check for states changes.
    /// </summary>
    private void CheckStringIdentifiersChanged()
    {
        // kvp must be a reference type, since assigning to the foreach variable's member would not
        // compile otherwise. Updating kvp.Value therefore changes the stored entry, so each change
        // is acted on once.
        foreach (SerializableKeyValuePair<GameDataWrapper.GameDataIdentifier, string> kvp in stringIdentifiersDetected)
        {
            string newValue = GameDataMediator.GetGameDataString(kvp.Key, DictEnums.DEFAULT);
            if (newValue != kvp.Value)
            {
                kvp.Value = newValue;

                // The baseline is updated even when not connected, so a change made while
                // disconnected is not replayed later.
                if (GlobalData.ConnectionInfo == ConnectionState.Connected)
                {
                    foreach (var notification in possibleNotifications)
                    {
                        if (notification.identifier == kvp.Key)
                        {
                            // Moves every matching notification to the front of the layout, then
                            // pops it to show the new value.
                            MediatorDisplayLayout.SetNotificationAsLastChild(notification);
                            MediatorDisplayLayout.PopPermanentNotification(notification);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Static lookup through the singleton. It returns the first match in list order, or null if no
    /// notification has that type.
    /// </summary>
    public static DisplayNotificationData GetFirstNotificationOfType(DisplayNotificationType type)
    {
        foreach (var notification in Instance.possibleNotifications)
        {
            if (notification.type == type)
            {
                return notification;
            }
        }

        return null;
    }
}
