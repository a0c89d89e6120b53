/*
 * Connects a handbrake's single response-curve graph to the current device and its saved profile.
 * Init wires the graph editor's edit callbacks, the map toggle and the master mediator's panel and
 * device events, and live input reaches the graph only while the panel is enabled. Each edit step
 * sends the curve to the device's analog service, and settings are saved once an edit ends.
 * GetSavedSettings restores the toggle state and graph points from the current profile, falling
 * back to the default profile for the toggle.
 */
using System.Collections.Generic;
using AwesomeCharts;
using Mediators.Handlers.Pedals;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.XML.Handbrake;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;

namespace Mediators.Handbrake
{
    [System.Serializable]
    public class MediatorHandbrakeMap : SubPanelMediatorBase
    {
        // ================================
        // Data Handling

        [SerializeField] 
        private PedalMapDataHandler handbrakeMapDataHandler;

        // ================================
        // Pedal Map Enable/Disable
        
        [SerializeField]
        private ToggleButtonHandler toggleButton;
        
        /// <summary>
        /// Its enabled flag is set to the inverse of the map toggle, so whatever this group applies
        /// is active only while the map is off.
        /// </summary>
        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField] 
        private ButtonColorHandler buttonColorHandlerGraphEditorPoints;
        
        // ================================
        // Getter/Setter

        public bool pedalMapsToggleState;

        // ================================
        // Virtual
        
        public override void Init()
        {
            if (handbrakeMapDataHandler != null)
            {
                // The handbrake's curve lives in the Throttle pin slot; the data handler passes
                // this pin back through the edit callback, where it indexes AnalogPins.
                handbrakeMapDataHandler.Init(PedalPin.Throttle);
                handbrakeMapDataHandler.AddPedalEditedAction(SetResponseCurveInBackend);
                handbrakeMapDataHandler.AddPedalEditedEndAction(OnPedalMapEditEnd);
                // The map starts disabled until GetSavedSettings or the toggle sets the stored
                // state.
                handbrakeMapDataHandler.SetPedalMapEnabledState(false);
                handbrakeMapDataHandler.SetButtonColorHandlerInGraphEditor(buttonColorHandlerGraphEditorPoints);
            }

            MediatorHandbrakeMaster.AddPanelEnableAction(OnPanelEnable);
            MediatorHandbrakeMaster.AddPanelDisableAction(OnPanelDisable);
            MediatorHandbrakeMaster.AddDevicePropertyChangedAction(OnNewDeviceArgsEvent);

            toggleButton.AddToToggleButtonDelegate(OnPedalMapsToggleClicked);
        }

        private void OnPanelEnable()
        {
            // Paired with the removal in OnPanelDisable, so input updates reach the graph only
            // while the panel is shown.
            MediatorHandbrakeMaster.AddInputHolderChangedAction(OnNewPedalInputEvent);
        }

        private void OnPanelDisable()
        {
            MediatorHandbrakeMaster.RemoveInputHolderChangedAction(OnNewPedalInputEvent);
        }

        public override void OnSubPanelDisable()
        {
            if (MediatorHandbrakeMaster.HandbrakeFound == false) return;
        }

        public override void GetSavedSettings()
        {
            if (!MediatorHandbrakeMaster.HandbrakeFound) return;

            // The profile is looked up by the handbrake's current profile GUID; a missing profile
            // falls back to the handbrake's default one.
            RenroTorHandbrakeProfileXML profileXml = HandbrakeProfileManager.GetProfile(MediatorHandbrakeMaster.CurrentHandbrake.currentProfileGuid);


            if (profileXml == null)
                profileXml = HandbrakeProfileManager.GetDefaultProfileForHandbrake(MediatorHandbrakeMaster.CurrentHandbrake);

            toggleButton.SetButtonState(profileXml.pedalMapToggleState, true);

            SetPedalMapsEnabledStateInUI(profileXml.pedalMapToggleState);

            ApplyCurrentPedalProfileToPedalMapGraph();
        }
        
        private void OnNewPedalInputEvent(PedalInputHolder[] inputHolders)
        {
            // Only the first holder is read, and its deadzone and response curve drive the graph's
            // input display.
            var eventArgs = inputHolders[0];
            handbrakeMapDataHandler.SetInputData(eventArgs.deadzone, eventArgs.responseCurve);
        }

