/*
 * Works out whether a shift indicator should be lit. The handler waits for the GameDataMediator
 * singleton, then tracks which sim is running and whether that sim's LED table marks the OSP entry
 * as available. When a real sim is running and provides it, the game's own OptimalShiftPoint value
 * is returned. Otherwise the indicator is derived: normalized RPM must reach a threshold (0.96
 * with no wheel, or the wheel's max blink value), and the current gear must be below the max gear.
 */
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SteeringWheel;
using ServicesAndManagers;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.CustomGameDataHandlers
{
    public class GameDataHandlerBoolOsp : GameDataHandlerBool
    {
        private Sim_ID simId; 
        
        private bool simIsRunning;

        /// <summary>
        /// This keeps its last value after the sim stops, but it is only read together with
        /// simIsRunning.
        /// </summary>
        private bool dataAvailableFromGame;
        
        public GameDataHandlerBoolOsp()
        {
            // Setup waits until GameDataMediator has an instance, so the subscription and the
            // first lookup happen in that order.
            SingletonMonoBehaviour<GameDataMediator>.RunActionWhenInstanceExists(Initialize);
        }

        private void Initialize()
        {
            GlobalData.SimRunningChangedEvent += GlobalDataOnSimRunningChangedEvent;
            // Runs the handler once with the current sim so the state is correct before any change
            // event fires.
            GlobalDataOnSimRunningChangedEvent(this, GlobalData.SimRunning);
        }

        private void GlobalDataOnSimRunningChangedEvent(object sender, Sim_ID e)
        {
            simId = e;
            SetSimIsRunning();
            
            if (!simIsRunning)
            {
                return;
            }
            
            var ledDictionary = AvailableData.GetLEDDictionary()[GlobalData.SimRunning];
            dataAvailableFromGame = ledDictionary[LED_EventNew.OSP] != TemporaryObjects.availableNew.notavailable;

        }
        private void SetSimIsRunning()
        {
            // None and Test both count as no sim running, so derived values are used for them.
            simIsRunning = simId != Sim_ID.None && simId != Sim_ID.Test;
        }
        
        public override bool GetUIFriendlyGameData()
        {
            if (simIsRunning && dataAvailableFromGame)
            {
                return GameDataMediator.GetGameDataBool(GameDataIdentifier.OptimalShiftPoint);
            }
            if (MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() == null)
            {
                return GetFallbackGameData();
            }
            
            return GetSteeringWheelGameData();

        }

        private static bool GetSteeringWheelGameData()
        {
            // The null-forgiving operator relies on GetUIFriendlyGameData having already checked
            // that a wheel exists.
            float maxBlinkValue = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel()!.LedDataHolder.GetMaxBlinkValueForCurrentControlMode();
            var maxGearDouble = GameDataMediator.GetGameDataFloat(GameDataIdentifier.GearMax);
            var currentGearDouble = GameDataMediator.GetGameDataFloat(GameDataIdentifier.Gear);
            bool shouldDisplay = false;

            float torqueSetting;
            // Preset and None modes compare against RpmNormalized, and any other mode uses
            // RpmOriginalNormalized.
            switch (Mediators.LedRendering.LedMediatorSteeringWheel.RpmLedControlMode)
            {
                case RpmLedControlMode.Preset:
                case RpmLedControlMode.None: 
                    torqueSetting = GameDataMediator.GetGameDataFloat(GameDataIdentifier.RpmNormalized);
                    break;
                default: 
                    torqueSetting = GameDataMediator.GetGameDataFloat(GameDataIdentifier.RpmOriginalNormalized);
                    break;
            }
            if (torqueSetting >= maxBlinkValue)
            {
                // A max gear of 0 lifts the gear check, so the light shows in any gear. With max
                // 6, it stays off in 6th.
                if (currentGearDouble < maxGearDouble || maxGearDouble == 0)
                {
                    shouldDisplay = true;
                }
            }
            return shouldDisplay;
        }
        private static bool GetFallbackGameData()
        {
            var maxGearDouble = GameDataMediator.GetGameDataFloat(GameDataIdentifier.GearMax);
            var currentGearDouble = GameDataMediator.GetGameDataFloat(GameDataIdentifier.Gear);
            bool shouldDisplay = false;
            var torqueSetting = GameDataMediator.GetGameDataFloat(GameDataIdentifier.RpmNormalized);
            
            // Fixed threshold: 0.95 stays off and 0.96 lights.
            if (torqueSetting >= 0.96f)
            {
                if (currentGearDouble < maxGearDouble || maxGearDouble == 0)
                {
                    shouldDisplay = true;
                }
            }
            return shouldDisplay;
        }
    }
}
