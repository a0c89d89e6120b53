namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Energy of a car that a game does not send, read from the car data file (Energy.ini): the most energy it holds,
    /// and its push-to-pass uses, when it has them.
    /// </summary>
    public class CarEnergy
    {
        public double MaxEnergy;
        public bool hasPush2Pass;
        public int Push2Pass_Max;
        public int Push2Pass_Left;
    }
}
