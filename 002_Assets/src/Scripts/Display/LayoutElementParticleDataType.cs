namespace Display
{
    //The game data type that starts a particle element
    public enum LayoutElementParticleDataType
    {
        BOOL,
        FLOAT,
    }
}
