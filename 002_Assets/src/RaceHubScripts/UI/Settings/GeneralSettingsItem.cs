/*
 * A serializable editor entry that pairs one enum setting with a localized title and text and an
 * input type, which defaults to a toggle button; its properties are read-only.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;

namespace UI.Settings
{
    [Serializable]

    public class GeneralSettingsItem<T> where T : Enum
    {
        [SerializeField]
        private T setting;
        
        [SerializeField]
        private SettingExplainerInputType inputType = SettingExplainerInputType.TOGGLEBUTTON;

        [SerializeField] private LocalizedString title;
        [SerializeField] private LocalizedString text;
        
        public T Setting => setting;
        public SettingExplainerInputType InputType => inputType;
        public LocalizedString Title => title;
        public LocalizedString Text => text;
    }
}
