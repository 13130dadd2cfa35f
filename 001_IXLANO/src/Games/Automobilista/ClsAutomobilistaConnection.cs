/*
 * Wraps a UDP game connection on a given port and turns incoming datagrams into UDPTelemetryData
 * structs. The constructor subscribes to the connection's status and data events. Status changes
 * are passed on unchanged. Each datagram must have a zero byte at offset 10 and be at least the
 * struct's marshalled size; it is then copied, pinned and marshalled into a struct, which is
 * raised through GetDataFromGame. DisconnectUDP unsubscribes the handlers, closes the connection
 * and drops the reference, and Dispose calls it only while the connection is still set.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Linq;

namespace IXLANO.Games.Automobilista
{
    internal class ClsAutomobilistaConnection : IDisposable
    {
        public static float CurrentGear;
        public bool Connected { get; private set; }
        private UdpGameConnection _connection;
        private bool isDisposed;

        public event ConnectStatusChangeDelegate OnConnectStatusChanged;
        public event MotionDataReceiveDelegate GetDataFromGame;

        public delegate void ConnectStatusChangeDelegate(bool connected);
        public delegate void MotionDataReceiveDelegate(UDPTelemetryData packet);

        public ClsAutomobilistaConnection(int port)
        {
            _connection = new UdpGameConnection(port);
            _connection.OnConnectStatusChanged += _connection_OnConnectStatusChanged;
            _connection.OnReciveDataFromGame += _connection_OnReciveDataFromGame;
        }

        private void _connection_OnReciveDataFromGame(object sender, GameDataEventArgs e)
        {
            // Datagrams that are too short or of another type are dropped silently, and the size
            // check keeps PtrToStructure within the buffer's length.
            if (IsCorrectPackageType(e.gameData) && e.gameData.Length >= Marshal.SizeOf(typeof(UDPTelemetryData)))
            {
                var pinned = GCHandle.Alloc(e.gameData.ToArray(), GCHandleType.Pinned);

                try
                {
                    var data = (UDPTelemetryData)Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), typeof(UDPTelemetryData));

                    // Exceptions from marshalling or from GetDataFromGame subscribers are logged
                    // here and are not rethrown to the UDP connection.
                    GetDataFromGame?.Invoke(data);
                }
                catch (Exception ex)
                {
                    IXLANO.Api.Log.writeLog("_connection_OnReciveDataFromGame", ex, Api.Log.LogLeval.ERROR, true);
                }
                finally
                {
                    // The handle is freed in finally, so the pinned copy is released whether or
                    // not marshalling succeeds.
                    pinned.Free();
                    GC.Collect();
                }
            }
        }

        private void _connection_OnConnectStatusChanged(bool connected)
        {
            OnConnectStatusChanged?.Invoke(connected);
        }

        public void DisconnectUDP()
        {
            try
            {
                _connection.OnConnectStatusChanged -= _connection_OnConnectStatusChanged;
                _connection.OnReciveDataFromGame -= _connection_OnReciveDataFromGame;
                _connection.DisconnectUDP();
                _connection = null;
            }
            catch (Exception ex)
            {
                IXLANO.Api.Log.writeLog("DisconnectUDP", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        private Boolean IsCorrectPackageType(Byte[] rawData)
        {
            // Returns false for null input or arrays of ten bytes or fewer, so index 10 is read
            // only when it exists.
            return rawData != null && rawData.Length > 10 && rawData[10] == 0; // Motion and Physics
        }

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
    }
}
