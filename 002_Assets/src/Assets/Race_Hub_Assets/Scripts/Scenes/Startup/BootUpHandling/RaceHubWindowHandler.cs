/*
 * Holds the app window's last known position, size and border state, plus a minimized flag that is
 * static and so shared by every instance. Size is refreshed from Screen on request, while position
 * changes only through SetNewWindowPos. CheckIfTopWindow reports true only while the window is not
 * marked minimized and the application has focus; ResetWindow clears that mark.
 */
using UnityEngine;

/// <summary>
/// Keeps the state of the RaceHub window: its position and size, its borders, and whether it is minimized.
/// </summary>
public class RaceHubWindowHandler : MonoBehaviour
{
    private static bool _minimized;

    private int windowPosX;
    private int windowPosY;
    private int windowWidth;
    private int windowHeight;
    private bool windowBordersShown = true;

    public void UpdateCurrentWindowInformation(bool logInformation)
    {
        // Only width and height are refreshed here; the position logged is whatever
        // SetNewWindowPos last stored, or 0,0 if it was never called.
        windowWidth = Screen.width;
        windowHeight = Screen.height;
        if (logInformation)
        {
            Debug.Log($"Window {windowWidth}x{windowHeight} at {windowPosX},{windowPosY}, borders {(windowBordersShown ? "shown" : "hidden")}");
        }
    }

    public void SetNewWindowPos(int x, int y, short width, short height)
    {
        windowPosX = x;
        windowPosY = y;
        windowWidth = width;
        windowHeight = height;
        Debug.Log($"Window moved to {x},{y}, size {width}x{height}");
    }

    public void ShowWindowBorders(bool show)
    {
        windowBordersShown = show;
    }

    public static void MinimizeWindow()
    {
        _minimized = true;
        Debug.Log("Window minimized");
    }

    public static void ResetWindow()
    {
        _minimized = false;
    }

    public static bool CheckIfTopWindow()
    {
        return !_minimized && Application.isFocused;
    }
}
