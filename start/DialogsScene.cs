using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Humanizer;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using static RaceHub.Start.RaceHubStart;

namespace RaceHub.Start
{
    /// <summary>
    /// The main scene's dialogs: the dialog box handler with the places its dialogs and notifications open at, the UI builder's
    /// prefabs that its dialogs are built from (frames, buttons, texts, titles, check box, scroll view, image, input field; art
    /// blank), the start-up dialogs (photosensitivity warning, voucher), the software update manager (device firmware and program
    /// updates) with its update button, the update UI's loading bar and the device type names its dialogs use. The texts are the
    /// entries' keys (no string tables here): plain English, with the places the code fills in. The handler's five dialog
    /// prefab fields (dialogBoxNotification and the others, with DialogBoxBehavior) are not set: nothing instantiates them, the
    /// dialogs are built by DialogBoxBuilder from the UI builder's prefabs. Each dialog that opens prints its title, each
    /// notification its text.
    /// </summary>
    public static class DialogsScene
    {
        public static void Build()
        {
            // the singletons that the dialogs and updates reach: the keyboard shortcuts of the dialogs' buttons, the blob paths
            // (voucher, firmware) and the coroutines run for the voucher and the update check
            On<KeyboardShortcutManager>();
            On<AzureConnectionManager>();
            On<CoroutineHandler>();
            On<UIBuilderSerializedVars>(BuilderPrefabs);
            var canvas = new GameObject("DialogCanvas");
            On<DialogBoxHandler>(m =>
            {
                m.dialogBoxConfirmationSpawnLocation = SpawnLocation(canvas, "DialogSpawnLocation", "Dialog");
                m.dialogBoxNotificationSpawnLocation = SpawnLocation(canvas, "NotificationSpawnLocation", "Notification");
            });
            On<LocalizationStringManager>(m =>
            {
                // each device type by its name in plural, as the update dialogs name it
                var names = new EnumLocalizer<SimDeviceType>();
                EngineHost.SetField(names, "localizerItems", Enum.GetValues<SimDeviceType>().Select(type => new EnumLocalizerItem<SimDeviceType>
                {
                    localizerEnum = type, localizedString = Text(type.Humanize(LetterCasing.Sentence).Pluralize()),
                }).ToList());
                EngineHost.SetField(m, "simDeviceTypeLocalizer", names);
            });
            On<StartUpDialogsManager>(m =>
            {
                EngineHost.SetField(m, "dontShowAgainToggleText", Text("Don't show again"));
                EngineHost.SetField(m, "photosensitivityWarningTitle", Text("Photosensitivity warning"));
                EngineHost.SetField(m, "photosensitivityWarningHeader", Text("Please read before using the LEDs and displays"));
                EngineHost.SetField(m, "photosensitivityWarningText", Text("Flashing lights and patterns can trigger seizures in people with photosensitive epilepsy."));
            });

            // the software update button of the main menu, with its text and the online version's, and the update's loading bar
            var updateButton = new GameObject("SoftwareUpdateButton").AddComponent<Button>();
            On<SoftwareUpdateManager>(m => SoftwareUpdateTexts(m, updateButton));
            On<UpdateUIHandler>(m =>
            {
                var loadingBar = Child<LoadingBarHandler>(m.gameObject, "LoadingBar");
                EngineHost.SetField(loadingBar, "loadingBar", Child<Image>(loadingBar.gameObject, "Bar"));
                EngineHost.SetField(m, "loadingBar", loadingBar);
                EngineHost.SetField(m, "loadingText", Child<TextMeshProUGUI>(m.gameObject, "LoadingText"));
                EngineHost.SetField(m, "loadingTextRight", Child<TextMeshProUGUI>(m.gameObject, "LoadingTextRight"));
                EngineHost.SetField(m, "updateButton", updateButton.gameObject);
            });
        }

        private static LocalizedString Text(string key) => new LocalizedString("RaceHub", key);

        private static RectTransform SpawnLocation(GameObject canvas, string name, string kind)
        {
            var location = Child(canvas, name);
            location.AddComponent<DialogPrinter>().kind = kind;
            return (RectTransform)location.transform;
        }

