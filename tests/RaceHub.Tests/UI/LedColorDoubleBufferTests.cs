using System.Collections.Generic;
using Mediators.LedRendering;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.UI
{
    // The LED mediator writes a frame's colours into one buffer while the device's sending thread sends the other: a frame
    // that ends while the other buffer is still being sent is written over in place, and the sent colours stay as they were.
    public class LedColorDoubleBufferTests
    {
        [Fact]
        public void AFrameEndingWhileTheLastIsBeingSentDoesNotTouchTheSentColours()
        {
            // A single LED, so index 0 is the only colour written and checked.
            var buffers = new LedColorDoubleBuffer(new List<HIO_LED> { new HIO_LED(0f, Vector3.zero, 0, true, 1f) });

            buffers.SetColorInfo(0, Color.red, 150);
            buffers.SwapBuffer(); // the frame ends
            LedColorBuffer sending = buffers.GetBufferForTransmission(); // the sending thread takes it

            buffers.SetColorInfo(0, Color.green, 150);
            // The red buffer is still marked as being sent, so this frame's green is written over
            // in place by the blue below.
            buffers.SwapBuffer(); // the next frame ends while the red one is still being sent
            buffers.SetColorInfo(0, Color.blue, 200);
            Assert.Equal(Color.red, sending.GetBuffer()[0].Color);
            // The priority is the one last written (200), not the 150 of the overwritten green.
            Assert.Equal(200, buffers.GetLedColorPriority(0));

            // Clearing the flag is the sending thread's release; only after it does a swap hand
            // over the written buffer.
            sending.isBeingTransmitted = false; // sent
            buffers.SwapBuffer();
            LedColorBuffer next = buffers.GetBufferForTransmission();
            Assert.Equal(Color.blue, next.GetBuffer()[0].Color);
            // A swap does not clear colours: the writing buffer still holds the red it was sent
            // with until the next frame writes it.
            Assert.Equal(Color.red, buffers.GetBuffer().GetBuffer()[0].Color); // the next frame writes into the sent one
        }
    }
}
