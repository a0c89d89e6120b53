/*
 * Drives the virtual button box on the display. The layout name, per-button texts and auto-close
 * flag are kept in the current display profile. The matching layout is spawned and animated on the
 * virtual button canvas, and the box is opened or hidden by touch swipes and by the menu. Awake
 * registers the UI, profile and input-field callbacks; Start fills the layout dropdown and
 * subscribes to touch gestures.
 */
using Display;
using Display.Profile;
using MenuHandling.DialogBoxes;
using ProfileManagement;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.Manager;
using System;
using System.Collections;
using System.Collections.Generic;
using UI.Localization;
using UnityEngine;
using UnityEngine.Localization;

public class MediatorDisplayLayoutGen2 : Mediators.MediatorGen2Base
{
    private Mediators.DataHandlerGen2.DataHandlerGen2ReturnObject<string, Mediators.DataHandlerGen2.DataConverterPassthrough> returnObjectUpdateVirtualButtonIndex;
    /// <summary>
    /// Static open flag, set by swipes, by the auto-close timer and by the menu open state.
    /// </summary>
    public static bool VirtualButtonBoxOpen;

    /// <summary>
    /// Handle of the auto-close timer, kept so that a new gesture can restart it. It is set to null
    /// by a swipe down or when the timer closes the box itself.
    /// </summary>
    private Coroutine _inputCoroutine = null;

