/*
 * Passes one Physics value to event handlers; only the constructor assigns the property.
 */
using System;

namespace IXLANO.Games.AssettoCorsaCompetizione
{
    public class PhysicsEventArgs : EventArgs
    {
        public PhysicsEventArgs(Physics physics)
        {
            this.Physics = physics;
        }

        public Physics Physics { get; private set; }
    }
}
