/*
 * Replays a recorded telemetry session from a zip archive as if it were arriving live. Start picks
 * a frame rate from the sim ID, extracts the archive to a PLayBackFolder beside it, and indexes
 * the first .bin file into FrameOffsetList as a sequence of 4-byte length-prefixed frames. A
 * BackgroundWorker then reads the frames in order and hands each one to Receive.AddData, paced by
 * Delta and held back while Receive holds more than 60 items, and it marks the connection as
 * connected. Stop cancels the worker, blocks on workerDone until DoWorkHandler exits, then deletes
 * the extracted folder and resets state. When the worker ends, GlobalData.StopUDPPlayBack is
 * called.
 */
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using UnityEngine;
     
namespace Assets.Race_Hub_Scripts.Services.SimData.Tools
{
    public static class PlaybackUDP
    {
        private static string ZipFilePath = "";
        private static string BinFile = "";
        private static string PLayBackFolder = "";
        private static BackgroundWorker worker;
        /// <summary>
        /// Signalled while no worker runs: it starts set, so Stop does not block before the first
        /// Start; it is reset just before the worker starts and set again in DoWorkHandler's
        /// finally.
        /// </summary>
        private static ManualResetEvent workerDone = new ManualResetEvent(true);
        private static int CurrentFrame = 0;
        private static double FPS = 60;
        /// <summary>
        /// Milliseconds between frames; recomputed from FPS each time the worker starts.
        /// </summary>
        private static int Delta = (int)16.666666666666668;

        private static bool isPaused = false;
        /// <summary>
        /// One entry per frame in BinFile: Offset is where the payload starts, just past its 4-byte
        /// length prefix, and Size is the payload length.
        /// </summary>
        private static List<FrameProperty> FrameOffsetList = new List<FrameProperty>();


        private struct FrameProperty
        {
            public int Offset;
            public int Size;
        }

        // Stop the playback
        public static void Stop()
        {
            // Waiting on workerDone first means the worker's FileStream on BinFile is already
            // closed when the folder is deleted below.
            if (worker != null)
            {
                worker.CancelAsync();
                workerDone.WaitOne();
            }
            stopWatch?.Stop(); // Stop the stopwatch
            stopWatch = null; // Dispose of the stopwatch object

            ZipFilePath = "";
            BinFile = "";
            if (System.IO.Directory.Exists(PLayBackFolder))
            {
                System.IO.Directory.Delete(PLayBackFolder, true);
            }
            PLayBackFolder = "";
            FrameOffsetList = new List<FrameProperty>();
            isPaused = false;
        }

