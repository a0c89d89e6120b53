/*
 * Thin facade over a serialized DropDownMenuHandler: each method forwards to one handler call or
 * field, so callers never touch the menu handler directly. Item adding, selection, renaming,
 * deletion callbacks, the item limit and button flags all pass through here. The rename limit
 * check and the button state batch are the only methods that do more than forward.
 */
namespace Mediators.Handlers
{
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Localization;

    [Serializable]
    public class DropDownDataHandler
    {
        [SerializeField] private DropDownMenuHandler dropDownMenuHandler;

        /// <summary>
        /// The third and fifth arguments are fixed at false and null. Passing sort = false skips
        /// the re-sort, so a caller adding many items can sort once at the end.
        /// </summary>
        public void DropDownMenuItemAdd(string name, bool editable, bool edited = false, bool sort = true)
        {
            dropDownMenuHandler.AddDropDownMenuItem(name, editable, false, edited, null);
            if (sort) dropDownMenuHandler.SortDropDownMenuItems();
        }

        /// <summary>
        /// noUpdate is handed straight to the menu handler, which decides what it suppresses.
        /// </summary>
        public void SelectMenuItem(int index, bool noUpdate = false)
        {
            dropDownMenuHandler.SelectDropDownMenuItem(index, noUpdate);
        }

        public void DestroyAllMenuItems()
        {
            dropDownMenuHandler.DestroyAllDropDownMenuItems();
        }

        public void AddDropDownActionsAll(Action<int> selected, Action<int> trashed, Action<int, string> renamed, Action<string> add)
        {
            dropDownMenuHandler.AddDropdownActionsAll(selected, trashed, renamed, add);
        }

        /// <summary>
        /// Passes an empty string along with the index. The default of -1 is forwarded unchanged.
        /// </summary>
        public void SetDropDownItemAsEdited(int index = -1)
        {
            dropDownMenuHandler.SetDropDownMenuItemAsEdited("", index);
        }

        public LocalizedString GetEditedLocalizedString()
        {
            return dropDownMenuHandler.editedString;
        }

        /// <summary>
        /// Converts the allowed item count into the highest allowed index: 10 items allowed gives
        /// 9.
        /// </summary>
        public int GetMaxIndexAllowedInDropdown() => dropDownMenuHandler.maxMenuItemsAllowedInScroll - 1;
        public int GetDropDownMenuItemMaxIndex() => dropDownMenuHandler.GetDropDownMenuItemMaxIndex();

        public void SpawnTooManyItemsDialog() => dropDownMenuHandler.TooManyItemsError();
        public void SetDropDownAddButtonState(bool state) => dropDownMenuHandler.SetDropDownAddButtonState(state);

        public int GetDropDownSelectedIndex() => dropDownMenuHandler.GetSelectedIndex();
        
        public void InitiateDropdownRenameOnIndex(int index) => dropDownMenuHandler.MenuItemRenameStart(index);

        /// <summary>
        /// Zero is accepted. A negative value is reported through ErrorInformer and the current
        /// limit is left unchanged.
        /// </summary>
        public void SetRenameActionCharacterLimit(int characterLimit)
        {
            if (characterLimit < 0)
            {
                Race_Hub_Scripts.Services.ErrorInformer.AddErrorMessage("Character limit for dropdown item renames cannot be negative");
            }
            else
            {
                dropDownMenuHandler.renameCharacterLimit = characterLimit;
            }
        }

        /// <summary>
        /// All four flags are written before one UpdateButtonStates call, so that call sees the
        /// complete new set.
        /// </summary>
        public void SetButtonStates(bool disableAddButton, bool disableEditButton, bool disableTrashButton, bool disableTitle)
        {
            dropDownMenuHandler.disableAddButton = disableAddButton;
            dropDownMenuHandler.disableEditButton = disableEditButton;
            dropDownMenuHandler.disableTrashButton = disableTrashButton;
            dropDownMenuHandler.disableTitle = disableTitle;
            dropDownMenuHandler.UpdateButtonStates();
        }
    }
}
