/*
 * Streams selected X-Plane datarefs over UDP and raises onDataReceived on the UI thread when a
 * value changes. A 3-second timer checks through WMI whether an X-Plane process is running. It
 * connects when a process is found and the status is DISCONNECTED, and tears the connection down
 * when the process is gone. connect sends an RREF request for each subscription from one socket,
 * using id = list index + 1, and listens on a second socket bound to the same local endpoint.
 * receiveCallback reads one datagram at a time, marks the link CONNECTED and passes it to
 * parseResponse, which maps ids back to subscriptions and posts changed values to invokeControl.
 * Socket and parse errors only set the status to DISCONNECTED, which lets a later timer tick
 * reconnect.
 */
using IXLANO.Api;
using IXLANO.UDP;
using System;
using System.Collections.Generic;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers;
using System.Windows.Forms;

namespace IXLANO.Games.XPlane
{
    public class XplaneConnection
    {

        /// <summary>
        /// Element count passed when subscribing the per-engine array refs.
        /// </summary>
        private const int maxEngines = 4;
        /// <summary>
        /// Element count passed when subscribing the per-tank array refs.
        /// </summary>
        private const int maxtanks = 6;

        /// <summary>
        /// Control whose thread runs the subscription callbacks through BeginInvoke; if its window
        /// handle does not exist, BeginInvoke throws and parseResponse turns that into
        /// DISCONNECTED.
        /// </summary>
        private readonly Control invokeControl;

        /// <summary>
        /// Built once in the constructor; its order fixes the id each ref is requested under, and
        /// parseResponse relies on the same order.
        /// </summary>
        private readonly List<RefDataSubscription> subscriptions;

        /// <summary>
        /// server receives the sim's replies and client sends the requests; both are replaced on
        /// each connect and disposed, but not nulled, by disconnect.
        /// </summary>
        private UdpClient server;
        private UdpClient client;
        private string ipAddress;
        private int portNumber;

        /// <summary>
        /// Drives the reconnect checks every 3000 ms until disconnect(true) stops and disposes it.
        /// </summary>
        System.Timers.Timer telemetryRetryTimer;

        /// <summary>
        /// Serializes the status checks of overlapping timer ticks; the receive path changes the
        /// status without taking it.
        /// </summary>
        private readonly object retryLock = new object();

        public event Action<RefDataSubscription, EffectType> onDataReceived;

        /// <summary>
        /// Written from both the timer thread and the socket callback thread.
        /// </summary>
        private ConnectionStatus connectionStatus { get; set; } = ConnectionStatus.DISCONNECTED;

        public XplaneConnection(Control invokeControl, string host, int port)
        {
            this.ipAddress = host;
            this.portNumber = port;
            this.telemetryRetryTimer = new System.Timers.Timer();
            this.telemetryRetryTimer.Interval = 3000;
            this.telemetryRetryTimer.Elapsed += new ElapsedEventHandler(this.telemetryRetryTimerElapsed);
            // The timer starts before invokeControl and subscriptions are assigned, but the first
            // tick comes only after the interval. The constructor never connects, so the first
            // attempt is made by that tick or by an explicit connect call.
            telemetryRetryTimer.Start();
            this.invokeControl = invokeControl;
            this.subscriptions = this.getRefDataContractList().getSubscriptions();
        }

        private void telemetryRetryTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                using ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE Name LIKE '%X-Plane.exe%'");

