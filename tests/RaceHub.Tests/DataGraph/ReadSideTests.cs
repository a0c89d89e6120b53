/*
 * Tests the read side of a recorded stream: range copies with and without neighbours, held values,
 * min/max buckets, range statistics and the recorder's overall data range. The empty cases are
 * covered too. Most tests use the same five-sample stream and end marker built by Recorded.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.DataGraph;
using Xunit;

namespace RaceHub.Tests.DataGraph
{
    [Collection("DataGraph")]
    public class ReadSideTests
    {
        // Samples at 0, 1, 2, 4, 5 (a two-second gap before 4) and a marker at 6.
        static DataRecorder Recorded(out StreamHandle s)
        {
            var rec = new DataRecorder();
            rec.StartRecording();
            s = rec.AddStream("s");
            s.Push(0d, 0f); s.Push(1d, 10f); s.Push(2d, 5f); s.Push(4d, 20f); s.Push(5d, 15f);
            rec.AddMarker(6d, "end");
            return rec;
        }

        [Fact]
        public void Reads_ranges_values_buckets_stats_and_extents()
        {
            using DataRecorder rec = Recorded(out StreamHandle s);
            var list = new List<Sample>();
            s.CopyRange(1.5, 4.5, list, false);
            Assert.Equal("2=5 4=20", Kit.Text(list));
            // By default the nearest sample outside each end is added too, here the ones at 1 and
            // 5.
            s.CopyRange(1.5, 4.5, list);
            Assert.Equal("1=10 2=5 4=20 5=15", Kit.Text(list));

            // The value is held from the last sample at or before the time: 3.9 gives the sample
            // at 2, not a value between 5 and 20.
            Assert.True(s.TryGetValueAt(3.9, out float v));
            Assert.Equal(5f, v);

            var buckets = new MinMaxBucket[2];
            s.Decimate(0d, 5d, buckets); // columns [0, 2.5) and [2.5, 5]
            // The first bucket holds 0, 10 and 5, and the second holds 20 and 15.
            Assert.Equal((0f, 10f, 0f, 5f), (buckets[0].Min, buckets[0].Max, buckets[0].First, buckets[0].Last));
            Assert.Equal((15f, 20f, 20f, 15f), (buckets[1].Min, buckets[1].Max, buckets[1].First, buckets[1].Last));

            RangeStats stats = s.ComputeStats(0d, 5d);
            // Mean is (0+10+5+20+15)/5 = 10; the widest gap, 2 s, ends at 4; four intervals over 5
            // s give 0.8 Hz.
            Assert.Equal((5, 0f, 20f, 10d), (stats.Count, stats.Min, stats.Max, stats.Mean));
            Assert.Equal((2d, 4d), (stats.MaxGap, stats.MaxGapAt));
            Assert.Equal(0.8, stats.MeasuredRateHz, 9);

            Assert.True(s.TryGetValueRange(2.5, 5d, out float min, out float max));
            Assert.Equal((5f, 20f), (min, max)); // the sample at 2 comes along

            Assert.True(rec.TryGetDataRange(out double first, out double last));
            // The marker at 6 extends the range past the last sample at 5.
            Assert.Equal((0d, 6d), (first, last));
        }

        [Fact]
        public void Neighbours_stop_at_the_ends_of_the_buffer()
        {
            using DataRecorder rec = Recorded(out StreamHandle s);
            var list = new List<Sample>();
            s.CopyRange(-1d, 10d, list);
            // No sample lies outside -1 to 10, so no neighbours are added and all five samples
            // come back.
            Assert.Equal(5, list.Count);
        }

        [Fact]
        public void Nothing_is_read_before_the_first_sample_or_in_an_empty_range()
        {
            using DataRecorder rec = Recorded(out StreamHandle s);
            Assert.False(s.TryGetValueAt(-0.5, out _));
            Assert.False(s.TryGetValueRange(-3d, -1d, out _, out _));
            RangeStats stats = s.ComputeStats(2.5, 3.5);
            // No sample falls in 2.5 to 3.5, so count and rate are both zero.
            Assert.Equal((0, 0d), (stats.Count, stats.MeasuredRateHz));

            var buckets = new MinMaxBucket[3];
            s.Decimate(5d, 5d, buckets);
            Assert.All(buckets, b => Assert.False(b.HasData));
        }

        [Fact]
        public void TryGetDataRange_is_false_with_nothing_recorded_and_counts_markers_alone()
        {
            using var rec = new DataRecorder();
            rec.StartRecording();
            rec.AddStream("s");
            Assert.False(rec.TryGetDataRange(out _, out _));
            rec.AddMarker(3d, "m");
            Assert.True(rec.TryGetDataRange(out double first, out double last));
            Assert.Equal((3d, 3d), (first, last));
        }
    }
}
