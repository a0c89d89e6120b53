using UnityEngine;

public enum DisplayLayoutRenderer{
    CanvasLayout,//Root layout acting as common parent
    CanvasLayoutIdle, //Idle layout
    CanvasLayoutReady, //Ready layout
    CanvasLayout3D, //3D element
    CanvasOverlayFlags, //Overlay element
    CanvasOverlayCarAssists, //Overlay element
    CanvasOverlayDemo, //Bullseye and/or chevron layout
    CanvasVirtualButtons, //Where Virtual Button texts are displayed
    /// <summary>
    /// All is 999, clear of the renderer values 0 to 7 as more are added.
    /// </summary>
    All = 999,
}
