/*
 * Event arguments that carry an AC_STATUS value, set in the constructor and read-only afterwards.
 */
namespace IXLANO.Games.AssettoCorsaCompetizione
{
    using System;

    public class GameStatusEventArgs : EventArgs
    {
        public GameStatusEventArgs(AC_STATUS status)
        {
            GameStatus = status;
        }

        public AC_STATUS GameStatus { get; private set; }
    }
}
