namespace IXLANO.Games.CounterStrike2.Nodes
{
    using System.Text.Json.Nodes;

    /// <summary>
    /// The "player" section: the local player, or the one spectated.
    /// </summary>
    public class PlayerNode : NodeBase
    {
        public PlayerStateNode State { get; private set; }

        public WeaponsNode Weapons { get; private set; }

        internal PlayerNode(JsonNode json) : base(json)
        {
            State = new PlayerStateNode(this.json["state"]);
            Weapons = new WeaponsNode(this.json["weapons"]);
        }
    }

    /// <summary>
    /// The "player.state" section. Flashed, Smoked and Burning run from 0 to 255.
    /// </summary>
    public class PlayerStateNode : NodeBase
    {
        public int Health { get; private set; }

        public int Armor { get; private set; }

        public int Flashed { get; private set; }

        public int Smoked { get; private set; }

        public int Burning { get; private set; }

        internal PlayerStateNode(JsonNode json) : base(json)
        {
            Health = getInt("health");
            Armor = getInt("armor");
            Flashed = getInt("flashed");
            Smoked = getInt("smoked");
            Burning = getInt("burning");
        }
    }
}
