/*
 * Holds one lap's car number, lap number, driver name, car name and lap time, with zero or
 * placeholder defaults.
 */
using System;

namespace IXLANO.Games.AssettoCorsa
{
    public class LapInfo
    {
        public int carNumber { get; set; } = 0;
        public int lapNumber { get; set; } = 0;
        public string driverName { get; set; } = "drivername";
        public string carName { get; set; } = "carname";
        public TimeSpan lapTime { get; set; } = TimeSpan.Zero;
    }
}
