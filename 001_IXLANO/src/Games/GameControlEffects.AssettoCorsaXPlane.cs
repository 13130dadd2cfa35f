using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Database;
using IXLANO.Games.AssettoCorsa;
using IXLANO.Games.F12020;
using IXLANO.Games.XPlane;
using IXLANO.Models.GameControl;
using System;
using System.Collections.Generic;
using System.Linq;
using static IXLANO.Games.AssettoCorsa.AcConverter;

namespace IXLANO.Games
{
    public partial class GameControlEffects
    {
        /// <summary>
        ///     Mother method of all Assetto Corsa effects
        /// </summary>
        public void telemetryDataAC(RTCarInfo _Packeges)
        {
            // Every call is one telemetry packet. State kept in fields (gear, suspension heights)
            // carries over between calls, so each effect reacts to changes between packets.
            try
            {
                UInt32 screemMark = 16;
                UInt32 translateValue = 255;

                // Seeds the last gear from the first packet so the first call never counts as a
                // shift.
                if (string.IsNullOrEmpty(gear))
                {
                    gear = _Packeges.gear.ToString();
                }


                GameSettingDetailsModel data;


                if (gear != _Packeges.gear.ToString())
                {
                    // Only the first row for the effect is used. A missing row or a disabled
                    // effect sends nothing.
                    data = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();
                    if (data != null && data.value)
                    {
                        translateValue = 255; // Maximum value for servo motor
                        // A gear shift gets a longer period (60) than the other effects (16).
                        screemMark = 60; // It will time period
                        sendDataToMotors(data, screemMark, translateValue, false);
                        // Put back to 16 because the effects below reuse screemMark and expect the
                        // normal period.
                        screemMark = 16; // It will time period
                    }
                    // Stored even when the effect is off, so turning it on later does not fire for
                    // an old shift.
                    gear = _Packeges.gear.ToString();
                }

                if (_Packeges.brake > 0 && _Packeges.speed_Kmh > 1)
                {
                    data = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.BREAK.GetHashCode()).FirstOrDefault();
                    if (data != null && data.value)
                    {
                        // Brake is scaled to 0-255, for example 0.5 gives 127.
                        translateValue = (UInt32)(_Packeges.brake * 255f);
                        sendDataToMotors(data, screemMark, translateValue, true);
                    }
                }

                if (_Packeges.speed_Kmh > 1)
                {
                    data = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.SPEED.GetHashCode()).FirstOrDefault();
                    if (data != null && data.value)
                    {
                        // For example 100 km/h gives 120. Higher speeds go past 255 with no clamp
                        // here.
                        translateValue = (UInt32)(_Packeges.speed_Kmh * 1.2);
                        sendDataToMotors(data, screemMark, translateValue, true);
                    }
                }

                // Goes through a string conversion and fires at full strength only above 7000 RPM
                // while moving.
                if (_Packeges.speed_Kmh > 1 && Convert.ToDouble(_Packeges.engineRPM.ToString()) > 7000)
                {
                    data = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();
                    if (data != null && data.value)
                    {
                        translateValue = 255; // Maximum value for servo motor
                        sendDataToMotors(data, screemMark, translateValue, false);
                    }
                }

                if (_Packeges.engineRPM > 0)
                {
                    data = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.RPMS.GetHashCode()).FirstOrDefault();

                    if (_Packeges.engineRPM < 3500)
                    {
                        // The pulse gets stronger as RPM drops. 1750 RPM gives 200 - 100 = 100,
                        // and values close to 3500 give about 0.
                        translateValue = (UInt32)(200 - (int)(_Packeges.engineRPM * 200f / 3500));
                        screemMark = 16; // It will time period
                        if (data != null && data.value)
                        {
                            sendDataToMotors(data, screemMark, translateValue, true);
                        }
                    }

                    // Above 7000 RPM the RPMS effect uses speed instead of RPM, with the same 1.2
                    // factor as SPEED.
                    if (_Packeges.engineRPM > 7000)
                    {
                        translateValue = (UInt32)(_Packeges.speed_Kmh * 1.2);
                        screemMark = 16; // It will time period
                        if (data != null && data.value)
                        {
                            sendDataToMotors(data, screemMark, translateValue, true);
                        }
                    }
                }

