using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Mediators.LedRendering;
using RaceHub.Start;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace RaceHub.Tests.Start
{
    [Collection("Engine")]
    public class StartTests
    {
        private readonly StartFixture _fixture;

        public StartTests(StartFixture fixture) => _fixture = fixture;

        // A value that the start cannot read ends it before the boot, with a line naming the argument and what it takes.
        [Fact]
        public void AnArgumentThatCannotBeReadEndsTheStartWithItsLine()
        {
            // Console.Error is process-wide. It is restored in the finally block, even when Main
            // throws.
            var error = new StringWriter();
            TextWriter before = Console.Error;
            Console.SetError(error);
            try
            {
                // Main returns 2 before any boot, so the engine state of the other tests is
                // untouched.
                Assert.Equal(2, RaceHubStart.Main(new[] { "--seconds", "abc" }));
            }
            finally
            {
                Console.SetError(before);
            }
            // The exact text matters: a change in wording or spacing fails this test.
            Assert.Contains("RaceHub: cannot read --seconds abc: it takes a number of seconds", error.ToString());
        }

        // A second start while RaceHub runs (here, booted in this process) quits in the boot scene with the program's warning, as a
        // quit ends: no exception and the exit code of a quit.
        [Fact]
        public void ASecondStartWhileOneRunsQuitsWithItsWarning()
        {
            _fixture.BootToMainScene();
            // This starts a separate process, so only its streams and exit code can be checked.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            // ArgumentList passes each argument as it is, with no quoting to get wrong.
            foreach (var arg in new[] { typeof(RaceHubStart).Assembly.Location, "--frames", "5" }) start.ArgumentList.Add(arg);
            using var second = Process.Start(start);
            // Standard error is read asynchronously while standard output is read to the end.
            // Reading both synchronously could block for good once the child fills the error pipe.
            var error = second.StandardError.ReadToEndAsync();
            string output = second.StandardOutput.ReadToEnd();
            // There is no timeout: a second start that never exits hangs this test.
            second.WaitForExit();

            Assert.Contains("RaceHub is already running", output);
            Assert.DoesNotContain("Exception", output + error.Result);
            // 0 is the exit code of a quit. A crash or the unreadable-argument path would give
            // another code.
            Assert.Equal(0, second.ExitCode);
        }

        [Fact]
        public void BootSceneBringsUpTheMainSceneAndTheBootResolutionChangeEnds()
        {
            _fixture.BootToMainScene();
            Assert.Equal(RaceHubStart.MainSceneName, SceneManager.GetActiveScene().name);
            Assert.Null(UnityEngine.Object.FindObjectOfType<BootUpUI>());
            // The resolution change of the boot needs a few more frames to end.
            EngineHost.Step(3);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ResolutionChangeUtil>());
            Assert.False(ResolutionChangeUtil.resolutionChangeHappening);
        }

        // The main scene's first frames: the services start in their order, the settings file is written from the scene's
        // settings, the main thread is known and the version label is filled.
        [Fact]
        public void TheMainSceneManagersComeUpInTheFirstFrames()
        {
            string settingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Calvelin RenroTor", "RaceHub", "Settings", "RaceHub Settings.json");
            // File.Delete does not throw for a missing file. Deleting it first means only this
            // boot can have written it.
            File.Delete(settingsFile);
            // This static flag survives earlier boots. Left true, the check below would pass
            // without this boot starting the services.
            ServiceStartupManager.ServicesStarted = false;
            _fixture.BootToMainScene();
            EngineHost.Step(2);

            Assert.True(ServiceStartupManager.ServicesStarted);
            Assert.True(File.Exists(settingsFile));
            Assert.True(ThreadService.IsCallerMainThread(true));
            Assert.Contains(Application.version, UnityEngine.Object.FindObjectOfType<GetSWVersion>().versionLabel.text);
            // the LED master with its sub-panels, the LED effect service and the profile managers: idle, with the idle effect
            // of the default settings (off)
            Assert.True(LedMediatorMaster.isRunning);
            Assert.Equal(LedMediatorState.IdleNoEffects, LedMediatorMaster.MediatorStateCurrent);
        }

        // A closed window: the quit manager puts the quit off for its quit actions, the LED master turns to its quitting state
        // (the devices' last colours), and the quit actions go on past the LED master to the end of the session (DebugManager).
        [Fact]
        public void TheProgramQuitsThroughItsQuitActions()
        {
            _fixture.BootToMainScene();
            EngineHost.Step(3);
            var exceptions = new List<string>();
            Application.LogCallback log = (condition, trace, type) => { if (type == LogType.Exception) exceptions.Add(condition + trace); };
            Application.logMessageReceived += log;
            try
            {
                Application.Quit();
                // Right after Application.Quit the engine has not been asked to quit: the quit
                // manager holds it back for its quit actions.
                Assert.False(EngineHost.QuitRequested);
                EngineHost.Step(2);

                Assert.True(ApplicationQuitManager.IsQuitting);
                Assert.Equal(LedMediatorState.Quitting, LedMediatorMaster.MediatorStateCurrent);
                Assert.False(DebugManager.IsPlaying);
                // Only exceptions naming ApplicationQuitManager fail the test. Others from the
                // quit actions are allowed.
                Assert.DoesNotContain(exceptions, e => e.Contains(nameof(ApplicationQuitManager)));
            }
            finally
            {
                Application.logMessageReceived -= log;
                // This runs even when an assertion fails, so later tests boot in a process that
                // has not quit.
                _fixture.NotQuitting();
            }
        }

        // StartUpHandler follows the "start with Windows" setting: a change through SettingsManager reaches it on the main thread.
        // Off Windows the registry it writes the start entry to is null, so the path ends there, at StartWithWindowsState.
        [Fact]
        public void AStartWithWindowsChangeReachesStartUpHandler()
        {
            _fixture.BootToMainScene();
            EngineHost.Step(3);
            var exceptions = new List<string>();
            Application.LogCallback log = (condition, trace, type) => { if (type == LogType.Exception) exceptions.Add(trace); };
            Application.logMessageReceived += log;
            try
            {
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.StartWithWindows, true);
                // One frame carries the change over to the main thread.
                EngineHost.Frame();
            }
            finally { Application.logMessageReceived -= log; }

            Assert.True(SettingsManager.GetBoolSetting(RaceHubSettingsBool.StartWithWindows));
            // The exception is expected here. Its trace is what proves the change went through
            // SettingChanged to StartWithWindowsState.
            Assert.Contains(exceptions, trace => trace.Contains("StartUpHandler.StartWithWindowsState") && trace.Contains("StartUpHandler.SettingChanged"));
        }
    }
}
