using MyBox;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.MelteNo;
using System;
using System.Collections.Generic;
using UnityEngine;
using Display.Profile;

namespace Display
{
    /// <summary>
    /// Base for display layout elements. Start runs Setup and then, optionally, registration.
    /// Update polls DataUpdated every frame and counts down any temporary override. Subclasses
    /// supply behaviour through the virtual hooks.
    /// </summary>
    public class DisplayLayoutElementBase : MonoBehaviour
    {
        [SerializeField]
        private DisplayLayoutElementType DisplayLayoutElementType;

        [SearchableEnum]
        [SerializeField]
        protected List<GameDataIdentifier> data;

        [SerializeField]
        protected DictEnums dataFromDictionary;

        [SerializeField]
        private SimDeviceType simDeviceType;

        [SerializeField]
        private bool registerSelfAuto = true;

        [SerializeField]
        //name to override display in registry with
        private string overrideName = string.Empty;

        //largest priority level is to be overridden
        [SerializeField]
        private int priorityLevel;

        //intermediate floats, for debug
        public float Gamedatafloat;

        //intermediate strings, for debug
        public string Gamedatastring;

        //flag to override effect state for a time
        protected bool overrideElementData;

        //timer to override effect state
        protected float overrideElementTime;

        //currentState of layout element, true on
        protected bool active;

        [SerializeField]
        //current state as overridden by temporary change
        protected bool tempState;

        public SimDeviceType SimDeviceType => simDeviceType;

        void Start()
        {
            // Unity only calls Start on an object that is active in the hierarchy, so this records
            // true here. It is read before Setup, which in some subclasses deactivates the object.
            active = gameObject.activeSelf;
            // Setup must run before RegisterSelf. GetIdentifier reads GetColorPattern, and the
            // composite only fills its colors in Setup.
            Setup();
            if (registerSelfAuto)
            {
                RegisterSelf();
            }
        }

        private void Update()
        {
            // DataUpdated runs before the timer is decremented. On the frame the override expires,
            // subclasses still see overrideElementTime > 0.
            DataUpdated();
            if (overrideElementTime > 0f)
            {
                // The flag is cleared and OverrideStateEnd fires once, on the frame the timer
                // crosses zero. For example, 0.05 left with deltaTime 0.1 gives -0.05, and later
                // frames skip this branch.
                overrideElementTime = overrideElementTime - Time.deltaTime;
                if (overrideElementTime <= 0f)
                {
                    overrideElementData = false;
                    OverrideStateEnd();
                }
            }
        }

        /// <summary>
        /// Called when the data is updated at a rate for display changes
        /// </summary>
        protected virtual void DataUpdated()
        {
            // Reports an error on every frame, so subclasses with nothing to poll still override
            // this with an empty body.
            ErrorInformer.AddErrorWithTrace("Display Layout Element base data updated implementation called. Did you forget to override?", null);
        }

        /// <summary>
        /// Setup called when the object is first set-up
        /// </summary>
        protected virtual void Setup()
        {
        }

        /// <summary>
        /// State changed externally, call when set active or when state enforced
        /// </summary>
        protected virtual void ObjectStateChanged()
        {
        }

        /// <summary>
        /// Called when beginning to force the state of the effect via temporary override
        /// </summary>
        protected virtual void OverrideStateStart(float timeToOverride)
        {
        }

        /// <summary>
        /// Called when ending the state of the effect forcefully via temporary override
        /// </summary>
        protected virtual void OverrideStateEnd()
        {
        }

        /// <summary>
        /// Command to allow override data for debug purposes
        /// </summary>
        /// <param name="enable">Whether to enable the override</param>
        /// <param name="enableTime">Time to enable the state for</param>
        public void OverrideTest(bool enable, float enableTime = 0f)
        {
            overrideElementData = enable;
            // With enableTime 0 the timer is left as it was, so no automatic end is scheduled
            // unless time remains from an earlier call.
            if (enableTime > 0f)
            {
                overrideElementTime = enableTime;
            }
            // This is called even when enable is false. The composite relies on this to forward a
            // disable to its children.
            OverrideStateStart(enableTime);
        }

        /// <summary>
        /// Method for external classes to call, when they wish to use the effect StopEffect call.
        /// Used in Composite Layout Effects, where one element controls many child Layout Elements.
        /// </summary>
        public void StopEffectFromElementBase()
        {
            // Public wrapper because StopEffect is protected and composites call it on their
            // children.
            StopEffect();
        }

        /// <summary>
        /// Called to instantly stop whatever effect is running on the LayoutBaseElement
        /// </summary>
        protected virtual void StopEffect()
        {

        }

        /// <summary>
        /// Base method for Layout Effect coloring override
        /// </summary>
        public virtual void SetColor(Color color)
        {
            ErrorInformer.AddErrorMessage("Display Layout Element - attempted to set color, but this element has no SetColor implementation. Object name is:" + gameObject.name);
        }

        /// <summary>
        /// Base method for Layout effect multi-coloring override
        /// </summary>
        public virtual void SetColorWithList(List<Color> color)
        {
            ErrorInformer.AddErrorMessage("Display Layout Element - attempted to set color with list, but this element has no SetColor implementation. Object name is:" + gameObject.name);
        }

