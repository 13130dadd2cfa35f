/*
 * Listens on the given port through a UdpGameConnection and turns each 264-byte datagram into a
 * DirtRallGameData object raised on GetDataFromGame. Decoding walks the DirtRallyTelematry enum,
 * whose values are byte offsets and whose names match the DirtRallGameData properties, and reads
 * one float per field with ByteArrayManager. Status changes from the listener are copied into
 * Connected before OnConnectStatusChanged fires. The listener lives from the constructor until
 * DisconnectUDP or Dispose detaches both handlers and releases it.
 */
using System;
using static IXLANO.Games.DirtRally.DirtRallyEnum;

namespace IXLANO.Games.DirtRally
{
    public class DirtRallyConnection : IDisposable
    {
        #region IDisposable
        bool isDisposed;
        /// <summary>
        /// Once a successful DisconnectUDP has set _connection to null, a later Dispose does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Closes the UDP connection and detaches the handlers unless DisconnectUDP already has.
            if (disposing && _connection != null)
                DisconnectUDP();
        }
        #endregion
        #region Prototypes

        /// <summary>
        /// Event delegates
        /// </summary>
        public delegate void ConnectStatusChangeDelegate(bool connected);
        public delegate void MotionDataReceiveDelegate(DirtRallGameData packet);

        #region public properties
        /// <summary>
        /// Returns whether we are connected to the game
        /// </summary>
        public bool Connected { get; private set; }

        #endregion

        #endregion
        private UdpGameConnection _connection;

        #region Events

        /// <summary>
        /// Called when the connection status changes
        /// </summary>
        public event ConnectStatusChangeDelegate OnConnectStatusChanged;

        /// <summary>
        /// Called when new data is received
        /// </summary>
        public event MotionDataReceiveDelegate GetDataFromGame;

        #endregion

        /// <summary>
        /// The UDP listener is created and both handlers are attached here. DisconnectUDP, also
        /// called by Dispose, detaches them and releases the listener.
        /// </summary>
        public DirtRallyConnection(int port)
        {
            _connection = new UdpGameConnection(port);
            _connection.OnReciveDataFromGame += _connection_OnReciveDataFromGame;
            _connection.OnConnectStatusChanged += _connection_OnConnectStatusChanged;
        }

        /// <summary>
        /// Exceptions thrown by subscribers are caught and logged here, so they do not travel back
        /// into the listener that raised the status change.
        /// </summary>
        private void _connection_OnConnectStatusChanged(bool connected)
        {
            try
            {
                this.Connected = connected;
                this.OnConnectStatusChanged?.Invoke(connected);
            }
            catch (Exception ex) { Api.Log.writeLog("_connection_OnConnectStatusChanged", ex, Api.Log.LogLeval.ERROR, true); }
        }

        private void _connection_OnReciveDataFromGame(object sender, GameDataEventArgs e)
        {
            try
            {
                // Only datagrams of exactly 264 bytes are decoded: 66 fields of 4 bytes, the last
                // one (max_gears) at offset 260. Any other length is dropped without raising an
                // event.
                if (e.gameData.Length == 264)
                {
                    DirtRallGameData result = new DirtRallGameData();

                    foreach (DirtRallyTelematry t in Enum.GetValues(typeof(DirtRallyTelematry)))
                    {
                        try
                        {
                            // The enum value is the byte offset and its name selects the property,
                            // e.g. rpm = 148 reads bytes 148 to 151 into result.rpm. If this step
                            // throws, that property keeps its default 0 and the loop goes on to
                            // the next field.
                            result.GetType().GetProperty(t.ToString()).SetValue(result, DirtRallyEnum.ByteArrayManager.getValueFromByte((int)t, e.gameData));
                        }
                        catch
                        {

                        }

                    }
                    this.GetDataFromGame?.Invoke(result);
                }
            }
            catch (Exception ex) { Api.Log.writeLog("_connection_OnReciveDataFromGame", ex, Api.Log.LogLeval.ERROR, true); }
        }

        public void DisconnectUDP()
        {
            try
            {
                // Both handlers are detached before the listener is closed, so nothing raised
                // while closing reaches this object. A second call finds _connection null; the
                // exception is caught and logged.
                this._connection.OnConnectStatusChanged -= this._connection_OnConnectStatusChanged;
                this._connection.OnReciveDataFromGame -= this._connection_OnReciveDataFromGame;
                this._connection.DisconnectUDP();
                this._connection = null;
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("DisconnectUDP", ex, Api.Log.LogLeval.ERROR, true);
            }

        }
    }
}
