using System;
using System.IO;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using ServicesAndManagers;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.SimData
{
    // GlobalSimData and GlobalData are static and log through ErrorInformer, which asks the scene's LogFileManager:
    // the tests of them share this collection and run alone.
    [CollectionDefinition("GlobalSimData", DisableParallelization = true)]
    public class GlobalSimDataCollection : ICollectionFixture<SimDataFixture> { }

    /// <summary>Puts the managers GlobalSimData and GlobalData reach into the scene, in a home of their own. GameDataMediator's maps
    /// come from the scene file, which is not here: it is empty, and logs each game data event as unknown.</summary>
    public sealed class SimDataFixture : IDisposable
    {
        /// <summary>
        /// A new folder each run, under the temp folder, so runs do not see each other's files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "racehub-simdata-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The HOME the run started with, put back on Dispose.
        /// </summary>
        private readonly string _home = Environment.GetEnvironmentVariable("HOME");
        private readonly GameObject _managers;

        public SimDataFixture()
        {
            Directory.CreateDirectory(_folder);
            // HOME points into the folder before any manager is added. Whatever the managers keep
            // under the home lands there and goes with the folder.
            Environment.SetEnvironmentVariable("HOME", _folder);
            _managers = new GameObject("Managers");
            _managers.AddComponent<LogFileManager>();
            _managers.AddComponent<GetSWVersion>();
            _managers.AddComponent<ApplicationQuitManager>();
            _managers.AddComponent<GameDataMediator>();
            _managers.AddComponent<SingletonManager>();
            // SimConnect starts the maker's service from the common data folder when it does not run: its stand-in
            string service = SoftwareUpdateService.GetCommonDataPath() + "RaceHub_Service.exe";
            // File.Copy needs the target folder to exist.
            Directory.CreateDirectory(Path.GetDirectoryName(service));
            // Overwrites a copy left by an earlier run.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "RaceHub_Service.exe"), service, true);
            // The copy needs the owner's execute bit to be started. File.SetUnixFileMode throws on
            // Windows.
            File.SetUnixFileMode(service, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        public void Dispose()
        {
            // The managers go before HOME is put back.
            UnityEngine.Object.DestroyImmediate(_managers);
            Environment.SetEnvironmentVariable("HOME", _home);
            // A folder that cannot be deleted is left behind rather than failing the run. Only
            // IOException is caught.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
