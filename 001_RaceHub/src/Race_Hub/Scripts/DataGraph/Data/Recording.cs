using System.Collections.Generic;

namespace Race_Hub_Scripts.DataGraph {
    /// <summary>A single time-series sample: time in seconds and its value.</summary>
    public readonly struct Sample {
        public readonly double T;
        public readonly float V;

        public Sample(double t, float v) {
            T = t;
            V = v;
        }
    }

    /// <summary>A point annotation on the time axis.</summary>
    public readonly struct Marker {
        public readonly double T;
        public readonly string Label;
        public readonly string Category;

        public Marker(double t, string label, string category) {
            T = t;
            // Null label and category become empty strings, so readers need no null checks.
            Label = label ?? string.Empty;
            Category = category ?? string.Empty;
        }
    }

    /// <summary>
    /// A whole session captured in memory: headers, streams with their samples, and markers.
    /// </summary>
    public sealed class RecordingData {
        /// <summary>
        /// New data counts as recorded unless set otherwise.
        /// </summary>
        public DataOrigin Origin = DataOrigin.Recorded;
        public string StartedUtc = string.Empty;
        public double BufferSeconds = 60;
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public List<Stream> Streams = new List<Stream>();
        public List<Marker> Markers = new List<Marker>();

        public sealed class Stream {
            public string Name;
            public int Id = -1;
            /// <summary>
            /// Each stream gets its own options instance, so no two streams share one by default.
            /// </summary>
            public StreamOptions Options = new StreamOptions();
            public List<Sample> Samples = new List<Sample>();
        }
    }
}
