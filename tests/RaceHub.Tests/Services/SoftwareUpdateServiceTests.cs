/*
 * Runs SoftwareUpdateService's update check against the run-wide local download server, with the
 * online version and build number served as files under racehubdev/. Each test builds its own
 * manager scene with an InternetConnectionService and removes any folders it created on the way to
 * the download folder. Each also clears the server's files in finally, because the server and the
 * service's static results outlive the test. The cases cover a newer online version with a
 * firmware download, an online version that does not parse, and how version and build decide the
 * update state.
 */
using System;
using System.IO;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using ServicesAndManagers;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.Services
{
    /// <summary>
    /// xUnit runs tests of one collection one after another, which matters here since they share
    /// the scene singletons, environment settings and the server.
    /// </summary>
    [Collection("Engine")]
    public class SoftwareUpdateServiceTests
    {
        /// <summary>Removes afterwards the folders that a test made on the way to the download folder (the service set it when it
        /// started, perhaps under the home of another test that is gone since).</summary>
        private sealed class MadeFolders : IDisposable
        {
            /// <summary>
            /// The outermost folder of the path that did not exist yet, or null when the whole path
            /// already existed.
            /// </summary>
            private readonly string _first;

            public MadeFolders(string path)
            {
                // Walks up from the path while folders are missing. Each step overwrites _first,
                // so it ends at the highest missing ancestor.
                for (var dir = new DirectoryInfo(path); dir != null && !dir.Exists; dir = dir.Parent)
                    _first = dir.FullName;
            }

            public void Dispose()
            {
                // One recursive delete of that ancestor removes everything made under it,
                // including the downloaded files.
                if (_first != null && Directory.Exists(_first)) Directory.Delete(_first, true);
            }
        }

        [Fact]
        public void SoftwareUpdateService_StartsAndAnswersItsVersionsAndFilesFromTheLocalDownloadServer()
        {
            var server = LocalServers.Download;
            // 1.1.0 is above the program's 1.0.0, so the check must report the program as
            // outdated.
            server.Files["racehubdev/currentswversionfortest.txt"] = "1.1.0";
            server.Files["racehubdev/currentbuildnumberfortest.txt"] = "0";
            // Served under the path the firmware download asks for a display at version 2.4.
            server.Files["lcdupdate/lcd/UGTLCDV2-2.4.hex"] = ":00000001FF";
            // no CoroutineHandler in this scene: the background check of the service's start waits for one, and does not run beside this one
            using var scene = new ServicesScene(SWVersionType.DEVTEST, typeof(InternetConnectionService));
            // Made before the check, so that the folders the check creates still count as missing
            // here.
            using var made = new MadeFolders(SoftwareUpdateService.GetDownloadFolder());
            try
            {
                SoftwareUpdateService.CheckForSoftwareUpdate();

                Assert.Equal(new Version(1, 0, 0), SoftwareUpdateService.GetCurrentSoftwareVersion()); // the stand-in's Application.version
                Assert.Equal(new Version(1, 1, 0), SoftwareUpdateService.OnlineVersion);
                Assert.Equal(UpdateState.OutDated, SoftwareUpdateService.SoftwareUpdateState);
                // The check stores the online version it received in the download folder.
                Assert.Equal("1.1.0", File.ReadAllText(SoftwareUpdateService.GetDownloadFolder() + "onlineswversion.txt"));
                string firmware = SoftwareUpdateService.DownloadLatestFirmware(SimDeviceType.Display, "2.4");
                // The firmware lands in the download folder under its file name on the server.
                Assert.Equal(SoftwareUpdateService.GetDownloadFolder() + "UGTLCDV2-2.4.hex", firmware);
                Assert.Equal(":00000001FF", File.ReadAllText(firmware));
            }
            finally
            {
                server.Files.Clear(); // later checks find nothing
            }
        }

        [Fact]
        public void AnOnlineVersionThatIsNotAVersionEndsTheCheckWithoutAnException()
        {
            var server = LocalServers.Download;
            server.Files["racehubdev/currentswversionfortest.txt"] = "not a version";
            server.Files["racehubdev/currentbuildnumberfortest.txt"] = "0";
            using var scene = new ServicesScene(SWVersionType.DEVTEST, typeof(InternetConnectionService));
            using var made = new MadeFolders(SoftwareUpdateService.GetDownloadFolder());
            try
            {
                // Record.Exception gives null when the check returns without throwing.
                Assert.Null(Record.Exception(SoftwareUpdateService.CheckForSoftwareUpdate));
            }
            finally
            {
                server.Files.Clear();
            }
        }

        /// <summary>
        /// Traced: online 1.0.0 against application 1.0.0 is current, and online 0.9.9 below it
        /// makes the program a beta. Build 6 above the application's build 5 is outdated, while an
        /// equal build 5 is current.
        /// </summary>
        [Theory]
        [InlineData("1.0.0", "0", "1.0.0", UpdateState.Official)]
        [InlineData("0.9.9", "0", "1.0.0", UpdateState.Beta)]
        [InlineData("1.0.0", "6", "1.0.0.5", UpdateState.OutDated)]    // a newer build of the same version
        [InlineData("1.0.0", "5", "1.0.0.5", UpdateState.Official)]
        public void TheOnlineVersionAndBuildMakeTheProgramCurrentBetaOrOutdated(string online, string build, string application, UpdateState state)
        {
            var server = LocalServers.Download;
            server.Files["racehubdev/currentswversionfortest.txt"] = online;
            server.Files["racehubdev/currentbuildnumberfortest.txt"] = build;
            using var scene = new ServicesScene(SWVersionType.DEVTEST, typeof(InternetConnectionService));
            using var made = new MadeFolders(SoftwareUpdateService.GetDownloadFolder());
            EngineHost.Version = application; // the build number is read from the running program's version
            try
            {
                SoftwareUpdateService.CheckForSoftwareUpdate();

                Assert.Equal(state, SoftwareUpdateService.SoftwareUpdateState);
            }
            finally
            {
                // Restored to the 1.0.0 that the first test expects as the program's version.
                EngineHost.Version = "1.0.0";
                server.Files.Clear();
            }
        }
    }
}
