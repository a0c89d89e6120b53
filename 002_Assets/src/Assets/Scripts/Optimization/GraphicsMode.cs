namespace Optimization
{
    //How much the UI is drawn: normal, with lower frame rates, or not at all (offscreen)
    public enum GraphicsMode
    {
        normal,
        lowImpact,
        lowestImpact,
        offscreen,
    }
}
