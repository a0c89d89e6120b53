using System;
using System.Reflection;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using ServicesAndManagers;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.Services
{
    /// <summary>Not yet run: SoftwareUpdateService waits on the device classes and the dialog boxes.</summary>
    public class SoftwareUpdateServiceTests
    {
        private static void SetInstance<T>(T instance) where T : MonoBehaviour =>
            typeof(SingletonMonoBehaviour<T>).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, instance);

        [Fact]
        public void SoftwareUpdateService_AnswersItsVersionsFromTheLocalDownloadServer()
        {
            using var server = new UpdateServerHost();
            Environment.SetEnvironmentVariable("RACEHUB_DOWNLOAD_SERVER", server.Url);
            server.Files["racehubdev/currentswversionfortest.txt"] = "1.1.0";
            server.Files["racehubdev/currentbuildnumberfortest.txt"] = "0";
            var managers = new GameObject("Managers");
            var version = managers.AddComponent<GetSWVersion>();
            version.versionType = SWVersionType.DEVTEST;
            SetInstance(version);
            var internet = managers.AddComponent<InternetConnectionService>();
            EngineHost.SetField(internet, "addressToPing", "127.0.0.1");
            SetInstance(internet);

            SoftwareUpdateService.CheckForSoftwareUpdate();

            Assert.Equal(new Version(1, 0, 0), SoftwareUpdateService.GetCurrentSoftwareVersion()); // the stand-in's Application.version
            Assert.Equal(new Version(1, 1, 0), SoftwareUpdateService.OnlineVersion);
            Assert.Equal(UpdateState.OutDated, SoftwareUpdateService.SoftwareUpdateState);
            Assert.Contains("racehubdev/currentswversionfortest.txt", server.Requested);
            Assert.EndsWith("Download\\", SoftwareUpdateService.GetDownloadFolder());
        }
    }
}
