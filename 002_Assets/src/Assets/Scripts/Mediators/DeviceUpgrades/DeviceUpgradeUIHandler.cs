using System;
using System.Collections;
using System.Collections.Generic;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using ServicesAndManagers;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Localization;

namespace Mediators
{
    [System.Serializable]
    /// <summary>
    /// This class handles a dropdown UI field fo its device, and manages the restrictions
    /// for upgradable devices
    /// </summary>
    public class DeviceUpgradeUIHandler<T>
    {
        // Serialized vars
        /// This is the device type these restrictions cover.
        [SerializeField]
        private SimDeviceType deviceType;

        /// This is the title text for the dropdown UI header.
        [SerializeField]
        public LocalizedString upgradeDescriptionTitle;

        /// This is the description of what the upgrade actually consists of.
        [SerializeField]
        public LocalizedString upgradeDescription;

        /// This is the title text for the UI Warning field for resetting the upgrade.
        [SerializeField]
        public LocalizedString upgradeResetWarningTitle;

        /// This is the text displayed in the UI field display, if a device is returned to default.
        [SerializeField]
        public LocalizedString upgradeResetWarning;

        /// This is the title text for the UI Warning field for performing an upgrade.
        [SerializeField]
        public LocalizedString upgradeWarningTitle;

        /// This text is displayed in the UI field when a device is chosen for upgrade
        [SerializeField]
        public LocalizedString upgradeWarning;

        /// This text represents the Confirm Upgrade response text
        [SerializeField]
        public LocalizedString upgradeYesButtonText;

        /// This text represents the Confirm Not Upgrade (aka revert) response text
        [SerializeField]
        public LocalizedString revertYesButtonText;

        /// This is the list of upgrade restrictions available
        [SerializeField]
        private List<DeviceUpgradeRestriction<T>> deviceUpgradeRestrictions;


        // Local vars
        /// These actions are run when an upgrade is selected in the dropdown menu
        private List<Action<T>> deviceUpgradeSelectActions = new List<Action<T>>();

        /// The index value is the index in the dropdown. the enum value is the actual device class
        private Dictionary<int, T> simDeviceDropdownAssociation = new Dictionary<int, T>();
        
        // This is the dropdown its operating through.
        private DropDownMenuHandler dropDown;

        //// These are tracked to capture intent on upgrading the device.
        private T deviceEnumOverrideCurrent;
        private T deviceEnumCurrent;

        /// <summary>
        /// Actions only accumulate. Nothing here removes them, so registering the same action twice
        /// keeps both.
        /// </summary>
        public void AddDeviceUpgradeAction(Action<T> action)
        {
            deviceUpgradeSelectActions.Add(action);
        }

        ////
        //
        //
        //    Sets this UI Device upgrade handler to the requested dropdown, and
        //    populated its available upgrades.
        //
        //
        ////
        public void SetDropdown(DropDownMenuHandler newDropdown)
        {

            dropDown = newDropdown;

            // The index the dropdown will return. Associates that index to an enum type so
            // the correct device can be upgraded.
            dropDown.AddDropdownActionSelected((itemSelected) =>
            {

                // The keys are positions of items that were actually added. Skipped upgrades take
                // no index, so a missing key means the dropdown and the association have drifted
                // apart.
                if (simDeviceDropdownAssociation.TryGetValue(itemSelected, out T upgradeEnum))
                {
                    SpawnUpgradeWarning(upgradeEnum);
                }
                else
                { 
                    DeviceUpgradeMediator.SpawnUpgradeErrorDialog(3);
                    ErrorInformer.AddErrorMessage("Unable to find dropdown device class association when selecting dropdown item. Code 3");
                }
            });
        }

        ////
        //
        //
        //    This method spawns the dialog box asking the user if they want
        //    to upgrade this device.
        //
        //
        ////
        private void SpawnUpgradeWarning(T upgradeEnum)
        {
            var deviceName = DeviceNameHandler.GetDeviceName(deviceType, upgradeEnum);

            LocalizedString title, description, confirmText;

            // If the device chosen is actually the device it already is, this is not an upgrade, this is an unequip.
            // Spawn a dialog box notifying the user that this action will remove the upgrade they already have.
            if (upgradeEnum.Equals(deviceEnumCurrent))
            {
                title = upgradeResetWarningTitle;
                description = upgradeResetWarning;
                confirmText = revertYesButtonText;
            }
            // Not an unequip, notify the user via dialog box.
            else
            {
                title = upgradeWarningTitle;
                description = upgradeWarning;
                confirmText = upgradeYesButtonText;
            }

            // These are the shared serialized LocalizedString instances. Arguments are replaced on
            // each call so a name from an earlier dialog never carries over.
            title.Arguments = new List<object>();
            title.Arguments.Add(deviceName);
            
            description.Arguments = new List<object>();
            description.Arguments.Add(deviceName);

            DialogBoxHandler.SpawnUserAskDialog(title, description, confirmText, UIBuilderSerializedVars.GetDefaultCancelText(),
                                                () => YesButtonPressed(upgradeEnum), NoButtonPressed);
        }

