/*
 * Reads round.phase and round.win_team into enums, ignoring case, spaces and underscores, so
 * "freezetime" gives FreezeTime and "CT" gives CT; a missing or unrecognised value, or a missing
 * round section, gives Undefined.
 */
namespace IXLANO.Games.CounterStrike2.Nodes
{
    using System.Text.Json.Nodes;

    public enum RoundPhase
    {
        Undefined,
        Live,
        Over,
        FreezeTime,
    }

    public enum RoundWinTeam
    {
        Undefined,
        T,
        CT,
    }

    /// <summary>
    /// The "round" section. WinTeam is set once the round is over.
    /// </summary>
    public class RoundNode : NodeBase
    {
        public RoundPhase Phase { get; private set; }

        public RoundWinTeam WinTeam { get; private set; }

        internal RoundNode(JsonNode json) : base(json)
        {
            Phase = getEnum<RoundPhase>(getString("phase"));
            WinTeam = getEnum<RoundWinTeam>(getString("win_team"));
        }
    }
}
