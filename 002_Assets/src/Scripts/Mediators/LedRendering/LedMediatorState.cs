namespace Mediators.LedRendering
{
    //What the LED rendering is doing now: idle effects, a game's data, a menu, or nothing while quitting
    public enum LedMediatorState
    {
        Idle,
        IdleNoEffects,
        Game,
        Menu,
        NotInFocus,
        NotInFocusIdle,
        Quitting,
    }
}