        ////
        //
        //
        //    This is a callback method for response to the device upgrade warning.
        //    When the user confirms that yes they want to upgrade the device,
        //    this method performs the actions to upgrade the device.
        //
        //
        ////
        private void YesButtonPressed(T upgradeEnum)
        {
            ErrorInformer.AddMessage("Device upgrade to " + upgradeEnum + " attempted.");

            // A true result is handled as a failed upgrade and reports code 0.
            if (ActionUtil.TryRunActionListWithT(deviceUpgradeSelectActions, upgradeEnum))
            {
                DeviceUpgradeMediator.SpawnUpgradeErrorDialog(0);
                ErrorInformer.AddErrorWithTrace("Unable to complete device upgrade actions. Code 0");
            }
        }

        ////
        //
        //
        //    This is the callback method for when the user declines the upgrade.
        //    It forcibly resets all the UI text back to the originally equipped device.
        //
        //
        ////
        private void NoButtonPressed()
        {
            // Clears the selection and then restores the label from the values stored by the last
            // UpdateUIFinalize. Until that has run, both fields hold default(T).
            dropDown.SelectDropDownMenuItem(-1);
            dropDown.currentMenuItemText.text = (deviceEnumCurrent.Equals(deviceEnumOverrideCurrent)) ?
                DeviceUpgradeMediator.GetNoUpdateString().GetLocalizedString() :
                DeviceNameHandler.GetDeviceName(deviceType, deviceEnumOverrideCurrent);
        }

        
        /// <summary>
        /// This method updates the UI to the actual and override device classes of this device type.
        /// Pedals are waited for until one has been found, or until the timeout passes.
        /// </summary>
        public IEnumerator UpdateUI()
        {
            if (deviceType == SimDeviceType.Pedal)
            {
                // If the device is a pedal we need to wait for the pedal to show up before we set this
                float timeOut = 5f;
                // Time.time is scaled game time, checked once per frame after the yield, so the 5
                // second limit can overrun by one frame. On timeout the panel is defocused and
                // finalize is skipped.
                float startTime = Time.time;
                while (!MediatorPedalsMaster.pedalFound)
                {
                    yield return new WaitForEndOfFrame();
                    if (Time.time > startTime + timeOut)
                    {
                        ErrorInformer.AddErrorWithTrace("Unable to change update UI since no pedal ever showed up.");
                        DeviceUpgradeMediator.DefocusUpgradePanel();
                        yield break;
                    }
                }
            }
            // The actual and override devices are read only after any pedal wait, so they reflect
            // the found pedal.
            UpdateUIFinalize(DeviceUpgradeMediator.GetActualDeviceEnum<T>(deviceType), DeviceUpgradeMediator.GetOverrideDeviceEnum<T>(deviceType));
        }

