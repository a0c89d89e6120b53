/*
 * Keeps at most one context menu open through a singleton. CreateMenu works as a toggle: if a menu
 * is open it closes it and opens nothing, otherwise it instantiates one at spawnPos with a title.
 * AddMenuItem adds buttons to that current menu, so it has to follow CreateMenu. A left click
 * outside the menu's content rect destroys it in LateUpdate.
 */
using RotaryHeart.Lib.SerializableDictionary;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.SceneManagement;
using MyBox;
using UI;


public class ContextMenuHandler : SingletonMonoBehaviour<ContextMenuHandler>
{

    [SerializeField] private GameObject contextMenuBoxParent;
    [SerializeField] private ContextMenuWrapper contextMenuBox;
    [SerializeField] private ContextButtonWrapper contextMenuBoxItem;
    
    
    /// <summary>
    /// The menu currently open. Unity's object check makes it count as absent after the GameObject
    /// is destroyed, and that is how CreateMenu and LateUpdate tell whether a menu is open.
    /// </summary>
    private ContextMenuWrapper _contextMenu = null;




    private void LateUpdate()
    {
        if (_contextMenu && Input.GetMouseButtonDown(0))
        {
            CheckToCloseMenu();
        }
    }
    public void CheckToCloseMenu()
    {
        // A click inside the content area leaves the menu open, so the buttons in it can receive
        // the click and close it themselves through CloseMenu.
        if (!RectTransformUtility.RectangleContainsScreenPoint(_contextMenu.GetContentAreaRect(), Input.mousePosition))
        {
            Destroy(_contextMenu.gameObject);
        };
    }
    private static void CloseMenu()
    {
        Destroy(Instance._contextMenu.gameObject);
    }
    public static void CreateMenu(string title, Vector2 spawnPos)
    {
        RunActionWhenInstanceExists(() =>
        {
            if (Instance._contextMenu)
            {
                CloseMenu();
                return;
            }
            else
            {
                Instance._contextMenu = Instantiate(Instance.contextMenuBox, Instance.contextMenuBoxParent.transform);
                Instance._contextMenu.transform.position = spawnPos;

                Instance._contextMenu.SetTitleText(title);
            }
        });
}
    public static void AddMenuItem(System.Action buttonAction, string buttonTitle = null, string buttonSubtleTitle = null, bool iconState = false, System.Action<ContextButtonWrapper> buttonSpawnAction = null)
    {
        RunActionWhenInstanceExists(() =>
        {
            // The button goes under the current menu's option parent, so _contextMenu must already
            // exist from CreateMenu.
            var spawnedButton = Instantiate(Instance.contextMenuBoxItem, Instance._contextMenu.GetParent().transform);
            // A null or empty title leaves that label hidden.
            if (!buttonTitle.IsNullOrEmpty())
            {
                spawnedButton.SetTextNormal(buttonTitle);
            }
            if (!buttonSubtleTitle.IsNullOrEmpty())
            {
                spawnedButton.SetTextSubtle(buttonSubtleTitle);
            }
            spawnedButton.SetIconState(iconState);
            // Listeners run in the order they were added, so the menu is destroyed before the
            // caller's action runs.
            spawnedButton.contextButton.onClick.AddListener(CloseMenu);
            spawnedButton.contextButton.onClick.AddListener(buttonAction.Invoke);

            // Runs after each added button, once the menu content has grown.
            SpawnInsideRacehubUtil.CheckIfOutOfCanvas(Instance._contextMenu.GetContentAreaRect());
            
            // Lets the caller change the spawned button further, for example with SetButtonState.
            buttonSpawnAction?.Invoke(spawnedButton);
        });

    }

    public ContextMenuWrapper GetContextMenu()
    {
        return _contextMenu;
    }

}
