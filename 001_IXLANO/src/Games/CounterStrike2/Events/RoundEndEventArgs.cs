/*
 * Copies the round's winning team and the map's latest round-win reason; LastOrDefault gives the
 * enum default when there are no reasons.
 */
using IXLANO.Games.CounterStrike2.Nodes;
using System.Linq;

namespace IXLANO.Games.CounterStrike2.Events
{
    public class RoundEndEventArgs
    {
        public RoundWinTeam Winner;
        public RoundWinReason Reason;

        public RoundEndEventArgs(GameState gameState)
        {
            Winner = gameState.Round.WinTeam;
            Reason = gameState.Map.RoundWins.RoundWinReasons.LastOrDefault();
        }
    }
}
