/*
 * Event arguments that keep a game state's MapNode; the score properties read the map's team
 * scores each time they are accessed.
 */
using IXLANO.Games.CounterStrike2.Nodes;

namespace IXLANO.Games.CounterStrike2.Events
{
    public class RoundBeginEventArgs
    {
        public int TotalRound
        {
            get
            {
                // The round about to begin is one past the rounds already scored: with CT on 7 and
                // T on 5, TotalRound is 13.
                return Map.TeamCT.Score + Map.TeamT.Score + 1;
            }
        }

        public int TScore
        {
            get
            {
                return Map.TeamT.Score;
            }
        }

        public int CTScore
        {
            get
            {
                return Map.TeamCT.Score;
            }
        }

        public MapNode Map;

        public RoundBeginEventArgs(GameState gameState)
        {
            Map = gameState.Map;
        }
    }
}
