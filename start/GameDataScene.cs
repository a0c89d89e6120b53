using System;
using System.Collections.Generic;
using System.IO;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static RaceHub.Start.RaceHubStart;
using GameDataIdentifier = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier;

namespace RaceHub.Start
{
    /// <summary>
    /// The main scene's game data part: the game data page (GameDataWrapperTest, every game value of the game data mediator live,
    /// with its toggle that generates test data), the game values the scene's game data mediator holds, and the SimHub data
    /// handler (its shared map, which this platform does not have, stays closed). The page is active, as at the scene's load.
    /// The installed program holds the maker's service in its common data folder, where SimConnect starts it: its stand-in is
    /// laid there once the scene is up, when it is not there yet.
    /// </summary>
    public static class GameDataScene
    {
        public static void Build()
        {
            MediatorGameValues();
            On<SimHubDataHandler>();
            var page = new GameObject("GameDataPage");
            var grid = Child(page, "Grid");
            // the template of a value's row, blank beside the grid: its name and value texts, and a button (a bool value flips on
            // its click); it stays active, as the page finds the texts of a copy with GetComponentsInChildren
            var template = Child(page, "TextTemplate");
            Child<TextMeshProUGUI>(template, "Name");
            Child<TextMeshProUGUI>(template, "Value");
            template.AddComponent<Button>().enabled = false;
            var toggle = Child<Button>(page, "GenerateTestData").gameObject.AddComponent<ToggleButtonHandler>();
            toggle.useText = false;
            toggle.button = toggle.GetComponent<Button>();
            toggle.button.onClick.AddListener(toggle.flipButtonStateOnClick);
            toggle.toggleGraphicsOn = Child(toggle.gameObject, "On");
            toggle.toggleGraphicsOff = Child(toggle.gameObject, "Off");
            var wrapper = page.AddComponent<GameDataWrapperTest>();
            wrapper.GridLayout = grid;
            wrapper.textTemplate = template;
            wrapper.toggle = toggle;
            SceneManager.sceneLoaded += LayService;
        }

        /// <summary>The game values of the scene's game data mediator, which the commit does not hold: those GameDataIdentifier
        /// names that stand for a game data of the same meaning (speed, gear, RPM, time left, the current lap time, the green and
        /// red flags, the pit limiter, ABS and TC lights), each in the handler list of its type, and the system time (its own
        /// handler reads the clock, not the game). Left out: the sector and delta values (which of the game's keys each stands
        /// for, the commit does not say) and the optimal shift point (its handler asks the steering wheel master, which the
        /// scene does not hold).</summary>
        private static void MediatorGameValues()
        {
            var mediator = UnityEngine.Object.FindObjectOfType<GameDataMediator>();
            foreach (var (id, key) in new[]
            {
                (GameDataIdentifier.Speed, KeyShort.SPD), (GameDataIdentifier.Gear, KeyShort.Gear),
                (GameDataIdentifier.RpmNormalized, KeyShort.RPM_Bar), (GameDataIdentifier.RpmOriginalNormalized, KeyShort.OrigRevPercent),
                (GameDataIdentifier.TimeLeft, KeyShort.TimeLeft), (GameDataIdentifier.CurrentSectLap, KeyShort.CurLpt),
            })
                Field<List<SerializableEnumPair<GameDataIdentifier, KeyShort>>>(mediator, "listKeyShortMap").Add(new() { enum1 = id, enum2 = key });
            foreach (var (id, flag) in new[] { (GameDataIdentifier.FlagGreen, FIA_Flags.GreenFlag), (GameDataIdentifier.Flag_RED, FIA_Flags.RedFlag) })
                Field<List<SerializableEnumPair<GameDataIdentifier, FIA_Flags>>>(mediator, "listFiaFlagMap").Add(new() { enum1 = id, enum2 = flag });
            foreach (var (id, led) in new[]
            {
                (GameDataIdentifier.PitLimiter, LED_EventNew.PitLimiter), (GameDataIdentifier.AbsActive, LED_EventNew.ABS_Active),
                (GameDataIdentifier.TractionControlActive, LED_EventNew.TC_Active),
            })
                Field<List<SerializableEnumPair<GameDataIdentifier, LED_EventNew>>>(mediator, "listLedEventNewMap").Add(new() { enum1 = id, enum2 = led });
            Handlers<GameDataHandlerFloat>(mediator, "gameDataHandlerFloat", GameDataIdentifier.Speed, GameDataIdentifier.Gear,
                GameDataIdentifier.RpmNormalized, GameDataIdentifier.RpmOriginalNormalized);
            Handlers<GameDataHandlerString>(mediator, "gameDataHandlerString", GameDataIdentifier.TimeLeft, GameDataIdentifier.SystemTime);
            Handlers<GameDataHandlerTime>(mediator, "gameDataHandlerTime", GameDataIdentifier.CurrentSectLap);
            Handlers<GameDataHandlerBool>(mediator, "gameDataHandlerBool", GameDataIdentifier.FlagGreen, GameDataIdentifier.Flag_RED,
                GameDataIdentifier.PitLimiter, GameDataIdentifier.AbsActive, GameDataIdentifier.TractionControlActive);
        }

        private static void Handlers<T>(GameDataMediator mediator, string field, params GameDataIdentifier[] ids) where T : GameDataHandler, new()
        {
            foreach (var id in ids)
            {
                var handler = new T();
                handler.SetDataIdentifier(id);
                Field<List<T>>(mediator, field).Add(handler);
            }
        }


        private static void LayService(Scene scene, LoadSceneMode mode)
        {
            SceneManager.sceneLoaded -= LayService;
            string service = SoftwareUpdateService.GetCommonDataPath() + "RaceHub_Service.exe";
            if (File.Exists(service)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(service));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "RaceHub_Service.exe"), service);
            File.SetUnixFileMode(service, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }
    }
}
