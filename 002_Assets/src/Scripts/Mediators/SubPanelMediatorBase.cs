/*
 * Abstract base for sub-panel mediators. It holds the panel object and requires disable, init and
 * saved-settings hooks, while the enable hook is optional.
 */
using UnityEngine;

namespace Mediators
{
    public abstract class SubPanelMediatorBase
    {
        [SerializeField]
        public GameObject subPanel;

        public abstract void OnSubPanelDisable();

        public virtual void OnSubPanelEnable() { }
        
        public abstract void Init();
        
        public abstract void GetSavedSettings();
    }
}
