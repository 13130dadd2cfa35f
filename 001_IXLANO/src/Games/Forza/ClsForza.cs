/*
 * Turns Forza "Data Out" datagrams into DataPacket objects for subscribers. The constructor opens
 * a UdpGameConnection and hooks its receive event, so every datagram reaches
 * _connection_OnReciveDataFromGame. That handler uses the datagram length to pick the format,
 * reads the fields at fixed offsets and raises OnReceiveDataFromGame. DisconnectUDP unhooks the
 * handler and closes the connection, after which this instance receives nothing more.
 */
using IXLANO.Api;
using System;

namespace IXLANO.Games.Forza
{
    /// <summary>
    /// Wraps a UdpGameConnection for Forza's "Data Out" stream and turns each datagram into a
    /// DataPacket raised through OnReceiveDataFromGame. The length tells the format: Sled 232,
    /// Forza Motorsport 7 Dash 311, Forza Horizon 4/5 324 (12 extra bytes before the dash part),
    /// Forza Motorsport 2023 Dash 331.
    /// </summary>
    public class ClsForza : IDisposable
    {
        #region IDisposable
        /// <summary>
        /// Closing the socket is left to DisconnectUDP, because Dispose(bool) has an empty body.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion

        public delegate void ReceiveDataFromGame(object sender, ForzatEventArgs e);

        /// <summary>
        /// Called when new data is received
        /// </summary>
        public event ReceiveDataFromGame OnReceiveDataFromGame;

        /// <summary>
        /// Set in the constructor and set to null by DisconnectUDP.
        /// </summary>
        private UdpGameConnection _connection;

        public ClsForza(int port, string ip)
        {
            _connection = new UdpGameConnection(port, ip);
            _connection.OnReciveDataFromGame += _connection_OnReciveDataFromGame;
        }

        private void _connection_OnReciveDataFromGame(object sender, GameDataEventArgs e)
        {
            try
            {
                // Offset of the dash part (position, speed, inputs); -1 for Sled packets, which
                // have none. Other lengths are dropped.
                int dashOffset;
                // Example: a 324-byte Horizon packet gives dashOffset 244. Speed is then read at
                // byte 256, Brake at byte 316 and Gear at byte 319, all inside the packet.
                switch (e.gameData.Length)
                {
                    case 232: dashOffset = -1; break;
                    case 311: dashOffset = 232; break;
                    case 324: dashOffset = 244; break;
                    case 331: dashOffset = 232; break;
                    // Any other length is dropped without logging and without raising an event.
                    default: return;
                }

                byte[] b = e.gameData;
                // These fields sit at the same offsets in all four formats. The highest one read
                // ends at byte 164, so even a 232-byte Sled packet is long enough.
                DataPacket packet = new DataPacket()
                {
                    EngineMaxRpm = BitConverter.ToSingle(b, 8),
                    EngineIdleRpm = BitConverter.ToSingle(b, 12),
                    CurrentEngineRpm = BitConverter.ToSingle(b, 16),
                    AccelerationZ = BitConverter.ToSingle(b, 28),
                    NormalizedSuspensionTravelFrontLeft = BitConverter.ToSingle(b, 68),
                    NormalizedSuspensionTravelFrontRight = BitConverter.ToSingle(b, 72),
                    NormalizedSuspensionTravelRearLeft = BitConverter.ToSingle(b, 76),
                    NormalizedSuspensionTravelRearRight = BitConverter.ToSingle(b, 80),
                    WheelOnRumbleStripFrontLeft = BitConverter.ToInt32(b, 116),
                    WheelOnRumbleStripFrontRight = BitConverter.ToInt32(b, 120),
                    WheelOnRumbleStripRearLeft = BitConverter.ToInt32(b, 124),
                    WheelOnRumbleStripRearRight = BitConverter.ToInt32(b, 128),
                    SurfaceRumbleFrontLeft = BitConverter.ToSingle(b, 148),
                    SurfaceRumbleFrontRight = BitConverter.ToSingle(b, 152),
                    SurfaceRumbleRearLeft = BitConverter.ToSingle(b, 156),
                    SurfaceRumbleRearRight = BitConverter.ToSingle(b, 160)
                };
                // A Sled packet has dashOffset -1, so this test skips it and Speed, Brake and Gear
                // keep their default 0.
                if (dashOffset > 0)
                {
                    packet.Speed = BitConverter.ToSingle(b, dashOffset + 12);
                    packet.Brake = b[dashOffset + 72];
                    packet.Gear = b[dashOffset + 75];
                }

                // Subscribers run inside the try, so an exception they throw is caught and logged
                // below.
                OnReceiveDataFromGame?.Invoke(this, new ForzatEventArgs(packet));
            }
            catch (Exception ex)
            {
                // A packet that fails is logged and dropped, and later datagrams are still
                // handled.
                Log.writeLog("_connection_OnReciveDataFromGame", ex, Log.LogLeval.ERROR, true);
            }
        }

        public void DisconnectUDP()
        {
            try
            {
                // The handler is unhooked first so the connection stops calling into this
                // instance.
                _connection.OnReciveDataFromGame -= _connection_OnReciveDataFromGame;
                _connection.DisconnectUDP();
                // A second call finds _connection null, throws NullReferenceException and lands in
                // the catch, where it is logged.
                _connection = null;
            }
            catch (Exception ex)
            {
                Log.writeLog("DisconnectUDP", ex, Log.LogLeval.ERROR, true);
            }
        }
    }
}
