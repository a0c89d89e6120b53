/*
 * Singleton component that exposes an inspector-assigned localizer for SimDeviceType values
 * through a static lookup.
 */
using UnityEngine;
using Race_Hub_Scripts.MelteNo;
using ServicesAndManagers;

public class LocalizationStringManager : SingletonMonoBehaviour<LocalizationStringManager>
{
    #region InspectorFields
    [SerializeField]
	private EnumLocalizer<SimDeviceType> simDeviceTypeLocalizer = null;
    #endregion

    #region PublicFunctions
    /// <summary>
    /// Returns null when no localizer is assigned, because of the null-conditional call.
    /// </summary>
    public static string GetSimDeviceTypeLocalizedString(SimDeviceType simDeviceType)
    {
        return Instance.simDeviceTypeLocalizer?.GetLocalizedStringToString(simDeviceType);
    }
    #endregion
}
