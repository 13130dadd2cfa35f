/*
 * Turns each telemetry packet from a rally game or from War Thunder into motor pulses by running a
 * fixed sequence of effect checks against the packet. For each effect, the code takes the first
 * row in Database.Database.gameSettingDetails whose Game_Setting_Id equals the effect's hash code,
 * and sends only when that row exists and its value flag is true. Both methods keep state on the
 * instance between calls. They share the gear string, and each also keeps its own previous
 * suspension readings, crew count or dead-pulse counters, so every packet is judged against what
 * the one before it left. Within a call, duration and intensity are locals that each step
 * overwrites in turn. Exceptions are logged instead of being thrown to the caller.
 */
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Database;
using IXLANO.Games.WarThunder;
using IXLANO.Games.WRC;
using IXLANO.Models.GameControl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXLANO.Games
{
    public partial class GameControlEffects
    {
        /// <summary>
        /// Handles one rally packet. The speed is the length of the velocity vector, converted from
        /// m/s to km/h and then scaled by 1.2, so 20 m/s becomes 20 * 3.6 * 1.2 = 86.4, which
        /// truncates to 86.
        /// </summary>
        public void telemetryDataWRC(WRCPacket wRCGameData)
        {
            try
            {
                // These start at 16 and 255 but are reassigned step by step. A step that sets only
                // one of them sends whatever an earlier step left in the other.
                uint duration = 16, intensity = 255;
                GameSettingDetailsModel gameSettingDetailsModel;

                // Compute speed once, used by multiple effects
                uint speedKmh = (uint)(Math.Sqrt(
                    wRCGameData.vehicleVelocityX * wRCGameData.vehicleVelocityX +
                    wRCGameData.vehicleVelocityY * wRCGameData.vehicleVelocityY +
                    wRCGameData.vehicleVelocityZ * wRCGameData.vehicleVelocityZ) * 3.6 * 1.2);

                // Seeding the gear from the first packet makes the later comparison equal, so no
                // shift pulse fires before a real change is seen.
                if (string.IsNullOrEmpty(gear))
                {
                    gear = wRCGameData.vehicleGearIndex.ToString();
                }

                // RPM effect
                if (wRCGameData.vehicleEngineRpmCurrent > 1)
                {
                    // A missing row or a row whose value is false skips the pulse. The ratio is
                    // computed only after the effect is known to be enabled.
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        // Intensity is scaled by the RPM ratio to 0..255. For example, 3500 of
                        // 7000 gives 127.
                        intensity = (uint)((255 * wRCGameData.vehicleEngineRpmCurrent) / wRCGameData.vehicleEngineRpmMax);
                        // Set explicitly because this step runs first and sends a 16-unit pulse
                        // whenever RPM is above 1.
                        duration = 16;
                        sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                    }
                }

                // Speed effect
                if (speedKmh > 0)
                {
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.SPEED.GetHashCode()).FirstOrDefault();
                    // For example, 10 m/s gives 43 km/h, which gives an intensity of 64.
                    intensity = (uint)(speedKmh * 1.5);
                    // The duration is set to 1 even when the speed setting is disabled, so later
                    // steps that do not set it also use 1.
                    duration = 1;
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                    }
                }

                // G-Force effect (forward acceleration dot product)
                double forwardAccel = wRCGameData.vehicleAccelerationX * wRCGameData.vehicleForwardDirectionX +
                                      wRCGameData.vehicleAccelerationY * wRCGameData.vehicleForwardDirectionY +
                                      wRCGameData.vehicleAccelerationZ * wRCGameData.vehicleForwardDirectionZ;

                // The dot product keeps only the part of the acceleration that lies along the
                // car's heading. Braking or sideways force gives zero or less and skips this step,
                // and so does standing still.
                if (forwardAccel > 0 && speedKmh > 0)
                {
                    // The cast truncates before multiplying, so the step is whole multiples of 50:
                    // a forward acceleration of 2.7 gives 2 * 50 = 100. The duration is whatever
                    // earlier steps left, which is 1 when the speed step ran and 16 otherwise.
                    intensity = (uint)(forwardAccel) * 50;
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                    }
                }

                // Brake effect
                if (wRCGameData.vehicleBrake > 0)
                {
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.BREAK.GetHashCode()).FirstOrDefault();
                    // The brake input is weighted by speed. For example, a brake value of 0.5 at
                    // 100 km/h gives 0.5 * 100 * 2 = 100, while the same pedal at a standstill
                    // gives 0.
                    intensity = (uint)(wRCGameData.vehicleBrake * speedKmh * 2);
                    duration = 1;
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                    }
                }

                // Gear shift effect
                if (gear != wRCGameData.vehicleGearIndex.ToString())
                {
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        duration = 60;
                        intensity = 255;
                        sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                        // This restores the default duration after the shift pulse so the steps
                        // after it do not inherit 60.
                        duration = 16;
                    }

                    // The stored gear is updated even when the setting is missing or disabled. A
                    // change is therefore consumed once and does not fire later when the setting
                    // is turned on.
                    gear = wRCGameData.vehicleGearIndex.ToString();
                }

                // Shift lights / RPM alert effect
                if (wRCGameData.vehicleEngineRpmCurrent > wRCGameData.shiftlightsRpmEnd)
                {
                    // This sends a full-strength pulse on every packet while RPM stays above the
                    // shift-light end value. It also leaves the duration at 1 for the suspension
                    // step.
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();
                    if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                    {
                        duration = 1;
                        intensity = 255;
                        sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                    }
                }

                // Suspension effect
                List<GameSettingDetailsModel> gameSettingDetailsModels = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.Suspension.GetHashCode() && x.value == true).ToList();
                // Each enabled suspension row is meant for one corner, told apart by its
                // ControlName. With no enabled rows or no speed, the whole block is skipped.
                if (gameSettingDetailsModels.Count > 0 && (int)speedKmh > 0)
                {
                    // Each corner pairs the packet's hub velocity with the value stored from the
                    // last packet that reached this block, plus the name used to find its row.
                    var suspensionData = new[]
                    {
                        (Current: wRCGameData.vehicleHubVelocityFL, Previous: suspensionFl, ControlName: "FRONT LEFT"),
                        (Current: wRCGameData.vehicleHubVelocityFR, Previous: suspensionFr, ControlName: "FRONT RIGHT"),
                        (Current: wRCGameData.vehicleHubVelocityBL, Previous: suspensionRl, ControlName: "REAR LEFT"),
                        (Current: wRCGameData.vehicleHubVelocityBR, Previous: suspensionRr, ControlName: "REAR RIGHT")
                    };

                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        // Only the row's name is upper-cased, so a row named "Front Left" matches
                        // "FRONT LEFT". A corner with no matching row sends nothing.
                        GameSettingDetailsModel suspensionModel = gameSettingDetailsModels.FirstOrDefault(x => x.ControlName.ToUpper() == suspensionData[i].ControlName);
                        // A pulse needs two positive readings in a row with the newer one larger.
                        // For example, a previous value of 0.10 and a current value of 0.25 give
                        // 500 * 0.15 = 75.
                        if (suspensionData[i].Previous > 0 && suspensionData[i].Current > 0 &&
                            suspensionData[i].Current > suspensionData[i].Previous &&
                            suspensionModel != null)
                        {
                            intensity = (uint)(500 * (suspensionData[i].Current - suspensionData[i].Previous));
                            // The duration is not set here. It carries over from the earlier steps
                            // in this packet, which can be 16, 1 or 60.
                            sendDataToMotors(suspensionModel, duration, intensity, true);
                        }

                        // Each corner's stored value is replaced whether or not it pulsed. This
                        // happens only while the block runs, so after a stop the next moving
                        // packet compares against the last reading taken while moving.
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
                // The final true argument and the log level are passed through as shown. Any
                // failure in one step ends the rest of this packet's effects.
                IXLANO.Api.Log.writeLog("telemetryDataWRC", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Handles one War Thunder indicator packet. All steps run only when valid is present and
        /// true and type is present; otherwise the packet is ignored and no stored state changes.
        /// </summary>
        public void telemetryDataWarThunderIndicators(Indicators indicatorDatas)
        {
            try
            {
                if (indicatorDatas.valid != null && (bool)indicatorDatas.valid && indicatorDatas.type != null)
                {
                    GameSettingDetailsModel gameSettingDetailsModel;
                    uint duration = 16, intensity = 255;

                    // Speed effect
                    gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == IXLANO.Common.Effects.SPEED.GetHashCode()).FirstOrDefault();
                    // The speed value is used directly as the intensity, so a speed of 120 gives
                    // 120, and it is sent as a 100-unit pulse.
                    if (indicatorDatas.speed > 0)
                    {
                        intensity = (uint)indicatorDatas.speed;
                        if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                        {
                            duration = 100;
                            sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                        }
                    }

                    // Airbrake effect
                    if (indicatorDatas.airbrake_lever > 0)
                    {
                        // The lever value is scaled to 0..255 and truncated, so 0.5 gives 127.
                        intensity = (uint)(indicatorDatas.airbrake_lever * 255);
                        gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == IXLANO.Common.Effects.SPEED_AIR_BREAK.GetHashCode()).FirstOrDefault();
                        if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                        {
                            duration = 100;
                            sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                        }
                    }

                    // Gun fire effect
                    if (indicatorDatas.weapon1 > 0 || indicatorDatas.weapon2 > 0 || indicatorDatas.weapon3 > 0 ||
                        indicatorDatas.weapon4 > 0 || indicatorDatas.weapon5 > 0 || indicatorDatas.weapon6 > 0 ||
                        indicatorDatas.weapon7 > 0 || indicatorDatas.weapon8 > 0)
                    {
                        // Any of the eight weapon fields being positive sends one short
                        // full-strength pulse per packet for as long as firing continues.
                        intensity = 255;
                        duration = 1;
                        gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == IXLANO.Common.Effects.GUN_FIRE.GetHashCode()).FirstOrDefault();
                        if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                        {
                            sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                        }
                    }

                    // Gear shift effect
                    if (gear != indicatorDatas.gear.ToString())
                    {
                        // The gear field is shared with the rally method and is not seeded here.
                        // Any stored value that differs from this packet's gear, including an
                        // empty one, fires a pulse on the first packet.
                        gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == IXLANO.Common.Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();
                        if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                        {
                            duration = 60;
                            intensity = 255;
                            sendDataToMotors(gameSettingDetailsModel, duration, intensity, false);
                        }

                        // As in the rally method, the gear is stored even when no pulse was sent.
                        gear = indicatorDatas.gear.ToString();
                    }

                    // Tank speed effect
                    if (indicatorDatas.speed > 0 && indicatorDatas.army == "tank")
                    {
                        // For tanks this same SPEED row is sent a second time in the packet, after
                        // the 100-unit pulse above. The cast happens before the multiply, so a
                        // speed of 20.7 gives 20 * 3 = 60.
                        gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == IXLANO.Common.Effects.SPEED.GetHashCode()).FirstOrDefault();
                        if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                        {
                            duration = 16;
                            intensity = (uint)indicatorDatas.speed * 3;
                            sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                        }
                    }

                    // Tank RPM effect
                    if (indicatorDatas.rpm > 0 && indicatorDatas.army == "tank" && indicatorDatas.speed > 0)
                    {
                        // The cast applies to rpm before the integer division, so 2500 gives 125.
                        intensity = (uint)indicatorDatas.rpm / 20;
                        gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == IXLANO.Common.Effects.RPMS.GetHashCode()).FirstOrDefault();
                        if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                        {
                            duration = 100;
                            sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                        }
                    }

                    // Gunner healing effect
                    if (indicatorDatas.gunner_time_to_heal > 0)
                    {
                        // A longer remaining heal time gives a stronger pulse: 1 gives 0, 5 gives
                        // 255 - 51 = 204, and 255 gives 254.
                        intensity = (uint)(255 - (255 / indicatorDatas.gunner_time_to_heal));
                        gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == IXLANO.Common.Effects.HEALING_GUNNER.GetHashCode()).FirstOrDefault();
                        if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                        {
                            duration = 16;
                            sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                        }
                    }

                    // Driver healing effect
                    if (indicatorDatas.driver_time_to_heal > 0)
                    {
                        // Uses the same formula as the gunner step, applied to the driver's
                        // remaining heal time.
                        intensity = (uint)(255 - (255 / indicatorDatas.driver_time_to_heal));
                        gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == IXLANO.Common.Effects.HEALING_DRIVER.GetHashCode()).FirstOrDefault();
                        if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                        {
                            duration = 16;
                            sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                        }
                    }

                    // Crew member dead effect
                    if (indicatorDatas.crew_current != wtCrewMemberCounter)
                    {
                        // Any change in the crew count, up or down, sends one 100-unit pulse.
                        // Because the counter is then updated, the next packet with the same count
                        // sends nothing.
                        intensity = 255;
                        gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == IXLANO.Common.Effects.CREW_MEMBER_DEAD.GetHashCode()).FirstOrDefault();
                        if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                        {
                            duration = 100;
                            sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                        }
                        wtCrewMemberCounter = indicatorDatas.crew_current;
                    }
                    else
                    {
                        // Keeps the counter in step with the packet even when nothing changed.
                        wtCrewMemberCounter = indicatorDatas.crew_current;
                    }

                    // Driver dead effect
                    if (indicatorDatas.driver_state == 1)
                    {
                        // While the driver state is 1 and the setting is enabled, the counter
                        // rises once per packet. Starting from 0, packets 1 through 15 send, and
                        // the 16th raises it to 16 and stops, so each death gives at most 15
                        // pulses.
                        intensity = 255;
                        gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == IXLANO.Common.Effects.DRIVER_DEAD.GetHashCode()).FirstOrDefault();
                        if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                        {
                            // Once the counter reaches 16 it no longer increases, so both checks
                            // stay false until the reset below.
                            if (wtDriverDeadPulseCount <= 15)
                            {
                                wtDriverDeadPulseCount += 1;
                            }
                            if (wtDriverDeadPulseCount <= 15)
                            {
                                // The duration is not set in this step. It is the value left by
                                // the earlier steps in this packet.
                                sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                            }
                        }
                    }
                    else
                    {
                        // Any driver state other than 1 resets the counter, so the next time the
                        // state becomes 1 a fresh run of up to 15 pulses starts.
                        wtDriverDeadPulseCount = 0;
                    }

                    // Gunner dead effect
                    if (indicatorDatas.gunner_state == 1)
                    {
                        // Mirrors the driver steps with its own counter and the GUNNER_DEAD row.
                        // It sends with whatever duration the earlier steps in this packet left.
                        intensity = 255;
                        gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == IXLANO.Common.Effects.GUNNER_DEAD.GetHashCode()).FirstOrDefault();
                        if (gameSettingDetailsModel != null && gameSettingDetailsModel.value)
                        {
                            if (wtGunnerDeadPulseCount <= 15)
                            {
                                wtGunnerDeadPulseCount += 1;
                            }
                            if (wtGunnerDeadPulseCount <= 15)
                            {
                                sendDataToMotors(gameSettingDetailsModel, duration, intensity, true);
                            }
                        }
                    }
                    else
                    {
                        // Any gunner state other than 1 resets the counter, so the next time the
                        // state becomes 1 another run of up to 15 pulses can start.
                        wtGunnerDeadPulseCount = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under this method's name, and the remaining steps for this
                // packet are skipped.
                IXLANO.Api.Log.writeLog("telemetryDataWarThunderIndicators", ex, Log.LogLeval.ERROR, true);
            }
        }
    }
}
