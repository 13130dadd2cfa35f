namespace IXLANO.Games.XPlane
{
    /// <summary>
    /// State of the UDP link to X-Plane: CONNECTING once the RREF requests are sent, CONNECTED once
    /// the first reply has arrived.
    /// </summary>
    public enum ConnectionStatus
    {
        DISCONNECTED,
        CONNECTING,
        CONNECTED
    }
}
