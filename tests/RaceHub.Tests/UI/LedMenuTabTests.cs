using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Display;
using Mediators.Handlers;
using Mediators.LedRendering;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using UI.LEDConfiguration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static RaceHub.Tests.UI.SceneObjects;

namespace RaceHub.Tests.UI
{
    // A click on the LED menu's idle mode tab goes through the UI bus to the menu handler, which opens the idle mode panel
    // and closes the other, and to the idle mode mediator, which asks the LED master for the idle effects.
    [Collection("Engine")]
    public class LedMenuTabTests
    {
        [Fact]
        public void ClickingTheIdleModeTabOpensItsPanelAndTurnsTheLedsToIdle()
        {
            DisplayLayoutElementTextTests.GameDataScene(); // with the log the program's errors go to
            new GameObject("Managers").AddComponent<PostReadyUtil>();
            Live<UIBus>(_ => { });
            var master = Holder<LedMediatorMaster>(m =>
            {
                EngineHost.SetField(m, "idleEffects", new List<SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>>());
                EngineHost.SetField(m, "mediatorStateDesired", LedMediatorState.IdleNoEffects); // as while the LED menu is open
            });
            Holder<LedMediatorSteeringWheel>();
            Holder<SettingsManager>(s => EngineHost.SetField(s, "settingsContainer", new SettingsContainer
            {
                EnumSettings = { new SerializableKeyValuePair<RaceHubSettingsEnum, int>(RaceHubSettingsEnum.LedIdleMode, (int)DeviceIdleModeEffect.Random) }
            }));

            // the LED menu: two panels under its menu handler, and the idle mode tab's button
            var menus = new GameObject("LedMenuPanels");
            menus.SetActive(false);
            var brightnessPanel = new GameObject("BrightnessPanel");
            brightnessPanel.transform.SetParent(menus.transform);
            var idlePanel = new GameObject("IdleModePanel");
            idlePanel.transform.SetParent(menus.transform);
            var simHubWarning = new GameObject("SimHubWarning");
            simHubWarning.transform.SetParent(idlePanel.transform);
            var menuHandler = menus.AddComponent<UIMenuHandler>();
            EngineHost.SetField(menuHandler, "_parentMenuIdentifier", UIIdentifier.LEDMenu);
            EngineHost.SetField(menuHandler, "menus", new List<UIMenuHandlerMenuInfo>
            {
                new UIMenuHandlerMenuInfo { identifier = UIIdentifier.LEDMenuBrightness, menuGameObject = brightnessPanel, featureType = new() },
                new UIMenuHandlerMenuInfo { identifier = UIIdentifier.LEDMenuIdleMode, menuGameObject = idlePanel, featureType = new() },
            });
            var idleTab = new GameObject("IdleModeTab");
            idleTab.SetActive(false);
            var tabButton = idleTab.AddComponent<Button>();
            var tabWrapper = idleTab.AddComponent<ButtonWrapper>();
            tabWrapper._button = tabButton;
            tabWrapper.Identifier = UIIdentifier.LEDMenuIdleMode;
            // the idle mode mediator the LED master holds, started as the master's Start starts it
            var explainer = EngineHost.Prefab("IdleExplainer", go => go.AddComponent<SettingExplainerHandler>().dropdownObject =
                go.AddComponent<DropDownMenuHandler>()).GetComponent<SettingExplainerHandler>();
            var idleMode = new LedMediatorIdleMode();
            EngineHost.SetField(idleMode, "idlePanelSettingsExplainer", explainer);
            EngineHost.SetField(idleMode, "simHubEnabledWarning", simHubWarning);

            EngineHost.Start();
            try
            {
                menus.SetActive(true);
                idleTab.SetActive(true);
                idleMode.Init();
                EngineHost.Step(3);
                Assert.True(brightnessPanel.activeSelf); // the first menu opens by default
                Assert.False(idlePanel.activeSelf);

                tabButton.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
                EngineHost.Step(2);

                Assert.True(idlePanel.activeSelf);
                Assert.False(brightnessPanel.activeSelf);
                Assert.False(simHubWarning.activeSelf);
                Assert.Equal(LedMediatorState.Idle, typeof(LedMediatorMaster)
                    .GetField("mediatorStateDesired", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(master));
            }
            finally
            {
                EngineHost.Reset();
            }
        }

        [Fact]
        public void AClickWhoseHandlerSubscribesAnotherStillReachesTheClicksOtherHandlers()
        {
            EngineHost.Reset();
            EngineHost.Start(); // the UI bus's subscriptions start empty
            try
            {
                Live<UIBus>(_ => { });
                var otherHandlerRan = false;
                // the first handler of the click subscribes to another control's clicks (as a page opened by it does)
                UIBus.SubscribeToUserInteraction(() => UIBus.SubscribeToUserInteraction(() => { }, UIIdentifier.LEDMenuBrightness, UIHandlerInteraction.Press),
                    UIIdentifier.LEDMenuIdleMode, UIHandlerInteraction.Press);
                UIBus.SubscribeToUserInteraction(() => otherHandlerRan = true, UIIdentifier.LEDMenuIdleMode, UIHandlerInteraction.Press);

                UIBus.PublishUserInteraction(new ControlWrapperInfo(UIIdentifier.LEDMenuIdleMode, UIHandlerInteraction.Press, UIHandlerType.All), false);

                Assert.True(otherHandlerRan);
            }
            finally
            {
                EngineHost.Reset();
            }
        }

        [Fact]
        public void AFlagsMenuItemSortedToTheBackOfTheLedMenuTwiceIsListedThereOnce()
        {
            EngineHost.Reset();
            var handler = new LedPrefabDataHandler
            {
                LedMenuItemsList = new List<SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>>(),
                LedMenuItemHandlerMaster = new List<SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler>>()
            };
            handler.Init();
            var flag = new GameObject("FlagMenuItem").AddComponent<LedMenuItemHandler>();
            handler.LedMenuItemsList.Single(p => p.Key == DisplayLayoutElementType.LEDEFFECTFLAG).Value.Add(flag);
            var sortFlagsTogether = typeof(LedPrefabDataHandler).GetMethod("SortFlagsTogether", BindingFlags.Instance | BindingFlags.NonPublic);

            // what each sort of the menu items and each click of a device toggle does
            sortFlagsTogether.Invoke(handler, null);
            sortFlagsTogether.Invoke(handler, null);

            Assert.Single(handler.LedMenuItemsList[4].Value, flag);
        }

        // A radio group (the LED flag modes, the wheel's button modes) set to none, as for buttons of mixed modes, has none chosen.
        [Fact]
        public void ARadioGroupSetToNoneAfterAChoiceHasNoButtonChosen()
        {
            EngineHost.Reset();
            var group = new GameObject("FlagModes").AddComponent<RadioButtonGroup>();
            foreach (string mode in new[] { "Flags", "NoFlags" })
            {
                var button = new GameObject(mode).AddComponent<RadioButtonHandler>();
                button.button = button.gameObject.AddComponent<Button>();
                group.radioButtons.Add(button);
            }
            group.RadioButtonSelectWithIndex(1);

            group.RadioButtonSelectWithIndex(-1);

            Assert.Equal(-1, group.GetCurrentIndex());
            Assert.False(group.GetButtonState(1));
        }
    }
}
