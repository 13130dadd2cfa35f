/*
 * Mirrors one car-physics datagram so the received bytes can be marshalled straight into these
 * fields. With Pack = 1 every member starts where the one before ends, so single bytes, shorts and
 * floats can sit at odd offsets; the offsets below are traced from that. Marshalled arrays get
 * exactly SizeConst elements, while a default instance never marshalled holds null arrays.
 */
using System.Runtime.InteropServices;

namespace IXLANO.Games.Automobilista
{
    /// <summary>
    /// The car-physics datagram (packet type 0) of the Project CARS 2 UDP protocol, also sent by
    /// Automobilista 2 and Project CARS 3: a 12-byte header, then the telemetry fields, 559 bytes
    /// in all with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UDPTelemetryData
    {
        // Header
        public uint mPacketNumber;
        public uint mCategoryPacketNumber;
        public byte mPartialPacketIndex;
        public byte mPartialPacketNumber;
        /// <summary>
        /// Offset 10 of the header; only packet type 0 matches this layout, so a datagram with
        /// another type byte does not fit these fields.
        /// </summary>
        public byte mPacketType;
        public byte mPacketVersion;

        // Participant info and unfiltered input
        public sbyte sViewedParticipantIndex;
        public byte sUnfilteredThrottle;
        public byte sUnfilteredBrake;
        public sbyte sUnfilteredSteering;
        public byte sUnfilteredClutch;

        // Car state
        public byte sCarFlags;
        /// <summary>
        /// Offset 18: the 12-byte header plus six one-byte fields; the five 2-byte fields then end
        /// at 28.
        /// </summary>
        public short sOilTempCelsius;
        public ushort sOilPressureKPa;
        public short sWaterTempCelsius;
        public ushort sWaterPressureKpa;
        public ushort sFuelPressureKpa;
        public byte sFuelCapacity;
        public byte sBrake;
        public byte sThrottle;
        public byte sClutch;
        /// <summary>
        /// Offset 32, after four one-byte pedal and capacity fields.
        /// </summary>
        public float sFuelLevel;
        /// <summary>Metres per second.</summary>
        public float sSpeed;
        public ushort sRpm;
        public ushort sMaxRpm;
        public sbyte sSteering;
        /// <summary>Low nibble: current gear (15 = reverse); high nibble: number of gears.</summary>
        public byte sGearNumGears;
        public byte sBoostAmount;
        public byte sCrashState;
        /// <summary>
        /// Offset 48; the seven 3-float vectors that follow take 84 bytes and end at 136.
        /// </summary>
        public float sOdometerKM;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] sOrientation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] sLocalVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] sWorldVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] sAngularVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] sLocalAcceleration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] sWorldAcceleration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] sExtentsCentre;

        // Wheels and tyres, in the order front left, front right, rear left, rear right
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] sTyreFlags;
        /// <summary>
        /// Per-wheel arrays start at 136; a byte[4] takes 4 bytes and a float[4] 16, so sTerrain
        /// sits at 140 and sTyreY at 144.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] sTerrain;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] sTyreY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] sTyreRPS;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] sTyreTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] sTyreHeightAboveGround;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] sTyreWear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] sBrakeDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] sSuspensionDamage;
        /// <summary>
        /// Offset 208; short rather than ushort like the tyre temperatures that follow, so it can
        /// carry values below zero.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public short[] sBrakeTempCelsius;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public ushort[] sTyreTreadTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public ushort[] sTyreLayerTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public ushort[] sTyreCarcassTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public ushort[] sTyreRimTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public ushort[] sTyreInternalAirTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public ushort[] sTyreTempLeft;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public ushort[] sTyreTempCenter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public ushort[] sTyreTempRight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] sWheelLocalPositionY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] sRideHeight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] sSuspensionTravel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] sSuspensionVelocity;
        /// <summary>Centimetres.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public ushort[] sSuspensionRideHeight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public ushort[] sAirPressure;

        public float sEngineSpeed;
        public float sEngineTorque;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] sWings;
        /// <summary>
        /// Offset 370; sAeroDamage and sEngineDamage follow at 371 and 372, leaving sJoyPad0 at the
        /// odd offset 373.
        /// </summary>
        public byte sHandBrake;

        // Car damage
        public byte sAeroDamage;
        public byte sEngineDamage;

        // Hardware state
        public uint sJoyPad0;
        public byte sDPad;
        /// <summary>
        /// 160 raw bytes from offset 378 to 537, kept undecoded.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 160)] public byte[] sTyreCompound;
        /// <summary>
        /// Offset 538, not a multiple of 4; default packing would move it to 540 and every later
        /// member with it, so the struct would no longer match 559 bytes.
        /// </summary>
        public float sTurboBoostPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] sFullPosition;
        public byte sBrakeBias;
        /// <summary>
        /// Offset 555, the last four of the 559 bytes.
        /// </summary>
        public uint sTickCount;
    }
}
