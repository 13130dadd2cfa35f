/*
 * An exception with a fixed message, for when shared memory is not connected.
 */
namespace IXLANO.Games.AssettoCorsaCompetizione
{
    using System;

    public class AssettoCorsaNotStartedException : Exception
    {
        public AssettoCorsaNotStartedException() : base("Shared Memory not connected, is Assetto Corsa running and have you run assettoCorsa.Start()?")
        {
        }
    }
}
