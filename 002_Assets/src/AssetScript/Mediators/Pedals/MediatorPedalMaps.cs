/*
 * Connects the pedal response-curve graph editors to the current pedal. Edits in a graph are
 * pushed to the pedal's analog service and saved when the edit ends. While the pedals panel is
 * shown, live deadzone and curve input is fed back into the graphs. Saved profiles restore both
 * the graphs and the on/off toggle. Graph handlers are looked up by position, so listPedalMaps
 * must be ordered to match the PedalPin values and the input holder array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AwesomeCharts;
using Mediators.Handlers.Pedals;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using UnityEngine.UI;

namespace Mediators.Pedals
{

    [Serializable]
    public class MediatorPedalMaps : SubPanelMediatorBase
    {

        /// <summary>
        /// Order matters here: entries are indexed by (int)PedalPin and by input holder position,
        /// and Init is the only place that skips null handlers.
        /// </summary>
        [SerializeField] List<SerializableKeyValuePair<PedalPin, PedalMapDataHandler>> listPedalMaps;
        [SerializeField] ToggleButtonHandler toggleButton;
				
        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private ButtonColorHandler buttonColorHandlerGraphEditorPoints;


        public bool pedalMapsToggleState;

        public override void Init()
        {
	        foreach (SerializableKeyValuePair<PedalPin, PedalMapDataHandler> kvp in listPedalMaps)
	        {
		        PedalMapDataHandler graphEditor = kvp.Value;
		        if (graphEditor == null)
		        {
					continue;
		        }
                
		        // Each handler learns its pin, reports every edit to SetResponseCurveInBackend and
		        // the end of an edit to OnPedalMapEditEnd, and starts disabled until saved
		        // settings or the toggle switch it on.
		        graphEditor.Init(kvp.Key);
                
		        graphEditor.AddPedalEditedAction(SetResponseCurveInBackend);
		        graphEditor.AddPedalEditedEndAction(OnPedalMapEditEnd);
		        graphEditor.SetPedalMapEnabledState(false);
		        graphEditor.SetButtonColorHandlerInGraphEditor(buttonColorHandlerGraphEditorPoints);
	        }

	        MediatorPedalsMaster.AddPanelEnableAction(OnPanelEnable);
			MediatorPedalsMaster.AddPanelDisableAction(OnPanelDisable);
	        
	        MediatorPedalsMaster.AddDeviceArgsChangedAction(OnNewDeviceArgsEvent);
				
	        toggleButton.AddToToggleButtonDelegate(OnPedalMapsToggleClicked);
        }

        /// <summary>
        /// Live input updates are subscribed only while the pedals panel is enabled and are removed
        /// in OnPanelDisable, so hidden graphs do not follow input.
        /// </summary>
        private void OnPanelEnable()
        {
	        MediatorPedalsMaster.AddInputHolderChangedAction(OnNewPedalInputEvent);
        }

        private void OnPanelDisable()
        {
	        MediatorPedalsMaster.RemoveInputHolderChangedAction(OnNewPedalInputEvent);
        }

        public override void OnSubPanelDisable()
		{
		}


		public override void GetSavedSettings()
		{
			SetUIClutchState(MediatorPedalsMaster.CurrentPedal.ClutchConnected);

			if (!MediatorPedalsMaster.pedalFound)
				return;
			
			// Falls back to the pedal's default profile when its stored guid has no profile, so
			// the toggle still gets a state; the graph step below uses only the stored profile and
			// leaves the graphs unchanged when it is missing.
			RenroTorPedalProfileXML profile = PedalProfileManager.GetProfile(MediatorPedalsMaster.CurrentPedal.currentProfileGuid) ?? PedalProfileManager.GetDefaultProfileForPedal(MediatorPedalsMaster.CurrentPedal);
			toggleButton.SetButtonState(profile.pedalMapToggleState, true);
					
			SetPedalMapsEnabledStateInUI(profile.pedalMapToggleState);

			ApplyCurrentPedalProfileToPedalMapGraph();
		}


        void OnNewPedalInputEvent(PedalInputHolder[] inputHolders)
        {
	        // Holder i updates listPedalMaps[i], so the holder array must not be longer than the
	        // list.
	        for (int i = 0; i < inputHolders.Length; i++)
	        {
		        PedalInputHolder holder = inputHolders[i];
		        listPedalMaps[i].Value.SetInputData(holder.deadzone, holder.responseCurve);
	        }
        }
        
        void OnNewDeviceArgsEvent(DevicePropertyEventArgs args)
        {
	        if (MediatorPedalsMaster.CurrentPedal == null)
		        return;
	        
	        // Only clutch-connection changes matter here; they show or hide the clutch graph.
	        if (args.property != DevicePropertyEventType.ClutchConnection)
		        return;
				
	        SetUIClutchState(MediatorPedalsMaster.CurrentPedal.ClutchConnected);
        }

        void SetUIClutchState(bool state)
        {
	        listPedalMaps.First(x => x.Key == PedalPin.Clutch).Value.gameObject.SetActive(state);
        }
        

        public void SetResponseCurveInBackend(ushort[] output, PedalPin pedalPin)
		{
			RenroTorPedal pedal = MediatorPedalsMaster.CurrentPedal;
			if (pedal == null)
				return;
			
			int intPin = (int) pedalPin;
			// The UI line entries are stored on the pin's analog settings before the firmware
			// curve is sent, so the pedal settings hold the graph points alongside the output
			// curve.
			pedal.analogSettings.AnalogPins[intPin].responseCurveUiData = GetLineChartEntries(pedalPin);
			
			pedal.analogService.SetFullResponseCurveWithAction(intPin, output, true);
		}

		private void OnPedalMapEditEnd(PedalPin pedalPin)
		{
			if (!MediatorPedalsMaster.pedalFound)
				return;
			
			// Saving happens once per finished edit, while SetResponseCurveInBackend runs for each
			// edit step.
			MediatorPedalsMaster.SaveSettingsToCurrentPedal(-1f);
		}

		public List<LineEntry> GetLineChartEntries(PedalPin pedalPin)
		{
			return listPedalMaps[(int) pedalPin].Value.GetLineChartEntries();
		}
		
		public void SetLineChartEntries(PedalPin pedalPin, List<LineEntry> entries)
		{
			PedalMapDataHandler iPedalMap = listPedalMaps[(int) pedalPin].Value;
			iPedalMap.SetLineChartEntries(entries);
			iPedalMap.ValidateGraphEditorValues();
		}

		private void ApplyCurrentPedalProfileToPedalMapGraph()
		{
			RenroTorPedalProfileXML pedalProfile = PedalProfileManager.GetProfile(MediatorPedalsMaster.CurrentPedal.currentProfileGuid);
			if (pedalProfile == null)
				return;
			
			SetLineCharEntriesFromXmlData(PedalPin.Throttle, pedalProfile.throttleMapData);
			SetLineCharEntriesFromXmlData(PedalPin.Brake, pedalProfile.brakeMapData);
			SetLineCharEntriesFromXmlData(PedalPin.Clutch, pedalProfile.clutchMapData);
		}

		private void SetLineCharEntriesFromXmlData(PedalPin pin, PedalMapDataXML axisXMLData)
		{
			List<LineEntry> lineEntries = axisXMLData.GetLineEntries();
			SetLineChartEntries(pin, lineEntries);
		}

		public ushort[] GetPedalMapDataFromUiData(List<LineEntry> lineEntries, int pedalMapDataCount)
		{
			// Conversion goes through the first handler whatever pin the entries belong to, so
			// listPedalMaps[0] must be non-null.
			return listPedalMaps[0].Value.GetFirmwareDataFromUiData(lineEntries, pedalMapDataCount);
		}

        private void OnPedalMapsToggleClicked(bool state)
        {
            if (!MediatorPedalsMaster.pedalFound)
	            return;

			// The UI is switched before the backend and the settings are saved last; with no pedal
			// found the click is ignored here.
			SetPedalMapsEnabledStateInUI(state);
			SetPedalMapsEnabledStateInBackend(state);

			MediatorPedalsMaster.SaveSettingsToCurrentPedalAfterDummyCommand();
        }
		
		private void SetPedalMapsEnabledStateInBackend(bool state)
        {
	        // Every PedalPin value is switched, including the clutch when it is not connected.
	        foreach (PedalPin pin in Enum.GetValues(typeof(PedalPin)))
	        {
		        MediatorPedalsMaster.CurrentPedal.analogService.SetResponseCurveActiveState((int) pin, state);
	        }
        }

        private void SetPedalMapsEnabledStateInUI(bool state)
        {
	        foreach (SerializableKeyValuePair<PedalPin, PedalMapDataHandler> kvp in listPedalMaps)
	        {
                PedalMapDataHandler pedalMap = kvp.Value;
                
                if (pedalMap == null)
	                continue;
                
                pedalMap.SetPedalMapEnabledState(state);
	        }
	        
            // A CanvasGroup applies its settings only while enabled, so they take effect while the
            // maps are off and are lifted while the maps are on.
            canvasGroup.enabled = !state;
        }

		public bool GetPedalMapsToggleState()
		{
			// Reads the button's current state, not the pedalMapsToggleState field.
			return toggleButton.GetButtonState();
		}
    }
}
