/*
 * Receives WRC telemetry over UDP and turns each datagram into a WRCPacket. WRCConnection owns a
 * UdpGameConnection on the given port. It copies that connection's status into Connected before
 * raising OnConnectStatusChanged, and decodes datagrams of the expected size into a new WRCPacket
 * for GetDataFromGame subscribers. WRCPacket.loadBytes reads its fields in a fixed order through
 * one ByteArrayManager, so that read order is the wire layout. DisconnectUDP or Dispose detaches
 * the handlers and releases the connection; exceptions in handlers and decoding are logged, not
 * thrown.
 */
using IXLANO.Api;
using IXLANO.UDP;
using System;
using System.Runtime.InteropServices;

namespace IXLANO.Games.WRC
{
    public class WRCConnection : IDisposable
    {
        /// <summary>
        /// The underlying UDP wrapper; set in the constructor and nulled by DisconnectUDP, which is
        /// what lets Dispose skip a second shutdown.
        /// </summary>
        UdpGameConnection _connection;

        public delegate void ConnectStatusChangeDelegate(bool connected);
        /// <summary>
        /// Raised with the same flag after Connected has been updated, so handlers that read
        /// Connected see the new value.
        /// </summary>
        public event ConnectStatusChangeDelegate OnConnectStatusChanged;

        public delegate void MotionDataReceiveDelegate(WRCPacket packet);
        /// <summary>
        /// Raised once per decoded datagram with a freshly created WRCPacket; a packet object is
        /// never reused for a later datagram.
        /// </summary>
        public event MotionDataReceiveDelegate GetDataFromGame;

        /// <summary>
        /// Only the status handler sets this; DisconnectUDP leaves it at its last value.
        /// </summary>
        public bool Connected { get; private set; }

        /// <summary>
        /// Disposing closes the UDP connection and removes the handlers through DisconnectUDP, if
        /// it has not been called.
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

        /// <summary>
        /// Attaches both handlers to a new UdpGameConnection on port; the object stays wired to it
        /// until DisconnectUDP or Dispose.
        /// </summary>
        public WRCConnection(int port)
        {
            _connection = new UdpGameConnection(port);
            _connection.OnReciveDataFromGame += _connection_OnReciveDataFromGame;
            _connection.OnConnectStatusChanged += _connection_OnConnectStatusChanged;
        }

        private void _connection_OnConnectStatusChanged(bool connected)
        {
            // Exceptions thrown by OnConnectStatusChanged subscribers are caught and logged here,
            // so they never propagate back into UdpGameConnection.
            try
            {
                Connected = connected;
                OnConnectStatusChanged?.Invoke(connected);
            }
            catch (Exception ex)
            {
                Log.writeLog("_connection_OnConnectStatusChanged", ex, Log.LogLeval.ERROR, true);
            }
            
        }

        /// <summary>
        /// Runs for each datagram UdpGameConnection delivers; the try keeps exceptions from
        /// decoding or from GetDataFromGame subscribers inside this handler, where they are logged.
        /// </summary>
        private void _connection_OnReciveDataFromGame(object sender, GameDataEventArgs e)
        {
            try {
                // Only datagrams of exactly 237 bytes are decoded, and others are dropped without
                // a log. loadBytes consumes all 237 bytes: 41 bytes of leading fields, 45 floats ×
                // 4 and the two 8-byte stage distances.
                if (e.gameData.Length == 237) {

                    WRCPacket packet = new WRCPacket();
                    // loadBytes catches and logs its own errors, so a packet whose decoding
                    // stopped partway is still passed to GetDataFromGame, with the unread
                    // properties left at their defaults.
                    packet.loadBytes(e.gameData);

                    GetDataFromGame?.Invoke(packet);
                }
            }catch (Exception ex)
            {
                Log.writeLog("_connection_OnReciveDataFromGame", ex, Log.LogLeval.ERROR, true);
            }
        }

        public void DisconnectUDP()
        {
            try {
                // Handlers are removed before the connection is shut down, so no status or data
                // events it raises afterwards reach this object.
                _connection.OnConnectStatusChanged -= _connection_OnConnectStatusChanged;
                _connection.OnReciveDataFromGame -= _connection_OnReciveDataFromGame;
                _connection.DisconnectUDP();
                // Nulling marks the shutdown as done for Dispose; a direct second call to
                // DisconnectUDP throws on the null field inside the try and is only logged.
                _connection = null;
            }
            catch (Exception ex)
            {
                Log.writeLog("DisconnectUDP", ex, Log.LogLeval.ERROR, true);
            }
        }

    }

