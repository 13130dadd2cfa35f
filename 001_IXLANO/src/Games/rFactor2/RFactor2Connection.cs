/*
 * Reads rFactor 2 telemetry from three named memory-mapped files. A 500 ms retry timer keeps
 * trying to open all three. Once they open, it starts three timers and then stops retrying: the
 * 250 ms scoring timer records the player's vehicle id, the 1 ms telemetry timer finds that
 * vehicle's telemetry and raises receiveRFactor2Data for each new frame, and a 250 ms timer reads
 * the extended buffer. All are System.Timers timers, so handlers and the event run on thread-pool
 * threads, and playerVehicleId and previosTime are shared between them.
 */
namespace IXLANO.Games.rFactor2
{
    using IXLANO.Games.rFactor2.Structs;
    using System;
    using System.IO;
    using System.IO.MemoryMappedFiles;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Timers;

    internal class RFactor2Connection
    {
        private MemoryMappedFile telemetryMMF = null;

        private MemoryMappedFile scoringMMF = null;

        private MemoryMappedFile extendedBufferMMF = null;

        private System.Timers.Timer sharedMemoryRetryTimer;

        private System.Timers.Timer telemetryTimer = null;

        private System.Timers.Timer scoringTimer = null;

        private System.Timers.Timer extendedBufferTimer = null;

        /// <summary>
        /// Elapsed time of the last raised frame; it starts at 0, so a first frame whose elapsed
        /// time is exactly 0 is held back until the value changes.
        /// </summary>
        private double previosTime = 0;

        private readonly object telemetryLock = new object();

        /// <summary>
        /// Written by processScoring and read by currentPlayerCarTelemetry; it holds 0 until the
        /// first scoring read.
        /// </summary>
        private int playerVehicleId { get; set; }

        public delegate void ReceiveRFactor2Data(VehicleTelemetry vehicleTelemetry);

        public event ReceiveRFactor2Data receiveRFactor2Data;

        public RFactor2Connection()
        {
            this.sharedMemoryRetryTimer = new System.Timers.Timer(500);
            this.sharedMemoryRetryTimer.Elapsed += new ElapsedEventHandler(this.sharedMemoryRetryTimer_Elapsed);


            this.telemetryTimer = new System.Timers.Timer();
            this.telemetryTimer.Elapsed += new ElapsedEventHandler(this.processTelemetry);
            // System.Timers.Timer does not wait for a running handler before raising Elapsed
            // again, which is why processTelemetry takes a lock.
            this.telemetryTimer.Interval = 1;


            this.scoringTimer = new System.Timers.Timer();
            this.scoringTimer.Elapsed += new ElapsedEventHandler(this.processScoring);
            this.scoringTimer.Interval = 250;

            this.extendedBufferTimer = new System.Timers.Timer();
            this.extendedBufferTimer.Elapsed += new ElapsedEventHandler(this.processExtendedBuffer);
            this.extendedBufferTimer.Interval = 250;

            // Timers are created disabled; this keeps everything idle until Start.
            Stop();
        }

        /// <summary>
        /// Only arms the retry timer, so the first open attempt happens about 500 ms later; calling
        /// Start again after a connection reopens all three files.
        /// </summary>
        public void Start()
        {
            this.sharedMemoryRetryTimer.Start();
        }

