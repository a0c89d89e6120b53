/*
 * Drives a display device reached over a HidV2 USB channel, and works out which of several
 * hardware models and firmware feature levels is attached. The constructor stores one communicator
 * in the base field and builds an SDCardService on it. Firmware reads, the bootloader switch and
 * the self-handling service all go through that service. Initialize runs on the thread pool: it
 * reads the firmware string, lets CheckDeviceVersion set the name, model, LED counts, feature
 * version and compatibility, then either disposes the device or registers it with
 * GlobalDeviceManager. UpdateFirmware queues a job that downloads firmware, switches to bootloader
 * mode and starts an external updater.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using QuavaVex.Services.RaceLCD;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.Services.IXNENOR;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Manager;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Debug = System.Diagnostics.Debug;

namespace Race_Hub_Scripts.MelteNo.Devices
{
    public class RaceLCD : RenroTorDevice
    {
        /// <summary>
        /// Public, and overwritten by CheckDeviceVersion with the detected model. GetDeviceName and
        /// GetDeviceUiName both return it, so they report this default until initialization has
        /// classified the device.
        /// </summary>
        public string name = "Race LCD";
        
        /// <summary>
        /// Casts the base field on every access. This works only because the constructor stores a
        /// DeviceUsbCommunicatorHidV2 there; any other type in that field would throw
        /// InvalidCastException.
        /// </summary>
        new public DeviceUsbCommunicatorHidV2 DeviceCommunicator => (DeviceUsbCommunicatorHidV2) deviceCommunicator;

        private string firmwareString;

        private RaceLCDHardwareVersion raceLCDHardwareVersion;
        private RaceLCDFeatureVersion raceLCDFeatVersion;

        public const int NUMBER_OF_ANALOG_PINS = 8;

        /// <summary>
        /// Minimum and maximum are both fv2_3, so the range check in CheckDeviceVersion passes only
        /// a feature version equal to fv2_3; any other value falls into one of the update branches.
        /// </summary>
        private RaceLCDFeatureVersion minFeatVersion = RaceLCDFeatureVersion.fv2_3;
        private RaceLCDFeatureVersion maxFeatVersion = RaceLCDFeatureVersion.fv2_3;


        public List<Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds.SimDeviceLed> Leds = new List<Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds.SimDeviceLed>();

        private int externalLedCount;
        private RGBVersion rGBVersion;
        private int backLitButtonCount;

        private Compatible compatible;

        private static string Name => "Race LCD";

        public SDCardService sdCardService;

        public RaceLCD(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : 
            base(USBPath, writeHandle, readHandle, 1, gamepadSafeFileHandles)
        {
            // Replaces whatever the base constructor set up. The SD card service on the next line
            // wraps this same instance, so both share one channel to the device.
            deviceCommunicator = new DeviceUsbCommunicatorHidV2(USBPath, writeHandle, readHandle, 1, this);
            sdCardService = new SDCardService((DeviceUsbCommunicatorHidV2) deviceCommunicator);
            connected = true;
        }

        public override Color DefaultSolidColor => Color.FromArgb(255, 57, 0);

        public static HidPidVidHolder[] DeviceIds => new HidPidVidHolder[]{  };

        public override bool HasLeds()
        {
            return false;
        }

        public override void Initialize(bool setup = true)
        {
            // The work runs on the thread pool and Initialize returns at once. Callers can't rely
            // on firmwareString, name or Initialized being set when the call comes back.
            Task.Run(() =>
            {
                initializingCurrently = true;
                ErrorInformer.AddMessageWithTrace("Start initializing", "RaceLCD");
                // This string drives the compatibility check here, and UpdateFirmware later passes
                // it to GetFirmwareType to pick the download.
                firmwareString = sdCardService.GetFirmwareVersion();

                CheckDeviceVersion(firmwareString);
                // An incompatible device is disposed and returns early, so it never reaches
                // MoveFromInitializingToConnected and Initialized stays false.
                if(compatible != Compatible.isCompatible)
                {
                    Dispose();
                    ErrorInformer.AddMessageWithTrace("Device Compatibility: "+compatible.ToString(), "RaceLCD");
                    return;
                }

                initializingCurrently = false;
                Initialized = true;
                try
                {
                    // A failure while moving the device into the connected set is logged and
                    // disposes the device, so the exception doesn't escape the task.
                    GlobalDeviceManager.MoveFromInitializingToConnected(this);
                }
                catch (Exception e)
                {
                    ErrorInformer.AddMessageWithTrace("Error:" + e.Message, "RaceLCD");
                    Dispose();
                }
                ErrorInformer.AddMessageWithTrace("Finished initializing", "RaceLCD");
                RaceLcdSelfHandlingService ixnenorSvc = new RaceLcdSelfHandlingService(sdCardService, raceLCDFeatVersion);
            });
        }

        public override string GetFirmwareString()
        {
            return firmwareString;
        }

        public override string GetDeviceName()
        {
            return name;
        }

        public override string GetDeviceUiName()
        {
            return name;
        }

        public override RenroTorDeviceIdentifier GetDeviceIdentifier()
        {
            return DeviceIdentifier;
        }

        public override List<Enum> GetFirmwareIdentifiers()
        {
            return new List<Enum>();
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType.Display;
        }

        /// <summary>
        /// Static, so every instance reports the same identifier, whichever model
        /// CheckDeviceVersion detected.
        /// </summary>
        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new RenroTorDeviceIdentifier(SimDeviceType.RaceLCD, SimDeviceClass.RaceLCD, SimDeviceManufacturer.IXNENOR);

        public override void CheckFirmwareVersionState()
        {
        }

        public override void UpdateFirmware()
        {
            Task.Run(() =>
            {
                // The whole update is handed to the communicator's queue as one job; this task
                // only enqueues it.
                Action newB = () =>
                {
                    // Built by plain string concatenation, so the install folder path must end
                    // with a separator. The download folder paths below rely on the same rule.
                    string LcdUpdatePath = SoftwareUpdateService.GetInstallFolderPath() + @"Firmware Update Tools\UGTV2FirmwareUpdater.exe";
                    // These text files in the download folder are the only trace of the job's
                    // progress, because the early returns below report nothing else.
                    File.WriteAllText(SoftwareUpdateService.GetDownloadFolder() + "fwApp.txt", "fwApp:" + LcdUpdatePath);

                    if (!File.Exists(LcdUpdatePath))
                    {
                        return;
                    }

                    string filePath = SoftwareUpdateService.DownloadLatestFirmware(SimDeviceType.Display, SoftwareUpdateService.GetFirmwareType(firmwareString));
                    File.WriteAllText(SoftwareUpdateService.GetDownloadFolder() + "filePath.txt", "filePath:" + filePath);

                    // An empty path from the download step ends the job before anything is sent to
                    // the device.
                    if (filePath == "")
                    {
                        return;
                    }

                    // Bootloader mode is requested only after both the updater and the firmware
                    // file are confirmed, so a missing tool or failed download never leaves the
                    // device switched over.
                    if (!sdCardService.SetBootLoaderMode())
                    {
                        File.WriteAllText(SoftwareUpdateService.GetDownloadFolder() + "SetBootLoaderMode.txt", "SetBootLoaderMode Failed");
                        return;
                    }

                    // The firmware path is wrapped in quotes so that a path containing spaces
                    // reaches the updater as one argument.
                    Process.Start(LcdUpdatePath, "\"" + filePath + "\"");
                };

                DeviceCommunicator.AddToQueue(newB);
            });
        }

        public override void EnterBootloaderMode()
        {

        }

        private void CheckDeviceVersion(string firmwareString)
        {
            // The type code and the build date both come from the same firmware string; the type
            // code picks the model and the date picks the feature version.
            string FirmwareVersion2 = SoftwareUpdateService.GetFirmwareType(firmwareString);
            DateTime firmware_date = SoftwareUpdateService.GetFirmwareDate(firmwareString);
            DateTime firmware_2_0 = new DateTime(2019, 06, 01);
            DateTime firmware_2_2 = new DateTime(2019, 08, 12);
            DateTime firmware_2_3 = new DateTime(2020, 01, 01);
            
            // A string without this marker is treated as first-generation hardware. It counts as
            // compatible only when its firmware date equals one exact build date. DateTime
            // equality compares ticks, so any other date, or a non-midnight time, asks for a
            // firmware update.
            if (!firmwareString.Contains("IXNENOR G4"))
            {
                name = "Race LCD v1";
                raceLCDHardwareVersion = RaceLCDHardwareVersion.RaceLCDv1;
                raceLCDFeatVersion = RaceLCDFeatureVersion.fv1_0;
                rGBVersion = RGBVersion.NonRGB;
                externalLedCount = 6;
                backLitButtonCount = 0;
                if(firmware_date == new DateTime(2017, 03, 18))
                    compatible = Compatible.isCompatible;
                else
                    compatible = Compatible.NeedFirmwareUpdate;
            }
            else
            {
                // The type code needs at least four characters, or Substring throws
                // ArgumentOutOfRangeException. The first two characters pick the hardware family
                // and the next two the revision. For example, "UGrD" gives "UG" and "rD", which is
                // an RGB v2 unit with six external LEDs.
                string hdType = FirmwareVersion2.Substring(0, 2);
                string subType = FirmwareVersion2.Substring(2, 2);

                if (hdType == "CC")
                {
                    if (subType == "rA")
                    {
                        name = "Cube Controls CSX 1";
                        raceLCDHardwareVersion = RaceLCDHardwareVersion.CSX1;
                    }
                    else if (subType == "rC")
                    {
                        name = "Cube Controls CSX 2";
                        raceLCDHardwareVersion = RaceLCDHardwareVersion.CSX2;
                    }
                    else if (subType == "rE")
                    {
                        name = "Cube Controls GT-X";
                        raceLCDHardwareVersion = RaceLCDHardwareVersion.GTX;
                    }
                    else
                    {
                        // Unknown revisions return early, leaving the feature version and the LED
                        // and button counts at their earlier values.
                        compatible = Compatible.Incompatible;
                        return;
                    }
                    externalLedCount = 0;
                    backLitButtonCount = 16;
                    rGBVersion = RGBVersion.NonRGB;
                }
                else if (hdType == "UG")
                {
                    if (subType == "rB")
                    {
                        name = "Race LCD v2";
                        rGBVersion = RGBVersion.NonRGB;
                        raceLCDHardwareVersion = RaceLCDHardwareVersion.RaceLCDv2;
                    }
                    else if (subType == "rD")
                    {
                        name = "Race LCD v2 RGB";
                        raceLCDHardwareVersion = RaceLCDHardwareVersion.RaceLCDv2RGB;
                        rGBVersion = RGBVersion.RGB1;
                    }
                    else
                    {
                        compatible = Compatible.Incompatible;
                        return;
                    }
                    externalLedCount = 6;
                    backLitButtonCount = 0;

                }
                else
                {
                    compatible = Compatible.Incompatible;
                    return;
                }
                // Dates are tested from newest to oldest. A date later than firmware_2_3 gives
                // fv_Future, an exact match gives fv2_3, a date from firmware_2_2 on gives fv2_2,
                // a date from firmware_2_0 on gives fv2_1, and anything earlier gives fv2_0.
                if (firmware_date > firmware_2_3)
                {
                    raceLCDFeatVersion = RaceLCDFeatureVersion.fv_Future;
                }
                else if (firmware_date == firmware_2_3)
                {
                    raceLCDFeatVersion = RaceLCDFeatureVersion.fv2_3;
                }
                else if (firmware_date >= firmware_2_2)
                {
                    raceLCDFeatVersion = RaceLCDFeatureVersion.fv2_2;
                }
                else if (firmware_date >= firmware_2_0)
                {
                    raceLCDFeatVersion = RaceLCDFeatureVersion.fv2_1;
                }
                else
                {
                    raceLCDFeatVersion = RaceLCDFeatureVersion.fv2_0;
                }

                // first: compare with minimum feature version
                // second: compare with maximum feature version
                if (raceLCDFeatVersion < minFeatVersion)
                    compatible = Compatible.NeedFirmwareUpdate;
                else if (raceLCDFeatVersion > maxFeatVersion)
                    compatible = Compatible.NeedSoftwareUpdate;
                else
                    compatible = Compatible.isCompatible;
            }
        }
    }
}
