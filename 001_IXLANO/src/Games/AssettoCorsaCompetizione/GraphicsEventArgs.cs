/*
 * Hands one Graphics value to event handlers; only the constructor sets the property.
 */
using System;

namespace IXLANO.Games.AssettoCorsaCompetizione
{
    public class GraphicsEventArgs : EventArgs
    {
        public GraphicsEventArgs(Graphics graphics)
        {
            this.Graphics = graphics;
        }

        public Graphics Graphics { get; private set; }
    }
}
