using System;
using System.IO;
using System.Linq;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.Services.Wheelbase;
using SFB;
using ServicesAndManagers;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.Services
{
    /// <summary>
    /// In one collection with other tests that start services, so they never run side by side.
    /// </summary>
    [Collection("Engine")]
    public class WheelbasePresetBlobTests
    {
        [Fact]
        public void Presets_OfTheWheelbaseType_AreListedAndDownloadedFromTheLocalBlobContainer()
        {
            // The container name matches the DEVTEST program; presets live under one prefix for
            // each wheelbase type.
            var azurite = LocalServers.Azurite();
            var container = CloudStorageAccount.Parse(azurite.ConnectionString).CreateCloudBlobClient().GetContainerReference("racehubdev");
            container.CreateIfNotExists();
            container.GetBlockBlobReference("CalvelinWheelbasePresets/RenroTorWheelbaseForte/Drift.xml").UploadText("<preset name=\"Drift\"/>");
            container.GetBlockBlobReference("CalvelinWheelbasePresets/RenroTorWheelbaseForte/GT.xml").UploadText("<preset name=\"GT\"/>");
            // Under the Invicta prefix, so it must not reach the folder when Forte presets are
            // downloaded.
            container.GetBlockBlobReference("CalvelinWheelbasePresets/RenroTorWheelbaseInvicta/Rally.xml").UploadText("<preset name=\"Rally\"/>");
            // A new empty folder, so every file found in it came from the download.
            string folder = Directory.CreateTempSubdirectory("racehub-presets-").FullName;
            using var scene = new ServicesScene(SWVersionType.DEVTEST, typeof(AzureConnectionManager), typeof(UIBuilderSerializedVars), typeof(FilesService));
            try
            {
                EngineHost.Frame(); // the blob paths that the connection manager's start asked for, once it is found
                StandaloneFileBrowser.NextPaths = new[] { folder }; // the folder the user picks

                WheelbasePresetDownloadService.DownloadWheelbasePresets(WheelbaseHardwareType.Forte);

                // The order of GetFiles is not fixed, hence the sort. The files keep only their
                // blob names, without the prefix.
                Assert.Equal(new[] { "Drift.xml", "GT.xml" }, Directory.GetFiles(folder).Select(Path.GetFileName).Order());
                Assert.Equal("<preset name=\"Drift\"/>", File.ReadAllText(Path.Combine(folder, "Drift.xml")));
            }
            finally
            {
                // Deleted even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
