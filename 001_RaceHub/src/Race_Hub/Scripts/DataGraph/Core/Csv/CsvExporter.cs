using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Race_Hub_Scripts.DataGraph
{
    /// <summary>
    /// Writes a recording as CSV on a shared, gap-free time axis.
    ///
    /// Every stream has its own sample times, but the file needs one row
    /// per instant. The exporter therefore visits every instant that any
    /// stream or marker recorded, and fills a column by carrying the last
    /// value forward - a signal that has not spoken at that instant shows
    /// its previous value. Before a stream's first sample its cell stays
    /// empty, unless the export starts after the recording did; then the
    /// value at the start of the range is carried in.
    ///
    /// The file is UTF-8 with a byte-order mark: Excel's Danish locale
    /// mis-detects an unmarked UTF-8 file as ANSI, and since the preset
    /// also uses ';' and ',' everything after that mis-detection lands in
    /// one column. The mark costs nothing at any other tool.
    /// </summary>
    public static class CsvExporter
    {
        /// <summary>
        /// Excel's hard row limit, for checking large captures before
        /// writing. A larger file is still valid CSV and only gets cut off
        /// when opened in Excel, which looks like data loss rather than a
        /// tool limit.
        /// </summary>
        public const int ExcelMaxRows = 1048576;

        /// <summary>
        /// Several markers at the same instant share one cell, joined by this string. The importer
        /// splits the cell on the same constant, so changing it changes how files that already
        /// exist read back.
        /// </summary>
        internal const string MarkerSeparator = " | ";

        /// <summary>
        /// Rows counts data rows only, not the header block, the blank line or the column header.
        /// Columns is one per stream plus Time and Markers.
        /// </summary>
        public readonly struct Result
        {
            public readonly int Rows;
            public readonly int Columns;

            public Result(int rows, int columns)
            {
                Rows = rows;
                Columns = columns;
            }
        }

        /// <summary>
        /// The full range is the default. The file at path is overwritten, not appended to.
        /// extraHeaders are written after the recording's own headers, in their enumeration order.
        /// </summary>
        public static Result Export(DataRecorder recorder, string path, CsvFormat format,
            double t0 = double.MinValue, double t1 = double.MaxValue,
            IReadOnlyDictionary<string, string> extraHeaders = null)
        {
            RecordingData data = recorder.ToRecordingData(t0, t1, true);

            // Carry-forward needs a starting value per stream. When we are
            // exporting from a time that is after the first sample, that
            // starting value is the reading at the range start - otherwise
            // the first rows would stay empty until each stream's next
            // sample inside the range.
            float?[] initialValues = new float?[data.Streams.Count];
            // Only an explicit start time needs carried-in values. With the default start, each
            // stream's cell stays empty until its first sample.
            if (t0 > double.MinValue)
            {
                for (int i = 0; i < data.Streams.Count; i++)
                {
                    // Streams are matched back by name. If the stream is not found, or has no
                    // reading at t0, its slot stays null and its cells stay empty until its first
                    // sample in range.
                    StreamHandle stream = recorder.FindStream(data.Streams[i].Name);
                    float value;
                    if (stream != null && stream.TryGetValueAt(t0, out value))
                    {
                        initialValues[i] = value;
                    }
                }
            }

            if (extraHeaders != null)
            {
                foreach (var pair in extraHeaders)
                {
                    data.Headers.Add(pair);
                }
            }

            // UTF8Encoding(true) is what emits the byte-order mark. false means truncate rather
            // than append.
            using (StreamWriter writer = new StreamWriter(path, false, new UTF8Encoding(true)))
            {
                return Write(data, writer, format, initialValues);
            }
        }

        /// <summary>
        /// initialValues is indexed like data.Streams. If it is shorter, the rest stay null. If it
        /// is longer, the extra entries are ignored.
        /// </summary>
        internal static Result Write(RecordingData data, TextWriter writer, CsvFormat format,
            float?[] initialValues = null)
        {
            char delimiter = CsvFormatSettings.Delimiter(format);
            NumberFormatInfo numbers = CsvFormatSettings.Numbers(format);
            StringBuilder sb = new StringBuilder(1024);

            // Key/value header block first, one pair per row, followed by
            // an empty row that separates it from the table. The recording
            // start and the moment of export come first, then the
            // recording's own headers.
            List<KeyValuePair<string, string>> headerRows = new List<KeyValuePair<string, string>>();
            // A null start writes the row with an empty value. The importer then reads StartedUtc
            // back as an empty string, not null.
            headerRows.Add(new KeyValuePair<string, string>(CsvFormatSettings.RecordedHeaderKey,
                data.StartedUtc ?? string.Empty));
            // Round-trip "o" format under the invariant culture, so the machine's locale never
            // changes the timestamp text.
            headerRows.Add(new KeyValuePair<string, string>(CsvFormatSettings.ExportedHeaderKey,
                DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)));
            headerRows.AddRange(data.Headers);

            foreach (KeyValuePair<string, string> header in headerRows)
            {
                sb.Clear();
                AppendField(sb, header.Key, delimiter);
                sb.Append(delimiter);
                AppendField(sb, header.Value, delimiter);
                writer.WriteLine(sb.ToString());
            }
            writer.WriteLine();

            // Column layout: Time, stream 1, stream 2, ..., Markers. Kept
            // as the last column because it has the widest cells - a long
            // note would otherwise push every signal column sideways. The
            // names are the same constants the importer looks for.
            List<RecordingData.Stream> streams = data.Streams;
            sb.Clear();
            // Written without AppendField. The importer detects the format from this exact text
            // followed directly by the delimiter, so it must never be quoted.
            sb.Append(CsvFormatSettings.TimeColumnName);
            foreach (RecordingData.Stream stream in streams)
            {
                sb.Append(delimiter);
                AppendField(sb, stream.Name, delimiter);
            }
            sb.Append(delimiter).Append(CsvFormatSettings.MarkersColumnName);
            writer.WriteLine(sb.ToString());

            // Sorted, duplicate-free union of every sample and marker time. This is the row axis.
            double[] times = CollectDistinctTimes(data);

            // Per-stream cursor into its sample list, advancing alongside
            // the time axis so each instant costs O(streams) total.
            int[] cursors = new int[streams.Count];
            float?[] current = new float?[streams.Count];
            if (initialValues != null)
            {
                // Copied, so the caller's array is never changed by the carry-forward.
                Array.Copy(initialValues, current, Math.Min(initialValues.Length, current.Length));
            }

            int markerIndex = 0;
            List<Marker> markers = data.Markers;
            List<string> labels = new List<string>();

            foreach (double t in times)
            {
                sb.Clear();
                // Six fixed decimals. Two times that differ below a microsecond print alike:
                // 1.0000001 and 1.0000002 both become "1.000000".
                sb.Append(t.ToString("0.000000", numbers));

                for (int i = 0; i < streams.Count; i++)
                {
                    List<Sample> samples = streams[i].Samples;
                    // Cursors only move forward, so each stream's samples must be in ascending T.
                    // With <= a sample shows on its own row. When several samples share one T, the
                    // last one wins.
                    while (cursors[i] < samples.Count && samples[cursors[i]].T <= t)
                    {
                        current[i] = samples[cursors[i]].V;
                        cursors[i]++;
                    }

                    sb.Append(delimiter);
                    // Empty rather than a guessed zero before the first
                    // sample - zero is a real reading and would look
                    // like one.
                    if (current[i].HasValue)
                    {
                        // G9 gives enough digits for any float to parse back to the same value.
                        // For example, 0.1f prints as 0.100000001.
                        sb.Append(current[i].Value.ToString("G9", numbers));
                    }
                }

                sb.Append(delimiter);
                labels.Clear();
                // Markers must also be in ascending T. Every marker up to and including t lands in
                // this row's cell.
                while (markerIndex < markers.Count && markers[markerIndex].T <= t)
                {
                    labels.Add(markers[markerIndex].Label);
                    markerIndex++;
                }
                if (labels.Count > 0)
                {
                    AppendField(sb, string.Join(MarkerSeparator, labels), delimiter);
                }

                writer.WriteLine(sb.ToString());
            }

            return new Result(times.Length, streams.Count + 2);
        }

        /// <summary>
        /// Example: streams at {0, 1, 2} and {1, 3} plus a marker at 2 give {0, 1, 2, 3}. Equality
        /// is exact, so times that differ only in the last bit stay separate rows.
        /// </summary>
        static double[] CollectDistinctTimes(RecordingData data)
        {
            int capacity = data.Markers.Count;
            foreach (RecordingData.Stream stream in data.Streams)
            {
                capacity += stream.Samples.Count;
            }

            double[] times = new double[capacity];
            int count = 0;
            foreach (RecordingData.Stream stream in data.Streams)
            {
                foreach (Sample sample in stream.Samples)
                {
                    times[count++] = sample.T;
                }
            }
            foreach (Marker marker in data.Markers)
            {
                times[count++] = marker.T;
            }

            Array.Sort(times);

            int unique = 0;
            for (int i = 0; i < times.Length; i++)
            {
                // Comparing with the last value kept is enough, because the array is already
                // sorted.
                if (unique == 0 || times[i] != times[unique - 1])
                {
                    times[unique++] = times[i];
                }
            }
            Array.Resize(ref times, unique);
            return times;
        }

        // RFC 4180 quoting: wrap when the value holds the delimiter, a
        // quote or a line break, and double any inner quote. Without it a
        // name, header or marker label containing a delimiter lands in the
        // wrong column.
        internal static void AppendField(StringBuilder sb, string value, char delimiter)
        {
            // Null and empty both give an empty cell with nothing quoted.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            bool quote = value.IndexOf(delimiter) >= 0
                      || value.IndexOf('"') >= 0
                      || value.IndexOf('\n') >= 0
                      || value.IndexOf('\r') >= 0;
            if (!quote)
            {
                sb.Append(value);
                return;
            }

            // Example: a"b becomes "a""b".
            sb.Append('"').Append(value.Replace("\"", "\"\"")).Append('"');
        }
    }
}
