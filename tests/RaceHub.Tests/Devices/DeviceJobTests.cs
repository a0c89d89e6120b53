using System.Collections.Generic;
using System.IO;
using System.Linq;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.Devices.BootloaderDevices;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Wheelbase;
using RaceHub.Stubs.Devices;
using ServicesAndManagers.ProfileManagers;
using Xunit;

namespace RaceHub.Tests.Devices
{
    // The device jobs through the program's classes as the main scene joins them: the stand-in devices found by
    // USBDeviceService, made by GlobalDeviceManager and spoken to through their communication services and USB handles.
    [Collection("Engine")]
    public class DeviceJobTests : IClassFixture<DeviceFixture>
    {
        private readonly DeviceFixture _fixture;

        public DeviceJobTests(DeviceFixture fixture)
        {
            _fixture = fixture;
        }

        private static RenroTorWheelbase Wheelbase => GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>().Single();

        [Fact]
        public void PluggedWheelbaseIsFoundMadeAndAnnounced()
        {
            var wheelbase = Wheelbase;

            Assert.Equal("Forte Wheelbase", wheelbase.GetDeviceName());
            Assert.Equal(SimDeviceUsbConnectionType.Win32, wheelbase.UsbConnectionType);
            Assert.True(wheelbase.Initialized);
            Assert.Contains(_fixture.Changes, e => e.eventType == DeviceChangedEventType.Added && e.deviceId == wheelbase.GetDeviceHashId()
                && e.deviceIdentifier.DeviceType == SimDeviceType.Wheelbase && e.serialNumber == _fixture.Wheelbase.Serial);
        }

        [Fact]
        public void WheelbaseFirmwareStatusAndSerialAreRead()
        {
            var wheelbase = Wheelbase;

            Assert.Equal(new System.Version(1, 8, 3), ((VersionBasedFirmwareVersion)wheelbase.FirmwareVersion).Version);
            Assert.Equal(new System.Version(1, 1, 0), ((VersionBasedFirmwareVersion)wheelbase.BootloaderVersion).Version);
            Assert.Equal("WB00054321", wheelbase.SerialNumber);
            Assert.Equal(WheelbaseSystemStatus.operational, wheelbase.SystemStatus);
            Assert.Equal(new[] { "Default", "Comfort", "My profile" }, wheelbase.Profiles.OrderBy(p => p.Key).Select(p => p.Value.Name));
        }

        [Fact]
        public void WheelbaseDriveParameterIsSentAndReadBack()
        {
            var wheelbase = Wheelbase;
            const int register = (int)WheelbaseSMPRegisters.SMP_TORQUELIMIT_PEAK;

            wheelbase.CommunicationService.ChangeRegisterValueWithAction(WheelbaseSMPRegisters.SMP_TORQUELIMIT_PEAK, 1234);
            wheelbase.CommunicationService.GetSmpRegistersWithAction(new List<int> { register });

            Assert.True(DeviceFixture.RunUntil(() => wheelbase._smpResultsDict.TryGetValue(register, out int value) && value == 1234));
            Assert.Equal(1234, _fixture.Wheelbase.Parameters[(ushort)register]);
        }

        [Fact]
        public void WheelbaseProfileWrittenToXmlIsReadBackByTheProfileManager()
        {
            var wheelbase = Wheelbase;
            int index = wheelbase.Profiles.Single(p => p.Value.Name == "My profile").Key;
            Assert.True(wheelbase.SetProfileSetting(index, WheelbaseProfileSettings.addr_max_angle, 900));
            var xml = new WheelbaseProfileXML(index, wheelbase);
            string path = XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Wheelbase) + "\\" + xml.DefaultFileName + ".xml";

            Assert.True(XMLImportExportService.ExportXmlToPath(xml, path, false));
            XMLImportExportService.ImportFromPath(path, false, false);

            var read = WheelbaseProfileManager.GetProfile(xml.guid);
            Assert.NotSame(xml, read);
            Assert.Equal("My profile", read.name);
            Assert.Equal(900, read.ToWheelbaseProfile().Settings[WheelbaseProfileSettings.addr_max_angle]);
            Assert.Equal(xml.guid, new System.Guid(read.byteStore[..16]));
            File.Delete(path);
        }

        [Fact]
        public void WheelBootloaderPluggedInIsRecognised()
        {
            // as the wheel does on "launch bootloader": the stand-in plugs in its bootloader (a WinUSB device)
            var bootloader = _fixture.Devices.Plug(new StandInBootloader(9267, 45568));
            try
            {
                Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.BootloaderDevices.Values.Any(b => b is RenroTorBootloaderSteeringWheel)));
                Assert.Contains(_fixture.BootloaderChanges, e => e.eventType == DeviceChangedEventType.Added
                    && e.deviceIdentifier.DeviceType == SimDeviceType.SteeringWheel);
            }
            finally
            {
                _fixture.Devices.Unplug(bootloader);
            }
        }
    }
}
