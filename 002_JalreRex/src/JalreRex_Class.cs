/*
 * Drives a multi-motor vibration device over a serial port. It finds the port through a WMI query,
 * starts a background thread that writes motor levels on every tick, and lets callers queue haptic
 * effects built from XML pattern files, from a cache of parsed effects, or from raw point arrays.
 * Callers only add to or change the static effects, effectsRepeated and cachedEffects lists. The
 * playback thread walks the effects list each tick, turns each vibration's points into per-motor
 * levels through MotorsPowerCalculate and ApplyGainCorrection, keeps the highest level per motor,
 * and sends only the levels that changed. Pending repeats wait in effectsRepeated and take the
 * slot of a finished effect with the same id, while the same thread polls the device for its
 * intensity and audio-capture state. Queued effects only advance while the thread started by Open
 * runs, and Close stops that thread, which zeros all motors before closing the port.
 */
using System;
using System.Management;
using System.IO.Ports;
using System.Threading;
using System.Media;
using System.Linq;
using System.Xml;
using System.IO;
using System.Collections.Generic;

namespace JalreRex
{
    /// <summary>
    /// All queues, flags and direct motor levels are static, so every instance of this class shares
    /// them; only the thread, the port name and the log writer belong to one instance.
    /// </summary>
    public class JalreRex_Class
    {
        /// <summary>
        /// Guards the writes and combined reads of the mode flags shared with the playback thread;
        /// the effect lists are locked on the list objects themselves instead.
        /// </summary>
        static object locker = new object();
        static volatile bool taskExitFlag = false;
        /// <summary>
        /// Set by SetAudioMode and cleared by the playback thread right after it copies it. Several
        /// SetAudioMode calls between two ticks therefore send one command, carrying the last
        /// requested mode.
        /// </summary>
        static volatile bool padUpdateNeededFlag = false;
        /// <summary>
        /// When set, zone bits 4 and 5 of each playing vibration are also copied onto bits 6 and 7
        /// (see Convert6to8ZonesVibration).
        /// </summary>
        static volatile bool convertionFrom6to8Zones = false;
        static volatile bool requestedAudioActiveMode;
        private Thread playbackThread;
        private string selectedPortName;
        private char[] delimiters = new char[] { '(', ')' };
        /// <summary>
        /// Effects queued or playing. The playback thread removes an effect once all its vibrations
        /// end. Because Effect is a struct, any change must be made on a copy and stored back by
        /// index.
        /// </summary>
        static List<Effect> effects = new List<Effect>();
        /// <summary>
        /// Pending repeats, matched to a finished effect in effects only by id. The playbackNumber
        /// of an entry counts the plays still to come after the one currently queued.
        /// </summary>
        static List<Effect> effectsRepeated = new List<Effect>();
        /// <summary>
        /// Parsed effects kept as templates. They are never played in place; each play queues a
        /// copy made with the Effect copy constructor.
        /// </summary>
        static List<Effect> cachedEffects = new List<Effect>();
        // The effect PlayEffectFromFile last queued on this thread, copied before playback could
        // start it; the repeat of PlayEffectFromFile(path, playNumber) is taken from it.
        [ThreadStatic] static Effect lastEffectFromFile;
        static bool enableLogging = false;
        /// <summary>
        /// When true, the playback thread sends directMotorControlAmplitudes and stops advancing
        /// queued effects.
        /// </summary>
        static bool enableDirectMotorControlFlag = false;
        /// <summary>
        /// Eight levels sent to motors 0–7 as they stand in direct mode, without the 0–100 cap that
        /// ApplyGainCorrection applies to effect output.
        /// </summary>
        static uint[] directMotorControlAmplitudes = new uint[8];

        /// <summary>
        /// These three properties are written by the playback thread from each status poll; they
        /// keep their last values after the thread stops, except DeviceCommunicationActive, which
        /// is reset to false.
        /// </summary>
        public bool AudioCaptureModeActive { get; private set; }
        public uint VibrationIntencityValue { get; private set; }
        public bool DeviceCommunicationActive { get; private set; }

        /// <summary>
        /// One vibration pattern for a set of zones: a list of points, each with a duration and an
        /// amplitude, plus the playback position. MotorsPowerCalculate returns an updated copy,
        /// which the caller must store back.
        /// </summary>
        protected struct Vibration
        {
            /// <summary>
            /// Bit i drives motor i, for motors 0–7.
            /// </summary>
            public uint zones;
            public List<uint> durations;
            public List<uint> amplitudes;
            /// <summary>
            /// Amplitude change per 50 ms while moving from the previous point to this one. For
            /// amplitudes 0 then 200 with a second duration of 500 ms, the entry is (200 − 0) /
            /// (500 / 50) = 20 per 50 ms; the first point and any zero-length point get 0.
            /// </summary>
            public List<float> ramps50ms;
            public bool looped;
            /// <summary>
            /// Absolute time in milliseconds, on the same clock as the playback thread's tick, at
            /// which the current step ends.
            /// </summary>
            public decimal stepTimestampMS;
            public uint[] currentMotorPower;

            /// <summary>
            /// 0 means not started; a value k from 1 to Count means segment k − 1 is playing; Count
            /// + 1 marks a non-looped vibration that has finished.
            /// </summary>
            public uint playbackStep;
            public bool ended;

            /// <summary>
            /// Starts an empty pattern whose lists the XML parsers fill point by point; vibId is
            /// not stored.
            /// </summary>
            public Vibration(int vibId)
            {
                ended = false;
                zones = 0;
                looped = false;
                stepTimestampMS = 0;
                playbackStep = 0;
                currentMotorPower = new uint[8];
                durations = new List<uint>();
                amplitudes = new List<uint>();
                ramps50ms = new List<float>();
            }

            /// <summary>
            /// Here vibDurations are lengths of each step, not absolute times as in the pattern
            /// files. The first duration holds amplitude 0 for that long before the first ramp.
            /// Indexing durations by each amplitude's position means a shorter durations array
            /// throws, and PlayVibration turns that into false.
            /// </summary>
            public Vibration(int vibId, uint vibZones, uint[] vibDurations, uint[] vibAmplitudes, bool vibLooped, string soundPath)
            {
                ended = false;
                zones = vibZones;
                looped = vibLooped;
                stepTimestampMS = 0;
                playbackStep = 0;
                currentMotorPower = new uint[8];
                durations = new List<uint>();
                foreach (uint duration in vibDurations)
                {
                    durations.Add(duration);
                }
                amplitudes = new List<uint>();
                ramps50ms = new List<float>();
                int i = 0;
                foreach (uint amplitude in vibAmplitudes)
                {
                    amplitudes.Add(amplitude);
                    if ((i == 0) || (durations[i] == 0))
                    {
                        ramps50ms.Add(0f);
                    }
                    else
                    {
                        // The amplitudes are cast to int so that a falling ramp comes out
                        // negative. For example, 255 then 0 over 300 ms gives −255 / 6 = −42.5 per
                        // 50 ms.
                        ramps50ms.Add((((int)amplitudes[i]) - ((int)amplitudes[i - 1])) / (((float)durations[i]) / 50f));
                    }
                    i++;
                }
            }

