/*
 * Holds the prefabs, sprites and localized strings that the UI builder code instantiates or
 * assigns, as fields set on one scene component. Static getters read each field through the
 * singleton Instance, so the component must exist before any getter is called. Title and text
 * prefabs are stored as key/value pair lists and found by a linear search, where the first
 * matching key wins. A missing key logs an error and yields null.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIBuilderSerializedVars : SingletonMonoBehaviour<UIBuilderSerializedVars>
{
    /// <summary>
    /// The four frame prefabs are chosen by UIBuilderUtil.InstantiateNewFrame according to the
    /// layout group type.
    /// </summary>
    public GameObject UIBuilderFramePrefab;
    public GameObject UIBuilderFramePrefabHorLayout;
    public GameObject UIBuilderFramePrefabVerLayout;
    public GameObject UIBuilderFramePrefabGridLayout;

    public GameObject PrefabButtonActive;
    public GameObject PrefabButtonText;
    public GameObject PrefabImage;
    public GameObject prefabCheckbox;
    public GameObject prefabScrollView;
    public GameObject prefabInputField;

    public Sprite defaultBorder;
    public Sprite defaultGradientBorder;
    public Sprite defaultShadowSprite;
    public Sprite defaultInfoSprite;
    public Sprite defaultAlertSprite;
    public Sprite defaultErrorSprite;
    public Sprite defaultConfirmSprite;

    /// <summary>
    /// Localized label defaults returned by the GetDefault...Text getters.
    /// </summary>
    public LocalizedString defaultOKText;
    public LocalizedString defaultCancelText;
    public LocalizedString defaultYesText;
    public LocalizedString defaultAcceptText;
    public LocalizedString defaultNoText;

    /// <summary>
    /// Kept as serializable pair lists so they can be filled in the inspector; duplicate keys are
    /// allowed, and lookups return the first match.
    /// </summary>
    [SerializeField] private List<SerializableKeyValuePair<TextTitleType, GameObject>> titlePrefabs;
    [SerializeField] private List<SerializableKeyValuePair<TextBaseType, GameObject>> textBasePrefabs;

    //=============================================================================================================================================
    //Static

    public static GameObject GetTitlePrefab(TextTitleType type)
    {
        // Linear scan in list order, so the earliest entry for a type is the one returned.
        foreach (var item in Instance.titlePrefabs)
        {
            if (item.Key == type)
                return item.Value;
        }

        // Callers get null on a miss and must handle it before instantiating.
        ErrorInformer.AddErrorWithTrace("Tried to get title prefab. But couldn't find one matching the key.");
        return null;
    }

    public static GameObject GetTextPrefab(TextBaseType type)
    {
        // Same first-match scan as GetTitlePrefab, over the text base list.
        foreach (var item in Instance.textBasePrefabs)
        {
            if (item.Key == type)
                return item.Value;
        }

        // Returns null when no entry matches, after logging.
        ErrorInformer.AddErrorWithTrace("Tried to get title prefab. But couldn't find one matching the key.");
        return null;
    }

    public static LocalizedString GetDefaultOKText()
    {
        return Instance.defaultOKText;
    }

    public static LocalizedString GetDefaultCancelText()
    {
        return Instance.defaultCancelText;
    }

    public static LocalizedString GetDefaultYesText()
    {
        return Instance.defaultYesText;
    }

    public static LocalizedString GetDefaultAcceptText()
    {
        return Instance.defaultAcceptText;
    }

    public static LocalizedString GetDefaultNoText()
    {
        return Instance.defaultNoText;
    }

    public static GameObject GetDefaultButtonPrefab()
    {
        return Instance.PrefabButtonActive;
    }

    public static GameObject GetDefaultButtonTextPrefab()
    {
        return Instance.PrefabButtonText;
    }

    public static GameObject GetDefaultImagePrefab()
    {
        return Instance.PrefabImage;
    }

    public static GameObject GetDefaultCheckboxPrefab()
    {
        return Instance.prefabCheckbox;
    }

    public static GameObject GetDefaultScrollViewPrefab()
    {
        return Instance.prefabScrollView;
    }

    public static GameObject GetDefaultInputFieldPrefab()
    {
        return Instance.prefabInputField;
    }

    public static Sprite GetDefaultBorder()
    {
        return Instance.defaultBorder;
    }

    public static Sprite GetDefaultGradientBorder()
    {
        return Instance.defaultGradientBorder;
    }

    public static Sprite GetDefaultShadowSprite()
    {
        return Instance.defaultShadowSprite;
    }

    public static Sprite GetDefaultInfoSprite()
    {
        return Instance.defaultInfoSprite;
    }

    public static Sprite GetDefaultAlertSprite()
    {
        return Instance.defaultAlertSprite;
    }

    public static Sprite GetDefaultErrorSprite()
    {
        return Instance.defaultErrorSprite;
    }

    public static Sprite GetDefaultConfirmSprite()
    {
        return Instance.defaultConfirmSprite;
    }

    public static GameObject GetUIBuilderFramePrefab()
    {
        return Instance.UIBuilderFramePrefab;
    }

    public static GameObject GetUIBuilderFramePrefabHorLayout()
    {
        return Instance.UIBuilderFramePrefabHorLayout;
    }

    public static GameObject GetUIBuilderFramePrefabVerLayout()
    {
        return Instance.UIBuilderFramePrefabVerLayout;
    }

    public static GameObject GetUIBuilderFramePrefabGridLayout()
    {
        return Instance.UIBuilderFramePrefabGridLayout;
    }
}
