namespace Race_Hub_Scripts.Services.IXNENOR
{
    /// <summary>
    /// Names of the sections of a mapping ini (General.ini, [Sim].ini), from 1 to 49
    /// </summary>
    public enum MappingName
    {
    }
}