            /// <summary>
            /// Copies the points into new lists and starts with a fresh motor power array, so
            /// writes to the copy do not touch the source's lists.
            /// </summary>
            public Vibration(Vibration vibration)
            {
                zones = vibration.zones;
                looped = vibration.looped;
                ended = vibration.ended;
                stepTimestampMS = vibration.stepTimestampMS;
                playbackStep = vibration.playbackStep;
                currentMotorPower = new uint[8];
                durations = new List<uint>();
                foreach (uint duration in vibration.durations)
                {
                    durations.Add(duration);
                }
                amplitudes = new List<uint>();
                foreach (uint amplitude in vibration.amplitudes)
                {
                    amplitudes.Add(amplitude);
                }
                ramps50ms = new List<float>();
                foreach (float ramp in vibration.ramps50ms)
                {
                    uint rampValue = (uint)ramp;
                    ramps50ms.Add(rampValue);
                }
            }
        }

        /// <summary>
        /// One playable unit: a group of vibrations that run together, an optional sound, and a
        /// gain. It counts as finished when its vibrations list becomes empty.
        /// </summary>
        protected struct Effect
        {
            public int id;
            /// <summary>
            /// Percent scale applied in ApplyGainCorrection; 100 leaves levels unchanged.
            /// </summary>
            public uint gain;
            public bool started;
            public List<Vibration> vibrations;
            public bool soundLooped;
            /// <summary>
            /// Only read on entries in effectsRepeated, where it counts the remaining repeats; the
            /// queued effect itself ignores it.
            /// </summary>
            public uint playbackNumber;
            /// <summary>
            /// Sound started by EffectsPlayer on the effect's first tick, and stopped and disposed
            /// when the effect finishes or is stopped.
            /// </summary>
            public SoundPlayer wavPlayer;

            public Effect(int effectId, List<Vibration> vibrationsList, string soundPath)
            {
                id = effectId;
                gain = 100;
                started = false;
                soundLooped = false;
                playbackNumber = 1;
                vibrations = new List<Vibration>(vibrationsList);
                this.wavPlayer = new SoundPlayer();
                // The sound is loaded right away, so a missing or unreadable file throws out of
                // the constructor.
                if (soundPath != string.Empty && soundPath != null)
                {
                    this.wavPlayer.SoundLocation = soundPath;
                    this.wavPlayer.Load();
                }
            }

            public Effect(int effectId, List<Vibration> vibrationsList, string soundPath, uint playCounter)
            {
                id = effectId;
                gain = 100;
                started = false;
                soundLooped = false;
                playbackNumber = playCounter;
                vibrations = new List<Vibration>(vibrationsList);
                this.wavPlayer = new SoundPlayer();
                if (soundPath != string.Empty && soundPath != null)
                {
                    this.wavPlayer.SoundLocation = soundPath;
                    this.wavPlayer.Load();
                }
            }

            public Effect(int effectId)
            {
                id = effectId;
                gain = 100;
                started = false;
                soundLooped = false;
                playbackNumber = 1;
                vibrations = new List<Vibration>();
                this.wavPlayer = new SoundPlayer();
            }

            /// <summary>
            /// The list is new, but the Vibration structs in it are copied by value. Each copy
            /// therefore has its own step and timestamp, while its durations, amplitudes and ramps
            /// lists, its motor power arrays and the SoundPlayer are the same objects as in the
            /// source.
            /// </summary>
            public Effect(Effect effectToDeepCopy)
            {
                id = effectToDeepCopy.id;
                gain = effectToDeepCopy.gain;
                started = effectToDeepCopy.started;
                soundLooped = effectToDeepCopy.soundLooped;
                playbackNumber = effectToDeepCopy.playbackNumber;
                vibrations = new List<Vibration>(effectToDeepCopy.vibrations);
                this.wavPlayer = effectToDeepCopy.wavPlayer;
            }
        }

        public delegate void PlaybackEventHandler(object sender, int vibrationId);
        /// <summary>
        /// Raised on the playback thread while it holds the effects lock, so other threads calling
        /// the Play, Stop or gain methods wait until the handler returns. Exceptions from the
        /// handler are logged and swallowed.
        /// </summary>
        public event PlaybackEventHandler OnPlayCompleted;

        public delegate void OnSettingsUpdatedHandler(object sender, bool audioCaptureMode, uint vibrationIntencity);
        /// <summary>
        /// Raised after every successful status poll, about every 300 ms, whether or not the values
        /// changed.
        /// </summary>
        public event OnSettingsUpdatedHandler OnSettingsUpdated;

        /// <summary>
        /// Tick period of the playback thread in ms. Ramps stay correct at other values because
        /// levels are computed from elapsed time, not from tick counts.
        /// </summary>
        public int timerSleep = 50;

