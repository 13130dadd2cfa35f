// Stand-in for GTA.Game and GTA.Player of ScriptHookVDotNet3 (the game's .NET script host). In the
// game these read the running game; here the host (an example or a test) sets the state.
namespace GTA
{
    public static class Game
    {
        /// <summary>The local player; set by the host.</summary>
        public static Player Player { get; set; }

        public static bool IsPaused { get; set; }
    }

    public sealed class Player
    {
        public Ped Character { get; set; }

        public int WantedLevel { get; set; }
        public int MaxArmor { get; set; }
        public bool IsRidingTrain { get; set; }
        public bool IsPressingHorn { get; set; }
        public bool IsPlaying { get; set; }
        public bool IsInvincible { get; set; }
        public bool CanStartMission { get; set; }
        public float RemainingSprintTime { get; set; }
        public float RemainingSprintStamina { get; set; }
        public float RemainingUnderwaterTime { get; set; }
        public bool IsSpecialAbilityActive { get; set; }
        public bool IsSpecialAbilityEnabled { get; set; }
        public bool IsTargetingAnything { get; set; }
    }
}
