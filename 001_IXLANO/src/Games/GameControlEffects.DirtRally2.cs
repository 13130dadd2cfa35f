/*
 * Turns one Dirt Rally 2 telemetry sample into motor effects. Each effect (gear shift, braking,
 * rev alert, speed, RPM, forward g-force and per-wheel suspension) is checked in turn. When an
 * effect's condition holds, the method finds its setting in Database.Database.gameSettingDetails
 * by effect id. If that setting's value flag is set, the setting goes to sendDataToMotors with a
 * duration and an intensity. The fields gear and suspensionFl/Fr/Rl/Rr keep the previous sample
 * between calls, so shift and suspension effects react to changes between consecutive samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Database;
using IXLANO.Games.DirtRally;
using IXLANO.Models.GameControl;
using static IXLANO.Common.Effects;

namespace IXLANO.Games
{
    public partial class GameControlEffects
    {
        public void telemetryDirtRally2(DirtRallyEnum.DirtRallGameData objDirtGame)
        {
            try
            {
                // Duration and intensity carry over from block to block within a call. The
                // rev-alert block sets neither, so it sends whatever earlier blocks left: 255 and
                // 16, or the braking values.
                uint Duration = 16;
                uint intensity = 255;
                GameSettingDetailsModel gameSettingDetails;

                //Gear
                if (string.IsNullOrEmpty(gear))
                {
                    // The first sample only records the gear, because there is nothing to compare
                    // it with yet.
                    gear = objDirtGame.gear.ToString();
                }
                else if (gear != objDirtGame.gear.ToString())
                {
                    gameSettingDetails = Database.Database.gameSettingDetails
                                                   .Where(x => x.Game_Setting_Id == Effects.GEAR_SHIFT.GetHashCode())
                                                   .FirstOrDefault();

                    if (gameSettingDetails != null && gameSettingDetails.value)
                    {
                        // A shift pulse lasts 60 instead of the default 16. Duration is reset
                        // right after, so later effects keep 16.
                        Duration = 60;

                        // For Gear shifting, we do not require the intensity, so we're sending 255 by default
                        sendDataToMotors(gameSettingDetails, Duration, intensity, false);
                        Duration = 16;
                    }

                    // The new gear is stored even when the setting is off, so one change fires at
                    // most one shift pulse.
                    gear = objDirtGame.gear.ToString();
                }

                //Braking
                if (objDirtGame.brakes > 0)
                {
                    Duration = 100;
                    // Brake strength scales with speed: 20 m/s gives 200. The cast drops the
                    // fraction, and later effects in this call keep Duration 100.
                    intensity = (uint)(objDirtGame.speed_ms * 10f);
                    gameSettingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.BREAK.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetails != null && gameSettingDetails.value)
                    {
                        sendDataToMotors(gameSettingDetails, Duration, intensity, true);
                    }
                }

                //RPM_MEET
                if (objDirtGame.max_rpm > 0 && objDirtGame.rpm > objDirtGame.max_rpm - 5)
                {
                    // This fires when rpm is within 5 of max_rpm. The max_rpm > 0 check skips
                    // samples that report no limit.
                    gameSettingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetails != null && gameSettingDetails.value)
                    {
                        sendDataToMotors(gameSettingDetails, Duration, intensity, false);
                    }
                }

                //SPEED
                if (objDirtGame.speed_ms > 0)
                {
                    gameSettingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.SPEED.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetails != null && gameSettingDetails.value)
                    {
                        // Metres per second times 3.6 is km/h, so 25 m/s sends 90.
                        intensity = (uint)(objDirtGame.speed_ms * 3.6);
                        sendDataToMotors(gameSettingDetails, Duration, intensity, true);
                    }
                }

                //RPM
                if (objDirtGame.rpm > 1 && objDirtGame.max_rpm > 0)
                {
                    gameSettingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();

                    if (gameSettingDetails != null && gameSettingDetails.value)
                    {
                        // The rev ratio maps onto 0–255: 3500 of 7000 rpm gives 127.5, truncated
                        // to 127.
                        intensity = (uint)(255f * objDirtGame.rpm / objDirtGame.max_rpm);
                        sendDataToMotors(gameSettingDetails, Duration, intensity, true);
                    }
                }

                //ACCELERATION_G_FOURCE
                if (objDirtGame.g_force_lon > 0)
                {
                    // Forward g maps to intensity by multiplying by 255, so 0.5 g gives 127. Only
                    // positive g (acceleration) reaches this block.
                    intensity = (uint)(objDirtGame.g_force_lon * 255f);
                    gameSettingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetails != null && gameSettingDetails.value)
                    {
                        sendDataToMotors(gameSettingDetails, Duration, intensity, true);
                    }
                }

                // Only suspension settings whose value flag is on are gathered. Each corner is
                // picked from them by ControlName below.
                List<GameSettingDetailsModel> suspentionGameSettingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.Suspension.GetHashCode()).Where(x => x.value).ToList();

                // The int cast drops the fraction, so any speed below 1 m/s skips suspension, and
                // the previous readings are not updated then.
                if (suspentionGameSettingDetails.Count > 0 && (int)objDirtGame.speed_ms > 0)
                {
                    var suspensionData = new[] {
                    (Current: objDirtGame.susp_fl, Previous: suspensionFl, ControlName: "FRONT LEFT"),
                    (Current: objDirtGame.susp_fr, Previous: suspensionFr, ControlName: "FRONT RIGHT"),
                    (Current: objDirtGame.susp_rl, Previous: suspensionRl, ControlName: "REAR LEFT"),
                    (Current: objDirtGame.susp_rr, Previous: suspensionRr, ControlName: "REAR RIGHT")
                    };

                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        // ToUpper makes the name match case-insensitive against the fixed corner
                        // labels.
                        GameSettingDetailsModel suspensionSetting = suspentionGameSettingDetails.Where(x => x.ControlName.ToUpper() == suspensionData[i].ControlName).FirstOrDefault();

                        // Only a rise in travel fires a bump, and both readings must be positive,
                        // so a corner's first sample never fires.
                        if (suspensionData[i].Previous > 0 && suspensionData[i].Current > 0 &&
                            suspensionData[i].Current > suspensionData[i].Previous && suspensionSetting != null && suspensionSetting.value)
                        {
                            // Bump strength is 50 times the rise, so going from 1.0 to 3.0 gives
                            // 100.
                            intensity = (uint)(50f * (suspensionData[i].Current - suspensionData[i].Previous));
                            sendDataToMotors(suspensionSetting, Duration, intensity, true);
                        }

                        // The tuples hold copies of the fields, so each corner's reading is
                        // written back here. This happens whether or not the effect fired, so the
                        // next sample compares against this one.
                        switch (suspensionData[i].ControlName)
                        {
                            case "FRONT LEFT":
                                suspensionFl = suspensionData[i].Current;
                                break;
                            case "FRONT RIGHT":
                                suspensionFr = suspensionData[i].Current;
                                break;
                            case "REAR LEFT":
                                suspensionRl = suspensionData[i].Current;
                                break;
                            case "REAR RIGHT":
                                suspensionRr = suspensionData[i].Current;
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends this sample's processing after being logged. The next call
                // starts afresh with whatever state was already saved.
                Log.writeLog($"telemetryDirtRally2", e, Log.LogLeval.ERROR, true);
            }
        }
    }
}
