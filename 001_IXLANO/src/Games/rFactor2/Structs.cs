/*
 * Mirror, field for field, the records the rF2 shared memory plug-in writes, so a block of mapped
 * bytes can be marshaled into Telemetry, Scoring or Extended and then read as plain fields. The
 * three top-level structs nest the others: Telemetry holds VehicleTelemetry rows, each ending in
 * four Wheel records; Scoring holds one ScoringInfo and VehicleScoring rows; Extended holds
 * PhysicsOptions, TrackedDamage slots and a SessionTransitionCapture. Nothing here reads memory;
 * the layout is the whole contract, so each field's type, order and array length must match the
 * writer's, and any change moves the offset of every later field.
 */
using System.Runtime.InteropServices;

// The buffers of the rF2 shared memory map plug-in, 4-byte packed as the plug-in writes them: maps
// $rFactor2SMMP_Telemetry$, $rFactor2SMMP_Scoring$ and $rFactor2SMMP_Extended$. Each buffer starts with
// the version counters the plug-in increments before and after a write. char arrays are bytes;
// per-wheel arrays run front left, front right, rear left, rear right.
namespace IXLANO.Games.rFactor2.Structs
{
    /// <summary>
    /// Three doubles with no padding, 24 bytes; the positions, velocities, accelerations and
    /// rotations below use it, and a three-element Vec3 array such as mOri takes 72 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Vec3
    {
        public double x, y, z;
    }

