/*
 * Applies the start-minimized and start-with-Windows settings at startup behind a blackout
 * overlay. The coroutine reads both settings, waits until the boot screen clears
 * ResolutionChangeUtil.resolutionChangeHappening, minimizes if asked, waits one frame, writes or
 * removes the Windows autostart entry, and then hides the overlay. Later changes to
 * StartWithWindows reach the registry at once through the settings event. Failures are shown as a
 * confirmation dialog with a numeric code.
 */
using System;
using System.Collections;
using MenuHandling.DialogBoxes;
using Microsoft.Win32;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using UnityEngine;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

public class StartUpHandler : SingletonMonoBehaviour<StartUpHandler>
{

    [SerializeField] private UnityEngine.Localization.LocalizedString setStartupErrorTitle;
    [SerializeField] private UnityEngine.Localization.LocalizedString setStartupErrorText;
    
    
    
    [SerializeField] private GameObject blackOutObject;
    private void Start()
    {
        blackOutObject.SetActive(true);
        SettingsManager.RaceHubSettingChangedEvent += SettingChanged;
        StartCoroutine(StartSettingHandler());
    }

    private void SettingChanged(object sender, RaceHubSettingChangedEventArgs e)
    {
        if (!e.Setting.Equals(RaceHubSettingsBool.StartWithWindows)) return;
        // The value is cast to bool, so this setting's event must carry a bool.
        StartWithWindowsState((bool) e.Value);
    }

    private void StartWithWindowsState(bool state)
    {
        // Values under the current user's Run key are launched by Windows at logon. The key is
        // created if it cannot be opened, and error code 0 means neither step worked.
        RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", RegistryKeyPermissionCheck.ReadWriteSubTree);
        if (rk == null)
        {
            rk = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
            if (rk == null)
            {
                SpawnStartWithWindowsError(0);
                return;
            }
        }

        // GetFullPath removes the "..", so a data folder "C:/Apps/Hub/Hub_Data" with product name
        // "Hub" becomes "C:\Apps\Hub\Hub.exe".
        var pth = System.IO.Path.GetFullPath(Application.dataPath + "/../" + Application.productName + ".exe");
        var code = -1;
        try
        {
            if (state)
            {
                rk.SetValue("RaceHub", pth, RegistryValueKind.String);
                code = 1;
            }
            else
            {
                // With false, a value that does not exist is not treated as an error.
                rk.DeleteValue("RaceHub", false);
                code = 2;
            }
        }
        catch (Exception e)
        {
            ErrorInformer.AddMessage("Tried to change start with windows state. But couldn't.");
            ErrorInformer.AddException(e);
            // code changes only after the registry call returns, so a failure here reports -1.
            SpawnStartWithWindowsError(code);
        }
    }
    
    private void SpawnStartWithWindowsError(int errorCode)
    {
        // A new list on each call means only the current code is formatted into the message.
        setStartupErrorText.Arguments = new System.Collections.Generic.List<object>();
        setStartupErrorText.Arguments.Add(errorCode.ToString());

        DialogBoxHandler.SpawnConfirmationDialog(setStartupErrorTitle, setStartupErrorText,
            SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultOKText, null, DialogBoxQueuePriority.Default);
    }

    private void StartMinimized(bool state)
    {
        ErrorInformer.AddMessage("Start minimized state is: " + state);
        if (state)
        {
            RaceHubWindowHandler.MinimizeWindow();
        }
    }

    private IEnumerator StartSettingHandler()
    {
        // Both settings are read before waiting. A change made during the wait is handled by
        // SettingChanged rather than by this coroutine.
        var hideWhenMinimizedInit = SettingsManager.GetBoolSetting(RaceHubSettingsBool.StartMinimized);
        var startWithWindowsInit = SettingsManager.GetBoolSetting(RaceHubSettingsBool.StartWithWindows);
        
        // Minimizing or changing the window while the boot window is still being resized and moved
        // would conflict with that change, so this waits for it to finish.
        while (ResolutionChangeUtil.resolutionChangeHappening)
        {
            yield return new WaitForEndOfFrame();
        }
        
        StartMinimized(hideWhenMinimizedInit);
        
        yield return new WaitForEndOfFrame();
        
        StartWithWindowsState(startWithWindowsInit);
        
        blackOutObject.SetActive(false);
    }
    
}
