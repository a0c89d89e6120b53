/*
 * Tracks a string data value against an ordered list of strings and tells registered callbacks
 * whether each change moved forward or backward in that list. Strings in stringsAlwaysFalse send
 * false on every update. Strings that are in neither list are stored but otherwise ignored.
 * GetStringProgressionState returns the same direction as a query and updates the stored index
 * when it finds a change.
 */
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Display
{
    public class DisplayLayoutElementStringProgression : DisplayLayoutElementBase
    {
        [SerializeField] private int currentStringIndex = 0;
        private string currentString;
        /// <summary>
        /// Holds whether the last index change went to a later entry.
        /// </summary>
        [SerializeField] private bool newIndexHigherOrEquals = false;
        
        [SerializeField] private List<string> stringProgression;
        [SerializeField] private List<string> stringsAlwaysFalse;

        private List<Action<bool>> stringIndexChangedActions = new List<Action<bool>>();
        
        protected override void DataUpdated()
        {
            currentString = GameDataMediator.GetGameDataString(data[0]);
            if (stringsAlwaysFalse.Contains(currentString))
            {
                // Sent on every update while the string stays in this list, not only when it first
                // arrives.
                ActionUtil.RunActionListWithArguments(stringIndexChangedActions, false);
                return;
            }
            if (stringProgression.Contains(currentString))
            {
                int newIndex = stringProgression.IndexOf(currentString);
                if (newIndex == currentStringIndex)
                {
                    return;
                }
                // Equal indices have already returned above, so this is true only for a strictly
                // later entry. With ["N","1","2"], going from index 1 to "2" sends true, and going
                // from "2" to "N" sends false.
                newIndexHigherOrEquals = newIndex > currentStringIndex;
                // Callbacks run before currentStringIndex changes.
                ActionUtil.RunActionListWithArguments(stringIndexChangedActions, newIndexHigherOrEquals);
                currentStringIndex = newIndex;
                currentString = stringProgression[currentStringIndex];
            }
        }

        protected override void Setup()
        {
            // The first entry is the assumed start, so a first data value equal to it sends
            // nothing.
            currentStringIndex = 0;
        }

        public void AddStringIndexChangedAction(Action<bool> action)
        {
            stringIndexChangedActions.Add(action);
        }

        // For lookups
        public string GetCurrentString()
        {
            return currentString;
        }

        // Gets the string progression state.
        // Therefore you do not even have to add a DisplayLayoutElementStringProgressionState if you already have a stringProgression
        public bool GetStringProgressionState()
        {
            // Strings that are in neither list, including ones stored by DataUpdated, give false.
            if (stringsAlwaysFalse.Contains(currentString))
            {
                return false;
            }
            if (stringProgression.Contains(currentString))
            {
                int newIndex = stringProgression.IndexOf(currentString);
                // Normally DataUpdated has already aligned the index, so this returns the
                // direction of the last change; otherwise the change is applied here without
                // running the callbacks.
                if (newIndex == currentStringIndex)
                {
                    return newIndexHigherOrEquals;
                }
                newIndexHigherOrEquals = newIndex > currentStringIndex;
                currentStringIndex = newIndex;
                currentString = stringProgression[currentStringIndex];
                return newIndexHigherOrEquals;
            }
            return false;
        }
    }
}
