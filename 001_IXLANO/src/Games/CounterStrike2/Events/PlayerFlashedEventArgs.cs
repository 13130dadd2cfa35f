/*
 * Event arguments holding a PlayerNode; Flashed reads Player.State.Flashed again on each access.
 */
using IXLANO.Games.CounterStrike2.Nodes;

namespace IXLANO.Games.CounterStrike2.Events
{
    public class PlayerFlashedEventArgs
    {
        public int Flashed {
            get {
                return Player.State.Flashed;
            }
        }

        public PlayerNode Player;

        public PlayerFlashedEventArgs(PlayerNode player)
        {            
            Player = player;
        }
    }
}
