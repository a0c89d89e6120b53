/*
 * Shows a DataGraph session from start to finish, with the log routed to the console throughout. A
 * WaveSource pushes samples from its own thread into streams it adds on a DataRecorder that spools
 * under a fresh temp folder. The recording's streams and markers are printed, then exported to
 * CSV, imported back, and a second recorder recovers the spool. The whole temp tree is deleted at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Race_Hub_Scripts.DataGraph;

// The caller's part of DataGraph: route its log, record from a source, mark, export, import, recover.
DataGraphLog.MessageHandler = m => Console.WriteLine(m);
DataGraphLog.WarningHandler = m => Console.WriteLine("warning: " + m);
DataGraphLog.ErrorHandler = m => Console.WriteLine("error: " + m);
DataGraphLog.ExceptionHandler = e => Console.WriteLine("exception: " + e);

// A new GUID for each run keeps runs from sharing a spool folder.
string root = Path.Combine(Path.GetTempPath(), "DataGraphExample-" + Guid.NewGuid().ToString("N"));
string spool = Path.Combine(root, "spool");
string csv = Path.Combine(root, "session.csv");
Console.WriteLine("working under " + root);
try
{
    // 1. Record: the recorder starts a session, the source is started with it and stopped before the next Start.
    var recorder = new DataRecorder(spool, bufferSeconds: 30);
    var source = new WaveSource();
    recorder.StartRecording();
    recorder.SetHeader("Car", "Example GT");
    source.Start(recorder);
    Thread.Sleep(400);
    recorder.AddMarker("half way", "example");
    Thread.Sleep(400);
    source.Stop();
    recorder.Stop();
    Console.WriteLine($"recorded from '{source.DisplayName}' ({source.Settings[0].Name} = {source.Settings[0].Get()}), state {recorder.State}");
    foreach (StreamHandle stream in recorder.Streams)
    {
        // The stream's own first and last times are used as the range, so the stats cover every
        // sample it holds.
        stream.TryGetTimeRange(out double first, out double last);
        RangeStats stats = stream.ComputeStats(first, last);
        Console.WriteLine($"  {stream.Name}: {stats.Count} samples, {first:0.00}-{last:0.00} s, min {stats.Min:0.00}, max {stats.Max:0.00}, {stats.MeasuredRateHz:0} Hz");
    }
    var markers = new List<Marker>();
    // The range from double.MinValue to double.MaxValue takes every marker, whatever its time.
    recorder.GetMarkers(double.MinValue, double.MaxValue, markers);
    foreach (Marker marker in markers)
        Console.WriteLine($"  marker '{marker.Label}' ({marker.Category}) at {marker.T:0.00} s");

    // 2. Export as CSV (Danish Excel: ';' and ',' decimals) and read it back.
    CsvExporter.Result result = CsvExporter.Export(recorder, csv, CsvFormat.DanishExcel);
    Console.WriteLine($"exported {result.Rows} rows x {result.Columns} columns to {Path.GetFileName(csv)}:");
    string[] lines = File.ReadAllLines(csv);
    // Math.Min keeps a file shorter than seven lines from indexing past its end.
    for (int i = 0; i < Math.Min(7, lines.Length); i++)
        Console.WriteLine("  | " + lines[i]);
    if (CsvImporter.TryImport(csv, out RecordingData imported, out string error))
    {
        Console.WriteLine($"imported: origin {imported.Origin}, recorded {imported.StartedUtc}, {imported.Headers.Count} header(s), {imported.Markers.Count} marker(s)");
        foreach (RecordingData.Stream stream in imported.Streams)
            Console.WriteLine($"  {stream.Name}: {stream.Samples.Count} samples, kind {stream.Options.Kind}");
    }
    else
        Console.WriteLine("import failed: " + error);
    // The result is discarded; only the error text from importing a file that is not an export is
    // printed.
    CsvImporter.TryImport(Path.Combine(spool, "manifest.txt"), out _, out error);
    Console.WriteLine("importing the spool manifest instead: " + error);

    // 3. Recover: the first recorder is left undisposed, as after a crash; a new one reads its spool folder.
    using (var next = new DataRecorder(spool))
    {
        bool recovered = next.TryRecover();
        Console.WriteLine($"recovered from {Path.GetFileName(spool)}: {recovered}, origin {next.Origin}, headers {string.Join(", ", next.GetHeaders())}");
        foreach (StreamHandle stream in next.Streams)
            Console.WriteLine($"  {stream.Name}: {stream.Count} samples");
        next.GetMarkers(double.MinValue, double.MaxValue, markers);
        Console.WriteLine($"  {markers.Count} marker(s)");
    }
    // The first recorder is disposed only after the second has read its spool.
    recorder.Dispose();
}
finally
{
    // The recursive delete runs even when an exception ends the example early.
    Directory.Delete(root, true);
}

/// <summary>A source with its own thread: a sine wave and a gear count, pushed every 20 ms.</summary>
sealed class WaveSource : IDataSource
{
    Thread thread;
    volatile bool running;
    /// <summary>
    /// The thread reads this on every loop, so a value set through Settings changes the next sleep;
    /// 50 Hz gives 1000 / 50 = 20 ms.
    /// </summary>
    int rateHz = 50;

    public string DisplayName => "Wave";
    public bool IsAvailable => true;
    /// <summary>
    /// Each read builds a new array whose Get and Set lambdas close over this instance's rateHz.
    /// </summary>
    public IReadOnlyList<SourceSetting> Settings => new[]
    {
        new SourceSetting { Name = "Rate (Hz)", Kind = SourceSettingKind.Int, Min = 1, Max = 100, Get = () => rateHz, Set = v => rateHz = (int)v },
    };

    public void Start(DataRecorder recorder)
    {
        StreamHandle wave = recorder.AddStream("Wave/sine", new StreamOptions { Unit = "m/s" });
        StreamHandle gear = recorder.AddStream("Wave/gear", new StreamOptions { Kind = StreamValueKind.Int });
        running = true;
        thread = new Thread(() =>
        {
            int n = 0;
            while (running)
            {
                // Recorder time Now times 2π gives one sine period per second.
                wave.Push(Math.Sin(recorder.Now * 2 * Math.PI));
                // The gear is pushed once every ten loops and rises by one each time: n = 0 pushes
                // 1 + 1 / 10 = 1, and n = 10 pushes 1 + 11 / 10 = 2.
                if (n++ % 10 == 0) gear.Push(1 + n / 10);
                Thread.Sleep(1000 / rateHz);
            }
        }) { IsBackground = true, Name = "Wave source" };
        thread.Start();
    }

    public void Stop()
    {
        // The flag is volatile so the thread sees the change. Join waits out its last sleep, so no
        // push lands after Stop returns.
        running = false;
        thread?.Join();
        thread = null;
    }
}