    void Awake()
    {
        UIDevUtil.DropdownSubscribeToSelection(returnObjectUpdateVirtualButtonIndex, UpdateVirtualButtonName, UIIdentifier.DisplayMenuVirtualButtonDropdown);
        ProfileManagerHandler.Display.AddProfileChangeAction(OnProfileUpdated);
        DisplayLayoutSelectorGen2.SubscribeToInputField(DisplayLayoutRenderer.CanvasVirtualButtons, OnUserTextInput);
        UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.DisplayMenuVirtualButtons), UpdateVirtualButtonBoxMenuOpenState);
        UIBus.SubscribeToUserInteraction(AutoCloseStateFlip, UIIdentifier.DisplayMenuVirtualButtonAutoClose, UIHandlerInteraction.All, UIHandlerType.All);
        UIBus.SubscribeToUserInteraction(SpawnHelpDialog, UIIdentifier.DisplayMenuVirtualButtonHelp, UIHandlerInteraction.All, UIHandlerType.All);
    }

    void Start()
    {
        HandleProfileNames(DisplayLayoutRenderer.CanvasVirtualButtons, UIIdentifier.DisplayMenuVirtualButtonDropdown, UIIdentifier.DisplayMenuVirtualButtonDropdown);

        MediatorDisplayTouch.SubscribeToTouchInput(gesture =>
        {
            // Every gesture, release included, plays its animation on the layout before the open
            // state is updated.
            DisplayLayoutHandler.PlayAnimationOnLayoutInRendererWithGesture(DisplayLayoutRenderer.CanvasVirtualButtons, gesture.Key);

            // if we are not releasing keep triggering.
            if (_inputCoroutine != null && gesture.Key != DisplayLayoutTouchGesture.release)
            {
                // Restarting gives the box another full 5 seconds counted from this gesture.
                StopCoroutine(_inputCoroutine);
                _inputCoroutine = StartCoroutine(ButtonBoxWaitTimer());
            }

            if (gesture.Key == DisplayLayoutTouchGesture.SwipeUp)
            {
                // Swipe up opens the box and restarts the auto-close countdown; swipe down below
                // closes it and cancels any pending countdown.
                VirtualButtonBoxOpen = true;
                if (_inputCoroutine != null)
                    StopCoroutine(_inputCoroutine);
                _inputCoroutine = StartCoroutine(ButtonBoxWaitTimer());
            }
            else if (gesture.Key == DisplayLayoutTouchGesture.SwipeDown)
            {
                VirtualButtonBoxOpen = false;
                if (_inputCoroutine != null)
                    StopCoroutine(_inputCoroutine);
                _inputCoroutine = null;
            }
        });

        // Picking a layout in the selector stores its name in the profile, and that in turn
        // respawns the layout.
        DisplayLayoutSelectorGen2.AddSelectionAction(DisplayLayoutRenderer.CanvasVirtualButtons, (layoutName) =>
        {
            UpdateVirtualButtonName(layoutName);
        });
    }

    IEnumerator ButtonBoxWaitTimer()
    {
        // With auto-close off, the timer ends at once and the box stays open until a swipe down or
        // a menu change.
        if (!ProfileManagerHandler.Display.GetCurrentProfile().GetSerializablesSingle().layoutVirtualButtonAutoClose)
            yield break;

        //  update new input timer
        yield return new WaitForSeconds(5.0f);

        // hide button box
        DisplayLayoutHandler.PlayAnimationOnLayoutInRendererWithGesture(DisplayLayoutRenderer.CanvasVirtualButtons, DisplayLayoutTouchGesture.SwipeDown);
        VirtualButtonBoxOpen = false;
        _inputCoroutine = null;
    }

    void HandleProfileNames(
        DisplayLayoutRenderer layoutRenderer,
        UIIdentifier dropdownAccessId,
        UIIdentifier dropdownDisplayId
    )
    {
        DisplayLayoutHandler.GetLayoutNamesOfTypeWithAction(
            layoutRenderer,
            names =>
            {
                UIDevUtil.DropdownAddItems(names, dropdownAccessId, dropdownDisplayId);
            }
        );
    }

    void UpdateVirtualButtonName(string name)
    {
        // The name is written into the serializables, put back with ReplaceSerializablesSingle,
        // and the profile is saved with true before the layout is refreshed.
        ProfileManagerProfile<DisplayLayoutIdentifier, DefaultDisplaySerializables> loadedProfile = ProfileManagerHandler.Display.GetCurrentProfile();
        DefaultDisplaySerializables layoutSerializable = loadedProfile.GetSerializablesSingle();
        layoutSerializable.layoutVirtualButtonName = name;
        loadedProfile.ReplaceSerializablesSingle(layoutSerializable);
        ProfileManagerHandler.Display.UpdateOrAddProfile(loadedProfile, true);

        // Respawns the layout and refreshes the dropdown and button controls from the saved
        // profile.
        OnProfileUpdated();
    }

    void OnUserTextInput(string input, int index)
    {
        ProfileManagerProfile<DisplayLayoutIdentifier, DefaultDisplaySerializables> loadedProfile = ProfileManagerHandler.Display.GetCurrentProfile();
        DefaultDisplaySerializables layoutSerializable = loadedProfile.GetSerializablesSingle();

        // An index past the end wipes every stored text and refills the list with index + 1 null
        // entries. For example, index 7 leaves eight entries, with only the last one set.
        if (layoutSerializable.layoutVirtualButtonStrings.Count <= index)
        {
            ErrorInformer.AddErrorWithTrace($"Trying to set input for virtual button index {index} but only {layoutSerializable.layoutVirtualButtonStrings.Count} virtual buttons exist in profile. Either you have too high an index or the profile might have been corrupted in the past. Creating enough indexes to compensate.");
            layoutSerializable.layoutVirtualButtonStrings.Clear();
            layoutSerializable.layoutVirtualButtonStrings.AddRange(new string[index + 1]);
        }

        layoutSerializable.layoutVirtualButtonStrings[index] = input;
        loadedProfile.ReplaceSerializablesSingle(layoutSerializable);
        ProfileManagerHandler.Display.UpdateOrAddProfile(loadedProfile, true);

        // Only the button controls are refreshed; a text change does not respawn the layout.
        OnVirtualButtonPropertiesChanged(layoutSerializable);
    }

    void OnProfileUpdated()
    {

        DefaultDisplaySerializables single = ProfileManagerHandler.Display.GetCurrentProfile().GetSerializablesSingle();


        // Hands the saved layout name to the dropdown return object, passing 5f to
        // RunBackEndActionWhenPossible.
        RunBackEndActionWhenPossible(returnObjectUpdateVirtualButtonIndex, single.layoutVirtualButtonName, 5f);

        // An empty name spawns the first available layout. A stored name is spawned and also
        // selected in the selector, passing true.
        if (single.layoutVirtualButtonName == String.Empty)
        {
            DisplayLayoutHandler.SpawnFirstLayoutIfPossible(DisplayLayoutRenderer.CanvasVirtualButtons);
        }
        else
        {
            DisplayLayoutHandler.SpawnLayoutWithName(DisplayLayoutRenderer.CanvasVirtualButtons, single.layoutVirtualButtonName);
            DisplayLayoutSelectorGen2.SelectLayoutWithName(DisplayLayoutRenderer.CanvasVirtualButtons, single.layoutVirtualButtonName, true);
        }

        OnVirtualButtonPropertiesChanged(single);


        // Syncs the auto-close toggle, then reapplies the box open state from the menu's current
        // data state.
        UIBus.PublishControlValue(UIIdentifier.DisplayMenuVirtualButtonAutoClose, single.layoutVirtualButtonAutoClose, UIHandlerType.All);
        UIBus.GetCurrentDataStateWithAction(new ControlWrapperInfo(UIIdentifier.DisplayMenuVirtualButtons), state => { UpdateVirtualButtonBoxMenuOpenState(state); });
    }

    void OnVirtualButtonPropertiesChanged(DefaultDisplaySerializables single)
    {
        // Six button controls, matched by position to layoutVirtualButtonStrings.
        List<UIIdentifier> virtualButtons = new List<UIIdentifier>()
        {
            UIIdentifier.DisplayMenuVirtualButton1,
            UIIdentifier.DisplayMenuVirtualButton2,
            UIIdentifier.DisplayMenuVirtualButton3,
            UIIdentifier.DisplayMenuVirtualButton4,
            UIIdentifier.DisplayMenuVirtualButton5,
            UIIdentifier.DisplayMenuVirtualButton6
        };

        try
        {
            for (int i = 0; i < virtualButtons.Count; i++)
            {
                // With fewer than six stored strings, indexing throws. The error is logged and the
                // remaining buttons are not published, but the input fields below are still set.
                UIBus.PublishControlValue(virtualButtons[i], single.layoutVirtualButtonStrings[i], UIHandlerType.All);
            }
        }
        catch (Exception ex)
        {
            ErrorInformer.AddErrorWithTrace("Couldn't update virtual button names during profile update");
            ErrorInformer.AddErrorWithTrace(ex.ToString());
        }


        DisplayLayoutSelectorGen2.SetInputFieldTexts(DisplayLayoutRenderer.CanvasVirtualButtons, single.layoutVirtualButtonStrings);
    }

    void UpdateVirtualButtonBoxMenuOpenState(UIDataState state)
    {
        // True slides the box in; false hides it instantly, without the swipe animation.
        if (state.GetState<bool>())
        {
            DisplayLayoutHandler.PlayAnimationOnLayoutInRendererWithAnimationType(DisplayLayoutRenderer.CanvasVirtualButtons, DisplayLayoutBaseAnimation.SlideIn);
            VirtualButtonBoxOpen = true;
        }
        else
        {
            DisplayLayoutHandler.PlayAnimationOnLayoutInRendererWithAnimationType(DisplayLayoutRenderer.CanvasVirtualButtons, DisplayLayoutBaseAnimation.InstantOut);
            VirtualButtonBoxOpen = false;
        }
    }

    void AutoCloseStateFlip()
    {
        ProfileManagerProfile<DisplayLayoutIdentifier, DefaultDisplaySerializables> loadedProfile = ProfileManagerHandler.Display.GetCurrentProfile();
        DefaultDisplaySerializables layoutSerializable = loadedProfile.GetSerializablesSingle();
        // Flips the stored auto-close flag and saves with false, where the other edits in this
        // class save with true.
        layoutSerializable.layoutVirtualButtonAutoClose = !layoutSerializable.layoutVirtualButtonAutoClose;
        ProfileManagerHandler.Display.UpdateOrAddProfile(loadedProfile, false);
    }

    void SpawnHelpDialog()
    {
        // Shows a confirmation dialog with the localized help title and text, default values for
        // the two middle arguments, and default queue priority.
        DialogBoxHandler.SpawnConfirmationDialog(LocalizedStringLibrary.GetLocalizedString(LSIdentifier.VirtualButtonBoxHelpDialogTitle), LocalizedStringLibrary.GetLocalizedString(LSIdentifier.VirtualButtonBoxHelpDialogText), default, default, ServicesAndManagers.DialogBoxQueuePriority.Default);
    }
}
