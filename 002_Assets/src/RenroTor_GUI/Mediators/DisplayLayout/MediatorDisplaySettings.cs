/*
 * Connects the display-settings unit dropdowns to the current display profile and to
 * GlobalSimData. Init fills each dropdown with localized unit names, subscribes to every
 * dropdown's selection and registers GetSavedSettings as the display profile-change action.
 * GetSavedSettings pushes saved units into the dropdowns and, through the unitMap lists, into
 * GlobalSimData. Any dropdown selection runs SettingExplainerSettingUpdated, which reads all
 * dropdowns back into the profile's serializables and stores the profile again.
 */
using System;
using System.Collections.Generic;
using Display;
using Display.Profile;
using Mediators;
using ProfileManagement;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

[Serializable]
public class MediatorDisplaySettings : SubPanelMediatorBase
{
    /// <summary>
    /// Each entry ties a setting kind to its dropdown. The key decides which localizer fills it and
    /// which profile field it reads and writes.
    /// </summary>
    [SerializeField] private List<SerializableKeyValuePair<DisplayDefaultSettings, DropDownMenuHandler>> dropdowns;

    [SerializeField] public EnumLocalizer<DisplaySettingDistanceUnits> distanceUnitsLocalizer;
    [SerializeField] public EnumLocalizer<DisplaySettingFuelUnits> fuelUnitsLocalizer;
    [SerializeField] public EnumLocalizer<DisplaySettingPressureUnits> pressureUnitsLocalizer;
    [SerializeField] public EnumLocalizer<DisplaySettingTemperatureUnits> temperatureUnitsLocalizer;
    [SerializeField] public EnumLocalizer<DisplaySettingTimeUnits> timeUnitsLocalizer;
    
    /// <summary>
    /// These maps translate profile unit choices into the back-end unit enums given to
    /// GlobalSimData. A choice missing from its list falls back to the default in
    /// GetBackEndEnumFromMap, and time units have no map.
    /// </summary>
    [SerializeField] private List<SerializableKeyValuePair<DisplaySettingDistanceUnits, Unit_Speed>> unitMapSpeed;
    [SerializeField] private List<SerializableKeyValuePair<DisplaySettingFuelUnits, Unit_Fuel>> unitMapFuel;
    [SerializeField] private List<SerializableKeyValuePair<DisplaySettingPressureUnits, Unit_Pressure>> unitMapPressure;
    [SerializeField] private List<SerializableKeyValuePair<DisplaySettingTemperatureUnits, Unit_Temperature>> unitMapTemperature;
    
    public override void Init()
    {
        // Items are added before the selection handlers and the profile-change action are
        // registered.
        FillSettingDropdowns();
        SubscribeToExplainerDropdownActions();
        
        ProfileManagerHandler.Display.AddProfileChangeAction(GetSavedSettings);
    }

    public override void OnSubPanelEnable()
    {
        
    }

    public override void OnSubPanelDisable()
    {
        
    }
    
    private void FillSettingDropdowns()
    {
        // stringlist is shared across iterations. A key outside the five cases keeps the previous
        // entry's list and adds those items to its own dropdown.
        var stringlist = new List<string>();
        foreach (var valuePair in dropdowns)
        {
            var identifier = valuePair.Key;
            switch (identifier)
            {
                    case DisplayDefaultSettings.SPEED:
                        stringlist = distanceUnitsLocalizer.GetAllLocalizedStringstoStrings();
                        break;
                    case DisplayDefaultSettings.FUEL:
                        stringlist = fuelUnitsLocalizer.GetAllLocalizedStringstoStrings();
                        break;
                    case DisplayDefaultSettings.PRESSURE:
                        stringlist = pressureUnitsLocalizer.GetAllLocalizedStringstoStrings();
                        break;
                    case DisplayDefaultSettings.TEMPERATURE:
                        stringlist = temperatureUnitsLocalizer.GetAllLocalizedStringstoStrings();
                        break;
                    case DisplayDefaultSettings.TIME:
                        stringlist = timeUnitsLocalizer.GetAllLocalizedStringstoStrings();
                        break;
                    
            }
            foreach (var stringItem in stringlist)
            {
                valuePair.Value.AddDropDownMenuItem(stringItem, false, false);
            }
        }
    }
    private void SubscribeToExplainerDropdownActions()
    {
        foreach (var valuePair in dropdowns)
        {
            // The selected index is not used. Any change rewrites all five settings from the
            // current state of every dropdown.
            valuePair.Value.AddDropdownActionSelected(index =>
            {
                SettingExplainerSettingUpdated();
            });
        }
    }
    
