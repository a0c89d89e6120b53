// KartKraft telemetry (Frame.fbs, file identifier "KKFB"), read side as flatc generates it; the fields the reader KartK reads
using FlatBuffers;

namespace KartKraft
{
    /// <summary>
    /// Reads the track description table; each property goes back to the buffer on every access.
    /// </summary>
    public struct TrackConfig : IFlatbufferObject
    {
        private Table __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
        public TrackConfig __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        /// <summary>
        /// __string follows the field's offset to a length-prefixed UTF-8 string and decodes a new
        /// string on each read; a missing field gives null, not an empty string.
        /// </summary>
        public string Name { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
        public string CountryCode { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
        public string Address { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
        public float TrackLengthMetres { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : (float)0.0f; } }
        /// <summary>
        /// A byte, so at most 255 sectors; an absent field gives 0.
        /// </summary>
        public byte NumSectors { get { int o = __p.__offset(12); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
    }
}