        private static void SoftwareUpdateTexts(SoftwareUpdateManager m, Button updateButton)
        {
            EngineHost.SetField(m, "softwareUpdateButton", updateButton);
            EngineHost.SetField(m, "textUpdateButton", Child<TextMeshProUGUI>(updateButton.gameObject, "Text"));
            EngineHost.SetField(m, "textUpdateVersionNumber", Child<TextMeshProUGUI>(updateButton.gameObject, "Version"));
            EngineHost.SetField(m, "expectedFirmwareVersionOverrides", new SerializableKeyValuePair<SimDeviceType, string>[0]);
            EngineHost.SetField(m, "softwareUpdateInfoList", new List<string>());
            foreach (var (field, key) in new[]
            {
                ("firmwareUnsupportedOldTitle", "{0}: firmware too old"),
                ("firmwareUnsupportedOldText", "The firmware of your {0} is older than this version of Race Hub supports. Update it now?"),
                ("firmwareUnsupportedOldNotUpdatableText", "The firmware of your {0} is older than this version of Race Hub supports, and it cannot be updated from here."),
                ("firmwareUnsupportedNewTitle", "{0}: firmware too new"),
                ("firmwareUnsupportedNewText", "The firmware of your {0} is newer than this version of Race Hub supports. Please update Race Hub."),
                ("firmwareUpdateOkButtonText", "Update"),
                ("firmwareUpdateCancelButtonText", "Later"),
                ("firmwareNewUpdateAvailableText", "New firmware available"),
                ("firmwareUpdateTitle", "{0}: firmware update"),
                ("firmwareUpdateDialogText", "A new firmware is available for your {0}. Do not unplug it during the update."),
                ("bootloaderDeviceDialogTitle", "{0} in update mode"),
                ("bootloaderDeviceDialogText", "Your {0} is in update mode. Install its firmware now?"),
                ("bootloaderDeviceUnupdateableTitle", "{0} in update mode"),
                ("bootloaderDeviceUnupdateableText", "Your {0} is in update mode and cannot be updated from here."),
                ("firmwareUpdateDataInputLockerText", "Restoring the settings of your {0}"),
                ("firmwareUpdateDataErrorDialogText", "The settings of your {0} could not be restored after its update."),
                ("firmwareUpdateDataErrorDialogTitle", "Settings not restored"),
                ("softwareUpdateDialogTitle", "Race Hub update"),
                ("softwareUpdateDialogText", "A new version of Race Hub is available."),
                ("softwareUpdateOkButtonText", "Download and install"),
                ("softwareUpdateCancelButtonText", "Later"),
                ("softwareUpdateReadyButtonText", "Install update"),
                ("softwareUpdateDownloading", "Downloading"),
                ("softwareUpdateReadyDialogTitle", "Update ready"),
                ("softwareUpdateReadyDialogText", "The update is downloaded. Race Hub closes to install it."),
                ("softwareUpdateReadyOkButtonText", "Install"),
                ("softwareUpdateReadyCancelButtonText", "Later"),
                ("softwareDownloadFailedTitle", "Download failed"),
                ("softwareDownloadFailedText", "The update could not be downloaded."),
            })
            {
                EngineHost.SetField(m, field, Text(key));
            }
        }

