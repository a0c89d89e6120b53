/*
 * Defines the spool's file naming, binary record types and manifest text format, used both when
 * spooling and by SpoolReader. Sample and marker SpoolRecord values go into chunk files numbered
 * by ChunkIndexForTime. The manifest has one item per line: a magic line with the version, then
 * tagged lines for origin, start time, buffer length, headers and streams. Each field is escaped
 * before the fields are joined with tabs, so values round-trip through WriteManifest and
 * TryParseManifest.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Race_Hub_Scripts.DataGraph
{
    /// <summary>
    /// The on-disk spool format.
    ///
    /// Spool directory:
    ///   manifest.txt   - text metadata: origin, start time, buffer length, headers, stream definitions.
    ///   chunk_NNNNNN.bin - sample and marker records in 5-second session-time chunks (binary).
    ///
    /// The manifest is rewritten whenever the metadata changes.
    ///
    /// Text fields are tab-separated; backslash, tab, newline and carriage return are escaped with
    /// two-character sequences.
    /// </summary>
    internal static class SpoolFormat
    {
        public const string ManifestFileName = "manifest.txt";
        public const string ManifestTempFileName = "manifest.tmp";
        public const string ChunkFilePrefix = "chunk_";
        public const string ChunkFileExtension = ".bin";

        /// <summary>Length of one data chunk, in seconds of session time.</summary>
        public const double ChunkSeconds = 5.0;

        public const int Version = 1;

        /// <summary>
        /// The type byte at the start of each chunk record; the reader stops reading a chunk at any
        /// other value.
        /// </summary>
        public const byte RecordSample = 1;
        public const byte RecordMarker = 2;

        /// <summary>Fixed size of a sample record: type byte + stream id + session time + value.</summary>
        public const int SampleRecordSize = 1 + 2 + 8 + 4;

        private const string MagicLine = "DataGraphSpool";

        public static string ChunkFileName(int index)
        {
            // Six zero-padded digits keep the names in index order: 7 gives chunk_000007.bin.
            return ChunkFilePrefix + index.ToString("D6") + ChunkFileExtension;
        }

        public static int ChunkIndexForTime(double t)
        {
            // Truncates: t = 12.3 gives chunk 2 (12.3 / 5 = 2.46), and zero or negative times all
            // go to chunk 0.
            return t <= 0.0 ? 0 : (int)(t / ChunkSeconds);
        }

        public static bool TryParseChunkIndex(string fileName, out int index)
        {
            index = -1;
            // Only names made of the prefix, a middle part and the extension pass; the manifest
            // and any other file are ignored.
            if (!fileName.StartsWith(ChunkFilePrefix, StringComparison.Ordinal) ||
                !fileName.EndsWith(ChunkFileExtension, StringComparison.Ordinal))
                return false;
            string digits = fileName.Substring(ChunkFilePrefix.Length,
                fileName.Length - ChunkFilePrefix.Length - ChunkFileExtension.Length);
            // NumberStyles.None allows digits only, so signs, spaces and an empty middle
            // (chunk_.bin) fail.
            return int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out index);
        }

        // ------------------------------------------------------------- manifest

        public static string WriteManifest(RecordingData data)
        {
            var inv = CultureInfo.InvariantCulture;
            var sb = new StringBuilder();
            // The first line holds the magic word and the version; TryParseManifest checks only
            // that it starts with the magic word.
            AppendLine(sb, MagicLine, Version.ToString(inv));
            AppendLine(sb, "origin", data.Origin.ToString());
            AppendLine(sb, "startedUtc", data.StartedUtc);
            // The R format round-trips the exact double under the invariant culture.
            AppendLine(sb, "bufferSeconds", data.BufferSeconds.ToString("R", inv));

            foreach (var header in data.Headers)
                AppendLine(sb, "header", header.Key, header.Value);

            foreach (var stream in data.Streams)
            {
                StreamOptions o = stream.Options;
                // A color becomes four comma-separated invariant floats, or "-" when unset, which
                // ParseColor turns back into null.
                string color = o.Color.HasValue
                    ? string.Join(",", new[]
                    {
                        o.Color.Value.r.ToString("R", inv),
                        o.Color.Value.g.ToString("R", inv),
                        o.Color.Value.b.ToString("R", inv),
                        o.Color.Value.a.ToString("R", inv),
                    })
                    : "-";
                // Eight fields in a fixed order, which TryParseManifest reads by position; a "-"
                // for YAxis fails to parse there and leaves YAxis unset.
                AppendLine(sb, "stream",
                    stream.Id.ToString(inv),
                    stream.Name,
                    o.Kind.ToString(),
                    o.YAxis.HasValue ? o.YAxis.Value.ToString() : "-",
                    o.Style.ToString(),
                    o.Unit ?? string.Empty,
                    color);
            }
            return sb.ToString();
        }

        /// <summary>Parses a manifest into metadata; samples and markers are loaded separately from the chunks.</summary>
        public static bool TryParseManifest(string text, out RecordingData data)
        {
            data = new RecordingData();
            var inv = CultureInfo.InvariantCulture;
            // Splitting on raw newlines works because Escape turned every newline inside a value
            // into a two-character sequence.
            string[] lines = text.Split('\n');
            if (lines.Length == 0 || !lines[0].StartsWith(MagicLine, StringComparison.Ordinal))
                return false;

            foreach (string rawLine in lines)
            {
                // Also accepts files with CRLF line ends.
                string line = rawLine.TrimEnd('\r');
                if (line.Length == 0)
                    continue;
                // Splitting before unescaping keeps escaped tabs inside a field from acting as
                // separators.
                string[] f = line.Split('\t');
                for (int i = 0; i < f.Length; i++)
                    f[i] = Unescape(f[i]);

                // Unknown tags, including the magic line itself, fall through and are ignored, so
                // the tags may come in any order.
                switch (f[0])
                {
                    case "origin":
                        if (f.Length >= 2)
                            Enum.TryParse(f[1], out data.Origin);
                        break;
                    case "startedUtc":
                        if (f.Length >= 2)
                            data.StartedUtc = f[1];
                        break;
                    case "bufferSeconds":
                        // An unparsable value leaves 0, which the recorder clamps up to its
                        // minimum when loading.
                        if (f.Length >= 2)
                            double.TryParse(f[1], NumberStyles.Float, inv, out data.BufferSeconds);
                        break;
                    case "header":
                        if (f.Length >= 3)
                            data.Headers.Add(new System.Collections.Generic.KeyValuePair<string, string>(f[1], f[2]));
                        break;
                    case "stream":
                        if (f.Length < 8)
                            break;
                        if (!int.TryParse(f[1], NumberStyles.Integer, inv, out int id))
                            break;
                        var options = new StreamOptions();
                        Enum.TryParse(f[3], out options.Kind);
                        if (Enum.TryParse(f[4], out YAxisMode axis))
                            options.YAxis = axis;
                        Enum.TryParse(f[5], out options.Style);
                        // An empty unit field maps back to null, matching the writer's
                        // null-to-empty.
                        options.Unit = f[6].Length == 0 ? null : f[6];
                        options.Color = ParseColor(f[7]);
                        data.Streams.Add(new RecordingData.Stream { Id = id, Name = f[2], Options = options });
                        break;
                }
            }
            // Returns true once the magic line matches, even when some lines failed to parse.
            return true;
        }

        private static StreamColor? ParseColor(string text)
        {
            string[] parts = text.Split(',');
            // Anything other than exactly four parts, including "-", means no color.
            if (parts.Length != 4)
                return null;
            var inv = CultureInfo.InvariantCulture;
            var values = new float[4];
            for (int i = 0; i < 4; i++)
            {
                if (!float.TryParse(parts[i], NumberStyles.Float, inv, out values[i]))
                    return null;
            }
            return new StreamColor(values[0], values[1], values[2], values[3]);
        }

        // ------------------------------------------------------------ escaping

        private static void AppendLine(StringBuilder sb, params string[] fields)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0)
                    sb.Append('\t');
                sb.Append(Escape(fields[i]));
            }
            sb.Append('\n');
        }

        private static string Escape(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;
            // Null and empty both become an empty field. Backslashes are doubled first so the ones
            // added by the later replacements are not doubled again: a, tab, b becomes a,
            // backslash, t, b.
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            // Without a backslash nothing is escaped, so the input is returned as is.
            if (s.IndexOf('\\') < 0)
                return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // A lone backslash at the very end is kept as is.
                if (c != '\\' || i == s.Length - 1)
                {
                    sb.Append(c);
                    continue;
                }
                char next = s[++i];
                // Any other escaped character maps to itself, which covers the doubled backslash.
                sb.Append(next switch
                {
                    'n' => '\n',
                    't' => '\t',
                    'r' => '\r',
                    _ => next,
                });
            }
            return sb.ToString();
        }
    }

    /// <summary>One spool record destined for a chunk file.</summary>
    internal readonly struct SpoolRecord
    {
        public readonly byte Type;
        /// <summary>
        /// A 16-bit stream id, matching the two-byte field in a sample record; unused for markers.
        /// </summary>
        public readonly ushort StreamId;
        public readonly double T;
        public readonly float V;
        /// <summary>
        /// Label and Category are set only for markers.
        /// </summary>
        public readonly string Label;
        public readonly string Category;

        private SpoolRecord(byte type, ushort streamId, double t, float v, string label, string category)
        {
            Type = type;
            StreamId = streamId;
            T = t;
            V = v;
            Label = label;
            Category = category;
        }

        public static SpoolRecord Sample(int streamId, double t, float v)
        {
            // The int id is narrowed to ushort to fit the record layout.
            return new SpoolRecord(SpoolFormat.RecordSample, (ushort)streamId, t, v, null, null);
        }

        public static SpoolRecord Marker(in Marker marker)
        {
            // Markers belong to no stream, so the id is 0 and the value is unused.
            return new SpoolRecord(SpoolFormat.RecordMarker, 0, marker.T, 0f, marker.Label, marker.Category);
        }
    }
}
