/*
 * Tests for `DataRecorder`, the in-memory recorder, as seen through its `StreamHandle`s, markers
 * and headers. A recorder must be started before it takes samples or markers. Pause, Stop and
 * Clear decide what gets through. Shrinking `BufferSeconds` trims whatever falls outside the
 * window. The tests check the resulting samples through `Kit.All`, which gives each sample's time
 * `T` and value `V`. Pushes without a time, and `AddMarker` without a time, land at the recorder's
 * current time. The assertions only hold if that time is close to zero when a test starts.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.DataGraph;
using Xunit;

namespace RaceHub.Tests.DataGraph
{
    /// <summary>
    /// Sharing the "DataGraph" collection makes xUnit run these classes one after another instead
    /// of in parallel.
    /// </summary>
    [Collection("DataGraph")]
    public class RecordingTests
    {
        [Fact]
        public void Records_streams_through_every_push_under_start_pause_resume_stop_clear_and_remove()
        {
            using var rec = new DataRecorder();
            rec.StartRecording();
            Assert.Equal(RecorderState.Recording, rec.State);
            StreamHandle speed = rec.AddStream("Car/speed");
            speed.Push(-30d, 9f); // older than the window set below
            // Each numeric type is stored as its value and `true` as 1. All five samples take the
            // current time, which the later timed pushes from 10 onward must follow.
            speed.Push(1f); speed.Push(2d); speed.Push(3); speed.Push(4L); speed.Push(true);
            speed.Push(10d, 5f); speed.Push(11d, 6d); speed.Push(12d, 7); speed.Push(13d, 8L); speed.Push(14d, false);

            rec.Pause();
            // Recording is paused, so this sample is dropped and 99 never shows up in the result.
            speed.Push(15d, 99f);
            rec.Resume();
            speed.Push(16d, 10f);

            // Narrowing the window to 10 s drops the sample at -30 and keeps the other eleven.
            rec.BufferSeconds = 10;
            // Traced: the five untimed pushes give 1 2 3 4 1, the timed ones give 5 6 7 8 0
            // (`false` becomes 0), and the push after Resume gives 10.
            Assert.Equal("1 2 3 4 1 5 6 7 8 0 10", string.Join(" ", Kit.All(speed).ConvertAll(s => s.V)));
            Assert.Equal(16d, Kit.All(speed)[10].T);

            StreamHandle gear = rec.AddStream("Car/gear");
            gear.Push(20d, 3);
            // After removal the handle is invalid and its later pushes go nowhere, so `Count` is 0
            // and only the speed stream remains.
            rec.RemoveStream(gear);
            gear.Push(21d, 4);
            Assert.False(gear.IsValid);
            Assert.Equal(0, gear.Count);
            Assert.Equal(new[] { speed }, rec.Streams);

            rec.Stop();
            Assert.Equal(RecorderState.Idle, rec.State);
            // Once the recorder is Idle, pushes are ignored, so the count stays at the 11 samples
            // asserted above.
            speed.Push(17d, 1f);
            Assert.Equal(11, speed.Count);

            // Clear empties the samples but keeps the stream registered under its name, so
            // `FindStream` still returns the same handle.
            rec.Clear();
            Assert.Equal(0, speed.Count);
            Assert.Same(speed, rec.FindStream("Car/speed"));
        }

        [Fact]
        public void A_sample_older_than_the_last_is_clamped_to_its_time_and_reported_once()
        {
            using var log = new LogCapture();
            using var rec = new DataRecorder();
            rec.StartRecording();
            StreamHandle s = rec.AddStream("s");
            s.Push(5d, 1f);
            // Times 4 and 3 come before the last time, 5, so both samples are stored at t=5 with
            // their own values.
            s.Push(4d, 2f);
            s.Push(3d, 3f);
            Assert.Equal("5=1 5=2 5=3", Kit.Text(Kit.All(s)));
            // Two out-of-order pushes produce a single log line, which means the warning is given
            // once per stream.
            Assert.Single(log.Text.Split('\n'));
            Assert.Contains("'s' received an out of order sample", log.Text);
        }

        [Fact]
        public void AddStream_hands_back_the_stream_of_that_name_and_refuses_an_empty_name()
        {
            using var rec = new DataRecorder();
            StreamHandle first = rec.AddStream("Car/speed", new StreamOptions { Unit = "km/h" });
            // Adding a name that already exists returns the existing handle instead of adding a
            // second stream.
            Assert.Same(first, rec.AddStream("Car/speed"));
            Assert.Single(rec.Streams);
            Assert.Throws<ArgumentException>(() => rec.AddStream(""));
        }

        [Fact]
        public void StartRecording_begins_a_new_session_and_invalidates_the_old_handles()
        {
            using var rec = new DataRecorder();
            rec.StartRecording();
            StreamHandle old = rec.AddStream("s");
            old.Push(1d, 1f);
            rec.AddMarker(1d, "m");
            rec.SetHeader("k", "v");

            // A second `StartRecording` wipes the session: the old handle turns invalid and
            // ignores pushes, and streams, headers and data range are all empty.
            rec.StartRecording();
            old.Push(2d, 2f);
            Assert.False(old.IsValid);
            Assert.Equal(0, old.Count);
            Assert.Empty(rec.Streams);
            Assert.Empty(rec.GetHeaders());
            Assert.False(rec.TryGetDataRange(out _, out _));
        }

        [Fact]
        public void BufferSeconds_is_held_between_one_second_and_an_hour()
        {
            // A window of 0.1 s is raised to `MinBufferSeconds`, and below 1e6 is cut to
            // `MaxBufferSeconds`.
            using var rec = new DataRecorder(null, 0.1);
            Assert.Equal(DataRecorder.MinBufferSeconds, rec.BufferSeconds);
            rec.BufferSeconds = 1e6;
            Assert.Equal(DataRecorder.MaxBufferSeconds, rec.BufferSeconds);
        }

        [Fact]
        public void Pause_and_Resume_act_only_from_recording_and_paused()
        {
            using var rec = new DataRecorder();
            int changes = 0;
            rec.StateChanged += () => changes++;
            // Pause and Stop while Idle change nothing, and Resume while Recording changes
            // nothing. The one `StateChanged` comes from `StartRecording`.
            rec.Pause();
            rec.Stop();
            Assert.Equal(RecorderState.Idle, rec.State);
            rec.StartRecording();
            rec.Resume();
            Assert.Equal(RecorderState.Recording, rec.State);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void A_pause_longer_than_the_window_keeps_what_was_recorded()
        {
            using var rec = new DataRecorder(null, DataRecorder.MinBufferSeconds);
            rec.StartRecording();
            StreamHandle s = rec.AddStream("s");
            s.Push(1f);
            rec.AddMarker("m");
            rec.Pause();
            // The sleep lasts longer than a window of `MinBufferSeconds`. Data pushed before the
            // pause must still be there after the `Flush`.
            System.Threading.Thread.Sleep(1500);
            rec.Flush();

            Assert.Equal(1, s.Count);
            Assert.True(rec.TryGetDataRange(out _, out _));
        }

        [Fact]
        public void The_ring_buffer_wraps_and_grows_keeping_time_order()
        {
            using var rec = new DataRecorder(null, 3600);
            rec.StartRecording();
            StreamHandle s = rec.AddStream("s");
            // 4000 samples at 2 s spacing force the ring buffer to grow past its initial size.
            for (int i = 0; i < 4000; i++) s.Push(2d * i - 9000d, (float)i); // t -9000 .. -1002
            rec.BufferSeconds = 3000;                                          // keeps t >= -3000 + Now: i 3001..3999
            // Times from -1000 up to -650.1 are later than -1002, so the order stays strictly
            // increasing while the trimmed buffer wraps. 999 old samples plus 3500 new ones make
            // 4499.
            for (int i = 0; i < 3500; i++) s.Push(-1000d + i * 0.1, 10000f + i);

            List<Sample> all = Kit.All(s);
            Assert.Equal(999 + 3500, all.Count);
            Assert.Equal(3001f, all[0].V);
            Assert.Equal(13499f, all[all.Count - 1].V);
            for (int i = 1; i < all.Count; i++) Assert.True(all[i].T > all[i - 1].T);
        }
    }

    [Collection("DataGraph")]
    public class MarkerAndHeaderTests
    {
        [Fact]
        public void Keeps_markers_in_time_order_and_headers_by_key()
        {
            using var rec = new DataRecorder();
            rec.StartRecording();
            // Markers are added out of order: pit at 1, lap at 2, and "now" at the current time,
            // which lies below 0.5.
            rec.AddMarker(2d, "lap", "timing");
            rec.AddMarker(1d, "pit");
            rec.AddMarker("now");
            rec.SetHeader("Car", "GT3");
            rec.SetHeader("Track", "Spa");
            // Setting "Car" again replaces its value but keeps its place ahead of "Track".
            rec.SetHeader("Car", "F1");

            var markers = new List<Marker>();
            // The range 0.5 to 2 includes both ends, so it returns pit and lap in time order. A
            // marker without a category gets an empty string.
            rec.GetMarkers(0.5, 2d, markers);
            Assert.Equal(new[] { "pit", "lap" }, markers.ConvertAll(m => m.Label));
            Assert.Equal("timing", markers[1].Category);
            Assert.Equal(string.Empty, markers[0].Category);
            // The same list is refilled, not appended to, so it holds only "now".
            rec.GetMarkers(double.MinValue, 0.5, markers);
            Assert.Equal("now", Assert.Single(markers).Label);
            Assert.Equal(new[] { new KeyValuePair<string, string>("Car", "F1"), new KeyValuePair<string, string>("Track", "Spa") }, rec.GetHeaders());
        }

        [Fact]
        public void Markers_are_taken_only_while_recording_and_leave_with_the_window()
        {
            using var rec = new DataRecorder();
            // This marker is dropped because the recorder is still Idle.
            rec.AddMarker(1d, "idle");
            rec.StartRecording();
            rec.AddMarker(-30d, "old");
            rec.AddMarker(1d, "kept");
            rec.Pause();
            rec.AddMarker(2d, "paused");
            // With a 10 s window, "old" at -30 falls out. "paused" was never taken, so only "kept"
            // is left.
            rec.BufferSeconds = 10;

            var markers = new List<Marker>();
            rec.GetMarkers(double.MinValue, double.MaxValue, markers);
            Assert.Equal("kept", Assert.Single(markers).Label);
        }
    }
}
