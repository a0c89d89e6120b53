using UnityEngine;

/// <summary>
/// The application window: its position and size, its borders, and whether it is minimized or on top.
/// Without a desktop window system the state set here is the window's state.
/// </summary>
public class RaceHubWindowHandler : MonoBehaviour
{
    private static bool _minimized;
    private int _x;
    private int _y;
    private short _width;
    private short _height;
    private bool _bordersShown = true;

    public static bool CheckIfTopWindow() => !_minimized && Application.isFocused;

    public static void MinimizeWindow()
    {
        _minimized = true;
    }

    public static void ResetWindow()
    {
        _minimized = false;
    }

    public void UpdateCurrentWindowInformation(bool resetPosition)
    {
        if (resetPosition)
        {
            _x = 0;
            _y = 0;
        }

        _width = (short)Screen.width;
        _height = (short)Screen.height;
    }

    public void SetNewWindowPos(int x, int y, short width, short height)
    {
        _x = x;
        _y = y;
        _width = width;
        _height = height;
    }

    public void ShowWindowBorders(bool show)
    {
        _bordersShown = show;
    }
}
