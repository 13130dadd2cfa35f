/*
 * Declares C# mirrors of the RaceRoom shared-memory blocks, so that one Marshal.PtrToStructure
 * call turns a raw byte copy of the map into a Shared value. Every struct is sequential with Pack
 * = 1: fields sit back to back with no padding, and each offset is the sum of the sizes before it.
 * The small generic structs group three or four values of one type and are reused at different
 * widths. Shared nests all the others and ends with a fixed inline array of DriverData entries.
 */
using System.Runtime.InteropServices;

// RaceRoom's shared memory (map $R3E) in the public R3E layout, 1-byte packed: version 2, the player's
// high-precision block, session, pit, scoring, vehicle and tire state, then 128 drivers. Units: m, m/s,
// rad/s; strings are UTF-8 bytes; -1 means not available.
namespace IXLANO.Games.RaceRoom.Data
{
    /// <summary>
    /// Three consecutive T values; as RaceDuration&lt;int&gt; in Shared this takes 12 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RaceDuration<T>
    {
        public T Race1;
        public T Race2;
        public T Race3;
    }

    /// <summary>
    /// The field order X, Y, Z is the byte order in memory. Vector3&lt;double&gt; takes 24 bytes
    /// and Vector3&lt;float&gt; takes 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Vector3<T>
    {
        public T X;
        public T Y;
        public T Z;
    }

    /// <summary>
    /// Same layout as Vector3 under other names. Values are taken as stored, with no unit
    /// conversion in this code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Orientation<T>
    {
        public T Pitch;
        public T Yaw;
        public T Roll;
    }

