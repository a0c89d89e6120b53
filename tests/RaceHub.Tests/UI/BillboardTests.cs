using UI;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.UI
{
    // A billboard turns to the camera but for the axes it locks, which keep their angles in the space it works in.
    [Collection("Engine")]
    public class BillboardTests
    {
        private static Billboard Under(Transform parent, bool useLocalSpace)
        {
            var billboard = new GameObject("Billboard").AddComponent<Billboard>();
            billboard.transform.SetParent(parent, false);
            billboard.cam = new GameObject("Camera").transform;
            billboard.cam.position = new Vector3(0, 1, 1);
            billboard.lockY = true;
            billboard.UseLocalSpace = useLocalSpace;
            return billboard;
        }

        [Fact]
        public void ALockedAxisKeepsItsWorldAngleUnderATurnedParent()
        {
            var parent = new GameObject("Parent").transform;
            parent.rotation = Quaternion.Euler(0, 90, 0);
            var billboard = Under(parent, false);

            EngineHost.Frame();

            Assert.Equal(90f, billboard.transform.eulerAngles.y, 2);
            Assert.Equal(315f, billboard.transform.eulerAngles.x, 2); // pitched up to the camera
        }

        [Fact]
        public void InLocalSpaceALockedAxisKeepsItsLocalAngleUnderATurnedParent()
        {
            var parent = new GameObject("Parent").transform;
            parent.rotation = Quaternion.Euler(0, 90, 0);
            var billboard = Under(parent, true);

            EngineHost.Frame();

            Assert.Equal(0f, billboard.transform.localEulerAngles.y, 2);
            Assert.Equal(315f, billboard.transform.localEulerAngles.x, 2);
        }

        // A smooth move on both axes to a destination in depth (a world-space canvas) ends there, at its depth too.
        [Fact]
        public void ASmoothMoveOnBothAxesEndsAtADestinationInDepth()
        {
            var move = new GameObject("SmoothMove").AddComponent<UISmoothMove>();
            var destination = (RectTransform)new GameObject("Destination").transform;
            destination.position = new Vector3(4, 2, 3);
            var moved = (RectTransform)new GameObject("Moved").transform;
            move.SetObjectToMove(moved);
            move.SetDestination(destination);

            Assert.True(Devices.DeviceFixture.RunUntil(() => !move.enabled, 3f));
            Assert.Equal(new Vector3(4, 2, 3), moved.position);
        }
    }
}
