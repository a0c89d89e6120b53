/*
 * Tests DataRecorder.Load. A loaded recording leaves the recorder Idle with its metadata and
 * streams, and part of it can be handed back. Load is refused while recording and skips streams
 * that are unnamed or repeat a name. Loaded data is written to the spool, so a later recorder on
 * the same folder recovers it.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.DataGraph;
using Xunit;

namespace RaceHub.Tests.DataGraph
{
    [Collection("DataGraph")]
    public class LoadTests
    {
        [Fact]
        public void Loads_a_recording_for_playback_and_hands_a_range_of_it_back()
        {
            using var rec = new DataRecorder();
            rec.Load(Kit.Session());
            Assert.Equal(RecorderState.Idle, rec.State);
            Assert.Equal((DataOrigin.Recorded, "2026-05-01T10:00:00.0000000Z", 120d, false), (rec.Origin, rec.StartedUtc, rec.BufferSeconds, rec.IsRecovered));
            Assert.Equal(new[] { "Engine/rpm", "Engine/gear" }, new List<StreamHandle>(rec.Streams).ConvertAll(s => s.Name));

            // For the range 0 to 1, both ends included, rpm keeps only its sample at 0, gear its
            // sample at 1, and the markers only lap at 1; the pit marker and the rpm sample at 2
            // fall outside.
            RecordingData back = rec.ToRecordingData(0d, 1d);
            Assert.Equal("0=1.5", Kit.Text(back.Streams[0].Samples));
            Assert.Equal("1=3", Kit.Text(back.Streams[1].Samples));
            Assert.Equal("#", back.Streams[1].Options.Unit);
            Assert.Equal("lap", Assert.Single(back.Markers).Label);
            Assert.Equal(new[] { new KeyValuePair<string, string>("Car", "GT3") }, back.Headers);
            Assert.Equal((DataOrigin.Recorded, 120d), (back.Origin, back.BufferSeconds));
        }

        [Fact]
        public void Load_is_ignored_while_recording()
        {
            using var log = new LogCapture();
            using var rec = new DataRecorder();
            rec.StartRecording();
            rec.Load(Kit.Session());
            Assert.Empty(rec.Streams);
            Assert.Contains("Load ignored - stop the recording first", log.Text);
        }

        [Fact]
        public void Load_skips_streams_without_a_name_or_with_a_taken_one()
        {
            RecordingData data = Kit.Session();
            data.Streams.Add(new RecordingData.Stream { Name = "" });
            data.Streams.Add(new RecordingData.Stream { Name = "Engine/rpm", Samples = { new Sample(9, 9f) } });
            using var rec = new DataRecorder();
            rec.Load(data);
            // The unnamed stream and the second Engine/rpm are dropped, so rpm keeps its two
            // samples at 0 and 2 and not the one at 9.
            Assert.Equal(2, rec.Streams.Count);
            Assert.Equal(2, rec.FindStream("Engine/rpm").Count);
        }

        [Fact]
        public void Loaded_data_goes_to_the_spool_and_can_be_recovered()
        {
            using var temp = new TempFolder();
            // The first recorder is disposed before the second one opens the same spool folder.
            using (var rec = new DataRecorder(temp["spool"]))
                rec.Load(Kit.Session());
            using var next = new DataRecorder(temp["spool"]);
            Assert.True(next.TryRecover());
            Assert.Equal("0=1.5 2=2.5", Kit.Text(Kit.All(next.FindStream("Engine/rpm"))));
            RecordingData back = next.ToRecordingData();
            Assert.Equal(new[] { "lap", "pit" }, back.Markers.ConvertAll(m => m.Label));
        }
    }
}