        /// <summary>
        /// Stops polling but leaves the mapped files open; they are released when a later
        /// connection attempt disposes them.
        /// </summary>
        public void Stop()
        {
            try
            {
                this.sharedMemoryRetryTimer.Stop();

                this.telemetryTimer.Stop();
                this.scoringTimer.Stop();
                this.extendedBufferTimer.Stop();
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("Stop", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Runs every 500 ms on a pool thread; connectToSharedMemory stops this timer itself once
        /// it succeeds.
        /// </summary>
        private void sharedMemoryRetryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.connectToSharedMemory();
        }

        private bool connectToSharedMemory()
        {
            try
            {
                try
                {
                    // Files left open by an earlier attempt or an earlier Start are released first.
                    this.telemetryMMF?.Dispose();
                    this.telemetryMMF = MemoryMappedFile.OpenExisting("$rFactor2SMMP_Telemetry$");
                    this.scoringMMF?.Dispose();
                    this.scoringMMF = MemoryMappedFile.OpenExisting("$rFactor2SMMP_Scoring$");
                    this.extendedBufferMMF?.Dispose();
                    this.extendedBufferMMF = MemoryMappedFile.OpenExisting("$rFactor2SMMP_Extended$");
                }
                catch (FileNotFoundException)
                {
                    // If a later OpenExisting fails, earlier files stay assigned and are released
                    // and opened again on the next attempt.
                    return false;
                }

                // The first scoring read runs before the first telemetry read, so that read already
                // picks the player's vehicle.
                this.scoringTimer.Start();
                // Each handler is also called once directly, so data is read immediately rather
                // than after the first interval.
                this.processScoring(null, null);

                this.telemetryTimer.Start();
                this.processTelemetry(null, null);

                this.extendedBufferTimer.Start();
                this.processExtendedBuffer(null, null);

                this.sharedMemoryRetryTimer.Stop();
                return true;
            }
            catch (Exception ex)
            {
                // A read that throws after the files opened stops the reading timers but leaves
                // the retry timer running, so the next 500 ms tick reopens the files and tries
                // again.
                this.telemetryTimer.Stop();
                this.scoringTimer.Stop();
                this.extendedBufferTimer.Stop();
                Api.Log.writeLog("connectToSharedMemory", ex, Api.Log.LogLeval.ERROR, true);

                return false;
            }
        }

        private void processExtendedBuffer(object sender, ElapsedEventArgs e)
        {
            readExtendedBuffer();
        }

        /// <summary>
        /// Runs on each scoring tick; the id it stores decides which vehicle's telemetry
        /// processTelemetry reports until the next scoring read.
        /// </summary>
        private void processScoring(object sender, ElapsedEventArgs e)
        {
            Scoring scoring = readScoring();
            playerVehicleId = getPlayerScoring(scoring).mID;
        }

        private void processTelemetry(object sender, ElapsedEventArgs e)
        {
            // Overlapping reads of the 1 ms timer run one at a time, so each frame is raised once
            // and in order.
            lock (this.telemetryLock)
            {
                VehicleTelemetry? vehicleTelemetry = this.currentPlayerCarTelemetry();

                // A frame is raised only when mElapsedTime differs from the last raised one, so
                // repeated reads of an unchanged buffer fire nothing.
                if (vehicleTelemetry != null && vehicleTelemetry.Value.mElapsedTime != previosTime)
                {
                    this.receiveRFactor2Data?.Invoke(vehicleTelemetry.Value);
                    previosTime = vehicleTelemetry.Value.mElapsedTime;
                }
            }
        }


        private VehicleTelemetry? currentPlayerCarTelemetry()
        {
            // Only the first mNumVehicles entries are valid; null when none of them has the
            // player's id, so no all-zero record reaches the elapsed-time check.
            Telemetry telemetry = readTelemetry();
            // For example, with mNumVehicles = 3 only mVehicles[0..2] are scanned, and a match at
            // index 1 is returned as a nullable value.
            return telemetry.mVehicles.Take(telemetry.mNumVehicles).Cast<VehicleTelemetry?>().FirstOrDefault(v => v.Value.mID == playerVehicleId);
        }

        /// <summary>
        /// Copies Marshal.SizeOf(Telemetry) bytes from the start of the view into a byte array. It
        /// pins the array so the garbage collector cannot move it while PtrToStructure reads from
        /// its address, then frees the pin before returning the marshalled copy.
        /// </summary>
        public Telemetry readTelemetry()
        {
            using (MemoryMappedViewStream stream = this.telemetryMMF.CreateViewStream())
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    int byteCount = Marshal.SizeOf(typeof(Telemetry));
                    GCHandle handle = GCHandle.Alloc(reader.ReadBytes(byteCount), GCHandleType.Pinned);
                    Telemetry telemetryData = (Telemetry)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(Telemetry));
                    handle.Free();

                    return telemetryData;
                }
            }
        }

        /// <summary>
        /// Same copy-and-marshal pattern as readTelemetry, applied to the scoring file and the
        /// Scoring layout.
        /// </summary>
        public Scoring readScoring()
        {
            using (MemoryMappedViewStream stream = this.scoringMMF.CreateViewStream())
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    int byteCount = Marshal.SizeOf(typeof(Scoring));
                    GCHandle handle = GCHandle.Alloc(reader.ReadBytes(byteCount), GCHandleType.Pinned);
                    Scoring scoringData = (Scoring)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(Scoring));
                    handle.Free();

                    return scoringData;
                }
            }
        }

        /// <summary>
        /// Same pattern for the extended file; the result is a snapshot that later writes by the
        /// game do not change.
        /// </summary>
        public Extended readExtendedBuffer()
        {
            using (MemoryMappedViewStream stream = this.extendedBufferMMF.CreateViewStream())
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    int byteCount = Marshal.SizeOf(typeof(Extended));
                    GCHandle handle = GCHandle.Alloc(reader.ReadBytes(byteCount), GCHandleType.Pinned);
                    Extended extendedBufferData = (Extended)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(Extended));
                    handle.Free();

                    return extendedBufferData;
                }
            }
        }

        /// <summary>
        /// Scans the first mNumVehicles entries, considering only those whose control is Player,
        /// Local_AI or Remote. The first of these with mIsPlayer == 1 is returned at once; if none
        /// qualifies, a new VehicleScoring() is returned. Example: entries [Remote, mIsPlayer 0]
        /// and [Player, mIsPlayer 1] return the entry at index 1.
        /// </summary>
        public VehicleScoring getPlayerScoring(Scoring scoring)
        {
            VehicleScoring playerScoring = new VehicleScoring();
            for (int i = 0; i < scoring.mScoringInfo.mNumVehicles; ++i)
            {
                VehicleScoring vehicleScoring = scoring.mVehicles[i];
                rFactor2Constants.rF2Control control = (rFactor2Constants.rF2Control)vehicleScoring.mControl;
                switch (control)
                {
                    case rFactor2Constants.rF2Control.Player:
                    case rFactor2Constants.rF2Control.Local_AI:
                    case rFactor2Constants.rF2Control.Remote:
                        if (vehicleScoring.mIsPlayer == 1)
                            playerScoring = vehicleScoring;
                        // playerScoring changes only when mIsPlayer is 1, so this check returns as
                        // soon as the first match is assigned.
                        if (playerScoring.mIsPlayer == 1)
                            return playerScoring;
                        break;
                }
                
            }
            return playerScoring;
        }
    }
}
