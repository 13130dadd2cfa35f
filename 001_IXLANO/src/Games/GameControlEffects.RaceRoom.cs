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
        /// Translates one RaceRoom telemetry sample into motor commands, one block per effect. Each
        /// block runs only when its setting row exists and is switched on, and any exception is
        /// logged, so a bad sample only skips the rest of that frame.
        /// </summary>
        public void telemtryRaceRoom(Shared data)
        {
            try
            {
                UInt32 force = 255;
                UInt32 command = 16;
                // On the first sample the current gear is taken as the baseline, so starting in
                // gear does not fire a shift pulse.
                if (!previousGear.HasValue)
                {
                    previousGear = data.Gear;
                }

                GameSettingDetailsModel obj;
                double kph = rpsToKph(data.CarSpeed);
                float rpm = rpsToRpm(data.EngineRps);
                float maxRpm = rpsToRpm(data.MaxEngineRps);
                System.Console.WriteLine("gear " + data.Gear);
                // ------------------------------------ Speed ------------------------------------

                obj = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.SPEED.GetHashCode()).FirstOrDefault();
                // The force is the speed in km/h cast straight to an unsigned integer, so 120 km/h
                // sends 120. Nothing here limits it to 255.
                if (kph > 1 && obj != null && obj.value)
                {
                    force = (UInt32)kph;
                    sendDataToMotors(obj, command, force);
                }

                // ------------------------------------ Break ------------------------------------

                obj = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.BREAK.GetHashCode()).FirstOrDefault();
                if (kph > 1 && data.Brake > 0 && obj != null && obj.value)
                {
                    // Brake input is scaled by speed, so a pedal at 0.5 and 100 km/h gives 50.
                    force = (UInt32)(data.Brake * kph);
                    sendDataToMotors(obj, command, force);
                }

                // ------------------------------------ Gear Shift ------------------------------------

                obj = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();
                if (obj != null && obj.value)
                {
                    // A gear change must be seen on two calls in a row before it pulses, after
                    // which the baseline moves and the counter resets. A single-sample flicker
                    // only raises the counter, and the gear going back clears it.
                    if (data.Gear != previousGear)
                    {
                        counter++;
                        if (counter >= 2)
                        {
                            force = 255;
                            command = 16;
                            sendDataToMotors(obj, command, force);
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

                obj =  Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();
                // This fires in the last 100 rpm below the limiter. It passes false where the
                // other blocks leave that argument out.
                if (rpm > maxRpm - 100 && rpm > 0 && obj != null && obj.value)
                {
                    force = 255;
                    sendDataToMotors(obj, command, force, false);
                }

                // ------------------------------------ For RPMs ------------------------------------

                obj = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();
                if (rpm > 0 && maxRpm > 0 && obj != null && obj.value)
                {
                    // The force is the fraction of maximum rpm mapped onto 0..255. For example,
                    // 6000 of 8000 rpm gives 191. The command goes back to 16 for the blocks
                    // below.
                    force = (UInt32)((float)255 * (float)rpm / (float)maxRpm);
                    command = 1;
                    sendDataToMotors(obj, command, force);
                    command = 16;
                }

                // ------------------------------------ Gforce ------------------------------------

                obj = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
                if (data.Player.LocalAcceleration.Z < -1 && obj != null && obj.value)
                {
                    // Only deceleration beyond 1 g on the local Z axis counts. For example, Z = -3
                    // gives (3 - 1) * 30 = 60.
                    force = (UInt32)((Math.Abs(data.Player.LocalAcceleration.Z) - 1) * 30);
                    sendDataToMotors(obj, command, force);
                }

                // ------------------------------------ Road Rumble ------------------------------------

                List<GameSettingDetailsModel> gameSettingDetailsModel = Database.Database.gameSettingDetails.
                    Where(x => x.Game_Setting_Id == Effects.ROAD_RUMBLE.GetHashCode()).ToList().
                    Where(x => x.value).ToList();
                if (gameSettingDetailsModel.Count > 0 && kph > 0)
                {
                    force = (UInt32)kph;
                    // A surface material value above 1 on a tire makes only that corner's motor
                    // rumble, with a force equal to the speed.
                    if (data.TireOnMtrl.FrontLeft > 1)
                        sendDataToMotors(gameSettingDetailsModel.Where(lstdata => lstdata.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), command, force);
                    if (data.TireOnMtrl.FrontRight > 1)
                        sendDataToMotors(gameSettingDetailsModel.Where(lstdata => lstdata.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), command, force);
                    if (data.TireOnMtrl.RearLeft > 1)
                        sendDataToMotors(gameSettingDetailsModel.Where(lstdata => lstdata.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), command, force);
                    if (data.TireOnMtrl.RearRight > 1)
                        sendDataToMotors(gameSettingDetailsModel.Where(lstdata => lstdata.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), command, force);
                }

                // ------------------------------------ Suspension Hit ------------------------------------

                gameSettingDetailsModel = Database.Database.gameSettingDetails.
                       Where(x => x.Game_Setting_Id == Effects.Suspension.GetHashCode()).ToList().
                       Where(x => x.value).ToList();
                if (gameSettingDetailsModel.Count > 0 && (int)kph > 0)
                {
                    // Each entry pairs this sample's deflection with the value stored on the last
                    // run of this block, which is used to detect compression.
                    var suspensionData = new (double Current, float Previous, string ControlName)[]
                    {
                        (data.Player.SuspensionDeflection.FrontLeft, suspensionFl, "FRONT LEFT"),
                        (data.Player.SuspensionDeflection.FrontRight, suspensionFr, "FRONT RIGHT"),
                        (data.Player.SuspensionDeflection.RearLeft, suspensionRl, "REAR LEFT"),
                        (data.Player.SuspensionDeflection.RearRight, suspensionRr, "REAR RIGHT")
                    };

                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        if (suspensionData[i].Previous > 0 && suspensionData[i].Current > 0 && suspensionData[i].Current > suspensionData[i].Previous && gameSettingDetailsModel.Any(x => x.ControlName.ToUpper() == suspensionData[i].ControlName))
                        {
                            command = 16;
                            // A rise of 0.002 between samples gives 140. The factor 70000 turns
                            // the small change in deflection into a usable motor force.
                            force = (uint)((suspensionData[i].Current - suspensionData[i].Previous) * 70000);
                            sendDataToMotors(gameSettingDetailsModel.FirstOrDefault(x => x.ControlName.ToUpper() == suspensionData[i].ControlName), command, force);
                        }
                        // The stored value is updated for every corner, even when no pulse is
                        // sent. Without this, the next rise would be measured against stale data.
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

                gameSettingDetailsModel = Database.Database.gameSettingDetails.
                      Where(x => x.Game_Setting_Id == Effects.TRACTION_LOSS.GetHashCode()).ToList().
                      Where(x => x.value).ToList();
                // A yaw rate magnitude above 1 counts as traction loss. Negative yaw drives the
                // right-side motors and positive yaw drives the left-side motors.
                if (data.Player.LocalAngularVelocity.Y > 1 || data.Player.LocalAngularVelocity.Y < -1)
                {
                    if (gameSettingDetailsModel.Count > 0)
                    {
                        // The force rises toward 382 as yaw grows. At |Y| = 2 it is (255 - 127.5)
                        // * 1.5 = 191.
                        force = (uint)((255 - (float)255 / Math.Abs(data.Player.LocalAngularVelocity.Y)) * 1.5);
                        command = 30;
                        if (data.Player.LocalAngularVelocity.Y < -1)
                        {
                            sendDataToMotors(gameSettingDetailsModel.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), command, force);
                            sendDataToMotors(gameSettingDetailsModel.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), command, force);
                        }
                        else if (data.Player.LocalAngularVelocity.Y > 1)
                        {
                            sendDataToMotors(gameSettingDetailsModel.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), command, force);
                            sendDataToMotors(gameSettingDetailsModel.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), command, force);
                        }
                        // This puts the command back to 16 for the wheel lock block.
                        command = 16;
                    }
                }

                // ------------------------------------ Wheel Lock ------------------------------------

                gameSettingDetailsModel = Database.Database.gameSettingDetails.
                      Where(x => x.Game_Setting_Id == Effects.WHEEL_LOCK.GetHashCode()).ToList().
                      Where(x => x.value).ToList();
                if (gameSettingDetailsModel.Count > 0 && kph > 1)
                {
                    // A tire whose speed is exactly zero while the car moves faster than 1 km/h is
                    // treated as locked.
                    var wheelLockDatas = new (bool CanVibrate, string ControlName)[]
                    {
                            ( data.TireSpeed.FrontLeft == 0f, "FRONT LEFT"),
                            (data.TireSpeed.FrontRight == 0f, "FRONT RIGHT"),
                            (data.TireSpeed.RearLeft == 0f, "REAR LEFT"),
                            (data.TireSpeed.RearRight == 0f, "REAR RIGHT")
                    };
                    force = 255;
                    foreach (var wheelLockData in wheelLockDatas)
                    {
                        if (wheelLockData.CanVibrate) {
                            sendDataToMotors(gameSettingDetailsModel.FirstOrDefault(x => x.ControlName.ToUpper() == wheelLockData.ControlName), command, force);
                        }
                            
                    }
                }

            }
            catch (Exception e)
            {
                Api.Log.writeLog("telemtryRaceRoom", e, IXLANO.Api.Log.LogLeval.ERROR);
            }
        }
        private float rpsToRpm(float rps)
        {
            // 9.5493 is 60 / (2π), which turns radians per second into revolutions per minute. For
            // example, 800 rad/s gives about 7639 rpm.
            return (float)(rps * 9.549296585513721);
        }

        private double rpsToKph(double mps)
        {
            // Metres per second times 3.6 gives km/h. For example, 50 m/s gives 180 km/h.
            return (mps * 3.6f);
        }
    }
}
