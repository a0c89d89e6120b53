using System;
using System.Collections.Generic;
using CameraRendering;
using Display;
using Display.Profile;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Services.SimData;
using ServicesAndManagers;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static RaceHub.Start.RaceHubStart;
using Object = UnityEngine.Object;
using GameDataIdentifier = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataIdentifier;

namespace RaceHub.Start
{
    /// <summary>
    /// The display page: the layout mediator (MediatorDisplayLayout) with its layout dropdown, unit settings, toggles and
    /// brightness slider, the display's render canvas the chosen layout is made on (drawn by the display's camera into its
    /// render texture, which the camera renderer renders and reads back), the display's touch gestures (MediatorDisplayTouch) and
    /// their raycast on the display canvas, and the virtual button box (its mediator, layout handler, selector and sorter,
    /// and the virtual buttons manager). The layouts are prefabs the commit does not hold; the plainest that let the code run
    /// stand for them: the idle, ready, off and SimHub layouts blank, two game layouts, "Gear" (a text showing the gear) and
    /// "Speed" (a text showing the speed), and the virtual button box's "Off" (the display profile's default) and "Button box",
    /// blank. No notification prefabs.
    /// </summary>
    public static class DisplayLayoutScene
    {
        /// <summary>The display page; it hands the page back for the main menu.</summary>
        public static GameObject Build()
        {
            var page = new GameObject("DisplayPage");
            var canvas = new GameObject("DisplayCanvas");
            canvas.AddComponent<Canvas>();
            var render = Child(canvas, "Render");
            var virtualButtons = Child(canvas, "VirtualButtons");
            var gameLayouts = new List<DisplayLayout>
            {
                Layout("Gear", DisplayLayoutRenderer.CanvasLayout, GameDataIdentifier.Gear),
                Layout("Speed", DisplayLayoutRenderer.CanvasLayout, GameDataIdentifier.Speed),
            };
            // the virtual button box's layouts: "Off" (the profile's default: no box) and a box
            var buttonBoxes = new[] { Layout("Off", DisplayLayoutRenderer.CanvasVirtualButtons), Layout("Button box", DisplayLayoutRenderer.CanvasVirtualButtons) };

            On<MediatorDisplayTouch>(m =>
            {
                EngineHost.SetField(m, "touchBehaviorsSwipes", new List<DisplayTouchBehaviorSwipe>
                {
                    Swipe(DisplayLayoutTouchGesture.SwipeUp, 0f), Swipe(DisplayLayoutTouchGesture.SwipeRight, 90f),
                    Swipe(DisplayLayoutTouchGesture.SwipeDown, 180f), Swipe(DisplayLayoutTouchGesture.SwipeLeft, 270f),
                });
                EngineHost.SetField(m, "touchBehaviorBasicPress", new DisplayTouchBehaviorBasicPress { touchGesture = DisplayLayoutTouchGesture.press });
                EngineHost.SetField(m, "touchBehaviorBasicRelease", new DisplayTouchBehaviorBasicRelease { touchGesture = DisplayLayoutTouchGesture.release });
            });
            // the display's camera, whose render texture (the display's resolution) the camera renderer renders the canvas into
            var camera = Child<Camera>(canvas, "DisplayCamera");
            var displayCamera = new CameraRendererCamera { identifier = CameraRendererCameraIdentifier.RTTDisplay, renderTexture = new RenderTexture(800, 480, 0) };
            EngineHost.SetField(displayCamera, "camera", camera);
            LedScene.AddRenderCamera(displayCamera);
            On<DisplayRaycastManager>(m =>
            {
                EngineHost.SetField(m, "raycaster", canvas.AddComponent<GraphicRaycaster>());
                EngineHost.SetField(m, "canvas", (RectTransform)canvas.transform);
                EngineHost.SetField(m, "camera", camera);
            });
            On<MediatorDisplayLayout>(m => LayoutMediator(m, page, canvas, render, gameLayouts));

            // the virtual button box: its layout made on the display canvas, its texts typed in the page's six input fields
            On<DisplayLayoutSorter>(m =>
            {
                var supported = new List<DisplayLayout>(gameLayouts);
                supported.AddRange(buttonBoxes);
                EngineHost.SetField(m, "supportedLayouts", supported);
            });
            On<DisplayLayoutHandler>(m =>
            {
                var renderers = new DisplayLayoutRendererHandler();
                EngineHost.SetField(renderers, "displayLayoutRenderers", new List<SerializableKeyValuePair<DisplayLayoutRenderer, Transform>>
                {
                    new(DisplayLayoutRenderer.CanvasLayout, render.transform),
                    new(DisplayLayoutRenderer.CanvasVirtualButtons, virtualButtons.transform),
                });
                EngineHost.SetField(m, "displayLayoutRendererHandler", renderers);
                EngineHost.SetField(m, "currentDisplayLayouts", new List<SerializableKeyValuePair<DisplayLayoutRenderer, DisplayLayout>>());
            });
            On<DisplayLayoutSelectorGen2>(m =>
            {
                var panel = Child(page, "VirtualButtonsPanel");
                var fields = new List<TMP_InputField>();
                for (int i = 1; i <= 6; i++) fields.Add(Child<TMP_InputField>(panel, "VirtualButtonText" + i));
                EngineHost.SetField(m, "dropdowns", new List<SerializableKeyValuePair<DisplayLayoutRenderer, DropDownMenuHandler>>());
                EngineHost.SetField(m, "inputFields", new List<SerializableKeyValuePair<DisplayLayoutRenderer, List<TMP_InputField>>> { new(DisplayLayoutRenderer.CanvasVirtualButtons, fields) });
            });
            On<MediatorDisplayLayoutGen2>();
            On<VirtualButtonsManager>();
            return page;
        }

