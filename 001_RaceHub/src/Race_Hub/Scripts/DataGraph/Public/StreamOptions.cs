namespace Race_Hub_Scripts.DataGraph {
    /// <summary>
    /// RGBA colour of a stream line, kept dependency-free.
    /// </summary>
    public struct StreamColor {
        /// <summary>
        /// Components are stored as given; nothing here clamps them.
        /// </summary>
        public float r, g, b, a;

        /// <summary>
        /// Alpha defaults to 1, fully opaque, when left out.
        /// </summary>
        public StreamColor(float r, float g, float b, float a = 1f) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    /// <summary>How a stream is drawn.</summary>
    public enum DrawStyle : System.Byte {
        /// <summary>
        /// Line is the only member, so it is also default(DrawStyle).
        /// </summary>
        Line,
    }

    /// <summary>
    /// Float is the first member and the default for StreamOptions.Kind. Bool makes ResolvedYAxis
    /// choose Own when YAxis is unset.
    /// </summary>
    public enum StreamValueKind : System.Byte {
        Float,
        Int,
        Bool,
    }

    /// <summary>
    /// How a stream's values are scaled against the other streams.
    /// </summary>
    public enum YAxisMode : System.Byte {
        /// <summary>Streams share one min/max scale. The default.</summary>
        Shared,

        /// <summary>The stream is drawn over its own min/max scale.</summary>
        Own,
    }

    /// <summary>
    /// Per-stream drawing / unit hints (colour, axis, draw style, value kind, unit).
    /// Sources set them at registration.
    /// </summary>
    public sealed class StreamOptions {
        /// <summary>Line colour; unset lets the viewer pick one.</summary>
        public StreamColor? Color;

        /// <summary>How this stream is scaled, or unset to derive it from <see cref="Kind"/>.</summary>
        public YAxisMode? YAxis;

        /// <summary><see cref="YAxis"/> if set, otherwise derived from the value kind - a <see cref="StreamValueKind.Bool"/> stream gets its own scale; everything else shares.</summary>
        public YAxisMode ResolvedYAxis => YAxis ?? (Kind == StreamValueKind.Bool ? YAxisMode.Own : YAxisMode.Shared);

        /// <summary>How the line is drawn.</summary>
        public DrawStyle Style = DrawStyle.Line;

        /// <summary>Semantic value kind of the stream (bool stays 0/1).</summary>
        public StreamValueKind Kind = StreamValueKind.Float;

        /// <summary>Optional unit suffix ("m/s").</summary>
        public string Unit;

        /// <summary>Copy of these options (the registering caller may reuse its options instance).</summary>
        public StreamOptions Clone() => (StreamOptions)MemberwiseClone();
    }
}
