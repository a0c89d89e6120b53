/*
 * Drives the six virtual buttons of a steering wheel that has a display, from on-screen UI
 * controls. Start subscribes each UI button to ButtonStateChange and each mode control to
 * SetButtonModeOnVirtualButton. It then tracks the current in-wheel display through device-changed
 * events. Pressing a button sends it to the wheel with the keep-alive time and adds it to
 * _holdButtons. Update resends every held button periodically until it is released or toggled off,
 * which sends a zero time. Nothing is sent while no in-wheel display is known.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.Devices.Display;
using Race_Hub_Scripts.MelteNo.Manager;
using UnityEngine;

namespace ServicesAndManagers
{
    public class VirtualButtonsManager : SingletonMonoBehaviour<VirtualButtonsManager>
    {
        /// <summary>
        /// Active time sent with each press and each keep-alive; Update resends after half of it,
        /// so with 5000 a resend goes out once more than 2500 ms have passed.
        /// </summary>
        [SerializeField] private int buttonKeepAliveTimeMs = 5000;
        /// <summary>
        /// Null while no in-wheel display is known; every entry point checks it before
        /// ActivateButtonOnDevice uses it.
        /// </summary>
        private RenroTorDisplayInWheel _currentDisplayInWheel;
        /// <summary>
        /// Starts at MinValue so the first Update with a held button resends at once.
        /// </summary>
        private DateTime _timeLastKeepAlive = DateTime.MinValue;

        /// <summary>
        /// Buttons currently held active, kept free of duplicates by ActivateButton; Update resends
        /// each of them.
        /// </summary>
        private List<HIO_Button> _holdButtons = new List<HIO_Button>();
        // Start is called before the first frame update
        void Start()
        {
            // UI buttons 1 to 6 map to virtual button indexes 0 to 5, and the mode controls below
            // use the same indexes.
            SetupButtonSubscription(UIIdentifier.DisplayMenuVirtualButton1, 0);
            SetupButtonSubscription(UIIdentifier.DisplayMenuVirtualButton2, 1);
            SetupButtonSubscription(UIIdentifier.DisplayMenuVirtualButton3, 2);
            SetupButtonSubscription(UIIdentifier.DisplayMenuVirtualButton4, 3);
            SetupButtonSubscription(UIIdentifier.DisplayMenuVirtualButton5, 4);
            SetupButtonSubscription(UIIdentifier.DisplayMenuVirtualButton6, 5);
            
            SetupButtonSubscription(UIIdentifier.DisplayMenuSetButtonModeToggle1, 0, ButtonMode.Toggle);
            SetupButtonSubscription(UIIdentifier.DisplayMenuSetButtonModeToggle2, 1, ButtonMode.Toggle);
            SetupButtonSubscription(UIIdentifier.DisplayMenuSetButtonModeToggle3, 2, ButtonMode.Toggle);
            SetupButtonSubscription(UIIdentifier.DisplayMenuSetButtonModeToggle4, 3, ButtonMode.Toggle);
            SetupButtonSubscription(UIIdentifier.DisplayMenuSetButtonModeToggle5, 4, ButtonMode.Toggle);
            SetupButtonSubscription(UIIdentifier.DisplayMenuSetButtonModeToggle6, 5, ButtonMode.Toggle);
            
            SetupButtonSubscription(UIIdentifier.DisplayMenuSetButtonModePush1, 0, ButtonMode.Push);
            SetupButtonSubscription(UIIdentifier.DisplayMenuSetButtonModePush2, 1, ButtonMode.Push);
            SetupButtonSubscription(UIIdentifier.DisplayMenuSetButtonModePush3, 2, ButtonMode.Push);
            SetupButtonSubscription(UIIdentifier.DisplayMenuSetButtonModePush4, 3, ButtonMode.Push);
            SetupButtonSubscription(UIIdentifier.DisplayMenuSetButtonModePush5, 4, ButtonMode.Push);
            SetupButtonSubscription(UIIdentifier.DisplayMenuSetButtonModePush6, 5, ButtonMode.Push);
            
            // Also checks the display already present at start, since a device change raised
            // before subscribing would not reach this handler.
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;
            if (Mediators.Display.MediatorDisplayMaster.RenroTorDisplay != null &&
                (Mediators.Display.MediatorDisplayMaster.RenroTorDisplay is RenroTorDisplayInWheel display))
            {
                _currentDisplayInWheel = display;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if(_holdButtons.Count == 0)
            {
                return;
            }

            // Worked case: with 5000 ms, a held button is resent only after more than 2500 ms
            // since the last keep-alive, and each resend carries the full 5000 ms, twice the
            // resend spacing.
            if(DateTime.Now - _timeLastKeepAlive <= TimeSpan.FromMilliseconds(buttonKeepAliveTimeMs >> 1))
            {
                return;
            }
            
            if (_currentDisplayInWheel == null)
            {
                return;
            }
            
            // The timer is only advanced here; a press sent by ActivateButton does not reset it,
            // so the next Update may resend right away.
            _timeLastKeepAlive = DateTime.Now;
            foreach (var hioButton in _holdButtons)
            {
                if (hioButton == null)
                {
                    continue;
                }
                
                ActivateButtonOnDevice(hioButton, buttonKeepAliveTimeMs);
            }
        }
        
        /// <summary>
        /// Only display events matter. A missing display clears the reference, and an Added event
        /// with an in-wheel display takes it over. Any other case keeps the current reference.
        /// </summary>
        private void OnDeviceChangedEvent(System.Object sender, DeviceChangedEventArgs e)
        {
            if (e.deviceIdentifier.DeviceType != Race_Hub_Scripts.MelteNo.SimDeviceType.Display)
            {
                return;
            }
            
            if (Mediators.Display.MediatorDisplayMaster.RenroTorDisplay == null)
            {
                _currentDisplayInWheel = null;
                return;
            }
                        
            if (Mediators.Display.MediatorDisplayMaster.RenroTorDisplay is RenroTorDisplayInWheel display && e.eventType == DeviceChangedEventType.Added)
            {
                _currentDisplayInWheel = display;
            }
        }
        
        /// <summary>
        /// The bool is the pressed state from the UI and is forwarded together with the fixed
        /// button index.
        /// </summary>
        private void SetupButtonSubscription(UIIdentifier identifier, int buttonId)
        {
            UIBus.SubscribeToUserInteractionWithValue<bool>(value =>
            {
                ButtonStateChange(identifier, buttonId, value);
            }, identifier, UIHandlerInteraction.Press);
        }
        
        /// <summary>
        /// A press carries no value and just sets the given mode on that virtual button.
        /// </summary>
        private void SetupButtonSubscription(UIIdentifier identifier, int buttonId, ButtonMode mode)
        {
            UIBus.SubscribeToUserInteraction(() =>
            {
                SetButtonModeOnVirtualButton(buttonId, mode);
            }, identifier, UIHandlerInteraction.Press);
        }
        
        /// <summary>
        /// Push mode follows the UI state, activating on true and releasing on false. Toggle mode
        /// reacts only to presses and flips based on the button's current HID pressed state,
        /// ignoring releases. Each branch publishes the new state back to the same UI control.
        /// </summary>
        private void ButtonStateChange(UIIdentifier identifier, int buttonId, bool state)
        {
            if (_currentDisplayInWheel == null)
            {
                return;
            }
            // The index comes from Start and is always 0 to 5.
            HIO_Button hioButton = _currentDisplayInWheel.SteeringWheelWithDisplay.HIODevice.VirtualButtons[buttonId];
            if (hioButton.Mode == ButtonMode.Push)
            {
                if (state)
                {
                    UIBus.PublishControlValue(identifier, true);
                    ActivateButton(hioButton);
                }
                else
                {
                    UIBus.PublishControlValue(identifier, false);
                    ButtonRelease(buttonId);
                }
            }
            else if (hioButton.Mode == ButtonMode.Toggle && state)
            {
                if (hioButton.HidButton.Pressed)
                {
                    UIBus.PublishControlValue(identifier, false);
                    DisableButton(hioButton);
                }
                else
                {
                    UIBus.PublishControlValue(identifier, true);
                    ActivateButton(hioButton);
                }
            }
        }
        
        private void ButtonRelease(int buttonId)
        {
            if (_currentDisplayInWheel == null)
            {
                return;
            }
            HIO_Button hioButton = _currentDisplayInWheel.SteeringWheelWithDisplay.HIODevice.VirtualButtons[buttonId];
            if (hioButton.Mode == ButtonMode.Push)
            {
                DisableButton(hioButton);
            }
        }
        
        /// <summary>
        /// Sends the press immediately and registers the button for keep-alive resends.
        /// </summary>
        private void ActivateButton(HIO_Button hioButton)
        {
            if (!_holdButtons.Contains(hioButton))
            {
                _holdButtons.Add(hioButton);
            }
            ActivateButtonOnDevice(hioButton, buttonKeepAliveTimeMs);
        }
        
        /// <summary>
        /// Drops the button from the keep-alive list and sends it with a zero active time.
        /// </summary>
        private void DisableButton(HIO_Button hioButton)
        {
            if (_holdButtons.Contains(hioButton))
            {
                _holdButtons.Remove(hioButton);
            }
            ActivateButtonOnDevice(hioButton, 0);
        }
        
        private void ActivateButtonOnDevice(HIO_Button hioButton, int activeTimeMs)
        {
            _currentDisplayInWheel.SteeringWheelWithDisplay.CommunicationService.ActivateButtonWithAction(hioButton, activeTimeMs);
        }

        /// <summary>
        /// Changes only the mode; a button already held keeps being resent until it is disabled.
        /// </summary>
        private void SetButtonModeOnVirtualButton(int buttonId, ButtonMode mode)
        {
            if (_currentDisplayInWheel == null)
            {
                return;
            }
            _currentDisplayInWheel.SteeringWheelWithDisplay.HIODevice.VirtualButtons[buttonId].SetMode(mode);
        }
    }
}
