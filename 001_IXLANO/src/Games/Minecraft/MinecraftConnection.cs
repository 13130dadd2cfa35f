/*
 * Datagrams arrive through UdpGameConnection's event and go to the private handler, which parses
 * them and forwards every non-null result. A datagram that fails to parse is logged and dropped,
 * so one bad packet does not stop the stream. DisconnectUDP unhooks the handler before closing the
 * socket.
 */
using IXLANO.Api;
using System;
using System.Text.Json;

namespace IXLANO.Games.Minecraft
{
    /// <summary>
    /// Wraps a UdpGameConnection on the given port and turns each datagram, one JSON
    /// MinecraftTelemetryData object, into an OnTelemetryReceived event.
    /// </summary>
    public class MinecraftConnection : IDisposable
    {
        private UdpGameConnection _connection;

        public event Action<MinecraftTelemetryData> OnTelemetryReceived;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty: Dispose neither unhooks the handler nor closes the UDP connection; only
        /// DisconnectUDP does that.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public MinecraftConnection(int port)
        {
            _connection = new UdpGameConnection(port);
            _connection.OnReciveDataFromGame += _connection_OnReciveDataFromGame;
        }

        private void _connection_OnReciveDataFromGame(object sender, GameDataEventArgs e)
        {
            try
            {
                // System.Text.Json matches property names case-sensitively by default. Malformed
                // JSON throws JsonException, which the catch below logs.
                MinecraftTelemetryData data = JsonSerializer.Deserialize<MinecraftTelemetryData>(e.gameData);
                // A datagram that holds the JSON literal null deserializes to null and is skipped
                // here.
                if (data != null)
                {
                    OnTelemetryReceived?.Invoke(data);
                }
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
                // Once this runs, a second DisconnectUDP call throws NullReferenceException, and
                // the catch logs it.
                _connection = null;
            }
            catch (Exception ex)
            {
                Log.writeLog("DisconnectUDP", ex, Log.LogLeval.ERROR, true);
            }
        }
    }
}
