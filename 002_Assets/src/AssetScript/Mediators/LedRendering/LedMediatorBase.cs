using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Mediators.Handbrake;
using Mediators.Shifter;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

// ReSharper disable All

namespace Mediators.LedRendering
{
    /// <summary>
    /// LED settings panel for the wheelbase, pedal, shifter and handbrake. Only devices that are
    /// connected and have LEDs are offered, and the toggle buttons are shown only when there are
    /// two or more.
    /// </summary>
    [Serializable]
    public class LedMediatorBase : SubPanelMediatorBase
    {
        [SerializeField]
        ToggleGroupHandler _toggleGroupHandler;

        [SerializeField]
        List<SerializableKeyValuePair<SimDeviceType, GameObject>> toggleButtonHandlers;

        [SerializeField]
        List<SerializableKeyValuePair<SimDeviceType, GameObject>> objectHandlers;

        ConcurrentDictionary<SimDeviceType, bool> deviceTypeHasLeds = new ConcurrentDictionary<SimDeviceType, bool>();

        bool SubPanelActivated;

        Vector3 toggleStartPos;
        int     currentToggleIndex;

        // Method to setup toggle buttons and attach required panels.
        public override void Init()
        {
            // Assigns device types by position. The handler needs at least four toggles, in this
            // order.
            SetupBigToggleButton();
            _toggleGroupHandler.AddToggleAction(OnPanelToggle);
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;
            UpdateUI();

            // The LEDMenuStatic UI state drives entering and leaving this sub panel.
            UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.LEDMenuStatic), delegate(UIDataState state)
            {
                if (state.GetState<bool>())
                    OnSubPanelEnable();
                else
                    OnSubPanelDisable();
            });
        }

        // Method to Set the toggles to correct enum value
        private void SetupBigToggleButton()
        {
            _toggleGroupHandler.toggleButtonHandlers[0].enumType = SimDeviceType.Wheelbase;
            _toggleGroupHandler.toggleButtonHandlers[1].enumType = SimDeviceType.Pedal;
            _toggleGroupHandler.toggleButtonHandlers[2].enumType = SimDeviceType.GearShifter;
            _toggleGroupHandler.toggleButtonHandlers[3].enumType = SimDeviceType.Handbrake;
        }

        // Method to update the panel when a known simdevice type is added or removed
        private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            // The toggle index is captured before ShowConnectedDevice rebuilds the UI, so it can
            // be restored afterwards. Devices of a type missing from the dictionary are ignored.
            currentToggleIndex = _toggleGroupHandler.GetToggleIndex();
            if (!deviceTypeHasLeds.ContainsKey(deviceChangedEventArgs.deviceIdentifier.DeviceType))
                return;
            ShowConnectedDevice(deviceChangedEventArgs);
        }

        private void AddOrUpdateHasLedsDict(SimDeviceType deviceType, bool hasLeds)
        {
            // Inserts the type or overwrites its existing value.
            deviceTypeHasLeds.AddOrUpdate(deviceType, hasLeds, (k, v) => hasLeds);
        }

        // Method to Update Led Panel UI depending on number of simdevices connected
        private void UpdateUI()
        {
            //Check the device types list for simdevices with leds, to properly set up the correct amount of toggle buttons
            RebuildHasLedsDict();
            //Get how many toggle buttons will be enabled based on the hasLedDict
            int countOfAvailableDevices = deviceTypeHasLeds.Count(x => x.Value);
            // ShowOne runs before ShowTwoOrMore. With one device, the toggle group object is
            // hidden and ShowTwoOrMore(false) shows that device's panel.
            ShowNone(countOfAvailableDevices == 0);
            //Show no toggle buttons if there is only one available device, but show the device
            ShowOne(countOfAvailableDevices == 1);
            //Show buttons if there is more than one available device
            ShowTwoOrMore(countOfAvailableDevices > 1);
        }

        //Go through each area and check each simdevice to see if they have leds, and add it to the dictionary
        private void RebuildHasLedsDict()
        {
            // A device counts only if it exists, is connected and reports LEDs.
            bool pedalsAvailable    = MediatorPedalsMaster.CurrentPedal != null && MediatorPedalsMaster.CurrentPedal.connected && MediatorPedalsMaster.CurrentPedal.HasLEDs();
            bool wheelbaseAvailable = WheelbaseDataMediator.GetCurrentRenroTorWheelbase() != null && WheelbaseDataMediator.GetCurrentRenroTorWheelbase().connected && WheelbaseDataMediator.GetCurrentRenroTorWheelbase().HasLEDs();
            bool handbrakeAvailable = MediatorHandbrakeMaster.CurrentHandbrake != null && MediatorHandbrakeMaster.CurrentHandbrake.connected && MediatorHandbrakeMaster.CurrentHandbrake.HasLeds();
            bool shifterAvailable   = MediatorShifterMaster.CurrentShifter != null && MediatorShifterMaster.CurrentShifter.connected && MediatorShifterMaster.CurrentShifter.HasLeds();
            AddOrUpdateHasLedsDict(SimDeviceType.Pedal, pedalsAvailable);
            AddOrUpdateHasLedsDict(SimDeviceType.Wheelbase, wheelbaseAvailable);
            AddOrUpdateHasLedsDict(SimDeviceType.Handbrake, handbrakeAvailable);
            AddOrUpdateHasLedsDict(SimDeviceType.GearShifter, shifterAvailable);
        }

        private void ShowNone(bool state)
        {
        }

        // Method to hide big tabs and only show the existing SimDevice
        private void ShowOne(bool state)
        {
            _toggleGroupHandler.gameObject.SetActive(!state);
            if (!state)
                _toggleGroupHandler.SetToggleGroupVisibilityState(false);
        }

        // Method to enable big tabs if more than one SimDevice is connected
        private void ShowTwoOrMore(bool state)
        {
            _toggleGroupHandler.SetToggleGroupVisibilityState(state);
            if (state)
            {
                foreach (KeyValuePair<SimDeviceType, bool> deviceTypeHasLed in deviceTypeHasLeds)
                    _toggleGroupHandler.SetToggleEnumVisibilityState(deviceTypeHasLed.Key, deviceTypeHasLed.Value);
                _toggleGroupHandler.SetToggleIndexEnabled(_toggleGroupHandler.GetToggleIndex(), false);

                // If the selected toggle's device has no LEDs, fall back to the first device that
                // has them. GetIndexForFirstAvailableDevice counts in dictionary order, so its
                // index matches a toggle only if the toggle order follows that order.
                KeyValuePair<SimDeviceType, bool> availableToSelect = deviceTypeHasLeds.FirstOrDefault(x => x.Key == (SimDeviceType) _toggleGroupHandler.GetToggleEnum());
                if (!availableToSelect.Value)
                {
                    availableToSelect = deviceTypeHasLeds.FirstOrDefault(x => x.Value);
                    _toggleGroupHandler.SetToggleIndexEnabled(GetIndexForFirstAvailableDevice(), false);
                }

                SetPossibleDevicesState(availableToSelect.Key);
            }
            else
            {
                KeyValuePair<SimDeviceType, bool> availableDevice = deviceTypeHasLeds.FirstOrDefault(x => x.Value);
                SetPossibleDevicesState(availableDevice.Key);
            }
        }

        // Method to refresh the panel and show the device that was added or removed.
        private void ShowConnectedDevice(DeviceChangedEventArgs deviceChangedEventArgs)
        {
            if (deviceChangedEventArgs.eventType == DeviceChangedEventType.Removed)
            {
                // Marks the type as having no LEDs, then rebuilds the panel from the remaining
                // devices.
                AddOrUpdateHasLedsDict(deviceChangedEventArgs.deviceIdentifier.DeviceType, false);
                UpdateUI();
                return;
            }

            UpdateUI();
            // After the rebuild, the added device's panel is shown, and then the toggle index
            // captured in OnDeviceChangedEvent is restored.
            _toggleGroupHandler.SetToggleEnumEnabled(deviceChangedEventArgs.deviceIdentifier.DeviceType, false);
            SetPossibleDevicesState(deviceChangedEventArgs.deviceIdentifier.DeviceType);
            _toggleGroupHandler.SetToggleIndexEnabled(currentToggleIndex, false);
            CheckPedalState();
        }


        // Method to switch between panels when toggle buttons are pressed.
        private void OnPanelToggle(int index)
        {
            currentToggleIndex = index;
            _toggleGroupHandler.SetToggleIndexEnabled(index, false);
            SetPossibleDevicesState((SimDeviceType) _toggleGroupHandler.GetToggleEnum());
            CheckPedalState();
        }

        private void CheckPedalState()
        {
            GameObject pedal = objectHandlers.FirstOrDefault(x => x.Key == SimDeviceType.Pedal).Value;
        }

        // Method to set which panel is active.
        private void SetPossibleDevicesState(SimDeviceType type)
        {
            // Only entries keyed by the given type stay active. A type with no entry leaves every
            // panel and button hidden.
            foreach (SerializableKeyValuePair<SimDeviceType, GameObject> toggleButtonHandler in toggleButtonHandlers)
                toggleButtonHandler.Value.SetActive(type == toggleButtonHandler.Key);
            foreach (SerializableKeyValuePair<SimDeviceType, GameObject> objectHandler in objectHandlers)
                objectHandler.Value.SetActive(type == objectHandler.Key);
        }


        public override void OnSubPanelEnable()
        {
            UpdateUI();
            // Opening the LED panel asks the LED master for the idle state with no effects.
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.IdleNoEffects);
            SubPanelActivated = true;
            CheckPedalState();
        }

        public override void OnSubPanelDisable()
        {
            SubPanelActivated = false;
        }

        public override void GetSavedSettings()
        {
        }

        /// <summary>
        /// If no device has LEDs, this returns the number of entries, one past the last index. For
        /// example, four entries all false give 4.
        /// </summary>
        private int GetIndexForFirstAvailableDevice()
        {
            int index = 0;
            foreach (KeyValuePair<SimDeviceType, bool> deviceTypeHasLed in deviceTypeHasLeds)
            {
                if (deviceTypeHasLed.Value)
                    return index;
                index++;
            }

            return index;
        }
    }
}
