/*
 * Holds a shifter's button states and its raw and calibrated values.
 */
namespace Race_Hub_Scripts.MelteNo.DataObjects
{
    public class ShifterInputHolder
    {
        public int[] buttons;
        public int raw;
        public int calibrated;
        public int sensorMax;
        public int sensorMin;
    }
}
