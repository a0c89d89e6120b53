/*
 * Shows the application version with a release-type suffix on a label and offers F11 and F12
 * shortcuts that copy the version or build number to the clipboard. In the editor it also writes
 * the inspector-selected version type to a post-build XML file whenever the component is
 * deserialized. SetVersionLabels runs as a coroutine from Start and waits for
 * SoftwareUpdateService to initialize before choosing the final label. The static GetVersionType
 * reads through the singleton Instance, so it needs a live instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;

public class GetSWVersion : SingletonMonoBehaviour<GetSWVersion>, ISerializationCallbackReceiver
{
    /// <summary>
    /// Static copy of the disableAutoVersioning inspector field, set only in the editor when the
    /// component is deserialized.
    /// </summary>
    public static bool DisableAutoVersioning = false;
    
    public TMP_Text versionLabel;
    public SWVersionType versionType;
    /// <summary>
    /// Set for every version type except RELEASE and REVIEWERRELEASE, and it adds the NOT FOR
    /// DISTRIBUTION line.
    /// </summary>
    private bool notForPublicUse = false;

    private static string defaultDirectoryPath = "";
    private static readonly string fileNamePostBuildSettings = @"\PostBuild Settings.xml";

    public bool disableAutoVersioning = false;
    private const string SettingsXMLRootName = "PostBuildSettings";

    private void Start()
    {
        StartCoroutine(SetVersionLabels());

        List<KeyControl> debugShortcutKeysPart1 = new List<KeyControl>()
        {
            Keyboard.current.f11Key
        };
        List<KeyControl> debugShortcutKeysPart2 = new List<KeyControl>()
        {
            Keyboard.current.f12Key
        };
        KeyboardShortcutManager.RunActionWithKeyCombination(CopyVersionToClipboard, debugShortcutKeysPart1);
        KeyboardShortcutManager.RunActionWithKeyCombination(CopyBuildToClipboard, debugShortcutKeysPart2);
    }

    private void CopyVersionToClipboard()
    {
        if (UnityEngine.Application.isEditor)
        {
            // In the editor a yyyyMMddHHmmss timestamp is appended to the version to form a new
            // version number.
            System.Windows.Forms.Clipboard.SetText(Application.version + "." + DateTime.Now.ToString("yyyyMMddHHmmss"));
            MenuHandling.DialogBoxes.DialogBoxHandler.AddToNotificationQueueSuccess("RaceHub version number generated and copied to clipboard");
        }
        else
        {
            System.Windows.Forms.Clipboard.SetText(Application.version);
            MenuHandling.DialogBoxes.DialogBoxHandler.AddToNotificationQueueSuccess("RaceHub version number copied to clipboard");
        }
    }

    private void CopyBuildToClipboard()
    {
        if (UnityEngine.Application.isEditor)
        {
            System.Windows.Forms.Clipboard.SetText(DateTime.Now.ToString("yyyyMMddHHmmss"));
            MenuHandling.DialogBoxes.DialogBoxHandler.AddToNotificationQueueSuccess("RaceHub build number generated and copied to clipboard");
        }
        else
        {
            string[] splitVersion = Application.version.Split(".");
            if (splitVersion.Length == 4)
            {
                System.Windows.Forms.Clipboard.SetText(splitVersion[3]);
                MenuHandling.DialogBoxes.DialogBoxHandler.AddToNotificationQueueSuccess("RaceHub build number copied to clipboard");
            }
            else
            {
                MenuHandling.DialogBoxes.DialogBoxHandler.AddToNotificationQueueError("Couldn't copy RaceHub build number. Maybe build number isn't presented in the expected format?");
            }
        }
    }

    private IEnumerator SetVersionLabels()
    {
        if (!UnityEngine.Application.isEditor)
        {
            // Outside the editor the raw version is shown at once, so the label is filled while
            // waiting for the update service.
            versionLabel.text = Application.version;
        }
        
        // Polls once per frame until the update service is initialized; the presentable version
        // string is only requested after that.
        while (!SoftwareUpdateService.Initialized)
        {
            yield return new WaitForEndOfFrame();
        }

        if (versionType != SWVersionType.RELEASE && versionType != SWVersionType.REVIEWERRELEASE)
        {
            versionLabel.text = Application.version;
            notForPublicUse = true;
        }
        else
        {
            versionLabel.text = SoftwareUpdateService.GetCurrentVersionPresentableString(false);
        }

        // Example: a BETA debug player ends up showing "<version> DEV BETA" followed by the NOT
        // FOR DISTRIBUTION line.
        if (UnityEngine.Debug.isDebugBuild && !UnityEngine.Application.isEditor)
        {
            versionLabel.text += " DEV";
        }

        switch (versionType)
        {
            case SWVersionType.PREALPHA:
                versionLabel.text += " PRE-ALPHA";
                break;
            case SWVersionType.ALPHA:
                versionLabel.text += " ALPHA";
                break;
            case SWVersionType.BETA:
                versionLabel.text += " BETA";
                break;
            case SWVersionType.RELEASECANDIDATE:
                versionLabel.text += " RELEASE CANDIDATE";
                break;
            case SWVersionType.DEVTEST:
                versionLabel.text += " DEV TEST";
                break;
            case SWVersionType.USERTEST:
                versionLabel.text += " USER TEST";
                break;
            case SWVersionType.REVIEWERRELEASE:
                // Reviewer releases get no label suffix; a message is reported through
                // ErrorInformer instead.
                ErrorInformer.AddMessage("Reviewer release detected!");
                break;
        }

        if (notForPublicUse)
        {
            versionLabel.text += "\nNOT FOR DISTRIBUTION";
        }
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        // Editor only: players never write the settings file.
        if (!UnityEngine.Application.isEditor) return;

        DisableAutoVersioning = disableAutoVersioning;
        BuildPostBuildXml();
    }

    private void BuildPostBuildXml()
    {
        defaultDirectoryPath = Directory.GetCurrentDirectory() + @"\Assets\PostBuildData";

        if (!Directory.Exists(defaultDirectoryPath))
        {
            Directory.CreateDirectory(defaultDirectoryPath);
        }

        XDocument xmlFile = new XDocument();
        // The file holds a single versionType element, written as the enum name, under the
        // PostBuildSettings root.
        XElement outerElement = new XElement(SettingsXMLRootName,
        new XElement("versionType", versionType));

        xmlFile.Add(outerElement);

        // The wrapper reports a failure through exception. It is rethrown inside the using block,
        // so tw is disposed before the exception leaves.
        TextWriter tw = StreamWriterWrapper.GetStreamWriter((string param) => new StreamWriter(param), defaultDirectoryPath + fileNamePostBuildSettings, out Exception exception);

        using (tw)
        {
            if (exception != null) throw exception;
            xmlFile.Save(tw);
        }
    }

    public static SWVersionType GetVersionType()
    {
        return Instance.versionType;
    }
}
