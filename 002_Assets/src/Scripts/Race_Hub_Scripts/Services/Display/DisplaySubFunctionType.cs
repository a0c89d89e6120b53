namespace Race_Hub_Scripts.Services.Display
{
    //Whether a display command reads a setting or writes it
    public enum DisplaySubFunctionType : byte
    {
        Get = 0,
        Set = 1,
    }
}
