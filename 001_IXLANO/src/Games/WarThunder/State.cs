/*
 * Holds one reading of the game's state endpoint, whose keys carry units and spaces such as "TAS,
 * km/h". Each JsonPropertyName maps such a key onto a plain C# name, since those keys could never
 * match a property name by themselves. getStateData deserializes into it and raises it through
 * DataEventArgs.
 */
namespace IXLANO.Games.WarThunder
{
    using System.Text.Json.Serialization;

    public class State
    {
        [JsonPropertyName("valid")]
        public bool? valid { get; set; }

        /// <summary>
        /// Units exist only in the key text; values are stored as read, so aileron holds whatever
        /// number sits under "aileron, %" with no scaling.
        /// </summary>
        [JsonPropertyName("aileron, %")]
        public double? aileron { get; set; }

        [JsonPropertyName("elevator, %")]
        public double? elevator { get; set; }

        [JsonPropertyName("rudder, %")]
        public double? rudder { get; set; }

        [JsonPropertyName("flaps, %")]
        public double? flaps { get; set; }

        [JsonPropertyName("gear, %")]
        public double? gear { get; set; }

        [JsonPropertyName("H, m")]
        public double? H { get; set; }

        [JsonPropertyName("TAS, km/h")]
        public double? TAS { get; set; }

        [JsonPropertyName("IAS, km/h")]
        public double? IAS { get; set; }

        [JsonPropertyName("M")]
        public double? M { get; set; }

        [JsonPropertyName("AoA, deg")]
        public double? AoA { get; set; }

        [JsonPropertyName("AoS, deg")]
        public double? AoS { get; set; }

        [JsonPropertyName("Ny")]
        public double? Ny { get; set; }

        [JsonPropertyName("Vy, m/s")]
        public double? Vy { get; set; }

        [JsonPropertyName("Wx, deg/s")]
        public double? Wx { get; set; }

        /// <summary>
        /// Mfuel and Mfuel0 come from two separate keys; nothing here derives one from the other.
        /// </summary>
        [JsonPropertyName("Mfuel, kg")]
        public double? Mfuel { get; set; }

        [JsonPropertyName("Mfuel0, kg")]
        public double? Mfuel0 { get; set; }

        /// <summary>
        /// Only keys containing the number 1 are mapped, so a key such as "throttle 2, %" has no
        /// property and is skipped during deserialization.
        /// </summary>
        [JsonPropertyName("throttle 1, %")]
        public double? throttle { get; set; }

        [JsonPropertyName("RPM throttle 1, %")]
        public double? RPMthrottle { get; set; }

        [JsonPropertyName("radiator 1, %")]
        public double? radiator { get; set; }

        [JsonPropertyName("magneto 1")]
        public double? magneto { get; set; }

        [JsonPropertyName("power 1")]
        public double? power { get; set; }

        [JsonPropertyName("RPM 1")]
        public double? RPM { get; set; }

        [JsonPropertyName("manifold pressure 1, atm")]
        public double? manifoldpressure { get; set; }

        [JsonPropertyName("water temp 1, C")]
        public double? watertemp { get; set; }

        [JsonPropertyName("oil temp 1, C")]
        public double? oiltemp { get; set; }

        [JsonPropertyName("pitch 1, deg")]
        public double? pitch { get; set; }

        [JsonPropertyName("thrust 1, kgs")]
        public double? thrust { get; set; }

        [JsonPropertyName("efficiency 1, %")]
        public double? efficiency { get; set; }
    }
}
