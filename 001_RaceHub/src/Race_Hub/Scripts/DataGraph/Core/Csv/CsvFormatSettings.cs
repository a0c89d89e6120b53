using System.Globalization;

namespace Race_Hub_Scripts.DataGraph
{
    /// <summary>
    /// The settings that differ between the two CSV conventions in use:
    /// the delimiter and the decimal separator, plus the shared column and
    /// header names.
    ///
    /// Quoting and encoding are deliberately not part of a format: the
    /// exporter always quotes by RFC 4180 and always writes a byte-order
    /// mark because Excel's Danish locale mis-detects UTF-8 without one.
    /// </summary>
    internal static class CsvFormatSettings
    {
        /// <summary>
        /// Danish Excel uses ',' as its decimal mark, so its fields need ';'. Every other format
        /// gets ','.
        /// </summary>
        public static char Delimiter(CsvFormat format)
        {
            return format == CsvFormat.DanishExcel ? ';' : ',';
        }

        /// <summary>
        /// Returns shared instances that are clones, not read-only. Callers must not change them,
        /// or every later export and import would change too.
        /// </summary>
        public static NumberFormatInfo Numbers(CsvFormat format)
        {
            return format == CsvFormat.DanishExcel ? DanishNumbers : StandardNumbers;
        }

        // The column names and the header keys with a special meaning,
        // shared by the exporter and the importer.
        public const string TimeColumnName = "Time (s)";
        public const string MarkersColumnName = "Markers";
        public const string RecordedHeaderKey = "Recorded (UTC)";
        public const string ExportedHeaderKey = "Exported (UTC)";

        static NumberFormatInfo CreateNumberFormat(string decimalSeparator)
        {
            // Plain decimals, no thousands grouping: group separators are
            // locale trouble on import both ways, and a signal column is
            // far too narrow for them to help a reader anyway.
            NumberFormatInfo format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            // Everything else stays as in the invariant culture, so signs and exponents read the
            // same in both formats.
            format.NumberDecimalSeparator = decimalSeparator;
            format.NumberGroupSeparator = string.Empty;
            return format;
        }

        static readonly NumberFormatInfo DanishNumbers = CreateNumberFormat(",");
        static readonly NumberFormatInfo StandardNumbers = CreateNumberFormat(".");
    }
}
