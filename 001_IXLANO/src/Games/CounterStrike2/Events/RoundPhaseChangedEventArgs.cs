/*
 * Copies the round phase from the game state's Previously snapshot and the current round phase,
 * both once, at construction.
 */
using IXLANO.Games.CounterStrike2.Nodes;

namespace IXLANO.Games.CounterStrike2.Events
{
    public class RoundPhaseChangedEventArgs
    {
        public RoundPhase PreviousPhase;
        public RoundPhase CurrentPhase;

        public RoundPhaseChangedEventArgs(GameState gameState)
        {
            PreviousPhase = gameState.Previously.Round.Phase;
            CurrentPhase = gameState.Round.Phase;
        }
    }
}
