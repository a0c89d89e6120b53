/*
 * Builds a debug page that lists the game data values exposed by the mediator, grouped by type,
 * and refreshes them every frame. GeneratePage runs from OnEnable and first destroys the old rows.
 * For each of the string, float, bool and time handler dictionaries it then instantiates a header,
 * one row per identifier and a blank spacer, adds an event section and subscribes to
 * GameDataEvent. Update rewrites the value text of typed rows and recolors event rows.
 * OnGameDataEvent only flags an event row, and the toggle writes GlobalData.GenerateData.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Display;
using Humanizer;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameDataWrapperTest : MonoBehaviour
{
    public GameObject GridLayout;
    public GameObject textTemplate;
    public ToggleButtonHandler toggle;

    private List<TextAndGameIdentifier> TextAndGameIdentifiers = new List<TextAndGameIdentifier>();
    private List<GameObject> textAndGameIdentifierObjects = new List<GameObject>();
    private Dictionary<GameDataIdentifier, TextAndGameIdentifier> EventTextAndGameIdentifiers = new Dictionary<GameDataIdentifier, TextAndGameIdentifier>();

    /// <summary>
    /// One page row: the two text components of an instantiated template, plus the identifier and
    /// type used to read its value. The event fields only matter for rows in the event section.
    /// </summary>
    private class TextAndGameIdentifier
    {
        public TMP_Text? TextId;
        public TMP_Text? TextData;
        public GameDataIdentifier ID;
        public GameDataType DataType;

        // For events
        public int driverId = -1;
        public Color eventColor = Color.red;
        public float timeShowColor = 3f;
        /// <summary>
        /// Starting at -5 with a 3 second window keeps rows white from the start: at Time.time 0, 0
        /// - (-5) = 5, which is greater than 3.
        /// </summary>
        public float timeEventTriggeredLast = -5f;
        private bool setTimeNextFrame = false;

        /// <summary>
        /// Only sets a flag; the trigger time is read on the next UpdateColor call, which Update
        /// makes every frame.
        /// </summary>
        public void SetTriggerTime()
        {
            setTimeNextFrame = true;
        }

        public void UpdateColor()
        {
            if (setTimeNextFrame)
            {
                timeEventTriggeredLast = Time.time;
                setTimeNextFrame = false;
            }

            // Example: triggered at Time.time 10, the text stays eventColor until Time.time passes
            // 13, then reverts to white.
            if (Time.time - timeEventTriggeredLast > timeShowColor)
            {
                TextData!.color = Color.white;
                return;
            }

            TextData!.color = eventColor;
        }
    }

    private void Start()
    {
        toggle.AddToToggleButtonDelegate(OnToggleClick);

        if (!GlobalData.IsASimRunning)
        {
            // With no sim running the button is forced on without notifying, so
            // GlobalData.GenerateData is not written here.
            toggle.SetButtonState(true, withoutNotify: true);
        }
    }

    private void GeneratePage()
    {
        // Rows from the previous generation are destroyed before new ones are built, so each
        // enable rebuilds the page from the mediator's current dictionaries.
        foreach (GameObject go in textAndGameIdentifierObjects)
        {
            Destroy(go);
        }

        EventTextAndGameIdentifiers.Clear();
        TextAndGameIdentifiers.Clear();

        CreateTextAndGameIdentifiers(GameDataType.String, GameDataMediator.DictStringHandlers);
        CreateTextAndGameIdentifiers(GameDataType.Float, GameDataMediator.DictFloatHandlers);
        // Only bool rows get a button, and it flips that identifier's value through the mediator.
        CreateTextAndGameIdentifiers(GameDataType.Bool, GameDataMediator.DictBoolHandlers, true, FlipBoolGameData);
        CreateTextAndGameIdentifiers(GameDataType.Time, GameDataMediator.DictTimeHandlers);

        CreateEventTextAndGameIdentifiers();

        // Subscribed on every generation and removed in OnDisable, so each enable/disable pair
        // adds and removes one handler.
        GameDataMediator.GameDataEvent += OnGameDataEvent;
    }

    private void Update()
    {
        foreach (TextAndGameIdentifier textAndGameIdentifier in TextAndGameIdentifiers)
        {
            // Header, spacer and event rows are typed Unknown, so they keep the text set at
            // creation.
            if (textAndGameIdentifier.DataType == GameDataType.Unknown) continue;

            textAndGameIdentifier.TextData!.text = GetStringFromGameData(textAndGameIdentifier) ?? "";
        }

        foreach (var textAndGameIdentifier in EventTextAndGameIdentifiers.Values)
        {
            textAndGameIdentifier.UpdateColor();
        }
    }

    private void OnEnable()
    {
        GeneratePage();

        if (!GlobalData.IsASimRunning)
        {
            // On the first enable Unity runs OnEnable before Start, so OnToggleClick is not yet
            // registered when this sets the toggle state.
            toggle.SetButtonState(GlobalData.GenerateData, withoutNotify: false);
        }
    }

    private void OnDisable()
    {
        GameDataMediator.GameDataEvent -= OnGameDataEvent;
    }

    private void OnGameDataEvent(object sender, GameDataEventArgs e)
    {
        // Events for identifiers without an event row are ignored. So are events whose DriverId
        // differs from the row's driverId, which stays -1 as built here.
        if (!EventTextAndGameIdentifiers.TryGetValue(e.Id, out TextAndGameIdentifier textAndGameIdentifier)) return;
        if (textAndGameIdentifier.driverId != e.DriverId) return;

        textAndGameIdentifier.SetTriggerTime();
    }

    private TextAndGameIdentifier CreateTextAndGameIdentifierGameObject(
        GameDataType type,
        GameDataIdentifier id,
        string idText,
        string dataText,
        bool boldAndUnderlineText = false,
        bool useButton = false,
        Action<GameDataIdentifier>? buttonAction = null)
    {
        GameObject textAndGameIdentifierObject = Instantiate(textTemplate, GridLayout.transform);
        // The template needs at least two TMP_Text components in its hierarchy: the first found
        // becomes the identifier label and the second the value label.
        TMP_Text id_text = textAndGameIdentifierObject.GetComponentsInChildren<TMP_Text>()[0];
        TMP_Text data_text = textAndGameIdentifierObject.GetComponentsInChildren<TMP_Text>()[1];
        Button button = textAndGameIdentifierObject.GetComponent<Button>();

        TextAndGameIdentifier textAndGameIdentifier = new TextAndGameIdentifier
        {
            ID = id,
            TextId = id_text,
            TextData = data_text,
            DataType = type
        };

        if (boldAndUnderlineText)
        {
            id_text.fontStyle = FontStyles.Bold | FontStyles.Underline;
            data_text.fontStyle = FontStyles.Bold | FontStyles.Underline;
        }

        id_text.text = idText;
        data_text.text = dataText;

        textAndGameIdentifierObject.gameObject.SetActive(true);

        if (useButton)
        {
            button.enabled = true;
            // The lambda captures id, so each row's button passes its own identifier. buttonAction
            // must be non-null whenever useButton is true.
            button.onClick.AddListener(() =>
            {
                buttonAction!(id);
            });
        }

        textAndGameIdentifierObjects.Add(textAndGameIdentifierObject);

        return textAndGameIdentifier;
    }

    private void CreateTextAndGameIdentifiers<T>(
        GameDataType type,
        Dictionary<GameDataIdentifier, T> dictionary,
        bool useButton = false,
        Action<GameDataIdentifier>? buttonAction = null) where T : GameDataHandler
    {
        // Header row: the Unknown type keeps Update from overwriting it, and Gear is only a
        // placeholder identifier.
        TextAndGameIdentifier textAndGameIdentifier = CreateTextAndGameIdentifierGameObject(GameDataType.Unknown, GameDataIdentifier.Gear, "Game Data Type:               .", $"{type.ToString().Humanize()}", true);
        TextAndGameIdentifiers.Add(textAndGameIdentifier);

        List<TextAndGameIdentifier> textAndGameIdentifiersTemp = new();
        List<KeyValuePair<GameDataIdentifier, T>> sortedList = dictionary.ToList();
        // Rows are ordered by ordinal comparison of the enum names, so they appear alphabetically,
        // with uppercase before lowercase, rather than by enum value.
        sortedList.Sort((x, y) => string.Compare(x.Key.ToString(), y.Key.ToString(), StringComparison.Ordinal));

        foreach (var item in sortedList)
        {
            textAndGameIdentifier = CreateTextAndGameIdentifierGameObject(type, item.Key, $"{item.Key.Humanize()}:", string.Empty, useButton: useButton, buttonAction: buttonAction);
            textAndGameIdentifiersTemp.Add(textAndGameIdentifier);
        }

        TextAndGameIdentifiers.AddRange(textAndGameIdentifiersTemp);

        // Blank row that separates this section from the next.
        textAndGameIdentifier = CreateTextAndGameIdentifierGameObject(GameDataType.Unknown, GameDataIdentifier.Gear, string.Empty, string.Empty);
        TextAndGameIdentifiers.Add(textAndGameIdentifier);
    }

    private void CreateEventTextAndGameIdentifiers()
    {
        TextAndGameIdentifier textAndGameIdentifier = CreateTextAndGameIdentifierGameObject(GameDataType.Unknown, GameDataIdentifier.Gear, "Game Data Type:               .", $"Event", true);
        TextAndGameIdentifiers.Add(textAndGameIdentifier);

        List<GameDataIdentifier> gameDataIdentifiersAvailableForEvents = GameDataMediator.EventCompatibleIdentifiers;
        // Sorting a list of enums orders it by underlying numeric value, unlike the name-based
        // order of the typed sections.
        gameDataIdentifiersAvailableForEvents.Sort();
        foreach (var item in gameDataIdentifiersAvailableForEvents)
        {
            textAndGameIdentifier = CreateTextAndGameIdentifierGameObject(GameDataType.Unknown, item, $"{item.Humanize()}:", $"TEST", false);
            TextAndGameIdentifiers.Add(textAndGameIdentifier);
            // Each identifier gets one row and one dictionary entry; a duplicate identifier in the
            // list would make Dictionary.Add throw.
            EventTextAndGameIdentifiers.Add(item, textAndGameIdentifier);
        }
    }

    /// <summary>
    /// Float values use the invariant culture, so the decimal separator is always a dot. Double and
    /// Int rows are read through the string getter, and every read passes DictEnums.DEFAULT and -1.
    /// </summary>
    private string? GetStringFromGameData(TextAndGameIdentifier textAndGameIdentifier) =>
        textAndGameIdentifier.DataType switch
        {
            GameDataType.Float   => GameDataMediator.GetGameDataFloat   (textAndGameIdentifier.ID, DictEnums.DEFAULT, -1).ToString(CultureInfo.InvariantCulture),
            GameDataType.String  => GameDataMediator.GetGameDataString  (textAndGameIdentifier.ID, DictEnums.DEFAULT, -1),
            GameDataType.Bool    => GameDataMediator.GetGameDataBool    (textAndGameIdentifier.ID, DictEnums.DEFAULT, -1).ToString(),
            GameDataType.Time    => GameDataMediator.GetGameDataTime    (textAndGameIdentifier.ID, DictEnums.DEFAULT, -1).ToString(),
            GameDataType.Double  => GameDataMediator.GetGameDataString  (textAndGameIdentifier.ID, DictEnums.DEFAULT, -1),
            GameDataType.Int     => GameDataMediator.GetGameDataString  (textAndGameIdentifier.ID, DictEnums.DEFAULT, -1),
            GameDataType.Unknown => "",
            _                    => String.Empty
        };

    private void OnToggleClick(bool state)
    {
        GlobalData.GenerateData = state;
    }

    private void FlipBoolGameData(GameDataIdentifier id)
    {
        GameDataMediator.FlipGameDataBool(id);
    }
}
