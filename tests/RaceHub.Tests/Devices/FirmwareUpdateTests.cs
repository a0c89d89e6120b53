using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.Services.USBHandler;
using RaceHub.Stubs.Devices;
using RaceHub.Tests.Services;
using RaceHub.Tests.Start;
using RaceHub.Tests.UI;
using ServicesAndManagers;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.Devices
{
    // A device firmware update from the running program, as the pedal page asks for it: the main scene with the stand-in pedals
    // plugged, the download server offering a firmware, the update dialog answered.
    [Collection("Engine")]
    public class FirmwareUpdateTests
    {
        private const string Newest = "firmware/NewestFirmwareVersions - RaceHub 1.0.0.txt";
        private const string Supported = "racehub/RaceHub V1.0.0 Supported Firmware Versions.txt";
        private const string PedalFirmware = "firmware/Calvelin RenroTor Firmware - Pedal - 3.2.0.bin";
        private const ulong PedalFirmwareAddress = 134250496; // where the pedals' bootloader takes the firmware

        private readonly StartFixture _fixture;

        public FirmwareUpdateTests(StartFixture fixture) => _fixture = fixture;

        // The stand-in firmware begins with its version (3.2.0), which the pedals run after their bootloader took it.
        private static readonly string Firmware = "\u0003\u0002\u0000\u0000" + string.Concat(Enumerable.Repeat("Forte pedal firmware 3.2.0. ", 40));

        [Fact]
        public void PedalsOlderThanTheServersFirmwareAreUpdatedThroughTheirBootloaderAndComeBackWithIt()
        {
            var server = LocalServers.Download;
            using var running = new RunningWithPedals(_fixture, () =>
            {
                server.Files[Newest] = "Pedal=3.2.0";
                server.Files[PedalFirmware] = Firmware;
            });
            try
            {
                Assert.Equal(UpdateState.OutDated, running.Pedals.FirmwareVersion.UpdateState); // 3.1.7

                SoftwareUpdateManager.UpdateDeviceFirmware(running.Pedals);
                Assert.True(DeviceFixture.RunUntil(() => OpenDialogs.Find("Pedals: firmware update") != null, 2f));
                OpenDialogs.Click(OpenDialogs.Find("Pedals: firmware update"), "Update");

                Assert.True(DeviceFixture.RunUntil(() => PedalsInProgram().Any(p => Version(p) == new Version(3, 2, 0)), 8f));
                var bootloader = running.StandIn.Bootloader;
                Assert.Equal(PedalFirmwareAddress, bootloader.FirmwareAddress);
                Assert.Equal(Encoding.UTF8.GetBytes(Firmware), bootloader.Firmware);
                var version = running.StandIn.FirmwareVersion;
                Assert.Equal("3.2.0", $"{version.MAJOR}.{version.MINOR}.{version.BUILD}");
                var updated = PedalsInProgram().Single();
                Assert.Equal(UpdateState.Official, updated.FirmwareVersion.UpdateState);
                Assert.False(SoftwareUpdateService.IsUpdatingFirmware);
            }
            finally
            {
                server.Files.Clear();
            }
        }

        // A pedal bootloader with no pedals behind it is offered the server's firmware; once written, it leaves as pedals running it.
        [Fact]
        public void APedalBootloaderFoundIsUpdatedAndLeavesAsPedalsRunningTheFirmware()
        {
            var server = LocalServers.Download;
            using var running = new RunningWithPedals(_fixture, () =>
            {
                server.Files[Newest] = "Pedal=3.2.0";
                server.Files[PedalFirmware] = Firmware;
            });
            try
            {
                running.Devices.Plug(new StandInBootloader(pedalSerial: "PD00011223"));
                Assert.True(DeviceFixture.RunUntil(() => OpenDialogs.Find("Pedals in update mode") != null, 2f));
                OpenDialogs.Click(OpenDialogs.Find("Pedals in update mode"), "Update");

                Assert.True(DeviceFixture.RunUntil(() => PedalsInProgram().Any(p => p.SerialNumber == "PD00011223"), 8f));
                var updated = PedalsInProgram().Single(p => p.SerialNumber == "PD00011223");
                Assert.Equal(new Version(3, 2, 0), Version(updated));
                Assert.Empty(GlobalDeviceManager.BootloaderDevices);
            }
            finally
            {
                server.Files.Clear();
            }
        }

        // A bootloader found while the server names no firmware for it is let go, so that the next update dialog still opens.
        [Fact]
        public void ABootloaderWithNoFirmwareToOfferLeavesTheNextUpdateDialogToOpen()
        {
            var server = LocalServers.Download;
            using var running = new RunningWithPedals(_fixture, () => { });
            try
            {
                running.Devices.Plug(new StandInBootloader(pedalSerial: "PD00011223"));
                Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.BootloaderDevices.Count == 1, 2f));
                EngineHost.Step(5); // the update manager takes up the bootloader, with no firmware named for it
                server.Files[Newest] = "Pedal=3.2.0";
                RunningWithPedals.CheckForUpdates();

                SoftwareUpdateManager.UpdateDeviceFirmware(running.Pedals);
                Assert.True(DeviceFixture.RunUntil(() => OpenDialogs.Find("Pedals: firmware update") != null, 2f));
            }
            finally
            {
                server.Files.Clear();
            }
        }

        // Pedals whose bootloader is older than the server's take its updater first: with the updater empty, no firmware is written
        // to the old bootloader, and the update ends.
        [Fact]
        public void PedalsGetNoFirmwareOnTheirOldBootloaderWhenItsUpdaterIsEmpty()
        {
            var server = LocalServers.Download;
            using var running = new RunningWithPedals(_fixture, () =>
            {
                server.Files[Newest] = "Pedal=3.2.0";
                server.Files[PedalFirmware] = Firmware;
                server.Files["firmware/NewestBootloaderVersions.txt"] = "Pedal=1.1.0"; // the pedals' is 1.0
                server.Files["firmware/Calvelin RenroTor Bootloader Updater - Pedal - 1.1.0.bin"] = "";
            });
            try
            {
                SoftwareUpdateManager.UpdateDeviceFirmware(running.Pedals);
                Assert.True(DeviceFixture.RunUntil(() => OpenDialogs.Find("Pedals: firmware update") != null, 2f));
                OpenDialogs.Click(OpenDialogs.Find("Pedals: firmware update"), "Update");

                Assert.False(DeviceFixture.RunUntil(() => running.StandIn.Bootloader?.Firmware != null, 3f));
                Assert.NotNull(running.StandIn.Bootloader);
                Assert.False(SoftwareUpdateService.IsUpdatingFirmware);
            }
            finally
            {
                server.Files.Clear();
                string updater = SoftwareUpdateService.GetDownloadFolder() + @"BootloaderUpdater\Pedal\";
                File.Delete(updater + "Calvelin RenroTor Bootloader Updater - Pedal.bin");
                if (Directory.Exists(updater)) Directory.Delete(updater);
            }
        }

        // Pedals with a firmware newer than this program supports are not updated: the dialog says so, and no firmware is
        // downloaded or written.
        [Fact]
        public void PedalsWithAFirmwareNewerThanSupportedAreRefusedWithTheirDialog()
        {
            var server = LocalServers.Download;
            using var running = new RunningWithPedals(_fixture, () =>
            {
                server.Files[Newest] = "Pedal=3.2.0";
                server.Files[Supported] = "Pedal=2.5.2,3.0.0";
                server.Files[PedalFirmware] = Firmware;
            });
            try
            {
                Assert.Equal(UpdateState.UnsupportedTooNew, running.Pedals.FirmwareVersion.UpdateState); // 3.1.7

                SoftwareUpdateManager.UpdateDeviceFirmware(running.Pedals);
                Assert.True(DeviceFixture.RunUntil(() => OpenDialogs.Find("Pedals: firmware too new") != null, 2f));
                OpenDialogs.Click(OpenDialogs.Find("Pedals: firmware too new"), "Ok");
                EngineHost.Step(5);

                Assert.Null(running.StandIn.Bootloader);
                Assert.DoesNotContain(PedalFirmware, server.Requested);
                Assert.Equal(new Version(3, 1, 7), Version(PedalsInProgram().Single()));
            }
            finally
            {
                // the supported versions that the program holds from here on: those it starts with
                server.Files.Clear();
                server.Files[Supported] = "Pedal=2.5.2";
                RunningWithPedals.CheckForUpdates();
                server.Files.Clear();
            }
        }

        private static RenroTorPedal[] PedalsInProgram() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().ToArray();

        private static Version Version(RenroTorPedal pedals) => ((VersionBasedFirmwareVersion)pedals.FirmwareVersion).Version;

        /// <summary>
        /// The program started with the stand-in pedals plugged in (a device folder of their own) and its photosensitivity warning
        /// accepted, so that the next dialog can open; then the download server's files are laid and the update check runs again.
        /// On dispose the pedals are unplugged, the program lets go of them and the server's firmware versions are read again.
        /// </summary>
        private sealed class RunningWithPedals : IDisposable
        {
            private readonly string _folder = Path.Combine(Path.GetTempPath(), "racehub-usb-" + Guid.NewGuid().ToString("N")[..8]);
            private readonly string _previousSetting = Environment.GetEnvironmentVariable(Win32Native.DeviceFolderSetting);
            private readonly DeviceFolder _devices;
            public DeviceFolder Devices => _devices;
            private Dictionary<FieldInfo, object> _deviceEventsBefore;
            public readonly StandInPedals StandIn;
            public RenroTorPedal Pedals => PedalsInProgram().Single();

            public RunningWithPedals(StartFixture fixture, Action serverFiles)
            {
                Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, _folder);
                _devices = new DeviceFolder(_folder);
                StandIn = _devices.Plug(new StandInPedals());
                try
                {
                    UpdateQueuesAsInANewProcess();
                    using (new ServicesScene(SWVersionType.RELEASE)) // the managers that the update service asks as it starts
                        SoftwareUpdateService.SoftwareUpdateState = UpdateState.Unknown; // nor is the program's version checked yet
                    DeviceEventsWithoutDestroyedObjects();
                    _deviceEventsBefore = DeviceEvents().ToDictionary(field => field, field => field.GetValue(null));
                    fixture.BootToMainScene();
                    Assert.True(DeviceFixture.RunUntil(() => SoftwareUpdateService.Initialized && PedalsInProgram().Length == 1, 5f));
                    Assert.True(DeviceFixture.RunUntil(() => OpenDialogs.Find("Photosensitivity warning") != null, 2f));
                    OpenDialogs.Click(OpenDialogs.Find("Photosensitivity warning"), "Ok");
                    EngineHost.Step(2);
                    serverFiles();
                    CheckForUpdates();
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            /// <summary>The service's hourly check for updates (firmware versions, supported versions, the program's version), now.</summary>
            public static void CheckForUpdates() =>
                typeof(SoftwareUpdateService).GetMethod("CheckForUpdatesToAppAndDevices", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

            /// <summary>The update manager's device queues as a new process has them: empty. Its handlers of the device events stay
            /// registered from an earlier start in this process and queue the devices of other tests.</summary>
            private static void UpdateQueuesAsInANewProcess()
            {
                foreach (var field in typeof(SoftwareUpdateManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                {
                    var value = field.GetValue(null);
                    if (value is IList list) list.Clear();
                    else if (value?.GetType().GetMethod("Clear", Type.EmptyTypes) is { } clear) clear.Invoke(value, null);
                    else if (!field.IsInitOnly && field.FieldType != typeof(string)) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
            }

            /// <summary>The device manager's events (device changes, bootloader devices, the pages' device changes).</summary>
            private static IEnumerable<FieldInfo> DeviceEvents() => typeof(GlobalDeviceManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(field => typeof(Delegate).IsAssignableFrom(field.FieldType));

            /// <summary>The device manager's events lose the handlers of objects that an earlier start in this process destroyed
            /// (pages that stay subscribed for the program's life): a new process has none, and one that throws keeps the next
            /// handlers from hearing of a device.</summary>
            private static void DeviceEventsWithoutDestroyedObjects()
            {
                foreach (var field in DeviceEvents())
                {
                    if (field.GetValue(null) is not Delegate handlers) continue;
                    var alive = handlers.GetInvocationList().Where(h => h.Target is not UnityEngine.Object target || target != null);
                    field.SetValue(null, Delegate.Combine(alive.ToArray()));
                }
            }

            public void Dispose()
            {
                EngineHost.Reset(); // the main scene with the pedal page ends here, as the process would
                // and with it the handlers its pages (the LED master's sub-panels among them) gave the device manager's events
                foreach (var before in _deviceEventsBefore ?? new Dictionary<FieldInfo, object>()) before.Key.SetValue(null, before.Value);
                _devices.Dispose();
                // the devices are gone: one more look lets the program discard them and end their threads
                new USBDeviceService().CheckUSBDeviceChangesAndUpdateDevices();
                CheckForUpdates(); // the server's files are gone: no newest firmware versions
                // what the update wrote to the download folder (whose path joins its parts with '\', part of a name here)
                string downloads = SoftwareUpdateService.GetDownloadFolder();
                File.Delete(downloads + @"Firmware\Pedal\Calvelin RenroTor Firmware - Pedal.bin");
                File.Delete(downloads + "RaceHub V1.0.0 Supported Firmware Versions.txt");
                if (Directory.Exists(downloads + @"Firmware\Pedal\")) Directory.Delete(downloads + @"Firmware\Pedal\");
                Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, _previousSetting);
                try { Directory.Delete(_folder, true); } catch (IOException) { }
            }
        }
    }
}
