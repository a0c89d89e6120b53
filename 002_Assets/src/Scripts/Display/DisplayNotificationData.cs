/*
 * Serializable configuration for one kind of notification: the game-data identifier it watches,
 * its type and data kind, its colors and sprites, and its text options. At runtime, GetDataName
 * and GetColor resolve the text and color shown from these flags.
 */
using System;
using Display;
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

[Serializable]
public class DisplayNotificationData
{
    [SearchableEnum] public GameDataWrapper.GameDataIdentifier identifier;
    [SearchableEnum] public DisplayNotificationType type;
    [SearchableEnum] public DisplayNotificationDataType dataType;

    /// <summary>
    /// The second argument inverts the condition, so the fixed color appears in the inspector only
    /// while useDisplayColor is off.
    /// </summary>
    [ConditionalField(nameof(useDisplayColor), true)] [SerializeField]
    public Color color;

    [ConditionalField(nameof(useDisplayColor))] [SerializeField]
    public ColorStyleNamesDisplay colorDisplay;

    public Sprite sprite;
    public Sprite spriteNonTint;
    public bool onlyHoldState;
    public bool useGameData;
    public bool useDisplayColor;
    public bool overrideNotificationDataTextString;
    /// <summary>
    /// Keeps values saved under the earlier field name skipIntro.
    /// </summary>
    [FormerlySerializedAs("skipIntro")] public bool skipOverlay;

    [ConditionalField(nameof(overrideNotificationDataTextString))]
    public LocalizedString overrideDataTextString;

    public int priority = 100;

    public string GetDataName()
    {
        // The text is chosen in this order: the override string, then the name plus the value when
        // useGameData is set, then the name alone. For example, a name "Fuel" with value "12"
        // becomes "Fuel: 12".
        if (overrideNotificationDataTextString)
        {
            return overrideDataTextString.GetLocalizedString();
        }

        if (useGameData)
        {
            return GameDataMediator.GetGameDataIdentifierHumanFriendlyName(identifier).GetLocalizedString() + ": " +
                   GameDataMediator.GetGameDataString(identifier, DictEnums.DEFAULT);
        }

        return GameDataMediator.GetGameDataIdentifierHumanFriendlyName(identifier).GetLocalizedString();
    }

    public Color GetColor()
    {
        // A fixed color is used unless useDisplayColor is set; in that case the color comes from
        // the selected display style.
        if (!useDisplayColor)
        {
            return color;
        }

        return ColorStyleUtil.GetDisplayColorFromStyle(colorDisplay);
    }
}
