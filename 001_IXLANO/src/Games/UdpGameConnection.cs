/*
 * Listens on a UDP port for game telemetry and raises OnReciveDataFromGame for each datagram that
 * differs byte for byte from the one before it. A one-shot 500 ms timer is restarted on every
 * receive. If it elapses, Connected turns false and OnConnectStatusChanged(false) fires, and the
 * next datagram turns it true again. Receiving is a chain of BeginReceive calls, where each
 * callback starts the next. The chain stops once DisconnectUDP has nulled the timer, at which
 * point the callback returns without re-arming. Dispose calls DisconnectUDP only while the client
 * is still set.
 */
using IXLANO.Api;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;


namespace IXLANO.Games
{
    /// <summary>
    /// Wraps the raw bytes of one datagram, unparsed, for OnReciveDataFromGame handlers.
    /// </summary>
    public sealed class GameDataEventArgs : System.EventArgs
    {
        public byte[] gameData { get; private set; }
        public GameDataEventArgs(byte[] _gameData)
        {
            this.gameData = _gameData;
        }
    }
    public class UdpGameConnection : IDisposable
    {


        public delegate void ConnectStatusChanged(bool connected);

        public delegate void ConnectStatusChangeDelegate(bool connected);

        public delegate void ReciveDataFromGame(object sender, GameDataEventArgs e);

        public event ConnectStatusChanged OnConnectStatusChanged;

        public event ReciveDataFromGame OnReciveDataFromGame;

        private const float TIMEOUT_IN_MS = 500f; // if no packages are recieved within this timeframe, will we trigger the OnConnectStatusChanged 

        public bool Connected { get; private set; } // we save the connection state internally to determine if we need to fire the timeout event.

        public static float CurrentGear;

        private UdpClient _client;

        /// <summary>
        /// This is only the starting value. EndReceive takes it by ref and overwrites it with the
        /// sender of each datagram.
        /// </summary>
        private IPEndPoint _endPoint;

        private System.Timers.Timer _timeoutTimer;

        /// <summary>
        /// This is null until the first datagram arrives, so the first one always counts as new.
        /// </summary>
        private byte[] _lastReceivedData;

        public void Dispose()
        {
            // Call the protected method to release the resources
            Dispose(true);

            // Call GC.SuppressFinalize to prevent finalization by the garbage collector
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Releases the socket and timer unless DisconnectUDP already has.
            if (disposing && _client != null)
                DisconnectUDP();
        }


        private object _Lock = new object();

        /// <summary>
        /// Binds the given local port and reads the IP from the application settings. On any
        /// failure the error is logged and no receive is started.
        /// </summary>
        public UdpGameConnection(int PortNo)
        {
            try
            {
                IPAddress IP = IPAddress.Parse(BRIVODOR.Properties.Settings.Default.gameIpAddress);
                Console.WriteLine($"[UdpGameConnection] Using IP Address: {IP}" + $" :{PortNo}");
                _client = new UdpClient(PortNo);
                _endPoint = new IPEndPoint(IP, PortNo);
                _timeoutTimer = new System.Timers.Timer(TIMEOUT_IN_MS);
                // With AutoReset off, the timer fires once per silent period instead of repeating
                // every 500 ms.
                _timeoutTimer.AutoReset = false;
                _timeoutTimer.Elapsed += TimeoutEvent;
                // The timer is first started from the callback. Until a datagram arrives,
                // Connected stays false and no timeout fires.
                _client.BeginReceive(ReceiveCallback, null);
            }
            catch (Exception ex)
            {
                Log.writeLog("UdpGameConnection", ex, Log.LogLeval.ERROR, true);
            }

        }  //default construct

        /// <summary>
        /// Same setup as the other constructor, with the IP taken from the argument instead of from
        /// settings.
        /// </summary>
        public UdpGameConnection(int PortNo, String Ipaddress) //# overloading construct custom IP
        {
            try
            {
                IPHostEntry host = Dns.GetHostEntry("localhost");
                IPAddress IP = IPAddress.Parse(Ipaddress);
                _client = new UdpClient(PortNo);
                _endPoint = new IPEndPoint(IP, PortNo);
                _timeoutTimer = new System.Timers.Timer(TIMEOUT_IN_MS);
                _timeoutTimer.AutoReset = false;
                _timeoutTimer.Elapsed += TimeoutEvent;
                _client.BeginReceive(ReceiveCallback, null);
            }
            catch (Exception ex)
            {
                Log.writeLog("UdpGameConnection", ex, Log.LogLeval.ERROR, true);
            }

        } 

        /// <summary>
        /// The timer is nulled before the client is disposed, so a callback that runs afterwards
        /// sees the null timer and returns. A second call fails on the null timer, and that
        /// exception is caught and logged.
        /// </summary>
        public void DisconnectUDP()
        {
            try
            {

                _timeoutTimer.Stop();
                _timeoutTimer.Elapsed -= TimeoutEvent;
                _timeoutTimer.Dispose();
                _timeoutTimer = null;
                _client.Dispose();
                _client = null;
            }
            catch (Exception ex)
            {
                Log.writeLog("DisconnectUDP", ex, Log.LogLeval.ERROR, false);
            }
        }

        /// <summary>
        /// The timer is restarted for every datagram, duplicates included. Repeated identical
        /// packets therefore keep Connected true without raising data events.
        /// </summary>
        private void ReceiveCallback(IAsyncResult result)
        {
            try
            {
                if (_timeoutTimer != null)
                {
                    // The connect event is raised before this datagram's data event.
                    if (!Connected)
                    {
                        Connected = true;
                        OnConnectStatusChanged?.Invoke(true);
                    }
                    _timeoutTimer.Stop();
                    _timeoutTimer.Start();
                    // EndReceive returns a new array sized to the datagram, which replaces this
                    // one.
                    byte[] udpPackage = new byte[1024];
                    try
                    {
                        udpPackage = _client.EndReceive(result, ref _endPoint);
                    


                        // Only the previous datagram is compared. The sequence A, A, B, A raises
                        // A, B, A.
                        if(!areArraysEqual(udpPackage, _lastReceivedData))
                        {
                            _lastReceivedData = udpPackage;

                            OnReciveDataFromGame?.Invoke(this, new GameDataEventArgs(udpPackage));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.writeLog("ReceiveCallback", ex, Log.LogLeval.ERROR, true);
                    }
                    
                    // Re-arms the receive, also after a failed receive or a throwing handler.
                    _client.BeginReceive(ReceiveCallback, null); //call recursive back no emgrncy end point
                }
                else
                    return;

            }
            catch (Exception ex)
            {
                Log.writeLog("ReceiveCallback", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// If either array is null the result is false, so the first datagram after start never
        /// matches.
        /// </summary>
        private bool areArraysEqual(byte[] arr1, byte[] arr2)
        {
            // Check if either array is null
            if (arr1 == null || arr2 == null)
            {
                return false;
            }

            // Check if arrays have the same length
            if (arr1.Length != arr2.Length)
            {
                return false;
            }

            // Iterate through each byte and compare
            for (int i = 0; i < arr1.Length; i++)
            {
                if (arr1[i] != arr2[i])
                {
                    return false;
                }
            }

            // Arrays are equal
            return true;
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, so OnConnectStatusChanged
        /// handlers run there and not on a UI thread.
        /// </summary>
        private void TimeoutEvent(object sender, ElapsedEventArgs e)
        {
            Connected = false;
            OnConnectStatusChanged?.Invoke(false);
        }
    }
}