    /// <summary>
    /// One wheel's record. Its fixed arrays are inline and count toward its size; a Wheel made with
    /// default rather than by the marshaler has null arrays.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct Wheel
    {
        public double mSuspensionDeflection;
        public double mRideHeight;
        public double mSuspForce;
        public double mBrakeTemp;
        public double mBrakePressure;
        public double mRotation;
        public double mLateralPatchVel;
        public double mLongitudinalPatchVel;
        public double mLateralGroundVel;
        public double mLongitudinalGroundVel;
        public double mCamber;
        public double mLateralForce;
        public double mLongitudinalForce;
        public double mTireLoad;
        public double mGripFract;
        public double mPressure;
        /// <summary>
        /// Three doubles stored inline; the marshaler hands back a 3-element array when reading
        /// and, when writing a struct back to native memory, throws unless the array has exactly
        /// that length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] mTemperature;
        public double mWear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] mTerrainName;
        /// <summary>0 dry, 1 wet, 2 grass, 3 dirt, 4 gravel, 5 rumble strip, 6 special.</summary>
        public byte mSurfaceType;
        public byte mFlat;
        public byte mDetached;
        public byte mStaticUndeflectedRadius;
        /// <summary>
        /// Starts at byte 180 of the Wheel: 16 doubles (128), mTemperature (24), mWear (8),
        /// mTerrainName (16) and the four single bytes; Pack = 4 adds no gap here, whereas 8-byte
        /// alignment would push it to 184 and shift everything after.
        /// </summary>
        public double mVerticalTireDeflection;
        public double mWheelYLocation;
        public double mToe;
        public double mTireCarcassTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] mTireInnerLayerTemperature;
        /// <summary>
        /// With these 24 bytes the Wheel totals 260 bytes, so the four in VehicleTelemetry.mWheels
        /// take 1040.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] mExpansion;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct VehicleTelemetry
    {
        public int mID;
        /// <summary>
        /// Sits at offset 4, right after the 4-byte mID, because Pack = 4 caps alignment at 4;
        /// under default packing it would move to 8 and every later field would be read 4 bytes
        /// off.
        /// </summary>
        public double mDeltaTime;
        public double mElapsedTime;
        public int mLapNumber;
        public double mLapStartET;
        /// <summary>
        /// Text is held as fixed byte arrays, 64 bytes each here; turning the bytes into a string,
        /// and deciding where the text ends, is left to the code that reads them.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mVehicleName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mTrackName;
        public Vec3 mPos;
        public Vec3 mLocalVel;
        public Vec3 mLocalAccel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Vec3[] mOri;
        public Vec3 mLocalRot;
        public Vec3 mLocalRotAccel;
        public int mGear;
        public double mEngineRPM;
        public double mEngineWaterTemp;
        public double mEngineOilTemp;
        public double mClutchRPM;
        public double mUnfilteredThrottle;
        public double mUnfilteredBrake;
        public double mUnfilteredSteering;
        public double mUnfilteredClutch;
        public double mFilteredThrottle;
        public double mFilteredBrake;
        public double mFilteredSteering;
        public double mFilteredClutch;
        public double mSteeringShaftTorque;
        public double mFront3rdDeflection;
        public double mRear3rdDeflection;
        public double mFrontWingHeight;
        public double mFrontRideHeight;
        public double mRearRideHeight;
        public double mDrag;
        public double mFrontDownforce;
        public double mRearDownforce;
        public double mFuel;
        public double mEngineMaxRPM;
        public byte mScheduledStops;
        public byte mOverheating;
        public byte mDetached;
        public byte mHeadlights;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] mDentSeverity;
        public double mLastImpactET;
        public double mLastImpactMagnitude;
        public Vec3 mLastImpactPos;
        public double mEngineTorque;
        public int mCurrentSector;
        public byte mSpeedLimiter;
        public byte mMaxGears;
        public byte mFrontTireCompoundIndex;
        public byte mRearTireCompoundIndex;
        public double mFuelCapacity;
        public byte mFrontFlapActivated;
        public byte mRearFlapActivated;
        public byte mRearFlapLegalStatus;
        public byte mIgnitionStarter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public byte[] mFrontTireCompoundName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public byte[] mRearTireCompoundName;
        public byte mSpeedLimiterAvailable;
        public byte mAntiStallActivated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] mUnused;
        public float mVisualSteeringWheelRange;
        public double mRearBrakeBias;
        public double mTurboBoostPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mPhysicsToGraphicsOffset;
        public float mPhysicalSteeringWheelRange;
        public double mBatteryChargeFraction;
        public double mElectricBoostMotorTorque;
        public double mElectricBoostMotorRPM;
        public double mElectricBoostMotorTemperature;
        public double mElectricBoostWaterTemperature;
        public byte mElectricBoostMotorState;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 111)]
        public byte[] mExpansion;
        /// <summary>
        /// Always four Wheel records inline, 4 × 260 = 1040 bytes, closing each vehicle's
        /// telemetry.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Wheel[] mWheels;
    }

    /// <summary>
    /// Session-wide scoring data, one copy per Scoring buffer, starting at byte 12 right after that
    /// buffer's two counters and mBytesUpdatedHint.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct ScoringInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mTrackName;
        public int mSession;
        public double mCurrentET;
        public double mEndET;
        public int mMaxLaps;
        public double mLapDist;
        /// <summary>Space of a pointer in the game's own struct.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] pointer1;
        /// <summary>
        /// A plain int; nothing in the layout ties it to the length of Scoring.mVehicles, which is
        /// always MAX_MAPPED_VEHICLES (128) entries.
        /// </summary>
        public int mNumVehicles;
        public byte mGamePhase;
        /// <summary>
        /// Signed, so negative codes keep their sign; read as a byte, -1 would come out as 255.
        /// </summary>
        public sbyte mYellowFlagState;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public sbyte[] mSectorFlag;
        public byte mStartLight;
        public byte mNumRedLights;
        public byte mInRealtime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mPlayerName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mPlrFileName;
        public double mDarkCloud;
        public double mRaining;
        public double mAmbientTemp;
        public double mTrackTemp;
        public Vec3 mWind;
        public double mMinPathWetness;
        public double mMaxPathWetness;
        public byte mGameMode;
        public byte mIsPasswordProtected;
        /// <summary>
        /// Both are raw unsigned numbers; any conversion to a printable port or address, including
        /// byte order, is up to the reader.
        /// </summary>
        public ushort mServerPort;
        public uint mServerPublicIP;
        public int mMaxPlayers;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mServerName;
        public float mStartET;
        public double mAvgPathWetness;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)]
        public byte[] mExpansion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] pointer2;
    }

    /// <summary>
    /// One vehicle's scoring row; Scoring.mVehicles holds 128 of them, the same count as
    /// Telemetry.mVehicles, and both row types carry an mID.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct VehicleScoring
    {
        public int mID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mDriverName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mVehicleName;
        public short mTotalLaps;
        public sbyte mSector;
        public sbyte mFinishStatus;
        /// <summary>
        /// Begins at byte 104: 4 (mID) + 32 + 64 + 2 (mTotalLaps) + 1 + 1, so the two sbytes fill
        /// the space and the double needs no padding.
        /// </summary>
        public double mLapDist;
        public double mPathLateral;
        public double mTrackEdge;
        public double mBestSector1;
        public double mBestSector2;
        public double mBestLapTime;
        public double mLastSector1;
        public double mLastSector2;
        public double mLastLapTime;
        public double mCurSector1;
        public double mCurSector2;
        public short mNumPitstops;
        public short mNumPenalties;
        public byte mIsPlayer;
        /// <summary>See rFactor2Constants.rF2Control.</summary>
        public sbyte mControl;
        public byte mInPits;
        public byte mPlace;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mVehicleClass;
        public double mTimeBehindNext;
        public int mLapsBehindNext;
        public double mTimeBehindLeader;
        public int mLapsBehindLeader;
        public double mLapStartET;
        public Vec3 mPos;
        public Vec3 mLocalVel;
        public Vec3 mLocalAccel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Vec3[] mOri;
        public Vec3 mLocalRot;
        public Vec3 mLocalRotAccel;
        public byte mHeadlights;
        public byte mPitState;
        public byte mServerScored;
        public byte mIndividualPhase;
        public int mQualification;
        public double mTimeIntoLap;
        public double mEstimatedLapTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] mPitGroup;
        public byte mFlag;
        public byte mUnderYellow;
        public byte mCountLapFlag;
        public byte mInGarageStall;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] mUpgradePack;
        public float mPitLapDist;
        public float mBestLapSector1;
        public float mBestLapSector2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public byte[] mExpansion;
    }

    /// <summary>
    /// Telemetry buffer: a 16-byte header (two version counters, mBytesUpdatedHint, mNumVehicles)
    /// followed by 128 VehicleTelemetry records; a copy whose mVersionUpdateBegin differs from
    /// mVersionUpdateEnd was taken while the plug-in was writing.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct Telemetry
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public int mBytesUpdatedHint;
        public int mNumVehicles;
        /// <summary>
        /// The array length comes from SizeConst, not from mNumVehicles; the marshaler always fills
        /// all 128 entries.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_MAPPED_VEHICLES)]
        public VehicleTelemetry[] mVehicles;
    }

    /// <summary>
    /// Unlike Telemetry, the header here has no vehicle count; that count is
    /// mScoringInfo.mNumVehicles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct Scoring
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public int mBytesUpdatedHint;
        public ScoringInfo mScoringInfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_MAPPED_VEHICLES)]
        public VehicleScoring[] mVehicles;
    }

    /// <summary>
    /// Twenty-four single-byte options (22 named, two unused) fill exactly 24 bytes, so the four
    /// floats follow with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct PhysicsOptions
    {
        public byte mTractionControl;
        public byte mAntiLockBrakes;
        public byte mStabilityControl;
        public byte mAutoShift;
        public byte mAutoClutch;
        public byte mInvulnerable;
        public byte mOppositeLock;
        public byte mSteeringHelp;
        public byte mBrakingHelp;
        public byte mSpinRecovery;
        public byte mAutoPit;
        public byte mAutoLift;
        public byte mAutoBlip;
        public byte mFuelMult;
        public byte mTireMult;
        public byte mMechFail;
        public byte mAllowPitcrewPush;
        public byte mRepeatShifts;
        public byte mHoldClutch;
        public byte mAutoReverse;
        public byte mAlternateNeutral;
        public byte mAIControl;
        public byte mUnused1;
        public byte mUnused2;
        public float mManualShiftOverrideTime;
        public float mAutoShiftOverrideTime;
        public float mSpeedSensitiveSteering;
        public float mSteerRatioSpeed;
    }

    /// <summary>
    /// 16 bytes per slot; Extended keeps 512 of them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TrackedDamage
    {
        public double mMaxImpactMagnitude;
        public double mAccumulatedImpactMagnitude;
    }

    /// <summary>
    /// An int plus three single bytes is 7 bytes, padded to 8 because the int sets 4-byte
    /// alignment.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct VehScoringCapture
    {
        public int mID;
        public byte mPlace;
        public byte mIsPlayer;
        public sbyte mFinishStatus;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SessionTransitionCapture
    {
        public byte mGamePhase;
        /// <summary>
        /// At offset 4, not 1: Pack = 4 still aligns an int to 4, so three padding bytes follow
        /// mGamePhase.
        /// </summary>
        public int mSession;
        public int mNumScoringVehicles;
        /// <summary>
        /// 128 entries of 8 bytes, 1024 bytes in all, regardless of mNumScoringVehicles.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_MAPPED_VEHICLES)]
        public VehScoringCapture[] mScoringVehicles;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct Extended
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        /// <summary>
        /// Extended has no mBytesUpdatedHint, so these 12 bytes follow the two counters directly.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] mVersion;
        public byte is64bit;
        public PhysicsOptions mPhysics;
        /// <summary>Indexed by mID % MAX_MAPPED_IDS.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_MAPPED_IDS)]
        public TrackedDamage[] mTrackedDamages;
        /// <summary>
        /// The 512 TrackedDamage slots just above take 8192 bytes; as an example of their indexing,
        /// mID 515 and mID 3 both land in slot 3 (515 % 512 = 3).
        /// </summary>
        public byte mInRealtimeFC;
        public byte mMultimediaThreadStarted;
        public byte mSimulationThreadStarted;
        public byte mSessionStarted;
        public long mTicksSessionStarted;
        public long mTicksSessionEnded;
        public SessionTransitionCapture mSessionTransitionCapture;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] mDisplayedMessageUpdateCapture;
        public byte mDirectMemoryAccessEnabled;
        public long mTicksStatusMessageUpdated;
        /// <summary>
        /// MAX_STATUS_MSG_LEN, 128 bytes, for both this and mLastHistoryMessage, each after its own
        /// tick stamp.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_STATUS_MSG_LEN)]
        public byte[] mStatusMessage;
        public long mTicksLastHistoryMessageUpdated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_STATUS_MSG_LEN)]
        public byte[] mLastHistoryMessage;
        public float mCurrentPitSpeedLimit;
        public byte mSCRPluginEnabled;
        public int mSCRPluginDoubleFileType;
        public long mTicksLSIPhaseMessageUpdated;
        /// <summary>
        /// Each of the four LSI messages is a 96-byte array preceded by its own tick field, so
        /// comparing those fields between two copies shows which message changed.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_RULES_INSTRUCTION_MSG_LEN)]
        public byte[] mLSIPhaseMessage;
        public long mTicksLSIPitStateMessageUpdated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_RULES_INSTRUCTION_MSG_LEN)]
        public byte[] mLSIPitStateMessage;
        public long mTicksLSIOrderInstructionMessageUpdated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_RULES_INSTRUCTION_MSG_LEN)]
        public byte[] mLSIOrderInstructionMessage;
        public long mTicksLSIRulesInstructionMessageUpdated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_RULES_INSTRUCTION_MSG_LEN)]
        public byte[] mLSIRulesInstructionMessage;
        public int mUnsubscribedBuffersMask;
        public byte mHWControlInputEnabled;
        public byte mWeatherControlInputEnabled;
        public byte mRulesControlInputEnabled;
        public byte mPluginControlInputEnabled;
    }
}
