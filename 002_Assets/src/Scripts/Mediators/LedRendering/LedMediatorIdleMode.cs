/*
 * Runs the LED idle-mode sub-panel. When the panel is shown, it requests the Idle mediator state,
 * rebuilds the effect dropdown from the master's list, and shows or hides a warning depending on
 * whether SimHub handles the steering wheel. Dropdown positions map to effects through a
 * dictionary rebuilt with the menu, and picking an item stores the effect in settings and reports
 * that profiles changed. Init builds the menu once and ties panel enable and disable to the UI bus
 * state for the idle-mode menu.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SteeringWheel;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using UnityEngine;

namespace Mediators.LedRendering
{
    [Serializable]
    public class LedMediatorIdleMode : SubPanelMediatorBase
    {
        [SerializeField] 
        private SettingExplainerHandler idlePanelSettingsExplainer;

        [SerializeField] 
        public DropDownMenuHandler idleMenuButton;
        [SerializeField]
        private GameObject simHubEnabledWarning;

        /// <summary>
        /// Maps dropdown index to effect; it is filled in list order, so index i is entry i.
        /// </summary>
        private readonly Dictionary<int,DeviceIdleModeEffect> _idleDropDownEffectsDictionary = new Dictionary<int, DeviceIdleModeEffect>();
        private bool deviceWithLeds;

        public override void OnSubPanelEnable()
        {
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Idle);
            CreateIdleDropDownMenu(LedMediatorMaster.GetDeviceIdleEffects());
            CheckSimHubState();
        }
        public override void OnSubPanelDisable()
        {
        }
        public override void Init()
        {
            CreateIdleDropDownMenu(LedMediatorMaster.GetDeviceIdleEffects());
            // A true state opens the panel and a false state closes it.
            UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.LEDMenuIdleMode),state =>
            {
                if (state.GetState<bool>())
                {
                    OnSubPanelEnable();
                }
                else
                {
                    OnSubPanelDisable();
                }
            });
        }

        //Methods loading handler with data, returning true if there is anything to show
        private void CreateIdleDropDownMenu(List<SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>> idleEffectsList)
        {
            var tempIdleDropDownMenuHandler = idlePanelSettingsExplainer.dropdownObject;
            // Items and mapping are cleared together so the indices stay aligned.
            tempIdleDropDownMenuHandler.DestroyAllDropDownMenuItems();
            _idleDropDownEffectsDictionary.Clear();
            for (int i = 0; i < idleEffectsList.Count; i++)
            {
                var temp = idleEffectsList[i];
                tempIdleDropDownMenuHandler.AddDropDownMenuItem(temp.Value.displayName, false, false);
                _idleDropDownEffectsDictionary.Add(i, temp.Key);
            }

            tempIdleDropDownMenuHandler.AddDropdownActionSelected(OnDropDownClicked);
            var effectType = SettingsManager.GetEnumSetting<DeviceIdleModeEffect>(RaceHubSettingsEnum.LedIdleMode);
            // A stored value outside the enum is replaced by Random and saved back.
            if (!Enum.IsDefined(typeof(DeviceIdleModeEffect),effectType))
            {
                effectType = DeviceIdleModeEffect.Random;
                SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode,effectType);
            }
            // If the stored effect is not in the list, no item is selected.
            foreach (var kvp in _idleDropDownEffectsDictionary)
            {
                if (effectType == kvp.Value)
                {
                    tempIdleDropDownMenuHandler.SelectDropDownMenuItem(kvp.Key,true);
                    break;
                }
            }
        }
        private void OnDropDownClicked(int index)
        {
            // An unknown index leaves effect at its default enum value, which is still saved.
            _idleDropDownEffectsDictionary.TryGetValue(index, out DeviceIdleModeEffect effect);
            SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode,effect);
            LedMediatorMaster.ProfilesUpdated();
        }
        
        public override void GetSavedSettings()
        {
           
        }
        public void CheckSimHubState()
        {
            simHubEnabledWarning.SetActive(LedMediatorSteeringWheel.IsSimHubHandlingSteeringWheel());
        }

    }
}
