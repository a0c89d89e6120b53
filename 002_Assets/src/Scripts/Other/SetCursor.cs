/*
 * Shows a software-rendered hand cursor while the pointer is over this object's collider and
 * restores the default cursor on exit.
 */
using UnityEngine;

public class SetCursor : MonoBehaviour
{
    public Texture2D cursorhand;
    void OnMouseEnter()
    {
        Cursor.SetCursor(cursorhand, Vector2.zero, CursorMode.ForceSoftware);
    }
    void OnMouseExit()
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);
    }
}
