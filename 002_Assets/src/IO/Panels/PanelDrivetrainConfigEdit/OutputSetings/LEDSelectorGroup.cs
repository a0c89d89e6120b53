/*
 * Builds a grid of LED selectors from a prefab under this object and gives each one a left, center
 * or right variant by its column, with an optional stair-step offset. Clicks and color changes on
 * each selector are forwarded to one stored group callback, along with that selector's position in
 * ledSelectors, or -1 for the separate off selector. In selectable mode a click toggles that
 * selector, and selection by index or by color runs through CoroutineHandler so that it is applied
 * again once the group is active. RebuildSelectors destroys, recreates and then rewires
 * everything, so callbacks stored earlier survive a rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Race_Hub_Scripts.Services;
 
public class LEDSelectorGroup : MonoBehaviour
{
    /// <summary>
    /// Filled in creation order by CreateSelectors; a selector's position here is the index given
    /// to group callbacks and selection methods.
    /// </summary>
    [SerializeField]
    private List<LEDSelectorHandler> ledSelectors = new List<LEDSelectorHandler>();
    public int numberOfSelectors = 3;
    /// <summary>
    /// Sets both the grid column count and the column split used to pick left, center or right
    /// variants.
    /// </summary>
    public int numberOfSelectorsPerLine = 100;
    /// <summary>
    /// Holds the counts from the last build; in test mode Update compares them with the public
    /// fields to trigger a rebuild.
    /// </summary>
    private int numberOfSelectorsPerLineCurrent = 100;
    private int numberOfSelectorsCurrent = 0;

    /// <summary>
    /// Not part of ledSelectors. Group callbacks and selection methods refer to it by index -1.
    /// </summary>
    [SerializeField]
    private LEDSelectorHandler offSelector;
    [SerializeField]
    private GameObject selectorHandlerPrefab;
    [SerializeField]
    private GridLayoutGroup layoutGroup;
    /// <summary>
    /// When set, every selector gets singleType and the column-based choice is skipped.
    /// </summary>
    public bool useOnlyOneLEDSelectorType = false;
    public LEDSelectorVariantType singleType = LEDSelectorVariantType.LEFT;
    public bool useStairSteppingOnRow = false;
    public int stairSteppingPixelsPerStep = 1;
    public bool rebuildOnStart = true;
    public bool deselectOnEnable = false;
    /// <summary>
    /// When false, each new selector loses all of its child objects and only its root remains.
    /// </summary>
    public bool createLEDSelectorGroup = true;
    /// <summary>
    /// Gates every selection method. When set, CreateSelectors also adds a toggle-on-click action
    /// to each selector.
    /// </summary>
    [SerializeField]
    private bool groupSelectable = false;
    public bool isLedSelectorGroupInteractable = true;
    [SerializeField]
    private bool testScenario = false;
    [SerializeField]
    private Image testImage;
    [SerializeField]
    private TextMeshProUGUI testText;
    [SerializeField]
    private LEDSelectorGroup selectableGroupTest;

    /// <summary>
    /// The most recently started selection coroutine. It is stopped before each new selection and
    /// cleared by the coroutine itself when it finishes.
    /// </summary>
    private Coroutine currentSelectionCoroutine;

    void Start()
    {
        if (rebuildOnStart)
            RebuildSelectors();
    }

    void OnEnable()
    {
        if (deselectOnEnable)
            DeselectAllSelectors();
    }

    /// <summary>
    /// Polls for count changes only in test mode, so inspector edits rebuild the grid while
    /// running.
    /// </summary>
    private void Update()
    {
        if (testScenario)
            CheckNumberOfSelectorsChanged();
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the old children are still in the transform
    /// for the rest of this frame. The list is cleared at once, though.
    /// </summary>
    private void DestroyChildren()
    {
        foreach (Transform child in this.transform)
        {
            Destroy(child.gameObject);
        }
        ledSelectors.Clear();
    }

    public void RebuildSelectors()
    {
        // Callbacks must be set up after CreateSelectors, because freshly instantiated handlers
        // start with empty action lists. The stored group callbacks are added to each of them
        // again here.
        DestroyChildren();
        CreateSelectors();
        SetGroupInteractableState(isLedSelectorGroupInteractable);
        SetupGroupSelectorActionsIfExists();
        SetupGroupColorChangedActionsIfExists();
    }

    private void CreateSelectors()
    {
        // The layout group is switched on before instantiating so that the new children are placed
        // in the grid.
        layoutGroup.enabled = true;
        for (int i = 0; i < numberOfSelectors; i++)
        {
            // Instantiating with world position kept can leave a local scale that offsets the
            // parent's scale. The next line resets it so each selector keeps its prefab size.
            GameObject lo_selector = Instantiate(selectorHandlerPrefab, this.transform, true);
            lo_selector.GetComponent<RectTransform>().localScale = Vector3.one;
            LEDSelectorHandler lo_handler = lo_selector.GetComponent<LEDSelectorHandler>();
            if (useOnlyOneLEDSelectorType)
            {
                SetSelectorTypeOnSelector(lo_handler, singleType);
            }
            else
            {
                // With integer division and 5 per line, half is 2: columns 0 and 1 get LEFT,
                // column 2 gets CENTER, and columns 3 and 4 get RIGHT. With 4 per line, columns 0
                // and 1 are LEFT, 2 is CENTER and 3 is RIGHT.
                if (numberOfSelectorsPerLine / 2 < i % numberOfSelectorsPerLine)
                {
                    SetSelectorTypeOnSelector(lo_handler, LEDSelectorVariantType.RIGHT);
                }
                else if (numberOfSelectorsPerLine / 2 > i % numberOfSelectorsPerLine)
                {
                    SetSelectorTypeOnSelector(lo_handler, LEDSelectorVariantType.LEFT);
                }
                else
                {
                    SetSelectorTypeOnSelector(lo_handler, LEDSelectorVariantType.CENTER);
                }
            }
            if (useStairSteppingOnRow)
                lo_handler.SetLEDSelectorContentOffset(0, -i * stairSteppingPixelsPerStep);
            ledSelectors.Add(lo_handler);
            
            if (!createLEDSelectorGroup)
            {
                foreach (Transform child in lo_handler.transform)
                {
                    Destroy(child.gameObject);
                }
            }
        }
        // Applied after creation so the grid wraps at the same column count used for the variant
        // split.
        layoutGroup.constraintCount = numberOfSelectorsPerLine;
        numberOfSelectorsCurrent = numberOfSelectors;
        numberOfSelectorsPerLineCurrent = numberOfSelectorsPerLine;
        if (groupSelectable)
        {
            AddDummyActionsToSelectors();
        }
        if (testScenario)
        {
            TestScenario();
        }
    }
    
    /// <summary>
    /// Toggles a selector when it is clicked. Its index is looked up at click time and then passed
    /// to SelectLEDSelectorWithIndex with the opposite of its current Selected value.
    /// </summary>
    private void AddDummyActionsToSelectors()
    {
        foreach (LEDSelectorHandler selector in ledSelectors)
        {
            selector.AddSelectorClickAction(color =>
            {
                SelectLEDSelectorWithIndex(ledSelectors.IndexOf(selector), !selector.Selected);
            });
        }
    }

    private void SetSelectorTypeOnSelector(LEDSelectorHandler handler, LEDSelectorVariantType selectorType)
    {
        handler.SetSelectorType(selectorType);
    }

    /// <summary>
    /// A change in either count rebuilds the whole group, with callbacks rewired.
    /// </summary>
    private void CheckNumberOfSelectorsChanged()
    {
        if (numberOfSelectorsCurrent != numberOfSelectors ||
            numberOfSelectorsPerLine != numberOfSelectorsPerLineCurrent)
            RebuildSelectors();
    }

    /// <summary>
    /// Only one group click callback is stored. The closures on the selectors read this field when
    /// invoked, so replacing it also redirects clicks from selectors that were wired earlier.
    /// </summary>
    private System.Action<Color, int> currentSelectorAction;
    public void AddSelectorActionToGroup(System.Action<Color, int> action)
    {
        currentSelectorAction = action;
        SetupGroupSelectorActionsIfExists();
    }

    private System.Action<Color, int> currentColorAction;

    public void AddColorChangedActionToGroup(System.Action<Color, int> action)
    {
        currentColorAction = action;
        SetupGroupColorChangedActionsIfExists();
    }

    private void SetupGroupSelectorActionsIfExists()
    {
        if (currentSelectorAction == null)
            return;
        foreach (LEDSelectorHandler selector in ledSelectors)
        {
            System.Action<Color> lo_action = color => {
                // The index is resolved at click time with IndexOf, so it reflects the selector's
                // current place in the list, and is -1 if the selector is no longer listed.
                int index = ledSelectors.IndexOf(selector);
                currentSelectorAction(color, index);
            };
            selector.AddSelectorClickAction(lo_action);
        }

        if (offSelector != null)
            offSelector.AddSelectorClickAction(color => currentSelectorAction(color, -1));
    }

    /// <summary>
    /// Works like the click setup, except that it is triggered by each selector's OnColorChange.
    /// </summary>
    private void SetupGroupColorChangedActionsIfExists()
    {
        if (currentColorAction == null)
            return;
        foreach (LEDSelectorHandler selector in ledSelectors)
        {
            System.Action<Color> lo_action = color => {
                int index = ledSelectors.IndexOf(selector);
                currentColorAction(color, index);
            };
            selector.AddSelectorOnColorChangedAction(lo_action);
        }
    }

    /// <summary>
    /// Passed to CoroutineHandler as the start callback. It stores the started coroutine so that a
    /// later selection can stop it.
    /// </summary>
    private void CoroutineReturnAction(Coroutine coroutine)
    {
        currentSelectionCoroutine = coroutine;
    }

    /// <summary>
    /// Index -1 selects the off selector; any other value indexes ledSelectors. Other selectors are
    /// not deselected here. Any pending selection coroutine is stopped first, the flag is set right
    /// away, and a selecting call also starts a coroutine that sets it again once the group is
    /// active.
    /// </summary>
    public void SelectLEDSelectorWithIndex(int index, bool selected = true)
    {
        if (!groupSelectable)
        {
            ErrorInformer.AddErrorMessage("You are trying to select an LEDSelector in a group that is not selectable. Did you forget to set the group as selectable in the editor?");
            return;
        }
        if (currentSelectionCoroutine != null)
            CoroutineHandler.StopCoroutineExternal(currentSelectionCoroutine);
        LEDSelectorHandler lo_handler = index == -1 ? offSelector : ledSelectors[index];
        // Reached with index -1 when no off selector is assigned; the call then does nothing more.
        if (lo_handler == null)
            return;
        lo_handler.Selected = selected;
        if (selected)
            CoroutineHandler.StartCoroutineExternalWithAction(SelectLEDSelectorSelected1Frame(index), CoroutineReturnAction);
        ErrorInformer.AddMessage("LED Selector group " + this.gameObject.name + " selection changed. Index: " + index);
        
    }

    public void SelectLEDSelectorsWithColor(Color color, bool nextFrame = true)
    {
        if (!groupSelectable)
        {
            ErrorInformer.AddErrorMessage("You are trying to select an LEDSelector in a group that is not selectable. Did you forget to set the group as selectable in the editor?");
            return;
        }
        if (currentSelectionCoroutine != null)
            CoroutineHandler.StopCoroutineExternal(currentSelectionCoroutine);
        // Black or clear means "off", but only with an off selector assigned and the group active.
        // Otherwise it falls through to the color match, so a selector holding pure black would be
        // selected instead.
        if (color == Color.black || color == Color.clear)
        {
            if (offSelector != null)
            {
                if (this.gameObject.activeInHierarchy)
                {
                    CoroutineHandler.StartCoroutineExternalWithAction(SelectLEDSelectorSelected1Frame(-1), CoroutineReturnAction);
                    return;
                }
            }
        }
        // Every selector within a tolerance of 0.01 of the color is selected, so two selectors
        // with equal colors both end up selected. Each start replaces currentSelectionCoroutine.
        for (int i = 0; i < ledSelectors.Count; i++)
        {
            if (ColorCompareUtil.CompareColor(ledSelectors[i].GetCurrentColor(), color, 0.01f))
                CoroutineHandler.StartCoroutineExternalWithAction(SelectLEDSelectorSelected1Frame(i), CoroutineReturnAction);
        }
    }

    /// <summary>
    /// Sets the flag at once, then waits frame by frame until the group is active in the hierarchy.
    /// Setting Selected again reruns the setter, so its style is applied while the group is shown.
    /// </summary>
    IEnumerator SelectLEDSelectorSelected1Frame(int index)
    {
        LEDSelectorHandler lo_handler = index == -1 ? offSelector : ledSelectors[index];
        lo_handler.Selected = true;
        while (!gameObject.activeInHierarchy)
        {
            yield return new WaitForEndOfFrame();
        }
        lo_handler.Selected = true;
        currentSelectionCoroutine = null;
    }
    
    /// <summary>
    /// Unlike the index and color versions, this sets the flag directly, with no coroutine and no
    /// stopping of a pending one.
    /// </summary>
    public void SelectLEDSelectorWithInstance(LEDSelectorHandler selector, bool selected)
    {
        if (!groupSelectable)
        {
            ErrorInformer.AddErrorMessage("You are trying to select an LEDSelector in a group that is not selectable. Did you forget to set the group as selectable in the editor?");
            return;
        }
        selector.Selected = selected;
    }

    /// <summary>
    /// Each updated selector also fires its color-changed actions, because SetColor is called
    /// without noUpdate.
    /// </summary>
    public void SetColorOnSelectedLEDSelectors(Color color)
    {
        foreach (LEDSelectorHandler handler in ledSelectors)
        {
            handler.SetColorIfSelected(color);
        }
    }

    public void SetColorOnAllLEDSelectors(Color color)
    {
        foreach (LEDSelectorHandler handler in ledSelectors)
        {
            handler.SetColor(color);
        }
    }

    public void SetLEDSelectorColor(Color color, LEDSelectorHandler ledSelectorHandler, bool noUpdate = false)
    {
        ledSelectorHandler.SetColor(color, noUpdate);
    }

    public void SetLEDSelectorColorWithIndex(Color color, int index, bool noUpdate = false)
    {
        // The check only catches a destroyed or null entry; the index must already be within the
        // list.
        if (ledSelectors[index] == null)
        {
            ErrorInformer.AddErrorMessage("Attempted to set LED Selector color with invalid index.");
            return;
        }
        SetLEDSelectorColor(color, ledSelectors[index], noUpdate);
    }
    /// <summary>
    /// The colors will be added from the first index, will not remove all LED Selectors
    /// </summary>
    public void SetMultipleLEDSelectorColorsWithColorList(List<Color> colors)
    {
        int index = 0;
        foreach (Color color in colors)
        {
            if (index >= ledSelectors.Count)
            {
                ErrorInformer.AddErrorMessage("Attempted to add a list of colors bigger than the amount of LED Selectors: " + ledSelectors.Count + ", the amount of colors is: " + colors.Count + " returning. Only colors within the range have been added.");
                return;
            }
            SetLEDSelectorColor(color, ledSelectors[index]);
            index++;
        }
    }

    public void SetGroupInteractableState(bool state)
    {
        foreach (LEDSelectorHandler handler in ledSelectors)
        {
            handler.SetInteractableState(state);
        }
    }

    /// <summary>
    /// Returns the group's own list, so changes to it affect the group's index lookups.
    /// </summary>
    public List<LEDSelectorHandler> GetLEDSelectorHandlers()
    {
        return ledSelectors;
    }

    public void DeselectAllSelectors()
    {
        foreach (LEDSelectorHandler handler in ledSelectors)
        {
            handler.Selected = false;
        }
        if (offSelector != null)
            offSelector.Selected = false;
    }

    /// <summary>
    /// The off selector, when it is selected, is always the last entry.
    /// </summary>
    public List<LEDSelectorHandler> GetAllSelectedHandlers()
    {
        List<LEDSelectorHandler> handlers = new List<LEDSelectorHandler>();
        foreach (LEDSelectorHandler handler in ledSelectors)
        {
            if (handler.Selected)
            {
                handlers.Add(handler);
            }
        }

        if (offSelector != null)
        {
            if (offSelector.Selected)
            {
                handlers.Add(offSelector);
            }
        }
        return handlers;
    }

    /// <summary>
    /// Gives each selector a random color, then wires a display callback: clicks for a
    /// non-selectable group, color changes for a selectable one.
    /// </summary>
    private void TestScenario()
    {
        foreach (LEDSelectorHandler handler in ledSelectors)
        {
            handler.TestScenario();
        }

        if (!groupSelectable)
        {
            AddSelectorActionToGroup((color, index) =>
            {
                if (testImage != null)
                    testImage.color = color;
                if (testText != null)
                    testText.text = "" + index;
                if (!groupSelectable)
                    selectableGroupTest.SetColorOnSelectedLEDSelectors(color);
            });
        }
        else
        {
            AddColorChangedActionToGroup((color, index) =>
            {
                if (testImage != null)
                    testImage.color = color;
                if (testText != null)
                    testText.text += " " + index;
            });
        }
    }
}