                using ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
                // A tick that overlaps a slow one waits here, then sees the status that one left.
                lock (this.retryLock)
                {
                    if (managementObjectCollection != null && managementObjectCollection.Count > 0)
                    {
                        // Reconnection happens only from DISCONNECTED; a link left CONNECTING
                        // because the sim never answered is not retried while the process keeps
                        // running.
                        if (this.connectionStatus == ConnectionStatus.DISCONNECTED && this.connectionStatus != ConnectionStatus.CONNECTING)
                        {
                            // Passes false so the timer survives. This disposes any sockets left
                            // from a previous attempt, and sends no unsubscribes because the
                            // status is DISCONNECTED.
                            this.disconnect(false);
                            this.connect(this.ipAddress, this.portNumber);
                        }
                    }
                    else if (this.connectionStatus != ConnectionStatus.DISCONNECTED)
                    {
                        // The process is gone: the sockets are closed, and unsubscribes are sent
                        // only if the status was CONNECTED.
                        this.disconnect(false);
                    }
                }
            }catch (Exception ex)
            {
                Log.writeLog("telemetryRetryTimerElapsed", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void changeStatus(ConnectionStatus status) {
            this.connectionStatus = status;
        }

        /// <summary>
        /// The status becomes CONNECTING first; any exception while creating or binding the sockets
        /// or starting to receive returns it to DISCONNECTED so the timer can retry.
        /// </summary>
        public void connect(string host, int port)
        {

            try
            {
                this.changeStatus(ConnectionStatus.CONNECTING);

                // Constructing with a host and port connects the socket to that default
                // destination, which also gives it a local address and port.
                this.client = new UdpClient(host, port);

                IPEndPoint localEndPoint = (IPEndPoint)this.client?.Client?.LocalEndPoint;

                if (localEndPoint != null)
                {
                    // The receive socket is bound to that same local endpoint. Receiving starts
                    // before the RREF requests are sent, so a receive is already pending when the
                    // first replies arrive.
                    this.server = new UdpClient(localEndPoint);
                    this.server?.BeginReceive(this.receiveCallback, null);

                    this.requestRefs(true);
                }



            }
            catch (Exception)
            {
                this.changeStatus(ConnectionStatus.DISCONNECTED);
            }
        }

        /// <summary>
        /// With the default stopRetry of true, the timer is stopped and disposed and no later
        /// reconnect happens; the timer path passes false.
        /// </summary>
        public void disconnect(bool stopRetry = true)
        {

            try
            {
                if (stopRetry)
                {
                    this.telemetryRetryTimer.Elapsed -= new ElapsedEventHandler(this.telemetryRetryTimerElapsed);
                    this.telemetryRetryTimer.Stop();
                    this.telemetryRetryTimer.Dispose();
                }

                // Unsubscribes are sent only while CONNECTED and before the client is disposed,
                // since sending needs the open socket.
                if (this.connectionStatus == ConnectionStatus.CONNECTED) {
                    this.requestRefs(false);
                }
                this.changeStatus(ConnectionStatus.DISCONNECTED);
                this.client?.Dispose();
                // The fields keep their disposed objects; a receive still pending on server ends
                // with an exception in receiveCallback, which just sets DISCONNECTED again.
                this.server?.Dispose();

            }
            catch (Exception)
            {
                this.changeStatus(ConnectionStatus.DISCONNECTED);
            }
        }

        /// <summary>
        /// Every subscription is sent with id index + 1 and a rate of 100 to subscribe or 0 to
        /// cancel; with three subscriptions the ids are 1, 2 and 3.
        /// </summary>
        private void requestRefs(bool subscribe) {

            for (int refIndex = 0; refIndex < this.subscriptions.Count; refIndex++)
            {
                this.sendRef(this.subscriptions[refIndex].getName(), refIndex + 1, subscribe ? 100 : 0);
            }
        }

        private void sendRef(string refName, int refId, int rate)
        {
            try
            {
                // The request is a fixed 413 bytes: 5 for the header, 4 for the rate, 4 for the id
                // and 400 for the name, with the zero-filled rest ending the name. A name longer
                // than 400 bytes makes Array.Copy throw, which sets DISCONNECTED.
                byte[] data = new byte[413];
                int pos = 0;

                void append(byte[] part)
                {
                    Array.Copy(part, 0, data, pos, part.Length);
                    pos += part.Length;
                }
                append(Encoding.ASCII.GetBytes("RREF\0"));
                // BitConverter writes the ints in the host's byte order; the rate fills bytes 5 to
                // 8, refId fills 9 to 12, and the name starts at byte 13.
                append(BitConverter.GetBytes(rate));
                append(BitConverter.GetBytes(refId));
                append(Encoding.ASCII.GetBytes(refName));
                // When client is null, the send is skipped without any error.
                this.client?.Send(data, data.Length);
            }
            catch (Exception)
            {
                // A failed send marks the link DISCONNECTED, so the next timer tick reconnects and
                // resends every request if the process is still running.
                this.changeStatus(ConnectionStatus.DISCONNECTED);
                return;
            }

        }

        private void receiveCallback(IAsyncResult ar)
        {
            byte[] buffer = null;

            try
            {
                IPEndPoint remoteEndPoint = null;
                if (this.server != null)
                {
                    buffer = this.server?.EndReceive(ar, ref remoteEndPoint);
                    if (buffer != null)
                    {
                        // CONNECTED is set only here, once a datagram has arrived, and before it is
                        // parsed, so a bad datagram or a disconnect meanwhile leaves DISCONNECTED.
                        // Until the sim answers, status stays CONNECTING and disconnect sends no
                        // unsubscribe requests.
                        this.changeStatus(ConnectionStatus.CONNECTED);

                        // parseResponse catches its own errors, so receiving is re-armed even
                        // after a rejected datagram, and the next datagram sets the status back
                        // from DISCONNECTED to CONNECTED.
                        this.parseResponse(buffer);
                        if (this.server != null)
                        {
                            // Only one receive is pending at a time, and each callback starts the
                            // next only after handling its datagram; an exception before this
                            // point ends the loop until a reconnect.
                            this.server?.BeginReceive(this.receiveCallback, null);
                        }
                    }
                }
            }
            catch (Exception)
            {
                this.changeStatus(ConnectionStatus.DISCONNECTED);
            }
        }
        private void parseResponse(byte[] buffer)
        {
            try
            {
                // A buffer shorter than 5 bytes throws here and is handled the same way as a wrong
                // header.
                string header = Encoding.ASCII.GetString(buffer, 0, 5);
                if (header != "RREF,")
                {
                    throw new Exception($"Wrong message header received: {header}");
                }

                // The body is a series of 8-byte records, each a 4-byte id followed by a 4-byte
                // float; a 21-byte datagram holds records at offsets 5 and 13. A trailing partial
                // record throws, after the earlier records have already been applied.
                for (int pos = 5; pos < buffer.Length; pos += 8)
                {
                    int refId = BitConverter.ToInt32(buffer, pos);
                    float value = BitConverter.ToSingle(buffer, pos + 4);
                    // Ids were sent as list index + 1 in requestRefs, so subtracting 1 maps back.
                    // An id outside the list throws and marks the connection disconnected.
                    var subscription = this.subscriptions[refId - 1];

                    // Only the first value and later changes are dispatched, and repeats are
                    // dropped; NaN never compares equal, so a NaN value is dispatched every time.
                    if (!subscription.AlreadyLoadedOnce || subscription.Value != value)
                    {
                        subscription.Value = value;
                        subscription.AlreadyLoadedOnce = true;

                        // The lambda captures the subscription, not the value, so Proc reads
                        // whatever Value holds when the UI thread runs it, which may be a newer
                        // value.
                        this.runSync(() =>
                            subscription.Contract.Proc(subscription)
                        );
                    }
                }
            }
            catch (Exception)
            {
                this.changeStatus(ConnectionStatus.DISCONNECTED);
            }
        }

        private void runSync(Action action)
        {
            // BeginInvoke queues the action on the control's thread and returns at once, so the
            // receive thread never waits for the handlers.
            this.invokeControl.BeginInvoke(action);
        }

        /// <summary>
        /// Registers each ref with a callback that raises onDataReceived tagged with an EffectType.
        /// The event is read only when a value arrives, so handlers attached after construction
        /// still receive values.
        /// </summary>
        private RefDataContractList getRefDataContractList()
        {
            var refDataContractList = new RefDataContractList();


            refDataContractList.subscribe("sim/flightmodel/position/indicated_airspeed", r => onDataReceived?.Invoke(r, EffectType.INDICATED_AIRSPEED));
            refDataContractList.subscribe("sim/flightmodel/position/vh_ind_fpm", r => onDataReceived?.Invoke(r, EffectType.VERTICAL_SPEED));
            refDataContractList.subscribe("sim/flightmodel/position/groundspeed", r => onDataReceived?.Invoke(r, EffectType.GROUND_SPEED));
            refDataContractList.subscribe("sim/flightmodel/misc/h_ind", r => onDataReceived?.Invoke(r, EffectType.ALTITUDE));
            refDataContractList.subscribe("sim/flightmodel2/position/pressure_altitude", r => onDataReceived?.Invoke(r, EffectType.PRESSURE_ALTITUDE));
            refDataContractList.subscribe("sim/cockpit2/gauges/indicators/radio_altimeter_height_ft_pilot", r => onDataReceived?.Invoke(r, EffectType.RADIO_ALTITUDE));
            refDataContractList.subscribe("sim/cockpit2/gauges/indicators/compass_heading_deg_mag", r => onDataReceived?.Invoke(r, EffectType.COMPASS_HEADING));
            refDataContractList.subscribe("sim/flightmodel2/position/true_psi", r => onDataReceived?.Invoke(r, EffectType.TRUE_HEADING));
            refDataContractList.subscribe("sim/flightmodel/position/magnetic_variation", r => onDataReceived?.Invoke(r, EffectType.MAGNETIC_VARIATION));
            refDataContractList.subscribe("sim/cockpit2/switches/auto_brake_level", r => onDataReceived?.Invoke(r, EffectType.AUTO_BRAKE_LEVEL));
            refDataContractList.subscribe("sim/flightmodel/controls/parkbrake", r => onDataReceived?.Invoke(r, EffectType.PARK_BRAKE));
            refDataContractList.subscribe("sim/cockpit2/gauges/indicators/wind_speed_kts", r => onDataReceived?.Invoke(r, EffectType.WIND_SPEED));
            refDataContractList.subscribe("sim/cockpit2/gauges/indicators/wind_heading_deg_mag", r => onDataReceived?.Invoke(r, EffectType.WIND_HEADING));
            refDataContractList.subscribe("sim/cockpit2/temperature/outside_air_temp_degc", r => onDataReceived?.Invoke(r, EffectType.OUTSIDE_AIR_TEMPERATURE));
            refDataContractList.subscribe("sim/cockpit/autopilot/autopilot_mode", r => onDataReceived?.Invoke(r, EffectType.AUTOPILOT_MODE));
            refDataContractList.subscribe("sim/cockpit/autopilot/heading_mag", r => onDataReceived?.Invoke(r, EffectType.AUTOPILOT_HEADING));
            refDataContractList.subscribe("sim/cockpit2/autopilot/autothrottle_enabled", r => onDataReceived?.Invoke(r, EffectType.AUTOTHROTTLE_ENABLED));
            refDataContractList.subscribe("sim/flightmodel/controls/flaprqst", r => onDataReceived?.Invoke(r, EffectType.FLAP_REQUEST));
            refDataContractList.subscribe("sim/flightmodel/controls/flaprat", r => onDataReceived?.Invoke(r, EffectType.FLAP_DEPLOY_RATIO));
            refDataContractList.subscribe("sim/cockpit2/switches/dump_fuel", r => onDataReceived?.Invoke(r, EffectType.FUEL_DUMP));
            refDataContractList.subscribe("sim/aircraft/weight/acf_m_fuel_tot", r => onDataReceived?.Invoke(r, EffectType.TOTAL_FUEL_WEIGHT));
            refDataContractList.subscribe("sim/aircraft/overflow/acf_num_tanks", r => onDataReceived?.Invoke(r, EffectType.NUMBER_OF_TANKS));
            // The third argument gives an element count for array refs: maxtanks (6) here,
            // maxEngines (4) for the engine refs and 3 for the gear and tire refs.
            refDataContractList.subscribe("sim/aircraft/overflow/acf_tank_rat", r => onDataReceived?.Invoke(r, EffectType.TANK_RATIOS), maxtanks);
            refDataContractList.subscribe("sim/cockpit2/fuel/fuel_quantity", r => onDataReceived?.Invoke(r, EffectType.FUEL_QUANTITY), maxtanks);
            refDataContractList.subscribe("sim/cockpit/switches/gear_handle_status", r => onDataReceived?.Invoke(r, EffectType.GEAR_HANDLE_STATUS));
            refDataContractList.subscribe("sim/flightmodel/movingparts/gear1def", r => onDataReceived?.Invoke(r, EffectType.GEAR_EXTENSION));
            refDataContractList.subscribe("sim/flightmodel2/gear/tire_part_brake", r => onDataReceived?.Invoke(r, EffectType.TIRE_BRAKE), 3);
            refDataContractList.subscribe("sim/cockpit/engine/APU_switch", r => onDataReceived?.Invoke(r, EffectType.APU_SWITCH));
            refDataContractList.subscribe("sim/cockpit/engine/APU_N1", r => onDataReceived?.Invoke(r, EffectType.APU_RPM));
            refDataContractList.subscribe("sim/flightmodel/controls/lsplrdef", r => onDataReceived?.Invoke(r, EffectType.LEFT_AILERON_DEFLECTION));
            refDataContractList.subscribe("sim/flightmodel/controls/rsplrdef", r => onDataReceived?.Invoke(r, EffectType.RIGHT_AILERON_DEFLECTION));
            refDataContractList.subscribe("sim/flightmodel/controls/sbrkrqst", r => onDataReceived?.Invoke(r, EffectType.SPEED_BRAKE_REQUEST));
            refDataContractList.subscribe("sim/flightmodel/controls/sbrkrat", r => onDataReceived?.Invoke(r, EffectType.SPEED_BRAKE_RATIO));
            refDataContractList.subscribe("sim/cockpit2/controls/elevator_trim", r => onDataReceived?.Invoke(r, EffectType.ELEVATOR_TRIM));
            refDataContractList.subscribe("sim/aircraft/engine/acf_num_engines", r => onDataReceived?.Invoke(r, EffectType.NUMBER_OF_ENGINES));
            refDataContractList.subscribe("sim/cockpit2/engine/actuators/throttle_ratio", r => onDataReceived?.Invoke(r, EffectType.ENGINE_THROTTLE_RATIO), maxEngines);
            refDataContractList.subscribe("sim/cockpit2/engine/indicators/N1_percent", r => onDataReceived?.Invoke(r, EffectType.ENGINE_N1_PERCENT), maxEngines);
            refDataContractList.subscribe("sim/cockpit2/engine/indicators/N2_percent", r => onDataReceived?.Invoke(r, EffectType.ENGINE_N2_PERCENT), maxEngines);
            refDataContractList.subscribe("sim/flightmodel/engine/ENGN_propmode", r => onDataReceived?.Invoke(r, EffectType.ENGINE_PROP_MODE), maxEngines);
            refDataContractList.subscribe("sim/flightmodel/controls/dist", r => onDataReceived?.Invoke(r, EffectType.TOTAL_DISTANCE_TRAVELED));
            refDataContractList.subscribe("sim/time/total_flight_time_sec", r => onDataReceived?.Invoke(r, EffectType.TOTAL_FLIGHT_TIME));
            refDataContractList.subscribe("sim/time/local_time_sec", r => onDataReceived?.Invoke(r, EffectType.LOCAL_TIME));
            refDataContractList.subscribe("sim/flightmodel2/position/true_theta", r => onDataReceived?.Invoke(r, EffectType.PITCH_ANGLE));
            refDataContractList.subscribe("sim/flightmodel/position/latitude", r => onDataReceived?.Invoke(r, EffectType.LATITUDE));
            refDataContractList.subscribe("sim/flightmodel/position/longitude", r => onDataReceived?.Invoke(r, EffectType.LONGITUDE));
            refDataContractList.subscribe("sim/flightmodel/forces/g_nrml", r => onDataReceived?.Invoke(r, EffectType.G_FORCE));
            refDataContractList.subscribe("sim/flightmodel/position/alpha", r => onDataReceived?.Invoke(r, EffectType.ANGLE_OF_ATTACK));
            refDataContractList.subscribe("sim/flightmodel/failures/onground_any", r => onDataReceived?.Invoke(r, EffectType.ON_GROUND_FAILURE_ALL));
            refDataContractList.subscribe("sim/flightmodel/ground/surface_texture_type", r => onDataReceived?.Invoke(r, EffectType.GROUND_TEXTURE_TYPE));
            refDataContractList.subscribe("sim/flightmodel2/gear/tire_vertical_deflection_mtr", r => onDataReceived?.Invoke(r, EffectType.TIRE_VERTICAL_DEFLECTION), 3);
            refDataContractList.subscribe("sim/flightmodel2/gear/tire_force_normal_kg", r => onDataReceived?.Invoke(r, EffectType.TIRE_NORMAL_FORCE), 3);
            refDataContractList.subscribe("sim/flightmodel2/gear/gear_vertical_speed", r => onDataReceived?.Invoke(r, EffectType.GEAR_VERTICAL_SPEED), 3);
            refDataContractList.subscribe("sim/flightmodel2/gear/on_ground", r => onDataReceived?.Invoke(r, EffectType.GEAR_ON_GROUND), 3);
            refDataContractList.subscribe("sim/flightmodel2/gear/tire_speed_actual", r => onDataReceived?.Invoke(r, EffectType.TIRE_GROUND_SPEED), 3);
            return refDataContractList;
        }


    }
}