        /// <summary>The layout mediator's fields as the scene holds them.</summary>
        private static void LayoutMediator(MediatorDisplayLayout m, GameObject page, GameObject canvas, GameObject render, List<DisplayLayout> layouts)
        {
            var layoutPanel = Child(page, "LayoutPanel");
            var settingsPanel = Child(page, "SettingsPanel");
            var selector = new DisplayLayoutSelector();
            EngineHost.SetField(selector, "dropdown", Dropdown(layoutPanel, "LayoutDropdown"));
            EngineHost.SetField(m, "displayLayoutSelector", selector);
            EngineHost.SetField(m, "mediatorDisplaySettings", Settings(settingsPanel));
            EngineHost.SetField(m, "displayCanvasRender", render.transform);
            EngineHost.SetField(m, "display3DRender", Child(canvas, "Render3D").transform);
            EngineHost.SetField(m, "displayCanvasRenderOverlay", Child(canvas, "Overlay").transform);
            EngineHost.SetField(m, "displayCanvasRenderOverlayCarAssists", Child(canvas, "OverlayCarAssists").transform);
            EngineHost.SetField(m, "displayCanvasRenderOverlayDemo", Child(canvas, "OverlayDemo").transform);
            foreach (var toggle in new[] { "rotationalElementsToggle", "flagNotificationToggle", "CarAssistNotificationToggle", "LapOverNotificationToggle", "ScreenOnOffToggle" })
                EngineHost.SetField(m, toggle, Toggle(settingsPanel, toggle));
            EngineHost.SetField(m, "brightnessSliders", new List<SliderHandler> { LedScene.Slider(settingsPanel, "Brightness") });
            EngineHost.SetField(m, "displaySettingsCanvasGroup", settingsPanel.AddComponent<CanvasGroup>());
            EngineHost.SetField(m, "displayLayoutIdle", Layout("Idle", DisplayLayoutRenderer.CanvasLayoutIdle));
            EngineHost.SetField(m, "displayLayoutReady", Layout("Ready", DisplayLayoutRenderer.CanvasLayoutReady));
            EngineHost.SetField(m, "displayLayoutOff", Layout("Off", DisplayLayoutRenderer.CanvasLayout));
            EngineHost.SetField(m, "displayLayoutSimhub", Layout("SimHub", DisplayLayoutRenderer.CanvasLayout));
            EngineHost.SetField(m, "displayLayouts", layouts);
            EngineHost.SetField(m, "fadeOutCanvasGroups", new List<CanvasGroup>());
            EngineHost.SetField(m, "displayInfoButton", Child<Button>(layoutPanel, "DisplayInfo"));
            EngineHost.SetField(m, "playlistShiftLayoutDown", Child<TweenPlaylist>(canvas, "ShiftLayoutDown"));
            EngineHost.SetField(m, "playlistShiftLayoutOriginal", Child<TweenPlaylist>(canvas, "ShiftLayoutOriginal"));
            m.listOfNotification = new List<SerializableKeyValuePair<DisplayNotificationData, GameObject>>();
            EngineHost.SetField(m, "notificationTypes", new List<SerializableKeyValuePair<DisplayNotificationType, DisplayLayoutNotificationHandler>>());
            var touchArea = Child<TouchAreaHandler>(layoutPanel, "TouchArea");
            touchArea.gameObject.SetActive(false); // shown while the mouse is over the display preview
            touchArea.backgroundFadeTop = Child<Image>(touchArea.gameObject, "FadeTop");
            touchArea.backgroundFadeBottom = Child<Image>(touchArea.gameObject, "FadeBottom");
            touchArea.touchAreaLeft = Child<Image>(touchArea.gameObject, "Left");
            touchArea.touchAreaLeftText = Child<TextMeshProUGUI>(touchArea.touchAreaLeft.gameObject, "Text");
            touchArea.touchAreaRight = Child<Image>(touchArea.gameObject, "Right");
            touchArea.touchAreaRightText = Child<TextMeshProUGUI>(touchArea.touchAreaRight.gameObject, "Text");
            EngineHost.SetField(m, "touchAreaHandler", touchArea);
            var overlay = Child(layoutPanel, "SelectedLayoutOverlay");
            overlay.SetActive(false);
            EngineHost.SetField(m, "selectedLayoutOverlay", overlay);
            EngineHost.SetField(m, "selectedLayoutOverlayText", Child<TextMeshProUGUI>(overlay, "Text"));
        }

