namespace Race_Hub_Scripts.DataGraph {
    /// <summary>
    /// Statistics for one stream over a time range, computed over the
    /// real samples (not the decimated path) so spikes report the truth.
    /// <para>
    /// <see cref="MaxGap"/> is the longest stretch *inside* the range with no sample.
    /// </para>
    /// </summary>
    public readonly struct RangeStats {
        /// <summary>Number of samples in the range.</summary>
        public readonly int Count;
        public readonly float Min;
        public readonly float Max;
        public readonly double Mean;
        /// <summary>Time of the first sample in the range.</summary>
        public readonly double FirstT;
        /// <summary>Time of the last sample in the range.</summary>
        public readonly double LastT;
        /// <summary>Longest gap (seconds) between consecutive samples inside the range.</summary>
        public readonly double MaxGap;
        /// <summary>Time at which <see cref="MaxGap"/> ENDED (i.e. the first sample after it).</summary>
        public readonly double MaxGapAt;

        /// <summary>Samples per second over the in-range span (0 with fewer than two samples).</summary>
        public double MeasuredRateHz => Count > 1 && LastT > FirstT ? (Count - 1) / (LastT - FirstT) : 0;

        public RangeStats(int count, float min, float max, double mean, double firstT, double lastT, double maxGap, double maxGapAt) {
            Count = count;
            Min = min;
            Max = max;
            Mean = mean;
            FirstT = firstT;
            LastT = lastT;
            MaxGap = maxGap;
            MaxGapAt = maxGapAt;
        }

        /// <summary>Compute over [<paramref name="t0"/>, <paramref name="t1"/>]. Requires the buffer to be locked by the caller.</summary>
        internal static RangeStats Compute(StreamBuffer buffer, double t0, double t1) {
            int start = buffer.LowerBound(t0);
            int end = buffer.UpperBound(t1);
            int count = end - start;
            // An empty range gives default: Count 0, every field 0 and MeasuredRateHz 0.
            if (count <= 0) return default;

            float min = float.MaxValue, max = float.MinValue;
            // With one sample, or all samples at the same time, MaxGap and MaxGapAt stay 0.
            double sum = 0, maxGap = 0, maxGapAt = 0;
            // Starting prev at the first in-range time makes the first gap 0, so a gap before t0
            // is never counted. For samples at 1.0, 1.1 and 1.5, MaxGap is 0.4 and MaxGapAt is
            // 1.5.
            double prev = buffer.TimeAt(start);
            for (int i = start; i < end; i++) {
                double t = buffer.TimeAt(i);
                float v = buffer.ValueAt(i);
                if (v < min) min = v;
                if (v > max) max = v;
                sum += v;

                double gap = t - prev;
                // Strict > keeps the earliest of several equal gaps.
                if (gap > maxGap) {
                    maxGap = gap;
                    maxGapAt = t;
                }
                prev = t;
            }
            // count is at least 1 here, so the mean never divides by zero. The sum is a double to
            // limit rounding over many float values.
            return new RangeStats(count, min, max, sum / count, buffer.TimeAt(start), buffer.TimeAt(end - 1), maxGap, maxGapAt);
        }
    }
}
