// Example host for the GTA V plug-in (003_GTAVTelemetryPlugin): does the part of the game's
// script host (ScriptHookVDotNet) and no more. It creates the script, sets a player in a vehicle,
// raises one Tick, then reads the two memory-mapped blocks back the way the app does and prints
// them. Named maps are not shared between processes under Mono, so all of it runs in one process.
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using GTA;
using GTA.Math;
using GTAVTelemetryPlugin;

internal static class Program
{
    private static void Main()
    {
        GTAVTelemetryClient script = new GTAVTelemetryClient();

        Vehicle vehicle = new Vehicle { Speed = 23.5f, CurrentRPM = 0.72f, CurrentGear = 3, Velocity = new Vector3(23.5f, 0, 0) };
        Ped character = new Ped { Health = 180, Armor = 50, IsAlive = true, CurrentVehicle = vehicle };
        Game.Player = new Player { Character = character, WantedLevel = 2 };

        script.DoTick();

        GTAVPlayerData player = readBlock<GTAVPlayerData>("GTAVPlayerMMF", "GTAVPlayerMMFMutex");
        GTAVVehicleData car = readBlock<GTAVVehicleData>("GTAVVehicleMMF", "GTAVVehicleMMFMutex");
        Console.WriteLine($"Player: health {player.Health}, armour {player.Armor}, wanted level {player.WantedLevel}, in vehicle {player.InVehicle}");
        Console.WriteLine($"Vehicle: speed {car.Speed}, RPM {car.CurrentRPM}, gear {car.CurrentGear}");

        script.Abort();
    }

    /// <summary>Copies one block out of a named map under its mutex, as a reader in the app would.</summary>
    private static T readBlock<T>(string mapName, string mutexName)
    {
        byte[] data = new byte[Marshal.SizeOf(typeof(T))];
        using (Mutex mutex = new Mutex(false, mutexName))
        using (MemoryMappedFile map = MemoryMappedFile.OpenExisting(mapName))
        using (MemoryMappedViewAccessor view = map.CreateViewAccessor())
        {
            mutex.WaitOne();
            view.ReadArray(0, data, 0, data.Length);
            mutex.ReleaseMutex();
        }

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
