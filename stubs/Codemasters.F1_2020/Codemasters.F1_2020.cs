// Stands in for the Codemasters.F1_2020 packet library (NuGet, not served here). Only the members
// IXLANO calls are present. It decodes the public F1 2020 UDP format: little-endian, packed, a
// 24-byte header (packet id at byte 5, player car index at byte 22), 22 cars per packet, wheel
// arrays in the order rear left, rear right, front left, front right.
using System;

namespace Codemasters.F1_2020
{
    /// <summary>Packet ids of the F1 2020 format (header byte 5).</summary>
    public enum PacketType : byte
    {
        Motion = 0,
        Session = 1,
        Lap = 2,
        Participants = 4,
        CarTelemetry = 6,
        CarStatus = 7,
        FinalClassification = 8,
        LobbyInfo = 9
    }

    /// <summary>Driving surface ids (appendix of the format).</summary>
    public enum SurfaceType : byte
    {
        RumbleStrip = 1,
        Gravel = 4,
        Grass = 7
    }

    public static class CodemastersToolkit
    {
        public static PacketType GetPacketType(byte[] bytes)
        {
            return (PacketType)bytes[5];
        }
    }

    /// <summary>The 24-byte header every packet starts with.</summary>
    public class Packet
    {
        internal const int HeaderSize = 24;
        internal const int CarCount = 22;

        public PacketType PacketType { get; set; }
        public byte PlayerCarIndex { get; set; }

        public virtual void LoadBytes(byte[] bytes)
        {
            PacketType = (PacketType)bytes[5];
            PlayerCarIndex = bytes[22];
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

    public class CarMotionData
    {
        public float gForceLongitudinal { get; set; }
    }

    /// <summary>Motion packet: 22 car records of 60 bytes, then the player car's extra data.</summary>
    public class MotionPacket : Packet
    {
        public CarMotionData[] FieldMotionData { get; set; }
        public WheelDataArray SuspensionVelocity { get; set; }

        public override void LoadBytes(byte[] bytes)
        {
            base.LoadBytes(bytes);
            FieldMotionData = new CarMotionData[CarCount];
            for (int i = 0; i < CarCount; i++)
            {
                int car = HeaderSize + i * 60;
                FieldMotionData[i] = new CarMotionData { gForceLongitudinal = BitConverter.ToSingle(bytes, car + 40) };
            }
            // suspensionPosition[4] comes first, then suspensionVelocity[4].
            SuspensionVelocity = WheelDataArray.FromBytes(bytes, HeaderSize + CarCount * 60 + 16);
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

    /// <summary>Car telemetry packet: 22 car records of 58 bytes.</summary>
    public class TelemetryPacket : Packet
    {
        public CarTelemetryData[] FieldTelemetryData { get; set; }

        public override void LoadBytes(byte[] bytes)
        {
            base.LoadBytes(bytes);
            FieldTelemetryData = new CarTelemetryData[CarCount];
            for (int i = 0; i < CarCount; i++)
            {
                int car = HeaderSize + i * 58;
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
                    SurfaceType_RearLeft = (SurfaceType)bytes[car + 54],
                    SurfaceType_RearRight = (SurfaceType)bytes[car + 55],
                    SurfaceType_FrontLeft = (SurfaceType)bytes[car + 56],
                    SurfaceType_FrontRight = (SurfaceType)bytes[car + 57]
                };
            }
        }
    }

    // Packets IXLANO receives but does not read beyond the header.
    public class SessionPacket : Packet { }
    public class LapPacket : Packet { }
    public class ParticipantPacket : Packet { }
    public class FinalClassificationPacket : Packet { }
    public class LobbyInfoPacket : Packet { }

    /// <summary>Car status packet: 22 car records of 60 bytes.</summary>
    public class CarStatusPacket : Packet
    {
        public CarStatusData[] FieldCarStatusData { get; set; }

        public override void LoadBytes(byte[] bytes)
        {
            base.LoadBytes(bytes);
            FieldCarStatusData = new CarStatusData[CarCount];
            for (int i = 0; i < CarCount; i++)
            {
                var record = new byte[60];
                Array.Copy(bytes, HeaderSize + i * 60, record, 0, 60);
                FieldCarStatusData[i] = CarStatusData.CreateFromBytes(record);
            }
        }

        /// <summary>One car's status record; only the fuel in tank and the maximum rpm are decoded.</summary>
        public class CarStatusData
        {
            public float FuelInTank { get; set; }
            public ushort MaxRpm { get; set; }

            /// <summary>Takes the 60-byte record alone, without the header.</summary>
            public static CarStatusData CreateFromBytes(byte[] bytes)
            {
                return new CarStatusData { FuelInTank = BitConverter.ToSingle(bytes, 5), MaxRpm = BitConverter.ToUInt16(bytes, 17) };
            }
        }
    }
}
