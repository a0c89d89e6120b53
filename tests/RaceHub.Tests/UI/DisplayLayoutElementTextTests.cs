/*
 * Checks that display layout elements bound to game data follow the values written into the global
 * sim data. GameDataScene, which the other test files also call, resets the engine host and
 * creates the singleton holders. It then builds an inactive GameDataMediator, sets its private map
 * lists by reflection, activates it and registers it. Each test builds its element from a prefab
 * or on an inactive object, sets its fields by reflection, sets GlobalData.SimRunning to
 * Sim_ID.Test, writes game values, advances frames and checks the result. A finally block then
 * sets SimRunning back to None and resets the engine host.
 */
using System.Collections.Generic;
using Display;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.UI
{
    // A display layout's text element shows the game value it is bound to, read through the game data mediator.
    [Collection("Engine")]
    public class DisplayLayoutElementTextTests
    {
        /// <summary>The GameDataMediator scene with the singletons GlobalData's start asks for: Gear and the red flag
        /// mapped to the game's data, with the further game values given.</summary>
        internal static void GameDataScene(Dictionary<GameDataIdentifier, KeyShort> further = null, Dictionary<GameDataIdentifier, FIA_Flags> furtherFlags = null)
        {
            // The scene is built on a freshly reset engine host, and each test resets it again in
            // its finally block, so tests in the "Engine" collection start from the same state.
            EngineHost.Reset();
            // the scene's log file manager, version holder and quit manager, which GlobalData's static start asks for
            SceneObjects.Holder<LogFileManager>();
            SceneObjects.Holder<GetSWVersion>();
            SceneObjects.Holder<ApplicationQuitManager>();
            // the GameDataMediator scene: Gear read from the game's KeyShort.Gear (fields set before its Awake; the
            // stand-in's Instantiate does not copy the generic enum pair lists)
            var mediatorObject = new GameObject("GameDataMediator");
            // Unity runs Awake on a component added to an inactive object only when the object is
            // activated, so deactivating it first lets every list below be in place before Awake.
            mediatorObject.SetActive(false);
            {
                var m = mediatorObject.AddComponent<GameDataMediator>();
                // Gear mapped to KeyShort.Gear is always the first pair. Pairs from further are
                // appended after it, so repeating Gear in further adds a second pair rather than
                // replacing the first.
                var keyShortMap = new List<SerializableEnumPair<GameDataIdentifier, KeyShort>>
                    { new SerializableEnumPair<GameDataIdentifier, KeyShort> { enum1 = GameDataIdentifier.Gear, enum2 = KeyShort.Gear } };
                // A null further falls back to an empty dictionary, which leaves Gear as the only
                // mapping.
                foreach (var pair in further ?? new Dictionary<GameDataIdentifier, KeyShort>())
                    keyShortMap.Add(new SerializableEnumPair<GameDataIdentifier, KeyShort> { enum1 = pair.Key, enum2 = pair.Value });
                EngineHost.SetField(m, "listKeyShortMap", keyShortMap);
                // The same scheme for flags: Flag_RED to FIA_Flags.RedFlag always comes first,
                // then any pairs from furtherFlags.
                var flagMap = new List<SerializableEnumPair<GameDataIdentifier, FIA_Flags>>
                    { new SerializableEnumPair<GameDataIdentifier, FIA_Flags> { enum1 = GameDataIdentifier.Flag_RED, enum2 = FIA_Flags.RedFlag } };
                foreach (var pair in furtherFlags ?? new Dictionary<GameDataIdentifier, FIA_Flags>())
                    flagMap.Add(new SerializableEnumPair<GameDataIdentifier, FIA_Flags> { enum1 = pair.Key, enum2 = pair.Value });
                EngineHost.SetField(m, "listFiaFlagMap", flagMap);
                // The remaining lists are set empty rather than left unassigned, so the mediator
                // activates with no LED events, driver-specific identifiers, delta-time keys or
                // handlers.
                EngineHost.SetField(m, "listLedEventNewMap", new List<SerializableEnumPair<GameDataIdentifier, LED_EventNew>>());
                EngineHost.SetField(m, "driverSpecificIdentifiers", new List<GameDataIdentifier>());
                EngineHost.SetField(m, "listDeltaTimeKeyShorts", new List<GameDataIdentifier>());
                EngineHost.SetField(m, "gameDataHandlerString", new List<GameDataHandlerString>());
                EngineHost.SetField(m, "gameDataHandlerFloat", new List<GameDataHandlerFloat>());
                EngineHost.SetField(m, "gameDataHandlerBool", new List<GameDataHandlerBool>());
                EngineHost.SetField(m, "gameDataHandlerTime", new List<GameDataHandlerTime>());
            }
            // Activating here runs Awake with the lists already set. The component is registered
            // only afterwards, so it is never found before it is ready.
            mediatorObject.SetActive(true);
            SceneObjects.SetInstance(mediatorObject.GetComponent<GameDataMediator>());
        }

        [Fact]
        public void TheGearTextShowsTheGearTheGameSends()
        {
            GameDataScene();
            // The element and its TextMeshProUGUI are set up on the prefab, and the test reads its
            // results from the instantiated copy.
            var elementPrefab = EngineHost.Prefab("GearText", go =>
            {
                var text = go.AddComponent<TextMeshProUGUI>();
                var element = go.AddComponent<DisplayLayoutElementText>();
                EngineHost.SetField(element, "text", text);
                EngineHost.SetField(element, "data", new List<GameDataIdentifier> { GameDataIdentifier.Gear });
                EngineHost.SetField(element, "registerSelfAuto", false);
            });
            // The text checked is the one on the instance, not on the prefab.
            var gear = Object.Instantiate(elementPrefab).GetComponent<TextMeshProUGUI>();

            // SimRunning is set before any value is written. The finally block puts it back to
            // None so later tests in the collection do not see a running sim.
            GlobalData.SimRunning = Sim_ID.Test;
            try
            {
                // A single frame after writing "3" under KeyShort.Gear is enough for the text to
                // show "3".
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Gear, "3");
                EngineHost.Frame();
                Assert.Equal("3", gear.text);

                // The second write, "4", checks that the text follows a change and does not just
                // keep the first value it received.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Gear, "4");
                EngineHost.Frame();
                Assert.Equal("4", gear.text);
            }
            finally
            {
                GlobalData.SimRunning = Sim_ID.None;
                EngineHost.Reset();
            }
        }

        // A colour tween of the display (the red flag's blink) plays again when its layout is shown again while the flag is out.
        [Fact]
        public void AColourTweenHiddenWhilePlayingPlaysAgainWhenShownAgain()
        {
            GameDataScene();
            // WARNING_YELLOW and BOXBACKGROUND_DARKGREY are the two styles the blink's colour pair
            // tweens between, so both must resolve to colours.
            SceneObjects.Holder<ColorStyleUtil>(u => u.colorStylesDisplay = new[]
            {
                new ColorStyleDisplay { colorStyle = ColorStyleNamesDisplay.WARNING_YELLOW, color = Color.yellow },
                new ColorStyleDisplay { colorStyle = ColorStyleNamesDisplay.BOXBACKGROUND_DARKGREY, color = Color.black }
            });
            var lightObject = new GameObject("FlagLight");
            var light = lightObject.AddComponent<UnityEngine.UI.Image>();
            var lightElement = lightObject.AddComponent<DisplayLayoutElementImage>();
            EngineHost.SetField(lightElement, "image", light);
            EngineHost.SetField(lightElement, "registerSelfAuto", false);
            var blinkObject = new GameObject("FlagBlink");
            blinkObject.SetActive(false);
            var blink = blinkObject.AddComponent<DisplayLayoutElementColorTween>();
            EngineHost.SetField(blink, "data", new List<GameDataIdentifier> { GameDataIdentifier.Flag_RED });
            EngineHost.SetField(blink, "registerSelfAuto", false);
            EngineHost.SetField(blink, "tween", new Tween { tweenType = TweenType.LINEAR });
            EngineHost.SetField(blink, "displayLayoutElementColorPairsList", new List<DisplayLayoutElementColorPair>
                { new DisplayLayoutElementColorPair(lightElement, ColorStyleNamesDisplay.WARNING_YELLOW, ColorStyleNamesDisplay.BOXBACKGROUND_DARKGREY) });
            blinkObject.SetActive(true);

            GlobalData.SimRunning = Sim_ID.Test;
            // Unlike the text test, the connection state is also set to Connected here, and the
            // finally block sets it back to Off.
            GlobalData.SetConnectionState(ConnectionState.Connected);
            try
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, true);
                EngineHost.Step(3); // the tween plays
                blinkObject.SetActive(false); // its layout is hidden, and shown again
                blinkObject.SetActive(true);
                // Green is neither tween colour, so after two more steps the light can only differ
                // from green if the tween wrote its colour again after being shown.
                light.color = Color.green;
                EngineHost.Step(2);
                Assert.NotEqual(Color.green, light.color);
            }
            finally
            {
                GlobalData.SetConnectionState(ConnectionState.Off);
                GlobalData.SimRunning = Sim_ID.None;
                // Clearing the ColorStyleUtil instance keeps these two colour styles out of later
                // tests.
                SceneObjects.SetInstance<ColorStyleUtil>(null);
                EngineHost.Reset();
            }
        }

        // A string progression (the gears in their order) tells whether the game's string last went up it: not after a shift down.
        [Fact]
        public void AGearProgressionShiftedDownIsNotTakenAsGoingUp()
        {
            GameDataScene();
            var progressionObject = new GameObject("GearProgression");
            progressionObject.SetActive(false);
            var progression = progressionObject.AddComponent<DisplayLayoutElementStringProgression>();
            EngineHost.SetField(progression, "data", new List<GameDataIdentifier> { GameDataIdentifier.Gear });
            EngineHost.SetField(progression, "registerSelfAuto", false);
            // The order "1", "2", "3" is the up direction, and the empty stringsAlwaysFalse list
            // means no value is forced to false.
            EngineHost.SetField(progression, "stringProgression", new List<string> { "1", "2", "3" });
            EngineHost.SetField(progression, "stringsAlwaysFalse", new List<string>());
            progressionObject.SetActive(true);

            GlobalData.SimRunning = Sim_ID.Test;
            try
            {
                // Worked case: starting from no value, "3" counts as going up, so the state is
                // true. The change from "3" to "2" steps back one place, so the state turns false.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Gear, "3");
                EngineHost.Frame();
                Assert.True(progression.GetStringProgressionState());

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Gear, "2");
                EngineHost.Frame();
                Assert.False(progression.GetStringProgressionState());
            }
            finally
            {
                GlobalData.SimRunning = Sim_ID.None;
                EngineHost.Reset();
            }
        }

        // A position element that steps through its places (the gears' places) snaps to a place it cannot step to, such as
        // the first gear's when the game starts, and glides to the next place on the next step.
        [Fact]
        public void AGearMarkerSnappedToItsFirstPlaceGlidesToTheNext()
        {
            GameDataScene();
            var places = new List<SerializableKeyValuePair<string, Transform>>();
            // The gears' places lie at x = 10, 20 and 30, so moves can be read from the x position
            // alone.
            foreach (var (gear, x) in new[] { ("1", 10f), ("2", 20f), ("3", 30f) })
            {
                var place = new GameObject("Gear" + gear).transform;
                place.position = new Vector3(x, 0, 0);
                places.Add(new SerializableKeyValuePair<string, Transform>(gear, place));
            }
            var markerObject = new GameObject("GearMarker");
            markerObject.SetActive(false);
            var marker = markerObject.AddComponent<DisplayLayoutElementPosition>();
            EngineHost.SetField(marker, "data", new List<GameDataIdentifier> { GameDataIdentifier.Gear });
            EngineHost.SetField(marker, "registerSelfAuto", false);
            EngineHost.SetField(marker, "stringToTransform", places);
            // The marker moves linearly through the places, taking one second per move.
            EngineHost.SetField(marker, "mustMoveLinearThroughTransforms", true);
            EngineHost.SetField(marker, "positionChangeMethod", TweenType.LINEAR);
            EngineHost.SetField(marker, "tweenLinear", new TweenLinear());
            EngineHost.SetField(marker, "moveTime", 1f);
            markerObject.SetActive(true);

            GlobalData.SimRunning = Sim_ID.Test;
            try
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Gear, "1");
                EngineHost.Frame();
                // Gear "1" is the first value and has no place to step from, so the marker snaps
                // exactly to x = 10.
                Assert.Equal(10f, markerObject.transform.position.x);

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Gear, "2");
                EngineHost.Frame();
                // The step from "1" to "2" glides towards x = 20 over one second. After one frame
                // x must still lie between 10 and 19, and the upper bound rules out a snap to 20.
                Assert.InRange(markerObject.transform.position.x, 10f, 19f);
            }
            finally
            {
                GlobalData.SimRunning = Sim_ID.None;
                EngineHost.Reset();
            }
        }
    }
}
