/// <summary>
/// Holds the UI version as one constant string, which is copied into each use when compiled.
/// </summary>
public static class MaterialUIVersion{
    public const string currentVersion = "0.2.61";
}
