using System;

namespace Race_Hub_Scripts.DataGraph {
    /// <summary>
    /// A time-series buffer: parallel <c>double[] time</c> / <c>float[] value</c> ring arrays,
    /// oldest to newest, doubling its capacity when full; old samples are dropped with
    /// <see cref="TrimOlderThan"/>.
    /// <para>
    /// Invariants: time is monotonically non-decreasing in storage order;
    /// <see cref="Count"/> ≤ capacity.
    /// </para>
    /// <para>
    /// Not thread-safe; the owning <see cref="StreamHandle"/> locks around it.
    /// </para>
    /// </summary>
    internal sealed class StreamBuffer {
        /// <summary>
        /// Must be a power of two for the mask indexing.
        /// </summary>
        private const int InitialCapacity = 4096;

        private double[] _times = new double[InitialCapacity];
        private float[] _values = new float[InitialCapacity];
        /// <summary>
        /// index &amp; _mask equals index mod capacity only because capacity is a power of two.
        /// Grow keeps this by doubling.
        /// </summary>
        private int _mask = InitialCapacity - 1; // capacity is always a power of two
        private int _head;

        public int Count { get; private set; }

        /// <summary>Oldest sample's time. Requires <c>Count > 0</c>.</summary>
        public double FirstTime => _times[_head];

        /// <summary>Newest sample's time. Requires <c>Count > 0</c>.</summary>
        public double LastTime => _times[(_head + Count - 1) & _mask];

        /// <summary>Time of the sample <paramref name="index"/> places after the oldest. No bounds check - for the hot decimation loop.</summary>
        public double TimeAt(int index) => _times[(_head + index) & _mask];

        /// <summary>Value of the sample <paramref name="index"/> places after the oldest. No bounds check - for the hot decimation loop.</summary>
        public float ValueAt(int index) => _values[(_head + index) & _mask];

        /// <summary>
        /// Append a sample, growing the arrays if needed. Clamps backwards timestamps to the
        /// previous one - a source could be buggy and the buffer relies on monotonicity.
        /// Returns false if the time was clamped.
        /// </summary>
        public bool Add(double t, float v) {
            bool inOrder = true;
            // Example: if the last time is 5.0 and t is 4.9, the sample is stored at 5.0.
            if (Count > 0 && t < LastTime) {
                t = LastTime;
                inOrder = false;
            }
            // Grow runs before the slot is computed, because it changes _mask and resets _head.
            if (Count == _times.Length) Grow();

            int slot = (_head + Count) & _mask;
            _times[slot] = t;
            _values[slot] = v;
            Count++;
            return inOrder;
        }

        /// <summary>Drop samples older than <paramref name="tMin"/>.</summary>
        public void TrimOlderThan(double tMin) {
            // LowerBound(tMin) is the number of samples older than tMin. A sample exactly at tMin
            // is kept.
            int drop = LowerBound(tMin);
            // Only the head moves. Capacity never shrinks, and dropped slots are overwritten by
            // later Adds.
            _head = (_head + drop) & _mask;
            Count -= drop;
        }

        /// <summary>Remove everything but keep capacity.</summary>
        public void Clear() {
            // Old array contents stay in place and are overwritten by later Adds.
            _head = 0;
            Count = 0;
        }

        /// <summary>First sample index with time &gt;= <paramref name="t"/> (binary search).</summary>
        public int LowerBound(double t) {
            int lo = 0, hi = Count;
            while (lo < hi) {
                int mid = (lo + hi) >> 1;
                if (TimeAt(mid) < t) lo = mid + 1;
                else hi = mid;
            }
            return lo;
        }

        /// <summary>First sample index with time &gt; <paramref name="t"/> (binary search).</summary>
        public int UpperBound(double t) {
            int lo = 0, hi = Count;
            while (lo < hi) {
                int mid = (lo + hi) >> 1;
                if (TimeAt(mid) <= t) lo = mid + 1;
                else hi = mid;
            }
            return lo;
        }

        /// <summary>Newest value at or before <paramref name="t"/>. False before the first sample. Requires the buffer to be locked.</summary>
        public bool TryGetValueAt(double t, out float value) {
            // This is the last sample with time <= t. For times 1, 2 and 3 with t = 2.5, i is 1;
            // for t = 0.5 it is -1.
            int i = UpperBound(t) - 1;
            if (i < 0) {
                value = 0;
                return false;
            }
            value = ValueAt(i);
            return true;
        }

        private void Grow() {
            int newCapacity = _times.Length * 2;
            var newTimes = new double[newCapacity];
            var newValues = new float[newCapacity];

            // Straighten out any wrap-around while copying.
            int firstPart = Math.Min(Count, _times.Length - _head);
            Array.Copy(_times, _head, newTimes, 0, firstPart);
            Array.Copy(_values, _head, newValues, 0, firstPart);
            Array.Copy(_times, 0, newTimes, firstPart, Count - firstPart);
            Array.Copy(_values, 0, newValues, firstPart, Count - firstPart);

            _times = newTimes;
            _values = newValues;
            // After straightening, the oldest sample sits at index 0.
            _head = 0;
            _mask = newCapacity - 1;
        }
    }
}
