using System;
using System.IO;
using Race_Hub_Scripts.Services.USBHandler;
using RaceHub.Stubs.Devices;
using UnityEngine;

namespace RaceHub.Tests.Start
{
    /// <summary>Tests of the start with every device the stand-in plays plugged in, in a device folder of their own: the program
    /// finds them once its main scene is up, as in a run of the start.</summary>
    public abstract class EveryStandInDevicePlugged : IDisposable
    {
        protected readonly StartFixture Fixture;
        protected readonly DeviceFolder Plugged;
        /// <summary>
        /// Eight hex characters of a new Guid keep the folder name short and apart from other runs.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "racehub-devices-" + Guid.NewGuid().ToString("N")[..8]);
        /// <summary>
        /// The setting and engine version as found, put back on Dispose.
        /// </summary>
        private readonly string _previousSetting = Environment.GetEnvironmentVariable(Win32Native.DeviceFolderSetting);
        private readonly string _previousVersion = EngineHost.Version;

        protected EveryStandInDevicePlugged(StartFixture fixture)
        {
            Fixture = fixture;
            // Changed before the devices are plugged and before any boot, so the program looks in
            // this folder.
            Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, _folder);
            Plugged = StandInSet.PlugAll(new DeviceFolder(_folder));
        }

        public void Dispose()
        {
            // The engine is reset first, then its version is put back.
            EngineHost.Reset();
            EngineHost.Version = _previousVersion;
            Plugged.Dispose();
            // the devices are gone: one more look lets the program discard them and end their threads
            new USBDeviceService().CheckUSBDeviceChangesAndUpdateDevices();
            // Put back only after the last look, so that look still sees this folder.
            Environment.SetEnvironmentVariable(Win32Native.DeviceFolderSetting, _previousSetting);
            // A folder that cannot be deleted is left. Only IOException is caught.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
