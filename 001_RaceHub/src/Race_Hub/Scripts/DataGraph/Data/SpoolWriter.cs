using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using static Race_Hub_Scripts.DataGraph.SpoolFormat;

namespace Race_Hub_Scripts.DataGraph {
    /// <summary>
    /// Appends stream samples and markers to spool chunk files.
    /// <para>
    /// Records are queued with <see cref="Enqueue"/> and written on <see cref="Flush"/>; each
    /// record goes into the chunk file that covers its time.
    /// </para>
    /// <para>
    /// Failure policy: the FIRST writer exception disables spooling until the next
    /// <see cref="Reset"/> (<see cref="DataGraphLog.Error"/>) - recording itself carries on in memory.
    /// </para>
    /// </summary>
    internal sealed class SpoolWriter : IDisposable {
        public string Directory => _directory;

        private readonly string _directory;
        private readonly ConcurrentQueue<SpoolRecord> _queue = new ConcurrentQueue<SpoolRecord>();
        private readonly SortedSet<int> _chunks = new SortedSet<int>();

        private FileStream _stream;
        private BinaryWriter _writer;
        private int _currentChunk = -1;
        private bool _failed;

        public SpoolWriter(string directory) {
            _directory = directory;
            // The constructor never throws on I/O; an error disables spooling through Fail.
            try {
                System.IO.Directory.CreateDirectory(directory);
                foreach (var file in System.IO.Directory.GetFiles(directory)) {
                    // Picks up chunks left in the directory so the age-based deletion in Flush can
                    // remove them too. Files whose names do not parse as chunks are ignored.
                    if (TryParseChunkIndex(Path.GetFileName(file), out int index)) _chunks.Add(index);
                }
            } catch (Exception ex) {
                Fail(ex);
            }
        }

        /// <summary>Queue a record for the next <see cref="Flush"/>.</summary>
        public void Enqueue(in SpoolRecord record) {
            // After a failure, records are dropped here so the queue cannot grow without bound.
            if (_failed) return;
            _queue.Enqueue(record);
        }

        /// <summary>
        /// Write everything queued to disk and - if given - delete chunks that ended
        /// before <paramref name="deleteOlderThan"/>.
        /// Always drains the queue, even when spooling has failed.
        /// </summary>
        public void Flush(double? deleteOlderThan) {
            if (_failed) {
                // Drops records queued before the failure, so they are never written after a later
                // Reset.
                while (_queue.TryDequeue(out _)) { }
                return;
            }
            try {
                while (_queue.TryDequeue(out var record)) WriteRecord(record);
                // BinaryWriter.Flush also flushes the FileStream, so readers opening the chunk
                // with FileShare.Read see the data.
                _writer?.Flush();
                if (deleteOlderThan.HasValue) DeleteChunksEndingBefore(deleteOlderThan.Value);
            } catch (Exception ex) {
                Fail(ex);
            }
        }

        /// <summary>Write/replace manifest.txt atomically (temp + replace/move).</summary>
        public void WriteManifest(string content) {
            if (_failed) return;
            try {
                var path = Path.Combine(_directory, ManifestFileName);
                var tmp = Path.Combine(_directory, ManifestTempFileName);
                File.WriteAllText(tmp, content, Encoding.UTF8);
                // File.Replace needs an existing destination, so the first manifest is moved into
                // place instead.
                if (File.Exists(path)) File.Replace(tmp, path, null);
                else File.Move(tmp, path);
            } catch (Exception ex) {
                Fail(ex);
            }
        }

        /// <summary>Delete every chunk and start over.</summary>
        public void Reset() {
            // Drained before closing, so records from before the reset never go into the new
            // spool.
            while (_queue.TryDequeue(out _)) { }
            CloseChunk();
            _chunks.Clear();
            // Cleared before the try so that a failure while deleting disables spooling again;
            // Fail returns early while _failed is set.
            _failed = false;
            try {
                System.IO.Directory.CreateDirectory(_directory);
                // Deletes every file in the directory, including the manifest, not just chunks.
                foreach (var file in System.IO.Directory.GetFiles(_directory)) File.Delete(file);
            } catch (Exception ex) {
                Fail(ex);
            }
        }

        public void Dispose() {
            // Passing null writes out what is queued without deleting any chunks.
            Flush(null);
            CloseChunk();
        }

        // ---------------------------------------------------------------- Internals

        private void WriteRecord(in SpoolRecord record) {
            int index = ChunkIndexForTime(record.T);
            // A record for another chunk closes the open file. Going back to an earlier chunk
            // reopens it in Append mode, so its contents are kept.
            if (index != _currentChunk) OpenChunk(index);
            // The type tag comes first, then the fields for that type.
            _writer.Write(record.Type);
            switch (record.Type) {
                case RecordSample:
                    _writer.Write(record.StreamId);
                    _writer.Write(record.T);
                    _writer.Write(record.V);
                    break;
                case RecordMarker:
                    _writer.Write(record.T);
                    WriteString(record.Label);
                    WriteString(record.Category);
                    break;
            }
        }

        private void WriteString(string s) {
            var bytes = Encoding.UTF8.GetBytes(s ?? string.Empty);
            // Strings are cut to 65535 UTF-8 bytes so the length fits the ushort prefix.
            int len = Math.Min(bytes.Length, ushort.MaxValue);
            _writer.Write((ushort)len);
            _writer.Write(bytes, 0, len);
        }

        private void OpenChunk(int index) {
            CloseChunk();
            var path = Path.Combine(_directory, ChunkFileName(index));
            // FileShare.Read lets other readers open the chunk while it is being written. Append
            // keeps whatever the file already holds.
            _stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read, 64 * 1024);
            _writer = new BinaryWriter(_stream, Encoding.UTF8, false);
            _currentChunk = index;
            _chunks.Add(index);
        }

        private void CloseChunk() {
            try {
                _writer?.Dispose(); // also disposes _stream
            } catch (Exception ex) {
                DataGraphLog.Exception(ex);
            }
            _writer = null;
            _stream = null;
            _currentChunk = -1;
        }

        private void DeleteChunksEndingBefore(double t) {
            // A chunk is deleted once its end, (i + 1) * ChunkSeconds, is before t. ToList takes a
            // snapshot because _chunks changes inside the loop.
            foreach (var index in _chunks.Where(i => (i + 1) * ChunkSeconds < t).ToList()) {
                if (index == _currentChunk) CloseChunk(); // never delete the open file out from under the writer
                File.Delete(Path.Combine(_directory, ChunkFileName(index)));
                _chunks.Remove(index);
            }
        }

        private void Fail(Exception ex) {
            // Only the first exception is logged until Reset clears the flag.
            if (_failed) return;
            _failed = true;
            DataGraphLog.Error("Spooling to '" + _directory + "' failed - recording continues in memory only. " + ex.GetType().Name + ": " + ex.Message);
            // Closing here releases the file handle after a failure.
            CloseChunk();
        }
    }
}
