using Google.FlatBuffers;

namespace IXLANO.Games.kartkraft
{
    /// <summary>
    /// Motion data of the followed kart for motion rigs (KartKraft's Frame.fbs table Motion).
    /// </summary>
    public struct Motion : IFlatbufferObject
    {
        private Table __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
        public Motion __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        // Schema fields in order: pitch (0), roll (1), yaw (2), accelerationX (3), ...
        /// <summary>Forward acceleration in the kart's own frame, metres per second squared.</summary>
        public float AccelerationX { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0.0f; } }
    }
}
