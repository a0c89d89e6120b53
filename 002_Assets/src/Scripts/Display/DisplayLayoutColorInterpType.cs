namespace Display
{
    //How a color element turns its data into a color
    public enum DisplayLayoutColorInterpType
    {
        DEFAULT,
        NORMALIZEDLINEAR,
        COLORFLOATMATCH,
        COLORSTRINGMATCH,
    }
}
