/*
 * Scene singleton whose static lookup maps an LSIdentifier to its LocalizedString through the
 * serialized localizer; an Instance must exist first.
 */
using ServicesAndManagers;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

namespace UI.Localization
{
    public class LocalizedStringLibrary : SingletonMonoBehaviour<LocalizedStringLibrary>
    {
        public EnumLocalizer<LSIdentifier> identifiers;
        
        public static LocalizedString GetLocalizedString(LSIdentifier identifier) =>
            Instance.identifiers.GetLocalizedString(identifier);
    }
}
