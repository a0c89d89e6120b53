/*
 * Builds one toggle row in the settings layout for each bool setting configured in the editor.
 * Each row reads its value from SettingsManager and writes it back. Start builds the rows and
 * subscribes to setting changes. A change only raises a flag, and the next Update rebuilds every
 * row so the toggles show current values.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;

namespace UI.Settings
{
    public class GeneralSettingsHandler : SingletonMonoBehaviour<GeneralSettingsHandler>
    {
        [SerializeField] private GameObject SettingsExplainerPrefab;

        [SerializeField] private Transform layout;

        [SerializeField] private List<GeneralSettingsItem<RaceHubSettingsBool>> settingsListBools;

        private List<SettingExplainerHandler> _generatedItems = new List<SettingExplainerHandler>();
        private bool settingsChanged = false;

        // Start is called before the first frame update
        void Start()
        {
            RunActionWhenInstanceExists(GenerateSettingsItems);

            SettingsManager.RaceHubSettingChangedEvent += OnSettingsChanged;
        }
    
        // Update is called once per frame
        void Update()
        {
            // Several change events within one frame collapse into a single rebuild. The flag is
            // cleared first, so a change raised during the rebuild triggers another rebuild on the
            // next frame.
            if (settingsChanged)
            {
                settingsChanged = false;
                RunActionWhenInstanceExists(GenerateSettingsItems);
            }
        }

        private void GenerateSettingsItems()
        {
            // Old rows are destroyed and the list is cleared before new rows are made, so repeated
            // rebuilds never stack duplicate rows.
            foreach (var item in _generatedItems)
            {
                Destroy(item.gameObject);
            }
            _generatedItems.Clear();
            
            if (settingsListBools == null)
            {
                ErrorInformer.AddErrorMessage("SettingsListBools is null in GeneralSettingsHandler");
                return;
            }
        
            foreach (GeneralSettingsItem<RaceHubSettingsBool> settingsItem in settingsListBools)
            {
                var item = Instantiate(SettingsExplainerPrefab, layout);
                var settingExplainerHandler = item.GetComponent<SettingExplainerHandler>();

                settingExplainerHandler.title = settingsItem.Title;
                settingExplainerHandler.text = settingsItem.Text;
                settingExplainerHandler.SettingExplainerInputType = settingsItem.InputType;
            
                var toggleButtonItem = settingExplainerHandler.toggleButtonObject.GetComponent<ToggleButtonHandler>();
                // Each foreach iteration has its own settingsItem variable, so every delegate
                // writes to the setting of its own row.
                toggleButtonItem.AddToToggleButtonDelegate(
                    delegate(bool value)
                    {
                        SettingsManager.SetBoolSetting(settingsItem.Setting, value);
                    });
                toggleButtonItem.SetButtonState(SettingsManager.GetBoolSetting(settingsItem.Setting), withoutNotify: true);
            
                _generatedItems.Add(settingExplainerHandler);
            }
        }

        private void OnSettingsChanged(object sender, RaceHubSettingChangedEventArgs args)
        {
            settingsChanged = true;
        }
    }
}
