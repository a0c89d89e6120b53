using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using ServicesAndManagers;
using UnityEngine;

namespace RaceHub.Tests.Services
{
    /// <summary>
    /// The main scene's managers that the services reach (the error log's LogFileManager, GetSWVersion and the others asked),
    /// on one GameObject, each made its singleton's instance as the scene's SingletonManager does on Awake.
    /// </summary>
    public sealed class ServicesScene : IDisposable
    {
        public readonly GameObject Managers;

        /// <summary>
        /// Types in more are added too, and each becomes its singleton's instance like the fixed
        /// three.
        /// </summary>
        public ServicesScene(SWVersionType versionType, params Type[] more)
        {
            var managers = Managers = new GameObject("Managers");
            managers.AddComponent<LogFileManager>();
            managers.AddComponent<ApplicationQuitManager>();
            managers.AddComponent<GetSWVersion>().versionType = versionType;
            foreach (var type in more)
            {
                var component = managers.AddComponent(type);
                if (component is InternetConnectionService)
                    EngineHost.SetField(component, "addressToPing", "127.0.0.1");
            }
            // Walks every base type, since a manager may derive from SingletonMonoBehaviour<> at
            // any depth. The static check is private and is called by reflection.
            foreach (var component in managers.GetComponents<MonoBehaviour>())
                for (var t = component.GetType(); t != null; t = t.BaseType)
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SingletonMonoBehaviour<>))
                        t.GetMethod("SingletonInstanceCheck", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { false });
        }

        /// <summary>Takes the managers out of the scene; the rest of the world stays as it was.</summary>
        public void Dispose() => UnityEngine.Object.DestroyImmediate(Managers);
    }

    /// <summary>The servers of the whole test run: the program reads their settings once, when the classes that use them start.</summary>
    public static class LocalServers
    {
        public static UpdateServerHost Download { get; private set; }
        private static AzuriteHost _azurite;
        private static Exception _azuriteMissing;

        /// <summary>
        /// Runs before any test code in the assembly, so the variables are set before the program's
        /// classes first read them.
        /// </summary>
        [ModuleInitializer]
        internal static void Start()
        {
            Download = new UpdateServerHost();
            Environment.SetEnvironmentVariable("RACEHUB_DOWNLOAD_SERVER", Download.Url);
            Environment.SetEnvironmentVariable("RACEHUB_LCD_UPDATE_SERVER", Download.Url + "lcdupdate/");
            // The port and connection string are set even if Azurite fails to start, so the
            // setting is read the same either way.
            int port = AzuriteHost.FreePort();
            Environment.SetEnvironmentVariable("RACEHUB_AZURE_CONNECTION_STRING", AzuriteHost.For(port));
            try { _azurite = new AzuriteHost(port); }
            catch (Exception e) when (e is InvalidOperationException or System.ComponentModel.Win32Exception) { _azuriteMissing = e; } // not installed, or no node
            // The Azurite process is stopped when the test run ends.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => _azurite?.Dispose();
        }

        /// <summary>The blob container that the setting names, up.</summary>
        public static AzuriteHost Azurite()
        {
            // Only tests that ask for the container see the start failure.
            if (_azurite == null) throw _azuriteMissing;
            _azurite.WaitUntilUp();
            return _azurite;
        }
    }
}
