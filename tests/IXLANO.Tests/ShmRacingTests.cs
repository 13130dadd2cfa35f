/*
 * Each game's telemetry source is stood up inside the test process, and the app's reader for that
 * game is checked against it. GameMap creates and zeroes the named shared-memory pages,
 * InstalledGame registers a throwaway install folder, and a loopback UdpClient plays the Assetto
 * Corsa UDP peer. Frames are written at fixed byte offsets, and the reader's events are collected
 * into BlockingCollections that next drains with a timeout. Where a Pad is used, each frame is
 * also handed to GameControlEffects, and the vibrations it queues are read back. Readers are
 * started inside the usings and stopped in finally blocks, so they stop before the maps or sockets
 * are disposed.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Linq;
using System.Reflection;
using System.Threading;
using BRIVODOR.Properties;
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Games;
using IXLANO.Games.AssettoCorsa;
using IXLANO.Games.AssettoCorsaCompetizione;
using IXLANO.Games.RaceRoom;
using IXLANO.Games.RaceRoom.Data;
using IXLANO.Games.rFactor2;
using IXLANO.Games.rFactor2.Structs;
using JalreRex;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;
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
        /// <summary>
        /// One named map as a game creates it, cleared. RFactor2Connection.Stop leaves its maps open, so a
        /// name can outlive the test that made it: CreateOrOpen takes it over.
        /// </summary>
        private sealed class GameMap : IDisposable
        {
            /// <summary>
            /// Kept alongside View so Dispose can release the map after its accessor.
            /// </summary>
            private readonly MemoryMappedFile map;

            /// <summary>
            /// A map taken over from an earlier test may still hold that test's frame, so the whole
            /// size is overwritten with zeros; for the ACC physics page that is 800 zero bytes from
            /// offset 0.
            /// </summary>
            public GameMap(string name, int size)
            {
                map = MemoryMappedFile.CreateOrOpen(name, size);
                // With no arguments the accessor covers the whole map from offset 0, so the
                // offsets the helpers write are absolute positions in the page.
                View = map.CreateViewAccessor();
                View.WriteArray(0, new byte[size], 0, size);
            }

            public MemoryMappedViewAccessor View { get; }

            /// <summary>
            /// The accessor is released before the map it views.
            /// </summary>
            public void Dispose()
            {
                View.Dispose();
                map.Dispose();
            }
        }

        /// <summary>
        /// Reader events arrive on the reader's own threads; this blocks up to five seconds for the
        /// oldest one and fails the test with a message instead of hanging when none comes.
        /// </summary>
        private static T next<T>(BlockingCollection<T> events)
        {
            Assert.True(events.TryTake(out T e, 5000), "no event from the reader");
            return e;
        }

        #region Assetto Corsa / ACC

        // Offsets in the ACC physics page (800 bytes); Assetto Corsa's own page ends after localVelocity (580).
        private const int AccPhysicsSize = 800, AcPhysicsSize = 580, AccGraphicsSize = 1588, AccStaticSize = 820;

        /// <summary>
        /// The packet id is written last: the reader raises a page only when the id changes, so
        /// writing it after the other fields keeps the new id from being seen while the other
        /// fields still hold older values.
        /// </summary>
        private static void writeAcPhysics(MemoryMappedViewAccessor view, int packetId, int gear, int rpms, float speedKmh, float brake)
        {
            view.Write(8, brake);
            view.Write(16, gear);
            view.Write(20, rpms);
            view.Write(28, speedKmh);
            // accG starts at 44, and element 2 is two 4-byte floats further on.
            view.Write(44 + 8, 0.4f);                  // accG[2]
            for (int i = 0; i < 4; i++)
            {
                // Gives wheel slips 1.5, 2.5, 3.5, 4.5 and suspension travel 0.01 to 0.04, so the
                // asserts can tell the four wheels apart by index.
                view.Write(56 + 4 * i, 1.5f + i);      // wheelSlip
                view.Write(184 + 4 * i, 0.01f * (i + 1)); // suspensionTravel
            }
            view.Write(204, 1f);                       // tc
            view.Write(252, 1f);                       // abs
            view.Write(0, packetId);
        }

        /// <summary>
        /// Only SPEED and BREAK are left on in the Pad, so every vibration queued by the first page
        /// comes from those two effects.
        /// </summary>
        [Fact]
        public void AccPhysicsFramesReachPhysicsUpdatedAndTheStatusGameStatusChanged()
        {
            var frames = new BlockingCollection<Physics>();
            var statuses = new BlockingCollection<AC_STATUS>();
            using (var pad = new Pad(GameList.ASETTO_CORSA_COMPETIZIONE, Effects.SPEED, Effects.BREAK))
            using (var physics = new GameMap("Local\\acpmf_physics", AccPhysicsSize))
            using (var graphics = new GameMap("Local\\acpmf_graphics", AccGraphicsSize))
            using (var staticInfo = new GameMap("Local\\acpmf_static", AccStaticSize))
            {
                // The status sits at offset 4 of the graphics page and is set before Start, so the
                // first status the reader reports is AC_LIVE.
                graphics.View.Write(4, (int)AC_STATUS.AC_LIVE);
                writeAcPhysics(physics.View, 1, 3, 6000, 120f, 0.5f);
                // Offset 588 is past the 580 bytes of Assetto Corsa's page, so only an ACC-sized
                // page carries this field.
                physics.View.Write(588, 7000);             // currentMaxRpm
                for (int i = 0; i < 4; i++)
                {
                    physics.View.Write(656 + 4 * i, 0.1f * (i + 1)); // slipAngle
                }
                physics.View.Write(784, 0.25f);            // kerbVibration

                // Handlers are attached before Start so the first page is not raised before anyone
                // listens.
                var assettoCorsa = new AssettoCorsa();
                // As GameViewModel.telemetryDataACC hands each page to the effects.
                assettoCorsa.PhysicsUpdated += (sender, e) => { pad.Effects.telemetryDataACC(e.Physics); frames.Add(e.Physics); };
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
                    // Brake 0.5 is 127 and 120 km/h is 180 on 0..255, each scaled from the full 254
                    // on all eight motors: brake with duration 1, speed with 5.
                    var queued = pad.played(16);
                    // Distinct folds the eight motors' identical pairs into one per effect, and
                    // OrderBy sorts tuples by duration first, giving (1, 126) then (5, 179).
                    Assert.Equal(new[] { (1u, 254u * 127 / 255), (5u, 254u * 180 / 255) }, queued.Select(v => (v.duration, v.amplitude)).Distinct().OrderBy(v => v));
                    Assert.Equal(16, queued.Count);

                    // A page whose packet id is unchanged is not raised again; a new one is.
                    writeAcPhysics(physics.View, 2, 4, 6500, 130f, 0f);
                    p = next(frames);
                    Assert.Equal(2, p.PacketId);
                    Assert.Equal(4, p.Gear);
                    // The page still carries packet id 2, so nothing more arrives within 200 ms.
                    Assert.False(frames.TryTake(out p, 200));

                    // Only the graphics page changes here; the reader reports the new status
                    // through GameStatusChanged, not through a physics page.
                    graphics.View.Write(4, (int)AC_STATUS.AC_PAUSE);
                    Assert.Equal(AC_STATUS.AC_PAUSE, next(statuses));
                }
                finally
                {
                    // Stopped in finally so the reader does not keep polling views that the usings
                    // are about to dispose.
                    assettoCorsa.Stop();
                }
            }
        }

        /// <summary>
        /// The reader starts while no game maps exist. It must stay quiet and then pick up maps
        /// created later, including a physics page 220 bytes shorter than ACC's.
        /// </summary>
        [Fact]
        public void AssettoCorsaStartedBeforeTheGameReadsItsShorterPhysicsPage()
        {
            var frames = new BlockingCollection<Physics>();
            var assettoCorsa = new AssettoCorsa();
            assettoCorsa.PhysicsUpdated += (sender, e) => frames.Add(e.Physics);
            assettoCorsa.Start();
            try
            {
                // With no maps there is nothing to read, so 700 ms pass without a frame.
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
                    // Index 2 of suspensionTravel is 0.01 * 3, as written by writeAcPhysics.
                    Assert.Equal(0.03f, p.SuspensionTravel[2]);
                    // Not in Assetto Corsa's page.
                    Assert.Equal(0, p.CurrentMaxRpm);
                    // slipAngle at 656 and kerbVibration at 784 lie beyond the 580-byte page, so
                    // they read as zeros.
                    Assert.Equal(new float[4], p.SlipAngle);
                    Assert.Equal(0f, p.KerbVibration);
                    // Stopped before the usings dispose the maps; the finally also covers an
                    // assert failing before the maps were opened.
                    assettoCorsa.Stop();
                }
            }
            finally
            {
                assettoCorsa.Stop();
            }
        }

        #endregion

        #region rFactor 2 / Le Mans Ultimate

        /// <summary>
        /// A game folder made for the test and registered under the Uninstall key, where
        /// CommonFunctions.getInstalledAppPath finds installed games by display name.
        /// </summary>
        private sealed class InstalledGame : IDisposable
        {
            /// <summary>
            /// A fresh Guid in the key name keeps each instance's entry apart from other tests and
            /// from leftovers of earlier runs.
            /// </summary>
            private readonly string subKey = Constant.uninstallKey + "\\IXLANO.Tests." + Guid.NewGuid().ToString("N");

            /// <summary>
            /// A random temp folder becomes the install location. DisplayName is the value the
            /// lookup matches on, and InstallLocation is where plug-ins and configs get written.
            /// Creating keys under LocalMachine needs write rights to that hive.
            /// </summary>
            public InstalledGame(string displayName)
            {
                Folder = Path.Combine(Path.GetTempPath(), "ixlano-" + Path.GetRandomFileName());
                Directory.CreateDirectory(Folder);
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey))
                {
                    key.SetValue("DisplayName", displayName);
                    key.SetValue("InstallLocation", Folder);
                }
            }

            public string Folder { get; }

            /// <summary>
            /// DeleteSubKeyTree with false does not throw if the key is already gone; the folder is
            /// removed recursively with whatever plug-ins and configs were installed into it.
            /// </summary>
            public void Dispose()
            {
                Registry.LocalMachine.DeleteSubKeyTree(subKey, false);
                Directory.Delete(Folder, true);
            }
        }

        // Plug-in layout: telemetry vehicles of 1888 bytes from offset 16; scoring info at 12 (548 bytes),
        // then scoring vehicles of 584 bytes from offset 560.
        private const int TelemetrySize = 16 + 128 * 1888, ScoringSize = 560 + 128 * 584, ExtendedSize = 10152;

        /// <summary>The plug-in's three maps.</summary>
        private sealed class PluginMaps : IDisposable
        {
            /// <summary>
            /// TelemetrySize is 16 + 128 * 1888 = 241680 bytes and ScoringSize is 560 + 128 * 584 =
            /// 75312 bytes, room for 128 vehicles in each.
            /// </summary>
            public readonly GameMap Telemetry = new GameMap("$rFactor2SMMP_Telemetry$", TelemetrySize);
            public readonly GameMap Scoring = new GameMap("$rFactor2SMMP_Scoring$", ScoringSize);
            public readonly GameMap Extended = new GameMap("$rFactor2SMMP_Extended$", ExtendedSize);

            /// <summary>
            /// The vehicle count goes at offset 116, which is 104 bytes into the scoring info that
            /// starts at 12. Vehicle i starts at 560 + i * 584, so the second one is at 1144, with
            /// its id at 0, the player flag byte at 196 and the control byte at 197.
            /// </summary>
            public void writeScoring(params (int id, sbyte control, bool isPlayer)[] vehicles)
            {
                Scoring.View.Write(12 + 104, vehicles.Length);
                for (int i = 0; i < vehicles.Length; i++)
                {
                    long v = 560 + i * 584;
                    Scoring.View.Write(v, vehicles[i].id);
                    Scoring.View.Write(v + 196, (byte)(vehicles[i].isPlayer ? 1 : 0));
                    Scoring.View.Write(v + 197, vehicles[i].control);
                }
            }

            /// <summary>
            /// Slot i starts at 16 + i * 1888, so slot 1 is at 1904. mNumVehicles is only ever
            /// raised to slot + 1, so writing slot 1 after slot 0 leaves it at 2.
            /// </summary>
            public void writeTelemetry(int slot, int id, double elapsedTime, int gear, double rpm)
            {
                long v = 16 + slot * 1888;
                Telemetry.View.Write(12, Math.Max(Telemetry.View.ReadInt32(12), slot + 1)); // mNumVehicles
                Telemetry.View.Write(v, id);
                Telemetry.View.Write(v + 184, 10.0);     // mLocalVel.x
                Telemetry.View.Write(v + 200, -30.0);    // mLocalVel.z
                Telemetry.View.Write(v + 352, gear);
                Telemetry.View.Write(v + 356, rpm);
                Telemetry.View.Write(v + 420, 0.75);     // mFilteredThrottle
                Telemetry.View.Write(v + 428, 0.25);     // mFilteredBrake
                Telemetry.View.Write(v + 532, 9000.0);   // mEngineMaxRPM
                for (int w = 0; w < 4; w++)
                {
                    // Wheels start 848 bytes into the vehicle and are 260 bytes each, so ride
                    // heights run 0.05 to 0.08 and only wheel 2 reads surface type 5.
                    Telemetry.View.Write(v + 848 + w * 260 + 8, 0.05 + 0.01 * w); // mRideHeight
                    Telemetry.View.Write(v + 848 + w * 260 + 176, (byte)(w == 2 ? 5 : 0)); // mSurfaceType
                }
                // The elapsed time is written last because a new elapsed time is what marks a new
                // frame for the reader.
                Telemetry.View.Write(v + 12, elapsedTime);
            }

            public void Dispose()
            {
                Telemetry.Dispose();
                Scoring.Dispose();
                Extended.Dispose();
            }
        }

        /// <summary>
        /// The Bin64\Plugins folder is created up front, and initializeRFactor2 must place the
        /// plug-in DLL there. The reader must then raise the player's vehicle rather than the first
        /// one in the maps.
        /// </summary>
        [Fact]
        public void RFactor2ConnectInstallsThePluginAndRaisesThePlayersTelemetry()
        {
            var frames = new BlockingCollection<VehicleTelemetry>();
            using (var game = new InstalledGame("rFactor 2"))
            using (var maps = new PluginMaps())
            {
                Directory.CreateDirectory(Path.Combine(game.Folder, "Bin64", "Plugins"));
                new InitializeGames().initializeRFactor2();
                Assert.True(File.Exists(Path.Combine(game.Folder, "Bin64", "Plugins", "rFactor2SharedMemoryMapPlugin64.dll")));

                // The AI car with id 3 comes first in both scoring and telemetry, so a reader that
                // took slot 0 would report gear 2 and 3000 rpm instead of the player's 4 and 7200.
                maps.writeScoring((3, (sbyte)rFactor2Constants.rF2Control.Local_AI, false), (7, (sbyte)rFactor2Constants.rF2Control.Player, true));
                maps.writeTelemetry(0, 3, 5.0, 2, 3000);
                maps.writeTelemetry(1, 7, 5.0, 4, 7200);

                var connection = new RFactor2Connection();
                connection.Start();
                connection.receiveRFactor2Data += vehicle => frames.Add(vehicle);
                try
                {
                    VehicleTelemetry t = next(frames);
                    Assert.Equal(7, t.mID);
                    Assert.Equal(4, t.mGear);
                    Assert.Equal(7200, t.mEngineRPM);
                    Assert.Equal(9000, t.mEngineMaxRPM);
                    Assert.Equal(0.75, t.mFilteredThrottle);
                    Assert.Equal(0.25, t.mFilteredBrake);
                    Assert.Equal(10.0, t.mLocalVel.x);
                    Assert.Equal(-30.0, t.mLocalVel.z);
                    // The ride height is computed in double arithmetic, so it is compared to ten
                    // decimal places.
                    Assert.Equal(0.08, t.mWheels[3].mRideHeight, 10);
                    Assert.Equal(5, t.mWheels[2].mSurfaceType);
                }
                finally
                {
                    connection.Stop();
                }
            }
        }

        /// <summary>
        /// The personal documents folder may get a Le Mans Ultimate folder during setup. The tests
        /// remember whether it existed beforehand and delete it afterwards only if it did not, so
        /// an existing folder is left alone.
        /// </summary>
        private static string documentsGameFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Le Mans Ultimate");

        /// <summary>
        /// Here the plug-in goes into the game's Plugins folder, and both
        /// CustomPluginVariables.json files, in the game root and under UserData\player, must
        /// enable it with direct memory access.
        /// </summary>
        [Fact]
        public void LeMansUltimateConnectInstallsAndEnablesThePluginAndRaisesEachNewFrame()
        {
            bool documentsHadGame = Directory.Exists(documentsGameFolder);
            var frames = new BlockingCollection<VehicleTelemetry>();
            using (var game = new InstalledGame("Le Mans Ultimate"))
            using (var maps = new PluginMaps())
            {
                try
                {
                    Assert.True(new InitializeGames().initializeLeMansUltimate());
                    Assert.True(File.Exists(Path.Combine(game.Folder, "Plugins", "rFactor2SharedMemoryMapPlugin64.dll")));
                    foreach (string config in new[] { Path.Combine(game.Folder, "CustomPluginVariables.json"), Path.Combine(game.Folder, "UserData", "player", "CustomPluginVariables.json") })
                    {
                        JsonNode plugin = JsonNode.Parse(File.ReadAllText(config))["rFactor2SharedMemoryMapPlugin64.dll"];
                        // The key is " Enabled" with a leading space, and it is looked up exactly
                        // as written.
                        Assert.Equal(1, plugin[" Enabled"].GetValue<int>());
                        Assert.Equal(1, plugin["EnableDirectMemoryAccess"].GetValue<int>());
                    }

                    maps.writeScoring((12, (sbyte)rFactor2Constants.rF2Control.Player, true));
                    maps.writeTelemetry(0, 12, 61.5, 3, 5000);

                    var connection = new RFactor2Connection();
                    connection.Start();
                    connection.receiveRFactor2Data += vehicle => frames.Add(vehicle);
                    try
                    {
                        Assert.Equal(3, next(frames).mGear);
                        // A new elapsed time is a new frame.
                        maps.writeTelemetry(0, 12, 61.52, 4, 5200);
                        VehicleTelemetry t = next(frames);
                        Assert.Equal(4, t.mGear);
                        Assert.Equal(61.52, t.mElapsedTime);
                    }
                    finally
                    {
                        connection.Stop();
                    }
                }
                finally
                {
                    if (!documentsHadGame && Directory.Exists(documentsGameFolder))
                    {
                        Directory.Delete(documentsGameFolder, true);
                    }
                }
            }
        }

        /// <summary>
        /// The config already holds another plug-in's entry and an OwnSetting of 7 in this
        /// plug-in's entry. After configuring, the three flags are 1 and both of those values are
        /// unchanged.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task ConfigureLeMansUltimateEnablesThePluginInAnExistingConfigAndKeepsTheRest()
        {
            bool documentsHadGame = Directory.Exists(documentsGameFolder);
            using (var game = new InstalledGame("Le Mans Ultimate"))
            {
                try
                {
                    string config = Path.Combine(game.Folder, "CustomPluginVariables.json");
                    File.WriteAllText(config, "{ \"Other.dll\": { \" Enabled\": 1 }, \"rFactor2SharedMemoryMapPlugin64.dll\": { \" Enabled\": 0, \"EnableDirectMemoryAccess\": 0, \"OwnSetting\": 7 } }");

                    Assert.True(await new InitializeGames().configureGameById((int)GameList.LE_MANS_ULTIMATE));

                    JsonNode root = JsonNode.Parse(File.ReadAllText(config));
                    JsonNode plugin = root["rFactor2SharedMemoryMapPlugin64.dll"];
                    Assert.Equal(1, plugin[" Enabled"].GetValue<int>());
                    Assert.Equal(1, plugin["EnableDirectMemoryAccess"].GetValue<int>());
                    Assert.Equal(1, plugin["EnableHWControlInput"].GetValue<int>());
                    Assert.Equal(7, plugin["OwnSetting"].GetValue<int>());
                    Assert.Equal(1, root["Other.dll"][" Enabled"].GetValue<int>());
                }
                finally
                {
                    if (!documentsHadGame && Directory.Exists(documentsGameFolder))
                    {
                        Directory.Delete(documentsGameFolder, true);
                    }
                }
            }
        }

        /// <summary>
        /// The working directory is switched to an empty temp folder so that any file written
        /// relative to it would show up there. Configure must return false and the folder must stay
        /// empty.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task ConfigureLeMansUltimateFailsAndWritesNothingWhenTheGameIsNotInstalled()
        {
            bool documentsHadGame = Directory.Exists(documentsGameFolder);
            string folder = Path.Combine(Path.GetTempPath(), "ixlano-" + Path.GetRandomFileName());
            string oldDirectory = Environment.CurrentDirectory;
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            try
            {
                Assert.False(await new InitializeGames().configureGameById((int)GameList.LE_MANS_ULTIMATE));
                Assert.Empty(Directory.GetFileSystemEntries(folder));
            }
            finally
            {
                // The previous working directory is restored before the delete, because the temp
                // folder is still the process's working directory until then.
                Environment.CurrentDirectory = oldDirectory;
                Directory.Delete(folder, true);
                if (!documentsHadGame && Directory.Exists(documentsGameFolder))
                {
                    Directory.Delete(documentsGameFolder, true);
                }
            }
        }

        #endregion

        #region RaceRoom

        // Offsets in the R3E layout (1-byte packed, 39320 bytes); the player's block starts at 36.
        private const int R3eSize = 39320;

        /// <summary>
        /// The player block starts at 36, and GameSimulationTicks at its start is written last,
        /// because the reader raises a frame only when the tick moves. Tire arrays run front left,
        /// front right, rear left, rear right: front right's speed is 0 and rear right's material
        /// is 5, while every other tire reads the car speed and material 1.
        /// </summary>
        private static void writeR3eFrame(MemoryMappedViewAccessor view, int ticks, int gear, float speed)
        {
            view.Write(36 + 124, -3.0);                  // Player.LocalAcceleration.Z
            view.Write(36 + 236, 2.0);                   // Player.LocalAngularVelocity.Y
            for (int i = 0; i < 4; i++)
            {
                view.Write(36 + 348 + 8 * i, 0.01 * (i + 1)); // Player.SuspensionDeflection
                view.Write(1580 + 4 * i, i == 1 ? 0f : speed); // TireSpeed
                view.Write(1884 + 4 * i, i == 3 ? 5 : 1);     // TireOnMtrl
            }
            view.Write(1336, speed);                     // CarSpeed
            view.Write(1340, 600f);                      // EngineRps
            view.Write(1344, 800f);                      // MaxEngineRps
            view.Write(1352, gear);
            view.Write(1440, 0.6f);                      // Brake
            view.Write(36, ticks);                       // Player.GameSimulationTicks
        }

        [Fact]
        public void RaceRoomFramesReachOnReceiveGameDataWhileTheSimulationRuns()
        {
            var frames = new BlockingCollection<Shared>();
            // Only ROAD_RUMBLE and WHEEL_LOCK are left on, so the queued vibrations can come only
            // from the rumble strip and the stopped tire.
            using (var pad = new Pad(GameList.RACE_ROOM, Effects.ROAD_RUMBLE, Effects.WHEEL_LOCK))
            using (var r3e = new GameMap("$R3E", R3eSize))
            {
                // Tick 400 is in place before connect, so the first frame the reader sees is
                // already complete.
                writeR3eFrame(r3e.View, 400, 3, 40f);
                var raceRoom = new RaceRoomConnection();
                raceRoom.connect();
                // As GameViewModel.raceRoomConnectionOnReceiveGameData hands each frame to the effects.
                raceRoom.onReceiveGameData += data => { pad.Effects.telemtryRaceRoom(data); frames.Add(data); };
                try
                {
                    Shared s = next(frames);
                    Assert.Equal(3, s.Gear);
                    Assert.Equal(40f, s.CarSpeed);
                    Assert.Equal(600f, s.EngineRps);
                    Assert.Equal(800f, s.MaxEngineRps);
                    Assert.Equal(0.6f, s.Brake);
                    Assert.Equal(-3.0, s.Player.LocalAcceleration.Z);
                    Assert.Equal(2.0, s.Player.LocalAngularVelocity.Y);
                    Assert.Equal(0.04, s.Player.SuspensionDeflection.RearRight, 10);
                    Assert.Equal(5, s.TireOnMtrl.RearRight);
                    Assert.Equal(1, s.TireOnMtrl.FrontLeft);
                    Assert.Equal(0f, s.TireSpeed.FrontRight);
                    Assert.Equal(40f, s.TireSpeed.RearLeft);
                    // The rear right tire on a rumble strip and the stopped front right tire each
                    // pulse their own motor.
                    var queued = pad.played(2);
                    Assert.Equal(new[] { (int)SeatMotors.SeatFR, (int)SeatMotors.SeatRR }, queued.Select(v => v.motor).OrderBy(m => m));

                    // Paused: the tick stands still and nothing is raised.
                    Assert.False(frames.TryTake(out s, 200));
                    writeR3eFrame(r3e.View, 401, 4, 42f);
                    Assert.Equal(4, next(frames).Gear);
                }
                finally
                {
                    // Disconnected in finally so the reader stops before the using disposes the
                    // $R3E map.
                    raceRoom.disConnect();
                }
            }
        }

        #endregion

        #region Assetto Corsa over UDP

        /// <summary>
        /// Names take a fixed 100-byte field of UTF-16 text ending in '%', with the rest zero.
        /// "Test Driver%" uses 24 bytes; a name over 49 characters would not fit, and CopyTo would
        /// throw.
        /// </summary>
        private static void writeName(BinaryWriter writer, string name)
        {
            byte[] field = new byte[100];
            Encoding.Unicode.GetBytes(name + "%").CopyTo(field, 0);
            writer.Write(field);
        }

        /// <summary>
        /// The response is car, driver, two ints and track with its config, 100 + 100 + 4 + 4 + 100
        /// + 100 = 408 bytes, the length sent to the connection below.
        /// </summary>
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

        /// <summary>
        /// The buffer is a fixed 328-byte MemoryStream, so any write past its end would throw. The
        /// identifier 'a' is at 0, the size at 4 and speed at 8. Per-wheel arrays start at 84 in
        /// 16-byte blocks of four floats: Dy is block 7 at 196 and suspensionHeight is block 13 at
        /// 292.
        /// </summary>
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

        /// <summary>
        /// The game is a UdpClient on a free loopback port. Each datagram from the connection
        /// carries its operation as an int at offset 8: 0 for handshake, 1 for subscribe, 3 for
        /// dismiss.
        /// </summary>
        [Fact]
        public void AcUdpConnectionShakesHandsSubscribesAndRaisesCarUpdates()
        {
            var cars = new BlockingCollection<AcConverter.RTCarInfo>();
            using (var game = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Each Receive gives up after five seconds with a SocketException instead of
                // blocking the run forever.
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

                    // The reply goes to the endpoint of the latest handshake, since the first
                    // socket is no longer the one listening.
                    game.Send(acHandshakeResponse(), 408, app);
                    byte[] subscribe = game.Receive(ref app);
                    Assert.Equal(1, BitConverter.ToInt32(subscribe, 8));
                    // The names are read back without the '%' terminator or the zero padding.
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
                    // 0.1f * 3 is not exactly 0.3f in float arithmetic, so five decimal places are
                    // compared.
                    Assert.Equal(0.3f, car.suspensionHeight[3], 5);
                }
                finally
                {
                    // The timer is stopped first and then Disconnect(false) runs, so the next
                    // datagram the game receives must be the dismiss, operation 3.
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
