using System.Collections.Generic;
using ServicesAndManagers.FeatureManagement.DataObjects;
using UnityEngine;
using UnityEngine.UI;
using static RaceHub.Start.RaceHubStart;

namespace RaceHub.Start
{
    /// <summary>
    /// The main menu: a button for each page and the menu handler that opens the page of the button clicked (or of the menu
    /// asked for through the UI bus, as the tray icon's settings item does) and closes the others; the first page is open at
    /// the start.
    /// </summary>
    public static class MainMenuScene
    {
        public static void Build(params (UIIdentifier menu, GameObject page)[] pages)
        {
            var mainMenu = new GameObject("MainMenu");
            mainMenu.SetActive(false); // woken with its fields set
            var menus = new List<UIMenuHandlerMenuInfo>();
            foreach (var (menu, page) in pages)
            {
                menus.Add(new UIMenuHandlerMenuInfo { identifier = menu, menuGameObject = page, featureType = new ControlFeatureInfoHandler() });
                MenuButton(mainMenu, menu);
            }
            var handler = mainMenu.AddComponent<UIMenuHandler>();
            EngineHost.SetField(handler, "_parentMenuIdentifier", UIIdentifier.MainMenu);
            EngineHost.SetField(handler, "menus", menus);
            mainMenu.SetActive(true);
        }

        /// <summary>A button that opens a menu: a click tells the UI bus the menu's identifier.</summary>
        internal static Button MenuButton(GameObject parent, UIIdentifier menu)
        {
            var button = Child<Button>(parent, menu + "Button");
            var wrapper = button.gameObject.AddComponent<ButtonWrapper>();
            wrapper._button = button;
            wrapper.Identifier = menu;
            return button;
        }
    }
}
