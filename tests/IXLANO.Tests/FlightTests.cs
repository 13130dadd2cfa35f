using BRIVODOR.Properties;
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Games.DCS;
using IXLANO.Games.IL_2_Sturmovik;
using IXLANO.Games.IL_2_Sturmovik.Events;
using IXLANO.Games.IL_2_Sturmovik.Motion;
using IXLANO.Games.IL_2_Sturmovik.State;
using IXLANO.Games.MSFS2020;
using IXLANO.Games.WarThunder;
using IXLANO.Games.XPlane;
using Microsoft.FlightSimulator.SimConnect;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// The flight games: each test plays the game's side itself (datagrams in the game's format,
    /// its local web API, its install folder) on 127.0.0.1 and in temporary folders.
    /// </summary>
    public class FlightTests
    {
        /// <summary>
        /// Binding to port 0 lets the OS choose an unused loopback port. The probe is disposed
        /// before the port is returned, so the connection under test can bind it.
        /// </summary>
        static int freePort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        /// <summary>
        /// All datagrams go out from one client, in order, from an ephemeral source port, to the
        /// loopback port given.
        /// </summary>
        static void send(int port, params byte[][] datagrams)
        {
            using (var client = new UdpClient())
                foreach (byte[] d in datagrams)
                    client.Send(d, d.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <summary>
        /// Waits up to 5 s for the next raised item and fails with "nothing raised" on timeout.
        /// Assert.IsType then requires that exact type, not a derived one, and returns the item
        /// cast to it.
        /// </summary>
        static T next<T>(BlockingCollection<object> raised)
        {
            Assert.True(raised.TryTake(out object item, 5000), "nothing raised");
            return Assert.IsType<T>(item);
        }

        /// <summary>
        /// The GUID in "N" format (32 hex digits, no hyphens) keeps parallel or repeated runs
        /// apart. The folder is created here, and callers delete it recursively in their finally
        /// blocks.
        /// </summary>
        static string tempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ixlano-flight-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The distinct (duration, amplitude) pulses, whatever the motors.</summary>
        static List<(uint, uint)> pulses(List<(int motor, uint duration, uint amplitude)> queued)
        {
            // Drops the motor, removes duplicates and sorts by duration, then amplitude. A 16 ms
            // pulse queued on both rear motors therefore counts once: [(RR,16,a),(RL,16,a)]
            // becomes [(16,a)].
            return queued.Select(p => (p.duration, p.amplitude)).Distinct().OrderBy(p => p).ToList();
        }

        static List<int> motors(List<(int motor, uint duration, uint amplitude)> queued)
        {
            // Distinct and sorted, so it can be compared with seatMotors or rearMotors whatever
            // order the pulses were queued in.
            return queued.Select(p => p.motor).Distinct().OrderBy(m => m).ToList();
        }

        /// <summary>
        /// Sorted as ints, the same way motors() sorts, so Assert.Equal compares the sets rather
        /// than the enum order.
        /// </summary>
        static readonly List<int> seatMotors = new[] { SeatMotors.SeatFR, SeatMotors.SeatFL, SeatMotors.SeatRR, SeatMotors.SeatRL }.Select(m => (int)m).OrderBy(m => m).ToList();

        static readonly List<int> rearMotors = new[] { SeatMotors.SeatRR, SeatMotors.SeatRL }.Select(m => (int)m).OrderBy(m => m).ToList();

        /// <summary>
        /// A struct handed to SimConnect.supplySimObjectData is delivered through MSFSConnection's
        /// receiveMSFSData event, with no simulator running.
        /// </summary>
        [Fact]
        public void MsfsFramesReachTheEffects()
        {
            using (var pad = new Pad(GameList.MICROSOFT_FLIGHT_SIMULATOR, Effects.G_FORCE))
            {
                // As GameViewModel.connectMSFS joins them.
                var connection = new MSFSConnection();
                // Only the forwarding handler is attached. The frame's parsed fields are not read
                // back, only the pulses it causes.
                connection.receiveMSFSData += (sender, e) => pad.Effects.telemetryDataMSFS(e);
                try
                {
                    // -4 g in the air: |g| * 25 = 100 on the rear motors.
                    SimConnect.supplySimObjectData(new MSFSConnection.StructData { NumberOfEngines = 2, AirspeedTrueInKnot = 150, GForce = -4 });
                    // played returns the queued pulses as (motor, duration, amplitude) triples.
                    // One distinct pair is expected, however many motors it was queued on.
                    var queued = pad.played(2);
                    Assert.Equal(new List<(uint, uint)> { (16, Pad.full(100)) }, pulses(queued));
                    Assert.Equal(rearMotors, motors(queued));
                }
                finally
                {
                    // Both timers are also switched off, so neither the data poll nor the
                    // reconnect attempt fires after the test has ended.
                    connection.closeConnection();
                    connection.receiveDataTimer.Enabled = false;
                    connection.reconnectTimer.Enabled = false;
                }
            }
        }

        /// <summary>
        /// A DCS export line is sent to DCSConnection.port. Then each parsed field and the G-force
        /// pulse it triggers are checked.
        /// </summary>
        [Fact]
        public void DcsExportDatagramsReachTheEffects()
        {
            // Frames are raised on the connection's receive thread; the blocking collection lets
            // the test thread wait for them.
            var raised = new BlockingCollection<DCSModel>();
            using (var pad = new Pad(GameList.DCS_WORLD, Effects.G_FORCE))
            {
                // As GameViewModel.connectDCS joins them.
                var connection = new DCSConnection();
                // The connection binds its UDP port here, before anything is sent, so the datagram
                // below is not lost.
                connection.connect();
                connection.receiveDCSData += (sender, e) => { pad.Effects.telemetryDataDCS(e); raised.Add(e); };
                try
                {
                    // As the export script formats a frame.
                    send(DCSConnection.port, Encoding.ASCII.GetBytes("IAS=120.500;LG=1.000;FLAPS=0.500;SB=0.250;STALL=12.000;GFORCE=-1.500;WEAPONCOUNT=300;DAMAGE=2;EJECTION=1"));
                    // A 5 s timeout turns a dropped or unparsed datagram into a test failure
                    // instead of a hang.
                    Assert.True(raised.TryTake(out DCSModel frame, 5000), "nothing raised");
                    // Every numeric KEY=value pair parses to a float, including the
                    // integer-looking WEAPONCOUNT and DAMAGE.
                    Assert.Equal(120.5f, frame.IAS);
                    Assert.Equal(1f, frame.LG);
                    Assert.Equal(0.5f, frame.FLAPS);
                    Assert.Equal(0.25f, frame.SB);
                    Assert.Equal(12f, frame.STALL);
                    Assert.Equal(-1.5f, frame.GFORCE);
                    Assert.Equal(300f, frame.WEAPONCOUNT);
                    Assert.Equal(2f, frame.DAMAGE);
                    // EJECTION is the one field kept as the raw string.
                    Assert.Equal("1", frame.EJECTION);

                    // -1.5 g: 1.5 * 100 / 4 = 37, half as much again on the rear motors (55), for 16 ms.
                    var queued = pad.played(2);
                    Assert.Equal(new List<(uint, uint)> { (16, Pad.full(55)) }, pulses(queued));
                    Assert.Equal(rearMotors, motors(queued));
                }
                finally
                {
                    // The UDP socket is released so DCSConnection.port is free for any later test
                    // that binds it.
                    connection.DisconnectUDP();
                }
            }
        }

        /// <summary>
        /// Builds a 44-byte motion packet: a fixed uint header at offset 0, accX fixed at 1.5 at
        /// offset 32, and the given accZ at offset 40. All other bytes stay zero. BitConverter
        /// writes in machine byte order.
        /// </summary>
        static byte[] il2Motion(float accZ)
        {
            var bytes = new byte[44];
            BitConverter.GetBytes(0x494C0100u).CopyTo(bytes, 0);
            BitConverter.GetBytes(1.5f).CopyTo(bytes, 32); // accX
            BitConverter.GetBytes(accZ).CopyTo(bytes, 40);
            return bytes;
        }

        /// <summary>A telemetry packet: indicators (id, values), then events (type, payload).</summary>
        static byte[] il2Telemetry((ushort id, float[] values)[] indicators, params (ushort type, byte[] payload)[] events)
        {
            // Layout: uint header, ushort total length, uint 1234, a byte indicator count, then
            // for each indicator a ushort id, a byte value count and floats; after that a byte
            // event count and, for each event, a ushort type, a byte length and the payload.
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(0x54000101u);
            // A length placeholder, back-filled once the whole packet is written.
            writer.Write((ushort)0);
            writer.Write(1234u);
            // Counts and lengths are written as single bytes, so each must stay below 256.
            writer.Write((byte)indicators.Length);
            foreach (var indicator in indicators)
            {
                writer.Write(indicator.id);
                writer.Write((byte)indicator.values.Length);
                foreach (float value in indicator.values) writer.Write(value);
            }
            writer.Write((byte)events.Length);
            foreach (var gameEvent in events)
            {
                writer.Write(gameEvent.type);
                writer.Write((byte)gameEvent.payload.Length);
                writer.Write(gameEvent.payload);
            }
            byte[] bytes = stream.ToArray();
            // Patches the real length into offset 4. For the packet sent in the IL-2 test it is 11
            // header bytes + 84 indicator bytes + 1 count byte + 86 event bytes = 182.
            BitConverter.GetBytes((ushort)bytes.Length).CopyTo(bytes, 4);
            return bytes;
        }

        static byte[] il2Name(string name)
        {
            // The name is prefixed with its length in one byte. "Pz.Kpfw.VI Ausf.H1" gives 18
            // characters, so 19 bytes.
            byte[] ascii = Encoding.ASCII.GetBytes(name);
            return new[] { (byte)ascii.Length }.Concat(ascii).ToArray();
        }

        [Fact]
        public void Il2MotionStateAndEventsReachTheEffectsAndTheVehicleNameSelectsTheSubType()
        {
            // Motion, state and events all land in one collection in the order they are raised.
            // The test relies on that order.
            var raised = new BlockingCollection<object>();
            // IL-2's sub-types: 3 aircraft (index 0), 4 tank (index 1).
            using (var pad = new Pad(GameList.IL_2_STURMOVIK_BATTLE_OF_STALINGRAD, 3, Effects.ACCELERATION_G_FOURCE, Effects.GUN_FIRE))
            {
                // As GameViewModel.connectIL2Sturmovik joins them.
                int port = freePort();
                // The connection listens on the free port that the datagrams below are sent to.
                var connection = new IL2Connection(port);
                // Each handler forwards to the matching effects method first, then records the
                // data for the assertions.
                connection.MotionDataReceived += data => { pad.Effects.telemetryDataIL2SturmovicMotion(data); raised.Add(data); };
                connection.StateDataReceived += data => { pad.Effects.telemetryDataIL2SturmovicState(data); raised.Add(data); };
                connection.EventDataReceived += data => { pad.Effects.telemetryDataIL2SturmovicEvent(data); raised.Add(data); };
                try
                {
                    // Vertical acceleration above 4: a 100 ms pulse at full strength.
                    send(port, il2Motion(6.5f));
                    // Motion packets are raised as MotionData, with accZ read back from offset 40.
                    Assert.Equal(6.5f, next<MotionData>(raised).accZ);
                    // Only the acceleration effect reacts to motion, with one distinct pulse
                    // across the motors.
                    Assert.Equal(new List<(uint, uint)> { (100, 254) }, pulses(pad.played(8)));

                    // One telemetry packet carries eight indicators and five events. From it the
                    // test expects one state, then the name, gun and hit events, in packet order.
                    send(port, il2Telemetry(
                        new (ushort, float[])[]
                        {
                            (0, new[] { 2400f, 2300f }),          // engine RPM
                            (1, new[] { 101325f, 100000f }),      // manifold pressure: not kept
                            (4, new[] { 1f, 0.5f, 0.25f }),       // landing gears
                            (8, new[] { 0.5f, 19.62f, 0f }),      // acceleration, m/s²
                            (9, new[] { 12f, 0.08f }),            // stall buffet frequency, amplitude
                            (10, new[] { 350f }),                 // above ground
                            (11, new[] { 0.4f }),                 // flaps
                            (12, new[] { 0.75f }),                // air brake
                        },
                        (1, new byte[24]),                        // engine setup: not raised
                        (0, il2Name("Pz.Kpfw.VI Ausf.H1")),
                        (9, new byte[] { 0 }),
                        (7, new byte[24]),
                        (42, new byte[3])));                      // unknown type: skipped

                    // The state is raised before any of the packet's events.
                    StateData state = next<StateData>(raised);
                    // Counts every indicator read, including the manifold pressure that is not
                    // stored.
                    Assert.Equal(8, state.indicatorCount);
                    // The engine count comes from the number of RPM values (2). The RPM array has
                    // four slots, so the unused ones stay 0.
                    Assert.Equal(2, state.EngineCount);
                    Assert.Equal(new[] { 2400f, 2300f, 0f, 0f }, state.RPM);
                    // The same four-slot padding applies to landing gears: three values, then 0.
                    Assert.Equal(3, state.LandingGearCount);
                    Assert.Equal(new[] { 1f, 0.5f, 0.25f, 0f }, state.LandingGearPosition);
                    // 19.62 m/s² / 9.81 = 2 g, compared to 3 decimal places to absorb float
                    // rounding.
                    Assert.Equal(2f, state.Gforce, 3);
                    // The second value of the stall buffet indicator is the amplitude; the
                    // frequency (12) is not kept.
                    Assert.Equal(0.08f, state.StallBuffetAmplitude);
                    Assert.Equal(350f, state.AboveGroundLevelMetres);
                    Assert.Equal(0.4f, state.FlapsPosition);
                    Assert.Equal(0.75f, state.AirBrakePosition);

                    // Event type 0 carries a length-prefixed vehicle name.
                    var vehicle = next<AircraftNameEvent>(raised);
                    Assert.Equal("Pz.Kpfw.VI Ausf.H1", vehicle.name);
                    // GameViewModel picks the sub-type index so: names compared without spaces.
                    var match = IL2Connection.vehiclesNameIl2.FirstOrDefault(name => name.Key.Replace(" ", "").Equals(vehicle.name.Replace(" ", "")));
                    Assert.Equal(1, match.Value);
                    // Event type 9 is raised as GunFiredEvent and type 7 as HitEvent, in packet
                    // order.
                    next<GunFiredEvent>(raised);
                    next<HitEvent>(raised);
                    // A 300 ms wait shows that the engine setup event and the unknown type 42
                    // raise nothing, and that parsing got past their payloads.
                    Assert.False(raised.TryTake(out object more, 300), "unexpected " + more);

                    // Only the gun fire is on among the state's and the events' effects: 1 ms.
                    Assert.Equal(new List<(uint, uint)> { (1, 254) }, pulses(pad.played(8)));
                }
                finally
                {
                    // Disconnect stops the receiving, and Dispose releases the connection's
                    // remaining resources.
                    connection.DisconnectUDP();
                    connection.Dispose();
                }
            }
        }

        [Fact]
        public void WarThunderIndicatorsAndStateArePolledFromTheGamesLocalApi()
        {
            // The game serves its API on 127.0.0.1:8111, the address WarThunderConnection polls.
            using (var game = new HttpListener())
            {
                // This fixed address has to be free on the test machine; otherwise Start throws.
                game.Prefixes.Add("http://127.0.0.1:8111/");
                game.Start();
                // Touched only by the serving thread.
                int indicatorReplies = 0;
                // A background thread, so a GetContext still blocked at the end cannot keep the
                // test process alive.
                var serving = new Thread(() =>
                {
                    try
                    {
                        // Stop ends the loop: the blocked GetContext throws, and the exception is
                        // caught below.
                        while (game.IsListening)
                        {
                            HttpListenerContext request = game.GetContext();
                            // Any path other than /indicators gets the state body, whose keys
                            // carry units ("IAS, km/h", "flaps, %").
                            string body = request.Request.Url.AbsolutePath == "/indicators"
                                ? "{\"valid\": true, \"army\": \"air\", \"type\": \"yak-3\", \"speed\": 97.5, \"weapon1\": 1.0}"
                                : "{\"valid\": true, \"IAS, km/h\": 410, \"flaps, %\": 20, \"gear, %\": 100, \"throttle 1, %\": 105, \"AoA, deg\": 4.5, \"Ny\": 2.25}";
                            // The first indicators replies break off mid-reply: each is dropped
                            // and polling goes on.
                            if (request.Request.Url.AbsolutePath == "/indicators" && ++indicatorReplies <= 3)
                            {
                                // Cutting to 30 characters leaves invalid JSON. The connection has
                                // to survive three such replies before a whole one arrives.
                                body = body.Substring(0, 30);
                            }
                            byte[] bytes = Encoding.UTF8.GetBytes(body);
                            try
                            {
                                request.Response.ContentType = "application/json";
                                request.Response.OutputStream.Write(bytes, 0, bytes.Length);
                                request.Response.Close();
                            }
                            catch (IOException) { } // the poll gave up waiting (100 ms)
                        }
                    }
                    catch (HttpListenerException) { }
                    catch (ObjectDisposedException) { }
                    catch (InvalidOperationException) { }
                }) { IsBackground = true };
                // Serving starts before the connection polls, so no first poll hits a closed port.
                serving.Start();

                // Set by the event handlers, which run on this thread while DoEvents pumps the
                // timer messages. That is why no locking is needed.
                Indicators indicators = null;
                State state = null;
                // Declared outside so the pulses taken inside the Pad's using block can be checked
                // after it is disposed.
                List<(int motor, uint duration, uint amplitude)> queued;
                // War Thunder's sub-types: 1 tank, 2 aircraft.
                using (var pad = new Pad(GameList.WAR_THUNDER, 2, Effects.G_FORCE))
                {
                    // As GameViewModel.connectWarThunder joins them (the indicators are only read
                    // back here; the state's effects are played).
                    var connection = new WarThunderConnection();
                    // The indicators are only stored. They are not passed to the effects, as the
                    // comment above says.
                    connection.OnReciveIndicatorsDataFromGame += (sender, e) => indicators = (Indicators)e.gameData;
                    connection.OnReciveStateDataFromGame += (sender, e) => { pad.Effects.telemetryDataWarThunderState((State)e.gameData); state = (State)e.gameData; };
                    // Subscribed before connect, so no reply that arrives is missed.
                    connection.connect();
                    try
                    {
                        // The poll runs on a Windows Forms timer: pump messages as the app's UI thread does.
                        var clock = Stopwatch.StartNew();
                        // Gives up after 10 s; the asserts below then fail on null rather than
                        // hanging.
                        while ((indicators == null || state == null) && clock.ElapsedMilliseconds < 10000)
                        {
                            // Without pumping, the Windows Forms timer never fires on a thread
                            // that has no message loop.
                            Application.DoEvents();
                            Thread.Sleep(5);
                        }
                    }
                    finally
                    {
                        // Polling stops before the server does, so no poll runs against a stopped
                        // listener.
                        connection.disconnect();
                        game.Stop();
                    }
                    // Read while the Pad is still alive.
                    queued = pad.played(4);
                }

                Assert.NotNull(indicators);
                Assert.Equal("air", indicators.army);
                Assert.Equal("yak-3", indicators.type);
                // Fractional values arrive as doubles, for example 97.5.
                Assert.Equal(97.5, indicators.speed);
                Assert.Equal(1.0, indicators.weapon1);
                Assert.NotNull(state);
                Assert.True(state.valid);
                Assert.Equal(410, state.IAS);
                Assert.Equal(20, state.flaps);
                Assert.Equal(100, state.gear);
                // A throttle over 100 (105) is kept as sent.
                Assert.Equal(105, state.throttle);
                Assert.Equal(4.5, state.AoA);
                Assert.Equal(2.25, state.Ny);

                // Ny 2.25: 2.25 * 16 = 36 on the four seat motors, for 16 ms.
                Assert.Equal(new List<(uint, uint)> { (16, 36) }, pulses(queued));
                // G-force from the state plays on all four seat motors, unlike the rear-only
                // pulses from MSFS and DCS.
                Assert.Equal(seatMotors, motors(queued));
            }
        }

        /// <summary>An RREF reply: "RREF," then (id, value) pairs.</summary>
        static byte[] rrefReply(params (int id, float value)[] values)
        {
            // 5 ASCII bytes, then 8 bytes per pair (int id, then float value). Three pairs make 29
            // bytes.
            var bytes = new List<byte>(Encoding.ASCII.GetBytes("RREF,"));
            foreach (var (id, value) in values)
            {
                bytes.AddRange(BitConverter.GetBytes(id));
                bytes.AddRange(BitConverter.GetBytes(value));
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// The RREF requests the sim receives: 413 bytes, "RREF\0", rate, id, the dataref's name.
        /// </summary>
        static List<(int rate, int id, string name)> rrefRequests(UdpClient sim, int count, ref IPEndPoint from)
        {
            // Each Receive blocks until the socket's ReceiveTimeout, which makes it throw
            // SocketException if the app sends too few requests.
            var requests = new List<(int, int, string)>();
            for (int i = 0; i < count; i++)
            {
                byte[] request = sim.Receive(ref from);
                // 413 = 5 ("RREF\0") + 4 (rate) + 4 (id) + 400 (NUL-padded name).
                Assert.Equal(413, request.Length);
                Assert.Equal("RREF\0", Encoding.ASCII.GetString(request, 0, 5));
                // The name's padding NULs are trimmed, so names compare as plain strings.
                requests.Add((BitConverter.ToInt32(request, 5), BitConverter.ToInt32(request, 9), Encoding.ASCII.GetString(request, 13, 400).TrimEnd('\0')));
            }
            return requests;
        }

        [Fact]
        public void XPlaneRrefRepliesReachTheEffects()
        {
            string folder = tempFolder();
            // The simulator's process, which the connection looks for (WMI) every 3 s before it
            // sends its requests.
            File.Copy("/bin/sleep", Path.Combine(folder, "X-Plane.exe"));
            // sleep 60 keeps a process called X-Plane.exe running for longer than the test needs.
            Process xPlane = Process.Start(Path.Combine(folder, "X-Plane.exe"), "60");
            // Added to only from callbacks that run on this thread while pump calls DoEvents.
            var raised = new List<(EffectType effect, int index, float value)>();
            try
            {
                // Both sim sockets bind ephemeral loopback ports. One receives requests; the other
                // sends replies from a different port.
                using (var pad = new Pad(GameList.X_PLANE_12, Effects.ENGINE))
                using (var sim = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                using (var simReplies = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                using (var window = new Control())
                {
                    // The first request can take several seconds, since the process is checked
                    // every 3 s. 10 s leaves room before Receive throws.
                    sim.Client.ReceiveTimeout = 10000;
                    // Reading Handle creates the window handle on this thread, so the connection
                    // can marshal values onto it.
                    IntPtr handle = window.Handle;
                    // As GameViewModel.connectXPlane joins them; values reach the window's thread.
                    var connection = new XplaneConnection(window, "127.0.0.1", ((IPEndPoint)sim.Client.LocalEndPoint).Port);
                    // Each changed value carries its subscription, with its array index and value,
                    // and the effect type it maps to.
                    connection.onDataReceived += (subscription, effect) =>
                    {
                        pad.Effects.telemetryDataXPlane(effect, subscription);
                        raised.Add((effect, subscription.ArrayIndex, subscription.Value));
                    };
                    // Pumps messages until count values have been raised, or 5 s have passed, so
                    // the asserts fail instead of hanging.
                    void pump(int count)
                    {
                        var clock = Stopwatch.StartNew();
                        while (raised.Count < count && clock.ElapsedMilliseconds < 5000)
                        {
                            Application.DoEvents();
                            Thread.Sleep(5);
                        }
                    }
                    try
                    {
                        // One request a value at rate 100, array datarefs element by element.
                        IPEndPoint app = null;
                        // The sender of the last request is stored in app, and replies are sent
                        // back to it.
                        var requests = rrefRequests(sim, 88, ref app);
                        Assert.All(requests, r => Assert.Equal(100, r.rate));
                        // Ids are handed out 1 to 88 in request order, so id 1 is the first
                        // dataref, indicated airspeed.
                        Assert.Equal(Enumerable.Range(1, 88), requests.Select(r => r.id));
                        Assert.Equal("sim/flightmodel/position/indicated_airspeed", requests[0].name);
                        // Single throws if a name is missing or requested twice.
                        int id(string name) => requests.Single(r => r.name == name).id;
                        int engines = id("sim/aircraft/engine/acf_num_engines");
                        // The "[1]" suffix is how an array dataref is requested element by
                        // element; the value arrives with ArrayIndex 1.
                        int n1Second = id("sim/cockpit2/engine/indicators/N1_percent[1]");

                        // The replies go to the requests' source, where the connection also listens
                        // on a second socket. Linux hands a datagram from the port the requests went
                        // to over to the sending socket, which is connected to it (Windows to the
                        // listening one), so the sim answers from another port.
                        // 150 knots, four engines, the second at 80 % N1: N1 * knots / 100 = 120 on
                        // the second engine's corner, rear left.
                        byte[] reply = rrefReply((1, 150f), (engines, 4f), (n1Second, 80f));
                        // Sent from the second socket, so the reply's source port differs from the
                        // port the requests went to.
                        simReplies.Send(reply, reply.Length, app);
                        pump(3);
                        // Values are raised in reply order, one per pair.
                        Assert.Equal(new[] { (EffectType.INDICATED_AIRSPEED, 0, 150f), (EffectType.NUMBER_OF_ENGINES, 0, 4f), (EffectType.ENGINE_N1_PERCENT, 1, 80f) }, raised);
                        // Only the ENGINE effect is on. It queues a single pulse on one motor.
                        var queued = pad.played(1);
                        // 80 * 150 / 100 = 120, for 16 ms.
                        Assert.Equal(new List<(uint, uint)> { (16, Pad.full(120)) }, pulses(queued));
                        Assert.Equal(new List<int> { (int)SeatMotors.SeatRL }, motors(queued));

                        // Only changed values are passed on.
                        reply = rrefReply((1, 150f), (engines, 4f), (n1Second, 90f));
                        // Airspeed and engine count are sent again unchanged; only N1 moves, from
                        // 80 to 90.
                        simReplies.Send(reply, reply.Length, app);
                        // Waits for a fourth value. The count assert below then shows that no
                        // fifth one came in.
                        pump(4);
                        Assert.Equal((EffectType.ENGINE_N1_PERCENT, 1, 90f), raised.Last());
                        Assert.Equal(4, raised.Count);
                    }
                    finally
                    {
                        // Disconnecting this way also sends the cancelling requests checked below.
                        connection.disconnect(true);
                    }

                    // Once the sim has answered, disconnecting cancels every request (rate 0).
                    IPEndPoint from = null;
                    // The same 88 datarefs are requested again at rate 0.
                    Assert.All(rrefRequests(sim, 88, ref from), r => Assert.Equal(0, r.rate));
                }
            }
            finally
            {
                // The process is killed and awaited before the folder is deleted, so its
                // executable is no longer in use.
                xPlane.Kill();
                xPlane.WaitForExit();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Evaluates a C# expression against the app in a new Mono process (Mono's C# shell) whose
        /// profile folder is home: Mono reads HOME once, when a process starts. Returns the last
        /// line it printed.
        /// </summary>
        static string runWithProfile(string home, string expression)
        {
            // The tested assembly is referenced by its path, and the expression is printed through
            // Console.WriteLine. Quotes inside the expression would break this command line.
            var start = new ProcessStartInfo("csharp", $"-r:\"{typeof(InitializeGames).Assembly.Location}\" -e \"System.Console.WriteLine({expression});\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Environment variables on ProcessStartInfo require UseShellExecute = false, as set
            // above.
            start.EnvironmentVariables["HOME"] = home;
            // Makes Mono's file access case-insensitive and accept backslash separators in
            // Windows-style paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process shell = Process.Start(start))
            {
                // Standard output is read to the end before waiting, so a full pipe cannot block
                // the shell while WaitForExit runs.
                string output = shell.StandardOutput.ReadToEnd();
                // Fails the test if the shell has not exited within 60 s.
                Assert.True(shell.WaitForExit(60000));
                return output.Trim().Split('\n').Last().Trim();
            }
        }

        /// <summary>
        /// Runs the configuration job for id 59 against a temporary HOME. It checks that the export
        /// script is installed and called once from Export.lua, even after a second run.
        /// </summary>
        [Fact]
        public void ConfigureDcsInstallsTheExportScriptAndRunsItFromExportLua()
        {
            // No user profile can be found through WMI here, so the job falls back to the profile
            // folder of the account: HOME.
            string home = tempFolder();
            try
            {
                // The "Saved Games/DCS/Scripts" layout under the profile folder, where the job
                // looks for Export.lua.
                string scripts = Path.Combine(home, "Saved Games", "DCS", "Scripts");
                Directory.CreateDirectory(scripts);
                string exportLua = Path.Combine(scripts, "Export.lua");
                // The existing Export.lua has a line from another script. It must stay first and
                // be left untouched.
                File.WriteAllText(exportLua, "dofile(lfs.writedir()..[[Scripts\\Other\\Other.lua]])\n");

                // Result blocks on the job's task; the shell prints True when it succeeds.
                Assert.Equal("True", runWithProfile(home, "new IXLANO.Common.InitializeGames().configureGameById(59).Result"));

                string script = File.ReadAllText(Path.Combine(scripts, "IXLANOExport.lua"));
                // The installed script is the embedded export_dcs resource, written unchanged.
                Assert.Equal(Resources.export_dcs, script);
                // The script sends to the same port that DCSConnection listens on.
                Assert.Contains("port = " + DCSConnection.port, script);
                // The two lines that load the installed script are appended after the existing
                // content.
                string[] expected =
                {
                    "dofile(lfs.writedir()..[[Scripts\\Other\\Other.lua]])",
                    "local HFSlfs=require('lfs');",
                    "dofile(HFSlfs.writedir()..'Scripts/IXLANOExport.lua')",
                };
                Assert.Equal(expected, File.ReadAllLines(exportLua));

                // On every connect again: nothing is added twice.
                Assert.Equal("True", runWithProfile(home, "new IXLANO.Common.InitializeGames().initializeDCS()"));
                Assert.Equal(expected, File.ReadAllLines(exportLua));
            }
            finally
            {
                Directory.Delete(home, true);
            }
        }

        /// <summary>
        /// Runs the configuration job for id 65 against a registered temporary IL-2 folder. It
        /// checks how startup.cfg gains a motion device and a second telemetry address on the app's
        /// port.
        /// </summary>
        [Fact]
        public void ConfigureIl2AddsTheMissingDeviceAndAnotherAddressToADeviceOnAnotherPort()
        {
            // A game folder made for the test, registered under the Uninstall key (kept in files by
            // Mono), where getInstalledAppPath finds installed games by display name.
            string folder = tempFolder();
            // A unique subkey name, so the test's entry cannot collide with a real one or with a
            // parallel run.
            string uninstall = Constant.uninstallKey + "\\IXLANO.Tests." + Guid.NewGuid().ToString("N");
            // The port is saved and restored in finally, because the job reads this shared
            // setting.
            int savedPort = Settings.Default.gamePortNumber;
            try
            {
                // The folder name contains no colon, unlike the display name registered below.
                string game = Path.Combine(folder, "IL-2 Sturmovik Battle of Stalingrad");
                Directory.CreateDirectory(Path.Combine(game, "data"));
                using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(uninstall))
                {
                    entry.SetValue("DisplayName", "IL-2 Sturmovik: Battle of Stalingrad");
                    entry.SetValue("InstallLocation", game);
                }
                string startup = Path.Combine(game, "data", "startup.cfg");
                // The telemetry device already sends to another port (4322), and no motiondevice
                // block exists. The graphics block stands for unrelated content.
                File.WriteAllText(startup, "[KEY = graphics]\r\n\tfullscreen = true\r\n[END]\r\n[KEY = telemetrydevice]\r\n\taddr = \"127.0.0.1\"\r\n\tdecimation = 2\r\n\tenable = true\r\n\tport = 4322\r\n[END]\r\n");
                Settings.Default.gamePortNumber = 29373;

                // Runs in this process; no HOME switch is needed because the game is found through
                // the registry.
                Assert.True(new InitializeGames().configureGameById(65).Result);

                string config = File.ReadAllText(startup);
                // Blocks the job does not handle are kept exactly as they were.
                Assert.Contains("[KEY = graphics]\r\n\tfullscreen = true\r\n[END]", config);
                // Instead of changing the existing port, addr1 with the app's port is added before
                // [END]. The new line ends in LF, while the lines around it keep CRLF.
                Assert.Contains("\tport = 4322\n\taddr1 = \"127.0.0.1:29373\"\n[END]", config);
                // The added motiondevice block copies the telemetry block's fields, with the app's
                // port.
                Assert.Contains("[KEY = motiondevice]\r\n\taddr = \"127.0.0.1\"\r\n\tdecimation = 2\r\n\tenable = true\r\n\tport = 29373\r\n[END]", config);

                // Run again, as on every connect: both devices already send to the port.
                Assert.True(new InitializeGames().configureGameById(65).Result);
                // The second run finds both devices already sending to 29373 and leaves the file
                // byte for byte the same.
                Assert.Equal(config, File.ReadAllText(startup));
            }
            finally
            {
                Settings.Default.gamePortNumber = savedPort;
                // The false argument means no exception if the subkey is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(uninstall, false);
                Directory.Delete(folder, true);
            }
        }
    }
}
