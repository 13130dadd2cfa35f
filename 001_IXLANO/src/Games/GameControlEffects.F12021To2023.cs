/*
 * Turns F1 car-telemetry and motion packets into motor vibration commands. Each handler drops
 * packets of the wrong type, reads the player's car entry, and, for every effect enabled in
 * Database.Database.gameSettingDetails, works out an intensity and calls sendDataToMotors, mostly
 * with duration 16. The 2021/2022 and 2023 car-telemetry handlers run the same effects on
 * different packet types. They store gear, speedF1, throttle and maxRpm in shared class fields.
 * The 2023 motion handlers read speedF1 and throttle from those fields, and the suspension handler
 * keeps the last positions to measure movement between packets. Every handler logs its exceptions
 * without rethrowing them.
 */
using Codemasters.F1_2021;
using IXLANO.Common;
using IXLANO.Database;
using IXLANO.Models.GameControl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXLANO.Games
{
    public partial class GameControlEffects
    {
        /// <summary>
        /// Handles one 2021/2022 car-telemetry packet. Effects are checked in a fixed order: gear
        /// shift, speed, RPM, brake, rev-light alert, then road rumble. Each enabled effect sends
        /// its own command, so one packet can produce several sends.
        /// </summary>
        public void carTelemetryData20212022(TelemetryPacket packet)
        {
            try
            {
                // Other packet types are dropped before any shared field is touched.
                if (packet.PacketType != PacketType.CarTelemetry)
                {                    
                    return;
                }

                // Starting values for the commands below. Most effects overwrite both before
                // sending.
                uint duration = 16;
                uint intensity = 255;

                // On the first packet gear is seeded from the car, so the shift check below sees
                // no change and no gear-shift pulse fires at startup.
                if (string.IsNullOrEmpty(gear))
                {
                    gear = packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString();
                }

                // The 2023 motion handlers read speedF1 and throttle from these fields.
                speedF1 = packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph;
                throttle = packet.FieldTelemetryData[packet.PlayerCarIndex].Throttle;

                // maxRpm starts at 10000 when unset, so the RPM ratio below has a nonzero divisor
                // before any higher RPM has been seen.
                if (maxRpm == 0)
                {
                    maxRpm = 10000;
                }

                // Gear is compared as text, so any change, up or down, counts as a shift.
                if (gear != packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString())
                {
                    // Each effect takes the first setting row with its Game_Setting_Id. It acts
                    // only if that row exists and its value flag is true.
                    var gameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.GEAR_SHIFT).FirstOrDefault();

                    if (gameSettingDetail != null && gameSettingDetail.value)
                    {
                        intensity = 255;
                        // A gear change is sent with duration 60 and a false final flag, unlike
                        // the continuous effects, which use 16 and true.
                        duration = 60;

                        sendDataToMotors(gameSettingDetail, duration, intensity, false);
                        // Duration goes back to 16 because the RPM effect below reuses the
                        // current duration without setting it. Without this reset, a shift below
                        // 1 kph would send RPM with duration 60.
                        duration = 16;
                    }

                    // The new gear is recorded even when the gear-shift effect is off, so turning
                    // the effect on later does not fire against a stale gear.
                    gear = packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString();
                }

                // Speed effect, gated in kph but scaled from mph. For example, 100 mph gives
                // intensity 135, and about 189 mph gives 255.
                if (packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph > 1)
                {
                    intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedMph * 1.35f);
                    duration = 16;

                    var gameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.SPEED).FirstOrDefault();

                    if (gameSettingDetail != null && gameSettingDetail.value)
                    {
                        sendDataToMotors(gameSettingDetail, duration, intensity, true);
                    }
                }

                // RPM effect. maxRpm is raised to the highest RPM seen before the division, so the
                // ratio never exceeds 1 and intensity stays within 0 to 255. For example, 8000 rpm
                // against the 10000 default gives 204. In this file maxRpm is only ever raised, so
                // after the car has reached 12000, the same 8000 rpm gives 170.
                if (packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm > 1 && maxRpm > 0)
                {
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm > maxRpm)
                    {
                        maxRpm = packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm;
                    }
                    var gameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.RPMS).FirstOrDefault();

                    if (gameSettingDetail != null && gameSettingDetail.value)
                    {
                        intensity = (uint)(255 * packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm / maxRpm);

                        sendDataToMotors(gameSettingDetail, duration, intensity, true);
                    }
                }

                // Brake effect, which fires only while braking and moving. A Brake value of 0.5
                // gives 127, because the uint cast truncates 127.5.
                if (packet.FieldTelemetryData[packet.PlayerCarIndex].Brake > 0 && packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph > 0)
                {
                    var gameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.BREAK).FirstOrDefault();

                    if (gameSettingDetail != null && gameSettingDetail.value)
                    {
                        intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].Brake * 255);
                        duration = 16;

                        sendDataToMotors(gameSettingDetail, duration, intensity, true);
                    }
                }

                // Rev-light alert, which fires only above 97 percent. A value of 98 gives 171, and
                // 100 gives 175.
                if (packet.FieldTelemetryData[packet.PlayerCarIndex].RevLightsPercentage > 97)
                {
                    var gameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.RPM_ALERT).FirstOrDefault();

                    if (gameSettingDetail != null && gameSettingDetail.value)
                    {
                        duration = 16;
                        intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].RevLightsPercentage * 1.75);

                        sendDataToMotors(gameSettingDetail, duration, intensity, true);
                    }
                }

                // Road rumble can have several enabled rows, each matched to a wheel by
                // ControlName. Rows whose value is false are filtered out here.
                List<GameSettingDetailsModel> gameSettingDetailsRoadRumble = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.ROAD_RUMBLE).ToList().Where(x => x.value).ToList();

                // When no rumble row is enabled, the whole block is skipped, including the surface
                // checks.
                if (gameSettingDetailsRoadRumble != null && gameSettingDetailsRoadRumble.Count > 0)
                {
                    // Rumble strength follows speed the same way as the speed effect, so every
                    // triggered wheel gets the same intensity.
                    intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedMph * 1.35f);
                    duration = 16;

                    // Only grass, rumble strips and gravel trigger a wheel. Each wheel is checked
                    // on its own, so up to four rumble commands can go out for one packet.
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == SurfaceType.Grass ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == SurfaceType.RumbleStrip ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == SurfaceType.Gravel)
                    {
                        // ControlName is upper-cased before comparing, so the match ignores case.
                        // If no enabled row has this name, FirstOrDefault yields null, and that
                        // null is what is passed to sendDataToMotors.
                        sendDataToMotors(gameSettingDetailsRoadRumble.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), duration, intensity, true);
                    }

                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == SurfaceType.Grass ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == SurfaceType.RumbleStrip ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == SurfaceType.Gravel)
                    {
                        sendDataToMotors(gameSettingDetailsRoadRumble.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), duration, intensity, true);
                    }

                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == SurfaceType.Grass ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == SurfaceType.RumbleStrip ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == SurfaceType.Gravel)
                    {
                        sendDataToMotors(gameSettingDetailsRoadRumble.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), duration, intensity, true);
                    }

                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == SurfaceType.Grass ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == SurfaceType.RumbleStrip ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == SurfaceType.Gravel)
                    {
                        sendDataToMotors(gameSettingDetailsRoadRumble.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), duration, intensity, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as PlayerCarIndex falling outside FieldTelemetryData, is
                // logged under the method name and not rethrown. Commands already sent for this
                // packet stay sent.
                Api.Log.writeLog("carTelemetryData20212022", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Handles 2023 MotionEx packets. The suspension effect is driven by how far each corner's
        /// position rose since the previous packet handled here.
        /// </summary>
        public void motionExtraTelemetryDataF12023(F1_2023.MotionEx packet)
        {
            try
            {
                if (packet.PacketType != F1_2023.PacketType.MotionEx)
                {
                    return;
                }

                uint duration = 16;
                uint intensity = 255;

                // Enabled suspension rows, each matched to a corner by ControlName as in road
                // rumble.
                List<GameSettingDetailsModel> gameSettingDetailsSuspension = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.Suspension).ToList().Where(x => x.value).ToList();

                // speedF1 comes from the last car-telemetry packet. While it is 1 kph or less,
                // this block is skipped and the stored positions are not updated. The first packet
                // after the car moves again is therefore compared with positions from before it
                // stopped.
                if (gameSettingDetailsSuspension != null && gameSettingDetailsSuspension.Count > 0 && speedF1 > 1)
                {
                    // A corner vibrates only when both the new and the stored position are
                    // positive and the position has risen. For example, 10.0 then 10.5 gives (0.5
                    // * 100) = 50. A drop, or a stored value of zero or below, sends nothing for
                    // that corner.
                    if (packet.SuspensionPosition.FrontLeft > 0 && suspensionFl > 0 && packet.SuspensionPosition.FrontLeft > suspensionFl)
                    {
                        intensity = (uint)((packet.SuspensionPosition.FrontLeft - suspensionFl) * 100);

                        sendDataToMotors(gameSettingDetailsSuspension.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), duration, intensity, true);
                    }

                    if (packet.SuspensionPosition.FrontRight > 0 && suspensionFr > 0 && packet.SuspensionPosition.FrontRight > suspensionFr)
                    {
                        intensity = (uint)((packet.SuspensionPosition.FrontRight - suspensionFr) * 100);

                        sendDataToMotors(gameSettingDetailsSuspension.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), duration, intensity, true);
                    }

                    if (packet.SuspensionPosition.RearLeft > 0 && suspensionRl > 0 && packet.SuspensionPosition.RearLeft > suspensionRl)
                    {
                        intensity = (uint)((packet.SuspensionPosition.RearLeft - suspensionRl) * 100);

                        sendDataToMotors(gameSettingDetailsSuspension.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), duration, intensity, true);
                    }

                    if (packet.SuspensionPosition.RearRight > 0 && suspensionRr > 0 && packet.SuspensionPosition.RearRight > suspensionRr)
                    {
                        intensity = (uint)((packet.SuspensionPosition.RearRight - suspensionRr) * 100);

                        sendDataToMotors(gameSettingDetailsSuspension.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), duration, intensity, true);
                    }

                    // The current positions become the baseline for the next packet. They are
                    // stored for all four corners, even those that sent nothing, so each
                    // difference covers exactly one step.
                    suspensionFl = packet.SuspensionPosition.FrontLeft;
                    suspensionFr = packet.SuspensionPosition.FrontRight;
                    suspensionRl = packet.SuspensionPosition.RearLeft;
                    suspensionRr = packet.SuspensionPosition.RearRight;
                }                
            }
            catch (Exception ex)
            {
                // Logged under this method's name and not rethrown, like the other handlers.
                Api.Log.writeLog("motionExtraTelemetryDataF12023", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Acceleration effect for 2023 Motion packets. It combines this packet's longitudinal
        /// g-force with the throttle stored by the last car-telemetry packet.
        /// </summary>
        public void carMotionTelemetryDataF12023(F1_2023.MotionPacket packet)
        {
            try
            {
                if (packet.PacketType != F1_2023.PacketType.Motion)
                {
                    return;
                }

                uint duration = 16;
                uint intensity = 255;

                // Only positive longitudinal g with the throttle open counts. For example, 0.8 g
                // at throttle 1.0 gives 204, and at throttle 0.5 gives 102. Zero or negative g
                // sends nothing.
                if (throttle > 0 && packet.FieldMotionData[packet.PlayerCarIndex].gForceLongitudinal > 0)
                {
                    intensity = (uint)(packet.FieldMotionData[packet.PlayerCarIndex].gForceLongitudinal * 255 * throttle);
                    duration = 16;

                    // The setting is checked after the intensity is computed, so the calculation
                    // runs even when the effect is disabled.
                    var gameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.ACCELERATION_G_FOURCE).FirstOrDefault();

                    if (gameSettingDetail != null && gameSettingDetail.value)
                    {
                        sendDataToMotors(gameSettingDetail, duration, intensity, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("carMotionTelemetryDataF12023", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Runs the same effects as carTelemetryData20212022 on 2023 telemetry packets, using the
        /// F1_2023 enums. A change to one effect needs the same change in the other handler to keep
        /// both games alike.
        /// </summary>
        public void carTelemetryF12023(F1_2023.TelemetryPacket packet)
        {
            try
            {
                if (packet.PacketType != F1_2023.PacketType.CarTelemetry)
                {
                    return;
                }

                uint duration = 16;
                uint intensity = 255;

                // gear is the same field the 2021/2022 handler uses, so seeding and shift
                // detection continue from whichever handler ran last.
                if (string.IsNullOrEmpty(gear))
                {
                    gear = packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString();
                }

                // These values feed motionExtraTelemetryDataF12023 and
                // carMotionTelemetryDataF12023 until the next telemetry packet replaces them.
                speedF1 = packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph;
                throttle = packet.FieldTelemetryData[packet.PlayerCarIndex].Throttle;

                if (maxRpm == 0)
                {
                    maxRpm = 10000;
                }

                // As in the 2021/2022 handler, any text change in gear counts as a shift. The
                // pulse uses duration 60 and a false final flag.
                if (gear != packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString())
                {
                    var gameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.GEAR_SHIFT).FirstOrDefault();

                    if (gameSettingDetail != null && gameSettingDetail.value)
                    {
                        duration = 60;
                        intensity = 255;

                        sendDataToMotors(gameSettingDetail, duration, intensity, false);
                        // Duration goes back to 16 because the RPM effect below reuses the
                        // current duration without setting it.
                        duration = 16;
                    }

                    gear = packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString();
                }

                // Speed effect with the same scaling: 100 mph gives 135.
                if (packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph > 1)
                {
                    intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedMph * 1.35f);
                    duration = 16;

                    var gameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.SPEED).FirstOrDefault();

                    if (gameSettingDetail != null && gameSettingDetail.value)
                    {
                        sendDataToMotors(gameSettingDetail, duration, intensity, true);
                    }
                }

                // maxRpm is shared with the 2021/2022 handler, so a peak recorded there also
                // scales this RPM effect. Duration here is still 16, thanks to the reset after the
                // gear pulse.
                if (packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm > 1 && maxRpm > 0)
                {
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm > maxRpm)
                    {
                        maxRpm = packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm;
                    }
                    var gameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.RPMS).FirstOrDefault();

                    if (gameSettingDetail != null && gameSettingDetail.value)
                    {
                        intensity = (uint)(255 * packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm / maxRpm);

                        sendDataToMotors(gameSettingDetail, duration, intensity, true);
                    }
                }

                // A Brake value of 0.25 gives 63 after truncation.
                if (packet.FieldTelemetryData[packet.PlayerCarIndex].Brake > 0 && packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph > 0)
                {
                    var gameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.BREAK).FirstOrDefault();

                    if (gameSettingDetail != null && gameSettingDetail.value)
                    {
                        intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].Brake * 255);
                        duration = 16;

                        sendDataToMotors(gameSettingDetail, duration, intensity, true);
                    }
                }

                // Fires above 97 percent. 99 gives 173.
                if (packet.FieldTelemetryData[packet.PlayerCarIndex].RevLightsPercentage > 97)
                {
                    var gameSettingDetail = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.RPM_ALERT).FirstOrDefault();

                    if (gameSettingDetail != null && gameSettingDetail.value)
                    {
                        duration = 16;
                        intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].RevLightsPercentage * 1.75);

                        sendDataToMotors(gameSettingDetail, duration, intensity, true);
                    }
                }

                // Only enabled road-rumble rows are kept. An empty list skips all four wheel
                // checks.
                List<GameSettingDetailsModel> gameSettingDetailsRoadRumble = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == (int)Effects.ROAD_RUMBLE).ToList().Where(x => x.value).ToList();

                if (gameSettingDetailsRoadRumble != null && gameSettingDetailsRoadRumble.Count > 0)
                {
                    intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedMph * 1.35f);
                    duration = 16;

                    // Surface checks use F1_2023.SurfaceType rather than the 2021 enum. The
                    // triggering surfaces are the same three.
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == F1_2023.SurfaceType.Grass ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == F1_2023.SurfaceType.RumbleStrip ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == F1_2023.SurfaceType.Gravel)
                    {
                        sendDataToMotors(gameSettingDetailsRoadRumble.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), duration, intensity, true);
                    }

                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == F1_2023.SurfaceType.Grass ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == F1_2023.SurfaceType.RumbleStrip ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == F1_2023.SurfaceType.Gravel)
                    {
                        sendDataToMotors(gameSettingDetailsRoadRumble.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), duration, intensity, true);
                    }

                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == F1_2023.SurfaceType.Grass ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == F1_2023.SurfaceType.RumbleStrip ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == F1_2023.SurfaceType.Gravel)
                    {
                        sendDataToMotors(gameSettingDetailsRoadRumble.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), duration, intensity, true);
                    }

                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == F1_2023.SurfaceType.Grass ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == F1_2023.SurfaceType.RumbleStrip ||
                        packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == F1_2023.SurfaceType.Gravel)
                    {
                        sendDataToMotors(gameSettingDetailsRoadRumble.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), duration, intensity, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and not rethrown. Effects sent
                // earlier in the packet are not undone.
                Api.Log.writeLog("carTelemetryF12023", ex, Api.Log.LogLeval.ERROR, true);
            }
        }
    }
}
