/*
 * Serializable menu entry that pairs an identifier with a GameObject and feature info. Init
 * attaches the runtime UIMenuHandlerMenu and wires up the feature-change callback.
 */
using System;
using MyBox;
using ServicesAndManagers.FeatureManagement.DataObjects;
using TMPro;
using UnityEngine;
using Race_Hub_Scripts.Services;

[System.Serializable]
public class UIMenuHandlerMenuInfo
{
    [SearchableEnum]
    public UIIdentifier identifier;
    public GameObject menuGameObject;
    public ControlFeatureInfoHandler featureType;
    [HideInInspector]
    public UIMenuHandlerMenu menu;

    public void Init(Transform parentTransform, Action<bool> onMenuFeaturesChanged)
    {
        if (menuGameObject == null)
        {
            // The log includes the parent's scene path, and menu stays unset.
            ErrorInformer.AddErrorWithTrace($"Menu GameObject is null for menu at {ScenePathUtil.GetTransformScenePath(parentTransform)} with identifier {identifier}", null);
            return;
        }

        // AddComponent runs on every call, so calling Init twice adds a second component.
        menu = menuGameObject.AddComponent<UIMenuHandlerMenu>();
        menu.Init(this);
        menu.AddFeatureSetupChangedOverrideAction(onMenuFeaturesChanged);
    }
}
