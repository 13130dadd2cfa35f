/*
 * Carries one KartKraft Frame from Clskartkraft to the handlers of its OnReciveDataFromGame event.
 */
namespace IXLANO.Games.kartkraft
{
    public sealed class KartKraftEventArgs : System.EventArgs
    {
        public Frame gameData { get; private set; }
        public KartKraftEventArgs(Frame _gameData)
        {
            this.gameData = _gameData;
        }
    }
}
