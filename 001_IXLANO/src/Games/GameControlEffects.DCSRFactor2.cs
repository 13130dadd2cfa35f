/*
 * Turns per-sample flight telemetry from DCS and driving telemetry from rFactor 2 into motor
 * vibration commands. Each method runs once per telemetry sample and goes through its effects in a
 * fixed order. For each effect it looks up the setting rows in
 * Database.Database.gameSettingDetails by the effect's hash code. When a row is present and its
 * value flag is set, it works out a duration and an intensity and passes them to sendDataToMotors.
 * Members of this partial class such as landingGear, flaps, previousAmmoCount, previousDamage,
 * previousGear, previousSpeed and the four suspension values keep the previous sample between
 * calls, so change-driven effects rely on samples arriving in order. An exception is logged, and
 * the remaining effects of that sample are skipped.
 */
using IXLANO.Api;
using IXLANO.Database;
using IXLANO.Games.DCS;
using IXLANO.Games.rFactor2.Structs;
using IXLANO.Models;
using IXLANO.Models.GameControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace IXLANO.Games
{
    public partial class GameControlEffects 
    {
        /// <summary>
        /// The duration and intensity locals are shared by all blocks below and are only partly
        /// reset. A value set in one block therefore carries into later blocks that do not assign
        /// it, which makes the block order matter.
        /// </summary>
        public void telemetryDataDCS(DCSModel dcsModel)
        {
            try
            {
                uint duration = 1;
                uint intensity = 255;
                // Multiplying IAS by 1.94 converts it to knots, and the result has a floor of 100.
                // For example, IAS 20 gives 38.8 and becomes 100, while IAS 100 gives 194. Because
                // speedKnots is never below 100, the speedKnots > 0 checks further down always
                // pass.
                float speedKnots = dcsModel.IAS * 1.94f < 100f ? 100f : dcsModel.IAS * 1.94f;
                //For Landing Gear
                {
                    GameSettingDetailsModel itemGameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.LANDING_GEAR.GetHashCode()).FirstOrDefault();
                    // LG is scaled by 100 to a percentage. The pulse fires only while the gear is
                    // partly or fully out and the percentage differs from the last one sent. A
                    // value of 0 neither fires nor updates landingGear.
                    float landingGearPercent = dcsModel.LG * 100;
                    if (landingGearPercent > 0 && itemGameSettingDetail != null && itemGameSettingDetail.value && landingGearPercent > 0 && speedKnots > 0 && landingGear != (landingGearPercent))
                    {
                        if (landingGearPercent > landingGear)
                        {
                            // While the percentage is rising, the pulse weakens as the gear
                            // extends. At 150 knots and 40%, the result is 150 − min(60, 255) =
                            // 90. At 300 knots and 100%, it is 300 − 255 = 45. Math.Max keeps the
                            // value from going negative before the uint cast.
                            intensity = (uint)Math.Max(speedKnots - (Math.Min(landingGearPercent * (speedKnots) / 100, 255)), 0);
                        }
                        else
                        {
                            // While the percentage is falling, intensity is simply the scaled
                            // percentage with a cap of 255. At 150 knots and 40%, this gives 60.
                            intensity = (uint)Math.Min(landingGearPercent * (speedKnots) / 100, 255);
                        }
                        landingGear = landingGearPercent;
                        sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                    }
                }

                //For Flaps
                {
                    GameSettingDetailsModel itemGameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.FLAPS.GetHashCode()).FirstOrDefault();
                    // Flaps send a pulse on every sample while extended, not only when they
                    // change.
                    if (dcsModel.FLAPS > 0 && itemGameSettingDetail != null && itemGameSettingDetail.value)
                    {
                        if (dcsModel.FLAPS > 0 && flaps != dcsModel.FLAPS)
                        {
                            // The factors of 100 cancel, so intensity is FLAPS × speedKnots. For
                            // example, 0.5 at 200 knots gives 100. Nothing caps this value at 255.
                            intensity = (uint)(dcsModel.FLAPS * 100f * speedKnots / 100f);
                            flaps = dcsModel.FLAPS;
                            sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                        }
                        else
                        {
                            // When the flap value is unchanged, the raw IAS in knots is used
                            // without the 100-knot floor. For example, 0.5 flaps at IAS 20 gives
                            // 0.5 × 38.8 = 19.
                            intensity = (uint)(dcsModel.FLAPS * 100f * (dcsModel.IAS * 1.94f) / 100f);
                            sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                        }
                    }
                }

                //For Speed Air Braks
                {
                    GameSettingDetailsModel itemGameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.SPEED_AIR_BREAK.GetHashCode()).FirstOrDefault();
                    // The speed brake uses the same pattern as the flaps, with SB as the value and
                    // lSpoilers as the stored previous value.
                    if (dcsModel.SB > 0 && itemGameSettingDetail != null && itemGameSettingDetail.value)
                    {
                        if (dcsModel.SB > 0 && lSpoilers != dcsModel.SB)
                        {
                            intensity = (uint)(dcsModel.SB * 100f * speedKnots / 100f);
                            lSpoilers = dcsModel.SB;
                            sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                        }
                        else
                        {
                            intensity = (uint)(dcsModel.SB * 100f * (dcsModel.IAS * 1.94f) / 100f);
                            sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                        }
                    }
                }
                //For Gun Fire
                {
                    // A shot is detected when the weapon count drops from one sample to the next.
                    // The first sample only records the count, because previousAmmoCount is
                    // overwritten on every call.
                    if (speedKnots > 0 && previousAmmoCount > dcsModel.WEAPONCOUNT && previousAmmoCount > 0)
                    {
                        duration = 1;
                        intensity = 255;
                        GameSettingDetailsModel itemGameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.GUN_FIRE.GetHashCode()).FirstOrDefault();
                        if (itemGameSettingDetail != null && itemGameSettingDetail.value)
                        {
                            sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                        }
                    }
                    previousAmmoCount = dcsModel.WEAPONCOUNT;
                }

                //For Ejection
                {
                    // While EJECTION equals "0", up to 15 pulses are sent. The counter rises to 16
                    // and then stops, so samples 1 to 15 send and later samples send nothing. Any
                    // other value resets the counter for the next ejection. The counter only
                    // advances while the setting is enabled.
                    if (dcsModel.EJECTION == "0")
                    {
                        intensity = 255;
                        GameSettingDetailsModel itemGameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.EJECTION.GetHashCode()).FirstOrDefault();
                        if (itemGameSettingDetail != null && itemGameSettingDetail.value)
                        {
                            if (ejectionPulseCount <= 15)
                            {
                                ejectionPulseCount++;
                            }
                            if (ejectionPulseCount <= 15)
                            {
                                sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                            }
                        }
                    }
                    else
                    {
                        ejectionPulseCount = 0;
                    }
                }

                //For Stall
                {
                    GameSettingDetailsModel itemGameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.STALL.GetHashCode()).FirstOrDefault();
                    if (dcsModel.STALL > 18.5 && itemGameSettingDetail != null && itemGameSettingDetail.value)
                    {
                        // For example, STALL 20 gives 255 × 30 / 100 = 76. Intensity reaches 255
                        // at roughly STALL 66.7.
                        intensity = (uint)(255 * (dcsModel.STALL * 1.5f) / 100);
                        sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                    }
                }

                //For G-Force 
                {
                    // All enabled rows for this effect are loaded, and one of them is chosen by
                    // ControlName, compared in upper case.
                    List<GameSettingDetailsModel> itemGameSettingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.G_FORCE.GetHashCode()).ToList().Where(x => x.value).ToList();
                    if (dcsModel.GFORCE > 0 || dcsModel.GFORCE < 0)
                    {
                        if (itemGameSettingDetails.Count > 0)
                        {
                            duration = 16;
                            // Each g adds 25 to the intensity, so ±4 g gives 100. Positive g goes
                            // to the FRONT control. Negative g goes to REAR at 1.5 times the
                            // strength, so −4 g gives 150. Duration is 16 for this block and for
                            // damage, unless damage sets it to 5.
                            intensity = (uint)(Math.Abs(dcsModel.GFORCE) * (100) / 4);
                            if (dcsModel.GFORCE > 0)
                            {
                                sendDataToMotors(itemGameSettingDetails.Where(x => x.ControlName.ToUpper() == "FRONT").FirstOrDefault(), duration, intensity, true);
                            }
                            else if (dcsModel.GFORCE < 0)
                            {
                                sendDataToMotors(itemGameSettingDetails.Where(x => x.ControlName.ToUpper() == "REAR").FirstOrDefault(), duration, (uint)(intensity * 1.5), true);
                            }
                        }
                    }
                }

                //For Dmage
                {
                    // A pulse fires only when DAMAGE has risen since the previous sample.
                    if (dcsModel.DAMAGE > previousDamage)
                    {
                        duration = 5;
                        intensity = 255;
                        GameSettingDetailsModel itemGameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.DAMAGE.GetHashCode()).FirstOrDefault();
                        if (itemGameSettingDetail != null && itemGameSettingDetail.value)
                        {
                            sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                        }
                    }
                }
                // This runs on every successful call, even when the setting is off, so the first
                // increase after enabling the setting is measured against the latest value.
                previousDamage = dcsModel.DAMAGE;
            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// The duration and intensity locals are shared across the blocks here as well. If the
        /// acceleration block fires, duration stays 200 for every later block in this call.
        /// </summary>
        public void telemetryDataRFactor2(VehicleTelemetry vehicleTelemetry)
        {
            try
            {
                uint intensity = 255;
                uint duration = 1;

                // The local velocity magnitude in m/s is multiplied by 3.6 to give km/h and
                // truncated. For example, a velocity of (10, 0, 0) gives 36.
                uint speedKmph = (uint)(Math.Sqrt(vehicleTelemetry.mLocalVel.x * vehicleTelemetry.mLocalVel.x + vehicleTelemetry.mLocalVel.y * vehicleTelemetry.mLocalVel.y + vehicleTelemetry.mLocalVel.z * vehicleTelemetry.mLocalVel.z) * 3.6);

                // Seeding previousGear with the first gear seen prevents a shift pulse on the
                // first sample.
                if (previousGear == null)
                {
                    previousGear = vehicleTelemetry.mGear;
                }

                //For Speed
                {
                    GameSettingDetailsModel itemGameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.SPEED.GetHashCode()).FirstOrDefault();
                    if (speedKmph > 1 && itemGameSettingDetail != null && itemGameSettingDetail.value)
                    {
                        // Intensity equals the speed in km/h, so 120 km/h sends 120.
                        intensity = speedKmph;
                        sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                    }
                }

                //For Gear Shift
                {
                    GameSettingDetailsModel itemGameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();
                    int currentGear = vehicleTelemetry.mGear;

                    // Samples in neutral are ignored unless the previous gear was −1 or 1. Because
                    // of this, a shift from 2 through 0 to 3 counts as one shift from 2 to 3,
                    // while leaving first or reverse into neutral still counts.
                    if (currentGear != 0 || previousGear == -1 || previousGear == 1)
                    {
                        if (currentGear != previousGear)
                        {
                            // Shifts less than 100 ms after the last pulse are dropped, not
                            // delayed. The timestamp is refreshed even when the setting is off,
                            // while previousGear is updated in either case.
                            if ((DateTime.Now - lastGearShiftTime).TotalMilliseconds > 100)
                            {
                                if (itemGameSettingDetail != null && itemGameSettingDetail.value)
                                {
                                    intensity = 255;
                                    sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                                }
                                lastGearShiftTime = DateTime.Now;
                            }
                        }

                        previousGear = currentGear;
                    }
                }


                //For Acceleration GForce
                {
                    GameSettingDetailsModel itemGameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
                    if (speedKmph > 1)
                    {
                        // The pulse needs rising speed, a forward gear and some throttle.
                        if (previousSpeed < speedKmph && itemGameSettingDetail != null && itemGameSettingDetail.value && vehicleTelemetry.mGear >= 1 && vehicleTelemetry.mFilteredThrottle > 0)
                        {
                            // The push weakens with speed. At 100 km/h it is 250 − 150 = 100, and
                            // at about 167 km/h or more it is 0.
                            intensity = (uint)Math.Max(250 - (speedKmph * 1.5), 0);
                            duration = 200;
                            sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                        }

                        // previousSpeed is only refreshed above 1 km/h, so a stop keeps the last
                        // moving speed.
                        previousSpeed = speedKmph;
                    }
                }

                //For Break
                {
                    GameSettingDetailsModel itemGameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.BREAK.GetHashCode()).FirstOrDefault();
                    if (vehicleTelemetry.mFilteredBrake > 0 && speedKmph > 0 && itemGameSettingDetail != null && itemGameSettingDetail.value)
                    {
                        // Brake input is scaled by 255 and by 0.8% of the speed. For example,
                        // brake 0.5 at 100 km/h gives 0.5 × 255 × 0.8 = 102.
                        intensity = (uint)((vehicleTelemetry.mFilteredBrake) * 255 * ((speedKmph * 0.8) / 100));
                        sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                    }
                }

                //For RPM
                {
                    GameSettingDetailsModel itemGameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.RPMS.GetHashCode()).FirstOrDefault();
                    if (vehicleTelemetry.mEngineRPM > 0 && itemGameSettingDetail != null && itemGameSettingDetail.value)
                    {
                        // Intensity is the RPM as a fraction of the maximum, scaled to 255. For
                        // example, 6000 of 8000 RPM gives 191.
                        intensity = (uint)(vehicleTelemetry.mEngineRPM * 255 / vehicleTelemetry.mEngineMaxRPM);
                        sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                    }
                }

                //For RPM ALERRT
                {
                    GameSettingDetailsModel itemGameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();
                    // The alert fires at full strength once the RPM is within 350 of the maximum.
                    if (vehicleTelemetry.mEngineRPM >= (vehicleTelemetry.mEngineMaxRPM - 350) && itemGameSettingDetail != null && itemGameSettingDetail.value)
                    {
                        intensity = 255;
                        sendDataToMotors(itemGameSettingDetail, duration, intensity, true);
                    }
                }

                //For Road Rumble
                {
                    List<GameSettingDetailsModel> itemGameSettingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ROAD_RUMBLE.GetHashCode()).ToList().Where(x => x.value).ToList();
                    if (itemGameSettingDetails != null && itemGameSettingDetails.Count > 0 && speedKmph > 0)
                    {
                        // Intensity is twice the speed in km/h. Wheels 0 to 3 map to front left,
                        // front right, rear left and rear right, and a wheel rumbles whenever its
                        // surface type is non-zero.
                        intensity = speedKmph * 2;
                        if (vehicleTelemetry.mWheels[0].mSurfaceType != 0)
                        {
                            sendDataToMotors(itemGameSettingDetails.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), duration, intensity, true);
                        }
                        if (vehicleTelemetry.mWheels[1].mSurfaceType != 0)
                        {
                            sendDataToMotors(itemGameSettingDetails.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), duration, intensity, true);
                        }
                        if (vehicleTelemetry.mWheels[2].mSurfaceType != 0)
                        {
                            sendDataToMotors(itemGameSettingDetails.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), duration, intensity, true);
                        }
                        if (vehicleTelemetry.mWheels[3].mSurfaceType != 0)
                        {
                            sendDataToMotors(itemGameSettingDetails.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), duration, intensity, true);
                        }
                    }

                }

                //For Suspensions
                {
                    List<GameSettingDetailsModel> itemGameSettingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.Suspension.GetHashCode()).ToList().Where(x => x.value).ToList();
                    if (itemGameSettingDetails != null && itemGameSettingDetails.Count > 0 && (int)speedKmph > 0)
                    {



                        // The tuples pair each wheel's current ride height with the stored
                        // previous value and the ControlName it drives.
                        var suspensionData = new (double Current, float Previous, string ControlName)[]
                        {
                            (vehicleTelemetry.mWheels[0].mRideHeight, suspensionFl, "FRONT LEFT"),
                            (vehicleTelemetry.mWheels[1].mRideHeight, suspensionFr, "FRONT RIGHT"),
                            (vehicleTelemetry.mWheels[2].mRideHeight, suspensionRl, "REAR LEFT"),
                            (vehicleTelemetry.mWheels[3].mRideHeight, suspensionRr, "REAR RIGHT")
                        };

                        for (int i = 0; i < suspensionData.Length; i++)
                        {
                            // A pulse fires only when the ride height rises and both values are
                            // positive. A control with no enabled row is skipped.
                            if (suspensionData[i].Previous > 0 && suspensionData[i].Current > 0 && suspensionData[i].Current > suspensionData[i].Previous && itemGameSettingDetails.Any(x => x.ControlName.ToUpper() == suspensionData[i].ControlName))
                            {
                                // A rise of 0.01 in ride height gives 9000 × 0.01 = 90.
                                intensity = (uint)(9000d * (suspensionData[i].Current - suspensionData[i].Previous));
                                sendDataToMotors(itemGameSettingDetails.FirstOrDefault(x => x.ControlName.ToUpper() == suspensionData[i].ControlName), duration, intensity, true);
                            }

                            // The tuples hold copies, so each current ride height is written back
                            // to its own field here. This happens for every wheel whether or not a
                            // pulse was sent.
                            switch (suspensionData[i].ControlName)
                            {
                                case "FRONT LEFT":
                                    suspensionFl = (float)suspensionData[i].Current;
                                    break;
                                case "FRONT RIGHT":
                                    suspensionFr = (float)suspensionData[i].Current;
                                    break;
                                case "REAR LEFT":
                                    suspensionRl = (float)suspensionData[i].Current;
                                    break;
                                case "REAR RIGHT":
                                    suspensionRr = (float)suspensionData[i].Current;
                                    break;
                            }
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
            }
        }

    }
}
