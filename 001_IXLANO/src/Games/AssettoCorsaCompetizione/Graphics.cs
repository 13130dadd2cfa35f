/*
 * Declares the managed layout of the graphics page. The AssettoCorsa reader fills a buffer of
 * Marshal.SizeOf(Graphics) bytes from the map and marshals it onto this struct, so field order,
 * types and SizeConst counts alone fix each field's byte offset. processGraphics reads Status from
 * it to raise its change event.
 */
using System.Runtime.InteropServices;

namespace IXLANO.Games.AssettoCorsaCompetizione
{
    /// <summary>
    /// The graphics page (map Local\acpmf_graphics) in the ACC layout, 4-byte packed, strings UTF-16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct Graphics
    {
        /// <summary>
        /// PacketId, Status and Session are 4-byte values at offsets 0, 4 and 8. Status marshals as
        /// AC_STATUS, whose underlying type is int, and processGraphics compares it with the last
        /// value to decide whether GameStatusChanged fires.
        /// </summary>
        public int PacketId;
        public AC_STATUS Status;
        public int Session;
        /// <summary>
        /// ByValTStr with SizeConst 15 reserves 30 inline bytes and yields the characters before
        /// the first null, so the four time strings fill offsets 12 to 132.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string CurrentTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string LastTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string BestTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string Split;
        public int CompletedLaps;
        public int Position;
        public int ICurrentTime;
        public int ILastTime;
        public int IBestTime;
        public float SessionTimeLeft;
        public float DistanceTraveled;
        public int IsInPit;
        public int CurrentSectorIndex;
        public int LastSectorTime;
        public int NumberOfLaps;
        /// <summary>
        /// 33 characters are 66 bytes, at offsets 176 to 242. Pack 4 adds 2 padding bytes, so
        /// ReplayTimeMultiplier starts at 244.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string TyreCompound;
        public float ReplayTimeMultiplier;
        public float NormalizedCarPosition;
        public int ActiveCars;
        /// <summary>x, y, z of each of 60 cars in turn.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 180)]
        public float[] CarCoordinates;
        /// <summary>
        /// Follows the 720 bytes of CarCoordinates, where car n's x, y and z are elements 3n to
        /// 3n+2 (car 2 at 6 to 8). These 60 ints therefore occupy offsets 976 to 1216.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public int[] CarID;
        public int PlayerCarID;
        public float PenaltyTime;
        public int Flag;
        public int Penalty;
        public int IdealLineOn;
        public int IsInPitLane;
        public float SurfaceGrip;
        public int MandatoryPitDone;
        public float WindSpeed;
        public float WindDirection;
        public int IsSetupMenuVisible;
        public int MainDisplayIndex;
        public int SecondaryDisplayIndex;
        public int TC;
        public int TCCut;
        public int EngineMap;
        public int ABS;
        public float FuelXLap;
        public int RainLights;
        public int FlashingLights;
        public int LightsStage;
        public float ExhaustTemperature;
        public int WiperLV;
        public int DriverStintTotalTimeLeft;
        public int DriverStintTimeLeft;
        public int RainTyres;
        public int SessionIndex;
        public float UsedFuel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string DeltaLapTime;
        public int IDeltaLapTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string EstimatedLapTime;
        public int IEstimatedLapTime;
        public int IsDeltaPositive;
        public int ISplit;
        public int IsValidLap;
        public float FuelEstimatedLaps;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string TrackStatus;
        public int MissingMandatoryPits;
        public float Clock;
        public int DirectionLightsLeft;
        public int DirectionLightsRight;
        public int GlobalYellow;
        public int GlobalYellow1;
        public int GlobalYellow2;
        public int GlobalYellow3;
        public int GlobalWhite;
        public int GlobalGreen;
        public int GlobalChequered;
        public int GlobalRed;
        public int MfdTyreSet;
        public float MfdFuelToAdd;
        public float MfdTyrePressureLF;
        public float MfdTyrePressureRF;
        public float MfdTyrePressureLR;
        public float MfdTyrePressureRR;
        public int TrackGripStatus;
        public int RainIntensity;
        public int RainIntensityIn10min;
        public int RainIntensityIn30min;
        public int CurrentTyreSet;
        public int StrategyTyreSet;
        public int GapAhead;
        /// <summary>
        /// Fields are matched by position only. Inserting or removing one anywhere above shifts
        /// every later offset and changes Marshal.SizeOf(Graphics), which readPage uses as its
        /// buffer size.
        /// </summary>
        public int GapBehind;
    }
}
