// Stands in for iRacingSdkWrapper.TelemetryInfo and TelemetryValue<T> (library not served): the
// telemetry variables the app reads, each taken from the newest buffer of the iRacing map.
using iRSDKSharp;
using System;

namespace iRacingSdkWrapper
{
    public class TelemetryValue<T>
    {
        public string Name { get; private set; }

        /// <summary>The variable's value when read, or default(T) when the sim does not send it.</summary>
        public T Value { get; private set; }

        public TelemetryValue(iRacingSDK sdk, string name)
        {
            Name = name;
            object raw = sdk.GetData(name);
            Value = raw == null ? default(T) : (T)Convert.ChangeType(raw, typeof(T));
        }
    }

    public class TelemetryInfo
    {
        public TelemetryInfo(iRacingSDK sdk)
        {
            Gear = new TelemetryValue<int>(sdk, "Gear");
            RPM = new TelemetryValue<float>(sdk, "RPM");
            Speed = new TelemetryValue<float>(sdk, "Speed");
            Brake = new TelemetryValue<float>(sdk, "Brake");
            Throttle = new TelemetryValue<float>(sdk, "Throttle");
            IsOnTrack = new TelemetryValue<bool>(sdk, "IsOnTrack");
            IsReplayPlaying = new TelemetryValue<bool>(sdk, "IsReplayPlaying");
            LongAccel = new TelemetryValue<float>(sdk, "LongAccel");
            ShiftIndicatorPct = new TelemetryValue<float>(sdk, "ShiftIndicatorPct");
            WindVel = new TelemetryValue<float>(sdk, "WindVel");
            PlayerCarDriverIncidentCount = new TelemetryValue<int>(sdk, "PlayerCarDriverIncidentCount");
            PlayerCarMyIncidentCount = new TelemetryValue<int>(sdk, "PlayerCarMyIncidentCount");
        }

        public TelemetryValue<int> Gear { get; private set; }
        public TelemetryValue<float> RPM { get; private set; }
        public TelemetryValue<float> Speed { get; private set; }
        public TelemetryValue<float> Brake { get; private set; }
        public TelemetryValue<float> Throttle { get; private set; }
        public TelemetryValue<bool> IsOnTrack { get; private set; }
        public TelemetryValue<bool> IsReplayPlaying { get; private set; }
        public TelemetryValue<float> LongAccel { get; private set; }
        public TelemetryValue<float> ShiftIndicatorPct { get; private set; }
        public TelemetryValue<float> WindVel { get; private set; }
        public TelemetryValue<int> PlayerCarDriverIncidentCount { get; private set; }
        public TelemetryValue<int> PlayerCarMyIncidentCount { get; private set; }
    }
}
