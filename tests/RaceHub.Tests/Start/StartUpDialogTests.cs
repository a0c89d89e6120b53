/*
 * Boots the program into its main scene and checks the dialogs a first start opens: the
 * photosensitivity warning, and after it a voucher read from a blob container. Each test deletes
 * the settings file so the boot behaves as a first start. It then boots through the shared
 * StartFixture, polls for open dialogs with DeviceFixture.RunUntil and clicks through them with
 * OpenDialogs. The class sits in the "Engine" collection, so it shares the one engine world and
 * never runs alongside other tests that use it.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Newtonsoft.Json;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using RaceHub.Tests.Devices;
using RaceHub.Tests.Services;
using RaceHub.Tests.UI;
using ServicesAndManagers;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.Start
{
    [Collection("Engine")]
    public class StartUpDialogTests
    {
        private const string Warning = "Photosensitivity warning";
        private readonly StartFixture _fixture;

        public StartUpDialogTests(StartFixture fixture) => _fixture = fixture;

        // A first start opens the photosensitivity warning before any other dialog. Accepted with "don't show again" checked, the
        // next start does not show it; accepted without, it comes again.
        private static void FirstStart()
        {
            // The settings JSON under the Documents special folder; deleting it keeps settings
            // from an earlier boot from carrying over.
            var settings = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Calvelin RenroTor", "RaceHub", "Settings", "RaceHub Settings.json"));
            if (settings.Exists) settings.Delete();
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void ThePhotosensitivityWarningOpensOnAFirstStartAndAgainUnlessAcceptedForGood(bool dontShowAgain, bool shownAgain)
        {
            FirstStart();
            _fixture.BootToMainScene();
            // RunUntil returns whether the condition held within the time given, so a warning that
            // never opens fails here.
            Assert.True(DeviceFixture.RunUntil(() => OpenDialogs.Find(Warning) != null, 2f));

            var warning = OpenDialogs.Find(Warning);
            if (dontShowAgain) OpenDialogs.ClickCheckBox(warning);
            OpenDialogs.Click(warning, "Ok");
            // Two engine steps let the click close the dialog before the check that it is gone.
            EngineHost.Step(2);
            Assert.Null(OpenDialogs.Find(Warning));

            // A second boot in the same process, with the settings file kept, reads what the first
            // boot stored.
            _fixture.BootToMainScene();
            // The short wait is enough here, because when the warning is not expected, RunUntil's
            // false result is what passes.
            Assert.Equal(shownAgain, DeviceFixture.RunUntil(() => OpenDialogs.Find(Warning) != null, 0.5f));
        }

        // The voucher that the program's blob container offers (its information and logo) opens after the photosensitivity warning.
        [Fact]
        public void TheVoucherOfTheBlobContainerOpensAfterThePhotosensitivityWarning()
        {
            // The "racehub" container on the local Azurite emulator, reached with the connection
            // string that LocalServers gives.
            var container = CloudStorageAccount.Parse(LocalServers.Azurite().ConnectionString).CreateCloudBlobClient().GetContainerReference("racehub");
            container.CreateIfNotExists(BlobContainerPublicAccessType.Blob); // the program reads it without an account
            // The voucher is serialized to JSON under the blob name the program reads, with
            // VoucherIconName naming the logo blob uploaded below.
            container.GetBlockBlobReference("VoucherInformation.json").UploadText(JsonConvert.SerializeObject(new VoucherInfo
            {
                ShowVoucherDialog = true, VoucherTitle = "Winter voucher", VoucherHeader = "10 % off", VoucherText = "On every rim this winter.",
                VoucherLink = "https://shop.example/winter", VoucherOkButtonText = "Get it", VoucherCancelButtonText = "No thanks", VoucherIconName = "winter.png",
            }));
            byte[] logo = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
            container.GetBlockBlobReference("winter.png").UploadFromByteArray(logo, 0, logo.Length);
            try
            {
                FirstStart();
                // the program's version not checked yet, as in a new process: no program update dialog comes before the voucher
                SoftwareUpdateService.SoftwareUpdateState = UpdateState.Unknown;
                _fixture.BootToMainScene();
                Assert.True(DeviceFixture.RunUntil(() => OpenDialogs.Find(Warning) != null, 2f));
                // The voucher is only awaited after the warning is accepted.
                OpenDialogs.Click(OpenDialogs.Find(Warning), "Ok");

                Assert.True(DeviceFixture.RunUntil(() => OpenDialogs.Find("Winter voucher") != null, 5f));
                // Exactly one button carries the voucher's OK text, so the dialog was built from
                // the uploaded VoucherOkButtonText.
                Assert.Equal(1, OpenDialogs.Find("Winter voucher").GetComponentsInChildren<ButtonSerializedValues>().Count(b => b.buttonText.text == "Get it"));
            }
            finally
            {
                // The whole container is removed even when an assert fails, so later boots find no
                // voucher.
                container.DeleteIfExists();
            }
        }
    }
}
