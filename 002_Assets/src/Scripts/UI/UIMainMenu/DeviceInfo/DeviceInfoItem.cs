/*
 * Fills one row of a device info list. Start writes localized titles into the title labels.
 * SetDeviceInfo copies a device's name, firmware version, bootloader version and serial into the
 * value labels. The manual and colour setters let a caller override the text and styling. The
 * upgrade row is optional: SetUpgradeTextState shows or hides it and records the flag that Start
 * reads, so it has to be called before Start runs for the upgrade title to get its localized text.
 */
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

namespace UI.DeviceInfo
{
    /// <summary>
    /// Component for each device item in the device info list
    /// </summary>
    public class DeviceInfoItem : MonoBehaviour
    {
        /// <summary>
        /// Value labels and their title labels are paired per row; the title labels get text only
        /// in Start, while the value labels are written by the setter methods.
        /// </summary>
        [SerializeField] private TextMeshProUGUI deviceTypeText, deviceTypeTitleText;
        [SerializeField] private TextMeshProUGUI deviceUpgradeText, deviceUpgradeTitleText;
        [SerializeField] private TextMeshProUGUI deviceVersionText, deviceVersionTitleText;
        [SerializeField] private TextMeshProUGUI deviceVersionBootloaderText, deviceVersionBootloaderTitleText;
        [SerializeField] private TextMeshProUGUI deviceSerialText, deviceSerialTitleText;

        /// <summary>
        /// Each localized string is resolved once, in Start; deviceUpgradeTitle is resolved only
        /// when the upgrade row was enabled beforehand.
        /// </summary>
        [SerializeField] private LocalizedString deviceNameTitle,deviceUpgradeTitle;
        [SerializeField] private LocalizedString deviceVersionTitle,deviceVersionBootloaderTitle,deviceSerialTitle;
        
        /// <summary>
        /// Marker compared against device.SerialNumber, and also the default replacement, so by
        /// default a device without a serial shows this same marker.
        /// </summary>
        private const string StringDeviceNoSerial = "??????????";
        /// <summary>
        /// Set by SetUpgradeTextState and read only in Start.
        /// </summary>
        private bool deviceUpgraded;

        private void Start()
        {
            deviceTypeTitleText.text = deviceNameTitle.GetLocalizedString();
            deviceVersionTitleText.text = deviceVersionTitle.GetLocalizedString();
            deviceVersionBootloaderTitleText.text = deviceVersionBootloaderTitle.GetLocalizedString();
            deviceSerialTitleText.text = deviceSerialTitle.GetLocalizedString();

            if (deviceUpgraded)
            {
                deviceUpgradeTitleText.text = deviceUpgradeTitle.GetLocalizedString();
            }
        }

        /// <summary>
        /// Sets the info text for each device item
        /// </summary>
        /// <param name="device">The device to get data from</param>
        /// <param name="noDeviceSerialReplacement">What should be shown if there is no serial number?</param>
        public void SetDeviceInfo(RenroTorDevice device, string noDeviceSerialReplacement = StringDeviceNoSerial)
        {
            // The name is written first because the error messages below append
            // deviceTypeText.text to identify the device.
            deviceTypeText.text = device.GetDeviceName();
            
            // A missing version is logged with a trace through ErrorInformer and shown as "N/A"
            // instead of throwing.
            if (device.FirmwareVersion != null)
            {
                deviceVersionText.text = device.FirmwareVersion.PresentableString;
            }
            else
            {
                ErrorInformer.AddErrorWithTrace("Can't get device firmware version for " + deviceTypeText.text);
                deviceVersionText.text = "N/A";
            }

            if (device.BootloaderVersion != null)
            {
                deviceVersionBootloaderText.text = device.BootloaderVersion.PresentableString;
            }
            else
            {
                ErrorInformer.AddErrorWithTrace("Can't get device bootloader version for " + deviceTypeText.text);
                deviceVersionBootloaderText.text = "N/A";
            }

            // A serial that differs from the marker is shown as is; for example, a device
            // reporting "??????????" called with replacement "-" shows "-".
            if (device.SerialNumber != StringDeviceNoSerial)
            {
                deviceSerialText.text = device.SerialNumber;
            }
            else if (device.SerialNumber == StringDeviceNoSerial)
            {
                deviceSerialText.text = noDeviceSerialReplacement;
            }
            else 
            {
                ErrorInformer.AddErrorWithTrace("Can't get device serial number for" + deviceTypeText.text);
                deviceSerialText.text = "N/A";
            }
        }
        
        /// <summary>
        /// Allows for manual setting of info text
        /// </summary>
        /// <param name="type"></param>
        /// <param name="version"></param>
        /// <param name="serial"></param>
        public void SetDeviceInfoManual(string type, string version, string serial)
        {
            // This overload leaves the upgrade and bootloader labels as they were.
            deviceTypeText.text = type;
            deviceVersionText.text = version;
            deviceSerialText.text = serial;
        }

        /// <summary>
        /// Allows for manual setting of info text
        /// </summary>
        /// <param name="type"></param>
        /// <param name="upgrade"></param>
        /// <param name="version"></param>
        /// <param name="serial"></param>
        public void SetDeviceInfoManual(string type, string upgrade, string version, string serial)
        {
            // Like the three-argument overload but also sets the upgrade label; the bootloader
            // label is still untouched.
            deviceTypeText.text = type;
            deviceUpgradeText.text = upgrade;
            deviceVersionText.text = version;
            deviceSerialText.text = serial;
        }

        public void SetDeviceInfoUpgrade(string upgrade)
        {
            deviceUpgradeText.text = upgrade;
        }

        /// <summary>
        /// Hides or shows both the upgrade value and title objects, and stores the flag so a later
        /// Start localizes the upgrade title only when shown.
        /// </summary>
        public void SetUpgradeTextState(bool state)
        {
            deviceUpgraded = state;
            deviceUpgradeText.gameObject.SetActive(state);
            deviceUpgradeTitleText.gameObject.SetActive(state);
        }

        /// <summary>
        /// Colours the type title together with the value labels; SetTitleTextColor colours the
        /// type value label with the other titles, so between them every label is coloured once.
        /// </summary>
        public void SetTextcolor(ColorStyleNames color)
        {
            deviceTypeTitleText.color = ColorStyleUtil.GetColorFromStyle(color);
            deviceUpgradeText.color = ColorStyleUtil.GetColorFromStyle(color);
            deviceVersionText.color = ColorStyleUtil.GetColorFromStyle(color);
            deviceSerialText.color = ColorStyleUtil.GetColorFromStyle(color);
            deviceVersionBootloaderText.color = ColorStyleUtil.GetColorFromStyle(color);
        }

        public void SetTitleTextColor(ColorStyleNames color)
        {
            deviceUpgradeTitleText.color = ColorStyleUtil.GetColorFromStyle(color);
            deviceVersionTitleText.color = ColorStyleUtil.GetColorFromStyle(color);
            deviceSerialTitleText.color = ColorStyleUtil.GetColorFromStyle(color);
            deviceVersionBootloaderTitleText.color = ColorStyleUtil.GetColorFromStyle(color);
            deviceTypeText.color = ColorStyleUtil.GetColorFromStyle(color);
        }
    }
}
