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
        /// <summary>
        /// Handles one KartKraft frame: every effect switched on in the database fires on its own
        /// condition. Any exception is logged and the frame is dropped, so a bad frame never stops
        /// later ones.
        /// </summary>
        public void telemetryDataKartKraft(Games.kartkraft.Frame frame)
        {
            try
            {
                // These two locals are shared by every effect below, so a value set by one effect
                // carries into the next unless it is reset.
                uint inetnsity = 16; //priority
                uint duration = 255;//intensity

                if (frame.Dash.HasValue)
                {
                    // The first frame only seeds the stored gear, so no shift or missed gear fires
                    // on the first frame.
                    if (string.IsNullOrEmpty(gear))
                    {
                        gear = frame.Dash.Value.Gear.ToString();
                    }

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
                                    duration = 255;
                                    sendDataToMotors(setting, inetnsity, duration, false);
                                }
                            }

                        }
                    }                    

                    // This must run after the missed-gear check, because it overwrites the stored
                    // gear that the check compares against.
                    if (gear != frame.Dash.Value.Gear.ToString())
                    {
                        var setting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();

                        if (setting != null && setting.value)
                        {
                            inetnsity = 60; //priority
                            duration = 255;//intensity
                            sendDataToMotors(setting, inetnsity, duration, false);
                            // The priority goes back to 16 so that the later effects don't inherit
                            // 60.
                            inetnsity = 16; //priority

                        }

                        gear = frame.Dash.Value.Gear.ToString();
                    }

                   
                    if (frame.Dash.Value.Brake != 0 )
                    {
                        if (Convert.ToDouble(frame.Dash.Value.Speed) > 1.0)
                        {
                            // Brake times 255. For example, a brake of 0.5 gives 127.
                            duration = (uint)Convert.ToDouble(frame.Dash.Value.Brake * 255);
                            var setting3 = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.BREAK.GetHashCode()).FirstOrDefault();
                            if (setting3 != null && setting3.value)
                            {
                                sendDataToMotors(setting3, inetnsity, duration, true);

                            }

                        }
                    }
                    if (frame.Dash.Value.Speed > 1)//speed
                    {
                        // Speed is cast to uint before the multiply, so the fraction is dropped
                        // first. For example, 40.7 gives 200.
                        duration = (uint)frame.Dash.Value.Speed * 5;
                        var setting4 = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.SPEED.GetHashCode()).FirstOrDefault();

                        if (setting4 != null && setting4.value)
                        {
                            sendDataToMotors(setting4, inetnsity, duration, true);

                        }
                    }

                    if (frame.Dash.Value.Gear > 0)//rpm
                    {
                        // VehicleConfig.Value throws when the frame has no config. The catch then
                        // drops every effect that comes after this one in the frame.
                        if (frame.Dash.Value.Rpm > frame.VehicleConfig.Value.RpmLimit)
                        {
                            var setting8 = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();

                            if (setting8 != null && setting8.value)
                            {
                                duration = 255;//intensity
                                sendDataToMotors(setting8, inetnsity, duration, false);

                            }
                        }
                        
                    }

                    if (frame.Dash.Value.Rpm > 1)//rpm
                    {

                        if (frame.VehicleConfig.Value.RpmMax > 0)
                        {
                            var setting5 = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();

                            if (setting5 != null && setting5.value)
                            {
                                // This scales the RPM as a fraction of the maximum onto 0 to 255.
                                // For example, 6000 of 12000 gives 127.
                                duration = (uint)(255 * frame.Dash.Value.Rpm / frame.VehicleConfig.Value.RpmMax);
                                inetnsity = 16; //priority
                                sendDataToMotors(setting5, inetnsity, duration, true);

                            }
                        }
                    }

                    // The int cast drops the fraction, so this fires only from 2.0 upward.
                    if ((int)frame.Motion.Value.AccelerationX > 1)//acceleration
                    {
                        var setting3 = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();

                        duration = (uint)(frame.Motion.Value.AccelerationX * 25);

                        if (setting3 != null && setting3.value)
                        {
                            sendDataToMotors(setting3, inetnsity, duration, true);

                        }

                    }

                }
            }
            catch (Exception ex)
            {
                Log.writeLog("telemetryDataKartKraft", ex, Log.LogLeval.ERROR);

            }
        }
    }
}
