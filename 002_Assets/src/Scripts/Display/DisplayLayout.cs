using System.Collections.Generic;
using Display;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// The root of a display layout: its name and tooltip in the layout selection, the renderer it is drawn on, and the
/// layout elements below it that show game data.
/// </summary>
public class DisplayLayout : MonoBehaviour
{
    [SerializeField] private string layoutName;
    [SerializeField] private LocalizedString tooltipText;
    [SerializeField] private DisplayLayoutRenderer layoutRenderer;
    [SerializeField] private bool editable;
    //Layouts with a higher priority come first in the selection, the others by name
    public int namePriority;
    //Drawn by another program (SimHub), not by Race Hub
    public bool externalLayout;
    //The touch gestures that slide the layout in and out (e.g. the virtual button box)
    [SerializeField] private DisplayLayoutTouchGesture gestureIn = DisplayLayoutTouchGesture.SwipeUp;
    [SerializeField] private DisplayLayoutTouchGesture gestureOut = DisplayLayoutTouchGesture.SwipeDown;

    public DisplayLayoutBaseAnimation CurrentAnimation { get; private set; } = DisplayLayoutBaseAnimation.None;
    public bool IsShown { get; private set; } = true;

    public string LayoutName => string.IsNullOrEmpty(layoutName) ? name : layoutName;
    public LocalizedString TooltipText => tooltipText;
    public DisplayLayoutRenderer Renderer => layoutRenderer;

    public bool GetEditableState() => editable;

    public void PlayAnimation(DisplayLayoutBaseAnimation animation, DisplayLayoutTouchGesture gesture)
    {
        if (animation == DisplayLayoutBaseAnimation.None)
            return;
        CurrentAnimation = animation;
        IsShown = animation == DisplayLayoutBaseAnimation.InstantIn || animation == DisplayLayoutBaseAnimation.SlideIn;
    }

    public void PlayAnimationWithGesture(DisplayLayoutTouchGesture gesture)
    {
        if (gesture == gestureIn)
            PlayAnimation(DisplayLayoutBaseAnimation.SlideIn, gesture);
        else if (gesture == gestureOut)
            PlayAnimation(DisplayLayoutBaseAnimation.SlideOut, gesture);
    }

    public void PlayAnimationWithAnimationType(DisplayLayoutBaseAnimation animation)
    {
        PlayAnimation(animation, DisplayLayoutTouchGesture.None);
    }

    public List<GameDataIdentifier> GetAllUsedIdentifiers()
    {
        var identifiers = new List<GameDataIdentifier>();
        foreach (var element in GetComponentsInChildren<DisplayLayoutElementBase>(true))
        {
            foreach (var identifier in element.GetDataIdentifiers())
            {
                if (identifier != GameDataIdentifier.None && !identifiers.Contains(identifier))
                    identifiers.Add(identifier);
            }
        }

        return identifiers;
    }
}
