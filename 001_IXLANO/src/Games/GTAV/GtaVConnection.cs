namespace IXLANO.Games.GTAV
{
    using IXLANO.Api;
    using System;
    using System.IO.MemoryMappedFiles;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Reads the two blocks the GTA V plug-in (Scripts\GTAVTelemetryPlugin.dll in the game folder)
    /// rewrites every frame in named shared memory, and raises receiveGTAVData with a
    /// GTAVPlayerData and then a GTAVVehicleData on every poll. Nothing is raised while the player
    /// block is still all zeros, that is until the plug-in has written.
    /// </summary>
    public class GtaVConnection
    {
        private const int pollInterval = 16;

        private Mutex playerMutex;

        private Mutex vehicleMutex;

        private MemoryMappedFile playerMMF;

        private MemoryMappedFile vehicleMMF;

        private MemoryMappedViewAccessor playerView;

        private MemoryMappedViewAccessor vehicleView;

        private Thread readThread;

        private volatile bool isConnected;

        public event Action<object> receiveGTAVData;

        public void connect()
        {
            try
            {
                // The plug-in's names and size, and CreateOrOpen on both sides, so either may
                // start first.
                playerMutex = new Mutex(false, "GTAVPlayerMMFMutex");
                vehicleMutex = new Mutex(false, "GTAVVehicleMMFMutex");
                playerMMF = MemoryMappedFile.CreateOrOpen("GTAVPlayerMMF", 1024);
                vehicleMMF = MemoryMappedFile.CreateOrOpen("GTAVVehicleMMF", 1024);
                playerView = playerMMF.CreateViewAccessor();
                vehicleView = vehicleMMF.CreateViewAccessor();

                isConnected = true;
                readThread = new Thread(readData) { IsBackground = true, Name = "GtaVConnection" };
                readThread.Start();
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(connect), ex, Log.LogLeval.ERROR, true);
            }
        }

        public void disConnect()
        {
            try
            {
                isConnected = false;
                readThread?.Join();
                readThread = null;

                playerView?.Dispose();
                vehicleView?.Dispose();
                playerMMF?.Dispose();
                vehicleMMF?.Dispose();
                playerMutex?.Dispose();
                vehicleMutex?.Dispose();
                playerView = vehicleView = null;
                playerMMF = vehicleMMF = null;
                playerMutex = vehicleMutex = null;
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(disConnect), ex, Log.LogLeval.ERROR, true);
            }
        }

        private void readData()
        {
            while (isConnected)
            {
                try
                {
                    byte[] playerBlock = readBlock(playerView, playerMutex, Marshal.SizeOf(typeof(GTAVPlayerData)));
                    if (playerBlock.Any(value => value != 0))
                    {
                        byte[] vehicleBlock = readBlock(vehicleView, vehicleMutex, Marshal.SizeOf(typeof(GTAVVehicleData)));
                        receiveGTAVData?.Invoke(toData<GTAVPlayerData>(playerBlock));
                        receiveGTAVData?.Invoke(toData<GTAVVehicleData>(vehicleBlock));
                    }
                }
                catch (Exception ex)
                {
                    Log.writeLog(nameof(readData), ex, Log.LogLeval.ERROR, true);
                }
                Thread.Sleep(pollInterval);
            }
        }

        /// <summary>
        /// Copies the block at offset 0 while holding the plug-in's mutex, so a frame is never
        /// read half-written.
        /// </summary>
        private static byte[] readBlock(MemoryMappedViewAccessor view, Mutex mutex, int size)
        {
            byte[] block = new byte[size];
            mutex.WaitOne();
            try
            {
                view.ReadArray(0, block, 0, size);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
            return block;
        }

        private static T toData<T>(byte[] block)
        {
            GCHandle handle = GCHandle.Alloc(block, GCHandleType.Pinned);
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
