// Stand-in for GTA.Vehicle and GTA.HandlingData of ScriptHookVDotNet3 (the game's .NET script
// host): a vehicle's state as the host sets it.
using GTA.Math;

namespace GTA
{
    /// <summary>
    /// Holds only five kinds, numbered 0 to 4 in this order; ScriptHookVDotNet's VehicleType has
    /// more kinds and different numbers, so an int cast to this type will not match the game's
    /// values.
    /// </summary>
    public enum VehicleType
    {
        Automobile,
        Bike,
        Boat,
        Heli,
        Plane
    }

    public enum VehicleRoofState
    {
        Closed,
        Opening,
        Opened,
        Closing
    }

    public enum VehicleLandingGearState
    {
        Deployed,
        Closing,
        Opening,
        Retracted
    }

    /// <summary>
    /// Every member is a plain value the host sets, with no link between them, so IsAircraft and
    /// IsBlimp do not follow Type; in ScriptHookVDotNet these are read from the running game and
    /// the vehicle's model.
    /// </summary>
    public sealed class Vehicle
    {
        public VehicleType Type { get; set; }
        public VehicleRoofState RoofState { get; set; }
        public VehicleLandingGearState LandingGearState { get; set; }
        public Vector3 Velocity { get; set; }

        /// <summary>The vehicle's handling, or null when the game gives none.</summary>
        public HandlingData HandlingData { get; set; }

        public bool IsConvertible { get; set; }
        public bool IsBig { get; set; }
        public bool HasBulletProofGlass { get; set; }
        public bool HasLowriderHydraulics { get; set; }
        public bool HasDonkHydraulics { get; set; }
        public bool HasParachute { get; set; }
        public bool HasRocketBoost { get; set; }
        public bool IsParachuteDeployed { get; set; }
        public bool IsRocketBoostActive { get; set; }
        public bool IsBlimp { get; set; }
        public bool IsAircraft { get; set; }
        public bool IsStolen { get; set; }
        public bool IsWanted { get; set; }
        public bool NeedsToBeHotwired { get; set; }
        public bool CanJump { get; set; }
        public bool IsEngineRunning { get; set; }
        public bool IsEngineStarting { get; set; }
        public bool HasSiren { get; set; }
        public bool IsSirenActive { get; set; }
        public bool IsLeftIndicatorLightOn { get; set; }
        public bool IsRightIndicatorLightOn { get; set; }

        public float BodyHealth { get; set; }
        public float EngineHealth { get; set; }
        public float PetrolTankHealth { get; set; }
        public float EnginePowerMultiplier { get; set; }
        public int HighGear { get; set; }
        public int NextGear { get; set; }
        public int CurrentGear { get; set; }
        public float Turbo { get; set; }
        public float Clutch { get; set; }
        public float Throttle { get; set; }
        public float BrakePower { get; set; }
        public float ThrottlePower { get; set; }
        public float MaxBraking { get; set; }
        public float MaxTraction { get; set; }
        public float Speed { get; set; }
        public float WheelSpeed { get; set; }
        public float HeliBladesSpeed { get; set; }
        public float CurrentRPM { get; set; }
        public float Acceleration { get; set; }
        public float SteeringAngle { get; set; }
        public float SteeringScale { get; set; }
    }

    public sealed class HandlingData
    {
        public bool IsValid { get; set; }
        public float AntiRollBarBiasFront { get; set; }
        public float AntiRollBarForce { get; set; }
        public float BoostMaxSpeed { get; set; }
        public float BrakeBiasFront { get; set; }
        public float BrakeForce { get; set; }
        public float CamberStiffness { get; set; }
        public float ClutchChangeRateScaleDownShift { get; set; }
        public float ClutchChangeRateScaleUpShift { get; set; }
        public float CollisionDamageMultiplier { get; set; }
        public float DeformationDamageMultiplier { get; set; }
        public float DownForceModifier { get; set; }
        public float DriveBiasFront { get; set; }
        public float DriveInertia { get; set; }
        public float EngineDamageMultiplier { get; set; }
        public float HandBrakeForce { get; set; }
        public float InitialDragCoefficient { get; set; }
        public float InitialDriveForce { get; set; }
        public int InitialDriveGears { get; set; }
        public float InitialDriveMaxFlatVelocity { get; set; }
        public float LowSpeedTractionLossMultiplier { get; set; }
        public float Mass { get; set; }
        public int MonetaryValue { get; set; }
        public float RocketBoostCapacity { get; set; }
        public float RollCenterHeightFront { get; set; }
        public float RollCenterHeightRear { get; set; }
        public float SeatOffsetDistanceX { get; set; }
        public float SeatOffsetDistanceY { get; set; }
        public float SeatOffsetDistanceZ { get; set; }
        public float SteeringLock { get; set; }
        public float SuspensionBiasFront { get; set; }
        public float SuspensionCompressionDamping { get; set; }
        public float SuspensionForce { get; set; }
        public float SuspensionLowerLimit { get; set; }
        public float SuspensionRaise { get; set; }
        public float SuspensionReboundDamping { get; set; }
        public float SuspensionUpperLimit { get; set; }
        public float TractionBiasFront { get; set; }
        public float TractionCurveMax { get; set; }
        public float TractionCurveMin { get; set; }
        public float TractionCurveLateral { get; set; }
        public float TractionLossMultiplier { get; set; }
    }
}
