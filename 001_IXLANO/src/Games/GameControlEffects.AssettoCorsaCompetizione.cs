/*
 * Turns one physics frame into motor commands by checking a fixed series of effects in order. For
 * each effect whose condition holds, it looks up the matching entry in Database.gameSettingDetails
 * by the Effects value's hash code. If that entry is switched on, it passes the entry to
 * sendDataToMotors with a duration and an intensity worked out from the frame. Fields on the
 * partial class carry state between calls: the last gear string and the last suspension travel and
 * wheel slip of each corner. Because of them, several effects react to change between consecutive
 * frames rather than to a single reading. Any exception is logged and ends processing of that
 * frame.
 */
namespace IXLANO.Games
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IXLANO.Api;
    using IXLANO.Common;
    using IXLANO.Database;
    using IXLANO.Models.GameControl;

    public partial class GameControlEffects
    {
        /// <summary>
        /// Handles one ACC physics frame. Each effect reuses duration and intensity, so an effect
        /// that sets neither picks up whatever the effect before it left.
        /// </summary>
        public void telemetryDataACC(AssettoCorsaCompetizione.Physics physics)
        {
            try
            {
                uint duration = 16;
                uint intensity = 255;
                // On the first frame, or whenever gear is empty, the current gear is stored first
                // so that the comparison below sees no change and no shift fires.
                if (string.IsNullOrEmpty(gear))
                {
                    gear = physics.Gear.ToString();
                }

              

                // Gears are compared as strings, and any difference from the stored gear counts as
                // a shift, whether up or down.
                if (gear != physics.Gear.ToString())
                {
                    var setting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();

                    if (setting != null && setting.value)
                    {
                        Console.WriteLine("Gear Changed: " + physics.Gear.ToString());
                        intensity = 255;
                        duration = 60;
                        sendDataToMotors(setting, duration, intensity, false);
                        // Putting duration back to 16 keeps the 60 used for the shift from
                        // reaching the effects further down that send duration without setting it.
                        duration = 16;

                    }

                    // The stored gear is updated even when the shift setting is off, so each
                    // change is seen on one frame only.
                    gear = physics.Gear.ToString();

                }

               

                
                if (physics.Brake != 0 && physics.SpeedKmh > 1)
                {

                    var brakeSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.BREAK.GetHashCode()).FirstOrDefault();

                    if (brakeSetting != null && brakeSetting.value)
                    {
                        duration = 1;
                        // The brake reading is scaled by 255 and truncated by the cast, so a Brake
                        // of 0.5 gives 127.
                        intensity = (uint)(physics.Brake * 255);
                        sendDataToMotors(brakeSetting, duration, intensity, true);

                    }
                }

                if (physics.SpeedKmh > 1)//speed
                {
                    var speedSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.SPEED.GetHashCode()).FirstOrDefault();
                    if (speedSetting != null && speedSetting.value)
                    {
                        // A speed of 100 km/h gives an intensity of 150.
                        intensity = (uint)(physics.SpeedKmh * 1.5);
                        duration = 5;
                        sendDataToMotors(speedSetting, duration, intensity, true);

                    }
                }

                // Fires within 200 of the current maximum: with a maximum of 8000, an Rpms of 7850
                // qualifies while 7700 does not.
                if(physics.Rpms > physics.CurrentMaxRpm - 200 && physics.Rpms > 0)
                {
                    var rpmAlertSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();
                    if (rpmAlertSetting != null && rpmAlertSetting.value)
                    {
                        duration = 1;
                        intensity = 255;
                        sendDataToMotors(rpmAlertSetting, duration, intensity, false);

                    }

                }


                if (physics.Rpms > 1 && physics.CurrentMaxRpm > 0)//rpm
                {
                    var rpmSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();

                    if (rpmSetting != null && rpmSetting.value)
                    {
                        // With Rpms at 4000 and CurrentMaxRpm at 8000 this gives 127.
                        intensity = (uint)(255 * physics.Rpms / physics.CurrentMaxRpm);
                        // No duration is set here, so this uses whatever value the brake, speed or
                        // RPM alert step left (1 or 5), or 16.
                        sendDataToMotors(rpmSetting, duration, intensity, true);

                    }
                }

                // Needs a gear above 0 and a positive third AccG component, and an AccG[2] of 0.5
                // gives 150. Intensity and duration are assigned before the setting check, so the
                // 16 reaches later effects even when this one is off.
                if (physics.Gear > 0 && physics.AccG[2] > 0 && physics.SpeedKmh > 1)//acceleration
                {
                    intensity = (uint)(physics.AccG[2] * 300);
                    duration = 16;
                    var accelerationSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();

                    if (accelerationSetting != null && accelerationSetting.value)
                    {
                        sendDataToMotors(accelerationSetting, duration, intensity, true);

                    }

                }
                // Only switched-on entries are kept, and there can be one per corner, told apart
                // by ControlName.
                List<GameSettingDetailsModel> gameSettings = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ROAD_RUMBLE.GetHashCode() && x.value == true).ToList();

                if (gameSettings.Count > 0 && (int)physics.SpeedKmh > 1)
                {
                    // All four corners share the single KerbVibration reading, so they vibrate
                    // together or not at all.
                    var rumbleData = new[]
                   {
                        new { ControlName = "FRONT LEFT", CanVibrate = physics.KerbVibration > 0 },
                        new { ControlName = "FRONT RIGHT", CanVibrate = physics.KerbVibration > 0 },
                        new { ControlName = "REAR LEFT", CanVibrate = physics.KerbVibration > 0 },
                        new { ControlName = "REAR RIGHT", CanVibrate = physics.KerbVibration > 0 }
                    };

                    for (int i = 0; i < rumbleData.Length; i++)
                    {
                        if (rumbleData[i].CanVibrate)
                        {
                            duration = 16;
                            intensity = (uint)physics.SpeedKmh;
                            // The corner's entry is matched on its upper-cased ControlName.
                            // Intensity is the truncated speed, so 87.6 km/h gives 87.
                            sendDataToMotors(gameSettings.Where(x => x.ControlName.ToUpper() == rumbleData[i].ControlName).FirstOrDefault(), duration, intensity, true);
                        }
                    }
                }

                gameSettings = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.Suspension.GetHashCode() && x.value == true).ToList();
                if (gameSettings.Count > 0 && (int)physics.SpeedKmh > 0)
                {
                    // Previous comes from the per-corner fields saved on the last frame that
                    // reached this block.
                    var suspensionData = new[]
                    {
                        new { ControlName = "FRONT LEFT", Current = physics.SuspensionTravel[0], Previous = suspensionFl },
                        new { ControlName = "FRONT RIGHT", Current = physics.SuspensionTravel[1], Previous = suspensionFr },
                        new { ControlName = "REAR LEFT", Current = physics.SuspensionTravel[2], Previous = suspensionRl },
                        new { ControlName = "REAR RIGHT", Current = physics.SuspensionTravel[3], Previous = suspensionRr }
                    };

                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        var wheelSetting = gameSettings.Where(x => x.ControlName.ToUpper() == suspensionData[i].ControlName).FirstOrDefault();
                        // Only compression that grows between frames fires, and only when both
                        // readings are positive. The duration is whatever the effect before this
                        // one left.
                        if (suspensionData[i].Previous > 0 && suspensionData[i].Current > 0 && suspensionData[i].Current > suspensionData[i].Previous && wheelSetting != null && wheelSetting.value == true)
                        {
                            // A travel increase of 0.002 between frames gives 50000 × 0.002 = 100.
                            intensity = (uint)(50000 * (suspensionData[i].Current - suspensionData[i].Previous));
                            sendDataToMotors(wheelSetting, duration, intensity, true);
                        }
                        // Each corner's reading is saved whether or not it fired, so the next
                        // frame compares against this one. The fields change only while this block
                        // runs, so after a frame that skips it the next comparison uses older
                        // values.
                        switch (suspensionData[i].ControlName)
                        {
                            case "FRONT LEFT": suspensionFl = suspensionData[i].Current; break;
                            case "FRONT RIGHT": suspensionFr = suspensionData[i].Current; break;
                            case "REAR LEFT": suspensionRl = suspensionData[i].Current; break;
                            case "REAR RIGHT": suspensionRr = suspensionData[i].Current; break;
                        }
                    }
                }


                // Traction loss needs slip angles for all four wheels and a speed above 20 km/h.
                var tractionLossSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.TRACTION_LOSS.GetHashCode()).FirstOrDefault();

                if (tractionLossSetting != null && physics.SlipAngle != null && physics.SlipAngle.Length >= 4 && physics.SpeedKmh > 20 && tractionLossSetting.value == true)
                {
                    float slipFrontL = Math.Abs(physics.SlipAngle[0]);
                    float slipFrontR = Math.Abs(physics.SlipAngle[1]);
                    float slipRearL = Math.Abs(physics.SlipAngle[2]);
                    float slipRearR = Math.Abs(physics.SlipAngle[3]);

                    float avgFrontSlip = 0.5f * (slipFrontL + slipFrontR);
                    float avgRearSlip = 0.5f * (slipRearL + slipRearR);

                    // The score is positive when the rear wheels slip more than the front ones.
                    float tractionLossScore = avgRearSlip - avgFrontSlip;

                    // Apply threshold
                    if (tractionLossScore > 0.02f)
                    {
                        // Normalize above threshold: 0.02 to 0.35 maps to 0.0 to 1.0
                        float normalized = (tractionLossScore - 0.02f) / (0.35f - 0.02f);

                        // Clamp to 0.0 - 1.0
                        normalized = Math.Max(0f, Math.Min(1f, normalized));
                        // A score of 0.185 normalizes to (0.185 − 0.02) / 0.33 = 0.5, passes this
                        // cut-off and gives an intensity of 127.
                        if (normalized > 0.08571429f)
                        {
                            duration = 16;
                            intensity = (uint)(normalized * 255); // for effect strength
                            sendDataToMotors(tractionLossSetting, duration, intensity, true);
                        }
                    }
                }


                gameSettings = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.WHEEL_SLIP.GetHashCode() && x.value == true).ToList();
                if (gameSettings.Count > 0 && (int)physics.SpeedKmh > 0)
                {
                    var wheelSlip = new[]
                    {
                        new { ControlName = "FRONT LEFT", Current = physics.WheelSlip[0], Previous = wheelFl },
                        new { ControlName = "FRONT RIGHT", Current = physics.WheelSlip[1], Previous = wheelFr },
                        new { ControlName = "REAR LEFT", Current = physics.WheelSlip[2], Previous = wheelRl },
                        new { ControlName = "REAR RIGHT", Current = physics.WheelSlip[3], Previous = wheelRr }
                    };

                    for (int i = 0; i < wheelSlip.Length; i++)
                    {
                        var slipSetting = gameSettings.Where(x => x.ControlName.ToUpper() == wheelSlip[i].ControlName).FirstOrDefault();
                        // Fires only when slip grows between frames, both readings are positive
                        // and the current one is above 1. Duration is inherited from the effects
                        // above.
                        if (wheelSlip[i].Previous > 0 && wheelSlip[i].Current > 0 && wheelSlip[i].Current > wheelSlip[i].Previous && slipSetting != null && slipSetting.value == true && wheelSlip[i].Current > 1)
                        {
                            // A slip of 2.0 gives 10 × 2.0 + 5 = 25.
                            intensity = (uint)((10 * wheelSlip[i].Current) + 5);
                            sendDataToMotors(slipSetting, duration, intensity, true);
                        }
                        // As with suspension, each corner's slip is stored every time this block
                        // runs, so the next frame compares against it.
                        switch (wheelSlip[i].ControlName)
                        {
                            case "FRONT LEFT": wheelFl = wheelSlip[i].Current; break;
                            case "FRONT RIGHT": wheelFr = wheelSlip[i].Current; break;
                            case "REAR LEFT": wheelRl = wheelSlip[i].Current; break;
                            case "REAR RIGHT": wheelRr = wheelSlip[i].Current; break;
                        }
                    }
                }


                var tractionControlSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.TRACTION_CONTROL.GetHashCode()).FirstOrDefault();

                
                 // TC must equal 1 exactly, and intensity follows the truncated speed, so 120.4
                 // km/h gives 120.
                 if (tractionControlSetting != null && tractionControlSetting.value && physics.SpeedKmh > 20 && physics.TC == 1)
                {
                    duration = 16;
                    intensity = (uint)physics.SpeedKmh;
                    sendDataToMotors(tractionControlSetting, duration, intensity, true);
                }
                

                var absSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ABS_ACTIVE.GetHashCode()).FirstOrDefault();


                // Same rule as traction control, keyed on Abs equal to 1; each firing also writes
                // the Abs value to the console.
                if (absSetting != null && absSetting.value && physics.SpeedKmh > 20 && physics.Abs == 1)
                {
                    Console.WriteLine("ABS " + physics.Abs);
                    duration = 16;
                    intensity = (uint)physics.SpeedKmh;
                    sendDataToMotors(absSetting, duration, intensity, true);
                }

            }
            catch (Exception ex)
            {

                // An exception anywhere skips every effect after it for this frame, while
                // per-corner fields already saved this frame keep their new values.
                Log.writeLog("telemetryDataACC", ex, Log.LogLeval.ERROR);

            }

        }

         }
}
