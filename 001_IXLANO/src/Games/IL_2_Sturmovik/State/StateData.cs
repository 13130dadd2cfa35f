namespace IXLANO.Games.IL_2_Sturmovik.State
{
    /// <summary>
    /// The indicators of one telemetry device packet (id 0x54000101). Engines and landing gears
    /// beyond the fourth are left out.
    /// </summary>
    public class StateData
    {
        /// <summary>Number of indicators in the packet.</summary>
        public byte indicatorCount;

        /// <summary>Engine RPM, one per engine (indicator 0).</summary>
        public float[] RPM = new float[4];

        public int EngineCount;

        /// <summary>Landing gear position, 0 (up) to 1 (down), one per gear (indicator 4).</summary>
        public float[] LandingGearPosition = new float[4];

        public int LandingGearCount;

        /// <summary>Vertical acceleration in g (indicator 8, second value, m/s²).</summary>
        public float Gforce;

        /// <summary>Amplitude of the cockpit shake from a stall (indicator 9, second value).</summary>
        public float StallBuffetAmplitude;

        /// <summary>Height above ground, metres (indicator 10).</summary>
        public float AboveGroundLevelMetres;

        /// <summary>Flaps position, 0 to 1 (indicator 11).</summary>
        public float FlapsPosition;

        /// <summary>Air brake position, 0 to 1 (indicator 12).</summary>
        public float AirBrakePosition;
    }
}
