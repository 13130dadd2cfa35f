using IXLANO.Api;
using iRacingSdkWrapper;
using iRSDKSharp;
using System;
using System.Collections.Generic;
using System.Threading;

namespace IXLANO.Games.IRacing
{
    public sealed class IRacingDataEventArgs : System.EventArgs
    {
        public TelemetryInfo gameData { get; private set; }
        public Dictionary<string, CVarHeader> varHeader { get; private set; }
        public IRacingDataEventArgs(TelemetryInfo _gameData, Dictionary<string, CVarHeader> _varHeader)
        {
            this.gameData = _gameData;
            this.varHeader = _varHeader;
        }
    }

    /// <summary>
    /// Reads iRacing telemetry from the sim's shared memory and raises OnReciveDataFromGame once
    /// per new telemetry buffer. Polling starts in the constructor and runs on a background thread
    /// until Dispose.
    /// </summary>
    public class ClsRSDKWrapper : IDisposable
    {
        public delegate void ReciveDataFromGame(object sender, IRacingDataEventArgs e);

        public event ReciveDataFromGame OnReciveDataFromGame;

        /// <summary>
        /// Retry interval while iRacing's memory map is missing or not connected.
        /// </summary>
        private const int RETRY_IN_MS = 500;

        /// <summary>
        /// Longest wait for one telemetry buffer (iRacing writes 60 a second).
        /// </summary>
        private const int DATA_TIMEOUT_IN_MS = 100;

        /// <summary>
        /// Static, because GetWrraperData is static and reads the buffer the event was raised for.
        /// </summary>
        private static iRacingSDK sdk = new iRacingSDK();

        /// <summary>
        /// RPM at the previous calculateRateOfChange call.
        /// </summary>
        private static float previousRpm = 0;

        private Thread readThread;

        private volatile bool isRunning;

        public ClsRSDKWrapper()
        {
            isRunning = true;
            readThread = new Thread(readTelemetry);
            readThread.IsBackground = true;
            readThread.Start();
        }

        private void readTelemetry()
        {
            while (isRunning)
            {
                try
                {
                    if (!sdk.IsInitialized && !sdk.Startup())
                    {
                        Thread.Sleep(RETRY_IN_MS);
                        continue;
                    }
                    if (!sdk.IsConnected())
                    {
                        // The sim left the session; the headers are read again when it returns.
                        sdk.Shutdown();
                        continue;
                    }
                    if (sdk.WaitForData(DATA_TIMEOUT_IN_MS) && isRunning)
                    {
                        OnReciveDataFromGame?.Invoke(this, new IRacingDataEventArgs(new TelemetryInfo(sdk), sdk.VarHeaders));
                    }
                }
                catch (Exception ex)
                {
                    Log.writeLog("readTelemetry", ex, Log.LogLeval.ERROR, true);
                    Thread.Sleep(RETRY_IN_MS);
                }
            }
        }

        /// <summary>
        /// Value of a telemetry variable by name from the newest buffer (float, int, bool, double,
        /// or an array), or null when iRacing is not connected or the name is unknown.
        /// </summary>
        public static object GetWrraperData(string name)
        {
            return sdk.GetData(name);
        }

        /// <summary>
        /// Size of the RPM change since the previous call, that is per telemetry frame.
        /// </summary>
        public static float calculateRateOfChange(float rpm)
        {
            float rateOfChange = Math.Abs(rpm - previousRpm);
            previousRpm = rpm;
            return rateOfChange;
        }

        public void Dispose()
        {
            try
            {
                isRunning = false;
                if (readThread != null && readThread != Thread.CurrentThread)
                {
                    readThread.Join();
                }
                readThread = null;
                sdk.Shutdown();
            }
            catch (Exception ex)
            {
                Log.writeLog("Dispose", ex, Log.LogLeval.ERROR, true);
            }
        }
    }
}