        private void OnNewDeviceArgsEvent(DevicePropertyEventArgs args)
        {
        }

        private void SetUIClutchState(bool state)
        {
        }

        // ================================
        // Map
        
        // Called from graph editor script
        public void SetResponseCurveInBackend(ushort[] output, PedalPin pedalPin)
        {
            RenroTorHandbrake handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            if(handbrake == null) return;

            int index = (int)pedalPin;
            // Stores the graph's current points on the analog pin settings alongside the firmware
            // curve sent on the next line.
            handbrake.analogSettings.AnalogPins[index].responseCurveUiData = GetLineChartEntries(pedalPin);
            
            // Runs on every edit step, so the device follows the curve while it is being dragged.
            handbrake.analogService.SetFullResponseCurveWithAction(index, output, true);
        }

        private void OnPedalMapEditEnd(PedalPin pedalPin)
        {
            if(MediatorHandbrakeMaster.HandbrakeFound == false) return;
            // Saving waits for the end of an edit rather than happening on each step.
            MediatorHandbrakeMaster.SaveSettingsToCurrentHandbrake(-1f);
        }

        public List<LineEntry> GetLineChartEntries(PedalPin pedalPin)
        {
            // Returns the single graph's entries whatever pin is passed.
            return handbrakeMapDataHandler.GetLineChartEntries();
        }

        public void SetLineChartEntries(PedalPin pedalPin, List<LineEntry> entries)
        {
            handbrakeMapDataHandler.SetLineChartEntries(entries);
            // Validation runs after the new points are loaded, so the editor's values are checked
            // against the replaced entries.
            handbrakeMapDataHandler.ValidateGraphEditorValues();
        }

        private void ApplyCurrentPedalProfileToPedalMapGraph()
        {
            // Unlike GetSavedSettings there is no default fallback here, so a missing profile
            // leaves the graph points unchanged.
            RenroTorHandbrakeProfileXML profileXml = HandbrakeProfileManager.GetProfile(MediatorHandbrakeMaster.CurrentHandbrake.currentProfileGuid);

            if (profileXml == null) return;
            
            // The handbrake profile keeps its map points in brakeMapData.
            SetLineCharEntriesFromXmlData(PedalPin.Throttle, profileXml.brakeMapData);
        }

        private void SetLineCharEntriesFromXmlData(PedalPin pin, PedalMapDataXML axisXMLData)
        {
            List<LineEntry> lineEntries = axisXMLData.GetLineEntries();
            SetLineChartEntries(pin, lineEntries);
        }

        public ushort[] GetPedalMapDataFromUiData(List<LineEntry> lineEntries, int pedalMapDataCount)
        {
            // Converts the graph points into pedalMapDataCount firmware values through the data
            // handler.
            return handbrakeMapDataHandler.GetFirmwareDataFromUiData(lineEntries, pedalMapDataCount);
        }

        // ================================
        // UI
        
        // Map toggle button
        private void OnPedalMapsToggleClicked(bool state)
        {
            if(MediatorHandbrakeMaster.HandbrakeFound == false) return;
            
            // The UI and device are updated first, then the save goes through the master mediator.
            SetPedalMapsEnabledStateInUI(state);
            SetPedalMapsEnabledStateInBackend(state);
            MediatorHandbrakeMaster.SaveSettingsToCurrentHandbrakeAfterDummyCommand();
        }
        
        private void SetPedalMapsEnabledStateInBackend(bool state)
        {
            // The active state is set on analog pin 0 of the current handbrake.
            MediatorHandbrakeMaster.CurrentHandbrake.analogService.SetResponseCurveActiveState(0, state);
        }

        private void SetPedalMapsEnabledStateInUI(bool state)
        {
            handbrakeMapDataHandler.SetPedalMapEnabledState(state);
            
            canvasGroup.enabled = !state;
        }

        public bool GetPedalMapsToggleState()
        {
            // The state is read from the button itself, not from the pedalMapsToggleState field.
            return toggleButton.GetButtonState();
        }
    }
}
