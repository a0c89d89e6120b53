using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Services;
using UnityEngine;

/// <summary>
/// Keeps at most one button ON. On actions get the selected index, and off actions get the index of
/// each button turned off.
/// </summary>
public class RadioButtonGroup : MonoBehaviour
{
    public List<RadioButtonHandler> radioButtons = new List<RadioButtonHandler>();
    private List<System.Action<int>> radioButtonOnActions = new List<System.Action<int>>();
    private List<System.Action<int>> radioButtonOffActions = new List<System.Action<int>>();
    public bool autoSelectFirstIndex = false;
    private int currentIndex = -1;
    public bool autoSelectNoActions = true;
    /// <summary>
    /// If this is set to true, the radio button off and on actions will run on non interactable radio buttons
    /// If it is set to false, it will not run these actions on non interactable radio buttons
    /// </summary>
    public bool actionsForNonInteractables = false;
    [Space(10)]
    [Header("Testing")]
    public bool testScenarioEnable;
    public TMPro.TextMeshProUGUI testText;
    public bool groupInteractable = false;
    
    /// <summary>
    /// In the editor, please only use this variable as a way to view the interactable state of the radio button group
    /// </summary>
    public bool GroupInteractable
    {
        get
        {
            return groupInteractable;
        }
        set
        {
            // Also refreshes each button's visual state. SetButtonGroupInteractable only flips the
            // Button flag and leaves groupInteractable unchanged.
            foreach (RadioButtonHandler button in radioButtons)
            {
                button.button.interactable = value;
                button.UpdateRadioButtonState();
            }
            groupInteractable = value;
        }
    }

    private void OnEnable()
    {
        // Runs on every enable, so every handler points back to this group before any selection
        // happens.
        SetButtonGroups();
    }

    private void Start()
    {
        if (testScenarioEnable)
            TestScenario();
        // Only selects when nothing was selected before Start. Index 0 is read directly, so the
        // list must not be empty.
        if (currentIndex < 0 && autoSelectFirstIndex)
        {
            RadioButtonSelect(radioButtons[0], autoSelectNoActions);
        }
    }

    public void SetButtonGroups()
    {
        foreach (RadioButtonHandler handler in radioButtons)
        {
            handler.SetButtonGroup(this);
        }
    }

    /// <summary>
    /// Selecting a radio button will set all other radio buttons to off, preference is given to the radio button on argument
    /// The radio button on argument will be set to on
    /// Passing null will set all radio buttons to off
    /// </summary>
    public void RadioButtonSelect(RadioButtonHandler radioButtonToSelect, bool noActions = false)
    {
        // A null button, or one not in this list, resets the index to -1. No entry then matches in
        // the loop, so every button is turned off.
        if (radioButtonToSelect == null || !radioButtons.Contains(radioButtonToSelect))
            currentIndex = -1;
        int index = 0;
        foreach (RadioButtonHandler radioButton in radioButtons)
        {
            if (radioButton != radioButtonToSelect)
            {
                radioButton.SetRadioButtonState(RadioButtonState.OFF);
                // Off actions fire for every non-selected button, not only the one that was ON
                // before. Non-interactable buttons are skipped unless actionsForNonInteractables
                // is set.
                if ((radioButtons[index].button.interactable || actionsForNonInteractables) && !noActions)
                    RunRadioButtonOffActions(index);
            }
            else
            {
                radioButton.SetRadioButtonState(RadioButtonState.ON);
                currentIndex = index;
                // On actions ignore the interactable state.
                if (!noActions)
                    RunRadioButtonOnActions(index);
                
            }
            index++;
        }
    }

    public void RadioButtonSelectWithIndex(int index, bool noActions = false)
    {
        // Only -1 and indices past the end deselect all. Other negative values go straight to the
        // list indexer.
        if (index == -1 || index >= radioButtons.Count)
        {
            RadioButtonSelect(null, noActions);
            return;
        }
        RadioButtonSelect(radioButtons[index], noActions);
    }
    
    void RunRadioButtonOnActions(int index)
    {
        foreach (System.Action<int> action in radioButtonOnActions)
        {
            action(index);
        }
    }

    void RunRadioButtonOffActions(int index)
    {
        foreach (System.Action<int> action in radioButtonOffActions)
        {
            action(index);
        }
    }

    public void AddRadioButtonOnAction(System.Action<int> action)
    {
        radioButtonOnActions.Add(action);
    }

    public void RemoveRadioButtonOnAction(System.Action<int> action)
    {
        radioButtonOnActions.Remove(action);
    }

    public void AddRadioButtonOffAction(System.Action<int> action)
    {
        radioButtonOffActions.Add(action);
    }

    public void RemoveRadioButtonOffAction(System.Action<int> action)
    {
        radioButtonOffActions.Remove(action);
    }

    public void SetButtonGroupInteractable(bool interactable)
    {
        foreach (RadioButtonHandler button in radioButtons)
        {
            button.button.interactable = interactable;
        }
    }

    public int GetCurrentIndex()
    {
        return currentIndex;
    }

    public bool GetButtonState(int index)
    {
        return radioButtons[index].GetRadioButtonStateAsBool();
    }

    public void SetRadioButtonsGameObjectState(bool state)
    {
        foreach (RadioButtonHandler radioButton in radioButtons)
        {
            radioButton.gameObject.SetActive(state);
        }
    }

    void TestScenario()
    {
        AddRadioButtonOnAction(index =>
        {
            testText.text = "Radio Button " + index + " on action"; 
        });
        AddRadioButtonOffAction(index =>
        {
            ErrorInformer.AddMessage("Recieved radio button disable action for index " + index);
        });
    }
}
