using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Race_Hub_Scripts.Services.SimData;
using RaceHub.Start;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace RaceHub.Tests.Start
{
    // The engine stand-in holds one world: tests that run it share this collection and run alone.
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection : ICollectionFixture<StartFixture> { }

    /// <summary>A home of the program's own (engine folders, documents) for the tests that boot it.</summary>
    public sealed class StartFixture : IDisposable
    {
        /// <summary>
        /// A fresh folder per fixture, so documents and settings left by another run are never
        /// read; Dispose deletes it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "racehub-start-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read once, when the fixture is made, so that Dispose can put back the HOME the test run
        /// started with.
        /// </summary>
        private readonly string _home = Environment.GetEnvironmentVariable("HOME");

        public StartFixture()
        {
            // The Documents folder exists before HOME points here, so the program's document paths
            // resolve under this folder from the first boot.
            Directory.CreateDirectory(Path.Combine(Folder, "Documents"));
            // HOME is process-wide. This is one reason the Engine collection runs its tests alone.
            Environment.SetEnvironmentVariable("HOME", Folder);
            EngineHost.DataFolder = Folder;
        }

        /// <summary>Boots the program as a new process does and runs it until the main scene is up. The scene singletons
        /// of an earlier boot in this process are static: the main scene's SingletonManager is handed a look-up that points
        /// them at this scene's objects (as their static constructors have it do in a new process), and the settings event
        /// loses the handlers of the destroyed objects.</summary>
        public void BootToMainScene()
        {
            EngineHost.Reset();
            // the program's process has no synchronization context (the engine stand-in sets none): the continuations of
            // its awaits run on the thread pool, not on xunit's context, which would wait for them
            SynchronizationContext.SetSynchronizationContext(null);
            // This is a private static event, found by name. Renaming it breaks this line.
            // Clearing it drops the handlers of objects destroyed by an earlier boot.
            typeof(SettingsManager).GetField(nameof(SettingsManager.RaceHubSettingChangedEvent), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // This is registered before Boot so that the main scene's SingletonManager runs it.
            // The label only names the action.
            SingletonManager.AddToSingletonActions(_ => PointSingletonsAtScene(), "scene singletons of this boot");
            RaceHubStart.Boot();
            // The loop runs at most 60 frames. If the main scene never becomes active it ends
            // quietly, and the caller's assertions fail.
            for (int i = 0; i < 60 && SceneManager.GetActiveScene().name != RaceHubStart.MainSceneName; i++) EngineHost.Frame();
        }

        /// <summary>Ends a quit that a test started: the player stops (with the quit's coroutines) and the quit manager's
        /// quitting state goes back to that of a process that has not quit.</summary>
        public void NotQuitting()
        {
            EngineHost.Reset();
            // This sets the static property through reflection. Without it, the next boot starts
            // in a process that is still quitting.
            typeof(ApplicationQuitManager).GetProperty(nameof(ApplicationQuitManager.IsQuitting)).SetValue(null, false);
        }

        private static void PointSingletonsAtScene()
        {
            foreach (var type in typeof(RaceHubStart).Assembly.GetTypes())
            {
                var singleton = type.BaseType;
                // Only direct subclasses of a closed SingletonMonoBehaviour<T> count. Deeper
                // subclasses and open generic types are skipped.
                if (singleton == null || !singleton.IsGenericType || singleton.GetGenericTypeDefinition() != typeof(SingletonMonoBehaviour<>) || singleton.ContainsGenericParameters) continue;
                var found = UnityEngine.Object.FindObjectOfType(singleton.GetGenericArguments()[0]);
                // A singleton with no object in this scene keeps the instance it had before.
                if (found == null) continue;
                // Each closed SingletonMonoBehaviour<T> has its own static Instance, so it is set
                // once per type.
                singleton.GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, found);
                // found: the actions that waited for the instance run (as SingletonInstanceCheck has them when it finds it)
                singleton.GetField("readyToRunActionsToRunWhenInstanced", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
            }
        }

        /// <summary>The main scene's GameDataManager starts SimConnect and stops it on quit, which leaves SimConnect answering
        /// that no sim runs; the telemetry tests that run after these read a game as a process that never started SimConnect
        /// does. Once its sim watcher has ended, SimConnect is put back as it was before it started.</summary>
        private static void SimConnectAsNeverStarted()
        {
            const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;
            // These private static fields are found by name. Renaming them breaks the teardown.
            var worker = (BackgroundWorker)typeof(SimConnect).GetField("bkgrdWorkerCheckSimRunning", Static).GetValue(null);
            using var ended = new ManualResetEventSlim();
            RunWorkerCompletedEventHandler onEnded = (_, _) => ended.Set(); // after SimConnect's own handler, which restarts it unless stopped
            worker.RunWorkerCompleted += onEnded;
            // The wait is at most 3 s. After the timeout, the reset below goes ahead anyway.
            if (worker.IsBusy) ended.Wait(TimeSpan.FromSeconds(3));
            else Thread.Sleep(50);
            // The handler is removed before the using disposes the event, so a later completion
            // never calls Set on a disposed ManualResetEventSlim.
            worker.RunWorkerCompleted -= onEnded;
            typeof(SimConnect).GetField("stopBkgdWorker", Static).SetValue(null, false);
        }

        public void Dispose()
        {
            EngineHost.Reset();
            SimConnectAsNeverStarted();
            Environment.SetEnvironmentVariable("HOME", _home);
            // Only IOException is ignored, such as a file still held open. Other exceptions fail
            // the teardown.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
