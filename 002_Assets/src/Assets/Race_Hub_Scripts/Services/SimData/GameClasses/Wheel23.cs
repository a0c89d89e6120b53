namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Index of a wheel in the wheel arrays of the F1 23 packets (RL, RR, FL, FR)
    /// </summary>
    public enum Wheel23
    {
        RearLeft = 0,
        RearRight = 1,
        FrontLeft = 2,
        FrontRight = 3,
    }
}
