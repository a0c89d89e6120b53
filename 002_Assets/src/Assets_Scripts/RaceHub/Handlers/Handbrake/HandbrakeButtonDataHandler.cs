/*
 * Forwards a handbrake input sample to a toggle button, shown as on only when the sample's button
 * field equals 1.
 */
using System;
using Race_Hub_Scripts.MelteNo.DataObjects;
using UnityEngine;
using static Mediators.Handbrake.MediatorHandbrakeMaster;

namespace Handlers.Handbrake
{
    [Serializable] public class HandbrakeButtonDataHandler
    {
        [SerializeField] private ToggleButtonHandler buttonHandler;
         
        public void SetInputData(HandbrakeInputHolder inputHolder)
        {
            buttonHandler.SetButtonState(inputHolder.button == 1, false);
        }
    }
}
