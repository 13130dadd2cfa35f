namespace IXLANO.Games.AssettoCorsaCompetizione
{
    /// <summary>
    /// Game state published in the graphics page (Graphics.Status).
    /// </summary>
    public enum AC_STATUS
    {
        AC_OFF = 0,
        AC_REPLAY = 1,
        AC_LIVE = 2,
        AC_PAUSE = 3
    }
}
