using MenuHandling.DialogBoxes;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace UI.Button
{
    /// <summary>
    /// This handles spawning an info dialog when the button this component is attached to is pressed
    /// </summary>
    public class ButtonInfoDialogHandler : MonoBehaviour
    {
        [SerializeField] private LocalizedString infoTitle;
        [SerializeField] private LocalizedString infoMessage;

        [SerializeField] private UnityEngine.UI.Button button;
        
        
        private void Start()
        {
            // Subscribed once in Start and never removed; the inspector-assigned button must be
            // set, or this throws.
            button.onClick.AddListener(OnInfoButtonPress);
        }

        private void OnInfoButtonPress()
        {
            // Both callbacks are null, so this component attaches no action to the dialog's
            // responses.
            DialogBoxHandler.SpawnConfirmationDialog(infoTitle, infoMessage, null, null, DialogBoxQueuePriority.Default);
        }
    }
}
