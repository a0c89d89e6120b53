/*
 * Drives the program's device classes against devices that DeviceFixture plugs in. It covers
 * discovery and creation through USBDeviceService and GlobalDeviceManager, firmware and status
 * reads, register, LED and pedal calibration round trips, and XML profile export and import. It
 * also covers the move into bootloader mode, DirectInput sign-up and sign-off, and the
 * IsDeviceConnected notifier. Replies come back through queued commands, so most tests send a
 * command and then poll with DeviceFixture.RunUntil until the device class or the fixture's device
 * model shows the value. The fixture is shared by every test in the class, and the "Engine"
 * collection keeps these tests from running in parallel with others in it. Tests that plug extra
 * devices unplug them in finally blocks, so the fixture's own wheelbase, wheel and pedals stay the
 * ones the lookups below find.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MenuHandling.DialogBoxes;
using Mediators.Pedals;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.Devices.BootloaderDevices;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.DirectInput;
using Race_Hub_Scripts.Services.USBHandler;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Wheelbase;
using Race_Hub_Scripts.MelteNo.XML.Handbrake;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using RaceHub.Start;
using RaceHub.Stubs.Devices;
using SharpDX.DirectInput;
using ServicesAndManagers.ProfileManagers;
using UnityEngine.Localization;
using Xunit;

namespace RaceHub.Tests.Devices
{
    // The device jobs through the program's classes as the main scene joins them: the stand-in devices found by
    // USBDeviceService, made by GlobalDeviceManager and spoken to through their communication services and USB handles;
    // and the DirectInput stand-in's joysticks, polled by DirectInputService.
    [Collection("Engine")]
    public class DeviceJobTests : IClassFixture<DeviceFixture>
    {
        /// <summary>
        /// The shared fixture: the plugged device models (Wheelbase, Wheel, Pedals, Handbrake), the
        /// recorded Changes and BootloaderChanges events, and the Devices folder used to plug and
        /// unplug more devices.
        /// </summary>
        private readonly DeviceFixture _fixture;

        /// <summary>
        /// xUnit passes the same fixture instance to every test in this class, so state a test
        /// leaves on it is seen by later tests.
        /// </summary>
        public DeviceJobTests(DeviceFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Looked up anew on each access with an unfiltered Single, so it throws if no wheelbase or
        /// more than one is made; no test here plugs a second wheelbase.
        /// </summary>
        private static RenroTorWheelbase Wheelbase => GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>().Single();

        /// <summary>
        /// Filtered by the fixture wheel's first interface path, because another test plugs a
        /// second steering wheel, and an unfiltered Single would then throw.
        /// </summary>
        private RenroTorSteeringWheel Wheel => GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>()
            .Single(w => w.GetDeviceUSBPath() == _fixture.Wheel.Interfaces[0].DevicePath);

        /// <summary>
        /// Filtered by path for the same reason: other tests plug extra pedals alongside the
        /// fixture's.
        /// </summary>
        private RenroTorPedal Pedals => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>()
            .Single(p => p.GetDeviceUSBPath() == _fixture.Pedals.Interfaces[0].DevicePath);

        /// <summary>
        /// Casts to VersionBasedFirmwareVersion, so a device reporting another IFirmwareVersion
        /// kind makes the test fail with an InvalidCastException rather than a wrong comparison.
        /// </summary>
        private static System.Version Version(IFirmwareVersion version) => ((VersionBasedFirmwareVersion)version).Version;

        [Fact]
        public void PluggedWheelbaseWheelAndPedalsAreFoundMadeAndAnnounced()
        {
            // Each property is read once, so every assert below checks the same instances.
            var wheelbase = Wheelbase;
            var wheel = Wheel;
            var pedals = Pedals;

            Assert.IsType<RenroTorWheelbaseForte>(wheelbase);
            Assert.IsType<RenroTorSteeringWheelForteGT>(wheel);
            Assert.IsType<RenroTorPedalForte>(pedals);
            // All three must have finished their setup, not merely been made.
            Assert.True(wheelbase.Initialized && wheel.Initialized && pedals.Initialized);
            Assert.Equal(SimDeviceUsbConnectionType.Win32, pedals.UsbConnectionType);
            // the wheel's shift lights and flag light, from its PCB layout
            Assert.Equal((ForteGtPcbLayout.RpmLeds, 1), (wheel.LedCountUsedRev, wheel.LedCountUsedFlag));
            // Matching on the hash id and the serial ties each Added event to the device actually
            // made, not just to any device of that type.
            Assert.Contains(_fixture.Changes, e => e.eventType == DeviceChangedEventType.Added && e.deviceId == wheelbase.GetDeviceHashId()
                && e.deviceIdentifier.DeviceType == SimDeviceType.Wheelbase && e.serialNumber == _fixture.Wheelbase.Serial);
            Assert.Contains(_fixture.Changes, e => e.eventType == DeviceChangedEventType.Added && e.deviceId == wheel.GetDeviceHashId()
                && e.deviceIdentifier.DeviceType == SimDeviceType.SteeringWheel && e.serialNumber == _fixture.Wheel.Serial);
            // The pedals' event is matched by its device name instead of a serial.
            Assert.Contains(_fixture.Changes, e => e.eventType == DeviceChangedEventType.Added && e.deviceId == pedals.GetDeviceHashId()
                && e.deviceIdentifier.DeviceType == SimDeviceType.Pedal && e.deviceName == "Forte Pedals");
        }

        [Fact]
        public void UsbCheckNamesTheClassOfAPluggedWheelWheelbaseAndPedals()
        {
            // A fresh service scans the plugged devices; the result is keyed by the device class
            // each device was matched to, so the Single lookups also fail if a class is found
            // twice.
            var found = new USBDeviceService().CheckForPresentUSBDevicesAndGetPaths();

            Assert.Equal(_fixture.Wheel.Interfaces[0].DevicePath, found.Single(x => x.Key == typeof(RenroTorSteeringWheelForteGT)).Value.mainPath);
            Assert.Equal(_fixture.Wheelbase.Interfaces[0].DevicePath, found.Single(x => x.Key == typeof(RenroTorWheelbaseForte)).Value.mainPath);
            var pedals = found.Single(x => x.Key == typeof(RenroTorPedalForte)).Value;
            Assert.Equal(_fixture.Pedals.Interfaces[0].DevicePath, pedals.mainPath);
            // The pedals' second interface is filed as their gamepad path under key 1, apart from
            // the main path taken from interface 0.
            Assert.Equal(_fixture.Pedals.Interfaces[1].DevicePath, pedals.gamepadPathsDict.Single(p => p.Key == 1).Value);
        }

        [Fact]
        public void FirmwareStatusAndSerialAreReadThroughTheDeviceClasses()
        {
            var wheelbase = Wheelbase;
            var wheel = Wheel;
            var pedals = Pedals;

            // Versions and serials are compared with literals, so they must match what the
            // fixture's devices are set up to report.
            Assert.Equal(new System.Version(1, 21, 240), Version(wheelbase.FirmwareVersion));
            Assert.Equal(new System.Version(1, 1, 0), Version(wheelbase.BootloaderVersion));
            Assert.Equal("WB00054321", wheelbase.SerialNumber);
            Assert.Equal(WheelbaseSystemStatus.operational, wheelbase.SystemStatus);
            // Ordering by profile index makes the name order independent of the dictionary's
            // enumeration order.
            Assert.Equal(new[] { "Default", "Comfort", "My profile" }, wheelbase.Profiles.OrderBy(p => p.Key).Select(p => p.Value.Name));

            Assert.Equal(new System.Version(2, 4, 21), Version(wheel.FirmwareVersion));
            Assert.Equal(new System.Version(1, 2, 0), Version(wheel.BootloaderVersion));
            Assert.Equal("RW00012345", wheel.SerialNumber);
            Assert.Equal(25, wheel.GlobalLedTimerCount);
            // The LED state is compared with the fixture's model instead of a literal, so either
            // side may change without breaking the test.
            Assert.Equal(_fixture.Wheel.LedOverallState, wheel.LedOverallState);

            Assert.Equal(new System.Version(3, 1, 7), Version(pedals.FirmwareVersion));
            Assert.Equal("PD00067890", pedals.SerialNumber);
            // The hardware id lands in the mechanical overrides container, from which the LED
            // layout below is derived.
            Assert.Equal(RenroTorPedalHardwareId.Forte, pedals.MechOverridesContainer.HwIdActual);
            Assert.Equal(PedalLedLayoutType.LedLayoutFull, pedals.ActualMechLayout.LedLayout);
            Assert.True(pedals.ClutchConnected);
        }

        [Fact]
        public void WheelbaseDriveParameterIsSentAndReadBack()
        {
            var wheelbase = Wheelbase;
            // The register index is an int because both _smpResultsDict and the fixture's
            // Parameters are keyed by int.
            const int register = (int)WheelbaseSMPRegisters.SMP_TORQUELIMIT_PEAK;

            // The set is queued before the get, and commands run in queue order, so the read-back
            // can only show 1234 if the set reached the device first.
            wheelbase.CommunicationService.ChangeRegisterValueWithAction(WheelbaseSMPRegisters.SMP_TORQUELIMIT_PEAK, 1234);
            wheelbase.CommunicationService.GetSmpRegistersWithAction(new List<int> { register });

            // RunUntil returns false when its wait ends without the condition, so a lost reply
            // fails the assert instead of hanging the test.
            Assert.True(DeviceFixture.RunUntil(() => wheelbase._smpResultsDict.TryGetValue(register, out int value) && value == 1234));
            // The fixture's own register confirms the value was written to the device, not only
            // cached in the program.
            Assert.Equal(1234, _fixture.Wheelbase.Parameters[register]);
        }

        [Fact]
        public void WheelLedStateIsSentAndReadBack()
        {
            var wheel = Wheel;

            // Queued first; the dummy command and the status request below follow it in order.
            wheel.CommunicationService.SetLedOverallStateWithAction(LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL);
            // forgets the state the set's answer left, so that only the wheel's status can bring it back
            wheel.CommunicationService.AddDummyCommandToQueue(() => wheel.LedOverallState = LED_OVERALL_STATE_TYPE.LED_NO_STATE);
            // Only this status reply can set LedOverallState back once the dummy command has
            // cleared it.
            wheel.CommunicationService.GetStatusPacketWithAction();

            Assert.True(DeviceFixture.RunUntil(() => wheel.LedOverallState == LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL));
            // The fixture's wheel holding the state shows the set reached the device.
            Assert.Equal(LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL, _fixture.Wheel.LedOverallState);
        }

        // A wheel with the three-gamepad descriptor and a fourth gamepad report: the fourth report's buttons are buttons
        // 97 to 128, and leave the third report's buttons (65 to 96) as they were.
        [Fact]
        public void FourthGamepadReportOfAWheelSetsItsOwnButtons()
        {
            var wheel = Wheel;
            // The parsers and the merged report are private instance members, so they are reached
            // by reflection.
            const BindingFlags NonPublic = BindingFlags.Instance | BindingFlags.NonPublic;

            // Report id 4 with buttons = 1 goes through the third collection's parser, and report
            // id 5 with buttons = 2 through the fourth's. Going by the comment above, bit 0 of the
            // first is button 65 and bit 1 of the second is button 98.
            typeof(RenroTorSteeringWheel).GetMethod("ReadAndParseGamepadCollection3", NonPublic).Invoke(wheel, new object[] { new SteeringWheelGamepadHid3 { id = 4, buttons = 1 } });
            typeof(RenroTorSteeringWheel).GetMethod("ReadAndParseGamepadCollection4", NonPublic).Invoke(wheel, new object[] { new SteeringWheelGamepadHid2 { id = 5, buttons = 2 } });

            // The merged report the parsers write into; buttons4 holds the third report's word and
            // buttons5 the fourth's.
            var report = (SteeringWheelGamepadHidSingleV2)typeof(RenroTorSteeringWheel).GetField("gamepadHidSingle", NonPublic).GetValue(wheel);
            // (1, 2) shows each parser wrote only its own word; had the fourth overwritten the
            // third, buttons4 would not be 1.
            Assert.Equal((1u, 2u), (report.buttons4, report.buttons5));
        }

        // A queued command that throws (as one that reads a reply it did not get) is logged, and leaves the queue free:
        // the wait for the device's queue to empty ends.
        [Fact]
        public void QueueIsFreeAgainAfterAQueuedCommandThrows()
        {
            var pedals = Pedals;

            // The dummy command throws inside the queue as a command reading a missing reply
            // would.
            pedals.analogService.AddDummyCommandToQueue(() => throw new System.InvalidOperationException("no reply"));

            // The queue only reports empty and done if it moved on after the exception instead of
            // stalling on the failed command.
            Assert.True(DeviceFixture.RunUntil(() => pedals.DeviceCommunicator.IsQueueEmptyAndTasksDone()));
        }

        [Fact]
        public void PedalDeadzoneIsSentAndCalibrationReadBack()
        {
            var pedals = Pedals;
            // Pin 1 of the program's analog settings, the side the read-back fills.
            var brake = pedals.AnalogSettings.AnalogPins[1];
            // Set on the fixture's device first, so 3900 can only reach the program through the
            // read below.
            _fixture.Pedals.Pins[1].CalibrationMax = 3900;

            // The deadzone set is queued ahead of the read of pin 1's calibrations and deadzones,
            // so that reply already carries 25.
            pedals.analogService.SetDeadzoneMin(1, 25);
            pedals.analogService.GetCalibrationsAndDeadzonesWithAction(1);

            // Waiting on CalibrationMax, which only the read can bring; once it arrives, the
            // deadzone from the same reply is checked.
            Assert.True(DeviceFixture.RunUntil(() => brake.CalibrationMax == 3900));
            Assert.Equal(25, brake.DeadzoneMin);
            // The fixture's pin holding 25 shows the set was written to the device.
            Assert.Equal(25, _fixture.Pedals.Pins[1].DeadzoneMin);
        }

        [Fact]
        public void PedalCalibrationMaxSetChangesTheUpperCalibrationAndLeavesTheLower()
        {
            var clutch = _fixture.Pedals.Pins[2];
            // A known lower value, so a set that wrongly wrote both bounds would show up as a
            // changed CalibrationMin.
            clutch.CalibrationMin = 150;

            Pedals.analogService.SetCalibrationMax(2, 3800);

            // The wait is on the fixture's pin, since this test checks what the device receives,
            // not a read-back.
            Assert.True(DeviceFixture.RunUntil(() => clutch.CalibrationMax == 3800));
            Assert.Equal(150, clutch.CalibrationMin);
        }

        [Theory]
        [InlineData(PedalPin.Brake, 100, 200, 0.9f)] // the stand-in's load cell brake: the load cell values
        [InlineData(PedalPin.Throttle, 65, 65, 1f)]  // its throttle variant is not in the list: the default range
        public void CalibrationRangeOfAPedalComesFromItsVariantElseTheDefault(PedalPin pin, int paddingMin, int paddingMax, float rangeMax)
        {
            // a sub-panel mediator of the pedal page, with the variants' calibration values as the scene holds them
            var calibration = new MediatorPedalsCalibration();
            // The mediator's private serialized lists are filled directly, as the scene would
            // supply them.
            UnityEngine.EngineHost.SetField(calibration, "BrakeVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalBrakeVariant, CalibrationValuesContainer>>
            {
                new() { Key = PedalBrakeVariant.BrakeVariantHydraulic, Value = new CalibrationValuesContainer { CalibrationRangeMax = 0.5f, CalibrationPaddingMinVal = 1, CalibrationPaddingMaxVal = 2 } },
                new() { Key = PedalBrakeVariant.BrakeVariantLoadCell, Value = new CalibrationValuesContainer { CalibrationRangeMax = 0.9f, CalibrationPaddingMinVal = 100, CalibrationPaddingMaxVal = 200 } }
            });
            UnityEngine.EngineHost.SetField(calibration, "ThrottleVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalThrottleVariant, CalibrationValuesContainer>>
            {
                new() { Key = PedalThrottleVariant.ThrottleVariantStandard, Value = new CalibrationValuesContainer { CalibrationRangeMax = 0.7f, CalibrationPaddingMinVal = 7, CalibrationPaddingMaxVal = 7 } }
            });

            // For Brake, the pedals' brake variant is looked up in the brake list and its
            // container's values are returned: 100, 200, 0.9. For Throttle, no entry matches the
            // pedals' variant, so the default 65, 65, 1 comes back.
            var range = calibration.GetPedalCalibrationRangeInfo(pin, Pedals);

            // One tuple compare reports all three values on failure.
            Assert.Equal((paddingMin, paddingMax, rangeMax), (range.CalibrationPaddingMinVal, range.CalibrationPaddingMaxVal, range.CalibrationRangeMax));
        }

        [Fact]
        public void WheelbaseProfileWrittenToXmlIsReadBackByTheProfileManager()
        {
            var wheelbase = Wheelbase;
            // The index of the profile named "My profile" in the wheelbase's profile dictionary.
            int index = wheelbase.Profiles.Single(p => p.Value.Name == "My profile").Key;
            // SetProfileSetting returns whether the change was taken; the XML built next reads the
            // profile at that index and carries 900.
            Assert.True(wheelbase.SetProfileSetting(index, WheelbaseProfileSettings.addr_max_angle, 900));
            var xml = new WheelbaseProfileXML(index, wheelbase);
            // The file goes to the wheelbase's default XML directory, joined with a backslash and
            // named after the XML's DefaultFileName.
            string path = XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Wheelbase) + "\\" + xml.DefaultFileName + ".xml";

            Assert.True(XMLImportExportService.ExportXmlToPath(xml, path, false));
            // Importing registers the read profile with the profile manager under its guid.
            XMLImportExportService.ImportFromPath(path, false, false);

            var read = WheelbaseProfileManager.GetProfile(xml.guid);
            // A different instance shows the profile came from the file, not from the object just
            // exported.
            Assert.NotSame(xml, read);
            Assert.Equal("My profile", read.name);
            Assert.Equal(900, read.ToWheelbaseProfile().Settings[WheelbaseProfileSettings.addr_max_angle]);
            // The first 16 bytes of byteStore hold the profile's guid; the slice throws if the
            // store is shorter.
            Assert.Equal(xml.guid, new System.Guid(read.byteStore[..16]));
            File.Delete(path);
        }

        // The handbrake is found and made on its pedal electronics; a profile made from it is written to XML and read back by
        // the handbrake's profile manager, with the deadzone and input mode the handbrake reported.
        [Fact]
        public void HandbrakeIsFoundAndItsProfileWrittenToXmlIsReadBack()
        {
            // IsType both checks the handbrake's class and returns it cast, so it can be used
            // below.
            var handbrake = Assert.IsType<RenroTorHandBrakeForte>(GlobalDeviceManager.GetAllDevicesOfType<RenroTorHandbrake>().Single());
            Assert.True(handbrake.Initialized);
            Assert.Equal(_fixture.Handbrake.Serial, handbrake.SerialNumber);
            Assert.Equal(new System.Version(2, 3, 1), Version(handbrake.FirmwareVersion));
            var xml = new RenroTorHandbrakeProfileXML(handbrake);
            string path = XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Handbrake) + "\\" + xml.DefaultFileName + ".xml";

            Assert.True(XMLImportExportService.ExportXmlToPath(xml, path, false));
            XMLImportExportService.ImportFromPath(path, false, false);

            var read = HandbrakeProfileManager.GetProfile(xml.guid);
            Assert.NotSame(xml, read);
            // 40 and Analog come from what the fixture's handbrake reported, passed through the
            // XML round trip.
            Assert.Equal(40, read.brake.deadzoneMaximum);
            Assert.Equal(HandbrakeInputModes.Analog, read.inputMode);
            Assert.Equal(SimDeviceClass.Forte, read.DeviceClass);
            File.Delete(path);
        }

        // A profile that an older RaceHub wrote for the wheel (no rotaries, no rocker switches) is brought up to date as the
        // wheel's profile manager reads it: its RPM limits become fractions.
        [Fact]
        public void WheelProfileOfAnOlderRaceHubIsUpdatedWhenRead()
        {
            // The version string marks the XML as written by an older program, which
            // ValidateValues upgrades.
            var xml = new RenroTorSteeringWheelProfileXML(Wheel) { RaceHubVersion = "2.2.0" };
            // Captured before validation so the upgraded value can be compared with it.
            float limit = xml.rpmLeds[0].activeLimit;

            Assert.True(xml.ValidateValues());
            // For example, an activeLimit of 85 becomes 0.85 after validation.
            Assert.Equal(limit / 100f, xml.rpmLeds[0].activeLimit);
        }

        [Fact]
        public void PedalsResetIntoTheirBootloaderAreRecognisedAsIt()
        {
            // Separate pedals are plugged, because entering the bootloader removes the device and
            // the fixture's pedals must stay for other tests.
            var standIn = _fixture.Devices.Plug(new StandInPedals());
            RenroTorPedal pedals = null;
            // The lambda assigns the made device as it appears, so the test gets the instance for
            // this path.
            Assert.True(DeviceFixture.RunUntil(() => (pedals = GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>()
                .SingleOrDefault(p => p.GetDeviceUSBPath() == standIn.Interfaces[0].DevicePath)) != null));

            pedals.EnterBootloaderMode();

            try
            {
                Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.BootloaderDevices.Values.Any(b => b is RenroTorBootloaderPedal)));
                Assert.Contains(_fixture.BootloaderChanges, e => e.eventType == DeviceChangedEventType.Added && e.deviceIdentifier.DeviceType == SimDeviceType.Pedal);
                // The old device's Removed event shows it was let go rather than kept next to its
                // bootloader.
                Assert.Contains(_fixture.Changes, e => e.eventType == DeviceChangedEventType.Removed && e.deviceId == pedals.GetDeviceHashId());
                Assert.DoesNotContain(GlobalDeviceManager.ConnectedMelteNo.Values, d => d == pedals);
            }
            finally
            {
                // The bootloader device exists only if the pedals reset into it; it is unplugged
                // before the pedals themselves.
                if (standIn.Bootloader != null) _fixture.Devices.Unplug(standIn.Bootloader);
                _fixture.Devices.Unplug(standIn);
            }
        }

        [Fact]
        public void WheelLaunchingItsBootloaderIsRecognisedAsItsBootloaderDevice()
        {
            // This wheel is plugged with a gamepad interface. The try starts before the lookup, so
            // the wheel is unplugged even if it never appears.
            var standIn = _fixture.Devices.Plug(new StandInSteeringWheel(gamepad: true));
            try
            {
                RenroTorSteeringWheel wheel = null;
                Assert.True(DeviceFixture.RunUntil(() => (wheel = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>()
                    .SingleOrDefault(w => w.GetDeviceUSBPath() == standIn.Interfaces[0].DevicePath)) != null));

                wheel.EnterBootloaderMode();

                Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.BootloaderDevices.Values.Any(b => b is RenroTorBootloaderSteeringWheel)));
                Assert.Contains(_fixture.BootloaderChanges, e => e.eventType == DeviceChangedEventType.Added && e.deviceIdentifier.DeviceType == SimDeviceType.SteeringWheel);
                Assert.Contains(_fixture.Changes, e => e.eventType == DeviceChangedEventType.Removed && e.deviceId == wheel.GetDeviceHashId());
                Assert.DoesNotContain(GlobalDeviceManager.ConnectedMelteNo.Values, d => d == wheel);
            }
            finally
            {
                if (standIn.Bootloader != null) _fixture.Devices.Unplug(standIn.Bootloader);
                _fixture.Devices.Unplug(standIn);
            }
        }

        // Two joysticks signed up with the DirectInput service, then one signed off: a button pressed on each, again and
        // again, reaches the update event only from the joystick still signed up.
        [Fact]
        public void AJoystickSignedOffSendsNoUpdatesWhileAnotherStaysSignedUp()
        {
            var kept = System.Guid.NewGuid();
            var signedOff = System.Guid.NewGuid();
            // Registers two joysticks with one button each; each call returns the queue of updates
            // the service will poll for that joystick.
            var buttons = new[] { kept, signedOff }.Select(g => DirectInput.Register(new DeviceInstance { InstanceGuid = g, InstanceName = "Joystick" }, new Capabilities { ButtonCount = 1 })).ToArray();
            var updated = new ConcurrentQueue<System.Guid>();
            // The service passes the joystick's guid and name pair as sender; its key tells which
            // joystick the update came from.
            System.EventHandler<JoystickUpdate[]> onUpdate = (sender, updates) => updated.Enqueue(((KeyValuePair<System.Guid, string>)sender).Key);
            DirectInputService.UpdateJoystickEvent += onUpdate;
            try
            {
                DirectInputService.SignUp(new List<System.Guid> { kept, signedOff });
                // Signing off right after signing up means the second joystick should never
                // report, even though both get presses.
                DirectInputService.SignOff(new List<System.Guid> { signedOff });

                // Up to 300 rounds of about 10 ms each, ending early once the kept joystick has
                // reported three times.
                for (int i = 0; i < 300 && updated.Count(g => g == kept) < 3; i++)
                {
                    // Each round presses button 0 (value 128) on both joysticks, locking each
                    // queue while writing to it.
                    foreach (var button in buttons) lock (button) button.Enqueue(new JoystickUpdate { Offset = JoystickOffset.Buttons0, Value = 128 });
                    Thread.Sleep(10);
                }

                Assert.True(updated.Count(g => g == kept) >= 3);
                // A single update from the signed-off joystick fails the test, however many the
                // kept one sent.
                Assert.DoesNotContain(signedOff, updated);
            }
            finally
            {
                // The kept joystick is signed off and both are unregistered, so later tests see no
                // joysticks from this one.
                DirectInputService.SignOff(new List<System.Guid> { kept });
                DirectInputService.UpdateJoystickEvent -= onUpdate;
                DirectInput.Unregister(kept);
                DirectInput.Unregister(signedOff);
            }
        }

        // The main menu's notifier of plugged devices, hidden and shown again, announces none of the devices plugged in before
        // and a device plugged in afterwards once.
        [Fact]
        public void ADeviceNotifierShownAgainAnnouncesAPluggedDeviceOnce()
        {
            // DialogBoxHandler's private static notification queue, read by reflection to count
            // what the notifier posted.
            var queue = (System.Collections.IEnumerable)typeof(DialogBoxHandler)
                .GetField("_notificationQueue", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Counts queued notifications whose text names the pedals with the plural connected
            // message.
            int Announced() => queue.Cast<object>().Count(n => n.ToString().Contains("Forte Pedals are connected"));
            var notifier = new UnityEngine.GameObject("IsDeviceConnected").AddComponent<IsDeviceConnected>();
            // The notifier's localized message fields, which the scene would supply, are set on
            // its private fields.
            UnityEngine.EngineHost.SetField(notifier, "connectedMessage", new LocalizedString("Notifications", " is connected"));
            UnityEngine.EngineHost.SetField(notifier, "connectedMessagePlural", new LocalizedString("Notifications", "are connected"));
            StandInPedals standIn = null;
            // Taken first, so notifications left by earlier tests don't affect the counts.
            var before = Announced();
            try
            {
                UnityEngine.EngineHost.Frame(); // it starts with the devices plugged in
                // Disabling and enabling the GameObject again runs the notifier's disable and
                // enable handling; no device may be announced again because of it.
                notifier.gameObject.SetActive(false);
                notifier.gameObject.SetActive(true);
                UnityEngine.EngineHost.Frame();
                Assert.Equal(before, Announced());

                standIn = _fixture.Devices.Plug(new StandInPedals());
                Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>()
                    .Any(p => p.GetDeviceUSBPath() == standIn.Interfaces[0].DevicePath)));
                // Two frames let the notifier handle the new device and post its notification.
                UnityEngine.EngineHost.Step(2);
                // Exactly one more: a notifier subscribed twice after being shown again would post
                // two.
                Assert.Equal(before + 1, Announced());
            }
            finally
            {
                // The notifier is destroyed so it doesn't go on posting during later tests.
                UnityEngine.Object.Destroy(notifier.gameObject);
                if (standIn != null) _fixture.Devices.Unplug(standIn);
            }
        }

        // The notifier of plugged devices gone with its page leaves the device changes: it takes none of a device plugged in afterwards.
        [Fact]
        public void ADeviceNotifierGoneWithItsPageTakesNoMoreDeviceChanges()
        {
            var notifier = new UnityEngine.GameObject("IsDeviceConnected").AddComponent<IsDeviceConnected>();
            StandInPedals standIn = null;
            try
            {
                UnityEngine.EngineHost.Frame(); // it starts with the devices plugged in
                UnityEngine.Object.Destroy(notifier.gameObject);
                UnityEngine.EngineHost.Frame();
                // The number of device types the notifier took before the new pedals are plugged.
                var taken = notifier.deviceTypeActivated.Count;

                standIn = _fixture.Devices.Plug(new StandInPedals());
                Assert.True(DeviceFixture.RunUntil(() => GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>()
                    .Any(p => p.GetDeviceUSBPath() == standIn.Interfaces[0].DevicePath)));
                // An unchanged count shows the destroyed notifier no longer receives device
                // changes.
                Assert.Equal(taken, notifier.deviceTypeActivated.Count);
            }
            finally
            {
                if (standIn != null) _fixture.Devices.Unplug(standIn);
            }
        }
    }
}
