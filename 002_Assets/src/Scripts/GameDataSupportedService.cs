/*
 * Builds and shows a dialog listing the game-data values a given sim supports, narrowed to those
 * referenced by LED effects or display layouts. GatherSupportedGameDataIdentifiers reads the sim's
 * three availability tables, converts each enum key to a GameDataIdentifier, merges them and
 * filters by use. SpawnGameEffectDialog then turns the result into display names with availability
 * suffixes, puts flag entries ahead of the rest, and hands the list to the dialog handler. The
 * static entry point reads the serialized localized strings, colour style and always-show list
 * through the singleton Instance.
 */
using System.Collections.Generic;
using System.Linq;
using MyBox;
using MenuHandling.DialogBoxes;
using Mediators;
using ServicesAndManagers;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using UnityEngine;
using UnityEngine.Localization;

public class GameDataSupportedService : SingletonMonoBehaviour<GameDataSupportedService>
{
    [SerializeField] private LocalizedString dialogTitle, dialogText, availableTypeCarDependent, availableTypeTrackDependent, availableTypeSessionDependent;
    [SerializeField] private ColorStyleNames availableTypeColor;
    [SerializeField] private List<GameDataIdentifier> alwaysShowIdentifiers;
    
    public static void SpawnGameEffectDialog(Sim_ID id)
    {
        var dict = new Dictionary<GameDataIdentifier, availableNew>();
        dict = Instance.GatherSupportedGameDataIdentifiers(id);
        List<string> shortList = new List<string>();
        List<string> flagList = new List<string>();
        List<GameDataIdentifier> ledList = new List<GameDataIdentifier>();
        
        foreach (var entry in dict)
        {
            // Unavailable entries are dropped; every other status is listed, including ones that
            // get no suffix text.
            if (entry.Value == availableNew.Unavailable) continue;
            var ses = GetAvailableTypeLocalizedString(entry.Value);

            var name = GameDataMediator.GetGameDataIdentifierHumanFriendlyNameAsString(entry.Key);
            // The suffix is added only to a non-empty name, so identifiers without a friendly name
            // are still skipped below.
            if (!name.IsNullOrEmpty()) name += ses;
            
            if (!string.IsNullOrEmpty(name))
            {
                ledList.Add(entry.Key);
                // Entries whose text contains Flag form a separate group that is sorted on its own
                // and placed before all others.
                if (name.Contains("Flag"))
                {
                    flagList.Add(name);
                    continue;
                }

                if (entry.Key == GameDataIdentifier.TractionControlActive)
                {
                    // This identifier is listed under a fixed label without the availability
                    // suffix.
                    shortList.Add("TC Active");
                    continue;
                }
                shortList.Add(name);
            }
        }
        // Distinct removes identical strings produced by different identifiers before the
        // alphabetical sort.
        shortList = shortList.Distinct().ToList();
        shortList.Sort();
        flagList = flagList.Distinct().ToList();
        flagList.Sort();
        List<string> fullList = new List<string>();
        fullList.AddRange(flagList);
        fullList.AddRange(shortList);
        
        // The title is the localized title text with the game's name appended.
        DialogBoxHandler.SpawnNumberedListConfirmationDialog(Instance.dialogTitle.GetLocalizedString() + GameSettingMediator.GetGameNameFromID(id), fullList,Instance.dialogText.GetLocalizedString(),"", false, "Ok", null);
    }
    
