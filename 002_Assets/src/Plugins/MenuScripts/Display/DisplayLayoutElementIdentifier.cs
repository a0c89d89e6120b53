/*
 * Keeps the callbacks registered for one display layout element (state, temporary state, data
 * override, colors and effect stop) together with an override name and a priority. It also holds a
 * serializable record that identifies the element inside a profile by device type, game data
 * identifiers and element type, and carries its name, states and colors.
 */
using System;
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace Display.Profile
{
    /**
     * Hold a reference some actions related to a certain display layer element
     */
    [Serializable]
    public class DisplayLayoutElementIdentifier
    {
        public Action<bool> setStateAction;
        public Action<bool> setStateTempAction;
        public Action<bool, float> overrideDataAction;
        public Action<List<Color>> setColorAction;
        public Action stopEffectAction;
        public string overrideName;
        public int priorityLevel;


        public DisplayLayoutElementIdentifierSerializables Serializables = new DisplayLayoutElementIdentifierSerializables();
    }
    
    /**
    * Contain all required data to identify certain settings inside a profile
    */
    [Serializable]
    public class DisplayLayoutElementIdentifierSerializables
    {
        public SimDeviceType SimDeviceType;
        [FormerlySerializedAs("GameDataIdentifier")] public List<GameDataIdentifier> GameDataIdentifiers;
 
        public DisplayLayoutElementType DisplayLayoutElementType;
        public string name;

        /*
         * Losely based on DisplayLayoutElementType.
         * To Determine if some data is on or off
         */
        public bool state;
        public bool tempState;
        public List<Color> Color = new List<Color>();

        /// <summary>
        /// Two records match when the device type, the first game data identifier and the element
        /// type agree; name, states, colors and any further identifiers are ignored. Both
        /// identifier lists must hold at least one entry, because index 0 is read without a check.
        /// </summary>
        public bool Compare(DisplayLayoutElementIdentifierSerializables serializablesToCompare)
        {
            if (SimDeviceType != serializablesToCompare.SimDeviceType)
                return false;

            var temp1 = GameDataIdentifiers[0];
            var temp2 = serializablesToCompare.GameDataIdentifiers[0];
            if (!(temp1 == temp2))
                return false;
            
            if (!(DisplayLayoutElementType == serializablesToCompare.DisplayLayoutElementType))
                return false;

            return true;
        }
    }
}
