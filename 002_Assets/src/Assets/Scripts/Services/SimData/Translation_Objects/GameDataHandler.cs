/*
 * Holds the latest value for one game data identifier and hands it to subscribers, converted to
 * the type they asked for. A feed calls one of the HandleNew methods, which stores the raw value
 * in the backing field for its kind and marks the handler changed. When the value differs from the
 * stored one, RunActionList converts it through GetUIFriendlyGameData and calls each subscribed
 * action. DataType chooses which backing field the conversion reads, so it must match the
 * HandleNew method the feed uses. A static event lets one call reset all constructed handlers at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MyBox;
using UnityEngine;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    public class GameDataEventArgs
    {
        public GameDataIdentifier Id;
        public int DriverId;
    }

    /// <summary>
    /// Each incoming kind has its own protected field, and only the field selected by DataType is
    /// read when converting, so values left in the other fields are ignored.
    /// </summary>
    [System.Serializable]
    public abstract class GameDataHandler
    {
        [SerializeField, SearchableEnum] protected GameDataIdentifier dataId;
        public GameDataIdentifier DataIdentifier => dataId;

        /// <summary>
        /// Set by every HandleNew call even when the value is unchanged, and cleared only by
        /// ResetDataStates, so it means a value arrived since the last reset.
        /// </summary>
        public bool DataChangedThisFrame { get; set; }

        /// <summary>
        /// Selects the backing field the subclasses convert from; Unknown makes each conversion
        /// return its empty fallback: false, 0, string.Empty or default.
        /// </summary>
        public virtual GameDataType DataType { get; set; } = GameDataType.Unknown;

        /// <summary>
        /// When set, the stored float goes through NormalizationUtil with normalizeMin and
        /// normalizeMax before conversion; the subclasses normalize no other kind.
        /// </summary>
        [SerializeField] protected bool normalizeFloat;
        [SerializeField, ConditionalField("normalizeFloat")] protected float normalizeMin;
        [SerializeField, ConditionalField("normalizeFloat")] protected float normalizeMax;
        /// <summary>
        /// When off, GetMaxDecimals ignores decimalsMax and uses DefaultDecimalCount.
        /// </summary>
        [SerializeField] protected bool maxDecimals;
        [SerializeField, ConditionalField("maxDecimals")] protected int decimalsMax = DefaultDecimalCount;
        protected const int DefaultDecimalCount = 3;
        /// <summary>
        /// One backing field per incoming kind; ResetGameData returns each of them to these
        /// starting values.
        /// </summary>
        protected int GameDataInt = 0;
        protected float GameDataFloat = 0;
        protected string GameDataString = null;
        protected bool GameDataBool = false;
        protected CustomTimes GameDataTime = default;
        protected double GameDataDoubleNormal = 0;
        protected CustomDouble GameDataDouble = default;
        protected CustomInt GameDataCustomInt = default;

        public Enum BackendEnum { get; set; } = null;

        /// <summary>
        /// Each instance subscribes to the static reset event and never unsubscribes, so
        /// OnResetGamedataEvent reaches all of them until OnApplicationQuit drops the handlers.
        /// </summary>
        public GameDataHandler()
        {
            ResetGameDataEvent += OnResetGameData;
        }
        
        void OnResetGameData(object o, EventArgs args)
        {
            ResetGameData();
        }

        /// <summary>
        /// Clears the per-frame flags, sets DataType back to Unknown and zeroes every backing
        /// field. Until DataType is set again, GetUIFriendlyGameData gives its Unknown fallback.
        /// Subscriptions are left in place.
        /// </summary>
        public void ResetGameData()
        {
            ResetDataStates();
            DataType = GameDataType.Unknown;
            GameDataInt = 0;
            GameDataFloat = 0;
            GameDataString = null;
            GameDataBool = false;
            GameDataTime = default;
            GameDataDoubleNormal = 0;
            GameDataDouble = default;
            GameDataCustomInt = default;
        }

        /// <summary>
        /// Per-frame reset hook; overrides add their own flags and must call the base to clear
        /// DataChangedThisFrame.
        /// </summary>
        public virtual void ResetDataStates()
        {
            DataChangedThisFrame = false;
        }

        public void SetDataIdentifier(GameDataIdentifier dataIdentifier)
        {
            dataId = dataIdentifier;
        }

        public abstract void RunActionList();
        public abstract Action<TVal> AddActionToSubscriptionList<TVal>(Action<TVal> action);
        public abstract bool RemoveActionFromSubscriptionList<TVal>(Action<TVal> action, out int subscriptionCount);
        public abstract bool HasSubscriptions();
        public abstract bool SubscriptionActionsRunThisFrame();

        public abstract void HandleNewFloat(float newFloat);
        public abstract void HandleNewBool(bool newBool);
        public abstract void HandleNewString(string newString);
        public abstract void HandleNewTime(CustomTimes newTime);
        public abstract void HandleNewDouble(double newDouble);
        public abstract void HandleNewDouble(CustomDouble newDouble);
        public abstract void HandleNewCustomInt(CustomInt newCustomInt);
        public abstract void HandleNewInt(int newInt);

        /// <summary>
        /// Returns decimalsMax only when maxDecimals is enabled, otherwise 3; e.g. maxDecimals off
        /// with decimalsMax 5 still gives 3.
        /// </summary>
        protected int GetMaxDecimals()
        {
            if (!maxDecimals)
            {
                return DefaultDecimalCount;
            }
            else
            {
                return decimalsMax;
            }
        }
        /// <summary>
        /// Static, so it is shared by handlers of every T, and it is invoked with a null sender.
        /// </summary>
        private static event EventHandler<EventArgs> ResetGameDataEvent;

        public static void OnResetGamedataEvent()
        {
            ResetGameDataEvent?.Invoke(null, EventArgs.Empty);
        }
        
        /// <summary>
        /// Setting the event to null drops all instance subscriptions at once, so a later
        /// OnResetGamedataEvent resets none of the handlers built before this call.
        /// </summary>
        public static void OnApplicationQuit()
        {
            ResetGameDataEvent = null;
        }

    }

    /// <summary>
    /// Adds typed subscriptions: Action&lt;T&gt; delegates are kept in a list inside delegateMap
    /// under typeof(T), the only key AddActionToSubscriptionList accepts.
    /// </summary>
    public abstract class GameDataHandlerGeneric<T> : GameDataHandler
    {
        /// <summary>
        /// Keyed by type, but since any TVal other than T is rejected on add, it holds at most one
        /// entry: a List&lt;Action&lt;T&gt;&gt; created on the first subscription.
        /// </summary>
        readonly Dictionary<Type, object> delegateMap = new Dictionary<Type, object>();
        List<Action<T>> subscriptionList = new List<Action<T>>();
        /// <summary>
        /// Pending-notify flag. A HandleNew call that sees a change sets it, and it is cleared only
        /// after RunActionList actually invokes the list. With no subscription list yet it stays
        /// set, so the next HandleNew calls RunActionList even for an equal value.
        /// </summary>
        bool runActions = false;
        public bool ActionsRunThisFrame { get; private set; } = false;

        /// <summary>
        /// Clears ActionsRunThisFrame, then lets the base clear DataChangedThisFrame.
        /// </summary>
        public override void ResetDataStates()
        {
            ActionsRunThisFrame = false;
            base.ResetDataStates();
        }

        public override bool SubscriptionActionsRunThisFrame()
        {
            return ActionsRunThisFrame;
        }

        public abstract T GetUIFriendlyGameData();

        #region handlers

        /// <summary>
        /// Every HandleNew follows one pattern: compare with the stored value, store it, set
        /// DataChangedThisFrame, then notify if a change is pending. Example: stored 2.0 and new
        /// 2.0 with nothing pending stores the value and marks it changed but calls no action; new
        /// 2.5 calls every subscriber with the converted value.
        /// </summary>
        public override void HandleNewFloat(float newFloat)
        {
            // Exact comparison; a NaN input always counts as a change because NaN != NaN.
            if (newFloat != GameDataFloat)
            {
                runActions = true;
            }

            GameDataFloat = newFloat;
            DataChangedThisFrame = true;

            if (runActions)
            {
                RunActionList();
            }
        }

        public override void HandleNewBool(bool newBool)
        {
            if (newBool != GameDataBool)
            {
                runActions = true;
            }

            GameDataBool = newBool;
            DataChangedThisFrame = true;

            if (runActions)
            {
                RunActionList();
            }
        }

        public override void HandleNewString(string newString)
        {
            // String inequality compares contents, so an equal string in a new instance is no
            // change, while null versus an empty string is.
            if (newString != GameDataString)
            {
                runActions = true;
            }

            GameDataString = newString;
            DataChangedThisFrame = true;

            if (runActions)
            {
                RunActionList();
            }
        }

        public override void HandleNewTime(CustomTimes newTime)
        {
            // Only totalTimeInMS decides a change; a time that differs only in other fields is
            // stored but does not trigger notification by itself.
            if (newTime.totalTimeInMS != GameDataTime.totalTimeInMS)
            {
                runActions = true;
            }

            GameDataTime = newTime;
            DataChangedThisFrame = true;

            if (runActions)
            {
                RunActionList();
            }
        }

        public override void HandleNewDouble(double newDouble)
        {
            if (newDouble != GameDataDoubleNormal)
            {
                runActions = true;
            }

            GameDataDoubleNormal = newDouble;
            DataChangedThisFrame = true;

            if (runActions)
            {
                RunActionList();
            }
        }

        public override void HandleNewDouble(CustomDouble newDouble)
        {
            // Compares only val; differences in other fields of the struct are stored without
            // triggering.
            if (newDouble.val != GameDataDouble.val)
            {
                runActions = true;
            }

            GameDataDouble = newDouble;
            DataChangedThisFrame = true;

            if (runActions)
            {
                RunActionList();
            }
        }

        public override void HandleNewCustomInt(CustomInt newCustomInt)
        {
            if (newCustomInt.val != GameDataCustomInt.val)
            {
                runActions = true;
            }

            GameDataCustomInt = newCustomInt;
            DataChangedThisFrame = true;

            if (runActions)
            {
                RunActionList();
            }
        }

        public override void HandleNewInt(int newInt)
        {
            if (newInt != GameDataInt)
            {
                runActions = true;
            }

            GameDataInt = newInt;
            DataChangedThisFrame = true;

            if (runActions)
            {
                RunActionList();
            }
        }

        #endregion

        #region action delegate subscription
        
        /// <summary>
        /// Does nothing until the first subscription creates the list. Converts once and passes the
        /// same value to each action in subscription order. An action that adds or removes a
        /// subscription on this handler during the loop makes the List enumerator throw
        /// InvalidOperationException.
        /// </summary>
        public override void RunActionList()
        {
            if (delegateMap.TryGetValue(typeof(T), out var a))
            {
                T data = GetUIFriendlyGameData();

                foreach (Action<T> action in (List<Action<T>>)a)
                {
                    action(data);
                }

                ActionsRunThisFrame = true;
                runActions = false;
            }
        }

        /// <summary>
        /// Returns null without subscribing when TVal differs from T, e.g. an Action&lt;float&gt;
        /// offered to a GameDataHandlerString. Otherwise it returns the same action, so the caller
        /// can keep it for removal. Adding the same delegate twice subscribes it twice.
        /// </summary>
        public override Action<TVal> AddActionToSubscriptionList<TVal>(Action<TVal> action)
        {
            if (typeof(TVal) != typeof(T)) return null;

            if (!delegateMap.TryGetValue(typeof(TVal), out var obj))
            {
                obj = new List<Action<TVal>>();
                delegateMap[typeof(TVal)] = obj;
            }

            ((List<Action<TVal>>)obj).Add(action);
            return action;
        }

        /// <summary>
        /// Removes one occurrence and reports how many remain. A type with no list, including any
        /// TVal other than T, gives false and a count of 0. An emptied list stays in the map.
        /// </summary>
        public override bool RemoveActionFromSubscriptionList<TVal>(Action<TVal> action, out int subscriptionCount)
        {
            if (delegateMap.TryGetValue(typeof(TVal), out var a))
            {
                var subscribedActions = (List<Action<TVal>>)a;
                var removeSuccess = subscribedActions.Remove(action);
                subscriptionCount = subscribedActions.Count;
                return removeSuccess;
            }
                
            subscriptionCount = 0;
            return false;
        }

        
        public override bool HasSubscriptions()
        {
            return delegateMap.TryGetValue(typeof(T), out var obj)
                   && ((List<Action<T>>)obj).Count > 0; //if there are delegates but none subscribed, we count that as not subscribed at all
        }

        #endregion
        
    }

    /// <summary>
    /// Turns any stored kind into a bool. Numbers count as true at 1 or above, times count as true
    /// when positive, and strings go through Boolean.Parse.
    /// </summary>
    [System.Serializable]
    public class GameDataHandlerBool : GameDataHandlerGeneric<bool>
    {
        public override bool GetUIFriendlyGameData()
        {
            var ret = DataType switch
            {
                GameDataType.Float => GetUiFloat(),
                GameDataType.String => GetUiString(),
                GameDataType.Bool => GetUiBool(),
                GameDataType.Time => GetUiTime(),
                GameDataType.Double => GetUiDouble(),
                GameDataType.CustomDouble => GetUiCustomDouble(),
                GameDataType.CustomInt => GetCustomUiInt(),
                GameDataType.Int => GetUiInt(),
                GameDataType.Unknown => false,
                _ => throw new ArgumentOutOfRangeException()
            };

            return ret;
        }

        protected bool GetUiFloat()
        {
            var normalizedFloat = GameDataFloat;

            if (normalizeFloat)
            {
                normalizedFloat = NormalizationUtil.GetNormalizedValue(normalizedFloat, normalizeMin, normalizeMax);
            }

            // A threshold, not rounding: 0.99 gives false and 1.0 gives true; with normalization
            // on, the normalized value is tested.
            return normalizedFloat >= 1;
        }

        protected bool GetUiBool()
        {
            return GameDataBool;
        }

        protected bool GetUiString()
        {
            // Boolean.Parse accepts only "True" or "False", ignoring case and surrounding
            // whitespace. Other text throws FormatException, and null, the value after a reset,
            // throws ArgumentNullException.
            return Boolean.Parse(GameDataString);
        }

        protected bool GetUiTime()
        {
            // Zero and negative times give false.
            return GameDataTime.totalTimeInMS > 0;
        }

        protected bool GetUiDouble()
        {
            return GameDataDoubleNormal >= 1;
        }

        protected bool GetUiCustomDouble()
        {
            return GameDataDouble.val >= 1;
        }

        protected bool GetCustomUiInt()
        {
            return GameDataCustomInt.val >= 1;
        }

        protected bool GetUiInt()
        {
            return GameDataInt >= 1;
        }
    }

    [System.Serializable]
    public class GameDataHandlerFloat : GameDataHandlerGeneric<float>
    {
        public override float GetUIFriendlyGameData()
        {
            var ret = DataType switch
            {
                GameDataType.Float => GetUiFloat(),
                GameDataType.String => GetUiString(),
                GameDataType.Bool => GetUiBool(),
                GameDataType.Time => GetUiTime(),
                GameDataType.Double => GetUiDouble(),
                GameDataType.CustomDouble => GetUiCustomDouble(),
                GameDataType.CustomInt => GetCustomUiInt(),
                GameDataType.Int => GetUiInt(),
                GameDataType.Unknown => 0,
                _ => throw new ArgumentOutOfRangeException()
            };

            return ret;
        }

        protected float GetUiFloat()
        {
            var normalizedFloat = GameDataFloat;

            if (normalizeFloat)
            {
                normalizedFloat = NormalizationUtil.GetNormalizedValue(normalizedFloat, normalizeMin, normalizeMax);
            }

            return normalizedFloat;
        }

        protected float GetUiBool()
        {
            return GameDataBool ? 1f : 0f;
        }

        protected virtual float GetUiString()
        {
            // Invariant culture reads '.' as the decimal point whatever the system locale, so
            // "12.5" gives 12.5; null or unparsable text throws.
            return Single.Parse(GameDataString, CultureInfo.InvariantCulture);
        }

        protected float GetUiTime()
        {
            // Returned as is, with no unit conversion.
            return GameDataTime.totalTimeInMS;
        }

        protected float GetUiDouble()
        {
            // Narrowing to float keeps about seven significant digits, so large doubles lose
            // precision.
            return (float)GameDataDoubleNormal;
        }

        protected float GetUiCustomDouble()
        {
            return (float)GameDataDouble.val;
        }

        protected float GetCustomUiInt()
        {
            return GameDataCustomInt.val;
        }

        protected float GetUiInt()
        {
            return GameDataInt;
        }

        /// <summary>
        /// Overrides the base time handler. It stores the time with dec forced to
        /// DefaultDecimalCount and sets DataChangedThisFrame, but makes no comparison and does not
        /// call RunActionList, so no subscriber is notified from here.
        /// </summary>
        public override void HandleNewTime(CustomTimes newTime)
        {
            GameDataTime = newTime;
            GameDataTime.dec = DefaultDecimalCount;
            DataChangedThisFrame = true;
        }
    }

    [System.Serializable]
    public class GameDataHandlerString : GameDataHandlerGeneric<string>
    {
        public override string GetUIFriendlyGameData()
        {
            var ret = DataType switch
            {
                GameDataType.Float => GetUiFloat(),
                GameDataType.String => GetUiString(),
                GameDataType.Bool => GetUiBool(),
                GameDataType.Time => GetUiTime(),
                GameDataType.Double => GetUiDouble(),
                GameDataType.CustomDouble => GetUiCustomDouble(),
                GameDataType.CustomInt => GetUiCustomInt(),
                GameDataType.Int => GetUiInt(),
                GameDataType.Unknown => string.Empty,
                _ => throw new ArgumentOutOfRangeException()
            };

            return ret;
        }

        protected string GetUiFloat()
        {
            var normalizedFloat = GameDataFloat;

            if (normalizeFloat)
            {
                normalizedFloat = NormalizationUtil.GetNormalizedValue(normalizedFloat, normalizeMin, normalizeMax);
            }

            // Rounds to the nearest whole number before formatting, e.g. 12.7 gives "13".
            // Mathf.RoundToInt sends a .5 value to the even neighbour, so 2.5 gives "2".
            return Mathf.RoundToInt(normalizedFloat).ToString();
        }

        protected string GetUiBool()
        {
            return GameDataBool.ToString();
        }

        protected virtual string GetUiString()
        {
            return GameDataString;
        }

        /// <summary>
        /// Uses the CustomTimes overload that takes a decimal count only when maxDecimals is
        /// enabled, and GetMaxDecimals then returns decimalsMax.
        /// </summary>
        protected virtual string GetUiTime()
        {
            if (!maxDecimals)
            {
                return GameDataTime.ToString();
            }
            else
            {
                return GameDataTime.ToString(GetMaxDecimals());
            }
        }

        protected string GetUiDouble()
        {
            // Fixed-point with GetMaxDecimals digits and a '.' separator, e.g. 1.23456 with the
            // default 3 gives "1.235".
            return GameDataDoubleNormal.ToString("F" + GetMaxDecimals().ToString(),
                CultureInfo.InvariantCulture.NumberFormat);
        }

        protected string GetUiCustomDouble()
        {
            return GameDataDouble.val.ToString("F" + GetMaxDecimals().ToString(),
                CultureInfo.InvariantCulture.NumberFormat);
        }

        protected string GetUiCustomInt()
        {
            return GameDataCustomInt.val.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }

        protected string GetUiInt()
        {
            return GameDataInt.ToString();
        }

        /// <summary>
        /// Same as the float handler's override: stores the time with dec set to
        /// DefaultDecimalCount without comparing or notifying.
        /// </summary>
        public override void HandleNewTime(CustomTimes newTime)
        {
            GameDataTime = newTime;
            GameDataTime.dec = DefaultDecimalCount;
            DataChangedThisFrame = true;
        }
    }

    /// <summary>
    /// Builds a CustomTimes from the numeric kinds through its constructors; bool and string have
    /// no conversion.
    /// </summary>
    [System.Serializable]
    public class GameDataHandlerTime : GameDataHandlerGeneric<CustomTimes>
    {
        public override CustomTimes GetUIFriendlyGameData()
        {
            var ret = DataType switch
            {
                GameDataType.Float => GetUiFloat(),
                GameDataType.String => GetUiString(),
                GameDataType.Bool => GetUiBool(),
                GameDataType.Time => GetUiTime(),
                GameDataType.Double => GetUiDouble(),
                GameDataType.CustomDouble => GetUiCustomDouble(),
                GameDataType.CustomInt => GetCustomUiInt(),
                GameDataType.Int => GetUiInt(),
                GameDataType.Unknown => default,
                _ => throw new ArgumentOutOfRangeException()
            };

            return ret;
        }

        protected CustomTimes GetUiFloat()
        {
            var normalizedFloat = GameDataFloat;

            if (normalizeFloat)
            {
                normalizedFloat = NormalizationUtil.GetNormalizedValue(normalizedFloat, normalizeMin, normalizeMax);
            }

            return new CustomTimes(normalizedFloat);
        }

        protected CustomTimes GetUiBool()
        {
            // Logs through ErrorInformer and returns default instead of throwing, so subscribers
            // still receive a value.
            ErrorInformer.AddErrorWithTrace(
                "Game Data Handler Time cannot properly convert from bool. Are you using the right data type?");
            return default;
        }

        protected CustomTimes GetUiString()
        {
            ErrorInformer.AddErrorWithTrace(
                "Game Data Handler Time cannot properly convert from string. Are you using the right data type?");
            return default;
        }

        protected CustomTimes GetUiTime()
        {
            return GameDataTime;
        }

        protected CustomTimes GetUiDouble()
        {
            return new CustomTimes(GameDataDoubleNormal);
        }

        protected CustomTimes GetUiCustomDouble()
        {
            return new CustomTimes(GameDataDouble.val);
        }

        protected CustomTimes GetCustomUiInt()
        {
            return new CustomTimes(GameDataCustomInt.val);
        }

        protected CustomTimes GetUiInt()
        {
            return new CustomTimes(GameDataInt);
        }
    }
}
