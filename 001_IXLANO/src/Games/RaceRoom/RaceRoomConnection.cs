/*
 * Polls RaceRoom's memory-mapped file with two System.Timers timers. The retry timer calls
 * connectToSharedMemory until OpenExisting succeeds, then stops itself and hands over to the read
 * timer, which calls processSharedMemory. Each read copies the whole view into a byte array sized
 * by Marshal.SizeOf(Shared) and marshals it into a new Shared value. readLock guards the map
 * handle and the last tick across the timer callbacks and disConnect, so the map is never disposed
 * in the middle of a read.
 */
namespace IXLANO.Games.RaceRoom
{
    using IXLANO.Api;
    using IXLANO.Games.RaceRoom.Data;
    using System;
    using System.IO;
    using System.IO.MemoryMappedFiles;
    using System.Runtime.InteropServices;
    using System.Timers;

    /// <summary>
    /// Reads RaceRoom's shared memory ($R3E). connect retries opening the map every 500 ms until the
    /// game has created it, then reads it every 10 ms and raises onReceiveGameData whenever the
    /// player's simulation tick has moved on (it stands still while paused or in menus).
    /// </summary>
    public class RaceRoomConnection
    {
        /// <summary>
        /// Must equal the map name the game creates. Otherwise OpenExisting throws
        /// FileNotFoundException and the retry timer keeps trying.
        /// </summary>
        private const string sharedMemoryName = "$R3E";

        private MemoryMappedFile sharedMemoryMMF = null;

        private readonly Timer sharedMemoryRetryTimer;

        private readonly Timer readTimer;

        private readonly object readLock = new object();

        /// <summary>
        /// Starts at -1, so the first read raises an event unless its own tick is also -1.
        /// </summary>
        private int previousSimulationTicks = -1;

        public delegate void ReceiveGameData(Shared data);

        public event ReceiveGameData onReceiveGameData;

        public RaceRoomConnection()
        {
            // Elapsed runs on thread-pool threads and can overlap a previous call that is still
            // running, which is why both handlers take readLock.
            this.sharedMemoryRetryTimer = new Timer(500);
            this.sharedMemoryRetryTimer.Elapsed += (sender, e) => this.connectToSharedMemory();

            this.readTimer = new Timer(10);
            this.readTimer.Elapsed += (sender, e) => this.processSharedMemory();
        }

        public void connect()
        {
            this.sharedMemoryRetryTimer.Start();
        }

        /// <summary>
        /// Stops reading and closes the map.
        /// </summary>
        public void disConnect()
        {
            try
            {
                this.sharedMemoryRetryTimer.Stop();
                this.readTimer.Stop();
                lock (this.readLock)
                {
                    this.sharedMemoryMMF?.Dispose();
                    this.sharedMemoryMMF = null;
                }
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(disConnect), ex, Log.LogLeval.ERROR, true);
            }
        }

        private void connectToSharedMemory()
        {
            try
            {
                lock (this.readLock)
                {
                    // A tick that was already queued before Stop took effect can arrive after the
                    // map is open. Returning here keeps it from opening a second handle.
                    if (this.sharedMemoryMMF != null)
                    {
                        return;
                    }
                    try
                    {
                        this.sharedMemoryMMF = MemoryMappedFile.OpenExisting(sharedMemoryName);
                    }
                    catch (FileNotFoundException)
                    {
                        return;
                    }
                    this.sharedMemoryRetryTimer.Stop();
                }
                // One immediate read before the 10 ms timer starts, so the first sample does not
                // wait for a timer tick.
                this.processSharedMemory();
                this.readTimer.Start();
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(connectToSharedMemory), ex, Log.LogLeval.ERROR, true);
            }
        }

        private void processSharedMemory()
        {
            try
            {
                Shared data;
                lock (this.readLock)
                {
                    if (this.sharedMemoryMMF == null)
                    {
                        return;
                    }
                    data = this.readSharedMemory();
                    // Returning here skips both the event and the tick update.
                    if (data.Player.GameSimulationTicks == this.previousSimulationTicks)
                    {
                        return;
                    }
                    this.previousSimulationTicks = data.Player.GameSimulationTicks;
                }
                // Raised outside the lock, so a slow handler does not hold up disConnect or the
                // next read. Handlers run on timer threads.
                this.onReceiveGameData?.Invoke(data);
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(processSharedMemory), ex, Log.LogLeval.ERROR, true);
            }
        }

        private Shared readSharedMemory()
        {
            // Marshal.SizeOf gives the packed size of Shared, so the copy covers exactly the bytes
            // the struct maps.
            byte[] buffer = new byte[Marshal.SizeOf(typeof(Shared))];
            using (MemoryMappedViewStream stream = this.sharedMemoryMMF.CreateViewStream())
            {
                int read = 0, count;
                // Stream.Read may return fewer bytes than requested. The loop keeps reading until
                // the buffer is full or the view ends, and any unread tail stays zero.
                while (read < buffer.Length && (count = stream.Read(buffer, read, buffer.Length - read)) > 0)
                {
                    read += count;
                }
            }

            // Pinning keeps the garbage collector from moving the buffer while PtrToStructure
            // reads from its address. The finally block frees the pin even if marshalling throws.
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (Shared)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(Shared));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
