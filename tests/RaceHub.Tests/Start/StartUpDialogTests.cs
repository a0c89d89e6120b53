using System;
using System.IO;
using RaceHub.Tests.Devices;
using RaceHub.Tests.UI;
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
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void ThePhotosensitivityWarningOpensOnAFirstStartAndAgainUnlessAcceptedForGood(bool dontShowAgain, bool shownAgain)
        {
            var settings = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Calvelin RenroTor", "RaceHub", "Settings", "RaceHub Settings.json"));
            if (settings.Exists) settings.Delete(); // a first start
            _fixture.BootToMainScene();
            Assert.True(DeviceFixture.RunUntil(() => OpenDialogs.Find(Warning) != null, 2f));

            var warning = OpenDialogs.Find(Warning);
            if (dontShowAgain) OpenDialogs.ClickCheckBox(warning);
            OpenDialogs.Click(warning, "Ok");
            EngineHost.Step(2);
            Assert.Null(OpenDialogs.Find(Warning));

            _fixture.BootToMainScene();
            Assert.Equal(shownAgain, DeviceFixture.RunUntil(() => OpenDialogs.Find(Warning) != null, 0.5f));
        }
    }
}
