// Stands in for the Unity engine: UnityEngine.Device.Application, the same Application on a device.
namespace UnityEngine.Device
{
    public static class Application
    {
        public static string unityVersion => UnityEngine.Application.unityVersion;
    }
}
