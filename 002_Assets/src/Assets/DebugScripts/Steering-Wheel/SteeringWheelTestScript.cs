/*
 * Debug panel for the first RenroTorSteeringWheel in GlobalDeviceManager: it fills two dropdowns
 * with enum names and shows the HID descriptor type and serial every frame. Firmware and
 * bootloader versions are shown on enable. UI handlers forward to the wheel's
 * CommunicationService, to XML profile import and export, and to GlobalData.GenerateData. Most
 * handlers fetch the wheel again through GetSteeringWheel and return quietly when none is
 * registered.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DebugScripts.Steering_Wheel
{
    public class SteeringWheelTestScript : MonoBehaviour
    {
        #region imp

        public TMP_Dropdown dropdownHwId;

        public TMP_Dropdown dropdownHidDescType;

        public TMP_Text textHidDescType;

        public TMP_Text textSerialNumber;

        public TMP_Text textFirmwareVersion;

        public Toggle toggleRebootWheelOnSetHwId;

        #endregion

        private void Start()
        {
            // The shared helper in rpmTestScript adds the enum names in the same order
            // Enum.GetValues uses later, so a dropdown index maps straight to a value.
            rpmTestScript.FillDropdownWithEnum<RenroTorWheelHardwareId>(dropdownHwId);

            rpmTestScript.FillDropdownWithEnum<SteeringWheelDescriptorType>(dropdownHidDescType);
        }

        private void Update()
        {
            if (!GetSteeringWheel(out RenroTorSteeringWheel steeringWheel))
                return;

            textHidDescType.text = steeringWheel.HidDescriptorType.ToString();
            textSerialNumber.text = steeringWheel.SerialNumber;
        }

        private void OnEnable()
        {
            if (!GetSteeringWheel(out RenroTorSteeringWheel steeringWheel))
                return;

            // Read once per enable rather than every frame, and only when a wheel is present at
            // that moment.
            textFirmwareVersion.text = "FW Version: " + steeringWheel.FirmwareVersion.PresentableString + " \nBL Version: " + steeringWheel.BootloaderVersion.PresentableString;
        }


        public void EnterBootloader()
        {
            // Indexes the list directly, so it assumes at least one wheel is registered.
            GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>()[0]
                .CommunicationService.EnterBootloaderWithAction();
        }

        public void ExportCurrentSettings()
        {
            List<RenroTorSteeringWheel> devices =
                GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();

            if (devices.Count == 0)
            {
                return;
            }

            // The profile is built from the first wheel and exported as a steering wheel profile.
            RenroTorSteeringWheelProfileXML wsv =
                new RenroTorSteeringWheelProfileXML(devices[0]);

            XMLImportExportService.ExportXml
                (wsv, SimDeviceType.SteeringWheel, true, XmlImportExportType.Profile);
        }

        public void ImportSettings()
        {
            XMLImportExportService.ImportXML
                (SimDeviceType.SteeringWheel, XmlImportExportType.Profile);
        }

        public void SetTestSimRunning(bool running)
        {
            // Turns the test sim data generator on or off.
            GlobalData.GenerateData = running;
        }

        public void OnSetHwId()
        {
            // The dropdown index selects the enum value at the same position; it is sent as
            // factory defaults, with an optional reboot taken from the toggle.
            RenroTorWheelHardwareId hwId   = ((RenroTorWheelHardwareId[]) System.Enum.GetValues(typeof(RenroTorWheelHardwareId)))[dropdownHwId.value];
            if (!GetSteeringWheel(out RenroTorSteeringWheel steeringWheel))
                return;

            steeringWheel.CommunicationService.SetFactoryDefaults(hwId, toggleRebootWheelOnSetHwId.isOn);
        }

        public void OnSetHidDescType()
        {
            SteeringWheelDescriptorType descType   = ((SteeringWheelDescriptorType[]) System.Enum.GetValues(typeof(SteeringWheelDescriptorType)))[dropdownHidDescType.value];
            if (!GetSteeringWheel(out RenroTorSteeringWheel steeringWheel))
                return;

            steeringWheel.CommunicationService.SetHidDescriptorTypeWithAction(descType);
        }

        public void OnSetSerialNumber(string serial)
        {
            // The serial must be exactly 10 characters; "ABC123" (length 6) is reported through
            // ErrorInformer and nothing is sent.
            if (serial.Length != 10)
            {
                ErrorInformer.AddErrorWithTrace($"Length of serial is {serial.Length}! must be 10");
                return;
            }


            if (!GetSteeringWheel(out RenroTorSteeringWheel steeringWheel))
                return;

            steeringWheel.CommunicationService.SetProductSerial(serial);
        }

        public void OnRebootDevice()
        {
            if (!GetSteeringWheel(out RenroTorSteeringWheel steeringWheel))
                return;

            steeringWheel.CommunicationService.RebootDeviceWithAction();
        }
                
        
        /// <summary>
        /// Returns true with the first registered wheel, or false with null when the list is empty.
        /// </summary>
        private static bool GetSteeringWheel(out RenroTorSteeringWheel steeringWheel)
        {
            List<RenroTorSteeringWheel> devices =
                GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();

            if (devices.Count == 0)
            {
                steeringWheel = null;
                return false;
            }

            steeringWheel = devices[0];
            return true;
        }

    }
}
