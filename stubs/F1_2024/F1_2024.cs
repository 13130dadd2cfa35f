// Stands in for the F1_2024 packet library (not served here). Only the members IXLANO calls are
// present. It decodes the public F1 24 UDP format: little-endian, packed, a 29-byte header (packet
// format at byte 0, packet id at byte 6, player car index at byte 27), 22 cars per packet, wheel
// arrays in the order rear left, rear right, front left, front right. Car telemetry is 1352 bytes,
// motion ex 237 bytes.
using System;

namespace F1_2024
{
    /// <summary>The packet kinds IXLANO handles; every other id is NoFound.</summary>
    public enum PacketType
    {
        NoFound = -1,
        Motion = 0,
        CarTelemetry = 6,
        MotionEx = 13
    }

    /// <summary>Driving surface ids (appendix of the format).</summary>
    public enum SurfaceType : byte
    {
        RumbleStrip = 1,
        Gravel = 4,
        Grass = 7
    }

    public static class F1_2024Toolkit
    {
        /// <summary>
        /// The game can also send the 2023 format (same header) and the 2021 format, whose 24-byte
        /// header has the packet id at byte 5, so the id byte is chosen by the packet format
        /// (uint16 at byte 0).
        /// </summary>
        public static PacketType GetPacketType(byte[] bytes)
        {
            ushort packetFormat = BitConverter.ToUInt16(bytes, 0);
            return Packet.FromId(packetFormat >= 2023 ? bytes[6] : bytes[5]);
        }
    }

    /// <summary>The 29-byte header every packet starts with.</summary>
    public class Packet
    {
        internal const int HeaderSize = 29;
        internal const int CarCount = 22;

        public PacketType PacketType { get; set; }
        public byte PlayerCarIndex { get; set; }

        public virtual void LoadBytes(byte[] bytes)
        {
            PacketType = FromId(bytes[6]);
            PlayerCarIndex = bytes[27];
        }

        internal static PacketType FromId(byte id)
        {
            switch (id)
            {
                case 0: return PacketType.Motion;
                case 6: return PacketType.CarTelemetry;
                case 13: return PacketType.MotionEx;
                default: return PacketType.NoFound;
            }
        }
    }

    public class WheelDataArray
    {
        public float RearLeft { get; set; }
        public float RearRight { get; set; }
        public float FrontLeft { get; set; }
        public float FrontRight { get; set; }

        internal static WheelDataArray FromBytes(byte[] bytes, int offset)
        {
            return new WheelDataArray
            {
                RearLeft = BitConverter.ToSingle(bytes, offset),
                RearRight = BitConverter.ToSingle(bytes, offset + 4),
                FrontLeft = BitConverter.ToSingle(bytes, offset + 8),
                FrontRight = BitConverter.ToSingle(bytes, offset + 12)
            };
        }
    }

    /// <summary>Extended motion of the player car; suspensionPosition[4] follows the header.</summary>
    public class MotionEx : Packet
    {
        public WheelDataArray SuspensionPosition { get; set; }

        public override void LoadBytes(byte[] bytes)
        {
            base.LoadBytes(bytes);
            SuspensionPosition = WheelDataArray.FromBytes(bytes, HeaderSize);
        }
    }

    public class CarTelemetryData
    {
        public ushort SpeedKph { get; set; }
        public float SpeedMph { get; set; }
        public float Throttle { get; set; }
        public float Brake { get; set; }
        public sbyte Gear { get; set; }
        public ushort EngineRpm { get; set; }
        public byte RevLightsPercentage { get; set; }
        public SurfaceType SurfaceType_RearLeft { get; set; }
        public SurfaceType SurfaceType_RearRight { get; set; }
        public SurfaceType SurfaceType_FrontLeft { get; set; }
        public SurfaceType SurfaceType_FrontRight { get; set; }
    }

    /// <summary>Car telemetry packet: 22 car records of 60 bytes.</summary>
    public class TelemetryPacket : Packet
    {
        public CarTelemetryData[] FieldTelemetryData { get; set; }

        public override void LoadBytes(byte[] bytes)
        {
            base.LoadBytes(bytes);
            FieldTelemetryData = new CarTelemetryData[CarCount];
            for (int i = 0; i < CarCount; i++)
            {
                int car = HeaderSize + i * 60;
                ushort kph = BitConverter.ToUInt16(bytes, car);
                FieldTelemetryData[i] = new CarTelemetryData
                {
                    SpeedKph = kph,
                    SpeedMph = kph * 0.621371f,
                    Throttle = BitConverter.ToSingle(bytes, car + 2),
                    Brake = BitConverter.ToSingle(bytes, car + 10),
                    Gear = (sbyte)bytes[car + 15],
                    EngineRpm = BitConverter.ToUInt16(bytes, car + 16),
                    RevLightsPercentage = bytes[car + 19],
                    SurfaceType_RearLeft = (SurfaceType)bytes[car + 56],
                    SurfaceType_RearRight = (SurfaceType)bytes[car + 57],
                    SurfaceType_FrontLeft = (SurfaceType)bytes[car + 58],
                    SurfaceType_FrontRight = (SurfaceType)bytes[car + 59]
                };
            }
        }
    }
}
