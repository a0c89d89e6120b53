using System.Collections.Generic;

namespace Race_Hub_Scripts.DataGraph {
    /// <summary>
    /// The producer's handle on a stream. Pushes go through the owning
    /// <see cref="DataRecorder"/>; the handle keeps the stream's buffer and serves reads.
    /// The <c>double</c> overloads fan back into the same buffer.
    /// <para>
    /// Thread-safety: internally a lock guards the buffer, so the viewer may
    /// read concurrently via <see cref="CopyRange"/> / <see cref="Decimate"/>.
    /// </para>
    /// </summary>
    public sealed class StreamHandle {
        internal StreamHandle(DataRecorder recorder, int id, string name, StreamOptions options) {
            _recorder = recorder;
            Id = id;
            Name = name;
            // A null options argument gets a fresh default instance.
            Options = options?.Clone() ?? new StreamOptions();
            // Only the last '/' splits the name: "a/b/c" gives Group "a/b" and ShortName "c". A
            // null name throws here.
            int slash = name.LastIndexOf('/');
            Group = slash < 0 ? string.Empty : name.Substring(0, slash);
            ShortName = slash < 0 ? name : name.Substring(slash + 1);
        }

        /// <summary>Integer id within the recording session.</summary>
        public int Id { get; }

        /// <summary>"Group/shortname", e.g. "CharacterFlight/vel_x".</summary>
        public string Name { get; }

        /// <summary>Display hints - a copy, so the caller can't mutate them afterwards.</summary>
        public StreamOptions Options { get; }

        /// <summary>The part of <see cref="Name"/> before the last '/' ("" for a top-level stream).</summary>
        public string Group { get; }

        /// <summary>The part of <see cref="Name"/> after the last '/' (the whole name when there is none).</summary>
        public string ShortName { get; }

        /// <summary>False once the handle has been invalidated.</summary>
        public bool IsValid => _isValid;
        /// <summary>
        /// A private lock object, so outside code cannot lock it and block the producer or the
        /// viewer.
        /// </summary>
        private readonly System.Object _lock = new System.Object();
        private readonly StreamBuffer _buffer = new StreamBuffer();
        /// <summary>
        /// Volatile so IsValid, which reads without the lock, sees Invalidate from another thread.
        /// </summary>
        private volatile bool _isValid = true;

        #region Producer side (game / source thread)

        /// <summary>Record a value at the recorder's 'now' (see <see cref="DataRecorder.Now"/>).</summary>
        public void Push(System.Single value) => _recorder.PushSample(this, _recorder.Now, value);

        /// <summary>Record a value at the recorder's 'now' (see <see cref="DataRecorder.Now"/>).</summary>
        public void Push(System.Double value) => _recorder.PushSample(this, _recorder.Now, (System.Single)value);

        /// <summary>Record a value at the recorder's 'now' (see <see cref="DataRecorder.Now"/>).</summary>
        public void Push(System.Int32 value) => _recorder.PushSample(this, _recorder.Now, value);

        /// <summary>Record a value at the recorder's 'now' (see <see cref="DataRecorder.Now"/>).</summary>
        public void Push(System.Int64 value) => _recorder.PushSample(this, _recorder.Now, value);

        /// <summary>Record a value at the recorder's 'now' (see <see cref="DataRecorder.Now"/>).</summary>
        public void Push(System.Boolean value) => _recorder.PushSample(this, _recorder.Now, value ? 1f : 0f);

        /// <summary>Record a value at an explicit time (seconds on the recording-local clock).</summary>
        public void Push(System.Double t, System.Single value) => _recorder.PushSample(this, t, value);

        /// <summary>Record a value at an explicit time (seconds on the recording-local clock).</summary>
        public void Push(System.Double t, System.Double value) => _recorder.PushSample(this, t, (System.Single)value);

        /// <summary>Record a value at an explicit time (seconds on the recording-local clock).</summary>
        public void Push(System.Double t, System.Int32 value) => _recorder.PushSample(this, t, value);

        /// <summary>Record a value at an explicit time (seconds on the recording-local clock).</summary>
        public void Push(System.Double t, System.Int64 value) => _recorder.PushSample(this, t, value);

        /// <summary>Record a value at an explicit time (seconds on the recording-local clock).</summary>
        public void Push(System.Double t, System.Boolean value) => _recorder.PushSample(this, t, value ? 1f : 0f);

        #endregion

        #region Read side (viewer, any thread)

        /// <summary>Samples retained in the buffer.</summary>
        public System.Int32 Count { get { lock (_lock) { return _buffer.Count; } } }

        /// <summary>False when the buffer is empty; otherwise the retained time range (seconds on the recording-local clock).</summary>
        public System.Boolean TryGetTimeRange(out System.Double first, out System.Double last) {
            lock (_lock) {
                // Empty buffer: FirstTime and LastTime would read a stale slot, so both outputs
                // are zeroed.
                if (_buffer.Count == 0) { first = last = 0; return false; }
                first = _buffer.FirstTime;
                last = _buffer.LastTime;
                return true;
            }
        }

