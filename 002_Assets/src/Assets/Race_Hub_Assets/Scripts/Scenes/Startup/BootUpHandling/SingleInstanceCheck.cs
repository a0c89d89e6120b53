using System.Threading;
using UnityEngine;

/// <summary>
/// Lets only one RaceHub run on this machine: the boot goes on once noInstanceDetected is true; a second RaceHub quits.
/// </summary>
public class SingleInstanceCheck : MonoBehaviour
{
    public static bool noInstanceDetected;

    private static Mutex _instanceMutex;

    private void Awake()
    {
        if (_instanceMutex == null)
        {
            var mutex = new Mutex(true, "RaceHubSingleInstance", out var createdNew);
            if (createdNew) _instanceMutex = mutex;
        }

        noInstanceDetected = _instanceMutex != null;
        if (!noInstanceDetected)
        {
            Debug.LogWarning("RaceHub is already running");
            Application.Quit();
        }
    }
}
