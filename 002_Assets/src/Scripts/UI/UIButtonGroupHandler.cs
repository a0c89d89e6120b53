/*
 * Rebuilds a group of buttons at Start and defines the inspector data for each button. Start
 * destroys existing children that carry a ButtonWrapper, lets UIbuttonGroupUtil spawn the buttons
 * from setup, forces a layout rebuild of the parent and runs SelfTest, which logs each missing
 * piece. UIButtonGroupHandlerButtonInfo copies the identifier, feature rules, sprite and localized
 * text onto a spawned control.
 */
using MyBox;
using Scripts.UI.LEDConfiguration;
using ServicesAndManagers.FeatureManagement.DataObjects;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Race_Hub_Scripts.Services;

public class UIButtonGroupHandler : MonoBehaviour
{
    [SerializeField] UIbuttonGroupHandlerButtonSetup<ButtonWrapper> setup = null;
    protected void Start()
    {
        foreach(Transform child in setup.buttonParent)
        {
            // Children without a ButtonWrapper are kept. Destroy takes effect at the end of the
            // frame, so the old buttons are still children when the layout is rebuilt.
            if (child.GetComponent<ButtonWrapper>()) Destroy(child.gameObject);
        }

        UIbuttonGroupUtil.SpawnButtonWrapper(setup);

        LayoutRebuilder.ForceRebuildLayoutImmediate(setup.buttonParent);
        // Runs after spawning, and its result is not used; it only logs problems.
        SelfTest();
    }
    bool SelfTest()
    {
        // All three checks run even after one fails, so every problem is reported.
        bool selfTest = true;
        
        if(!setup.buttonParent)
        {
            ErrorInformer.AddErrorMessage("UIButtonGroupHandler self test failed: Button parent is missing");
            selfTest = false;
        }
        
        if(!setup.buttonPrefab)
        {
            ErrorInformer.AddErrorMessage("UIButtonGroupHandler self test failed: Button prefab is missing");
            selfTest = false;
        }
        
        if(setup.buttonsToSpawn.Count == 0)
        {
            ErrorInformer.AddErrorMessage("UIButtonGroupHandler self test failed: No buttons to spawn");
            selfTest = false;
        }

        return selfTest;
    }
}

[System.Serializable]
public class UIButtonGroupHandlerButtonInfo
{
    public LocalizedString buttonText;
    [SearchableEnum]
    public UIIdentifier identifier;
    public Sprite buttonSprite;
    public bool DisableGameObjectOnFeatureDisabled;
    public bool requireAllFeaturesToEnable = false;
    public List<ControlFeatureInfo> featureTypes;
    public bool useCustomPrefab;
    [ConditionalField(nameof(useCustomPrefab))]
    public ControlWrapper customPrefab;

    public bool useIndexZero;
    public void SetVariablesOnButton(ControlWrapper button)
    {
        // The object name comes from the localized text, for example "Button Play". The sprite is
        // pushed only when one is assigned, feature types only when the list is not null, and the
        // text is pushed last.
        button.DisableGameObjectOnFeatureOrVisibilityDisabled = DisableGameObjectOnFeatureDisabled;
        button.Identifier = identifier;
        button.gameObject.name = "Button "+buttonText.GetLocalizedString();
        if (buttonSprite)
        {
            button.UpdateControlWithValue(buttonSprite);   
        }

        if (featureTypes != null)
        {
            button.UpdateFeatureTypes(featureTypes, requireAllFeaturesToEnable);
        }

        button.UpdateControlWithValue(buttonText);
    }
}

[System.Serializable]
public class UIButtonGroupHandlerButtonInfoLists
{
    public List<Sprite> buttonSprites;
    public List<LocalizedString> buttonTexts;
}
