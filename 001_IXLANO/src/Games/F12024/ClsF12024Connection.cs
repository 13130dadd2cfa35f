/*
 * Receives F1 game datagrams over UDP and raises typed events for car telemetry, motion and
 * MotionEx. Each datagram from UdpGameConnection is queued and drained immediately. F1_2024Toolkit
 * gives the packet type, and the byte length chooses the layout: telemetry is 2024 or 2021, motion
 * is 2023 or 2021, and MotionEx is 2024 or 2023. Every event call carries one parsed object and
 * null for the other argument. Connection status changes only update the Connected property and
 * raise no event.
 */
using F1_2024;
using System;
using System.Net.Sockets;
using IXLANO.Api;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IXLANO.Games.F12024
{
    class ClsF12024Connection
    {
        // Track disposal state to call Dispose() only once.
        bool isDisposed = false;

        /// <summary>
        /// Assigned in the constructor and set to null by DisconnectUDP. Dispose(bool) relies on
        /// that null to skip a second disconnect.
        /// </summary>
        UdpGameConnection _connection;
        /// <summary>
        /// Holds raw datagrams between the receive handler and DeQueueF1Data, which removes them in
        /// arrival order.
        /// </summary>
        Queue<byte[]> F1Queue = new Queue<byte[]>();

        /// <summary>
        /// A repeated call does no further work, since the first one leaves _connection null.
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
        /// Exactly one argument is non-null per call: the 2024 packet for 1352 bytes, or the 2021
        /// packet for 1347 bytes.
        /// </summary>
        public delegate void CarTelemetryDataReceive(F1_2024.TelemetryPacket packet, Codemasters.F1_2021.TelemetryPacket packet21);
        public event CarTelemetryDataReceive OnCarTelemetryDataReceive;
        /// <summary>
        /// Exactly one argument is non-null per call: the 2024 object for 237 bytes, or the 2023
        /// object for 217 bytes.
        /// </summary>
        public delegate void MotionExDataReceive(F1_2024.MotionEx packet,F1_2023.MotionEx packet23);
        public event MotionExDataReceive OnMotionExDataReceive;
        /// <summary>
        /// 1349 bytes fills packet23 with the 2023 layout, and 1464 bytes fills packet21 with the
        /// 2021 layout. The other argument is always null.
        /// </summary>
        public delegate void MotionDataReceive(F1_2023.MotionPacket packet23, Codemasters.F1_2021.MotionPacket packet21);
        public event MotionDataReceive OnMotionDataReceive;

        /// <summary>
        /// Updated from the UDP connection's status event and false until the first one arrives.
        /// </summary>
        public bool Connected { get; private set; }
        public delegate void ConnectStatusChangeDelegate(bool connected);

        private Object _Lock = new Object();
        /// <summary>
        /// When the UDP connection cannot be created, the exception is logged and _connection stays
        /// null, so the instance exists but never raises events.
        /// </summary>
        public ClsF12024Connection(int PortNo)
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
                Log.writeLog("ClsF12024Connection", ex, Log.LogLeval.ERROR);
            }
        }

        /// <summary>
        /// Only records the status. Callers must poll Connected, because no event is forwarded.
        /// </summary>
        private void _connection_OnConnectStatusChanged(bool connected)
        {
            Connected = connected;
        }

        /// <summary>
        /// Called for each datagram. Parsing and subscriber callbacks then run synchronously on the
        /// thread that raised this event.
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
        /// The handlers are removed before the close, so no further datagrams reach DeQueueF1Data.
        /// A second call throws on the null _connection, and that exception is caught and logged.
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
        /// Drains every queued datagram. Null entries, NoFound types, unhandled types and
        /// unexpected lengths are dropped silently.
        /// </summary>
        void DeQueueF1Data()
        {
            while (F1Queue.Count != 0)
            {
                byte[] bytes = F1Queue.Dequeue();
                if (bytes != null)
                {
                    // The finally block releases the pin whether parsing succeeds or throws.
                    GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                        try
                        {
                            {
                                PacketType packetType = F1_2024Toolkit.GetPacketType(bytes);

                                if (packetType != PacketType.NoFound)
                                {
                                    switch (packetType)
                                    {
                                        case PacketType.CarTelemetry:
                                            // Example: a 1347-byte CarTelemetry datagram skips
                                            // this branch, matches the next check, and is raised
                                            // as the 2021 packet with null as the first argument.
                                            if (bytes.Length == 1352)//2024
                                        {
                                            F1_2024.TelemetryPacket packet = new F1_2024.TelemetryPacket();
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
                                        case PacketType.Motion:
                                            // Motion packets use the 2023 layout here, not a 2024
                                            // one, and lengths other than 1349 and 1464 raise
                                            // nothing.
                                            if (bytes.Length == 1349)//2023
                                            {
                                                var packet = new F1_2023.MotionPacket();
                                                packet.LoadBytes(bytes);
                                                OnMotionDataReceive?.Invoke(packet,null);
                                            }
                                            if (bytes.Length == 1464)//2021
                                            {
                                                Codemasters.F1_2021.MotionPacket packet21 = new Codemasters.F1_2021.MotionPacket();
                                                packet21.LoadBytes(bytes);
                                                OnMotionDataReceive?.Invoke(null,packet21);
                                            }
                                            break;

                                        case PacketType.MotionEx:
                                        // The byte length separates the layouts: 237 bytes is
                                        // parsed as F1_2024.MotionEx and 217 bytes as
                                        // F1_2023.MotionEx, and any other length is ignored.
                                        if(bytes.Length == 237)
                                        {
                                            var motionExPacket = new F1_2024.MotionEx();
                                            motionExPacket.LoadBytes(bytes);
                                            OnMotionExDataReceive?.Invoke(motionExPacket,null);
                                        }
                                        if (bytes.Length == 217)
                                        {
                                            var motionExPacket = new F1_2023.MotionEx();
                                            motionExPacket.LoadBytes(bytes);
                                            OnMotionExDataReceive?.Invoke(null, motionExPacket);
                                        }
                                        break;
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failure while parsing or inside a subscriber is logged, and
                            // processing moves on to the next datagram in the queue.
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