        /// <summary>The unit settings: a dropdown for each unit, its items the units' localised names, and the maps of the display
        /// units to the game data's units.</summary>
        private static MediatorDisplaySettings Settings(GameObject panel)
        {
            var settings = new MediatorDisplaySettings { subPanel = panel };
            var dropdowns = new List<SerializableKeyValuePair<DisplayDefaultSettings, DropDownMenuHandler>>();
            foreach (DisplayDefaultSettings unit in Enum.GetValues(typeof(DisplayDefaultSettings)))
                dropdowns.Add(new(unit, Dropdown(panel, unit + "Dropdown")));
            EngineHost.SetField(settings, "dropdowns", dropdowns);
            settings.distanceUnitsLocalizer = AppServicesScene.Localizer<DisplaySettingDistanceUnits>("DisplayUnits");
            settings.fuelUnitsLocalizer = AppServicesScene.Localizer<DisplaySettingFuelUnits>("DisplayUnits");
            settings.pressureUnitsLocalizer = AppServicesScene.Localizer<DisplaySettingPressureUnits>("DisplayUnits");
            settings.temperatureUnitsLocalizer = AppServicesScene.Localizer<DisplaySettingTemperatureUnits>("DisplayUnits");
            settings.timeUnitsLocalizer = AppServicesScene.Localizer<DisplaySettingTimeUnits>("DisplayUnits");
            EngineHost.SetField(settings, "unitMapSpeed", new List<SerializableKeyValuePair<DisplaySettingDistanceUnits, Unit_Speed>>
                { new(DisplaySettingDistanceUnits.Kilometers, Unit_Speed.KPH), new(DisplaySettingDistanceUnits.Miles, Unit_Speed.MPH) });
            EngineHost.SetField(settings, "unitMapFuel", new List<SerializableKeyValuePair<DisplaySettingFuelUnits, Unit_Fuel>>
                { new(DisplaySettingFuelUnits.Liters, Unit_Fuel.Liters), new(DisplaySettingFuelUnits.Gallons, Unit_Fuel.Gallons), new(DisplaySettingFuelUnits.Kilograms, Unit_Fuel.Kilo) });
            EngineHost.SetField(settings, "unitMapPressure", new List<SerializableKeyValuePair<DisplaySettingPressureUnits, Unit_Pressure>>
                { new(DisplaySettingPressureUnits.Bar, Unit_Pressure.Bar), new(DisplaySettingPressureUnits.Psi, Unit_Pressure.PSI), new(DisplaySettingPressureUnits.KiloPascal, Unit_Pressure.kPa) });
            // the game data has its temperatures in Celsius only
            EngineHost.SetField(settings, "unitMapTemperature", new List<SerializableKeyValuePair<DisplaySettingTemperatureUnits, Unit_Temperature>>
                { new(DisplaySettingTemperatureUnits.Celsius, Unit_Temperature.Celsius) });
            return settings;
        }

