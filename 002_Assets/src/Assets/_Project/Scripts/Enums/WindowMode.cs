using UnityEngine;

public enum WindowMode {
    MINIMIZED,//NOT IMPLEMENTED
    NORMAL,
    MAXIMIZED,//NOT IMPLEMENTED
    /// <summary>
    /// NONE is 3, not 0; the default value is MINIMIZED.
    /// </summary>
    NONE,
}
