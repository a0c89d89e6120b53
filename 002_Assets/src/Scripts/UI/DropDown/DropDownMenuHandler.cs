/*
 * Drives a custom dropdown whose rows are DropDownMenuItem instances held in dropDownMenuItems,
 * where each row's buttonIndex must equal its list position. Rows are created from a prefab under
 * the scroll content, then sorted so non-editable rows come first, and every sort renumbers the
 * indices and reorders the hierarchy to match. Selecting a row sets dropDownMenuItemCurrent,
 * copies its text to the top label, runs the registered selected callbacks and closes the selector
 * panel. Rename, add and trash go through dialogs or the row itself and report back through
 * DropDownActions. The add dialog only runs the add callbacks, so a subscriber has to call
 * AddDropDownMenuItem for a row to appear.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using MyBox;
using System;
using Race_Hub_Scripts.Services;
using TMPro;
using UI;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public class DropDownMenuHandler : MonoBehaviour
{
    /// <summary>
    /// List order and each row's buttonIndex are kept in step; trashing removes a row without
    /// renumbering, so SortDropDownMenuItems must run afterwards to close the gap.
    /// </summary>
    private List<DropDownMenuItem> dropDownMenuItems = new List<DropDownMenuItem>();

    public RectTransform dropDownItemSelector;
    public RectTransform dropDownScrollView;
    public RectTransform dropDownScrollViewContent;

    /// <summary>
    /// Null means nothing is selected; GetSelectedIndex then reports 0 and GetSelectedItemName
    /// reports an empty string.
    /// </summary>
    private DropDownMenuItem dropDownMenuItemCurrent;
    public RectTransform dropDownMenuItemPrefab;

    public bool testDropDown;

    public GameObject dropDownMenuEditableIcons;
    public TextMeshProUGUI currentMenuItemText;
    public TextMeshProUGUI title;
    public GameObject miniLogo;

    /// <summary>
    /// While true, AddDropDownMenuItem skips its per-row highlight refresh so a batch add refreshes
    /// once at the end.
    /// </summary>
    private bool addingMultipleItems = false;

    /// <summary>
    /// maxMenuItems caps how many rows the scroll view is sized for and bounds the Ctrl+Down
    /// shortcut, while maxMenuItemsAllowedInScroll caps the row count itself, with zero or less
    /// meaning no cap.
    /// </summary>
    public int maxMenuItems;
    public int maxMenuItemsAllowedInScroll;

    public LocalizedString editedString;
    public LocalizedString renameMessage;
    public LocalizedString addMessage;
    public LocalizedString tooManyItemsWarningTitle;
    public LocalizedString tooManyItemsWarningMessage;

    public bool useMiniLogo = true;

    public GameObject[] clickOutsideAreaObjects;

    public DropDownActionCollection DropDownActions = new DropDownActionCollection();

    public Button dropDownAddButton;
    public Button dropDownEditButton;
    public Button dropDownTrashButton;

    public GameObject toolTipClickArea;
    public GameObject toolTipIconTrash;
    public GameObject toolTipIconEdit;
    public GameObject toolTipButtonAdd;

    public LocalizedString stringToolTipClickArea;
    public LocalizedString stringToolTipIconTrash;
    public LocalizedString stringToolTipIconEdit;
    public LocalizedString stringToolTipButtonAdd;

    public bool disableAddButton;
    public bool disableEditButton;
    public bool disableTrashButton;
    public bool disableTitle;

    public bool useToolTipClickArea;
    public bool useToolTipIconTrash;
    public bool useToolTipIconEdit;
    public bool useToolTipButtonAdd;

    /// <summary>
    /// Raised with the selector's new open state and this handler's GameObject on every open or
    /// close, including closes caused by a selection.
    /// </summary>
    public event Action<bool, GameObject> DropDownClicked;

    /// <summary>
    /// Set while a rename dialog is open so a second rename request is ignored; both the confirm
    /// and cancel callbacks clear it.
    /// </summary>
    private bool currentlyRenaming = false;
    /// <summary>
    /// Holds the add dialog's frame; while it is non-null MenuItemAddStart returns without spawning
    /// another dialog.
    /// </summary>
    private UIBuilderFrame textEnterFrame;

    public int renameCharacterLimit;
    public CanvasGroup dropdownCanvasGroup;

    /// <summary>
    /// UpdateButtonStates shows edit and trash from the disable flags first, then the current row's
    /// editability overrides those two buttons, so the order of these calls matters.
    /// </summary>
    void OnEnable()
    {
        ResetDropDownMenu();
        UpdateButtonStates();

        if (dropDownMenuItemCurrent)
        {
            MenuItemEditableButtonStateSet(dropDownMenuItemCurrent.canEdit);
        }
    }

    // Use this for initialization
    void Start()
    {
        if (testDropDown)
        {
            TestScenario();
        }

        AddShortcutKeys();
        UpdateButtonStates();
        UpdateToolTipStates();
    }

    public void UpdateButtonStates()
    {
        dropDownAddButton.gameObject.SetActive(!disableAddButton);
        dropDownEditButton.gameObject.SetActive(!disableEditButton);
        dropDownTrashButton.gameObject.SetActive(!disableTrashButton);

        title.gameObject.SetActive(!disableTitle);
    }

    /// <summary>
    /// Each button tooltip is shown only when its button is enabled and its use flag is set; the
    /// click area tooltip depends on its flag alone, and every shown tooltip receives its localized
    /// string.
    /// </summary>
    void UpdateToolTipStates()
    {
        if (!disableAddButton && useToolTipButtonAdd)
        {
            toolTipButtonAdd.SetActive(true);

            toolTipButtonAdd.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringToolTipButtonAdd;
        }
        else
        {
            toolTipButtonAdd.SetActive(false);
        }

        if (!disableEditButton && useToolTipIconEdit)
        {
            toolTipIconEdit.SetActive(true);
            toolTipIconEdit.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringToolTipIconEdit;
        }
        else
        {
            toolTipIconEdit.SetActive(false);
        }

        if (!disableTrashButton && useToolTipIconTrash)
        {
            toolTipIconTrash.SetActive(true);
            toolTipIconTrash.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringToolTipIconTrash;
        }
        else
        {
            toolTipIconTrash.SetActive(false);
        }

        if (useToolTipClickArea)
        {
            toolTipClickArea.SetActive(true);
            toolTipClickArea.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringToolTipClickArea;
        }
        else
        {
            toolTipClickArea.SetActive(false);
        }
    }

    public void AddDropdownActionsAll(Action<int> selected, Action<int> trashed, Action<int, string> renamed, Action<string> add)
    {
        DropDownActions.AddActionCollection(selected, trashed, renamed, add);
    }

    public void AddDropdownActionSelected(Action<int> selected)
    {
        DropDownActions.AddSelectedAction(selected);
    }

    public void AddDropdownActionTrashed(Action<int> trashed)
    {
        DropDownActions.AddTrashedAction(trashed);
    }

    public void AddDropdownActionRenamed(Action<int, string> renamed)
    {
        DropDownActions.AddRenamedAction(renamed);
    }

    public void AddDropdownActionAdded(Action<string> add)
    {
        DropDownActions.AddAddedAction(add);
    }

    public void RemoveDropdownActionsAll(Action<int> selected, Action<int> trashed, Action<int, string> renamed, Action<string> add)
    {
        DropDownActions.RemoveActionCollection(selected, trashed, renamed, add);
    }

    public void RemoveDropdownActionSelected(Action<int> selected)
    {
        DropDownActions.RemoveSelectedAction(selected);
    }

    public void RemoveDropdownActionTrashed(Action<int> trashed)
    {
        DropDownActions.RemoveTrashedAction(trashed);
    }

    public void RemoveDropdownActionRenamed(Action<int, string> renamed)
    {
        DropDownActions.RemoveRenamedAction(renamed);
    }

    public void RemoveDropdownActionAdded(Action<string> add)
    {
        DropDownActions.RemoveAddedAction(add);
    }

    /// <summary>
    /// The text and editable lists must match in length, and tooltipTexts, when given, is indexed
    /// the same way. Rows are added unsorted and sorted once at the end; a row refused by the item
    /// cap is skipped, but the method still returns true.
    /// </summary>
    public bool AddDropDownMenuItems(List<string> itemText, List<bool> editable, bool sortItems = true, List<LocalizedString> tooltipTexts = null)
    {
        if (itemText.Count != editable.Count)
        {
            ErrorInformer.AddErrorMessage("DropDownMenuItem String and bool arrays are not of equal length. This is not allowed.");
            return false;
        }

        addingMultipleItems = true;

        for (int i = 0; i < itemText.Count; i++)
        {
            if (tooltipTexts != null)
            {
                AddDropDownMenuItem(itemText[i], editable[i], false, false, tooltipTexts[i]);
            }
            else
            {
                AddDropDownMenuItem(itemText[i], editable[i], false, false, null);
            }
        }

        if (sortItems)
        {
            SortDropDownMenuItems();
        }

        MenuItemGraphicalStateCheck();

        addingMultipleItems = false;

        return true;
    }

    /// <summary>
    /// Returns false only when the item cap is reached. The display text gets the localized edited
    /// suffix when edited is true, while the pure name is kept separately, so the first item
    /// "Setup" with edited true shows "Setup" plus the suffix, stores "Setup" and gets buttonIndex
    /// 0.
    /// </summary>
    public bool AddDropDownMenuItem(string itemText, bool editable, bool sortItems = true, bool edited = false, LocalizedString tooltipText = null)
    {
        if (dropDownMenuItems.Count >= maxMenuItemsAllowedInScroll && maxMenuItemsAllowedInScroll > 0)
        {
            ErrorInformer.AddErrorMessage("Dropdown menu items more than max allowed. Item was not added.");
            return false;
        }

        RectTransform dropDownItem = Instantiate(dropDownMenuItemPrefab.GetComponent<RectTransform>(), dropDownScrollViewContent.transform, true);

        string text;

        if (edited)
        {
            text = itemText + editedString.GetLocalizedString();
        }
        else
        {
            text = itemText;
        }

        DropDownMenuItem menuItem = dropDownItem.GetComponent<DropDownMenuItem>();

        if (menuItem)
        {
            menuItem.Setup(text, itemText, editable, this);
            // New rows start at the end of the list; a later sort may move them and give them a
            // new index.
            menuItem.buttonIndex = dropDownMenuItems.Count;
            menuItem.edited = edited;

            if (useToolTipIconEdit)
            {
                menuItem.EnableEditToolTip(stringToolTipIconEdit);
            }

            if (useToolTipIconTrash)
            {
                menuItem.EnableTrashToolTip(stringToolTipIconTrash);
            }

            // The delegate reads menuItem.buttonIndex when the click happens, so renumbering by a
            // later sort is respected.
            menuItem.button.onClick.AddListener(delegate
            {
                SelectDropDownMenuItem(menuItem.buttonIndex);
            });

            menuItem.transform.localScale = Vector3.one; //Unity is adding images as copies of existing items and scaling them

            dropDownMenuItems.Add(menuItem);

            if (tooltipText != null)
            {
                menuItem.button.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = tooltipText;
            }
        }

        if (sortItems)
        {
            SortDropDownMenuItems();
        }

        if (!addingMultipleItems)
        {
            MenuItemGraphicalStateCheck();
        }

        // Keeps the add button below every row, since new rows are appended as the last children
        // of the same content object.
        dropDownAddButton.transform.SetAsLastSibling();

        UpdateDropDownScrollAreaSize();

        return true;
    }

    /// <summary>
    /// The editable variant leaves the new row at the end, while the uneditable one re-sorts so the
    /// row joins the non-editable block at the top.
    /// </summary>
    public void AddDropDownMenuItemEditableQuick(string itemName)
    {
        AddDropDownMenuItem(itemName, true, false, false, null);
    }

    public void AddDropDownMenuItemUneditableQuick(string itemName)
    {
        AddDropDownMenuItem(itemName, false, true, false, null);
    }

    /// <summary>
    /// With empty TopMenuItemText, the row at index, or the current row for -1, gets the edited
    /// suffix once, guarded by its edited flag, and the top label follows it when it is the current
    /// row. With non-empty text only the top label changes, and only when index explicitly equals
    /// the current row's index, so -1 with text changes nothing.
    /// </summary>
    public void SetDropDownMenuItemAsEdited(string TopMenuItemText = "", int index = -1)
    {
        if (dropDownMenuItemCurrent == null)
        {
            return;
        }

        int i = 0;

        if (index == -1)
        {
            i = dropDownMenuItemCurrent.buttonIndex;
        }
        else
        {
            i = index;
        }

        DropDownMenuItem ddmi = dropDownMenuItems[i];

        if (TopMenuItemText == "")
        {
            if (dropDownMenuItems.Count > 0)
            {
                if (!dropDownMenuItems[i].edited)
                {
                    // The += updates the row's display text in place and passes that result on,
                    // while the pure name is passed unchanged.
                    dropDownMenuItems[i].MenuItemRename(dropDownMenuItems[i].menuItemText.text += editedString.GetLocalizedString(), dropDownMenuItems[i].menuItemTextString);
                    dropDownMenuItems[i].edited = true;
                }

                if (i == dropDownMenuItemCurrent.buttonIndex)
                {
                    currentMenuItemText.text = dropDownMenuItems[i].menuItemText.text;
                }
            }
        }
        else
        {
            if (index == dropDownMenuItemCurrent.buttonIndex)
            {
                currentMenuItemText.text = TopMenuItemText;
            }
        }
    }

    /// <summary>
    /// An index past the last row is ignored, and -1 clears the selection without running callbacks
    /// or closing the selector. Otherwise the selection is set, the edit buttons, top label and
    /// highlight follow it, the selected callbacks run unless noAction is true, and the selector
    /// closes.
    /// </summary>
    public void SelectDropDownMenuItem(int index, bool noAction = false)
    {
        if (index > dropDownMenuItems.Count - 1)
        {
            return;
        }

        if (index == -1)
        {
            dropDownMenuItemCurrent = null;
            MenuItemGraphicalStateCheck();
            return;
        }

        dropDownMenuItemCurrent = dropDownMenuItems[index];

        MenuItemEditableButtonStateSet(dropDownMenuItemCurrent.canEdit);

        currentMenuItemText.text = dropDownMenuItemCurrent.menuItemText.text;

        if (!noAction)
        {
            DropDownActions.RunSelectedActions(index);
        }

        MenuItemGraphicalStateCheck();

        DropDownSelectorStateSet(false);
    }

    /// <summary>
    /// Matches against the displayed text, which includes any edited suffix, and does not stop at
    /// the first match, so each matching row is selected in turn and the last one stays selected.
    /// </summary>
    public void SelectDropDownMenuItem(string itemName, bool noAction = false)
    {
        foreach (DropDownMenuItem dropDownMenuItem in dropDownMenuItems)
        {
            if (dropDownMenuItem.menuItemText.text == itemName)
            {
                SelectDropDownMenuItem(dropDownMenuItem.buttonIndex, noAction);
            }
        }
    }

    /// <summary>
    /// The enum's numeric value is used directly as the list position.
    /// </summary>
    public void SelectDropDownMenuItem<T>(T index, bool noAction = false) where T : Enum
    {
        SelectDropDownMenuItem(Convert.ToInt32(index), noAction);
    }

    /// <summary>
    /// Compares pure names and stops at the first match; i can be used as the index because list
    /// position and buttonIndex are kept equal.
    /// </summary>
    public void SelectDropdownMenuItemByName(string name, bool noAction = false)
    {
        for(int i = 0; i < dropDownMenuItems.Count; i++)
        {
            if (dropDownMenuItems[i].menuItemTextString == name)
            {
                SelectDropDownMenuItem(i, noAction);
                return;
            }
        }
    }

    /// <summary>
    /// Clears every row's highlight before marking the current row, so exactly one row is
    /// highlighted when a selection exists and none otherwise.
    /// </summary>
    private void MenuItemGraphicalStateCheck()
    {
        foreach (DropDownMenuItem dropDownMenuItem in dropDownMenuItems)
        {
            dropDownMenuItem.MenuItemSelectState(false);
        }

        if (dropDownMenuItemCurrent != null)
        {
            dropDownMenuItemCurrent.MenuItemSelectState(true);
        }
    }

    /// <summary>
    /// A stable partition: non-editable rows first, then editable, each keeping its relative order,
    /// with indices reassigned from 0. For example, E1, U1, E2 becomes U1 = 0, E1 = 1, E2 = 2.
    /// </summary>
    public void SortDropDownMenuItems()
    {
        List<DropDownMenuItem> nonEditableItems = new List<DropDownMenuItem>();
        List<DropDownMenuItem> editableItems = new List<DropDownMenuItem>();

        foreach (DropDownMenuItem dropDownMenuItem in dropDownMenuItems)
        {
            if (!dropDownMenuItem.canEdit)
            {
                nonEditableItems.Add(dropDownMenuItem);
            }
            else
            {
                editableItems.Add(dropDownMenuItem);
            }
        }

        dropDownMenuItems.Clear();

        int i = 0;
        foreach(DropDownMenuItem nonEditableItem in nonEditableItems)
        {
            AddSortedDropDownMenuItem(nonEditableItem, i);
            i++;
        }

        foreach (DropDownMenuItem editableItem in editableItems)
        {
            AddSortedDropDownMenuItem(editableItem, i);
            i++;
        }

        dropDownAddButton.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Detaching and reattaching moves the row to the end of the content's children, so re-adding
    /// in sorted order rebuilds the hierarchy order to match the list.
    /// </summary>
    private void AddSortedDropDownMenuItem(DropDownMenuItem menuItem, int index)
    {
        menuItem.transform.SetParent(null);
        menuItem.transform.SetParent(dropDownScrollViewContent.transform);
        menuItem.buttonIndex = index;
        dropDownMenuItems.Add(menuItem);
    }

    public void DestroyAllDropDownMenuItems()
    {
        foreach(DropDownMenuItem menuItem in dropDownMenuItems)
        {
            Destroy(menuItem.gameObject);
        }

        dropDownMenuItems.Clear();
    }

    /// <summary>
    /// Rows not in the list are ignored; the remaining rows keep their old indices until the next
    /// sort.
    /// </summary>
    public void TrashDropDownMenuItem(DropDownMenuItem item)
    {
        if (dropDownMenuItems.Contains(item))
        {
            dropDownMenuItems.Remove(item);
            if (dropDownMenuItemCurrent == item)
            {
                dropDownMenuItemCurrent = null;
            }
            Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// Always closes the selector, and blanks the top label and hides the mini logo only when there
    /// are no rows.
    /// </summary>
    private void ResetDropDownMenu()
    {
        DropDownSelectorStateSet(false);

        if (dropDownMenuItems.Count == 0)
        {
            currentMenuItemText.text = "";
            miniLogo.SetActive(false);
        }
    }

    /// <summary>
    /// Rescales rows to one, forces an immediate layout rebuild so the panel's size is correct in
    /// the same frame, toggles the outside-click objects with the panel, then notifies listeners.
    /// </summary>
    public void DropDownSelectorStateSet(bool state)
    {
        dropDownItemSelector.gameObject.SetActive(state);

        foreach (DropDownMenuItem menuItem in dropDownMenuItems)
        {
            menuItem.rectTransform.localScale = Vector3.one; //Unity is adding images as copies of existing items and scaling them, for whatever reason.
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(dropDownItemSelector);

        foreach (GameObject clickOutsideAreaObject in clickOutsideAreaObjects)
        {
            clickOutsideAreaObject.SetActive(state);
        }

        DropDownClicked?.Invoke(state, gameObject);
    }

    public void DropDownSelectorStateToggle()
    {
        DropDownSelectorStateSet(!dropDownItemSelector.gameObject.activeSelf);
    }

    /// <summary>
    /// Edit and trash appear only for an editable current row; the mini logo shows for a
    /// non-editable one when useMiniLogo is set.
    /// </summary>
    void MenuItemEditableButtonStateSet(bool state)
    {
        dropDownEditButton.gameObject.SetActive(state);
        dropDownTrashButton.gameObject.SetActive(state);

        miniLogo.SetActive(useMiniLogo && !state);
    }

    /// <summary>
    /// Uses the same cap rule as AddDropDownMenuItem, but shows a warning dialog instead.
    /// Confirming the dialog only runs the add callbacks with the entered name; creating the row is
    /// left to those callbacks.
    /// </summary>
    public void MenuItemAddStart()
    {
        if(textEnterFrame != null)
        {
            return;
        }

        if (maxMenuItemsAllowedInScroll <= dropDownMenuItems.Count && maxMenuItemsAllowedInScroll > 0)
        {
            TooManyItemsError();
            return;
        }

        textEnterFrame = MenuHandling.DialogBoxes.DialogBoxHandler.SpawnTextEnterDialog(addMessage.GetLocalizedString(), delegate (string newItemName)
        {
            DropDownActions.RunAddActions(newItemName);
        }, "", null, renameCharacterLimit, TMP_InputField.ContentType.Standard, ServicesAndManagers.DialogBoxQueuePriority.Default);
    }

    public void TooManyItemsError()
    {
        MenuHandling.DialogBoxes.DialogBoxHandler.SpawnConfirmationDialog(tooManyItemsWarningTitle.GetLocalizedString(), tooManyItemsWarningMessage.GetLocalizedString(), "Ok", null, ServicesAndManagers.DialogBoxQueuePriority.Default);
        ErrorInformer.AddErrorMessage("Attempted to add an item, but this would result in dropdown exceeding max items. Returning.");
    }

    /// <summary>
    /// Index -1 means the current row. A current selection is required even when an explicit index
    /// is given, and the row must be editable. The dialog is prefilled with the pure name and
    /// limited to renameCharacterLimit characters.
    /// </summary>
    public void MenuItemRenameStart(int index)
    {
        // With -1 and no selection the index stays -1, but the null check below returns before it
        // is used.
        if(index == -1 && dropDownMenuItemCurrent != null)
        {
            index = dropDownMenuItemCurrent.buttonIndex;
        }

        if (dropDownMenuItemCurrent == null || currentlyRenaming || !dropDownMenuItems[index].canEdit)
        {
            return;
        }

        MenuHandling.DialogBoxes.DialogBoxHandler.SpawnTextEnterDialog(renameMessage.GetLocalizedString(), delegate (string newItemName)
        {
            currentlyRenaming = false;
            MenuItemRename(index, newItemName);
        }, dropDownMenuItems[index].menuItemTextString, delegate {currentlyRenaming = false; }, renameCharacterLimit, TMP_InputField.ContentType.Standard, ServicesAndManagers.DialogBoxQueuePriority.Default);
        currentlyRenaming = true;
    }

    /// <summary>
    /// TopMenuItemText keeps the pure name while the row's display gets the edited suffix if the
    /// row was edited. For example, renaming an edited row to "Race" displays "Race" plus the
    /// suffix, stores "Race" as the pure name, and the renamed callbacks receive "Race".
    /// </summary>
    public void MenuItemRename(int index, string newItemName) //Menu dialog passes new name, rename current if current, rename dropdownMenu if dropDown
    {
        string TopMenuItemText = newItemName;

        if (dropDownMenuItems[index].edited)
        {
            newItemName += editedString.GetLocalizedString();
        }

        if (dropDownMenuItemCurrent != null && index == dropDownMenuItemCurrent.buttonIndex)
        {
            currentMenuItemText.text = newItemName;
        }

        dropDownMenuItems[index].MenuItemRename(newItemName, TopMenuItemText);

        DropDownActions.RunRenamedActions(index, TopMenuItemText);
    }

    /// <summary>
    /// The row itself checks editability and runs the trashed callbacks with its index before it is
    /// removed and the list is re-sorted.
    /// </summary>
    public void MenuItemTrash()
    {
        if (dropDownMenuItemCurrent == null)
        {
            return;
        }

        dropDownMenuItemCurrent.MenuItemTrash();
    }

    /// <summary>
    /// Returns 0 when nothing is selected, which cannot be told apart from the first row being
    /// selected.
    /// </summary>
    public int GetSelectedIndex()
    {
        if (dropDownMenuItemCurrent != null)
        {
            return dropDownMenuItemCurrent.buttonIndex;
        }

        return 0;
    }

    public string GetSelectedItemName()
    {
        if(dropDownMenuItemCurrent != null)
        {
            return dropDownMenuItemCurrent.menuItemTextString;
        }

        return "";
    }

    /// <summary>
    /// Unboxing the boxed int as T succeeds only when T's underlying type is int; other underlying
    /// types throw InvalidCastException.
    /// </summary>
    public T GetSelectedIndexAsEnum<T>() where T : Enum
    {
        return (T)(object)GetSelectedIndex();
    }

    /// <summary>
    /// Returns -1 for an empty list.
    /// </summary>
    public int GetDropDownMenuItemMaxIndex()
    {
       return dropDownMenuItems.Count - 1;
    }

    public void SetDropDownAddButtonState(bool state)
    {
        dropDownAddButton.interactable = state;
    }

    /// <summary>
    /// Registers logging callbacks, adds eight rows that sort into four uneditable rows then four
    /// editable ones, and registers a second set whose add callback is the one that creates the
    /// row. Selecting index 0 then picks "Uneditable 1".
    /// </summary>
    private void TestScenario()
    {
        List<string> itemText = new List<string>();
        List<bool> editable = new List<bool>();

        itemText.Add("Editable 1");
        editable.Add(true);

        itemText.Add("Uneditable 1");
        editable.Add(false);

        itemText.Add("Editable 2");
        editable.Add(true);

        itemText.Add("Uneditable 2");
        editable.Add(false);

        itemText.Add("Editable 3");
        editable.Add(true);

        itemText.Add("Uneditable 3");
        editable.Add(false);

        itemText.Add("Editable 4");
        editable.Add(true);

        itemText.Add("Uneditable 4");
        editable.Add(false);

        AddDropdownActionsAll(
            delegate (int index)
            {
                ErrorInformer.AddMessage("Dropdown selected: " + dropDownMenuItems[index].menuItemTextString);
            },

            delegate (int index)
            {
                ErrorInformer.AddMessage("Dropdown trashed: " + dropDownMenuItems[index].menuItemTextString);
            },

            delegate (int index, string str)
            {
                ErrorInformer.AddMessage("Dropdown renamed: " + dropDownMenuItems[index].menuItemTextString + " New name is: " + str);
            },

            delegate (string str)
            {
                ErrorInformer.AddMessage("Dropdown added: " + dropDownMenuItems[dropDownMenuItems.Count-1].menuItemTextString + " Name is: " + str);
            }
        );

        AddDropDownMenuItems(itemText, editable);

        AddDropdownActionsAll(
            delegate (int item) {ErrorInformer.AddMessage("Dropdown test: Item selected: " + item.ToString()); },
            delegate (int item) { ErrorInformer.AddMessage("Dropdown test: Item trashed: " + item.ToString()); },
            delegate (int item, string str) { ErrorInformer.AddMessage("Dropdown test: Item renamed: " + item.ToString() + " " + str); },
            delegate (string str) { ErrorInformer.AddMessage("Dropdown test: Item with name added: " + str); AddDropDownMenuItem(str, true); }
        );

        SelectDropDownMenuItem(0);
    }

    /// <summary>
    /// F2 renames the selection, Ctrl+Delete trashes it, Ctrl+Up and Ctrl+Down move it, and Ctrl+N
    /// starts an add.
    /// </summary>
    private void AddShortcutKeys()
    {
        KeyboardShortcutManager.RunActionWithKeyCombination(() => 
        {
            MenuItemRenameStart(GetSelectedIndex());
        }, new List<KeyControl>() { Keyboard.current.f2Key });

        KeyboardShortcutManager.RunActionWithKeyCombination(MenuItemTrash, new List<KeyControl>() { Keyboard.current.leftCtrlKey, Keyboard.current.deleteKey });

        KeyboardShortcutManager.RunActionWithKeyCombination(() =>
        {
            // At index 0, or with nothing selected, Ctrl+Up does nothing.
            if (GetSelectedIndex() > 0)
            {
                SelectDropDownMenuItem(GetSelectedIndex() - 1);
            }
        }, new List<KeyControl>() { Keyboard.current.leftCtrlKey, Keyboard.current.upArrowKey });

        KeyboardShortcutManager.RunActionWithKeyCombination(() =>
        {
            // This bound uses maxMenuItems rather than the row count; SelectDropDownMenuItem
            // ignores an index past the last row.
            if (GetSelectedIndex() < maxMenuItems)
            {
                SelectDropDownMenuItem(GetSelectedIndex() + 1);
            }

        }, new List<KeyControl>() { Keyboard.current.leftCtrlKey, Keyboard.current.downArrowKey });

        KeyboardShortcutManager.RunActionWithKeyCombination(MenuItemAddStart, new List<KeyControl>() { Keyboard.current.leftCtrlKey, Keyboard.current.nKey });
    }

    /// <summary>
    /// When disabled the group ignores input and raycasts and is dimmed to 20 percent opacity.
    /// </summary>
    public void SetInteractable(bool state)
    {
        dropdownCanvasGroup.interactable = state;
        dropdownCanvasGroup.blocksRaycasts = state;

        dropdownCanvasGroup.alpha = state ? 1 : 0.2f;
    }

    /// <summary>
    /// Height is prefab row height times row count. Above maxMenuItems it is capped at maxMenuItems
    /// rows minus half a row, so with 40-unit rows, maxMenuItems 5 and 8 rows the height is 40 × 5
    /// − 20 = 180, while 5 rows give 200.
    /// </summary>
    private void UpdateDropDownScrollAreaSize()
    {
        float height = 0;
        int count = dropDownMenuItems.Count;

        if (count > maxMenuItems)
        {
            count = maxMenuItems;
            height = ((dropDownMenuItemPrefab.GetComponent<RectTransform>().rect.height) * count) - (dropDownMenuItemPrefab.GetComponent<RectTransform>().rect.height / 2);
            
            dropDownScrollView.SetHeight(height);

            return;
        }

        height = (dropDownMenuItemPrefab.GetComponent<RectTransform>().rect.height) * count;
        dropDownScrollView.SetHeight(height);
    }

}
