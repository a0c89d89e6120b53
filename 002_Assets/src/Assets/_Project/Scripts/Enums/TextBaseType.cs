using UnityEngine;

/// <summary>
/// Body text sizes from XXL down to XS, numbered zero to five.
/// </summary>
public enum TextBaseType{
    XXL,
    XL,
    L,
    M,
    S,
    XS,
}
