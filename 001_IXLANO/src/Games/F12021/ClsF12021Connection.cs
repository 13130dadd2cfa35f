/*
 * Receives UDP telemetry through a UdpGameConnection and republishes each datagram as a decoded
 * Codemasters.F1_2021 packet object on one event per packet type. The receive handler queues each
 * datagram and immediately calls DeQueueF1Data, which empties the queue, classifies each buffer
 * with CodemastersToolkit.GetPacketType, loads it into the matching packet class and raises that
 * type's event. CarDamage and SessionHistory packets are recognised but raise nothing. Listener
 * status is copied into Connected before OnConnectStatusChanged fires, and DisconnectUDP or
 * Dispose detaches both handlers and releases the listener.
 */
using Codemasters.F1_2021;
using IXLANO.Api;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;

namespace IXLANO.Games.F12021
{
    internal class ClsF12021Connection : IDisposable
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
        public delegate void ParticipantsDataReceive(ParticipantPacket packet);
        public delegate void MotionDataReceive(MotionPacket packet);
        public delegate void LobbyInfoDataReceive(LobbyInfoPacket packet);
        public delegate void LapDataReceive(LapPacket packet);
        public delegate void FinalClassificationDataReceive(FinalClassificationPacket packet);
        /// <summary>
        /// This is the delegate type of the OnConnectStatusChanged event.
        /// </summary>
        public delegate void ConnectStatusChanged(bool connected);
        public delegate void CarTelemetryDataReceive(TelemetryPacket packet);
        public delegate void SessionDataReceive(SessionPacket packet);

        #region public properties

        /// <summary>
        /// Returns whether we are connected to the game
        /// </summary>
        public bool Connected { get; private set; }

        #endregion

        #endregion
        #region private members, types

        /// <summary>
        /// Class members
        /// </summary>

        private UdpGameConnection _connection;

        /// <summary>
        /// Raw datagrams waiting for DeQueueF1Data; the receive handler adds one and drains all of
        /// them before returning.
        /// </summary>
        private Queue<byte[]> F1Queue;

        #endregion

        #region Events

        /// <summary>
        /// Called when new data is received
        /// </summary>
        public event CarTelemetryDataReceive OnCarTelemetryDataReceive;

        public event ParticipantsDataReceive OnParticipantsDataReceive;

        public event MotionDataReceive OnMotionDataReceive;

        public event LobbyInfoDataReceive OnLobbyInfoDataReceive;

        public event LapDataReceive OnLapDataReceive;

        public event FinalClassificationDataReceive OnFinalClassificationDataReceive;

        /// <summary>
        /// Called when the connection status changes
        /// </summary>
        public event ConnectStatusChanged OnConnectStatusChanged;
        public event SessionDataReceive OnSessionDataReceive;
        #endregion
        /// <summary>
        /// If creating the listener throws, the error is logged and the object is still
        /// constructed, with _connection and F1Queue left null.
        /// </summary>
        public ClsF12021Connection(int PortNo)
        {
            try
            {
                _connection = new UdpGameConnection(PortNo);
                _connection.OnReciveDataFromGame += _connection_OnReciveDataFromGame;
                _connection.OnConnectStatusChanged += _connection_OnConnectStatusChanged;

                F1Queue = new Queue<byte[]>();
            }
            catch (Exception ex)
            {
                Log.writeLog("ClsF12021Connection", ex, Log.LogLeval.ERROR, true);
            }
        }
        public static float CurrentGear = 0;
        private object _Lock = new object();

        /// <summary>
        /// Connected is set before the event fires, so handlers that read it see the new state.
        /// </summary>
        private void _connection_OnConnectStatusChanged(bool connected)
        {
            this.Connected = connected;
            this.OnConnectStatusChanged?.Invoke(connected);
        }

        /// <summary>
        /// Enqueue and the whole drain run inside this try, so an exception escaping
        /// DeQueueF1Data's per-packet catch is logged here rather than returned to the listener.
        /// </summary>
        private void _connection_OnReciveDataFromGame(object sender, GameDataEventArgs e)
        {
            try
            {
                F1Queue.Enqueue(e.gameData);
                DeQueueF1Data();
            }
            catch (Exception ex) { Api.Log.writeLog("_connection_OnReciveDataFromGame", ex, Api.Log.LogLeval.ERROR, true); }

        }

