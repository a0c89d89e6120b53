/// <summary>
/// Keys for string-valued settings in StringSettings; declares no members.
/// </summary>
public enum RaceHubSettingsString{
}
