// Stand-in for the FlatBuffers C# runtime in its older namespace FlatBuffers (the served package, Google.FlatBuffers,
// has moved to another namespace): the read side that flatc-generated tables use (ByteBuffer, Table, Struct,
// IFlatbufferObject). Values are read little-endian from the buffer, as the FlatBuffers format lays them out.
using System;
using System.Buffers.Binary;
using System.Text;

namespace FlatBuffers
{
    public class ByteBuffer
    {
        private readonly byte[] _buffer;

        public ByteBuffer(byte[] buffer) : this(buffer, 0) { }

        public ByteBuffer(byte[] buffer, int pos)
        {
            _buffer = buffer;
            Position = pos;
        }

        public int Position { get; set; }
        public int Length => _buffer.Length;

        /// <summary>
        /// An index outside the buffer throws IndexOutOfRangeException from the array here, where
        /// the FlatBuffers ByteBuffer's own bounds check throws ArgumentOutOfRangeException.
        /// </summary>
        public byte Get(int index) => _buffer[index];
        public sbyte GetSbyte(int index) => (sbyte)_buffer[index];
        public short GetShort(int offset) => BinaryPrimitives.ReadInt16LittleEndian(_buffer.AsSpan(offset));
        public ushort GetUshort(int offset) => BinaryPrimitives.ReadUInt16LittleEndian(_buffer.AsSpan(offset));
        public int GetInt(int offset) => BinaryPrimitives.ReadInt32LittleEndian(_buffer.AsSpan(offset));
        public uint GetUint(int offset) => BinaryPrimitives.ReadUInt32LittleEndian(_buffer.AsSpan(offset));
        public long GetLong(int offset) => BinaryPrimitives.ReadInt64LittleEndian(_buffer.AsSpan(offset));
        public ulong GetUlong(int offset) => BinaryPrimitives.ReadUInt64LittleEndian(_buffer.AsSpan(offset));
        public float GetFloat(int offset) => BinaryPrimitives.ReadSingleLittleEndian(_buffer.AsSpan(offset));
        public double GetDouble(int offset) => BinaryPrimitives.ReadDoubleLittleEndian(_buffer.AsSpan(offset));
        public string GetStringUTF8(int startPos, int len) => Encoding.UTF8.GetString(_buffer, startPos, len);
    }

    public interface IFlatbufferObject
    {
        void __init(int _i, ByteBuffer _bb);
        ByteBuffer ByteBuffer { get; }
    }

    public struct Struct
    {
        public int bb_pos { get; private set; }
        public ByteBuffer bb { get; private set; }

        public Struct(int _i, ByteBuffer _bb) : this()
        {
            bb = _bb;
            bb_pos = _i;
        }
    }

    public struct Table
    {
        public int bb_pos { get; private set; }
        public ByteBuffer bb { get; private set; }

        public Table(int _i, ByteBuffer _bb) : this()
        {
            bb = _bb;
            bb_pos = _i;
        }

        /// <summary>Offset of the field in the table, or 0 when the vtable says it is absent.</summary>
        public int __offset(int vtableOffset)
        {
            var vtable = bb_pos - bb.GetInt(bb_pos);
            return vtableOffset < bb.GetShort(vtable) ? bb.GetShort(vtable + vtableOffset) : 0;
        }

        public int __indirect(int offset) => offset + bb.GetInt(offset);

        public string __string(int offset)
        {
            offset += bb.GetInt(offset);
            return bb.GetStringUTF8(offset + sizeof(int), bb.GetInt(offset));
        }

        public int __vector_len(int offset)
        {
            offset += bb_pos;
            offset += bb.GetInt(offset);
            return bb.GetInt(offset);
        }

        public int __vector(int offset)
        {
            offset += bb_pos;
            return offset + bb.GetInt(offset) + sizeof(int);
        }

        public T __union<T>(int offset) where T : struct, IFlatbufferObject
        {
            var t = new T();
            t.__init(__indirect(offset), bb);
            return t;
        }

        public static bool __has_identifier(ByteBuffer bb, string ident)
        {
            if (ident.Length != 4) throw new ArgumentException("FlatBuffers: file identifier must be length 4", nameof(ident));
            for (var i = 0; i < 4; i++)
                if (ident[i] != (char)bb.Get(bb.Position + sizeof(int) + i)) return false;
            return true;
        }
    }
}
