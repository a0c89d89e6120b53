using Display;
using Display.Profile;
using LEDHandling;
using Mediators.LedRendering;
using ProfileManagement;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using System;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

namespace LEDHandling
{
    /// <summary>
    /// Singleton registry of layout elements keyed by identifier. It builds LED profiles from them
    /// and applies profiles back to them. Registered actions are deferred through flags and run in
    /// Update.
    /// </summary>
    public class LEDEffectService : SingletonMonoBehaviour<LEDEffectService>, IProfileBuilder<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables>
    {
        private Dictionary<DisplayLayoutElementIdentifier, DisplayLayoutElementBase> identifierLayoutPairs = new Dictionary<DisplayLayoutElementIdentifier, DisplayLayoutElementBase>();
        private List<Action> newEffectAddedActions = new List<Action>();
        private List<Action> effectUpdatedActions = new List<Action>();

        private bool newEffectAdded = false;
        private bool effectUpdated = false;

        private void Awake()
        {
            identifierLayoutPairs.Clear(); //Just to be sure
        }

        private void Start()
        {
            // Every profile change reapplies the current profile to the registered layout
            // elements.
            ProfileManagement.ProfileManagerHandler.LED.AddProfileChangeAction(ProfileChanged); //Add profile changed action to LED ProfileManager
        }

        private void Update()
        {
            // The flags merge calls: any number of RegisterEffect or EffectUpdated calls in one
            // frame run each action list once, on the next Update.
            if (newEffectAdded == true)
            {
                ActionUtil.RunActionList(newEffectAddedActions); //Run all new added actions
                newEffectAdded = false;
            }

            if(effectUpdated == true)
            {
                ActionUtil.RunActionList(Instance.effectUpdatedActions); //Run all effect updated actions
                effectUpdated = false;
            }            
        }

        private void ProfileChanged()
        {
            //A new profile is set, so we need to build or change all the data from this new data
            OverrideSerializables(ProfileManagement.ProfileManagerHandler.LED.GetCurrentProfile());
        }

        //This function is to ensure that all layout elements are registered, even if LED windows have not been opened yet this session. LED effects can be built without opening the LED window first.
        public static void ForceRegisterLayoutElements()
        {
            // The elements are copied out first because RegisterSelf may call back into
            // RegisterEffect, which edits identifierLayoutPairs. Enumerating the dictionary while
            // it changes throws. Only elements already in the dictionary are reached.
            List<DisplayLayoutElementBase> registeredElements = new List<DisplayLayoutElementBase>();
            foreach (DisplayLayoutElementIdentifier identifier in Instance.identifierLayoutPairs.Keys) //Get all the layout elements that have already been registered
            {
                registeredElements.Add(Instance.identifierLayoutPairs[identifier]);
            }

            foreach (DisplayLayoutElementBase layoutElement in registeredElements)
            {
                layoutElement.RegisterSelf(); //Call RegisterSelf for all layout elements, so all are registered
            }
            //Done
        }

        //Any layout element calls this function to register itself
        public static void RegisterEffect(DisplayLayoutElementIdentifier identifier, DisplayLayoutElementBase layoutElement)
        {
            // An element keeps at most one identifier. Its older entries are collected here and
            // removed after the loop, because removing inside the foreach would invalidate the
            // enumerator.
            List<KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase>> pairsToRemove = new List<KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase>>();
            foreach (KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase> pair in Instance.identifierLayoutPairs)
            {
                if (pair.Value == layoutElement) //First the dictionary is searched for this layout element, as it might be registered already (for example enabling a layout without it being saved)
                {
                    pairsToRemove.Add(pair); //And if it's registered already, it is added to a list for deletion
                }
            }

            foreach (KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase> pair in pairsToRemove) //Delete any of it's registrations from the dictionary
            {
                Instance.identifierLayoutPairs.Remove(pair.Key);
            }

            // If the identifier is already used by another element, the indexer replaces that
            // element.
            Instance.identifierLayoutPairs[identifier] = layoutElement; //Then add it to the dictionary (dictionaries are often unordered, so the order will change every time)
            Instance.newEffectAdded = true; //Set our bool telling the instance to run all newEffectAddedActions next frame
            //Done
        }

        #region Actions
        public static void AddNewEffectAddedAction(Action action)
        {
            Instance.newEffectAddedActions.Add(action);
        }

        public static void AddEffectUpdatedAction(Action action)
        {
            Instance.effectUpdatedActions.Add(action);
        }
        #endregion

        /// <summary>
        /// This is the live key collection, so it reflects later registrations. Enumerating it
        /// while RegisterEffect runs throws.
        /// </summary>
        public static Dictionary<DisplayLayoutElementIdentifier, DisplayLayoutElementBase>.KeyCollection GetLEDEffectIdentifiers()
        {
            return Instance.identifierLayoutPairs.Keys;
        }

