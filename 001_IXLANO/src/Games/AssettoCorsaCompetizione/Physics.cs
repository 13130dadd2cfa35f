/*
 * Declares the physics page so its bytes can be marshalled straight into these fields, and
 * PhysicsEventArgs passes each result to event handlers. Sequential layout makes declaration order
 * the byte order: adding, dropping or reordering a member, or changing a SizeConst, shifts every
 * member after it and misreads the page. Each ByValArray field receives exactly SizeConst elements
 * when marshalled, while a default Physics that was never marshalled holds null arrays.
 */
using System.Runtime.InteropServices;

namespace IXLANO.Games.AssettoCorsaCompetizione
{
    /// <summary>
    /// The physics page (map Local\acpmf_physics) in the ACC layout, 4-byte packed. Assetto Corsa's own
    /// page has the same members up to LocalVelocity; members past the end of a shorter page read as 0.
    /// Per-wheel arrays run front left, front right, rear left, rear right.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct Physics
    {
        /// <summary>
        /// Byte 0 of the page; each int and float after it takes 4 bytes, so Gas is at 4 and
        /// SpeedKmh at 28.
        /// </summary>
        public int PacketId;
        public float Gas;
        public float Brake;
        public float Fuel;
        public int Gear;
        public int Rpms;
        public float SteerAngle;
        public float SpeedKmh;
        /// <summary>
        /// Starts at byte 32, after eight 4-byte scalars; a 3-float vector takes 12 bytes, so AccG
        /// begins at 44 and WheelSlip at 56.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] Velocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] AccG;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] WheelSlip;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] WheelLoad;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] WheelsPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] WheelAngularSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] TyreWear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] TyreDirtyLevel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] TyreCoreTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] CamberRad;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] SuspensionTravel;
        /// <summary>
        /// Sits at byte 200: 56 bytes before WheelSlip plus nine 16-byte per-wheel arrays.
        /// </summary>
        public float Drs;
        public float TC;
        public float Heading;
        public float Pitch;
        public float Roll;
        public float CgHeight;
        /// <summary>
        /// Five floats rather than four, so the wheel order does not apply to this array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] CarDamage;
        public int NumberOfTyresOut;
        public int PitLimiterOn;
        public float Abs;
        public float KersCharge;
        public float KersInput;
        public int AutoShifterOn;
        /// <summary>
        /// Two floats, so the four-wheel order does not apply here either.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] RideHeight;
        public float TurboBoost;
        public float Ballast;
        public float AirDensity;
        public float AirTemp;
        public float RoadTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] LocalAngularVelocity;
        public float FinalFF;
        public float PerformanceMeter;
        public int EngineBrake;
        public int ErsRecoveryLevel;
        public int ErsPowerLevel;
        public int ErsHeatCharging;
        public int ErsIsCharging;
        public float KersCurrentKJ;
        public int DrsAvailable;
        public int DrsEnabled;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] BrakeTemp;
        public float Clutch;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] TyreTempI;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] TyreTempM;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] TyreTempO;
        public int IsAIControlled;
        /// <summary>x, y, z of each wheel in turn (4 × 3).</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public float[] TyreContactPoint;
        /// <summary>
        /// Same 12-float size as TyreContactPoint above, whose wheel w holds indices 3w to 3w + 2;
        /// rear left, wheel 2, is 6 to 8.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public float[] TyreContactNormal;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public float[] TyreContactHeading;
        public float BrakeBias;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] LocalVelocity;
        /// <summary>
        /// First member past the end of Assetto Corsa's page, so from here down only an ACC page
        /// supplies values.
        /// </summary>
        public int P2PActivations;
        public int P2PStatus;
        public int CurrentMaxRpm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Mz;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Fx;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Fy;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] SlipRatio;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] SlipAngle;
        public int TcInAction;
        public int AbsInAction;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] SuspensionDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] TyreTemp;
        public float WaterTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] BrakePressure;
        /// <summary>
        /// Brake compounds are raw ints; nothing here maps them to names.
        /// </summary>
        public int FrontBrakeCompound;
        public int RearBrakeCompound;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] PadLife;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] DiscLife;
        public int IgnitionOn;
        public int StarterEngineOn;
        public int IsEngineRunning;
        /// <summary>
        /// Last block of the struct; adding members after it is the only change that leaves every
        /// earlier offset in place.
        /// </summary>
        public float KerbVibration;
        public float SlipVibrations;
        public float GVibrations;
        public float AbsVibrations;
    }
}
