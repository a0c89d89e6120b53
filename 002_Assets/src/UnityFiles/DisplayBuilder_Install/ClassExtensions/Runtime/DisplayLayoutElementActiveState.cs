/*
 * Turns a list of GameObjects on or off from game data. With lookEveryFrame set, DataUpdated
 * recomputes the state on every update. If getBoolFromFloat is also set, the state comes from the
 * first identifier's float compared against floatLimit; otherwise any true bool identifier turns
 * it on. With both flags off, Setup subscribes to each bool identifier instead. OnEnable applies
 * defaultDesiredState, and every path goes through SetActiveState.
 */
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using System;
using System.Collections.Generic;
using UnityEngine;
using MyBox;

namespace Display
{
    public class DisplayLayoutElementActiveState : DisplayLayoutElementBase //Overridden effect for DisplayLayoutelementWarpping
    {
        [SerializeField] private List<GameObject> objectsToSetStateOn;
        [SerializeField] private bool defaultDesiredState = true;
        [SerializeField] private bool getBoolFromFloat = false;
        /// <summary>
        /// The state is true only when the value is strictly greater than this limit, so a limit of
        /// 0.5 and a value of 0.5 give false.
        /// </summary>
        [ConditionalField(nameof(getBoolFromFloat))][SerializeField] private float floatLimit;
        [SerializeField] private bool onlyRunIfGameIsRunning = true;
        [SerializeField] private bool InvertState;
        [SerializeField] private bool lookEveryFrame;

        #region Overrides
        private void OnEnable()
        {
            // ignoreConstraints lets the default state be applied even while no game is connected.
            SetActiveState(defaultDesiredState, true);
        }

        protected override void DataUpdated() //Is called every time an update data subcription is submitted to a gamedata
        {
            if (lookEveryFrame)
            {
                bool state = false;
                if (getBoolFromFloat)
                {
                    foreach (GameDataWrapper.GameDataIdentifier identifier in data) //Bool will use a float converted into a bool
                    {
                        // The break means only the first identifier is read: with floatLimit 10
                        // and values 12 then 3, the state is true.
                        state = GameDataMediator.GetGameDataFloat(identifier) > floatLimit;
                        break;
                    }
                }
                else
                {
                    foreach (GameDataWrapper.GameDataIdentifier identifier in data) //Check every incoming gamedata state
                    {
                        // One true identifier is enough; if data is empty, the state stays false.
                        if (GameDataMediator.GetGameDataBool(identifier))
                        {
                            state = true;
                            break;
                        }
                    }
                }
                SetActiveState(state);
            }
        }

        protected override void Setup()
        {
            // Each subscription callback sets the state from its own identifier alone, so with
            // several identifiers the latest notification wins rather than any of them.
            if (lookEveryFrame == false && getBoolFromFloat == false)
            {
                foreach (GameDataWrapper.GameDataIdentifier identifier in data)
                {
                    GameDataMediator.AddSubscriptionToGameDataHandler<bool>(identifier, (state) => //Subscribe to every option in this case
                    {
                        SetActiveState(state);
                    });
                }
            }
        }
        #endregion

        private void SetActiveState(bool state, bool ignoreConstraints = false)
        {
            if (GlobalData.ConnectionInfo != ConnectionState.Connected && onlyRunIfGameIsRunning && !ignoreConstraints) return;
            // Inversion happens after the connection check and also applies to the OnEnable
            // default.
            if (InvertState) state = !state;
            foreach (GameObject objectToSetState in objectsToSetStateOn)
            {
                if (objectToSetState == null || gameObject == null) //Just to be sure a weird bug don't occur if the object doesn't exist
                {
                    Debug.LogWarning($"Object to set active state on doesn't exist, or the object with this script on it doesn't exist. Check that the object hasn't been deleted, or that you don't have an empty reference in your layout.");
                    // Returning here leaves every object after the missing one in its previous
                    // state.
                    return;
                }
                objectToSetState.SetActive(state);
            }
        }
    }
}
