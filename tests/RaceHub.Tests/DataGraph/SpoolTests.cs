/*
 * Tests for spooling, where a `DataRecorder` built with a folder mirrors its session to disk in
 * the files `manifest.txt` and `chunk_NNNNNN.bin`. A later recorder on the same folder can rebuild
 * that session with `TryRecover`: headers, stream options, samples and markers come back, and the
 * recorder stays Idle. The tests cover when recovery is refused, and how damaged chunk files and
 * invalid manifests are handled. They also check that `Clear` resets the spool, and that a folder
 * that cannot be written still lets recording continue in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Race_Hub_Scripts.DataGraph;
using Xunit;

namespace RaceHub.Tests.DataGraph
{
    [Collection("DataGraph")]
    public class SpoolTests
    {
        /// <summary>
        /// The first recorder is left undisposed until `finally`, standing in for a session cut off
        /// mid-run. The second recorder reads its spool while it is still open.
        /// </summary>
        [Fact]
        public void A_session_left_undisposed_is_recovered_from_its_spool()
        {
            using var temp = new TempFolder();
            string dir = temp["spool"];
            var crashed = new DataRecorder(dir);
            try
            {
                crashed.StartRecording();
                crashed.SetHeader("Track", "Spa");
                StreamHandle s = crashed.AddStream("Car/speed", new StreamOptions
                {
                    Unit = "km/h", Kind = StreamValueKind.Int, YAxis = YAxisMode.Own, Color = new StreamColor(1f, 0.5f, 0f),
                });
                s.Push(1d, 100);
                s.Push(6d, 120);
                crashed.AddMarker(2d, "pit", "race");
                // `Flush` writes the manifest and chunk files. This data produces two chunks,
                // numbered from 000000.
                crashed.Flush();
                Assert.True(File.Exists(Path.Combine(dir, "manifest.txt")));
                Assert.True(File.Exists(Path.Combine(dir, "chunk_000000.bin")));
                Assert.True(File.Exists(Path.Combine(dir, "chunk_000001.bin")));

                using var next = new DataRecorder(dir);
                Assert.True(next.TryRecover());
                Assert.True(next.IsRecovered);
                Assert.Equal(RecorderState.Idle, next.State);
                // The recovered session keeps the crashed one's start time and is marked as
                // recorded data, not live.
                Assert.Equal((DataOrigin.Recorded, crashed.StartedUtc), (next.Origin, next.StartedUtc));
                Assert.Equal(new[] { new KeyValuePair<string, string>("Track", "Spa") }, next.GetHeaders());
                StreamHandle back = Assert.Single(next.Streams);
                Assert.Equal(("Car/speed", "1=100 6=120"), (back.Name, Kit.Text(Kit.All(back))));
                // Unit, value kind, Y axis and color all come back from the manifest along with
                // the name.
                Assert.Equal(("km/h", StreamValueKind.Int, YAxisMode.Own), (back.Options.Unit, back.Options.Kind, back.Options.YAxis));
                Assert.Equal(0.5f, back.Options.Color.Value.g);
                var markers = new List<Marker>();
                next.GetMarkers(double.MinValue, double.MaxValue, markers);
                Assert.Equal(("pit", "race", 2d), (markers[0].Label, markers[0].Category, markers[0].T));
            }
            finally
            {
                crashed.Dispose();
            }
        }

        [Fact]
        public void TryRecover_refuses_without_a_spool_while_recording_and_without_a_manifest()
        {
            using var temp = new TempFolder();
            // Without a spool folder there is nothing to recover.
            using (var noSpool = new DataRecorder())
                Assert.False(noSpool.TryRecover());
            using var rec = new DataRecorder(temp["spool"]);
            // The folder has no manifest yet.
            Assert.False(rec.TryRecover());
            rec.StartRecording();
            rec.Flush();
            // After `StartRecording` and `Flush` a manifest exists, but recovery is still refused
            // while recording.
            Assert.False(rec.TryRecover());
        }

        [Fact]
        public void A_manifest_that_is_not_one_recovers_nothing()
        {
            using var temp = new TempFolder();
            using var log = new LogCapture();
            Directory.CreateDirectory(temp["spool"]);
            // A manifest with invalid content makes recovery fail and logs the folder's path.
            File.WriteAllText(Path.Combine(temp["spool"], "manifest.txt"), "hello\n");
            using var rec = new DataRecorder(temp["spool"]);
            Assert.False(rec.TryRecover());
            Assert.Contains("manifest in '" + temp["spool"] + "' is not valid", log.Text);
        }

        [Fact]
        public void Recovery_keeps_the_records_before_a_torn_or_unknown_record()
        {
            using var temp = new TempFolder();
            using var log = new LogCapture();
            string dir = temp["spool"];
            using (var rec = new DataRecorder(dir))
            {
                rec.StartRecording();
                StreamHandle s = rec.AddStream("s");
                s.Push(1d, 1f);
                rec.AddMarker(2d, "m");
                s.Push(6d, 6f);
            }
            // The recorder is disposed before this point, so the bytes appended here come after
            // complete records.
            using (var chunk0 = new FileStream(Path.Combine(dir, "chunk_000000.bin"), FileMode.Append))
                chunk0.Write(new byte[] { 1, 0, 0, 0 }); // a sample record cut short by the crash
            using (var chunk1 = new FileStream(Path.Combine(dir, "chunk_000001.bin"), FileMode.Append))
            {
                // An unknown record type, 9, stops the read of chunk 1. The record with time 7
                // written after it is lost, so the data ends at 6.
                chunk1.WriteByte(9);
                chunk1.WriteByte(1); chunk1.Write(new byte[2]); chunk1.Write(BitConverter.GetBytes(7d)); chunk1.Write(BitConverter.GetBytes(7f));
            }

            using var next = new DataRecorder(dir);
            Assert.True(next.TryRecover());
            // The records before the damage are kept: the sample at 1 and the marker, the sample
            // at 6, and the data range from 1 to 6.
            Assert.Equal("1=1 6=6", Kit.Text(Kit.All(next.Streams[0])));
            Assert.True(next.TryGetDataRange(out double first, out double last));
            Assert.Equal((1d, 6d), (first, last));
            Assert.Contains("Unknown spool record type 9", log.Text);
        }

        [Fact]
        public void Clear_empties_the_spool_too()
        {
            using var temp = new TempFolder();
            string dir = temp["spool"];
            using (var rec = new DataRecorder(dir))
            {
                rec.StartRecording();
                StreamHandle s = rec.AddStream("s");
                s.Push(1d, 1f);
                rec.Flush();
                // After `Clear` the spool keeps only later pushes, so the sample at 1 is gone from
                // the recovered stream.
                rec.Clear();
                s.Push(2d, 2f);
            }
            using var next = new DataRecorder(dir);
            Assert.True(next.TryRecover());
            Assert.Equal("2=2", Kit.Text(Kit.All(next.Streams[0])));
        }

        [Fact]
        public void When_the_spool_cannot_be_written_recording_carries_on_in_memory()
        {
            using var temp = new TempFolder();
            using var log = new LogCapture();
            string notADirectory = temp["file"];
            File.WriteAllText(notADirectory, "x");
            // The spool path is an existing file, so spooling fails. The recorder logs this once
            // and keeps the sample in memory.
            using var rec = new DataRecorder(notADirectory);
            rec.StartRecording();
            StreamHandle s = rec.AddStream("s");
            s.Push(1d, 1f);
            rec.Flush();
            Assert.Equal(1, s.Count);
            Assert.Contains("Spooling to '" + notADirectory + "' failed - recording continues in memory only", log.Text);
        }
    }
}