        public static void EffectUpdated()
        {
            Instance.effectUpdated = true;
        }

        #region LED profiles
        public ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> BuildProfileFromCurrentSetup()
        {
            // Each call gets a new Guid, so every profile built through this overload has a
            // distinct id.
            return BuildProfileFromCurrentSetup(Guid.NewGuid()); //Generate a new Guid here
        }

        public static ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> BuildProfileFromCurrentSetup(Guid id)
        {
            // Re-registration runs before the snapshot so the saved effects match the current
            // elements.
            ForceRegisterLayoutElements(); //Force registration in case the window is not open
            ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> newProfile = new ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables>();
            // The order of effects follows the dictionary's enumeration order.
            List<DisplayLayoutElementIdentifierSerializables> serializablesList = Instance.identifierLayoutPairs.Select(pair => pair.Key.Serializables).ToList(); //Get all serializables, which represent effects
            newProfile.ReplaceSerializables(serializablesList);
            newProfile.id = id.ToString(); //If not defined, use the new UUID.
            newProfile.ReplaceSerializablesSingle(BuildDefaultLEDSerializables()); //Save the default settings that the display has to be set in
            return newProfile;
        }

        /// <summary>
        /// Captures color, brightness and on/off for wheelbase, pedals, handbrake and shifter, one
        /// entry per device in each list. It also captures steering wheel zone brightness and idle
        /// brightness.
        /// </summary>
        private static DefaultLEDSerializables BuildDefaultLEDSerializables() //Create the default settings data which the display is set to when loading a profile through save file
        {
            DefaultLEDSerializables defaults = new DefaultLEDSerializables();

            //Wheelbase
            Color displayColorWheelbase = LedMediatorWheelbase.BaseColor;
            float ledBrightnessWheelbase = LedMediatorWheelbase.BrightnessLeds;
            bool ledToggleWheelbase = LedMediatorWheelbase.LedToggle;
            //Color
            defaults.deviceDefaultColor.Add(new SerializableKeyValuePair<SimDeviceType, Color> { Key = SimDeviceType.Wheelbase, Value = displayColorWheelbase });
            //Brightness
            defaults.deviceDefaultBrightness.Add(new SerializableKeyValuePair<SimDeviceType, float> { Key = SimDeviceType.Wheelbase, Value = ledBrightnessWheelbase });
            //Enable/Disable
            defaults.deviceDefaultLedToggle.Add(new SerializableKeyValuePair<SimDeviceType, bool> { Key = SimDeviceType.Wheelbase, Value = ledToggleWheelbase });

            //Pedals
            Color displayColorPedals = LedMediatorPedals.BaseColor;
            float ledBrightnessPedals = LedMediatorPedals.BrightnessLeds;
            bool ledTogglePedals = LedMediatorPedals.LedToggle;
            //Color
            defaults.deviceDefaultColor.Add(new SerializableKeyValuePair<SimDeviceType, Color> { Key = SimDeviceType.Pedal, Value = displayColorPedals });
            //Brightness
            defaults.deviceDefaultBrightness.Add(new SerializableKeyValuePair<SimDeviceType, float> { Key = SimDeviceType.Pedal, Value = ledBrightnessPedals });
            //Enable/Disable
            defaults.deviceDefaultLedToggle.Add(new SerializableKeyValuePair<SimDeviceType, bool> { Key = SimDeviceType.Pedal, Value = ledTogglePedals });

            //Handbrake
            Color displayColorHandbrake = LedMediatorHandbrake.BaseColor;
            float ledBrightnessHandbrake = LedMediatorHandbrake.BrightnessLeds;
            bool ledToggleHandbrake = LedMediatorHandbrake.LedToggle;
            //Color
            defaults.deviceDefaultColor.Add(new SerializableKeyValuePair<SimDeviceType, Color> { Key = SimDeviceType.Handbrake, Value = displayColorHandbrake });
            //Brightness
            defaults.deviceDefaultBrightness.Add(new SerializableKeyValuePair<SimDeviceType, float> { Key = SimDeviceType.Handbrake, Value = ledBrightnessHandbrake });
            //Enable/Disable
            defaults.deviceDefaultLedToggle.Add(new SerializableKeyValuePair<SimDeviceType, bool> { Key = SimDeviceType.Handbrake, Value = ledToggleHandbrake });

            //Shifter
            Color displayColorShifter = LedMediatorShifter.BaseColor;
            float ledBrightnessShifter = LedMediatorShifter.BrightnessLeds;
            bool ledToggleShifter = LedMediatorShifter.LedToggle;
            //Color
            defaults.deviceDefaultColor.Add(new SerializableKeyValuePair<SimDeviceType, Color> { Key = SimDeviceType.GearShifter, Value = displayColorShifter });
            //Brightness
            defaults.deviceDefaultBrightness.Add(new SerializableKeyValuePair<SimDeviceType, float> { Key = SimDeviceType.GearShifter, Value = ledBrightnessShifter });
            //Enable/Disable
            defaults.deviceDefaultLedToggle.Add(new SerializableKeyValuePair<SimDeviceType, bool> { Key = SimDeviceType.GearShifter, Value = ledToggleShifter });

            //Steering wheel
            defaults.steeringwheelBrightnessZoneButtons = LedMediatorSteeringWheel.brightnessButtonLeds; //The team selector windows currently doesn't override the colors, so steering wheels will just use the default colors from the LED menu no matter the profile.
            defaults.steeringwheelBrightnessZoneRev = LedMediatorSteeringWheel.brightnessRpmLeds;
            defaults.steeringwheelBrightnessZoneFlag = LedMediatorSteeringWheel.brightnessFlagLeds;

            //Idle settings
            defaults.idleModeBrightness = LedMediatorMaster.IdleModeBrightness;

            return defaults;
        }

