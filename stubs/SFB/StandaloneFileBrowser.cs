// Stand-in for StandaloneFileBrowser (namespace SFB), the native open/save file dialogs.
// There is no dialog here: a panel answers with the paths set in NextPaths (then cleared), else with none.
using System;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>The paths the next panel answers with, as a user picking them would.</summary>
        public static string[] NextPaths;

        private static string[] Take()
        {
            var paths = NextPaths ?? Array.Empty<string>();
            NextPaths = null;
            return paths;
        }

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            var paths = Take();
            return multiselect ? paths : paths.Take(1).ToArray();
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            var paths = Take();
            cb?.Invoke(multiselect ? paths : paths.Take(1).ToArray());
        }

        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            var paths = Take();
            cb?.Invoke(multiselect ? paths : paths.Take(1).ToArray());
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            cb?.Invoke(Take().FirstOrDefault() ?? string.Empty);
        }
    }
}
