/*
 * Serves as the base for display elements driven by one game data identifier: Start calls Setup
 * once and Update calls DataUpdated every frame. Subclasses override these methods; the base
 * DataUpdated logs an error every frame, and SetColor only warns.
 */
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

namespace Display
{
    public class TweenLayoutElementBase : MonoBehaviour
    {
        [SearchableEnum] [SerializeField] protected GameDataIdentifier data;

        private void Start()
        {
            Setup();
        }

        private void Update()
        {
            DataUpdated();
        }
        
        protected virtual void DataUpdated()
        {
            Debug.LogError("Display Layout Element base data updated implementation called. Did you forget to override?");
        }

        protected virtual void Setup()
        {
            
        }

        public virtual void SetColor(Color color)
        {
            Debug.LogWarning("Display Layout Element - attempted to set color, but this element has no SetColor implementation.");
            return;
        }
    }
}
