/*
 * Turns Counter-Strike 2 game-state updates and F1 2025 telemetry packets into motor pulses, one
 * call per incoming update. For each effect, a handler looks up a setting in
 * Database.Database.gameSettingDetails by the hash code of the matching Effects member, and when
 * that setting is enabled it passes the setting, a duration and an intensity to sendDataToMotors.
 * Most effects fire on a change, so the handlers keep the previous reading in class fields (weapon
 * name, ammo clip, health plus armor, gear, suspension positions) and overwrite it after each
 * comparison. The F1 handlers share state across packet types: carTelemetryF12025 stores the
 * player's speed and throttle, and the two motion handlers use those values as gates. Each handler
 * catches any exception and logs it under its own name, so a bad update ends that call without
 * reaching the caller.
 */
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Database;
using IXLANO.Models.GameControl;
using System;
using System.Linq;
using IXLANO.Games.CounterStrike2;

namespace IXLANO.Games
{
    public partial class GameControlEffects
    {
        /// <summary>
        /// Runs its sections in a fixed order: weapon change, reload, fire, damage, flash, smoke,
        /// burning. intensity and _duration are shared across sections, so a section that does not
        /// set _duration sends whatever an earlier section left. That is 16 by default, 60 after a
        /// weapon change, fire or damage pulse, or 100 after a shotgun reload pulse in the same
        /// call.
        /// </summary>
        public void telemetryCounterStrike2(CounterStrike2.GameState gameState)
        {
            try
            {
                uint intensity = 255;
                uint _duration = 16;

                // Seeds the stored weapon from the current state, so the first update is compared
                // against itself and is not taken as a weapon change.
                if (string.IsNullOrEmpty(previousWeapon))
                {
                    previousWeapon = gameState?.Player?.Weapons?.ActiveWeapon.Name;
                }

                GameSettingDetailsModel gameSettingDetailsModel;

                // Sums health and armor into one value for the damage check; for example, 100
                // health and 50 armor give 150. If the state or player is null, .Value throws and
                // the catch below logs it, so no effect runs for that update.
                int totalCharacterHealth = (gameState?.Player?.State.Health + gameState?.Player?.State.Armor).Value;

                // Only the first setting with this id is used. If it is missing or disabled, the
                // effect is skipped, but the stored values after the section are still updated.
                gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.WEAPON_CHANGE.GetHashCode()).FirstOrDefault();
                if (gameSettingDetailsModel != null)
                {
                    if (gameSettingDetailsModel.value == true)
                    {
                        if (gameState?.Player?.Weapons?.ActiveWeapon?.Name != previousWeapon)
                        {
                            // Weapons of type Undefined never pulse. For other weapons, the game's
                            // WeaponDamageWeight is used directly as the intensity.
                            if (gameState?.Player.Weapons?.ActiveWeapon?.Type != CounterStrike2.Nodes.WeaponType.Undefined)
                            {
                                intensity = (gameState?.Player?.Weapons?.ActiveWeapon?.WeaponDamageWeight).Value;
                                _duration = 60;
                                sendDataToMotors(gameSettingDetailsModel, _duration, intensity, true);
                            }
                        }
                    }
                }

                // Updated whether or not the effect is enabled, so turning the setting on later
                // does not replay a change from an earlier update.
                previousWeapon = gameState?.Player?.Weapons.ActiveWeapon.Name;

                gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RELOAD.GetHashCode()).FirstOrDefault();
                if (gameSettingDetailsModel != null)
                {
                    if (gameSettingDetailsModel.value == true)
                    {
                        // Reload pulses only while the active weapon reports the Reloading state.
                        if (gameState != null && gameState.Player?.Weapons.ActiveWeapon.State == CounterStrike2.Nodes.WeaponState.Reloading)
                        {
                            if (gameState != null && gameState.Player?.Weapons.ActiveWeapon.Type == CounterStrike2.Nodes.WeaponType.Shotgun)
                            {
                                // counter still holds the clip from the previous update, so a
                                // shotgun pulses once per shell loaded. For example, a clip going
                                // from 4 to 5 sends 255 for 100; an update where the clip is
                                // unchanged sends nothing.
                                if (gameState?.Player?.Weapons?.ActiveWeapon?.AmmoClip > counter)
                                {
                                    intensity = 255;
                                    _duration = 100;
                                    sendDataToMotors(gameSettingDetailsModel, _duration, intensity, true);
                                }
                            }
                            else
                            {
                                // Non-shotgun weapons pulse at 100 on every update spent
                                // reloading. The duration is whatever _duration currently holds,
                                // which may be 60 if a weapon change pulsed earlier in this call.
                                intensity = 100;
                                sendDataToMotors(gameSettingDetailsModel, _duration, intensity, true);
                            }
                        }
                    }
                }

