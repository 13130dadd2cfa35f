namespace IXLANO.Games.AssettoCorsaCompetizione
{
    using IXLANO.Api;
    using System;
    using System.IO;
    using System.IO.MemoryMappedFiles;
    using System.Runtime.InteropServices;
    using System.Timers;

    /// <summary>
    /// Reads the three shared-memory pages that Assetto Corsa, ACC, AC EVO and AC Rally publish and
    /// raises one event per page. Start retries opening the maps every 500 ms until the game has
    /// created them; then physics is polled every 10 ms, graphics every 100 ms and static info every
    /// second.
    /// </summary>
    public class AssettoCorsa
    {
        private const string physicsMapName = "Local\\acpmf_physics";

        private const string graphicsMapName = "Local\\acpmf_graphics";

        private const string staticInfoMapName = "Local\\acpmf_static";

        private MemoryMappedFile physicsMMF = null;

        private MemoryMappedFile graphicsMMF = null;

        private MemoryMappedFile staticInfoMMF = null;

        private readonly Timer sharedMemoryRetryTimer;

        private readonly Timer physicsTimer;

        private readonly Timer graphicsTimer;

        private readonly Timer staticInfoTimer;

        private readonly object readLock = new object();

        /// <summary>
        /// Packet id of the last physics page raised; the game leaves it unchanged while paused, so the
        /// same page is not raised twice.
        /// </summary>
        private int lastPhysicsPacketId = -1;

        private AC_STATUS gameStatus = AC_STATUS.AC_OFF;

        /// <summary>
        /// True once the three maps are open, until Stop.
        /// </summary>
        private bool connected = false;

        public event EventHandler<PhysicsEventArgs> PhysicsUpdated;

        public event EventHandler<GraphicsEventArgs> GraphicsUpdated;

        public event EventHandler<StaticInfoEventArgs> StaticInfoUpdated;

        /// <summary>
        /// Raised when Graphics.Status changes, with the new status.
        /// </summary>
        public event EventHandler<GameStatusEventArgs> GameStatusChanged;

        public AssettoCorsa()
        {
            this.sharedMemoryRetryTimer = new Timer(500);
            this.sharedMemoryRetryTimer.Elapsed += (sender, e) => this.connectToSharedMemory();

            this.physicsTimer = new Timer(10);
            this.physicsTimer.Elapsed += (sender, e) => this.processPhysics();

            this.graphicsTimer = new Timer(100);
            this.graphicsTimer.Elapsed += (sender, e) => this.processGraphics();

            this.staticInfoTimer = new Timer(1000);
            this.staticInfoTimer.Elapsed += (sender, e) => this.processStaticInfo();
        }

        public void Start()
        {
            this.sharedMemoryRetryTimer.Start();
        }

        /// <summary>
        /// Stops every timer and closes the maps, so the game's maps are no longer held open.
        /// </summary>
        public void Stop()
        {
            try
            {
                this.sharedMemoryRetryTimer.Stop();
                this.physicsTimer.Stop();
                this.graphicsTimer.Stop();
                this.staticInfoTimer.Stop();

                lock (this.readLock)
                {
                    this.connected = false;
                    this.physicsMMF?.Dispose();
                    this.graphicsMMF?.Dispose();
                    this.staticInfoMMF?.Dispose();
                    this.physicsMMF = this.graphicsMMF = this.staticInfoMMF = null;
                }
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(Stop), ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Opens the three maps, then reads each page once and starts its timer. While the game has not
        /// created the maps the retry timer keeps running.
        /// </summary>
        private void connectToSharedMemory()
        {
            try
            {
                lock (this.readLock)
                {
                    if (this.connected)
                    {
                        return;
                    }

                    try
                    {
                        this.physicsMMF = MemoryMappedFile.OpenExisting(physicsMapName);
                        this.graphicsMMF = MemoryMappedFile.OpenExisting(graphicsMapName);
                        this.staticInfoMMF = MemoryMappedFile.OpenExisting(staticInfoMapName);
                    }
                    catch (FileNotFoundException)
                    {
                        this.physicsMMF?.Dispose();
                        this.graphicsMMF?.Dispose();
                        this.physicsMMF = this.graphicsMMF = null;
                        return;
                    }

                    this.sharedMemoryRetryTimer.Stop();
                    this.connected = true;
                }

                this.processStaticInfo();
                this.staticInfoTimer.Start();
                this.processGraphics();
                this.graphicsTimer.Start();
                this.processPhysics();
                this.physicsTimer.Start();
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(connectToSharedMemory), ex, Log.LogLeval.ERROR, true);
            }
        }

        private void processPhysics()
        {
            try
            {
                Physics physics;
                lock (this.readLock)
                {
                    physics = this.readPhysics();
                    if (physics.PacketId == this.lastPhysicsPacketId)
                    {
                        return;
                    }
                    this.lastPhysicsPacketId = physics.PacketId;
                }
                this.PhysicsUpdated?.Invoke(this, new PhysicsEventArgs(physics));
            }
            catch (AssettoCorsaNotStartedException)
            {
                // Stopped between the tick and the read.
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(processPhysics), ex, Log.LogLeval.ERROR, true);
            }
        }

        private void processGraphics()
        {
            try
            {
                Graphics graphics;
                bool statusChanged;
                lock (this.readLock)
                {
                    graphics = this.readGraphics();
                    statusChanged = graphics.Status != this.gameStatus;
                    this.gameStatus = graphics.Status;
                }
                if (statusChanged)
                {
                    this.GameStatusChanged?.Invoke(this, new GameStatusEventArgs(graphics.Status));
                }
                this.GraphicsUpdated?.Invoke(this, new GraphicsEventArgs(graphics));
            }
            catch (AssettoCorsaNotStartedException)
            {
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(processGraphics), ex, Log.LogLeval.ERROR, true);
            }
        }

        private void processStaticInfo()
        {
            try
            {
                StaticInfo staticInfo;
                lock (this.readLock)
                {
                    staticInfo = this.readStaticInfo();
                }
                this.StaticInfoUpdated?.Invoke(this, new StaticInfoEventArgs(staticInfo));
            }
            catch (AssettoCorsaNotStartedException)
            {
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(processStaticInfo), ex, Log.LogLeval.ERROR, true);
            }
        }

        private Physics readPhysics()
        {
            return readPage<Physics>(this.physicsMMF);
        }

        private Graphics readGraphics()
        {
            return readPage<Graphics>(this.graphicsMMF);
        }

        private StaticInfo readStaticInfo()
        {
            return readPage<StaticInfo>(this.staticInfoMMF);
        }

        /// <summary>
        /// Copies the page into a zeroed buffer the size of the struct and marshals it, so a page shorter
        /// than the struct (Assetto Corsa's own) leaves the remaining members at 0.
        /// </summary>
        private static T readPage<T>(MemoryMappedFile mmf) where T : struct
        {
            if (mmf == null)
            {
                throw new AssettoCorsaNotStartedException();
            }

            byte[] buffer = new byte[Marshal.SizeOf(typeof(T))];
            using (MemoryMappedViewStream stream = mmf.CreateViewStream())
            {
                int read = 0, count;
                while (read < buffer.Length && (count = stream.Read(buffer, read, buffer.Length - read)) > 0)
                {
                    read += count;
                }
            }

            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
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
