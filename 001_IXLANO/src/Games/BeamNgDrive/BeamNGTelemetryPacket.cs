using System.Runtime.InteropServices;

namespace IXLANO.Games.BeamNgDrive
{
    /// <summary>
    /// One datagram of the HFSextras protocol that the configure job installs into BeamNG.drive
    /// (Resources.HFSextras, lua/vehicle/protocols/HFSextras.lua). Field order and types follow
    /// that script's getStructDefinition; all fields are 4 bytes, so there is no padding, and the
    /// reserved tail keeps the datagram at the 1228 bytes BeamNgDriveConnection accepts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BeamNGTelemetryPacket
    {
        /// <summary>Metres per second.</summary>
        public float speed;
        public float rpm;
        public float max_rpm;
        /// <summary>-1 reverse, 0 neutral, 1 and up forward gears.</summary>
        public int gear;
        /// <summary>0 to 1.</summary>
        public float throttle;
        /// <summary>0 to 1.</summary>
        public float brake;
        /// <summary>Wheel hub height against its height when the script started, plus 1 metre; rises as the suspension compresses.</summary>
        public float suspension_position_fl;
        public float suspension_position_fr;
        public float suspension_position_rl;
        public float suspension_position_rr;
        /// <summary>Ground material under each wheel (BeamNG material id; 10 is the road surface).</summary>
        public int wheel_contactMaterial_fl;
        public int wheel_contactMaterial_fr;
        public int wheel_contactMaterial_rl;
        public int wheel_contactMaterial_rr;
        /// <summary>Sent as zeros.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1172)]
        public byte[] reserved;
    }
}
