using System;

namespace Race_Hub_Scripts.DataGraph {
    /// <summary>
    /// CPU-side min / max decimation over a <see cref="StreamBuffer"/>.
    /// <para>
    /// For each pixel column collapse the samples in its time span into a min / max pair
    /// *with first and last retained*, so the drawn polyline keeps every visual peak -
    /// correct for spikes, unlike averaging.
    /// </para>
    /// </summary>
    internal static class Decimator {
        /// <summary>
        /// Fold the samples in [<paramref name="t0"/>, <paramref name="t1"/>] into
        /// <paramref name="buckets"/> (evenly spaced pixel columns, cleared first). Requires
        /// the buffer to be locked by the caller.
        /// </summary>
        public static void MinMax(StreamBuffer buffer, double t0, double t1, MinMaxBucket[] buckets) {
            int width = buckets.Length;
            Array.Clear(buckets, 0, width);
            // The clear runs before this check, so a zero width or an empty or reversed range
            // leaves every bucket with HasData false.
            if (width == 0 || t1 <= t0) return;

            // Columns per second. With 800 buckets over 2 s, scale is 400, so a sample 0.5 s after
            // t0 lands in column 200.
            double scale = width / (t1 - t0);
            int start = buffer.LowerBound(t0);
            int end = buffer.UpperBound(t1);

            for (int i = start; i < end; i++) {
                int col = (int)((buffer.TimeAt(i) - t0) * scale);
                // A sample exactly at t1 computes col == width, so it is folded into the last
                // column.
                if (col >= width) col = width - 1;
                float v = buffer.ValueAt(i);

                ref MinMaxBucket bucket = ref buckets[col];
                if (!bucket.HasData) {
                    bucket.HasData = true;
                    bucket.Min = bucket.Max = bucket.First = v;
                } else {
                    if (v < bucket.Min) bucket.Min = v;
                    if (v > bucket.Max) bucket.Max = v;
                }
                // Overwritten on every sample, so it ends as the newest value in the column.
                bucket.Last = v;
            }
        }

        /// <summary>
        /// The min and max value of the samples in [<paramref name="t0"/>, <paramref name="t1"/>]
        /// (plus the one sample just before the range). False when there is nothing in the range.
        /// Requires the buffer to be locked.
        /// </summary>
        public static bool TryGetValueRange(StreamBuffer buffer, double t0, double t1, out float min, out float max) {
            int start = buffer.LowerBound(t0);
            int end = buffer.UpperBound(t1);
            // Takes in the sample before t0 so the range covers the line entering the window from
            // the left.
            if (start > 0) start--;

            min = float.MaxValue;
            max = float.MinValue;
            for (int i = start; i < end; i++) {
                float v = buffer.ValueAt(i);
                if (v < min) min = v;
                if (v > max) max = v;
            }
            // On false, min and max are left at float.MaxValue and float.MinValue, so callers must
            // check the result.
            return end > start;
        }
    }
}
