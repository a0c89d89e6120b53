using UnityEngine;

public enum NumberToStringBehavior{
    /// <summary>
    /// NONE is 0, so an unset behavior falls to the unhandled case.
    /// </summary>
    NONE,//completely unhandled issue, this likely leads to errors but at least it was intended
    NODECIMALS,//no decimals and no decimal point, in string form this means there were decimals defined in the original value
    ONEDECIMAL,//principally not ever meant to be used
    TWODECIMALS,//only two decimals and yes this is valid for whole numbers too, meaning e.g. 1 will return "1.00" from NumberToStringRounded
}