        // returns ID for sim from a zip of a movia recording
        public static Sim_ID Start(Sim_ID sim_ID, string recordFilePath)
        {
            // Sim IDs from the base port value up to 34 above it replay at 180 frames per second,
            // one other sim at 1000, and all others at 60; the ID is returned unchanged on success
            // and None on failure.
            if (sim_ID >= Sim_ID.RFactor2_Base_Port && sim_ID <= Sim_ID.RFactor2_Base_Port + 34) // 3013 -> 3047
            {
                FPS = 180;
            }
            else if (sim_ID == Sim_ID.PMR)
            {
                FPS = 1000;
            }
            else
            {
                FPS = 60;
            }

            try
            {
                ZipFilePath = recordFilePath;
                if (!System.IO.File.Exists(ZipFilePath))
                    return Sim_ID.None;
                PLayBackFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ZipFilePath), "PLayBackFolder");
                // Any earlier extraction is removed first, because ExtractToDirectory throws when
                // a target file already exists.
                if (System.IO.Directory.Exists(PLayBackFolder))
                {
                    System.IO.Directory.Delete(PLayBackFolder, true);
                }
                ZipFile.ExtractToDirectory(ZipFilePath, PLayBackFolder);
                // Only the first .bin file found is played; if there is none, the index throws and
                // the outer catch returns None.
                BinFile = Directory.GetFiles(PLayBackFolder, "*.bin")[0];
                FrameOffsetList = new List<FrameProperty>();
                byte[] bytes = new byte[4];
                FrameProperty frameProperty = new FrameProperty();
                int BytesRead = 0;
                // frameProperty starts zeroed, so scanning begins at offset 0.
                int CurretOffset = frameProperty.Offset + frameProperty.Size;
                using (FileStream fs = System.IO.File.Open(BinFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Each frame is a 4-byte size followed by that many bytes: a size of 100 at
                    // offset 0 gives Offset 4 and Size 100, and the next size is read at 104.
                    // Scanning stops at a short read or when a payload would run past the end of
                    // the file, so a truncated last frame is dropped.
                    while (CurretOffset + 4 < fs.Length)
                    {
                        try
                        {
                            fs.Position = CurretOffset;
                            BytesRead = fs.Read(bytes, 0, bytes.Length);
                            if (BytesRead != bytes.Length)
                                break;
                            frameProperty = new FrameProperty();
                            frameProperty.Offset = CurretOffset + BytesRead;
                            frameProperty.Size = BitConverter.ToInt32(bytes, 0);
                            CurretOffset = frameProperty.Offset + frameProperty.Size;
                            if (CurretOffset > fs.Length)
                                break;
                            FrameOffsetList.Add(frameProperty);
                        }
                        catch (Exception ex)
                        {
                            ErrorInformer.AddMessage("PlaybackUDP.Start: " + ex.Message);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BinFile = "";
                FrameOffsetList = new List<FrameProperty>();
                ErrorInformer.AddMessage("PlaybackUDP.Start: " + ex.Message);
                return Sim_ID.None;
            }
            CurrentFrame = 0;

            worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoWorkHandler);
            worker.RunWorkerCompleted +=new RunWorkerCompletedEventHandler(WorkCompletedHandler);
            worker.WorkerSupportsCancellation = true;
            workerDone.Reset();
            worker.RunWorkerAsync();

            ErrorInformer.AddMessage("PlaybackUDP.Start: Started");
            return sim_ID;
        }

        private static Stopwatch stopWatch = null;


        // handlers worker for doing the backrground
        private static void DoWorkHandler(object sender, DoWorkEventArgs e)
        {
            // Milliseconds is only the millisecond component of the interval; at 1000 frames per
            // second it gives 1.
            Delta = TimeSpan.FromSeconds(1.0 / FPS).Milliseconds;

            long lastUpdate = 0;

            stopWatch = new Stopwatch();
            stopWatch.Start();

            try
            {
                using (FileStream fs = File.Open(BinFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    while (!worker.CancellationPending)
                    {
                        // While paused the loop polls every 200 ms; lastUpdate is not advanced, so
                        // the next frame goes out as soon as the pause ends.
                        if (isPaused)
                        {
                            System.Threading.Thread.Sleep(200);
                            continue;
                        }

                        // if the receive buffer holds more than 60 frames, wait for it to drain
                        if (Receive.GetReceiveCount() > 60)
                        {
                            System.Threading.Thread.Sleep(1);
                            continue;
                        }

                        // Delta is the target time per frame
                        if (Delta > stopWatch.ElapsedMilliseconds - lastUpdate)
                        {
                            System.Threading.Thread.Sleep(1);
                            continue;
                        }
                        try
                        {
                            // the current frame is out of bounds
                            if (CurrentFrame >= FrameOffsetList.Count)
                                break;

                            // read the frame data from the recording
                            fs.Position = FrameOffsetList[CurrentFrame].Offset;
                            byte[] data = new byte[FrameOffsetList[CurrentFrame].Size];
                            // A short read ends the loop, as does reaching the end of
                            // FrameOffsetList above; either way the worker completes and
                            // WorkCompletedHandler runs.
                            if (fs.Read(data, 0, data.Length) != data.Length)
                                break;

                            Receive.AddData(data);

                            // The state is set on the first frame and again whenever it has been
                            // changed elsewhere during playback.
                            if (GlobalData.ConnectionInfo != ConnectionState.Connected)
                            {
                                GlobalData.SetConnectionState(ConnectionState.Connected);

                            }

                            CurrentFrame++;
                            lastUpdate = stopWatch.ElapsedMilliseconds;
                        }
                        catch (Exception)
                        {
                            // An exception on one frame ends playback instead of skipping that
                            // frame.
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Set in finally so that Stop's WaitOne returns however the loop exits.
                workerDone.Set();
            }
        } // DoWorkHandler

        // Stop the playback
        private static void WorkCompletedHandler(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs when DoWorkHandler returns, whether after the last frame, after an error or
            // after a cancel from Stop.
            GlobalData.StopUDPPlayBack();
        }
    }
}
