using UnityEngine;

public class DevicePanelHandler : MonoBehaviour
{
    public GameObject defaultSubMenu;
    public GameObject[] subMenus;

    /// <summary>
    /// Every time the panel is enabled, it starts again from the default submenu. All submenus are
    /// deactivated first, so if the default is in the list, it is switched back on afterwards
    /// rather than left off.
    /// </summary>
    void OnEnable()
    {
        DeactivateAllSubMenus();
        ActivateDefaultSubMenu();
    }
    public void ActivateDefaultSubMenu()
    {
            defaultSubMenu.SetActive(true);
    }
    public void DeactivateAllSubMenus()
    {
        foreach(GameObject subMenu in subMenus)
        {
            if (subMenu.activeSelf)
            {
                subMenu.SetActive(false);
            }
        }
    }


}
