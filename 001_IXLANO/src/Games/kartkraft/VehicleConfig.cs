using Google.FlatBuffers;

namespace IXLANO.Games.kartkraft
{
    /// <summary>
    /// Fixed data of the followed kart (KartKraft's Frame.fbs table VehicleConfig).
    /// </summary>
    public struct VehicleConfig : IFlatbufferObject
    {
        private Table __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
        public VehicleConfig __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        // Schema fields in order: rpmLimit (0), rpmMax (1), gearMax (2).
        /// <summary>Rev limiter rpm.</summary>
        public float RpmLimit { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }
        /// <summary>Highest rpm to display.</summary>
        public float RpmMax { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }
    }
}
