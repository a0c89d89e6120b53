/// <summary>
/// Window display commands numbered 0 to 11, naming ways to hide, show, minimize, maximize,
/// activate or restore a window.
/// </summary>
public enum CmdShow
{
    Hide = 0,
    ShowNormal = 1,
    ShowMinimized = 2,
    ShowMaximized = 3,
    ShowNormalDontActivate = 4,
    Show = 5,
    Minimize = 6,
    ShowMinimizedDontActivate = 7,
    ShowDontActivate = 8,
    Restore = 9,
    ShowDefault = 10,
    ForceMinimize = 11,
}
