/*
 * Runs the GTA V telemetry plug-in by setting the static Game.Player to hand-built Ped, Vehicle
 * and Weapon objects, calling DoTick on a GTAVTelemetryClient, and reading the player and vehicle
 * blocks back from the named memory maps. Each read goes through readBytes, which opens a map and
 * its paired mutex by name and copies the block while holding the mutex, and readBlock, which
 * turns those bytes into the marshalled struct. xUnit builds a new instance per test, so each test
 * gets its own client, and Dispose aborts it and clears Game.Player so no state carries into the
 * next test.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using GTA;
using GTA.Math;
using GTAVTelemetryPlugin;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// The GTA V plug-in (003) run through its own Tick and Aborted handlers, with the test playing
    /// the script host; the blocks are read back from the named maps in this process.
    /// </summary>
    public class GtavPluginTests : IDisposable
    {
        /// <summary>
        /// The client creates the maps itself; Abort in Dispose is what releases them again.
        /// </summary>
        private readonly GTAVTelemetryClient client = new GTAVTelemetryClient();

        public void Dispose()
        {
            // A second Abort is harmless (see AbortReleasesBothMapsAndCanRepeat), so a test that
            // aborts on its own does not clash with this one.
            client.Abort();
            Game.Player = null;
        }

        /// <summary>
        /// A living ped with no vehicle and no current weapon; each test adds what it needs.
        /// </summary>
        private static Ped onFoot()
        {
            return new Ped { Health = 200, IsAlive = true };
        }

        private static Vehicle car()
        {
            // Velocity (1, 2, 3) gives each component a different value, so the VelocityZ check of
            // 3 fails if the components are mixed up.
            return new Vehicle { Speed = 31.25f, CurrentRPM = 0.8f, CurrentGear = 4, Velocity = new Vector3(1, 2, 3) };
        }

        [Fact]
        public void TickWritesPlayerAndVehicleBlocks()
        {
            Ped ped = new Ped { Health = 175, Armor = 40, IsAlive = true, CurrentVehicle = car() };
            ped.CurrentVehicle.HandlingData = new HandlingData { IsValid = true, Mass = 1500f };
            ped.Weapons.Current = new Weapon { Ammo = 90, AmmoInClip = 12 };
            Game.Player = new Player { Character = ped, WantedLevel = 3 };

            client.DoTick();

            GTAVPlayerData player = readBlock<GTAVPlayerData>("GTAVPlayerMMF", "GTAVPlayerMMFMutex");
            Assert.Equal(175, player.Health);
            Assert.Equal(40, player.Armor);
            Assert.Equal(3, player.WantedLevel);
            // Flags cross the map as ints, 1 for true.
            Assert.Equal(1, player.InVehicle);
            Assert.Equal(1, player.IsAlive);
            Assert.Equal(12, player.AmmoInClip);

            GTAVVehicleData vehicle = readBlock<GTAVVehicleData>("GTAVVehicleMMF", "GTAVVehicleMMFMutex");
            Assert.Equal(31.25f, vehicle.Speed);
            Assert.Equal(0.8f, vehicle.CurrentRPM);
            Assert.Equal(4, vehicle.CurrentGear);
            Assert.Equal(3f, vehicle.VelocityZ);
            Assert.Equal(1, vehicle.IsValid);
            // Mass comes from HandlingData, which this test marks valid.
            Assert.Equal(1500f, vehicle.Mass);
        }

        [Fact]
        public void LeavingTheVehicleZeroesTheVehicleBlock()
        {
            Ped ped = onFoot();
            ped.CurrentVehicle = car();
            Game.Player = new Player { Character = ped };
            client.DoTick();

            // After the first tick wrote the car, this second tick has to clear the vehicle block
            // rather than leave the old car's values behind.
            ped.CurrentVehicle = null;
            client.DoTick();

            Assert.Equal(0, readBlock<GTAVPlayerData>("GTAVPlayerMMF", "GTAVPlayerMMFMutex").InVehicle);
            // Read as raw bytes so every byte of the block, padding included, has to be zero.
            byte[] block = readBytes("GTAVVehicleMMF", "GTAVVehicleMMFMutex", Marshal.SizeOf(typeof(GTAVVehicleData)));
            Assert.All(block, b => Assert.Equal(0, b));
        }

        [Fact]
        public void MissingWeaponAndHandlingDataLeaveTheirFieldsZero()
        {
            Ped ped = onFoot();
            ped.CurrentVehicle = car();
            Game.Player = new Player { Character = ped };

            client.DoTick();

            GTAVPlayerData player = readBlock<GTAVPlayerData>("GTAVPlayerMMF", "GTAVPlayerMMFMutex");
            Assert.Equal(0, player.Ammo);
            Assert.Equal(0, player.AmmoInClip);
            GTAVVehicleData vehicle = readBlock<GTAVVehicleData>("GTAVVehicleMMF", "GTAVVehicleMMFMutex");
            Assert.Equal(31.25f, vehicle.Speed);
            // The car has no HandlingData, so IsValid and Mass stay 0 while Speed, taken from the
            // vehicle itself, is still written.
            Assert.Equal(0, vehicle.IsValid);
            Assert.Equal(0f, vehicle.Mass);
        }

        [Fact]
        public void PunchIsSetOnlyOnTheFirstMeleeTick()
        {
            Ped ped = onFoot();
            Game.Player = new Player { Character = ped };
            // Melee off, on, on, off: IsMelee follows each tick, but IsPunching is 1 only on the
            // tick where melee starts, so the plug-in has to carry the previous tick's state
            // between ticks.
            bool[] melee = { false, true, true, false };
            int[] punching = new int[melee.Length];
            int[] inMelee = new int[melee.Length];

            for (int i = 0; i < melee.Length; i++)
            {
                ped.IsInMeleeCombat = melee[i];
                client.DoTick();
                GTAVPlayerData player = readBlock<GTAVPlayerData>("GTAVPlayerMMF", "GTAVPlayerMMFMutex");
                punching[i] = player.IsPunching;
                inMelee[i] = player.IsMelee;
            }

            Assert.Equal(new[] { 0, 1, 0, 0 }, punching);
            Assert.Equal(new[] { 0, 1, 1, 0 }, inMelee);
        }

        [Fact]
        public void AbortReleasesBothMapsAndCanRepeat()
        {
            Game.Player = new Player { Character = onFoot() };
            client.DoTick();

            client.Abort();
            client.Abort();

            // readBytes disposes its own map handles, so OpenExisting fails here only because the
            // plug-in has released the map.
            Assert.Throws<FileNotFoundException>(() => MemoryMappedFile.OpenExisting("GTAVPlayerMMF").Dispose());
            Assert.Throws<FileNotFoundException>(() => MemoryMappedFile.OpenExisting("GTAVVehicleMMF").Dispose());
        }

        private static byte[] readBytes(string mapName, string mutexName, int size)
        {
            byte[] data = new byte[size];
            // Mutex(false, name) opens or creates the named mutex without owning it; WaitOne then
            // waits until the plug-in is not writing, so the copy never sees a half-written block.
            using (Mutex mutex = new Mutex(false, mutexName))
            using (MemoryMappedFile map = MemoryMappedFile.OpenExisting(mapName))
            using (MemoryMappedViewAccessor view = map.CreateViewAccessor())
            {
                mutex.WaitOne();
                view.ReadArray(0, data, 0, size);
                mutex.ReleaseMutex();
            }
            return data;
        }

        private static T readBlock<T>(string mapName, string mutexName)
        {
            // Marshal.SizeOf gives the struct's marshalled size, so the copy covers exactly one
            // block.
            byte[] data = readBytes(mapName, mutexName, Marshal.SizeOf(typeof(T)));
            // The array is pinned so its address stays fixed while PtrToStructure reads from it;
            // the finally frees the handle even if marshalling throws.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
