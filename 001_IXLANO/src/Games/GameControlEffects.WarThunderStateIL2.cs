/*
 * Turns per-packet flight telemetry from War Thunder and IL-2 into motor vibration commands. Each
 * handler tests a reading, scales it to an intensity value and a duration, and looks up that
 * effect's row in Database.Database.gameSettingDetails. It then calls sendDataToMotors or
 * vibrateMotors only when the row exists and its value flag is set. The flaps and landingGear
 * fields are written by both state handlers, so those effects fire only when a reading differs
 * from the last one stored by either game. The IL-2 state handler stores il2IndicatorCount, which
 * the motion handler reads to choose its scale.
 */
using IXLANO.Common;
using IXLANO.Models.GameControl;
using System;
using System.Linq;

namespace IXLANO.Games
{
    public partial class GameControlEffects
    {
        #region War Thunder data

        /// <summary>
        /// Runs the RPM, flaps, gear, afterburner, stall and G-force effects for one War Thunder
        /// state packet, in that order. The G-force part ends with early returns, so anything
        /// placed after it would be skipped whenever Ny is zero or the effect is off.
        /// </summary>
        public void telemetryDataWarThunderState(IXLANO.Games.WarThunder.State stateData)
        {
            try
            {
                GameSettingDetailsModel settingDetails;

                // value and length are shared by every block below, and length is never reset
                // between them. A block that sends without setting length uses whichever value was
                // assigned last, for example 400 after a flap change, or 16 if no earlier block
                // assigned one.
                uint value = 255;
                uint length = 16;

                // Compute RPM
                if (stateData.RPM > 0)
                {
                    settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();
                    // The cast applies before the division, so this is integer division: RPM 2400
                    // gives 120. It is sent with length 100 on every packet that has positive RPM,
                    // not only when RPM changes.
                    value = (uint)stateData.RPM/20;

                    if (settingDetails != null && settingDetails.value)
                    {
                        length = 100;
                        sendDataToMotors(settingDetails, length, value);
                    }
                }

                // Compute Flaps
                if (stateData.flaps > 0)
                {
                    // Only positive readings reach this point, so when flaps return to zero the
                    // field keeps its last positive value.
                    if (stateData.flaps > 0)
                    {
                        // The effect fires only on a change, so repeated equal readings send
                        // nothing.
                        if (flaps != (float)stateData.flaps)
                        {
                            if ((float)stateData.flaps < flaps)
                            {
                                // Retracting: 40 gives 40 * 255 / 100 = 102.
                                value = (uint)((stateData.flaps * 255) / 100);
                            }
                            else
                            {
                                // Extending: 40 gives (255 - 102) * 0.4 = 61.2, which the cast
                                // truncates to 61.
                                value = (uint)((255 - (stateData.flaps * 255) / 100) * 0.4);
                            }

                            // The new reading is stored before the settings lookup, so the change
                            // is recorded even while the effect is disabled.
                            flaps = (float)stateData.flaps;

                            settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.FLAPS.GetHashCode()).FirstOrDefault();

                            if (settingDetails != null && settingDetails.value)
                            {
                                length = 400;
                                sendDataToMotors(settingDetails, length, value);
                            }
                        }
                    }
                }

                // Compute Gear
                if (stateData.gear > 0)
                {
                    if (stateData.gear > 0)
                    {
                        // landingGear is also written by the IL-2 state handler, so this
                        // comparison is against whichever game stored a value last.
                        if (landingGear != (float)stateData.gear)
                        {
                            if (stateData.gear > landingGear)
                            {
                                // Lowering: for example, 80 gives 255 - 160 = 95, which the
                                // halving below takes to 47.
                                value = (uint)(255 - (stateData.gear * 2));
                            }
                            else
                            {
                                // Raising: for example, 80 gives 255 - 40 = 215, which the
                                // halving below takes to 107.
                                value = (uint)(255 - (100 - stateData.gear) * 2);
                            }

                            // Halving is applied to both directions before the setting check
                            // below.
                            value = (uint)(value * 0.5);

                            // The new reading is stored before the lookup, so the next packet
                            // compares against it even if nothing was sent.
                            landingGear = (float)stateData.gear;

                            settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.LANDING_GEAR.GetHashCode()).FirstOrDefault();

                            // The value > 0 test drops a step whose halved value truncates to 0.
                            if (settingDetails != null && value > 0 && settingDetails.value)
                            {
                                length = 200;
                                sendDataToMotors(settingDetails, length, value);
                            }
                        }
                    }
                }

