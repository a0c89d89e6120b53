using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RaceHub.Start
{
    /// <summary>
    /// Prints the warning that a page shows, as the dialog printer prints a notification: the texts that WarningUIHandlerGen2
    /// publishes on the UI bus for the page's warning control (its title and sub-texts, then the error id), once each time
    /// they change while the warning is visible (`Warning: FLT_OVERTEMP (error id 0)`).
    /// </summary>
    public class WarningPrinter : MonoBehaviour
    {
        public UIIdentifier identifier;
        private string _shown;

        private void Start()
        {
            UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(identifier), state =>
            {
                var texts = state.GetState<List<string>>();
                if (texts == null || texts.Count == 0 || state.GetVisible(0) == false) return;
                string shown = string.Join(" ", texts.SkipLast(1).Where(t => t != UIDataState.NullString)) + $" (error id {texts[^1]})";
                if (shown == _shown) return;
                _shown = shown;
                Debug.Log("Warning: " + shown);
            });
        }
    }
}
