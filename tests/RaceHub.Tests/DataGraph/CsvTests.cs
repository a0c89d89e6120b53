/*
 * Checks that CsvExporter writes a DataRecorder's recording as metadata lines, a blank line, a
 * column line and one row per instant. It also checks that CsvImporter reads such a file back into
 * streams, headers and markers. The first tests load data into a recorder, export it to a
 * temporary file, and inspect the text or import it again. The last three feed hand-written files
 * to the importer to check its error messages and how it infers stream kinds.
 */
using System.Collections.Generic;
using System.IO;
using Race_Hub_Scripts.DataGraph;
using Xunit;

namespace RaceHub.Tests.DataGraph
{
    [Collection("DataGraph")]
    public class CsvTests
    {
        /// <summary>
        /// Each case gives the format, the expected data rows joined with "|", and the field
        /// separator; DanishExcel writes ';' between fields and uses a decimal comma.
        /// </summary>
        [Theory]
        [InlineData(CsvFormat.DanishExcel, "Time (s);Engine/rpm;Engine/gear;Markers|0,000000;1,5;;|1,000000;1,5;3;lap|2,000000;2,5;3;pit", ';')]
        [InlineData(CsvFormat.Standard, "Time (s),Engine/rpm,Engine/gear,Markers|0.000000,1.5,,|1.000000,1.5,3,lap|2.000000,2.5,3,pit", ',')]
        public void Exports_one_row_an_instant_carrying_values_forward_with_markers(CsvFormat format, string table, char d)
        {
            using var temp = new TempFolder();
            using var rec = new DataRecorder();
            rec.Load(Kit.Session());
            // With Kit.Session the instants are 0, 1 and 2, giving 3 rows and 4 columns (time,
            // rpm, gear, markers). At 0 the gear cell is empty, as gear has no sample yet. At 1
            // rpm 1.5 is carried forward, and at 2 gear 3 is carried forward.
            CsvExporter.Result result = CsvExporter.Export(rec, temp["out.csv"], format);

            Assert.Equal((3, 4), (result.Rows, result.Columns));
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(temp["out.csv"])[..3]);
            string[] lines = File.ReadAllLines(temp["out.csv"]);
            Assert.Equal("Recorded (UTC)" + d + "2026-05-01T10:00:00.0000000Z", lines[0]);
            Assert.StartsWith("Exported (UTC)" + d, lines[1]);
            Assert.Equal("Car" + d + "GT3", lines[2]);
            Assert.Equal("", lines[3]);
            // Four metadata lines (recorded, exported, the Car header and a blank line) come
            // before the table, which starts at lines[4]; the export time changes on each run, so
            // only its label is checked.
            Assert.Equal(table, string.Join("|", lines[4..]));
        }

        [Fact]
        public void A_range_export_carries_in_the_values_at_its_start()
        {
            using var temp = new TempFolder();
            using var rec = new DataRecorder();
            rec.Load(Kit.Session());
            CsvExporter.Export(rec, temp["out.csv"], CsvFormat.Standard, 1.5, 2d);
            string[] lines = File.ReadAllLines(temp["out.csv"]);
            // The range 1.5 to 2 holds only the instant 2. Gear still shows 3 although its sample
            // at 1 lies before the range, and the lap marker at 1 is left out. The line before the
            // last is the column line, so this is the only data row.
            Assert.Equal("2.000000,2.5,3,pit", lines[^1]);
            Assert.Equal("Time (s),Engine/rpm,Engine/gear,Markers", lines[^2]);
        }

        [Fact]
        public void Quoted_names_headers_and_joined_markers_survive_export_and_import()
        {
            using var temp = new TempFolder();
            var data = new RecordingData
            {
                Headers = { new KeyValuePair<string, string>("Note", "say \"hi\"") },
                Streams = { new RecordingData.Stream { Name = "Temp;oil", Samples = { new Sample(0, 1f) } } },
                Markers = { new Marker(0, "a", null), new Marker(0, "b; c", null) },
            };
            using var rec = new DataRecorder();
            rec.Load(data);
            CsvExporter.Export(rec, temp["out.csv"], CsvFormat.DanishExcel, extraHeaders: new Dictionary<string, string> { ["Driver"] = "Jo" });
            string[] lines = File.ReadAllLines(temp["out.csv"]);
            // A field holding the separator or a quote is put in quotes with each quote doubled.
            // Two markers at one instant share a cell joined by " | ". Extra headers follow the
            // recording's own, and lines[2..] skips the first two metadata lines.
            Assert.Equal(new[] { "Note;\"say \"\"hi\"\"\"", "Driver;Jo", "", "Time (s);\"Temp;oil\";Markers", "0,000000;1;\"a | b; c\"" }, lines[2..]);

            // The import splits the joined marker cell back into its two labels and unquotes names
            // and values; the extra Driver header comes back as an ordinary header.
            Assert.True(CsvImporter.TryImport(temp["out.csv"], out RecordingData back, out _));
            Assert.Equal("Temp;oil", back.Streams[0].Name);
            Assert.Equal(new[] { "say \"hi\"", "Jo" }, back.Headers.ConvertAll(h => h.Value));
            Assert.Equal(new[] { "a", "b; c" }, back.Markers.ConvertAll(m => m.Label));
        }

