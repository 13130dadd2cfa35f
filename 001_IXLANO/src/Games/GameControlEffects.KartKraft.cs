/*
 * Turns one kart telemetry frame into motor commands, following the same lookup-then-send pattern
 * as the other game handlers. For each effect whose condition holds, it finds the setting in
 * Database.gameSettingDetails by the Effects value's hash code. If that setting is switched on, it
 * passes the setting to sendDataToMotors with a duration and an intensity. All of the work depends
 * on the frame's Dash reading, and Motion and VehicleConfig are read alongside it. The gear field
 * shared across the partial class is what lets gear changes be seen between frames.
 */
namespace IXLANO.Games
{
    using System;
    using System.Linq;
    using IXLANO.Common;
    using IXLANO.Api;
    using IXLANO.Models.GameControl;
    using IXLANO.Database;
    public partial class GameControlEffects
    {
        public void telemetryDataKartKraft(Games.kartkraft.Frame frame)
        {
            try
            {
                uint duration = 16;
                uint intensity = 255;

                // Without a Dash reading the frame produces nothing.
                if (frame.Dash.HasValue)
                {
                    if (string.IsNullOrEmpty(gear))
                    {
                        // Seeding gear from the first frame stops a shift or a missed gear from
                        // firing on it.
                        gear = frame.Dash.Value.Gear.ToString();
                    }

                    // The missed-gear check runs before the shift block because gear still holds
                    // the previous gear here, and the shift block overwrites it.
                    if (!string.Equals (gear, Convert.ToString(frame.Dash.Value.Gear)))
                    {
                        if (frame.Dash.Value.Gear > 1)
                        {
                            // A missed gear is a change into a gear above 1 that skips past the
                            // next gear up. For example, 2 to 4 fires; a downshift such as 4 to 3
                            // does not.
                            if ((Convert.ToInt32(gear) + 1) < frame.Dash.Value.Gear)
                            {
                                var setting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.MISSED_GEAR.GetHashCode()).FirstOrDefault();

                                if (setting != null && setting.value)
                                {
                                    intensity = 255;
                                    // Duration is still 16 here, since nothing before this step
                                    // sets it.
                                    sendDataToMotors(setting, duration, intensity, false);
                                }
                            }

                        }
                    }                    

                    // A downshift counts as a shift too, since only the missed-gear check looks at
                    // direction.
                    if (gear != frame.Dash.Value.Gear.ToString())
                    {
                        var setting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();

                        if (setting != null && setting.value)
                        {
                            duration = 60;
                            intensity = 255;
                            sendDataToMotors(setting, duration, intensity, false);
                            // The duration goes back to 16 so that the later effects don't inherit
                            // 60.
                            duration = 16;

                        }

                        // Saved even when the shift setting is off, so each change is seen once.
                        gear = frame.Dash.Value.Gear.ToString();
                    }

                   
                    if (frame.Dash.Value.Brake != 0 )
                    {
                        if (frame.Dash.Value.Speed > 1)
                        {
                            // A Brake of 0.4 gives 0.4 × 255 = 102.
                            intensity = (uint)Convert.ToDouble(frame.Dash.Value.Brake * 255);
                            var brakeSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.BREAK.GetHashCode()).FirstOrDefault();
                            if (brakeSetting != null && brakeSetting.value)
                            {
                                sendDataToMotors(brakeSetting, duration, intensity, true);

                            }

                        }
                    }
                    if (frame.Dash.Value.Speed > 1)//speed
                    {
                        // The cast applies to the speed before the multiplication by 5, so a speed
                        // of 20 gives 100.
                        intensity = (uint)frame.Dash.Value.Speed * 5;
                        var speedSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.SPEED.GetHashCode()).FirstOrDefault();

                        if (speedSetting != null && speedSetting.value)
                        {
                            sendDataToMotors(speedSetting, duration, intensity, true);

                        }
                    }

                    if (frame.Dash.Value.Gear > 0)//rpm
                    {
                        // If the frame carries no VehicleConfig, .Value throws and the catch below
                        // ends this frame.
                        if (frame.Dash.Value.Rpm > frame.VehicleConfig.Value.RpmLimit)
                        {
                            var rpmAlertSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();

                            if (rpmAlertSetting != null && rpmAlertSetting.value)
                            {
                                intensity = 255;
                                sendDataToMotors(rpmAlertSetting, duration, intensity, false);

                            }
                        }
                        
                    }

                    if (frame.Dash.Value.Rpm > 1)//rpm
                    {

                        if (frame.VehicleConfig.Value.RpmMax > 0)
                        {
                            var rpmSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();

                            if (rpmSetting != null && rpmSetting.value)
                            {
                                // An Rpm of 7000 against an RpmMax of 14000 gives 127.
                                intensity = (uint)(255 * frame.Dash.Value.Rpm / frame.VehicleConfig.Value.RpmMax);
                                duration = 16;
                                sendDataToMotors(rpmSetting, duration, intensity, true);

                            }
                        }
                    }

                    // The truncating cast means AccelerationX must reach 2 before this fires, so
                    // 1.9 becomes 1 and is skipped. A value of 4 gives an intensity of 100.
                    // Motion.Value throws like VehicleConfig if the frame has no motion data.
                    if ((int)frame.Motion.Value.AccelerationX > 1)//acceleration
                    {
                        var accelerationSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();

                        intensity = (uint)(frame.Motion.Value.AccelerationX * 25);

                        if (accelerationSetting != null && accelerationSetting.value)
                        {
                            sendDataToMotors(accelerationSetting, duration, intensity, true);

                        }

                    }

                }
            }
            catch (Exception ex)
            {
                // Logged under this method's name, and the effects after the failing step are
                // skipped for this frame.
                Log.writeLog("telemetryDataKartKraft", ex, Log.LogLeval.ERROR);

            }
        }
    }
}