    /// <summary>
    /// Holds one decoded datagram. loadBytes sets the properties one at a time rather than mapping
    /// memory, so the wire layout comes from its read order, not from this attribute.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class WRCPacket
    {
        public UInt64 packetUid { get; set; }
        public float gameTotalTime { get; set; }
        public float gameDeltaTime { get; set; }
        public UInt64 gameFrameCount { get; set; }
        public float shiftlightsFraction { get; set; }
        public float shiftlightsRpmStart { get; set; }
        public float shiftlightsRpmEnd { get; set; }
        public Boolean shiftlightsRpmValid { get; set; }
        public Byte vehicleGearIndex { get; set; }
        public Byte vehicleGearIndexNeutral { get; set; }
        public Byte vehicleGearIndexReverse { get; set; }
        /// <summary>
        /// Declared as UInt32, but loadBytes reads a single byte for it, so it holds 0 to 255 and
        /// uses one byte of the 237.
        /// </summary>
        public UInt32 vehicleGearMaximum { get; set; }
        public float vehicleSpeed { get; set; }
        public float vehicleTransmissionSpeed { get; set; }
        public float vehiclePositionX { get; set; }
        public float vehiclePositionY { get; set; }
        public float vehiclePositionZ { get; set; }
        public float vehicleVelocityX { get; set; }
        public float vehicleVelocityY { get; set; }
        public float vehicleVelocityZ { get; set; }
        public float vehicleAccelerationX { get; set; }
        public float vehicleAccelerationY { get; set; }
        public float vehicleAccelerationZ { get; set; }
        public float vehicleLeftDirectionX { get; set; }
        public float vehicleLeftDirectionY { get; set; }
        public float vehicleLeftDirectionZ { get; set; }
        public float vehicleForwardDirectionX { get; set; }
        public float vehicleForwardDirectionY { get; set; }
        public float vehicleForwardDirectionZ { get; set; }
        public float vehicleUpDirectionX { get; set; }
        public float vehicleUpDirectionY { get; set; }
        public float vehicleUpDirectionZ { get; set; }
        public float vehicleHubPositionBL { get; set; }
        public float vehicleHubPositionBR { get; set; }
        public float vehicleHubPositionFL { get; set; }
        public float vehicleHubPositionFR { get; set; }
        public float vehicleHubVelocityBL { get; set; }
        public float vehicleHubVelocityBR { get; set; }
        public float vehicleHubVelocityFL { get; set; }
        public float vehicleHubVelocityFR { get; set; }
        public float vehicleCpForwardSpeedBL { get; set; }
        public float vehicleCpForwardSpeedBR { get; set; }
        public float vehicleCpForwardSpeedFL { get; set; }
        public float vehicleCpForwardSpeedFR { get; set; }
        public float vehicleBrakeTemperatureBL { get; set; }
        public float vehicleBrakeTemperatureBR { get; set; }
        public float vehicleBrakeTemperatureFL { get; set; }
        public float vehicleBrakeTemperatureFR { get; set; }
        public float vehicleEngineRpmMax { get; set; }
        public float vehicleEngineRpmIdle { get; set; }
        public float vehicleEngineRpmCurrent { get; set; }
        public float vehicleThrottle { get; set; }
        public float vehicleBrake { get; set; }
        public float vehicleClutch { get; set; }
        public float vehicleSteering { get; set; }
        public float vehicleHandbrake { get; set; }
        public float stageCurrentTime { get; set; }
        /// <summary>
        /// The two doubles are read last, 8 bytes each, covering bytes 221 to 228 and 229 to 236 of
        /// the datagram.
        /// </summary>
        public double stageCurrentDistance { get; set; }
        public double stageLength { get; set; }

        /// <summary>
        /// Each read takes the next bytes from the same ByteArrayManager, so inserting, removing or
        /// reordering a line shifts every field after it. The caller has already checked the
        /// 237-byte length.
        /// </summary>
        public void loadBytes(byte[] bytes)
        {
            try { 
            ByteArrayManager byteArrayManager = new ByteArrayManager(bytes);

            packetUid = readUInt64(byteArrayManager);
            gameTotalTime = readSingle(byteArrayManager);
            gameDeltaTime = readSingle(byteArrayManager);
            gameFrameCount = readUInt64(byteArrayManager);
            shiftlightsFraction = readSingle(byteArrayManager);
            shiftlightsRpmStart = readSingle(byteArrayManager);
            shiftlightsRpmEnd = readSingle(byteArrayManager);
            shiftlightsRpmValid = readBoolean(byteArrayManager);
            vehicleGearIndex = readByte(byteArrayManager);
            vehicleGearIndexNeutral = readByte(byteArrayManager);
            vehicleGearIndexReverse = readByte(byteArrayManager);
            vehicleGearMaximum = readByte(byteArrayManager);
            // From here on, the fields are 4-byte floats starting at byte 41 and running through
            // stageCurrentTime.
            vehicleSpeed = readSingle(byteArrayManager);
            vehicleTransmissionSpeed = readSingle(byteArrayManager);
            vehiclePositionX = readSingle(byteArrayManager);
            vehiclePositionY = readSingle(byteArrayManager);
            vehiclePositionZ = readSingle(byteArrayManager);
            vehicleVelocityX = readSingle(byteArrayManager);
            vehicleVelocityY = readSingle(byteArrayManager);
            vehicleVelocityZ = readSingle(byteArrayManager);
            vehicleAccelerationX = readSingle(byteArrayManager);
            vehicleAccelerationY = readSingle(byteArrayManager);
            vehicleAccelerationZ = readSingle(byteArrayManager);
            vehicleLeftDirectionX = readSingle(byteArrayManager);
            vehicleLeftDirectionY = readSingle(byteArrayManager);
            vehicleLeftDirectionZ = readSingle(byteArrayManager);
            vehicleForwardDirectionX = readSingle(byteArrayManager);
            vehicleForwardDirectionY = readSingle(byteArrayManager);
            vehicleForwardDirectionZ = readSingle(byteArrayManager);
            vehicleUpDirectionX = readSingle(byteArrayManager);
            vehicleUpDirectionY = readSingle(byteArrayManager);
            vehicleUpDirectionZ = readSingle(byteArrayManager);
            vehicleHubPositionBL = readSingle(byteArrayManager);
            vehicleHubPositionBR = readSingle(byteArrayManager);
            vehicleHubPositionFL = readSingle(byteArrayManager);
            vehicleHubPositionFR = readSingle(byteArrayManager);
            vehicleHubVelocityBL = readSingle(byteArrayManager);
            vehicleHubVelocityBR = readSingle(byteArrayManager);
            vehicleHubVelocityFL = readSingle(byteArrayManager);
            vehicleHubVelocityFR = readSingle(byteArrayManager);
            vehicleCpForwardSpeedBL = readSingle(byteArrayManager);
            vehicleCpForwardSpeedBR = readSingle(byteArrayManager);
            vehicleCpForwardSpeedFL = readSingle(byteArrayManager);
            vehicleCpForwardSpeedFR = readSingle(byteArrayManager);
            vehicleBrakeTemperatureBL = readSingle(byteArrayManager);
            vehicleBrakeTemperatureBR = readSingle(byteArrayManager);
            vehicleBrakeTemperatureFL = readSingle(byteArrayManager);
            vehicleBrakeTemperatureFR = readSingle(byteArrayManager);
            vehicleEngineRpmMax = readSingle(byteArrayManager);
            vehicleEngineRpmIdle = readSingle(byteArrayManager);
            vehicleEngineRpmCurrent = readSingle(byteArrayManager);
            vehicleThrottle = readSingle(byteArrayManager);
            vehicleBrake = readSingle(byteArrayManager);
            vehicleClutch = readSingle(byteArrayManager);
            vehicleSteering = readSingle(byteArrayManager);
            vehicleHandbrake = readSingle(byteArrayManager);
            stageCurrentTime = readSingle(byteArrayManager);
            stageCurrentDistance = readDouble(byteArrayManager);
            stageLength = readDouble(byteArrayManager);
            }
            catch (Exception ex)
            {
                // An error stops decoding at the failing field; properties read before it keep
                // their new values and the rest keep their previous ones.
                Log.writeLog("loadBytes", ex, Log.LogLeval.ERROR, true);
            }
        }

        private UInt64 readUInt64(ByteArrayManager byteArrayManager)
        {
            // BitConverter decodes in the host's byte order, so on a little-endian machine the
            // datagram is read as little-endian; the same holds for the other readers.
            return BitConverter.ToUInt64(byteArrayManager.nextBytes(8), 0);
        }
        private float readSingle(ByteArrayManager byteArrayManager)
        {
            return BitConverter.ToSingle(byteArrayManager.nextBytes(4), 0);
        }
        private double readDouble(ByteArrayManager byteArrayManager)
        {
            return BitConverter.ToDouble(byteArrayManager.nextBytes(8), 0);
        }

        private Boolean readBoolean(ByteArrayManager byteArrayManager) {
            // BitConverter.ToBoolean returns true for any non-zero byte, so values other than 0
            // and 1 also read as true.
            return BitConverter.ToBoolean(byteArrayManager.nextBytes(1), 0);
        }

        private Byte readByte(ByteArrayManager byteArrayManager)
        {
            // Returns the raw byte without conversion; used for the four gear fields, including
            // the one widened to UInt32.
            return byteArrayManager.nextBytes(1)[0];
        }

    }
}
