/*
 * One dropdown row that keeps its displayed text apart from its pure name, its list index and
 * editability, and forwards rename and trash requests to the handler it receives in Setup. The
 * color of its left side line tracks hover and selection, with selection keeping the line active
 * after the pointer leaves. Setup must run before rename or trash, since both use the stored
 * handler.
 */
using Race_Hub_Scripts.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class DropDownMenuItem : MonoBehaviour
{
    public RectTransform rectTransform;
    private DropDownMenuHandler dropDownMenuHandler;

    public TextMeshProUGUI menuItemText;
    /// <summary>
    /// The name without any edited suffix; renames and name lookups use this rather than the
    /// displayed text.
    /// </summary>
    public string menuItemTextString;

    public GameObject menuItemTrash;
    public GameObject menuItemEdit;
    public GameObject menuItemLogo;

    public GameObject background;
    public Button button;
    /// <summary>
    /// Position in the handler's list; the handler rewrites it on every sort.
    /// </summary>
    public int buttonIndex;

    public bool canEdit;
    public bool edited;

    /// <summary>
    /// Selection state set by MenuItemSelectState; it keeps the active line color when the pointer
    /// leaves.
    /// </summary>
    private bool currentState;

    public ToolTipInstantiator EditToolTip;
    public ToolTipInstantiator trashToolTip;

    public Image leftSideLine;

    public ColorStyleNames leftSideLineInactive;
    public ColorStyleNames leftSideLineActive;

    /// <summary>
    /// Edit and trash icons show only for editable rows, and the logo only for non-editable ones
    /// when the handler uses the mini logo. A logging listener is also added to the button on each
    /// call.
    /// </summary>
    public void Setup(string text, string textPure, bool editable, DropDownMenuHandler menuHandler)
    {
        menuItemEdit.SetActive(editable);
        menuItemTrash.SetActive(editable);
        dropDownMenuHandler = menuHandler;

        menuItemLogo.SetActive(dropDownMenuHandler.useMiniLogo && !editable);

        UpdateButtonText(text, textPure);
        canEdit = editable;

        button.onClick.AddListener(delegate {ErrorInformer.AddMessage("User clicked dropdown item: " + menuItemText.text + " In dropdown: " + ScenePathUtil.GetTransformScenePath(transform)); });
    }

    /// <summary>
    /// Hides the background whenever the row is disabled.
    /// </summary>
    private void OnDisable()
    {
        background.SetActive(false);
    }

    void UpdateButtonText(string textUI, string pureText)
    {
        menuItemText.text = textUI;
        menuItemTextString = pureText;
    }

    public void MenuItemRenameStart()
    {
        dropDownMenuHandler.MenuItemRenameStart(buttonIndex);
    }

    /// <summary>
    /// A null display name is rejected with an error, and the row stays unchanged.
    /// </summary>
    public void MenuItemRename(string newName, string newNamePure)
    {
        if(newName == null)
        {
            ErrorInformer.AddErrorWithTrace("Attempted to rename Dropdown Menu item with a string set to null. This is not allowed.");
            return;
        }

        UpdateButtonText(newName, newNamePure);
    }

    /// <summary>
    /// Trashed callbacks run while the row is still in the list at its old index, then it is
    /// removed and the list is re-sorted to renumber the rows that remain.
    /// </summary>
    public void MenuItemTrash()
    {
        if (canEdit)
        {
            dropDownMenuHandler.DropDownActions.RunTrashedActions(buttonIndex);

            dropDownMenuHandler.TrashDropDownMenuItem(this);
            dropDownMenuHandler.SortDropDownMenuItems();
            return;
        }

        ErrorInformer.AddMessage("User attempted to delete an uneditable dropdown menu item. This should not be possible");
    }

    /// <summary>
    /// Leaves the active color in place when this row is the selected one.
    /// </summary>
    public void PointerExit()
    {
        if (!currentState)
        {
            leftSideLine.color = ColorStyleUtil.GetColorFromStyle(leftSideLineInactive);
        }
    }

    public void PointerEnter()
    {
        leftSideLine.color = ColorStyleUtil.GetColorFromStyle(leftSideLineActive);
    }

    public void MenuItemSelectState(bool state)
    {
        currentState = state;

        if (state)
        {
            leftSideLine.color = ColorStyleUtil.GetColorFromStyle(leftSideLineActive);
        }
        else
        {
            leftSideLine.color = ColorStyleUtil.GetColorFromStyle(leftSideLineInactive);
        }
    }

    public void EnableEditToolTip(LocalizedString toolTipString)
    {
        EditToolTip.toolTipLocalizedString = toolTipString;
        EditToolTip.gameObject.SetActive(true);
    }

    public void EnableTrashToolTip(LocalizedString toolTipString)
    {
        trashToolTip.toolTipLocalizedString = toolTipString;
        trashToolTip.gameObject.SetActive(true);
    }
}
