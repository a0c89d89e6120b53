/*
 * Switches between sub-panels keyed by an enum value and lists their localized names.
 * SubPanelSelector turns all panels off, then turns on each panel whose identifier equals the
 * requested value. GetPanelInfo maps each identifier to its name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace UI
{
    [Serializable]
    public class SubPanelHandler<T> where T : Enum
    {
        [SerializeField] private GameObject subPanelObject;

        [SerializeField] private T subPanelIdentifier;

        [SerializeField] private LocalizedString name;
        
        public void SetPanelActive(T type)
        {
            // Only activates; turning a non-matching panel off is left to SetPanelDisabled.
            if(type.Equals(subPanelIdentifier))
            {
                subPanelObject.SetActive(true);
            }
        }

        public void SetPanelDisabled()
        {
            subPanelObject.SetActive(false);
        }

        public string Getname()
        {
            return name.GetLocalizedString();
        }

        public T GetIdentifier()
        {
            return subPanelIdentifier;
        }
    }

    [Serializable]
    public class SubPanelSelector<T> where T : Enum
    {
        [SerializeField] private List<SubPanelHandler<T>> panels;

        public void SetPanelActive(T panelType)
        {
            // Disabling every panel first ensures the matching panel is not switched off again by
            // a later entry.
            foreach (SubPanelHandler<T> panel in panels)
            {
                panel.SetPanelDisabled();
            }

            foreach (SubPanelHandler<T> panel in panels)
            {
                panel.SetPanelActive(panelType);
            }
        }

        public Dictionary<T, string> GetPanelInfo()
        {
            var tempDictionary = new Dictionary<T, string>();
            
            foreach (SubPanelHandler<T> panel in panels)
            {
                // Dictionary.Add throws if two panels share an identifier.
                tempDictionary.Add(panel.GetIdentifier(), panel.Getname());
            }

            return tempDictionary;
        }
    }
}