        public static void OverrideSerializables(ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> profile)
        {
            // This is a working copy; entries are removed from it as they are matched.
            List<DisplayLayoutElementIdentifierSerializables> serializables = profile.GetSerializables().ToList(); //Everything except defaults

            // The snapshot lets each registered element be matched at most once.
            List<KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase>> identifierLayoutPairsList = Instance.identifierLayoutPairs.ToList();
            // Each profile entry is applied to the first unmatched element whose Serializables
            // Compare true. Entries with no match are ignored, and unmatched elements keep their
            // state. Example: entries [A, B] and elements [B', A']. A matches A' at j = 1, both
            // are removed and i returns to 0, then B matches B'.
            for (int i = 0; i < serializables.Count; i++) //First setup all serializables with existing layouts
            {
                DisplayLayoutElementIdentifierSerializables serializablesItem = serializables[i];
                for (int j = 0; j < identifierLayoutPairsList.Count; j++)
                {
                    KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase> identifierLayoutItem = identifierLayoutPairsList[j];
                    if (identifierLayoutItem.Key.Serializables.Compare(serializablesItem))
                    {
                        // The element's identifier takes the profile's own Serializables instance
                        // before the element is set up from it.
                        identifierLayoutItem.Key.Serializables = serializablesItem;
                        identifierLayoutItem.Value.SetupFromSerializables(serializablesItem);
                        identifierLayoutPairsList.RemoveAt(j);
                        serializables.RemoveAt(i);
                        // Steps back after RemoveAt so the entry that moved into slot i is not
                        // skipped.
                        i--;
                        break;
                    }
                }
            }
        }
        #endregion

        public static void StopEffects(SimDeviceType deviceType = SimDeviceType.None)
        {
            foreach (DisplayLayoutElementIdentifier identifier in GetLEDEffectIdentifiers())
            {
                // With None every effect stops. Otherwise only effects of other device types stop,
                // and deviceType's own effects keep running.
                if (deviceType == SimDeviceType.None || identifier.Serializables.SimDeviceType != deviceType) identifier.stopEffectAction.Invoke();
            }
        }

        public static void DemoEffect(GameDataWrapper.GameDataIdentifier dataIdentifier, SimDeviceType deviceType = SimDeviceType.None, float demoTime = 2f)
        {
            // Effects on the other devices stop first so only the demo is visible.
            StopEffects(deviceType);
            foreach (DisplayLayoutElementIdentifier identifier in GetLEDEffectIdentifiers())
            {
                // Every element needs at least one GameDataIdentifier, since only the first one is
                // compared.
                if (dataIdentifier == identifier.Serializables.GameDataIdentifiers[0]) //index 0 really aren't important for this use case,
                {
                    if (deviceType == SimDeviceType.None || identifier.Serializables.SimDeviceType == deviceType) identifier.overrideDataAction(true, demoTime);
                }
            }
        }

        public static List<GameDataWrapper.GameDataIdentifier> GetAllUsedIdentifiers()
        {
            List<GameDataWrapper.GameDataIdentifier> identifierList = new List<GameDataWrapper.GameDataIdentifier>();
            foreach(var pair in Instance.identifierLayoutPairs)
            {
                foreach(var identifier in pair.Key.Serializables.GameDataIdentifiers)
                {
                    identifierList.Add(identifier);
                }
            }

            // An identifier used by several elements is listed once.
            return identifierList.Distinct().ToList();
        }
    }
}
