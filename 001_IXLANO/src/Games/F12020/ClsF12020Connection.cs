/*
 * Receives the game's UDP telemetry through a UdpGameConnection and republishes each datagram as a
 * decoded packet object on one event per packet type. Every datagram is queued by the receive
 * handler and then decoded at once by DeQueueF1Data in the same call, which classifies it with
 * CodemastersToolkit.GetPacketType, loads the bytes into the matching Codemasters.F1_2020 packet
 * class and raises that type's event. Car status packets are narrowed to the player car's record
 * before being raised. The listener's status is mirrored into Connected, and DisconnectUDP or
 * Dispose detaches both handlers and releases the listener.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static IXLANO.Games.F12020.ClsF12020Connection;

namespace IXLANO.Games.F12020
{
    internal class ClsF12020Connection : IDisposable
    {
        #region IDisposable
        bool isDisposed;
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
        public delegate void ParticipantsDataReceive(Codemasters.F1_2020.ParticipantPacket packet);
        public delegate void MotionDataReceive(Codemasters.F1_2020.MotionPacket packet);
        public delegate void LobbyInfoDataReceive(Codemasters.F1_2020.LobbyInfoPacket packet);
        public delegate void LapDataReceive(Codemasters.F1_2020.LapPacket packet);
        public delegate void FinalClassificationDataReceive(Codemasters.F1_2020.FinalClassificationPacket packet);
        /// <summary>
        /// This is the delegate type of the OnConnectStatusChanged event.
        /// </summary>
        public delegate void ConnectStatusChanged(bool connected);
        public delegate void CarTelemetryDataReceive(Codemasters.F1_2020.TelemetryPacket packet);
        public delegate void SessionDataReceive(Codemasters.F1_2020.SessionPacket packet);
        /// <summary>
        /// Unlike the other events, this one carries a single CarStatusData record, the player
        /// car's, rather than a whole packet object.
        /// </summary>
        public delegate void CarStatusDataReceive(Codemasters.F1_2020.CarStatusPacket.CarStatusData packet);
       
        #region public properties

        /// <summary>
        /// Returns whether we are connected to the game
        /// </summary>
        public bool Connected { get; private set; }
        #endregion
        #endregion
        #region private members, types
        private object _Lock = new object();
        public static float CurrentGear = 0;
        /// <summary>
        /// Class members
        /// </summary>

        private UdpGameConnection _connection;
        /// <summary>
        /// Holds raw datagrams between the receive handler and DeQueueF1Data; the handler enqueues
        /// one and drains the whole queue before it returns.
        /// </summary>
        private Queue<byte[]> F1Queue;

        #endregion

        #region Events

        /// <summary>
        /// Called when new data is received
        /// </summary>
        public event CarTelemetryDataReceive OnCarTelemetryDataReceive;

        /// <summary>
        /// Raised once for each Participants datagram, with the packet decoded from its bytes.
        /// </summary>
        public event ParticipantsDataReceive OnParticipantsDataReceive;

        /// <summary>
        /// Raised once per Motion datagram; a new MotionPacket is created for each datagram, so
        /// subscribers never share one object between datagrams.
        /// </summary>
        public event MotionDataReceive OnMotionDataReceive;

        public event LobbyInfoDataReceive OnLobbyInfoDataReceive;

        public event LapDataReceive OnLapDataReceive;

        public event FinalClassificationDataReceive OnFinalClassificationDataReceive;

        /// <summary>
        /// Called when the connection status changes
        /// </summary>
        public event ConnectStatusChanged OnConnectStatusChanged;
        public event SessionDataReceive OnSessionDataReceive;
        public event CarStatusDataReceive OnCarStatusDataReceive;

        #endregion
        /// <summary>
        /// The queue is created before the handlers are attached, so a datagram arriving as soon as
        /// the receive handler is in place finds it ready.
        /// </summary>
        public ClsF12020Connection(int PortNo)
        {
            F1Queue = new Queue<byte[]>();
            _connection = new UdpGameConnection(PortNo);
            _connection.OnConnectStatusChanged += _connection_OnConnectStatusChanged;
            _connection.OnReciveDataFromGame += _connection_OnReciveDataFromGame;
        }

        /// <summary>
        /// There is no try/catch here: an exception from Enqueue, or from DeQueueF1Data outside its
        /// per-packet catch, goes back to whatever raised the event.
        /// </summary>
        private void _connection_OnReciveDataFromGame(object sender, GameDataEventArgs e)
        {
            F1Queue.Enqueue(e.gameData);
            DeQueueF1Data();
        }

        /// <summary>
        /// Connected is set before the event fires, so handlers that read it see the new state.
        /// </summary>
        private void _connection_OnConnectStatusChanged(bool connected)
        {
            this.Connected = connected;
            this.OnConnectStatusChanged?.Invoke(connected);
        }

        /// <summary>
        /// Handlers are detached before the listener is closed so nothing it raises while closing
        /// reaches this object. A second call finds _connection null; the exception is caught and
        /// logged.
        /// </summary>
        public void DisconnectUDP()
        {
            try
            {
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

        /// <summary>
        /// Drains the queue in arrival order. Null entries are skipped, and each buffer is pinned
        /// with a GCHandle for as long as it is decoded; the handle is freed in finally whether
        /// decoding succeeds or throws.
        /// </summary>
        private void DeQueueF1Data()
        {
            while (F1Queue.Count != 0)
            {
                byte[] packetData = F1Queue.Dequeue();
                if (packetData!=null )
                {
                    GCHandle pinnedPacketHandle = GCHandle.Alloc(packetData, GCHandleType.Pinned);
                    try
                    {
                        // GetPacketType classifies the datagram; a type with no case below raises
                        // no event and the buffer is simply released.
                        switch (Codemasters.F1_2020.CodemastersToolkit.GetPacketType(packetData))
                        {
                            case Codemasters.F1_2020.PacketType.Motion:
                                {
                                    // Get the state object
                                    var packetMotion = new Codemasters.F1_2020.MotionPacket();
                                    // LoadBytes fills the new packet object from the raw bytes
                                    // before any subscriber sees it.
                                    packetMotion.LoadBytes(packetData);
                                    this.OnMotionDataReceive?.Invoke(packetMotion);
                                }

                                break;
                            case Codemasters.F1_2020.PacketType.Session:
                                {
                                    // Get the state object
                                    var packetSession = new Codemasters.F1_2020.SessionPacket();
                                    packetSession.LoadBytes(packetData);
                                    this.OnSessionDataReceive?.Invoke(packetSession);
                                }
                                break;
                            case Codemasters.F1_2020.PacketType.Lap:
                                {
                                    // Get the state object
                                    var packetLap = new Codemasters.F1_2020.LapPacket();
                                    packetLap.LoadBytes(packetData);
                                    this.OnLapDataReceive?.Invoke(packetLap);
                                }
                                break;
                            case Codemasters.F1_2020.PacketType.Participants:
                                {
                                    // Get the state object
                                    var packetParticipant = new Codemasters.F1_2020.ParticipantPacket();
                                    packetParticipant.LoadBytes(packetData);
                                    this.OnParticipantsDataReceive?.Invoke(packetParticipant);
                                }
                                break;
                            case Codemasters.F1_2020.PacketType.CarTelemetry:
                                {
                                    // Get the state object
                                    var packetCarTelemetry = new Codemasters.F1_2020.TelemetryPacket();
                                    packetCarTelemetry.LoadBytes(packetData);
                                    this.OnCarTelemetryDataReceive?.Invoke(packetCarTelemetry);
                                }

                                break;
                            // PlayerCarIndex picks the element of FieldCarStatusData that is
                            // raised; if it falls outside the array the exception is caught below
                            // and no event fires for this packet.
                            case Codemasters.F1_2020.PacketType.CarStatus:
                                {
                                    // Get the state object
                                    var packetStatus = new Codemasters.F1_2020.CarStatusPacket();
                                    packetStatus.LoadBytes(packetData);
                                    // Subscribers get the player car's record.
                                    this.OnCarStatusDataReceive?.Invoke(packetStatus.FieldCarStatusData[packetStatus.PlayerCarIndex]);
                                }
                                break;
                            case Codemasters.F1_2020.PacketType.FinalClassification:
                                {
                                    // Get the state object
                                    var packetFClassification = new Codemasters.F1_2020.FinalClassificationPacket();
                                    packetFClassification.LoadBytes(packetData);
                                    this.OnFinalClassificationDataReceive?.Invoke(packetFClassification);
                                }
                                break;
                            case Codemasters.F1_2020.PacketType.LobbyInfo:
                                {
                                    // Get the state object
                                    var packetLobbyInfo = new Codemasters.F1_2020.LobbyInfoPacket();
                                    packetLobbyInfo.LoadBytes(packetData);
                                    OnLobbyInfoDataReceive?.Invoke(packetLobbyInfo);
                                }
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Decode failures and exceptions thrown by any subscriber both land here;
                        // the packet is dropped and the loop continues with the next queued one.
                        IXLANO.Api.Log.writeLog("DeQueueF1Data", e, IXLANO.Api.Log.LogLeval.ERROR, true);

                        Console.WriteLine("Failed to receive F1 2020 packet.");
                    }
                    finally
                    {
                        // Runs on every path out of the try, so each pinned buffer is released
                        // even after a failed decode.
                        pinnedPacketHandle.Free();
                    }
                }
            }
        }
    }
}
