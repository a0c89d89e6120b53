/*
 * Reads and rewrites the data-output settings of many games so that each sends telemetry to a
 * local UDP port, installs or updates plugin files in game folders, and keeps a per-sim autoDelete
 * flag in an INI file. CheckEnabledState and SetEnabledState pick a handler from the sim's fields:
 * XMLConfig when udpInfo is set (except Sim_ID.BeamNG), PlugInConfig when plugInInfo is set, and
 * DriveFileSetup for the JSON-configured sim. Each handler returns an EnabledStatusObject. On the
 * normal path a setter stores its ChangeStateResult in sim.lastChangeStateResult and then returns
 * a fresh check, so the displayed state comes from re-reading the files. Changes are refused
 * unless GlobalData.CompareIdentifyer accepts the caller's controlNum and the sim is not the one
 * recorded as running.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData.Tools;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Xml;
using UnityEngine;
using UI.GameSettingItem;

namespace Race_Hub_Scripts.Services.SimData.Tools
{
    /// <summary>
    /// Static hub of public entry points, with nested static classes holding the per-format readers
    /// and writers; none of them caches file contents, so every query reads the files on disk
    /// again.
    /// </summary>
    public static class DataOutputConfig
    {

        #region Acc

        /// <summary>
        /// Delegates to DriveFileSetup.GetAccConfig and returns null whenever the JSON file is
        /// missing, cannot be parsed, has a blank connectionPassword or has a port outside
        /// 1024–65535, so callers must test for null before reading the port or the passwords.
        /// </summary>
        public static ConfigACC GetAccConfig()
        {
            return DriveFileSetup.GetAccConfig();
        }

        /// <summary>
        /// Holds the three values read from the JSON file; as filled by GetAccConfig it exists only
        /// when GetAccTuple reported no error flags, so updListenerPort already lies in 1024–65535
        /// and connectionPassword is non-blank.
        /// </summary>
        public class ConfigACC
        {
            public int updListenerPort;
            public string connectionPassword;
            /// <summary>
            /// commandPassword is never validated by the reader; a missing key comes back as null
            /// through the string cast.
            /// </summary>
            public string commandPassword;
        }

        /// <summary>
        /// Handles the sim whose telemetry output is set through a JSON file in a game folder under
        /// Documents; only Sim_ID.ACC is recognised here. Every decision starts from GetAccTuple,
        /// which returns the parsed object together with accErrors flags, so the check, the setter
        /// and GetAccConfig agree on what counts as a valid file.
        /// </summary>
        private static class DriveFileSetup
        {   
            // --------------------------------------------------------------
            // ACC 
            // --------------------------------------------------------------

            private const int portAccDefault = 20800;

            /// <summary>
            /// Any ID other than Sim_ID.ACC is reported as Unknown with UnknownError, because no
            /// file location is defined for it in this class.
            /// </summary>
            public static EnabledStatusObject GetEnabledState(SupportedSim sim)
            {
                if (sim.ID == Sim_ID.ACC)
                {
                    return Check_ACC_UDP_Config();
                }
                else
                {
                    return new EnabledStatusObject()
                    {
                        enabled = is_enabled.Unknown,
                        enabledStateReason = StateReason.UnknownError
                    };
                }
            }

            /// <summary>
            /// Stores the setter's result on the sim only for Sim_ID.ACC; for other IDs
            /// lastChangeStateResult keeps its previous value. The returned state comes from
            /// re-reading the file after the change, not from the setter's result.
            /// </summary>
            public static EnabledStatusObject SetEnabledState(SupportedSim sim, bool enable)
            {
                if (sim.ID == Sim_ID.ACC)
                {
                    sim.lastChangeStateResult = Config_ACC_UDP_Config(enable);
                }
                return GetEnabledState(sim);
            }

            /// <summary>
            /// The casts below cannot fail on this path: with no flags set, the port key held an
            /// integer in range and the password key was non-blank.
            /// </summary>
            public static ConfigACC GetAccConfig()
            {
                Tuple<JObject, accErrors> tuple = GetAccTuple();

                if (tuple.Item2 == accErrors.none)
                {
                    return new ConfigACC()
                    {
                        connectionPassword = (string)tuple.Item1["connectionPassword"],
                        updListenerPort = (int)tuple.Item1["updListenerPort"],
                        commandPassword = (string)tuple.Item1["commandPassword"],
                    };
                }
                else
                {
                    return null;
                }
            }

            #region GetAccConfig

            /// <summary>
            /// Maps the error flags to a status: no flags means Enabled, and any flag means
            /// Disabled with safeToEnable set, because Config_ACC_UDP_Config has a repair branch
            /// for each of the four flags. The reason field tells the caller which case applies.
            /// </summary>
            private static EnabledStatusObject Check_ACC_UDP_Config()
            {
                EnabledStatusObject returnobject = new EnabledStatusObject();

                Tuple<JObject, accErrors> tuple = GetAccTuple();


                if (tuple.Item2 == accErrors.none)
                {
                    returnobject.enabled = is_enabled.Enabled;
                    returnobject.enabledStateReason = StateReason.Enabled;

                    return returnobject;
                }

                returnobject.enabled = is_enabled.Disabled;
                returnobject.safeToEnable = true;

                // The else-if order only matters for emptyPW and portOutOfRange, which GetAccTuple
                // can set together (value 12); both map to DifferentlyConfigured, so the order
                // does not change the outcome. fileNotFound and jsonError are always returned
                // alone.
                if (tuple.Item2.HasFlag(accErrors.fileNotFound))
                {

                    returnobject.enabledStateReason = StateReason.ConfigNotFound;
                }
                else if (tuple.Item2.HasFlag(accErrors.jsonError))
                {
                    returnobject.enabledStateReason = StateReason.ConfigFileError;
                }
                else if (tuple.Item2.HasFlag(accErrors.emptyPW))
                {
                    returnobject.enabledStateReason = StateReason.DifferentlyConfigured;
                }
                else if (tuple.Item2.HasFlag(accErrors.portOutOfRange))
                {
                    returnobject.enabledStateReason = StateReason.DifferentlyConfigured;
                }
                return returnobject;
            }

            /// <summary>
            /// Disabling moves the file aside; enabling repairs only what the flags say is wrong,
            /// keeps any other keys already in the file, and writes the result once. The caller
            /// re-checks the file afterwards to get the state it displays.
            /// </summary>
            private static ChangeStateResult Config_ACC_UDP_Config(bool Enable)
            {

                Tuple<JObject, accErrors> tuple = GetAccTuple();

                if (Enable == false)
                {
                    // Because of the short-circuit, BackUpFileDelete runs only when the file
                    // exists. It renames the file to broadcasting_backup.json in the same folder,
                    // or deletes it if the rename fails; disabling reports AccessDenied only when
                    // the file can be neither moved nor deleted.
                    if (tuple.Item2.HasFlag(accErrors.fileNotFound) || BackUpFileDelete(GetAccConfigFilePath(), GetAccConfigFolderPath(), "broadcasting_backup.json"))
                    {
                        // config file already deleted or good config file are good
                        return ChangeStateResult.Success;
                    }
                    else
                    {
                        return ChangeStateResult.AccessDenied;
                    }
                }

                // An already valid file is left untouched and reported as Success rather than
                // AlreadySet, so repeated enables give the same result.
                if (tuple.Item2 == accErrors.none)
                {
                    // config file already set
                    return ChangeStateResult.Success;
                }

                JObject configJObj = tuple.Item1;
                accErrors errors = tuple.Item2;

                bool tryEnable = false; // makes a single witrefile when conbined parameters

                // An unparsable file is moved to the backup name first and then handled like a
                // missing file, so a fresh object replaces it. If it can be neither moved nor
                // deleted, AccessDenied is returned before anything is written.
                if (errors.HasFlag(accErrors.jsonError))
                {
                    if (!BackUpFileDelete(GetAccConfigFilePath(), GetAccConfigFolderPath(), "broadcasting_backup.json"))
                    {
                        return ChangeStateResult.AccessDenied;
                    }
                    errors = accErrors.fileNotFound;
                    tryEnable = true;
                }
                // Builds a complete object with an empty commandPassword, a generated
                // connectionPassword and the default port. Resetting errors to none stops the
                // emptyPW and portOutOfRange branches below from touching the fresh object.
                if (errors.HasFlag(accErrors.fileNotFound))
                {
                    configJObj = new JObject();
                    configJObj["commandPassword"] = "";
                    // Guid.ToString("N") gives 32 hex digits without dashes, and Substring(0, 6)
                    // keeps the first six, so the password is the fixed prefix followed by
                    // something like 3f9a1c. A new value is generated on every call.
                    configJObj["connectionPassword"] = "Calvelin_" + Guid.NewGuid().ToString("N").Substring(0, 6);
                    configJObj["updListenerPort"] = portAccDefault;
                    errors = accErrors.none;
                    tryEnable = true;
                }
                // Only the password is replaced here; the port and commandPassword keep their
                // values unless portOutOfRange is also set. Example: a file with an empty password
                // and port 80 carries flags 12, both branches run, and the file is then written
                // once.
                if (errors.HasFlag(accErrors.emptyPW))
                {
                    configJObj["connectionPassword"] = "Calvelin_" + Guid.NewGuid().ToString("N").Substring(0, 6); ;
                    tryEnable = true;
                }
                if (errors.HasFlag(accErrors.portOutOfRange))
                {
                    configJObj["updListenerPort"] = portAccDefault;
                    tryEnable = true;
                }

                // Writes with Encoding.Unicode (UTF-16), the encoding GetAccTuple tries first, so
                // the next read parses on the first attempt. A serialisation failure gives
                // ConfigFileError; any write exception, such as one from a missing Config folder,
                // gives AccessDenied.
                if (tryEnable)
                {
                    string content;
                    try
                    {
                        content = JsonConvert.SerializeObject(configJObj, Newtonsoft.Json.Formatting.Indented);
                    }
                    catch
                    {
                        return ChangeStateResult.ConfigFileError;
                    }
                    try
                    {
                        File.WriteAllText(GetAccConfigFilePath(), content, System.Text.Encoding.Unicode);
                    }
                    catch
                    {
                        return ChangeStateResult.AccessDenied;
                    }

                    return ChangeStateResult.Success;
                }
                return ChangeStateResult.AlreadySet;
            }

            /// <summary>
            /// Builds the game's Config folder path under Documents and keeps a trailing backslash,
            /// so callers can append file names directly, as GetAccConfigFilePath and
            /// BackUpFileDelete do.
            /// </summary>
            private static string GetAccConfigFolderPath()
            {
                string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                if (!dirPath.EndsWith(@"\"))
                {
                    dirPath += @"\";
                }
                dirPath += @"Assetto Corsa Competizione\Config\";
                return dirPath;
            }

            private static string GetAccConfigFilePath()
            {
                return GetAccConfigFolderPath() + "broadcasting.json";
            }

            /// <summary>
            /// Moves sourcefile to targetDir + targetName, replacing an older backup, and returns
            /// false only when the source can neither be moved nor deleted. Example: if sourcefile
            /// is already gone, File.Move throws, the fallback File.Delete does nothing for a
            /// missing file, and the result is true.
            /// </summary>
            private static bool BackUpFileDelete(string sourcefile, string targetDir, string targetName)
            {
                string targetFullPath = targetDir + targetName;

                // A failed delete of the old backup is ignored. The Move below then fails because
                // the target still exists, and the source is deleted instead, so in that case no
                // new backup is kept but the source path is still cleared.
                if (File.Exists(targetFullPath))
                {
                    try
                    {
                        File.Delete(targetFullPath);
                    }
                    catch
                    {
                    }
                }

                try
                {
                    File.Move(sourcefile, targetFullPath);
                }
                catch
                {
                    try
                    {
                        File.Delete(sourcefile);
                    }
                    catch
                    {
                        return false;
                    }

                }

                return true;
            }

            /// <summary>
            /// Flag bits 1, 2, 4 and 8 let several problems in one parsed file be combined and
            /// tested with HasFlag. fileNotFound and jsonError stop parsing and are returned alone;
            /// emptyPW and portOutOfRange are only evaluated on a parsed object and may appear
            /// together.
            /// </summary>
            [Flags]
            private enum accErrors
            {
                none = 0,
                fileNotFound = 1 << 0,
                jsonError = 1 << 1,
                emptyPW = 1 << 2,
                portOutOfRange = 1 << 3,
            };

            /// <summary>
            /// Reads one file with the given encoding and classifies it as missing, unparsable, or
            /// parsed with zero or more content problems. The parsed JObject is returned even when
            /// content flags are set, so the setter can patch it in place and keep the rest of its
            /// keys.
            /// </summary>
            private static Tuple<JObject, accErrors> GetAccTuple(string fileFullPath, Encoding encoding)
            {
                if (!File.Exists(fileFullPath))
                {
                    return new Tuple<JObject, accErrors>(null, accErrors.fileNotFound);
                }

                JObject accJson;

                try
                {
                    // Trim strips surrounding whitespace, including trailing newlines, before
                    // JObject.Parse. Any read or parse exception becomes jsonError with a null
                    // object.
                    accJson = JObject.Parse(File.ReadAllText(fileFullPath, encoding).Trim());
                }
                catch
                {
                    return new Tuple<JObject, accErrors>(null, accErrors.jsonError);
                }

                accErrors returnError = accErrors.none;

                // A missing key yields null through the string cast, and IsNullOrWhiteSpace treats
                // null, empty and blank text alike, so all three cases set emptyPW.
                if (string.IsNullOrWhiteSpace((string)accJson["connectionPassword"]))
                {
                    returnError |= accErrors.emptyPW;
                }

                // A missing key, a non-integer value and a port outside 1024–65535 all set
                // portOutOfRange; in the first two cases the cast throws. The bounds are
                // inclusive, so 1024 and 65535 pass while 80 or 70000 are flagged.
                try
                {
                    int port = (int)accJson["updListenerPort"];
                    if (port < 1024 || port > 65535)
                    {
                        returnError |= accErrors.portOutOfRange;
                    }
                }
                catch
                {
                    returnError |= accErrors.portOutOfRange;
                }
                return new Tuple<JObject, accErrors>(accJson, returnError);
            }

            /// <summary>
            /// Tries UTF-16 first and falls back to UTF-8 only when parsing failed. A missing file,
            /// or a parsed file with content flags, is returned from the first attempt; if both
            /// attempts fail, the UTF-8 jsonError result is returned.
            /// </summary>
            private static Tuple<JObject, accErrors> GetAccTuple()
            {
                string accConfigFilePath = GetAccConfigFilePath();

                Tuple<JObject, accErrors> tuple = GetAccTuple(accConfigFilePath, System.Text.Encoding.Unicode);

                if (tuple.Item2.HasFlag(accErrors.jsonError))
                {
                    tuple = GetAccTuple(accConfigFilePath, System.Text.Encoding.UTF8);
                }
                return tuple;
            }
            #endregion
        }


        /// <summary>
        /// Handles sims whose data output needs files placed in the game: DLL plugins copied from
        /// the installer's PlugIns folder into subfolders of the install path, or, for
        /// Sim_ID.BeamNG, an unpacked mod folder under a user directory whose location is kept in a
        /// text file in the user data folder.
        /// </summary>
        private static class PlugInConfig
        {
            /// <summary>
            /// Without plugin info or an install path, the state stays Unknown with a reason and
            /// nothing is read from the game folders.
            /// </summary>
            public static EnabledStatusObject GetEnabledState(SupportedSim sim)
            {
                EnabledStatusObject returnobject = new EnabledStatusObject();
                returnobject.enabled = is_enabled.Unknown;

                if (sim.plugInInfo == null)
                {
                    returnobject.enabledStateReason = StateReason.NotUsingPlugin;
                    return returnobject;
                }

                if (sim.installationInfo == null)
                {
                    returnobject.enabledStateReason = StateReason.MissingInstallPath;
                    return returnobject;
                }

                if (string.IsNullOrEmpty(sim.installationInfo.Install_Path))
                {
                    returnobject.enabledStateReason = StateReason.MissingInstallPath;
                    return returnobject;
                }

                // Sim_ID.BeamNG is checked through its stored user directory rather than the
                // install path, and without a stored, verified directory the state is Unknown.
                // This branch reads sim.udpInfo.UDP_Port, so such a sim needs udpInfo set.
                if (sim.ID == Sim_ID.BeamNG)
                {
                    if (Get_BeamNG_UserDir() == null)
                    {
                        returnobject.enabled = is_enabled.Unknown;
                        returnobject.enabledStateReason = StateReason.MissingInstallPath;
                        return returnobject;
                    }

                    return Check_BeamNG(sim.udpInfo.UDP_Port);
                }

                else
                {
                    // Checks every DLL listed in dllNames_SubDir: the key is the file name, and
                    // the value is a subfolder appended to Install_Path by plain string
                    // concatenation, so the parts must carry their own separators. Check_PlugIn
                    // can copy a newer DLL over an older one, so this check may write to the game
                    // folder.
                    List<EnabledStatusObject> returnobjects = new List<EnabledStatusObject>();
                    foreach (KeyValuePair<string, string> keyVal in sim.plugInInfo.dllNames_SubDir)
                    {
                        returnobjects.Add(Check_PlugIn(keyVal.Key, sim.installationInfo.Install_Path + keyVal.Value));
                    }

                    // Reports the entry with the smallest StateReason value among all plugins;
                    // EnabledStatusObject is a struct, so the chosen entry is copied. Example:
                    // with results Enabled and PlugInNotFound, whichever enum member has the lower
                    // number wins. An empty dllNames_SubDir gives Unknown with UnknownError.
                    if (returnobjects.Count > 0)
                    {
                        returnobject = returnobjects[0];
                        foreach (EnabledStatusObject score in returnobjects)
                        {
                            if (score.enabledStateReason < returnobject.enabledStateReason)
                            {
                                returnobject = score;
                            }
                        }
                    }
                    else
                    {
                        returnobject.enabledStateReason = StateReason.UnknownError;
                    }
                    return returnobject;
                }
            }

            /// <summary>
            /// Uses the same gates as GetEnabledState plus a Directory.Exists check on
            /// Install_Path, and each early exit stores a ChangeStateResult on the sim. On the
            /// normal path the stored result comes from the copy or mod routines, and the returned
            /// state is a fresh check.
            /// </summary>
            public static EnabledStatusObject SetEnabledState(SupportedSim sim, bool enable)
            {

                EnabledStatusObject returnobject = new EnabledStatusObject();
                returnobject.enabled = is_enabled.Unknown;

                if (sim.plugInInfo == null)
                {
                    sim.lastChangeStateResult = ChangeStateResult.NotUsingPlugIn;
                    returnobject.enabledStateReason = StateReason.NotUsingPlugin;
                    return returnobject;
                }

                // Preset for the three install-path exits below, which return without re-checking.
                returnobject.enabledStateReason = StateReason.MissingInstallPath;

                if (sim.installationInfo == null)
                {
                    sim.lastChangeStateResult = ChangeStateResult.MissingInstallPath;
                    return returnobject;
                }

                if (string.IsNullOrEmpty(sim.installationInfo.Install_Path))
                {
                    sim.lastChangeStateResult = ChangeStateResult.MissingInstallPath;
                    return returnobject;
                }

                if (!Directory.Exists(sim.installationInfo.Install_Path))
                {
                    sim.lastChangeStateResult = ChangeStateResult.MissingInstallPath;
                    return returnobject;
                }

                // When no user directory is stored for Sim_ID.BeamNG, disabling stops here with
                // MissingInstallPath. Enabling tries Install_Path itself as the user directory: it
                // must pass Get_Verified_BeamNG_UserCurrentDir and be saved by Set_BeamNG_UserDir
                // before Config_BeamNG can locate the mod folder. Failures are logged through
                // ErrorInformer.
                if (sim.ID == Sim_ID.BeamNG)
                {
                    if (Get_BeamNG_UserDir() == null)
                    {
                        returnobject.enabled = is_enabled.Disabled;
                        sim.lastChangeStateResult = ChangeStateResult.MissingInstallPath;
                        returnobject.enabledStateReason = StateReason.MissingInstallPath;

                        if (enable)
                        {
                            if (Get_Verified_BeamNG_UserCurrentDir(sim.installationInfo.Install_Path) == null)
                            {
                                ErrorInformer.AddErrorMessage("Get_Verified_BeamNG_UserCurrentDir() FAILED, Path: " + sim.installationInfo.Install_Path);
                                return returnobject;
                            }
                            else if (!Set_BeamNG_UserDir(sim.installationInfo.Install_Path))
                            {
                                ErrorInformer.AddErrorMessage("Set_BeamNG_UserDir() FAILED, Path: " + sim.installationInfo.Install_Path);
                                return returnobject;
                            }
                        }
                        else
                        {
                            return returnobject;
                        }
                    }

                    // Config_BeamNG finds the user directory again through the stored file, which
                    // is why that file must be saved first. The returned state comes from
                    // Check_BeamNG, not from GetEnabledState.
                    sim.lastChangeStateResult = Config_BeamNG(sim.udpInfo.UDP_Port, enable);
                    return Check_BeamNG(sim.udpInfo.UDP_Port);
                }

                else
                {
                    // Copies or deletes every listed DLL and stores the smallest ChangeStateResult
                    // value among the results; with no entries, UnknownError is stored. The
                    // GetEnabledState call at the end re-checks versions and may copy again.
                    List<ChangeStateResult> returnObjects = new List<ChangeStateResult>();
                    foreach (KeyValuePair<string, string> keyVal in sim.plugInInfo.dllNames_SubDir)
                    {
                        returnObjects.Add(PlugInCopy(keyVal.Key, sim.installationInfo.Install_Path + keyVal.Value, enable));
                    }

                    if (returnObjects.Count > 0)
                    {
                        ChangeStateResult returnResult = returnObjects[0];
                        foreach (ChangeStateResult result in returnObjects)
                        {
                            if (result < returnResult)
                            {
                                returnResult = result;
                            }
                        }
                        sim.lastChangeStateResult = returnResult;
                    }
                    else
                    {
                        sim.lastChangeStateResult = ChangeStateResult.UnknownError;
                    }
                }
                return GetEnabledState(sim);
            }

            #region GetandSetEnabled
            /// <summary>
            /// Compares the DLL in the game folder with the installer's copy by file version. A
            /// missing folder is Unknown, a missing DLL is Disabled, equal versions are Enabled, an
            /// older installed DLL is replaced and then Enabled, and a newer one is Unknown.
            /// PlugInPath must end with a separator because the name is appended directly.
            /// </summary>
            private static EnabledStatusObject Check_PlugIn(string PlugInName, string PlugInPath)
            {
                EnabledStatusObject returnobject = new EnabledStatusObject();

                if (!Directory.Exists(PlugInPath))
                {
                    returnobject.enabled = is_enabled.Unknown;
                    returnobject.enabledStateReason = StateReason.PlugInFolderNotFound;
                    return returnobject;
                }

                string PlugInFullPath = PlugInPath + PlugInName;

                if (!File.Exists(PlugInFullPath))
                {
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.PlugInNotFound;
                    return returnobject;
                }

                // The reference copy lives in the PlugIns subfolder of
                // SoftwareUpdateService.GetInstallFolderPath(). Without it, the installed DLL's
                // version cannot be judged, so the state is Unknown rather than Disabled.
                string ourPlugIn = SoftwareUpdateService.GetInstallFolderPath() + @"PlugIns\" + PlugInName;
                if (!File.Exists(ourPlugIn))
                {
                    returnobject.enabled = is_enabled.Unknown;
                    returnobject.enabledStateReason = StateReason.SourcePlugInNotFound;
                    return returnobject;
                }

                // FileVersion is null when a file carries no version resource. A missing version
                // on the reference copy makes the state Unknown; on the installed copy it makes
                // the state Disabled, so enabling will overwrite that file.
                FileVersionInfo ourFileVersion = FileVersionInfo.GetVersionInfo(ourPlugIn);
                if (ourFileVersion.FileVersion == null)
                {
                    returnobject.enabled = is_enabled.Unknown;
                    returnobject.enabledStateReason = StateReason.SourcePlugInVersionUnknown;
                    return returnobject;
                }

                FileVersionInfo useFileVersion = FileVersionInfo.GetVersionInfo(PlugInFullPath);

                if (useFileVersion.FileVersion == null)
                {
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.PlugInVersionUnknown;
                    return returnobject;
                }

                Version versionOur = new Version(ourFileVersion.FileVersion);
                Version versionUse = new Version(useFileVersion.FileVersion);


                if (versionUse == versionOur)
                {
                    returnobject.enabled = is_enabled.Enabled;

                    returnobject.enabledStateReason = StateReason.Enabled;
                    return returnobject;
                }
                else if (versionUse < versionOur)
                {
                    // An older installed DLL is overwritten with the reference copy right here,
                    // during a check. If the copy fails, the result stays Disabled with
                    // PlugInVersionOld.
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.PlugInVersionOld;

                    if (PlugInCopy(PlugInName, PlugInPath, true) == ChangeStateResult.Success)
                    {
                        returnobject.enabled = is_enabled.Enabled;
                        returnobject.enabledStateReason = StateReason.Enabled;
                        return returnobject;
                    }
                    else
                    {

                        return returnobject;
                    }


                }
                else
                {
                    // A newer installed DLL is left in place and reported as Unknown with
                    // PlugInVersionNewer, so a check never replaces it with the older reference
                    // copy.
                    returnobject.enabled = is_enabled.Unknown;
                    returnobject.enabledStateReason = StateReason.PlugInVersionNewer;
                }
                return returnobject;
            }

            /// <summary>
            /// Enabling copies the reference DLL over any existing file and creates PlugInPath if
            /// needed; disabling deletes the DLL. The result is SourcePlugInNotFound,
            /// MissingInstallPath, AccessDenied, PlugInNotFound or Success.
            /// </summary>
            private static ChangeStateResult PlugInCopy(string PlugInName, string PlugInPath, bool enable)
            {
                string ourPlugIn = SoftwareUpdateService.GetInstallFolderPath() + @"PlugIns\" + PlugInName;

                if (enable)
                {
                    if (!File.Exists(ourPlugIn))
                    {
                        return ChangeStateResult.SourcePlugInNotFound;
                    }
                    else
                    {
                        if (!Directory.Exists(PlugInPath))
                        {
                            try
                            {
                                // A failed CreateDirectory is ignored; the Directory.Exists test
                                // after it decides between copying and returning
                                // MissingInstallPath.
                                Directory.CreateDirectory(PlugInPath);
                            }
                            catch
                            {
                            }
                        }
                        if (Directory.Exists(PlugInPath))
                        {

                            try
                            {
                                File.Copy(ourPlugIn, PlugInPath + PlugInName, true);
                                return ChangeStateResult.Success;
                            }
                            catch
                            {
                                return ChangeStateResult.AccessDenied;
                            }
                        }
                        else
                        {
                            return ChangeStateResult.MissingInstallPath;
                        }
                    }

                }
                else
                {
                    // Disabling a DLL that is not there returns PlugInNotFound instead of Success.
                    if (File.Exists(PlugInPath + PlugInName))
                    {
                        try
                        {
                            File.Delete(PlugInPath + PlugInName);
                            return ChangeStateResult.Success;
                        }
                        catch
                        {
                            return ChangeStateResult.AccessDenied;
                        }
                    }
                    else
                    {
                        return ChangeStateResult.PlugInNotFound;
                    }
                }
            }
            #endregion

            /*
             BeamNG
             */

            private class BeamNGConifg
            {
                /// <summary>
                /// Values parsed from the installed mod: appName and the version numbers from its
                /// Lua file, and port from port.txt. The starting values -1 and null mean "not
                /// read" and never match BMG_current_version or a real port, so an unparsed file
                /// counts as not current.
                /// </summary>
                public string appName = null;
                public string portFullPath = null;
                /// <summary>
                /// Fixed mod name used to build the unpacked mod folder, the Lua file name and the
                /// zip file name in BeamNG_Install.
                /// </summary>
                public string modName = "racehub_udp";
                public int versionMajor = -1;
                public int versionMinor = -1;
                public int port = -1;
            }

            /// <summary>
            /// The installed mod counts as current only when its Lua file declares exactly this
            /// appName with versionMajor 1 and versionMinor 1; otherwise Config_BeamNG reinstalls
            /// it from the zip.
            /// </summary>
            private static string BMG_current_appName = "racehub_udp";
            private static Version BMG_current_version = new Version(1, 1);

            /// <summary>
            /// Reads the stored user directory from the text file in the user data folder and
            /// returns the verified "current" subfolder path. It returns null when that file is
            /// absent or the stored path fails verification, and a read error deletes the text
            /// file, so a later enable stores a path again.
            /// </summary>
            private static string Get_BeamNG_UserDir()
            {
                string filePath = Misc.AddDirSlash(SoftwareUpdateService.GetWinUserDataPath()) + "BeamNg_UserDir.txt";

                string result;

                if (File.Exists(filePath))
                {
                    try
                    {
                        result = Get_Verified_BeamNG_UserCurrentDir(File.ReadAllText(filePath));

                    }
                    catch
                    {
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch
                        {
                        }
                        result = null;
                    }
                }
                else
                {
                    return null;
                }

                return result;
            }

            /// <summary>
            /// Looks for the default user directory under LocalApplicationData and stores it if it
            /// verifies. The base folder is stored, not the returned subfolder, because
            /// Get_BeamNG_UserDir adds the subfolder again on every read.
            /// </summary>
            private static bool Find_BeamNG_UserDir()
            {
                string userDirPath = Misc.AddDirSlash(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)) + "BeamNG" + @"\";

                return Get_Verified_BeamNG_UserCurrentDir(userDirPath) != null && Set_BeamNG_UserDir(userDirPath);
            }

            /// <summary>
            /// Overwrites the stored-path file with the raw folder path and returns false for a
            /// null or empty path or when the write throws. The value must end with a separator
            /// because Get_Verified_BeamNG_UserCurrentDir appends names directly to it.
            /// </summary>
            private static bool Set_BeamNG_UserDir(string userDirPath)
            {
                if (string.IsNullOrEmpty(userDirPath))
                {
                    return false;
                }
                string filePath = Misc.AddDirSlash(SoftwareUpdateService.GetWinUserDataPath()) + "BeamNg_UserDir.txt";
                try
                {
                    File.WriteAllText(filePath, userDirPath);
                }
                catch
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Accepts a folder when its "current" subfolder exists or, failing that, when the ini
            /// file sits directly inside it. Either way the returned value is the path plus the
            /// "current" subfolder, even if only the ini file was found; a folder that does not
            /// exist gives null.
            /// </summary>
            private static string Get_Verified_BeamNG_UserCurrentDir(string path)
            {
                if (!Directory.Exists(path))
                {
                    return null;
                }

                string guess = path + "BeamNG.drive" + @"\current\";

                if (!Directory.Exists(guess))
                {
                    if (!File.Exists(path + "BeamNG.drive.ini"))
                    {
                        return null;
                    }
                }

                return guess;
            }

            /// <summary>
            /// Compares the installed mod with BMG_current_appName and BMG_current_version and with
            /// the expected port. A missing user directory or Lua file gives Disabled with that
            /// reason; a current mod with a matching port gives Enabled; a current mod with another
            /// port gives Disabled with DifferentlyConfigured.
            /// </summary>
            private static EnabledStatusObject Check_BeamNG(int port)
            {
                EnabledStatusObject returnObject = new EnabledStatusObject();

                returnObject.enabled = is_enabled.Unknown;

                var result = Get_BeamNG_Config();
                BeamNGConifg bmgConfig = result.Item1;

                if (bmgConfig == null)
                {
                    returnObject.enabledStateReason = result.Item2;
                    returnObject.enabled = is_enabled.Disabled;
                    return returnObject;
                }

                // A mod with a different name or version falls through and is returned as Unknown
                // with no reason assigned; Config_BeamNG treats the same case as a reinstall.
                if ((bmgConfig.appName == BMG_current_appName) &&
                    (bmgConfig.versionMajor == BMG_current_version.Major) &&
                    (bmgConfig.versionMinor == BMG_current_version.Minor))
                {
                    if (bmgConfig.port == port)
                    {
                        returnObject.enabledStateReason = StateReason.Enabled;
                        returnObject.enabled = is_enabled.Enabled;
                        return returnObject;
                    }
                    else
                    {
                        returnObject.enabledStateReason = StateReason.DifferentlyConfigured;
                        returnObject.enabled = is_enabled.Disabled;
                        return returnObject;
                    }
                }
                return returnObject;
            }

            /// <summary>
            /// Returns null plus a reason when the user directory or the mod's Lua file is missing.
            /// Otherwise it returns a filled BeamNGConifg paired with StateReason.Max, which
            /// callers ignore because they read Item2 only when Item1 is null.
            /// </summary>
            private static Tuple<BeamNGConifg, StateReason> Get_BeamNG_Config()
            {
                BeamNGConifg bmgConfig = new BeamNGConifg();
                string userDir = Get_BeamNG_UserDir();
                if (string.IsNullOrEmpty(userDir))
                {
                    return new Tuple<BeamNGConifg, StateReason>(null, StateReason.MissingInstallPath);
                }

                string modPathFull = userDir + @"mods\unpacked\" + bmgConfig.modName + @"\lua\vehicle\protocols\";
                string modLuaFullPath = modPathFull + bmgConfig.modName + ".lua";


                if (!File.Exists(modLuaFullPath))
                {
                    return new Tuple<BeamNGConifg, StateReason>(null, StateReason.PlugInNotFound);
                }

                bmgConfig.portFullPath = modPathFull + "port.txt";
                // port.txt is optional. A missing file leaves port at -1 and unparsable text sets
                // -1; neither equals a real port, so Check_BeamNG reports DifferentlyConfigured
                // and Config_BeamNG rewrites the file.
                if (File.Exists(bmgConfig.portFullPath))
                {
                    try
                    {
                        bmgConfig.port = Convert.ToInt32(File.ReadAllText(bmgConfig.portFullPath));
                    }
                    catch
                    {
                        bmgConfig.port = -1;
                    }
                }


                // Scans the Lua lines that contain both "local" and one of the three names, splits
                // them on '=' and uses only lines with exactly two parts. Example: local
                // versionMajor = 1 splits into "local versionMajor " and " 1", and Convert.ToInt32
                // accepts the surrounding spaces, giving 1. An appName value has its spaces and
                // double quotes trimmed.
                try
                {
                    char[] delCharArray = { '=' };
                    string[] lines = File.ReadAllLines(modLuaFullPath);

                    foreach (string line in lines)
                    {
                        if (line.Contains("local"))
                        {
                            if (line.Contains("appName") || line.Contains("versionMajor") || line.Contains("versionMinor"))
                            {
                                string[] parse = line.Split(delCharArray, System.StringSplitOptions.RemoveEmptyEntries);
                                if (parse.Length == 2)
                                {
                                    if (parse[0].Contains("appName"))
                                    {
                                        bmgConfig.appName = parse[1].Trim().Trim('"');
                                    }
                                    else if (parse[0].Contains("versionMajor"))
                                    {
                                        try
                                        {
                                            bmgConfig.versionMajor = Convert.ToInt32(parse[1]);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (parse[0].Contains("versionMinor"))
                                    {
                                        try
                                        {
                                            bmgConfig.versionMinor = Convert.ToInt32(parse[1]);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }


                        // Stops after the first line at which all three values are known. A read
                        // failure or an unparsable number leaves the -1 or null markers in place,
                        // so the mod counts as not current.
                        if ((bmgConfig.versionMajor >= 0) && (bmgConfig.versionMinor >= 0) && (bmgConfig.appName != null))
                        {
                            break;
                        }
                    }
                }
                catch
                {
                }

                return new Tuple<BeamNGConifg, StateReason>(bmgConfig, StateReason.Max);
            }

            /// <summary>
            /// Enabling keeps a current mod and rewrites only port.txt when the port differs; any
            /// other installed state is removed and reinstalled from the zip. Disabling removes the
            /// mod and also deletes the stored-path file.
            /// </summary>
            private static ChangeStateResult Config_BeamNG(int port, bool enable)
            {
                if (enable)
                {
                    BeamNGConifg bmgConfig = Get_BeamNG_Config().Item1;
                    if ((bmgConfig != null) && (bmgConfig.appName == BMG_current_appName) && (bmgConfig.versionMajor == BMG_current_version.Major) && (bmgConfig.versionMinor == BMG_current_version.Minor) && (bmgConfig.portFullPath != null))
                    {
                        if (port != bmgConfig.port)
                        {
                            try
                            {
                                // The port is read back after writing; a mismatch falls through to
                                // the reinstall below instead of returning Success. Read or write
                                // exceptions return AccessDenied without reinstalling.
                                File.WriteAllText(bmgConfig.portFullPath, port.ToString());

                                if (port == Convert.ToInt32(File.ReadAllText(bmgConfig.portFullPath)))
                                {
                                    return ChangeStateResult.Success;
                                }
                            }
                            catch
                            {
                                return ChangeStateResult.AccessDenied;
                            }
                        }
                        else
                        {
                            return ChangeStateResult.AlreadySet;
                        }
                    }

                    // Uninstall runs with false so the stored-path file survives and
                    // BeamNG_Install can still resolve the user directory. The old folder must go
                    // first because ZipFile.ExtractToDirectory throws when a file it would create
                    // already exists; an AccessDenied from the removal stops the install.
                    ChangeStateResult uninstallResult = BeamNG_Uninstall(false);

                    if (uninstallResult == ChangeStateResult.AccessDenied)
                    {
                        return uninstallResult;
                    }

                    return BeamNG_Install(port);
                }
                else
                {
                    // Disabling removes the mod folder and the stored-path file, so a later check
                    // reports a missing install path until a directory is stored again.
                    return BeamNG_Uninstall(true);
                }
            }

            /// <summary>
            /// Deletes the stored-path file; afterwards Get_BeamNG_UserDir returns null until a
            /// path is stored again. Errors are logged through ErrorInformer, not thrown.
            /// </summary>
            private static void DeleteUserDirFile()
            {
                string UserDirPatch = Misc.AddDirSlash(SoftwareUpdateService.GetWinUserDataPath()) + "BeamNg_UserDir.txt";
                if (File.Exists(UserDirPatch))
                {
                    try
                    {
                        File.Delete(UserDirPatch);
                    }
                    catch (Exception ex)
                    {
                        ErrorInformer.AddException(ex);
                    }
                }
            }

            /// <summary>
            /// Deletes the whole unpacked mod folder recursively. Without a resolvable user
            /// directory it returns ConfigNotFound, and a mod folder that is already absent still
            /// gives Success.
            /// </summary>
            private static ChangeStateResult BeamNG_Uninstall(bool deleteUserDirFile)
            {
                BeamNGConifg bmgConfig = new BeamNGConifg();
                string userDir = Get_BeamNG_UserDir();
                if (string.IsNullOrEmpty(userDir))
                {
                    if (deleteUserDirFile)
                    {
                        DeleteUserDirFile();
                    }
                    return ChangeStateResult.ConfigNotFound;
                }

                string modPathFull = userDir + @"mods\unpacked\" + bmgConfig.modName + @"\";

                try
                {
                    if (Directory.Exists(modPathFull))
                    {
                        Directory.Delete(modPathFull, true);
                    }
                }
                catch (Exception ex)
                {
                    ErrorInformer.AddException(ex);
                    return ChangeStateResult.AccessDenied;
                }

                if (deleteUserDirFile)
                {
                    DeleteUserDirFile();
                }

                return ChangeStateResult.Success;
            }

            private static ChangeStateResult BeamNG_Install(int port)
            {
                BeamNGConifg bmgConfigOur = new BeamNGConifg();
                string userDir = Get_BeamNG_UserDir();

                if (string.IsNullOrEmpty(userDir))
                {
                    return ChangeStateResult.MissingInstallPath;
                }

                string bmgZip = SoftwareUpdateService.GetInstallFolderPath() + @"PlugIns\BeamNG_" + bmgConfigOur.modName + ".zip";
                string bmgModUserDir = userDir;


                if (!File.Exists(bmgZip))
                {
                    return ChangeStateResult.SourcePlugInNotFound;
                }

                try
                {
                    ZipFile.ExtractToDirectory(bmgZip, bmgModUserDir);
                }
                catch (Exception ex)
                {
                    ErrorInformer.AddException(ex);
                    return ChangeStateResult.AccessDenied;
                }

                string modLuaFullPath = userDir + @"mods\unpacked\" + bmgConfigOur.modName + @"\lua\vehicle\protocols\" + bmgConfigOur.modName + ".lua";

                if (!File.Exists(modLuaFullPath))
                {
                    return ChangeStateResult.PlugInNotFound;
                }
                else
                {
                    bmgConfigOur.portFullPath = userDir + @"mods\unpacked\" + bmgConfigOur.modName + @"\lua\vehicle\protocols\port.txt";

                    // A failed port write is swallowed and Success is still returned; the
                    // Check_BeamNG that follows then compares against whatever port.txt holds, if
                    // anything.
                    try
                    {
                        File.WriteAllText(bmgConfigOur.portFullPath, port.ToString());
                        bmgConfigOur.port = port;
                    }
                    catch
                    {
                    }
                    return ChangeStateResult.Success;
                }

            }
        }

        /// <summary>
        /// Sets up sims that send UDP data configured in the game's own settings files; the
        /// handlers cover XML, JSON, INI-style and cfg files. Each Sim_ID is routed to a checker
        /// and a matching setter that must agree on the expected values, or a successful set would
        /// still check as DifferentlyConfigured.
        /// </summary>
        private static class XMLConfig
        {
            /// <summary>
            /// Routes by Sim_ID, and sims without udpInfo are reported as NotUsingUDP. The grouped
            /// IDs pass per-version arguments to the shared XML checkers, and an ID with no
            /// settings folder in Get_CM_Folder gives Unknown with ConfigNotFound.
            /// </summary>
            public static EnabledStatusObject GetEnabledState(SupportedSim sim)
            {
                if (sim.udpInfo == null)
                {
                    return new EnabledStatusObject()
                    {
                        enabled = is_enabled.Unknown,
                        enabledStateReason = StateReason.NotUsingUDP,
                    };
                }
                // These four sims keep their settings in files not covered by Get_CM_Folder and
                // have their own checkers. The WRC_G branch uses a different IP string from the
                // others, and its setter in SetEnabledState uses the same one.
                if (sim.ID == Sim_ID.KartK)
                {
                    return Check_KartKraft(sim.udpInfo.UDP_Port, "127.0.0.1");
                }
                else if (sim.ID == Sim_ID.WRC)
                {
                    return Check_WRC(sim.udpInfo.UDP_Port, "127.0.0.1");
                }
                else if (sim.ID == Sim_ID.WRC_G)
                {
                    return Check_WRC_G(sim.udpInfo.UDP_Port, "127.0.1.1");
                }
                else if (sim.ID == Sim_ID.WF_2)
                {
                    return Check_WF2_UDP(sim.udpInfo.UDP_Port, "127.0.0.1");
                }
                else
                {
                    string dirPath = Get_CM_Folder(sim.ID);
                    if (dirPath == null)
                    {
                        return new EnabledStatusObject()
                        {
                            enabled = is_enabled.Unknown,
                            enabledStateReason = StateReason.ConfigNotFound,
                        };
                    }
                    // The third argument is the expected extradata value, which differs between
                    // these ID groups (1, 2 or 3), and the fourth is the XML path below
                    // hardware_settings_config. SetEnabledState passes the same pairs to
                    // Config_UDP_Settings_v1.
                    if (sim.ID == Sim_ID.F1_2010 || sim.ID == Sim_ID.F1_2011 || sim.ID == Sim_ID.Grid || sim.ID == Sim_ID.Dirt_2)
                    {
                        return Check_UDP_v1(dirPath, sim.udpInfo.UDP_Port, "1", "motion", "true", "127.0.0.1", "1");
                    }
                    else if (sim.ID == Sim_ID.F1_2012)
                    {
                        return Check_UDP_v1(dirPath, sim.udpInfo.UDP_Port, "2", "motion", "true", "127.0.0.1", "1");
                    }
                    else if (sim.ID == Sim_ID.F1_2013 || sim.ID == Sim_ID.F1_2014 || sim.ID == Sim_ID.Grid2 || sim.ID == Sim_ID.GridA)
                    {
                        return Check_UDP_v1(dirPath, sim.udpInfo.UDP_Port, "3", "motion", "true", "127.0.0.1", "1");
                    }

                    else if (sim.ID == Sim_ID.DirtR || sim.ID == Sim_ID.DR2 || sim.ID == Sim_ID.Dirt4 || sim.ID == Sim_ID.GRID19 || sim.ID == Sim_ID.GridL)
                    {
                        // These IDs keep the UDP settings on a udp element nested under
                        // motion_platform instead of as attributes on motion itself.
                        return Check_UDP_v1(dirPath, sim.udpInfo.UDP_Port, "3", "motion_platform/udp", "true", "127.0.0.1", "1");
                    }
                    else if (sim.ID == Sim_ID.F1_2015 || sim.ID == Sim_ID.F1_2016)
                    {
                        // F1_2015 and F1_2016 use the v2 layout, where the settings sit on one of
                        // the elements udp or udp0 to udp3 under motion.
                        return Check_UDP_v2(dirPath, sim.udpInfo.UDP_Port, "true", "127.0.0.1");
                    }
                    else if (sim.ID == Sim_ID.F1_2017)
                    {
                        // An empty format turns off the format comparison in Check_UDP_v3, and
                        // F1_2017 is given no format. From F1_2018 on, the expected format comes
                        // from sim.udpInfo.receiveDataFormat, and in this method F1_2021 is the
                        // one ID expecting the send rate written as 60hz.
                        return Check_UDP_v3(dirPath, sim.udpInfo.UDP_Port, "", "60");
                    }
                    else if (sim.ID == Sim_ID.F1_2018 || sim.ID == Sim_ID.F1_2019 || sim.ID == Sim_ID.F1_2020)
                    {
                        return Check_UDP_v3(dirPath, sim.udpInfo.UDP_Port, sim.udpInfo.receiveDataFormat, "60");
                    }
                    else if (sim.ID == Sim_ID.F1_2021)
                    {
                        return Check_UDP_v3(dirPath, sim.udpInfo.UDP_Port, sim.udpInfo.receiveDataFormat, "60hz");
                    }
                    else if (sim.ID == Sim_ID.F1_2022)
                    {
                        return Check_UDP_v3(dirPath, sim.udpInfo.UDP_Port, sim.udpInfo.receiveDataFormat, "60");
                    }
                    else if (sim.ID == Sim_ID.F1_2023)
                    {
                        return Check_UDP_v3(dirPath, sim.udpInfo.UDP_Port, sim.udpInfo.receiveDataFormat, "60");
                    }
                    else if (sim.ID == Sim_ID.F1_2024)
                    {
                        return Check_UDP_v3(dirPath, sim.udpInfo.UDP_Port, sim.udpInfo.receiveDataFormat, "60");
                    }
                    else if (sim.ID == Sim_ID.F1_2025)
                    {
                        return Check_UDP_v3(dirPath, sim.udpInfo.UDP_Port, sim.udpInfo.receiveDataFormat, "60");
                    }
                    
                }
                return new EnabledStatusObject()
                {
                    enabled = is_enabled.Unknown,
                    enabledStateReason = StateReason.UnknownError
                };

            }

            /// <summary>
            /// Mirrors GetEnabledState's routing, stores the setter's ChangeStateResult on the sim
            /// and returns a fresh GetEnabledState, so both methods must list the same IDs with
            /// matching arguments.
            /// </summary>
            public static EnabledStatusObject SetEnabledState(SupportedSim sim, bool enable)
            {
                if (sim.udpInfo == null)
                {
                    sim.lastChangeStateResult = ChangeStateResult.NotUsingUDP;
                    return new EnabledStatusObject()
                    {
                        enabled = is_enabled.Unknown,
                        enabledStateReason = StateReason.NotUsingUDP,
                    };
                }
                if (sim.ID == Sim_ID.KartK)
                {
                    sim.lastChangeStateResult = Config_KartKraft(sim.udpInfo.UDP_Port, enable, "127.0.0.1");
                    return GetEnabledState(sim);
                }
                else if (sim.ID == Sim_ID.WRC)
                {
                    sim.lastChangeStateResult = Config_WRC(sim.udpInfo.UDP_Port, enable, "127.0.0.1");
                    return GetEnabledState(sim);
                }
                else if (sim.ID == Sim_ID.WRC_G)
                {
                    sim.lastChangeStateResult = Config_WRC_G(sim.udpInfo.UDP_Port, enable, "127.0.1.1");
                    return GetEnabledState(sim);
                }
                else if (sim.ID == Sim_ID.WF_2)
                {
                    sim.lastChangeStateResult = Config_WF2_UDP(sim.udpInfo.UDP_Port, enable, "127.0.0.1");
                    return GetEnabledState(sim);
                }
                else
                {
                    string dirPath = Get_CM_Folder(sim.ID);
                    if (dirPath == null)
                    {
                        // No settings folder exists for this ID, so ConfigNotFound is stored and
                        // returned without a re-check.
                        sim.lastChangeStateResult = ChangeStateResult.ConfigNotFound;

                        return new EnabledStatusObject()
                        {
                            enabled = is_enabled.Unknown,
                            enabledStateReason = StateReason.ConfigNotFound,
                        };
                    }

                    if (sim.ID == Sim_ID.F1_2010 || sim.ID == Sim_ID.F1_2011 || sim.ID == Sim_ID.Grid || sim.ID == Sim_ID.Dirt_2)
                    {
                        sim.lastChangeStateResult = Config_UDP_Settings_v1(dirPath, sim.udpInfo.UDP_Port, enable, "1", "motion", "127.0.0.1", "1");
                    }
                    else if (sim.ID == Sim_ID.F1_2012)
                    {
                        sim.lastChangeStateResult = Config_UDP_Settings_v1(dirPath, sim.udpInfo.UDP_Port, enable, "2", "motion", "127.0.0.1", "1");
                    }
                    else if (sim.ID == Sim_ID.F1_2013 || sim.ID == Sim_ID.F1_2014 || sim.ID == Sim_ID.Grid2 || sim.ID == Sim_ID.GridA)
                    {
                        sim.lastChangeStateResult = Config_UDP_Settings_v1(dirPath, sim.udpInfo.UDP_Port, enable, "3", "motion", "127.0.0.1", "1");
                    }
                    else if (sim.ID == Sim_ID.DirtR || sim.ID == Sim_ID.DR2 || sim.ID == Sim_ID.Dirt4 || sim.ID == Sim_ID.GRID19 || sim.ID == Sim_ID.GridL)
                    {
                        sim.lastChangeStateResult = Config_UDP_Settings_v1(dirPath, sim.udpInfo.UDP_Port, enable, "3", "motion_platform/udp", "127.0.0.1", "1");
                    }
                    else if (sim.ID == Sim_ID.F1_2015 || sim.ID == Sim_ID.F1_2016)
                    {
                        sim.lastChangeStateResult = Config_UDP_Settings_v2(dirPath, sim.udpInfo.UDP_Port, enable, "127.0.0.1");
                    }
                    else if (sim.ID == Sim_ID.F1_2017)
                    {
                        // The v3 setter is given broadcast "false" and the loopback IP, the same
                        // values Check_UDP_v3 compares against through its defaults.
                        sim.lastChangeStateResult = Config_UDP_Settings_v3(dirPath, sim.udpInfo.UDP_Port, enable, "", "60", "false", "127.0.0.1");
                    }
                    else if (sim.ID == Sim_ID.F1_2018 || sim.ID == Sim_ID.F1_2019 || sim.ID == Sim_ID.F1_2020)
                    {
                        sim.lastChangeStateResult = Config_UDP_Settings_v3(dirPath, sim.udpInfo.UDP_Port, enable, sim.udpInfo.receiveDataFormat, "60", "false", "127.0.0.1");
                    }
                    else if (sim.ID == Sim_ID.F1_2021)
                    {
                        sim.lastChangeStateResult = Config_UDP_Settings_v3(dirPath, sim.udpInfo.UDP_Port, enable, sim.udpInfo.receiveDataFormat, "60hz", "false", "127.0.0.1");
                    }
                    else if (sim.ID == Sim_ID.F1_2022)
                    {
                        sim.lastChangeStateResult = Config_UDP_Settings_v3(dirPath, sim.udpInfo.UDP_Port, enable, sim.udpInfo.receiveDataFormat, "60", "false", "127.0.0.1");
                    }
                    else if (sim.ID == Sim_ID.F1_2023)
                    {
                        // From F1_2023 on, the v3_1 setter also writes onlineNames="on" and builds
                        // the send rate from the integer 60 without the hz suffix, giving "60" as
                        // the checker expects; Check_UDP_v3 does not read onlineNames.
                        sim.lastChangeStateResult = Config_UDP_Settings_v3_1(dirPath, sim.udpInfo.UDP_Port, enable, sim.udpInfo.receiveDataFormat, 60, "false", false, "127.0.0.1", "on");
                    }
                    else if (sim.ID == Sim_ID.F1_2024)
                    {
                        sim.lastChangeStateResult = Config_UDP_Settings_v3_1(dirPath, sim.udpInfo.UDP_Port, enable, sim.udpInfo.receiveDataFormat, 60, "false", false, "127.0.0.1", "on");
                    }
                    else if (sim.ID == Sim_ID.F1_2025)
                    {
                        sim.lastChangeStateResult = Config_UDP_Settings_v3_1(dirPath, sim.udpInfo.UDP_Port, enable, sim.udpInfo.receiveDataFormat, 60, "false", false, "127.0.0.1", "on");
                    }
                    else
                    {
                        sim.lastChangeStateResult = ChangeStateResult.UnknownError;
                    }
                }
                return GetEnabledState(sim);
            }

            #region Get
            /// <summary>
            /// Maps a Sim_ID to its settings folder under Documents. The result has no trailing
            /// separator, so callers append paths that start with a backslash. Unlisted IDs give
            /// null, which both XMLConfig entry points report as ConfigNotFound.
            /// </summary>
            private static string Get_CM_Folder(Sim_ID iD)
            {
                string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

                if (iD == Sim_ID.F1_2010)
                { 
                    dirPath += @"\My Games\FormulaOne";
                }
                else if (iD == Sim_ID.F1_2011)
                { 
                    dirPath += @"\My Games\FormulaOne2011";
                }
                else if (iD == Sim_ID.F1_2012)
                { 
                    dirPath += @"\My Games\FormulaOne2012";
                }
                else if (iD == Sim_ID.F1_2013)
                { 
                    dirPath += @"\My Games\FormulaOne2013";
                }
                else if (iD == Sim_ID.F1_2014)
                { 
                    dirPath += @"\My Games\FormulaOne2014";
                }
                else if (iD == Sim_ID.F1_2015)
                { 
                    dirPath += @"\My Games\F1 2015";
                }
                else if (iD == Sim_ID.F1_2016)
                { 
                    dirPath += @"\My Games\F1 2016";
                }
                else if (iD == Sim_ID.F1_2017)
                { 
                    dirPath += @"\My Games\F1 2017";
                }
                else if (iD == Sim_ID.F1_2018)
                { 
                    dirPath += @"\My Games\F1 2018";
                }
                else if (iD == Sim_ID.F1_2019)
                { 
                    dirPath += @"\My Games\F1 2019";
                }
                else if (iD == Sim_ID.F1_2020)
                { 
                    dirPath += @"\My Games\F1 2020";
                }
                else if (iD == Sim_ID.F1_2021)
                { 
                    dirPath += @"\My Games\F1 2021";
                }
                else if (iD == Sim_ID.F1_2022)
                {
                    dirPath += @"\My Games\F1 22";
                }
                else if (iD == Sim_ID.F1_2023)
                {
                    dirPath += @"\My Games\F1 23";
                }
                else if (iD == Sim_ID.F1_2024)
                {
                    dirPath += @"\My Games\F1 24";
                }
                else if (iD == Sim_ID.F1_2025)
                {
                    dirPath += @"\My Games\F1 25";
                }
                else if (iD == Sim_ID.Dirt_2)
                { 
                    dirPath += @"\My Games\DiRT2";
                }
                else if (iD == Sim_ID.DirtR)
                { 
                    dirPath += @"\My Games\DiRT Rally";
                }
                else if (iD == Sim_ID.DR2)
                { 
                    dirPath += @"\My Games\DiRT Rally 2.0";
                }
                else if (iD == Sim_ID.Dirt4)
                { 
                    dirPath += @"\My Games\DiRT 4";
                }
                else if (iD == Sim_ID.Grid)
                { 
                    // Sim_ID.Grid is the one entry here not placed under My Games.
                    dirPath += @"\Codemasters\GRID";
                }
                else if (iD == Sim_ID.Grid2)
                { 
                    dirPath += @"\My Games\GRID 2";
                }
                else if (iD == Sim_ID.GridA)
                { 
                    dirPath += @"\My Games\GRID Autosport";
                }
                else if (iD == Sim_ID.GRID19)
                { 
                    dirPath += @"\My Games\GRID (2019)";
                }
                else if (iD == Sim_ID.GridL)
                { 
                    dirPath += @"\My Games\GRID Legends";
                }
                else
                {
                    dirPath = null;
                }
                return dirPath;

            }
            #endregion

            #region Set


            /// <summary>
            /// Finds the first udp child of hardware_settings_config/motion that carries all
            /// required attributes, sets them to the requested values and saves only if something
            /// changed. Returns ConfigNotFound for a missing file; ConfigFileError for unloadable
            /// XML, a missing motion node or no complete udp element; AccessDenied when saving
            /// fails; and AlreadySet when nothing changed.
            /// </summary>
            private static ChangeStateResult Config_UDP_Settings_v3(string folder, int Port, bool Enabled = true, string format = "", string sendRate = "60", string broadcast = "false", string ip = "127.0.0.1")
            {
                // bool.ToString gives True or False; lowering it matches the true/false spelling
                // used in the file.
                string UDP_Enabled = Enabled.ToString().ToLower();
                string UDP_Port = Port.ToString();

                string filePath = folder + @"\hardwaresettings\hardware_settings_config.xml";

                if (!File.Exists(filePath))
                {
                    return ChangeStateResult.ConfigNotFound;
                }

                XmlDocument xmlDoc = new XmlDocument();
                // A null XmlResolver keeps XmlDocument from resolving external DTDs or entities
                // while loading.
                xmlDoc.XmlResolver = null;

                try
                {
                    xmlDoc.Load(filePath);
                }
                catch
                {
                    return ChangeStateResult.ConfigFileError;
                }

                XmlNode xMotion = xmlDoc.SelectSingleNode("hardware_settings_config/motion");

                if (xMotion == null)
                {
                    return ChangeStateResult.ConfigFileError;
                }

                bool saveFile = false;
                bool foundUDP = false;


                foreach (XmlNode child in xMotion.ChildNodes)
                {

                    // The required attributes are enabled, broadcast, ip, port, sendRate and, when
                    // a format is given, format. An element missing any of them is skipped, but
                    // values it did carry have already been changed in the in-memory document and
                    // are written too if a complete element later triggers a save.
                    if (child.Name == "udp")
                    {

                        bool changeValue = false;
                        bool foundEnable = false;
                        bool foundBroadcast = false;
                        bool foundIP = false;
                        bool foundPort = false;
                        bool foundSendRate = false;
                        bool foundFormat = false;

                        // An empty format counts as found from the start, so elements without a
                        // format attribute still qualify.
                        if (format == "")
                        {
                            foundFormat = true;
                        }

                        foreach (System.Xml.XmlNode subchild in child.Attributes)
                        {

                            if (subchild.Name == "enabled")
                            {
                                if (subchild.Value != UDP_Enabled)
                                {
                                    subchild.Value = UDP_Enabled;
                                    changeValue = true;
                                }
                                foundEnable = true;
                            }
                            else if (subchild.Name == "broadcast")
                            {
                                if (subchild.Value != broadcast)
                                {
                                    subchild.Value = broadcast;
                                    changeValue = true;
                                }
                                foundBroadcast = true;
                            }
                            else if (subchild.Name == "ip")
                            {
                                if (subchild.Value != ip)
                                {
                                    subchild.Value = ip;
                                    changeValue = true;
                                }
                                foundIP = true;
                            }
                            else if (subchild.Name == "port")
                            {
                                if (subchild.Value != UDP_Port)
                                {
                                    subchild.Value = UDP_Port;
                                    changeValue = true;
                                }
                                foundPort = true;
                            }
                            else if (subchild.Name == "sendRate")
                            {
                                if (subchild.Value != sendRate)
                                {
                                    subchild.Value = sendRate;
                                    changeValue = true;
                                }
                                foundSendRate = true;
                            }
                            else if (subchild.Name == "format")
                            {
                                if (format != "")
                                {
                                    if (subchild.Value != format)
                                    {
                                        subchild.Value = format;
                                        changeValue = true;
                                    }
                                    foundFormat = true;
                                }
                            }
                        }

                        // saveFile takes only this element's change flag, and the loop stops at
                        // the first complete element.
                        if (foundEnable && foundBroadcast && foundIP && foundPort && foundSendRate && foundFormat)
                        {
                            foundUDP = true;
                            saveFile = changeValue;
                            break;
                        }
                    }
                }

                if (foundUDP)
                {
                    // Clears the read-only flag and keeps the previous file as
                    // hardware_settings_config_old.xml by deleting any older _old copy and
                    // renaming the current one. If that fails, the current file is deleted after a
                    // 500 ms pause; Save writes a new file in either case, and only a failed Save
                    // returns AccessDenied.
                    if (saveFile)
                    {
                        Misc.SetReadOnlyAttribute(filePath, false);
                        Thread.Sleep(100);

                        string xommlOldFilePath = folder + @"\hardwaresettings\hardware_settings_config_old.xml";

                        try
                        {
                            if (File.Exists(xommlOldFilePath))
                            {
                                Misc.SetReadOnlyAttribute(xommlOldFilePath, false);
                                File.Delete(xommlOldFilePath);

                            }
                            if (File.Exists(filePath))
                            {
                                Misc.SetReadOnlyAttribute(filePath, false);
                                File.Move(filePath, xommlOldFilePath);
                            }
                        }
                        catch
                        {
                            Thread.Sleep(500);
                            try
                            {
                                Misc.SetReadOnlyAttribute(filePath, false);
                                File.Delete(filePath);
                            }
                            catch
                            {
                                Thread.Sleep(500);
                            }
                        }
                        try
                        {
                            xmlDoc.Save(filePath);
                            return ChangeStateResult.Success;
                        }
                        catch
                        {
                            return ChangeStateResult.AccessDenied;
                        }
                    }
                    else
                    {
                        return ChangeStateResult.AlreadySet;
                    }
                }
                else
                {
                    return ChangeStateResult.ConfigFileError;
                }
            }

            /// <summary>
            /// Works like Config_UDP_Settings_v3, but onlineNames is also required and written, and
            /// the send rate is an integer with an optional suffix: SendRate 60 with SendrateAddHz
            /// true becomes "60hz", and with false it becomes "60".
            /// </summary>
            private static ChangeStateResult Config_UDP_Settings_v3_1(string folder, int Port, bool Enabled = true, string format = "", int SendRate = 60, string broadcast = "false", bool SendrateAddHz = false, string ip = "127.0.0.1", string onlineNames = "on")
            {
                string UDP_Enabled = Enabled.ToString().ToLower();
                string UDP_Port = Port.ToString();
                string UDP_sendRate = SendRate.ToString();

                if (SendrateAddHz)
                {
                    UDP_sendRate += "hz";
                }

                string filePath = folder + @"\hardwaresettings\hardware_settings_config.xml";

                if (!File.Exists(filePath))
                {
                    return ChangeStateResult.ConfigNotFound;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                try
                {
                    xmlDoc.Load(filePath);
                }
                catch
                {
                    return ChangeStateResult.ConfigFileError;
                }

                XmlNode xMotion = xmlDoc.SelectSingleNode("hardware_settings_config/motion");

                if (xMotion == null)
                {
                    return ChangeStateResult.ConfigFileError;
                }

                bool xommlFoundUDP = false;
                bool xommlConfigured = false;
                foreach (System.Xml.XmlNode xommlchild in xMotion.ChildNodes)
                {
                    if (xommlchild.Name == "udp")
                    {

                        bool xommlChangeValue = false;
                        bool xommlFoundEnable = false;
                        bool xommlFoundBroadcast = false;
                        bool xommlFoundIP = false;
                        bool xommlFoundPort = false;
                        bool xommlFoundSendRate = false;
                        bool xommlFoundFormat = false;
                        bool xommlFoundOnlieNames = false;

                        if (format == "")
                        {
                            xommlFoundFormat = true;
                        }

                        foreach (System.Xml.XmlNode xommlsubchild in xommlchild.Attributes)
                        {
                            if (xommlsubchild.Name == "enabled")
                            {
                                if (xommlsubchild.Value != UDP_Enabled)
                                {
                                    xommlsubchild.Value = UDP_Enabled;
                                    xommlChangeValue = true;
                                }
                                xommlFoundEnable = true;
                            }
                            else if (xommlsubchild.Name == "broadcast")
                            {
                                if (xommlsubchild.Value != broadcast)
                                {
                                    xommlsubchild.Value = broadcast;
                                    xommlChangeValue = true;
                                }
                                xommlFoundBroadcast = true;
                            }
                            else if (xommlsubchild.Name == "ip")
                            {
                                if (xommlsubchild.Value != ip)
                                {
                                    xommlsubchild.Value = ip;
                                    xommlChangeValue = true;
                                }
                                xommlFoundIP = true;
                            }
                            else if (xommlsubchild.Name == "port")
                            {
                                if (xommlsubchild.Value != UDP_Port)
                                {
                                    xommlsubchild.Value = UDP_Port;
                                    xommlChangeValue = true;
                                }
                                xommlFoundPort = true;
                            }
                            else if (xommlsubchild.Name == "sendRate")
                            {
                                if (xommlsubchild.Value != UDP_sendRate)
                                {
                                    xommlsubchild.Value = UDP_sendRate;
                                    xommlChangeValue = true;
                                }
                                xommlFoundSendRate = true;
                            }
                            else if (xommlsubchild.Name == "format")
                            {
                                if (format != "")
                                {
                                    if (xommlsubchild.Value != format)
                                    {
                                        xommlsubchild.Value = format;
                                        xommlChangeValue = true;
                                    }
                                    xommlFoundFormat = true;
                                }
                            }
                            else if (xommlsubchild.Name == "onlineNames")
                            {
                                if (xommlsubchild.Value != onlineNames)
                                {
                                    xommlsubchild.Value = onlineNames;
                                    xommlChangeValue = true;
                                }
                                xommlFoundOnlieNames = true;
                            }
                        }

                        // All seven attributes must be present for the element to count; a file
                        // whose udp element lacks onlineNames gives ConfigFileError rather than
                        // having the attribute added.
                        if (xommlFoundEnable && xommlFoundBroadcast && xommlFoundIP && xommlFoundPort && xommlFoundSendRate && xommlFoundFormat && xommlFoundOnlieNames)
                        {
                            xommlFoundUDP = true;
                            xommlConfigured = xommlChangeValue;
                            break;
                        }
                    }
                }

                if (xommlFoundUDP)
                {
                    if (xommlConfigured)
                    {
                        Misc.SetReadOnlyAttribute(filePath, false);
                        Thread.Sleep(100);

                        string xommlOldFilePath = folder + @"\hardwaresettings\hardware_settings_config_old.xml";

                        try
                        {
                            if (File.Exists(xommlOldFilePath))
                            {
                                Misc.SetReadOnlyAttribute(xommlOldFilePath, false);
                                File.Delete(xommlOldFilePath);

                            }
                            if (File.Exists(filePath))
                            {
                                Misc.SetReadOnlyAttribute(filePath, false);
                                File.Move(filePath, xommlOldFilePath);
                            }
                        }
                        catch
                        {
                            Thread.Sleep(500);
                            try
                            {
                                Misc.SetReadOnlyAttribute(filePath, false);
                                File.Delete(filePath);
                            }
                            catch
                            {
                                Thread.Sleep(500);
                            }
                        }
                        try
                        {
                            xmlDoc.Save(filePath);
                            return ChangeStateResult.Success;
                        }
                        catch
                        {
                            return ChangeStateResult.AccessDenied;
                        }
                    }
                    else
                    {
                        return ChangeStateResult.AlreadySet;
                    }
                }
                else
                {
                    return ChangeStateResult.ConfigFileError;
                }
            }

            /// <summary>
            /// Read-only counterpart of the v3 setters. It reports Enabled when a udp element
            /// matches enabled, broadcast, ip, port, sendRate and, if given, format; otherwise
            /// Disabled with reason Disabled when some enabled attribute is false, else
            /// DifferentlyConfigured. The booleans are compared as lower-case text.
            /// </summary>
            private static EnabledStatusObject Check_UDP_v3(string folder, int port, string format = "", string sendRate = "60", bool enabled = true, bool broadcast = false, string ip = "127.0.0.1")
            {
                EnabledStatusObject result = new EnabledStatusObject();
                string settingsFolder = folder + @"\hardwaresettings\";
                string settingsFile = "hardware_settings_config.xml";
                string configFilePath = settingsFolder + settingsFile;

                if (!File.Exists(configFilePath))
                {
                    result.enabled = is_enabled.Disabled;
                    result.enabledStateReason = StateReason.ConfigNotFound;
                    return result;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                try
                {
                    xmlDoc.Load(configFilePath);
                }
                catch
                {
                    // An unloadable file is renamed with the Error_ prefix by Backup_Error_xml,
                    // and the document stays empty, so the lookup below returns null and
                    // ConfigFileError is reported. A later set then finds no file and returns
                    // ConfigNotFound.
                    Backup_Error_xml(settingsFolder, settingsFile);
                }

                XmlNode xMotion = xmlDoc.SelectSingleNode("hardware_settings_config/motion");

                if (xMotion == null)
                {
                    result.enabled = is_enabled.Disabled;
                    result.enabledStateReason = StateReason.ConfigFileError;
                    return result;
                }

                bool unEnabled = false;
                bool _enabled = false;
                bool _broadcast = false;
                bool _ip = false;
                bool _port = false;
                bool _sendRate = false;
                bool _format = false;

                foreach (XmlNode child in xMotion.ChildNodes)
                {

                    if (child.Name == "udp")
                    {
                        if (format == "")
                        {
                            _format = true;
                        }
                        foreach (System.Xml.XmlNode subchild in child.Attributes)
                        {

                            if (subchild.Name == "enabled")
                            {
                                if (subchild.Value == enabled.ToString().ToLower())
                                {
                                    _enabled = true;
                                }
                                // Any enabled attribute that parses as false sets safeToEnable and
                                // selects reason Disabled if the full match fails.
                                if (!Convert.ToBoolean(subchild.Value))
                                {
                                    unEnabled = true;
                                    result.safeToEnable = true;
                                }

                            }
                            else if (subchild.Name == "broadcast")
                            {
                                if (subchild.Value == broadcast.ToString().ToLower())
                                {
                                    _broadcast = true;
                                }
                            }
                            else if (subchild.Name == "ip")
                            {
                                if (subchild.Value == ip)
                                {
                                    _ip = true;
                                }
                            }
                            else if (subchild.Name == "port")
                            {
                                if (subchild.Value == port.ToString())
                                {
                                    _port = true;
                                }
                            }
                            else if (subchild.Name == "sendRate")
                            {
                                if (subchild.Value == sendRate)
                                {
                                    _sendRate = true;
                                }
                            }
                            else if (subchild.Name == "format")
                            {
                                if (format != "")
                                {
                                    if (subchild.Value == format)
                                    {
                                        _format = true;
                                    }
                                }
                            }
                        }

                        if (_enabled && _broadcast && _ip && _port && _sendRate && _format)
                        {
                            result.enabled = is_enabled.Enabled;

                            break;
                        }
                    }
                }

                // Example: enabled="true" with port 5000 while the sim expects 6000 gives
                // DifferentlyConfigured with safeToEnable left false; the same file with
                // enabled="false" gives Disabled with safeToEnable true.
                if (_enabled && _broadcast && _ip && _port && _sendRate && _format)
                {
                    result.enabled = is_enabled.Enabled;
                    result.enabledStateReason = StateReason.Enabled;
                }
                else if (unEnabled)
                {
                    result.enabled = is_enabled.Disabled;
                    result.enabledStateReason = StateReason.Disabled;
                }
                else
                {
                    result.enabled = is_enabled.Disabled;
                    result.enabledStateReason = StateReason.DifferentlyConfigured;
                }
                return result;
            }

            /// <summary>
            /// Setter for the v2 layout: it accepts udp or udp0 to udp3 under motion, updates
            /// enabled, ip and port on the first element that has all three, and saves the file in
            /// place without an _old copy. Returns ConfigFileError when no element qualifies.
            /// </summary>
            private static ChangeStateResult Config_UDP_Settings_v2(string folder, int Port, bool Enabled = true, string ip = "127.0.0.1")
            {

                string UDP_Port = Port.ToString();
                string UDP_Enabled = Enabled.ToString().ToLower();

                string filePath = folder + @"\hardwaresettings\hardware_settings_config.xml";

                if (!File.Exists(filePath))
                {
                    return ChangeStateResult.ConfigNotFound;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                try
                {
                    xmlDoc.Load(filePath);
                }
                catch
                {
                    return ChangeStateResult.ConfigFileError;
                }

                XmlNode xMotion = xmlDoc.SelectSingleNode("hardware_settings_config/motion");

                if (xMotion == null)
                {
                    return ChangeStateResult.ConfigFileError;
                }

                foreach (XmlNode child in xMotion.ChildNodes)
                {
                    bool changeValue = false;
                    bool foundEnable = false;
                    bool foundIP = false;
                    bool foundPort = false;
                    if (child.Name == "udp" || child.Name == "udp0" || child.Name == "udp1" || child.Name == "udp2" || child.Name == "udp3")
                    {
                        // ip and port are considered only after enabled has been seen in the
                        // element's attribute order. Example: an element written with port, ip,
                        // enabled in that order never qualifies, because its port and ip come
                        // before enabled.
                        foreach (System.Xml.XmlNode xommlsubchild in child.Attributes)
                        {
                            if (xommlsubchild.Name == "enabled")
                            {
                                if (xommlsubchild.Value != UDP_Enabled)
                                {
                                    xommlsubchild.Value = UDP_Enabled;
                                    changeValue = true;
                                }
                                foundEnable = true;
                            }
                            else if (foundEnable)
                            {
                                if (xommlsubchild.Name == "ip")
                                {
                                    if (xommlsubchild.Value != ip)
                                    {
                                        xommlsubchild.Value = ip;
                                        changeValue = true;
                                    }
                                    foundIP = true;
                                }
                                else if (xommlsubchild.Name == "port")
                                {
                                    if (xommlsubchild.Value != UDP_Port)
                                    {
                                        xommlsubchild.Value = UDP_Port;
                                        changeValue = true;
                                    }
                                    foundPort = true;
                                }
                            }
                        }

                        // The first element with all three attributes decides the result; the
                        // flags are reset for each element, so one element cannot borrow
                        // attributes from another.
                        if (foundEnable && foundIP && foundPort)
                        {
                            if (changeValue)
                            {
                                xmlDoc.Save(filePath);
                                return ChangeStateResult.Success;
                            }
                            else
                            {
                                return ChangeStateResult.AlreadySet;
                            }
                        }
                    }
                }
                return ChangeStateResult.ConfigFileError;
            }

            /// <summary>
            /// Checker for the v2 layout: Enabled when an accepted udp element has enabled equal to
            /// the given text and the expected ip and port; otherwise Disabled or
            /// DifferentlyConfigured as in Check_UDP_v3. The enabled argument is compared as plain
            /// text, "true" by default.
            /// </summary>
            private static EnabledStatusObject Check_UDP_v2(string folder, int port, string enabled = "true", string ip = "127.0.0.1")
            {
                EnabledStatusObject returnobject = new EnabledStatusObject();
                string settingsFolder = folder + @"\hardwaresettings\";
                string settingsFile = "hardware_settings_config.xml";
                string configFilePath = settingsFolder + settingsFile;

                if (!File.Exists(configFilePath))
                {
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.ConfigNotFound;
                    return returnobject;
                }

                XmlDocument udpconfig = new XmlDocument();
                udpconfig.XmlResolver = null;
                try
                {
                    udpconfig.Load(configFilePath);
                }
                catch
                {
                    Backup_Error_xml(settingsFolder, settingsFile);
                }

                XmlNode xMotion = udpconfig.SelectSingleNode("hardware_settings_config/motion");

                if (xMotion == null)
                {
                    returnobject.enabled = is_enabled.Disabled;

                    returnobject.enabledStateReason = StateReason.ConfigFileError;
                    return returnobject;
                }
                bool unEnabled = false;
                bool _enabled = false;
                bool _ip = false;
                bool _port = false;

                foreach (System.Xml.XmlNode child in xMotion.ChildNodes)
                {
                    if (child.Name == "udp" || child.Name == "udp0" || child.Name == "udp1" || child.Name == "udp2" || child.Name == "udp3")
                    {
                        foreach (System.Xml.XmlNode subchild in child.Attributes)
                        {
                            if (subchild.Name == "enabled")
                            {
                                if (subchild.Value == enabled)
                                {
                                    _enabled = true;
                                }
                                if (!Convert.ToBoolean(subchild.Value))
                                {
                                    unEnabled = true;
                                    returnobject.safeToEnable = true;
                                }

                            }
                            else if (subchild.Name == "ip")
                            {
                                if (subchild.Value == ip)
                                {
                                    _ip = true;
                                }
                            }
                            else if (subchild.Name == "port")
                            {
                                if (subchild.Value == port.ToString())
                                {
                                    _port = true;
                                }
                            }
                        }


                        if (_enabled && _ip && _port)
                        {
                            break;
                        }
                    }
                }

                if (_enabled && _ip && _port)
                {
                    returnobject.enabled = is_enabled.Enabled;
                    returnobject.enabledStateReason = StateReason.Enabled;
                }
                else if (unEnabled)
                {
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.Disabled;
                }
                else
                {
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.DifferentlyConfigured;
                }
                return returnobject;
            }

            /// <summary>
            /// Checks one settings node for five attributes. A null node, as returned for a missing
            /// path or an empty document, gives Disabled with ConfigFileError. The result order
            /// matches Check_UDP_v3: full match first, then any false enabled, then
            /// DifferentlyConfigured.
            /// </summary>
            private static EnabledStatusObject CheckNode(XmlNode node, string extradata, string enabled, string ip, int port, string delay)
            {
                EnabledStatusObject returnobject = new EnabledStatusObject();
                bool _enabled = false;
                bool _ip = false;
                bool _port = false;
                bool _delay = false;
                bool _extradata = false;

                if (node == null)
                {
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.ConfigFileError;
                    return returnobject;
                }

                bool unEnabled = false;

                foreach (System.Xml.XmlNode subchild in node.Attributes)
                {

                    if (subchild.Name == "enabled")
                    {
                        if (subchild.Value == enabled)
                        {
                            _enabled = true;
                        }
                        if (!Convert.ToBoolean(subchild.Value))
                        {
                            unEnabled = true;
                            returnobject.safeToEnable = true;
                        }
                    }
                    else if (subchild.Name == "ip")
                    {
                        if (subchild.Value == ip)
                        {
                            _ip = true;
                        }
                    }
                    else if (subchild.Name == "port")
                    {
                        if (subchild.Value == port.ToString())
                        {
                            _port = true;
                        }
                    }
                    else if (subchild.Name == "delay")
                    {
                        if (subchild.Value == delay)
                        {
                            _delay = true;
                        }
                    }
                    else if (subchild.Name == "extradata")
                    {
                        if (subchild.Value == extradata)
                        {
                            _extradata = true;
                        }
                    }
                }

                if (_enabled && _ip && _port && _delay && _extradata)
                {
                    returnobject.enabled = is_enabled.Enabled;
                    returnobject.enabledStateReason = StateReason.Enabled;
                }
                else if (unEnabled)
                {
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.Disabled;
                }
                else
                {
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.DifferentlyConfigured;
                }

                return returnobject;
            }

            /// <summary>
            /// Checker for the v1 layout: loads the file, renames it with Backup_Error_xml if it
            /// cannot be loaded, and hands the node at hardware_settings_config/NodePath to
            /// CheckNode.
            /// </summary>
            private static EnabledStatusObject Check_UDP_v1(string folder, int port, string extradata = "1", string NodePath = "motion", string enabled = "true", string ip = "127.0.0.1", string delay = "1")
            {
                string settingsFolder = folder + @"\hardwaresettings\";
                string settingsFile = "hardware_settings_config.xml";
                string configFilePath = settingsFolder + settingsFile;

                if (!File.Exists(configFilePath))
                {
                    return new EnabledStatusObject()
                    {
                        enabled = is_enabled.Disabled,
                        enabledStateReason = StateReason.ConfigNotFound
                    };
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                try
                {
                    xmlDoc.Load(configFilePath);
                }
                catch
                {
                    Backup_Error_xml(settingsFolder, settingsFile);
                }

                return CheckNode(xmlDoc.SelectSingleNode("hardware_settings_config/" + NodePath), extradata, enabled, ip, port, delay);
            }

            /// <summary>
            /// Moves an unloadable settings file to the name Error_ plus its own name in the same
            /// folder, replacing an older Error_ copy. If that older copy cannot be deleted, the
            /// source is deleted instead with errors ignored, so the original path is normally left
            /// empty and setters then report ConfigNotFound.
            /// </summary>
            private static void Backup_Error_xml(string settingsFolder, string SourceName)
            {
                string filefullpath = settingsFolder + SourceName;
                string newfilefullpath = settingsFolder + "Error_" + SourceName;

                Misc.SetReadOnlyAttribute(filefullpath, false);

                bool Remove = true;
                if (File.Exists(newfilefullpath))
                {
                    try
                    {
                        File.Delete(newfilefullpath);
                    }
                    catch
                    {
                        Remove = false;
                    }
                }
                if (Remove)
                {
                    File.Move(filefullpath, newfilefullpath);
                }
                else
                {
                    try
                    {
                        Misc.SetReadOnlyAttribute(filefullpath, false);
                        File.Delete(filefullpath);
                    }
                    catch
                    {
                    }
                }
            }

            /// <summary>
            /// Creates an element named Node_Name with enabled, ip, port, delay and extradata
            /// attributes in that order and appends it to node; when node is itself new, the caller
            /// must still attach it to the document.
            /// </summary>
            private static void AddNode(XmlDocument xmlDoc, XmlNode node, string Node_Name, string extradata, string enabled, string ip, string port, string delay)
            {
                XmlElement newElem = xmlDoc.CreateElement(Node_Name);

                XmlAttribute newAttr_enabled = xmlDoc.CreateAttribute("enabled");
                newAttr_enabled.Value = enabled;
                newElem.Attributes.Append(newAttr_enabled);

                XmlAttribute newAttr_ip = xmlDoc.CreateAttribute("ip");
                newAttr_ip.Value = ip;
                newElem.Attributes.Append(newAttr_ip);

                XmlAttribute newAttr_port = xmlDoc.CreateAttribute("port");
                newAttr_port.Value = port;
                newElem.Attributes.Append(newAttr_port);

                XmlAttribute newAttr_delay = xmlDoc.CreateAttribute("delay");
                newAttr_delay.Value = delay;
                newElem.Attributes.Append(newAttr_delay);

                XmlAttribute newAttr_extradata = xmlDoc.CreateAttribute("extradata");
                newAttr_extradata.Value = extradata;
                newElem.Attributes.Append(newAttr_extradata);

                node.AppendChild(newElem);
            }

            /// <summary>
            /// Setter for the v1 layout. Unlike v2 and v3, it repairs the file by creating the
            /// target node or any missing attribute instead of returning ConfigFileError. Saving
            /// uses the same _old backup sequence as v3, with failures logged through
            /// ErrorInformer.
            /// </summary>
            private static ChangeStateResult Config_UDP_Settings_v1(string folder, int Port, bool Enabled = true, string extradata = "1", string NodePath = "motion", string ip = "127.0.0.1", string delay = "1")
            {

                string UDP_Port = Port.ToString();
                string UDP_Enabled = Enabled.ToString().ToLower();

                string filePath = folder + @"\hardwaresettings\hardware_settings_config.xml";

                if (!File.Exists(filePath))
                {
                    return ChangeStateResult.ConfigNotFound;
                }

                bool saveFile = false;

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                try
                {
                    xmlDoc.Load(filePath);
                }
                catch
                {
                    return ChangeStateResult.ConfigFileError;
                }

                XmlNode xNode = xmlDoc.SelectSingleNode("hardware_settings_config/" + NodePath);

                // A missing node is created from NodePath. Example: in "motion_platform/udp" the
                // slash is at index 15, so nodeName is motion_platform and findName is udp, and a
                // udp element is added under an existing or new motion_platform element; "motion"
                // has no slash, so a motion element is added directly under the root.
                if (xNode == null)
                {
                    int delLoc = NodePath.IndexOf(@"/");
                    string findName = NodePath;
                    string nodeName = "";
                    if (delLoc > 0)
                    {
                        findName = NodePath.Substring(delLoc + 1);
                        nodeName = NodePath.Substring(0, delLoc);
                    }

                    // Only a root element named hardware_settings_config is extended.
                    foreach (XmlNode child in xmlDoc.ChildNodes)
                    {
                        if (child.Name == "hardware_settings_config")
                        {
                            if (nodeName != "")
                            {
                                bool foundNode = false;
                                foreach (XmlNode subchild in child.ChildNodes)
                                {
                                    if (subchild.Name == nodeName)
                                    {
                                        AddNode(xmlDoc, subchild, findName, extradata, UDP_Enabled, ip, UDP_Port, delay);
                                        saveFile = true;
                                        foundNode = true;
                                        break;
                                    }
                                }
                                if (!foundNode)
                                {
                                    // CreateNode with type "element" and an empty namespace makes
                                    // a plain element; it receives the udp child first and is then
                                    // appended under the root.
                                    XmlNode newNode1 = xmlDoc.CreateNode("element", nodeName, "");
                                    AddNode(xmlDoc, newNode1, findName, extradata, UDP_Enabled, ip, UDP_Port, delay);
                                    child.AppendChild(newNode1);
                                    saveFile = true;

                                }
                            }
                            else
                            {
                                AddNode(xmlDoc, child, findName, extradata, UDP_Enabled, ip, UDP_Port, delay);
                                saveFile = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // An existing node has its five attributes set to the requested values, and
                    // each mismatch marks the file for saving.
                    bool _enable = false;
                    bool _ip = false;
                    bool _port = false;
                    bool _delay = false;
                    bool _extradata = false;
                    foreach (System.Xml.XmlNode child in xNode.Attributes)
                    {
                        if (child.Name == "enabled")
                        {
                            if (child.Value != UDP_Enabled)
                            {
                                child.Value = UDP_Enabled;
                                saveFile = true;
                            }
                            _enable = true;
                        }
                        if (child.Name == "ip")
                        {
                            if (child.Value != ip)
                            {
                                child.Value = ip;
                                saveFile = true;
                            }
                            _ip = true;
                        }
                        else if (child.Name == "port")
                        {
                            if (child.Value != UDP_Port)
                            {
                                child.Value = UDP_Port;
                                saveFile = true;
                            }
                            _port = true;
                        }
                        else if (child.Name == "delay")
                        {
                            if (child.Value != delay)
                            {
                                child.Value = delay;
                                saveFile = true;
                            }
                            _delay = true;
                        }
                        else if (child.Name == "extradata")
                        {
                            if (child.Value != extradata)
                            {
                                child.Value = extradata;
                                saveFile = true;
                            }
                            _extradata = true;
                        }
                    }

                    // Attributes the node lacks are appended with the requested values, which also
                    // marks the file for saving.
                    if (!_enable)
                    {
                        XmlAttribute newAttr_enabled = xmlDoc.CreateAttribute("enabled");
                        newAttr_enabled.Value = UDP_Enabled;
                        xNode.Attributes.Append(newAttr_enabled);
                        saveFile = true;
                    }
                    if (!_ip)
                    {
                        XmlAttribute newAttr_ip = xmlDoc.CreateAttribute("ip");
                        newAttr_ip.Value = ip;
                        xNode.Attributes.Append(newAttr_ip);
                        saveFile = true;
                    }
                    if (!_port)
                    {
                        XmlAttribute newAttr_port = xmlDoc.CreateAttribute("port");
                        newAttr_port.Value = UDP_Port;
                        xNode.Attributes.Append(newAttr_port);
                        saveFile = true;
                    }
                    if (!_delay)
                    {
                        XmlAttribute newAttr_delay = xmlDoc.CreateAttribute("delay");
                        newAttr_delay.Value = delay;
                        xNode.Attributes.Append(newAttr_delay);
                        saveFile = true;
                    }
                    if (!_extradata)
                    {
                        XmlAttribute newAttr_extradata = xmlDoc.CreateAttribute("extradata");
                        newAttr_extradata.Value = extradata;
                        xNode.Attributes.Append(newAttr_extradata);
                        saveFile = true;
                    }

                }

                // Uses the same save sequence as Config_UDP_Settings_v3: read-only cleared, older
                // _old copy deleted, current file renamed to _old, with deletion of the current
                // file as fallback. Exceptions from that sequence are logged, and only a failed
                // Save returns AccessDenied.
                if (saveFile)
                {
                    Misc.SetReadOnlyAttribute(filePath, false);
                    Thread.Sleep(100);

                    string xommlOldFilePath = folder + @"\hardwaresettings\hardware_settings_config_old.xml";

                    try
                    {
                        if (File.Exists(xommlOldFilePath))
                        {
                            Misc.SetReadOnlyAttribute(xommlOldFilePath, false);
                            File.Delete(xommlOldFilePath);

                        }
                        if (File.Exists(filePath))
                        {
                            Misc.SetReadOnlyAttribute(filePath, false);
                            File.Move(filePath, xommlOldFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorInformer.AddException(ex);
                        Thread.Sleep(500);
                        try
                        {
                            Misc.SetReadOnlyAttribute(filePath, false);
                            File.Delete(filePath);
                        }
                        catch (Exception ex2)
                        {
                            ErrorInformer.AddException(ex2);
                            Thread.Sleep(500);
                        }
                    }
                    try
                    {
                        xmlDoc.Save(filePath);
                        return ChangeStateResult.Success;
                    }
                    catch
                    {
                        return ChangeStateResult.AccessDenied;
                    }
                }
                else
                {
                    return ChangeStateResult.AlreadySet;
                }

            }
            #endregion

            #region WF2
            /// <summary>
            /// Typed view of the telemetry config.json, filled by Get_WF2_Configs. Each list is
            /// null when its key is absent, which Check_WF2_settings uses to detect missing
            /// sections.
            /// </summary>
            private class WF2_Config
            {
                public List<WF_2_UDP> udp { get; set; }
                public List<WF_2_Logging> logging { get; set; }
                public List<WF_2_Server> server { get; set; }
            }

            private class WF_2_UDP
            {
                /// <summary>
                /// enabled holds 0 or 1 in the file, and port is kept as text, so checks compare it
                /// with port.ToString().
                /// </summary>
                public int enabled { get; set; }
                public string ip { get; set; }
                public string port { get; set; }
            }

            private class WF_2_Logging
            {
                public string format { get; set; }
            }

            private class WF_2_Server
            {
                public int enabled { get; set; }
                public int automaticMainCar { get; set; }
            }

            /// <summary>
            /// Combines the per-profile results from Check_WF2_settings. With no profile folders
            /// the result is Disabled with ConfigNotFound, and Enabled needs every profile enabled.
            /// The first non-enabled profile met ends the loop with DifferentlyConfigured if it is
            /// not safe to enable, otherwise with Disabled. Example: one enabled profile and one
            /// without config.json gives Disabled, safe to enable.
            /// </summary>
            private static EnabledStatusObject Check_WF2_UDP(int port, string ip = "127.0.0.1")
            {
                var result = new EnabledStatusObject()
                {
                    enabled = is_enabled.Disabled,
                    enabledStateReason = StateReason.ConfigNotFound
                };

                foreach (KeyValuePair<string, EnabledStatusObject> kvp in Check_WF2_settings(port, ip))
                {
                    if (kvp.Value.enabled == is_enabled.Enabled)
                    {
                        result.enabled = is_enabled.Enabled;
                        result.enabledStateReason = StateReason.Enabled;
                        result.safeToEnable = true;
                    }
                    else if (kvp.Value.enabled != is_enabled.Enabled)
                    {
                        result.enabled = kvp.Value.enabled;
                        if (!kvp.Value.safeToEnable)
                        {
                            result.enabled = is_enabled.Disabled;
                            result.safeToEnable = false;
                            result.enabledStateReason = StateReason.DifferentlyConfigured;
                            break;
                        }

                        result.enabled = is_enabled.Disabled;
                        result.enabledStateReason = StateReason.Disabled;
                        result.safeToEnable = true;

                        break;
                    }
                }

                return result;
            }

            /// <summary>
            /// Enables or disables every profile that is not already in the requested state. The
            /// result starts as ConfigNotFound, becomes Success after the first successful change
            /// and UnknownError after any failure, which later successes do not undo; if no profile
            /// needed a change, it stays ConfigNotFound.
            /// </summary>
            private static ChangeStateResult Config_WF2_UDP(int port, bool enable = true, string ip = "127.0.0.1")
            {

                Dictionary<string, EnabledStatusObject> wf_2_Config = Check_WF2_settings(port, ip);

                if (wf_2_Config.Count == 0)
                {
                    return ChangeStateResult.ConfigNotFound;
                }

                ChangeStateResult result = ChangeStateResult.ConfigNotFound;

                foreach (KeyValuePair<string, EnabledStatusObject> kvp in wf_2_Config)
                {
                    if (enable)
                    {

                        if (kvp.Value.enabled != is_enabled.Enabled)
                        {
                            if (enable_WF2(kvp.Key, port, ip).enabled != is_enabled.Enabled)
                            {
                                result = ChangeStateResult.UnknownError;
                            }
                            else if (result == ChangeStateResult.ConfigNotFound)
                            {
                                result = ChangeStateResult.Success;
                            }
                        }
                    }
                    else
                    {
                        if (kvp.Value.enabled != is_enabled.Disabled)
                        {
                            // Disabling counts as failed only if disable_WF2 still reports
                            // Enabled; its ConfigNotFound or ConfigFileError outcomes come back as
                            // Disabled and are counted as success.
                            if (disable_WF2(kvp.Key, port, ip).enabled == is_enabled.Enabled)
                            {
                                result = ChangeStateResult.UnknownError;
                            }
                            else if (result == ChangeStateResult.ConfigNotFound)
                            {
                                result = ChangeStateResult.Success;
                            }
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Writes the UDP target into the profile's savegame\telemetry\config.json and creates
            /// the folder and file when absent. An existing file that cannot be parsed is left
            /// untouched and reported as Unknown with ConfigFileError.
            /// </summary>
            private static EnabledStatusObject enable_WF2(string dir, int port, string ip)
            {
                EnabledStatusObject returnobject = new EnabledStatusObject();
                if (!Directory.Exists(dir))
                {

                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.ConfigNotFound;
                    return returnobject;
                }

                string folder = Misc.AddDirSlash(dir) + "savegame\\telemetry\\";

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                string filePath = folder + "config.json";

                JObject json;

                if (File.Exists(filePath))
                {
                    try
                    {
                        string configJsonString;
                        using (StreamReader fileReader = new StreamReader(filePath))
                        {
                            configJsonString = fileReader.ReadToEnd();
                        }

                        json = JObject.Parse(configJsonString);
                    }
                    catch
                    {
                        returnobject.enabled = is_enabled.Unknown;
                        returnobject.enabledStateReason = StateReason.ConfigFileError;
                        return returnobject;
                    }
                }
                else
                {
                    json = new JObject();
                }

                // A missing, non-array or empty udp value is replaced by a one-entry array;
                // otherwise only the first entry is updated and any further entries stay as they
                // are. The port is stored as a string to match WF_2_UDP.port.
                if (json["udp"] is not JArray udpJArray || udpJArray.Count == 0)
                {
                    json["udp"] = new JArray()
                    {
                        new JObject
                        {
                            ["enabled"] = 1,
                            ["ip"] = ip,
                            ["port"] = port.ToString()
                        }
                    };
                }
                else
                {
                    JObject udp = (JObject)(udpJArray[0]);

                    udp["enabled"] = 1;
                    udp["ip"] = ip;
                    udp["port"] = port.ToString();
                }

                // Default logging and server sections are added only when missing, because
                // Check_WF2_settings reports ConfigFileError for a file lacking either; existing
                // sections are kept unchanged.
                if (json["logging"] == null)
                {
                    json["logging"] = JArray.FromObject(new List<WF_2_Logging>() { new WF_2_Logging()
                    {
                        format = "none"
                    }
                    });
                }

                if (json["server"] == null)
                {
                    json["server"] = JArray.FromObject(new List<WF_2_Server>() { new WF_2_Server()
                    {
                        enabled = 0,
                        automaticMainCar = 0,
                    }
                    });
                }

                File.WriteAllText(filePath, json.ToString(Newtonsoft.Json.Formatting.Indented));


                returnobject.enabled = is_enabled.Enabled;
                returnobject.enabledStateReason = StateReason.Enabled;
                return returnobject;

            }

            /// <summary>
            /// Sets enabled to 0 on the first udp entry and keeps its ip and port. A missing
            /// folder, file or udp array, or unparsable JSON, is reported as Disabled without
            /// writing, with ConfigNotFound or ConfigFileError as the reason.
            /// </summary>
            private static EnabledStatusObject disable_WF2(string dir, int port, string ip)
            {
                EnabledStatusObject returnobject = new EnabledStatusObject();

                if (!Directory.Exists(dir))
                {
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.ConfigNotFound;
                    return returnobject;
                }

                string folder = Misc.AddDirSlash(dir) + "savegame\\telemetry\\";

                if (!Directory.Exists(folder))
                {
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.ConfigNotFound;
                    return returnobject;
                }

                string filePath = folder + "config.json";

                if (!File.Exists(filePath))
                {
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.ConfigNotFound;
                    return returnobject;
                }

                JObject json;

                try
                {
                    string configJsonString;
                    using (StreamReader fileReader = new StreamReader(filePath))
                    {
                        configJsonString = fileReader.ReadToEnd();
                    }

                    json = JObject.Parse(configJsonString);
                }
                catch
                {
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.ConfigFileError;
                    return returnobject;
                }

                if (json["udp"] is not JArray udpJArray || udpJArray.Count == 0)
                {
                    returnobject.enabled = is_enabled.Disabled;
                    returnobject.enabledStateReason = StateReason.ConfigFileError;
                    return returnobject;
                }

                JObject udp = (JObject)(udpJArray[0]);

                // Only the first entry's enabled value changes; ip and port stay, so a later
                // enable rewrites the same entry.
                udp["enabled"] = 0;

                File.WriteAllText(filePath, json.ToString(Newtonsoft.Json.Formatting.Indented));

                returnobject.enabled = is_enabled.Disabled;
                returnobject.enabledStateReason = StateReason.Disabled;
                return returnobject;
            }

            /// <summary>
            /// Builds one status per profile folder, keyed by folder path. No config.json is
            /// Disabled and safe; unparsable JSON is ConfigFileError and not safe; a udp list that
            /// is absent or not exactly one entry is ConfigFileError but safe; a matching entry is
            /// Enabled only if logging and server exist; enabled 0 is Disabled and safe; any other
            /// entry is DifferentlyConfigured and not safe.
            /// </summary>
            private static Dictionary<string, EnabledStatusObject> Check_WF2_settings(int port, string ip)
            {
                var wf2FolderList = Get_WF2_ValidFolderPaths();

                Dictionary<string, EnabledStatusObject> results = new Dictionary<string, EnabledStatusObject>();

                foreach (var dir in wf2FolderList)
                {
                    string filePath = Misc.AddDirSlash(dir) + "savegame\\telemetry\\config.json";

                    if (!File.Exists(filePath))
                    {
                        var returnObject = new EnabledStatusObject()
                        {
                            enabled = is_enabled.Disabled,
                            safeToEnable = true,
                            enabledStateReason = StateReason.ConfigNotFound
                        };

                        results[dir] = returnObject;
                        continue;
                    }

                    var config = Get_WF2_Configs(dir);

                    if (config == null)
                    {
                        var returnObject = new EnabledStatusObject()
                        {
                            enabled = is_enabled.Disabled,
                            safeToEnable = false,
                            enabledStateReason = StateReason.ConfigFileError
                        };

                        results[dir] = returnObject;
                        continue;
                    }

                    if (config.udp == null || config.udp.Count != 1)
                    {
                        var returnObject = new EnabledStatusObject()
                        {
                            enabled = is_enabled.Disabled,
                            safeToEnable = true,
                            enabledStateReason = StateReason.ConfigFileError
                        };

                        results[dir] = returnObject;
                        continue;
                    }

                    WF_2_UDP udp = config.udp[0];

                    // A match requires enabled 1, the exact ip text and the port text. Example:
                    // port 6000 expects "6000", so an entry with enabled 1 and port "5000" falls
                    // to the last branch as DifferentlyConfigured.
                    if (udp.enabled == 1 && udp.ip == ip && udp.port == port.ToString())
                    {
                        if (config.logging == null || config.server == null)
                        {
                            var returnObject = new EnabledStatusObject()
                            {
                                enabled = is_enabled.Disabled,
                                safeToEnable = true,
                                enabledStateReason = StateReason.ConfigFileError
                            };

                            results[dir] = returnObject;
                            continue;
                        }
                        else
                        {
                            var returnObject = new EnabledStatusObject()
                            {
                                enabled = is_enabled.Enabled,
                                safeToEnable = true,
                                enabledStateReason = StateReason.Enabled
                            };

                            results[dir] = returnObject;
                            continue;
                        }
                    }
                    else if (udp.enabled == 0)
                    {
                        var returnObject = new EnabledStatusObject()
                        {
                            enabled = is_enabled.Disabled,
                            safeToEnable = true,
                            enabledStateReason = StateReason.Disabled
                        };

                        results[dir] = returnObject;
                        continue;
                    }
                    else
                    {
                        var returnObject = new EnabledStatusObject()
                        {
                            enabled = is_enabled.Disabled,
                            enabledStateReason = StateReason.DifferentlyConfigured,
                            safeToEnable = false
                        };

                        results[dir] = returnObject;
                        continue;
                    }
                }
                return results;
            }

            /// <summary>
            /// Lists the subfolders of the game's My Games folder whose names parse as a long,
            /// adding a trailing separator; a folder named 12345 is kept, while one named settings
            /// is skipped. A missing game folder gives an empty list.
            /// </summary>
            private static List<string> Get_WF2_ValidFolderPaths()
            {
                List<string> validPaths = new List<string>();

                string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

                dirPath = Misc.AddDirSlash(dirPath) + "My Games\\Wreckfest 2\\";

                if (!Directory.Exists(dirPath))
                {
                    return validPaths;
                }


                string[] subDirs = Directory.GetDirectories(dirPath, "*");

                foreach (var subDir in subDirs)
                {
                    var dirInfo = new DirectoryInfo(subDir);

                    if (long.TryParse(dirInfo.Name, out _))
                    {
                        validPaths.Add(Misc.AddDirSlash(subDir));
                    }
                }

                return validPaths;
            }

            /// <summary>
            /// Reads config.json and converts udp, logging and server separately, so a missing key
            /// leaves just that list null. Returns null for a missing file or any read, parse or
            /// conversion error.
            /// </summary>
            private static WF2_Config Get_WF2_Configs(string dir)
            {
                string filePath = Misc.AddDirSlash(dir) + "savegame\\telemetry\\config.json";
                if (!File.Exists(filePath))
                {
                    return null;
                }
                try
                {
                    string configJsonString;
                    using (StreamReader fileReader = new StreamReader(filePath))
                    {
                        configJsonString = fileReader.ReadToEnd();
                    }

                    JObject json = JObject.Parse(configJsonString);

                    return new WF2_Config()
                    {
                        udp = json["udp"]?.ToObject<List<WF_2_UDP>>(),
                        logging = json["logging"]?.ToObject<List<WF_2_Logging>>(),
                        server = json["server"]?.ToObject<List<WF_2_Server>>(),
                    };

                }
                catch
                {
                    return null;
                }
            }
            #endregion

            #region KartKraft
            /// <summary>
            /// Looks for the UDP section in the game's Game.ini under LocalApplicationData. A
            /// missing config folder gives Unknown, a missing file or section gives Disabled and
            /// safe to enable, and otherwise the section's keys decide.
            /// </summary>
            private static EnabledStatusObject Check_KartKraft(int port, string ip = "127.0.0.1")
            {
                EnabledStatusObject returnObject = new EnabledStatusObject();

                string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (!dirPath.EndsWith(@"\"))
                {
                    dirPath += @"\";
                }
                dirPath += @"project_k\Saved\config\WindowsNoEditor\";

                if (!Directory.Exists(dirPath))
                {
                    returnObject.enabled = is_enabled.Unknown;
                    returnObject.enabledStateReason = StateReason.ConfigNotFound;
                    return returnObject;
                }


                string gameIniFile = dirPath + "Game.ini";
                if (!File.Exists(gameIniFile))
                {
                    returnObject.enabled = is_enabled.Disabled;
                    returnObject.enabledStateReason = StateReason.ConfigNotFound;
                    returnObject.safeToEnable = true;
                    return returnObject;
                }

                string[] lines = File.ReadAllLines(gameIniFile);

                int blockOffset = -1;

                int blockOffsetEnd = lines.Length;

                // The section starts at its header line and ends before the next line that starts
                // with '['; without a later header it runs to the end of the file.
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Trim() == "[/Script/project_k.UDPManager]")
                    {
                        blockOffset = i;
                    }
                    else if (blockOffset > 0 && lines[i].StartsWith("["))
                    {
                        blockOffsetEnd = i;
                        break;
                    }
                }

                if (blockOffset < 0)
                {
                    returnObject.enabled = is_enabled.Disabled;
                    returnObject.enabledStateReason = StateReason.ConfigNotFound;
                    returnObject.safeToEnable = true;
                    return returnObject;
                }

                bool override_found = false;
                bool std_found = false;
                bool endpoint_found = false;

                char[] preSeparators = { '=' };
                char[] ipSeparators = { ':' };


                // Each line is split at '=' and only two-part results are used; OutputEndpoints
                // values are split again at ':' into ip and port, the ip:port form the setter
                // writes. Several OutputEndpoints lines may exist, and any matching one counts.
                for (int i = blockOffset + 1; i < blockOffsetEnd; i++)
                {
                    string[] splitted = Misc.CustomSplitString(lines[i], preSeparators, true);
                    if (splitted.Length == 2)
                    {
                        if (splitted[0] == "bConfigOverride")
                        {
                            override_found = Convert.ToBoolean(splitted[1]);
                        }
                        else if (splitted[0] == "OutputEndpoints")
                        {
                            string[] ip_split = Misc.CustomSplitString(splitted[1], ipSeparators, true);
                            if (ip_split.Length == 2 && ip_split[0] == ip && ip_split[1] == port.ToString())
                            {
                                endpoint_found = true;
                            }
                        }
                        else if (splitted[0] == "bEnableOutputStandard")
                        {
                            std_found = Convert.ToBoolean(splitted[1]);
                        }
                    }
                }


                // Enabled needs bConfigOverride and bEnableOutputStandard true and a matching
                // endpoint. If either flag is false or absent, safeToEnable is set; enabled and
                // the reason are assigned only for the full match and otherwise keep the struct's
                // default values.
                if (override_found && endpoint_found && std_found)
                {
                    returnObject.enabled = is_enabled.Enabled;
                    returnObject.enabledStateReason = StateReason.Enabled;
                }
                else if (!override_found || !std_found)
                {
                    returnObject.safeToEnable = true;
                }
                return returnObject;
            }

            /// <summary>
            /// Makes Game.ini send to ip:port. When enabling, a missing file is created with the
            /// four-line UDP block and a file without the section gets the block appended;
            /// otherwise the existing keys are edited in place. Disabling with no file or no
            /// section writes nothing and returns Success.
            /// </summary>
            private static ChangeStateResult Config_KartKraft(int port, bool enable = true, string ip = "127.0.0.1")
            {
                string dirPath = Misc.AddDirSlash(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));

                dirPath += @"project_k\Saved\config\WindowsNoEditor\";

                if (!Directory.Exists(dirPath))
                {
                    return ChangeStateResult.ConfigNotFound;
                }


                string gameIniFile = dirPath + "Game.ini";
                // The block written when the section is missing; it holds the three keys
                // Check_KartKraft looks for, so a freshly written block checks as Enabled.
                string[] udpBlock = { "[/Script/project_k.UDPManager]", "bConfigOverride=True", "OutputEndpoints=" + ip + ":" + port.ToString(), "bEnableOutputStandard=True" };
                string[] lines;
                if (File.Exists(gameIniFile))
                {
                    lines = File.ReadAllLines(gameIniFile);
                    // When the exact header line is absent, the block is appended if enabling, and
                    // Success is returned either way without reading the rest of the file.
                    if (!lines.Contains("[/Script/project_k.UDPManager]"))
                    {
                        if (enable)
                        {
                            File.WriteAllLines(gameIniFile, lines.Concat(udpBlock));
                        }
                        return ChangeStateResult.Success;
                    }
                }

                List<string> newlines;
                int blockOffset;
                int blockOffsetEnd;

                bool override_found;
                bool std_found;
                bool endpoint_found;

                int override_offset;
                int std_offset;
                int endpoint_offset;

                char[] preSeparators;
                char[] ipSeparators;

                // Without a file, enabling creates Game.ini containing only the UDP block;
                // disabling returns Success with nothing to do.
                if (!File.Exists(gameIniFile))
                {
                    if (enable)
                    {
                        File.WriteAllLines(gameIniFile, udpBlock);
                    }
                    return ChangeStateResult.Success;
                }

                // The file is read into lines and copied into newlines; edits go to newlines while
                // the offsets are taken from the unchanged lines array.
                lines = File.ReadAllLines(gameIniFile);
                newlines = new List<string>();

                for (int i = 0; i < lines.Length; i++)
                {
                    newlines.Add(lines[i]);
                }

                blockOffset = -1;
                blockOffsetEnd = lines.Length;

                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Trim() == "[/Script/project_k.UDPManager]")
                    {
                        blockOffset = i;
                    }
                    else if (blockOffset > 0 && lines[i].StartsWith("["))
                    {
                        blockOffsetEnd = i;
                        break;
                    }
                }

                if (blockOffset < 0)
                {
                    return ChangeStateResult.ConfigFileError;
                }

                override_found = false;
                std_found = false;
                endpoint_found = false;

                override_offset = -1;
                std_offset = -1;
                endpoint_offset = -1;

                preSeparators = new char[] { '=' };
                ipSeparators = new char[] { ':' };


                for (int i = blockOffset + 1; i < blockOffsetEnd; i++)
                {
                    string[] splitted = Misc.CustomSplitString(lines[i], preSeparators, true);
                    if (splitted.Length == 2)
                    {
                        if (splitted[0] == "bConfigOverride")
                        {
                            override_found = Convert.ToBoolean(splitted[1]);
                            override_offset = i;
                        }
                        else if (splitted[0] == "OutputEndpoints")
                        {
                            // endpoint_offset follows each OutputEndpoints line until the matching
                            // one is seen, so it ends on the matching line when there is one and
                            // on the last endpoint line otherwise; the removal and insertion below
                            // rely on that.
                            if (!endpoint_found)
                            {
                                endpoint_offset = i;
                            }

                            string[] ip_split = Misc.CustomSplitString(splitted[1], ipSeparators, true);
                            if (ip_split.Length == 2 && ip_split[0] == ip && ip_split[1] == port.ToString())
                            {
                                endpoint_found = true;
                            }
                        }
                        else if (splitted[0] == "bEnableOutputStandard")
                        {
                            std_offset = i;
                            std_found = Convert.ToBoolean(splitted[1]);
                        }
                    }
                }


                bool changed = false;
                // bConfigOverride and bEnableOutputStandard are set to True whenever they are not
                // already true, even when disabling, so disabling only removes the matching
                // endpoint. If either key is missing from the section, ConfigFileError is returned
                // and nothing is written.
                if (!override_found)
                {
                    if (override_offset < 0)
                    {
                        return ChangeStateResult.ConfigFileError;
                    }
                    newlines[override_offset] = "bConfigOverride=True";
                    changed = true;
                }
                if (!std_found)
                {
                    if (std_offset < 0)
                    { return ChangeStateResult.ConfigFileError; }

                    newlines[std_offset] = "bEnableOutputStandard=True";
                    changed = true;
                }
                // At most one insertion or removal happens, and it comes after the in-place
                // replacements, so the offsets recorded from lines are still valid. A new endpoint
                // goes after the last existing OutputEndpoints line, or after bConfigOverride when
                // there is none.
                if (enable)
                {
                    if (!endpoint_found)
                    {
                        if (endpoint_offset > 0)
                        {
                            newlines.Insert(endpoint_offset + 1, ("OutputEndpoints=" + ip + ":" + port.ToString()));
                            changed = true;

                        }
                        else if (override_offset > 0)
                        {
                            newlines.Insert(override_offset + 1, ("OutputEndpoints=" + ip + ":" + port.ToString()));
                            changed = true;
                        }

                    }
                }
                else if (endpoint_found)
                {
                    if (endpoint_offset > 0)
                    {
                        newlines.RemoveAt(endpoint_offset);
                        changed = true;
                    }
                }

                // The file is rewritten only when a line changed; otherwise the result is
                // AlreadySet.
                if (changed)
                {
                    File.WriteAllLines(gameIniFile, newlines);
                    return ChangeStateResult.Success;
                }
                return ChangeStateResult.AlreadySet;
            }

            #endregion

            /*
            WRC
            */

            #region WRC
            private class WrcConfigObjects
            {
                /// <summary>
                /// Typed model of the telemetry config.json; only the properties declared here are
                /// read and later written back by Config_WRC.
                /// </summary>
                public class RootObject
                {
                    public int schema { get; set; }
                    public udp udp { get; set; }
                    public lcd lcd { get; set; }
                    public dBox dBox { get; set; }
                }

                public class udp
                {
                    public List<packets> packets { get; set; }
                }
                /// <summary>
                /// One UDP packet definition; the entry with structure "wrc" and packet
                /// "session_update" is the one these methods check and edit.
                /// </summary>
                public class packets
                {
                    public string structure { get; set; }
                    public string packet { get; set; }
                    public string ip { get; set; }
                    public int port { get; set; }
                    public int frequencyHz { get; set; }
                    public bool bEnabled { get; set; }
                }

                public class lcd
                {
                    public bool bDisplayGears { get; set; }
                }

                public class dBox
                {
                    public bool bEnabled { get; set; }
                }
            }


            /// <summary>
            /// Reads the telemetry config.json in the game's folder under Documents and reports on
            /// its session_update packet: Enabled when it is on, aimed at ip:port and sent at 60
            /// Hz; Disabled and safe to enable when it is off; DifferentlyConfigured otherwise. A
            /// schema other than 2, missing sections or no such packet give Unknown with
            /// ConfigFileError.
            /// </summary>
            private static EnabledStatusObject Check_WRC(int port, string ip = "127.0.0.1")
            {
                EnabledStatusObject returnObject = new EnabledStatusObject();

                string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                if (!dirPath.EndsWith(@"\"))
                {
                    dirPath += @"\";
                }
                dirPath += @"My Games\WRC\telemetry\";

                if (!Directory.Exists(dirPath))
                {
                    returnObject.enabled = is_enabled.Disabled;
                    returnObject.enabledStateReason = StateReason.ConfigNotFound;
                    return returnObject;
                }

                string configfile = dirPath + "config.json";
                if (!File.Exists(configfile))
                {
                    returnObject.enabled = is_enabled.Disabled;
                    returnObject.enabledStateReason = StateReason.ConfigNotFound;
                    return returnObject;
                }

                string jsonText;
                // StreamReaderWrapper.GetStreamReader reports an open failure through e instead of
                // throwing; here the error is logged with ErrorInformer and reported as
                // ConfigNotFound.
                using (StreamReader reader = StreamReaderWrapper.GetStreamReader((param) => { return new StreamReader(param); }, configfile, out var e, true))
                {
                    if (e != null)
                    {
                        returnObject.enabled = is_enabled.Disabled;
                        returnObject.enabledStateReason = StateReason.ConfigNotFound;
                        ErrorInformer.AddException(e);
                        return returnObject;
                    }

                    jsonText = reader.ReadToEnd();
                }


                WrcConfigObjects.RootObject item;

                try
                {
                    item = Newtonsoft.Json.JsonConvert.DeserializeObject<WrcConfigObjects.RootObject>(jsonText);
                }
                catch
                {
                    returnObject.enabled = is_enabled.Unknown;
                    returnObject.enabledStateReason = StateReason.ConfigFileError;
                    return returnObject;

                }

                if (item == null)
                {
                    returnObject.enabled = is_enabled.Unknown;
                    returnObject.enabledStateReason = StateReason.ConfigFileError;
                    return returnObject;
                }
                // Only schema 2 is accepted; any other value is treated as a file error.
                if (item.schema != 2)
                {
                    returnObject.enabled = is_enabled.Unknown;
                    returnObject.enabledStateReason = StateReason.ConfigFileError;
                    return returnObject;
                }
                if (item.udp == null)
                {
                    returnObject.enabled = is_enabled.Unknown;
                    returnObject.enabledStateReason = StateReason.ConfigFileError;
                    return returnObject;
                }
                if (item.udp.packets == null)
                {
                    returnObject.enabled = is_enabled.Unknown;
                    returnObject.enabledStateReason = StateReason.ConfigFileError;
                    return returnObject;
                }


                bool packetFound = false;

                // The first matching packet decides and the loop stops there, so later duplicates
                // are not examined.
                for (int i = 0; i < item.udp.packets.Count; i++)
                {
                    if (item.udp.packets[i].structure == "wrc" && item.udp.packets[i].packet == "session_update")
                    {
                        packetFound = true;
                        if (item.udp.packets[i].bEnabled && item.udp.packets[i].ip == ip && item.udp.packets[i].port == port && item.udp.packets[i].frequencyHz == 60)
                        {
                            returnObject.enabled = is_enabled.Enabled;
                            returnObject.enabledStateReason = StateReason.Enabled;
                            break;
                        }
                        else if (item.udp.packets[i].bEnabled == false)
                        {
                            returnObject.enabled = is_enabled.Disabled;
                            returnObject.enabledStateReason = StateReason.Disabled;
                            returnObject.safeToEnable = true;
                            break;
                        }
                        else
                        {
                            returnObject.enabled = is_enabled.Disabled;
                            returnObject.enabledStateReason = StateReason.DifferentlyConfigured;
                            break;
                        }
                    }
                }

                if (!packetFound)
                {
                    returnObject.enabled = is_enabled.Unknown;
                    returnObject.enabledStateReason = StateReason.ConfigFileError;
                }

                return returnObject;
            }

            /// <summary>
            /// Setter counterpart of Check_WRC: every matching packet gets bEnabled, ip, port and
            /// 60 Hz, and the file is rewritten only if something changed, after copying it to
            /// config_backup.json. Disabling writes the same ip, port and rate, and only bEnabled
            /// differs.
            /// </summary>
            private static ChangeStateResult Config_WRC(int port, bool enable = true, string ip = "127.0.0.1")
            {
                string filePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                if (!filePath.EndsWith(@"\"))
                {
                    filePath += @"\";
                }
                filePath += @"My Games\WRC\telemetry\";

                if (!Directory.Exists(filePath))
                {
                    return ChangeStateResult.ConfigNotFound;
                }

                string configfile = filePath + "config.json";


                if (!File.Exists(configfile))
                {
                    return ChangeStateResult.ConfigNotFound;
                }

                string jsonText;
                using (StreamReader reader = StreamReaderWrapper.GetStreamReader((param) => { return new StreamReader(param); }, configfile, out var e, true))
                {
                    if (e != null)
                    {
                        // Unlike Check_WRC, an error from opening the file is rethrown to the
                        // caller.
                        throw e;
                    }

                    jsonText = reader.ReadToEnd();
                }


                WrcConfigObjects.RootObject item;

                try
                {
                    item = Newtonsoft.Json.JsonConvert.DeserializeObject<WrcConfigObjects.RootObject>(jsonText);
                }
                catch
                {
                    return ChangeStateResult.ConfigFileError;
                }

                if (item == null)
                {
                    return ChangeStateResult.ConfigFileError;
                }
                if (item.schema != 2)
                {
                    return ChangeStateResult.ConfigFileError;
                }
                if (item.udp == null)
                {
                    return ChangeStateResult.ConfigFileError;
                }
                if (item.udp.packets == null)
                {
                    return ChangeStateResult.ConfigFileError;
                }


                bool packetFound = false;
                bool packetChanged = false;
                // Every packet matching structure and name is updated, not only the first, so
                // duplicates end up identical.
                for (int i = 0; i < item.udp.packets.Count; i++)
                {
                    if (item.udp.packets[i].structure == "wrc" && item.udp.packets[i].packet == "session_update")
                    {
                        packetFound = true;
                        if (item.udp.packets[i].bEnabled != enable)
                        {
                            item.udp.packets[i].bEnabled = enable;
                            packetChanged = true;
                        }
                        if (item.udp.packets[i].ip != ip)
                        {
                            item.udp.packets[i].ip = ip;
                            packetChanged = true;
                        }
                        if (item.udp.packets[i].port != port)
                        {
                            item.udp.packets[i].port = port;
                            packetChanged = true;
                        }
                        if (item.udp.packets[i].frequencyHz != 60)
                        {
                            item.udp.packets[i].frequencyHz = 60;
                            packetChanged = true;
                        }
                    }
                }

                if (packetChanged)
                {
                    // The model is serialised with indentation through an invariant-culture
                    // StringWriter. Because it is the typed model, keys not declared in
                    // WrcConfigObjects are not present in the rewritten file.
                    StringWriter sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
                    using (JsonTextWriter writer = new JsonTextWriter(sw))
                    {
                        writer.Formatting = Newtonsoft.Json.Formatting.Indented;

                        JsonSerializer serializer = JsonSerializer.Create(new Newtonsoft.Json.JsonSerializerSettings()
                        {
                            Formatting = Newtonsoft.Json.Formatting.Indented
                        });
                        serializer.Serialize(writer, item);
                    }

                    string newFileContent = sw.GetStringBuilder().ToString();

                    string backupfilepath = filePath + "config_backup.json";

                    try
                    {
                        // The backup copy overwrites any older one, and a failed copy is ignored;
                        // exceptions from the write that follows reach the caller.
                        File.Copy(configfile, backupfilepath, true);
                    }
                    catch
                    {
                    }
                    using (StreamWriter wrtier = new StreamWriter(configfile))
                    {
                        wrtier.Write(newFileContent);
                    }

                    return ChangeStateResult.Success;
                }
                else if (!packetFound)
                {
                    // When nothing changed, the result is ConfigFileError if no session_update
                    // packet exists and AlreadySet otherwise.
                    return ChangeStateResult.ConfigFileError;
                }
                else
                {
                    return ChangeStateResult.AlreadySet;
                }
            }
            #endregion

            /*
            WRCG
            */

            #region WRCG
            private static EnabledStatusObject Check_WRC_G(int port, string ip = "127.0.1.1")
            {
                // Reads the game's UserSettings.cfg, where each setting is a line such as
                // TelemetryPort = 5000;, and compares the four telemetry values as text including
                // the trailing semicolon. The WRC_G caller passes its own IP string.
                EnabledStatusObject returnObject = new EnabledStatusObject();
                string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                if (!dirPath.EndsWith(@"\"))
                {
                    dirPath += @"\";
                }
                dirPath += @"My Games\WRCG\";

                if (!Directory.Exists(dirPath))
                {
                    returnObject.enabled = is_enabled.Disabled;
                    returnObject.enabledStateReason = StateReason.ConfigNotFound;
                    return returnObject;
                }

                string configfile = dirPath + "UserSettings.cfg";
                if (!File.Exists(configfile))
                {
                    returnObject.enabled = is_enabled.Disabled;
                    returnObject.enabledStateReason = StateReason.ConfigNotFound;
                    return returnObject;
                }

                string[] lines = File.ReadAllLines(configfile);


                bool telemetryRate_found = false;
                bool pTelemetryAdress_found = false;
                bool enableTelemetry_found = false;
                bool TelemetryPort_found = false;

                bool TelemetryRate_valid = false;
                bool pTelemetryAdress_valid = false;
                bool enableTelemetry_valid = false;
                bool TelemetryPort_valid = false;

                string[] preSeparators = { "=" };

                // Keys are found with Contains, and the loop stops once all four names have been
                // seen. Example: TelemetryPort = 5000; splits at '=' into "TelemetryPort " and "
                // 5000;", and the trimmed value must equal the port followed by ';'.
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Contains("TelemetryRate"))
                    {
                        telemetryRate_found = true;
                        string[] splitted = lines[i].Split(preSeparators, System.StringSplitOptions.RemoveEmptyEntries);
                        if (splitted.Length == 2)
                        {
                            if (splitted[1].Trim() == "60;")
                            {
                                TelemetryRate_valid = true;
                            }
                        }
                    }
                    else if (lines[i].Contains("TelemetryAdress"))
                    {
                        pTelemetryAdress_found = true;
                        string[] splitted = lines[i].Split(preSeparators, System.StringSplitOptions.RemoveEmptyEntries);
                        if (splitted.Length == 2)
                        {
                            if (splitted[1].Trim() == ("\"" + ip + "\";"))
                            {
                                pTelemetryAdress_valid = true;
                            }
                        }
                    }
                    else if (lines[i].Contains("EnableTelemetry"))
                    {
                        enableTelemetry_found = true;
                        string[] splitted = lines[i].Split(preSeparators, System.StringSplitOptions.RemoveEmptyEntries);
                        if (splitted.Length == 2)
                        {
                            if (splitted[1].Trim() == "true;")
                            {
                                enableTelemetry_valid = true;
                            }
                            else
                            {
                                // safeToEnable is set only when an EnableTelemetry line has a
                                // value other than true;.
                                returnObject.safeToEnable = true;
                            }
                        }
                    }
                    else if (lines[i].Contains("TelemetryPort"))
                    {
                        TelemetryPort_found = true;
                        string[] splitted = lines[i].Split(preSeparators, System.StringSplitOptions.RemoveEmptyEntries);
                        if (splitted.Length == 2)
                        {
                            if (splitted[1].Trim() == (port.ToString() + ";"))
                            {
                                TelemetryPort_valid = true;
                            }
                        }
                    }
                    if (telemetryRate_found && pTelemetryAdress_found && enableTelemetry_found && TelemetryPort_found)
                    {
                        break;
                    }
                }

                // All four values valid gives Enabled; telemetry switched on with any other value
                // wrong gives DifferentlyConfigured; anything else, including missing lines, gives
                // Disabled.
                if (TelemetryRate_valid && pTelemetryAdress_valid && enableTelemetry_valid && TelemetryPort_valid)
                {
                    returnObject.enabled = is_enabled.Enabled;
                    returnObject.enabledStateReason = StateReason.Enabled;
                    return returnObject;
                }
                else if (enableTelemetry_valid)
                {
                    returnObject.enabled = is_enabled.Disabled;
                    returnObject.enabledStateReason = StateReason.DifferentlyConfigured;
                    return returnObject;
                }
                else
                {
                    returnObject.enabled = is_enabled.Disabled;
                    returnObject.enabledStateReason = StateReason.Disabled;
                    return returnObject;
                }
            }

            /// <summary>
            /// Rewrites the four telemetry lines of UserSettings.cfg in place, keeping each key
            /// part as written and replacing the value, so "TelemetryPort " becomes "TelemetryPort
            /// " + " = " + "5000;". Disabling sets EnableTelemetry to false; rate, address and port
            /// are still written.
            /// </summary>
            private static ChangeStateResult Config_WRC_G(int port, bool enable = true, string ip = "127.0.1.1")
            {
                string filePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                if (!filePath.EndsWith(@"\"))
                {
                    filePath += @"\";
                }
                filePath += @"My Games\WRCG\";

                if (!Directory.Exists(filePath))
                {
                    return ChangeStateResult.ConfigNotFound;
                }

                string configfile = filePath + "UserSettings.cfg";
                if (!File.Exists(configfile))
                {
                    return ChangeStateResult.ConfigNotFound;
                }

                string[] lines = File.ReadAllLines(configfile);

                bool changed = false;

                bool telemetryRate_found = false;
                bool TelemetryAdress_found = false;
                bool enableTelemetry_found = false;
                bool TelemetryPort_found = false;

                // EnableTelemetry is the one value that depends on enable.
                string enableTelemetry_string = "true" + @";";

                if (!enable)
                {
                    enableTelemetry_string = "false" + @";";
                }

                string[] preSeparators = { "=" };

                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Contains("TelemetryRate"))
                    {
                        telemetryRate_found = true;
                        string[] splitted = lines[i].Split(preSeparators, System.StringSplitOptions.RemoveEmptyEntries);
                        if (splitted.Length == 2)
                        {
                            if (splitted[1].Trim() != "60;")
                            {
                                // The rebuilt line keeps splitted[0] with its original spacing, so
                                // the key itself is never renamed.
                                lines[i] = splitted[0] + " = 60;";
                                changed = true;
                            }
                        }
                    }
                    else if (lines[i].Contains("TelemetryAdress"))
                    {
                        TelemetryAdress_found = true;
                        string[] splitted = lines[i].Split(preSeparators, System.StringSplitOptions.RemoveEmptyEntries);
                        if (splitted.Length == 2 && splitted[1].Trim() != ("\"" + ip + "\";"))
                        {
                            lines[i] = splitted[0] + " = \"" + ip + "\";";
                            changed = true;
                        }
                    }
                    else if (lines[i].Contains("EnableTelemetry"))
                    {
                        enableTelemetry_found = true;
                        string[] splitted = lines[i].Split(preSeparators, System.StringSplitOptions.RemoveEmptyEntries);
                        if (splitted.Length == 2)
                        {
                            if (splitted[1].Trim() != enableTelemetry_string)
                            {
                                lines[i] = splitted[0] + " = " + enableTelemetry_string;
                                changed = true;
                            }
                        }
                    }
                    else if (lines[i].Contains("TelemetryPort"))
                    {
                        TelemetryPort_found = true;
                        string[] splitted = lines[i].Split(preSeparators, System.StringSplitOptions.RemoveEmptyEntries);
                        if (splitted.Length == 2 && splitted[1].Trim() != (port.ToString() + ";"))
                        {
                            lines[i] = splitted[0] + " = " + port.ToString() + ";";
                            changed = true;
                        }
                    }
                    if (telemetryRate_found && TelemetryAdress_found && enableTelemetry_found && TelemetryPort_found)
                    {
                        break;
                    }
                }

                // All four keys must exist; otherwise ConfigFileError is returned and nothing is
                // written.
                if (!telemetryRate_found || !TelemetryAdress_found || !enableTelemetry_found || !TelemetryPort_found)
                {
                    return ChangeStateResult.ConfigFileError;
                }

                // Before writing, any older UserSettings_backup.cfg is deleted and the current
                // file renamed to it. A failed rename is ignored, and WriteAllLines then
                // overwrites the file in place; only a failed write returns AccessDenied.
                if (changed)
                {
                    string backupfile = filePath + "UserSettings_backup.cfg";
                    if (File.Exists(backupfile))
                    {
                        File.Delete(backupfile);
                    }
                    try
                    {
                        File.Move(configfile, backupfile);
                    }
                    catch
                    {
                    }
                    try
                    {
                        File.WriteAllLines(configfile, lines);
                    }
                    catch
                    {
                        return ChangeStateResult.AccessDenied;
                    }
                    return ChangeStateResult.Success;
                }
                return ChangeStateResult.AlreadySet;
            }
            #endregion

        }

        /// <summary>
        /// Reads GameUserSettings.ini with the IniParser library and reports Enabled only when
        /// SavedTelemetrySettings in the game's settings section has output directory LocalAppData,
        /// tick rate 50 and both telemetry switches True. A missing folder, file, section or key
        /// gives Unknown, and each outcome is also logged through ErrorInformer.
        /// </summary>
        private static is_enabled CheckRennsport()
        {
            is_enabled result = is_enabled.Unknown;

            string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            ErrorInformer.AddMessage(Sim_ID.Rennsport.ToString() + "dirPath: " + dirPath);

            if (!dirPath.EndsWith(@"\"))
            {
                dirPath += @"\";
            }
            dirPath += @"Rennsport\Saved\Config\Windows\";

            if (!Directory.Exists(dirPath))
            {
                ErrorInformer.AddMessage(Sim_ID.Rennsport.ToString() + "line 1952");
                return result;
            }

            string configfile = dirPath + "GameUserSettings.ini";

            if (!File.Exists(configfile))
            {
                ErrorInformer.AddMessage(Sim_ID.Rennsport.ToString() + "line 1960");
                return result;
            }

            IniParser.FileIniDataParser iniParser = new IniParser.FileIniDataParser();
            IniParser.Model.IniData data;

            try
            {
                data = iniParser.ReadFile(configfile);
            }
            catch
            {
                ErrorInformer.AddMessage(Sim_ID.Rennsport.ToString() + "line 1975");
                return result;
            }

            if (data.Sections.ContainsSection("/Script/Rennsport.RenGameUserSettings"))
            {
                IniParser.Model.KeyDataCollection section = data.Sections["/Script/Rennsport.RenGameUserSettings"];

                if (section.ContainsKey("SavedTelemetrySettings"))
                {
                    // The setting is one comma-separated list of key=value items. Keys are matched
                    // with Contains, so extra characters around a key name do not prevent a match,
                    // while values must equal the expected text after trimming.
                    string[] settings = section["SavedTelemetrySettings"].Split(',');

                    bool TelemetryOutputDirectoryFound = false;
                    bool TelemetryTickRateFound = false;
                    bool bEnableTelemetryAutomaticallyFound = false;
                    bool bWriteTelemetryToCSVFound = false;

                    for (int i = 0; i < settings.Length; i++)
                    {
                        string[] splitted = settings[i].Split('=');
                        if (splitted.Length == 2)
                        {
                            if (splitted[0].Contains("TelemetryOutputDirectory"))
                            {
                                if (splitted[1].Trim() == "LocalAppData")
                                {
                                    TelemetryOutputDirectoryFound = true;
                                }
                            }
                            else if (splitted[0].Contains("TelemetryTickRate"))
                            {
                                if (splitted[1].Trim() == "50")
                                {
                                    TelemetryTickRateFound = true;
                                }
                            }
                            else if (splitted[0].Contains("bEnableTelemetryAutomatically"))
                            {
                                if (splitted[1].Trim() == "True")
                                {
                                    bEnableTelemetryAutomaticallyFound = true;
                                }
                            }
                            else if (splitted[0].Contains("bWriteTelemetryToCSV"))
                            {
                                if (splitted[1].Trim() == "True")
                                {
                                    bWriteTelemetryToCSVFound = true;
                                }
                            }
                        }
                    }


                    // All four items must carry the expected values; any mismatch or missing item
                    // gives Disabled.
                    if (TelemetryOutputDirectoryFound && TelemetryTickRateFound && bEnableTelemetryAutomaticallyFound && bWriteTelemetryToCSVFound)
                    {
                        result = is_enabled.Enabled;
                        ErrorInformer.AddMessage(Sim_ID.Rennsport.ToString() + " enabledState = " + result.ToString() + " @ line 2048");
                        return result;
                    }
                    else
                    {
                        result = is_enabled.Disabled;
                        ErrorInformer.AddMessage(Sim_ID.Rennsport.ToString() + " enabledState = " + result.ToString() + " @ line 2053");
                        return result;
                    }
                }
            }


            ErrorInformer.AddMessage(Sim_ID.Rennsport.ToString() + " enabledState = " + result.ToString() + " @ line 2059");
            return result;
        }

        /// <summary>
        /// Edits the same comma-separated list: enabling sets all four items, while disabling sets
        /// the two switches to False and leaves the directory and tick rate as they are. The file
        /// is written only when all four items exist, and on that path the returned state comes
        /// from CheckRennsport.
        /// </summary>
        private static is_enabled ConfigRennsport(bool enable)
        {
            is_enabled result = is_enabled.Unknown;

            string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (!dirPath.EndsWith(@"\"))
            {
                dirPath += @"\";
            }
            dirPath += @"Rennsport\Saved\Config\Windows\";

            if (!Directory.Exists(dirPath))
            {
                return result;
            }

            string configfile = dirPath + "GameUserSettings.ini";

            if (!File.Exists(configfile))
            {
                return result;
            }

            IniParser.FileIniDataParser iniParser = new IniParser.FileIniDataParser();
            IniParser.Model.IniData data;

            try
            {
                data = iniParser.ReadFile(configfile);
            }
            catch
            {
                return result;
            }

            if (data.Sections.ContainsSection("/Script/Rennsport.RenGameUserSettings"))
            {
                IniParser.Model.KeyDataCollection section = data.Sections["/Script/Rennsport.RenGameUserSettings"];

                if (section.ContainsKey("SavedTelemetrySettings"))
                {
                    string[] settings = section["SavedTelemetrySettings"].Split(',');

                    bool TelemetryOutputDirectoryFound = false;
                    bool TelemetryTickRateFound = false;
                    bool bEnableTelemetryAutomaticallyFound = false;
                    bool bWriteTelemetryToCSVFound = false;

                    for (int i = 0; i < settings.Length; i++)
                    {
                        string[] splitted = settings[i].Split('=');
                        // Items without '=' are accepted too, so a key present without a value
                        // still gets one written.
                        if (splitted.Length == 2 || splitted.Length == 1)
                        {
                            if (splitted[0].Contains("TelemetryOutputDirectory"))
                            {
                                if (enable)
                                {
                                    settings[i] = splitted[0] + "=LocalAppData";
                                }
                                TelemetryOutputDirectoryFound = true;
                            }
                            else if (splitted[0].Contains("TelemetryTickRate"))
                            {
                                if (enable)
                                {
                                    settings[i] = splitted[0] + "=50";
                                }
                                TelemetryTickRateFound = true;
                            }
                            else if (splitted[0].Contains("bEnableTelemetryAutomatically"))
                            {
                                if (enable)
                                {
                                    settings[i] = splitted[0] + "=True";
                                }
                                else
                                {
                                    settings[i] = splitted[0] + "=False";
                                }
                                bEnableTelemetryAutomaticallyFound = true;
                            }
                            else if (splitted[0].Contains("bWriteTelemetryToCSV"))
                            {
                                if (enable)
                                {
                                    settings[i] = splitted[0] + "=True";
                                }
                                else
                                {
                                    settings[i] = splitted[0] + "=False";
                                }
                                bWriteTelemetryToCSVFound = true;
                            }
                        }
                    }


                    // Rebuilds the list by joining the items with commas, the same separator used
                    // to split it, so item order is kept.
                    if (TelemetryOutputDirectoryFound && TelemetryTickRateFound && bEnableTelemetryAutomaticallyFound && bWriteTelemetryToCSVFound)
                    {
                        string newLine = "";
                        for (int i = 0; i < settings.Length - 1; i++)
                        {
                            newLine += settings[i] + ",";
                        }
                        newLine += settings[settings.Length - 1];
                        section["SavedTelemetrySettings"] = newLine;
                        iniParser.WriteFile(configfile, data);
                    }

                }


            }
            return CheckRennsport();
        }

        /// <summary>
        /// Reads the per-sim autoDelete flag from ConfigCSV.ini in the user data folder, using a
        /// section named after the Sim_ID and the key autoDelete. Only the values true and True
        /// give Enabled; a missing file, section or key gives Disabled.
        /// </summary>
        private static is_enabled CheckAutoDeleteCSV(Sim_ID id)
        {

            string csvFileFull = SoftwareUpdateService.GetWinUserDataPath() + "ConfigCSV.ini";
            if (!File.Exists(csvFileFull))
            {
                return is_enabled.Disabled;
            }

            IniParser.FileIniDataParser iniParser = new IniParser.FileIniDataParser();

            IniParser.Model.IniData iniData;

            if (File.Exists(csvFileFull))
            {
                iniData = iniParser.ReadFile(csvFileFull);
            }
            else
            {
                return is_enabled.Disabled;
            }

            string keyname = "autoDelete";

            if (iniData.Sections.ContainsSection(id.ToString()) && iniData[id.ToString()].ContainsKey(keyname))
            {
                if (iniData[id.ToString()][keyname] == "true" || iniData[id.ToString()][keyname] == "True")
                {
                    return is_enabled.Enabled;
                }
            }

            return is_enabled.Disabled;
        }

        public static is_enabled GetAutoDeleteState(Sim_ID id)
        {
            return CheckAutoDeleteCSV(id);
        }

        /// <summary>
        /// Changes the flag only when GlobalData.CompareIdentifyer accepts controlNum, and returns
        /// Unknown otherwise. While the sim is the one recorded as running, the current value is
        /// returned unchanged.
        /// </summary>
        public static is_enabled SetAutoDeleteState(int controlNum, Sim_ID id, bool enable)
        {
            if (!GlobalData.CompareIdentifyer(controlNum, false))
            {
                return is_enabled.Unknown;
            }

            if (GlobalData.SimRunning == id)
            {
                return CheckAutoDeleteCSV(id);
            }

            return SetAutoDeleteCSV(id, enable);
        }

        /// <summary>
        /// bool.ToString gives True or False, and CheckAutoDeleteCSV accepts True. The section and
        /// key are created when missing, the file is written only when the stored text differs, and
        /// the user data folder is created for a new file.
        /// </summary>
        private static is_enabled SetAutoDeleteCSV(Sim_ID id, bool enable)
        {
            string value = enable.ToString();

            string keyname = "autoDelete";

            string userDataPath = SoftwareUpdateService.GetWinUserDataPath();

            string dataFilFullPath = userDataPath + "ConfigCSV.ini";

            IniParser.FileIniDataParser iniParser = new IniParser.FileIniDataParser();

            IniParser.Model.IniData iniData;

            if (File.Exists(dataFilFullPath))
            {
                iniData = iniParser.ReadFile(dataFilFullPath);

            }
            else
            {
                iniData = new IniParser.Model.IniData();

                if (!Directory.Exists(userDataPath))
                {
                    Directory.CreateDirectory(userDataPath);
                }
            }

            if (!iniData.Sections.ContainsSection(id.ToString()))
            {
                iniData.Sections.AddSection(id.ToString());
            }

            if (!iniData[id.ToString()].ContainsKey(keyname))
            {
                iniData[id.ToString()].AddKey(keyname, value);
                iniParser.WriteFile(dataFilFullPath, iniData);
            }

            else if (iniData[id.ToString()][keyname] != value)
            {
                iniData[id.ToString()][keyname] = value;
                iniParser.WriteFile(dataFilFullPath, iniData);
            }
            return CheckAutoDeleteCSV(id);
        }

        /// <summary>
        /// Chooses the handler in a fixed order: udpInfo (except Sim_ID.BeamNG) first, then
        /// plugInInfo, then gameSettingType. A sim with both udpInfo and plugInInfo is therefore
        /// checked through XMLConfig, unless it is Sim_ID.BeamNG, which needs udpInfo for its port
        /// but is handled as a plugin.
        /// </summary>
        public static EnabledStatusObject CheckEnabledState(SupportedSim sim)
        {
            EnabledStatusObject enabledStatusObject = new EnabledStatusObject();
            if (sim.udpInfo != null && sim.ID != Sim_ID.BeamNG)
            {
                // These four UDP sims are reported as Info with ManualSetup without reading any
                // file.
                if (sim.ID == Sim_ID.FH_6 || sim.ID == Sim_ID.FMS || sim.ID == Sim_ID.FMS_7 || sim.ID == Sim_ID.PMR)
                {
                    enabledStatusObject.enabled = is_enabled.Info;
                    enabledStatusObject.enabledStateReason = StateReason.ManualSetup;
                    return enabledStatusObject;

                }

                return XMLConfig.GetEnabledState(sim);
            }
            else if (sim.plugInInfo != null)
            {
                return PlugInConfig.GetEnabledState(sim);
            }
            else if (sim.gameSettingType == GameSettingType.DriveFileSetup)
            {
                return DriveFileSetup.GetEnabledState(sim);
            }
            else if (sim.gameSettingType == GameSettingType.noSetupNeeded)
            {
                enabledStatusObject.enabled = is_enabled.Enabled;
                enabledStatusObject.enabledStateReason = StateReason.NoSetupNeeded;
                return enabledStatusObject;
            }
            else if (sim.gameSettingType == GameSettingType.ManualSetup)
            {
                enabledStatusObject.enabled = is_enabled.Info;
                enabledStatusObject.enabledStateReason = StateReason.ManualSetup;
                return enabledStatusObject;
            }
            {
                // Any other gameSettingType ends here with Info and reason Unknown.
                enabledStatusObject.enabled = is_enabled.Info;
                enabledStatusObject.enabledStateReason = StateReason.Unknown;
                return enabledStatusObject;
            }
        }

        /// <summary>
        /// Before any change, a controlNum that GlobalData.CompareIdentifyer rejects, or a sim that
        /// is currently running, leaves the files alone, stores AccessDenied or SimIsRunning, and
        /// returns the sim's cached isEnabled. Otherwise it routes like CheckEnabledState and
        /// returns the handler's state.
        /// </summary>
        public static EnabledStatusObject SetEnabledState(int controlNum, SupportedSim sim, bool enable, bool isInitializingFunction = false)
        {
            EnabledStatusObject enabledStatusObject = new EnabledStatusObject();

            if (!GlobalData.CompareIdentifyer(controlNum, isInitializingFunction))
            {
                sim.lastChangeStateResult = ChangeStateResult.AccessDenied;
                enabledStatusObject.enabled = sim.isEnabled;
                enabledStatusObject.enabledStateReason = StateReason.AccessDenied;
                return enabledStatusObject;
            }

            if (sim.ID == GlobalData.SimRunning)
            {
                sim.lastChangeStateResult = ChangeStateResult.SimIsRunning;
                enabledStatusObject.enabled = sim.isEnabled;
                enabledStatusObject.enabledStateReason = StateReason.AccessDenied;
                return enabledStatusObject;
            }

            // There is no ManualSetup shortcut here for FH_6, FMS, FMS_7 and PMR; they reach
            // XMLConfig.SetEnabledState, which finds no settings folder for them and stores
            // ConfigNotFound.
            if (sim.udpInfo != null && sim.ID != Sim_ID.BeamNG)
            {
                return XMLConfig.SetEnabledState(sim, enable);
            }
            else if (sim.plugInInfo != null)
            {
                return PlugInConfig.SetEnabledState(sim, enable);
            }
            else if (sim.gameSettingType == GameSettingType.DriveFileSetup)
            {
                return DriveFileSetup.SetEnabledState(sim, enable);
            }
            else if (sim.gameSettingType == GameSettingType.noSetupNeeded)
            {
                sim.lastChangeStateResult = ChangeStateResult.none;
                enabledStatusObject.enabled = is_enabled.Enabled;
                enabledStatusObject.enabledStateReason = StateReason.NoSetupNeeded;
                return enabledStatusObject;
            }
            else
            {
                sim.lastChangeStateResult = ChangeStateResult.ManualSetup;
                enabledStatusObject.enabled = is_enabled.Info;
                enabledStatusObject.enabledStateReason = StateReason.ManualSetup;
                return enabledStatusObject;
            }

        }

        /// <summary>
        /// Value type returned by CheckEnabledState, SetEnabledState and the nested checkers.
        /// enabled is the state, enabledStateReason explains it, and safeToEnable is set by
        /// checkers when the current settings are off, missing or repairable. As a struct it is
        /// copied on assignment, and fields a checker does not assign keep their default values.
        /// </summary>
        public struct EnabledStatusObject
        {
            public is_enabled enabled;
            public bool safeToEnable;
            public StateReason enabledStateReason;
        }

        #endregion
    }
}