    /// <summary>
    /// SectorStarts and Sectors have the same three-value layout; only the field names tell their
    /// uses apart.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SectorStarts<T>
    {
        public T Sector1;
        public T Sector2;
        public T Sector3;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Sectors<T>
    {
        public T Sector1;
        public T Sector2;
        public T Sector3;
    }

    /// <summary>
    /// Four corner values in the order front left, front right, rear left, rear right.
    /// TireData&lt;double&gt; takes 32 bytes and TireData&lt;TireTempInformation&gt; takes 96.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireData<T>
    {
        public T FrontLeft;
        public T FrontRight;
        public T RearLeft;
        public T RearRight;
    }

    /// <summary>
    /// Three readings across one tire's tread, 12 bytes when T is float.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireTemperature<T>
    {
        public T Left;
        public T Center;
        public T Right;
    }

    /// <summary>
    /// High-precision data of the player's car; GameSimulationTicks counts 1/400 s physics steps.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PlayerData
    {
        /// <summary>
        /// RaceRoomConnection compares this value with the previous read. An unchanged value means
        /// no event is raised for that read.
        /// </summary>
        public int GameSimulationTicks;
        /// <summary>
        /// Because of Pack = 1, this double starts at byte 4 of PlayerData, right after the int,
        /// and not at an 8-byte boundary.
        /// </summary>
        public double GameSimulationTime;
        public Vector3<double> Position;
        public Vector3<double> Velocity;
        public Vector3<double> LocalVelocity;
        public Vector3<double> Acceleration;
        public Vector3<double> LocalAcceleration;
        public Vector3<double> Orientation;
        public Vector3<double> Rotation;
        public Vector3<double> AngularAcceleration;
        public Vector3<double> AngularVelocity;
        public Vector3<double> LocalAngularVelocity;
        public Vector3<double> LocalGforce;
        /// <summary>
        /// Up to this field PlayerData takes 4 + 8 + 11 × 24 = 276 bytes. Nine doubles, four
        /// TireData&lt;double&gt; and eight more doubles bring it to 540.
        /// </summary>
        public double SteeringForce;
        public double SteeringForcePercentage;
        public double EngineTorque;
        public double CurrentDownforce;
        public double Voltage;
        public double ErsLevel;
        public double PowerMguH;
        public double PowerMguK;
        public double TorqueMguK;
        public TireData<double> SuspensionDeflection;
        public TireData<double> SuspensionVelocity;
        public TireData<double> Camber;
        public TireData<double> RideHeight;
        public double FrontWingHeight;
        public double FrontRollAngle;
        public double RearRollAngle;
        public double ThirdSpringSuspensionDeflectionFront;
        public double ThirdSpringSuspensionVelocityFront;
        public double ThirdSpringSuspensionDeflectionRear;
        public double ThirdSpringSuspensionVelocityRear;
        /// <summary>
        /// Unused slots must stay in place: removing one would shift every later field of Shared by
        /// its size and corrupt all reads after it.
        /// </summary>
        public double Unused1;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Flags
    {
        public int Yellow;
        public int YellowCausedIt;
        public int YellowOvertake;
        public int YellowPositionsGained;
        /// <summary>
        /// Per-sector yellow state as three ints, 12 of the 56 bytes of Flags.
        /// </summary>
        public Sectors<int> SectorYellow;
        public float ClosestYellowDistanceIntoTrack;
        public int Blue;
        public int Black;
        public int Green;
        public int Checkered;
        public int White;
        public int BlackAndWhite;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarDamage
    {
        public float Engine;
        public float Transmission;
        public float Aerodynamics;
        public float Suspension;
        /// <summary>
        /// The two unused floats keep CarDamage at six floats, 24 bytes.
        /// </summary>
        public float Unused1;
        public float Unused2;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PitMenuState
    {
        public int Preset;
        public int Penalty;
        public int Driverchange;
        public int Fuel;
        public int FrontTires;
        public int RearTires;
        public int FrontWing;
        public int RearWing;
        public int Suspension;
        public int ButtonTop;
        public int ButtonBottom;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CutTrackPenalties
    {
        public int DriveThrough;
        public int StopAndGo;
        public int PitStop;
        public int TimeDeduction;
        public int SlowDown;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DRS
    {
        public int Equipped;
        public int Available;
        public int NumActivationsLeft;
        public int Engaged;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PushToPass
    {
        public int Available;
        public int Engaged;
        public int AmountLeft;
        public float EngagedTimeLeft;
        public float WaitTimeLeft;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireTempInformation
    {
        public TireTemperature<float> CurrentTemp;
        public float OptimalTemp;
        public float ColdTemp;
        public float HotTemp;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BrakeTemp
    {
        public float CurrentTemp;
        public float OptimalTemp;
        public float ColdTemp;
        public float HotTemp;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AidSettings
    {
        public int Abs;
        public int Tc;
        public int Esp;
        public int Countersteer;
        public int Cornering;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DriverInfo
    {
        /// <summary>
        /// With ByValArray and SizeConst 64, the marshaller copies exactly 64 inline bytes into a
        /// new byte array on each read. The bytes are not decoded here. DriverInfo totals 64 + 10 ×
        /// 4 + 2 × 4 = 112 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Name;
        public int CarNumber;
        public int ClassId;
        public int ModelId;
        public int TeamId;
        public int LiveryId;
        public int ManufacturerId;
        public int UserId;
        public int SlotId;
        public int ClassPerformanceIndex;
        public int EngineType;
        public float CarWidth;
        public float CarLength;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DriverData
    {
        /// <summary>
        /// Embedded inline, so each DriverData entry starts with the 112 bytes of DriverInfo. The
        /// whole entry comes to 292 bytes.
        /// </summary>
        public DriverInfo DriverInfo;
        public int FinishStatus;
        public int Place;
        public int PlaceClass;
        public float LapDistance;
        public Vector3<float> Position;
        public int TrackSector;
        public int CompletedLaps;
        public int CurrentLapValid;
        public float LapTimeCurrentSelf;
        public Sectors<float> SectorTimeCurrentSelf;
        public Sectors<float> SectorTimePreviousSelf;
        public Sectors<float> SectorTimeBestSelf;
        public float TimeDeltaFront;
        public float TimeDeltaBehind;
        public int PitStopStatus;
        public int InPitlane;
        public int NumPitstops;
        /// <summary>
        /// The same five-int block as Shared.Penalties, 20 bytes.
        /// </summary>
        public CutTrackPenalties Penalties;
        public float CarSpeed;
        public int TireTypeFront;
        public int TireTypeRear;
        public int TireSubtypeFront;
        public int TireSubtypeRear;
        public float BasePenaltyWeight;
        public float AidPenaltyWeight;
        public int DrsState;
        public int PtpState;
        public int PenaltyType;
        public int PenaltyReason;
        public int EngineState;
        public Vector3<float> Orientation;
    }

    /// <summary>
    /// The whole $R3E map. CarSpeed is m/s, EngineRps and MaxEngineRps rad/s; Gear -2 N/A, -1 reverse,
    /// 0 neutral. TireOnMtrl: 1 tarmac, 2 grass, 3 dirt, 4 gravel, 5 rumble.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Shared
    {
        /// <summary>
        /// Read as plain ints and checked nowhere in this code. A map with another layout would
        /// still be marshalled field by field onto this struct.
        /// </summary>
        public int VersionMajor;
        public int VersionMinor;
        /// <summary>
        /// Only read here. Where DriverData sits in this struct follows from the sizes of the
        /// fields before it, not from this value.
        /// </summary>
        public int AllDriversOffset;
        public int DriverDataSize;

        public int GamePaused;
        public int GameInMenus;
        public int GameInReplay;
        public int GameUsingVr;
        public int GameUnused1;

        /// <summary>
        /// Player begins at byte 36, after nine ints, so its doubles are read from offsets that are
        /// not 8-aligned.
        /// </summary>
        public PlayerData Player;

        /// <summary>
        /// Changing this SizeConst or the one below would move every later field of Shared.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] TrackName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] LayoutName;
        public int TrackId;
        public int LayoutId;
        public float LayoutLength;
        public SectorStarts<float> SectorStartFactors;
        public RaceDuration<int> RaceSessionLaps;
        public RaceDuration<int> RaceSessionMinutes;
        public int EventIndex;
        public int SessionType;
        public int SessionIteration;
        public int SessionLengthFormat;
        public float SessionPitSpeedLimit;
        public int SessionPhase;
        public int StartLights;
        public int TireWearActive;
        public int FuelUseActive;
        public int NumberOfLaps;
        public float SessionTimeDuration;
        public float SessionTimeRemaining;
        public int MaxIncidentPoints;
        public float EventUnused2;

        public int PitWindowStatus;
        public int PitWindowStart;
        public int PitWindowEnd;
        public int InPitlane;
        public int PitMenuSelection;
        /// <summary>
        /// Eleven ints inline, 44 bytes.
        /// </summary>
        public PitMenuState PitMenuState;
        public int PitState;
        public float PitTotalDuration;
        public float PitElapsedTime;
        public int PitAction;
        public int NumPitstopsPerformed;
        public float PitMinDurationTotal;
        public float PitMinDurationLeft;

        /// <summary>
        /// Flags takes 56 bytes inline: four ints, the 12-byte SectorYellow, one float and six more
        /// ints.
        /// </summary>
        public Flags Flags;
        public int Position;
        public int PositionClass;
        public int FinishStatus;
        public int CutTrackWarnings;
        public CutTrackPenalties Penalties;
        public int NumPenalties;
        public int CompletedLaps;
        public int CurrentLapValid;
        public int TrackSector;
        public float LapDistance;
        public float LapDistanceFraction;
        public float LapTimeBestLeader;
        public float LapTimeBestLeaderClass;
        public Sectors<float> SectorTimesSessionBestLap;
        public float LapTimeBestSelf;
        public Sectors<float> SectorTimesBestSelf;
        public float LapTimePreviousSelf;
        public Sectors<float> SectorTimesPreviousSelf;
        public float LapTimeCurrentSelf;
        public Sectors<float> SectorTimesCurrentSelf;
        public float LapTimeDeltaLeader;
        public float LapTimeDeltaLeaderClass;
        public float TimeDeltaFront;
        public float TimeDeltaBehind;
        public float TimeDeltaBestSelf;
        public Sectors<float> BestIndividualSectorTimeSelf;
        public Sectors<float> BestIndividualSectorTimeLeader;
        public Sectors<float> BestIndividualSectorTimeLeaderClass;
        public int IncidentPoints;
        public int LapValidState;
        public float ScoreUnused1;
        public float ScoreUnused2;

        /// <summary>
        /// The player's own DriverInfo, with the same 112-byte layout used in each DriverData.
        /// </summary>
        public DriverInfo VehicleInfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] PlayerName;

        public int ControlType;
        public float CarSpeed;
        public float EngineRps;
        public float MaxEngineRps;
        public float UpshiftRps;
        public int Gear;
        public int NumGears;
        public Vector3<float> CarCgLocation;
        public Orientation<float> CarOrientation;
        public Vector3<float> LocalAcceleration;
        public float TotalMass;
        public float FuelLeft;
        public float FuelCapacity;
        public float FuelPerLap;
        public float EngineWaterTemp;
        public float EngineOilTemp;
        public float FuelPressure;
        public float EngineOilPressure;
        public float TurboPressure;
        public float Throttle;
        public float ThrottleRaw;
        public float Brake;
        public float BrakeRaw;
        public float Clutch;
        public float ClutchRaw;
        public float SteerInputRaw;
        public int SteerLockDegrees;
        public int SteerWheelRangeDegrees;
        public AidSettings AidSettings;
        public DRS Drs;
        public int PitLimiter;
        public PushToPass PushToPass;
        public float BrakeBias;
        public int DrsNumActivationsTotal;
        public int PtpNumActivationsTotal;
        public float BatterySoC;
        public float WaterLeft;
        public Orientation<float> VehicleUnused1;

        public int TireType;
        public TireData<float> TireRps;
        public TireData<float> TireSpeed;
        public TireData<float> TireGrip;
        public TireData<float> TireWear;
        public TireData<int> TireFlatspot;
        public TireData<float> TirePressure;
        public TireData<float> TireDirt;
        /// <summary>
        /// Each corner holds three current temperatures and three limits, 24 bytes, so the four
        /// corners take 96.
        /// </summary>
        public TireData<TireTempInformation> TireTemp;
        public int TireTypeFront;
        public int TireTypeRear;
        public int TireSubtypeFront;
        public int TireSubtypeRear;
        /// <summary>
        /// Four corners of four floats each, 64 bytes.
        /// </summary>
        public TireData<BrakeTemp> BrakeTemp;
        public TireData<float> BrakePressure;
        public int TractionControlSetting;
        public int EngineMapSetting;
        public int EngineBrakeSetting;
        public float TractionControlPercent;
        public TireData<int> TireOnMtrl;
        public TireData<float> TireLoad;

        public CarDamage CarDamage;

        /// <summary>
        /// NumCars does not size the array below: after marshalling it always has 128 entries,
        /// whatever this value holds.
        /// </summary>
        public int NumCars;
        /// <summary>
        /// 128 × 292 = 37,376 bytes of driver data are copied on every read, by far the largest
        /// part of Marshal.SizeOf(Shared).
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public DriverData[] DriverData;
    }
}
