using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net;
using System.Net.Sockets;
using System.Text;
using IXLANO.Games.AssettoCorsa;
using IXLANO.Games.AssettoCorsaCompetizione;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// The shared-memory readers of Assetto Corsa / ACC, rFactor 2 / Le Mans Ultimate and RaceRoom. Each
    /// test plays the game: it creates the game's maps in this process (Mono does not share named maps
    /// between processes) and writes frames at the offsets of the game's public layout.
    /// </summary>
    public class ShmRacingTests
    {
        /// <summary>One named map as a game creates it.</summary>
        private sealed class GameMap : IDisposable
        {
            private readonly MemoryMappedFile map;

            public GameMap(string name, int size)
            {
                map = MemoryMappedFile.CreateNew(name, size);
                View = map.CreateViewAccessor();
            }

            public MemoryMappedViewAccessor View { get; }

            public void Dispose()
            {
                View.Dispose();
                map.Dispose();
            }
        }

        private static T next<T>(BlockingCollection<T> events)
        {
            Assert.True(events.TryTake(out T e, 5000), "no event from the reader");
            return e;
        }

        #region Assetto Corsa / ACC

        // Offsets in the ACC physics page (800 bytes); Assetto Corsa's own page ends after localVelocity (580).
        private const int AccPhysicsSize = 800, AcPhysicsSize = 580, AccGraphicsSize = 1588, AccStaticSize = 820;

        private static void writeAcPhysics(MemoryMappedViewAccessor view, int packetId, int gear, int rpms, float speedKmh, float brake)
        {
            view.Write(8, brake);
            view.Write(16, gear);
            view.Write(20, rpms);
            view.Write(28, speedKmh);
            view.Write(44 + 8, 0.4f);                  // accG[2]
            for (int i = 0; i < 4; i++)
            {
                view.Write(56 + 4 * i, 1.5f + i);      // wheelSlip
                view.Write(184 + 4 * i, 0.01f * (i + 1)); // suspensionTravel
            }
            view.Write(204, 1f);                       // tc
            view.Write(252, 1f);                       // abs
            view.Write(0, packetId);
        }

        [Fact]
        public void AccPhysicsFramesReachPhysicsUpdatedAndTheStatusGameStatusChanged()
        {
            var frames = new BlockingCollection<Physics>();
            var statuses = new BlockingCollection<AC_STATUS>();
            using (var physics = new GameMap("Local\\acpmf_physics", AccPhysicsSize))
            using (var graphics = new GameMap("Local\\acpmf_graphics", AccGraphicsSize))
            using (var staticInfo = new GameMap("Local\\acpmf_static", AccStaticSize))
            {
                graphics.View.Write(4, (int)AC_STATUS.AC_LIVE);
                writeAcPhysics(physics.View, 1, 3, 6000, 120f, 0.5f);
                physics.View.Write(588, 7000);             // currentMaxRpm
                for (int i = 0; i < 4; i++)
                {
                    physics.View.Write(656 + 4 * i, 0.1f * (i + 1)); // slipAngle
                }
                physics.View.Write(784, 0.25f);            // kerbVibration

                var assettoCorsa = new AssettoCorsa();
                assettoCorsa.PhysicsUpdated += (sender, e) => frames.Add(e.Physics);
                assettoCorsa.GameStatusChanged += (sender, e) => statuses.Add(e.GameStatus);
                assettoCorsa.Start();
                try
                {
                    Physics p = next(frames);
                    Assert.Equal(AC_STATUS.AC_LIVE, next(statuses));
                    Assert.Equal(3, p.Gear);
                    Assert.Equal(6000, p.Rpms);
                    Assert.Equal(7000, p.CurrentMaxRpm);
                    Assert.Equal(120f, p.SpeedKmh);
                    Assert.Equal(0.5f, p.Brake);
                    Assert.Equal(0.4f, p.AccG[2]);
                    Assert.Equal(new[] { 1.5f, 2.5f, 3.5f, 4.5f }, p.WheelSlip);
                    Assert.Equal(0.04f, p.SuspensionTravel[3]);
                    Assert.Equal(0.4f, p.SlipAngle[3]);
                    Assert.Equal(0.25f, p.KerbVibration);
                    Assert.Equal(1f, p.TC);
                    Assert.Equal(1f, p.Abs);

                    // A page whose packet id is unchanged is not raised again; a new one is.
                    writeAcPhysics(physics.View, 2, 4, 6500, 130f, 0f);
                    p = next(frames);
                    Assert.Equal(2, p.PacketId);
                    Assert.Equal(4, p.Gear);
                    Assert.False(frames.TryTake(out p, 200));

                    graphics.View.Write(4, (int)AC_STATUS.AC_PAUSE);
                    Assert.Equal(AC_STATUS.AC_PAUSE, next(statuses));
                }
                finally
                {
                    assettoCorsa.Stop();
                }
            }
        }

        [Fact]
        public void AssettoCorsaStartedBeforeTheGameReadsItsShorterPhysicsPage()
        {
            var frames = new BlockingCollection<Physics>();
            var assettoCorsa = new AssettoCorsa();
            assettoCorsa.PhysicsUpdated += (sender, e) => frames.Add(e.Physics);
            assettoCorsa.Start();
            try
            {
                Assert.False(frames.TryTake(out _, 700));
                using (var physics = new GameMap("Local\\acpmf_physics", AcPhysicsSize))
                using (var graphics = new GameMap("Local\\acpmf_graphics", AccGraphicsSize))
                using (var staticInfo = new GameMap("Local\\acpmf_static", AccStaticSize))
                {
                    writeAcPhysics(physics.View, 7, 2, 4000, 80f, 0.2f);
                    Physics p = next(frames);
                    Assert.Equal(2, p.Gear);
                    Assert.Equal(4000, p.Rpms);
                    Assert.Equal(80f, p.SpeedKmh);
                    Assert.Equal(0.03f, p.SuspensionTravel[2]);
                    // Not in Assetto Corsa's page.
                    Assert.Equal(0, p.CurrentMaxRpm);
                    Assert.Equal(new float[4], p.SlipAngle);
                    Assert.Equal(0f, p.KerbVibration);
                    assettoCorsa.Stop();
                }
            }
            finally
            {
                assettoCorsa.Stop();
            }
        }

        #endregion

        #region Assetto Corsa over UDP

        private static void writeName(BinaryWriter writer, string name)
        {
            byte[] field = new byte[100];
            Encoding.Unicode.GetBytes(name + "%").CopyTo(field, 0);
            writer.Write(field);
        }

        private static byte[] acHandshakeResponse()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writeName(writer, "ks_ferrari_458");
                writeName(writer, "Test Driver");
                writer.Write(4242);
                writer.Write(1);
                writeName(writer, "monza");
                writeName(writer, "full");
                return stream.ToArray();
            }
        }

        private static byte[] acCarInfo()
        {
            byte[] data = new byte[328];
            using (var writer = new BinaryWriter(new MemoryStream(data)))
            {
                writer.Write((short)'a');
                writer.Seek(4, SeekOrigin.Begin); writer.Write(328);
                writer.Write(140f);                           // speed_Kmh
                writer.Seek(28 + 8, SeekOrigin.Begin); writer.Write(0.7f); // accG_frontal
                writer.Seek(60, SeekOrigin.Begin); writer.Write(0.5f);     // brake
                writer.Seek(68, SeekOrigin.Begin); writer.Write(6500f);    // engineRPM
                writer.Seek(76, SeekOrigin.Begin); writer.Write(3);        // gear
                for (int i = 0; i < 4; i++)
                {
                    writer.Seek(84 + 7 * 16 + 4 * i, SeekOrigin.Begin); writer.Write(0.5f + i);   // Dy
                    writer.Seek(84 + 13 * 16 + 4 * i, SeekOrigin.Begin); writer.Write(0.1f * i); // suspensionHeight
                }
            }
            return data;
        }

        [Fact]
        public void AcUdpConnectionShakesHandsSubscribesAndRaisesCarUpdates()
        {
            var cars = new BlockingCollection<AcConverter.RTCarInfo>();
            using (var game = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                game.Client.ReceiveTimeout = 5000;
                int port = ((IPEndPoint)game.Client.LocalEndPoint).Port;
                var connection = new AcUdpConnection("127.0.0.1", AcUdpConnection.ConnectionType.CarInfo, port);
                connection.CarUpdate += carInfo => cars.Add(carInfo);
                connection.StartConnection();
                IPEndPoint app = null;
                try
                {
                    byte[] handshake = game.Receive(ref app);
                    Assert.Equal(12, handshake.Length);
                    Assert.Equal(0, BitConverter.ToInt32(handshake, 8));

                    // Unanswered, the handshake comes again from a new socket.
                    IPEndPoint first = app;
                    handshake = game.Receive(ref app);
                    Assert.Equal(0, BitConverter.ToInt32(handshake, 8));
                    Assert.NotEqual(first.Port, app.Port);

                    game.Send(acHandshakeResponse(), 408, app);
                    byte[] subscribe = game.Receive(ref app);
                    Assert.Equal(1, BitConverter.ToInt32(subscribe, 8));
                    Assert.Equal("monza", connection.sessionInfo.trackName);
                    Assert.Equal("Test Driver", connection.sessionInfo.driverName);

                    game.Send(acCarInfo(), 328, app);
                    AcConverter.RTCarInfo car = next(cars);
                    Assert.Equal(3, car.gear);
                    Assert.Equal(6500f, car.engineRPM);
                    Assert.Equal(140f, car.speed_Kmh);
                    Assert.Equal(0.5f, car.brake);
                    Assert.Equal(0.7f, car.accG_frontal);
                    Assert.Equal(new[] { 0.5f, 1.5f, 2.5f, 3.5f }, car.Dy);
                    Assert.Equal(0.3f, car.suspensionHeight[3], 5);
                }
                finally
                {
                    connection.timer.Stop();
                    connection.Disconnect(false);
                }
                byte[] dismiss = game.Receive(ref app);
                Assert.Equal(3, BitConverter.ToInt32(dismiss, 8));
            }
        }

        #endregion
    }
}
