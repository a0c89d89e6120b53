/*
 * A Unity job that converts a copied frame of Unity colors into two-byte display values through
 * the shared index map. It copies those values into the buffer that DoubleBuffer.GetBuffer hands
 * out, stamps a frame number and swaps the buffers. Unless transmission is switched off, it then
 * asks the display service for touch input and sends the image. The job reads and writes static
 * state on MediatorDisplayMaster, and only the input frame belongs to the job.
 */
using Race_Hub_Scripts.Services;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using Mediators.Display;
using Marshal = System.Runtime.InteropServices.Marshal;

namespace QuavaVex.Services.Display
{
    public readonly struct DisplayConversionJob : IJob
    {
        [DeallocateOnJobCompletion] private readonly NativeArray<Color32> _tempBuffer;


        public DisplayConversionJob(NativeArray<Color32> colorBuffer)
        {
            // The TempJob copy lets the caller reuse its array while the job runs, and
            // DeallocateOnJobCompletion frees the copy when the job ends.
            _tempBuffer = new NativeArray<Color32>(colorBuffer, Allocator.TempJob);
        }


        public void Execute()
        {
            // Restarting the shared stopwatch here means Times[2] covers only the color conversion
            // and Times[3] only the copy.
            MediatorDisplayMaster.Stopwatch.Restart(); // Use this for time measurements of parts

            //Convert the unity colors to display colors
            ConverterUtil.ConvertUnityColor32ArrToRgb555ArrWithIndexMap(_tempBuffer,
                MediatorDisplayMaster.ConvertedColors, MediatorDisplayMaster.IndexMap);
            MediatorDisplayMaster.Times[2] =
                MediatorDisplayMaster.GetStopwatchMillisecondsAndRestart(MediatorDisplayMaster.Stopwatch);

            //no bit shift or color flip needed STM DataView is BGR ordered

            var buffer1 = MediatorDisplayMaster.DoubleBuffer.GetBuffer();
            // Two bytes are copied per converted entry, so 76800 entries copy 153600 bytes.
            Marshal.Copy(Marshal.UnsafeAddrOfPinnedArrayElement(MediatorDisplayMaster.ConvertedColors, 0),
                buffer1.GetBuffer(), 0,
                MediatorDisplayMaster.ConvertedColors.Length * 2);
            MediatorDisplayMaster.Times[3] =
                MediatorDisplayMaster.GetStopwatchMillisecondsAndRestart(MediatorDisplayMaster.Stopwatch);

            // The post-increment stores the current count in the buffer and advances the shared
            // counter, so 41 is stored and the counter becomes 42, before the swap.
            buffer1.FrameCount = MediatorDisplayMaster.FrameCount++;
            MediatorDisplayMaster.DoubleBuffer.SwapBuffer();

            MediatorDisplayMaster.TimeLastImageProcessed = System.DateTime.Now;

            if (!MediatorDisplayMaster.GetNoImageTransmission())
            {
                MediatorDisplayMaster.RenroTorDisplay?.DisplayCommunicationService?
                    .GetDisplayTouchInputWithAction(true);
                MediatorDisplayMaster.RenroTorDisplay?.DisplayCommunicationService?
                    .SendImageToDisplayWithAction();
            }


            if (MediatorDisplayMaster.GetLogImagePrepTimes())
            {
                ErrorInformer.AddMessage(
                    "Image conversion times: " +
                    string.Format("Convert colors: {0} | ", MediatorDisplayMaster.Times[2]) +
                    string.Format("Bit shift: {0} | ", MediatorDisplayMaster.Times[3]) +
                    string.Format("Transmit time last: {0}", MediatorDisplayMaster.transmitTimeLastImage));
            }

            //Reset for one time testing purposes
            MediatorDisplayMaster.SetTestDisplayRenderTransmissionOnce(false);
        }
    }
}
