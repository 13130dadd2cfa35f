/*
 * Turns repeated telemetry samples from GTA V (player and vehicle) and BeamNG.drive into haptic
 * motor pulses. Each effect finds its setting row in Database.Database.gameSettingDetails by
 * effect id and is skipped when the row is missing or its value flag is false; otherwise it works
 * out a duration and intensity and passes them to sendDataToMotors. Many effects compare the
 * sample with fields kept from earlier calls, such as ammo, health plus armor, gear, speed,
 * suspension positions and stopwatch deadlines, so each method expects a stream of successive
 * samples, and timed effects advance only as calls arrive. telemetryGTA5Player stores the
 * in-vehicle flag that telemetryGTA5Vehicle checks before doing anything, and both vehicle methods
 * share the same gear field. An exception is logged under the method's name and ends the remaining
 * effects for that sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXLANO.Api;
using IXLANO.Models.GameControl;
using IXLANO.Database;
using IXLANO.Common;
using IXLANO.Games.GTAV;

namespace IXLANO.Games
{
    public partial class GameControlEffects
    {
        #region #Telemetry for GTA5
        /// <summary>
        /// Checks each player effect in a fixed order on every sample. The local duration and
        /// intensity are reused from one effect to the next, so an effect that changes duration for
        /// a long pulse sets it back to 1 afterwards for the effects that rely on the default.
        /// </summary>
        public void telemetryGTA5Player(GTAVPlayerData playerData)
        {
            try
            {
                uint intensity = 255;
                uint duration = 1;
                // Saved on every player sample, whatever the settings say, because
                // telemetryGTA5Vehicle returns at once while this is 0.
                isInVehicle = playerData.InVehicle;
                GameSettingDetailsModel objDetails;
                
                // Blow Horn
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.BLOW_HORN.GetHashCode()).FirstOrDefault();
                if (objDetails != null && objDetails.value)
                {
                    if (playerData.IsPressingHorn > 0)
                    {
                        // The horn value is scaled to the motor range, so a value of 1 gives 255
                        // and 0.5 gives 127.
                        intensity = (uint)(playerData.IsPressingHorn * 255);
                        sendDataToMotors(objDetails, duration, intensity, true);
                    }
                }

                // Weapon Fired
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.WEAPON_FIRE.GetHashCode()).FirstOrDefault();
                if (objDetails != null && objDetails.value)
                {
                    // previousAmmoCount holds the clip count from the previous call, so a drop of
                    // any size counts as one shot pulse. The update below runs even when the
                    // effect is off, so enabling it later does not fire on stale data.
                    if (playerData.AmmoInClip < previousAmmoCount)
                    {
                        intensity = 255;
                        duration = 60;
                        sendDataToMotors(objDetails, duration, intensity, true);
                        // Restores the default because the damage effect below sends with duration
                        // and does not set it.
                        duration = 1;
                    }
                }
                previousAmmoCount = (float)playerData.AmmoInClip;

                // Damage Receive
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.RECEIVE_DAMAGE.GetHashCode()).FirstOrDefault();
                int healthArmor = playerData.Health + playerData.Armor;
                if (objDetails != null && objDetails.value)
                {
                    // previousDamage holds last call's health plus armor, so only a fall between
                    // consecutive calls triggers a pulse.
                    if (healthArmor < previousDamage)
                    {
                        // previousDamage is a float, so the loss divides exactly: one point gives
                        // 127, and from two points up the intensity is capped at 255.
                        intensity = (uint)Math.Min(255, ((previousDamage - (healthArmor)) / 100) * 50 * 255);
                        sendDataToMotors(objDetails, duration, intensity, true);
                    }
                }
                // Stored even when the damage effect is off, so the next comparison always uses
                // the latest total.
                previousDamage = playerData.Health + playerData.Armor;

                // Wanted Level / Police (5★ stacking bursts + longer dwell + softer start)
                objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == Common.Effects.WANTED.GetHashCode());
                if (objDetails != null && objDetails.value)
                {
                    // The current star count, clamped to the range 0 to 5, is also the number of
                    // pulses in the burst that a level change starts.
                    int level = Math.Max(0, Math.Min(5, playerData.WantedLevel)); // clamp 0..5
                    // _pulseSw is shared with the swim and underwater effects, and all their
                    // deadlines are stopwatch milliseconds.
                    long now = _pulseSw.ElapsedMilliseconds;

                    // If stars change, trigger a fresh burst matching the new level
                    if (level != _lastWantedLevel)
                    {
                        _lastWantedLevel = level;
                        _wantedBurstRemaining = level;  // one pulse per star
                        _wantedNextPulseMs = now;       // send first pulse immediately
                    }

                    // At most one pulse goes out per call. The rest of the burst waits for later
                    // calls that arrive after _wantedNextPulseMs. Once the burst is spent, nothing
                    // more is sent until the level changes.
                    if (level > 0 && _wantedBurstRemaining > 0 && now >= _wantedNextPulseMs)
                    {
                        // Strength & timing tuned for 5★: stronger at higher stars + faster repeats
                        intensity = (uint)Math.Min(255, 100 + (level * 28)); // 128..240
                        duration = (level >= 3) ? 2U : 1U;                  // a bit longer at 3+
                        // The gap shrinks with the level: 1 star gives 265 ms, 3 stars 195 ms and
                        // 5 stars 125 ms. The 110 ms floor is never reached within the clamped
                        // range.
                        int intervalMs = Math.Max(110, 300 - (level * 35)); // 5★≈125ms

                        // Each subsequent pulse is slightly stronger so viewers feel the build-up
                        int idx = (_lastWantedLevel - _wantedBurstRemaining); // 0..4 for 5 stars
                        intensity = (uint)Math.Min(255, intensity + (idx * 20)); // +0,+20,..+80

                        sendDataToMotors(objDetails, duration, intensity, true);

                        // Decrementing after the send is what makes the next idx one larger.
                        _wantedBurstRemaining--;
                        _wantedNextPulseMs = now + intervalMs;
                    }

                    // If the level drops to 0, end the burst early
                    if (level == 0)
                        _wantedBurstRemaining = 0;
                }
                
                //Movement
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.MOVEMENT.GetHashCode()).FirstOrDefault();
                if (objDetails != null && objDetails.value)
                {
                    // movementPulseActive stays true while a background pulse sequence runs, so
                    // samples that arrive during it start no second sequence.
                    if (!movementPulseActive)
                    {
                        float lateralSpeed = Math.Abs(playerData.VelocityX);
                        if (lateralSpeed >= 0.001f)   // trigger threshold
                        {
                            movementPulseActive = true;

                            int maxPulses = 2;
                            int pulseDelay = 450;
                            int pulsesFired = 0;
                            // The lambda captures the objDetails variable, not its value, and
                            // later effects in this method reassign it before the task runs. The
                            // copy pins the movement setting.
                            GameSettingDetailsModel movementDetails = objDetails;
                        
                            // Runs off the telemetry thread so the sleeps do not hold up the
                            // remaining effects. Two pulses of duration 30 and intensity 150, each
                            // followed by a 450 ms sleep, keep the flag set for about 900 ms.
                            Task.Run(() =>
                            {
                                try
                                {
                                    while (pulsesFired < maxPulses)
                                    {
                                        sendDataToMotors(movementDetails, 30, 150, true);
                                        Thread.Sleep(pulseDelay);
                                        pulsesFired++;
                                    }
                                }
                                finally
                                {
                                    // Cleared in finally so that an exception from
                                    // sendDataToMotors cannot leave movement pulses blocked for
                                    // good.
                                    movementPulseActive = false; // reset flag
                                }
                            });
                        }
                    }
                }

                // Death
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.DEAD.GetHashCode()).FirstOrDefault();
                if (objDetails != null && objDetails.value)
                {
                    // Has no edge detection, so a pulse of duration 16 goes out on every sample
                    // while the player stays dead.
                    if (playerData.IsDead > 0)
                    {
                        intensity = 155;
                        duration = 16;
                        sendDataToMotors(objDetails, duration, intensity, true);
                        duration = 1;
                    }
                }

                // -----------------------------
                // Player movement FX (anim based) - RELOAD
                // -----------------------------
                objDetails = Database.Database.gameSettingDetails
                    .FirstOrDefault(x => x.Game_Setting_Id == Common.Effects.RELOAD.GetHashCode());
                if (objDetails != null && objDetails.value)
                {
                    // Uses its own stopwatch, _playerFxClock, for the reload debounce.
                    long now = _playerFxClock.ElapsedMilliseconds;

                    // Ammo increased => reload/ammo added
                    if (_prevAmmoInClip >= 0 && playerData.AmmoInClip > _prevAmmoInClip)
                    {
                        // A negative _lastReloadMs means no reload yet. Otherwise increases less
                        // than 250 ms apart give a single pulse, so two refills 100 ms apart fire
                        // once.
                        if (_lastReloadMs < 0 || (now - _lastReloadMs) >= 250)
                        {
                            intensity = 255;
                            duration = 60;
                            sendDataToMotors(objDetails, duration, intensity, true);
                            _lastReloadMs = now;
                        }
                    }
                    // This update sits inside the enabled branch, so _prevAmmoInClip changes only
                    // while the reload effect is on, unlike previousAmmoCount above.
                    _prevAmmoInClip = playerData.AmmoInClip;
                }

                // Jump
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.JUMP.GetHashCode()).FirstOrDefault();
                if (objDetails != null && objDetails.value)
                {
                    // Jump, climb, fall and sneak all work the same way: a level check with no
                    // previous-state comparison, so they pulse on every sample while the flag
                    // stays above zero.
                    if (playerData.IsJumping > 0)
                    {
                        duration = 60;
                        intensity = 100;
                        sendDataToMotors(objDetails, duration, intensity, true);
                    }
                }

                //Climbing
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.CLIMB.GetHashCode()).FirstOrDefault();
                if (objDetails != null && objDetails.value)
                {
                    if (playerData.IsClimbing > 0)
                    {
                        duration = 60;
                        intensity = 100;
                        sendDataToMotors(objDetails, duration, intensity, true);
                    }
                }

                //Falling
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.FALL.GetHashCode()).FirstOrDefault();
                if (objDetails != null && objDetails.value)
                {
                    if (playerData.IsFalling > 0)
                    {
                        duration = 20;
                        intensity = 150;
                        sendDataToMotors(objDetails, duration, intensity, true);
                    }
                }

                //Sneaking/Ducking/Crouch
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.SNEAK.GetHashCode()).FirstOrDefault();
                if (objDetails != null && objDetails.value)
                {
                    if (playerData.IsDucking > 0)
                    {
                        duration = 150;
                        intensity = 120;
                        sendDataToMotors(objDetails, duration, intensity, true);
                    }
                }

                // -----------------------------
                // SWIM (surface movement pulse)
                // -----------------------------
                objDetails = Database.Database.gameSettingDetails
                    .FirstOrDefault(x => x.Game_Setting_Id == Common.Effects.SWIM.GetHashCode());
                // Only surface swimming, NOT underwater
                if (objDetails != null && objDetails.value && playerData.IsSwimming > 0 && playerData.IsSwimmingUnderWater == 0)
                {
                    // Kept in locals so that the shared duration and intensity are left alone. One
                    // weak pulse every 520 ms while swimming on the surface.
                    int swimIntervalMs = 520;   // pulse rate
                    uint swimDuration = 1;
                    uint swimIntensity = 165;    // motor strength

                    long now = _pulseSw.ElapsedMilliseconds;
                    // Sends only once the deadline passes and then moves it one interval ahead.
                    // The pulse rate is therefore bounded by both 520 ms and how often samples
                    // arrive.
                    if (now >= _nextSwimMs)
                    {
                        sendDataToMotors(objDetails, swimDuration, swimIntensity, true);
                        _nextSwimMs = now + swimIntervalMs;
                    }
                }
                else
                {
                    // prevents instant pulse when we start swimming
                    _nextSwimMs = _pulseSw.ElapsedMilliseconds + 120;
                }

                // -----------------------------
                // UNDERWATER (dive pulse / oxygen)
                // -----------------------------
                objDetails = Database.Database.gameSettingDetails
                    .FirstOrDefault(x => x.Game_Setting_Id == Common.Effects.UNDERWATER.GetHashCode());
                // RemainingUnderwaterTime > 0 means ped has oxygen left and is underwater
                if (objDetails != null && objDetails.value && playerData.RemainingUnderwaterTime > 0f)
                {
                    // faster pulse when oxygen is low
                    int underIntervalMs = (playerData.RemainingUnderwaterTime < 5.0f) ? 520 : 800;
                    uint underDuration = 2;
                    uint underIntensity = 150;

                    long now = _pulseSw.ElapsedMilliseconds;
                    if (now >= _nextUnderMs)
                    {
                        sendDataToMotors(objDetails, underDuration, underIntensity, true);
                        _nextUnderMs = now + underIntervalMs;
                    }
                }
                else
                {
                    // Same rolling 120 ms head start as the swim effect, so a dive does not pulse
                    // at once on entry.
                    _nextUnderMs = _pulseSw.ElapsedMilliseconds + 120;
                }
            }
            catch (Exception ex)
            {
                // After an exception the later effects are skipped and their fields keep their old
                // values until the next sample.
                Log.writeLog("telemetryGTA5Player", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Checks each vehicle effect on every GTA V vehicle sample. It depends on isInVehicle,
        /// which only telemetryGTA5Player sets, so vehicle samples do nothing until a player sample
        /// reports the player in a vehicle.
        /// </summary>
        public void telemetryGTA5Vehicle(GTAVVehicleData vehicleData)
        {
            try
            {
                uint intensity = 255;
                uint duration = 1;

                if (isInVehicle == 0)
                {
                    return;
                }

                GameSettingDetailsModel objDetails;

                // Speed
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.SPEED.GetHashCode()).FirstOrDefault();
                if (vehicleData.Speed > 1 && objDetails != null && objDetails.value)
                {
                    // Speed is scaled by 3.6, so 20 gives intensity 72. Nothing caps it at 255
                    // before the uint cast.
                    intensity = (uint)(vehicleData.Speed * 3.6);
                    sendDataToMotors(objDetails, duration, intensity, true);
                }

                //Brake
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.BREAK.GetHashCode()).FirstOrDefault();
                // Brake power is scaled by 125, so full power 1.0 gives 125 and 0.4 gives 50. The
                // speed check keeps a parked car holding the brake from pulsing.
                if (vehicleData.BrakePower > 0 && vehicleData.Speed > 1 && objDetails != null && objDetails.value)
                {
                    intensity = (uint)((vehicleData.BrakePower * 125));
                    sendDataToMotors(objDetails, duration, intensity, true);
                }

                //Gear Shift
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();
                if (objDetails != null && objDetails.value)
                {
                    // The gear is kept as a string in a field that the BeamNG method also uses.
                    // When the field is still empty or holds a BeamNG gear, the first GTA V sample
                    // can already count as a change.
                    if (gear != vehicleData.CurrentGear.ToString())
                    {
                        duration = 30;
                        intensity = 255;
                        sendDataToMotors(objDetails, duration, intensity, true);
                        duration = 1;
                        // Updated only inside the enabled branch, so while the effect is off the
                        // stored gear stays as it was.
                        gear = vehicleData.CurrentGear.ToString();
                    }
                }

                //RPMS
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.RPMS.GetHashCode()).FirstOrDefault();
                if (objDetails != null && objDetails.value)
                {
                    if (vehicleData.CurrentRPM > 0)
                    {
                        // CurrentRPM is scaled to the motor range: 0.5 gives 127 and 1.0 gives
                        // 255.
                        intensity = (uint)(vehicleData.CurrentRPM * 255);
                        sendDataToMotors(objDetails, duration, intensity, true);
                    }
                }

                // Roof State
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.CAR_ROOF_STATE.GetHashCode()).FirstOrDefault();
                if (objDetails != null && objDetails.value)
                {
                    if (vehicleData.IsConvertible > 0)
                    {
                        // States 0 and 2 reset roofState to full strength and are excluded from
                        // sending below. States 1 and 3 fade it by 0.30 per sample, which takes
                        // 850 samples to go from 255 to 0.
                        if (vehicleData.RoofState == 0 || vehicleData.RoofState == 2)
                        {
                            roofState = 255;
                        }
                        else
                        {
                            if (vehicleData.RoofState == 1 || vehicleData.RoofState == 3)
                            {
                                roofState = roofState - 0.30f;
                            }
                            // A state outside 0 to 3 leaves roofState unchanged but still passes
                            // the send check below, so it keeps pulsing at the level it had.
                            if (roofState < 0)
                            {
                                roofState = 0;
                            }
                        }

                        // The cast truncates, so a roofState of 254.7 sends 254.
                        intensity = (uint)(roofState);
                        if (intensity > 0 && vehicleData.RoofState != 0 && vehicleData.RoofState != 2)
                        {
                            sendDataToMotors(objDetails, duration, intensity, true);
                        }
                    }
                }

                // Wheel Slip
                objDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.WHEEL_SLIP.GetHashCode()).FirstOrDefault();
                if (objDetails != null && objDetails.value)
                {
                    // Wheels turning while the car barely moves under throttle counts as
                    // wheelspin. Example: WheelSpeed 2.5 gives intensity 250.
                    if (vehicleData.WheelSpeed > 1 && vehicleData.Speed < 2 && vehicleData.Throttle > 0)
                    {
                        intensity = (uint)(vehicleData.WheelSpeed * 100);
                        sendDataToMotors(objDetails, duration, intensity, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("telemetryGTA5Vehicle", ex, Log.LogLeval.ERROR, true);
            }
        }

        #endregion

        #region #Telemetry For BeamNGDrive
        /// <summary>
        /// Checks each BeamNG.drive effect on every packet. Unlike the GTA V path, it looks up a
        /// setting only once the packet meets that effect's condition, and the default duration
        /// here is 16.
        /// </summary>
        public void beamNgDriveTelemetry(BeamNgDrive.BeamNGTelemetryPacket beamNGTelemetryPacket)
        {
            try
            {
                uint intensity = 255;
                uint duration = 16;

                // Seeding from the first packet means a starting gear does not count as a shift.
                if (string.IsNullOrEmpty(gear))
                {
                    gear = beamNGTelemetryPacket.gear.ToString();
                }

                // Gear Shift
                if (beamNGTelemetryPacket.gear.ToString() != gear)
                {
                    GameSettingDetailsModel gearChange = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();

                    if (gearChange != null && gearChange.value)
                    {
                        duration = 60;
                        intensity = 255;
                        sendDataToMotors(gearChange, duration, intensity, true);
                        duration = 16;
                    }

                    // Stored whether or not the effect is enabled, so turning it on later does not
                    // fire for a shift that happened while it was off.
                    gear = beamNGTelemetryPacket.gear.ToString();
                }

                // Speed
                if (beamNGTelemetryPacket.speed > 1)
                {
                    GameSettingDetailsModel speedModel = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == Common.Effects.SPEED.GetHashCode());
                    
                    if (speedModel != null && speedModel.value)
                    {
                        // Same 3.6 scale as GTA V but with duration 16: a speed of 20 gives 72.
                        intensity = (uint)(beamNGTelemetryPacket.speed * 3.6f);

                        sendDataToMotors(speedModel, duration, intensity, true);
                    }
                }

                // Acceleration G-Force
                GameSettingDetailsModel gForceModel = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == Common.Effects.ACCELERATION_G_FOURCE.GetHashCode());

                if (beamNGTelemetryPacket.speed > 1)
                {
                    // Fires only while speed rises between packets with throttle applied and gear
                    // above 0.
                    if (previousSpeed < beamNGTelemetryPacket.speed && gForceModel != null && gForceModel.value && beamNGTelemetryPacket.throttle > 0 && beamNGTelemetryPacket.gear > 0)
                    {
                        // The kick fades with speed: speed 10 at half throttle gives (250 - 70) *
                        // 0.5 = 90. From speed 250/7, about 35.7, upward the value is clamped to
                        // 0, and a zero-intensity pulse is still sent.
                        intensity = (uint)(Math.Max((250 - (beamNGTelemetryPacket.speed * 7)) * beamNGTelemetryPacket.throttle,0));

                        duration = 200;

                        sendDataToMotors(gForceModel, duration, intensity, true);

                        duration = 16;
                    }

                    // previousSpeed is stored only above speed 1, so after a stop the next rise is
                    // compared against the last moving speed.
                    previousSpeed = beamNGTelemetryPacket.speed;
                }

                // RPM
                if (beamNGTelemetryPacket.rpm > 1)
                {
                    GameSettingDetailsModel rpmModel = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == Common.Effects.RPMS.GetHashCode());
                    
                    if (rpmModel != null && rpmModel.value)
                    {
                        // Intensity is the share of max_rpm: 3000 of 6000 gives 127.
                        intensity = (uint)(255f * beamNGTelemetryPacket.rpm / beamNGTelemetryPacket.max_rpm);
                        
                        sendDataToMotors(rpmModel, duration, intensity, true);
                    }
                }

                // Brake
                if (beamNGTelemetryPacket.brake > 0 && beamNGTelemetryPacket.speed > 1)
                {
                    GameSettingDetailsModel brakeModel = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == Common.Effects.BREAK.GetHashCode());
                    
                    if (brakeModel != null && brakeModel.value)
                    {
                        // Convert brake force (0.0-1.0) to motor intensity (0-255)
                        intensity = (uint)(beamNGTelemetryPacket.brake * 255);
                        sendDataToMotors(brakeModel, duration, intensity, true);
                    }
                }

                // RPM Alert at Max
                if (beamNGTelemetryPacket.rpm > 0 && beamNGTelemetryPacket.rpm >= beamNGTelemetryPacket.max_rpm * 0.97f)
                {
                    GameSettingDetailsModel rpmAlertModel = Database.Database.gameSettingDetails
                        .FirstOrDefault(x => x.Game_Setting_Id == Common.Effects.RPM_ALERT.GetHashCode());
                    
                    if (rpmAlertModel != null && rpmAlertModel.value)
                    {
                        // Fire Motor
                        intensity = 255;

                        sendDataToMotors(rpmAlertModel, duration, intensity, true);
                    }
                }

                // Road Rumble
                List<GameSettingDetailsModel> roadRumbles = Database.Database.gameSettingDetails
                    .Where(x => x.Game_Setting_Id == Common.Effects.ROAD_RUMBLE.GetHashCode() && x.value)
                    .ToList();
                
                if (roadRumbles.Count > 0)
                {
                    // A contact material of 10 means no rumble for that wheel. The whole block is
                    // skipped only when all four wheels report 10.
                    if (beamNGTelemetryPacket.wheel_contactMaterial_fl != 10 || beamNGTelemetryPacket.wheel_contactMaterial_fr != 10 ||
                        beamNGTelemetryPacket.wheel_contactMaterial_rl != 10 || beamNGTelemetryPacket.wheel_contactMaterial_rr != 10)
                    {
                        if (beamNGTelemetryPacket.speed > 1)
                        {
                            // Example: speed 20 gives intensity 100.
                            intensity = (uint)(beamNGTelemetryPacket.speed * 5);
                        
                            if (beamNGTelemetryPacket.wheel_contactMaterial_fl != 10)
                            {
                                // Front Left
                                sendDataToMotors(roadRumbles.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), duration, intensity, true);
                            }
                            if (beamNGTelemetryPacket.wheel_contactMaterial_fr != 10)
                            {
                                // Front Right
                                sendDataToMotors(roadRumbles.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), duration, intensity, true);
                            }
                            if (beamNGTelemetryPacket.wheel_contactMaterial_rl != 10)
                            {
                                // Rear Left
                                sendDataToMotors(roadRumbles.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), duration, intensity, true);
                            }
                            if (beamNGTelemetryPacket.wheel_contactMaterial_rr != 10)
                            {
                                // Rear Right
                                sendDataToMotors(roadRumbles.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), duration, intensity, true);
                            }
                        }
                    }
                }

                // Suspension
                List<GameSettingDetailsModel> suspensions = Database.Database.gameSettingDetails
                    .Where(x => x.Game_Setting_Id == Common.Effects.Suspension.GetHashCode() && x.value)
                    .ToList();
                
                if (suspensions.Count > 0 && beamNGTelemetryPacket.speed > 1)
                {
                    // Takes a snapshot of each corner's new position next to the value stored from
                    // the last run. The anonymous objects are read-only, so the switch below
                    // writes the new positions back into the fields.
                    var suspensionData = new[]
                    {
                        new { Current = beamNGTelemetryPacket.suspension_position_fl, Previous = suspensionFl, ControlName = "FRONT LEFT" },
                        new { Current = beamNGTelemetryPacket.suspension_position_fr, Previous = suspensionFr, ControlName = "FRONT RIGHT" },
                        new { Current = beamNGTelemetryPacket.suspension_position_rl, Previous = suspensionRl, ControlName = "REAR LEFT" },
                        new { Current = beamNGTelemetryPacket.suspension_position_rr, Previous = suspensionRr, ControlName = "REAR RIGHT" }
                    };

                    // Each corner's enabled setting and its motor are looked up by ControlName, so
                    // any subset of the four corners can be switched on.
                    for (int i = 0; i < suspensionData.Length; i++)
                    {
                        // Only a rise in position between runs sends a pulse. A stored value of 0
                        // or less skips the corner for that run, so the first run after start only
                        // seeds the values.
                        if (suspensionData[i].Previous > 0 && suspensionData[i].Current > 0 && 
                            suspensionData[i].Current > suspensionData[i].Previous && suspensions.Any(x => x.ControlName.ToUpper() == suspensionData[i].ControlName))
                        {
                            // Example: a rise of 0.05 gives intensity 60.
                            intensity = (uint)(1200 * (suspensionData[i].Current - suspensionData[i].Previous));
                            sendDataToMotors(suspensions.FirstOrDefault(x => x.ControlName.ToUpper() == suspensionData[i].ControlName), duration, intensity, true);
                        }

                        // Update suspension values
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
            catch (Exception ex)
            {
                // As with the GTA V methods, an exception ends this packet's remaining effects,
                // and any suspension fields not yet written keep their old values.
                Log.writeLog("beamNgDriveTelemetry", ex, Log.LogLeval.ERROR, true);
            }
        }
        #endregion
    }
}
