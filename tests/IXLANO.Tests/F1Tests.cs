/*
 * Opens each F1 connection on a free loopback port, sends it hand-built datagrams over UdpClient,
 * and gathers what its events raise into a BlockingCollection so each decoded packet can be
 * checked in arrival order. datagram writes the header, and telemetry, motion and motionEx fill in
 * the player's record on top of it. Where a test builds a Pad, the same events are also wired to
 * the pad's GameControlEffects handlers, either directly or through the join methods. runs then
 * folds the pulses the pad queued into (amplitude, motor mask) pairs for comparison. Handlers are
 * attached before anything is sent, and every test disconnects in finally so the next test can
 * bind again.
 */
using IXLANO.Common;
using IXLANO.Games;
using IXLANO.Games.F12020;
using IXLANO.Games.F12021;
using IXLANO.Games.F12022;
using IXLANO.Games.F12023;
using IXLANO.Games.F12024;
using IXLANO.Games.F12025;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// Sends datagrams in the games' public UDP layouts to each F1 connection on 127.0.0.1 and checks
    /// the packets it raises and, where GameControlEffects has the game's handlers, what they queue on
    /// the pad. The player car is car 3; every other car is left zero.
    /// </summary>
    public class F1Tests
    {
        /// <summary>
        /// datagram writes this index into the header, and every builder puts the player's data at
        /// header + 3 × record size. A decoder that ignored the index would read car 0, which is
        /// all zeros, and the asserts would fail.
        /// </summary>
        const byte Player = 3;

        /// <summary>Motor masks: every motor; each wheel's seat motor.</summary>
        const uint All = 0xFF, FL = 1u << (int)SeatMotors.SeatFL, FR = 1u << (int)SeatMotors.SeatFR, RL = 1u << (int)SeatMotors.SeatRL, RR = 1u << (int)SeatMotors.SeatRR;

        /// <summary>
        /// Binding to port 0 lets the OS pick a free port. The probe is closed on leaving the using
        /// block, so the connection under test can bind the same number.
        /// </summary>
        static int freePort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        /// <summary>
        /// One client sends every datagram, in the order given. The tests rely on this order when
        /// they take raised packets one by one with next.
        /// </summary>
        static void send(int port, params byte[][] datagrams)
        {
            using (var client = new UdpClient())
                foreach (byte[] d in datagrams)
                    client.Send(d, d.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <summary>
        /// Waits up to 5 s for the next raised object. Assert.IsType needs the exact type, so a
        /// packet of the wrong kind or the wrong game fails here. The calls to next must follow the
        /// send order.
        /// </summary>
        static T next<T>(BlockingCollection<object> raised)
        {
            Assert.True(raised.TryTake(out object packet, 5000), "nothing raised");
            return Assert.IsType<T>(packet);
        }

        static void nothingMore(BlockingCollection<object> raised)
        {
            // Passes only if nothing arrives within 300 ms. On a timeout packet is null and the
            // assert holds; otherwise the message names the stray object.
            Assert.False(raised.TryTake(out object packet, 300), "unexpected " + packet);
        }

        /// <summary>Header: 24 bytes with the id at byte 5 up to format 2022, 29 bytes with the id at byte 6 from 2023.</summary>
        static byte[] datagram(int length, ushort format, byte packetId, out int header)
        {
            // The buffer starts all zero, so each field the builders don't write reads as zero.
            var bytes = new byte[length];
            // BitConverter writes in host byte order, so the layouts below assume a little-endian
            // host.
            BitConverter.GetBytes(format).CopyTo(bytes, 0);
            // The branch is taken from the format: 2021 gives a 24-byte header, and 2023, 2024 and
            // 2025 give 29.
            header = format >= 2023 ? 29 : 24;
            bytes[format >= 2023 ? 6 : 5] = packetId;
            // The player car index sits two bytes before the header's end: byte 22 in the 24-byte
            // header, byte 27 in the 29-byte one.
            bytes[header - 2] = Player;
            return bytes;
        }

        /// <summary>Car telemetry: 180 kph, throttle 0.75, brake 0.25, gear 5, 11000 rpm, rev lights 98 %, front left on grass, rear left on gravel.</summary>
        static byte[] telemetry(int length, ushort format)
        {
            // Packet id 6 is the one the connections raise as car telemetry.
            byte[] bytes = datagram(length, format, 6, out int header);
            // Records are 58 bytes in 2020 and 60 bytes after it, so car 3 starts at 24 + 174 =
            // 198 in 2020, 24 + 180 = 204 in 2021 and 2022, and 29 + 180 = 209 from 2023.
            int car = header + Player * (format == 2020 ? 58 : 60);
            BitConverter.GetBytes((ushort)180).CopyTo(bytes, car);
            // Throttle is a float at +2 and brake a float at +10. assertTelemetry expects exactly
            // 0.75 and 0.25, which are both exact in binary.
            BitConverter.GetBytes(0.75f).CopyTo(bytes, car + 2);
            BitConverter.GetBytes(0.25f).CopyTo(bytes, car + 10);
            bytes[car + 15] = 5;
            BitConverter.GetBytes((ushort)11000).CopyTo(bytes, car + 16);
            bytes[car + 19] = 98;
            // The surface block is four bytes at record offset 54 in 2020 and 56 after it.
            int surface = car + (format == 2020 ? 54 : 56); // rear left, rear right, front left, front right
            // Rear left gets 4, which assertTelemetry must read as Gravel, and front left (surface
            // + 2) gets 7, which it must read as Grass. Both right-hand wheels stay 0.
            bytes[surface] = 4;
            bytes[surface + 2] = 7;
            return bytes;
        }

        /// <summary>Motion: the player's longitudinal g is 1.5; the player's wheel block at wheelsAt holds 0.1, 0.2, 0.3, 0.4 (RL, RR, FL, FR).</summary>
        static byte[] motion(int length, ushort format, int wheelsAt = -1)
        {
            // Packet id 0 is motion. Records are 60 bytes in every format, and the longitudinal g
            // float is at +40.
            byte[] bytes = datagram(length, format, 0, out int header);
            BitConverter.GetBytes(1.5f).CopyTo(bytes, header + Player * 60 + 40);
            // The wheel block is written only when asked for. The 2020 tests put it at 24 + 22 ×
            // 60 + 16 = 1360, just after the four position floats, so it is read as suspension
            // velocity; 2021 and 2022 put it at 1344, right after the 22 records. The 1349-byte
            // motion datagrams from 2023 on are exactly 29 + 22 × 60 bytes and carry no wheel
            // block.
            if (wheelsAt >= 0)
                wheels(bytes, wheelsAt);
            return bytes;
        }

        /// <summary>Motion ex: suspension position (RL, RR, FL, FR) right after the 29-byte header: 0.1, 0.2, 0.3, 0.4 times step / 0.1.</summary>
        static byte[] motionEx(int length, ushort format, float step = 0.1f)
        {
            // Packet id 13 is motion ex. Its four suspension position floats start at the header's
            // end, so they begin at byte 29.
            byte[] bytes = datagram(length, format, 13, out int header);
            wheels(bytes, header, step);
            return bytes;
        }

        /// <summary>
        /// Writes four floats, step × 1 up to step × 4, in the order RL, RR, FL, FR. With step 0.2
        /// these are 0.2, 0.4, 0.6 and 0.8.
        /// </summary>
        static void wheels(byte[] bytes, int offset, float step = 0.1f)
        {
            for (int i = 0; i < 4; i++)
                BitConverter.GetBytes(step * (i + 1)).CopyTo(bytes, offset + i * 4);
        }

        /// <summary>
        /// The 16 ms pulses queued on the pad, in order, as runs of one amplitude with the motors each
        /// reached. sendDataToMotors drives a setting's motors in ascending order, so a motor not above
        /// the one before starts the next run.
        /// </summary>
        static List<(uint amplitude, uint motors)> runs(List<(int motor, uint duration, uint amplitude)> queued)
        {
            // Each entry pairs one amplitude with the mask of the motors that received it in one
            // consecutive ascending run.
            var result = new List<(uint amplitude, uint motors)>();
            int previous = int.MaxValue;
            foreach (var (motor, duration, amplitude) in queued)
            {
                // Every pulse must last exactly 16 ms, whatever its amplitude.
                Assert.Equal(16u, duration);
                // A pulse joins the current run only if its motor is higher and its amplitude
                // equal. A brake pulse on motors 0 to 7 at one level therefore folds into (level,
                // 0xFF). Two settings with the same level still stay apart, because the second one
                // starts again at a lower motor.
                if (motor > previous && result[result.Count - 1].amplitude == amplitude)
                    result[result.Count - 1] = (amplitude, result[result.Count - 1].motors | 1u << motor);
                else
                    result.Add((amplitude, 1u << motor));
                previous = motor;
            }
            return result;
        }

        /// <summary>
        /// Telemetry then motion from F1Tests' datagrams with brake, road rumble and acceleration on, in
        /// the 2021 format (levels scaled by the slider, 2.55 * 100 = 254): brake 0.25 * 255 = 63 on every
        /// motor, rumble 111.8 mph * 1.35 = 150 under the wheels on grass and gravel, then 1.5 g at
        /// throttle 0.75 unscaled.
        /// </summary>
        static readonly List<(uint, uint)> Format2021 = new List<(uint, uint)> { (Pad.full(63), All), (Pad.full(150), FL | RL), (254, All) };

        /// <summary>As GameViewModel.connectF12023 joins the F1 23 connection to the effects (its handlers inlined).</summary>
        static void joinF12023(ClsF12023Connection connection, GameControlEffects effects)
        {
            // This event gives one argument per format. A null F1 23 packet sends the 2021-format
            // telemetry to the shared 2021/2022 handler.
            connection.OnCarTelemetryDataReceive += (packet, packet21) =>
            {
                if (packet == null) effects.carTelemetryData20212022(packet21);
                else if (packet21 == null) effects.carTelemetryF12023(packet);
            };
            // Motion is dispatched the same way, picking the F1 23 handler or the F1 2021 one by
            // which argument is set.
            connection.OnMotionDataReceive += (packet, packet21) =>
            {
                if (packet != null) effects.carMotionTelemetryDataF12023(packet);
                else effects.carMotionTelemetryDataF12021(packet21);
            };
            // F1 23 has a single motion ex format, so the handler is attached directly with no
            // null check.
            connection.OnMotionExDataReceive += effects.motionExtraTelemetryDataF12023;
        }

        /// <summary>
        /// As GameViewModel.connectF12024 joins the F1 24 connection to the effects (its handlers
        /// inlined): motion goes through F1 23's motionTelemetryDataF12023.
        /// </summary>
        static void joinF12024(ClsF12024Connection connection, GameControlEffects effects)
        {
            // A null F1 24 packet falls back to the 2021/2022 handler. The F1 24 test relies on
            // this when it closes with a 2021-format telemetry datagram.
            connection.OnCarTelemetryDataReceive += (packet, packet21) =>
            {
                if (packet != null) effects.carTelemetryF12024(packet);
                else effects.carTelemetryData20212022(packet21);
            };
            // Motion uses F1 23's handler, because F1 24 raises F1_2023.MotionPacket.
            connection.OnMotionDataReceive += (packet, packet21) =>
            {
                if (packet != null) effects.carMotionTelemetryDataF12023(packet);
                else effects.carMotionTelemetryDataF12021(packet21);
            };
            // Motion ex picks the F1 24 handler, or the F1 23 one when only the older packet is
            // set.
            connection.OnMotionExDataReceive += (packet, packet23) =>
            {
                if (packet != null) effects.motionExtraTelemetryDataF12024(packet);
                else effects.motionExtraTelemetryDataF12023(packet23);
            };
        }

        /// <summary>As GameViewModel.connectF12025 joins the F1 25 connection to the effects (its handlers inlined).</summary>
        static void joinF12025(ClsF12025Connection connection, GameControlEffects effects)
        {
            // F1 25 raises a single telemetry argument, and a null one is dropped.
            connection.OnCarTelemetryDataReceive += packet =>
            {
                if (packet != null) effects.carTelemetryF12025(packet);
            };
            // The checks run from newest to oldest, and the first non-null packet decides the
            // handler.
            connection.OnMotionExDataReceive += (packet, packet24, packet23) =>
            {
                if (packet != null) effects.motionExTelemetryF12025(packet);
                else if (packet24 != null) effects.motionExtraTelemetryDataF12024(packet24);
                else if (packet23 != null) effects.motionExtraTelemetryDataF12023(packet23);
            };
            // Motion has no older-format branch here, and a null packet is ignored.
            connection.OnMotionDataReceive += packet =>
            {
                if (packet != null) effects.motionTelemetryF12025(packet);
            };
        }

        /// <summary>
        /// The fields are passed in one by one, because each game decodes into its own types that
        /// only share field names. The enums are compared by name, so any game's surface and
        /// packet-type enums fit.
        /// </summary>
        static void assertTelemetry(byte playerCarIndex, ushort speedKph, float speedMph, float throttle, float brake, sbyte gear,
            ushort engineRpm, byte revLights, Enum surfaceFrontLeft, Enum surfaceRearLeft, Enum packetType)
        {
            Assert.Equal(Player, playerCarIndex);
            Assert.Equal(180, speedKph);
            // The precision argument rounds both values to one decimal place, and 180 kph is about
            // 111.85 mph.
            Assert.Equal(111.8, speedMph, 1);
            Assert.Equal(0.75f, throttle);
            Assert.Equal(0.25f, brake);
            Assert.Equal(5, gear);
            Assert.Equal(11000, engineRpm);
            Assert.Equal(98, revLights);
            Assert.Equal("Grass", surfaceFrontLeft.ToString());
            Assert.Equal("Gravel", surfaceRearLeft.ToString());
            Assert.Equal("CarTelemetry", packetType.ToString());
        }

        /// <summary>
        /// The arrays compare exactly, because the expected floats come from the same step × n
        /// arithmetic that wheels wrote into the datagram.
        /// </summary>
        static void assertWheels(float rearLeft, float rearRight, float frontLeft, float frontRight, float step = 0.1f)
        {
            Assert.Equal(new[] { step, step * 2, step * 3, step * 4 }, new[] { rearLeft, rearRight, frontLeft, frontRight });
        }

        /// <summary>
        /// Builds the pad without the brake effect, so only rumble and acceleration can show up in
        /// its pulses.
        /// </summary>
        [Fact]
        public void F12020TelemetryAndMotionAreRaisedDecodedAndReachThePad()
        {
            int port = freePort();
            var raised = new BlockingCollection<object>();
            using var pad = new Pad(GameList.F1_2020, Effects.ROAD_RUMBLE, Effects.ACCELERATION_G_FOURCE);
            var connection = new ClsF12020Connection(port);
            // These handlers are attached before the pad's, so the packets are taken for
            // inspection whatever the pad handlers do.
            connection.OnCarTelemetryDataReceive += p => raised.Add(p);
            connection.OnMotionDataReceive += p => raised.Add(p);
            // As GameViewModel.connectF12020 (carTelemetryData2020, motionTelemetryData2020).
            connection.OnCarTelemetryDataReceive += pad.Effects.updateCarTelemetryF12020;
            connection.OnMotionDataReceive += pad.Effects.motionTelemetryDataF12020;
            try
            {
                // F1 2020: 1307-byte telemetry, 1464-byte motion with suspension velocity after the positions.
                send(port, telemetry(1307, 2020), motion(1464, 2020, 24 + 22 * 60 + 16));
                // The player's record is picked by the decoded PlayerCarIndex, which checks the
                // header byte as well.
                var t = next<Codemasters.F1_2020.TelemetryPacket>(raised);
                var c = t.FieldTelemetryData[t.PlayerCarIndex];
                assertTelemetry(t.PlayerCarIndex, c.SpeedKph, c.SpeedMph, c.Throttle, c.Brake, c.Gear, c.EngineRpm, c.RevLightsPercentage, c.SurfaceType_FrontLeft, c.SurfaceType_RearLeft, t.PacketType);
                var m = next<Codemasters.F1_2020.MotionPacket>(raised);
                Assert.Equal(1.5f, m.FieldMotionData[m.PlayerCarIndex].gForceLongitudinal);
                var w = m.SuspensionVelocity;
                assertWheels(w.RearLeft, w.RearRight, w.FrontLeft, w.FrontRight);
                // Rumble under the wheels on grass and gravel, then 1.5 g at throttle 0.75: F1 2020 plays
                // every level at the slider's full 254.
                Assert.Equal(new List<(uint, uint)> { (254, FL | RL), (254, All) }, runs(pad.played(10)));
            }
            finally { connection.DisconnectUDP(); }
        }

        /// <summary>
        /// Only the car status event is attached, and no pad is built.
        /// </summary>
        [Fact]
        public void F12020CarStatusRaisesThePlayerCarsRecord()
        {
            int port = freePort();
            var raised = new BlockingCollection<object>();
            var connection = new ClsF12020Connection(port);
            connection.OnCarStatusDataReceive += p => raised.Add(p);
            try
            {
                // F1 2020 car status: 22 records of 60 bytes; the player's fuel in tank at 5, max rpm at 17.
                byte[] status = datagram(1344, 2020, 7, out int header);
                // Car 3's record starts at 24 + 180 = 204. The fuel float goes at 209 and the
                // ushort max rpm at 221.
                BitConverter.GetBytes(42.5f).CopyTo(status, header + Player * 60 + 5);
                BitConverter.GetBytes((ushort)12000).CopyTo(status, header + Player * 60 + 17);
                send(port, status);
                // The event raises the player's single record, not the whole packet.
                var s = next<Codemasters.F1_2020.CarStatusPacket.CarStatusData>(raised);
                Assert.Equal(42.5f, s.FuelInTank);
                Assert.Equal(12000, s.MaxRpm);
            }
            finally { connection.DisconnectUDP(); }
        }

        /// <summary>
        /// Brake is on here as well, which adds a run on every motor ahead of rumble and
        /// acceleration.
        /// </summary>
        [Fact]
        public void F12021TelemetryAndMotionAreRaisedDecodedAndReachThePad()
        {
            int port = freePort();
            var raised = new BlockingCollection<object>();
            using var pad = new Pad(GameList.F1_2021, Effects.BREAK, Effects.ROAD_RUMBLE, Effects.ACCELERATION_G_FOURCE);
            var connection = new ClsF12021Connection(port);
            connection.OnCarTelemetryDataReceive += p => raised.Add(p);
            connection.OnMotionDataReceive += p => raised.Add(p);
            // As GameViewModel.connectF12021 (carTelemetryData20212022, carMotionData20212022).
            connection.OnCarTelemetryDataReceive += pad.Effects.carTelemetryData20212022;
            connection.OnMotionDataReceive += pad.Effects.carMotionTelemetryDataF12021;
            try
            {
                // The 1347-byte telemetry is 3 bytes longer than 24 + 22 × 60. The motion wheel
                // block at 1344 is read as suspension position, not velocity.
                send(port, telemetry(1347, 2021), motion(1464, 2021, 24 + 22 * 60));
                var t = next<Codemasters.F1_2021.TelemetryPacket>(raised);
                var c = t.FieldTelemetryData[t.PlayerCarIndex];
                assertTelemetry(t.PlayerCarIndex, c.SpeedKph, c.SpeedMph, c.Throttle, c.Brake, c.Gear, c.EngineRpm, c.RevLightsPercentage, c.SurfaceType_FrontLeft, c.SurfaceType_RearLeft, t.PacketType);
                var m = next<Codemasters.F1_2021.MotionPacket>(raised);
                Assert.Equal(1.5f, m.FieldMotionData[m.PlayerCarIndex].gForceLongitudinal);
                var w = m.SuspensionPosition;
                assertWheels(w.RearLeft, w.RearRight, w.FrontLeft, w.FrontRight);
                // 18 pulses: 8 for brake, 2 for rumble and 8 for acceleration.
                Assert.Equal(Format2021, runs(pad.played(18)));
            }
            finally { connection.DisconnectUDP(); }
        }

        /// <summary>
        /// The 2022 format uses the 2021 layout and is decoded into the Codemasters.F1_2021 types.
        /// </summary>
        [Fact]
        public void F122TelemetryAndMotionAreRaisedDecodedAndReachThePad()
        {
            int port = freePort();
            var raised = new BlockingCollection<object>();
            using var pad = new Pad(GameList.F1_22, Effects.BREAK, Effects.ROAD_RUMBLE, Effects.ACCELERATION_G_FOURCE);
            var connection = new ClsF12022Connection(port);
            connection.OnCarTelemetryDataReceive += p => raised.Add(p);
            connection.OnMotionDataReceive += p => raised.Add(p);
            // As GameViewModel.connectF12022: F1 22 shares F1 2021's handlers.
            connection.OnCarTelemetryDataReceive += pad.Effects.carTelemetryData20212022;
            connection.OnMotionDataReceive += pad.Effects.carMotionTelemetryDataF12021;
            try
            {
                send(port, telemetry(1347, 2022), motion(1464, 2022, 24 + 22 * 60));
                var t = next<Codemasters.F1_2021.TelemetryPacket>(raised);
                var c = t.FieldTelemetryData[t.PlayerCarIndex];
                assertTelemetry(t.PlayerCarIndex, c.SpeedKph, c.SpeedMph, c.Throttle, c.Brake, c.Gear, c.EngineRpm, c.RevLightsPercentage, c.SurfaceType_FrontLeft, c.SurfaceType_RearLeft, t.PacketType);
                var w = next<Codemasters.F1_2021.MotionPacket>(raised).SuspensionPosition;
                assertWheels(w.RearLeft, w.RearRight, w.FrontLeft, w.FrontRight);
                Assert.Equal(Format2021, runs(pad.played(18)));
            }
            finally { connection.DisconnectUDP(); }
        }

        /// <summary>
        /// Suspension is on, so each motion ex can add pulses for single wheels.
        /// </summary>
        [Fact]
        public void F123TelemetryMotionAndMotionExAreRaisedDecodedAndReachThePad()
        {
            int port = freePort();
            var raised = new BlockingCollection<object>();
            using var pad = new Pad(GameList.F1_23, Effects.BREAK, Effects.ROAD_RUMBLE, Effects.ACCELERATION_G_FOURCE, Effects.Suspension);
            var connection = new ClsF12023Connection(port);
            // The null-coalesce adds whichever of the two arguments is set.
            connection.OnCarTelemetryDataReceive += (p, p21) => raised.Add((object)p ?? p21);
            connection.OnMotionDataReceive += (p, p21) => raised.Add((object)p ?? p21);
            connection.OnMotionExDataReceive += p => raised.Add(p);
            joinF12023(connection, pad.Effects);
            try
            {
                // The second motion ex doubles every suspension position.
                send(port, telemetry(1352, 2023), motion(1349, 2023), motionEx(217, 2023), motionEx(217, 2023, 0.2f));
                var t = next<F1_2023.TelemetryPacket>(raised);
                var c = t.FieldTelemetryData[t.PlayerCarIndex];
                assertTelemetry(t.PlayerCarIndex, c.SpeedKph, c.SpeedMph, c.Throttle, c.Brake, c.Gear, c.EngineRpm, c.RevLightsPercentage, c.SurfaceType_FrontLeft, c.SurfaceType_RearLeft, t.PacketType);
                var m = next<F1_2023.MotionPacket>(raised);
                Assert.Equal(1.5f, m.FieldMotionData[m.PlayerCarIndex].gForceLongitudinal);
                // The second motion ex is still raised and left in the collection, because only
                // the first is inspected.
                var ex = next<F1_2023.MotionEx>(raised);
                Assert.Equal(F1_2023.PacketType.MotionEx, ex.PacketType);
                var w = ex.SuspensionPosition;
                assertWheels(w.RearLeft, w.RearRight, w.FrontLeft, w.FrontRight);
                // As in the 2021 format, but F1 23 scales the acceleration too (286 -> 284); the first
                // motion ex only sets where each wheel stands, the second pulses each wheel by its rise
                // times 100: FL 30, FR 40, RL 10, RR 20.
                Assert.Equal(new List<(uint, uint)> { (Pad.full(63), All), (Pad.full(150), FL | RL), (Pad.full(286), All),
                    (Pad.full(30), FL), (Pad.full(40), FR), (Pad.full(10), RL), (Pad.full(20), RR) }, runs(pad.played(22)));
            }
            finally { connection.DisconnectUDP(); }
        }

        /// <summary>
        /// The status events carry a bool, so this collection holds only true and false.
        /// </summary>
        [Fact]
        public void F123RaisesConnectStatusChanges()
        {
            int port = freePort();
            var raised = new BlockingCollection<bool>();
            var connection = new ClsF12023Connection(port);
            connection.OnConnectStatusChanged += raised.Add;
            try
            {
                send(port, telemetry(1352, 2023));
                // The first datagram must raise true.
                Assert.True(raised.TryTake(out bool connected, 5000) && connected);
                // No datagram for 500 ms.
                Assert.True(raised.TryTake(out connected, 5000) && !connected);
            }
            finally { connection.DisconnectUDP(); }
        }

        /// <summary>
        /// The same F1 23 connection must decode a 2021-format stream.
        /// </summary>
        [Fact]
        public void F123TakesThe2021FormatByItsPacketFormatFieldAndReachesThePad()
        {
            int port = freePort();
            var raised = new BlockingCollection<object>();
            using var pad = new Pad(GameList.F1_23, Effects.BREAK, Effects.ROAD_RUMBLE, Effects.ACCELERATION_G_FOURCE);
            var connection = new ClsF12023Connection(port);
            connection.OnCarTelemetryDataReceive += (p, p21) => raised.Add((object)p ?? p21);
            connection.OnMotionDataReceive += (p, p21) => raised.Add((object)p ?? p21);
            joinF12023(connection, pad.Effects);
            try
            {
                // In these datagrams byte 6 is 0, so only the packet format field points to byte 5.
                send(port, telemetry(1347, 2021), motion(1464, 2021, 24 + 22 * 60));
                var t = next<Codemasters.F1_2021.TelemetryPacket>(raised);
                var c = t.FieldTelemetryData[t.PlayerCarIndex];
                assertTelemetry(t.PlayerCarIndex, c.SpeedKph, c.SpeedMph, c.Throttle, c.Brake, c.Gear, c.EngineRpm, c.RevLightsPercentage, c.SurfaceType_FrontLeft, c.SurfaceType_RearLeft, t.PacketType);
                var w = next<Codemasters.F1_2021.MotionPacket>(raised).SuspensionPosition;
                assertWheels(w.RearLeft, w.RearRight, w.FrontLeft, w.FrontRight);
                // The pad sees exactly what F1 2021's own connection produces.
                Assert.Equal(Format2021, runs(pad.played(18)));
            }
            finally { connection.DisconnectUDP(); }
        }

        [Fact]
        public void F124TelemetryMotionAndMotionExAreRaisedDecodedAndReachThePad()
        {
            int port = freePort();
            var raised = new BlockingCollection<object>();
            using var pad = new Pad(GameList.F1_24, Effects.BREAK, Effects.ROAD_RUMBLE, Effects.ACCELERATION_G_FOURCE, Effects.Suspension);
            var connection = new ClsF12024Connection(port);
            connection.OnCarTelemetryDataReceive += (p, p21) => raised.Add((object)p ?? p21);
            connection.OnMotionDataReceive += (p, p21) => raised.Add((object)p ?? p21);
            connection.OnMotionExDataReceive += (p, p23) => raised.Add((object)p ?? p23);
            joinF12024(connection, pad.Effects);
            try
            {
                // The second motion ex doubles every suspension position.
                send(port, telemetry(1352, 2024), motion(1349, 2024), motionEx(237, 2024), motionEx(237, 2024, 0.2f), telemetry(1347, 2021));
                var t = next<F1_2024.TelemetryPacket>(raised);
                var c = t.FieldTelemetryData[t.PlayerCarIndex];
                assertTelemetry(t.PlayerCarIndex, c.SpeedKph, c.SpeedMph, c.Throttle, c.Brake, c.Gear, c.EngineRpm, c.RevLightsPercentage, c.SurfaceType_FrontLeft, c.SurfaceType_RearLeft, t.PacketType);
                // F1 24 motion is decoded as F1 23's MotionPacket.
                var m = next<F1_2023.MotionPacket>(raised);
                Assert.Equal(1.5f, m.FieldMotionData[m.PlayerCarIndex].gForceLongitudinal);
                var ex = next<F1_2024.MotionEx>(raised);
                Assert.Equal(F1_2024.PacketType.MotionEx, ex.PacketType);
                var w = ex.SuspensionPosition;
                assertWheels(w.RearLeft, w.RearRight, w.FrontLeft, w.FrontRight);
                // The second motion ex is taken without checks, so that the next take reaches the
                // 2021 telemetry.
                next<F1_2024.MotionEx>(raised);
                var t21 = next<Codemasters.F1_2021.TelemetryPacket>(raised);
                var c21 = t21.FieldTelemetryData[t21.PlayerCarIndex];
                assertTelemetry(t21.PlayerCarIndex, c21.SpeedKph, c21.SpeedMph, c21.Throttle, c21.Brake, c21.Gear, c21.EngineRpm, c21.RevLightsPercentage, c21.SurfaceType_FrontLeft, c21.SurfaceType_RearLeft, t21.PacketType);
                // As F1 23 (F1 24 shares its motion handler); the 2021-format telemetry then goes
                // through F1 2021's handler: brake and rumble again.
                Assert.Equal(new List<(uint, uint)> { (Pad.full(63), All), (Pad.full(150), FL | RL), (Pad.full(286), All),
                    (Pad.full(30), FL), (Pad.full(40), FR), (Pad.full(10), RL), (Pad.full(20), RR),
                    (Pad.full(63), All), (Pad.full(150), FL | RL) }, runs(pad.played(32)));
            }
            finally { connection.DisconnectUDP(); }
        }

        [Fact]
        public void F125TelemetryMotionAndMotionExAreRaisedDecodedAndReachThePad()
        {
            int port = freePort();
            var raised = new BlockingCollection<object>();
            using var pad = new Pad(GameList.F1_25, Effects.BREAK, Effects.ROAD_RUMBLE, Effects.ACCELERATION_G_FOURCE, Effects.Suspension);
            var connection = new ClsF12025Connection(port);
            connection.OnCarTelemetryDataReceive += p => raised.Add(p);
            connection.OnMotionDataReceive += p => raised.Add(p);
            // The non-null argument is taken first from F1 25, then F1 24, then F1 23.
            connection.OnMotionExDataReceive += (p, p24, p23) => raised.Add((object)p ?? (object)p24 ?? p23);
            joinF12025(connection, pad.Effects);
            try
            {
                // Suspension positions: 0.1 to 0.4, then doubled (F1 25 format), then tripled (F1 24 format).
                send(port, telemetry(1352, 2025), motion(1349, 2025), motionEx(273, 2025), motionEx(273, 2025, 0.2f), motionEx(237, 2024, 0.3f));
                var t = next<F1_2025.Packets.TelemetryPacket>(raised);
                var c = t.FieldTelemetryData[t.PlayerCarIndex];
                assertTelemetry(t.PlayerCarIndex, c.SpeedKph, c.SpeedMph, c.Throttle, c.Brake, c.Gear, c.EngineRpm, c.RevLightsPercentage, c.SurfaceType_FrontLeft, c.SurfaceType_RearLeft, t.PacketType);
                var m = next<F1_2025.Packets.MotionPacket>(raised);
                Assert.Equal(1.5f, m.FieldMotionData[m.PlayerCarIndex].gForceLongitudinal);
                var ex = next<F1_2025.Packets.MotionExPacket>(raised);
                Assert.Equal(F1_2025.Enums.PacketType.MotionEx, ex.PacketType);
                var w = ex.SuspensionPosition;
                assertWheels(w.RearLeft, w.RearRight, w.FrontLeft, w.FrontRight);
                // The doubled F1 25 motion ex is only taken so that the next take reaches the F1
                // 24 one.
                next<F1_2025.Packets.MotionExPacket>(raised);
                var w24 = next<F1_2024.MotionEx>(raised).SuspensionPosition;
                assertWheels(w24.RearLeft, w24.RearRight, w24.FrontLeft, w24.FrontRight, 0.3f);
                // F1 25 rumbles at speed times 1.75 (111.8 * 1.75 = 195) and pulses each wheel's
                // suspension by its rise times 130 (FL 39, FR 52, RL 13, RR 26); the F1 24 motion
                // ex goes through F1 24's handler, rise times 100.
                Assert.Equal(new List<(uint, uint)> { (Pad.full(63), All), (Pad.full(195), FL | RL), (Pad.full(286), All),
                    (Pad.full(39), FL), (Pad.full(52), FR), (Pad.full(13), RL), (Pad.full(26), RR),
                    (Pad.full(30), FL), (Pad.full(40), FR), (Pad.full(10), RL), (Pad.full(20), RR) }, runs(pad.played(26)));
            }
            finally { connection.DisconnectUDP(); }
        }

        /// <summary>
        /// Calls Dispose without DisconnectUDP for each connection type, then binds the port again.
        /// </summary>
        [Fact]
        public void DisposeWithoutDisconnectReleasesThePort()
        {
            // Each factory builds a connection on the port it is given and returns that
            // connection's Dispose.
            foreach (Func<int, Action> open in new Func<int, Action>[] { p => new ClsF12022Connection(p).Dispose, p => new ClsF12021Connection(p).Dispose,
                p => new ClsF12023Connection(p).Dispose, p => new ClsF12024Connection(p).Dispose, p => new ClsF12025Connection(p).Dispose })
            {
                int port = freePort();
                // The connection is built and disposed straight away.
                open(port)();
                // Mono binds with address reuse, so only an exclusive bind shows the port still held.
                using (var alone = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
                    alone.Bind(new IPEndPoint(IPAddress.Any, port));
            }
        }

        /// <summary>
        /// F1 25's connection must drop a packet id it doesn't handle and keep decoding what
        /// follows.
        /// </summary>
        [Fact]
        public void DatagramOfAnotherPacketTypeIsIgnored()
        {
            int port = freePort();
            var raised = new BlockingCollection<object>();
            var connection = new ClsF12025Connection(port);
            connection.OnCarTelemetryDataReceive += p => raised.Add(p);
            connection.OnMotionDataReceive += p => raised.Add(p);
            connection.OnMotionExDataReceive += (p, p24, p23) => raised.Add((object)p ?? (object)p24 ?? p23);
            try
            {
                // A lap data packet (id 2) of F1 25, then a telemetry packet to show the stream goes on.
                send(port, datagram(1285, 2025, 2, out _), telemetry(1352, 2025));
                next<F1_2025.Packets.TelemetryPacket>(raised);
                nothingMore(raised);
            }
            finally { connection.DisconnectUDP(); }
        }

        /// <summary>
        /// The connection must drop a datagram whose bytes repeat the one before.
        /// </summary>
        [Fact]
        public void SameDatagramTwiceIsRaisedOnce()
        {
            int port = freePort();
            var raised = new BlockingCollection<object>();
            var connection = new ClsF12021Connection(port);
            connection.OnCarTelemetryDataReceive += p => raised.Add(p);
            connection.OnMotionDataReceive += p => raised.Add(p);
            try
            {
                byte[] sample = telemetry(1347, 2021);
                // The motion datagram carries no wheel block, since only its arrival is checked.
                send(port, sample, sample, motion(1464, 2021));
                next<Codemasters.F1_2021.TelemetryPacket>(raised);
                next<Codemasters.F1_2021.MotionPacket>(raised);
                // Exactly one telemetry and one motion packet were raised; the repeated sample
                // raised nothing.
                nothingMore(raised);
            }
            finally { connection.DisconnectUDP(); }
        }
    }
}
