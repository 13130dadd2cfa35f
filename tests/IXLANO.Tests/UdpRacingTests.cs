/*
 * Tests the UDP game connections and game configure jobs end to end. Each receive test binds a
 * connection to a free loopback port and sends datagrams built by hand in the byte layout of one
 * game. It waits on a BlockingCollection that the connection's event handler fills, then checks
 * the parsed fields and the distinct (duration, amplitude) pulses the effects played on a Pad. A
 * long TryTake waits for a datagram to be raised, and a short TryTake that must fail shows that a
 * datagram was dropped. The configure tests run InitializeGames.configureGameById against a
 * profile folder that has been moved aside, or against a temporary install folder and registry
 * entry, then inspect the files that were written. Sockets, pads, folders and keys are released in
 * finally or using blocks, so later tests can bind the ports and run again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using BRIVODOR.Properties;
using Google.FlatBuffers;
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Games;
using IXLANO.Games.Automobilista;
using IXLANO.Games.BeamNgDrive;
using IXLANO.Games.DirtRally;
using IXLANO.Games.kartkraft;
using IXLANO.Games.WRC;
using Microsoft.Win32;
using Xunit;
using static IXLANO.Games.DirtRally.DirtRallyEnum;

namespace IXLANO.Tests
{
    /// <summary>
    /// The UDP racing-game connections, each fed datagrams made by the test on 127.0.0.1 as the
    /// game would send them.
    /// </summary>
    public class UdpRacingTests
    {
        /// <summary>
        /// Wraps Pad.full so that expected amplitudes in the assertions read as full(level).
        /// </summary>
        static uint full(uint level) => Pad.full(level);

        /// <summary>
        /// Reduces what the pad played to its distinct (duration, amplitude) pairs, sorted by
        /// duration and then amplitude. An expected list therefore ignores how often and in what
        /// order each pulse was played. For example, pulses (60, a), (16, b), (60, a) compare equal
        /// to { (16, b), (60, a) }.
        /// </summary>
        static List<(uint, uint)> pulses(Pad pad)
        {
            return pad.played(1).Select(v => (v.duration, v.amplitude)).Distinct().OrderBy(v => v).ToList();
        }

        /// <summary>
        /// xUnit builds a fresh instance for each test, so this assignment runs before every test.
        /// </summary>
        public UdpRacingTests()
        {
            // UdpGameConnection(port) parses this before it binds.
            Settings.Default.gameIpAddress = "127.0.0.1";
        }

        /// <summary>
        /// Binds to port 0 so the OS picks an unused loopback port, reads the number back, and
        /// closes the probe on leaving the using so the connection under test can bind that port
        /// next.
        /// </summary>
        static int freePort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        /// <summary>
        /// Sends one datagram from a throwaway client to the loopback port where the connection is
        /// listening.
        /// </summary>
        static void send(int port, byte[] datagram)
        {
            using (var sender = new UdpClient())
                sender.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <summary>
        /// Writes the value's bytes in the machine's byte order at the given byte offset; the
        /// overloads below do the same for other widths.
        /// </summary>
        static void put(byte[] datagram, int offset, float value)
        {
            BitConverter.GetBytes(value).CopyTo(datagram, offset);
        }

        /// <summary>
        /// Two bytes, as the ushort fields of the Automobilista datagram need.
        /// </summary>
        static void put(byte[] datagram, int offset, ushort value)
        {
            BitConverter.GetBytes(value).CopyTo(datagram, offset);
        }

        /// <summary>
        /// Four bytes, for integer fields such as BeamNG's gear and contact materials.
        /// </summary>
        static void put(byte[] datagram, int offset, int value)
        {
            BitConverter.GetBytes(value).CopyTo(datagram, offset);
        }

        [Fact]
        public void KartKraftFrameDatagramRaisesFrame()
        {
            // The nested tables are finished before the Frame table that points to them, as
            // FlatBuffers requires. Each Add call takes a field slot, the value and a default, and
            // a value equal to its default is left out of the buffer.
            var builder = new FlatBufferBuilder(256);
            builder.StartTable(4);                  // Motion
            builder.AddFloat(3, 2.5f, 0f);          // accelerationX
            int motion = builder.EndTable();
            builder.StartTable(6);                  // Dashboard
            builder.AddFloat(0, 12.5f, 0f);         // speed
            builder.AddFloat(1, 9000f, 0f);         // rpm
            builder.AddFloat(4, 0.5f, 0f);          // brake
            builder.AddSbyte(5, -1, 0);             // gear
            int dash = builder.EndTable();
            builder.StartTable(2);                  // VehicleConfig
            builder.AddFloat(0, 14000f, 0f);        // rpmLimit
            builder.AddFloat(1, 16000f, 0f);        // rpmMax
            int config = builder.EndTable();
            builder.StartTable(5);                  // Frame
            builder.AddFloat(0, 1.5f, 0f);          // timestamp
            builder.AddOffset(1, motion, 0);
            builder.AddOffset(2, dash, 0);
            builder.AddOffset(4, config, 0);
            builder.Finish(builder.EndTable(), "KKFB");

            // The handler adds each parsed frame here. The test thread blocks on TryTake until a
            // frame arrives or five seconds pass.
            var frames = new BlockingCollection<Frame>();
            int port = freePort();
            // Only the speed, brake, rpm and acceleration effects are given, so these are the
            // pulses the last assertion compares.
            var pad = new Pad(GameList.KARTKRAFT, Effects.SPEED, Effects.BREAK, Effects.RPMS, Effects.ACCELERATION_G_FOURCE);
            var connection = new Clskartkraft(port);
            // As GameViewModel.telemetryDataKartKraft hands each frame to the effects.
            connection.OnReciveDataFromGame += (sender, e) => { pad.Effects.telemetryDataKartKraft(e.gameData); frames.Add(e.gameData); };
            try
            {
                // SizedByteArray copies only the bytes actually built out of the builder's larger
                // buffer, so the datagram holds exactly the FlatBuffer.
                send(port, builder.SizedByteArray());
                // Fails if no frame is raised within five seconds, for instance when the datagram
                // is not parsed.
                Assert.True(frames.TryTake(out Frame frame, 5000));
                // Dash, Motion and VehicleConfig are nullable. Each has a value here because the
                // Frame table set its offset.
                Assert.True(frame.Dash.HasValue);
                Assert.Equal(12.5f, frame.Dash.Value.Speed);
                Assert.Equal(9000f, frame.Dash.Value.Rpm);
                Assert.Equal(0.5f, frame.Dash.Value.Brake);
                Assert.Equal(-1, frame.Dash.Value.Gear);
                Assert.Equal(2.5f, frame.Motion.Value.AccelerationX);
                Assert.Equal(14000f, frame.VehicleConfig.Value.RpmLimit);
                Assert.Equal(16000f, frame.VehicleConfig.Value.RpmMax);
                // Speed 12.5 is 60, brake 0.5 is 127, 9000 of 16000 rpm is 143, acceleration 2.5 is 62.
                Assert.Equal(new List<(uint, uint)> { (16, full(60)), (16, full(62)), (16, full(127)), (16, full(143)) }, pulses(pad));
            }
            finally
            {
                // Runs even when an assertion throws, so the port and the pad are released for
                // later tests.
                connection.DisconnectUDP();
                connection.Dispose();
                pad.Dispose();
            }
        }

        [Fact]
        public void KartKraftDownshiftIsNoMissedGear()
        {
            // No socket is used here. Frames are built in memory and handed straight to the
            // effects, one after another.
            using var pad = new Pad(GameList.KARTKRAFT, Effects.GEAR_SHIFT, Effects.MISSED_GEAR);
            // Builds a frame whose Dash sets only the gear. Motion and VehicleConfig are empty
            // tables, so every field in them reads as its default.
            Frame frame(sbyte gear)
            {
                var builder = new FlatBufferBuilder(64);
                builder.StartTable(4);
                int motion = builder.EndTable();
                builder.StartTable(6);
                builder.AddSbyte(5, gear, 0);
                int dash = builder.EndTable();
                builder.StartTable(2);
                int config = builder.EndTable();
                builder.StartTable(5);
                builder.AddOffset(1, motion, 0);
                builder.AddOffset(2, dash, 0);
                builder.AddOffset(4, config, 0);
                builder.Finish(builder.EndTable(), "KKFB");
                // GetRootAsFrame reads the bytes as a Frame directly, without a datagram round
                // trip.
                return Frame.GetRootAsFrame(new ByteBuffer(builder.SizedByteArray()));
            }
            // Gear 4 sets the starting gear that the next frame is compared with.
            pad.Effects.telemetryDataKartKraft(frame(4));
            // Fourth to third is only a gear shift (60 ms); third to fifth skips a gear (16 ms).
            pad.Effects.telemetryDataKartKraft(frame(3));
            // Only the 60 ms pulse is present, so neither of the first two frames played a 16 ms
            // pulse.
            Assert.Equal(new List<(uint, uint)> { (60, 254) }, pulses(pad));
            pad.Effects.telemetryDataKartKraft(frame(5));
            Assert.Equal(new List<(uint, uint)> { (16, 254), (60, 254) }, pulses(pad));
        }

        [Fact]
        public void AutomobilistaCarPhysicsDatagramRaisesTelemetryOtherTypesDropped()
        {
            // Packets reach this collection only through the handler, so what can be taken from it
            // is exactly what the connection raised.
            var packets = new BlockingCollection<UDPTelemetryData>();
            int port = freePort();
            var pad = new Pad(GameList.AMS_2, Effects.SPEED, Effects.BREAK, Effects.RPMS);
            var connection = new ClsAutomobilistaConnection(port);
            // As GameViewModel.telemetryDataAutoPC2PC3 hands each packet to the effects.
            connection.GetDataFromGame += packet => { pad.Effects.telemetryDataAutoPC2PC3(packet); packets.Add(packet); };
            try
            {
                // Byte 10 is 3 here and 0 in the physics datagram, whose mPacketType is asserted
                // to be 0 below. This datagram is sent first, so if it were raised it would be
                // taken first and that check would fail.
                byte[] timings = new byte[993];
                timings[10] = 3;
                send(port, timings);

                // 559 bytes; every field not set below stays zero.
                byte[] physics = new byte[559];
                physics[10] = 0;
                physics[29] = 200;                      // sBrake
                put(physics, 36, 41.5f);                // sSpeed
                put(physics, 40, (ushort)6000);         // sRpm
                put(physics, 42, (ushort)8000);         // sMaxRpm
                physics[45] = 0x63;                     // sGearNumGears: 3rd of 6
                // sTerrain holds one byte per wheel from offset 140, so FL is at 140 and RR at
                // 143. sSuspensionRideHeight holds one ushort per wheel from 344, so RR is at 344
                // + 3 * 2 = 350.
                physics[140] = 1; physics[143] = 4;     // sTerrain FL, RR
                put(physics, 344, (ushort)12);          // sSuspensionRideHeight FL
                put(physics, 350, (ushort)15);          // sSuspensionRideHeight RR
                send(port, physics);

                Assert.True(packets.TryTake(out UDPTelemetryData packet, 5000));
                Assert.Equal(0, packet.mPacketType);
                Assert.Equal(200, packet.sBrake);
                Assert.Equal(41.5f, packet.sSpeed);
                Assert.Equal(6000, packet.sRpm);
                Assert.Equal(8000, packet.sMaxRpm);
                Assert.Equal(0x63, packet.sGearNumGears);
                // The zero entries in the middle check that each array is read at its own offset
                // with nothing shifted.
                Assert.Equal(new byte[] { 1, 0, 0, 4 }, packet.sTerrain);
                Assert.Equal(new ushort[] { 12, 0, 0, 15 }, packet.sSuspensionRideHeight);
                // A 300 ms wait that must find nothing shows the type 3 datagram was dropped, not
                // merely late.
                Assert.False(packets.TryTake(out _, 300));
                // Automobilista 2: speed 41.5 times 4 is 166, 6000 of 8000 rpm is 191, brake 200.
                Assert.Equal(new List<(uint, uint)> { (80, full(166)), (80, full(191)), (80, full(200)) }, pulses(pad));
            }
            finally
            {
                connection.DisconnectUDP();
                connection.Dispose();
                pad.Dispose();
            }
        }

        [Fact]
        public void BeamNgDatagramRaisesPacket()
        {
            var packets = new BlockingCollection<BeamNGTelemetryPacket>();
            int port = freePort();
            var pad = new Pad(GameList.BEAMNG_DRIVE, Effects.SPEED, Effects.BREAK, Effects.RPMS);
            // The connection starts receiving when it is constructed, before any handler is
            // attached.
            var connection = new BeamNgDriveConnection("127.0.0.1", port);
            try
            {
                // A datagram before GameViewModel subscribes must not stop receiving.
                send(port, new byte[1228]);
                // Lets the receiver handle that datagram while no handler is attached. If it were
                // raised after the handler below was attached, the zero packet would be taken
                // first and the assertions would fail.
                System.Threading.Thread.Sleep(200);
                // As GameViewModel.receiveBeamNgData hands each packet to the effects.
                connection.receiveBeamNgData += packet => { pad.Effects.beamNgDriveTelemetry(packet); packets.Add(packet); };

                byte[] datagram = new byte[1228];
                put(datagram, 0, 20.5f);                // speed
                put(datagram, 4, 3000f);                // rpm
                put(datagram, 8, 7000f);                // max_rpm
                put(datagram, 12, 3);                   // gear
                put(datagram, 16, 0.5f);                // throttle
                put(datagram, 20, 0.25f);               // brake
                // The four suspension floats sit at offsets 24 to 36 and the four contact-material
                // ints at 40 to 52, four bytes apiece, with FL first and RR fourth.
                put(datagram, 24, 1.05f);               // suspension_position_fl
                put(datagram, 36, 0.98f);               // suspension_position_rr
                put(datagram, 40, 10);                  // wheel_contactMaterial_fl
                put(datagram, 52, 19);                  // wheel_contactMaterial_rr
                // A datagram one byte short of the packet size is sent first; the final 300 ms
                // wait shows that it was not raised.
                send(port, new byte[1227]);
                send(port, datagram);

                Assert.True(packets.TryTake(out BeamNGTelemetryPacket packet, 5000));
                Assert.Equal(20.5f, packet.speed);
                Assert.Equal(3000f, packet.rpm);
                Assert.Equal(7000f, packet.max_rpm);
                Assert.Equal(3, packet.gear);
                Assert.Equal(0.5f, packet.throttle);
                Assert.Equal(0.25f, packet.brake);
                Assert.Equal(1.05f, packet.suspension_position_fl);
                Assert.Equal(0.98f, packet.suspension_position_rr);
                Assert.Equal(10, packet.wheel_contactMaterial_fl);
                Assert.Equal(19, packet.wheel_contactMaterial_rr);
                Assert.False(packets.TryTake(out _, 300));
                // 20.5 m/s is 73 km/h, 3000 of 7000 rpm is 109, brake 0.25 is 63.
                Assert.Equal(new List<(uint, uint)> { (16, full(63)), (16, full(73)), (16, full(109)) }, pulses(pad));
            }
            finally
            {
                // This connection is released through disConnect alone.
                connection.disConnect();
                pad.Dispose();
            }
        }

        [Fact]
        public void DirtRallyDatagramRaisesGameData()
        {
            var packets = new BlockingCollection<DirtRallGameData>();
            int port = freePort();
            var pad = new Pad(GameList.DIRT_RALLY_2, Effects.SPEED, Effects.BREAK, Effects.RPMS);
            var connection = new DirtRallyConnection(port);
            // As GameViewModel.getDataFromGame hands each packet to the effects.
            connection.GetDataFromGame += packet => { pad.Effects.telemetryDirtRally2(packet); packets.Add(packet); };
            try
            {
                // The DirtRallyTelematry enum values, cast to int, give the byte offsets in the
                // 264-byte datagram; all other fields stay zero.
                byte[] datagram = new byte[264];
                put(datagram, (int)DirtRallyTelematry.speed_ms, 25f);
                put(datagram, (int)DirtRallyTelematry.susp_fl, 12.5f);
                put(datagram, (int)DirtRallyTelematry.brakes, 0.75f);
                // Gear is written as a float, like every field set here.
                put(datagram, (int)DirtRallyTelematry.gear, 4f);
                put(datagram, (int)DirtRallyTelematry.g_force_lon, -0.8f);
                put(datagram, (int)DirtRallyTelematry.rpm, 650f);
                put(datagram, (int)DirtRallyTelematry.max_rpm, 800f);
                send(port, datagram);

                Assert.True(packets.TryTake(out DirtRallGameData packet, 5000));
                Assert.Equal(25f, packet.speed_ms);
                Assert.Equal(12.5f, packet.susp_fl);
                Assert.Equal(0.75f, packet.brakes);
                Assert.Equal(4f, packet.gear);
                Assert.Equal(-0.8f, packet.g_force_lon);
                Assert.Equal(650f, packet.rpm);
                Assert.Equal(800f, packet.max_rpm);
                // Braking at 25 m/s is 250 for 100 ms, which the speed (90 km/h) and rpm (650 of
                // 800 is 207) pulses keep.
                Assert.Equal(new List<(uint, uint)> { (100, full(90)), (100, full(207)), (100, full(250)) }, pulses(pad));
            }
            finally
            {
                connection.DisconnectUDP();
                connection.Dispose();
                pad.Dispose();
            }
        }

        [Fact]
        public void WrcDatagramLaidOutByInstalledStructureRaisesPacket()
        {
            // The game lays each datagram out by the structure file the configure job installs:
            // its header channels, then the session_update channels, each in its own type.
            JsonNode structure = JsonNode.Parse(Resources.wrc_ixlano);
            // Float values for the channels that the assertions and effects read; any other float
            // channel is written as 0.
            var values = new Dictionary<string, float>
            {
                ["shiftlights_rpm_end"] = 7000f, ["vehicle_velocity_z"] = 30f, ["vehicle_acceleration_y"] = -2f,
                ["vehicle_forward_direction_x"] = 0.6f, ["vehicle_hub_velocity_fr"] = 0.3f,
                ["vehicle_engine_rpm_max"] = 7500f, ["vehicle_engine_rpm_current"] = 5500f, ["vehicle_brake"] = 0.4f,
            };
            var datagram = new List<byte>();
            // Walks the header channels and then the first packet's channels in file order,
            // appending each at the width the switch gives it. Byte positions therefore follow the
            // structure file exactly.
            foreach (string channel in structure["header"]["channels"].AsArray().Concat(structure["packets"][0]["channels"].AsArray()).Select(c => c.GetValue<string>()))
            {
                switch (channel)
                {
                    // Both counters are written as 8-byte ulongs, the gear channels and
                    // shiftlights_rpm_valid as single bytes, and the stage distances as 8-byte
                    // doubles. Every other channel falls to default as a 4-byte float.
                    case "packet_uid": case "game_frame_count": datagram.AddRange(BitConverter.GetBytes(7UL)); break;
                    case "shiftlights_rpm_valid": datagram.Add(1); break;
                    case "vehicle_gear_index": datagram.Add(3); break;
                    case "vehicle_gear_index_neutral": datagram.Add(0); break;
                    case "vehicle_gear_index_reverse": datagram.Add(10); break;
                    case "vehicle_gear_maximum": datagram.Add(6); break;
                    case "stage_current_distance": datagram.AddRange(BitConverter.GetBytes(1234.5)); break;
                    case "stage_length": datagram.AddRange(BitConverter.GetBytes(9876.25)); break;
                    default: datagram.AddRange(BitConverter.GetBytes(values.TryGetValue(channel, out float value) ? value : 0f)); break;
                }
            }
            // Pins the total length, so a change to the structure resource or to the widths chosen
            // above shows up as a size mismatch before anything is sent.
            Assert.Equal(237, datagram.Count);

            var packets = new BlockingCollection<WRCPacket>();
            int port = freePort();
            var pad = new Pad(GameList.WRC, Effects.SPEED, Effects.BREAK, Effects.RPMS);
            var connection = new WRCConnection(port);
            // As GameViewModel.getWRCDataFromGame hands each packet to the effects.
            connection.GetDataFromGame += packet => { pad.Effects.telemetryDataWRC(packet); packets.Add(packet); };
            try
            {
                send(port, datagram.ToArray());
                // The parsed fields are compared with what was written: integers and the flag from
                // the switch cases, floats from values, and doubles from the two stage cases.
                Assert.True(packets.TryTake(out WRCPacket packet, 5000));
                Assert.Equal(7UL, packet.packetUid);
                Assert.Equal(7UL, packet.gameFrameCount);
                Assert.True(packet.shiftlightsRpmValid);
                Assert.Equal(3, packet.vehicleGearIndex);
                Assert.Equal(10, packet.vehicleGearIndexReverse);
                Assert.Equal(6u, packet.vehicleGearMaximum);
                Assert.Equal(7000f, packet.shiftlightsRpmEnd);
                Assert.Equal(30f, packet.vehicleVelocityZ);
                Assert.Equal(-2f, packet.vehicleAccelerationY);
                Assert.Equal(0.6f, packet.vehicleForwardDirectionX);
                Assert.Equal(0.3f, packet.vehicleHubVelocityFR);
                Assert.Equal(7500f, packet.vehicleEngineRpmMax);
                Assert.Equal(5500f, packet.vehicleEngineRpmCurrent);
                Assert.Equal(0.4f, packet.vehicleBrake);
                Assert.Equal(1234.5, packet.stageCurrentDistance);
                Assert.Equal(9876.25, packet.stageLength);
                // 30 m/s is 129 (km/h times 1.2), so speed 193 and brake 0.4 * 129 * 2 = 103;
                // 5500 of 7500 rpm is 187.
                Assert.Equal(new List<(uint, uint)> { (1, full(103)), (1, full(193)), (16, full(187)) }, pulses(pad));
            }
            finally
            {
                connection.DisconnectUDP();
                connection.Dispose();
                pad.Dispose();
            }
        }

        [Fact]
        public void ReceivingGoesOnAfterAHandlerThrows()
        {
            int port = freePort();
            var received = new BlockingCollection<byte>();
            var connection = new UdpGameConnection(port);
            // The byte is recorded before the throw, so the first take proves datagram 1 reached
            // the handler even though the handler then throws.
            connection.OnReciveDataFromGame += (sender, e) => { received.Add(e.gameData[0]); if (e.gameData[0] == 1) throw new InvalidOperationException(); };
            try
            {
                send(port, new byte[] { 1 });
                Assert.True(received.TryTake(out _, 5000));
                // Datagram 2 arriving shows that receiving continued after the handler's
                // exception.
                send(port, new byte[] { 2 });
                Assert.True(received.TryTake(out byte second, 5000));
                Assert.Equal(2, second);
            }
            finally { connection.DisconnectUDP(); }
        }

        [Fact]
        public void DisposeWithoutDisconnectReleasesThePort()
        {
            // As at the end of a using block.
            foreach (Func<int, IDisposable> open in new Func<int, IDisposable>[] { p => new UdpGameConnection(p), p => new DirtRallyConnection(p), p => new ClsAutomobilistaConnection(p) })
            {
                int port = freePort();
                open(port).Dispose();
                // Mono binds with address reuse, so only an exclusive bind shows the port still held.
                using (var alone = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
                    alone.Bind(new IPEndPoint(IPAddress.Any, port));
            }
        }

        /// <summary>
        /// A folder below the user profile, moved aside for the test and put back afterwards. The
        /// configure jobs write below the profile, which Mono takes from HOME when it starts.
        /// </summary>
        sealed class ProfileFolder : IDisposable
        {
            /// <summary>
            /// Full path of the folder the test works in; the configure job writes below it.
            /// </summary>
            public readonly string path;
            /// <summary>
            /// Where a folder that already existed at path waits during the test.
            /// </summary>
            readonly string backup;
            /// <summary>
            /// The topmost folder on the way to path that did not exist when the test began;
            /// Dispose deletes it with everything below it.
            /// </summary>
            readonly string created;

            public ProfileFolder(params string[] parts)
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Path.Combine(parts));
                backup = path + ".ixlano-tests";
                // Moving an existing folder aside lets the job start from nothing, as on a fresh
                // install.
                if (Directory.Exists(path)) Directory.Move(path, backup);
                created = path;
                // Climbs from path's parent for as long as the folder is missing. For example, if
                // Documents exists but My Games does not, created ends as Documents/My Games; if
                // My Games exists, created stays path.
                for (string parent = Path.GetDirectoryName(path); !Directory.Exists(parent); parent = Path.GetDirectoryName(parent)) created = parent;
            }

            public void Dispose()
            {
                // Deletes first so the moved-aside folder can take its path back, because
                // Directory.Move throws if the target already exists.
                if (Directory.Exists(created)) Directory.Delete(created, true);
                if (Directory.Exists(backup)) Directory.Move(backup, path);
            }
        }

        [Fact]
        public async Task ConfigureDirtRallySeedsOrEnablesHardwareSettings()
        {
            using (var folder = new ProfileFolder("Documents", "My Games", "DiRT Rally 2.0"))
            {
                string file = Path.Combine(folder.path, "hardwaresettings", "hardware_settings_config.xml");
                // The folder was moved aside, so the job finds no settings file and must write the
                // resource copy unchanged.
                Assert.True(await new InitializeGames().configureGameById(4));
                Assert.Equal(Resources.hardware_settings_config, File.ReadAllText(file));
                XElement udp = XDocument.Load(file).Root.Element("motion_platform").Element("udp");
                Assert.Equal("true", (string)udp.Attribute("enabled"));
                Assert.Equal("3", (string)udp.Attribute("extradata"));

                // The player's own file is edited in place.
                File.WriteAllText(file, "<hardware_settings_config><audio volume=\"3\" /><motion_platform><udp enabled=\"false\" extradata=\"0\" ip=\"127.0.0.1\" port=\"20779\" delay=\"1\" /></motion_platform></hardware_settings_config>");
                // Runs again over a file with udp disabled and extradata 0. The assertions show
                // those two attributes set, while port and the audio volume keep the values
                // already in the file.
                Assert.True(await new InitializeGames().configureGameById(4));
                XElement root = XDocument.Load(file).Root;
                udp = root.Element("motion_platform").Element("udp");
                Assert.Equal("true", (string)udp.Attribute("enabled"));
                Assert.Equal("3", (string)udp.Attribute("extradata"));
                Assert.Equal("20779", (string)udp.Attribute("port"));
                Assert.Equal("3", (string)root.Element("audio").Attribute("volume"));
            }
        }

        [Fact]
        public async Task ConfigureWrcWritesStructureAndAddsPacketToConfig()
        {
            using (var folder = new ProfileFolder("Documents", "My Games", "WRC"))
            {
                string config = Path.Combine(folder.path, "telemetry", "config.json");
                // With no telemetry folder present, the job creates the structure file and a
                // config.json holding one entry.
                Assert.True(await new InitializeGames().configureGameById(62));
                Assert.Equal(Resources.wrc_ixlano, File.ReadAllText(Path.Combine(folder.path, "telemetry", "udp", "wrc_ixlano.json")));
                JsonArray packets = JsonNode.Parse(File.ReadAllText(config))["udp"]["packets"].AsArray();
                JsonNode entry = Assert.Single(packets);
                Assert.Equal("wrc_ixlano", entry["structure"].GetValue<string>());
                Assert.Equal("session_update", entry["packet"].GetValue<string>());
                Assert.Equal("127.0.0.1", entry["ip"].GetValue<string>());
                Assert.Equal(20777, entry["port"].GetValue<int>());
                Assert.Equal(-1, entry["frequencyHz"].GetValue<int>());
                Assert.True(entry["bEnabled"].GetValue<bool>());

                // An existing config keeps its entries and gets ours once.
                File.WriteAllText(config, "{\"udp\":{\"packets\":[{\"structure\":\"wrc\",\"packet\":\"session_update\",\"ip\":\"127.0.0.1\",\"port\":20778,\"frequencyHz\":-1,\"bEnabled\":true}]}}");
                // Two runs over a config that already holds one other entry leave exactly two
                // entries, the existing one first. The job appends its entry once and does not add
                // it again on a repeat run.
                Assert.True(await new InitializeGames().configureGameById(62));
                Assert.True(await new InitializeGames().configureGameById(62));
                packets = JsonNode.Parse(File.ReadAllText(config))["udp"]["packets"].AsArray();
                Assert.Equal(new[] { "wrc", "wrc_ixlano" }, packets.Select(p => p["structure"].GetValue<string>()));
            }
        }

        [Fact]
        public async Task ConfigureBeamNgInstallsProtocolThatSendsThePacket()
        {
            // A fresh folder named with a GUID, so runs never collide; the registry entry below
            // points the job at it.
            string game = Path.Combine(Path.GetTempPath(), "ixlano-beamng-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(game);
            // The game's uninstall entry, in Mono's file-backed registry; the topmost key that did
            // not exist is removed afterwards.
            string entry = Constant.uninstallKey + @"\IXLANO.Tests.BeamNG";
            string created = entry;
            // Walks up from the entry's parent key while that key is missing, so created ends at
            // the topmost key CreateSubKey will add. For example, if the uninstall key already
            // exists, created stays the entry itself.
            for (string parent = entry.Substring(0, entry.LastIndexOf('\\')); parent.Length > 0 && Registry.LocalMachine.OpenSubKey(parent) == null; parent = parent.Contains("\\") ? parent.Substring(0, parent.LastIndexOf('\\')) : "") created = parent;
            // InstallLocation names the temporary folder, so the installed-script check below can
            // pass only if the job finds the game folder through this entry.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(entry))
            {
                key.SetValue("DisplayName", "BeamNG.drive");
                key.SetValue("InstallLocation", game);
            }
            try
            {
                Assert.True(await new InitializeGames().configureGameById(74));
                byte[] installed = File.ReadAllBytes(Path.Combine(game, "lua", "vehicle", "protocols", "HFSextras.lua"));
                Assert.Equal(Resources.HFSextras, installed);
                string script = System.Text.Encoding.UTF8.GetString(installed);

                // The struct the script sends is, field for field, the packet the connection reads.
                string definition = Regex.Match(script, @"getStructDefinition\(\)\s*return \[\[(.*?)\]\]", RegexOptions.Singleline).Groups[1].Value;
                int offset = 0;
                // Each match is one declaration: a type, a name and an optional array count. The
                // offset advances 4 for a float or int and by the count for a char array. For
                // example, a float at 0 puts the next field at 4, and a char array of 8 at 4 puts
                // the field after it at 12.
                foreach (Match field in Regex.Matches(definition, @"^\s*(float|int|char)\s+(\w+)(?:\[(\d+)\])?;", RegexOptions.Multiline))
                {
                    string name = field.Groups[2].Value;
                    // GetField returns null for a name the struct lacks, so reading FieldType then
                    // throws and the test fails.
                    Type type = typeof(BeamNGTelemetryPacket).GetField(name).FieldType;
                    // A char array must map to a byte[] field.
                    Assert.Equal(field.Groups[1].Value == "float" ? typeof(float) : field.Groups[1].Value == "int" ? typeof(int) : typeof(byte[]), type);
                    // Marshal.OffsetOf gives the field's offset in the struct's marshaled layout,
                    // which must match the running offset from the script.
                    Assert.Equal(offset, (int)Marshal.OffsetOf(typeof(BeamNGTelemetryPacket), name));
                    offset += field.Groups[3].Success ? int.Parse(field.Groups[3].Value) : 4;
                }
                // Both the summed script size and the marshaled struct must be 1228 bytes, the
                // datagram length the BeamNG receive test sends.
                Assert.Equal(1228, offset);
                Assert.Equal(1228, Marshal.SizeOf(typeof(BeamNGTelemetryPacket)));
            }
            finally
            {
                // Removes only the keys the test added, then the temporary install folder with the
                // installed script.
                Registry.LocalMachine.DeleteSubKeyTree(created);
                Directory.Delete(game, true);
            }
        }
    }
}
