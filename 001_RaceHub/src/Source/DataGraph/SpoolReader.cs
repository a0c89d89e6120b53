/*
 * Rebuilds a RecordingData from a spool directory. It parses the manifest for metadata and stream
 * definitions, then reads every chunk file in index order, adding sample records to the matching
 * stream and marker records to the marker list. A truncated or unknown record ends its chunk, and
 * what was read before it is kept. Finally, samples and markers are put into time order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Race_Hub_Scripts.DataGraph
{
    /// <summary>
    /// Reads a spooled recording back into a RecordingData. Samples and markers are sorted by session time
    /// after loading where needed.
    /// </summary>
    internal static class SpoolReader
    {
        public static bool TryRead(string directory, out RecordingData data)
        {
            data = null;
            string manifestPath = Path.Combine(directory, SpoolFormat.ManifestFileName);
            // Without a manifest nothing is read and no exception is raised.
            if (!File.Exists(manifestPath))
                return false;

            if (!SpoolFormat.TryParseManifest(File.ReadAllText(manifestPath, Encoding.UTF8), out data))
            {
                DataGraphLog.Warning("Spool manifest in '" + directory + "' is not valid - nothing recovered");
                return false;
            }

            // Streams are looked up by their manifest ids; duplicate ids make ToDictionary throw.
            Dictionary<int, RecordingData.Stream> streamsById =
                System.Linq.Enumerable.ToDictionary(data.Streams, s => s.Id);

            var chunkIndices = new List<int>();
            // Only files that match the chunk name pattern are used, and their indices are sorted
            // numerically because GetFiles returns files in no set order.
            foreach (string file in Directory.GetFiles(directory))
            {
                if (SpoolFormat.TryParseChunkIndex(Path.GetFileName(file), out int index))
                    chunkIndices.Add(index);
            }
            chunkIndices.Sort();

            // Gaps between indices do no harm; each chunk that exists is read once.
            foreach (int index in chunkIndices)
            {
                byte[] bytes = File.ReadAllBytes(Path.Combine(directory, SpoolFormat.ChunkFileName(index)));
                ReadChunk(bytes, streamsById, data.Markers);
            }

            // Chunks should already be in time order; sort only when they are not (e.g. hand-edited input).
            foreach (RecordingData.Stream stream in data.Streams)
                SortByTimeIfNeeded(stream.Samples);
            data.Markers.Sort((a, b) => a.T.CompareTo(b.T));
            return true;
        }

        /// <summary>A chunk is a stream of self-describing records; an incomplete trailing record is ignored.</summary>
        private static void ReadChunk(byte[] bytes, Dictionary<int, RecordingData.Stream> streamsById,
                                      List<Marker> markers)
        {
            int pos = 0;
            while (pos < bytes.Length)
            {
                byte type = bytes[pos];
                if (type == SpoolFormat.RecordSample)
                {
                    // Sample layout: type at 0, stream id at 1, time at 3, value at 11, 15 bytes
                    // in all; BitConverter reads the values in the host's byte order.
                    if (pos + SpoolFormat.SampleRecordSize > bytes.Length)
                        break;
                    ushort streamId = BitConverter.ToUInt16(bytes, pos + 1);
                    double t = BitConverter.ToDouble(bytes, pos + 3);
                    float v = BitConverter.ToSingle(bytes, pos + 11);
                    pos += SpoolFormat.SampleRecordSize;
                    // Samples for a stream id that is not in the manifest are dropped.
                    if (streamsById.TryGetValue(streamId, out RecordingData.Stream stream))
                        stream.Samples.Add(new Sample(t, v));
                }
                else if (type == SpoolFormat.RecordMarker)
                {
                    // Marker layout: type, 8-byte time, then label and category as length-prefixed
                    // strings. pos moves only when all three have been read, so a cut-off marker
                    // is not added.
                    int cursor = pos + 1;
                    if (cursor + 8 > bytes.Length)
                        break;
                    double t = BitConverter.ToDouble(bytes, cursor);
                    cursor += 8;
                    if (!TryReadString(bytes, ref cursor, out string label))
                        break;
                    if (!TryReadString(bytes, ref cursor, out string category))
                        break;
                    markers.Add(new Marker(t, label, category));
                    pos = cursor;
                }
                else
                {
                    // An unknown type gives no record length, so the rest of the chunk cannot be
                    // read.
                    DataGraphLog.Warning("Unknown spool record type " + type + " - rest of chunk skipped");
                    break;
                }
            }
        }

        private static bool TryReadString(byte[] bytes, ref int cursor, out string value)
        {
            value = null;
            if (cursor + 2 > bytes.Length)
                return false;
            // A two-byte length prefix limits a string to 65535 UTF-8 bytes; length 0 gives an
            // empty string, not null.
            int length = BitConverter.ToUInt16(bytes, cursor);
            cursor += 2;
            if (cursor + length > bytes.Length)
                return false;
            value = Encoding.UTF8.GetString(bytes, cursor, length);
            cursor += length;
            return true;
        }

        private static void SortByTimeIfNeeded(List<Sample> samples)
        {
            // One pass looks for the first out-of-order pair, and a list already sorted is left
            // unchanged.
            for (int i = 1; i < samples.Count; i++)
            {
                if (samples[i].T < samples[i - 1].T)
                {
                    // OrderBy is a stable sort, so samples with equal times keep their file order.
                    var sorted = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(samples, s => s.T));
                    samples.Clear();
                    samples.AddRange(sorted);
                    return;
                }
            }
        }
    }
}
