
// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    public enum AssistLevel : byte
    {
        ASSIST_LEVEL_OFF = 0,
        ASSIST_LEVEL_HALF = 1,
        ASSIST_LEVEL_FULL = 2,
    }
}
