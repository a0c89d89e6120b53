/*
 * Registers panel enable and disable callbacks with the pedals master during Init, but those
 * callbacks and the sub-panel and settings hooks are all empty, so enabling, disabling or loading
 * settings does nothing here.
 */
using System;

namespace Mediators.Pedals
{
    [Serializable]
    public class MediatorShowroom : SubPanelMediatorBase
    {
        public override void Init()
        {
            MediatorPedalsMaster.AddPanelEnableAction(OnPanelEnable);
            MediatorPedalsMaster.AddPanelDisableAction(OnPanelDisable);
        }

        public void OnPanelEnable()
        {
         
        }

        public void OnPanelDisable()
        {
         
        }

        public override void OnSubPanelEnable()
        {
         
        }

        public override void OnSubPanelDisable()
        {
         
        }

        public override void GetSavedSettings()
        {
         
        }
    }
}