                // Recorded after the reload check so the next update can compare shell counts.
                counter = (gameState?.Player?.Weapons?.ActiveWeapon?.AmmoClip).Value;

                gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.WEAPON_FIRE.GetHashCode()).FirstOrDefault();
                if (gameSettingDetailsModel != null)
                {
                    if (gameSettingDetailsModel.value == true)
                    {
                        // Fire is detected as a drop in the clip since the last update; a clip of
                        // -1 is excluded. For example, 30 to 29 pulses, while a reload from 29 to
                        // 30 does not.
                        if ((gameState?.Player?.Weapons?.ActiveWeapon?.AmmoClip) < previousAmmoCount
                            && gameState?.Player?.Weapons?.ActiveWeapon?.AmmoClip != -1)
                        {
                            if (gameState?.Player?.Weapons?.ActiveWeapon?.Type != CounterStrike2.Nodes.WeaponType.Undefined)
                            {
                                _duration = 60;
                                intensity = (gameState?.Player?.Weapons?.ActiveWeapon?.WeaponDamageWeight).Value;
                                sendDataToMotors(gameSettingDetailsModel, _duration, intensity, true);
                            }
                        }
                    }
                }
                // Kept in its own field, separate from counter, and updated on every call whether
                // the effect is enabled or not.
                previousAmmoCount = (gameState?.Player?.Weapons.ActiveWeapon.AmmoClip).Value;

                gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RECEIVE_DAMAGE.GetHashCode()).FirstOrDefault();
                if (gameSettingDetailsModel != null)
                {
                    if (gameSettingDetailsModel.value == true)
                    {
                        // Health plus armor falling below the previous update's total counts as
                        // damage.
                        if (totalCharacterHealth < previousDamage)
                        {
                            // A health reading of -1 is skipped.
                            if (gameState?.Player?.State.Health != -1)
                            {
                                _duration = 60;
                                // Integer arithmetic applies in order. For example, a drop from
                                // 150 to 120 gives 255*30 = 7650, then /100 = 76, then *2 = 152. A
                                // drop of 60 gives 153*2 = 306.
                                intensity = (uint)(255 * (previousDamage - totalCharacterHealth) / 100 * 2);
                                sendDataToMotors(gameSettingDetailsModel, _duration, intensity, true);
                            }
                        }
                    }
                }
                // Stored on every call, so each drop is reported only once.
                previousDamage = totalCharacterHealth;

                gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.FLASHED.GetHashCode()).FirstOrDefault();
                if (gameSettingDetailsModel != null)
                {
                    if (gameSettingDetailsModel.value == true)
                    {
                        // While flashed, intensity fades by 5 per update: 255, 250, 245 and so on,
                        // stopping at 0.
                        if (gameState?.Player?.State.Flashed > 0)
                        {
                            intensity = (uint)flashCounter;
                            flashCounter = flashCounter - 5;
                            if (flashCounter < 0)
                            {
                                flashCounter = 0;
                            }

                            sendDataToMotors(gameSettingDetailsModel, _duration, intensity, true);
                        }
                        else
                        {
                            // The fade restarts at 255 only on an update that is not flashed, and
                            // only while this setting is enabled.
                            flashCounter = 255;
                        }
                    }
                }

                gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.SMOKED.GetHashCode()).FirstOrDefault();
                if (gameSettingDetailsModel != null)
                {
                    if (gameSettingDetailsModel.value == true)
                    {
                        if (gameState?.Player?.State.Smoked > 0)
                        {
                            // While smoked, intensity fades 255, 250 and so on down to 50. Then
                            // the counter falls to 45, which is below 50, and is cleared to 0.
                            // From then on the else branch holds the intensity at 50 for as long
                            // as the smoke lasts.
                            if (smokeCounter > 0)
                            {
                                intensity = (uint)smokeCounter;
                                smokeCounter = smokeCounter - 5;
                                if (smokeCounter < 50)
                                {
                                    smokeCounter = 0;
                                }
                            }
                            else
                            {
                                smokeCounter = 0;
                                intensity = 50;
                            }

                            sendDataToMotors(gameSettingDetailsModel, _duration, intensity, true);
                        }
                        else
                        {
                            // Reset to 255 only when not smoked and the setting is enabled.
                            smokeCounter = 255;
                        }
                    }
                }

                gameSettingDetailsModel = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.BURNING.GetHashCode()).FirstOrDefault();
                if (gameSettingDetailsModel != null)
                {
                    if (gameSettingDetailsModel.value == true)
                    {
                        if (gameState?.Player?.State.Burning > 0)
                        {
                            // The game's Burning value is sent directly as the intensity, with no
                            // scaling.
                            intensity = (uint)(gameState?.Player?.State.Burning ?? 0);
                            sendDataToMotors(gameSettingDetailsModel, _duration, intensity, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends this update; sections after the failing one are skipped until
                // the next state arrives.
                Log.writeLog("telemetryCounterStrike2", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Reads only the player's entry in FieldTelemetryData, chosen by PlayerCarIndex. Gear
        /// shifts pulse on a change; speed, RPM, brake, rev-light alert and road rumble pulse on
        /// the current reading.
        /// </summary>
        public void carTelemetryF12025(F1_2025.Packets.TelemetryPacket packet)
        {
            try
            {
                uint intensity = 255;
                uint _duration = 16;

                // Seeds the stored gear from this packet so the first packet does not count as a
                // gear shift.
                if (string.IsNullOrEmpty(gear))
                {
                    gear = packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString();
                }

                // Stored for the motion handlers: motionExTelemetryF12025 needs speedF1 above 1,
                // and motionTelemetryF12025 needs throttle above 0, and both read the values left
                // by the latest car telemetry packet.
                speedF1 = packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph;
                throttle = packet.FieldTelemetryData[packet.PlayerCarIndex].Throttle;
                // Starts the RPM scale at 10000. The check below raises it to the highest RPM
                // seen.
                if (maxRpm == 0)
                {
                    maxRpm = 10000;
                }

                // Gear is compared as a string, so any change of the gear value counts as one
                // shift.
                if (gear != packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString())
                {
                    var gearShiftSetting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();
                    if (gearShiftSetting != null)
                    {
                        if (gearShiftSetting.value == true)
                        {
                            _duration = 60;
                            intensity = 255;
                            // This is the only call here that passes false as the last argument.
                            sendDataToMotors(gearShiftSetting, _duration, intensity, false);

                            // Restored to 16 because the RPM section reuses _duration without
                            // setting it.
                            _duration = 16;
                        }
                    }
                    // Updated whether or not the shift effect is enabled.
                    gear = packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString();

                }

                if (packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph > 1)
                {
                    // Scales the speed in mph by 1.35, then truncates. For example, 100 mph gives
                    // 135. The gate above tests kph instead.
                    intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedMph * 1.35f);
                    _duration = 16;
                    var speedSetting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.SPEED.GetHashCode()).FirstOrDefault();
                    if (speedSetting != null)
                    {
                        if (speedSetting.value == true)
                        {
                            sendDataToMotors(speedSetting, _duration, intensity, true);
                        }
                    }
                }

                if (packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm > 1 && maxRpm > 0)
                {
                    // Raising maxRpm to any higher reading keeps the ratio below at or under 1, so
                    // the intensity stays within 255.
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm > maxRpm)
                    {
                        maxRpm = packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm;
                    }

                    var rpmSetting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();
                    if (rpmSetting != null)
                    {
                        if (rpmSetting.value == true)
                        {
                            // For example, 8000 RPM against a maxRpm of 10000 gives 255*8000/10000
                            // = 204.
                            intensity = (uint)(255 * packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm / maxRpm);
                            sendDataToMotors(rpmSetting, _duration, intensity, true);

                        }
                    }
                }

                // Brake pulses only while the car is moving.
                if (packet.FieldTelemetryData[packet.PlayerCarIndex].Brake > 0 && packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph > 0)
                {
                    var brakeSetting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.BREAK.GetHashCode()).FirstOrDefault();
                    if (brakeSetting != null)
                    {
                        if (brakeSetting.value == true)
                        {
                            // Scales the brake reading by 255 and truncates; a reading of 0.5
                            // would give 127.
                            intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].Brake * 255);
                            _duration = 16;
                            sendDataToMotors(brakeSetting, _duration, intensity, true);
                        }
                    }
                }

                // Fires only above 97 percent. The intensity is the percentage times 1.75,
                // truncated: 98 gives 171 and 100 gives 175.
                if (packet.FieldTelemetryData[packet.PlayerCarIndex].RevLightsPercentage > 97)
                {
                    var rpmAlertSetting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();
                    if (rpmAlertSetting != null)
                    {
                        if (rpmAlertSetting.value == true)
                        {
                            _duration = 16;
                            intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].RevLightsPercentage * 1.75);
                            sendDataToMotors(rpmAlertSetting, _duration, intensity, true);
                        }
                    }
                }
                //RoadDirt
                if (Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ROAD_RUMBLE.GetHashCode()).ToList().Where(x => x.value == true).ToList().Count > 0)
                {
                    // Rumble strength follows speed: 80 mph times 1.75 gives 140. All four corners
                    // share this value.
                    intensity = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedMph * 1.75f);
                    _duration = 16;

                    // Each wheel is checked on its own. A wheel on grass, a rumble strip or gravel
                    // pulses the enabled ROAD_RUMBLE setting whose upper-cased ControlName matches
                    // that corner.
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == F1_2025.Enums.SurfaceType.Grass
                        || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == F1_2025.Enums.SurfaceType.RumbleStrip
                        || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == F1_2025.Enums.SurfaceType.Gravel)
                    {
                        // The setting list is filtered again for each corner. The comparison is
                        // case-insensitive because ControlName is upper-cased before it is
                        // compared.
                        sendDataToMotors(Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ROAD_RUMBLE.GetHashCode()).ToList().Where(x => x.value == true).Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), _duration, intensity, true);
                    }
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == F1_2025.Enums.SurfaceType.Grass
                        || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == F1_2025.Enums.SurfaceType.RumbleStrip
                        || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == F1_2025.Enums.SurfaceType.Gravel)
                    {
                        sendDataToMotors(Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ROAD_RUMBLE.GetHashCode()).ToList().Where(x => x.value == true).Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), _duration, intensity, true);
                    }
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == F1_2025.Enums.SurfaceType.Grass
                        || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == F1_2025.Enums.SurfaceType.RumbleStrip
                        || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == F1_2025.Enums.SurfaceType.Gravel)
                    {
                        sendDataToMotors(Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ROAD_RUMBLE.GetHashCode()).ToList().Where(x => x.value == true).Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), _duration, intensity, true);
                    }
                    if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == F1_2025.Enums.SurfaceType.Grass
                        || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == F1_2025.Enums.SurfaceType.RumbleStrip
                        || packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == F1_2025.Enums.SurfaceType.Gravel)
                    {
                        sendDataToMotors(Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ROAD_RUMBLE.GetHashCode()).ToList().Where(x => x.value == true).Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), _duration, intensity, true);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.writeLog("carTelemetryF12025", ex, Log.LogLeval.ERROR, true);
            }
        }

        public void motionExTelemetryF12025(F1_2025.Packets.MotionExPacket packet)
        {
            try
            {
                // Returns at once for any packet that is not MotionEx.
                if (packet.PacketType != F1_2025.Enums.PacketType.MotionEx)
                {
                    return;
                }

                uint intensity = 255;
                uint _duration = 16;

                // Keeps only enabled Suspension settings, so corners with no enabled setting are
                // filtered out before the loop.
                var suspensionSettings = Database.Database.gameSettingDetails
       .Where(x => x.Game_Setting_Id == Effects.Suspension.GetHashCode() && x.value)
       .ToList();

                // speedF1 comes from carTelemetryF12025. While speed is at or below 1, or no
                // setting is enabled, the stored positions are not refreshed, so the first
                // comparison after that uses the last stored values.
                if (suspensionSettings.Count > 0 && speedF1 > 1)
                {
                    // The order here is front left, front right, rear left, rear right. A corner
                    // pulses when an enabled setting has its control name.
                    var suspensionData = new[]
                    {
        (Current: packet.SuspensionPosition.FrontLeft, Previous: suspensionFl, ControlName: "FRONT LEFT"),
        (Current: packet.SuspensionPosition.FrontRight, Previous: suspensionFr, ControlName: "FRONT RIGHT"),
        (Current: packet.SuspensionPosition.RearLeft, Previous: suspensionRl, ControlName: "REAR LEFT"),
        (Current: packet.SuspensionPosition.RearRight, Previous: suspensionRr, ControlName: "REAR RIGHT"),
    };

                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        // A corner pulses only when both readings are positive, the position has
                        // risen since the last packet, and an enabled setting names that corner.
                        if (suspensionData[i].Previous > 0 &&
                            suspensionData[i].Current > 0 &&
                            suspensionData[i].Current > suspensionData[i].Previous &&
                            suspensionSettings.Any(x => x.ControlName.ToUpper() == suspensionData[i].ControlName))
                        {
                            // The rise is scaled by 130 and truncated. For example, a previous
                            // reading of 10 and a current reading of 11 give 130.
                            intensity = (uint)(130f * (suspensionData[i].Current - suspensionData[i].Previous));

                            sendDataToMotors(
                                suspensionSettings
                                    .FirstOrDefault(x => x.ControlName.ToUpper() == suspensionData[i].ControlName),
                                _duration,
                                intensity,
                                true
                            );
                        }

                        // Update the respective suspension variables
                        switch (suspensionData[i].ControlName)
                        {
                            // Every corner's current position is written back, whether it pulsed
                            // or not. The tuple's Previous was copied before the loop, so this
                            // write does not affect the comparison above.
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
            catch (Exception ex)
            {
                // Logs and drops the packet; suspension values not yet written back stay as they
                // were.
                Log.writeLog("motionExTelemetryF12025", ex, Log.LogLeval.ERROR, true);
            }
        }

        public void motionTelemetryF12025(F1_2025.Packets.MotionPacket packet)
        {
            try
            {
                // Returns at once for any packet that is not Motion.
                if (packet.PacketType != F1_2025.Enums.PacketType.Motion)
                {
                    return;
                }
                // Both initial values are overwritten before use, because the only branch that
                // sends also reassigns them.
                uint intensity = 16;
                uint _duration = 255;

                // throttle comes from the latest car telemetry packet. Only forward (positive)
                // longitudinal g-force under throttle pulses.
                if (throttle > 0 && packet.FieldMotionData[packet.PlayerCarIndex].gForceLongitudinal > 0)
                {
                    // For example, 0.8 g at full throttle (1.0) gives 0.8*255*1.0 = 204 after
                    // truncation.
                    intensity = (uint)(packet.FieldMotionData[packet.PlayerCarIndex].gForceLongitudinal * 255 * throttle);
                    _duration = 16;

                    var accelerationSetting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
                    if (accelerationSetting != null)
                    {
                        if (accelerationSetting.value == true)
                        {
                            sendDataToMotors(accelerationSetting, _duration, intensity, true);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Logs and drops the packet; the handler keeps no state of its own to restore.
                Log.writeLog("motionTelemetryF12025", ex, Log.LogLeval.ERROR, true);
            }
        }

    }
}