        /// <summary>The UI builder's prefabs, sprites and default button texts.</summary>
        private static void BuilderPrefabs(UIBuilderSerializedVars v)
        {
            v.UIBuilderFramePrefab = Frame("UIBuilderFrame", UIBuilderLayoutGroup.None);
            v.UIBuilderFramePrefabHorLayout = Frame("UIBuilderFrameHorizontal", UIBuilderLayoutGroup.Horizontal);
            v.UIBuilderFramePrefabVerLayout = Frame("UIBuilderFrameVertical", UIBuilderLayoutGroup.Vertical);
            v.UIBuilderFramePrefabGridLayout = Frame("UIBuilderFrameGrid", UIBuilderLayoutGroup.Grid);
            v.PrefabButtonActive = ButtonPrefab("ButtonActive");
            v.PrefabButtonText = ButtonPrefab("ButtonText");
            v.PrefabImage = EngineHost.Prefab("Image", go =>
            {
                go.AddComponent<Image>();
                go.AddComponent<LayoutElement>();
            });
            v.prefabCheckbox = EngineHost.Prefab("CheckBox", go =>
            {
                var toggle = go.AddComponent<ToggleButtonHandler>();
                toggle.button = go.AddComponent<Button>();
                toggle.textOn = Child<TextMeshProUGUI>(go, "TextOn");
                toggle.textOff = Child<TextMeshProUGUI>(go, "TextOff");
                toggle.textOnLeft = Child<TextMeshProUGUI>(go, "TextOnLeft");
                toggle.textOffLeft = Child<TextMeshProUGUI>(go, "TextOffLeft");
                toggle.toggleGraphicsOn = Child(go, "On");
                toggle.toggleGraphicsOff = Child(go, "Off");
                go.AddComponent<ClickFlipsToggle>();
            });
            v.prefabScrollView = EngineHost.Prefab("ScrollView", go =>
            {
                go.AddComponent<LayoutElement>();
                go.AddComponent<ScrollRect>().content = (RectTransform)Child(Child(go, "Viewport"), "Content").transform;
            });
            v.prefabInputField = EngineHost.Prefab("InputField", go => go.AddComponent<TMP_InputField>());
            foreach (var field in new[] { "defaultBorder", "defaultGradientBorder", "defaultShadowSprite", "defaultInfoSprite", "defaultAlertSprite",
                         "defaultErrorSprite", "defaultConfirmSprite" })
            {
                EngineHost.SetField(v, field, Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
            }
            v.defaultOKText = Text("Ok");
            v.defaultCancelText = Text("Cancel");
            v.defaultYesText = Text("Yes");
            v.defaultAcceptText = Text("Accept");
            v.defaultNoText = Text("No");
            EngineHost.SetField(v, "titlePrefabs", Enum.GetValues<TextTitleType>().Select(type =>
                new SerializableKeyValuePair<TextTitleType, GameObject> { Key = type, Value = TextPrefab("Title" + type) }).ToList());
            EngineHost.SetField(v, "textBasePrefabs", Enum.GetValues<TextBaseType>().Select(type =>
                new SerializableKeyValuePair<TextBaseType, GameObject> { Key = type, Value = TextPrefab("Text" + type) }).ToList());
        }

        /// <summary>A frame of the UI builder with its layout group of the given kind (none: no layout group).</summary>
        private static GameObject Frame(string name, UIBuilderLayoutGroup layout) => EngineHost.Prefab(name, go =>
        {
            var frame = go.AddComponent<UIBuilderFrame>();
            EngineHost.SetField(frame, "rectTransform", (RectTransform)go.transform);
            EngineHost.SetField(frame, "layoutElement", go.AddComponent<LayoutElement>());
            EngineHost.SetField(frame, "contentSizeFitter", go.AddComponent<ContentSizeFitter>());
            EngineHost.SetField(frame, "layoutGroupType", layout);
            EngineHost.SetField(frame, "layoutGroup", layout switch
            {
                UIBuilderLayoutGroup.Horizontal => go.AddComponent<HorizontalLayoutGroup>(),
                UIBuilderLayoutGroup.Vertical => go.AddComponent<VerticalLayoutGroup>(),
                UIBuilderLayoutGroup.Grid => go.AddComponent<GridLayoutGroup>(),
                _ => (LayoutGroup)null,
            });
        });

        private static GameObject ButtonPrefab(string name) => EngineHost.Prefab(name, go =>
        {
            ((RectTransform)go.transform).sizeDelta = new Vector2(120, 40);
            go.AddComponent<Button>();
            var values = go.AddComponent<ButtonSerializedValues>();
            values.buttonImage = go.AddComponent<Image>();
            values.buttonText = Child<TextMeshProUGUI>(go, "Text");
            values.buttonLocalizationEvent = values.buttonText.gameObject.AddComponent<LocalizeStringEvent>();
        });

        private static GameObject TextPrefab(string name) => EngineHost.Prefab(name, go => go.AddComponent<TextMeshProUGUI>());

        /// <summary>The check box prefab's click, which flips its toggle (the prefab's persistent listener of its button).</summary>
        private class ClickFlipsToggle : MonoBehaviour
        {
            private void Awake()
            {
                var toggle = GetComponent<ToggleButtonHandler>();
                GetComponent<Button>().onClick.AddListener(toggle.flipButtonStateOnClick);
            }
        }

        /// <summary>The user's answers to the dialogs, typed on the console a line each: the text of a button of an open dialog,
        /// clicked when a dialog with that button is open (there is no mouse here), or a menu (MainMenuScene).</summary>
        internal static readonly ConcurrentQueue<string> Answers = new ConcurrentQueue<string>();

        /// <summary>Takes the user's answers from the console, for as long as it gives lines.</summary>
        public static void ReadAnswers(TextReader console)
        {
            new System.Threading.Thread(() =>
            {
                for (string line; (line = console.ReadLine()) != null;) Answers.Enqueue(line.Trim());
            }) { IsBackground = true, Name = "Dialog answers" }.Start();
        }

        /// <summary>Prints each dialog that opens at its spawn location: a dialog by its title (the name of its frame holds it) and
        /// its buttons, a notification by its text; clicks the button of an open dialog that the user answered with.</summary>
        private class DialogPrinter : MonoBehaviour
        {
            public string kind;
            private readonly HashSet<GameObject> _printed = new HashSet<GameObject>();

            private void LateUpdate()
            {
                foreach (Transform child in transform)
                {
                    if (!child.gameObject.activeSelf) continue;
                    bool opened = _printed.Add(child.gameObject), answered = Answers.TryPeek(out string answer);
                    if (!opened && !answered) continue; // its buttons are looked up only when there is something to do
                    var buttons = child.GetComponentsInChildren<ButtonSerializedValues>();
                    if (opened)
                    {
                        string name = child.gameObject.name;
                        int quote = name.IndexOf('\'');
                        string shown = quote >= 0 && name.EndsWith("'") ? name.Substring(quote + 1, name.Length - quote - 2)
                            : string.Join(" ", child.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).Where(t => t.Length > 0));
                        Debug.Log($"{kind}: {shown}" + string.Concat(buttons.Select(b => $" [{b.buttonText.text}]")));
                    }
                    if (answered && buttons.FirstOrDefault(b => b.buttonText.text == answer) is { } button)
                    {
                        Answers.TryDequeue(out _);
                        Debug.Log($"{kind} answered: {answer}");
                        button.GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
                    }
                }

                _printed.RemoveWhere(go => go == null);
            }
        }
    }
}
