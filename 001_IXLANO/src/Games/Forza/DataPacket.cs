namespace IXLANO.Games.Forza
{
    /// <summary>
    /// The values the effects read from one Forza "Data Out" packet. Sled packets carry no dash
    /// part, so Speed, Brake and Gear stay 0 for them.
    /// </summary>
    public class DataPacket
    {
        public float EngineMaxRpm { get; set; }
        public float EngineIdleRpm { get; set; }
        public float CurrentEngineRpm { get; set; }
        public float AccelerationZ { get; set; }

        public float NormalizedSuspensionTravelFrontLeft { get; set; }
        public float NormalizedSuspensionTravelFrontRight { get; set; }
        public float NormalizedSuspensionTravelRearLeft { get; set; }
        public float NormalizedSuspensionTravelRearRight { get; set; }

        public int WheelOnRumbleStripFrontLeft { get; set; }
        public int WheelOnRumbleStripFrontRight { get; set; }
        public int WheelOnRumbleStripRearLeft { get; set; }
        public int WheelOnRumbleStripRearRight { get; set; }

        public float SurfaceRumbleFrontLeft { get; set; }
        public float SurfaceRumbleFrontRight { get; set; }
        public float SurfaceRumbleRearLeft { get; set; }
        public float SurfaceRumbleRearRight { get; set; }

        /// <summary>
        /// Metres per second.
        /// </summary>
        public float Speed { get; set; }
        public byte Brake { get; set; }
        public byte Gear { get; set; }
    }
}
