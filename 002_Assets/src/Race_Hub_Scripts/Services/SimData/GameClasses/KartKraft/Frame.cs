// KartKraft telemetry (Frame.fbs, file identifier "KKFB"), read side as flatc generates it; the fields the reader KartK reads
// field 1 (motion) is not read
using FlatBuffers;

namespace KartKraft
{
    /// <summary>
    /// The root table of a telemetry buffer; its nested tables are reached through its properties,
    /// each returning a new view over the same ByteBuffer.
    /// </summary>
    public struct Frame : IFlatbufferObject
    {
        private Table __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public static Frame GetRootAsFrame(ByteBuffer _bb) { return GetRootAsFrame(_bb, new Frame()); }
        /// <summary>
        /// The int32 stored at the buffer's Position is the root table's offset from that Position:
        /// with Position 0 and a stored 16, the table starts at byte 16. The identifier is not
        /// checked here.
        /// </summary>
        public static Frame GetRootAsFrame(ByteBuffer _bb, Frame obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
        /// <summary>
        /// Compares the four bytes that follow the root offset with KKFB.
        /// </summary>
        public static bool FrameBufferHasIdentifier(ByteBuffer _bb) { return Table.__has_identifier(_bb, "KKFB"); }
        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
        public Frame __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        public float Timestamp { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : (float)0.0f; } }
        /// <summary>
        /// Slot 8 is field 2; __indirect follows the stored offset to the child table, and a
        /// missing field gives null rather than an empty view.
        /// </summary>
        public Dashboard? Dash { get { int o = __p.__offset(8); return o != 0 ? (Dashboard?)(new Dashboard()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
        public Session? Session { get { int o = __p.__offset(10); return o != 0 ? (Session?)(new Session()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
        public VehicleConfig? VehicleConfig { get { int o = __p.__offset(12); return o != 0 ? (VehicleConfig?)(new VehicleConfig()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
        public TrackConfig? TrackConfig { get { int o = __p.__offset(14); return o != 0 ? (TrackConfig?)(new TrackConfig()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
        public SessionConfig? SessionConfig { get { int o = __p.__offset(16); return o != 0 ? (SessionConfig?)(new SessionConfig()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
    }
}
