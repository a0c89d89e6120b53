using UnityEngine;

/// <summary>
/// Title text sizes from BIG down to XS, numbered zero to six.
/// </summary>
public enum TextTitleType{
    BIG,
    XXL,
    XL,
    L,
    M,
    S,
    XS,
}