        public void UpdateUIFinalize(T deviceEnumOriginal, T deviceEnumOverride)
        {
            
            ErrorInformer.AddMessage("Changing update UI based on device class " + deviceEnumOriginal + " with override " + deviceEnumOverride);

            // Items and association are cleared together so both start again from index 0.
            dropDown.DestroyAllDropDownMenuItems();
            simDeviceDropdownAssociation.Clear();

            foreach (var restriction in deviceUpgradeRestrictions)
            {
                // Only the first restriction matching the actual device is used; the method
                // returns after it. With no match, the dropdown for this device type is removed.
                if (restriction.IsDeviceEnum(deviceEnumOriginal))
                {
                    
                    // Counts only the items added, so it mirrors dropdown positions as long as
                    // AddDropDownMenuItem appends in order. Example: upgrades [A, B, C], original
                    // A, override B gives A as no-upgrade at 0, B skipped, C at 1, so {0:A, 1:C}.
                    // With original and override both A, A is skipped, B is at 0 and C at 1.
                    int dropdownIndex = 0;
                    
                    // Now that we have the restrictions, list the valid upgrades to the player in the dropdown
                    var upgrades = restriction.GetValidUpgrades();

                    // For each upgrade this device can have, add that upgrade to the dropdown.
                    for (int i = 0; i < upgrades.Count; i++)
                    {
                        // This value tracks if no update has added the value to the dropdown.
                        // Added to fix OEM device having no update option when it can't be upgraded.
                        bool dropdownItemAdded = false;

                        // Get the name of the upgraded device.
                        var deviceNewUpgradeEnum = upgrades[i];

                        // If this is the original device, then we need to disable it from the dropdown so long as the
                        // device isn't also the override. If it is, we want to remove the no upgrade option since this is
                        // the true card equipped.
                        if (deviceEnumOriginal.Equals(deviceNewUpgradeEnum))
                        {
                            // If the original device equals the upgrade, but isn't the same as the override, then we want to remove
                            // the no upgrade option from the dropdown. This device is not ACTUALLY the original device its faking to be.
                            if (!deviceEnumOriginal.Equals(deviceEnumOverride))
                            {
                                // Add the No Upgrade option to the dropdown
                                dropDown.AddDropDownMenuItem(DeviceUpgradeMediator.GetNoUpdateString().GetLocalizedString(), false);

                                //Track that we added an item to the list so we can update the assocation.
                                dropdownItemAdded = true;
                            }
                        }
                        // Otherwise add the fully upgraded device name to the dropdown
                        else
                        {
                            // Don't let the user add themselves to itself, that's silly, they already have it. No upgrade handles that.
                            // Also don't let them add the override device since that's not a valid upgrade either.
                            if (!deviceNewUpgradeEnum.Equals(deviceEnumOverride))
                            {
                                var deviceName = DeviceNameHandler.GetDeviceName(deviceType, deviceNewUpgradeEnum);
                                dropDown.AddDropDownMenuItem(deviceName, false);

                                //Track that we added an item to the list so we can update the assocation.
                                dropdownItemAdded = true;
                            }
                        }

                        // Because the card can't distinguish an upgraded card from its own device, we need to force set this string
                        // because we're overriding the intended device and showing the original device to the user.
                        // This should NEVER overwrite the actual device state, it only helps the user see the actual state of the device
                        // because the device is lieing, and the real parts installed is obscured.
                        if (deviceEnumOverride.Equals(deviceEnumOriginal))
                        {
                            // The label does not depend on the loop item, so every pass writes the
                            // same text. With an empty upgrade list the label and tracked fields
                            // stay unchanged, yet the menu is still enabled.
                            dropDown.currentMenuItemText.text = DeviceUpgradeMediator.GetNoUpdateString().GetLocalizedString();
                        }
                        else
                        {
                            dropDown.currentMenuItemText.text = DeviceNameHandler.GetDeviceName(deviceType, deviceEnumOverride);
                        }

                        // Track the current device for comparison later.
                        deviceEnumOverrideCurrent = deviceEnumOverride;
                        // The actual device is what SpawnUpgradeWarning compares against to detect
                        // a reset.
                        deviceEnumCurrent = deviceEnumOriginal;


                        // Add this dropdown and its chosen enum to the dropdown association list.
                        if (dropdownItemAdded)
                        { 
                            simDeviceDropdownAssociation.Add(dropdownIndex, deviceNewUpgradeEnum);
                            dropdownIndex++;
                        }
                        
                    }

                    // Turn on the upgradable UI flag.
                    DeviceUpgradeMediator.SetUpgradeMenuState(true);

                    ErrorInformer.AddMessage("Change of update UI completed");
                    return;
                }
            }

            // If there were no restrictions about this device, then disable the device upgrade UI for this device.
            ErrorInformer.AddMessage("No device upgrade restriction found for device class. Disabling dropdown");
            DeviceUpgradeMediator.RemoveUpgradeDropdown(deviceType);
        }

        public bool CompareDeviceType(SimDeviceType deviceTypeToCompare)
        {
            return deviceType.Equals(deviceTypeToCompare);
        }

        public SimDeviceType GetDeviceType()
        {
            return deviceType;
        }

        public int GetUpgradeRestrictionsCount()
        {
            return deviceUpgradeRestrictions.Count;
        }
    }
}
