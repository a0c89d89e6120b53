/*
 * Drives one red-flag LED colour priority through GlobalSimData. With the test sim connected and
 * the red flag set, GetDataAndCheckIfActive makes it active at level 200 with its red colour.
 * After a frame and the flag cleared, it turns inactive. The finally block restores the connection
 * and sim and resets the engine for later tests in the Engine collection.
 */
using Mediators.LedRendering;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.UI
{
    // An LED colour priority bound to a flag lights with its colour while the game shows the flag, and not after.
    [Collection("Engine")]
    public class LedFlagPriorityTests
    {
        [Fact]
        public void TheRedFlagPriorityIsActiveWithItsColourWhileTheGameShowsTheRedFlag()
        {
            DisplayLayoutElementTextTests.GameDataScene();
            var red = new LedColorPriorityHandler { overrideColorStyle = true, color = Color.red };
            // With TweenType.NONE the assertion expects GetColor(0f) to give the full red colour,
            // not a scaled one.
            red.SetTweenDataHandler(new PrioritizedTweenDataHandler
            {
                dataPriorityType = DataPriorityType.GameData, identifierGameData = GameDataIdentifier.Flag_RED,
                priorityLevel = 200, tweenType = TweenType.NONE
            });

            // The sim and connection state are set before any flag is read, and finally undoes
            // both in reverse order.
            GlobalData.SimRunning = Sim_ID.Test;
            GlobalData.SetConnectionState(ConnectionState.Connected);
            try
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, true);
                red.GetDataAndCheckIfActive();
                Assert.True(red.IsActive);
                Assert.Equal(200, red.PriorityLevel);
                Assert.Equal(Color.red, red.GetColor(0f));

                EngineHost.Frame(); // the frame ends, the game's next data comes
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, false);
                red.GetDataAndCheckIfActive();
                Assert.False(red.IsActive);
            }
            finally
            {
                GlobalData.SetConnectionState(ConnectionState.Off);
                GlobalData.SimRunning = Sim_ID.None;
                EngineHost.Reset();
            }
        }
    }
}