        /// <summary>
        /// Base method for Layout effect to determine how many colors it should be passed when working with SetColorWithList
        /// </summary>
        public virtual List<Color> GetColorPattern()
        {
            // A single black entry, so a registered identifier always carries at least one color.
            return new List<Color>() { Color.black };
        }

        /// <summary>
        /// Base method for Layout effect, getting the effect color
        /// </summary>
        public virtual Color GetColor()
        {
            ErrorInformer.AddErrorMessage("Display Layout Element - attempted to get color, but this element has no GetColor implementation. Object name is:" + gameObject.name);
            return Color.black;
        }

        /// <summary>
        /// Method to register our effect, so that the center can found and update the effect with LED data
        /// </summary>
        public void RegisterSelf()
        {
            // Only the LED effect types are registered. Any other type is never added to the
            // service, even with registerSelfAuto set.
            switch (DisplayLayoutElementType)
            {
                case DisplayLayoutElementType.LEDEFFECTCAR:
                case DisplayLayoutElementType.LEDEFFECTFLAG:
                case DisplayLayoutElementType.LEDEFFECTIDLE:
                case DisplayLayoutElementType.LEDFLAGLIGHTS:
                    {
                        LEDHandling.LEDEffectService.RegisterEffect(GetIdentifier(), this);
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns the name to register this effect by, if data is present, its name is used.
        /// </summary>
        public virtual string GenerateName()
        {
            // A non-empty overrideName replaces the whole generated name.
            if (overrideName != string.Empty)
            {
                return overrideName;
            }
            string name = string.Empty;
            // Gives "<friendly name> <device> <type>", or "<device> <type>" when data is empty or
            // the friendly name is empty. data must not be null.
            if (data.Count > 0 && !string.IsNullOrEmpty(GameDataMediator.GetGameDataIdentifierHumanFriendlyName(data[0]).GetLocalizedString()))
            {
                name += GameDataMediator.GetGameDataIdentifierHumanFriendlyName(data[0]).GetLocalizedString();
                name += " ";
            }
            name += simDeviceType.ToString();
            name += " ";
            name += DisplayLayoutElementType.ToString();
            return name;
        }

        /// <summary>
        /// Fills out an effect identifier to be used when registering this effect in the LEDEffectService
        /// </summary>
        private DisplayLayoutElementIdentifier GetIdentifier()
        {
            var identifier = new DisplayLayoutElementIdentifier();
            //prepare serializables, since the ability to use polymorphism in the Unity editor is limited.
            identifier.Serializables.name = GenerateName();
            identifier.overrideName = overrideName;
            identifier.Serializables.SimDeviceType = simDeviceType;
            identifier.Serializables.DisplayLayoutElementType = DisplayLayoutElementType;
            identifier.Serializables.state = active;
            identifier.Serializables.tempState = tempState;
            identifier.priorityLevel = priorityLevel;
            //function pointers
            identifier.setStateAction = SetState;
            identifier.setStateTempAction = SetStateTemp;
            identifier.overrideDataAction = OverrideTest;
            identifier.Serializables.Color = GetColorPattern();
            identifier.setColorAction = SetColorWithList;
            identifier.stopEffectAction = StopEffect;
            // An element without data is registered with a single None entry, so the identifier
            // list is never empty.
            if (data.Count > 0)
            {
                identifier.Serializables.GameDataIdentifiers = data;
            }
            else
            {
                List<GameDataIdentifier> gameDataIdentifiers = new List<GameDataIdentifier>
                {
                    GameDataIdentifier.None
                };
                identifier.Serializables.GameDataIdentifiers = gameDataIdentifiers;
            }

            return identifier;
        }

        /// <summary>
        /// Restores the effect state from its serializables
        /// </summary>
        public void SetupFromSerializables(DisplayLayoutElementIdentifierSerializables serializables)
        {
            // While tempState is set, the object's activation is left alone, but active still
            // takes the stored state.
            if (!tempState)
            {
                gameObject.SetActive(serializables.state);
            }
            active = serializables.state;
            ObjectStateChanged();
        }

        /// <summary>
        /// API call to set the active state of the effect, meant to be called by other services.
        /// </summary>
        public void SetState(bool state)
        {
            gameObject.SetActive(state);

            active = state;
            // active is updated before the service is notified and before subclasses react.
            LEDHandling.LEDEffectService.EffectUpdated();
            ObjectStateChanged();
        }

        public void SetStateTemp(bool state)
        {
            gameObject.SetActive(state);
            // Stored inverted: tempState is true when the element was temporarily switched off.
            tempState = !state;
            ObjectStateChanged();
        }

        /// <summary>
        /// Called to get the GameDataIdentifiers for the data that make up this effect.
        /// Called when SimData is refreshed for new files.
        /// </summary>
        public List<GameDataIdentifier> GetDataIdentifiers()
        {
            // Returns the field itself; changes made through AddGameData or ClearGameData are
            // visible to holders of this list.
            return data;
        }

        /// <summary>
        /// Helper API used by secondary custom implementations, allowing for API use for new data
        /// </summary>
        public void AddGameData(GameDataIdentifier gameDataIdentifier)
        {
            data.Add(gameDataIdentifier);
        }

        /// <summary>
        /// Helper API used by secondary custom implementations, allowing for API use for new data
        /// </summary>
        public void ClearGameData()
        {
            data.Clear();
        }
    }
}
