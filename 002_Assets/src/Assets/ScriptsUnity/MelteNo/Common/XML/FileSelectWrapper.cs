/*
 * Thin static pass-through to StandaloneFileBrowser's asynchronous dialogs. Each method forwards
 * its arguments unchanged, and the callback receives the chosen path or paths when the panel
 * closes.
 */
using System;
using SFB;

namespace Race_Hub_Scripts.MelteNo.XML
{
    public static class FileSelectWrapper
    {
        /// <summary>
        /// multiselect decides whether the callback array can hold more than one path.
        /// </summary>
        public static void OpenFilePanelWithAction(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> action)
        {
            StandaloneFileBrowser.OpenFilePanelAsync(title, directory, extensions, multiselect, action);
        }

        public static void OpenFolderPanelWithAction(string title, string directory, bool multiselect, Action<string[]> action)
        {
            StandaloneFileBrowser.OpenFolderPanelAsync(title, directory, multiselect, action);
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> action)
        {
            StandaloneFileBrowser.SaveFilePanelAsync(title, directory, defaultName, extensions, action);
        }
    }
}
