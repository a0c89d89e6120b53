namespace Mediators.Handlers
{
    //Level of a warning shown in a menu; None shows nothing
    public enum WarningType
    {
        None,
        Info,
        Warning,
        Error,
    }
}