        /// <summary>A display layout prefab: blank, or with a text element showing a game value.</summary>
        private static DisplayLayout Layout(string name, DisplayLayoutRenderer renderer, GameDataIdentifier? shows = null) =>
            EngineHost.Prefab(name, go =>
            {
                var layout = go.AddComponent<DisplayLayout>();
                EngineHost.SetField(layout, "layoutName", name);
                EngineHost.SetField(layout, "layoutRenderer", renderer);
                EngineHost.SetField(layout, "tooltipText", new LocalizedString("DisplayLayouts", name));
                if (shows == null) return;
                var text = Child<TextMeshProUGUI>(go, shows.ToString());
                var element = text.gameObject.AddComponent<DisplayLayoutElementText>();
                EngineHost.SetField(element, "text", text);
                EngineHost.SetField(element, "data", new List<GameDataIdentifier> { shows.Value });
            }).GetComponent<DisplayLayout>();

        private static DisplayTouchBehaviorSwipe Swipe(DisplayLayoutTouchGesture gesture, float angle)
        {
            var swipe = new DisplayTouchBehaviorSwipe { touchGesture = gesture };
            EngineHost.SetField(swipe, "angle", angle);
            return swipe;
        }

        /// <summary>A toggle of the display page, without texts, its canvas group dimming it.</summary>
        private static ToggleButtonHandler Toggle(GameObject parent, string name)
        {
            var toggle = Child<ToggleButtonHandler>(parent, name);
            toggle.useText = false;
            toggle.button = toggle.gameObject.AddComponent<Button>();
            toggle.toggleGraphicsOn = Child(toggle.gameObject, "On");
            toggle.toggleGraphicsOff = Child(toggle.gameObject, "Off");
            toggle.canvasGroup = toggle.gameObject.AddComponent<CanvasGroup>();
            return toggle;
        }

        /// <summary>A dropdown of the display page, its items made from the item prefab in its scroll view.</summary>
        private static DropDownMenuHandler Dropdown(GameObject parent, string name)
        {
            var dropdown = LedScene.Dropdown(parent, name);
            dropdown.dropdownCanvasGroup = dropdown.gameObject.AddComponent<CanvasGroup>();
            dropdown.dropDownMenuItemPrefab = (RectTransform)LedScene.DropdownItemPrefab(item =>
            {
                item.gameObject.AddComponent<ToolTipInstantiator>();
                item.EditToolTip = Child<ToolTipInstantiator>(item.gameObject, "EditToolTip");
                item.trashToolTip = Child<ToolTipInstantiator>(item.gameObject, "TrashToolTip");
            }).transform;
            return dropdown;
        }
    }
}
