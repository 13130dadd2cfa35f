/*
 * Turns Forza telemetry packets into motor commands. Each handler reads one DataPacket and works
 * out an intensity code per effect, with a time code of 16, or 60 for gear shifts. It looks up
 * that effect's row in Database.gameSettingDetails and calls sendDataToMotors only when a row is
 * found and switched on. Both handlers run the same order of blocks: speed, brake, gear shift, RPM
 * alert, RPM, Z acceleration, suspension per corner, then rumble per corner. They share the gear
 * field and the static suspension fields, so gear-shift and suspension effects react to the change
 * since the previous packet, whichever handler saw it.
 */
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Database;
using IXLANO.Games.Forza;
using IXLANO.Models.GameControl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXLANO.Games
{
    public partial class GameControlEffects
    {
        private float tractionLoss = 0;

        private int _lastWantedLevel = 0;
        private int _wantedBurstRemaining = 0;
        private long _wantedNextPulseMs = 0;
        private long _nextSwimMs  = 0;
        private long _nextUnderMs = 0;

        private static bool movementPulseActive = false;
        private static float lastX = 0;
        private static float lastZ = 0;
        double distanceFall = 0;
        private static bool sneakingPulseActive = false;
        private static bool sprintingPulseActive = false;

        double previousSpeed = 0;
        public int incidentCount = 0;
        private float landingGear = 0;
        private float flaps = 0;
        private float lflaps = 0;
        private float rflaps = 0;
        private float rSpoilers = 0;
        private float lSpoilers = 0;
        private float previousAmmoCount = 0;
        private float previousDamage = 0;

        private int ejectionPulseCount = 0;
        private static double previousRoundedSpeed;
        public static float speedF1 = 0;
        public static float throttle = 0;
        public static byte il2IndicatorCount = 0;
        /// <summary>
        /// Static, so one previous suspension travel per corner is shared by every instance and by
        /// both Forza handlers. The suspension loop compares each packet against these values and
        /// then overwrites them.
        /// </summary>
        public static float suspensionFl = 0;
        public static float suspensionFr = 0;
        public static float suspensionRl = 0;
        public static float suspensionRr = 0;
        public static float wheelFl = 0;
        public static float wheelFr = 0;
        public static float wheelRl = 0;
        public static float wheelRr = 0;
        public static float previousAcc = 0;
        public static float previousRateOFChange = 0;

        int wtAfterBurnerCounter = 0;

        public int currentGameId = 0;
        private static float indicatedAirSpeedRefined = 0;
        private static float indicatedAirSpeedReal = 0;
        private static float numberOfEngines = 0;
        float spoilers = 0;

        float lastLandingGear = 0;
        public static double maxRpm = 0;
        int counter = 0;

        private int? previousGear = null;

        private int isInVehicle = 0;

        /// <summary>
        /// Handles one Forza 7 packet per call. Each effect block is independent: it sets the two
        /// local codes, finds its setting row and sends, so a disabled effect does not stop the
        /// ones after it.
        /// </summary>
        public void telemetryDataForza7(Games.Forza.DataPacket dataPacket)
        {
            try
            {
                // 16 is the time code every effect uses except the gear shift. The intensity
                // starts at 255, but every block that sends replaces it first.
                uint actuatorTimeCode = 16;
                uint actuatorIntesityCode = 255;

                // On the first packet gear is empty, so it is seeded with the current gear. The
                // shift check below then sees no change, and no shift pulse fires at start-up.
                if (string.IsNullOrEmpty(gear))
                {
                    gear = dataPacket.Gear.ToString();
                }

                GameSettingDetailsModel gameSettingDetailsModel;
                // Normatização da velocidade
                if (dataPacket.Speed > 1)
                {
                    // Speed scaled and rounded by Convert.ToInt32, then cast to uint; for example
                    // Speed 20 gives 20 × 3.60934 = 72.19, which rounds to 72.
                    actuatorIntesityCode = (uint)Convert.ToInt32(dataPacket.Speed * 3.609340000);
                    

                    // Takes the first row whose Game_Setting_Id equals the hash code of
                    // Effects.SPEED. If none matches the result is null, and the null check below
                    // skips sending.
                    gameSettingDetailsModel = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.SPEED.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        // The last argument is true for the continuous effects; only the
                        // gear-shift and RPM-alert pulses pass false.
                        sendDataToMotors(gameSettingDetailsModel, actuatorTimeCode, actuatorIntesityCode, true);

                    }

                }

                // Freio
                if (dataPacket.Speed > 1 && dataPacket.Brake != 0)
                {
                    // The raw Brake value is the intensity with no scaling, and it is sent only
                    // above speed 1 and when Brake is non-zero.
                    actuatorIntesityCode = dataPacket.Brake;

                    gameSettingDetailsModel = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.BREAK.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        sendDataToMotors(gameSettingDetailsModel, actuatorTimeCode, actuatorIntesityCode, true);
                    }

                }

                // Compares the gear as text with the gear stored from the previous packet. Any
                // change fires, whether up, down, or to a gear value such as 0.
                if (gear != dataPacket.Gear.ToString())
                {
                    gameSettingDetailsModel = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        // A longer pulse (60) at full intensity. The time code goes back to 16
                        // straight after, so the RPM alert and the blocks below still send with
                        // 16.
                        actuatorTimeCode = 60;
                        actuatorIntesityCode = 255;
                        sendDataToMotors(gameSettingDetailsModel, actuatorTimeCode, actuatorIntesityCode, false);
                        actuatorTimeCode = 16;
                    }

                    // Stored even when the gear-shift setting is missing or off, so switching it
                    // on later does not fire for a change that happened earlier.
                    gear = dataPacket.Gear.ToString();

                }


                // RPM ALERT
                if (dataPacket.Speed > 1 && dataPacket.CurrentEngineRpm > dataPacket.EngineMaxRpm - dataPacket.EngineIdleRpm)
                {

                    // Fires when RPM is within one idle span of the maximum. For example, max 8000
                    // and idle 800 give a threshold of 7200, so 7500 RPM triggers the 255 pulse.
                    gameSettingDetailsModel = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        actuatorIntesityCode = 255;

                        sendDataToMotors(gameSettingDetailsModel, actuatorTimeCode, actuatorIntesityCode, false);
                    }

                }

                // RPM
                if (dataPacket.CurrentEngineRpm > 1 && dataPacket.EngineMaxRpm > 0)
                {
                    // Not gated on speed, unlike the blocks above, so revving while standing still
                    // still drives this effect; EngineMaxRpm > 0 keeps the division below defined.
                    gameSettingDetailsModel = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        // RPM as a share of the maximum on a 0–255 scale, truncated by the cast;
                        // for example 4000 of 8000 gives 127.5, sent as 127.
                        actuatorIntesityCode = (uint)(255f * dataPacket.CurrentEngineRpm / dataPacket.EngineMaxRpm);

                        actuatorTimeCode = 16;

                        sendDataToMotors(gameSettingDetailsModel, actuatorTimeCode, actuatorIntesityCode, true);
                    }

                }

                // Aceleração eixo Z
                if (dataPacket.Speed > 1 && dataPacket.AccelerationZ > 1.5)
                {
                    // Only forward Z values above 1.5 reach here, so negative Z never sends; for
                    // example 3.0 gives 3.0 × 30 = 90.
                    actuatorIntesityCode = (uint)(dataPacket.AccelerationZ * 30f);

                    gameSettingDetailsModel = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        sendDataToMotors(gameSettingDetailsModel, actuatorTimeCode, actuatorIntesityCode, true);
                    }

                }

               

                // Only suspension rows the user has switched on are loaded, and the loop below
                // finds each corner's row by its control name.
                var suspensionConfig = IXLANO.Database.Database.gameSettingDetails
                    .Where(x => x.Game_Setting_Id == Effects.Suspension.GetHashCode() && x.value)
                    .ToList();

                // Convert.ToInt32 rounds the speed, so values of 0.5 and below count as 0 (0.5
                // rounds to even). While that holds, nothing is sent and the stored previous
                // travel is not updated either.
                if (suspensionConfig.Count > 0 && System.Convert.ToInt32(dataPacket.Speed) > 0)
                {
                    // Previous is copied from the static fields when the array is built.
                    // Anonymous-type properties are read-only, so the new values are written back
                    // through the switch below.
                    var suspensionData = new[]
                    {
                        new { Current = dataPacket.NormalizedSuspensionTravelFrontLeft, Previous = suspensionFl, ControlName = "FRONT LEFT" },
                        new { Current = dataPacket.NormalizedSuspensionTravelFrontRight, Previous = suspensionFr, ControlName = "FRONT RIGHT" },
                        new { Current = dataPacket.NormalizedSuspensionTravelRearLeft, Previous = suspensionRl, ControlName = "REAR LEFT" },
                        new { Current = dataPacket.NormalizedSuspensionTravelRearRight, Previous = suspensionRr, ControlName = "REAR RIGHT" }
                    };

                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        // Only an increase over the previous packet sends. For example, travel
                        // rising from 0.40 to 0.42 gives 1000 × 0.02 = 20; a fall or no change
                        // sends nothing.
                        if (suspensionData[i].Current > suspensionData[i].Previous)
                        {
                            actuatorIntesityCode = (uint)(1000f * (suspensionData[i].Current - suspensionData[i].Previous));
                            // The row is found by upper-cased ControlName against the corner
                            // label. A corner with no enabled row gets null here, and that null is
                            // what reaches sendDataToMotors.
                            sendDataToMotors(suspensionConfig.FirstOrDefault(x => x.ControlName.ToUpper() == suspensionData[i].ControlName), actuatorTimeCode, actuatorIntesityCode, true);
                        }

                        // Runs for every corner, rising or not, so the next delta is always
                        // measured from this packet rather than from the last peak.
                        switch (suspensionData[i].ControlName)
                        {
                            case "FRONT LEFT": suspensionFl = suspensionData[i].Current; break;
                            case "FRONT RIGHT": suspensionFr = suspensionData[i].Current; break;
                            case "REAR LEFT": suspensionRl = suspensionData[i].Current; break;
                            case "REAR RIGHT": suspensionRr = suspensionData[i].Current; break;
                        }
                    }
                }

                // Only enabled rumble rows are kept, and each block below plays only when its
                // corner has a row, found by control name.
                List<GameSettingDetailsModel> rumbleConfig = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ROAD_RUMBLE.GetHashCode()).ToList().Where(x => x.value).ToList();

                // The same rounded-speed gate as the suspension block. The null test always passes
                // because ToList never returns null.
                if (rumbleConfig != null && rumbleConfig.Count > 0 && System.Convert.ToInt32(dataPacket.Speed) > 0)
                {
                    // Detalhes do painel da suspensão frontal esquerda (Front left panel suspension details)
                    if (rumbleConfig.Any(x => x.ControlName.ToUpper() == "FRONT LEFT"))
                    {
                        // Plays if either the surface rumble value or the rumble-strip value for
                        // this wheel is above zero.
                        if (dataPacket.SurfaceRumbleFrontLeft > 0 || dataPacket.WheelOnRumbleStripFrontLeft > 0)
                        {
                            // Intensity grows with both speed and suspension travel, truncated by
                            // the cast; for example Speed 30 and travel 0.5 give 5 × 30 × 0.5 =
                            // 75.
                            actuatorIntesityCode = (uint)((5 * dataPacket.Speed) * dataPacket.NormalizedSuspensionTravelFrontLeft);
                            sendDataToMotors(rumbleConfig.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), actuatorTimeCode, actuatorIntesityCode, true);

                        }
                    }

                    // Detalhes do painel da suspensão frontal direita (Front right panel suspension details)
                    if (rumbleConfig.Any(x => x.ControlName.ToUpper() == "FRONT RIGHT"))
                    {
                        // The same rule for the front-right wheel, using its own rumble inputs and
                        // travel.
                        if (dataPacket.SurfaceRumbleFrontRight > 0 || dataPacket.WheelOnRumbleStripFrontRight > 0)
                        {
                            actuatorIntesityCode = (uint)((5 * dataPacket.Speed) * dataPacket.NormalizedSuspensionTravelFrontRight);
                            sendDataToMotors(rumbleConfig.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), actuatorTimeCode, actuatorIntesityCode, true);

                        }
                    }

                    // Detalhes do painel da suspensão traseira esquerda (Rear left panel suspension details)
                    if (rumbleConfig.Any(x => x.ControlName.ToUpper() == "REAR LEFT"))
                    {
                        // The same rule for the rear-left wheel; its row is found again by name
                        // after the Any check confirms it exists.
                        if (dataPacket.SurfaceRumbleRearLeft > 0 || dataPacket.WheelOnRumbleStripRearLeft > 0)
                        {
                            actuatorIntesityCode = (uint)((5 * dataPacket.Speed) * dataPacket.NormalizedSuspensionTravelRearLeft);
                            sendDataToMotors(rumbleConfig.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), actuatorTimeCode, actuatorIntesityCode, true);
                        }
                    }

                    // Detalhes do painel da suspensão traseira direita (Rear right panel suspension details)
                    if (rumbleConfig.Any(x => x.ControlName.ToUpper() == "REAR RIGHT"))
                    {
                        // The same rule for the rear-right wheel, last of the four, so it sends
                        // after the others within the same packet.
                        if (dataPacket.SurfaceRumbleRearRight > 0 || dataPacket.WheelOnRumbleStripRearRight > 0)
                        {
                            actuatorIntesityCode = (uint)((5 * dataPacket.Speed) * dataPacket.NormalizedSuspensionTravelRearRight);
                            sendDataToMotors(rumbleConfig.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), actuatorTimeCode, actuatorIntesityCode, true);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception ends this packet's remaining effects and is logged at ERROR under
                // this handler's name. State already written in this call, such as gear or earlier
                // suspension corners, keeps its new value.
                Api.Log.writeLog("telemetryDataForza7", ex, Api.Log.LogLeval.ERROR, true);
            }

        }

        /// <summary>
        /// Handles one Forza 5 packet per call with the same effect blocks and formulas as
        /// telemetryDataForza7. It reads and writes the same gear and static suspension state, so
        /// the previous-value comparisons carry over between the two handlers.
        /// </summary>
        public void telemetryDataForza5(Games.Forza.DataPacket dataPacket)
        {
            try
            {
                uint actuatorTimeCode = 16;
                uint actuatorIntesityCode = 255;

                // The first packet seeds the stored gear here, so no shift pulse fires on
                // start-up.
                if (string.IsNullOrEmpty(gear))
                {
                    gear = dataPacket.Gear.ToString();
                }

                GameSettingDetailsModel gameSettingDetailsModel;
                // Normatização da velocidade
                if (dataPacket.Speed > 1)
                {
                    // The same speed scaling: for example Speed 10 gives 36.09, which is sent as
                    // 36.
                    actuatorIntesityCode = (uint)Convert.ToInt32(dataPacket.Speed * 3.609340000);


                    gameSettingDetailsModel = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.SPEED.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        sendDataToMotors(gameSettingDetailsModel, actuatorTimeCode, actuatorIntesityCode, true);

                    }

                }

                // Freio
                if (dataPacket.Speed > 1 && dataPacket.Brake != 0)
                {
                    actuatorIntesityCode = dataPacket.Brake;

                    gameSettingDetailsModel = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.BREAK.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        sendDataToMotors(gameSettingDetailsModel, actuatorTimeCode, actuatorIntesityCode, true);
                    }

                }

                // A gear change since the last packet, compared as text, triggers the 60/255 pulse
                // below when that setting is on.
                if (gear != dataPacket.Gear.ToString())
                {
                    gameSettingDetailsModel = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        actuatorTimeCode = 60;
                        actuatorIntesityCode = 255;
                        sendDataToMotors(gameSettingDetailsModel, actuatorTimeCode, actuatorIntesityCode, false);
                        actuatorTimeCode = 16;
                    }

                    // Updated whether or not the shift pulse was sent, so the next packet compares
                    // against this gear.
                    gear = dataPacket.Gear.ToString();

                }


                // RPM ALERT
                if (dataPacket.Speed > 1 && dataPacket.CurrentEngineRpm > dataPacket.EngineMaxRpm - dataPacket.EngineIdleRpm)
                {

                    // RPM alert threshold is max minus idle; for example 7000 max and 1000 idle
                    // fire above 6000 RPM.
                    gameSettingDetailsModel = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        actuatorIntesityCode = 255;

                        sendDataToMotors(gameSettingDetailsModel, actuatorTimeCode, actuatorIntesityCode, false);
                    }

                }

                // RPM
                if (dataPacket.CurrentEngineRpm > 1 && dataPacket.EngineMaxRpm > 0)
                {
                    gameSettingDetailsModel = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        // For example 6000 of 7500 RPM gives 204 on the 0–255 scale.
                        actuatorIntesityCode = (uint)(255f * dataPacket.CurrentEngineRpm / dataPacket.EngineMaxRpm);

                        actuatorTimeCode = 16;

                        sendDataToMotors(gameSettingDetailsModel, actuatorTimeCode, actuatorIntesityCode, true);
                    }

                }

                // Aceleração eixo Z
                if (dataPacket.Speed > 1 && dataPacket.AccelerationZ > 1.5)
                {
                    // Only forward Z above 1.5; for example 2.0 gives 60.
                    actuatorIntesityCode = (uint)(dataPacket.AccelerationZ * 30f);

                    gameSettingDetailsModel = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        sendDataToMotors(gameSettingDetailsModel, actuatorTimeCode, actuatorIntesityCode, true);
                    }

                }

               

                // Only suspension rows the user has switched on are loaded, and the loop below
                // finds each corner's row by its control name.
                var suspensionConfig = IXLANO.Database.Database.gameSettingDetails
                    .Where(x => x.Game_Setting_Id == Effects.Suspension.GetHashCode() && x.value)
                    .ToList();

                // Needs at least one enabled suspension row and a rounded speed above 0; otherwise
                // the stored travel values stay untouched.
                if (suspensionConfig.Count > 0 && System.Convert.ToInt32(dataPacket.Speed) > 0)
                {
                    var suspensionData = new[]
                    {
                        new { Current = dataPacket.NormalizedSuspensionTravelFrontLeft, Previous = suspensionFl, ControlName = "FRONT LEFT" },
                        new { Current = dataPacket.NormalizedSuspensionTravelFrontRight, Previous = suspensionFr, ControlName = "FRONT RIGHT" },
                        new { Current = dataPacket.NormalizedSuspensionTravelRearLeft, Previous = suspensionRl, ControlName = "REAR LEFT" },
                        new { Current = dataPacket.NormalizedSuspensionTravelRearRight, Previous = suspensionRr, ControlName = "REAR RIGHT" }
                    };

                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        if (suspensionData[i].Current > suspensionData[i].Previous)
                        {
                            // The jump in travel times 1000; for example 0.30 to 0.35 gives 50.
                            actuatorIntesityCode = (uint)(1000f * (suspensionData[i].Current - suspensionData[i].Previous));
                            sendDataToMotors(suspensionConfig.FirstOrDefault(x => x.ControlName.ToUpper() == suspensionData[i].ControlName), actuatorTimeCode, actuatorIntesityCode, true);
                        }

                        switch (suspensionData[i].ControlName)
                        {
                            // Each corner's current travel becomes the baseline for the next
                            // packet, rising or not.
                            case "FRONT LEFT": suspensionFl = suspensionData[i].Current; break;
                            case "FRONT RIGHT": suspensionFr = suspensionData[i].Current; break;
                            case "REAR LEFT": suspensionRl = suspensionData[i].Current; break;
                            case "REAR RIGHT": suspensionRr = suspensionData[i].Current; break;
                        }
                    }
                }

                // Only enabled rumble rows are kept, and each block below plays only when its
                // corner has a row, found by control name.
                List<GameSettingDetailsModel> rumbleConfig = IXLANO.Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ROAD_RUMBLE.GetHashCode()).ToList().Where(x => x.value).ToList();

                // Rumble plays only with an enabled corner row and a rounded speed above 0.
                if (rumbleConfig != null && rumbleConfig.Count > 0 && System.Convert.ToInt32(dataPacket.Speed) > 0)
                {
                    // Detalhes do painel da suspensão frontal esquerda (Front left panel suspension details)
                    if (rumbleConfig.Any(x => x.ControlName.ToUpper() == "FRONT LEFT"))
                    {
                        if (dataPacket.SurfaceRumbleFrontLeft > 0 || dataPacket.WheelOnRumbleStripFrontLeft > 0)
                        {
                            // For example Speed 40 and travel 0.25 give 5 × 40 × 0.25 = 50.
                            actuatorIntesityCode = (uint)((5 * dataPacket.Speed) * dataPacket.NormalizedSuspensionTravelFrontLeft);
                            sendDataToMotors(rumbleConfig.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), actuatorTimeCode, actuatorIntesityCode, true);

                        }
                    }

                    // Detalhes do painel da suspensão frontal direita (Front right panel suspension details)
                    if (rumbleConfig.Any(x => x.ControlName.ToUpper() == "FRONT RIGHT"))
                    {
                        if (dataPacket.SurfaceRumbleFrontRight > 0 || dataPacket.WheelOnRumbleStripFrontRight > 0)
                        {
                            actuatorIntesityCode = (uint)((5 * dataPacket.Speed) * dataPacket.NormalizedSuspensionTravelFrontRight);
                            sendDataToMotors(rumbleConfig.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), actuatorTimeCode, actuatorIntesityCode, true);

                        }
                    }

                    // Detalhes do painel da suspensão traseira esquerda (Rear left panel suspension details)
                    if (rumbleConfig.Any(x => x.ControlName.ToUpper() == "REAR LEFT"))
                    {
                        if (dataPacket.SurfaceRumbleRearLeft > 0 || dataPacket.WheelOnRumbleStripRearLeft > 0)
                        {
                            actuatorIntesityCode = (uint)((5 * dataPacket.Speed) * dataPacket.NormalizedSuspensionTravelRearLeft);
                            sendDataToMotors(rumbleConfig.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), actuatorTimeCode, actuatorIntesityCode, true);
                        }
                    }

                    // Detalhes do painel da suspensão traseira direita (Rear right panel suspension details)
                    if (rumbleConfig.Any(x => x.ControlName.ToUpper() == "REAR RIGHT"))
                    {
                        if (dataPacket.SurfaceRumbleRearRight > 0 || dataPacket.WheelOnRumbleStripRearRight > 0)
                        {
                            actuatorIntesityCode = (uint)((5 * dataPacket.Speed) * dataPacket.NormalizedSuspensionTravelRearRight);
                            sendDataToMotors(rumbleConfig.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), actuatorTimeCode, actuatorIntesityCode, true);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception skips the rest of this packet and is logged at ERROR under the
                // Forza 5 handler's name.
                Api.Log.writeLog("telemetryDataForza5", ex, Api.Log.LogLeval.ERROR, true);
            }

        }
    }
}
