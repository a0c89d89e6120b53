using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Race_Hub_Scripts.Services.SimData;
using RaceHub.Tests.Start;
using TMPro;
using UI.GameSettingItem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace RaceHub.Tests.SimData
{
    // The game settings page and the game data page of the main scene, as the start builds them.
    [Collection("Engine")]
    public class GamePagesTests
    {
        private readonly StartFixture _fixture;

        public GamePagesTests(StartFixture fixture) => _fixture = fixture;

        // Assetto Corsa Competizione's item on the settings page's game tab: its drive file buttons turn the game's broadcasting output
        // off and on, which DataOutputConfig keeps in the game's own config under the user's documents (off, moved aside as a backup).
        [Fact]
        public void AGamesOutputTurnsOffAndOnThroughItsItem()
        {
            _fixture.BootToMainScene();
            EngineHost.Step(3);
            // Both buttons are clicked in this order, with frames run after each so the next menu
            // exists. Single throws unless exactly one button has the name.
            foreach (string menu in new[] { "SettingsMenuButton", "SettingsMenuGameSetupButton" }) // the user opens the game tab
            {
                UnityEngine.Object.FindObjectsOfType<Button>().Single(b => b.name == menu).OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
                EngineHost.Step(2);
            }
            var acc = UnityEngine.Object.FindObjectsOfType<GameSettingItemHandler>().Single(item => item.game.simID == Sim_ID.ACC);
            string config = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\Assetto Corsa Competizione\Config\";

            // Turning off removes broadcasting.json and shows the enable button in place of the
            // disable button.
            acc.buttonDriveSetupDisable.onClick.Invoke();
            Assert.Equal(is_enabled.Disabled, GlobalData.GetEnabledState(Sim_ID.ACC).isEnabled);
            Assert.False(File.Exists(config + "broadcasting.json"));
            Assert.True(acc.buttonDriveSetupEnable.gameObject.activeSelf);

            acc.buttonDriveSetupEnable.onClick.Invoke();
            Assert.Equal(is_enabled.Enabled, GlobalData.GetEnabledState(Sim_ID.ACC).isEnabled);
            // The file is read as UTF-16 (Encoding.Unicode). Read in another encoding, the text
            // would not be found.
            Assert.Contains("\"updListenerPort\": 20800", File.ReadAllText(config + "broadcasting.json", System.Text.Encoding.Unicode));
            Assert.True(acc.buttonDriveSetupDisable.gameObject.activeSelf);
        }

        // KartKraft's output is a block of the game's own Game.ini under the user's local application data, which the program
        // turns on by itself where the block is missing: the block is added and the user's other settings in the file stay.
        [Fact]
        public void TurningKartKraftsOutputOnKeepsTheUsersOtherGameSettings()
        {
            string config = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\project_k\Saved\config\WindowsNoEditor\";
            // Game.ini exists with one setting before the program boots. That way the output block
            // is added to a file that already holds other settings.
            Directory.CreateDirectory(config);
            File.WriteAllLines(config + "Game.ini", new[] { "[/Script/Engine.GameUserSettings]", "FrameRateLimit=60" });
            try
            {
                _fixture.BootToMainScene();
                GlobalData.SetEnabledState(Sim_ID.KartK, true);

                Assert.Equal(is_enabled.Enabled, GlobalData.GetEnabledState(Sim_ID.KartK).isEnabled);
                Assert.Contains("FrameRateLimit=60", File.ReadAllLines(config + "Game.ini"));
            }
            finally
            {
                File.Delete(config + "Game.ini");
                // Directory.Delete without recursion throws if anything else is left in the
                // folder.
                Directory.Delete(config);
            }
        }

        // The page's toggle generates test data: SimConnect runs the test sim, whose RPM reaches the page's text; turned off, the
        // sim ends. On the page's first opening its toggle shows on while no data is generated (its Start), so the first click
        // turns it off and the second on.
        [Fact]
        public void TheTestDataToggleReachesTheGameDataPage()
        {
            _fixture.BootToMainScene();
            EngineHost.Step(3);
            var page = UnityEngine.Object.FindObjectOfType<GameDataWrapperTest>();
            // This is the row whose first text reads "Rpm normalized:". Its second text is the
            // value the page shows.
            var rpm = page.GridLayout.transform.Cast<Transform>().Select(row => row.GetComponentsInChildren<TMP_Text>())
                .Single(texts => texts[0].text == "Rpm normalized:")[1];
            try
            {
                page.toggle.button.onClick.Invoke();
                page.toggle.button.onClick.Invoke();
                Assert.True(GlobalData.GenerateData);
                // The page's text is parsed with InvariantCulture, so the machine's culture does
                // not change the result.
                StepUntil(() => GlobalData.SimRunning == Sim_ID.Test && float.Parse(rpm.text, CultureInfo.InvariantCulture) > 0);
                Assert.Equal(ConnectionState.Connected, GlobalData.ConnectionInfo);

                page.toggle.button.onClick.Invoke();
                StepUntil(() => GlobalData.SimRunning == Sim_ID.None);
                // One more frame after the sim ends lets the page write its "0".
                EngineHost.Frame();
                Assert.Equal("0", rpm.text);
            }
            finally
            {
                // This leaves no test sim running for the next test of the Engine collection, even
                // when an assert above failed.
                GlobalData.GenerateData = false;
                StepUntil(() => GlobalData.SimRunning == Sim_ID.None);
            }
        }

        /// <summary>
        /// Runs engine frames for up to 5 s of wall time. The final assert makes a timeout fail the
        /// test.
        /// </summary>
        private static void StepUntil(Func<bool> done)
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!done() && DateTime.UtcNow < deadline) EngineHost.Frame();
            Assert.True(done());
        }
    }
}
