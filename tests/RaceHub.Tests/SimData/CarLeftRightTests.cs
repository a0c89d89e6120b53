using System.Collections.Generic;
using Race_Hub_Scripts.Services.Helpers;
using Xunit;

namespace RaceHub.Tests.SimData
{
    /// <summary>
    /// The car left / car right LEDs that the F1, pCARS, AMS2, rFactor, rF2/LMU, PMR, ACC and ACEVO readers light:
    /// CoordinateSystem turns an opponent's car into the player's frame (his heading, the player's heading) and
    /// checks it against the areas beside the player's car, on the same level only.
    /// </summary>
    [Collection("GlobalSimData")]
    public class CarLeftRightTests
    {
        [Theory]
        [InlineData(0f, -3f, 0f, 0f, true, false)]   // beside, on the left
        [InlineData(0f, 3f, 0f, 0f, false, true)]    // beside, on the right
        [InlineData(0f, 0f, 8f, 0f, false, false)]   // ahead
        [InlineData(90f, 0f, 3f, 0f, false, true)]   // the player turned a quarter: the spot ahead in the world is on his right
        [InlineData(0f, -3f, 0f, 5f, false, false)]  // on a bridge above
        public void AnOpponentBesideThePlayersCarLightsThatSide(float playerAngle, float x, float y, float z, bool left, bool right)
        {
            // Set before every case, so the check uses the car dimensions and not anything another
            // test left.
            CoordinateSystem.SetCarDimensions();
            var player = new CoordinateSystem.CarCoordinates(10f, 20f, 1f, playerAngle);
            // The opponent is made without a heading; only its offset from the player at (10, 20,
            // 1) varies.
            var opponents = new List<CoordinateSystem.CarCoordinates> { new CoordinateSystem.CarCoordinates(10f + x, 20f + y, 1f + z) };

            bool[] sides = CoordinateSystem.CheckCarLeftAndRight(player, opponents);

            // The result holds left first, then right.
            Assert.Equal(new[] { left, right }, sides);
        }
    }
}
