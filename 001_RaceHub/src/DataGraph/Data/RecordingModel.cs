/*
 * Declares two byte-sized enums: a CSV format choice and where a recording's data came from.
 */
namespace Race_Hub_Scripts.DataGraph {
    public enum CsvFormat : byte {
        DanishExcel,
        Standard
    }

    public enum DataOrigin : byte {
        None,
        Recorded,
        Imported
    }
}