                // After Burner
                settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.AFTER_BURNER.GetHashCode()).FirstOrDefault();

                // Throttle above 100 raises wtAfterBurnerCounter by 5 per packet, capped at 255,
                // so reaching full strength from 0 takes 51 packets. Otherwise the counter falls
                // by 5 per packet down to 0. Because the falling branch also sends while the
                // counter is above 0, the effect fades out over several packets instead of
                // stopping at once.
                if (stateData.throttle > 100)
                {
                    wtAfterBurnerCounter += 5;

                    if (wtAfterBurnerCounter > 255)
                        wtAfterBurnerCounter = 255;

                    value = (uint)wtAfterBurnerCounter;
                    // Only the rising branch sets length to 16.
                    length = 16;

                    if (settingDetails != null && value > 0 && settingDetails.value)
                        sendDataToMotors(settingDetails, length, value);
                }
                else
                {
                    wtAfterBurnerCounter -= 5;

                    if (wtAfterBurnerCounter < 0)
                        wtAfterBurnerCounter = 0;

                    value = (uint)wtAfterBurnerCounter;

                    // This branch does not set length, so it sends with the length left by the
                    // earlier blocks.
                    if (settingDetails != null && value > 0 && settingDetails.value)
                        sendDataToMotors(settingDetails, length, value);
                }

