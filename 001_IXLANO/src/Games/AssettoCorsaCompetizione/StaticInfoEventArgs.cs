/*
 * Event arguments that wrap a StaticInfo object, set in the constructor; the property has a
 * private setter.
 */
using System;

namespace IXLANO.Games.AssettoCorsaCompetizione
{
    public class StaticInfoEventArgs : EventArgs
    {
        public StaticInfoEventArgs(StaticInfo staticInfo)
        {
            this.StaticInfo = staticInfo;
        }

        public StaticInfo StaticInfo { get; private set; }
    }
}
