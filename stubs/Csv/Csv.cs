// Stand-in for the Csv library (namespace Csv: CsvReader, CsvOptions, HeaderMode, ICsvLine).
// Reads text line by line, skipping empty lines, splitting on the separator with quoted fields kept whole.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Csv
{
    /// <summary>
    /// ReadFromText lazily yields one indexed line per nonblank input line, dropping the first
    /// nonblank line when a header is present; Split cuts on the separator outside double quotes, a
    /// doubled quote inside quotes giving one quote.
    /// </summary>
    public enum HeaderMode { HeaderPresent, HeaderAbsent }

    public class CsvOptions
    {
        public char Separator { get; set; } = ',';
        public HeaderMode HeaderMode { get; set; } = HeaderMode.HeaderPresent;
    }

    public interface ICsvLine
    {
        string this[int index] { get; }
    }

    public static class CsvReader
    {
        private sealed class Line : ICsvLine
        {
            private readonly string[] _values;
            public Line(string[] values) { _values = values; }
            public string this[int index] => _values[index];
        }

        public static IEnumerable<ICsvLine> ReadFromText(string csv, CsvOptions options = null)
        {
            options ??= new CsvOptions();
            using var reader = new StringReader(csv ?? string.Empty);
            var headerSkipped = options.HeaderMode == HeaderMode.HeaderAbsent;
            string text;
            while ((text = reader.ReadLine()) != null)
            {
                if (text.Trim().Length == 0) continue;
                if (!headerSkipped)
                {
                    headerSkipped = true;
                    continue;
                }
                yield return new Line(Split(text, options.Separator));
            }
        }

        private static string[] Split(string text, char separator)
        {
            var values = new List<string>();
            var current = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '"')
                {
                    if (quoted && i + 1 < text.Length && text[i + 1] == '"') { current.Append('"'); i++; }
                    else quoted = !quoted;
                }
                else if (c == separator && !quoted)
                {
                    values.Add(current.ToString());
                    current.Clear();
                }
                else current.Append(c);
            }
            values.Add(current.ToString());
            return values.ToArray();
        }
    }
}
