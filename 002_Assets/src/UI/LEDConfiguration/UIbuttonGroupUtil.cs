/*
 * Instantiates button prefabs under a parent, one per button-info entry, and lets each entry
 * configure its own instance. The indexed variants also give each instance an index and allow a
 * per-entry prefab; the two setup overloads only unpack a setup object into the list-based method.
 * Results come back in the same order as the entries, and an empty entry list yields an empty
 * result.
 */
using System.Collections.Generic;
using MyBox;
using UI.LEDConfiguration;
using UnityEngine;

namespace Scripts.UI.LEDConfiguration
{
    public class UIbuttonGroupUtil : Singleton<UIbuttonGroupUtil>
    {
        public static List<ButtonWrapper> SpawnButtonWrapper(UIbuttonGroupHandlerButtonSetup<ButtonWrapper> setup)
        {
            List<ButtonWrapper> buttonsSpawned = new List<ButtonWrapper>();

            foreach (UIButtonGroupHandlerButtonInfo buttonInfo in setup.buttonsToSpawn)
            {
                ButtonWrapper newButton = Object.Instantiate(setup.buttonPrefab, setup.buttonParent);
                
                // Each entry configures the fresh instance spawned for it.
                buttonInfo.SetVariablesOnButton(newButton);
                
                buttonsSpawned.Add(newButton);
            }
            
            return buttonsSpawned;
        }
        
        public static List<ControlWrapper> SpawnButtonWrapperWithIndex(UIbuttonGroupHandlerButtonSetup<ButtonWrapper> setup)
        {
            return SpawnButtonWrapperWithIndex(setup.buttonsToSpawn, setup.buttonPrefab, setup.buttonParent);
        }
        
        public static List<ControlWrapper> SpawnButtonWrapperWithIndex<T>(UIbuttonGroupHandlerButtonSetup<ButtonWrapper, T> setup) where T : System.Enum
        {
            // Entries come from GetButtonsToSpawn rather than the buttonsToSpawn field used by the
            // non-generic overload.
            return SpawnButtonWrapperWithIndex(setup.GetButtonsToSpawn(), setup.buttonPrefab, setup.buttonParent);
        }

        public static List<ControlWrapper> SpawnButtonWrapperWithIndex(List<UIButtonGroupHandlerButtonInfo> buttonsToSpawn, ControlWrapper buttonPrefab, Transform buttonParent)
        {
            List<ControlWrapper> buttonsSpawned = new List<ControlWrapper>();

            for (int i = 0; i < buttonsToSpawn.Count; i++)
            {
                UIButtonGroupHandlerButtonInfo buttonInfo = buttonsToSpawn[i];

                ControlWrapper newButton = null;

                // A custom prefab replaces the shared one for this entry only.
                if (buttonInfo.useCustomPrefab)
                {
                    newButton = Object.Instantiate(buttonInfo.customPrefab, buttonParent);
                }
                else
                {
                    newButton = Object.Instantiate(buttonPrefab, buttonParent);
                }
                
                // Index is the entry's list position unless useIndexZero is set: three entries
                // with the middle one flagged get 0, 0 and 2.
                if (buttonInfo.useIndexZero)
                {
                    newButton.SetIndex(0);
                }
                else
                {
                    newButton.SetIndex(i);
                }
                
                // SetIndex runs before the entry's own settings are applied.
                buttonInfo.SetVariablesOnButton(newButton);
                
                buttonsSpawned.Add(newButton);
            }
            
            return buttonsSpawned;
        }
    }
}
