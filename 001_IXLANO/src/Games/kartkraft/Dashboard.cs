using Google.FlatBuffers;

namespace IXLANO.Games.kartkraft
{
    /// <summary>
    /// Dash data of the followed kart (KartKraft's Frame.fbs table Dashboard).
    /// </summary>
    public struct Dashboard : IFlatbufferObject
    {
        private Table __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
        public Dashboard __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        // Schema fields in order: speed (0), rpm (1), steer (2), throttle (3), brake (4), gear (5), ...
        /// <summary>Metres per second.</summary>
        public float Speed { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }
        public float Rpm { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }
        /// <summary>0 to 1.</summary>
        public float Brake { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }
        /// <summary>0 is neutral, -1 reverse.</summary>
        public sbyte Gear { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetSbyte(o + __p.bb_pos) : (sbyte)0; } }
    }
}
