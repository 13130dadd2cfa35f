using Google.FlatBuffers;
using IXLANO.Api;
using System;

namespace IXLANO.Games.kartkraft
{
    /// <summary>
    /// Wraps a UdpGameConnection for KartKraft, which sends one FlatBuffers Frame per datagram,
    /// and raises each frame through OnReciveDataFromGame.
    /// </summary>
    public class Clskartkraft : IDisposable
    {
        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion

        public delegate void ReciveDataFromGame(object sender, KartKraftEventArgs e);

        /// <summary>
        /// Called when a frame is received
        /// </summary>
        public event ReciveDataFromGame OnReciveDataFromGame;

        private UdpGameConnection _connection;

        public Clskartkraft(int port)
        {
            _connection = new UdpGameConnection(port);
            _connection.OnReciveDataFromGame += _connection_OnReciveDataFromGame;
        }

        /// <summary>
        /// The frame is read in place: its accessors decode from the datagram bytes when called.
        /// </summary>
        private void _connection_OnReciveDataFromGame(object sender, GameDataEventArgs e)
        {
            try
            {
                Frame frame = Frame.GetRootAsFrame(new ByteBuffer(e.gameData));
                OnReciveDataFromGame?.Invoke(this, new KartKraftEventArgs(frame));
            }
            catch (Exception ex)
            {
                Log.writeLog("_connection_OnReciveDataFromGame", ex, Log.LogLeval.ERROR, true);
            }
        }

        public void DisconnectUDP()
        {
            try
            {
                _connection.OnReciveDataFromGame -= _connection_OnReciveDataFromGame;
                _connection.DisconnectUDP();
                _connection = null;
            }
            catch (Exception ex)
            {
                Log.writeLog("DisconnectUDP", ex, Log.LogLeval.ERROR, true);
            }
        }
    }
}
