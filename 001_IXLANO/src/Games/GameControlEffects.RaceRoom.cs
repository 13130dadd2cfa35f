/*
 * Turns one sample of RaceRoom telemetry into motor commands. telemtryRaceRoom first converts
 * speed and engine speed with the two helpers at the end. It then runs a fixed series of effect
 * blocks: each looks up its enabled settings in Database.Database.gameSettingDetails and passes a
 * setting, duration and intensity to sendDataToMotors. The stored gear, the gear-change counter
 * and four suspension fields carry state from one call to the next, so the method expects one call
 * per telemetry sample, in order. Per-corner effects pick the setting whose uppercased ControlName
 * names that corner, and any exception is logged and ends work on that sample.
 */
using IXLANO.Common;
using IXLANO.Database;
using IXLANO.Games.RaceRoom.Data;
using IXLANO.Models.GameControl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXLANO.Games
{
    public partial class GameControlEffects
    {
        /// <summary>
        /// Intensity and duration are locals shared by every block, so a block that changes the
        /// duration sets it back to 16 for those after it. The blocks run in the order written, and
        /// several can send to the same motor in one call.
        /// </summary>
        public void telemtryRaceRoom(Shared data)
        {
            try
            {
                UInt32 intensity = 255;
                UInt32 duration = 16;
                // On the first call the stored gear is seeded with the current one, so starting up
                // never counts as a gear change.
                if (!previousGear.HasValue)
                {
                    previousGear = data.Gear;
                }

                GameSettingDetailsModel setting;
                // Rpm and maximum rpm come from the same helper and share one unit, which the two
                // rpm blocks below compare directly.
                double kph = mpsToKph(data.CarSpeed);
                float rpm = radPerSecToRpm(data.EngineRps);
                float engineMaxRpm = radPerSecToRpm(data.MaxEngineRps);
                System.Console.WriteLine("gear " + data.Gear);
                // ------------------------------------ Speed ------------------------------------

                setting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.SPEED.GetHashCode()).FirstOrDefault();
                // The intensity is the speed in km/h cast straight to an unsigned integer, so 120
                // km/h sends 120. Nothing here limits it to 255.
                if (kph > 1 && setting != null && setting.value)
                {
                    intensity = (UInt32)kph;
                    sendDataToMotors(setting, duration, intensity);
                }

                // ------------------------------------ Break ------------------------------------

                setting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.BREAK.GetHashCode()).FirstOrDefault();
                // The brake value scales the speed, so a brake of 0.5 at 100 km/h gives 50. With
                // no brake, or at 1 km/h or less, nothing is sent.
                if (kph > 1 && data.Brake > 0 && setting != null && setting.value)
                {
                    intensity = (UInt32)(data.Brake * kph);
                    sendDataToMotors(setting, duration, intensity);
                }

                // ------------------------------------ Gear Shift ------------------------------------

                setting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();
                if (setting != null && setting.value)
                {
                    // A gear change must be seen on two calls in a row before it pulses, after
                    // which the baseline moves and the counter resets. A single-sample flicker
                    // only raises the counter, and the gear going back clears it.
                    if (data.Gear != previousGear)
                    {
                        counter++;
                        if (counter >= 2)
                        {
                            intensity = 255;
                            duration = 16;
                            sendDataToMotors(setting, duration, intensity);
                            previousGear = data.Gear;
                            counter = 0;
                        }
                    }
                    else
                    {
                        counter = 0;
                    }
                }

                // ------------------------------------ RPM ------------------------------------

                setting =  Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();
                // This fires once rpm comes within 100 of the maximum, for example 7950 of 8000.
                // It sends full intensity with the duration still at 16, and it is the only call
                // here that passes the extra false argument.
                if (rpm > engineMaxRpm - 100 && rpm > 0 && setting != null && setting.value)
                {
                    intensity = 255;
                    sendDataToMotors(setting, duration, intensity, false);
                }

                // ------------------------------------ For RPMs ------------------------------------

                setting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();
                // Both rpm values must be positive, which also keeps the division below away from
                // zero.
                if (rpm > 0 && engineMaxRpm > 0 && setting != null && setting.value)
                {
                    // The intensity is the fraction of maximum rpm mapped onto 0..255. For
                    // example, 6000 of 8000 rpm gives 191. The duration goes back to 16 for the
                    // blocks below.
                    intensity = (UInt32)(255 * rpm / engineMaxRpm);
                    duration = 1;
                    sendDataToMotors(setting, duration, intensity);
                    duration = 16;
                }

                // ------------------------------------ Gforce ------------------------------------

                setting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
                // Only a Z acceleration below -1 counts, and each unit past it adds 30, so Z = -3
                // gives (3 - 1) * 30 = 60.
                if (data.Player.LocalAcceleration.Z < -1 && setting != null && setting.value)
                {
                    intensity = (UInt32)((Math.Abs(data.Player.LocalAcceleration.Z) - 1) * 30);
                    sendDataToMotors(setting, duration, intensity);
                }

                // ------------------------------------ Road Rumble ------------------------------------

                List<GameSettingDetailsModel> settings = Database.Database.gameSettingDetails.
                    Where(x => x.Game_Setting_Id == Effects.ROAD_RUMBLE.GetHashCode()).ToList().
                    Where(x => x.value).ToList();
                // The second filter keeps only enabled settings for this effect. The speed test
                // here is > 0, unlike the > 1 used by speed, brake and wheel lock.
                if (settings.Count > 0 && kph > 0)
                {
                    // All four corners share this speed-based intensity and the duration of 16.
                    intensity = (UInt32)kph;
                    // A surface material value above 1 on a tire makes only that corner's motor
                    // rumble, with an intensity equal to the speed.
                    if (data.TireOnMtrl.FrontLeft > 1)
                        sendDataToMotors(settings.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), duration, intensity);
                    if (data.TireOnMtrl.FrontRight > 1)
                        sendDataToMotors(settings.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), duration, intensity);
                    if (data.TireOnMtrl.RearLeft > 1)
                        sendDataToMotors(settings.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), duration, intensity);
                    if (data.TireOnMtrl.RearRight > 1)
                        sendDataToMotors(settings.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), duration, intensity);
                }

                // ------------------------------------ Suspension Hit ------------------------------------

                settings = Database.Database.gameSettingDetails.
                       Where(x => x.Game_Setting_Id == Effects.Suspension.GetHashCode()).ToList().
                       Where(x => x.value).ToList();
                // The speed is truncated before the test, so below 1 km/h, or with no enabled
                // setting, the whole block is skipped and the stored deflections are not updated.
                if (settings.Count > 0 && (int)kph > 0)
                {
                    // Pairs each corner's current deflection with the value kept from the last
                    // sample this block processed.
                    var suspensionData = new (double Current, float Previous, string ControlName)[]
                    {
                        (data.Player.SuspensionDeflection.FrontLeft, suspensionFl, "FRONT LEFT"),
                        (data.Player.SuspensionDeflection.FrontRight, suspensionFr, "FRONT RIGHT"),
                        (data.Player.SuspensionDeflection.RearLeft, suspensionRl, "REAR LEFT"),
                        (data.Player.SuspensionDeflection.RearRight, suspensionRr, "REAR RIGHT")
                    };

                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        // A pulse needs a positive stored value, a positive current value, a rise
                        // since that stored value and an enabled setting for the corner. A falling
                        // or unchanged deflection sends nothing.
                        if (suspensionData[i].Previous > 0 && suspensionData[i].Current > 0 && suspensionData[i].Current > suspensionData[i].Previous && settings.Any(x => x.ControlName.ToUpper() == suspensionData[i].ControlName))
                        {
                            duration = 16;
                            // A rise of 0.002 between samples gives 140. The factor 70000 turns
                            // the small change in deflection into a usable motor intensity.
                            intensity = (uint)((suspensionData[i].Current - suspensionData[i].Previous) * 70000);
                            sendDataToMotors(settings.FirstOrDefault(x => x.ControlName.ToUpper() == suspensionData[i].ControlName), duration, intensity);
                        }
                        // The stored value is updated for every corner whether or not it pulsed,
                        // so each rise is measured against the immediately preceding processed
                        // sample.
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

                // ------------------------------------ Traction loss ------------------------------------

                settings = Database.Database.gameSettingDetails.
                      Where(x => x.Game_Setting_Id == Effects.TRACTION_LOSS.GetHashCode()).ToList().
                      Where(x => x.value).ToList();
                // A yaw rate between -1 and 1 inclusive is ignored. Outside that range the sign
                // chooses which side's motors run.
                if (data.Player.LocalAngularVelocity.Y > 1 || data.Player.LocalAngularVelocity.Y < -1)
                {
                    if (settings.Count > 0)
                    {
                        // The intensity rises toward 382 as yaw grows. At |Y| = 2 it is (255 -
                        // 127.5) * 1.5 = 191.
                        intensity = (uint)((255 - 255f / Math.Abs(data.Player.LocalAngularVelocity.Y)) * 1.5);
                        duration = 30;
                        // Negative yaw drives the right-hand motors and positive yaw the left-hand
                        // ones, each with a duration of 30 instead of 16.
                        if (data.Player.LocalAngularVelocity.Y < -1)
                        {
                            sendDataToMotors(settings.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), duration, intensity);
                            sendDataToMotors(settings.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), duration, intensity);
                        }
                        else if (data.Player.LocalAngularVelocity.Y > 1)
                        {
                            sendDataToMotors(settings.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), duration, intensity);
                            sendDataToMotors(settings.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), duration, intensity);
                        }
                        // This puts the duration back to 16 for the wheel lock block.
                        duration = 16;
                    }
                }

                // ------------------------------------ Wheel Lock ------------------------------------

                settings = Database.Database.gameSettingDetails.
                      Where(x => x.Game_Setting_Id == Effects.WHEEL_LOCK.GetHashCode()).ToList().
                      Where(x => x.value).ToList();
                if (settings.Count > 0 && kph > 1)
                {
                    // A tire whose speed is exactly zero while the car is above 1 km/h counts as
                    // locked. It gets a full 255 pulse at duration 16 on its corner's motor.
                    var wheelLockDatas = new (bool CanVibrate, string ControlName)[]
                    {
                            ( data.TireSpeed.FrontLeft == 0f, "FRONT LEFT"),
                            (data.TireSpeed.FrontRight == 0f, "FRONT RIGHT"),
                            (data.TireSpeed.RearLeft == 0f, "REAR LEFT"),
                            (data.TireSpeed.RearRight == 0f, "REAR RIGHT")
                    };
                    intensity = 255;
                    foreach (var wheelLockData in wheelLockDatas)
                    {
                        if (wheelLockData.CanVibrate) {
                            sendDataToMotors(settings.FirstOrDefault(x => x.ControlName.ToUpper() == wheelLockData.ControlName), duration, intensity);
                        }
                            
                    }
                }

            }
            catch (Exception e)
            {
                // After a logged exception, the blocks following the failing one do not run for
                // this sample. Stored gear, counter and suspension values already changed earlier
                // in the call are kept.
                Api.Log.writeLog("telemtryRaceRoom", e, IXLANO.Api.Log.LogLeval.ERROR);
            }
        }
        /// <summary>
        /// Multiplies by 60 / (2π), so 100 rad/s becomes about 955 rpm.
        /// </summary>
        private float radPerSecToRpm(float radPerSec)
        {
            return (float)(radPerSec * 9.549296585513721);
        }

        /// <summary>
        /// One metre per second is 3.6 km/h, so 25 m/s becomes 90 km/h. The factor is a float
        /// literal that is widened to double.
        /// </summary>
        private double mpsToKph(double mps)
        {
            return (mps * 3.6f);
        }
    }
}