        /// <summary>
        /// Detaching first means nothing the listener raises while closing reaches this object. On
        /// a second call _connection is null; the exception is caught and logged.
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
        /// Processes queued buffers oldest first until the queue is empty, skipping nulls; each
        /// buffer stays pinned through decoding and its handle is freed in finally.
        /// </summary>
        private void DeQueueF1Data()
        {
            while (F1Queue.Count != 0)
            {
                byte[] packetData = F1Queue.Dequeue();

                if (packetData != null)
                {
                    // Pinning stops the garbage collector from moving the byte array while it is
                    // decoded.
                    GCHandle pinnedPacketHandle = GCHandle.Alloc(packetData, GCHandleType.Pinned);
                    try
                    {
                        // Each case builds a new packet object, fills it from the bytes with
                        // LoadBytes and passes it to its event, so subscribers receive a separate
                        // object per datagram.
                        switch (CodemastersToolkit.GetPacketType(packetData))
                        {
                            case PacketType.Motion:
                                {
                                    // Get the state object
#pragma warning disable IDE0017
                                    var packet = new MotionPacket();
#pragma warning restore IDE0017
                                    packet.LoadBytes(packetData);
                                    // Subscribers run synchronously inside this call, before the
                                    // next queued datagram is decoded.
                                    this.OnMotionDataReceive?.Invoke(packet);
                                }

                                break;
                            case PacketType.Session:
                                {
                                    // Get the state object
#pragma warning disable IDE0017
                                    var packet = new SessionPacket();
#pragma warning restore IDE0017
                                    packet.LoadBytes(packetData);
                                    this.OnSessionDataReceive?.Invoke(packet);
                                }
                                break;
                            case PacketType.Lap:
                                {
                                    // Get the state object
#pragma warning disable IDE0017
                                    var packet = new LapPacket();
#pragma warning restore IDE0017
                                    packet.LoadBytes(packetData);
                                    this.OnLapDataReceive?.Invoke(packet);
                                }
                                break;
                            case PacketType.Participants:
                                {
                                    // Get the state object
#pragma warning disable IDE0017
                                    var packet = new ParticipantPacket();
#pragma warning restore IDE0017
                                    packet.LoadBytes(packetData);
                                    this.OnParticipantsDataReceive?.Invoke(packet);
                                }
                                break;
                            case PacketType.CarTelemetry:
                                {
                                    // Get the state object
#pragma warning disable IDE0017
                                    var packet = new TelemetryPacket();
#pragma warning restore IDE0017
                                    packet.LoadBytes(packetData);

                                    this.OnCarTelemetryDataReceive?.Invoke(packet);
                                }

                                break;
                            case PacketType.FinalClassification:
                                {
                                    // Get the state object
#pragma warning disable IDE0017
                                    var packet = new FinalClassificationPacket();
#pragma warning restore IDE0017
                                    packet.LoadBytes(packetData);
                                    this.OnFinalClassificationDataReceive?.Invoke(packet);
                                }
                                break;
                            case PacketType.LobbyInfo:
                                {
                                    // Get the state object
#pragma warning disable IDE0017
                                    var packet = new LobbyInfoPacket();
#pragma warning restore IDE0017
                                    packet.LoadBytes(packetData);
                                    this.OnLobbyInfoDataReceive?.Invoke(packet);
                                }

                                break;
                            // CarDamage and SessionHistory are matched but raise no event; a type
                            // with no case here also passes through without one.
                            case PacketType.CarDamage:
                                break;
                            case PacketType.SessionHistory:
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Covers decode errors and exceptions thrown by subscribers; the failing
                        // packet is dropped and the loop goes on to the next one.
                        IXLANO.Api.Log.writeLog("DeQueueF1Data", e, IXLANO.Api.Log.LogLeval.ERROR, true);
                        Console.WriteLine("Failed to receive F1 2020 packet.");
                    }
                    finally
                    {
                        // Runs on every exit from the try, so the pinned handle is released even
                        // when decoding fails.
                        pinnedPacketHandle.Free();
                    }
                }
            }
        }
    }
}
