/*
 * Keeps one shifter, the first the device manager lists, as the current one and passes its events
 * to callbacks the panels register. A device change of a gear shifter runs GetActiveShifter in a
 * coroutine, which moves the property subscription to the new shifter and announces it as added,
 * or the old one as removed when none is left. Analog input only overwrites a latest-value slot
 * and sets a flag, so Update hands on just the newest input; other property changes are queued and
 * handed on in order each frame. Saving writes the shifter's settings into its default profile, at
 * once or after a queued dummy command answers.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Shifter;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;

namespace Mediators.Shifter
{
    /// <summary>
    /// The master mediator of the shifter menu: follows the connected shifter, hands its input and property changes to
    /// the shifter panels on the main thread, and saves the shifter's settings to its profile.
    /// </summary>
    public class MediatorShifterMaster : SingletonMonoBehaviour<MediatorShifterMaster>, IMasterMediator
    {
        /// <summary>
        /// Null while no shifter is listed; static so panels and the save calls reach it without
        /// the instance.
        /// </summary>
        public static RenroTorShifter CurrentShifter { get; private set; }
        public static bool PanelEnabled => Instance != null && Instance.panelEnabled;

        /// <summary>
        /// Extra wait, in seconds, after the dummy command has answered and before saving.
        /// </summary>
        [SerializeField] private float saveDelaySeconds = 1f;

        private bool panelEnabled;
        /// <summary>
        /// Set by the property handler, cleared in Update; inputs arriving between two frames
        /// overwrite each other and only the last reaches the callbacks.
        /// </summary>
        private bool _inputUpdated;
        private ShifterInputHolder[] _lastShifterInput = new ShifterInputHolder[0];
        /// <summary>
        /// Filled by the property handler and emptied in Update, in arrival order.
        /// </summary>
        private readonly ConcurrentQueue<DevicePropertyEventArgs> _lastDeviceEventArgs = new ConcurrentQueue<DevicePropertyEventArgs>();
        private readonly List<Action<ShifterInputHolder[]>> _onInputHolderChangedActions = new List<Action<ShifterInputHolder[]>>();
        private readonly List<Action<DevicePropertyEventArgs>> _onDevicePropertyChangedActions = new List<Action<DevicePropertyEventArgs>>();

        private void Start()
        {
            GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
            GetActiveShifter();
            // A true menu state enables the panel, any other state disables it.
            UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.ShifterMenu), state =>
            {
                if (state.GetState<bool>())
                {
                    OnPanelEnable();
                    return;
                }
                OnPanelDisable();
            });
        }

        private void Update()
        {
            // While the shifter is missing or disconnected the flag stays set, so the held input
            // is handed on once the shifter is valid again.
            if (CurrentShifterIsValid() && _inputUpdated)
            {
                _inputUpdated = false;
                ActionUtil.RunActionListWithArguments(_onInputHolderChangedActions, _lastShifterInput);
            }

            // Other property changes are handed on even while no valid shifter is held.
            while (_lastDeviceEventArgs.TryDequeue(out DevicePropertyEventArgs eventArgs))
            {
                ActionUtil.RunActionListWithArguments(_onDevicePropertyChangedActions, eventArgs);
            }
        }

        private static bool CurrentShifterIsValid()
        {
            return CurrentShifter != null && CurrentShifter.connected;
        }

        private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.GearShifter)
            {
                return;
            }
            // the device threads announce it: the shifter is taken on the main thread, where the mediator event is sent
            CoroutineHandler.StartCoroutineExternalWithAction(CO_GetActiveShifter());
        }

        private IEnumerator CO_GetActiveShifter()
        {
            GetActiveShifter();
            yield break;
        }

        private void GetActiveShifter()
        {
            List<RenroTorShifter> shifters = GlobalDeviceManager.GetAllDevicesOfType<RenroTorShifter>(false);
            // Unsubscribing first keeps the handler from being attached twice when the same
            // shifter is found again, which would hand on each event twice.
            if (CurrentShifter != null)
            {
                CurrentShifter.PropertyChangedEvent -= OnShifterPropertyChangedEvent;
            }

            if (shifters.Count == 0)
            {
                if (CurrentShifter != null)
                {
                    GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentShifter, DeviceChangedEventType.Removed);
                }
                CurrentShifter = null;
                return;
            }

            CurrentShifter = shifters[0];
            CurrentShifter.PropertyChangedEvent += OnShifterPropertyChangedEvent;
            UIBus.PublishControlValue(UIIdentifier.ShifterMenuTitle, CurrentShifter.GetDeviceUiName(), UIHandlerType.All);
            // Added is announced on every lookup that finds a shifter, also when it is the one
            // already held.
            GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentShifter, DeviceChangedEventType.Added);
        }

        private void OnShifterPropertyChangedEvent(object sender, DevicePropertyEventArgs devicePropertyEventArgs)
        {
            if (devicePropertyEventArgs.property == DevicePropertyEventType.AnalogInput)
            {
                // The value must be a ShifterInputHolder array, otherwise the cast throws.
                _lastShifterInput = (ShifterInputHolder[])devicePropertyEventArgs.value;
                _inputUpdated = true;
                return;
            }
            _lastDeviceEventArgs.Enqueue(devicePropertyEventArgs);
        }

        public static void SaveSettingsToCurrentShifter()
        {
            if (!CurrentShifterIsValid())
            {
                return;
            }
            ShifterProfileManager.SetSettingsToProfileAndSave(ShifterProfileManager.GetGuidForDefaultProfile(CurrentShifter), CurrentShifter);
        }

        //Saves once the commands sent before have been answered: a dummy command queued after them answers last
        public static void SaveSettingsToCurrentShifterAfterDummyCommand()
        {
            if (!CurrentShifterIsValid())
            {
                return;
            }
            // Captured by the callback; WaitUntil checks it once a frame.
            bool dummy = false;
            CurrentShifter.ShifterGeneralFunctions.AddDummyCommandToQueue(() => dummy = true);
            // Needs the instance to exist, as the coroutine runs on it.
            Instance.StartCoroutine(Instance.CO_SaveWhen(() => dummy));
        }

        private IEnumerator CO_SaveWhen(Func<bool> predicate)
        {
            yield return new WaitUntil(predicate);
            yield return new WaitForSeconds(saveDelaySeconds);
            // Checks the shifter again, so a disconnect during the wait skips the save.
            SaveSettingsToCurrentShifter();
        }

        public static void AddInputHolderChangedAction(Action<ShifterInputHolder[]> action)
        {
            // Callbacks run in the order they were added and are never removed.
            Instance._onInputHolderChangedActions.Add(action);
        }

        public static void AddDevicePropertyChangedAction(Action<DevicePropertyEventArgs> action)
        {
            Instance._onDevicePropertyChangedActions.Add(action);
        }

        public void OnPanelEnable()
        {
            panelEnabled = true;
        }

        public void OnPanelDisable()
        {
            panelEnabled = false;
        }

        public void OnSubPanelEnable(GameObject subPanel)
        {
        }

        public void OnSubPanelDisable(GameObject subPanel)
        {
        }
    }
}
