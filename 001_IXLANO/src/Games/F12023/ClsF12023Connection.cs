/*
 * Receives F1 game datagrams over UDP and turns them into typed packet events. The constructor
 * opens a UdpGameConnection on the given port and subscribes to its data and status events. Each
 * datagram is queued and the queue is drained at once. There, the packet type from F1_2023Toolkit
 * and the exact byte length choose between the 2023 and 2021 layouts for motion and car telemetry,
 * while MotionEx is parsed with the 2023 layout. Subscribers receive the parsed object in one
 * argument and null in the other. DisconnectUDP, or Dispose, detaches the handlers and closes the
 * connection.
 */
using F1_2023;
using System;
using System.Net.Sockets;
using IXLANO.Api;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IXLANO.Games.F12023
{
    class ClsF12023Connection : IDisposable
    {
        // Track disposal state to call Dispose() only once.
        bool isDisposed = false;

        public static float CurrentGear = 0;
        /// <summary>
        /// Set by the constructor and cleared by DisconnectUDP. It is null after a disconnect or
        /// when construction failed, and Dispose tests it to avoid disconnecting twice.
        /// </summary>
        UdpGameConnection _connection;
        /// <summary>
        /// First-in, first-out store of raw datagrams. Only DeQueueF1Data removes entries, in
        /// arrival order.
        /// </summary>
        Queue<byte[]> F1Queue = new Queue<byte[]>();

        /// <summary>
        /// Calling this twice does nothing more the second time, because the first call leaves
        /// _connection null and Dispose(bool) then skips DisconnectUDP.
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
        /// Exactly one argument is non-null per call: the first for a 1352-byte 2023 packet, the
        /// second for a 1347-byte 2021 packet.
        /// </summary>
        public delegate void CarTelemetryDataReceive(F1_2023.TelemetryPacket packet, Codemasters.F1_2021.TelemetryPacket packet21);
        public event CarTelemetryDataReceive OnCarTelemetryDataReceive;
        public delegate void ParticipantsDataReceive(F1_2023.ParticipantPacket packet);
        public event ParticipantsDataReceive OnParticipantsDataReceive;
        /// <summary>
        /// Exactly one argument is non-null per call: the first for a 1349-byte 2023 packet, the
        /// second for a 1464-byte 2021 packet.
        /// </summary>
        public delegate void MotionDataReceive(F1_2023.MotionPacket packet, Codemasters.F1_2021.MotionPacket packet21);
        public event MotionDataReceive OnMotionDataReceive;
        public delegate void LobbyInfoDataReceive(F1_2023.LobbyInfoPacket packet);

        public event LobbyInfoDataReceive OnLobbyInfoDataReceive;
        public delegate void LapDataReceive(F1_2023.LapPacket packet);
        public event LapDataReceive OnLapDataReceive;
        public delegate void FinalClassificationDataReceive(F1_2023.FinalClassificationPacket packet);
        public event FinalClassificationDataReceive OnFinalClassificationDataReceive;
        public delegate void ConnectStatusChanged(bool connected);
        public event ConnectStatusChanged OnConnectStatusChanged;

        /// <summary>
        /// Mirrors the last status reported by the UDP connection, and is false until the first
        /// status event.
        /// </summary>
        public bool Connected { get; private set; }
        public delegate void ConnectStatusChangeDelegate(bool connected);
        public delegate void SessionDataReceive(F1_2023.SessionPacket packet);
        public event SessionDataReceive OnSessionDataReceive;
        public delegate void MotionExDataReceive(F1_2023.MotionEx packet);
        public event MotionExDataReceive OnMotionExDataReceive;

        private Object _Lock = new Object();
        /// <summary>
        /// If opening the port throws, the error is logged and the object is still created with
        /// _connection null, so no data events are raised and Connected stays false.
        /// </summary>
        public ClsF12023Connection(int PortNo)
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
                Log.writeLog("ClsF12023Connection", ex, Log.LogLeval.ERROR);
            }
        }

        /// <summary>
        /// The status is stored before OnConnectStatusChanged is raised, so handlers that read
        /// Connected see the new value.
        /// </summary>
        private void _connection_OnConnectStatusChanged(bool connected)
        {
            Connected = connected;
            OnConnectStatusChanged?.Invoke(connected);
        }

        /// <summary>
        /// Runs for each datagram. Because the queue is drained synchronously, parsing and every
        /// subscriber callback run on the thread that raised the receive event.
        /// </summary>
        private void _connection_OnReciveDataFromGame(object sender, GameDataEventArgs e)
        {
            try
            {
                F1Queue.Enqueue(e.gameData);

                DeQueueF1Data();

            }
            catch (Exception ex)
            {
                Log.writeLog("_connection_OnReciveDataFromGame", ex, Log.LogLeval.ERROR);
            }
        }

        /// <summary>
        /// Both handlers are detached before the socket is closed, so no callback reaches this
        /// object during or after the close. When _connection is already null, the resulting
        /// exception is caught and logged instead of propagating.
        /// </summary>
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
                Log.writeLog("DisconnectUDP", ex, Log.LogLeval.ERROR);
            }
        }

        /// <summary>
        /// Null entries are skipped. A datagram is dropped without an event when its type is
        /// NoFound, when its type is not one of the three handled cases, or when its length matches
        /// none of the checked sizes.
        /// </summary>
        void DeQueueF1Data()
        {
            while (F1Queue.Count != 0)
            {
                byte[] bytes = F1Queue.Dequeue();
                if (bytes != null)
                {
                    // The array is pinned only while it is parsed. The finally block frees the
                    // handle even if parsing or a subscriber throws.
                    GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                        try
                        {
                            {
                                PacketType packetType = F1_2023Toolkit.GetPacketType(bytes);

                                if (packetType != PacketType.NoFound)
                                {
                                    switch (packetType)
                                    {
                                        case PacketType.Motion:
                                            // The length picks the layout. For example, a
                                            // 1464-byte Motion datagram fails this check, is
                                            // parsed as the 2021 MotionPacket, and is raised with
                                            // null as the 2023 argument. Any other length raises
                                            // nothing.
                                            if (bytes.Length == 1349) //2023
                                        {
                                            var packet = new F1_2023.MotionPacket();
                                            packet.LoadBytes(bytes);
                                            OnMotionDataReceive?.Invoke(packet, null);
                                        }
                                            if (bytes.Length == 1464)//2021
                                        {
                                            Codemasters.F1_2021.MotionPacket packet21 = new Codemasters.F1_2021.MotionPacket();
                                            packet21.LoadBytes(bytes);
                                            OnMotionDataReceive?.Invoke(null, packet21);
                                        }
                                   
                                        break;


                                        case PacketType.CarTelemetry:
                                            // The two sizes differ, so at most one of these
                                            // branches runs for a given datagram.
                                            if (bytes.Length == 1352) //2023
                                        {
                                            var packet = new F1_2023.TelemetryPacket();
                                            packet.LoadBytes(bytes);
                                            OnCarTelemetryDataReceive?.Invoke(packet,null);
                                        }

                                            if (bytes.Length == 1347) //2021
                                        {
                                            Codemasters.F1_2021.TelemetryPacket packet21 = new Codemasters.F1_2021.TelemetryPacket();
                                            packet21.LoadBytes(bytes);
                                            OnCarTelemetryDataReceive?.Invoke(null, packet21);
                                        }
                                        break;

                                        // MotionEx has no length check here and is always parsed
                                        // with the 2023 layout.
                                        case PacketType.MotionEx:
                                        var motionExPacket = new F1_2023.MotionEx();
                                        motionExPacket.LoadBytes(bytes);
                                        OnMotionExDataReceive?.Invoke(motionExPacket);
                                        break;
                                }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // An exception from parsing or from any subscriber is logged here, and
                            // the while loop then continues with the next queued datagram.
                            Log.writeLog("DeQueueF1Data", ex, Log.LogLeval.ERROR);
                            Console.WriteLine("Failed to receive F1 2020 packet.");
                        }

                        finally
                    {
                        // Free the handle
                        handle.Free();
                    }
                }
        }
    }
}
}
