/*
 * Demo behaviour that connects a set of scene buttons to calls on DialogBoxHandler, one button per
 * dialog variant, so each kind of dialog box and notification can be opened by hand. Start
 * registers the click listeners. Each handler then either resolves its LocalizedString fields to
 * text first or passes the LocalizedString objects straight through, depending on which form the
 * DialogBoxHandler method takes. Answers from the user-ask and text-entry dialogs are reported
 * through ErrorInformer.AddMessage.
 */
using System.Collections.Generic;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Metadata;
using UnityEngine.UI;

public class DialogTest : MonoBehaviour
{
    /// <summary>
    /// Localized texts set on the component. testOK and testCancel serve the ask dialogs,
    /// testTextLong only the two warning dialogs, and testCheckbox the warning and save-show-again
    /// dialogs.
    /// </summary>
    [SerializeField]
    private LocalizedString testTitle;
    [SerializeField]
    private LocalizedString testText;
    [SerializeField]
    private LocalizedString testTextLong;
    [SerializeField]
    private LocalizedString testOK;
    [SerializeField]
    private LocalizedString testCancel;
    [SerializeField]
    private LocalizedString testCheckbox;
    /// <summary>
    /// Plain strings, not localized. The same list feeds the numbered-list dialog and the last
    /// argument of the user-ask dialog.
    /// </summary>
    [SerializeField]
    private List<string> testNumberedList;

    [SerializeField]
    private Button buttonTestConfirmation;
    [SerializeField]
    private Button buttonTestNotification;
    [SerializeField]
    private Button buttonTestUserAsk;
    [SerializeField]
    private Button buttonTestWarningUserAsk;
    [SerializeField]
    private Button buttonTestWarningUserAskForceCheckBox;
    [SerializeField]
    private Button buttonTestUserEnterText;
    [SerializeField]
    private Button buttonTestNumberedList;
    [SerializeField]
    private Button buttonTestSaveShowAgainConfirmation;

    [SerializeField]
    private List<ButtonInfo> buttonInfoTest;


    /// <summary>
    /// Listeners are added once, in field order. If a button field is unassigned, AddListener
    /// throws on it and none of the later buttons get their listener.
    /// </summary>
    void Start()
    {
        buttonTestConfirmation.onClick.AddListener(TestConfirmation);
        buttonTestNotification.onClick.AddListener(TestNotification);
        buttonTestUserAsk.onClick.AddListener(TestUserAsk);
        buttonTestWarningUserAsk.onClick.AddListener(TestWarningUserAsk);
        buttonTestWarningUserAskForceCheckBox.onClick.AddListener(TestWarningUserAskForceCheckBox);
        buttonTestUserEnterText.onClick.AddListener(TestUserEnterText);
        buttonTestNumberedList.onClick.AddListener(TestNumberedList);
        buttonTestSaveShowAgainConfirmation.onClick.AddListener(TestSaveShowAgainConfirmation);
    }

    private void TestSaveShowAgainConfirmation()
    {

        // Uses literal strings instead of the localized fields. It passes the setting key
        // RaceHubSettingsBool.TestDontShowDialogBool together with the localized checkbox label
        // and a null callback.
        DialogBoxHandler.SpawnSaveShowAgainConfirmationDialog(
            "title",
            "header",
            "text",
            testCheckbox,
            RaceHubSettingsBool.TestDontShowDialogBool,
            "Ok",
            null
            );
    }

    private void TestNumberedList()
    {
        // testText is resolved twice and passed for two separate text arguments.
        DialogBoxHandler.SpawnNumberedListConfirmationDialog(
           testTitle.GetLocalizedString(),
           testNumberedList,
           testText.GetLocalizedString(),
           testText.GetLocalizedString(),
           true,
           "Ok",
           null);
    }

    private void TestConfirmation()
    {
        DialogBoxHandler.SpawnConfirmationDialog(
            testTitle.GetLocalizedString(),
            testText.GetLocalizedString(),
            "Ok");
    }

    private void TestNotification()
    {
        // Queues the same title once through each of the four queue methods, so one click queues a
        // plain, an error, an alert and a success notification.
        DialogBoxHandler.AddToNotificationQueue(testTitle.GetLocalizedString());
        DialogBoxHandler.AddToNotificationQueueError(testTitle.GetLocalizedString());
        DialogBoxHandler.AddToNotificationQueueAlert(testTitle.GetLocalizedString());
        DialogBoxHandler.AddToNotificationQueueSuccess(testTitle.GetLocalizedString());
    }

    private void TestUserAsk()
    {
        // Takes the LocalizedString objects themselves rather than resolved strings. Only the yes
        // action is given; the no action is null.
        DialogBoxHandler.SpawnUserAskDialog(
            testTitle,
            testText,
            testOK,
            testCancel,
            () =>
            {
                ErrorInformer.AddMessage("Yes button pressed");
            },
            null,
            testNumberedList
        );
    }


    private void TestWarningUserAsk()
    {
        // Argument order differs from SpawnUserAskDialog: the yes, no and checkbox callbacks come
        // first, then the OK label, title, text, long text and checkbox label.
        DialogBoxHandler.SpawnWarningUserAskDialog(
            () =>
            {
                //yes
            },
            () =>
            {
                //no
            },
            (bool b) =>
            {
                //checkBox
            },
            testOK,
            testTitle,
            testText,//text
            testTextLong,//longtext - not applicable here
            testCheckbox
        );
    }

    private void TestWarningUserAskForceCheckBox()
    {
        // Takes the same argument list as the warning dialog above but calls the force-checkbox
        // variant.
        DialogBoxHandler.SpawnWarningUserAskForceCheckBoxDialog(() =>
            {
                //yes
            },
            () =>
            {
                //no
            },
            (bool b) =>
            {
                //checkBox
            },
            testOK,
            testTitle,
            testText,//text
            testTextLong,//longtext - not applicable here
            testCheckbox);
    }


    private void TestUserEnterText()
    {
        // The callback receives the entered string and reports it with a fixed prefix.
        DialogBoxHandler.SpawnTextEnterDialog(testText.GetLocalizedString(),
            (string str) =>
            {
                ErrorInformer.AddMessage("Yes Button pressed. Result: " + str);
            });
    }
}
