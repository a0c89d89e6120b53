using System;
using System.IO;
using RaceHub.Start;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace RaceHub.Tests.Start
{
    // The engine stand-in holds one world: tests that run it share this collection and run alone.
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection : ICollectionFixture<StartFixture> { }

    /// <summary>Boots the program once, in folders of its own, and runs it until the main scene is up.</summary>
    public sealed class StartFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "racehub-start-" + Guid.NewGuid().ToString("N"));
        private readonly string _home = Environment.GetEnvironmentVariable("HOME");

        public StartFixture()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Folder);
            EngineHost.DataFolder = Folder;
            RaceHubStart.Boot();
            for (int i = 0; i < 30 && SceneManager.GetActiveScene().name != RaceHubStart.MainSceneName; i++) EngineHost.Frame();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Environment.SetEnvironmentVariable("HOME", _home);
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
