namespace IXLANO.Games.rFactor2
{
    /// <summary>
    /// Sizes and codes of the rF2 shared memory map plug-in (rFactor2SharedMemoryMapPlugin64.dll), which
    /// rFactor 2 and Le Mans Ultimate load.
    /// </summary>
    public class rFactor2Constants
    {
        public const int MAX_MAPPED_VEHICLES = 128;

        public const int MAX_MAPPED_IDS = 512;

        public const int MAX_STATUS_MSG_LEN = 128;

        public const int MAX_RULES_INSTRUCTION_MSG_LEN = 96;

        /// <summary>
        /// VehicleScoring.mControl: who drives the car.
        /// </summary>
        public enum rF2Control : sbyte
        {
            Nobody = -1,
            Player = 0,
            Local_AI = 1,
            Remote = 2,
            Replay = 3
        }
    }
}