                if (_Packeges.accG_frontal > 0)
                {
                    screemMark = 16; // It will time period
                    // Only forward acceleration is used. 0.5 G gives 150.
                    translateValue = (UInt32)(_Packeges.accG_frontal * 300f);
                    data = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
                    if (data != null && data.value)
                    {
                        sendDataToMotors(data, screemMark, translateValue, true);
                    }
                }

                // Only enabled rows are kept. Each wheel is then matched by ControlName without
                // regard to case.
                List<GameSettingDetailsModel> lstGameData = (Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ROAD_RUMBLE.GetHashCode()).ToList()).Where(x => x.value).ToList();
                if (lstGameData != null && lstGameData.Count > 0 && _Packeges.speed_Kmh > 1)
                {
                    // 100 km/h gives 200. Every wheel that passes its Dy check gets the same
                    // strength.
                    translateValue = (UInt32)(_Packeges.speed_Kmh * 2.0f);
                    screemMark = 16; // It will time period
                    // A wheel whose row is missing passes null to sendDataToMotors.
                    if (_Packeges.Dy[0] < 1)
                    { sendDataToMotors(lstGameData.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), screemMark, translateValue, true); }
                    if (_Packeges.Dy[1] < 1)
                    { sendDataToMotors(lstGameData.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), screemMark, translateValue, true); }
                    if (_Packeges.Dy[2] < 1)
                    { sendDataToMotors(lstGameData.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), screemMark, translateValue, true); }
                    if (_Packeges.Dy[3] < 1)
                    { sendDataToMotors(lstGameData.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), screemMark, translateValue, true); }
                }

                // Only enabled suspension rows are kept, so the list can have fewer than four
                // entries.
                List<GameSettingDetailsModel> settings = (Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.Suspension.GetHashCode() && x.value)).ToList();

                // Below 1 km/h the stored heights are not updated, so the first moving packet
                // compares with heights from before the stop.
                if (settings.Count > 0 && (int)_Packeges.speed_Kmh > 0)
                {
                    var suspensionData = new[]
                    {
                        new { Current = _Packeges.suspensionHeight[0], Previous = suspensionFl, ControlName = "FRONT LEFT" },
                        new { Current = _Packeges.suspensionHeight[1], Previous = suspensionFr, ControlName = "FRONT RIGHT" },
                        new { Current = _Packeges.suspensionHeight[2], Previous = suspensionRl, ControlName = "REAR LEFT" },
                        new { Current = _Packeges.suspensionHeight[3], Previous = suspensionRr, ControlName = "REAR RIGHT" }
                    };

                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        var data1 = suspensionData[i];

                        // Fires only while the suspension height rises. A zero height, which is
                        // the stored value before the first packet, is skipped. The first moving
                        // packet only records heights.
                        if (data1.Previous > 0 && data1.Current > 0 && data1.Current > data1.Previous)
                        {
                            screemMark = 16;
                            // The height change is multiplied by 50000, so a rise of 0.002 gives
                            // 100.
                            translateValue = (UInt32)(50000.0f * (data1.Current - data1.Previous));
                            sendDataToMotors(settings.FirstOrDefault(x => x.ControlName.ToUpper() == data1.ControlName), screemMark, translateValue, true);
                        }

                        // Dynamically assign the Previous value to the correct variable
                        switch (data1.ControlName)
                        {
                            // The previous height is updated after the comparison, so the next
                            // packet is measured against this one.
                            case "FRONT LEFT": suspensionFl = data1.Current; break;
                            case "FRONT RIGHT": suspensionFr = data1.Current; break;
                            case "REAR LEFT": suspensionRl = data1.Current; break;
                            case "REAR RIGHT": suspensionRr = data1.Current; break;
                        }
                    }
                }




            }
            catch (Exception ex)
            {
                Log.writeLog("telemetryDataAC", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        ///     Mother method of all XPlane effects
        /// </summary>
        public void telemetryDataXPlane(EffectType effectType, RefDataSubscription refDataSubscription)
        {
            // Each call carries a single value. Airspeed, engine count, N1, flaps, spoilers and
            // gear are stored in fields so that the shared effects below can use the latest known
            // values of all of them.
            try
            {
                UInt32 axisPosition = 255;
                UInt32 screemMark = 16; // It will time period

                switch (effectType)
                {
                    case XPlane.EffectType.INDICATED_AIRSPEED:
                        indicatedAirSpeedReal = refDataSubscription.Value;
                        // Refined airspeed has a floor of 100, so the engine effects and the first
                        // flap or spoiler change still have strength while slow or on the ground.
                        indicatedAirSpeedRefined = (refDataSubscription.Value < 100) ? 100 : refDataSubscription.Value;
                        break;
                    case EffectType.NUMBER_OF_ENGINES: // This is for on spot only.
                        numberOfEngines = refDataSubscription.Value;
                        break;

                    case EffectType.ENGINE_N1_PERCENT:
                        // ArrayIndex picks the engine slot. Only slots 0 to 3 are read below.
                        flightEngines[refDataSubscription.ArrayIndex] = refDataSubscription.Value;
                        break;

                    case EffectType.FLAP_DEPLOY_RATIO:
                        lflaps = refDataSubscription.Value;
                        break;

                    case EffectType.SPEED_BRAKE_RATIO:
                        // Rounded to two decimals so tiny changes do not count as a new spoiler
                        // position.
                        spoilers = (float)(Math.Round(refDataSubscription.Value, 2));
                        break;

                    case EffectType.GEAR_EXTENSION:
                        landingGear = refDataSubscription.Value;
                        break;

                    case EffectType.ANGLE_OF_ATTACK:
                        // A stall needs an angle of attack above 14 while moving. An angle of 20
                        // gives 20 * 3 * 255 / 100 = 153. From about 33.3 upward the value stays
                        // at 255.
                        if (refDataSubscription.Value > 14 && indicatedAirSpeedReal > 0)
                        {
                            GameSettingDetailsModel data = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.STALL.GetHashCode()).FirstOrDefault();
                            if (data != null && data.value)
                            {
                                axisPosition = (UInt32)(Math.Min(refDataSubscription.Value * 3 * 255f / 100, 255));
                                sendDataToMotors(data, screemMark, axisPosition, true);
                            }
                        }

                        break;
                    case EffectType.G_FORCE:
                        List<GameSettingDetailsModel> lstGameData = (Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.G_FORCE.GetHashCode()).ToList()).Where(x => x.value).ToList();
                        // Values between -1 and 1 send nothing.
                        if (refDataSubscription.Value > 1 || refDataSubscription.Value < -1)
                        {
                            if (lstGameData.Count > 0)
                            {
                                // The absolute G is scaled by 25 with an offset of 30, so 2 G and
                                // -2 G both give 80. Positive G goes to the FRONT row and negative
                                // G goes to the REAR row.
                                axisPosition = (UInt32)Math.Abs((refDataSubscription.Value) * 100 / 4); // Scale-up G-force
                                axisPosition = axisPosition + 30;
                                if (refDataSubscription.Value > 1)
                                {
                                    sendDataToMotors(lstGameData.Where(lstdata => lstdata.ControlName.ToUpper() == "FRONT").FirstOrDefault(), screemMark, axisPosition, true);
                                }
                                else if (refDataSubscription.Value < -1) // For negative values (G < -1)
                                {
                                    sendDataToMotors(lstGameData.Where(lstdata => lstdata.ControlName.ToUpper() == "REAR").FirstOrDefault(), screemMark, axisPosition, true);
                                }
                            }
                        }
                        break;
                    case EffectType.TIRE_VERTICAL_DEFLECTION:
                        // Fetch game settings for GROUND_EFFECTS
                        GameSettingDetailsModel data2 = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == Common.Effects.GROUND_EFFECTS.GetHashCode());

                        if (data2 != null && data2.value) // Check if ground effects are enabled
                        {
                            // Only the first three tire indices are handled. Others skip the
                            // effect but still reach the shared effects below.
                            if (refDataSubscription.ArrayIndex >= 0 && refDataSubscription.ArrayIndex < 3) // Ensure valid array index
                            {
                                float[] tireDeflections = new float[3];
                                tireDeflections[refDataSubscription.ArrayIndex] = refDataSubscription.Value;
                                // The deflection is stored in a fresh array, so this is the same
                                // as the received value.
                                float currentDeflection = tireDeflections[refDataSubscription.ArrayIndex];
                                // Calculate the change in deflection from the last known value
                                if (Math.Abs(currentDeflection - lastTireDeflections[refDataSubscription.ArrayIndex]) > 0.01f) // Small threshold filter
                                {
                                    // Base vibration intensity
                                    uint baseVibration = (uint)(Math.Min(1f, currentDeflection) * 255);

                                    // Amplify for a stronger effect
                                    baseVibration = (uint)(baseVibration * 5);

                                    // Clamp to 255 max
                                    if (baseVibration > 255) baseVibration = 255;

                                    // Strength is the deflection capped at 1, scaled to 255 and
                                    // multiplied by 5. For example 0.1 gives 25 * 5 = 125, and 0.2
                                    // or more reaches the 255 clamp.
                                    Console.WriteLine($"Tire Deflection: {currentDeflection}, Speed: {baseVibration}");
                                    sendDataToMotors(data2, screemMark, baseVibration, true);
                                }

                                // Store the last received deflection value
                                lastTireDeflections[refDataSubscription.ArrayIndex] = currentDeflection;

                            }
                            break;
                        }
                        break;
                    case EffectType.ON_GROUND_FAILURE_ALL:
                        GameSettingDetailsModel data1 = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.DAMAGE.GetHashCode()).FirstOrDefault();
                        if (refDataSubscription.Value > 0 && data1 != null && data1.value)
                        {
                            // Strength is airspeed times the failure value. For example 150 knots
                            // with a value of 1 gives 150.
                            axisPosition = (UInt32)(indicatedAirSpeedReal * refDataSubscription.Value);
                            sendDataToMotors(data1, screemMark, axisPosition, true);
                        }
                        break;
                }
                // ENGINE Vibration
                List<GameSettingDetailsModel> lstGameData1 = (Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ENGINE.GetHashCode()).ToList()).Where(x => x.value).ToList();
                // This part runs after every call, whatever the effect type, using the stored
                // engine values.
                if (lstGameData1.Count > 0)
                {
                    // Engine counts other than 1, 2, 4 or 5 send nothing. With 5 engines the fifth
                    // is ignored.
                    if (numberOfEngines == 1)
                    {
                        // N1 times refined airspeed over 100, capped at 255. N1 80 at 150 gives
                        // 120. Below 100 airspeed, the floor of 100 gives 80.
                        UInt32 leftPostion = (UInt32)Math.Min(((flightEngines[0] * indicatedAirSpeedRefined) / 100), 255);
                        if (leftPostion > 0)
                        {
                            sendDataToMotors(lstGameData1.Where(lstdata => lstdata.ControlName.ToUpper() == "ALL").FirstOrDefault(), screemMark, leftPostion, true);
                        }
                    }
                    else if (numberOfEngines == 2)
                    {
                        UInt32 leftPostion = (UInt32)Math.Min(((flightEngines[0] * indicatedAirSpeedRefined) / 100), 255);
                        UInt32 rightPosition = (UInt32)Math.Min(((flightEngines[1] * indicatedAirSpeedRefined) / 100), 255);
                        if (leftPostion > 0)
                        {
                            sendDataToMotors(lstGameData1.Where(lstdata => lstdata.ControlName.ToUpper() == "LEFT").FirstOrDefault(), screemMark, leftPostion, true);
                        }
                        if (rightPosition > 0)
                        {
                            sendDataToMotors(lstGameData1.Where(lstdata => lstdata.ControlName.ToUpper() == "RIGHT").FirstOrDefault(), screemMark, rightPosition, true);
                        }
                    }
                    else if (numberOfEngines == 4 || numberOfEngines == 5)
                    {
                        // Engines 1 and 2 map to the left seat corners and engines 3 and 4 to the
                        // right ones.
                        UInt32 firstEngine = (UInt32)Math.Min(((flightEngines[0] * indicatedAirSpeedRefined) / 100), 255);
                        UInt32 seocondEngine = (UInt32)Math.Min(((flightEngines[1] * indicatedAirSpeedRefined) / 100), 255);
                        UInt32 thirdEngine = (UInt32)Math.Min(((flightEngines[2] * indicatedAirSpeedRefined) / 100), 255);
                        UInt32 fourthEngine = (UInt32)Math.Min(((flightEngines[3] * indicatedAirSpeedRefined) / 100), 255);
                        if (firstEngine > 0)
                        {
                            sendDataToMotors(lstGameData1.Where(lstdata => lstdata.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), screemMark, firstEngine, true);
                        }
                        if (seocondEngine > 0)
                        {
                            sendDataToMotors(lstGameData1.Where(lstdata => lstdata.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), screemMark, seocondEngine, true);
                        }
                        if (thirdEngine > 0)
                        {
                            sendDataToMotors(lstGameData1.Where(lstdata => lstdata.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), screemMark, thirdEngine, true);
                        }
                        if (fourthEngine > 0)
                        {
                            sendDataToMotors(lstGameData1.Where(lstdata => lstdata.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), screemMark, fourthEngine, true);
                        }
                    }
                }
                // Flaps
                GameSettingDetailsModel dataFlaps = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.FLAPS.GetHashCode()).FirstOrDefault();

                if (lflaps > 0 && dataFlaps != null && dataFlaps.value)
                {
                    // A new flap position uses refined airspeed, so it is felt even when slow.
                    // Flaps 0.5 at 150 gives 75.
                    if (lflaps > 0 && flaps != lflaps)
                    {
                        axisPosition = (UInt32)((lflaps * 100) * indicatedAirSpeedRefined / 100);
                        flaps = lflaps;
                        sendDataToMotors(dataFlaps, screemMark, axisPosition, true);
                    }
                    else
                    {
                        // A steady flap position uses real airspeed, so it sends nothing when
                        // stopped.
                        axisPosition = (UInt32)((lflaps * 100) * indicatedAirSpeedReal / 100);
                        if (axisPosition > 0)
                        {
                            sendDataToMotors(dataFlaps, screemMark, axisPosition, true);
                        }
                    }
                }
                //  Air Break
                GameSettingDetailsModel dataSpeedAirBreak = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.SPEED_AIR_BREAK.GetHashCode()).FirstOrDefault();
                if (spoilers > 0 && dataSpeedAirBreak != null && dataSpeedAirBreak.value)
                {
                    // Spoilers follow the same scheme as flaps. A ratio of 0.5 at 150 gives 75.
                    if (spoilers > 0 && lSpoilers != spoilers)
                    {
                        axisPosition = (UInt32)(spoilers * indicatedAirSpeedRefined);
                        lSpoilers = spoilers;
                        sendDataToMotors(dataSpeedAirBreak, screemMark, axisPosition, true);
                    }
                    else
                    {
                        axisPosition = (UInt32)(spoilers * indicatedAirSpeedReal);
                        if (axisPosition > 0)
                        {
                            sendDataToMotors(dataSpeedAirBreak, screemMark, axisPosition, true);
                        }
                    }
                }
                //Gear Position
                GameSettingDetailsModel dataGear = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.LANDING_GEAR.GetHashCode()).FirstOrDefault();
                if (landingGear > 0 && dataGear != null && dataGear.value)
                {
                    // Gear pulses only when its position changes. A position of 0 resets nothing,
                    // because the whole block is skipped.
                    if (landingGear > 0 && lGear != landingGear)
                    {
                        // While extending, strength is airspeed minus the capped product. While
                        // retracting, it is the capped product alone. Gear 0.5 at 150 gives 75 in
                        // both cases.
                        if (landingGear > lGear)
                        { axisPosition = (UInt32)(Math.Max(indicatedAirSpeedReal - (Math.Min((landingGear * indicatedAirSpeedReal), 255)), 0)); }
                        else
                        { axisPosition = (UInt32)(Math.Min((landingGear * indicatedAirSpeedReal), 255)); }

                        // Stored before the zero check so that a change which produces 0 is not
                        // sent again.
                        lGear = landingGear;
                        if (axisPosition > 0)
                        {
                            sendDataToMotors(dataGear, screemMark, axisPosition, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("telemetryDataXPlane", ex, Log.LogLeval.ERROR, true);
            }
        }
    }
}
