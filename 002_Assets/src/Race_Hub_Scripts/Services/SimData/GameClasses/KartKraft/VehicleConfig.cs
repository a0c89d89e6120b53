// KartKraft telemetry (Frame.fbs, file identifier "KKFB"), read side as flatc generates it; the fields the reader KartK reads
using FlatBuffers;

namespace KartKraft
{
    public struct VehicleConfig : IFlatbufferObject
    {
        private Table __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
        public VehicleConfig __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        public float RpmLimit { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : (float)0.0f; } }
        public float RpmMax { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : (float)0.0f; } }
        public sbyte GearMax { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetSbyte(o + __p.bb_pos) : (sbyte)0; } }
    }
}
