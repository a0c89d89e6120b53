/*
 * Shared helpers for the DataGraph tests. TempFolder gives each test its own directory, deleted on
 * Dispose, and LogCapture routes DataGraphLog's static warning and error handlers into a list. Kit
 * reads a stream's samples out as text and builds the sample session that most tests load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Race_Hub_Scripts.DataGraph;
using Xunit;

namespace RaceHub.Tests.DataGraph
{
    // DataGraphLog's handlers are static, so the DataGraph test classes run one after another.
    [CollectionDefinition("DataGraph")]
    public class DataGraphCollection { }

    sealed class TempFolder : IDisposable
    {
        /// <summary>
        /// A fresh GUID for each instance keeps runs from sharing a folder; the indexer only builds
        /// paths and creates no file.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "racehub-datagraph-" + Guid.NewGuid().ToString("N"));
        public TempFolder() { Directory.CreateDirectory(Root); }
        public string this[string name] => Path.Combine(Root, name);
        /// <summary>
        /// An IOException while deleting is swallowed, so a file still in use leaves the folder
        /// behind rather than failing the test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(Root, true); } catch (IOException) { } }
    }

    sealed class LogCapture : IDisposable
    {
        readonly List<string> lines = new List<string>();
        public LogCapture() { DataGraphLog.WarningHandler = Add; DataGraphLog.ErrorHandler = Add; }
        void Add(string m) { lock (lines) lines.Add(m); }
        public string Text { get { lock (lines) return string.Join("\n", lines); } }
        /// <summary>
        /// Dispose sets both handlers to null rather than restoring any earlier ones.
        /// </summary>
        public void Dispose() { DataGraphLog.WarningHandler = null; DataGraphLog.ErrorHandler = null; }
    }

    static class Kit
    {
        public static List<Sample> All(StreamHandle stream)
        {
            var list = new List<Sample>();
            // false asks for only the samples inside the range, without the neighbour on each
            // side.
            stream.CopyRange(double.MinValue, double.MaxValue, list, false);
            return list;
        }

        /// <summary>
        /// Invariant culture keeps the decimal point, as in "0=1.5 2=2.5", whatever the machine's
        /// culture.
        /// </summary>
        public static string Text(IEnumerable<Sample> samples) =>
            string.Join(" ", System.Linq.Enumerable.Select(samples, s => s.T.ToString(System.Globalization.CultureInfo.InvariantCulture) + "=" + s.V.ToString(System.Globalization.CultureInfo.InvariantCulture)));

        /// <summary>A finished session: rpm at 0 and 2, gear at 1, markers at 1 and 2.</summary>
        public static RecordingData Session() => new RecordingData
        {
            Origin = DataOrigin.Recorded,
            StartedUtc = "2026-05-01T10:00:00.0000000Z",
            BufferSeconds = 120,
            Headers = { new KeyValuePair<string, string>("Car", "GT3") },
            Streams =
            {
                new RecordingData.Stream { Name = "Engine/rpm", Samples = { new Sample(0, 1.5f), new Sample(2, 2.5f) } },
                new RecordingData.Stream { Name = "Engine/gear", Options = new StreamOptions { Unit = "#" }, Samples = { new Sample(1, 3f) } },
            },
            Markers = { new Marker(1, "lap", "timing"), new Marker(2, "pit", null) },
        };
    }
}
