using System;
using System.IO;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using ServicesAndManagers;
using Xunit;

namespace RaceHub.Tests.Services
{
    [Collection("Engine")]
    public class SoftwareUpdateServiceTests
    {
        [Fact]
        public void SoftwareUpdateService_StartsAndAnswersItsVersionsAndFilesFromTheLocalDownloadServer()
        {
            var server = LocalServers.Download;
            server.Files["racehubdev/currentswversionfortest.txt"] = "1.1.0";
            server.Files["racehubdev/currentbuildnumberfortest.txt"] = "0";
            server.Files["lcdupdate/lcd/UGTLCDV2-2.4.hex"] = ":00000001FF";
            // no CoroutineHandler in this scene: the background check of the service's start waits for one, and does not run beside this one
            using var scene = new ServicesScene(SWVersionType.DEVTEST, typeof(InternetConnectionService));
            try
            {
                SoftwareUpdateService.CheckForSoftwareUpdate();

                Assert.Equal(new Version(1, 0, 0), SoftwareUpdateService.GetCurrentSoftwareVersion()); // the stand-in's Application.version
                Assert.Equal(new Version(1, 1, 0), SoftwareUpdateService.OnlineVersion);
                Assert.Equal(UpdateState.OutDated, SoftwareUpdateService.SoftwareUpdateState);
                Assert.Equal("1.1.0", File.ReadAllText(SoftwareUpdateService.GetDownloadFolder() + "onlineswversion.txt"));
                string firmware = SoftwareUpdateService.DownloadLatestFirmware(SimDeviceType.Display, "2.4");
                Assert.Equal(SoftwareUpdateService.GetDownloadFolder() + "UGTLCDV2-2.4.hex", firmware);
                Assert.Equal(":00000001FF", File.ReadAllText(firmware));
            }
            finally
            {
                server.Files.Clear(); // later checks find nothing
            }
        }
    }
}
