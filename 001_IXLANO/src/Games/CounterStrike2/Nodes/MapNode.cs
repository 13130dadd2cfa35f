/*
 * Turns the map section into typed values: each team's score and the round win reasons in round
 * order. A missing team or round_wins object gives Score -1 or an empty list. Round keys sort as
 * numbers, so "10" follows "9" instead of "1", and a non-numeric key sorts last; index 0 holds the
 * lowest key, so a skipped round shifts later entries. A reason like "ct_win_elimination" matches
 * CTWinElimination once underscores and case are dropped; anything unmatched becomes Undefined.
 */
namespace IXLANO.Games.CounterStrike2.Nodes
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json.Nodes;

    public enum RoundWinReason
    {
        Undefined,
        CTWinElimination,
        TWinElimination,
        CTWinDefuse,
        TWinBomb,
        CTWinTime,
        TWinTime,
        CTWinRescue,
    }

    /// <summary>
    /// The "map" section.
    /// </summary>
    public class MapNode : NodeBase
    {
        public MapTeamNode TeamCT { get; private set; }

        public MapTeamNode TeamT { get; private set; }

        public MapRoundWinsNode RoundWins { get; private set; }

        internal MapNode(JsonNode json) : base(json)
        {
            TeamCT = new MapTeamNode(this.json["team_ct"]);
            TeamT = new MapTeamNode(this.json["team_t"]);
            RoundWins = new MapRoundWinsNode(this.json["round_wins"]);
        }
    }

    public class MapTeamNode : NodeBase
    {
        public int Score { get; private set; }

        internal MapTeamNode(JsonNode json) : base(json)
        {
            Score = getInt("score");
        }
    }

    /// <summary>
    /// The "map.round_wins" section: round number to the reason it ended, listed here by round.
    /// </summary>
    public class MapRoundWinsNode : NodeBase
    {
        public List<RoundWinReason> RoundWinReasons { get; private set; }

        internal MapRoundWinsNode(JsonNode json) : base(json)
        {
            RoundWinReasons = this.json
                .OrderBy(round => int.TryParse(round.Key, out int number) ? number : int.MaxValue)
                .Select(round => getEnum<RoundWinReason>(round.Value is JsonValue value && value.TryGetValue(out string reason) ? reason : null))
                .ToList();
        }
    }
}
