using ServicesAndManagers;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.UI
{
    // Dialog boxes wait in one queue: the highest priority opens first, the next only when the open one is closed.
    [Collection("Engine")]
    public class DialogBoxQueueTests
    {
        [Fact]
        public void TheHighestPriorityDialogOpensFirstAndTheNextWhenItCloses()
        {
            // Reset at both ends, so no queued dialog or open flag left by another test in the
            // Engine collection changes which dialog opens.
            EngineHost.Reset();
            var manager = new GameObject("DialogBoxManager").AddComponent<DialogBoxManager>();
            // the scene's singleton manager finds the instance in the scene
            SceneObjects.SetInstance(manager);
            UIBuilderFrame Dialog(string name)
            {
                var go = new GameObject(name);
                // Each dialog starts inactive, so activeSelf is true only for a dialog the manager
                // opened.
                go.SetActive(false);
                return go.AddComponent<UIBuilderFrame>();
            }
            var confirm = Dialog("Confirm");
            var warning = Dialog("Photosensitivity");
            var other = Dialog("Default");

            // Queued lowest priority first, so the warning opening first shows the manager goes by
            // priority, not by the order dialogs were added.
            DialogBoxManager.AddDialogBoxToQueue(other, DialogBoxQueuePriority.Default);
            DialogBoxManager.AddDialogBoxToQueue(warning, DialogBoxQueuePriority.PhotosensitivityWarning);
            DialogBoxManager.AddDialogBoxToQueue(confirm, DialogBoxQueuePriority.ConfirmationDialog);
            EngineHost.Frame();
            EngineHost.Frame();

            Assert.True(warning.gameObject.activeSelf);
            Assert.False(confirm.gameObject.activeSelf);
            Assert.False(other.gameObject.activeSelf);

            // Closing is signalled by clearing the running flag; the dialog's object is not
            // deactivated here.
            DialogBoxManager.SetDialogBoxRunningBool(false); // the warning is closed
            EngineHost.Frame();

            // The confirmation opens next and the default dialog still waits, so the order holds
            // for every dialog, not just the first.
            Assert.True(confirm.gameObject.activeSelf);
            Assert.False(other.gameObject.activeSelf);
            EngineHost.Reset();
        }
    }
}
