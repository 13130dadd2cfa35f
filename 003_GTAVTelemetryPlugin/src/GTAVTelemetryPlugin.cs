/*
 * Copies the local player's state and current vehicle's state out of the game each script tick
 * into two named shared-memory blocks, so another process can read them. The constructor hooks two
 * Tick handlers and creates or opens a named mutex and a 1024-byte memory-mapped file for each
 * data set. Each handler fills a fresh sequential-layout class and marshals it into a byte array.
 * It then writes those bytes at offset 0 of its mapping while holding the matching mutex. The
 * Aborted handler disposes both mappings.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.IO.MemoryMappedFiles;
using System.Threading;

using GTA;
using GTA.Math;
using GTA.Native;

/// <summary>
/// Sequential layout with Pack = 4 fixes the byte layout a reader must match. Every field here is a
/// 4-byte int or float, so there is no padding and each field sits at four times its position:
/// IsPaused at 0, InVehicle at 4, Handle at 8. The 69 fields make 276 bytes. Reordering, adding or
/// removing a field moves every later offset for readers.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public class GTAVPlayerData
{
	/// <summary>
	/// Booleans are stored as 0 or 1 ints rather than bool, keeping every field at 4 bytes.
	/// </summary>
	public int IsPaused;
	public int InVehicle;
	public int Handle;
    public int WantedLevel;
    public int Health;
    public int MaxArmor;
    public int IsDead;
    public int IsAlive;
    public int IsRidingTrain;
    public int IsPressingHorn;
    public int IsPlaying;
    public int IsInvincible;
    public int CanStartMission;
    public float RemainingSprintTime;
    public float RemainingSprintStamina;
    public float RemainingUnderwaterTime;
    public int IsSpecialAbilityActive;
    public int IsSpecialAbilityEnabled;
    public int IsTargetingAnything;
    public int IsHuman;
    public int IsCuffed;
    public int IsWearingHelmet;
    /// <summary>
    /// Holds the hash code of the ped's Gender enum; for an int-backed enum that is its numeric
    /// value.
    /// </summary>
    public int Gender;
    public float Sweat;
    public int Armor;
    public float ArmorFloat;
    public int Money;
    public int MaxHealth;
    public int IsPlayer;
    public int IsIdle;
    public int IsProne;
    public int IsGettingUp;
    public int IsDiving;
    public int IsJumping;
    public int IsFalling;
    public int IsVaulting;
    public int IsClimbing;
    public int IsWalking;
    public int IsRunning;
    public int IsSprinting;
    public int IsStopped;
    public int IsSwimming;
    public int IsSwimmingUnderWater;
    public int IsDucking;
    public int Accuracy;
    public int IsOnBike;
    public int IsOnFoot;
    public int IsInSub;
    public int IsInTaxi;
    public int IsInTrain;
    public int IsInHeli;
    public int IsInPlane;
    public int IsInFlyingVehicle;
    public int IsInBoat;
    public int IsInPoliceVehicle;
    public int IsGettingIntoVehicle;
    public int IsJumpingOutOfVehicle;
    public int IsTryingToEnterALockedVehicle;
    public int CanFlyThroughWindscreen;
    public int Ammo;
    public int AmmoInClip;
    public int MaxAmmo;
    public int MaxAmmoInClip;
    public int DefaultClipSize;
    /// <summary>
    /// Velocity components start at byte offset 256, one float each.
    /// </summary>
    public float VelocityX;
    public float VelocityY;
    public float VelocityZ;
    /// <summary>
    /// IsMelee is at offset 268 and IsPunching at 272, the last field, so the record ends at 276
    /// bytes.
    /// </summary>
    public int IsMelee;
    public int IsPunching;

    /// <summary>
    /// Marshals this object into unmanaged memory by its declared layout and copies those bytes
    /// out, so the array matches the layout above exactly.
    /// </summary>
    public byte[] ToByteArray()
    {
        // Marshal.SizeOf on a class with sequential layout returns its unmanaged size: 276 bytes
        // for this class.
        int size = Marshal.SizeOf(this);
        byte[] byteData = new byte[size];

        IntPtr ptr = Marshal.AllocHGlobal(size);
        // StructureToPtr writes the fields into the buffer in declaration order. Marshal.Copy then
        // moves exactly size bytes into the managed array.
        Marshal.StructureToPtr(this, ptr, true);
        Marshal.Copy(ptr, byteData, 0, size);

        // The unmanaged buffer is freed once its bytes have been copied; the returned array does
        // not depend on it.
        Marshal.FreeHGlobal(ptr);

        return byteData;
    }
}

/// <summary>
/// Uses the same packing rule as the player record: 90 four-byte fields, 360 bytes, no padding.
/// Type is at offset 0. A reader must follow this field order exactly.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public class GTAVVehicleData
{
	/// <summary>
	/// Holds the vehicle's Type enum cast to int.
	/// </summary>
	public int Type;
    public int IsConvertible;
    public int IsBig;
    public int HasBulletProofGlass;
    public int HasLowriderHydraulics;
    public int HasDonkHydraulics;
    public int HasParachute;
    public int HasRocketBoost;
    public int IsParachuteDeployed;
    public int IsRocketBoostActive;
    public int IsBlimp;
    public int IsAircraft;
    public int IsStolen;
    public int IsWanted;
    public int NeedsToBeHotwired;
    public int CanJump;
    /// <summary>
    /// Health values, gearing and driving values are copied straight from the vehicle properties
    /// without scaling.
    /// </summary>
    public float BodyHealth;
    public float EngineHealth;
    public float PetrolTankHealth;
    public int IsEngineRunning;
    public int IsEngineStarting;
    public float EnginePowerMultiplier;
    public int HighGear;
    public int NextGear;
    public int CurrentGear;
    public float Turbo;
    public float Clutch;
    public float Throttle;
    public float BrakePower;
    public float ThrottlePower;
    public float MaxBraking;
    public float MaxTraction;
    public float Speed;
    public float WheelSpeed;
    public float HeliBladesSpeed;
    public float CurrentRPM;
    public float Acceleration;
    public float SteeringAngle;
    public float SteeringScale;
    public int HasSiren;
    public int IsSirenActive;
    public int IsLeftIndicatorLightOn;
    public int IsRightIndicatorLightOn;
    
    /// <summary>
    /// Holds the hash codes of the RoofState and LandingGearState enums; for int-backed enums these
    /// equal their numeric values.
    /// </summary>
    public int RoofState;
    public int LandingGearState;

    /// <summary>
    /// From IsValid onward, fields come from the vehicle's handling data. They stay 0 whenever that
    /// data is null, so IsValid = 0 also covers the case where no handling data was read.
    /// </summary>
    public int IsValid;
    public float AntiRollBarBiasFront;
    public float AntiRollBarForce;
    public float BoostMaxSpeed;
    public float BrakeBiasFront;
    public float BrakeForce;
    public float CamberStiffness;
    public float ClutchChangeRateScaleDownShift;
    public float ClutchChangeRateScaleUpShift;
    public float CollisionDamageMultiplier;
    public float DeformationDamageMultiplier;
    public float DownForceModifier;
    public float DriveBiasFront;
    public float DriveInertia;
    public float EngineDamageMultiplier;
    public float HandBrakeForce;
    public float InitialDragCoefficient;
    public float InitialDriveForce;
    public int InitialDriveGears;
    public float InitialDriveMaxFlatVelocity;
    public float LowSpeedTractionLossMultiplier;
    public float Mass;
    public int MonetaryValue;
    public float RocketBoostCapacity;
    public float RollCenterHeightFront;
    public float RollCenterHeightRear;
    public float SeatOffsetDistanceX;
    public float SeatOffsetDistanceY;
    public float SeatOffsetDistanceZ;
    public float SteeringLock;
    public float SuspensionBiasFront;
    public float SuspensionCompressionDamping;
    public float SuspensionForce;
    public float SuspensionLowerLimit;
    public float SuspensionRaise;
    public float SuspensionReboundDamping;
    public float SuspensionUpperLimit;
    public float TractionBiasFront;
    public float TractionCurveMax;
    public float TractionCurveMin;
    public float TractionCurveLateral;
    public float TractionLossMultiplier;

    /// <summary>
    /// The velocity floats come last, at offsets 348, 352 and 356.
    /// </summary>
    public float VelocityX;
    public float VelocityY;
    public float VelocityZ;

    /// <summary>
    /// Works exactly like the player record's ToByteArray and returns 360 bytes for this layout.
    /// </summary>
    public byte[] ToByteArray()
    {
        int size = Marshal.SizeOf(this);
        byte[] byteData = new byte[size];

        IntPtr ptr = Marshal.AllocHGlobal(size);
        Marshal.StructureToPtr(this, ptr, true);
        Marshal.Copy(ptr, byteData, 0, size);

        Marshal.FreeHGlobal(ptr);

        return byteData;
    }
}

namespace GTAVTelemetryPlugin
{
    /// <summary>
    /// A script-host Script: the host raises Tick repeatedly and Aborted when the script stops. All
    /// shared-memory work happens in those handlers.
    /// </summary>
    public class GTAVTelemetryClient : Script {
        /// <summary>
        /// The named mutexes guard each mapping so that a reader using the same names never sees a
        /// half-written record.
        /// </summary>
        protected Mutex playerMutex;
        protected Mutex vehicleMutex;

        /// <summary>
        /// Each mapping is 1024 bytes, which holds one player record (276 bytes) or one vehicle
        /// record (360 bytes). The bytes after the record are never written.
        /// </summary>
        protected MemoryMappedFile playerMMF;
        protected MemoryMappedFile vehicleMMF;

        /// <summary>
        /// Keeps whether the previous tick saw melee activity, so that IsPunching can be raised on
        /// the first tick of a melee only.
        /// </summary>
        private bool _wasMelee = false;

        /// <summary>
        /// Tick handlers are multicast delegates, so they run in subscription order: the player
        /// record is written before the vehicle record on every tick.
        /// </summary>
        public GTAVTelemetryClient() {
            Tick += writePlayerData;
            Tick += writeVehicleData;
            Aborted += onAborted;
            // A zero interval asks the host not to wait between ticks, so both records are
            // refreshed as often as the host runs scripts.
            Interval = 0;

            // The mutexes are created without initial ownership. If another process already
            // created a mutex with the same name, this call opens it instead of creating a new
            // one.
            playerMutex = new Mutex(false, "GTAVPlayerMMFMutex");
            vehicleMutex = new Mutex(false, "GTAVVehicleMMFMutex");

            // CreateOrOpen makes both sides share the same named block whichever process starts
            // first. The 1024 capacity must hold the largest record written to it.
            playerMMF   = MemoryMappedFile.CreateOrOpen("GTAVPlayerMMF",  1024);
            vehicleMMF  = MemoryMappedFile.CreateOrOpen("GTAVVehicleMMF", 1024);
        }

        /// <summary>
        /// Builds a vehicle record for the player's current vehicle and publishes it. With no
        /// vehicle it still writes a record, all zeros, so readers see cleared data instead of the
        /// last vehicle's values.
        /// </summary>
        private void writeVehicleData(object sender, EventArgs e)
        {
            // Every field starts at 0, which is the value for anything this handler does not set.
            GTAVVehicleData vehicleDataStruct = new GTAVVehicleData();
            byte[] dataArray;

            // The null-conditional chain skips filling the record when the player, the character
            // or the vehicle is missing, and avoids a null dereference in each case.
            if(Game.Player?.Character?.CurrentVehicle != null) {
                Vehicle vehicle = Game.Player.Character.CurrentVehicle;

                vehicleDataStruct.Type                  = (int)vehicle.Type;
                vehicleDataStruct.IsConvertible         = convertBoolToInt(vehicle.IsConvertible);
                vehicleDataStruct.IsBig                 = convertBoolToInt(vehicle.IsBig);
                vehicleDataStruct.HasBulletProofGlass   = convertBoolToInt(vehicle.HasBulletProofGlass);
                vehicleDataStruct.HasLowriderHydraulics = convertBoolToInt(vehicle.HasLowriderHydraulics);
                vehicleDataStruct.HasDonkHydraulics     = convertBoolToInt(vehicle.HasDonkHydraulics);
                vehicleDataStruct.HasParachute          = convertBoolToInt(vehicle.HasParachute);
                vehicleDataStruct.HasRocketBoost        = convertBoolToInt(vehicle.HasRocketBoost);
                vehicleDataStruct.IsParachuteDeployed   = convertBoolToInt(vehicle.IsParachuteDeployed);
                vehicleDataStruct.IsRocketBoostActive   = convertBoolToInt(vehicle.IsRocketBoostActive);
                vehicleDataStruct.IsBlimp               = convertBoolToInt(vehicle.IsBlimp);
                vehicleDataStruct.IsAircraft            = convertBoolToInt(vehicle.IsAircraft);
                vehicleDataStruct.IsStolen              = convertBoolToInt(vehicle.IsStolen);
                vehicleDataStruct.IsWanted              = convertBoolToInt(vehicle.IsWanted);
                vehicleDataStruct.NeedsToBeHotwired     = convertBoolToInt(vehicle.NeedsToBeHotwired);
                vehicleDataStruct.CanJump               = convertBoolToInt(vehicle.CanJump);
                vehicleDataStruct.BodyHealth            = vehicle.BodyHealth;
                vehicleDataStruct.EngineHealth          = vehicle.EngineHealth;
                vehicleDataStruct.PetrolTankHealth      = vehicle.PetrolTankHealth;
                vehicleDataStruct.IsEngineRunning       = convertBoolToInt(vehicle.IsEngineRunning);
                vehicleDataStruct.IsEngineStarting      = convertBoolToInt(vehicle.IsEngineStarting);
                vehicleDataStruct.EnginePowerMultiplier = vehicle.EnginePowerMultiplier;
                vehicleDataStruct.HighGear              = vehicle.HighGear;
                vehicleDataStruct.NextGear              = vehicle.NextGear;
                vehicleDataStruct.CurrentGear           = vehicle.CurrentGear;
                vehicleDataStruct.Turbo                 = vehicle.Turbo;
                vehicleDataStruct.Clutch                = vehicle.Clutch;
                vehicleDataStruct.Throttle              = vehicle.Throttle;
                vehicleDataStruct.BrakePower            = vehicle.BrakePower;
                vehicleDataStruct.ThrottlePower         = vehicle.ThrottlePower;
                vehicleDataStruct.MaxBraking            = vehicle.MaxBraking;
                vehicleDataStruct.MaxTraction           = vehicle.MaxTraction;
                vehicleDataStruct.Speed                 = vehicle.Speed;
                vehicleDataStruct.WheelSpeed            = vehicle.WheelSpeed;
                vehicleDataStruct.HeliBladesSpeed       = vehicle.HeliBladesSpeed;
                vehicleDataStruct.CurrentRPM            = vehicle.CurrentRPM;
                vehicleDataStruct.Acceleration          = vehicle.Acceleration;
                vehicleDataStruct.SteeringAngle         = vehicle.SteeringAngle;
                vehicleDataStruct.SteeringScale         = vehicle.SteeringScale;
                vehicleDataStruct.HasSiren              = convertBoolToInt(vehicle.HasSiren);
                vehicleDataStruct.IsSirenActive         = convertBoolToInt(vehicle.IsSirenActive);
                vehicleDataStruct.IsLeftIndicatorLightOn  = convertBoolToInt(vehicle.IsLeftIndicatorLightOn);
                vehicleDataStruct.IsRightIndicatorLightOn = convertBoolToInt(vehicle.IsRightIndicatorLightOn);
                vehicleDataStruct.RoofState           = vehicle.RoofState.GetHashCode();
                vehicleDataStruct.LandingGearState    = vehicle.LandingGearState.GetHashCode();
                
                // Velocity is read three times, once per component.
                vehicleDataStruct.VelocityX = vehicle.Velocity.X;
                vehicleDataStruct.VelocityY = vehicle.Velocity.Y;
                vehicleDataStruct.VelocityZ = vehicle.Velocity.Z;

                // Handling fields are filled only when handling data exists. Otherwise they keep
                // their zero defaults, as does IsValid.
                if(vehicle.HandlingData != null) {
                    HandlingData handlingData = vehicle.HandlingData;

                    vehicleDataStruct.IsValid                         = convertBoolToInt(handlingData.IsValid);
                    vehicleDataStruct.AntiRollBarBiasFront            = handlingData.AntiRollBarBiasFront;
                    vehicleDataStruct.AntiRollBarForce                = handlingData.AntiRollBarForce;
                    vehicleDataStruct.BoostMaxSpeed                   = handlingData.BoostMaxSpeed;
                    vehicleDataStruct.BrakeBiasFront                  = handlingData.BrakeBiasFront;
                    vehicleDataStruct.BrakeForce                      = handlingData.BrakeForce;
                    vehicleDataStruct.CamberStiffness                 = handlingData.CamberStiffness;
                    vehicleDataStruct.ClutchChangeRateScaleDownShift  = handlingData.ClutchChangeRateScaleDownShift;
                    vehicleDataStruct.ClutchChangeRateScaleUpShift    = handlingData.ClutchChangeRateScaleUpShift;
                    vehicleDataStruct.CollisionDamageMultiplier       = handlingData.CollisionDamageMultiplier;
                    vehicleDataStruct.DeformationDamageMultiplier     = handlingData.DeformationDamageMultiplier;
                    vehicleDataStruct.DownForceModifier               = handlingData.DownForceModifier;
                    vehicleDataStruct.DriveBiasFront                  = handlingData.DriveBiasFront;
                    vehicleDataStruct.DriveInertia                    = handlingData.DriveInertia;
                    vehicleDataStruct.EngineDamageMultiplier          = handlingData.EngineDamageMultiplier;
                    vehicleDataStruct.HandBrakeForce                  = handlingData.HandBrakeForce;
                    vehicleDataStruct.InitialDragCoefficient          = handlingData.InitialDragCoefficient;
                    vehicleDataStruct.InitialDriveForce               = handlingData.InitialDriveForce;
                    vehicleDataStruct.InitialDriveGears               = handlingData.InitialDriveGears;
                    vehicleDataStruct.InitialDriveMaxFlatVelocity     = handlingData.InitialDriveMaxFlatVelocity;
                    vehicleDataStruct.LowSpeedTractionLossMultiplier  = handlingData.LowSpeedTractionLossMultiplier;
                    vehicleDataStruct.Mass                            = handlingData.Mass;
                    vehicleDataStruct.MonetaryValue                   = handlingData.MonetaryValue;
                    vehicleDataStruct.RocketBoostCapacity             = handlingData.RocketBoostCapacity;
                    vehicleDataStruct.RollCenterHeightFront            = handlingData.RollCenterHeightFront;
                    vehicleDataStruct.RollCenterHeightRear             = handlingData.RollCenterHeightRear;
                    vehicleDataStruct.SeatOffsetDistanceX              = handlingData.SeatOffsetDistanceX;
                    vehicleDataStruct.SeatOffsetDistanceY              = handlingData.SeatOffsetDistanceY;
                    vehicleDataStruct.SeatOffsetDistanceZ              = handlingData.SeatOffsetDistanceZ;
                    vehicleDataStruct.SteeringLock                     = handlingData.SteeringLock;
                    vehicleDataStruct.SuspensionBiasFront              = handlingData.SuspensionBiasFront;
                    vehicleDataStruct.SuspensionCompressionDamping     = handlingData.SuspensionCompressionDamping;
                    vehicleDataStruct.SuspensionForce                  = handlingData.SuspensionForce;
                    vehicleDataStruct.SuspensionLowerLimit             = handlingData.SuspensionLowerLimit;
                    vehicleDataStruct.SuspensionRaise                  = handlingData.SuspensionRaise;
                    vehicleDataStruct.SuspensionReboundDamping         = handlingData.SuspensionReboundDamping;
                    vehicleDataStruct.SuspensionUpperLimit             = handlingData.SuspensionUpperLimit;
                    vehicleDataStruct.TractionBiasFront                = handlingData.TractionBiasFront;
                    vehicleDataStruct.TractionCurveMax                 = handlingData.TractionCurveMax;
                    vehicleDataStruct.TractionCurveMin                 = handlingData.TractionCurveMin;
                    vehicleDataStruct.TractionCurveLateral             = handlingData.TractionCurveLateral;
                    vehicleDataStruct.TractionLossMultiplier           = handlingData.TractionLossMultiplier;
                }
            }

            // The record is serialized before the mutex is taken, which keeps the time the lock is
            // held as short as possible.
            dataArray = vehicleDataStruct.ToByteArray();

            // WaitOne blocks until the named mutex is free. A reader that holds it stalls this
            // tick until it releases it.
            vehicleMutex.WaitOne();
            // A new view stream starts at offset 0 of the mapping each time, so every tick
            // overwrites the same first 360 bytes. The using block disposes the stream before the
            // mutex is released.
            using (MemoryMappedViewStream vehicleStream = vehicleMMF.CreateViewStream()) {
                BinaryWriter vehicleWriter = new BinaryWriter(vehicleStream);
                vehicleWriter.Write(dataArray);
            }
            // The mutex must be released on the same thread that acquired it, which holds here
            // because both calls are in this handler.
            vehicleMutex.ReleaseMutex();
        }

        /// <summary>
        /// Builds the player record from the player object and its character ped, then publishes it
        /// the same way as the vehicle record. A zero-initialised record is filled on every tick.
        /// </summary>
        private void writePlayerData(object sender, EventArgs e) {
            GTAVPlayerData playerDataStruct = new GTAVPlayerData();

            // The character and player are read once and used for all fields of this tick.
            GTA.Ped playerPed = Game.Player.Character;
            GTA.Player player = Game.Player;

            playerDataStruct.InVehicle = convertBoolToInt(playerPed.IsInVehicle());
            playerDataStruct.IsPaused  = convertBoolToInt(Game.IsPaused);
            playerDataStruct.Handle    = playerPed.Handle;

            playerDataStruct.WantedLevel           = player.WantedLevel;
            playerDataStruct.Health                = playerPed.Health;
            playerDataStruct.MaxArmor              = player.MaxArmor;
            playerDataStruct.IsDead                = convertBoolToInt(playerPed.IsDead);
            playerDataStruct.IsAlive               = convertBoolToInt(playerPed.IsAlive);
            playerDataStruct.IsRidingTrain         = convertBoolToInt(player.IsRidingTrain);
            playerDataStruct.IsPressingHorn        = convertBoolToInt(player.IsPressingHorn);
            playerDataStruct.IsPlaying             = convertBoolToInt(player.IsPlaying);
            playerDataStruct.IsInvincible          = convertBoolToInt(player.IsInvincible);
            playerDataStruct.CanStartMission       = convertBoolToInt(player.CanStartMission);
            playerDataStruct.RemainingSprintTime   = player.RemainingSprintTime;
            playerDataStruct.RemainingSprintStamina = player.RemainingSprintStamina;
            playerDataStruct.RemainingUnderwaterTime = player.RemainingUnderwaterTime;
            playerDataStruct.IsSpecialAbilityActive  = convertBoolToInt(player.IsSpecialAbilityActive);
            playerDataStruct.IsSpecialAbilityEnabled = convertBoolToInt(player.IsSpecialAbilityEnabled);
            playerDataStruct.IsTargetingAnything   = convertBoolToInt(player.IsTargetingAnything);

            playerDataStruct.IsHuman               = convertBoolToInt(playerPed.IsHuman);
            playerDataStruct.IsCuffed              = convertBoolToInt(playerPed.IsCuffed);
            playerDataStruct.IsWearingHelmet       = convertBoolToInt(playerPed.IsWearingHelmet);
            // Stores the hash code of the Gender enum; for an int-backed enum that is its numeric
            // value.
            playerDataStruct.Gender                = playerPed.Gender.GetHashCode();
            playerDataStruct.Armor                 = playerPed.Armor;
            playerDataStruct.ArmorFloat            = playerPed.ArmorFloat;
            playerDataStruct.Money                 = playerPed.Money;
            playerDataStruct.MaxHealth             = playerPed.MaxHealth;
            playerDataStruct.IsPlayer              = convertBoolToInt(playerPed.IsPlayer);
            playerDataStruct.IsIdle                = convertBoolToInt(playerPed.IsIdle);
            playerDataStruct.IsProne               = convertBoolToInt(playerPed.IsProne);
            playerDataStruct.IsGettingUp           = convertBoolToInt(playerPed.IsGettingUp);
            playerDataStruct.IsDiving              = convertBoolToInt(playerPed.IsDiving);
            playerDataStruct.IsJumping             = convertBoolToInt(playerPed.IsJumping);
            playerDataStruct.IsFalling             = convertBoolToInt(playerPed.IsFalling);
            playerDataStruct.IsVaulting            = convertBoolToInt(playerPed.IsVaulting);
            playerDataStruct.IsClimbing            = convertBoolToInt(playerPed.IsClimbing);
            playerDataStruct.IsWalking             = convertBoolToInt(playerPed.IsWalking);
            playerDataStruct.IsRunning             = convertBoolToInt(playerPed.IsRunning);
            playerDataStruct.IsSprinting           = convertBoolToInt(playerPed.IsSprinting);
            playerDataStruct.IsStopped             = convertBoolToInt(playerPed.IsStopped);
            playerDataStruct.IsSwimming            = convertBoolToInt(playerPed.IsSwimming);
            playerDataStruct.IsSwimmingUnderWater  = convertBoolToInt(playerPed.IsSwimmingUnderWater);
            playerDataStruct.IsDucking             = convertBoolToInt(playerPed.IsDucking);
            playerDataStruct.Accuracy              = playerPed.Accuracy;
            playerDataStruct.IsOnBike              = convertBoolToInt(playerPed.IsOnBike);
            playerDataStruct.IsOnFoot              = convertBoolToInt(playerPed.IsOnFoot);
            playerDataStruct.IsInSub               = convertBoolToInt(playerPed.IsInSub);
            playerDataStruct.IsInTaxi              = convertBoolToInt(playerPed.IsInTaxi);
            playerDataStruct.IsInTrain             = convertBoolToInt(playerPed.IsInTrain);
            playerDataStruct.IsInHeli              = convertBoolToInt(playerPed.IsInHeli);
            playerDataStruct.IsInPlane             = convertBoolToInt(playerPed.IsInPlane);
            playerDataStruct.IsInFlyingVehicle     = convertBoolToInt(playerPed.IsInFlyingVehicle);
            playerDataStruct.IsInBoat              = convertBoolToInt(playerPed.IsInBoat);
            playerDataStruct.IsInPoliceVehicle     = convertBoolToInt(playerPed.IsInPoliceVehicle);
            playerDataStruct.IsGettingIntoVehicle  = convertBoolToInt(playerPed.IsGettingIntoVehicle);
            playerDataStruct.IsJumpingOutOfVehicle = convertBoolToInt(playerPed.IsJumpingOutOfVehicle);
            playerDataStruct.IsTryingToEnterALockedVehicle = convertBoolToInt(playerPed.IsTryingToEnterALockedVehicle);
            playerDataStruct.CanFlyThroughWindscreen = convertBoolToInt(playerPed.CanFlyThroughWindscreen);
            playerDataStruct.VelocityX             = playerPed.Velocity.X;
            playerDataStruct.VelocityY             = playerPed.Velocity.Y;
            playerDataStruct.VelocityZ             = playerPed.Velocity.Z;

            // Ammo fields are set only when a current weapon exists. Otherwise they stay 0.
            if(playerPed.Weapons?.Current != null) {
                Weapon weapon = playerPed.Weapons.Current;
                playerDataStruct.Ammo          = weapon.Ammo;
                playerDataStruct.AmmoInClip    = weapon.AmmoInClip;
                playerDataStruct.MaxAmmo       = weapon.MaxAmmo;
                playerDataStruct.MaxAmmoInClip = weapon.MaxAmmoInClip;
                playerDataStruct.DefaultClipSize = weapon.DefaultClipSize;
            }
            
            // --- MELEE DETECTION & PUNCH EDGE ---
            // 1) Are we in a melee fight/action?
            bool isMeleeNow =
                playerPed.IsInMeleeCombat
             || playerPed.IsPerformingMeleeAction;

            // 2) Rising-edge only
            bool isPunching = isMeleeNow && !_wasMelee;

            // Example: melee is false on tick 1, then true on ticks 2 and 3. IsMelee becomes 0, 1,
            // 1, while IsPunching becomes 0, 1, 0, because on tick 3 _wasMelee is already true.
            playerDataStruct.IsMelee   = isMeleeNow ? 1 : 0;
            playerDataStruct.IsPunching = isPunching ? 1 : 0;

            // remember for next tick
            _wasMelee = isMeleeNow;

            // This is 276 bytes, written at offset 0 of the player mapping under the player mutex.
            byte[] dataArray = playerDataStruct.ToByteArray();

            // The same lock, write and release order is used as for the vehicle data, but with the
            // player mutex, so the two records never wait on each other.
            playerMutex.WaitOne();
            using (MemoryMappedViewStream playerStream = playerMMF.CreateViewStream()) {
                BinaryWriter playerWriter = new BinaryWriter(playerStream);
                playerWriter.Write(dataArray);
            }
            playerMutex.ReleaseMutex();
        }

		/// <summary>
		/// Disposes both mappings when the script host aborts the script, and sets each field to
		/// null after disposing it. The null checks make repeated calls harmless.
		/// </summary>
		private void onAborted(object sender, EventArgs e) {

            if(playerMMF != null) {
                playerMMF.Dispose();
            }
            playerMMF = null;
            if(vehicleMMF != null) {
                vehicleMMF.Dispose();
            }
            vehicleMMF = null;
		}

        /// <summary>
        /// Maps true to 1 and false to 0, the encoding every boolean field in both records uses.
        /// </summary>
        private int convertBoolToInt(bool value) {
            return value ? 1 : 0;
        }
    }
}