    /// <summary>
    /// Runs on each display profile change and when called directly. Speed's back-end unit comes
    /// from the distance setting, and time only moves its dropdown.
    /// </summary>
    public override void GetSavedSettings()
    {
        var settings = ProfileManagerHandler.Display.GetCurrentProfile().GetSerializablesSingle();
        foreach (var keyvalues in dropdowns)
        {
            switch (keyvalues.Key)
            {
                case DisplayDefaultSettings.SPEED:
                    keyvalues.Value.SelectDropDownMenuItem(settings.DistanceUnit,true);
                    GlobalSimData.ChangeSpeedUnit(GetBackEndEnumFromMap(unitMapSpeed, settings.DistanceUnit));
                    break;
                case DisplayDefaultSettings.FUEL:
                    keyvalues.Value.SelectDropDownMenuItem(settings.FuelUnit,true);
                    GlobalSimData.ChangeFuelDisplayUnit(GetBackEndEnumFromMap(unitMapFuel, settings.FuelUnit));
                    break;
                case DisplayDefaultSettings.PRESSURE:
                    keyvalues.Value.SelectDropDownMenuItem(settings.PressureUnit,true);
                    GlobalSimData.ChangePressureUnit(GetBackEndEnumFromMap(unitMapPressure, settings.PressureUnit));
                    break;
                case DisplayDefaultSettings.TEMPERATURE:
                    keyvalues.Value.SelectDropDownMenuItem(settings.TemperatureUnit,true);
                    GlobalSimData.ChangeTemperatureUnit(GetBackEndEnumFromMap(unitMapTemperature, settings.TemperatureUnit));
                    break;
                case DisplayDefaultSettings.TIME:
                    // Time has no GlobalSimData call, only the dropdown selection.
                    keyvalues.Value.SelectDropDownMenuItem(settings.TimeUnit,true);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Collects every dropdown, not just the one that changed, into the current profile's
    /// serializables. It puts them back with ReplaceSerializablesSingle and saves through
    /// UpdateOrAddProfile. This method makes no GlobalSimData call.
    /// </summary>
    private void SettingExplainerSettingUpdated()
    {
        var manager = ProfileManagerHandler.Display.GetCurrentProfile();
        var serializable = manager.GetSerializablesSingle();
        foreach (var keyvalues in dropdowns)
        {
            switch (keyvalues.Key)
            {
                case DisplayDefaultSettings.SPEED:
                    serializable.DistanceUnit = keyvalues.Value.GetSelectedIndexAsEnum<Display.Profile.DisplaySettingDistanceUnits>();
                    break;
                case DisplayDefaultSettings.FUEL:
                    serializable.FuelUnit = keyvalues.Value.GetSelectedIndexAsEnum<Display.Profile.DisplaySettingFuelUnits>();
                    break;
                case DisplayDefaultSettings.PRESSURE:
                    serializable.PressureUnit = keyvalues.Value.GetSelectedIndexAsEnum<Display.Profile.DisplaySettingPressureUnits>();
                    break;
                case DisplayDefaultSettings.TEMPERATURE:
                    serializable.TemperatureUnit = keyvalues.Value.GetSelectedIndexAsEnum<Display.Profile.DisplaySettingTemperatureUnits>();
                    break;
                case DisplayDefaultSettings.TIME:
                    serializable.TimeUnit = keyvalues.Value.GetSelectedIndexAsEnum<Display.Profile.DisplaySettingTimeUnits>();
                    break;
            }
        }
        manager.ReplaceSerializablesSingle(serializable);
        ProfileManagerHandler.Display.UpdateOrAddProfile(manager);
    }
    
    /// <summary>
    /// These lookups return the localized label for a given unit value and do not consult the
    /// current profile.
    /// </summary>
    public string GetCurrentDistanceUnitString(DisplaySettingDistanceUnits identifier)
    {
        return distanceUnitsLocalizer.GetLocalizedStringToString(identifier);
    }
    
    public string GetCurrentFuelUnitString(DisplaySettingFuelUnits identifier)
    {
        return fuelUnitsLocalizer.GetLocalizedStringToString(identifier);
    }
    
    public string GetCurrentPressureUnitString(DisplaySettingPressureUnits identifier)
    {
        return pressureUnitsLocalizer.GetLocalizedStringToString(identifier);
    }
    
    public string GetCurrentTemperatureUnitString(DisplaySettingTemperatureUnits identifier)
    {
        return temperatureUnitsLocalizer.GetLocalizedStringToString(identifier);
    }
    
    public string GetCurrentTimeUnitString(DisplaySettingTimeUnits identifier)
    {
        return timeUnitsLocalizer.GetLocalizedStringToString(identifier);
    }
    
    private DefaultDisplaySerializables GetSerializables()
    {
        var manager = ProfileManagerHandler.Display.GetCurrentProfile();
        return manager.GetSerializablesSingle();
    }
    /// <summary>
    /// Returns the value of the first pair whose key equals mapValue, so later duplicates are
    /// ignored. If nothing matches, including an empty list, it returns element 0 of
    /// Enum.GetValues, which orders values by unsigned magnitude.
    /// </summary>
    public static T GetBackEndEnumFromMap<K,T>(List<SerializableKeyValuePair<K, T>> pairs, K mapValue) where K : Enum where T : Enum
    {
        foreach (var pair in pairs)
        {
            if (pair.Key.Equals(mapValue))
            {
                return pair.Value;
            }
        }
        return (T)Enum.GetValues(typeof(T)).GetValue(0);
    }
}
