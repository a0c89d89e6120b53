namespace ServicesAndManagers
{
    //A touch on the display
    public enum TouchInputType
    {
        ButtonDown,
        ButtonUp,
        Drag,
        DragLessThanDeadzone,
        /// <summary>
        /// Sent when a touch ends after moving past the drag deadzone.
        /// </summary>
        DragStop,
    }
}
