namespace ServicesAndManagers.ControlManagers
{
    /// <summary>
    /// Keys under which the shifter's settings are kept in its LED layout profile.
    /// </summary>
    public static class ControlManager
    {
        public enum shifterOspStates
        {
            SHIFTEROSP,
            SHIFTEROSPCOLOR
        }

        public enum shifterInputModes
        {
            SHIFTERINPUTMODE
        }
    }
}
