// Stand-in for GTA.Ped, GTA.Weapon and GTA.WeaponCollection of ScriptHookVDotNet3 (the game's .NET
// script host): a character's state as the host sets it.
using GTA.Math;

namespace GTA
{
    public enum Gender
    {
        Male,
        Female
    }

    public sealed class Ped
    {
        /// <summary>The vehicle the ped sits in, or null when on foot.</summary>
        public Vehicle CurrentVehicle { get; set; }

        /// <summary>True while the ped sits in a vehicle.</summary>
        public bool IsInVehicle()
        {
            // True exactly when the host has set CurrentVehicle, and no other flag here (IsOnFoot,
            // IsGettingIntoVehicle) follows it; ScriptHookVDotNet instead asks the running game
            // whether the ped is in any vehicle.
            return CurrentVehicle != null;
        }

        public WeaponCollection Weapons { get; } = new WeaponCollection();

        public Vector3 Velocity { get; set; }
        public Gender Gender { get; set; }

        public int Handle { get; set; }
        public int Health { get; set; }
        public int Armor { get; set; }
        public float ArmorFloat { get; set; }
        public int Money { get; set; }
        public int MaxHealth { get; set; }
        public int Accuracy { get; set; }

        public bool IsDead { get; set; }
        /// <summary>
        /// IsAlive and IsDead are stored apart here and can disagree, unlike ScriptHookVDotNet,
        /// where IsAlive is the negation of IsDead.
        /// </summary>
        public bool IsAlive { get; set; }
        public bool IsHuman { get; set; }
        public bool IsCuffed { get; set; }
        public bool IsWearingHelmet { get; set; }
        public bool IsPlayer { get; set; }
        public bool IsIdle { get; set; }
        public bool IsProne { get; set; }
        public bool IsGettingUp { get; set; }
        public bool IsDiving { get; set; }
        public bool IsJumping { get; set; }
        public bool IsFalling { get; set; }
        public bool IsVaulting { get; set; }
        public bool IsClimbing { get; set; }
        public bool IsWalking { get; set; }
        public bool IsRunning { get; set; }
        public bool IsSprinting { get; set; }
        public bool IsStopped { get; set; }
        public bool IsSwimming { get; set; }
        public bool IsSwimmingUnderWater { get; set; }
        public bool IsDucking { get; set; }
        public bool IsOnBike { get; set; }
        public bool IsOnFoot { get; set; }
        public bool IsInSub { get; set; }
        public bool IsInTaxi { get; set; }
        public bool IsInTrain { get; set; }
        public bool IsInHeli { get; set; }
        public bool IsInPlane { get; set; }
        public bool IsInFlyingVehicle { get; set; }
        public bool IsInBoat { get; set; }
        public bool IsInPoliceVehicle { get; set; }
        public bool IsGettingIntoVehicle { get; set; }
        public bool IsJumpingOutOfVehicle { get; set; }
        public bool IsTryingToEnterALockedVehicle { get; set; }
        public bool CanFlyThroughWindscreen { get; set; }
        public bool IsInMeleeCombat { get; set; }
        public bool IsPerformingMeleeAction { get; set; }
    }

    public sealed class WeaponCollection
    {
        /// <summary>The weapon in hand, or null when there is none.</summary>
        public Weapon Current { get; set; }
    }

    public sealed class Weapon
    {
        public int Ammo { get; set; }
        public int AmmoInClip { get; set; }
        public int MaxAmmo { get; set; }
        public int MaxAmmoInClip { get; set; }
        public int DefaultClipSize { get; set; }
    }
}