        // logging class
        private class LogWriter
        {
            private string logPath = string.Empty;
            /// <summary>
            /// Deletes the log file each time it is constructed, whatever enableLogging is;
            /// File.Delete does not throw when the file is absent.
            /// </summary>
            public LogWriter(string logMessage)
            {
                logPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                try
                {
                    File.Delete(logPath + "\\JalreRexLog.txt");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("My exception" + ex.ToString());
                }
                LogWrite(logMessage);
            }
            /// <summary>
            /// Reopens the file in append mode for each message and swallows any write failure, so
            /// logging never stops the caller.
            /// </summary>
            public void LogWrite(string logMessage)
            {
                if (enableLogging)
                {
                    logPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    try
                    {
                        using (StreamWriter w = File.AppendText(logPath + "\\JalreRexLog.txt"))
                        {
                            Log(logMessage, w);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            public void Log(string logMessage, TextWriter txtWriter)
            {
                if (enableLogging)
                {
                    try
                    {
                        txtWriter.Write("\r\nLog Entry : ");
                        txtWriter.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(),
                            DateTime.Now.ToLongDateString());
                        txtWriter.WriteLine("  :{0}", logMessage);
                        txtWriter.WriteLine("-------------------------------");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("My exception" + ex.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Field initializers run before the constructor body, so JalreRex_Class(true) turns
        /// logging on only after this start message was tried. Every new instance also deletes the
        /// log written by earlier ones.
        /// </summary>
        LogWriter log = new LogWriter("Start application");

        public JalreRex_Class()
        {
            DeviceCommunicationActive = false;
            AudioCaptureModeActive = false;
            VibrationIntencityValue = 0;
        }

        public JalreRex_Class(bool enableLoggingToAppData)
        {
            // enableLogging is static, so this switches logging for every instance.
            enableLogging = enableLoggingToAppData;
            DeviceCommunicationActive = false;
            AudioCaptureModeActive = false;
            VibrationIntencityValue = 0;
        }

        public void SetDirectMotorControlMode(bool enableDirectMotorControl)
        {
            // Clearing the queues first means no effect stays waiting in the list while the thread
            // sends direct levels instead of advancing it.
            StopVibration();
            lock (locker)
            {
                enableDirectMotorControlFlag = enableDirectMotorControl;
            }
        }

        public bool SetDirectMotorAmplitudes(uint[] amplitudes)
        {
            try
            {
                lock (locker)
                {
                    // Copies exactly eight values. A null or shorter array makes Array.Copy throw
                    // and the call return false; a longer array has only its first eight values
                    // used.
                    Array.Copy(amplitudes, 0, directMotorControlAmplitudes, 0, 8);
                }
                return true;
            }
            catch
            {
                log.LogWrite("Wrong parameter in Set_DirectMotorAmplitudes call, must be uint array of 8 elements.");
                return false;
            }
        }

        /// <summary>
        /// enableLoggingToAppData (false - disable logging, true - enable logging)
        /// </summary>
        public void LogFile_Control(bool enableLoggingToAppData)
        {
            enableLogging = enableLoggingToAppData;
        }

        /// <summary>
        /// Open device
        /// </summary>
        public bool Open()
        {
            log.LogWrite("... try to open device ...");
            // CheckIfDevConnected also sets selectedPortName, which the test open and the thread
            // below use.
            if (CheckIfDevConnected())
            {
                try
                {
                    // A short open and close checks that no one else holds the port. A second Open
                    // while this object's playback thread has the port open fails here and returns
                    // false.
                    var serialPortTest = new SerialPort(selectedPortName) { ReadTimeout = 1, WriteTimeout = 1 };
                    log.LogWrite("Open port check...");
                    serialPortTest.Open();
                    log.LogWrite("Close port...");
                    serialPortTest.Close();
                    serialPortTest.Dispose();
                }
                catch
                {
                    log.LogWrite("Device is already opened. No access.");
                    return false;
                }

                log.LogWrite("Start device thread...");
                // Reset so that Open works again after Close set the flag.
                taskExitFlag = false;
                playbackThread = new Thread(new ParameterizedThreadStart(JalreRexPlayAsync));
                // The port name is passed as the thread argument; the thread opens its own
                // SerialPort from it.
                playbackThread.Start(selectedPortName);
                log.LogWrite("<<<<<<<<<  Device opened  >>>>>>");
                return true;
            }
            return false;
        }

        /// <summary>
        ///     Parsing from gametrix format into jalrerex format
        /// </summary>
        private int GametrixZonesFormatParsing(int gametrixZones)
        {
            int jalrerexZones = 0;
            // Moves input bit i (1–4) to output bit 2(i − 1) and input bit i + 8 to output bit 2(i
            // − 1) + 1. For example 0x0202 (bits 1 and 9) gives 0x03, and 0x0010 (bit 4) gives
            // 0x40. Any other input bits are dropped, so the result fits in 8 bits.
            for (int i = 1; i <= 4; i++)
            {
                if ((gametrixZones & (1 << i)) != 0)
                {
                    jalrerexZones |= (byte)(1 << (2 * (i - 1)));
                }
                if ((gametrixZones & (1 << (i + 8))) != 0)
                {
                    jalrerexZones |= (byte)(1 << (2 * (i - 1) + 1));
                }
            }
            return jalrerexZones;
        }

        /// <summary>
        /// Add effect in internal effects cache from file (cached effects will be added at the end of playing list)
        /// </summary>
        public bool AddEffectFromFileInEffectsCache(string effectFilePath, int effectID)
        {
            // Parses the file the same way PlayEffectFromFile does, but stores the result in
            // cachedEffects under effectID instead of queuing it. A duplicate id is allowed;
            // lookups by id then find the entry added first.
            try
            {
                XmlDocument xmlEffect = new XmlDocument();
                Effect effectStructure = new Effect(effectID);
                xmlEffect.Load(effectFilePath);
                foreach (XmlElement patternElement in xmlEffect.DocumentElement.ChildNodes)
                {
                    // Reset for each child element, so point times are measured from the start of
                    // their own vibration.
                    uint PreviousTime = 0;
                    if (patternElement.Name.StartsWith("sound"))
                    {
                        if (patternElement.GetAttribute("path") != string.Empty)
                        {
                            // The sound path in the file is relative to the pattern file's own
                            // folder.
                            effectStructure.wavPlayer.SoundLocation = Path.GetDirectoryName(effectFilePath) + "\\" + patternElement.GetAttribute("path");
                            effectStructure.wavPlayer.Load();
                        }
                    }
                    if (patternElement.Name.StartsWith("vibration_"))
                    {
                        Vibration vibrationStructure = new Vibration(0);
                        // The zones attribute is read as a hex string and then remapped by
                        // GametrixZonesFormatParsing.
                        vibrationStructure.zones = (uint)GametrixZonesFormatParsing((int)Convert.ToUInt32(patternElement.GetAttribute("zones"), 16));

                        // bool.Parse throws on a missing or non-boolean attribute, which aborts
                        // the whole file and returns false.
                        vibrationStructure.looped = bool.Parse(patternElement.GetAttribute("looped"));
                        if (vibrationStructure.looped == true)
                        {
                            // One looped vibration is enough to make the effect's sound loop.
                            effectStructure.soundLooped = true;
                        }

                        // get points into xml-pattern file
                        int i = 0;
                        foreach (XmlElement vpointElement in patternElement.ChildNodes)
                        {
                            if (vpointElement.Name.StartsWith("vpoint_"))
                            {
                                int time = int.Parse(vpointElement.GetAttribute("time"));
                                uint amplitude = (uint)int.Parse(vpointElement.GetAttribute("amplitude"));
                                // Point times become step lengths. Times 0, 200, 500 with
                                // amplitudes 0, 255, 0 give durations 0, 200, 300 and ramps 0,
                                // 63.75 and −42.5 per 50 ms. A time earlier than the previous one
                                // becomes a zero-length step and leaves PreviousTime unchanged.
                                int duration = time - (int)PreviousTime;
                                if (duration < 0)
                                {
                                    duration = 0;
                                }
                                vibrationStructure.durations.Add((uint)duration);
                                PreviousTime += (uint)duration;
                                vibrationStructure.amplitudes.Add(amplitude);
                                if ((i == 0) || (vibrationStructure.durations[i] == 0))
                                {
                                    vibrationStructure.ramps50ms.Add(0f);
                                }
                                else
                                {
                                    vibrationStructure.ramps50ms.Add((((int)vibrationStructure.amplitudes[i]) - ((int)vibrationStructure.amplitudes[i - 1])) / (((float)vibrationStructure.durations[i]) / 50f));
                                }
                                i++;
                            }
                        }
                        effectStructure.vibrations.Add(vibrationStructure);
                    }
                }
                // Reached only if the whole file parsed, so a failing file leaves the cache
                // untouched.
                cachedEffects.Add(effectStructure);
                log.LogWrite("Effect ID " + effectID + " added to cache successfully");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("My exception" + ex.ToString());
                log.LogWrite(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Remove effect in internal effects cache 
        /// </summary>
        public bool RemoveEffectFromEffectsCache(int effectID)
        {
            // Only the first entry with this id is removed; copies already queued keep playing.
            int cachedEffectIndex = cachedEffects.FindIndex(a => a.id == effectID);
            if (-1 == cachedEffectIndex)
            {
                log.LogWrite("Can't remove effect ID " + effectID + " from cache because it's not found");
                return false;
            }
            cachedEffects.RemoveAt(cachedEffectIndex);
            log.LogWrite("Remove effect ID " + effectID + " from cache");
            return true;
        }

        /// <summary>
        /// Get effects number in internal effects cache 
        /// </summary>
        public int GetEffectsNumberInEffectsCache()
        {
            return cachedEffects.Count();
        }

        /// <summary>
        /// Get effect ID of the last effect in internal effects cache 
        /// </summary>
        public int GetEffectIdOfLastInEffectsCache()
        {
            try
            {
                // Last() throws on an empty cache, which is reported as −1.
                return cachedEffects.Last().id;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Play effect from internal effects cache (only once!)
        /// </summary>
        public bool PlayEffectFromEffectsCache(int effectID)
        {
            // Looks up the first cached entry with this id.
            int cachedEffectIndex = cachedEffects.FindIndex(a => a.id == effectID);
            if (-1 == cachedEffectIndex)
            {
                log.LogWrite("Effect ID " + effectID + " not found in cache!!!");
                return false;
            }
            // A copy is queued so the cached template keeps its unplayed state for later plays.
            Effect effectData = new Effect(cachedEffects.ElementAt(cachedEffectIndex));
            lock (effects)
            {
                effects.Add(effectData);
            }
            log.LogWrite("Play effect ID " + effectID + " from cache requested");
            return true;
        }

        /// <summary>
        /// Play effect from internal effects cache target number of times.
        /// Overused number of times will be added as new effect and will be performed later
        /// </summary>
        /// <param name="playNumber">Minimum value is 1, maximum value - unlimit</param>
        public bool PlayEffectFromEffectsCache(int effectID, uint playNumber)
        {
            // The first play is queued before playNumber is checked, so a playNumber of 0 still
            // queues one play and then returns false.
            if (!PlayEffectFromEffectsCache(effectID) || playNumber < 1)
            {
                return false;
            }

            if (playNumber > 1)
            {
                // The repeat entry carries playNumber − 1; EffectsPlayer uses it up by one each
                // time a queued effect with this id finishes. For playNumber 3 the entry starts at
                // 2, and the effect plays three times in all.
                Effect additionalEffectData = new Effect(cachedEffects.Find(a => a.id == effectID));
                additionalEffectData.playbackNumber = playNumber - 1;
                lock (effectsRepeated)
                {
                    effectsRepeated.Add(additionalEffectData);
                }
            }
            return true;
        }

        /// <summary>
        /// Play effect, with data from epx file
        /// </summary>
        public bool PlayEffectFromFile(string effectFilePath)
        {
            try
            {
                XmlDocument xmlEffect = new XmlDocument();
                // Every effect played from a file gets id 0. SetEffectGain(0),
                // StopVibrationById(0) and the repeat lookup can therefore match any of them.
                Effect effectStructure = new Effect(0);
                xmlEffect.Load(effectFilePath);
                foreach (XmlElement patternElement in xmlEffect.DocumentElement.ChildNodes)
                {
                    uint PreviousTime = 0;
                    if (patternElement.Name.StartsWith("sound"))
                    {
                        if (patternElement.GetAttribute("path") != string.Empty)
                        {
                            effectStructure.wavPlayer.SoundLocation = Path.GetDirectoryName(effectFilePath) + "\\" + patternElement.GetAttribute("path");
                            effectStructure.wavPlayer.Load();
                        }
                    }

                    if (patternElement.Name.StartsWith("vibration_"))
                    {
                        Vibration vibrationStructure = new Vibration(0);
                        vibrationStructure.zones = (uint)GametrixZonesFormatParsing((int)Convert.ToUInt32(patternElement.GetAttribute("zones"), 16));

                        vibrationStructure.looped = bool.Parse(patternElement.GetAttribute("looped"));
                        if (vibrationStructure.looped == true)
                        {
                            effectStructure.soundLooped = true;
                        }

                        // get points into xml-pattern file
                        int i = 0;
                        foreach (XmlElement vpointElement in patternElement.ChildNodes)
                        {
                            if (vpointElement.Name.StartsWith("vpoint_"))
                            {
                                int time = int.Parse(vpointElement.GetAttribute("time"));
                                uint amplitude = (uint)int.Parse(vpointElement.GetAttribute("amplitude"));
                                int duration = time - (int)PreviousTime;
                                if (duration < 0)
                                {
                                    duration = 0;
                                }
                                vibrationStructure.durations.Add((uint)duration);
                                PreviousTime += (uint)duration;
                                vibrationStructure.amplitudes.Add(amplitude);
                                if ((i == 0) || (vibrationStructure.durations[i] == 0))
                                {
                                    vibrationStructure.ramps50ms.Add(0f);
                                }
                                else
                                {
                                    vibrationStructure.ramps50ms.Add((((int)vibrationStructure.amplitudes[i]) - ((int)vibrationStructure.amplitudes[i - 1])) / (((float)vibrationStructure.durations[i]) / 50f));
                                }
                                i++;
                            }
                        }
                        effectStructure.vibrations.Add(vibrationStructure);
                    }
                }
                // Queuing is the last step, so any parse or sound-load failure above leaves
                // nothing queued.
                lock (effects)
                {
                    effects.Add(effectStructure);
                    lastEffectFromFile = new Effect(effectStructure);
                    log.LogWrite("Play effect from file " + effectFilePath + " requested");
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("My exception" + ex.ToString());
                log.LogWrite(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Play effect, with data from epx file target number of times.
        /// Overused number of times will be added as new effect and will be performed later
        /// </summary>
        /// <param name="playNumber">Minimum value is 1, maximum value - unlimit</param>
        public bool PlayEffectFromFile(string effectFilePath, uint playNumber)
        {
            if (!PlayEffectFromFile(effectFilePath) || playNumber < 1)
            {
                return false;
            }

            try
            {
                if (playNumber > 1)
                {
                    // The repeat is copied from the effect the call above queued, as it was before
                    // playback or another caller could change the list.
                    lock (effects)
                    {
                        Effect additionalEffectData = new Effect(lastEffectFromFile);
                        additionalEffectData.playbackNumber = playNumber - 1;
                        // effectsRepeated is locked inside effects, the same nesting EffectsPlayer
                        // uses, so the two locks are always taken in one order.
                        lock (effectsRepeated)
                        {
                            effectsRepeated.Add(additionalEffectData);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("My exception" + ex.ToString());
                log.LogWrite(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Play single vibration
        /// </summary>
        public bool PlayVibration(uint zones, bool looped, uint[] durations, uint[] amplitudes, int vibrationId, string soundPath)
        {
            try
            {
                // Builds an effect with a single vibration whose id is also the effect id, so
                // StopVibrationById and SetEffectGain can address it. Mismatched arrays or an
                // unloadable sound throw here and return false, with nothing queued.
                Vibration vibrationData
                    = new Vibration(vibrationId, zones, durations, amplitudes, looped, soundPath);
                List<Vibration> vibrationList = new List<Vibration> { vibrationData };
                Effect effectStructure = new Effect(vibrationId, vibrationList, soundPath);

                // A looped vibration also loops its sound.
                if (looped == true)
                {
                    effectStructure.soundLooped = true;
                }

                lock (effects)
                {
                    effects.Add(effectStructure);
                }
                log.LogWrite("Play vibration ID " + vibrationId + " requested");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Change gain of requested effect.
        /// Set 100 for normal amplitude level or 0 for zero amplitude level
        /// Maximum allowed value - 255 for 255% amplitude.
        /// </summary>
        public bool SetEffectGain(int effectId, uint effectGain)
        {
            // Changes only the first matching effect in effects and the first matching repeat
            // entry, so repeats keep the new gain. Each Effect is a struct, so it is read, changed
            // and written back by index. Gains above 100 raise levels, but ApplyGainCorrection
            // still caps each motor at 100.
            try
            {
                int usedEffectIndex = 0;
                lock (effects)
                {
                    usedEffectIndex = effects.FindIndex(a => a.id == effectId);
                    if (-1 != usedEffectIndex)
                    {
                        Effect effect = effects[usedEffectIndex];
                        effect.gain = effectGain;
                        effects[usedEffectIndex] = effect;
                    }
                }
                lock (effectsRepeated)
                {
                    usedEffectIndex = effectsRepeated.FindIndex(a => a.id == effectId);
                    if (-1 != usedEffectIndex)
                    {
                        Effect effect = effectsRepeated[usedEffectIndex];
                        effect.gain = effectGain;
                        effectsRepeated[usedEffectIndex] = effect;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("My exception" + ex.ToString());
                log.LogWrite(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Change gain of requested effect in internal effects cache.
        /// Set 100 for normal amplitude level or 0 for zero amplitude level
        /// Maximum allowed value - 255 for 255% amplitude.
        /// </summary>
        public bool SetCachedEffectGain(int effectId, uint effectGain)
        {
            // Only copies queued after this call pick up the new gain; effects already playing
            // keep the gain they were copied with.
            int cachedEffectIndex = cachedEffects.FindIndex(a => a.id == effectId);
            if (-1 == cachedEffectIndex)
            {
                log.LogWrite("Can't change gain of effect ID " + effectId + " in cache because it's not found");
                return false;
            }
            lock (cachedEffects)
            {
                Effect effect = cachedEffects.ElementAt(cachedEffectIndex);
                effect.gain = effectGain;
                cachedEffects[cachedEffectIndex] = effect;
                log.LogWrite("Change gain of effect ID " + effectId + " in cache");
                return true;
            }
        }

        /// <summary>
        /// Request audio capture mode (true — active, false — inactive).
        /// </summary>
        public void SetAudioMode(bool audioCaptureActiveMode)
        {
            lock (locker)
            {
                // The playback thread sends the matching command on its next tick and then
                // discards any reply.
                padUpdateNeededFlag = true;
                requestedAudioActiveMode = audioCaptureActiveMode;
            }
            log.LogWrite("Set audio capture mode to " + requestedAudioActiveMode);
        }

        /// <summary>
        /// Enable Convertion from 6 to 8 zones mode (default mode is disable).
        /// Set convertionFrom6to8ZonesMode to true for enable mode or false for disable.
        /// </summary>
        public void Set6ZonesMode(bool convertionFrom6to8ZonesMode)
        {
            lock (locker)
            {
                // Read on every tick by Convert6to8ZonesVibration. Bits it has already added to a
                // playing vibration are kept in it, so turning the mode off only affects
                // vibrations that have not gained them yet.
                convertionFrom6to8Zones = convertionFrom6to8ZonesMode;
            }
            log.LogWrite("Set 6to8 zones mode to " + convertionFrom6to8Zones);
        }

        /// <summary>
        /// Stop vibration. Stops all effects!
        /// </summary>
        public void StopVibration()
        {
            // Stops every queued sound and clears both queues. On its next tick the playback
            // thread then computes all-zero levels and sends 0 to each motor that was running.
            lock (effects)
            {
                foreach (Effect effect in effects)
                {
                    effect.wavPlayer.Stop();
                    effect.wavPlayer.Dispose();
                }
                effects.Clear();
            }
            lock (effectsRepeated)
            {
                effectsRepeated.Clear();
            }
            log.LogWrite("Stop all effects");
        }

        /// <summary>
        /// Stop vibration. Can be called for stop vibration by id
        /// </summary>
        public bool StopVibrationById(int vibrationId)
        {
            lock (effects)
            {
                try
                {
                    // Removes only the first queued effect with this id, and the first pending
                    // repeat for it.
                    int usedEffectIndex = effects.FindIndex(a => a.id == vibrationId);
                    if (-1 != usedEffectIndex)
                    {
                        effects[usedEffectIndex].wavPlayer.Stop();
                        effects[usedEffectIndex].wavPlayer.Dispose();
                        effects.RemoveAt(usedEffectIndex);
                    }
                    usedEffectIndex = effectsRepeated.FindIndex(a => a.id == vibrationId);
                    if (-1 != usedEffectIndex)
                    {
                        effectsRepeated.RemoveAt(usedEffectIndex);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("My exception" + ex.ToString());
                    log.LogWrite(ex.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Close device
        /// </summary>
        public bool Close()
        {
            try
            {
                log.LogWrite("Close application");
                lock (locker)
                {
                    // The thread sees the flag after its current sleep, leaves its loop, and zeros
                    // the motors.
                    taskExitFlag = true;
                }
                // If Open never ran, playbackThread is null; the exception that follows is caught
                // and Close returns false.
                Console.WriteLine("playbackThread: {0}", playbackThread.ThreadState);
                if (playbackThread.IsAlive)
                {
                    // Waits at most 500 ms; Close returns true even if the thread has not ended by
                    // then.
                    playbackThread.Join(500);
                }
                log.LogWrite("-----------  Device closed ----------");
                return true;
            }
            catch { return false; }
        }

        public bool CheckIfDevConnected()
        {
            // Lists the plug-and-play devices of one fixed device class, identified by its GUID,
            // to find the device's COM port.
            ManagementObjectSearcher searcherPort = new ManagementObjectSearcher("root\\cimv2",
                "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\"");

            foreach (ManagementObject portEntry in searcherPort.Get())
            {
                // Splitting on the parentheses takes the port out of the caption. For a caption
                // "Serial Device (COM5)" the parts are "Serial Device ", "COM5" and " - " followed
                // by the device id.
                string[] captionParts = (portEntry["Caption"].ToString() + " - " + portEntry["deviceid"].ToString()).Split(delimiters);
                try
                {
                    // Entries whose caption has no parenthesized part throw on the index and are
                    // skipped; the first COM entry whose device id contains PID_EE96 wins.
                    if (("COM" == captionParts[1].Substring(0, 3)) && (captionParts[2].Contains("PID_EE96")))
                    {
                        selectedPortName = captionParts[1];
                        log.LogWrite("Selected port name: " + selectedPortName);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("My exception " + ex.ToString());
                }
            }
            // Cleared so that no port from an earlier search is reused when the device is gone.
            selectedPortName = null;
            log.LogWrite("Port not found");
            return false;
        }

        /// <summary>
        /// Returns the vibration unchanged unless 6-to-8 zone mode is on.
        /// </summary>
        private Vibration Convert6to8ZonesVibration(Vibration vibElement)
        {
            lock (locker)
            {
                if (!convertionFrom6to8Zones)
                {
                    return vibElement;
                }
            }

           // Copies zone bits 4 and 5 onto bits 6 and 7; for example zones 0x10 becomes 0x50, and
           // 0x33 becomes 0xF3.
           vibElement.zones |= (vibElement.zones & 0x30) << 2;

           return vibElement;
        }

        /// <summary>
        /// Advances one vibration to the time given and fills currentMotorPower for its zones on a
        /// 0–100 scale. The vibration is a struct, so the caller must store the returned copy.
        /// </summary>
        private Vibration MotorsPowerCalculate(Vibration vibrationElement, decimal milliseconds)
        {
            vibrationElement = Convert6to8ZonesVibration(vibrationElement);
            if (vibrationElement.stepTimestampMS > milliseconds)
            {
                // Inside a step the level follows a straight line toward the amplitude of point
                // playbackStep − 1 and reaches it when the step ends.
                if ((vibrationElement.playbackStep <= vibrationElement.durations.Count) && (vibrationElement.playbackStep != 0))
                {
                    for (int i = 0; i < 8; i++)
                    {
                        if ((vibrationElement.zones & (1 << i)) != 0)
                        {
                            // With target amplitude 200, a ramp of 20 per 50 ms and 250 ms left,
                            // the level is 200 − 20 × 250 / 50 = 100, and 100 / 2.55 gives 39.
                            uint remainingTimeMsec = (uint)(vibrationElement.stepTimestampMS - milliseconds);
                            vibrationElement.currentMotorPower[i]
                                = (uint)((vibrationElement.amplitudes[(int)vibrationElement.playbackStep - 1]
                                    - (int)(vibrationElement.ramps50ms[(int)vibrationElement.playbackStep - 1] * (float)remainingTimeMsec / 50f)) / 2.55);
                        }
                    }
                }
                return vibrationElement;
            }
            // The step is over, so the next point starts where its ramp starts (at its own value
            // when it has no ramp), and its duration sets when the following step ends. Amplitude
            // 255 maps to 100.
            if (vibrationElement.playbackStep < vibrationElement.durations.Count)
            {
                for (int i = 0; i < 8; i++)
                {
                    if ((vibrationElement.zones & (1 << i)) != 0)
                    {
                        vibrationElement.currentMotorPower[i]
                            = (uint)((vibrationElement.amplitudes[(int)vibrationElement.playbackStep]
                                - vibrationElement.ramps50ms[(int)vibrationElement.playbackStep] * vibrationElement.durations[(int)vibrationElement.playbackStep] / 50f) / 2.55);
                    }
                    else
                    {
                        vibrationElement.currentMotorPower[i]
                            = 0;
                    }
                }
                // The step's end is measured from this tick, not from the previous step's end, so
                // any lateness of a tick carries into the following steps.
                vibrationElement.stepTimestampMS = milliseconds + vibrationElement.durations[(int)vibrationElement.playbackStep];
                vibrationElement.playbackStep++;
            }
            else
            {
                // Back to step 0 keeps the current levels for one more tick; the next tick starts
                // the first point again.
                if (vibrationElement.looped)
                {
                    vibrationElement.playbackStep = 0;
                }
                else
                {
                    // Runs once: all eight levels drop to 0, and the step moves past Count so that
                    // ended is set only this one time.
                    if (vibrationElement.playbackStep == vibrationElement.durations.Count)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            vibrationElement.currentMotorPower[i] = 0;
                        }
                        vibrationElement.playbackStep++;
                        vibrationElement.ended = true;
                    } 
                }
            }
            return vibrationElement;
        }

        private uint ApplyGainCorrection(uint motorValue, uint gain)
        {
            // Integer percent scaling capped at 100. Gain 150 on level 80 gives 120, which becomes
            // 100; gain 50 on level 3 gives 1.
            uint currentMotorPower = (uint)(gain * motorValue / 100);
            if(currentMotorPower > 100)
            {
                currentMotorPower = 100;
            }
            return currentMotorPower;
        }

        /// <summary>
        /// Runs on the playback thread once per tick. It advances every queued effect, combines
        /// their motor levels, and retires or repeats finished effects, all while holding the
        /// effects lock.
        /// </summary>
        private uint[] EffectsPlayer(decimal milliseconds)
        {
            // Starts at zero; each motor ends with the highest gain-corrected level any playing
            // vibration asks for.
            uint[] currentMotorsPower = new uint[8];
            lock (effects)
            {
                // A manual index is used because entries are removed during the loop. Count is
                // read on each pass, so effects added during the OnPlayCompleted handler are still
                // reached in this same pass.
                for (int effectNumber = 0; effectNumber < effects.Count; )
                {
                    Effect effectElement;
                    try
                    {
                        // ElementAt returns a copy of the struct, so changes such as started must
                        // be stored back below.
                        effectElement = effects.ElementAt(effectNumber);
                        if (!effectElement.started)
                        {
                            Console.WriteLine("Start effect");
                            log.LogWrite("Start effect");
                            effectElement.started = true;
                            // The sound starts on the effect's first tick. An effect with no
                            // vibrations is finished on that same tick, so its sound is stopped
                            // right after it starts.
                            if (effectElement.wavPlayer.SoundLocation != string.Empty)
                            {
                                Console.WriteLine("Start music");
                                if (effectElement.soundLooped)
                                {
                                    effectElement.wavPlayer.PlayLooping();
                                }
                                else
                                {
                                    effectElement.wavPlayer.Play();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("My exception" + ex.ToString());
                        // Ends this tick's pass; effects after this index are not advanced on this
                        // tick.
                        break;
                    }

                    for (int vibrationNumber = 0; vibrationNumber < effectElement.vibrations.Count; )
                    {
                        // The returned copy is stored back, or the step and timestamp would not
                        // advance.
                        effectElement.vibrations[vibrationNumber] = MotorsPowerCalculate(effectElement.vibrations[vibrationNumber], milliseconds);
                        if (effectElement.vibrations[vibrationNumber].ended)
                        {
                            effectElement.vibrations.RemoveAt(vibrationNumber);
                        }
                        else
                        {
                            uint motorCounter = 0; // motorCounter is here because we use it only as proxy to foreach
                            foreach (uint motorPower in effectElement.vibrations[vibrationNumber].currentMotorPower)
                            {
                                uint currentMotorPower = ApplyGainCorrection(motorPower, effectElement.gain);
                                // Overlapping effects do not add up; each motor takes the
                                // strongest level.
                                if (currentMotorsPower[motorCounter] < currentMotorPower)
                                {
                                    currentMotorsPower[motorCounter] = currentMotorPower;
                                }
                                motorCounter++;
                            }
                            vibrationNumber++;
                        }
                    }
                    // copy back changed data
                    effects[effectNumber] = effectElement;
                    // No vibrations left means every vibration has ended, so the effect is
                    // finished.
                    if (effects[effectNumber].vibrations.Count != 0)
                    {
                        effectNumber++;
                    }
                    else
                    {
                        Console.WriteLine("Remove finished effect and music");
                        effects[effectNumber].wavPlayer.Stop();
                        effects[effectNumber].wavPlayer.Dispose();
                        if (OnPlayCompleted != null)
                        {
                            try
                            {
                                // The handler gets the effect id, which is 0 for effects played
                                // from a file.
                                OnPlayCompleted(this, effects[effectNumber].id); //*** Callback ***
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("My exception" + ex.ToString());
                                log.LogWrite(ex.ToString());
                            }
                        }
                        try
                        {
                            lock (effectsRepeated)
                            {
                                int effID = effects[effectNumber].id;
                                // Trace for three plays: the repeat entry starts at 2. After the
                                // first play it drops to 1 and stays; after the second it drops to
                                // 0 and is removed, but its copy still plays; after the third play
                                // no entry matches and the effect is removed.
                                int repeatedIndex = effectsRepeated.FindIndex(a => a.id == effID);
                                if (0 <= repeatedIndex)
                                {
                                    Effect repeatedEffect = effectsRepeated[repeatedIndex];
                                    repeatedEffect.playbackNumber--;
                                    if (repeatedEffect.playbackNumber != 0)
                                    {
                                        effectsRepeated[repeatedIndex] = repeatedEffect;
                                    }
                                    else
                                    {
                                        effectsRepeated.RemoveAt(repeatedIndex);
                                    }
                                    // The repeat takes the finished effect's slot with started
                                    // false. The index moves on, so the repeat begins on the next
                                    // tick.
                                    effects[effectNumber] = new Effect(repeatedEffect);
                                    effectNumber++;
                                    Console.WriteLine("repeat #" + repeatedEffect.playbackNumber + " effect ID " + effID);
                                }
                                else
                                {
                                    // The index is not increased, because the next effect has
                                    // moved into this slot.
                                    effects.RemoveAt(effectNumber);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("My exception" + ex.ToString());
                            // Drops the effect that failed so it is not retried on every tick.
                            effects.RemoveAt(effectNumber);
                        }
                    }
                } // end of for (int effectNumber = 0; effectNumber < effects.Count;) loop
            }
            return currentMotorsPower;
        }

        /// <summary>
        /// Thread body started by Open. It opens the port, then once per tick handles the exit
        /// flag, audio mode requests, status polls and motor output until Close sets the exit flag.
        /// </summary>
        private void JalreRexPlayAsync(object serialPortName)
        {
            SerialPort serialPort = null;
            bool devStatus = false;
            bool padUpdateNeeded = false;
            decimal statTimeoutms = 0, commFailTimeout = 0;
            bool audioCaptureModeActive = false;
            int vibIntencity = 0, audioInpLvl = 0;
            uint[] motorCurrentPwr = new uint[8];
            try
            {
                if (serialPort == null)
                {
                    try
                    {
                        // NewLine "\r" makes WriteLine end each command with a carriage return and
                        // ReadLine read up to one. With the 1 ms ReadTimeout, any reply not ready
                        // almost at once counts as a failed read.
                        serialPort = new SerialPort((string)serialPortName)
                        {
                            BaudRate = 115200,
                            Parity = Parity.None,
                            StopBits = StopBits.OnePointFive,
                            DataBits = 8,
                            Handshake = Handshake.None,
                            ReadTimeout = 1,
                            WriteTimeout = 50,
                            NewLine = "\r",
                            WriteBufferSize = 64
                        };
                        serialPort.Open();
                    }
                    catch (Exception ex)
                    {
                        // With a null port the first write below throws, and the outer catch ends
                        // the thread with DeviceCommunicationActive false.
                        serialPort = null;
                        Console.WriteLine("My exception" + ex.ToString());
                        log.LogWrite(ex.ToString());
                    }
                }

                while (true)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(timerSleep));
                    // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds. Decimal
                    // keeps whole-millisecond precision for the step timestamps.
                    decimal millisecondsCurrent = (decimal)DateTime.Now.Ticks / 10000;
                    lock (locker)
                    {
                        if (taskExitFlag)
                            break;
                        else
                        {
                            // The flags are copied under the lock and the pad flag is cleared
                            // there, so a request made during this tick is kept for the next one.
                            padUpdateNeeded = padUpdateNeededFlag;
                            padUpdateNeededFlag = false;
                            audioCaptureModeActive = requestedAudioActiveMode;
                        }
                    }

                    if (devStatus)
                    {
                        devStatus = false;
                    }

                    if (padUpdateNeeded)
                    {
                        padUpdateNeeded = false;

                        if (audioCaptureModeActive)
                        {
                            serialPort.WriteLine("A1");
                        }
                        else
                        {
                            serialPort.WriteLine("A0");
                        }

                        try
                        {
                            // Throws away whatever the device sent in reply so it is not read as
                            // the status reply below.
                            serialPort.ReadExisting();
                        }
                        catch { }
                    }

                    // Polls status about every 300 ms, not on every tick.
                    if (statTimeoutms < millisecondsCurrent)
                    {
                        serialPort.WriteLine("P");
                        string responce = string.Empty;
                        try
                        {
                            // A reply such as "E70,A12" gives intensity 70 and audio level 12, so
                            // AudioCaptureModeActive becomes true; "E70,A0" sets it false. A reply
                            // with fewer than two fields throws on the index and counts as a
                            // failed poll.
                            responce = serialPort.ReadLine();
                            var words = responce.Split(new[] { ',' });
                            if (words[0].Substring(0, 1) == "E")
                            {
                                vibIntencity = int.Parse(words[0].Substring(1, words[0].Length - 1));
                            }
                            if (words[1].Substring(0, 1) == "A")
                            {
                                audioInpLvl = int.Parse(words[1].Substring(1, words[1].Length - 1));
                            }
                            // Communication counts as lost only after 1000 ms with no good reply,
                            // so a single timed-out read does not clear DeviceCommunicationActive.
                            commFailTimeout = millisecondsCurrent + 1000;
                            DeviceCommunicationActive = true;
                            AudioCaptureModeActive = (0 != audioInpLvl);
                            VibrationIntencityValue = (uint)vibIntencity;
                            // The event is copied to a local first, so a handler removed on
                            // another thread between the check and the call cannot leave a null to
                            // invoke.
                            OnSettingsUpdatedHandler settingsChanged = OnSettingsUpdated;
                            if (settingsChanged != null)
                            {
                                try
                                {
                                    if (0 != audioInpLvl)
                                    {
                                        settingsChanged(this, true, (uint)vibIntencity); //*** Callback ***
                                    }
                                    else
                                    {
                                        settingsChanged(this, false, (uint)vibIntencity); //*** Callback ***
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("My exception" + ex.ToString());
                                    log.LogWrite(ex.ToString());
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            log.LogWrite(ex.ToString());
                            // Every failed read is logged, but the state changes only once the
                            // 1000 ms grace period has passed.
                            if (commFailTimeout < millisecondsCurrent)
                            {
                                DeviceCommunicationActive = false;
                                Console.WriteLine("Lost communication with device");
                                log.LogWrite("Lost communication with device");
                            }
                        }

                        // Set whether or not the poll worked, so a silent device is asked again
                        // only every 300 ms.
                        statTimeoutms = (millisecondsCurrent + 300);
                    }

                    uint[] currentMotorsPower = new uint[8];
                    if (enableDirectMotorControlFlag)
                    {
                        // The shared array is used as it is, so values written by
                        // SetDirectMotorAmplitudes show up on the next tick.
                        currentMotorsPower = directMotorControlAmplitudes;
                    }
                    else
                    {
                        currentMotorsPower = EffectsPlayer(millisecondsCurrent);
                    }
                    uint motorNumber = 0;
                    foreach (uint currentMotorPower in currentMotorsPower)
                    {
                        // Only changed levels are sent. For example motor 2 moving to level 40
                        // sends "M240". Because the remembered levels start at 0, zero levels are
                        // not sent at start.
                        if (motorCurrentPwr[motorNumber] != currentMotorPower)
                        {
                            motorCurrentPwr[motorNumber] = currentMotorPower;
                            serialPort.WriteLine("M" + motorNumber + currentMotorPower);
                            Console.WriteLine("Motor : " + motorNumber + " || Intensity : " + currentMotorPower);
                        }
                        motorNumber++;
                    }
                }
                //Stop all motors
                for (int motor = 0; motor < 8; motor++)
                {
                    // Sends level 0 to all eight motors so none keeps running after Close.
                    serialPort.WriteLine("M" + motor + "0");
                }

                serialPort.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("My exception" + ex.ToString());
            }
            // Reached on both normal exit and error, so the property reads false once the thread
            // ends.
            DeviceCommunicationActive = false;
            Console.WriteLine("Exit my thread");
        }
    }
}
