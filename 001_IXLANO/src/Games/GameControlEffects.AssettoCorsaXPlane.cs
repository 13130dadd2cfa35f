/*
 * Turns live simulator telemetry into motor commands, one effect at a time, each gated by a row in
 * Database.Database.gameSettingDetails matched on Game_Setting_Id and its value flag.
 * telemetryDataAC takes a full Assetto Corsa car sample per call and runs a fixed sequence of
 * checks, each computing an intensity and duration and passing it to sendDataToMotors.
 * telemetryDataXPlane takes a single subscribed X-Plane value per call: its switch either caches
 * the value in class fields or fires an immediate effect. After the switch, the engine, flaps,
 * air-brake and gear effects are recomputed from those cached fields on every call. Both methods
 * keep previous-sample values in shared fields (gear, suspension heights, tire deflections, last
 * flaps, spoilers and gear) so change-based effects fire only when a value moves, and each call
 * catches and logs its own exceptions.
 */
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
        public void telemetryDataAC(RTCarInfo carInfo)
        {
            // The whole sample is processed inside one try, so an exception in any effect skips
            // every effect after it for that frame but does not stop later frames.
            try
            {
                // Effects send with a 16 period unless they say otherwise; intensity is
                // overwritten by each effect before it is sent.
                UInt32 duration = 16;
                UInt32 intensity = 255;

                // The gear field is empty before the first sample, so it is seeded with the
                // current gear; the comparison below then sees no change and no shift fires on the
                // first frame.
                if (string.IsNullOrEmpty(gear))
                {
                    gear = carInfo.gear.ToString();
                }


                GameSettingDetailsModel setting;


                // Gears are compared as strings, so any change, up or down, counts as a shift.
                if (gear != carInfo.gear.ToString())
                {
                    // FirstOrDefault yields null when no row has this id, which the null check
                    // below covers; the same pattern is used for every single-row effect here.
                    setting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();
                    if (setting != null && setting.value)
                    {
                        intensity = 255; // Maximum value for servo motor
                        duration = 60; // It will time period
                        // Gear shift and the RPM alert pass false as the last argument, while the
                        // proportional effects in this method pass true.
                        sendDataToMotors(setting, duration, intensity, false);
                        // Put back to 16 because the effects below reuse duration and expect the
                        // normal period.
                        duration = 16; // It will time period
                    }
                    // The stored gear is updated even when the shift setting is off, so enabling
                    // it later does not fire on an old gear.
                    gear = carInfo.gear.ToString();
                }

                // Braking at or below 1 km/h produces nothing, so a held brake while stationary
                // does not vibrate.
                if (carInfo.brake > 0 && carInfo.speed_Kmh > 1)
                {
                    setting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.BREAK.GetHashCode()).FirstOrDefault();
                    if (setting != null && setting.value)
                    {
                        // Brake input scales to 0–255 and the cast truncates: brake 0.5 gives
                        // 127.5, sent as 127.
                        intensity = (UInt32)(carInfo.brake * 255f);
                        sendDataToMotors(setting, duration, intensity, true);
                    }
                }

                if (carInfo.speed_Kmh > 1)
                {
                    setting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.SPEED.GetHashCode()).FirstOrDefault();
                    if (setting != null && setting.value)
                    {
                        // Intensity grows with speed: 100 km/h gives 120.
                        intensity = (UInt32)(carInfo.speed_Kmh * 1.2);
                        sendDataToMotors(setting, duration, intensity, true);
                    }
                }

                // Above 7000 rpm while moving, the alert is sent at full intensity on top of any
                // speed effect above.
                if (carInfo.speed_Kmh > 1 && Convert.ToDouble(carInfo.engineRPM.ToString()) > 7000)
                {
                    setting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();
                    if (setting != null && setting.value)
                    {
                        intensity = 255; // Maximum value for servo motor
                        sendDataToMotors(setting, duration, intensity, false);
                    }
                }

                // The RPMS row drives two bands: below 3500 rpm and above 7000 rpm; between 3500
                // and 7000 nothing is sent for it.
                if (carInfo.engineRPM > 0)
                {
                    setting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.RPMS.GetHashCode()).FirstOrDefault();

                    if (carInfo.engineRPM < 3500)
                    {
                        // Intensity falls linearly from 200 at 0 rpm to 0 at 3500 rpm: 1750 rpm
                        // gives 1750 × 200 / 3500 = 100, so 200 − 100 = 100.
                        intensity = (UInt32)(200 - (int)(carInfo.engineRPM * 200f / 3500));
                        duration = 16; // It will time period
                        if (setting != null && setting.value)
                        {
                            sendDataToMotors(setting, duration, intensity, true);
                        }
                    }

                    if (carInfo.engineRPM > 7000)
                    {
                        // Above 7000 rpm the intensity is speed-based rather than rpm-based, the
                        // same as the SPEED effect: 150 km/h gives 180.
                        intensity = (UInt32)(carInfo.speed_Kmh * 1.2);
                        duration = 16; // It will time period
                        if (setting != null && setting.value)
                        {
                            sendDataToMotors(setting, duration, intensity, true);
                        }
                    }
                }

                // Only positive frontal acceleration fires; negative values skip this effect.
                if (carInfo.accG_frontal > 0)
                {
                    duration = 16; // It will time period
                    // 0.5 g gives 0.5 × 300 = 150.
                    intensity = (UInt32)(carInfo.accG_frontal * 300f);
                    setting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
                    if (setting != null && setting.value)
                    {
                        sendDataToMotors(setting, duration, intensity, true);
                    }
                }

                // Only enabled ROAD_RUMBLE rows are kept; each wheel's motor is then picked by its
                // ControlName.
                List<GameSettingDetailsModel> rumbleSettings = (Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ROAD_RUMBLE.GetHashCode()).ToList()).Where(x => x.value).ToList();
                if (rumbleSettings != null && rumbleSettings.Count > 0 && carInfo.speed_Kmh > 1)
                {
                    // Rumble scales with speed: 60 km/h gives 120, shared by every wheel that
                    // fires.
                    intensity = (UInt32)(carInfo.speed_Kmh * 2.0f);
                    duration = 16; // It will time period
                    // Dy indices 0 to 3 map to front left, front right, rear left and rear right,
                    // and a wheel fires only when its Dy value is below 1.
                    if (carInfo.Dy[0] < 1)
                    { sendDataToMotors(rumbleSettings.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), duration, intensity, true); }
                    if (carInfo.Dy[1] < 1)
                    { sendDataToMotors(rumbleSettings.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), duration, intensity, true); }
                    if (carInfo.Dy[2] < 1)
                    { sendDataToMotors(rumbleSettings.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), duration, intensity, true); }
                    if (carInfo.Dy[3] < 1)
                    { sendDataToMotors(rumbleSettings.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), duration, intensity, true); }
                }

                // Only enabled Suspension rows are loaded, one per corner by ControlName.
                List<GameSettingDetailsModel> settings = (Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.Suspension.GetHashCode() && x.value)).ToList();

                // The stored heights are updated only inside this block, so while stopped or with
                // suspension disabled the previous values stay frozen at their last moving sample.
                if (settings.Count > 0 && (int)carInfo.speed_Kmh > 0)
                {
                    // Each entry pairs a corner's current height with the value stored for that
                    // corner on the previous sample.
                    var suspensionData = new[]
                    {
                        new { Current = carInfo.suspensionHeight[0], Previous = suspensionFl, ControlName = "FRONT LEFT" },
                        new { Current = carInfo.suspensionHeight[1], Previous = suspensionFr, ControlName = "FRONT RIGHT" },
                        new { Current = carInfo.suspensionHeight[2], Previous = suspensionRl, ControlName = "REAR LEFT" },
                        new { Current = carInfo.suspensionHeight[3], Previous = suspensionRr, ControlName = "REAR RIGHT" }
                    };

                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        var corner = suspensionData[i];

                        // Only a rising height fires, and the first sample after start has
                        // Previous at 0, so nothing is sent until a real previous value exists.
                        if (corner.Previous > 0 && corner.Current > 0 && corner.Current > corner.Previous)
                        {
                            duration = 16;
                            // The height difference is scaled up: previous 0.100 and current 0.102
                            // give 50000 × 0.002 = 100.
                            intensity = (UInt32)(50000.0f * (corner.Current - corner.Previous));
                            sendDataToMotors(settings.FirstOrDefault(x => x.ControlName.ToUpper() == corner.ControlName), duration, intensity, true);
                        }

                        // Dynamically assign the Previous value to the correct variable
                        switch (corner.ControlName)
                        {
                            // The anonymous entries hold copies of the fields, so the new height
                            // must be written back to the matching field here for the next
                            // sample's comparison.
                            case "FRONT LEFT": suspensionFl = corner.Current; break;
                            case "FRONT RIGHT": suspensionFr = corner.Current; break;
                            case "REAR LEFT": suspensionRl = corner.Current; break;
                            case "REAR RIGHT": suspensionRr = corner.Current; break;
                        }
                    }
                }




            }
            catch (Exception ex)
            {
                // Errors are logged under the method name instead of being rethrown, so the caller
                // keeps feeding later samples.
                Log.writeLog("telemetryDataAC", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        ///     Mother method of all XPlane effects
        /// </summary>
        public void telemetryDataXPlane(EffectType effectType, RefDataSubscription refDataSubscription)
        {
            // Each call is independent and any exception is logged in the catch at the end,
            // skipping the shared effects below for that call.
            try
            {
                UInt32 intensity = 255;
                UInt32 duration = 16; // It will time period

                // Each call carries one subscribed value; the cases either cache it for the shared
                // effects below or send an immediate effect.
                switch (effectType)
                {
                    case XPlane.EffectType.INDICATED_AIRSPEED:
                        indicatedAirSpeedReal = refDataSubscription.Value;
                        // The real airspeed is kept for effects that should fade to zero, while
                        // the refined copy is floored at 100 so change-driven effects stay felt at
                        // low speed: 40 becomes 100, 150 stays 150.
                        indicatedAirSpeedRefined = (refDataSubscription.Value < 100) ? 100 : refDataSubscription.Value;
                        break;
                    case EffectType.NUMBER_OF_ENGINES: // This is for on spot only.
                        numberOfEngines = refDataSubscription.Value;
                        break;

                    case EffectType.ENGINE_N1_PERCENT:
                        // ArrayIndex picks the engine slot, so each engine's N1 arrives in its own
                        // call.
                        flightEngines[refDataSubscription.ArrayIndex] = refDataSubscription.Value;
                        break;

                    case EffectType.FLAP_DEPLOY_RATIO:
                        lflaps = refDataSubscription.Value;
                        break;

                    case EffectType.SPEED_BRAKE_RATIO:
                        // Rounding to two decimals means smaller movements do not count as a new
                        // position at the lSpoilers comparison below.
                        spoilers = (float)(Math.Round(refDataSubscription.Value, 2));
                        break;

                    case EffectType.GEAR_EXTENSION:
                        landingGear = refDataSubscription.Value;
                        break;

                    case EffectType.ANGLE_OF_ATTACK:
                        // Stall fires only above 14 and with positive real airspeed, so a stopped
                        // aircraft does not trigger it.
                        if (refDataSubscription.Value > 14 && indicatedAirSpeedReal > 0)
                        {
                            GameSettingDetailsModel stallSetting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.STALL.GetHashCode()).FirstOrDefault();
                            if (stallSetting != null && stallSetting.value)
                            {
                                // Intensity is value × 3 × 255 / 100, capped at 255: 20 gives 153,
                                // while 34 would give 260.1 and is capped.
                                intensity = (UInt32)(Math.Min(refDataSubscription.Value * 3 * 255f / 100, 255));
                                sendDataToMotors(stallSetting, duration, intensity, true);
                            }
                        }

                        break;
                    case EffectType.G_FORCE:
                        List<GameSettingDetailsModel> gForceSettings = (Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.G_FORCE.GetHashCode()).ToList()).Where(x => x.value).ToList();
                        // Only loads beyond ±1 G fire, so the range from −1 to 1 stays silent.
                        if (refDataSubscription.Value > 1 || refDataSubscription.Value < -1)
                        {
                            if (gForceSettings.Count > 0)
                            {
                                // Intensity is |G| × 25 plus 30: 2 G gives 80, −3 G gives 105;
                                // positive loads go to the FRONT motor and negative ones to REAR.
                                intensity = (UInt32)Math.Abs((refDataSubscription.Value) * 100 / 4); // Scale-up G-force
                                intensity = intensity + 30;
                                if (refDataSubscription.Value > 1)
                                {
                                    sendDataToMotors(gForceSettings.Where(x => x.ControlName.ToUpper() == "FRONT").FirstOrDefault(), duration, intensity, true);
                                }
                                else if (refDataSubscription.Value < -1) // For negative values (G < -1)
                                {
                                    sendDataToMotors(gForceSettings.Where(x => x.ControlName.ToUpper() == "REAR").FirstOrDefault(), duration, intensity, true);
                                }
                            }
                        }
                        break;
                    case EffectType.TIRE_VERTICAL_DEFLECTION:
                        // Fetch game settings for GROUND_EFFECTS
                        GameSettingDetailsModel groundEffectsSetting = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == Common.Effects.GROUND_EFFECTS.GetHashCode());

                        if (groundEffectsSetting != null && groundEffectsSetting.value) // Check if ground effects are enabled
                        {
                            // Only indices 0 to 2 are handled, matching the slots read and written
                            // in lastTireDeflections.
                            if (refDataSubscription.ArrayIndex >= 0 && refDataSubscription.ArrayIndex < 3) // Ensure valid array index
                            {
                                float currentDeflection = refDataSubscription.Value;
                                // Calculate the change in deflection from the last known value
                                if (Math.Abs(currentDeflection - lastTireDeflections[refDataSubscription.ArrayIndex]) > 0.01f) // Small threshold filter
                                {
                                    // Base vibration intensity
                                    uint baseVibration = (uint)(Math.Min(1f, currentDeflection) * 255);

                                    // Amplify for a stronger effect
                                    baseVibration *= 5;

                                    // Clamp to 255 max
                                    if (baseVibration > 255) baseVibration = 255;

                                    // Writes each deflection and its computed intensity to the
                                    // console before sending.
                                    Console.WriteLine($"Tire Deflection: {currentDeflection}, Speed: {baseVibration}");
                                    sendDataToMotors(groundEffectsSetting, duration, baseVibration, true);
                                }

                                // Store the last received deflection value
                                lastTireDeflections[refDataSubscription.ArrayIndex] = currentDeflection;

                            }
                            // This break leaves the switch from inside the enabled branch; the one
                            // below covers the disabled case.
                            break;
                        }
                        break;
                    case EffectType.ON_GROUND_FAILURE_ALL:
                        GameSettingDetailsModel damageSetting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.DAMAGE.GetHashCode()).FirstOrDefault();
                        if (refDataSubscription.Value > 0 && damageSetting != null && damageSetting.value)
                        {
                            // Damage intensity is real airspeed times the failure value, with no
                            // cap: airspeed 80 and value 1 give 80.
                            intensity = (UInt32)(indicatedAirSpeedReal * refDataSubscription.Value);
                            sendDataToMotors(damageSetting, duration, intensity, true);
                        }
                        break;
                }
                // ENGINE Vibration
                List<GameSettingDetailsModel> engineSettings = (Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ENGINE.GetHashCode()).ToList()).Where(x => x.value).ToList();
                // The engine effect runs on every call, whatever value arrived, using the cached
                // engine count and N1 values.
                if (engineSettings.Count > 0)
                {
                    // One engine drives the ALL motor, two drive LEFT and RIGHT, and four or five
                    // drive the four corners; any other count sends nothing, and a fifth engine is
                    // not read.
                    if (numberOfEngines == 1)
                    {
                        // N1 is scaled by the refined airspeed and capped at 255: N1 90 at refined
                        // 120 gives 108.
                        UInt32 leftEngineIntensity = (UInt32)Math.Min(((flightEngines[0] * indicatedAirSpeedRefined) / 100), 255);
                        if (leftEngineIntensity > 0)
                        {
                            sendDataToMotors(engineSettings.Where(x => x.ControlName.ToUpper() == "ALL").FirstOrDefault(), duration, leftEngineIntensity, true);
                        }
                    }
                    else if (numberOfEngines == 2)
                    {
                        UInt32 leftEngineIntensity = (UInt32)Math.Min(((flightEngines[0] * indicatedAirSpeedRefined) / 100), 255);
                        UInt32 rightEngineIntensity = (UInt32)Math.Min(((flightEngines[1] * indicatedAirSpeedRefined) / 100), 255);
                        if (leftEngineIntensity > 0)
                        {
                            sendDataToMotors(engineSettings.Where(x => x.ControlName.ToUpper() == "LEFT").FirstOrDefault(), duration, leftEngineIntensity, true);
                        }
                        if (rightEngineIntensity > 0)
                        {
                            sendDataToMotors(engineSettings.Where(x => x.ControlName.ToUpper() == "RIGHT").FirstOrDefault(), duration, rightEngineIntensity, true);
                        }
                    }
                    else if (numberOfEngines == 4 || numberOfEngines == 5)
                    {
                        // Engine slots map to corners as 0 front left, 1 rear left, 2 front right,
                        // 3 rear right, following the sends below.
                        UInt32 firstEngine = (UInt32)Math.Min(((flightEngines[0] * indicatedAirSpeedRefined) / 100), 255);
                        UInt32 seocondEngine = (UInt32)Math.Min(((flightEngines[1] * indicatedAirSpeedRefined) / 100), 255);
                        UInt32 thirdEngine = (UInt32)Math.Min(((flightEngines[2] * indicatedAirSpeedRefined) / 100), 255);
                        UInt32 fourthEngine = (UInt32)Math.Min(((flightEngines[3] * indicatedAirSpeedRefined) / 100), 255);
                        if (firstEngine > 0)
                        {
                            sendDataToMotors(engineSettings.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), duration, firstEngine, true);
                        }
                        if (seocondEngine > 0)
                        {
                            sendDataToMotors(engineSettings.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), duration, seocondEngine, true);
                        }
                        if (thirdEngine > 0)
                        {
                            sendDataToMotors(engineSettings.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), duration, thirdEngine, true);
                        }
                        if (fourthEngine > 0)
                        {
                            sendDataToMotors(engineSettings.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), duration, fourthEngine, true);
                        }
                    }
                }
                // Flaps
                GameSettingDetailsModel dataFlaps = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.FLAPS.GetHashCode()).FirstOrDefault();

                // lflaps holds the newest flap value from the switch and flaps the last one that
                // produced a change effect.
                if (lflaps > 0 && dataFlaps != null && dataFlaps.value)
                {
                    if (lflaps > 0 && flaps != lflaps)
                    {
                        // A flap change uses the refined airspeed: 0.5 at refined 120 gives 50 ×
                        // 120 / 100 = 60.
                        intensity = (UInt32)((lflaps * 100) * indicatedAirSpeedRefined / 100);
                        flaps = lflaps;
                        sendDataToMotors(dataFlaps, duration, intensity, true);
                    }
                    else
                    {
                        // Steady flaps use the real airspeed, so at zero airspeed the result is 0
                        // and nothing is sent.
                        intensity = (UInt32)((lflaps * 100) * indicatedAirSpeedReal / 100);
                        if (intensity > 0)
                        {
                            sendDataToMotors(dataFlaps, duration, intensity, true);
                        }
                    }
                }
                //  Air Break
                GameSettingDetailsModel dataSpeedAirBreak = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.SPEED_AIR_BREAK.GetHashCode()).FirstOrDefault();
                // Same pattern as flaps: spoilers is the newest rounded value and lSpoilers the
                // last one that produced a change effect.
                if (spoilers > 0 && dataSpeedAirBreak != null && dataSpeedAirBreak.value)
                {
                    if (spoilers > 0 && lSpoilers != spoilers)
                    {
                        // A spoiler change uses the refined airspeed: 0.5 at refined 200 gives
                        // 100; steady spoilers use the real airspeed instead.
                        intensity = (UInt32)(spoilers * indicatedAirSpeedRefined);
                        lSpoilers = spoilers;
                        sendDataToMotors(dataSpeedAirBreak, duration, intensity, true);
                    }
                    else
                    {
                        intensity = (UInt32)(spoilers * indicatedAirSpeedReal);
                        if (intensity > 0)
                        {
                            sendDataToMotors(dataSpeedAirBreak, duration, intensity, true);
                        }
                    }
                }
                //Gear Position
                GameSettingDetailsModel dataGear = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.LANDING_GEAR.GetHashCode()).FirstOrDefault();
                // Gear fires only when its value changes; once it reaches 0 this block is skipped,
                // so lastLandingGear keeps its last non-zero value.
                if (landingGear > 0 && dataGear != null && dataGear.value)
                {
                    if (landingGear > 0 && lastLandingGear != landingGear)
                    {
                        // A rising value gives real airspeed minus the capped product: gear 0.5 at
                        // airspeed 150 gives 150 − 75 = 75, while gear 1 at 150 gives 0 and
                        // nothing is sent; a falling value gives the capped product itself.
                        if (landingGear > lastLandingGear)
                        { intensity = (UInt32)(Math.Max(indicatedAirSpeedReal - (Math.Min((landingGear * indicatedAirSpeedReal), 255)), 0)); }
                        else
                        { intensity = (UInt32)(Math.Min((landingGear * indicatedAirSpeedReal), 255)); }

                        // The new gear value is stored even when the intensity is 0, so the next
                        // call compares against it.
                        lastLandingGear = landingGear;
                        if (intensity > 0)
                        {
                            sendDataToMotors(dataGear, duration, intensity, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the method name rather than rethrown, so later
                // subscription updates are still processed.
                Log.writeLog("telemetryDataXPlane", ex, Log.LogLeval.ERROR, true);
            }
        }
    }
}
