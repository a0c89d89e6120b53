using UnityEngine;

public enum DialogType{
    /// <summary>
    /// Notification is 0, the default dialog type.
    /// </summary>
    Notification,//green checkmark
    Confirmation,//yellow warning icon
    UserAsk,//yellow and red icons
    EnterText,
    WarningUserAsk,//red exclamationmark,
}
