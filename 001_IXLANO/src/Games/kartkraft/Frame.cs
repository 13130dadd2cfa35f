using Google.FlatBuffers;

namespace IXLANO.Games.kartkraft
{
    /// <summary>
    /// Root table of one KartKraft datagram (KartKraft's public Frame.fbs schema, file identifier
    /// "KKFB"). Not every frame carries every part: Motion, Dash and VehicleConfig are null when
    /// absent.
    /// </summary>
    public struct Frame : IFlatbufferObject
    {
        private Table __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public static Frame GetRootAsFrame(ByteBuffer _bb) { Frame obj = new Frame(); obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb); return obj; }
        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

        // Schema fields in order: timestamp (0), motion (1), dash (2), session (3), vehicleConfig (4).
        public Motion? Motion { get { int o = __p.__offset(6); return o != 0 ? (Motion?)new Motion().__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
        public Dashboard? Dash { get { int o = __p.__offset(8); return o != 0 ? (Dashboard?)new Dashboard().__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
        public VehicleConfig? VehicleConfig { get { int o = __p.__offset(12); return o != 0 ? (VehicleConfig?)new VehicleConfig().__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
    }
}
