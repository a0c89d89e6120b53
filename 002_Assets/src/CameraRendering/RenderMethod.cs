namespace CameraRendering
{
    //When a render camera renders: every frame (SYNC) or on its own tick (TICK)
    public enum RenderMethod
    {
        SYNC,
        TICK,
    }
}
