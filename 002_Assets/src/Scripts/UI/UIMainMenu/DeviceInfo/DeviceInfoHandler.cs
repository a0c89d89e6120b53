/*
 * Builds the main-menu list of connected devices, with a localized title row above one row per
 * device from GlobalDeviceManager.ConnectedMelteNo, and shows the app version. The device-changed
 * event only sets a flag, and Update performs the rebuild on the next frame. Each rebuild destroys
 * every earlier row, creates new ones, marks upgraded pedals and wheelbases, shows the upgrade
 * column in the title row only if any device is upgraded, and then forces an immediate layout
 * pass.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Manager;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace UI.DeviceInfo
{
    public class DeviceInfoHandler : MonoBehaviour
    {
        [SerializeField] private DeviceInfoItem deviceInfoItemPrefab;
        [SerializeField] private DeviceInfoItem deviceInfoItemTitles;
        [SerializeField] private Transform layout;
        [SerializeField] private RectTransform layoutRect;
        [SerializeField] private RectTransform parentRect;
        [SerializeField] private ColorStyleNames titleColor;
        [SerializeField] private ColorStyleNames itemColor;
        [SerializeField] private LocalizedString deviceNameTitle;
        [SerializeField] private LocalizedString deviceUpgradeTitle;
        [SerializeField] private LocalizedString deviceVersionTitle;
        [SerializeField] private LocalizedString deviceSerialTitle;
        [SerializeField] private LocalizedString deviceNoSerialText;
        
        
        private List<DeviceInfoItem> generatedItems = new List<DeviceInfoItem>();
        /// <summary>
        /// Set by the device event and cleared by Update once the rows are rebuilt, so several
        /// events in one frame cause only one rebuild.
        /// </summary>
        private bool deviceChanged = false;
        
        [SerializeField] private TextMeshProUGUI raceHubVersionText;
        [SerializeField] private GameObject noDeviceText;


        private void Start()
        {
            // The title row is filled with the four localized headers and is never destroyed by
            // later rebuilds.
            deviceInfoItemTitles.SetDeviceInfoManual(deviceNameTitle.GetLocalizedString(), deviceUpgradeTitle.GetLocalizedString(), deviceVersionTitle.GetLocalizedString(), deviceSerialTitle.GetLocalizedString());
            deviceInfoItemTitles.SetTextcolor(titleColor);
            GenerateDeviceInfoTitles(FetchDevices());
            GlobalDeviceManager.DeviceChangedEvent += OnDeviceAddedEvent;
            UpdateSWVersionText();
            ForceRebuild();
        }

        private void Update()
        {
            if (deviceChanged)
            {
                GenerateDeviceInfoTitles(FetchDevices());
                deviceChanged = false;
            }
        }

        private void UpdateSWVersionText()
        {
            // Non-release builds show the raw Application.version; release builds show the update
            // service's formatted version string.
            if (GetSWVersion.GetVersionType() != SWVersionType.RELEASE)
                raceHubVersionText.text = Application.version;
            else
                raceHubVersionText.text = SoftwareUpdateService.GetCurrentVersionPresentableString();
        }

        private void OnDeviceAddedEvent(object sender, DeviceChangedEventArgs args)
        {
            this.deviceChanged = true;
        }

        /// <summary>
        /// AddRange copies the dictionary's values into a new list, so the rebuild loop does not
        /// iterate the manager's collection directly.
        /// </summary>
        private List<RenroTorDevice> FetchDevices()
        {
            List<RenroTorDevice> foundDevices = new List<RenroTorDevice>();

            foundDevices.AddRange(GlobalDeviceManager.ConnectedMelteNo.Values);

            return foundDevices;
        }

        /// <summary>
        /// With zero devices, the old rows are still removed and only the no-device text remains
        /// visible.
        /// </summary>
        private void GenerateDeviceInfoTitles(List<RenroTorDevice> devices)
        {
            // Remove old generated items
            foreach (var generatedItem in this.generatedItems)
            {
                Destroy(generatedItem.gameObject);
            }

            this.generatedItems.Clear();

            // If there are no devices tell user
            bool noDevicesFound = (devices.Count == 0);
            noDeviceText.SetActive(noDevicesFound);

            // Generate new
            bool anyDeviceUpgraded = false;
            foreach (var device in devices)
            {
                DeviceInfoItem generatedItem = Instantiate(deviceInfoItemPrefab.gameObject, layout).GetComponent<DeviceInfoItem>();
                generatedItem.SetDeviceInfo(device, deviceNoSerialText.GetLocalizedString());
                generatedItem.SetTitleTextColor(titleColor);
                generatedItem.SetTextcolor(itemColor);

                bool anyUpgradedDevices = false;

                if (device is RenroTorPedal)
                {
                    RenroTorPedal pedal = (RenroTorPedal)device;
                    // A pedal counts as upgraded when it has overrides; its shown name comes from
                    // the hardware id found through the override.
                    if (MediatorPedalsMaster.PedalsHaveOverrides(pedal))
                    {
                        anyDeviceUpgraded = true;
                        anyUpgradedDevices = true;
                        string deviceName = DeviceNameHandler.GetPedalName(Mediators.DeviceUpgradeMediator.FindPedalHardwareIdFromOverride(pedal));
                        generatedItem.SetDeviceInfoUpgrade(deviceName);
                    }
                }
                else if (device is RenroTorWheelbase)
                {
                    RenroTorWheelbase wheelbase = (RenroTorWheelbase)device;
                    // A wheelbase's upgrade name comes from its reported hardware type.
                    if (wheelbase.IsUpgraded())
                    {
                        anyDeviceUpgraded = true;
                        anyUpgradedDevices = true;
                        string deviceName = DeviceNameHandler.GetWheelbaseName(wheelbase.GetWheelbaseHardwareType());
                        generatedItem.SetDeviceInfoUpgrade(deviceName);
                    }
                }
                else
                {
                    // no upgrade
                    generatedItem.SetDeviceInfoUpgrade(string.Empty);
                }

                generatedItem.SetUpgradeTextState(anyUpgradedDevices);

                this.generatedItems.Add(generatedItem);
            }

            this.deviceInfoItemTitles.SetUpgradeTextState(anyDeviceUpgraded);

            // Rebuilds right away so the new rows are laid out in the same frame they are created.
            ForceRebuild();
        }

        private void ForceRebuild()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.parentRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.layoutRect);
        }
    }
}
