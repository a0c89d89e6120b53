using System;
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using ServicesAndManagers;
using UI;
using UI.Localization;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Video;
using Optimization;
using Object = UnityEngine.Object;
using static RaceHub.Start.RaceHubStart;

namespace RaceHub.Start
{
    /// <summary>
    /// The main scene's services that have no page of their own: the device input service (the connected devices' inputs for
    /// the LED and display elements), the file and zip services (with their dialog text), the program's string library, the
    /// main canvas, which tooltips are laid out on, and the graphics optimization.
    /// </summary>
    public static class AppServicesScene
    {
        public static void Build()
        {
            // the map is serialized but not read: the service maps input types to device types by their names
            On<DeviceInputService>(m => EngineHost.SetField(m, "deviceInputTypeToDeviceTypeMap", new List<SerializableEnumPair<DeviceInputType, SimDeviceType>>()));
            On<FilesService>(m => EngineHost.SetField(m, "adminPrivilegesText", new LocalizedString("Dialogs", "Admin privileges")));
            On<ZipFilesService>(m => EngineHost.SetField(m, "adminPrivilegesText", new LocalizedString("Dialogs", "Admin privileges")));
            // the library of the program's strings by identifier (dialog texts)
            On<LocalizedStringLibrary>(m => m.identifiers = Localizer<LSIdentifier>("Strings"));
            var canvas = new GameObject("MainCanvas").AddComponent<Canvas>();
            On<MainCanvasService>(m => EngineHost.SetField(m, "mainCanvasRectTransform", (RectTransform)canvas.transform));
            // the graphics optimization, which pages tell of the window's focus changes: the main canvas is the UI it turns off
            // while the window is not seen, with the fade shown for that; no videos, no objects to turn off with it
            On<VideoPlayerUtil>(m => EngineHost.SetField(m, "videoPlayers", new List<VideoPlayer>()));
            On<GraphicsOptimization>(m =>
            {
                EngineHost.SetField(m, "uiTransform", canvas);
                EngineHost.SetField(m, "optimizationDisabledWarnings", new List<GameObject>());
                m.fpsTargetScript = Object.FindObjectOfType<FPSTarget>();
                m.objectsToDisable = new GameObject[0];
                m.inactiveFade = Child(canvas.gameObject, "InactiveFade");
            });
        }

        /// <summary>A localised string for each value of the enum, named by the value in the given table.</summary>
        internal static EnumLocalizer<T> Localizer<T>(string table) where T : Enum
        {
            var items = new List<EnumLocalizerItem<T>>();
            foreach (T value in Enum.GetValues(typeof(T)))
                items.Add(new EnumLocalizerItem<T> { localizerEnum = value, localizedString = new LocalizedString(table, value.ToString()) });
            var localizer = new EnumLocalizer<T>();
            EngineHost.SetField(localizer, "localizerItems", items);
            return localizer;
        }
    }
}
