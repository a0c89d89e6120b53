// Stand-in for Unity's device-simulator API (UnityEngine.Device). The program names its Application in a using
// alias and calls UnityEngine.Application instead, so nothing of it is called.
namespace UnityEngine.Device
{
    public static class Application { }
}
