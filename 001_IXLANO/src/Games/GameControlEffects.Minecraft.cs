/*
 * Turns each Minecraft telemetry snapshot into motor pulses. For each flag or change in the
 * snapshot, it looks up the matching effect setting in Database.Database.gameSettingDetails by id.
 * Only when that setting exists and its value is true does it call sendDataToMotors with a
 * duration and an intensity. Walking, sprinting and sneaking start short pulse trains on the
 * thread pool, each guarded by its own flag so a new train can't start while one runs. The other
 * effects fire once per snapshot in which their condition holds. Between calls the class keeps the
 * last X/Z position and the last health, and compares each new snapshot against them to detect
 * movement and health changes.
 */
using JalreRex;
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Database;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace IXLANO.Games
{
    public partial class GameControlEffects
    {
        private JalreRex_Class vibroPadObject = new JalreRex_Class();
        public String gear = String.Empty;
        public String avoidSleepGear = String.Empty;

        System.DateTime lastGearShiftTime = System.DateTime.MinValue;

        double? wtCrewMemberCounter = 0;
        double? wtGunnerDeadPulseCount = 0;
        double? wtDriverDeadPulseCount = 0;

        private List<float> flightEngines = new List<float>() { 0f, 0f, 0f, 0f };
        private float flashCounter = 255f;
        private float smokeCounter = 255f;
        private string previousWeapon = string.Empty;
        private float roofState = 255f;
        private float[] lastTireDeflections = new float[3];
        private Stopwatch _pulseSw = Stopwatch.StartNew();

        /// <summary>
        /// Each call handles one snapshot. An effect whose flag stays true over several snapshots,
        /// such as Blocking, Water or PlayerDead, fires again on every call.
        /// </summary>
        public void minecraftTelemetry(IXLANO.Games.Minecraft.MinecraftTelemetryData data)
        {
            Models.GameControl.GameSettingDetailsModel objDetails;
            try
            {
                // Defaults for one-shot effects. Damage and healing leave intensity at 250 for the
                // effects after them; the fall and water branches put both defaults back.
                uint duration = 16;
                uint intensity = 255;
                // Walking is only checked while not sprinting, so sprint and walk trains never
                // start from the same snapshot.
                if (!data.Sprinting && !movementPulseActive)
                {
                    // Only horizontal movement counts, and Y is ignored. For example, X going from
                    // 10.00 to 10.02 differs by 0.02, which is above 0.01 and counts as a step.
                    if (Math.Abs(data.X - lastX) > 0.01 || Math.Abs(data.Z - lastZ) > 0.01)
                    {
                        if (!data.Sneaking)
                        {
                            // The flag is only set when a train starts, since only the train
                            // clears it; with the movement setting missing or off it stays false.
                            int pulseCount = 2;
                            uint pulseDuration = 1;
                            int pulseGap = 400;
                            uint pulseIntensity = 200;
                            objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.MOVEMENT);
                            if (objDetails != null && objDetails.value)
                            {
                                movementPulseActive = true;
                                // The lambda captures this separate local rather than objDetails,
                                // which is reassigned by later branches of this call before the
                                // train sends its pulses.
                                var movementDetails = objDetails;
                                // The train runs on the thread pool so the telemetry call returns
                                // at once. Here it sends two pulses 400 ms apart, and it sleeps
                                // after the last pulse as well, so the flag stays set for about
                                // 800 ms.
                                Task.Run(() =>
                                {
                                    for (int i = 0; i < pulseCount; i++)
                                    {
                                        sendDataToMotors(movementDetails, pulseDuration, pulseIntensity, true);
                                        Thread.Sleep(pulseGap);
                                    }
                                    // The flag is cleared only after the final sleep, so a new
                                    // walking train can start no sooner than pulseCount × pulseGap
                                    // after the previous one began.
                                    movementPulseActive = false;
                                });
                            }
                        }
                    }
                }
                // The position is stored on every call, even while a train runs. Movement is
                // therefore measured between consecutive snapshots.
                lastX = data.X;
                lastZ = data.Z;
                // Unlike walking, this depends only on the Sprinting flag, not on any position
                // change.
                if (data.Sprinting && !sprintingPulseActive)
                {
                    // Same pattern as walking: four pulses 200 ms apart, and the flag is only set
                    // when the sprint setting is on and a train starts.
                    int pulseCount = 4;
                    uint pulseDuration = 1;
                    int pulseGap = 200;
                    uint pulseIntensity = 250;
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.SPRINT);
                    if (objDetails != null && objDetails.value)
                    {
                        sprintingPulseActive = true;
                        var sprintDetails = objDetails;
                        Task.Run(() =>
                        {
                            for (int i = 0; i < pulseCount; i++)
                            {
                                sendDataToMotors(sprintDetails, pulseDuration, pulseIntensity, true);
                                Thread.Sleep(pulseGap);
                            }
                            sprintingPulseActive = false;
                        });
                    }
                }
                // lastHealth starts at 20. A drop from 20 to 17 fires the damage effect once and
                // stores 17, so the same health in the next snapshot fires nothing.
                if (data.Health < lastHealth)
                {
                    intensity = 250;
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.RECEIVE_DAMAGE);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                    // Health is stored even when the damage setting is off or missing, so the
                    // change is consumed either way.
                    lastHealth = data.Health;
                }
                // Because the damage branch has just stored the new health, this test is false in
                // the same call. At most one of damage and healing fires per snapshot.
                if (data.Health > lastHealth)
                {
                    intensity = 250;
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.HEALING);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                    lastHealth = data.Health;
                }
                // This fires on every snapshot that reports death, not just the first one.
                if (data.PlayerDead)
                {
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.DEAD);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                }
                if (data.HandSwinging)
                {
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.HAND_SWING);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                }
                if (data.Sneaking && !sneakingPulseActive)
                {
                    // Four pulses 600 ms apart hold the flag for about 2.4 s; as with the other
                    // trains, it is only set when the sneak setting is on.
                    int pulseCount = 4;
                    uint pulseDuration = 1;
                    int pulseGap = 600;
                    uint pulseIntensity = 250;
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.SNEAK);
                    if (objDetails != null && objDetails.value)
                    {
                        sneakingPulseActive = true;
                        var sneakDetails = objDetails;
                        Task.Run(() =>
                        {
                            for (int i = 0; i < pulseCount; i++)
                            {
                                sendDataToMotors(sneakDetails, pulseDuration, pulseIntensity, true);
                                Thread.Sleep(pulseGap);
                            }
                            sneakingPulseActive = false;
                        });
                    }
                }
                if (data.Blocking)
                {
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.BLOCKING);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                }
                // Falls up to 1.5 are ignored. The distance is truncated and capped at 10, so
                // intensity runs from 25 to 250; for example, a fall of 4.8 gives 4 × 25 = 100.
                if (data.Fall > 1.5)
                {
                    duration = 30;
                    distanceFall = (uint)data.Fall;
                    if (distanceFall > 10)
                    {
                        distanceFall = 10;
                    }
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.FALL);
                    if (objDetails != null && objDetails.value)
                    {
                        intensity = (uint)distanceFall * 25;
                        sendDataToMotors(objDetails, duration, intensity, true);
                    }
                    duration = 16;
                    intensity = 255;
                }
                if (data.Water)
                {
                    // Being in water sends a weak pulse of duration 1 on every snapshot while the
                    // flag stays set.
                    intensity = 50;
                    duration = 1;
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.WATER);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                    duration = 16;
                    intensity = 255;
                }
                if (data.UsingItem)
                {
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.USING_ITEM);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                }
                if (data.Attack)
                {
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.ATTACK);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                }
                if (data.DropItem)
                {
                    // This console line only appears when a drop is detected, so the printed value
                    // is always True.
                    System.Console.WriteLine($"[minecraftTelemetry] Drop item detected: {data.DropItem}");
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.DROP_ITEM);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                }
                if (data.Jump)
                {
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.JUMP);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                }
                // The collision and lava branches set both values and don't restore them. Each of
                // them sets its own pair, so nothing after them currently reads the defaults. Any
                // effect added after them would inherit duration 1 and the last intensity set.
                if (data.horizontalCollision)
                {
                    duration = 1;
                    intensity = 100;
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.HORRIZONTAL_COLLISION);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                }
                // This uses the same duration of 1 as horizontal collision but a stronger
                // intensity of 150.
                if (data.verticalCollision)
                {
                    duration = 1;
                    intensity = 150;
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.VERTICAL_COLLISION);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                }
                if (data.entityCollision)
                {
                    duration = 1;
                    intensity = 150;
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.ENTITY_COLLISION);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                }
                // Lava reuses the water pulse shape, with duration 1 and intensity 50.
                if (data.Lava)
                {
                    duration = 1;
                    intensity = 50;
                    objDetails = Database.Database.gameSettingDetails.FirstOrDefault(x => x.Game_Setting_Id == (int)IXLANO.Common.Effects.LAVA);
                    if (objDetails != null && objDetails.value)
                        sendDataToMotors(objDetails, duration, intensity, true);
                }
            }
            catch (Exception ex)
            {
                // Only the message is printed. Effects after the failing step are skipped for this
                // snapshot, while position and health stored earlier in the call keep their new
                // values.
                Console.WriteLine("[minecraftTelemetry ERROR]: " + ex.Message);
            }
        }

        private readonly Stopwatch _playerFxClock = Stopwatch.StartNew();
        private int _prevAmmoInClip = -1;
        private long _lastReloadMs = -1;

        /// <summary>
        /// Because the starting value is 20, the first snapshot reporting health below 20 fires
        /// damage, and one above 20 fires healing.
        /// </summary>
        private float lastHealth = 20.0f;
    }
}
