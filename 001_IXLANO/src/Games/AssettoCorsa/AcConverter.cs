/*
 * Turns Assetto Corsa's UDP telemetry datagrams into .NET values and builds the 12-byte requests
 * the client sends. AcUdpConnection sends the Handshake request and then picks a decoder by the
 * length of each reply: 408 bytes for the session, 328 for car state and 212 for a lap. It raises
 * its events with the result, so the size constants must match those byte counts, because a
 * datagram of any other length is ignored.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace IXLANO.Games.AssettoCorsa
{
    /// <summary>
    /// Encodes and decodes the datagrams of Assetto Corsa's remote telemetry (UDP, the game listens on
    /// port 9996). Integers and floats are little-endian; names are UTF-16 in 50-character fields that
    /// the game ends with '%'.
    /// </summary>
    public static class AcConverter
    {
        /// <summary>
        /// Two 100-byte names, then two ints (identifier, version), then two more names:
        /// 100+100+4+4+100+100 = 408.
        /// </summary>
        public const int handshakeResponseSize = 408;

        /// <summary>
        /// Equals Marshal.SizeOf(RTCarInfo) under the layout below, so changing any field of the
        /// struct changes this size.
        /// </summary>
        public const int carInfoSize = 328;

        /// <summary>
        /// A 4-byte car number, a 4-byte lap, two 100-byte names and a 4-byte time: 4+4+100+100+4 =
        /// 212, with the time at offset 208.
        /// </summary>
        public const int lapInfoSize = 212;

        private const int nameBytes = 100;

        /// <summary>
        /// operationId of the 12-byte handshaker the client sends.
        /// </summary>
        public enum OperationId
        {
            /// <summary>
            /// Written as the third int of the handshaker. Handshake asks for the session,
            /// SubscribeUpdate for car state, SubscribeSpot for laps and Dismiss ends the stream.
            /// </summary>
            Handshake = 0,
            SubscribeUpdate = 1,
            SubscribeSpot = 2,
            Dismiss = 3
        }

        /// <summary>
        /// Car state the game sends after SubscribeUpdate, once per physics step (328 bytes). Per-wheel
        /// arrays run front left, front right, rear left, rear right.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct RTCarInfo
        {
            /// <summary>
            /// With CharSet.Unicode the char takes 2 bytes and 2 padding bytes follow, so size
            /// starts at offset 4 and speed_Kmh at 8.
            /// </summary>
            public char identifier;
            public int size;
            public float speed_Kmh;
            public float speed_Mph;
            public float speed_Ms;
            /// <summary>
            /// I1 makes each flag one byte, so the six flags fill offsets 20 to 25 and padding puts
            /// accG_vertical at 28. The default 4-byte bool marshalling would shift every later
            /// field.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)] public bool isAbsEnabled;
            [MarshalAs(UnmanagedType.I1)] public bool isAbsInAction;
            [MarshalAs(UnmanagedType.I1)] public bool isTcInAction;
            [MarshalAs(UnmanagedType.I1)] public bool isTcEnabled;
            [MarshalAs(UnmanagedType.I1)] public bool isInPit;
            [MarshalAs(UnmanagedType.I1)] public bool isEngineLimiterOn;
            public float accG_vertical;
            public float accG_horizontal;
            public float accG_frontal;
            public int lapTime;
            public int lastLap;
            public int bestLap;
            public int lapCount;
            public float gas;
            public float brake;
            public float clutch;
            public float engineRPM;
            public float steer;
            public int gear;
            public float cgHeight;
            /// <summary>
            /// Each ByValArray is 16 inline bytes, and the fourteen arrays run from offset 84 to
            /// 308.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] wheelAngularSpeed;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] slipAngle;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] slipAngle_ContactPatch;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] slipRatio;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreSlip;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] ndSlip;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] load;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] Dy;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] Mz;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreDirtyLevel;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] camberRAD;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreRadius;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreLoadedRadius;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] suspensionHeight;
            public float carPositionNormalized;
            public float carSlope;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] carCoordinates;
        }

        /// <summary>
        /// The handshaker: identifier 1 (a device), version 1, then the operation.
        /// </summary>
        public static byte[] handshakerToBytes(OperationId operationId)
        {
            // Writes three little-endian int32s. For SubscribeUpdate the bytes are 01 00 00 00
            // three times, and ToArray returns only the 12 bytes written.
            using (MemoryStream stream = new MemoryStream(12))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(1);
                writer.Write(1);
                writer.Write((int)operationId);
                return stream.ToArray();
            }
        }

        public static RTCarInfo bytesToCarInfo(byte[] bytes)
        {
            // Pinning keeps the array in place while PtrToStructure copies 328 bytes from its
            // address, so the array must be at least that long. The finally block frees the handle
            // even when marshalling throws.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (RTCarInfo)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(RTCarInfo));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// The handshake response: carName, driverName, identifier, version, trackName, trackConfig.
        /// </summary>
        public static SessionInfo bytesToSessionInfo(byte[] bytes)
        {
            // Identifier and version at offsets 200 to 207 are skipped, so trackName starts at
            // 2*100+8 = 208 and trackLayout at 308.
            return new SessionInfo
            {
                carName = readName(bytes, 0),
                driverName = readName(bytes, nameBytes),
                trackName = readName(bytes, 2 * nameBytes + 8),
                trackLayout = readName(bytes, 3 * nameBytes + 8)
            };
        }

        /// <summary>
        /// A lap the game sends after SubscribeSpot: carIdentifierNumber, lap, driverName, carName, time
        /// in milliseconds.
        /// </summary>
        public static LapInfo bytesToLapInfo(byte[] bytes)
        {
            // The lap time is a millisecond count at offset 8+200 = 208; for example, 83456
            // becomes 1 min 23.456 s.
            return new LapInfo
            {
                carNumber = BitConverter.ToInt32(bytes, 0),
                lapNumber = BitConverter.ToInt32(bytes, 4),
                driverName = readName(bytes, 8),
                carName = readName(bytes, 8 + nameBytes),
                lapTime = TimeSpan.FromMilliseconds(BitConverter.ToInt32(bytes, 8 + 2 * nameBytes))
            };
        }

        /// <summary>
        /// Decodes all 100 bytes at offset as 50 characters, including whatever follows the name,
        /// and passes them to SanitiseString.
        /// </summary>
        private static string readName(byte[] bytes, int offset)
        {
            return AcHelperFunctions.SanitiseString(Encoding.Unicode.GetString(bytes, offset, nameBytes));
        }
    }
}
