/*
 * Holds the driver, car, track and layout names for a session, each starting as a lowercase
 * placeholder.
 */
namespace IXLANO.Games.AssettoCorsa
{
    public class SessionInfo
    {
        public string driverName { get; set; } = "drivername";
        public string carName { get; set; } = "carname";
        public string trackName { get; set; } = "trackname";
        public string trackLayout { get; set; } = "tracklayout";
    }
}
