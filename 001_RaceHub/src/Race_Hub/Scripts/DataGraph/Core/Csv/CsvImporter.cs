using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Race_Hub_Scripts.DataGraph
{
    /// <summary>
    /// Reads an exported CSV back into a RecordingData, so a saved recording
    /// opens again with its streams, headers and markers.
    ///
    /// This reader assumes the exporter's RFC 4180 output and never
    /// guesses: the delimiter is read back out of the header row
    /// ("Time (s)" followed by it), quoted fields are unwrapped with
    /// doubled quotes collapsed, and cell values go through the decimal
    /// separator the same format dictates.
    /// </summary>
    public static class CsvImporter
    {
        /// <summary>
        /// File.ReadAllText strips a leading byte-order mark when it finds one. Any read failure
        /// becomes an error message instead of an exception.
        /// </summary>
        public static bool TryImport(string path, out RecordingData data, out string error)
        {
            string text;
            try
            {
                text = File.ReadAllText(path, Encoding.UTF8);
            }
            catch (Exception e)
            {
                data = null;
                error = "Could not read '" + path + "': " + e.Message;
                return false;
            }

            return TryParse(text, out data, out error);
        }

        /// <summary>
        /// On failure, data may be null or a partly filled recording. Check the return value, not
        /// data.
        /// </summary>
        internal static bool TryParse(string text, out RecordingData data, out string error)
        {
            data = null;
            error = null;

            CsvFormat format;
            if (!TryDetectFormat(text, out format))
            {
                error = "No 'Time (s)' column header found - not a Device Data Graph export";
                return false;
            }

            char delimiter = CsvFormatSettings.Delimiter(format);
            NumberFormatInfo numbers = CsvFormatSettings.Numbers(format);
            List<List<string>> rows = ParseRows(text, delimiter);

            data = new RecordingData { Origin = DataOrigin.Imported };

            // Header block: key-value rows until the column header. Rows
            // with fewer than two fields or an empty key are skipped.
            int r = 0;
            for (; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                // row[0] always exists, because ParseRows never yields an empty row.
                if (row[0] == CsvFormatSettings.TimeColumnName)
                {
                    break;
                }
                if (row.Count < 2 || row[0].Length == 0)
                {
                    continue;
                }

                switch (row[0])
                {
                    case CsvFormatSettings.ExportedHeaderKey:
                        // This file's own export time, not the recording's,
                        // so it is not kept; a re-export writes a new one.
                        break;

                    case CsvFormatSettings.RecordedHeaderKey:
                        // Not added to Headers: StartedUtc is the dedicated
                        // home for it and the exporter rewrites the row
                        // from there, so keeping a copy would duplicate it.
                        data.StartedUtc = row[1];
                        break;

                    default:
                        // Any other pair passes through verbatim.
                        data.Headers.Add(new KeyValuePair<string, string>(row[0], row[1]));
                        break;
                }
            }

            if (r >= rows.Count)
            {
                error = "Column header row missing";
                return false;
            }

            List<string> columns = rows[r++];
            // LastIndexOf lets a stream that happens to be named "Markers" stay a stream. The
            // check > 0 excludes column 0, which is Time. Without a Markers column, every column
            // after Time is a stream.
            int markersColumn = columns.LastIndexOf(CsvFormatSettings.MarkersColumnName);
            int streamColumnEnd = markersColumn > 0 ? markersColumn : columns.Count;
            for (int c = 1; c < streamColumnEnd; c++)
            {
                data.Streams.Add(new RecordingData.Stream { Name = columns[c] });
            }

            for (; r < rows.Count; r++)
            {
                List<string> row = rows[r];

                // A blank line parses as one empty field, not as a data
                // row - skip it silently rather than parsing a time from it.
                if (row.Count == 1 && row[0].Length == 0)
                {
                    continue;
                }

                double t;
                if (!double.TryParse(row[0], NumberStyles.Float, numbers, out t))
                {
                    // r counts every parsed row, header block included. So r + 1 matches the file
                    // line as long as no quoted field spans lines.
                    error = "Invalid time '" + row[0] + "' on data row " + (r + 1);
                    return false;
                }

                // A short row simply has no samples for its missing columns. Cells beyond the
                // stream columns are ignored.
                for (int c = 1; c < streamColumnEnd && c < row.Count; c++)
                {
                    // Empty cell = no value on that stream yet at this time.
                    if (row[c].Length == 0)
                    {
                        continue;
                    }

                    float v;
                    if (!float.TryParse(row[c], NumberStyles.Float, numbers, out v))
                    {
                        error = "Invalid value '" + row[c] + "' in column '"
                              + columns[c] + "' on data row " + (r + 1);
                        return false;
                    }

                    // Every filled cell becomes a sample. Values the exporter carried forward come
                    // back as repeated samples at each row time.
                    data.Streams[c - 1].Samples.Add(new Sample(t, v));
                }

                if (markersColumn > 0 && markersColumn < row.Count && row[markersColumn].Length > 0)
                {
                    // StringSplitOptions.None keeps empty pieces, so an empty label between
                    // separators is still added as a marker.
                    string[] labels = row[markersColumn].Split(
                        new[] { CsvExporter.MarkerSeparator }, StringSplitOptions.None);
                    foreach (string label in labels)
                    {
                        data.Markers.Add(new Marker(t, label, null));
                    }
                }
            }

            // The file carries no value types, so the kind of each stream
            // is inferred back from what its samples contain.
            foreach (RecordingData.Stream stream in data.Streams)
            {
                stream.Options.Kind = InferKind(stream.Samples);
            }

            return true;
        }

        // The format is read from the bytes themselves. The column header
        // is written unquoted ('Time (s)' never contains a delimiter), so a
        // header row begins exactly "Time (s);" or "Time (s),".
        static bool TryDetectFormat(string text, out CsvFormat format)
        {
            // Only a placeholder. The out value means something only when the method returns true.
            format = CsvFormat.DanishExcel;
            const string key = CsvFormatSettings.TimeColumnName;
            int index = text.StartsWith(key, StringComparison.Ordinal) ? 0 : -1;
            if (index < 0)
            {
                // A BOM or header pairs may precede it; guard against a
                // key mentioned mid-line matching.
                index = text.IndexOf("\n" + key, StringComparison.Ordinal);
                if (index < 0)
                {
                    return false;
                }
                // Moves from the matched newline onto the first character of the key.
                index += 1;
            }

            int after = index + key.Length;
            // A key at the very end of the text has no delimiter after it, so it is not a header.
            if (after >= text.Length)
            {
                return false;
            }

            switch (text[after])
            {
                case ',': format = CsvFormat.Standard;    return true;
                case ';': format = CsvFormat.DanishExcel; return true;
                default:  return false;
            }
        }

        // Only 0 and 1 reads as Bool, whole numbers as Int, anything else
        // as Float. The scan stops at the first fractional value.
        static StreamValueKind InferKind(List<Sample> samples)
        {
            if (samples.Count == 0)
            {
                return StreamValueKind.Float;
            }

            bool boolish = true;
            bool whole = true;
            foreach (Sample sample in samples)
            {
                float v = sample.V;
                if (v != 0f && v != 1f)
                {
                    boolish = false;
                }
                // Byte, Short and Int all round-trip as Int.
                if (v != MathF.Round(v))
                {
                    whole = false;
                }
                if (!whole)
                {
                    // Stopping early is harmless: a fractional value is neither 0 nor 1, so
                    // boolish is already false by then.
                    break;
                }
            }

            if (boolish)
            {
                return StreamValueKind.Bool;
            }
            return whole ? StreamValueKind.Int : StreamValueKind.Float;
        }

        // RFC 4180 re-reader, the counterpart of the exporter's quoting:
        // fields separated by the delimiter, rows by CRLF or LF, any field
        // may be wrapped in '"', and a doubled '""' inside a quoted field
        // is one literal quote. A blank line is a single empty field -
        // never an empty row.
        internal static List<List<string>> ParseRows(string text, char delimiter)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;

            int i = 0;
            // Tolerate a leading byte-order mark left in the text.
            if (text.Length > 0 && text[0] == '\uFEFF')
            {
                i = 1;
            }

            while (i < text.Length)
            {
                char c = text[i];
                if (quoted)
                {
                    // Inside quotes, delimiters and line breaks are literal field content.
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i += 1;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        field.Append(c);
                    }
                    i += 1;
                    continue;
                }

                // A quote opens quoted mode wherever it appears in a field, and the quote itself
                // is not kept. For example, ab"c;d"e reads as one field, abc;de.
                if (c == '"')
                {
                    quoted = true;
                }
                else if (c == delimiter)
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r')
                {
                    // CR outside quotes is dropped; LF ends the row.
                }
                else if (c == '\n')
                {
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else
                {
                    field.Append(c);
                }
                i += 1;
            }

            // A final line without a terminator still holds a row.
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }

            return rows;
        }
    }
}
