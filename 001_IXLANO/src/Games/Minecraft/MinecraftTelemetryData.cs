namespace IXLANO.Games.Minecraft
{
    /// <summary>
    /// One telemetry sample from the Minecraft mod. On the wire each UDP datagram is one UTF-8
    /// JSON object whose keys are these property names as spelled here; a missing key keeps its
    /// default.
    /// </summary>
    public class MinecraftTelemetryData
    {
        public float X { get; set; }
        public float Z { get; set; }
        public float Health { get; set; }
        /// <summary>
        /// Fall distance in blocks.
        /// </summary>
        public float Fall { get; set; }
        public bool Sprinting { get; set; }
        public bool Sneaking { get; set; }
        public bool PlayerDead { get; set; }
        public bool HandSwinging { get; set; }
        public bool Blocking { get; set; }
        public bool Water { get; set; }
        public bool UsingItem { get; set; }
        public bool Attack { get; set; }
        public bool DropItem { get; set; }
        public bool Jump { get; set; }
        public bool horizontalCollision { get; set; }
        public bool verticalCollision { get; set; }
        public bool entityCollision { get; set; }
        public bool Lava { get; set; }
    }
}
