
// Wreckfest 2 UDP telemetry, laid out from the reader WF_2
namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat
{
    public enum Status : byte
    {
        STATUS_UNUSED = 1,
        STATUS_RACING = 2,
        STATUS_FINISH_SUCCESS = 3,
        STATUS_FINISH_ELIMINATED = 4,
        STATUS_DNF_DQ = 5,
    }
}
