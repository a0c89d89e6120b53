/*
 * Records time-stamped float samples for named streams, plus markers and key/value headers,
 * against one session stopwatch, and can mirror them to an on-disk spool. Writer threads call
 * PushSample, which checks the state and the handle without a lock and hands each sample to the
 * stream and to the spool queue. Control and UI calls take per-collection locks, and
 * maintenanceLock serialises session resets, loads and the maintenance pass. A background thread
 * runs that pass every 250 ms: it trims data older than the buffer window while recording,
 * rewrites a changed manifest and flushes the spool. Loading and recovery rebuild streams and
 * markers from a RecordingData while the recorder stays Idle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Race_Hub_Scripts.DataGraph
{
    /// <summary>
    /// Owns all recorded streams, markers and headers of one session.
    /// States: Idle (nothing recorded), Recording, Paused (recorded data kept, no new samples), Loading (playback).
    /// PushSample is the cheap writer-thread path - no per-sample allocation.
    /// </summary>
    public sealed class DataRecorder : IDisposable
    {
        public const double DefaultBufferSeconds = 60.0;
        public const double MinBufferSeconds = 1.0;
        public const double MaxBufferSeconds = 3600.0;

        public event Action StreamsChanged;
        public event Action StateChanged;

        public RecorderState State => (RecorderState)stateValue;
        public DataOrigin Origin { get; private set; }
        public bool IsRecovered { get; private set; }
        public string StartedUtc { get; private set; } = string.Empty;

        /// <summary>Seconds the live ring keeps; the spool keeps the same window on disk.</summary>
        public double BufferSeconds
        {
            get => Volatile.Read(ref bufferSeconds);
            set
            {
                // Out-of-range values are clamped rather than rejected: 0.5 becomes 1 and 7200
                // becomes 3600.
                double clamped = Math.Max(MinBufferSeconds, Math.Min(MaxBufferSeconds, value));
                Volatile.Write(ref bufferSeconds, clamped);
                manifestDirty = true;
                // Outside Idle the new window applies at once, so lowering 60 to 10 at Now = 100
                // drops everything before t = 90 without waiting for the worker.
                if (State != RecorderState.Idle)
                    TrimAll(Now - clamped);
            }
        }

        /// <summary>Session time in seconds - all sample times use this timebase.</summary>
        public double Now => clock.Elapsed.TotalSeconds;
        public string SpoolDirectory => spool?.Directory;
        /// <summary>
        /// The array behind this is replaced, never changed in place, so callers can enumerate it
        /// without a lock while streams are added or removed.
        /// </summary>
        public IReadOnlyList<StreamHandle> Streams => Volatile.Read(ref streamsSnapshot);

        private readonly object streamsLock = new object();
        private readonly object markersLock = new object();
        private readonly object headersLock = new object();
        private readonly object maintenanceLock = new object();
        private readonly List<StreamHandle> streams = new List<StreamHandle>();
        private readonly Dictionary<string, StreamHandle> streamsByName = new Dictionary<string, StreamHandle>();
        private readonly List<Marker> markers = new List<Marker>();
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private readonly Stopwatch clock = new Stopwatch();
        /// <summary>
        /// Null when no spool directory was given; every spool step is then skipped.
        /// </summary>
        private readonly SpoolWriter spool;
        private readonly Thread worker;
        /// <summary>
        /// Set by Dispose to end the worker's wait loop.
        /// </summary>
        private readonly ManualResetEvent disposeEvent = new ManualResetEvent(false);

        /// <summary>
        /// Holds a RecorderState as an int so it can be volatile; PushSample reads it for every
        /// sample.
        /// </summary>
        private volatile int stateValue;
        private StreamHandle[] streamsSnapshot = Array.Empty<StreamHandle>();
        /// <summary>
        /// Set whenever metadata held in the manifest changes; the next maintenance pass clears it
        /// and rewrites the manifest.
        /// </summary>
        private volatile bool manifestDirty;
        /// <summary>
        /// Next id for a new stream; reset to 0 for each session and raised past any recovered id.
        /// </summary>
        private int nextStreamId;
        private double bufferSeconds;
        private bool disposed;

        private const int MaintenanceIntervalMs = 250;

        public DataRecorder(string spoolDirectory = null, double bufferSeconds = DefaultBufferSeconds)
        {
            this.bufferSeconds = Math.Max(MinBufferSeconds, Math.Min(MaxBufferSeconds, bufferSeconds));
            if (!string.IsNullOrEmpty(spoolDirectory))
                spool = new SpoolWriter(spoolDirectory);

            // A background thread does not keep the process alive; it runs until Dispose signals
            // disposeEvent.
            worker = new Thread(WorkerLoop)
            {
                IsBackground = true, Name = "DataGraph recorder worker",
            };
            worker.Start();
        }

        public void StartRecording()
        {
            lock (maintenanceLock)
            {
                // Resetting under maintenanceLock keeps a maintenance pass from trimming or
                // writing the manifest halfway through the reset; handles from the previous
                // session are invalidated.
                ResetSession(resetSpool: true);
                Origin = DataOrigin.Recorded;
                // Round-trip ISO 8601 text, written unchanged to the manifest.
                StartedUtc = DateTime.UtcNow.ToString("o");
                // Sample times restart at 0 for the new session.
                clock.Restart();
                stateValue = (int)RecorderState.Recording;
                manifestDirty = true;
            }
            // Events fire after maintenanceLock is released, so handlers do not run while it is
            // held.
            StreamsChanged?.Invoke();
            StateChanged?.Invoke();
        }

        public void Pause()
        {
            if (State != RecorderState.Recording)
                return;
            // The clock keeps running while paused, so samples after Resume carry times that
            // include the pause. The worker also stops trimming, so paused data is kept.
            stateValue = (int)RecorderState.Paused;
            StateChanged?.Invoke();
        }

        public void Resume()
        {
            // Only a paused session resumes; from Idle this does nothing, and StartRecording is
            // needed instead.
            if (State != RecorderState.Paused)
                return;
            stateValue = (int)RecorderState.Recording;
            StateChanged?.Invoke();
        }

        public void Stop()
        {
            if (State == RecorderState.Idle)
                return;
            stateValue = (int)RecorderState.Idle;
            // Now is frozen at the last session time. The flush below runs with State already
            // Idle, so nothing is trimmed and the spool is flushed without a cutoff.
            clock.Stop();
            Flush();
            StateChanged?.Invoke();
        }

        /// <summary>Drops all recorded data but keeps the streams.</summary>
        public void Clear()
        {
            lock (maintenanceLock)
            {
                // Stream handles stay valid, so writers keep pushing into the same streams after
                // their data is gone.
                foreach (var stream in Streams)
                    stream.ClearData();
                lock (markersLock)
                    markers.Clear();
                spool?.Reset();
                manifestDirty = true;
            }
            StreamsChanged?.Invoke();
        }

        /// <summary>Runs maintenance now: trims old data while recording, rewrites a changed manifest and flushes the spool.</summary>
        public void Flush()
        {
            // After Dispose this returns without doing anything.
            Maintain();
        }

        public StreamHandle AddStream(string name, StreamOptions options = null)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Stream name must not be empty", nameof(name));

            StreamHandle handle;
            lock (streamsLock)
            {
                // A repeated name returns the existing handle unchanged; the new options are
                // ignored and StreamsChanged is not raised.
                if (streamsByName.TryGetValue(name, out StreamHandle existing))
                    return existing;
                // Ids only grow within a session, so a removed stream's id is not reused until the
                // next reset.
                handle = new StreamHandle(this, nextStreamId++, name, options);
                AddStreamInternal(handle);
            }
            StreamsChanged?.Invoke();
            return handle;
        }

        public void RemoveStream(StreamHandle handle)
        {
            if (handle == null)
                return;
            lock (streamsLock)
            {
                // Removing a handle that is not registered, such as one from an earlier session,
                // does nothing.
                if (!streams.Remove(handle))
                    return;
                streamsByName.Remove(handle.Name);
                streamsSnapshot = streams.ToArray();
                manifestDirty = true;
            }
            // Invalidated after it is unregistered, so later PushSample calls through this handle
            // are dropped.
            handle.Invalidate();
            StreamsChanged?.Invoke();
        }

        public StreamHandle FindStream(string name)
        {
            lock (streamsLock)
                return streamsByName.TryGetValue(name, out StreamHandle handle) ? handle : null;
        }

        internal void PushSample(StreamHandle handle, double t, float value)
        {
            // Samples are dropped silently while Idle or Paused, or when they come through an
            // invalidated handle.
            if (stateValue != (int)RecorderState.Recording || !handle.IsValid)
                return;

            handle.AddSample(t, value);

            // Each accepted sample goes both to the in-memory stream and to the spool queue, keyed
            // by the stream id.
            SpoolWriter w = spool;
            if (w != null)
            {
                SpoolRecord record = SpoolRecord.Sample(handle.Id, t, value);
                w.Enqueue(in record);
            }
        }

        /// <summary>Internal stream registration; also rebuilds the cheap snapshot array used by worker/render.</summary>
        private void AddStreamInternal(StreamHandle handle)
        {
            // The caller must hold streamsLock; both callers do.
            streams.Add(handle);
            streamsByName[handle.Name] = handle;
            // A fresh array is built each time, so readers of Streams never see a half-updated
            // list.
            streamsSnapshot = streams.ToArray();
            manifestDirty = true;
        }

        public void AddMarker(string label, string category = null)
        {
            // Stamps the marker with the current session time.
            AddMarker(Now, label, category);
        }

        public void AddMarker(double t, string label, string category = null)
        {
            // Like samples, markers are accepted only while Recording.
            if (stateValue != (int)RecorderState.Recording)
                return;
            var marker = new Marker(t, label, category);
            InsertMarker(in marker);
            SpoolWriter w = spool;
            if (w != null)
            {
                SpoolRecord record = SpoolRecord.Marker(in marker);
                w.Enqueue(in record);
            }
        }

        public void GetMarkers(double t0, double t1, List<Marker> output)
        {
            output.Clear();
            lock (markersLock)
            {
                // Both ends are inclusive: with markers at 1, 2 and 3, t0 = 2 and t1 = 3 return
                // the markers at 2 and 3.
                for (int i = MarkerLowerBound(t0); i < markers.Count && markers[i].T <= t1; i++)
                    output.Add(markers[i]);
            }
        }

        private void InsertMarker(in Marker marker)
        {
            lock (markersLock)
            {
                // Scanning back from the end keeps the list sorted by T and is a plain append when
                // markers arrive in time order. A marker with the same T as an existing one goes
                // after it.
                int index = markers.Count;
                while (index > 0 && markers[index - 1].T > marker.T)
                    index--;
                markers.Insert(index, marker);
            }
        }

        private int MarkerLowerBound(double t)
        {
            // The caller must hold markersLock. Returns the first index whose T is not below t, or
            // Count if there is none: for T values 1, 2, 2, 5 and t = 2 the result is 1.
            int lo = 0, hi = markers.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (markers[mid].T < t)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo;
        }

        public void SetHeader(string key, string value)
        {
            lock (headersLock)
            {
                // An existing key is overwritten in place and keeps its position; otherwise the
                // pair is appended. A null value is stored as empty.
                int index = headers.FindIndex(h => h.Key == key);
                var entry = new KeyValuePair<string, string>(key, value ?? string.Empty);
                if (index >= 0)
                    headers[index] = entry;
                else
                    headers.Add(entry);
            }
            manifestDirty = true;
        }

        public List<KeyValuePair<string, string>> GetHeaders()
        {
            // Returns a copy, so callers can enumerate it without holding headersLock.
            lock (headersLock)
                return new List<KeyValuePair<string, string>>(headers);
        }

        /// <summary>Time range (session seconds) covered by recorded data; false when there is none.</summary>
        public bool TryGetDataRange(out double first, out double last)
        {
            // The sentinels are replaced by any real time; if none is found, first stays above
            // last.
            first = double.MaxValue;
            last = double.MinValue;
            foreach (var stream in Streams)
            {
                if (stream.TryGetTimeRange(out double f, out double l))
                {
                    if (f < first) first = f;
                    if (l > last) last = l;
                }
            }
            lock (markersLock)
            {
                if (markers.Count > 0)
                {
                    // Markers are kept sorted, so only the first and the last can widen the range.
                    if (markers[0].T < first) first = markers[0].T;
                    if (markers[markers.Count - 1].T > last) last = markers[markers.Count - 1].T;
                }
            }
            if (first > last)
            {
                first = last = 0.0;
                return false;
            }
            return true;
        }

        /// <summary>After an abnormal exit: loads the spooled session in memory for playback.</summary>
        public bool TryRecover()
        {
            // Recovery needs a spool and an Idle recorder.
            if (spool == null || State != RecorderState.Idle)
                return false;
            RecordingData data;
            try
            {
                lock (maintenanceLock)
                {
                    // Queued records are written out first so the reader sees them; null is passed
                    // here, as Maintain does outside Recording.
                    spool.Flush(null);
                    if (!SpoolReader.TryRead(spool.Directory, out data))
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Any I/O or parse failure is logged and reported as false instead of being
                // thrown.
                DataGraphLog.Error("Recovering spooled data failed: " + ex.GetType().Name + ": " + ex.Message);
                return false;
            }

            // Loaded with recovered set to true, so the spool files are kept and not written a
            // second time.
            LoadInternal(data, true);
            return true;
        }

        /// <summary>Loads finite data for playback; old data, streams and markers are cleared first.</summary>
        public void Load(RecordingData data)
        {
            // Load requires Idle; otherwise it only logs a warning.
            if (State != RecorderState.Idle)
            {
                DataGraphLog.Warning("Load ignored - stop the recording first");
                return;
            }

            LoadInternal(data, false);
        }

        /// <summary>Gathers recorded streams, samples and markers for display or export.</summary>
        public RecordingData ToRecordingData(double t0 = double.MinValue, double t1 = double.MaxValue,
                                             bool includeSamples = true)
        {
            var data = new RecordingData
            {
                Origin = Origin,
                StartedUtc = StartedUtc,
                BufferSeconds = BufferSeconds,
                Headers = GetHeaders(),
            };

            foreach (StreamHandle stream in Streams)
            {
                var item = new RecordingData.Stream
                {
                    Id = stream.Id,
                    Name = stream.Name,
                    Options = stream.Options.Clone(),
                };
                // With includeSamples false only metadata is gathered; the manifest writer uses
                // this form.
                if (includeSamples)
                    stream.CopyRange(t0, t1, item.Samples, false);
                data.Streams.Add(item);
            }

            if (includeSamples)
                GetMarkers(t0, t1, data.Markers);

            return data;
        }

        private void LoadInternal(RecordingData data, bool recovered)
        {
            lock (maintenanceLock)
            {
                // A fresh load clears the spool so the loaded data is spooled again; a recovery
                // keeps the spool files it was just read from.
                ResetSession(resetSpool: !recovered);
                Origin = data.Origin;
                StartedUtc = data.StartedUtc ?? string.Empty;
                IsRecovered = recovered;
                // Clamped as in the constructor, so a buffer length parsed as 0 becomes 1.
                bufferSeconds = Math.Max(MinBufferSeconds, Math.Min(MaxBufferSeconds, data.BufferSeconds));
                lock (headersLock)
                    headers.AddRange(data.Headers);

                lock (streamsLock)
                {
                    foreach (RecordingData.Stream wire in data.Streams)
                    {
                        // Streams with an empty name, or a name already loaded, are skipped
                        // together with their samples.
                        if (string.IsNullOrEmpty(wire.Name) || streamsByName.ContainsKey(wire.Name))
                            continue;
                        // Recovered streams keep their manifest ids so they match the stream ids
                        // in the kept chunk files; fresh loads number from 0. With recovered ids 0
                        // and 3, nextStreamId ends at 4.
                        int id = recovered && wire.Id >= 0 ? wire.Id : nextStreamId;
                        nextStreamId = Math.Max(nextStreamId, id + 1);
                        var handle = new StreamHandle(this, id, wire.Name, wire.Options);
                        AddStreamInternal(handle);
                        foreach (Sample sample in wire.Samples)
                        {
                            handle.AddSample(sample.T, sample.V);
                            // Recovered samples are already in the spool; only a fresh load queues
                            // them.
                            if (!recovered)
                            {
                                SpoolWriter w = spool;
                                if (w == null)
                                    continue;
                                SpoolRecord record = SpoolRecord.Sample(id, sample.T, sample.V);
                                w.Enqueue(in record);
                            }
                        }
                    }
                }

                foreach (Marker marker in data.Markers)
                {
                    InsertMarker(in marker);
                    if (!recovered)
                    {
                        SpoolWriter w = spool;
                        if (w == null)
                            continue;
                        SpoolRecord record = SpoolRecord.Marker(in marker);
                        w.Enqueue(in record);
                    }
                }
                manifestDirty = true;
            }
            // Runs after the lock is released and rewrites the manifest with the loaded metadata;
            // State is still Idle, so nothing is trimmed.
            Flush();
            StreamsChanged?.Invoke();
            StateChanged?.Invoke();
        }

        private void ResetSession(bool resetSpool)
        {
            StreamHandle[] oldStreams;
            lock (streamsLock)
            {
                // The lists are emptied under the lock, then the old handles are invalidated so
                // writers holding them stop adding samples.
                oldStreams = streams.ToArray();
                streams.Clear();
                streamsByName.Clear();
                streamsSnapshot = Array.Empty<StreamHandle>();
                nextStreamId = 0;
            }
            foreach (StreamHandle stream in oldStreams)
                stream.Invalidate();

            lock (markersLock)
                markers.Clear();
            lock (headersLock)
                headers.Clear();

            IsRecovered = false;
            Origin = DataOrigin.None;
            StartedUtc = string.Empty;
            // Reset also stops the stopwatch, so Now reads 0 until StartRecording restarts it.
            clock.Reset();
            if (resetSpool)
                spool?.Reset();
        }

        /// <summary>Background maintenance; writer threads never call these methods.</summary>
        private void WorkerLoop()
        {
            // WaitOne returns false after each 250 ms timeout, which runs a pass. It returns true
            // once Dispose sets the event, which ends the loop.
            while (!disposeEvent.WaitOne(MaintenanceIntervalMs))
            {
                // Exceptions are logged and swallowed, so one failed pass does not end the thread.
                try { Maintain(); }
                catch (Exception ex) { DataGraphLog.Exception(ex); }
            }
        }

        private void Maintain()
        {
            lock (maintenanceLock)
            {
                // After Dispose the spool is gone, so every later call stops here.
                if (disposed)
                    return;
                bool recording = State == RecorderState.Recording;
                // Start of the window: at Now = 100 with a 60 s buffer, data before t = 40 is
                // dropped.
                double tMin = Now - BufferSeconds;
                // Paused and Idle sessions are not trimmed here, so nothing is lost while paused.
                if (recording)
                    TrimAll(tMin);

                SpoolWriter w = spool;
                if (w == null)
                    return;
                if (manifestDirty)
                {
                    // Cleared before the write, so a change made during the write marks it dirty
                    // again for the next pass.
                    manifestDirty = false;
                    w.WriteManifest(SpoolFormat.WriteManifest(ToRecordingData(
                        double.MinValue, double.MaxValue, includeSamples: false)));
                }
                // The cutoff is passed only while recording; otherwise the spool is flushed with
                // null.
                w.Flush(recording ? tMin : null);
            }
        }

        private void TrimAll(double tMin)
        {
            foreach (StreamHandle stream in Streams)
                stream.Trim(tMin);
            lock (markersLock)
            {
                // Removes every marker before tMin in one RemoveRange; markers exactly at tMin are
                // kept.
                int firstKept = MarkerLowerBound(tMin);
                if (firstKept > 0)
                    markers.RemoveRange(0, firstKept);
            }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            // The worker is signalled and given up to one second to finish its current pass before
            // the final manifest write.
            disposeEvent.Set();
            worker.Join(1000);
            lock (maintenanceLock)
            {
                // Set under maintenanceLock, so a pass that still runs after the join timeout sees
                // it and skips the disposed spool.
                disposed = true;
                stateValue = (int)RecorderState.Idle;
                if (spool != null)
                {
                    if (manifestDirty)
                    {
                        manifestDirty = false;
                        spool.WriteManifest(SpoolFormat.WriteManifest(ToRecordingData(
                            double.MinValue, double.MaxValue, includeSamples: false)));
                    }
                    spool.Dispose();
                }
            }
            disposeEvent.Dispose();
        }
    }
}