                // Stall
                if (stateData.AoA > 15)
                {
                    if (stateData.throttle > 0)
                    {
                        // With AoA 20 this gives 80 - 60 = 20. An AoA just over 15 whose product
                        // truncates to 60 gives 0, which the value > 0 test below skips.
                        value = (uint)(stateData.AoA * 4) - 60;

                        settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.STALL.GetHashCode()).FirstOrDefault();
                        if (settingDetails != null && value > 0 && settingDetails.value)
                        {
                            // No length is set here, so the stall effect uses whatever length the
                            // blocks above left.
                            sendDataToMotors(settingDetails, length, value);
                        }
                    }
                }

                // G-Force
                if ((!(stateData.Ny > 0) && !(stateData.Ny < 0)))
                {
                    // This returns when Ny is zero, and also when it is NaN, because both
                    // comparisons are then false.
                    return;
                }
                length = 16;

                // Only the magnitude is used: Ny 3 gives 48, and Ny -2 gives 32 before the
                // doubling below.
                value = (uint)Math.Abs((float)stateData.Ny * 16);
                settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.G_FORCE.GetHashCode()).FirstOrDefault();
                // This also returns when the product truncates to 0, that is, when |Ny| is below
                // 1/16.
                if (settingDetails == null || value <= 0 || !settingDetails.value)
                {
                    return;
                }

                // Positive Ny drives the four seat motors, each gated by the enable flag passed
                // beside it.
                if (stateData.Ny > 0)
                {
                    vibrateMotors(SeatMotors.SeatFL.GetHashCode(), settingDetails.IsSecondMotorOn, length, value);
                    vibrateMotors(SeatMotors.SeatFR.GetHashCode(), settingDetails.IsFirstMotorOn, length, value);
                    vibrateMotors(SeatMotors.SeatRL.GetHashCode(), settingDetails.IsFourthMotorOn, length, value);
                    vibrateMotors(SeatMotors.SeatRR.GetHashCode(), settingDetails.IsThirdMotorOn, length, value);
                }
                else if (stateData.Ny < 0)
                {
                    // Negative Ny drives the four back motors at twice the strength, so Ny -2
                    // sends 64.
                    value *= 2;

                    vibrateMotors(SeatMotors.BackHL.GetHashCode(), settingDetails.IsEightMotorOn, length, value);
                    vibrateMotors(SeatMotors.BackHR.GetHashCode(), settingDetails.IsSeventhMotorOn, length, value);
                    vibrateMotors(SeatMotors.BackLL.GetHashCode(), settingDetails.IsFifthMotorOn, length, value);
                    vibrateMotors(SeatMotors.BackLR.GetHashCode(), settingDetails.IsSixethMotorOn, length, value);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends handling of this packet, and effects not yet sent for it are
                // skipped.
                Api.Log.writeLog("telemetryDataWarThunderState", ex, Api.Log.LogLeval.ERROR);
            }
        }

        #endregion War Thunder data

        #region ILSturmovic data

        /// <summary>
        /// Sends the ACCELERATION_G_FOURCE effect with length 100 from one IL-2 motion packet.
        /// </summary>
        public void telemetryDataIL2SturmovicMotion(IXLANO.Games.IL_2_Sturmovik.Motion.MotionData motionData)
        {
            try
            {
                GameSettingDetailsModel settingDetails;

                uint value = 255;
                uint length = 16;

                // accZ is truncated before the test, so 4.9 becomes 4 and is skipped. Only
                // readings of 5 or more fire.
                if ((int)motionData.accZ > 4)
                {
                    settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
                    // il2IndicatorCount comes from the state handler. Until a state packet with a
                    // positive length has arrived, the larger scale is used. For example, accZ 5
                    // gives 10 after that, or 300 before it.
                    value = (uint)(il2IndicatorCount > 0 ? (int)motionData.accZ * 2 : (int)motionData.accZ * 60);

                    if (settingDetails != null && settingDetails.value)
                    {
                        length = 100;
                        sendDataToMotors(settingDetails, length, value);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged under this handler's name, and the packet is dropped.
                Api.Log.writeLog("telemetryDataIL2SturmovicMotion", ex, Api.Log.LogLeval.ERROR);
            }
        }

        /// <summary>
        /// Called per IL-2 state packet. It records il2IndicatorCount first so the motion handler can
        /// pick its scale.
        /// </summary>
        public void telemetryDataIL2SturmovicState(IXLANO.Games.IL_2_Sturmovik.State.StateData stateData)
        {
            try
            {
                GameSettingDetailsModel settingDetails;

                uint value = 255;
                // length is never reassigned in this method, so every effect here is sent with 70.
                uint length = 70;

                // The count is stored before any block that can throw, so the motion handler sees
                // the latest count even when a later block fails.
                il2IndicatorCount = stateData.indicatorCount;

                // Compute Gear
                if (stateData.LandingGearPosition[0] > 0 || stateData.LandingGearPosition[1] > 0 || stateData.LandingGearPosition[2] > 0 || stateData.LandingGearPosition[3] > 0)
                {
                    // All four entries are summed and divided by LandingGearCount. For example,
                    // 0.5, 0.5, 0, 0 with a count of 2 gives 0.5.
                    var averageGearPosition = (stateData.LandingGearPosition[0] + stateData.LandingGearPosition[1] + stateData.LandingGearPosition[2] + stateData.LandingGearPosition[3]) / stateData.LandingGearCount;

                    // Only a change fires. landingGear is shared with the War Thunder handler, and
                    // since this block runs only when some entry is positive, a fully retracted
                    // reading never updates it.
                    if (averageGearPosition != landingGear)
                    {
                        if (averageGearPosition > landingGear)
                        {
                            // Extending: 0.5 gives 127.5, truncated to 127. A fully extended 1
                            // gives 0, which the value > 0 test skips.
                            value = (uint)(255 - (averageGearPosition * 255));
                        }
                        else
                        {
                            // Retracting: 0.5 gives 255 - 50 * 2.5 = 130.
                            value = (uint)(255 - (100 - averageGearPosition * 100) * 2.5);
                        }

                        // The average is stored before the lookup, so an unchanged position on the
                        // next packet sends nothing.
                        landingGear = averageGearPosition;

                        settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.LANDING_GEAR.GetHashCode()).FirstOrDefault();

                        if (settingDetails != null && value > 0 && settingDetails.value)
                        {
                            sendDataToMotors(settingDetails, length, value);
                        }
                    }
                }

                // Compute Stall
                if (stateData.StallBuffetAmplitude > 0 && stateData.StallBuffetAmplitude < 1 && stateData.AboveGroundLevelMetres > 10)
                {
                    // Amplitude 0.3 gives 500. The range check keeps the value below 1667, and the
                    // height check suppresses stall buffet within 10 m of the ground.
                    value = (uint)(stateData.StallBuffetAmplitude * 10000 / 6);

                    settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.STALL.GetHashCode()).FirstOrDefault();

                    if (settingDetails != null && value > 0 && settingDetails.value)
                    {
                        sendDataToMotors(settingDetails, length, value);
                    }
                }

                // G Forces
                if (stateData.Gforce > 0 || stateData.Gforce < 0)
                {
                    if (stateData.AboveGroundLevelMetres > 10)
                    {
                        // Gforce 1.0 gives 500, and Gforce -0.5 gives 250 before the doubling
                        // below.
                        value = (uint)Math.Abs(stateData.Gforce * 500);

                        settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.G_FORCE.GetHashCode()).FirstOrDefault();

                        if (settingDetails != null && value > 0 && settingDetails.value)
                        {
                            // Positive G drives the seat motors, and negative G drives the back
                            // motors at double strength, the same split as in the War Thunder
                            // handler.
                            if (stateData.Gforce > 0)
                            {
                                vibrateMotors(SeatMotors.SeatFL.GetHashCode(), settingDetails.IsSecondMotorOn, length, value);
                                vibrateMotors(SeatMotors.SeatFR.GetHashCode(), settingDetails.IsFirstMotorOn, length, value);
                                vibrateMotors(SeatMotors.SeatRL.GetHashCode(), settingDetails.IsFourthMotorOn, length, value);
                                vibrateMotors(SeatMotors.SeatRR.GetHashCode(), settingDetails.IsThirdMotorOn, length, value);
                            }
                            else if (stateData.Gforce < 0)
                            {
                                // Gforce -0.5 therefore sends 500 to each back motor.
                                value = value * 2;

                                vibrateMotors(SeatMotors.BackHL.GetHashCode(), settingDetails.IsEightMotorOn, length, value);
                                vibrateMotors(SeatMotors.BackHR.GetHashCode(), settingDetails.IsSeventhMotorOn, length, value);
                                vibrateMotors(SeatMotors.BackLL.GetHashCode(), settingDetails.IsFifthMotorOn, length, value);
                                vibrateMotors(SeatMotors.BackLR.GetHashCode(), settingDetails.IsSixethMotorOn, length, value);
                            }
                        }
                    }
                }

                // Flaps
                if (stateData.FlapsPosition > 0)
                {
                    // The effect fires only when the position differs from the shared flaps field,
                    // which the War Thunder handler also writes.
                    if (stateData.FlapsPosition > 0 && flaps != stateData.FlapsPosition)
                    {
                        if (stateData.FlapsPosition > flaps)
                        {
                            // Extending: for example, 0.4 gives 153, which the halving below
                            // takes to 76.
                            value = (uint)(255 - (stateData.FlapsPosition * 255));
                        }
                        else
                        {
                            // Retracting: for example, 0.4 gives 105, which the halving below
                            // takes to 52.
                            value = (uint)(255 - (100 - stateData.FlapsPosition * 100) * 2.5);
                        }

                        // The raw position is stored, not the halved intensity, so the next
                        // comparison is against the game's own value.
                        flaps = stateData.FlapsPosition;
                        value = (uint)(value * 0.5);

                        settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.FLAPS.GetHashCode()).FirstOrDefault();

                        if (settingDetails != null && settingDetails.value)
                        {
                            sendDataToMotors(settingDetails, length, value);
                        }
                    }
                }

                // Airbreak
                if (stateData.AirBrakePosition > 0)
                {
                    // Unlike flaps and gear, the air brake sends on every packet while its
                    // position is above 0: 0.5 gives 127.
                    value = (uint)(stateData.AirBrakePosition * 255);

                    settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.SPEED_AIR_BREAK.GetHashCode()).FirstOrDefault();

                    if (settingDetails != null && settingDetails.value && value > 0)
                    {
                        sendDataToMotors(settingDetails, length, value);
                    }
                }

                // RPM
                if (stateData.RPM[0] > 0 || stateData.RPM[1] > 0 || stateData.RPM[2] > 0 || stateData.RPM[3] > 0)
                {
                    settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.RPMS.GetHashCode()).FirstOrDefault();
                    // The four entries are summed and divided by EngineCount, then the cast result
                    // is divided by 15 as integers. For example, 1800, 1800, 0, 0 with a count of
                    // 2 gives 1800, then 120.
                    value = (uint)((stateData.RPM[0] + stateData.RPM[1] + stateData.RPM[2] + stateData.RPM[3]) / stateData.EngineCount) / 15;

                    if (settingDetails != null && settingDetails.value)
                    {
                        sendDataToMotors(settingDetails, length, value);
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("telemetryDataIL2SturmovicState", ex, Api.Log.LogLeval.ERROR);
            }
        }

        /// <summary>
        /// Maps an event object to a one-shot effect by its runtime type. Any other type, including
        /// null, matches no case and sends nothing.
        /// </summary>
        public void telemetryDataIL2SturmovicEvent(object eventData)
        {
            try
            {
                GameSettingDetailsModel settingDetails;

                // Every event sends 255 except gun fire, which sends 150. length defaults to 70
                // and is changed to 1 for gun fire, 100 for collisions, 250 for bombs and 200 for
                // rockets.
                uint value = 255;
                uint length = 70;

                switch (eventData)
                {
                    case IXLANO.Games.IL_2_Sturmovik.Events.DamageEvent _:
                        // Damage events use the default length of 70.
                        settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.DAMAGE.GetHashCode()).FirstOrDefault();

                        if (settingDetails != null && settingDetails.value)
                        {
                            sendDataToMotors(settingDetails, length, value);
                        }
                        break;

                    case IXLANO.Games.IL_2_Sturmovik.Events.CollisionEvent _:
                        settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.COLLISIONS.GetHashCode()).FirstOrDefault();

                        if (settingDetails != null && settingDetails.value)
                        {
                            length = 100;
                            sendDataToMotors(settingDetails, length, value);
                        }
                        break;

                    case IXLANO.Games.IL_2_Sturmovik.Events.GunFiredEvent _:
                        settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.GUN_FIRE.GetHashCode()).FirstOrDefault();
                        if (settingDetails != null && settingDetails.value)
                        {
                            value = 150;
                            // A length of 1 makes each shot the shortest pulse in this handler.
                            length = 1;
                            sendDataToMotors(settingDetails, length, value);
                        }
                        break;

                    case IXLANO.Games.IL_2_Sturmovik.Events.HitEvent _:
                        // Hit events share the DAMAGE setting with damage events, so one setting
                        // toggles both.
                        settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.DAMAGE.GetHashCode()).FirstOrDefault();

                        if (settingDetails != null && settingDetails.value)
                        {
                            sendDataToMotors(settingDetails, length, value);
                        }
                        break;

                    case IXLANO.Games.IL_2_Sturmovik.Events.BombReleaseEvent _:
                        settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.BOMBS.GetHashCode()).FirstOrDefault();

                        if (settingDetails != null && settingDetails.value)
                        {
                            length = 250;
                            sendDataToMotors(settingDetails, length, value);
                        }
                        break;

                    case IXLANO.Games.IL_2_Sturmovik.Events.RocketLaunchEvent _:
                        settingDetails = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Effects.ROCKETS.GetHashCode()).FirstOrDefault();

                        if (settingDetails != null && settingDetails.value)
                        {
                            length = 200;
                            sendDataToMotors(settingDetails, length, value);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged under this handler's name, and the event is dropped.
                Api.Log.writeLog("telemetryDataIL2SturmovicEvent", ex, Api.Log.LogLeval.ERROR);
            }
        }

        #endregion ILSturmovic data
    }
}
