/*
 * Samples the default playback device on a timer and reports how loud its output is. Each tick,
 * under a lock shared by all instances, fetches the current default render endpoint and reads its
 * master peak meter. When the peak is above zero, the tick scales it by the master volume
 * percentage and raises GetSoundCardData. wavethreadmethod takes a single sample on demand with a
 * different scale, using the device left by the last tick or SetVolume. GetVolume and SetVolume
 * convert between percent and the endpoint's 0–1 scalar.
 */
using System;
using NAudio.CoreAudioApi;
using IXLANO.Api;
using System.Timers;

namespace IXLANO.Games
{

    public sealed class SoundCardEventArgs : EventArgs
    {
        public decimal gameData { get; private set; }

        public SoundCardEventArgs(decimal _gameData)
        {
            this.gameData = _gameData;
        }
    }

    public class VirtualSoundCard : IDisposable
    {
        private bool _disposedValue;

        public delegate void SoundCardDataHandler(Object sender, SoundCardEventArgs packet);

        public event SoundCardDataHandler GetSoundCardData;

        /// <summary>
        /// Because the lock is static, ticks and wavethreadmethod calls from every instance run one
        /// at a time.
        /// </summary>
        private static readonly Object _object = new Object();

        private System.Timers.Timer WaveTimer1 = new System.Timers.Timer();

        internal MMDeviceEnumerator Audio_Devices_Enumerator = new MMDeviceEnumerator();

        private MMDevice Device;

        private int volumnlevel;

        /// <summary>
        /// The interval is in milliseconds, and sampling starts as soon as the object is built.
        /// Ticks run on thread-pool threads.
        /// </summary>
        public VirtualSoundCard(int interval)
        {
            WaveTimer1.Elapsed += new ElapsedEventHandler(WaveTimer1_Tick);
            WaveTimer1.Interval = interval;
            WaveTimer1.Enabled = true;
            WaveTimer1.Start();
        }
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    WaveTimer1.Stop();
                    WaveTimer1.Dispose();

                    this.Device = null;

                }

                _disposedValue = true;
                GC.Collect();
            }
        }
        public int GetVolume()
        {
            try
            {
                // The 0–1 scalar is truncated to a percentage, so 0.456 gives 45. Any failure,
                // including no device yet, returns 0.
                return (int)(this.Device.AudioEndpointVolume.MasterVolumeLevelScalar * 100);
            }
            catch
            {
                return 0;
            }

        }

        public void SetVolume(int volumeLevel)
        {
            // This accepts 0 to 100 inclusive and throws for anything outside that range.
            if ((volumeLevel < 0) || (volumeLevel > 100))
            {
                throw new ArgumentException("Volume must be between 0 and 100!");
            }

            // Before the first tick has set Device, the default endpoint is fetched as the tick does.
            if (this.Device == null)
            {
                this.Device = Audio_Devices_Enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            }

            this.Device.AudioEndpointVolume.MasterVolumeLevelScalar = volumeLevel / 100f;
        }

        private float getCurrentPeakValue()
        {
            return Device.AudioMeterInformation.MasterPeakValue;
        }

        private void WaveTimer1_Tick(object sender, EventArgs e)
        {
            lock (_object)
            {
                try
                {
                    this.Device = Audio_Devices_Enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                    decimal x_level;
                    x_level = 0;


                    float peak = getCurrentPeakValue();

                    // Silence with a peak of 0 raises no event. A peak of 0.5 at 40% volume raises
                    // 20.
                    if (peak > 0)
                    {
                        volumnlevel = GetVolume();
                        x_level = (decimal)(peak * volumnlevel);

                        GetSoundCardData?.Invoke(this, new SoundCardEventArgs(x_level));

                    }


                }
                catch (Exception ex)
                {
                    Log.writeLog("WaveTimer1_Tick", ex, Log.LogLeval.ERROR, false);
                }
            }

        }

        public void wavethreadmethod()
        {
            lock (_object)
            {
                try
                {
                    decimal x_level;
                    x_level = 0;

                    volumnlevel = GetVolume();

                    // The scale differs from the tick: a peak of 0.5 at volume 40 gives 0.5 × 10 ×
                    // 41 = 205. Before any tick or SetVolume, Device is null and the failure is
                    // only logged.
                    x_level = (decimal)(Device.AudioMeterInformation.MasterPeakValue * 10 * (1 + volumnlevel));
                    GetSoundCardData?.Invoke(this, new SoundCardEventArgs(x_level));

                    return;
                }
                catch (Exception ex)
                {

                    Log.writeLog("wavethreadmethod", ex, Log.LogLeval.ERROR, false);
                }

            }
        }


    }
}
