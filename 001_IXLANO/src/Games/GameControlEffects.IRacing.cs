/*
 * Turns each iRacing telemetry sample into calls to sendDataToMotors, one call for each effect
 * whose condition holds. Each effect is looked up in Database.Database.gameSettingDetails by the
 * hash code of an Effects member and is skipped unless that entry's value flag is set. Extra
 * variables are read by name through ClsRSDKWrapper.GetWrraperData. Fields of the class carry
 * state between samples: the last gear, the highest RPM seen, the incident count, the time of the
 * last gear change and the last whole-number deceleration. Per-corner effects pick the entry whose
 * upper-cased ControlName is FRONT LEFT, FRONT RIGHT, REAR LEFT or REAR RIGHT.
 */
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Database;
using IXLANO.Games.IRacing;
using IXLANO.Models.GameControl;
using iRacingSdkWrapper;
using iRSDKSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXLANO.Games
{
    public partial class GameControlEffects
    {
        /// <summary>
        /// Runs once per sample and checks the effects in a fixed order. duration and intensity are
        /// locals shared by every effect, so each effect sets the pair it needs before sending. An
        /// exception ends the sample at that point, so the effects later in the order are skipped
        /// for that sample only.
        /// </summary>
        public void telemetryUpdateiRacing(TelemetryInfo obj, Dictionary<string, CVarHeader> header)
        {
            try
            {
                // Nothing is sent and no stored state changes unless Constant.IsiRacingScreen is
                // set.
                if (!Constant.IsiRacingScreen)
                {
                    return;
                }
                // Replays return before any field is touched, so the stored gear, incident count
                // and RPM peak keep their values from live driving.
                if (obj.IsReplayPlaying.Value)
                {
                    return;
                }
                uint duration = 200;
                uint intensity = 255;

                // On the first sample the stored gear is empty, so it is seeded with the current
                // gear. No shift effect fires for the gear the car starts in.
                if (string.IsNullOrEmpty(gear))
                {
                    gear = obj.Gear.Value.ToString();
                }
                // A zero peak would leave the RPM effect with no scale. Starting at 7000 means
                // 3500 RPM gives about half strength until a higher RPM is seen.
                if (maxRpm == 0)
                {
                    maxRpm = 7000;
                }
                // The missed-gear check has to run before the gear-change block below, which
                // overwrites the stored gear. In the reverse order the two gears would always be
                // equal and this check could never fire.
                GameSettingDetailsModel? effectDetils = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.MISSED_GEAR.GetHashCode()).FirstOrDefault();

                if (effectDetils != null && effectDetils.value)
                {
                    // The stored gear is text and is parsed back with Convert.ToInt32. Stored 2
                    // and current 4 gives 3 < 4 and fires, while 3 to 4 gives 4 < 4 and does not.
                    if (!string.Equals(gear, Convert.ToString(obj.Gear.Value)))
                    {
                        if (obj.Gear.Value > 1)
                        {
                            // A change to a gear above first that skips past the next gear up
                            // counts as a missed gear; an ordinary downshift does not.
                            if (Convert.ToInt32(gear) + 1 < obj.Gear.Value)
                            {
                                intensity = 255;
                                duration = 200;
                                sendDataToMotors(effectDetils, duration, intensity, false);
                            }
                        }
                    }
                }

                // Any difference counts here, up or down, including a change to gear 0 or below.
                if (gear != obj.Gear.Value.ToString())
                {
                    effectDetils = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();
                    if (effectDetils != null && effectDetils.value)
                    {
                        duration = 60;
                        intensity = 255;
                        sendDataToMotors(effectDetils, duration, intensity, false);
                        // Duration is reset to the common 16 so later effects that do not set
                        // their own duration start from it.
                        duration = 16;
                    }
                    // The change time and the new gear are stored whether or not the shift effect
                    // is enabled, because the wheel-slip check at the end reads the time.
                    lastGearShiftTime = DateTime.Now;
                    gear = obj.Gear.Value.ToString();
                }
                var BrakeRaw = (float)ClsRSDKWrapper.GetWrraperData("BrakeRaw");
                uint incrementOfSpeed = 8;
                // Braking strength is BrakeRaw × speed × 8 and is not capped here. Half brake at
                // 20 m/s gives 80, and full brake at 40 m/s gives 320.
                if (obj.Speed.Value > 1 && BrakeRaw > 0)
                {
                    // For deceleration g force
                    intensity = (uint)(BrakeRaw * (obj.Speed.Value * incrementOfSpeed));
                    duration = 16;
                    effectDetils = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.BREAK.GetHashCode()).FirstOrDefault();
                    if (effectDetils != null && effectDetils.value)
                    {
                        sendDataToMotors(effectDetils!, duration, intensity, true);
                    }
                }
                // For airflow
                if (obj.Speed.Value > 1)
                {
                    // Airflow strength is three times speed and its duration shrinks as speed
                    // rises; at 40 m/s the strength is 120 and the duration 215.
                    intensity = (uint)(obj.Speed.Value * 3);
                    duration = (uint)(255 - obj.Speed.Value);
                    effectDetils = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.SPEED.GetHashCode()).FirstOrDefault();
                    if (effectDetils != null && effectDetils.value)
                    {
                        sendDataToMotors(effectDetils!, duration, intensity, true);
                    }
                }
                // For RPM alert
                if (obj.ShiftIndicatorPct.Value > 0.98 && obj.RPM.Value > 6000)
                {
                    // This needs both the shift indicator above 0.98 and RPM above 6000. At 0.99
                    // the strength is 0.99 × 255 = 252.
                    effectDetils = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();
                    if (effectDetils != null && effectDetils.value)
                    {
                        duration = 16;
                        intensity = (uint)(obj.ShiftIndicatorPct.Value * 255);
                        sendDataToMotors(effectDetils, duration, intensity, false);
                    }
                }
                // For RPM
                if (obj.RPM.Value > 300)
                {
                    // The peak only rises, so RPM / maxRpm stays at or below 1 and the strength at
                    // or below 255; for example, 3500 RPM against a 7000 peak gives 127. The peak
                    // is raised even while the RPM effect is off.
                    if (obj.RPM.Value > maxRpm)
                    {
                        maxRpm = obj.RPM.Value;
                    }
                    effectDetils = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.RPMS.GetHashCode()).FirstOrDefault();
                    if (effectDetils != null && effectDetils.value)
                    {
                        intensity = (uint)(255 * (obj.RPM.Value / maxRpm));
                        duration = 16;
                        sendDataToMotors(effectDetils, duration, intensity, true);
                    }
                }
                // For acceleration g force
                var accelG = obj.LongAccel.Value;
                // The (int) casts truncate, so both speed and LongAccel must reach at least 1; a
                // LongAccel of 0.9 counts as zero. At LongAccel 3 and full throttle the strength
                // is 3 × 20 × 1 = 60.
                if ((int)(obj.Speed.Value) > 0 && obj.Gear.Value > 0 && (int)accelG > 0)
                {
                    intensity = (uint)(accelG * 20 * obj.Throttle.Value);
                    duration = 16;
                    effectDetils = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
                    if (effectDetils != null && effectDetils.value)
                    {
                        sendDataToMotors(effectDetils, duration, intensity, true);
                    }
                }
                if (obj.IsOnTrack.Value && obj.WindVel.Value > 0)
                {
                    effectDetils = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.STATIC_WIND.GetHashCode()).FirstOrDefault();
                    if (effectDetils != null && effectDetils.value)
                    {
                        // WindVel is multiplied by the m/s-to-mph factor and rounded by
                        // Convert.ToInt16, so 10 m/s gives 22 mph.
                        var mph = (uint)Convert.ToInt16(obj.WindVel.Value * 2.23693629);
                        // Strength is the mph clamped to 30..200, but the duration uses the
                        // unclamped mph. At 22 mph the strength is 30 and the duration is 500 − 44
                        // = 456.
                        int mphToPosition = mph < 30 ? 30 : mph > 200 ? 200 : (int)mph;
                        duration = 500 - mph * 2;
                        intensity = (uint)mphToPosition;
                        sendDataToMotors(effectDetils, duration, intensity, false);
                    }
                }
                // This fires once for each rise in the incident count, not on every sample,
                // because the stored count is raised to the new value.
                if (obj.PlayerCarDriverIncidentCount.Value > incidentCount)
                {
                    effectDetils = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.INCIDENT.GetHashCode()).FirstOrDefault();
                    // The stored count is updated before the enabled check, so incidents that
                    // happened while the effect was off do not fire once it is switched back on.
                    incidentCount = obj.PlayerCarDriverIncidentCount.Value;
                    if (effectDetils != null && effectDetils.value)
                    {
                        duration = 500;
                        intensity = 255;
                        sendDataToMotors(effectDetils, duration, intensity, false);
                    }
                }
                // GetWrraperData returns an object here, so a missing value is treated as inactive
                // rather than cast.
                var isBrakeAbsActive = ClsRSDKWrapper.GetWrraperData("BrakeABSactive");
                if (isBrakeAbsActive != null && (bool)isBrakeAbsActive)
                {
                    effectDetils = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ABS_ACTIVE.GetHashCode()).FirstOrDefault();
                    if (effectDetils != null && effectDetils.value)
                    {
                        duration = 16;
                        intensity = 255;
                        sendDataToMotors(effectDetils, duration, intensity, true);
                    }
                }
                // Only enabled suspension entries are kept, so the corner lookup below finds only
                // corners that are switched on.
                var suspensionEffects = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.Suspension.GetHashCode() && x.value).ToList();
                if (suspensionEffects != null && suspensionEffects.Count > 0 && (int)obj.Speed.Value > 0)
                {
                    duration = 16;
                    // Shock velocities are scaled by 1000 and truncated to a strength, so 0.05
                    // gives 50. Only positive velocities are sent, so movement in the other
                    // direction gives no effect.
                    var suspensionData = new[]
                    {
                        (Current: (float)ClsRSDKWrapper.GetWrraperData("LFshockVel")* 1000,ControlName:"FRONT LEFT"),
                        (Current: (float)ClsRSDKWrapper.GetWrraperData("RFshockVel") * 1000,ControlName:"FRONT RIGHT"),
                        (Current: (float)ClsRSDKWrapper.GetWrraperData("LRshockVel") * 1000,ControlName:"REAR LEFT"),
                        (Current: (float)ClsRSDKWrapper.GetWrraperData("RRshockVel") * 1000,ControlName:"REAR RIGHT")
                    };

                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        // ControlName is upper-cased before matching, so stored names may use any
                        // case but must otherwise equal the corner labels exactly.
                        var suspensionEffect = suspensionEffects.FirstOrDefault(x => x.ControlName.ToUpper() == suspensionData[i].ControlName);
                        if (suspensionData[i].Current > 0 && suspensionEffect != null)
                        {
                            intensity = (uint)suspensionData[i].Current;
                            sendDataToMotors(suspensionEffect, duration, intensity, true);
                        }
                    }
                }
                // Calling for ROAD RUMBLE
                var roadRumbleEffects = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ROAD_RUMBLE.GetHashCode()).ToList().Where(x => x.value == true).ToList();
                if (roadRumbleEffects != null && roadRumbleEffects.Count > 0)
                {
                    // Rumble is attempted only when the header has a variable whose name contains
                    // RUMBLEPITCH. The corner is then taken from LF, RF, LR or RR in that name.
                    if (header.Where(x => x.Key.ToUpper().Contains("RUMBLEPITCH")).Count() > 0)
                    {
                        // Rumble strength is eight times speed, and the duration shrinks as speed
                        // rises; at 30 m/s that is 240 and 440.
                        intensity = (uint)obj.Speed.Value * 8;
                        // The cast in the strength line applies to speed before the
                        // multiplication, so 30.9 m/s is cut to 30 and gives 240.
                        duration = (uint)(500 - obj.Speed.Value * 2);

                        foreach (var kvp in header.Where(x => x.Key.ToUpper().Contains("RUMBLEPITCH")))
                        {
                            // Only rumble variables currently above zero fire. The cast needs the
                            // value to be a float.
                            var raw = ClsRSDKWrapper.GetWrraperData(kvp.Key);
                            if (raw != null && (float)raw > 0)
                            {
                                if (kvp.Key.ToUpper().Contains("LF"))
                                {
                                    sendDataToMotors(roadRumbleEffects.Where(x => x.ControlName.ToUpper() == $"FRONT LEFT").FirstOrDefault()!, duration, intensity, true);
                                }
                                if (kvp.Key.ToUpper().Contains("RF"))
                                {
                                    sendDataToMotors(roadRumbleEffects.Where(x => x.ControlName.ToUpper() == $"FRONT RIGHT").FirstOrDefault()!, duration, intensity, true);
                                }
                                if (kvp.Key.ToUpper().Contains("LR"))
                                {
                                    sendDataToMotors(roadRumbleEffects.Where(x => x.ControlName.ToUpper() == $"REAR LEFT").FirstOrDefault()!, duration, intensity, true);
                                }
                                if (kvp.Key.ToUpper().Contains("RR"))
                                {
                                    sendDataToMotors(roadRumbleEffects.Where(x => x.ControlName.ToUpper() == $"REAR RIGHT").FirstOrDefault()!, duration, intensity, true);
                                }
                            }
                        }
                    }
                }
                // Calling for TRACTION LOSS EFFECT
                var tractionLossEffects = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.TRACTION_LOSS.GetHashCode()).ToList().Where(x => x.value == true).ToList();
                // VelocityY is read on every sample. A magnitude beyond 1 counts as a slide, and
                // its sign picks the side.
                var velocityY = (float)ClsRSDKWrapper.GetWrraperData("VelocityY");
                if (obj.Speed.Value > 0)
                {
                    if (velocityY > 1 || velocityY < -1)
                    {
                        if (tractionLossEffects.Count() > 0)
                        {
                            // Strength grows with slide speed and is not capped here. A VelocityY
                            // of 2 gives (255 − 127.5) × 1.5 = 191, and 5 gives 306.
                            intensity = (uint)((255 - 255 / Math.Abs(velocityY)) * 1.5);
                            duration = 30;
                            // A positive VelocityY drives the two right-hand corners; a negative
                            // one drives the two left-hand corners.
                            if (velocityY > 1)
                            {
                                sendDataToMotors(tractionLossEffects.Where(x => x.ControlName.ToUpper() == $"FRONT RIGHT").FirstOrDefault()!, duration, intensity, true);
                                sendDataToMotors(tractionLossEffects.Where(x => x.ControlName.ToUpper() == $"REAR RIGHT").FirstOrDefault()!, duration, intensity, true);
                            }
                            else if (velocityY < -1)
                            {
                                sendDataToMotors(tractionLossEffects.Where(x => x.ControlName.ToUpper() == $"FRONT LEFT").FirstOrDefault()!, duration, intensity, true);
                                sendDataToMotors(tractionLossEffects.Where(x => x.ControlName.ToUpper() == $"REAR LEFT").FirstOrDefault()!, duration, intensity, true);
                            }
                            duration = 16;
                        }
                    }
                }

                // Calling for WHEEL LOCK EFFECT
                var wheelLockEffects = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.WHEEL_LOCK.GetHashCode()).ToList().Where(x => x.value == true).ToList();
                // Wheel lock needs shock-deflection variables in the header, and their names also
                // supply the corners below.
                if (header.Where(x => x.Key.ToUpper().Contains("SHOCKDEFL")).Count() > 0)
                {
                    if (wheelLockEffects != null && wheelLockEffects.Count > 0)
                    {
                        // This applies only while moving and not accelerating, with LongAccel at
                        // zero or below.
                        if ((uint)obj.Speed.Value > 0 && accelG <= 0)
                        {
                            // BrakeRaw is replaced here with obj.Brake.Value. The replacement
                            // happens only inside these checks, so the wheel-slip test below reads
                            // Brake in this case and the wrapper's BrakeRaw otherwise.
                            BrakeRaw = obj.Brake.Value;
                            if (BrakeRaw > 0.2)
                            {
                                duration = 30;
                                // previousAcc holds the last whole-number deceleration. The effect
                                // therefore fires only when that number changes, for example from
                                // 7 to 8, and not on every sample of steady braking.
                                if (Math.Abs((int)accelG) != previousAcc)
                                {
                                    foreach (var kvp in header.Where(x => x.Key.ToUpper().Contains("SHOCKDEFL")))
                                    {
                                        // Speed × 3.6 gives km/h. At LongAccel −8.4 (taken as 8),
                                        // 20 m/s and brake 0.5, the strength is 8 × 72 × 0.5 =
                                        // 288. A deceleration under 1 truncates to 0 and sends
                                        // nothing.
                                        intensity = (uint)(Math.Abs((int)accelG) * (obj.Speed.Value * 3.6) * BrakeRaw);
                                        // Names containing _ST are skipped, so only the per-corner
                                        // deflection variables drive a motor.
                                        if (intensity > 0 && !kvp.Key.ToUpper().Contains("_ST"))
                                        {
                                            if (kvp.Key.ToUpper().Contains("LF"))
                                            {
                                                sendDataToMotors(wheelLockEffects.Where(x => x.ControlName.ToUpper() == $"FRONT LEFT").FirstOrDefault()!, duration, intensity, true);
                                            }
                                            if (kvp.Key.ToUpper().Contains("RF"))
                                            {
                                                sendDataToMotors(wheelLockEffects.Where(x => x.ControlName.ToUpper() == $"FRONT RIGHT").FirstOrDefault()!, duration, intensity, true);
                                            }
                                            if (kvp.Key.ToUpper().Contains("LR"))
                                            {
                                                sendDataToMotors(wheelLockEffects.Where(x => x.ControlName.ToUpper() == $"REAR LEFT").FirstOrDefault()!, duration, intensity, true);
                                            }
                                            if (kvp.Key.ToUpper().Contains("RR"))
                                            {
                                                sendDataToMotors(wheelLockEffects.Where(x => x.ControlName.ToUpper() == $"REAR RIGHT").FirstOrDefault()!, duration, intensity, true);
                                            }
                                        }
                                    }
                                    previousAcc = Math.Abs((int)accelG);
                                }
                                else
                                {
                                    // previousAcc is updated in both branches, so it always holds
                                    // the current level, and a return to an earlier level counts
                                    // as a change again.
                                    previousAcc = Math.Abs((int)accelG);
                                }
                                duration = 16;
                            }
                        }
                    }
                }
                // The rate of change is computed on every sample that reaches this point, whether
                // or not wheel slip is enabled.
                var rateOfChange = ClsRSDKWrapper.calculateRateOfChange(obj.RPM.Value);
                // Calling for WHEEL SLIP EFFECT
                var wheelSlipEffects = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.WHEEL_SLIP.GetHashCode()).ToList().Where(x => x.value == true).ToList();
                if (header.Where(x => x.Key.ToUpper().Contains("SHOCKDEFL")).Count() > 0)
                {
                    if (wheelSlipEffects != null && wheelSlipEffects.Count > 0)
                    {
                        if ((uint)obj.Speed.Value > 0)
                        {
                            // Slip is not judged within one second of a gear change, so the RPM
                            // jump from a shift does not set the effect.
                            if ((DateTime.Now - lastGearShiftTime).TotalSeconds > 1)
                            {
                                // The strength left by the effects above is cleared, so only a
                                // rate of change inside a window below sets one.
                                intensity = 0;
                                if (obj.Throttle.Value > 0.8f)
                                {
                                    // With more than 80% throttle, a rate strictly between 20 and
                                    // 200, together with LongAccel of at least 1, sets the
                                    // strength. A rate of 50 gives 200.
                                    if (rateOfChange > 20 && rateOfChange < 200 && (int)accelG > 0)
                                    {
                                        intensity = (uint)(rateOfChange * 4);
                                    }
                                }
                                else if (BrakeRaw > 0.8f)
                                {
                                    // With more than 80% brake, a rate strictly between 200 and
                                    // 600 is halved by integer division, so 301 gives 150.
                                    if (rateOfChange > 200 && rateOfChange < 600)
                                    {
                                        intensity = (uint)rateOfChange / 2;
                                    }
                                }
                                else
                                {
                                    intensity = 0;
                                }
                                // Nothing is sent when neither window matched, which includes
                                // negative rates and rates exactly on a boundary.
                                if (intensity > 0)
                                {
                                    duration = 60;
                                    foreach (var kvp in header.Where(x => x.Key.ToUpper().Contains("SHOCKDEFL")))
                                    {
                                        if (!kvp.Key.ToUpper().Contains("_ST"))
                                        {
                                            if (kvp.Key.ToUpper().Contains("LF"))
                                            {
                                                sendDataToMotors(wheelSlipEffects.Where(x => x.ControlName.ToUpper() == $"FRONT LEFT").FirstOrDefault()!, duration, intensity, true);
                                            }
                                            if (kvp.Key.ToUpper().Contains("RF"))
                                            {
                                                sendDataToMotors(wheelSlipEffects.Where(x => x.ControlName.ToUpper() == $"FRONT RIGHT").FirstOrDefault()!, duration, intensity, true);
                                            }
                                            if (kvp.Key.ToUpper().Contains("LR"))
                                            {
                                                sendDataToMotors(wheelSlipEffects.Where(x => x.ControlName.ToUpper() == $"REAR LEFT").FirstOrDefault()!, duration, intensity, true);
                                            }
                                            if (kvp.Key.ToUpper().Contains("RR"))
                                            {
                                                sendDataToMotors(wheelSlipEffects.Where(x => x.ControlName.ToUpper() == $"REAR RIGHT").FirstOrDefault()!, duration, intensity, true);
                                            }
                                        }
                                    }
                                    duration = 16;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The method name and the exception are logged at error level. The effects left in
                // this sample are lost, but the fields keep their values and the next call runs
                // normally.
                Log.writeLog("telemetryUpdateiRacing", ex, Log.LogLeval.ERROR, true);
            }
        }
    }
}
