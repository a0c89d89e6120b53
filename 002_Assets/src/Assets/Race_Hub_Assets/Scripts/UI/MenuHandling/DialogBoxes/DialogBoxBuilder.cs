/*
 * Builds dialog layouts step by step through one shared static UIBuilder, which keeps the current
 * master frame as state common to all calls. SpawnDefaultFrame creates that master frame with
 * background, shadow and border and leaves it inactive, so the caller must show it. Each Spawn
 * method without a frameOverride asks the builder for a new content frame, so the order of calls
 * gives the order of rows. AddButtons can hook a button to destroy the current master frame and
 * clear the dialog running flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MenuHandling.DialogBoxes;
using MyBox;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public static class DialogBoxBuilder
{
    /// <summary>
    /// Shared by every call, so two dialogs built at once would mix their frames.
    /// </summary>
    public static UIBuilder uiBuilder = new UIBuilder();

    public static UIBuilderFrame SpawnDefaultFrame(int width, string frameName = "")
    {
        var uiBuilderFrame =
            uiBuilder.SpawnMasterFrame(DialogBoxHandler.GetDialogBoxConfirmationSpawnLocation(), 0, 0, width, UIBuilderLayoutGroup.Vertical, frameName);

        uiBuilder.AddBackgroundFrame();
        uiBuilder.AddShadow(null, 0.9f);
        uiBuilder.AddBorderFrame(ColorStyleNames.BACKGROUND, null);
        uiBuilderFrame.gameObject.SetActive(false);

        // The frame is returned inactive and stays hidden until the caller activates it after
        // filling it.
        return uiBuilderFrame.GetComponent<UIBuilderFrame>();
    }
    public static UIBuilderFrame SpawnHeader(string headerText, UIBuilderFrame frameOverride = null)
    {
        UIBuilderFrame customFrame;
        if (frameOverride == null)
        {
            customFrame = uiBuilder.AddContentFrame();
        }
        else
        {
            customFrame = frameOverride;
        }

        uiBuilder.AddText(customFrame, headerText, TextBaseType.L, ColorStyleNames.TEXTNORMAL);
        customFrame.GetLayoutGroup().childAlignment = TextAnchor.UpperLeft;

        return customFrame;
    }
    public static UIBuilderFrame SpawnTitle(string titleText, UIBuilderFrame frameOverride = null)
    {
        UIBuilderFrame customFrame;
        if (frameOverride == null)
        {
            customFrame = uiBuilder.AddContentFrame();
        }
        else
        {

            customFrame = frameOverride;
        }

        customFrame.GetLayoutGroup().childAlignment = TextAnchor.UpperLeft;
        uiBuilder.AddTitle(customFrame, titleText, TextTitleType.L, ColorStyleNames.TEXTNORMAL);

        return customFrame;
    }

    /// <summary>
    /// With frameOverride, the text is appended to an existing frame instead of a new row, and that
    /// frame's child alignment is also changed to upper left.
    /// </summary>
    public static UIBuilderFrame SpawnText(string text, TextBaseType textSize = TextBaseType.S, UIBuilderFrame frameOverride = null)
    {
        UIBuilderFrame customFrame;
        if (frameOverride == null)
        {
            customFrame = uiBuilder.AddContentFrame();
        }
        else
        {
            customFrame = frameOverride;
        }

        customFrame.GetLayoutGroup().childAlignment = TextAnchor.UpperLeft;
        uiBuilder.AddText(customFrame, text, textSize, ColorStyleNames.TEXTNORMAL);
        
        return customFrame;
    }

    /// <summary>
    /// Returns null and spawns nothing for a null or empty list. Numbers come from list positions,
    /// so an empty entry gives a blank line but still uses a number.
    /// </summary>
    public static UIBuilderFrame SpawnText(List<string> elements, int indentPercent = 5, bool numbered = true, UIBuilderFrame frameOverride = null)
    {
        if (elements.IsNullOrEmpty())
        {
            return null;
        }

        var textBuilder = new System.Text.StringBuilder();
        for (var i = 0; i < elements.Count; i++)
        {
            if (elements[i].IsNullOrEmpty())
            {
                textBuilder.Append("\n");
            }
            else if (numbered)
            {
                // For example, "Open" at index 0 with indent 5 becomes "1.
                // <indent=5%>Open</indent> \n", where the indent tag is TextMeshPro rich text that
                // aligns wrapped lines.
                textBuilder.Append((i + 1) + string.Format(". <indent={0}%>", indentPercent) + elements[i] + "</indent> \n");
            }
            else
            {
                textBuilder.Append(string.Format("• <indent={0}%>", indentPercent) + elements[i] + "</indent> \n");
            }
        }

        // The joined list always uses the extra-small text size.
        return SpawnText(textBuilder.ToString(), TextBaseType.XS, frameOverride);
    }

    public static UIBuilderFrame SpawnText(string text, UIBuilderFrame frameOverride)
    {
        return SpawnText(text, TextBaseType.S, frameOverride);
    }
    public static UIBuilderFrame SpawnText(string text, TextBaseType textSize)
    {
        return SpawnText(text, textSize, null);
    }
    public static UIBuilderFrame SpawnText(string text)
    {
        return SpawnText(text, TextBaseType.S, null);
    }

    public static UIBuilderFrame SpawnImage(Sprite sprite, UIBuilderFrame frameOverride = null)
    {
        UIBuilderFrame customFrame;
        if (frameOverride == null)
        {
            customFrame = uiBuilder.AddContentFrame();
        }
        else
        {
            customFrame = frameOverride;
        }

        uiBuilder.AddImage(customFrame, sprite, 0, false);

        return customFrame;
    }

    /// <summary>
    /// Returns the input field itself rather than its frame. The content type is set after
    /// creation, so it also applies to the default input.
    /// </summary>
    public static TMP_InputField SpawnInputField(string defaultInput = "", TMP_InputField.ContentType contentType = TMP_InputField.ContentType.Standard, UIBuilderFrame frameOverride = null)
    {
        var customFrame = (frameOverride == null) ? uiBuilder.AddContentFrame() : frameOverride;
        
        var inputField = uiBuilder.AddInputField(customFrame, defaultInput);
        inputField.contentType = contentType;
        return inputField;
    }

    public static UIBuilderFrame SpawnSpacer(int spacerSize = 0)
    {
        return uiBuilder.AddSpacerFrame(spacerSize, null);
    }

    public static UIBuilderFrame SpawnCheckBox(Action<bool> toggleAction, LocalizedString textOn, LocalizedString textOff, bool textLeft = false)
    {
        // Always creates its own horizontal sub frame, and the returned frame is that sub frame.
        var checkBoxFrame = uiBuilder.SpawnSubFrame(UIBuilderLayoutGroup.Horizontal, "SubFrame");
        var toggle = uiBuilder.AddCheckBox(checkBoxFrame, textOn, textOff, textLeft);
        toggle.AddToToggleButtonDelegate((state) =>
        {
            // The null check lets a checkbox exist without a callback.
            toggleAction?.Invoke(state);
        });
        return checkBoxFrame;
    }

    public static UIBuilderFrame SpawnButtonFrame()
    {
        // Buttons in this frame are aligned middle-right, and link buttons below are aligned
        // middle-left.
        return uiBuilder.AddButtonFrame(TextAnchor.MiddleRight);
    }

    public static UIBuilderFrame SpawnLinkButtonFrame()
    {
        return uiBuilder.AddButtonLink(TextAnchor.MiddleLeft);
    }

    public static (UIBuilderFrame, ScrollRect) SpawnScrollFrame(int height)
    {
        // The scroll frame goes into the current master frame. Turning on the content size fitter
        // makes its content grow with its children.
        var (frame, rect) = uiBuilder.AddScrollFrame(uiBuilder.GetCurrentMasterFrame(), height);
        frame.SetContentSizeFitterState(true);
        return (frame, rect);
    }

    public static List<Button> AddButtons(List<ButtonInfo> buttonInfos, UIBuilderFrame frameOverride = null)
    {
        UIBuilderFrame customFrame;
        if (frameOverride == null)
        {
            customFrame = SpawnButtonFrame();
        }
        else
        {
            customFrame = frameOverride;
        }

        var buttons = new List<Button>();

        // Buttons are created and returned in the same order as buttonInfos.
        foreach (var buttonInfo in buttonInfos)
        {
            var button = buttonInfo.CreateButton(customFrame.transform);

            if (buttonInfo.closeUIBuilderFrame)
            {
                // The master frame is captured now, when the buttons are added, not when they are
                // clicked, so the button closes the dialog it was built in.
                AddDestroyActionToButton(button, uiBuilder.GetCurrentMasterTransform().gameObject);
            }

            buttons.Add(button);
        }

        return buttons;
    }

    public static Button AddButtonActive(UIBuilderFrame buttonFrame, string buttonString, Action action = null)
    {
        var button = uiBuilder.AddButtonActive(buttonFrame, buttonString);
        if (action != null)
        {
            // A null action adds no listener.
            button.onClick.AddListener(() =>
            {
                action();
            });
        };

        return button;
    }

    public static Button AddButtonText(UIBuilderFrame buttonFrame, string buttonString, Action action = null)
    {
        var button = uiBuilder.AddButtonText(buttonFrame, buttonString);
        if (action != null)
        {
            button.onClick.AddListener(() =>
            {
                action();
            });
        };

        return button;
    }

    public static void AddDestroyActionToButton(Button button, GameObject destroyObj)
    {
        button.onClick.AddListener(() =>
        {
            // The running flag is cleared before the frame is destroyed, whichever of these
            // buttons is clicked.
            DialogBoxManager.SetDialogBoxRunningBool(false);
            UnityEngine.Object.Destroy(destroyObj);
        });
    }
}
