using System;
using System.IO;
using System.Linq;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.Services.Wheelbase;
using RaceHub.Tests.Devices;
using RaceHub.Tests.Start;
using SFB;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.Services
{
    [Collection("Engine")]
    public class WheelbasePresetBlobTests
    {
        private readonly StartFixture _fixture;

        public WheelbasePresetBlobTests(StartFixture fixture) => _fixture = fixture;

        [Fact]
        public void Presets_OfTheWheelbaseType_AreListedAndDownloadedFromTheLocalBlobContainer()
        {
            var azurite = LocalServers.Azurite();
            var container = CloudStorageAccount.Parse(azurite.ConnectionString).CreateCloudBlobClient().GetContainerReference("racehubdev");
            // CreateIfNotExists keeps an existing container and its blobs, and UploadText
            // overwrites, so reruns rewrite the same three blobs.
            container.CreateIfNotExists();
            container.GetBlockBlobReference("CalvelinWheelbasePresets/RenroTorWheelbaseForte/Drift.xml").UploadText("<preset name=\"Drift\"/>");
            container.GetBlockBlobReference("CalvelinWheelbasePresets/RenroTorWheelbaseForte/GT.xml").UploadText("<preset name=\"GT\"/>");
            // The Invicta preset sits under another hardware folder, and the assertion below
            // expects it to be left out of a Forte download.
            container.GetBlockBlobReference("CalvelinWheelbasePresets/RenroTorWheelbaseInvicta/Rally.xml").UploadText("<preset name=\"Rally\"/>");
            // A new temp folder for each run means the listing below sees only what the download
            // wrote.
            string folder = Directory.CreateTempSubdirectory("racehub-presets-").FullName;
            // The using declaration disposes the scene at the end of the method, after the finally
            // block has deleted the folder.
            using var scene = new ServicesScene(SWVersionType.DEVTEST, typeof(AzureConnectionManager), typeof(UIBuilderSerializedVars), typeof(FilesService));
            try
            {
                EngineHost.Frame(); // the blob paths that the connection manager's start asked for, once it is found
                StandaloneFileBrowser.NextPaths = new[] { folder }; // the folder the user picks

                WheelbasePresetDownloadService.DownloadWheelbasePresets(WheelbaseHardwareType.Forte);

                // Order sorts the names because Directory.GetFiles gives no fixed order, and
                // Rally.xml must not appear.
                Assert.Equal(new[] { "Drift.xml", "GT.xml" }, Directory.GetFiles(folder).Select(Path.GetFileName).Order());
                Assert.Equal("<preset name=\"Drift\"/>", File.ReadAllText(Path.Combine(folder, "Drift.xml")));
            }
            finally
            {
                // The recursive delete removes the downloaded files along with the folder.
                Directory.Delete(folder, true);
            }
        }

        // A download that cannot write the presets (a file stands where the chosen folder would be) tells the user it failed.
        [Fact]
        public void ADownloadToAFolderThatCannotBeWrittenShowsThatItFailed()
        {
            var container = CloudStorageAccount.Parse(LocalServers.Azurite().ConnectionString).CreateCloudBlobClient().GetContainerReference("racehub");
            // made is true only when this test created the container, so finally deletes it only
            // then and leaves a container that already existed.
            bool made = container.CreateIfNotExists(); // the main scene's container, where the presets are listed
            // GetTempFileName creates an empty file, so the chosen path exists as a file and no
            // folder can be written there.
            string file = Path.GetTempFileName();
            try
            {
                _fixture.BootToMainScene();
                StandaloneFileBrowser.NextPaths = new[] { file };

                WheelbasePresetDownloadService.DownloadWheelbasePresets(WheelbaseHardwareType.Forte);

                // Every notification text under the dialog spawn point is joined with "|", so one
                // Contains checks them all and the texts become the failure message.
                string Notifications() => string.Join("|", DialogBoxHandler.GetDialogBoxNotificationSpawnLocation().GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
                // The failure is polled for up to two seconds, because the notification may only
                // appear after some frames.
                Assert.True(DeviceFixture.RunUntil(() => Notifications().Contains("Presets download failed"), 2f), Notifications());
                Assert.DoesNotContain("successfully", Notifications());
            }
            finally
            {
                EngineHost.Reset(); // the main scene ends, as the process would
                File.Delete(file);
                if (made) container.Delete();
            }
        }
    }
}
