/*
 * Keeps one menu open from a list by publishing bool control values on UIBus, keyed by each menu's
 * identifier. ControlStart subscribes to several events. An interaction on the parent opens the
 * default menu, a false value on the parent closes every menu, and an interaction on a menu's
 * identifier opens that menu. ControlStart also attaches a UIMenuHandlerMenu to each entry, with a
 * feature-change callback. ControlPostStart then opens the default menu once.
 */
using System.Collections.Generic;
using System.Linq;
using MyBox;
using Race_Hub_Scripts.Services;
using ServicesAndManagers.FeatureManagement.DataObjects;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// A menu handler for UI menus. Handles individual menus in a list based on their identifiers and enables/disables them accordingly.
/// </summary>
public class UIMenuHandler : ControlWrapperBase
{
    [SerializeField, SearchableEnum]
    private UIIdentifier _parentMenuIdentifier;
    [SerializeField, SearchableEnum]
    private UIIdentifier defaultMenuIdentifier;
    [SerializeField]
    private bool _useDefaultMenuIdentifierInsteadOfFirstIndex;
    [SerializeField] 
    private bool _openDefaultMenuWhenParentMenuIsActivated = true;

    [SerializeField] private List<UIMenuHandlerMenuInfo> menus = new List<UIMenuHandlerMenuInfo>();


    private UIMenuHandler()
    {
        // The base class runs these hooks, so the subscriptions exist before the post-start step
        // publishes the first open.
        AddStartAction(ControlStart);
        AddPostStartAction(ControlPostStart);
    }

    private void ControlStart()
    {
        UIBus.SubscribeToUserInteraction(OpenDefaultMenuIfNeeded, _parentMenuIdentifier, UIHandlerInteraction.All);
        // Only false acts here; opening is left to the user-interaction subscription above.
        UIBus.SubscribeToUserInteractionWithValue<bool>((value) =>
        {
            if (!value)
            {
                DisableAllMenus();
            }
      
        }, _parentMenuIdentifier);
        foreach (var menu in menus)
        {
            // foreach gives each iteration its own variable, so each lambda refers to its own
            // menu.
            menu.Init(transform, _ => MenuFeaturesChanged(menu));
            UIBus.SubscribeToUserInteraction(() => EnableMenu(menu.identifier), menu.identifier, UIHandlerInteraction.All);
        }
    }

    private void ControlPostStart()
    {
        OpenDefaultMenuIfNeeded();
    }

    private void OpenDefaultMenuIfNeeded()
    {
        if(!_openDefaultMenuWhenParentMenuIsActivated)
            return;
        // If defaultMenuIdentifier matches no entry, EnableMenu places every menu in the disable
        // list, and all menus close.
        if (_useDefaultMenuIdentifierInsteadOfFirstIndex)
        {
            EnableMenu(defaultMenuIdentifier);
        }
        else
        {
            if (menus.Count > 0)
                EnableMenu(menus.First().identifier);
        }
    }
    public override bool Compare(ControlWrapperBase other)
    {
        // The cast comes after the type check; two handlers are equal when both the parent and the
        // default identifiers match.
        return other.GetType() == GetType() && ((UIMenuHandler)other).CompareToMenuHandler(_parentMenuIdentifier, defaultMenuIdentifier);
    }

    public override ControlWrapperInfo GetControlWrapperInfo()
    {
        return new ControlWrapperInfo(defaultMenuIdentifier, UIHandlerInteraction.None, UIHandlerType.All, null);
    }

    public bool CompareToMenuHandler(UIIdentifier identifierParentMenu, UIIdentifier identifierDefaultMenu)
    {
      return identifierParentMenu == _parentMenuIdentifier && identifierDefaultMenu == defaultMenuIdentifier;
    }

    protected override bool SelfTest()
    {
        if (menus.Count == 0)
        {
            ErrorInformer.AddErrorMessage("UIMenuHandler self test failed: No menus to spawn");
            return false;
           
        }

        return true;
    }


    private void EnableMenu(UIIdentifier identifier)
    {
        //Control if the menu is disabled and if it is, don't enable it. Just return.
        foreach (var menu in menus)
        {
            // One matching entry with its feature turned off blocks the request, and no menu
            // changes.
            if (menu.identifier == identifier && menu.menu.GetFeatureEnabledState() == false)
            {
                ErrorInformer.AddErrorMessage("Menu feature is disabled, enabling it is not allowed.");
                return;
            }
        }

        // All disables are published before the enables, so the target ends up active; entries
        // that share the identifier are all enabled.
        var controlsToEnable = new List<UIMenuHandlerMenuInfo>();
        var controlsToDisable = new List<UIMenuHandlerMenuInfo>();
        foreach (var menu in menus)
        {
            if (menu.identifier == identifier)
            {
                controlsToEnable.Add(menu);
            }
            else
            {
                controlsToDisable.Add(menu);
            }
        }

        foreach (var menu in controlsToDisable)
        {
            UIBus.PublishControlValue(menu.identifier, false);
        }

        foreach (var menu in controlsToEnable)
        {
            UIBus.PublishControlValue(menu.identifier, true);
        }
    }

    private void DisableAllMenus()
    {
        foreach (var menu in menus)
        {
            UIBus.PublishControlValue(menu.identifier, false);
        }
    }

    private void MenuFeaturesChanged(UIMenuHandlerMenuInfo menu)
    {
        //Disable menu if it is disabled, controlled only by the featureSetup. No other choice, thus all control value is turned off in this function.
        if (!menu.featureType.GetFeatureEnabledState())
        {
            UIBus.PublishControlValue(menu.identifier, false);
        }
    }
}