        [Theory]
        [InlineData(CsvFormat.DanishExcel)]
        [InlineData(CsvFormat.Standard)]
        public void Imports_an_export_back_into_streams_headers_and_markers(CsvFormat format)
        {
            using var temp = new TempFolder();
            using (var rec = new DataRecorder())
            {
                rec.Load(Kit.Session());
                CsvExporter.Export(rec, temp["out.csv"], format);
            }

            Assert.True(CsvImporter.TryImport(temp["out.csv"], out RecordingData data, out string error));
            Assert.Null(error);
            // The origin comes back as Imported, though the exported session was Recorded.
            Assert.Equal((DataOrigin.Imported, "2026-05-01T10:00:00.0000000Z"), (data.Origin, data.StartedUtc));
            Assert.Equal(new[] { new KeyValuePair<string, string>("Car", "GT3") }, data.Headers);
            Assert.Equal(new[] { "Engine/rpm", "Engine/gear" }, data.Streams.ConvertAll(s => s.Name));
            // Every non-empty cell becomes a sample, so the carried rpm value at 1 is now a sample
            // of its own, while gear gets none at 0, where its cell was empty.
            Assert.Equal("0=1.5 1=1.5 2=2.5", Kit.Text(data.Streams[0].Samples));
            Assert.Equal("1=3 2=3", Kit.Text(data.Streams[1].Samples));
            Assert.Equal(new[] { "1 lap", "2 pit" }, data.Markers.ConvertAll(m => m.T + " " + m.Label));
        }

        [Fact]
        public void Import_fails_with_an_error_for_a_file_that_is_not_an_export_or_not_there()
        {
            using var temp = new TempFolder();
            File.WriteAllText(temp["notes.csv"], "name,lap\nJo,1\n");
            Assert.False(CsvImporter.TryImport(temp["notes.csv"], out RecordingData data, out string error));
            Assert.Null(data);
            Assert.Equal("No 'Time (s)' column header found - not a Device Data Graph export", error);

            Assert.False(CsvImporter.TryImport(temp["missing.csv"], out _, out error));
            Assert.StartsWith("Could not read '" + temp["missing.csv"] + "'", error);
        }

        [Fact]
        public void Import_rejects_a_bad_time_or_value_naming_its_row()
        {
            using var temp = new TempFolder();
            // With ';' as separator the time '0,5' reads as a decimal comma, so the failure falls
            // on the value 'abc'; the first line under the column line is reported as row 2.
            File.WriteAllText(temp["a.csv"], "Time (s);x;Markers\n0,5;abc;\n");
            Assert.False(CsvImporter.TryImport(temp["a.csv"], out _, out string error));
            Assert.Equal("Invalid value 'abc' in column 'x' on data row 2", error);
            File.WriteAllText(temp["b.csv"], "Time (s),x,Markers\nzero,1,\n");
            Assert.False(CsvImporter.TryImport(temp["b.csv"], out _, out error));
            Assert.Equal("Invalid time 'zero' on data row 2", error);
        }

        [Fact]
        public void Import_infers_each_stream_kind_from_its_values()
        {
            using var temp = new TempFolder();
            File.WriteAllText(temp["k.csv"], "Time (s),flag,count,level,Markers\n0,1,2,0.5,\n1,0,3,1,\n");
            Assert.True(CsvImporter.TryImport(temp["k.csv"], out RecordingData data, out _));
            // flag holds only 0 and 1 and becomes Bool, count holds whole numbers and becomes Int,
            // and level has 0.5 and becomes Float.
            Assert.Equal(new[] { StreamValueKind.Bool, StreamValueKind.Int, StreamValueKind.Float }, data.Streams.ConvertAll(s => s.Options.Kind));
        }
    }
}
