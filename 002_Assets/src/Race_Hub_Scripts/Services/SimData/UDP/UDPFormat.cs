/*
 * An empty internal class whose only member is an empty constructor.
 */
namespace Race_Hub_Scripts.Services.SimData.UDP
{
    class UDPFormat
    {
        public UDPFormat()
        {

        }
    }
}
