// Stand-in for GTA.Script of ScriptHookVDotNet3 (the game's .NET script host): the base class a
// script derives from. In the game the host raises Tick every frame and Aborted when it stops the
// script; here whoever plays the host calls DoTick() and Abort().
using System;

namespace GTA
{
    public abstract class Script
    {
        /// <summary>Raised by the host on every script tick.</summary>
        public event EventHandler Tick;

        /// <summary>Raised once when the script is stopped.</summary>
        public event EventHandler Aborted;

        /// <summary>Milliseconds between ticks; 0 means every frame.</summary>
        protected int Interval { get; set; }

        /// <summary>Host's part: runs one tick of the script.</summary>
        public void DoTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Stops the script, raising Aborted.</summary>
        public void Abort()
        {
            Aborted?.Invoke(this, EventArgs.Empty);
        }
    }
}
