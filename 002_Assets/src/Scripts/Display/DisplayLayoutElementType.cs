namespace Display
{
    //What a display layout element (or an LED effect of a profile) is
    public enum DisplayLayoutElementType
    {
        NONE,
        LEDEFFECTCAR,
        LEDEFFECTFLAG,
        LEDEFFECTIDLE,
        LEDFLAGLIGHTS,
    }
}
