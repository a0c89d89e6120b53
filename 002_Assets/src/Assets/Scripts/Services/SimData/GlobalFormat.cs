/*
 * Plain data holders describing each supported sim: its names and process names, predefined hints
 * for locating an install, the detected install result, enabled state with its reason and last
 * change result, and UDP, plug-in and FFB patch details. The classes carry no logic; other code
 * fills and reads their public fields.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.UDP;

namespace Race_Hub_Scripts.Services.SimData
{
    public class GlobalFormat
    {
        public GlobalFormat()
        {
        }
    }

    public class SupportedSim
    {
        public string DisplayName;
        public string Win_DisplayName;
        /// <summary>
        /// Starts as an empty list rather than null, so process names can be added without creating
        /// the list first.
        /// </summary>
        public List<string> ProcessNames = new List<string>();
        public PredefinedInstallInfo predefinedInstallInfo;
        /// <summary>
        /// Created up front with an empty Install_Path, so reading it before any detection gives an
        /// empty string, not null.
        /// </summary>
        public InstallationInfo installationInfo = new InstallationInfo();
        public Sim_ID ID;
        public is_enabled isEnabled;
        public StateReason enabledStateReason;
        public ChangeStateResult lastChangeStateResult;
        public UDPInfo udpInfo;
        public PlugInInfo plugInInfo;
        public string infoPath;
        public UI.GameSettingItem.GameSettingType gameSettingType;
        public PatchInfoFFB patchInfoFFB;
        public bool showAlways;
    }
    /// <summary>
    /// Holds the same three enabled-state fields as SupportedSim, without the rest of the sim data.
    /// </summary>
    public class EnabledInfoObject
    {
        public is_enabled isEnabled;
        public StateReason enabledStateReason;
        public ChangeStateResult lastChangeStateResult;
    }
    public class InstallationInfo
    {
        public string Install_Path = string.Empty;
        public string iconPath;
        public bool isInstalled;
    }
    /// <summary>
    /// Each constructor wraps its single-string arguments in one-element lists, so all three
    /// properties are lists. List arguments are kept as the same reference.
    /// </summary>
    public class PredefinedInstallInfo
    {
        public List<string> Win_DisplayName { get; }
        public List<string> exeSubPaths { get; }
        public List<string> steamFolderName { get; }
        public PredefinedInstallInfo(string Win_DisplayNameIn, List<string> exeSubPathsIn, string steamFolderNameIn)
        {
            Win_DisplayName = new List<string> { Win_DisplayNameIn };
            exeSubPaths = exeSubPathsIn;
            steamFolderName = new List<string> { steamFolderNameIn };
        }
        public PredefinedInstallInfo(string Win_DisplayNameIn, List<string> exeSubPathsIn, List<string> steamFolderNameIn)
        {
            Win_DisplayName = new List<string> { Win_DisplayNameIn };
            exeSubPaths = exeSubPathsIn;
            steamFolderName = steamFolderNameIn;
        } 
        public PredefinedInstallInfo(List<string> Win_DisplayNameIn, List<string> exeSubPathsIn, string steamFolderNameIn)
        {
            Win_DisplayName = Win_DisplayNameIn;
            exeSubPaths = exeSubPathsIn;
            steamFolderName = new List<string> { steamFolderNameIn };
        }
    }
    public class PlugInInfo{
        /// <summary>
        /// Starts empty, so entries can be added without a null check.
        /// </summary>
        public Dictionary<string,string> dllNames_SubDir = new Dictionary<string, string>();
    }   
    public class PatchInfoFFB {
        public List<string> SubDir = new List<string>();
    }
}
