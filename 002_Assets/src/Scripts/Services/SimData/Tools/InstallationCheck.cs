/*
 * Detects which sims are installed and where, and keeps per-user settings for install-path
 * overrides and "always show" flags in INI files. FindGamesNew resets the shared result dictionary
 * and runs the searches in a fixed order: Epic manifests, then Steam libraries, then the 64-bit
 * and 32-bit uninstall registry views, then the Forza activation cache, then user-set INI paths.
 * Each search removes the ids it finds from the caller's dictionary, so later searches skip them
 * and never add the same key twice. The INI paths come last and overwrite Install_Path for any sim
 * whose executable is present there.
 */
using IniParser;
using IniParser.Model;
using Microsoft.Win32;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Race_Hub_Scripts.Services.SimData.Tools
{
    /// <summary>
    /// Holds no instance state; the static fields below carry results between FindGamesNew and the
    /// Find* helpers it calls.
    /// </summary>
    public static class InstallationCheck
    {
        static string Steam_commApps_Path;
        /// <summary>
        /// Steam's steamapps folder, with a trailing backslash, taken from the SourceModInstallPath
        /// registry value during the Steam search.
        /// </summary>
        static string SteamAppsPath;
        static string SteamExePath;

        /// <summary>
        /// Result of the current search, filled by every Find* step. FindGamesNew replaces it at
        /// the start of each call, so it must run before the helpers that add to it.
        /// </summary>
        static Dictionary<Sim_ID, InstallationInfo> foundGamesDict;
        /// <summary>
        /// Copy of each sim's executable sub-paths, taken before any entry is removed from the
        /// input, so the final INI pass can still check sims found by earlier searches.
        /// </summary>
        static Dictionary<Sim_ID, List<string>> exeSubPathsDict;


        /// <summary>
        /// Takes the predefined install info per sim and returns what was found. The passed
        /// dictionary is changed: ids found by Epic, Steam or the registry are removed, so after
        /// the call it holds only sims those searches did not find.
        /// </summary>
        public static Dictionary<Sim_ID, InstallationInfo> FindGamesNew(Dictionary<Sim_ID, PredefinedInstallInfo> installInfoDict)
        {
            foundGamesDict = new Dictionary<Sim_ID, InstallationInfo>();
            exeSubPathsDict = new Dictionary<Sim_ID, List<string>>();
            // Must happen before any search removes entries, otherwise the INI override pass could
            // not check executables for sims already found.
            foreach (var item in installInfoDict)
            {
                exeSubPathsDict.Add(item.Key, item.Value.exeSubPaths);
            }

            FindEpicGames(installInfoDict);
            if (!OperatingSystem.IsWindows()) return foundGamesDict; // the registry (Steam, uninstall entries) is Windows only
            FindSteamGamesNew(installInfoDict);
            string registry_key = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            object o;
            // Two passes over the same uninstall key, first through the 64-bit view and then the
            // 32-bit one, because installers register under either.
            for (int i = 0; i < 2; i++)
            {
                var registryView = RegistryView.Registry64;
                if(i == 1)
                {
                    registryView = RegistryView.Registry32;
                }
                var removeGames = new List<Sim_ID>();
                using (RegistryKey parent = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    using (RegistryKey key = parent.OpenSubKey(registry_key))
                    {
                        // Each subkey is one uninstall entry; a match needs its DisplayName to
                        // equal one of a sim's Win_DisplayName strings exactly, including case.
                        foreach (String keyName in key.GetSubKeyNames())
                        {
                            using (RegistryKey subkey = key.OpenSubKey(keyName))
                            {
                                o = subkey.GetValue("DisplayName");
                                if (o != null)
                                {
                                    foreach (var game in installInfoDict)
                                    {
                                        foreach (var DisplayName in game.Value.Win_DisplayName)
                                        {
                                            // On a match the entry is marked installed even if no
                                            // path can be derived; Install_Path stays null in that
                                            // case.
                                            if (o.ToString() == DisplayName)
                                            {
                                                var info = new InstallationInfo();
                                                info.isInstalled = true;
                                                object DisplayIcon = subkey.GetValue("DisplayIcon");
                                                if (DisplayIcon != null)
                                                {
                                                    info.iconPath = DisplayIcon.ToString();
                                                }
                                                object InstallLocation = subkey.GetValue("InstallLocation");
                                                if (InstallLocation != null)
                                                {
                                                    info.Install_Path = Race_Hub_Scripts.Services.Helpers.Misc.AddDirSlash(InstallLocation.ToString());
                                                }
                                                else
                                                {
                                                    // Without InstallLocation the folder is derived from
                                                    // the uninstall command. The cut point is the last
                                                    // backslash, found before any leading quote is
                                                    // stripped.
                                                    InstallLocation = subkey.GetValue("UninstallString");
                                                    if(InstallLocation != null)
                                                    {
                                                        var path = InstallLocation.ToString();
                                                        int index = -1;
                                                        index = path.LastIndexOf("\\");
                                                        // The first character is compared against ASCII code
                                                        // 34, the double quote, so a quoted command line
                                                        // loses its opening quote.
                                                        if (Encoding.ASCII.GetBytes(path.Substring(0, 1))[0] == 34)
                                                        {
                                                            path = path.Substring(1);
                                                        }
                                                        if (index > 0)
                                                        {
                                                            info.Install_Path = Race_Hub_Scripts.Services.Helpers.Misc.AddDirSlash(path.Substring(0, index));
                                                        }
                                                    }
                                                }
                                                // A derived folder is kept only if one of the sim's
                                                // executable sub-paths exists under it; otherwise
                                                // Install_Path is reset to null while isInstalled
                                                // stays true.
                                                if(info.Install_Path != null)
                                                {
                                                    bool exeFound = false;
                                                    foreach (var exeSubPath in game.Value.exeSubPaths)
                                                    {
                                                        if (File.Exists(info.Install_Path + exeSubPath))
                                                        {
                                                            exeFound = true;
                                                            break;
                                                        }
                                                    }
                                                    if(!exeFound)
                                                    {
                                                        info.Install_Path = null;
                                                    }
                                                }
                                                LogFoundGame(game.Key, "WinRegistry", info);
                                                // Add throws on a duplicate key; removing the id
                                                // from installInfoDict below is what stops the
                                                // 32-bit pass from matching the same sim again.
                                                foundGamesDict.Add(game.Key, info);
                                                removeGames.Add(game.Key);
                                                // Leaves only the display-name loop, so one
                                                // uninstall entry can still match another sim listed
                                                // later in the dictionary.
                                                break;
                                            }
                                        }
                                    }
                                    foreach(var id in removeGames)
                                    {
                                        installInfoDict.Remove(id);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The AppModel activation cache is read only while FMS or FMS_7 is still unfound. Any
            // failure here is logged and the remaining steps still run.
            try
            {
                if (installInfoDict.ContainsKey(Sim_ID.FMS_7) || installInfoDict.ContainsKey(Sim_ID.FMS))
                {
                    registry_key = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\AppModel\\StateRepository\\Cache\\Activation\\Data";
                    using (RegistryKey parent = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    {
                        using (RegistryKey key = parent.OpenSubKey(registry_key))
                        {
                            foreach (String keyName in key.GetSubKeyNames())
                            {
                                using (RegistryKey subkey = key.OpenSubKey(keyName))
                                {
                                    o = subkey.GetValue("Executable");
                                    if (o != null)
                                    {
                                        // Matching on the executable name gives isInstalled
                                        // without a path; the INI pass below is the only way such
                                        // an entry gets an Install_Path.
                                        if (o.ToString() == "ForzaMotorsport7.exe")
                                        {
                                            var info = new InstallationInfo();
                                            info.isInstalled = true;
                                            LogFoundGame(Sim_ID.FMS_7, "WinRegistry", info);
                                            foundGamesDict.Add(Sim_ID.FMS_7, info);
                                            installInfoDict.Remove(Sim_ID.FMS_7);
                                        }
                                        else if (o.ToString() == "ForzaMotorsport.exe")
                                        {
                                            var info = new InstallationInfo();
                                            info.isInstalled = true;
                                            LogFoundGame(Sim_ID.FMS, "WinRegistry", info);
                                            foundGamesDict.Add(Sim_ID.FMS, info);
                                            installInfoDict.Remove(Sim_ID.FMS);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }

            // User-set paths have the final say: a valid INI path replaces whatever Install_Path
            // an earlier search produced, or creates the entry if nothing found the sim.
            foreach (var dictInfo in GetSimInstallationPaths())
            {
                bool exeFound = false;
                // Ids absent from the input dictionary have no sub-paths to check, so their INI
                // paths are ignored.
                if (exeSubPathsDict.ContainsKey(dictInfo.Key))
                {
                    foreach (var subExePath in exeSubPathsDict[dictInfo.Key])
                    {
                        if (File.Exists(dictInfo.Value + subExePath))
                        {
                            exeFound = true;
                            break;
                        }
                    }
                }
                if (exeFound)
                {
                    if (!foundGamesDict.ContainsKey(dictInfo.Key))
                    {
                        foundGamesDict.Add(dictInfo.Key, new InstallationInfo());
                        foundGamesDict[dictInfo.Key].isInstalled = true;
                    }
                    // The path is used as stored in the INI; SetSimInstallationPath stores it
                    // through AddDirSlash, so the sub-path concatenation above lines up.
                    foundGamesDict[dictInfo.Key].Install_Path = dictInfo.Value;
                }
            }

            return foundGamesDict;
        }


        /// <summary>
        /// Writes one line to ErrorInformer naming the source and the sim, with the install path or
        /// "null" when it is empty.
        /// </summary>
        private static void LogFoundGame(Sim_ID id, string registry, InstallationInfo info)
        {
            string message = string.Format("foundGame in {0}: {1} ", registry, id);
            if (!string.IsNullOrEmpty(info.Install_Path))
            {
                message += "| Install_Path: " + info.Install_Path;
            }
            else
            {
                message += "Install_Path: null";
            }
            ErrorInformer.AddMessage(message);
        }

        /// <summary>
        /// Looks for Rennsport through the Epic Games manifest folder, read from the EOS key in
        /// HKCU. Every exception inside is logged and swallowed, and Rennsport is removed from
        /// installInfoDict only if it was added.
        /// </summary>
        static void FindEpicGames(Dictionary<Sim_ID, PredefinedInstallInfo> installInfoDict)
        {
            if (foundGamesDict.ContainsKey(Sim_ID.Rennsport) &&
                            foundGamesDict[Sim_ID.Rennsport].isInstalled)
                return;
            // Nothing to do unless Rennsport is still being searched for.
            if (!installInfoDict.ContainsKey(Sim_ID.Rennsport))
                return;
            var keys = new List<Sim_ID>();
            string EpicPath;
            try
            {
                using (RegistryKey parent = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    RegistryKey key = parent.OpenSubKey(@"SOFTWARE\Epic Games\EOS");

                    if (key == null)
                        return;
                    Object o = key.GetValue("ModSdkMetadataDir");
                    if (o == null)
                        return;

                    // Forward slashes in the stored folder are turned into backslashes before the
                    // directory check.
                    EpicPath = o.ToString().Replace("/", "\\");
                }

                if (!Directory.Exists(EpicPath))
                    return;
                Sim_ID simname;
                // Each *.item file is scanned line by line. A file is dropped as soon as its
                // LaunchExecutable line does not mention Rennsport, or when InstallLocation comes
                // before a Rennsport match.
                foreach (var file in Directory.GetFiles(EpicPath, "*.item"))
                {
                    simname = Sim_ID.None;
                    Exception readerException;
                    // A reader error is rethrown so that it ends in the outer catch and is logged
                    // there.
                    using (var reader = StreamReaderWrapper.GetStreamReader<string>(path => new StreamReader(path), file, out readerException, true))
                    {
                        if (readerException != null)
                            throw readerException;

                        while (!reader.EndOfStream)
                        {
                            var line = reader.ReadLine();

                            if (line.Contains("LaunchExecutable"))
                            {
                                if (!line.Contains("Rennsport"))
                                    break;

                                simname = Sim_ID.Rennsport;
                                var info = new InstallationInfo();
                                info.isInstalled = true;
                                foundGamesDict.Add(simname, info);
                                keys.Add(simname);
                                LogFoundGame(Sim_ID.Rennsport, "EpicGames", foundGamesDict[Sim_ID.Rennsport]);
                                continue;
                            }

                            if (line.Contains("InstallLocation"))
                            {
                                if (simname == Sim_ID.None)
                                    break;

                                // Splitting on backslashes with empty entries removed and
                                // rejoining with single ones collapses escaped pairs, so a line of
                                // "InstallLocation": "C:\\Games\\Rennsport", becomes
                                // "InstallLocation": "C:\Games\Rennsport",
                                var parts = line.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                                line = parts[0];
                                for (int j = 1; j < parts.Length; j++)
                                {
                                    line += "\\" + parts[j];
                                }

                                // The value is the text between the last two quotes. In the
                                // example, cutting at the closing quote and then taking what
                                // follows the previous quote leaves C:\Games\Rennsport, which goes
                                // through AddDirSlash.
                                int lastIndexOf = line.LastIndexOf('"');
                                if (lastIndexOf <= 0)
                                    break;

                                line = line.Substring(0, lastIndexOf);
                                lastIndexOf = line.LastIndexOf('"');
                                if (lastIndexOf <= 0)
                                    break;

                                if (foundGamesDict.ContainsKey(Sim_ID.Rennsport))
                                {
                                    foundGamesDict[Sim_ID.Rennsport].Install_Path =
                                        Misc.AddDirSlash(line.Substring(lastIndexOf + 1).Replace("/", "\\"));
                                    LogFoundGame(Sim_ID.Rennsport, "EpicGames", foundGamesDict[Sim_ID.Rennsport]);
                                }
                                // Scanning stops after the first InstallLocation line whether or
                                // not a path was set.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }

            // Removal is deferred to after the scan and the catch, so a Rennsport entry added
            // before an exception is still taken out of installInfoDict.
            if (keys.Count == 0)
            {
                return;
            }

            foreach (var key in keys)
            {
                installInfoDict.Remove(key);
            }
        }

        /// <summary>
        /// Finds Steam games by locating the steamapps folder and asking SteamVdfReader which
        /// library paths hold which app names. A sim is taken only when one of its executables
        /// exists under common\&lt;folder&gt;\.
        /// </summary>
        static void FindSteamGamesNew(Dictionary<Sim_ID, PredefinedInstallInfo> installInfoDict)
        {
            var AppsRegistryKey = Registry.CurrentUser;
            using (RegistryKey parent = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                parent.OpenSubKey(@"SOFTWARE\Valve\steam\Apps", true);
                AppsRegistryKey = parent.OpenSubKey(@"SOFTWARE\Valve\steam", true);
            }
            if (AppsRegistryKey == null)
                return;

            string path;
            try
            {
                // A missing value makes GetValue return null and ToString throw; the catch maps
                // that to an empty path so the method just returns.
                path = AppsRegistryKey.GetValue("SourceModInstallPath").ToString();
            }
            catch
            {
                path = "";
            }

            if (path == "")
                return;

            int index = -1;
            // Cuts the source-mods folder back to its parent, for example
            // C:\Steam\steamapps\sourcemods gives C:\Steam\steamapps\ with the trailing backslash
            // kept.
            index = path.LastIndexOf("\\");

            if (index <= 0)
                return;

            SteamAppsPath = path.Substring(0, index + 1);

            if (!Directory.Exists(SteamAppsPath))
            {
                ErrorInformer.AddErrorWithTrace("Directory for steam install does not exist:  " + SteamAppsPath, null);
                return;
            }

            var keys = new List<Sim_ID>();
            // Maps app names to library prefixes; each value has common\<folder>\ appended below
            // to form the candidate install folder.
            var appNamesInstallPathDictionary = SteamVdfReader.AppNamesInstallPathDictionary(SteamAppsPath);

            if (appNamesInstallPathDictionary == null)
            {
                ErrorInformer.AddErrorWithTrace("Error while trying to find Steam Games at path " + SteamAppsPath, null);
                return;
            }

            // Every display name, Steam folder name and executable sub-path combination is tried;
            // the first existing executable wins and ends the search for that sim.
            foreach (KeyValuePair<Sim_ID, PredefinedInstallInfo> game in installInfoDict)
            {
                bool foundThis = false;
                foreach (var displayName in game.Value.Win_DisplayName)
                {
                    if (appNamesInstallPathDictionary.ContainsKey(displayName))
                    {
                        foreach (var folderName in game.Value.steamFolderName)
                        {
                            var installPath = appNamesInstallPathDictionary[displayName] + "common\\" +
                                              folderName + "\\";

                            foreach (var exeSubPath in game.Value.exeSubPaths)
                            {
                                if (File.Exists(installPath + exeSubPath))
                                {
                                    var info = new InstallationInfo();
                                    info.isInstalled = true;
                                    info.Install_Path = installPath;
                                    LogFoundGame(game.Key, "SteamVdf", info);
                                    foundGamesDict.Add(game.Key, info);
                                    keys.Add(game.Key);
                                    foundThis = true;
                                    break;
                                }
                            }
                            if (foundThis)
                            {
                                break;
                            }
                        }
                        if (foundThis)
                        {
                            break;
                        }
                    }
                }
            }

            // Found ids are removed only after the loop, because changing installInfoDict while
            // iterating over it would throw.
            foreach (var key in keys)
            {
                installInfoDict.Remove(key);
            }
        }

        #region Path

        /// <summary>
        /// Reads the user's SimInstallPaths.ini, where each section is a Sim_ID name with a "path"
        /// key. Returns an empty dictionary when the file is missing.
        /// </summary>
        public static Dictionary<Sim_ID, string> GetSimInstallationPaths()
        {
            var simPaths = new Dictionary<Sim_ID, string>();
            var iniPath = SoftwareUpdateService.GetWinUserDataPath() + "SimInstallPaths.ini";
            if (!File.Exists(iniPath))
            {
                return simPaths;
            }

            var data = new FileIniDataParser().ReadFile(iniPath);
            foreach (SectionData section in data.Sections)
            {
                var sim = Sim_ID.None;
                try
                {
                    // Section names that do not parse as a Sim_ID are skipped.
                    sim = section.SectionName.ToEnum<Sim_ID>();
                }
                catch
                {
                    continue;
                }

                // Accepts only ids with numeric values from 3001 to 3057 other than Max, keeps the
                // first section per id, and drops paths whose directory no longer exists.
                if ((int)sim > 3000 && (int)sim < 3058 && sim != Sim_ID.Max && !simPaths.ContainsKey(sim) &&
                    section.Keys.ContainsKey("path") && Directory.Exists(section.Keys["path"]))
                {
                    simPaths.Add(sim, section.Keys["path"]);
                }
            }

            return simPaths;
        }

        /// <summary>
        /// Validates and stores a user-chosen install folder for one sim. Returns null on every
        /// rejection and writes the INI only when the stored path is new or different.
        /// </summary>
        public static string SetSimInstallationPath(int controlNum, Sim_ID id, string installationPath, List<string> exeSubPaths)
        {
            // Rejected unless GlobalData.CompareIdentifyer accepts controlNum, and also while this
            // same sim is the one running.
            if (!GlobalData.CompareIdentifyer(controlNum, false))
                return null;
            if (GlobalData.SimRunning == id)
                return null;

            if ((int)id <= 3000 || (int)id >= 3058 || id == Sim_ID.Max)
                return null;
            if (installationPath == null || installationPath == "")
                return null;
            // The slash is added before both the existence check and storage, so later reads can
            // concatenate sub-paths directly.
            var installPath = Misc.AddDirSlash(installationPath);
            if (!Directory.Exists(installPath))
            {
                return null;
            }
            if (exeSubPaths == null)
            {
                ErrorInformer.AddMessageWithTrace(id.ToString() +",exeSubPaths = null " + installPath, "");
                return null;
            }

            var exeFound = false;
            // At least one executable sub-path must exist under the folder; the first hit is
            // logged and ends the check.
            foreach (var exeSubPath in exeSubPaths)
            {
                if (File.Exists(installPath + exeSubPath))
                {
                    ErrorInformer.AddMessageWithTrace(id.ToString() + ", exePath found = " + installPath + exeSubPath, "");
                    exeFound = true;
                    break;
                }
            }
            if (!exeFound)
            {
                ErrorInformer.AddMessageWithTrace(id.ToString() + ", No Exe found in: " + installPath, "");
                return null;
            }

            var dataFolderPath = SoftwareUpdateService.GetWinUserDataPath();
            var iniPath = dataFolderPath + "SimInstallPaths.ini";
            IniData data;
            var parser = new FileIniDataParser();
            // A missing file starts from empty INI data, and the data folder is created so that
            // WriteFile has a place to write.
            if (File.Exists(iniPath))
            {
                data = parser.ReadFile(iniPath);
            }
            else
            {
                data = new IniData();
                if (!Directory.Exists(dataFolderPath))
                {
                    Directory.CreateDirectory(dataFolderPath);
                }
            }

            if (!data.Sections.ContainsSection(id.ToString()))
            {
                data.Sections.AddSection(id.ToString());
            }

            // No stored path yet: the key is added and the file written.
            if (!data[id.ToString()].ContainsKey("path"))
            {
                data[id.ToString()].AddKey("path", installPath);
                parser.WriteFile(iniPath, data);
                return installPath;
            }

            // The comparison is plain string equality, so the same folder written with different
            // case or slashes counts as a change and is rewritten.
            if (data[id.ToString()]["path"] != installPath)
            {
                data[id.ToString()]["path"] = installPath;
                parser.WriteFile(iniPath, data);
                return installationPath;
            }

            return installationPath;
        }

        /// <summary>
        /// Deletes the stored path for one sim under the same access, running-sim and id-range
        /// checks as SetSimInstallationPath, and also deletes any section lacking a "path" key.
        /// </summary>
        public static void RemoveSimInstallationPath(int controlNum, Sim_ID id)
        {
            if (!GlobalData.CompareIdentifyer(controlNum, false))
                return;
            if (GlobalData.SimRunning == id)
                return;

            if ((int)id <= 3000 || (int)id >= 3058 || id == Sim_ID.Max)
                return;
            var iniPath = SoftwareUpdateService.GetWinUserDataPath() + "SimInstallPaths.ini";
            if (!File.Exists(iniPath))
            {
                return;
            }

            var parser = new FileIniDataParser();
            var data = parser.ReadFile(iniPath);
            var toRemove = new List<string>();
            // Section names are collected first and removed afterwards, so the section collection
            // is not changed while it is being enumerated.
            foreach (var section in data.Sections)
            {
                if (!section.Keys.ContainsKey("path"))
                {
                    toRemove.Add(section.SectionName);
                    continue;
                }

                if (section.SectionName == id.ToString())
                {
                    toRemove.Add(section.SectionName);
                    continue;
                }
            }

            // The file is rewritten only when at least one section was removed.
            if (toRemove.Count > 0)
            {
                foreach (var remove in toRemove)
                {
                    data.Sections.RemoveSection(remove);
                }

                parser.WriteFile(iniPath, data);
            }
        }
        #endregion

        #region AlwaysShow

        /// <summary>
        /// Stores a per-sim "show" flag in SimsAlwaysShow.ini and returns AccessDenied,
        /// UnknownError for an id outside 3001..3057 or equal to Max, Success when written, or
        /// AlreadySet when unchanged.
        /// </summary>
        public static PortResult SetAlwaysShow(int controlNum, Sim_ID id, bool state)
        {
            if (!GlobalData.CompareIdentifyer(controlNum, false))
                return PortResult.AccessDenied;

            if ((int)id <= 3000 || (int)id >= 3058 || id == Sim_ID.Max)
                return PortResult.UnknownError;

            var dataFolderPath = SoftwareUpdateService.GetWinUserDataPath();
            var configPath = dataFolderPath + "SimsAlwaysShow.ini";
            var parser = new FileIniDataParser();
            IniData data;
            if (File.Exists(configPath))
            {
                data = parser.ReadFile(configPath);
            }
            else
            {
                data = new IniData();
                if (!Directory.Exists(dataFolderPath))
                    Directory.CreateDirectory(dataFolderPath);
            }
            // Missing file, section and key are each created as needed, so the first call for a
            // sim always writes.
            if (!data.Sections.ContainsSection(id.ToString()))
            {
                data.Sections.AddSection(id.ToString());
            }

            if (!data[id.ToString()].ContainsKey("show"))
            {
                data[id.ToString()].AddKey("show", state.ToString());
                parser.WriteFile(configPath, data);
                return PortResult.Success;
            }
            // The stored text is compared with bool.ToString(), which is "True" or "False". A
            // hand-edited "true" therefore counts as different and is rewritten, returning
            // Success.
            if (data[id.ToString()]["show"] != state.ToString())
            {
                data[id.ToString()]["show"] = state.ToString();
                parser.WriteFile(configPath, data);
                return PortResult.Success;
            }
            return PortResult.AlreadySet;
        }

        /// <summary>
        /// Reads the flag written by SetAlwaysShow. A failed access check, an id out of range, a
        /// missing file, section or key all give false.
        /// </summary>
        public static bool GetAlwaysShow(int controlNum, Sim_ID id)
        {
            if (!GlobalData.CompareIdentifyer(controlNum, true))
                return false;
            if ((int)id <= 3000 || (int)id >= 3058 || id == Sim_ID.Max)
                return false;

            var configPath = SoftwareUpdateService.GetWinUserDataPath() + "SimsAlwaysShow.ini";
            var parser = new FileIniDataParser();
            if (!File.Exists(configPath))
            {
                return false;
            }
            IniData data = parser.ReadFile(configPath);
            if (!data.Sections.ContainsSection(id.ToString()))
            {
                return false;
            }

            if (!data[id.ToString()].ContainsKey("show"))
            {
                return false;
            }

            // Convert.ToBoolean accepts "True" or "False" in any case and throws FormatException
            // on any other stored text.
            return Convert.ToBoolean(data[id.ToString()]["show"]);
        }
        #endregion
    }
}
