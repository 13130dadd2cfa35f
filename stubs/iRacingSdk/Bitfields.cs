// Stands in for the iRacingSdkWrapper.Bitfields namespace (library not served). The app only
// imports it (GameControlEffects.17.cs); it holds the engine warning bits of the public
// irsdk_EngineWarnings so the namespace exists.
using System;

namespace iRacingSdkWrapper.Bitfields
{
    [Flags]
    public enum EngineWarnings
    {
        WaterTemperatureWarning = 0x01,
        FuelPressureWarning = 0x02,
        OilPressureWarning = 0x04,
        EngineStalled = 0x08,
        PitSpeedLimiter = 0x10,
        RevLimiterActive = 0x20
    }
}
