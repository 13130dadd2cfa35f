/*
 * Declares the static page so its bytes, strings included, can be marshalled straight into these
 * fields. Each offset follows from every member before it, so adding, dropping or reordering one,
 * or changing a SizeConst, misreads all that follow; the offsets below trace the 820-byte layout.
 */
using System.Runtime.InteropServices;

namespace IXLANO.Games.AssettoCorsaCompetizione
{
    /// <summary>
    /// The static page (map Local\acpmf_static) in the ACC layout, 4-byte packed, strings UTF-16. It is
    /// written once per session.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct StaticInfo
    {
        /// <summary>
        /// SizeConst counts UTF-16 characters, so each 15-character string takes 30 bytes and
        /// NumberOfSessions starts at 60.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string SharedMemoryVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string AssettoCorsaVersion;
        public int NumberOfSessions;
        public int NumCars;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string CarModel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string Track;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string PlayerName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string PlayerSurname;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string PlayerNick;
        /// <summary>
        /// CarModel through PlayerNick run from 68 to 398, five strings of 66 bytes; Pack = 4 pads
        /// two bytes, so SectorCount starts at 400.
        /// </summary>
        public int SectorCount;
        public float MaxTorque;
        public float MaxPower;
        public int MaxRpm;
        public float MaxFuel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] SuspensionMaxTravel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] TyreRadius;
        public float MaxTurboBoost;
        /// <summary>
        /// Placeholders: dropping either would pull every later member 4 bytes earlier.
        /// </summary>
        public float Deprecated1;
        public float Deprecated2;
        public int PenaltiesEnabled;
        public float AidFuelRate;
        public float AidTireRate;
        public float AidMechanicalDamage;
        public int AidAllowTyreBlankets;
        public float AidStability;
        public int AidAutoClutch;
        public int AidAutoBlip;
        public int HasDRS;
        public int HasERS;
        public int HasKERS;
        public float KersMaxJ;
        public int EngineBrakeSettingsCount;
        public int ErsPowerControllerCount;
        public float TrackSplineLength;
        /// <summary>
        /// Runs from 524 to 590; ErsMaxJ then pads to 592, and CarSkin leaves the same two-byte gap
        /// before ReversedGridPositions.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string TrackConfiguration;
        public float ErsMaxJ;
        public int IsTimedRace;
        public int HasExtraLap;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string CarSkin;
        public int ReversedGridPositions;
        public int PitWindowStart;
        public int PitWindowEnd;
        public int IsOnline;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string DryTyresName;
        /// <summary>
        /// DryTyresName starts at 688 and WetTyresName ends the struct at 820 bytes, already a
        /// multiple of 4.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string WetTyresName;
    }
}
