namespace UI.GameSettingItem
{
    //How a game is set up to send its telemetry to Race Hub
    public enum GameSettingType
    {
        noSetupNeeded,
        NoSetup,
        ManualSetup,
        PortSetup,
        DriveFileSetup,
        PluginSetup,
        iRace360Setup,
        GameNotDetected,
    }
}
