/*
 * Decides which LED colour applies and how strongly. Each priority reads either game data or
 * device input, stores whether it is active, and keeps the last reading. LedColorPriorityHandler
 * takes a colour from its style, unless overrideColorStyle is set, and scales it by its
 * PrioritizedTweenDataHandler's tween value. That tween runs off the last device reading for
 * device inputs and off the supplied time otherwise. Callers must run GetDataAndCheckIfActive
 * before reading IsActive or a tweened colour, since both use the stored readings. Serialization
 * callbacks keep the tween instance matched to tweenType and limit dataType to Bool or Float.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Display;
using Mediators.Handlers;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using UI.WheelButtonSelector;
using UnityEngine;
using MyBox;
using ServicesAndManagers;

namespace Mediators.LedRendering
{
    [Serializable]
    public class LedColorPriorityHandler
    {
        [SerializeField] public PrioritizedTweenDataHandler _tweenDataHandler = new PrioritizedTweenDataHandler();
        [SerializeField] private ColorStyleNamesDisplay colorStyle;
        public bool overrideColorStyle;
        /// <summary>
        /// Used as-is only when overrideColorStyle is true. Otherwise GetColor overwrites it from
        /// the style on every call.
        /// </summary>
        public Color color = Color.black; //Default color value

        public bool IsActive => _tweenDataHandler.IsActive;
        public int PriorityLevel => _tweenDataHandler.priorityLevel;

        /// <summary>
        /// Gets the color, scaled by the tween value when a tween is set
        /// </summary>
        /// <param name="tweenTime"></param>
        /// <returns></returns>
        public Color GetColor(float tweenTime)
        {
            if (!overrideColorStyle) color = ColorStyleUtil.GetDisplayColorFromStyle(colorStyle); //hardlink the color to the color priority color style
            // Unity's Color-by-float multiplication scales alpha along with RGB. A tween value of
            // 0.5 therefore halves all four channels.
            return _tweenDataHandler.tweenType == TweenType.NONE ? color : color * _tweenDataHandler.GetTweenValue(tweenTime);
        }

        /// <summary>
        ///     Gets the data and checks if the priority is active
        /// </summary>
        public void GetDataAndCheckIfActive()
        {
            _tweenDataHandler.GetDataAndCheckIfActive();
        }

        public void SetTweenDataHandler(PrioritizedTweenDataHandler tweenDataHandler)
        {
            // A null argument is ignored and the current handler is kept. Otherwise the given
            // object is stored as-is, so outside changes to it affect this priority.
            if(tweenDataHandler == null)
                return;

            _tweenDataHandler = tweenDataHandler;
        }
    }

    [Serializable]
    public class PrioritizedTweenDataHandler : ISerializationCallbackReceiver
    {
        /// <summary>
        /// The only data types the priority logic handles; ValidateDataType resets anything else to
        /// Bool.
        /// </summary>
        private static readonly GameDataType[] AllowedDataTypes =
        {
            GameDataType.Bool,
            GameDataType.Float
        };

        [ConditionalField(true, nameof(IdentifierDeviceInputIsWheelSpecific)), SerializeField]
        private SelectorIndicatorIdentifierInput wheelButtonIdentifier = SelectorIndicatorIdentifierInput.BUTTON;

        [Space] [SerializeField] private GameDataType dataType = GameDataType.Bool;

        [SearchableEnum]
        public DataPriorityType dataPriorityType;

        [Space] [ConditionalField(nameof(dataPriorityType), false, DataPriorityType.GameData), SearchableEnum]
        public GameDataIdentifier identifierGameData;

        [ConditionalField(nameof(dataPriorityType), false, DataPriorityType.DeviceInput), SearchableEnum]
        public DeviceInputType identifierDeviceInput;

        [ConditionalField(true, nameof(IdentifierDeviceInputIsWheelSpecific))]
        public int buttonIndex;

        public int priorityLevel;

        [ConditionalField(nameof(dataType), false, GameDataType.Bool)]
        public bool invertBoolValue;

        [ConditionalField(nameof(dataType), false, GameDataType.Float)]
        public float activeValue;

        public TweenType tweenType = TweenType.LINEAR;

        [SerializeReference] public TweenBase tween;

        /// <summary>
        /// Last reading, fed to the tween for device inputs. For a Bool device input it holds 1 or
        /// 0 after inversion.
        /// </summary>
        private float lastFloatVal;
        private bool lastBoolVal;

        public GameDataType DataType
        {
            get => dataType;
            set
            {
                // Validation runs after the assignment, so an unsupported type is reported and
                // replaced by Bool rather than kept.
                dataType = value;
                ValidateDataType();
            }
        }

        public bool IsActive { get; private set; }

        public float GetTweenValue(float tweenTime)
        {
            // Without a tween object, the raw last float reading is returned as the scale.
            if (tween == null) return lastFloatVal;

            return dataPriorityType is DataPriorityType.DeviceInput ? tween.TweenValue(lastFloatVal) : tween.TweenValue(tweenTime);
        }

        public void GetDataAndCheckIfActive()
        {
            switch (dataPriorityType)
            {
                case DataPriorityType.GameData:
                    GetGameDataAndCheckIfActive();
                    break;
                case DataPriorityType.DeviceInput:
                    GetDeviceDataAndCheckIfActive();
                    break;
                default:
                    // Any other priority type throws, so every DataPriorityType value needs its
                    // own case here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void GetGameDataAndCheckIfActive()
        {
            // There is no default case: for any other type, IsActive keeps its previous value.
            switch (dataType)
            {
                case GameDataType.Float:
                    GetFloatGameDataAndCheckIfActive();
                    break;
                case GameDataType.Bool:
                    GetBoolGameDataAndCheckIfActive();
                    break;
            }
        }

        private void GetBoolGameDataAndCheckIfActive()
        {
            lastBoolVal = GameDataMediator.GetGameDataBool(identifierGameData);
            IsActive = invertBoolValue ? !lastBoolVal : lastBoolVal;
        }

        private void GetFloatGameDataAndCheckIfActive()
        {
            lastFloatVal = GameDataMediator.GetGameDataFloat(identifierGameData);
            // The game data threshold is inclusive: activeValue 0.5 with a reading of 0.5 is
            // active.
            IsActive = lastFloatVal >= activeValue;
        }

        private void GetDeviceDataAndCheckIfActive()
        {
            lastFloatVal = DeviceInputService.GetDeviceInput(identifierDeviceInput, buttonIndex, wheelButtonIdentifier);
            switch (dataType)
            {
                case GameDataType.Float:
                    // Unlike the game data path this comparison is strict, so a reading equal to
                    // activeValue counts as inactive.
                    IsActive = lastFloatVal > activeValue;
                    break;
                case GameDataType.Bool:
                    // Example: a reading of 0.7 becomes true and, without inversion, makes the
                    // priority active and stores 1. With invertBoolValue set, the priority is
                    // inactive and stores 0.
                    lastBoolVal = lastFloatVal >= 0.5f;
                    IsActive = invertBoolValue ? !lastBoolVal : lastBoolVal;
                    lastFloatVal = IsActive ? 1 : 0;
                    break;
                default:
                    IsActive = false;
                    break;
            }
        }

        public void OnBeforeSerialize()
        {
            // Runs on save as well, so changing tweenType in the Inspector swaps the tween
            // instance the next time the object serializes.
            SetTweenBasedOnTweenType();
        }

        public void OnAfterDeserialize()
        {
            // Validates first so a stored unsupported type is corrected before the tween is set
            // up.
            ValidateDataType();
            SetTweenBasedOnTweenType();
        }

        private void SetTweenBasedOnTweenType()
        {
            var type = TweenBase.GetTweenObjectType(tweenType);

            // Keeps an existing tween of the right type so its serialized settings survive. Only a
            // type change creates a new instance.
            if (tween != null && tween.GetType() == type)
                return;

            if (type == null)
            {
                tween = null;
                return;
            }

            // Activator.CreateInstance needs a public parameterless constructor on every tween
            // type that GetTweenObjectType returns.
            tween = (TweenBase)Activator.CreateInstance(type);
        }

        private void ValidateDataType()
        {
            if (AllowedDataTypes.Contains(dataType)) return;

            ErrorInformer.AddMessage($"Game Data Type {dataType} is not supported by Led Game Data Priorities - setting value to bool");
            dataType = GameDataType.Bool;
        }

        /// <summary>
        /// Condition for MyBox's ConditionalField: the button index and identifier fields show only
        /// for device inputs whose enum name contains "SteeringWheel".
        /// </summary>
        private bool IdentifierDeviceInputIsWheelSpecific() => dataPriorityType is DataPriorityType.DeviceInput &&
                                                               identifierDeviceInput.ToString().Contains("SteeringWheel");
    }

    public class RpmLedColorPriorityHandler
    {
        public HIO_RPMLED rpmLed;
        /// <summary>
        /// One priority handler per RpmLedDataPriorityIndex key for this RPM LED. Adding an
        /// existing key with Dictionary.Add throws.
        /// </summary>
        public Dictionary<RpmLedDataPriorityIndex, LedColorPriorityHandler> ledPriorities = new Dictionary<RpmLedDataPriorityIndex, LedColorPriorityHandler>();
    }
}
