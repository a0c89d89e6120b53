using System.Linq;
using MenuHandling.DialogBoxes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RaceHub.Tests.UI
{
    /// <summary>The dialogs open in the running program as the user meets them: found by their title where the dialog box handler
    /// opens them, answered by a click on a button by its text or on the check box.</summary>
    internal static class OpenDialogs
    {
        /// <summary>The open dialog of the title (its frame's name ends with it, quoted), or null.</summary>
        public static GameObject Find(string title)
        {
            // Only active dialogs count, so a closed dialog left under the spawn location is not
            // found.
            foreach (Transform dialog in DialogBoxHandler.GetDialogBoxConfirmationSpawnLocation())
                if (dialog.gameObject.activeSelf && dialog.gameObject.name.EndsWith($"'{title}'")) return dialog.gameObject;
            return null;
        }

        /// <summary>
        /// Single throws when no button or more than one has that text, so a missing or repeated
        /// label fails the test.
        /// </summary>
        public static void Click(GameObject dialog, string button) =>
            Click(dialog.GetComponentsInChildren<ButtonSerializedValues>().Single(b => b.buttonText.text == button).GetComponent<Button>());

        public static void ClickCheckBox(GameObject dialog) => Click(dialog.GetComponentInChildren<ToggleButtonHandler>().button);

        private static void Click(Button button) => button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
    }
}
