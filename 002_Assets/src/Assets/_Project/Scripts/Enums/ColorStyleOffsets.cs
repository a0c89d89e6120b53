using UnityEngine;

public enum ColorStyleOffsets{
    /// <summary>
    /// NONE is 0, so an unset field means no offset.
    /// </summary>
    NONE,
    BUTTONHOVEROFFSET, //property
    BUTTONCLICKOFFSET, //property
    BUTTONHOVEROFFSETLINEAR, //property
    BUTTONCLICKOFFSETLINEAR, //property
}
