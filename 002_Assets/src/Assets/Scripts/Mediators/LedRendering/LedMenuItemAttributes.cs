/*
 * Data record for one LED menu entry, filled from an effect identifier by LedMediatorCarAssists
 * and passed to the prefab handler to build toggles and demos.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.MelteNo;
using UnityEngine;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

namespace Mediators.LedRendering
{
    using Display = global::Display;
    [Serializable]
    public class LedMenuItemAttributes
    {
        public string title;
        public GameDataWrapper.GameDataIdentifier gameDataIdentifier;

        public SimDeviceType SimDeviceType;
        public Display.DisplayLayoutElementType DisplayLayoutElementType;

        /// <summary>
        /// Starts with one black entry, so the six-colour cycling always has a colour to repeat.
        /// </summary>
        public List<Color> ItemColor = new List<Color>() { Color.black };
        public Action<bool> itemStateAction;
        public Action<bool> itemTempStateAction;
        public Action<bool, float> showDemo;
        public Action<FIA_Flags> showDemoFlagLights;
        public bool State;
        public int priorityLevel;
    }
}
