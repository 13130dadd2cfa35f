/*
 * Carries one decoded DataPacket from ClsForza to its event subscribers.
 */
namespace IXLANO.Games.Forza
{
    public sealed class ForzatEventArgs : System.EventArgs
    {
        public DataPacket gameData { get; private set; }
        public ForzatEventArgs(DataPacket _gameData)
        {
            this.gameData = _gameData;
        }
    }
}
