/*
 * Drives a collapsible menu section. Init stores the menu's transform and wires the main button to
 * ToggleMenu. Each toggle flips isExpanded, shows or hides the section's other children, swaps the
 * title and tooltip between the Basic and Advanced entries, and turns the arrow by 180 degrees. It
 * then runs the registered toggle actions.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
[Serializable]
public class FoldoutMenuButton
{
   [SerializeField] private Button mainButton;
   [SerializeField] private  RadioButtonGroup radioButton;
   
    /// <summary>
    /// Indexed by FoldOutStates, so both lists need at least two entries: 0 for Basic and 1 for
    /// Advanced.
    /// </summary>
    public  List<LocalizedString> Title;
    public  List<LocalizedString> ToolTips;
    
    private TextMeshProUGUI textField;
    private Image arrowImage;
    private bool isExpanded = false;
    private int rotateValue = 180;
    private ToolTipInstantiator tooltip;
    
    private Transform _transform;
    public List<Action> toggleMenuActions = new List<Action>();
    
    enum FoldOutStates
    {
        Basic,
        Advanced
    } 
    
    // Swap ToolTip and Text
    // Toggle child's of parent
    // rotate arrow

    public void  Init(Transform menuTransform)
    {
        _transform = menuTransform;
        BuildFoldOutMenu();
    }

    /// <summary>
    /// GetComponentInChildren checks the button's own object first, so the arrow is the first Image
    /// found there. Each call adds another onClick listener.
    /// </summary>
    public void BuildFoldOutMenu()
    {
        arrowImage = mainButton.GetComponentInChildren<Image>();
        textField = mainButton.GetComponentInChildren<TextMeshProUGUI>();
        tooltip = mainButton.GetComponentInChildren<ToolTipInstantiator>();
        
        mainButton.onClick.AddListener(ToggleMenu);
    }


    public void ToggleMenu()
    {
        // isExpanded flips first. Starting from false, the first click sets it to true and takes
        // the hiding branch, turning the arrow by -180; the next click turns it back by +180.
        isExpanded = !isExpanded;
        var localRotation = arrowImage.transform.localEulerAngles;
        
        // Check which state its in and Advanced is "Open"
        if (isExpanded == false)
        {
            // Open Advanced Menu
            SetChildActiveState(true);
            ChangeToolTip(ToolTips[(int)FoldOutStates.Basic]);
            textField.text = Title[(int)FoldOutStates.Basic].GetLocalizedString();
            arrowImage.transform.localEulerAngles = new Vector3(localRotation.x, localRotation.y, localRotation.z + rotateValue);
        }
        else 
        {
            // Close Advanced Menu
            SetChildActiveState(false);
            ChangeToolTip(ToolTips[(int)FoldOutStates.Advanced]);
            textField.text = Title[(int)FoldOutStates.Advanced].GetLocalizedString();
            arrowImage.transform.localEulerAngles = new Vector3(localRotation.x, localRotation.y, localRotation.z - rotateValue);
        }
        
        // Listeners run after the new state is set, so GetFoldOutState called inside them returns
        // the new value.
        ActionUtil.RunActionList(toggleMenuActions);
    }

    // Iterate through all children and toggle active state
    private void SetChildActiveState(bool state)
    {
        // The loop starts at 1, so child 0 is never toggled. The main button and radio button are
        // skipped wherever they sit.
        for (var childIndex = 1; childIndex < _transform.childCount; childIndex++)
        {
            var child = _transform.GetChild(childIndex);
            if(child == mainButton.transform) continue;
            if(child == radioButton.transform) continue;
            child.gameObject.SetActive(state);
        }
    }

    public void SetAsLastSibling()
    {
        // The radio button moves after the main button, so it ends up as the very last child and
        // the main button just before it.
        mainButton.transform.SetAsLastSibling();
        radioButton.transform.SetAsLastSibling();
    }

    public bool GetFoldOutState()
    {
        return isExpanded;
    }
    
    private void ChangeToolTip(LocalizedString tooltipText)
    {
        tooltip.toolTipLocalizedString = tooltipText;
    }
    
    public void AddToggleMenuAction(Action action)
    {
        toggleMenuActions.Add(action);
    }
}
