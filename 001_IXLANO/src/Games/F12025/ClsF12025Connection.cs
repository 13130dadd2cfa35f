/*
 * Receives F1 game datagrams over UDP and raises typed events parsed with the F1_2025 packet
 * classes. Each datagram from UdpGameConnection is queued and drained at once, and F1_2025Toolkit
 * classifies it. Car telemetry and motion are accepted only at a single length each. MotionEx
 * accepts three lengths, mapped to the 2025, 2024 and 2023 layouts, and the event gets the parsed
 * object in the matching argument with null in the others. Status changes only update Connected.
 */
using System;
using System.Net.Sockets;
using IXLANO.Api;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using F1_2025.Packets;
using F1_2025;
using F1_2025.Enums;

namespace IXLANO.Games.F12025
{
    class ClsF12025Connection
    {
        // Track disposal state to call Dispose() only once.
        bool isDisposed = false;

        /// <summary>
        /// Non-null from a successful construction until DisconnectUDP clears it. Dispose checks it
        /// before disconnecting.
        /// </summary>
        UdpGameConnection _connection;
        /// <summary>
        /// Datagrams wait here between the receive handler and DeQueueF1Data, which consumes them
        /// in arrival order.
        /// </summary>
        Queue<byte[]> F1Queue = new Queue<byte[]>();

        /// <summary>
        /// Safe to call repeatedly in effect, because Dispose(bool) skips the disconnect once
        /// _connection is null.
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

        public delegate void CarTelemetryDataReceive(TelemetryPacket packet);
        public event CarTelemetryDataReceive OnCarTelemetryDataReceive;
        /// <summary>
        /// Exactly one argument is non-null per call, chosen by length: 273 bytes for the 2025
        /// packet, 237 bytes for 2024, and 217 bytes for 2023.
        /// </summary>
        public delegate void MotionExDataReceive(MotionExPacket packet,F1_2024.MotionEx packet24, F1_2023.MotionEx packet23);
        public event MotionExDataReceive OnMotionExDataReceive;
        public delegate void MotionDataReceive(MotionPacket packet);
        public event MotionDataReceive OnMotionDataReceive;

        public bool Connected { get; private set; }
        public delegate void ConnectStatusChangeDelegate(bool connected);

        private Object _Lock = new Object();
        /// <summary>
        /// A failure to open the port is logged, not thrown, which leaves _connection null and the
        /// instance silent.
        /// </summary>
        public ClsF12025Connection(int PortNo)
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
                Log.writeLog("ClsF12025Connection", ex, Log.LogLeval.ERROR);
            }
        }

        private void _connection_OnConnectStatusChanged(bool connected)
        {
            Connected = connected;
        }

        /// <summary>
        /// Queues the payload and then drains the queue on the calling thread, so subscriber
        /// callbacks run before this handler returns.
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
        /// Unsubscribes first so that no callback arrives while closing. Calling this when
        /// _connection is already null produces an exception that is caught and logged.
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
        /// Handles three packet types. Anything else, including NoFound, null entries or unmatched
        /// lengths, is consumed from the queue without raising an event.
        /// </summary>
        void DeQueueF1Data()
        {
            while (F1Queue.Count != 0)
            {
                byte[] bytes = F1Queue.Dequeue();
                if (bytes != null)
                {
                    // The handle is freed in finally, so the array does not stay pinned after a
                    // parse or subscriber error.
                    GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                    try
                    {
                        {
                            PacketType packetType = F1_2025Toolkit.GetPacketType(bytes);

                            if (packetType != PacketType.NoFound)
                            {
                                switch (packetType)
                                {
                                    case PacketType.CarTelemetry:
                                        // Unlike the earlier connections, there is no fallback
                                        // layout here: a CarTelemetry datagram of any other length
                                        // is dropped.
                                        if (bytes.Length == 1352)//2025
                                        {
                                            var packet = new TelemetryPacket();
                                            packet.LoadBytes(bytes);
                                            OnCarTelemetryDataReceive?.Invoke(packet);
                                        }
                                        break;

                                    case PacketType.Motion:
                                        if (bytes.Length == 1349)//2025
                                        {
                                            var packet = new MotionPacket();
                                            packet.LoadBytes(bytes);
                                            OnMotionDataReceive?.Invoke(packet);
                                        }
                                        break;

                                    case PacketType.MotionEx:
                                        // The lengths are distinct, so at most one branch runs.
                                        // For example, a 237-byte datagram is parsed as
                                        // F1_2024.MotionEx and raised as (null, packet, null).
                                        if(bytes.Length == 273)//2025
                                        {
                                            var motionExPacket = new MotionExPacket();
                                            motionExPacket.LoadBytes(bytes);
                                            OnMotionExDataReceive?.Invoke(motionExPacket,null,null);
                                        }
                                        if(bytes.Length == 237)//2024
                                        {
                                            var motionExPacket = new F1_2024.MotionEx();
                                            motionExPacket.LoadBytes(bytes);
                                            OnMotionExDataReceive?.Invoke(null,motionExPacket, null);
                                        }
                                        if (bytes.Length == 217)//2023
                                        {
                                            var motionExPacket = new F1_2023.MotionEx();
                                            motionExPacket.LoadBytes(bytes);
                                            OnMotionExDataReceive?.Invoke(null,null, motionExPacket);
                                        }
                                        break;
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and the while loop goes on with the next
                        // datagram, so one bad packet does not stop the rest of the queue.
                        Log.writeLog("DeQueueF1Data", ex, Log.LogLeval.ERROR);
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
