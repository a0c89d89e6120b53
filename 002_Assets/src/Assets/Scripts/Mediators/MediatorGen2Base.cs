/*
 * Queues deferred backend calls. RunBackEndActionWhenPossible wraps a return object and a value in
 * a closure paired with a timeout. HandleReturnObjectActionList polls each queued closure and
 * removes it once it runs. It also removes a closure whose time runs out, and logs an error when
 * that happens.
 */
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mediators
{
    public class MediatorGen2Base : SingletonMonoBehaviour<MediatorGen2Base>
    {
        /// <summary>
        /// Each entry pairs a closure with its remaining seconds. The closure returns true once it
        /// has invoked the backend action.
        /// </summary>
        private List<SerializableKeyValuePair<Func<bool>, float>> returnObjectActionList = new List<SerializableKeyValuePair<Func<bool>, float>>();

        private void LateUpdate()
        {
        }

        private void HandleReturnObjectActionList()
        {
            if (returnObjectActionList.Count > 0)
            {
                // The loop walks a copy of the list, so removing entries inside the loop does not
                // break the enumeration.
                foreach (var actionValue in returnObjectActionList.ToList())
                {
                    if (actionValue.Key())
                    {
                        returnObjectActionList.Remove(actionValue);
                        continue;
                    }
                    else
                    {
                        // Each pass that finds the action still unavailable takes the last frame's
                        // duration off the remaining seconds.
                        actionValue.Value -= Time.deltaTime;
                        if (actionValue.Value <= 0)
                        {
                            returnObjectActionList.Remove(actionValue);
                            ErrorInformer.AddErrorWithTrace("Couldn't get returnObject or associated action within time limit, are we adding it way too early?");
                        }
                    }
                }
            }
        }

        protected void RunBackEndActionWhenPossible<T, K>(DataHandlerGen2.DataHandlerGen2ReturnObject<T, K> returnObject, T value, float timeOut = 5f) where K : DataHandlerGen2.DataConverterBase
        {
            // Timeouts below one second are raised to one, so 0.2 becomes 1.
            if (timeOut < 1)
            {
                timeOut = 1;
            }

            returnObjectActionList.Add(new SerializableKeyValuePair<Func<bool>, float>(() =>
            {
                // Returning false leaves the entry queued until either the backend action appears
                // or the timeout expires.
                if (returnObject == null || returnObject?.backendAction == null)
                {
                    return false;
                }
                returnObject.backendAction(value);
                return true;
            }, timeOut));
        }

    }
}
