using UnityEngine;

/// <summary>
/// Each selected state is its plain state plus four, e.g. HOVER at 2 becomes SELECTEDHOVER at 6.
/// </summary>
public enum UIInteractionState{
    NORMAL,
    PRESSED,
    HOVER,
    DISABLED,
    //Equivalent for selected elements
    SELECTEDNORMAL,
    SELECTEDPRESSED,
    SELECTEDHOVER,
    SELECTEDDISABLED,
}
