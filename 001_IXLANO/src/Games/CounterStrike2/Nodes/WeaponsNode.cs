namespace IXLANO.Games.CounterStrike2.Nodes
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json.Nodes;

    public enum WeaponType
    {
        Undefined,
        Knife,
        Pistol,
        SubmachineGun,
        Rifle,
        SniperRifle,
        MachineGun,
        Shotgun,
        C4,
        Grenade,
        StackableItem,
        Fists,
        Melee,
        Tablet,
        BreachCharge,
        BumpMine,
    }

    public enum WeaponState
    {
        Undefined,
        Active,
        Holstered,
        Reloading,
    }

    /// <summary>
    /// The "player.weapons" section: weapon_0, weapon_1 ... in the order the game lists them.
    /// </summary>
    public class WeaponsNode : NodeBase
    {
        public List<WeaponNode> Weapons { get; private set; }

        /// <summary>
        /// The weapon in hand (active or reloading), or an empty node when there is none.
        /// </summary>
        public WeaponNode ActiveWeapon { get; private set; }

        internal WeaponsNode(JsonNode json) : base(json)
        {
            Weapons = this.json.Select(weapon => new WeaponNode(weapon.Value)).ToList();
            ActiveWeapon = Weapons.FirstOrDefault(weapon => weapon.State == WeaponState.Active || weapon.State == WeaponState.Reloading) ?? new WeaponNode(null);
        }
    }

    /// <summary>
    /// One weapon. AmmoClip is -1 for weapons without a clip (knife, grenades, C4).
    /// </summary>
    public class WeaponNode : NodeBase
    {
        /// <summary>
        /// How strongly a weapon's change or shot is felt (0-255), by the kind of weapon; 100 for
        /// the kinds not listed.
        /// </summary>
        private static readonly Dictionary<WeaponType, uint> damageWeights = new Dictionary<WeaponType, uint>
        {
            { WeaponType.Knife, 120 },
            { WeaponType.Pistol, 140 },
            { WeaponType.SubmachineGun, 160 },
            { WeaponType.Rifle, 200 },
            { WeaponType.MachineGun, 220 },
            { WeaponType.Shotgun, 230 },
            { WeaponType.SniperRifle, 255 },
        };

        public string Name { get; private set; }

        public WeaponType Type { get; private set; }

        public WeaponState State { get; private set; }

        public int AmmoClip { get; private set; }

        public uint WeaponDamageWeight { get; private set; }

        internal WeaponNode(JsonNode json) : base(json)
        {
            Name = getString("name");
            Type = getEnum<WeaponType>(getString("type"));
            State = getEnum<WeaponState>(getString("state"));
            AmmoClip = getInt("ammo_clip");
            WeaponDamageWeight = damageWeights.TryGetValue(Type, out uint weight) ? weight : 100;
        }
    }
}