    private Dictionary<GameDataIdentifier, availableNew> GatherSupportedGameDataIdentifiers(Sim_ID id)
    {
        // TryGetValue leaves the table null when the sim has no entry, and
        // GatherSupportedIdentifierOfT turns null into an empty dictionary.
        AvailableData.GetDictionary().TryGetValue(id, out var shortDict);
        AvailableData.GetFlagDictionary().TryGetValue(id, out var flagDict);
        AvailableData.GetLEDDictionary().TryGetValue(id, out var ledDict);
        
        var dictShorts = GatherSupportedIdentifierOfT(shortDict);
        var dictFlags = GatherSupportedIdentifierOfT(flagDict);
        var dictLeds = GatherSupportedIdentifierOfT(ledDict);

        var combinedIdList = new List<Dictionary<GameDataIdentifier, availableNew>>
            { dictShorts, dictFlags, dictLeds };
        var combinedDict = CombineSupportedIdentifierList(combinedIdList);
        return GetUsedIdentifiers(combinedDict);
    }

    private Dictionary<GameDataIdentifier, availableNew> GatherSupportedIdentifierOfT<T>(
        Dictionary<T, availableNew> originalDict) where T : System.Enum
    {
        Dictionary<GameDataIdentifier, availableNew> returnDict = new Dictionary<GameDataIdentifier, availableNew>();
        if (originalDict == null) return returnDict;

        foreach (var keyValuePair in originalDict)
        {
            var identifier = GameDataMediator.GetGameDataIdentifier(keyValuePair.Key);
            // Keys that map to None have no identifier and are left out.
            if (identifier != GameDataIdentifier.None) returnDict.Add(identifier, keyValuePair.Value);
        }

        return returnDict;
    }

    private Dictionary<GameDataIdentifier, availableNew> CombineSupportedIdentifierList(
        List<Dictionary<GameDataIdentifier, availableNew>> identifierLists)
    {
        var returnDict = new Dictionary<GameDataIdentifier, availableNew>();

        foreach (var dict in identifierLists)
        {
            foreach (var pair in dict)
            {
                // Add throws on a repeated key, so the three source tables must not yield the same
                // identifier.
                returnDict.Add(pair.Key, pair.Value);
            }
        }

        return returnDict;
    }

    
    private Dictionary<GameDataIdentifier, availableNew> GetUsedIdentifiers(
        Dictionary<GameDataIdentifier, availableNew> identifiers)
    {
        Dictionary<GameDataIdentifier, availableNew> usedDict = new Dictionary<GameDataIdentifier, availableNew>();
        var usedInLEDS = LEDHandling.LEDEffectService.GetAllUsedIdentifiers();
        var usedInLayouts = MediatorDisplayLayout.GetAllUsedGameDataIdentifiersInLayouts();

        // Always-show identifiers are merged into the LED set so they pass the filter even when
        // nothing references them.
        foreach (var identifier in alwaysShowIdentifiers)
        {
            if(!usedInLEDS.Contains(identifier)) usedInLEDS.Add(identifier);
        }
        
        foreach (var pair in identifiers)
        {
            // An identifier is kept when either the LED effects or the layouts use it.
            if (usedInLEDS.Contains(pair.Key))
            {
                usedDict.TryAdd(pair.Key, pair.Value);
            }
            else if(usedInLayouts.Contains(pair.Key))
            {
                usedDict.TryAdd(pair.Key, pair.Value);
            }
        }
        return usedDict;
    }
    
    private static string GetAvailableTypeLocalizedString(availableNew type)
    {
        var text = string.Empty;
        switch (type)
        {
            case availableNew.CarDepending:
                text = Instance.availableTypeCarDependent.GetLocalizedString();
                break;
            case availableNew.TrackDepending:
                text = Instance.availableTypeTrackDependent.GetLocalizedString();
                break;
            case availableNew.SessionDepending:
                text = Instance.availableTypeSessionDependent.GetLocalizedString();
                break;
        }

        
        var color = ColorStyleUtil.GetColorFromStyle(Instance.availableTypeColor).ToHex();

        // Example: CarDepending with label L gives right-aligned rich text " (L)" in the style
        // colour. Any other status returns an empty string and adds no suffix.
        if (text != string.Empty)
        {
            text = "<align=\"right\"><color=" + color + "> (" + text + ")</color></align>";
        }

        return text;
    }
}
