namespace IXLANO.Common
{
    /// <summary>
    /// Navigation callback: the main window implements it, and each view forwards the call to it.
    /// </summary>
    public interface ICallBack
    {
        void changePage(ScreenName screenName);
    }

    /// <summary>
    /// Receives the seat pad's connection state (USB arrival and removal, device answers).
    /// </summary>
    public interface SeatStatus
    {
        void updateSeatStatus(bool isConnected);
    }
}
