/*
 * Turns racing-game telemetry into timed vibration pulses. Each handler reads one frame, checks
 * which effects are switched on in Database.Database.gameSettingDetails, and calls
 * sendDataToMotors with a duration and an intensity derived from the frame. carTelemetryF12024 and
 * motionExtraTelemetryDataF12024 serve F1 2024 packets, and telemetryDataAutoPC2PC3 serves Project
 * CARS 2, Project CARS 3 and AMS 2 frames, choosing per-game scaling from
 * Settings.Default.currentGameId. State lives in fields shared by all three handlers: the last
 * gear, the F1 speed, the tracked maximum rpm, the previous rounded speed and the four previous
 * suspension values. The F1 motion handler reads speedF1, so it only produces pulses after a car
 * telemetry packet has stored a speed above 1. Every handler catches and logs its own exceptions.
 */
using F1_2024;
using BRIVODOR.Properties;
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Database;
using IXLANO.Games.Automobilista;
using IXLANO.Models.GameControl;
using System;
using System.Collections.Generic;
using System.Linq;


namespace IXLANO.Games
{
    public partial class GameControlEffects
    {
        /// <summary>
        /// Handles one F1 2024 car telemetry packet, reading the player's car through
        /// PlayerCarIndex in FieldTelemetryData. Effects are checked in a fixed order: gear shift,
        /// speed, rpm, brake, rev alert and road rumble. Several of them can fire from the same
        /// packet. time and intensity are reused between branches, so each branch sets the
        /// intensity it needs, and time is put back to 16 after the longer gear pulse.
        /// </summary>
        public void carTelemetryF12024(TelemetryPacket packet)
        {

            try
            {
                // Packets of any other type return at once and send nothing.
                if (packet.PacketType != PacketType.CarTelemetry)
                    return;
                // The default pulse is 16 ms at full strength, and the branches below overwrite
                // intensity from the frame.
                uint time = 16;
                uint intensity = 255;

                // On the first frame the gear is only seeded, so the comparison below sees no
                // change and no shift pulse fires at start-up.
                if (string.IsNullOrEmpty(gear))
                    this.gear = packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString();

                // speedF1 is kept for motionExtraTelemetryDataF12024, which skips suspension
                // pulses while it is 1 or below.
                speedF1 = packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph;
                throttle = packet.FieldTelemetryData[packet.PlayerCarIndex].Throttle;

                // Starting maxRpm at 10000 keeps the rpm ratio below from dividing by zero, and in
                // this method it is only ever raised afterwards.
                if (maxRpm == 0)
                    maxRpm = 10000;

                GameSettingDetailsModel gameSettingDetailsModel;
                if (gear != packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString())
                {
                    // Each effect is looked up by matching Game_Setting_Id with the GetHashCode of
                    // its Effects value. value says whether the effect is switched on, and a
                    // missing row or a false value skips the effect.
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        time = 60;
                        intensity = 255;
                        // A gear change gives a 60 ms full-strength pulse. time is then put back
                        // to 16 so later pulses in this packet keep the short duration.
                        sendDataToMotors(gameSettingDetailsModel, time, intensity, false);
                        time = 16;
                    }
                    // The stored gear is updated even when the effect is off, so turning the
                    // effect on later does not fire on a stale gear.
                    this.gear = packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString();
                }

                if (packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph > 1)
                {
                    // Intensity follows speed, so 100 mph gives 135. The gate above uses km/h
                    // while the scale uses mph.
                    intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedMph * 1.35f);
                    time = 16;
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.SPEED.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        sendDataToMotors(gameSettingDetailsModel, time, intensity, true);
                    }
                }
                if (packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm > 1 && maxRpm > 0)
                {
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm > maxRpm)
                    {
                        // Raising maxRpm to any higher reading keeps rpm / maxRpm at or below 1,
                        // so the rpm intensity stays within 0 to 255.
                        maxRpm = packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm;
                    }

                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        // For example, 7500 rpm against a maxRpm of 10000 gives 255 * 7500 / 10000
                        // = 191 after truncation. time is still 16 here from the earlier branches.
                        intensity = (uint)(255 * packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm / maxRpm);
                        sendDataToMotors(gameSettingDetailsModel, time, intensity, true);
                    }
                }

                if (packet.FieldTelemetryData[packet.PlayerCarIndex].Brake > 0 && packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph > 0)
                {
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.BREAK.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        // Brake is scaled by 255, so a Brake of 0.5 would give 127.5, truncated to
                        // 127.
                        intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].Brake * 255);
                        time = 16;
                        sendDataToMotors(gameSettingDetailsModel, time, intensity, true);
                    }
                }

                // Only rev-light readings above 97 percent fire the alert.
                if (packet.FieldTelemetryData[packet.PlayerCarIndex].RevLightsPercentage > 97)
                {
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        time = 16;
                        // 98 percent gives 171.5, truncated to 171, and 100 percent gives 175.
                        intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].RevLightsPercentage * 1.75);
                        sendDataToMotors(gameSettingDetailsModel, time, intensity, true);
                    }
                }
                // All enabled road-rumble rows are collected, and each row names a wheel in its
                // ControlName. The block runs only if at least one row is enabled.
                if (Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ROAD_RUMBLE.GetHashCode()).ToList().Where(x => x.value).ToList() is List<GameSettingDetailsModel> gameSettingDetailsModels && gameSettingDetailsModels.Count > 0)
                {
                    // All four wheels share this speed-based intensity, using the same 1.35 per
                    // mph as the speed effect.
                    intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedMph * 1.35f);
                    time = 16;
                    // A wheel pulses only while it is on grass, a rumble strip or gravel. Other
                    // surfaces send nothing for that wheel.
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == SurfaceType.Grass || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == SurfaceType.RumbleStrip || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == SurfaceType.Gravel)
                    {
                        // The row is chosen after upper-casing ControlName, so the stored name may
                        // use any letter case.
                        sendDataToMotors(gameSettingDetailsModels.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), time, intensity, true);
                    }
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == SurfaceType.Grass || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == SurfaceType.RumbleStrip || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == SurfaceType.Gravel)
                    {
                        sendDataToMotors(gameSettingDetailsModels.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), time, intensity, true);
                    }
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == SurfaceType.Grass || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == SurfaceType.RumbleStrip || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == SurfaceType.Gravel)
                    {
                        sendDataToMotors(gameSettingDetailsModels.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), time, intensity, true);
                    }
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == SurfaceType.Grass || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == SurfaceType.RumbleStrip || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == SurfaceType.Gravel)
                    {
                        sendDataToMotors(gameSettingDetailsModels.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), time, intensity, true);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception while handling the packet is logged under this method's name and
                // does not reach the caller.
                Log.writeLog("carTelemetryF12024", ex, Log.LogLeval.ERROR, true);
            }
        }
        /// <summary>
        /// Handles an F1 2024 extended motion packet and turns each upward move of a wheel's
        /// suspension position into a pulse on that wheel's suspension row. It depends on speedF1,
        /// set by carTelemetryF12024, and on the four shared suspension fields that hold the
        /// previous frame's positions.
        /// </summary>
        public void motionExtraTelemetryDataF12024(MotionEx packet)
        {
            try
            {
                if (packet.PacketType != PacketType.MotionEx)
                    return;

                // Every suspension pulse here lasts 16 ms, and intensity is overwritten per wheel.
                uint time = 16, intensity = 255;
                var suspensionModels = Database.Database.gameSettingDetails
                        .Where(x => x.Game_Setting_Id == Effects.Suspension.GetHashCode() && x.value)
                        .ToList();
                // If the car is at 1 km/h or slower, or no suspension row is on, the previous
                // positions are not updated. The first moving frame then compares against the last
                // values stored.
                if (suspensionModels.Count > 0 && speedF1 > 1)
                {
                    // Each entry pairs a wheel's new position with its stored previous one and the
                    // ControlName it drives, so one loop covers all four wheels.
                    var suspensionData = new (float Current, float Previous, string ControlName)[]
                    {
                        (packet.SuspensionPosition.FrontLeft, suspensionFl, "FRONT LEFT"),
                        (packet.SuspensionPosition.FrontRight,suspensionFr,"FRONT RIGHT"),
                        (packet.SuspensionPosition.RearLeft,suspensionRl, "REAR LEFT"),
                        (packet.SuspensionPosition.RearRight,suspensionRr, "REAR RIGHT")
                    };

                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        // A pulse needs a stored previous position above 0, a current one above 0,
                        // a rise between them, and an enabled row for that wheel. A falling or
                        // unchanged position sends nothing.
                        if (suspensionData[i].Previous > 0 && suspensionData[i].Current > 0
                            && suspensionData[i].Current > suspensionData[i].Previous && suspensionModels.Any(x => x.ControlName.ToUpper() == suspensionData[i].ControlName))
                        {
                            // Intensity is 100 times the rise, so a position going from 2.0 to 2.5
                            // gives 50.
                            intensity = (uint)(100 * (suspensionData[i].Current - suspensionData[i].Previous));

                            sendDataToMotors(
                                        suspensionModels.FirstOrDefault(x => x.ControlName.ToUpper() == suspensionData[i].ControlName),
                                        time,
                                        intensity,
                                        true
                                    );
                        }

                        // The current position is stored for every wheel, whether or not it
                        // pulsed, so the next packet compares against this one.
                        switch (suspensionData[i].ControlName)
                        {
                            case "FRONT LEFT": suspensionFl = suspensionData[i].Current; break;
                            case "FRONT RIGHT": suspensionFr = suspensionData[i].Current; break;
                            case "REAR LEFT": suspensionRl = suspensionData[i].Current; break;
                            case "REAR RIGHT": suspensionRr = suspensionData[i].Current; break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("motionExtraTelemetryDataF12024", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Handles one UDP telemetry frame for Project CARS 2, Project CARS 3 or AMS 2, with the
        /// game taken from Settings.Default.currentGameId. It runs the gear shift, speed,
        /// acceleration, rpm, brake, rev alert, road rumble and suspension effects in that order.
        /// time and intensity are reused between them, with 80 ms as the default pulse length.
        /// </summary>
        public void telemetryDataAutoPC2PC3(UDPTelemetryData uDPTelemetryData)
        {
            try
            {
                uint time = 80, intensity = 255;


                // The first frame only seeds the stored gear from sGearNumGears, so no shift pulse
                // fires on it. The gear field is shared with the F1 handler.
                if (string.IsNullOrEmpty(gear))
                    this.gear = uDPTelemetryData.sGearNumGears.ToString();
                GameSettingDetailsModel gameSettingDetailsModel;
                // Any change in sGearNumGears counts as a shift, and the whole value is compared
                // as a string.
                if (gear != uDPTelemetryData.sGearNumGears.ToString())//handle gear shift effect
                {
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        time = 60;
                        intensity = 255;
                        // The shift pulse is 60 ms at full strength, and time then goes back to 80
                        // ms for the later effects.
                        sendDataToMotors(gameSettingDetailsModel, time, intensity, false);
                        time = 80;
                    }
                    // The gear is updated even when the effect is off, so enabling the effect
                    // later does not fire on an old gear.
                    this.gear = uDPTelemetryData.sGearNumGears.ToString();
                }

                float speed;
                // For Project CARS 2 and 3, sSpeed is multiplied by 3.6 and then divided by
                // 1.60934.
                // For example, 20 becomes 72 and then about 44.7. Other games multiply sSpeed by
                // 4.
                if (Settings.Default.currentGameId == (int)GameList.PROJECT_CARS_2 || Settings.Default.currentGameId == (int)GameList.PROJECT_CARS_3)
                {
                    speed = uDPTelemetryData.sSpeed* 360f / 100f;
                    speed = (float)(speed / 1.60934);
                }
                else
                {
                    speed = uDPTelemetryData.sSpeed*4;
                }
                // Speed pulses need a moving car and an sGearNumGears above 0.
                if (speed > 1 && uDPTelemetryData.sGearNumGears > 0)
                {
                    // The converted speed becomes the intensity after truncation, so the 44.7 from
                    // the example above gives 44.
                    intensity = (uint)(speed);
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.SPEED.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        sendDataToMotors(gameSettingDetailsModel, time, intensity, true);
                    }

                }
                //based on accelaration
                if (Settings.Default.currentGameId == (int)GameList.PROJECT_CARS_2 || Settings.Default.currentGameId == (int)GameList.PROJECT_CARS_3)
                {
                    // Below an sSpeed of 1 the stored speed is not updated, so the first frame
                    // above 1 compares against the value kept from before the stop.
                    if (uDPTelemetryData.sSpeed > 1)
                    {
                        // Acceleration is read as a rise in speed since the previous frame,
                        // compared after rounding sSpeed to one decimal.
                        if (previousRoundedSpeed < Math.Round(uDPTelemetryData.sSpeed, 1))
                        {
                            // A rise from 20.0 to 20.3 gives 0.3 * 250 = 75.
                            intensity = (uint)((Math.Round(uDPTelemetryData.sSpeed, 1) - previousRoundedSpeed) * 250);
                            previousRoundedSpeed = Math.Round(uDPTelemetryData.sSpeed, 1);
                            // The acceleration pulse lasts 200 ms; time goes back to the 80 ms
                            // default so the later pulses in this frame do not inherit it.
                            time = 200;
                            gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
                            if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                            {
                                sendDataToMotors(gameSettingDetailsModel, time, intensity, true);
                            }
                            time = 80;

                        }
                        else
                        {
                            // When speed falls or holds, the stored value follows it, so the next
                            // rise is measured from the current speed.
                            previousRoundedSpeed = Math.Round(uDPTelemetryData.sSpeed, 1);
                        }
                    }
                }
                else if (Settings.Default.currentGameId == (int)GameList.AMS_2 && uDPTelemetryData.sSpeed > 1)
                {
                    // AMS 2 rounds to two decimals and uses a factor of 350, so a rise of 0.2
                    // gives intensity 70.
                    if (previousRoundedSpeed < Math.Round(uDPTelemetryData.sSpeed, 2))
                    {
                        intensity = (uint)((Math.Round(uDPTelemetryData.sSpeed, 2) - previousRoundedSpeed) * 350);
                        previousRoundedSpeed = Math.Round(uDPTelemetryData.sSpeed, 2);
                        time = 200;
                        gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
                        if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                        {
                            sendDataToMotors(gameSettingDetailsModel, time, intensity, true);
                        }
                        time = 80;

                    }
                    else
                    {
                        // As for Project CARS, a drop or an unchanged speed only updates the
                        // stored value. Any other game gets no acceleration effect.
                        previousRoundedSpeed = Math.Round(uDPTelemetryData.sSpeed, 2);
                    }
                }

                if (uDPTelemetryData.sRpm > 1 && uDPTelemetryData.sMaxRpm > 0)
                {
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        // This uses the game's own sMaxRpm, not the tracked maxRpm of the F1
                        // handler. For example, 6000 of 8000 rpm gives 255 * 6000 / 8000 = 191.
                        intensity = (uint)(255 * uDPTelemetryData.sRpm / uDPTelemetryData.sMaxRpm);
                        time = 80;
                        sendDataToMotors(gameSettingDetailsModel, time, intensity, true);
                    }
                }
                if (uDPTelemetryData.sBrake >= 1 && uDPTelemetryData.sSpeed > 1)
                {
                    // The raw sBrake value becomes the intensity with no scaling. The gate above
                    // needs sBrake of at least 1 and a moving car.
                    intensity = uDPTelemetryData.sBrake;
                    time = 80;
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.BREAK.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        sendDataToMotors(gameSettingDetailsModel, time, intensity, true);
                    }
                }
                // Fires within 50 rpm of the limit. A frame with no limit (sMaxRpm 0, as in the
                // menus) fires nothing.
                if (uDPTelemetryData.sMaxRpm > 0 && uDPTelemetryData.sRpm > (uDPTelemetryData.sMaxRpm - 50))
                {
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        intensity = 255;
                        // time is 80 here, because every earlier branch that changes it sets it
                        // back to 80.
                        sendDataToMotors(gameSettingDetailsModel, time, intensity, false);
                    }
                }
                // Road rumble needs at least one enabled row and an sSpeed above 0.
                if (Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ROAD_RUMBLE.GetHashCode()).ToList().Where(x => x.value).ToList() is List<GameSettingDetailsModel> gameSettingDetailsModels && gameSettingDetailsModels.Count > 0 && uDPTelemetryData.sSpeed > 0)
                {
                    // A wheel's ride height must reach this per-game minimum before it can rumble.
                    // The minimum is 10 for Project CARS 2, 17 for Project CARS 3, 5 for AMS 2 and
                    // 0 for any other game.
                    int minRideHeight = 0;
                    if (Settings.Default.currentGameId == (int)GameList.PROJECT_CARS_2)
                    {
                        minRideHeight = 10;
                    }
                    else if (Settings.Default.currentGameId == (int)GameList.PROJECT_CARS_3)
                    {
                        minRideHeight = 17;
                    }
                    else if (Settings.Default.currentGameId == (int)GameList.AMS_2)
                    {
                        minRideHeight = 5;
                    }
                    // Array indexes 0 to 3 map to front left, front right, rear left and rear
                    // right, matching the ControlName each pulse is sent to. A terrain value of 0
                    // sends nothing for that wheel.
                    if (uDPTelemetryData.sTerrain[0] > 0 && uDPTelemetryData.sSuspensionRideHeight[0] >= minRideHeight)
                    {
                        // Intensity grows with ride height and speed and shrinks as sTerrain nears
                        // 50. For example, ride height 10, terrain 40 and speed 5 give 10 * (10 *
                        // 5) / 50 = 10.
                        intensity = (uint)(uDPTelemetryData.sSuspensionRideHeight[0] * ((50 - uDPTelemetryData.sTerrain[0]) * uDPTelemetryData.sSpeed) / 50);
                        sendDataToMotors(gameSettingDetailsModels.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), time, intensity, true);
                    }
                    if (uDPTelemetryData.sTerrain[1] > 0 && uDPTelemetryData.sSuspensionRideHeight[1] >= minRideHeight)
                    {
                        intensity = (uint)(uDPTelemetryData.sSuspensionRideHeight[1] * ((50 - uDPTelemetryData.sTerrain[1]) * uDPTelemetryData.sSpeed) / 50);
                        sendDataToMotors(gameSettingDetailsModels.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), time, intensity, true);
                    }
                    if (uDPTelemetryData.sTerrain[2] > 0 && uDPTelemetryData.sSuspensionRideHeight[2] >= minRideHeight)
                    {
                        intensity = (uint)(uDPTelemetryData.sSuspensionRideHeight[2] * ((50 - uDPTelemetryData.sTerrain[2]) * uDPTelemetryData.sSpeed) / 50);
                        sendDataToMotors(gameSettingDetailsModels.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), time, intensity, true);
                    }
                    if (uDPTelemetryData.sTerrain[3] > 0 && uDPTelemetryData.sSuspensionRideHeight[3] >= minRideHeight)
                    {
                        intensity = (uint)(uDPTelemetryData.sSuspensionRideHeight[3] * ((50 - uDPTelemetryData.sTerrain[3]) * uDPTelemetryData.sSpeed) / 50);
                        sendDataToMotors(gameSettingDetailsModels.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), time, intensity, true);
                    }

                }
                //suspension
                if (Database.Database.gameSettingDetails
                        .Where(x => x.Game_Setting_Id == Effects.Suspension.GetHashCode() && x.value)
                        .ToList() is List<GameSettingDetailsModel> suspensionModels
                        && suspensionModels.Count > 0 && (int)uDPTelemetryData.sSpeed > 0)
                {
                    // This uses the same previous-value scheme as the F1 motion handler. Here
                    // Current is the ride height from sSuspensionRideHeight, and it is only
                    // sampled while the truncated speed is at least 1.
                    var suspensionData = new (ushort Current, float Previous, string ControlName)[]
                    {
                        (uDPTelemetryData.sSuspensionRideHeight[0],suspensionFl, "FRONT LEFT"),
                        (uDPTelemetryData.sSuspensionRideHeight[1],suspensionFr,"FRONT RIGHT"),
                        (uDPTelemetryData.sSuspensionRideHeight[2],suspensionRl, "REAR LEFT"),
                        (uDPTelemetryData.sSuspensionRideHeight[3],suspensionRr, "REAR RIGHT")
                    };

                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        // A previous value of 0 means no reading yet, so the first moving frame
                        // only seeds the value. Values the F1 handler left in the shared fields
                        // are still compared as they are.
                        if (suspensionData[i].Previous > 0 && suspensionData[i].Current > suspensionData[i].Previous && suspensionModels.Any(x => x.ControlName.ToUpper() == suspensionData[i].ControlName))
                        {
                            // A ride height rising from 12 to 14 gives 100 * 2 = 200.
                            intensity = (uint)(100 * (suspensionData[i].Current - suspensionData[i].Previous));

                            sendDataToMotors(
                                        suspensionModels.FirstOrDefault(x => x.ControlName.ToUpper() == suspensionData[i].ControlName),
                                        time,
                                        intensity,
                                        true
                                    );
                        }

                        // The ride height is stored for every wheel on each frame that passes the
                        // gate, so the next frame compares against this one.
                        switch (suspensionData[i].ControlName)
                        {
                            case "FRONT LEFT": suspensionFl = suspensionData[i].Current; break;
                            case "FRONT RIGHT": suspensionFr = suspensionData[i].Current; break;
                            case "REAR LEFT": suspensionRl = suspensionData[i].Current; break;
                            case "REAR RIGHT": suspensionRr = suspensionData[i].Current; break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under this method's name and are not rethrown.
                Log.writeLog("telemetryDataAutoPC2PC3", ex, Log.LogLeval.ERROR, true);
            }
        }

    }
}
