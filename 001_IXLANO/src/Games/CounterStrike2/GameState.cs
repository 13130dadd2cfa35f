namespace IXLANO.Games.CounterStrike2
{
    using IXLANO.Games.CounterStrike2.Nodes;
    using System.Text.Json.Nodes;

    /// <summary>
    /// One game-state update as Counter-Strike 2 sends it. Previously holds the values that
    /// changed since the last update, as they were before (null when the game sent none).
    /// </summary>
    public class GameState
    {
        public PlayerNode Player { get; private set; }

        public MapNode Map { get; private set; }

        public RoundNode Round { get; private set; }

        public GameState Previously { get; private set; }

        public GameState(string json) : this(JsonNode.Parse(json))
        {
        }

        private GameState(JsonNode json)
        {
            Player = new PlayerNode(json?["player"]);
            Map = new MapNode(json?["map"]);
            Round = new RoundNode(json?["round"]);
            Previously = json?["previously"] is JsonObject previously ? new GameState(previously) : null;
        }
    }
}
