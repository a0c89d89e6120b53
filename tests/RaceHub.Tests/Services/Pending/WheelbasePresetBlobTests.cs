using System;
using System.Linq;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using ServicesAndManagers;
using Xunit;

namespace RaceHub.Tests.Services
{
    /// <summary>Not yet run: AzureConnectionManager waits on DebugManager and GetSWVersion.</summary>
    public class WheelbasePresetBlobTests
    {
        [Fact]
        public void Presets_AreListedAndDownloadedFromTheLocalBlobContainer()
        {
            using var azurite = new AzuriteHost();
            Environment.SetEnvironmentVariable("RACEHUB_AZURE_CONNECTION_STRING", azurite.ConnectionString);
            var container = CloudStorageAccount.Parse(azurite.ConnectionString).CreateCloudBlobClient()
                .GetContainerReference(AzureConnectionManager.RACEHUB_URL_BASE_DEV.TrimEnd('/'));
            container.CreateIfNotExists();
            container.GetBlockBlobReference("CalvelinWheelbasePresets/RenroTorWheelbaseDD1/Drift.xml").UploadText("<preset name=\"Drift\"/>");
            DebugManager.IsDebugging = true; // the development container

            var folder = Assert.IsType<CloudBlobDirectory>(Assert.Single(AzureConnectionManager.GetAllBlobsInRaceHubContainer()));
            var typeFolder = Assert.IsType<CloudBlobDirectory>(Assert.Single(folder.ListBlobs()));
            var preset = Assert.IsType<CloudBlockBlob>(Assert.Single(typeFolder.ListBlobs()));

            Assert.EndsWith("CalvelinWheelbasePresets/RenroTorWheelbaseDD1/Drift.xml", preset.Name);
            Assert.Equal("<preset name=\"Drift\"/>", preset.DownloadText());
        }
    }
}
