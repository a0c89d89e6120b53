/*
 * Drives one dialog box, and its serialized DialogType picks the behavior. A Notification counts
 * down dialogTime and destroys itself. Confirmation, UserAsk and EnterText dialogs treat Enter as
 * clicking yes, and UserAsk and EnterText also close on Escape. A WarningUserAsk treats Escape as
 * clicking no, and its yes button passes the checkbox state to every registered checkbox action.
 * Callers fill the optional text fields through the setters, which report through ErrorInformer
 * when a field is not assigned, and wire their own logic through the yes and no button getters.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

public class DialogBoxBehavior : MonoBehaviour
{

    [SerializeField] private float dialogTime;
    [SerializeField] private DialogType DialogType;

    [SerializeField] private Text dialogText;
    [SerializeField] private Text titleText;
    [SerializeField] private Text subtitleText;
    [SerializeField] private Text dialogTitle;
    [SerializeField] private UnityEngine.Localization.Components.LocalizeStringEvent ButtonOkText;
    [SerializeField] private UnityEngine.Localization.Components.LocalizeStringEvent ButtonCancelText;

    [SerializeField] private TMP_InputField inputField;
    [SerializeField] private Button userAskButtonYes;
    [SerializeField] private Button userAskButtonNo;
    [SerializeField] private ToggleButtonHandler userAskCheckBox;
    
    /// <summary>
    /// Each action gets the checkbox state when yes is clicked. Only WarningUserAsk dialogs run
    /// this list.
    /// </summary>
    private List<Action<bool>> checkBoxActions = new List<Action<bool>>();

    private void Start()
    {
        switch (DialogType)
        {
            case DialogType.EnterText:
                inputField.ActivateInputField();
                break;
            case DialogType.WarningUserAsk:
                // The list is read at click time, so actions added with AddCheckBoxAction after
                // Start still run.
                userAskButtonYes.onClick.AddListener(() =>
                {
                    ActionUtil.RunActionListWithArguments(checkBoxActions, userAskCheckBox.GetButtonState());
                });
                break;
        }
    }

    private void Update()
    {
        switch (DialogType)
        {
            case DialogType.Notification:
                NotificationUpdateStep();
                break;
            case DialogType.Confirmation:
                if (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.numpadEnterKey.wasPressedThisFrame)
                {
                    // Invoking onClick directly runs the yes button's listeners, just as a mouse
                    // click would.
                    userAskButtonYes.onClick.Invoke();
                }
                break;
            case DialogType.UserAsk:
                if (Keyboard.current.escapeKey.wasPressedThisFrame)
                {
                    CloseDialog();
                }

                if (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.numpadEnterKey.wasPressedThisFrame)
                {
                    userAskButtonYes.onClick.Invoke();
                }
                break;
            case DialogType.EnterText:
                if (Keyboard.current.escapeKey.wasPressedThisFrame)
                {
                    CloseDialog();
                }
                if (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.numpadEnterKey.wasPressedThisFrame)
                {
                    userAskButtonYes.onClick.Invoke();
                }
                break;
            case DialogType.WarningUserAsk:
                if (Keyboard.current.escapeKey.wasPressedThisFrame)
                {
                    // Escape is routed to the no button rather than to CloseDialog, so the no
                    // button's own listeners decide what happens.
                    userAskButtonNo.onClick.Invoke();
                }
                break;

        }
    }

    public void CloseDialog()
    {
        Destroy(gameObject);
    }


    private void NotificationUpdateStep()
    {
        // Counts down once per frame. For example, 3 seconds at 30 fps takes about 90 frames, and
        // a time of zero or less closes the dialog on the first Update.
        if (dialogTime > 0)
        {
            dialogTime -= Time.deltaTime;
        }
        else
        {
            CloseDialog();
        }

    }

    public void SetDialogText(string text)
    {
        // Unity's null check is also true for an unassigned or destroyed component, so dialogs
        // without this field only log a message.
        if(dialogText != null)
        {
            dialogText.text  = text;
        }
        else
        {
            ErrorInformer.AddErrorMessage("Dialog text is null. Are you sure this dialog supports dialog Text?");
        }
    }
    public void SetTitleText(string text)
    {
        if(titleText != null)
        {
            titleText.text = text;
        }
        else
        {
            ErrorInformer.AddErrorMessage("Title text is null. Are you sure this dialog supports a title Text?");
        }
    }
    public void SetSubTitleText(string text)
    {
        if (subtitleText != null)
        {
            subtitleText.text = text;
        }
        else
        {
            ErrorInformer.AddErrorMessage("Title text is null. Are you sure this dialog supports a title Text?");
        }
    }
    public void SetDialogTitleText(string text)
    {
        if(dialogTitle != null)
        {
            dialogTitle.text = text;
        }
        else
        {
            ErrorInformer.AddErrorMessage("Title text is null. Are you sure this dialog supports a title Text?");
        }
    }
    public void SetButtonOKText(LocalizedString text)
    {
        if(ButtonOkText != null)
        {
            // After the localized string reference is swapped, RefreshString makes the label
            // update right away instead of waiting for the next locale change.
            ButtonOkText.StringReference = text;
            ButtonOkText.RefreshString();
        }
        else
        {
            ErrorInformer.AddErrorMessage("Button text is null. Are you sure this dialog supports a button Text?");
        }
    }
    public void SetButtonCancelText(LocalizedString text)
    {
        if(ButtonCancelText != null)
        {
            ButtonCancelText.StringReference = text;
            ButtonCancelText.RefreshString();
        }
        else
        {
            ErrorInformer.AddErrorMessage("Button text is null. Are you sure this dialog supports a button Text?");
        }
    }
    /// <summary>
    /// Only Notification dialogs read this, and the countdown subtracts from the value set here.
    /// </summary>
    public void SetDialogTime(float seconds)
    {
        dialogTime = seconds;
    }

    public TMP_InputField GetInputField()
    {
        return inputField;
    }

    public Button GetUserAskButtonYes()
    {
        return userAskButtonYes;
    }

    public Button GetUserAskButtonNo()
    {
        return userAskButtonNo;
    }

    public void OnDestroyButtonClick()
    {
        CloseDialog();

    }
    public void AddCheckBoxAction(Action<bool> action)
    {
        checkBoxActions.Add(action);
    }
}
