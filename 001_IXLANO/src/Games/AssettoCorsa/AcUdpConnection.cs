using IXLANO.Api;
using System;
using System.Net;
using System.Net.Sockets;

namespace IXLANO.Games.AssettoCorsa
{
    /// <summary>
    /// Client of Assetto Corsa's remote telemetry: sends the handshake, reads the session from the
    /// reply, subscribes to car updates (CarInfo) or to laps (LapInfo) and raises an event per datagram.
    /// Each second the timer starts the handshake over on a fresh socket if the game has not answered
    /// it, or if car updates have stopped; this covers a game started after the app or restarted.
    /// </summary>
    public class AcUdpConnection
    {
        public enum ConnectionType
        {
            CarInfo,
            LapInfo
        }

        public delegate void CarUpdateDelegate(AcConverter.RTCarInfo carInfo);

        public event CarUpdateDelegate CarUpdate;

        public delegate void LapUpdateDelegate(LapInfo lapInfo);

        public event LapUpdateDelegate LapUpdate;

        public System.Timers.Timer timer;

        private readonly IPEndPoint gameEndPoint;

        private readonly ConnectionType connectionType;

        private readonly object socketLock = new object();

        private UdpClient udpClient;

        private bool dataReceived = false;

        /// <summary>
        /// Car, driver and track from the handshake reply; null until the game has answered.
        /// </summary>
        public SessionInfo sessionInfo { get; private set; }

        public AcUdpConnection(string ipAddress, ConnectionType connectionType, int port)
        {
            this.gameEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
            this.connectionType = connectionType;
            this.timer = new System.Timers.Timer(1000);
            this.timer.Elapsed += (sender, e) => checkConnection();
        }

        public void StartConnection()
        {
            try
            {
                lock (socketLock)
                {
                    udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
                    udpClient.Connect(gameEndPoint);
                    udpClient.BeginReceive(receiveData, udpClient);
                    send(AcConverter.OperationId.Handshake);
                }
                timer.Start();
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(StartConnection), ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Tells the game to stop sending (once it has answered the handshake) and closes the socket;
        /// with reconnect the handshake starts over on a new socket.
        /// </summary>
        public void Disconnect(bool reconnect)
        {
            try
            {
                lock (socketLock)
                {
                    if (udpClient != null)
                    {
                        if (sessionInfo != null)
                        {
                            send(AcConverter.OperationId.Dismiss);
                        }
                        udpClient.Close();
                        udpClient = null;
                    }
                    sessionInfo = null;
                }
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(Disconnect), ex, Log.LogLeval.ERROR, true);
            }
            if (reconnect)
            {
                StartConnection();
            }
        }

        private void checkConnection()
        {
            // Laps come only once a lap, so a quiet lap subscription is left alone.
            if (!dataReceived && (sessionInfo == null || connectionType == ConnectionType.CarInfo))
            {
                Disconnect(true);
            }
            dataReceived = false;
        }

        private void send(AcConverter.OperationId operationId)
        {
            byte[] handshaker = AcConverter.handshakerToBytes(operationId);
            udpClient.Send(handshaker, handshaker.Length);
        }

        private void receiveData(IAsyncResult result)
        {
            UdpClient client = (UdpClient)result.AsyncState;
            byte[] data;
            try
            {
                IPEndPoint sender = null;
                data = client.EndReceive(result, ref sender);
            }
            catch (ObjectDisposedException)
            {
                // Closed by Disconnect.
                return;
            }
            catch (Exception ex)
            {
                // Nothing listening yet: the timer reconnects.
                Log.writeLog(nameof(receiveData), ex, Log.LogLeval.ERROR, true);
                return;
            }

            try
            {
                dataReceived = true;
                switch (data.Length)
                {
                    case AcConverter.handshakeResponseSize:
                        lock (socketLock)
                        {
                            if (client != udpClient)
                            {
                                return;
                            }
                            sessionInfo = AcConverter.bytesToSessionInfo(data);
                            send(connectionType == ConnectionType.CarInfo ? AcConverter.OperationId.SubscribeUpdate : AcConverter.OperationId.SubscribeSpot);
                        }
                        break;
                    case AcConverter.carInfoSize:
                        CarUpdate?.Invoke(AcConverter.bytesToCarInfo(data));
                        break;
                    case AcConverter.lapInfoSize:
                        LapUpdate?.Invoke(AcConverter.bytesToLapInfo(data));
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(receiveData), ex, Log.LogLeval.ERROR, true);
            }

            try
            {
                client.BeginReceive(receiveData, client);
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
