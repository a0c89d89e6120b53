using RaceHub.Start;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace RaceHub.Tests.Start
{
    [Collection("Engine")]
    public class StartTests
    {
        [Fact]
        public void BootSceneBringsUpTheMainSceneAndTheBootResolutionChangeEnds()
        {
            Assert.Equal(RaceHubStart.MainSceneName, SceneManager.GetActiveScene().name);
            Assert.Null(Object.FindObjectOfType<BootUpUI>());
            EngineHost.Step(3);
            Assert.NotNull(Object.FindObjectOfType<ResolutionChangeUtil>());
            Assert.False(ResolutionChangeUtil.resolutionChangeHappening);
        }
    }
}
