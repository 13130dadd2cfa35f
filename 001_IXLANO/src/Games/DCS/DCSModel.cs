namespace IXLANO.Games.DCS
{
    /// <summary>
    /// One frame from the export script (Resources.export_dcs); each field is filled from the
    /// datagram's KEY=value pair of the same name.
    /// </summary>
    public class DCSModel
    {
        /// <summary>Indicated airspeed, m/s.</summary>
        public float IAS;

        /// <summary>Landing gear position, 0 (up) to 1 (down).</summary>
        public float LG;

        /// <summary>Flaps position, 0 to 1.</summary>
        public float FLAPS;

        /// <summary>Speed brake position, 0 to 1.</summary>
        public float SB;

        /// <summary>Angle of attack, degrees.</summary>
        public float STALL;

        /// <summary>Vertical acceleration, g.</summary>
        public float GFORCE;

        /// <summary>Gun rounds left; a drop means the gun fired.</summary>
        public float WEAPONCOUNT;

        /// <summary>Number of failed systems; a rise means damage.</summary>
        public float DAMAGE;

        /// <summary>"1" while the player is in the aircraft, "0" once the pilot has ejected.</summary>
        public string EJECTION;
    }
}