        /// <summary>
        /// Copy the samples in [<paramref name="t0"/>, <paramref name="t1"/>] into <paramref name="output"/>
        /// (which is cleared first, so it can be reused frame to frame).
        /// With <paramref name="includeNeighbours"/> the sample just before <paramref name="t0"/>
        /// and just after <paramref name="t1"/> come along, so a line drawn into a window
        /// continues cleanly past its edges.
        /// </summary>
        public void CopyRange(System.Double t0, System.Double t1, System.Collections.Generic.List<Sample> output, System.Boolean includeNeighbours = true) {
            // output is cleared outside the lock; the caller owns the list and must not share it
            // across threads.
            output.Clear();
            lock (_lock) {
                int start = _buffer.LowerBound(t0);
                int end = _buffer.UpperBound(t1);
                if (includeNeighbours) {
                    // Example: times 1, 2, 3, 4 with [2.5, 3.5] copy all four samples instead of
                    // just 3.
                    if (start > 0) start--;
                    // The guard keeps end at or below Count, so no slot past the newest sample is
                    // read.
                    if (end < _buffer.Count) end++;
                }
                if (output.Capacity < (end - start)) output.Capacity = (end - start); // grow in one allocation when needed
                // The copy runs under the lock so a concurrent Add, Trim or Grow cannot move
                // samples mid-copy.
                for (int i = start; i < end; i++) output.Add(new Sample(_buffer.TimeAt(i), _buffer.ValueAt(i)));
            }
        }

        /// <summary>Value of the newest sample at or before <paramref name="t"/>. False before the buffer's first sample. Locks the buffer.</summary>
        public System.Boolean TryGetValueAt(System.Double t, out System.Single value) {
            lock (_lock) return _buffer.TryGetValueAt(t, out value);
        }

        /// <summary>True min/max/mean/sample count and the longest
        /// gap of the *real* samples in the range (not decimated).</summary>
        public RangeStats ComputeStats(System.Double t0, System.Double t1) {
            // The lock is held for the whole scan, so a wide range delays producers for that long.
            lock (_lock) return RangeStats.Compute(_buffer, t0, t1);
        }

        /// <summary>
        /// Fold the samples in [<paramref name="t0"/>, <paramref name="t1"/>] into per-pixel-column
        /// min/max/first/last <paramref name="buckets"/> (array cleared first; its length is the pixel
        /// width). Locks the buffer.
        /// </summary>
        public void Decimate(System.Double t0, System.Double t1, MinMaxBucket[] buckets) {
            // The lock is held for every sample in the range, which blocks AddSample meanwhile.
            lock (_lock) Decimator.MinMax(_buffer, t0, t1, buckets);
        }

        #endregion

        #region Package-internal (DataRecorder)

        internal void AddSample(System.Double t, System.Single value) {
            bool inOrder;
            // Only the buffer write is locked; the warning is logged outside the lock.
            lock (_lock) inOrder = _buffer.Add(t, value);
            // The flag limits the warning to once per handle rather than once per clamped sample.
            if (!inOrder && !_reportedOutOfOrder) {
                _reportedOutOfOrder = true;
                DataGraphLog.Warning("Stream '" + Name + "' received an out of order sample - time was clamped. Further occurrences are not reported.");
            }
        }

        /// <summary>
        /// Keeps samples at exactly tMin and drops only those before it.
        /// </summary>
        internal void Trim(System.Double tMin) { lock (_lock) _buffer.TrimOlderThan(tMin); }

        internal void ClearData() { lock (_lock) _buffer.Clear(); }

        internal void Invalidate() {
            // The flag flips before the data is cleared. Every read method copes with an empty
            // buffer: it returns false, default or nothing.
            _isValid = false;
            ClearData();
        }

        private readonly DataRecorder _recorder;
        /// <summary>
        /// Set only by AddSample. It is not reset by ClearData or Invalidate.
        /// </summary>
        private System.Boolean _reportedOutOfOrder;

        /// <summary>Number of samples in the range (inclusive of the samples sitting exactly on the edges).</summary>
        public System.Int32 CountInRange(System.Double t0, System.Double t1) { lock (_lock) return _buffer.UpperBound(t1) - _buffer.LowerBound(t0); }

        /// <summary>The min and max value of the samples in [<paramref name="t0"/>, <paramref name="t1"/>] (plus the sample just before). False when there is nothing in the range.</summary>
        public System.Boolean TryGetValueRange(System.Double t0, System.Double t1, out float min, out float max) { lock (_lock) return Decimator.TryGetValueRange(_buffer, t0, t1, out min, out max); }

        #endregion
    }
}
