/*
 * Turns flight-simulator telemetry and a sound-card audio level into vibration commands for up to
 * eight seat and back motors. Each MSFS effect (engine, landing gear, flaps, G-force, air brake,
 * stall, suspension) is looked up in Database.gameSettingDetails and only plays when its setting
 * row exists and its value flag is true. telemetryDataMSFS and telemetryDataSoundCard compute an
 * amplitude and duration, sendDataToMotors and the sound path fan them out to each motor, and
 * vibrateMotors issues the single-step command to vibroPadObject. The fields landingGear, lflaps,
 * rflaps, lSpoilers and rSpoilers keep the last position seen, so gear, flaps and spoilers react
 * to changes between calls.
 */
namespace IXLANO.Games
{
    using JalreRex;
    using IXLANO.Api;
    using IXLANO.Database;
    using IXLANO.Games.MSFS2020;
    using IXLANO.Models;
    using IXLANO.Models.GameControl;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class GameControlEffects
    {
        #region MSFS
        /// <summary>
        /// Send Telemetry data to the motors 
        /// </summary>
        /// <param name="objGameSettingDetails"></param>
        /// <param name="duration"></param>
        /// <param name="intensity"></param>
        /// <param name="scaleByIntensity"></param>
        private void sendDataToMotors(GameSettingDetailsModel objGameSettingDetails, uint duration, uint intensity, bool scaleByIntensity = false)
        {

            // Any exception is logged rather than rethrown, so one bad setting row does not stop
            // the telemetry loop that calls this.
            try
            {
                // currentGameId caches the saved game id, so vibroPadObject.timerSleep is only
                // reassigned when that setting changes, not on every call.
                if (this.currentGameId != BRIVODOR.Properties.Settings.Default.currentGameId)
                {
                    this.currentGameId = BRIVODOR.Properties.Settings.Default.currentGameId;
                    if (currentGameId == Common.GameList.IRACING.GetHashCode())
                    {
                        this.vibroPadObject.timerSleep = 16;
                    }
                    else
                    {
                        this.vibroPadObject.timerSleep = 50;
                    }
                }

                // A null setting, such as when a caller's FirstOrDefault finds no matching control
                // name, is skipped silently and no motor is driven.
                if (objGameSettingDetails != null)
                {
                    Int32 amplitude = 0;
                    // The amplitude combines the setting's VibrationIntensity and Intensity and
                    // scales the product to 0..255 by 2.55. For example, VibrationIntensity 80 and
                    // Intensity 50 give 80*50/100 = 40, then 2.55*40 = 102. An Intensity of 0 or
                    // less leaves the amplitude at 0.
                    if (objGameSettingDetails.Intensity > 0)
                    {
                        amplitude = (Int32)(2.55 * (objGameSettingDetails.VibrationIntensity * objGameSettingDetails.Intensity / 100));
                    }

                    if (scaleByIntensity)
                    {
                        // With scaleByIntensity the amplitude is scaled by intensity/255, so
                        // intensity 255 leaves it unchanged and intensity 128 roughly halves it.
                        // The multiply runs before the divide so integer division does not round
                        // it to zero.
                        amplitude = (amplitude * (Int32)intensity) / 255;
                    }

                    // All eight motors get the same duration and amplitude. Each motor's own
                    // IsXMotorOn flag decides whether vibrateMotors plays it.
                    vibrateMotors(Common.SeatMotors.SeatFR.GetHashCode(), objGameSettingDetails.IsFirstMotorOn, duration, (UInt32)amplitude);
                    vibrateMotors(Common.SeatMotors.SeatFL.GetHashCode(), objGameSettingDetails.IsSecondMotorOn, duration, (UInt32)amplitude);
                    vibrateMotors(Common.SeatMotors.SeatRR.GetHashCode(), objGameSettingDetails.IsThirdMotorOn, duration, (UInt32)amplitude);
                    vibrateMotors(Common.SeatMotors.SeatRL.GetHashCode(), objGameSettingDetails.IsFourthMotorOn, duration, (UInt32)amplitude);
                    vibrateMotors(Common.SeatMotors.BackLL.GetHashCode(), objGameSettingDetails.IsFifthMotorOn, duration, (UInt32)amplitude);
                    vibrateMotors(Common.SeatMotors.BackLR.GetHashCode(), objGameSettingDetails.IsSixethMotorOn, duration, (UInt32)amplitude);
                    vibrateMotors(Common.SeatMotors.BackHR.GetHashCode(), objGameSettingDetails.IsSeventhMotorOn, duration, (UInt32)amplitude);
                    vibrateMotors(Common.SeatMotors.BackHL.GetHashCode(), objGameSettingDetails.IsEightMotorOn, duration, (UInt32)amplitude);
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("sendDataToMotors", ex, IXLANO.Api.Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Send Telemetry data to the Sound  card
        /// </summary>
        /// <param name="duration"></param>
        /// <param name="audioLevel"></param>
        public void telemetryDataSoundCard(UInt32 duration, decimal audioLevel)
        {
            try
            {
                // Only the first SOUND setting row is used. If there is no row, or its value flag
                // is false, the audio level is ignored.
                GameSettingDetailsModel soundSetting = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.SOUND.GetHashCode()).FirstOrDefault();
                if (soundSetting != null && soundSetting.value)
                {
                    // The cast to UInt32 drops the fraction, so any audioLevel below 1 gives 0
                    // and nothing plays.
                    uint amplitude = (UInt32)audioLevel;
                    if (amplitude > 0)
                    {
                        // When VibrationIntensity is 0 or 100 and above, the truncated audio level
                        // is kept as it is. For example, audioLevel 50 with intensity 100 stays 50
                        // and becomes 150 after the tripling below.
                        if (soundSetting.VibrationIntensity < 100 && soundSetting.VibrationIntensity > 0 && amplitude > 0)
                        {
                            // The amplitude is divided and then multiplied by itself again, so the
                            // result is about VibrationIntensity no matter the audioLevel. For
                            // example, audioLevel 50 with intensity 40 gives 50*(4000/50)/100 = 40.
                            // This only runs when intensity is between 1 and 99.
                            amplitude = (UInt32)((amplitude * ((long)soundSetting.VibrationIntensity * 100 / amplitude)) / 100);
                        }
                        // 3x by default
                        amplitude *= 3;

                        // The sound path calls vibrateMotors directly rather than
                        // sendDataToMotors, so no 2.55 or intensity/255 scaling is applied here.
                        vibrateMotors(Common.SeatMotors.SeatFR.GetHashCode(), soundSetting.IsFirstMotorOn, duration, amplitude);
                        vibrateMotors(Common.SeatMotors.SeatFL.GetHashCode(), soundSetting.IsSecondMotorOn, duration, amplitude);
                        vibrateMotors(Common.SeatMotors.SeatRR.GetHashCode(), soundSetting.IsThirdMotorOn, duration, amplitude);
                        vibrateMotors(Common.SeatMotors.SeatRL.GetHashCode(), soundSetting.IsFourthMotorOn, duration, amplitude);
                        vibrateMotors(Common.SeatMotors.BackLL.GetHashCode(), soundSetting.IsFifthMotorOn, duration, amplitude);
                        vibrateMotors(Common.SeatMotors.BackLR.GetHashCode(), soundSetting.IsSixethMotorOn, duration, amplitude);
                        vibrateMotors(Common.SeatMotors.BackHR.GetHashCode(), soundSetting.IsSeventhMotorOn, duration, amplitude);
                        vibrateMotors(Common.SeatMotors.BackHL.GetHashCode(), soundSetting.IsEightMotorOn, duration, amplitude);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("telemetryDataSoundCard", ex, IXLANO.Api.Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// used to vrate motors for including gforce,left right,forward and backward motors
        /// </summary>
        /// <param name="motorId"></param>
        /// <param name="isMotorOn"></param>
        /// <param name="duration"></param>
        /// <param name="amplitude"></param>
        private void vibrateMotors(int motorId, bool isMotorOn, UInt32 duration, UInt32 amplitude)
        {
            try
            {
                // Nothing happens when there is no vibration pad or the motor is switched off in
                // the setting. A disabled motor gets no stop command from this method.
                if (vibroPadObject != null && isMotorOn)
                {
                    // Audio mode is switched off before every play.
                    vibroPadObject.SetAudioMode(false);
                    uint vibrationTarget = 0;
                    // One duration and one amplitude form a single-step pattern for the one motor.
                    uint[] durations = { duration };
                    uint[] amplitudes = { amplitude };

                    // isMotorOn is already known to be true here, so the stop branch below is
                    // not reached from this method.
                    if (isMotorOn)
                    {
                        // The target is a bit mask with only the bit for motorId set. For example,
                        // motorId 3 gives 1 << 3 = 8.
                        vibrationTarget |= (uint)(1 << motorId);
                        vibroPadObject.PlayVibration(vibrationTarget, false, durations, amplitudes, motorId, null);
                    }
                    else
                    {
                        vibroPadObject.StopVibrationById(motorId);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("vibrateMotors", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Conver Telemetry Data into Vibrations
        /// </summary>
        /// <param name="data"></param>
        public void telemetryDataMSFS(MSFSConnection.StructData data)
        {
            try
            {

                // The amplitude and duration start at 255 and 16. The effect branches below
                // overwrite the amplitude, and only the G-force branch sets the duration again.
                uint amplitude = 255;
                uint duration = 16;
                double SpeedKnots = data.AirspeedTrueInKnot;
                // SpeedKnots is the true airspeed with a floor of 100. The engine, gear, and
                // changed flaps and spoilers formulas use it, so below 100 knots they act as if at
                // 100. The unchanged flaps and spoilers branches and the suspension branch use the
                // raw airspeed.
                if (SpeedKnots < 100) { SpeedKnots = 100; }

                // The query collects every ENGINE row whose value flag is on. Each row is later
                // picked by its ControlName, compared in upper case so the match ignores case.
                List<GameSettingDetailsModel> lstEngineMotors = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ENGINE.GetHashCode()).ToList().Where(x => x.value).ToList();
                if (lstEngineMotors.Count > 0)
                {
                    // Only 1, 2 and 4 engines are handled. Any other count, or a single engine at
                    // zero RPM, sends no engine vibration.
                    if (data.NumberOfEngines == 1 && data.GeneralEngPctMaxRpm1 > 0)
                    {
                        // An engine's amplitude is its RPM value times SpeedKnots over 100, capped
                        // at 255. For example, 80 at 150 knots gives 120. At or below 100 knots it
                        // equals the RPM value.
                        amplitude = (UInt32)Math.Min((data.GeneralEngPctMaxRpm1 * SpeedKnots) / 100, 255);
                        sendDataToMotors(lstEngineMotors.Where(x => x.ControlName.ToUpper() == "ALL").FirstOrDefault(), duration, amplitude, true);
                    }
                    else if (data.NumberOfEngines == 2)
                    {
                        if (data.GeneralEngPctMaxRpm1 > 0 || data.GeneralEngPctMaxRpm2 > 0)
                        {
                            // Each engine drives its own side. Engine 1 maps to LEFT and engine 2
                            // to RIGHT, and one side still plays when the other is at zero.
                            uint amplitudeForLeft = (UInt32)Math.Min((data.GeneralEngPctMaxRpm1 * SpeedKnots) / 100, 255);
                            uint amplitudeForRight = (UInt32)Math.Min((data.GeneralEngPctMaxRpm2 * SpeedKnots) / 100, 255);
                            sendDataToMotors(lstEngineMotors.Where(x => x.ControlName.ToUpper() == "LEFT").FirstOrDefault(), duration, amplitudeForLeft, true);
                            sendDataToMotors(lstEngineMotors.Where(x => x.ControlName.ToUpper() == "RIGHT").FirstOrDefault(), duration, amplitudeForRight, true);
                        }
                    }
                    else if (data.NumberOfEngines == 4)
                    {
                        if (data.GeneralEngPctMaxRpm1 > 0 || data.GeneralEngPctMaxRpm2 > 0 || data.GeneralEngPctMaxRpm3 > 0 || data.GeneralEngPctMaxRpm4 > 0)
                        {
                            uint amplitudeForEngine1 = (UInt32)Math.Min((data.GeneralEngPctMaxRpm1 * SpeedKnots) / 100, 255);
                            uint amplitudeForEngine2 = (UInt32)Math.Min((data.GeneralEngPctMaxRpm2 * SpeedKnots) / 100, 255);
                            uint amplitudeForEngine3 = (UInt32)Math.Min((data.GeneralEngPctMaxRpm3 * SpeedKnots) / 100, 255);
                            uint amplitudeForEngine4 = (UInt32)Math.Min((data.GeneralEngPctMaxRpm4 * SpeedKnots) / 100, 255);
                            // Engines 1 to 4 map to FRONT LEFT, REAR LEFT, FRONT RIGHT and REAR
                            // RIGHT in that order.
                            sendDataToMotors(lstEngineMotors.Where(x => x.ControlName.ToUpper() == "FRONT LEFT").FirstOrDefault(), duration, amplitudeForEngine1, true);
                            sendDataToMotors(lstEngineMotors.Where(x => x.ControlName.ToUpper() == "REAR LEFT").FirstOrDefault(), duration, amplitudeForEngine2, true);
                            sendDataToMotors(lstEngineMotors.Where(x => x.ControlName.ToUpper() == "FRONT RIGHT").FirstOrDefault(), duration, amplitudeForEngine3, true);
                            sendDataToMotors(lstEngineMotors.Where(x => x.ControlName.ToUpper() == "REAR RIGHT").FirstOrDefault(), duration, amplitudeForEngine4, true);
                        }
                    }
                }

                GameSettingDetailsModel objGameSettingDetails = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.LANDING_GEAR.GetHashCode()).FirstOrDefault();
                if (data.GearPosition > 0 && objGameSettingDetails != null && objGameSettingDetails.value && data.GearPosition > 0)
                {
                    // Gear only vibrates when its position differs from the last one stored in
                    // landingGear, so a steady gear position stays silent.
                    if (data.AirspeedTrueInKnot > 0 && landingGear != (float)data.GearPosition)
                    {
                        // When the gear position rises, the amplitude is SpeedKnots minus the
                        // capped gear term, floored at 0. For example, gear 50 at 200 knots gives
                        // 200 - 100 = 100. When it falls, the amplitude is just the capped term.
                        if ((float)data.GearPosition > landingGear)
                        {
                            amplitude = (UInt32)Math.Max(SpeedKnots - Math.Min((data.GearPosition * SpeedKnots) / 100, 255), 0);
                        }
                        else
                        {
                            amplitude = (UInt32)Math.Min((data.GearPosition * SpeedKnots) / 100, 255);
                        }
                        // The new position is stored before the send, so the next call compares
                        // against it.
                        landingGear = (float)data.GearPosition;
                        sendDataToMotors(objGameSettingDetails, duration, amplitude, true);
                    }
                }

                objGameSettingDetails = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.FLAPS.GetHashCode()).FirstOrDefault();
                // When both flap values are 0, nothing is sent and lflaps and rflaps keep their
                // old values.
                if (data.TrailingEdgeFlapsLeftPercent > 0 || data.TrailingEdgeFlapsRightPercent > 0)
                {
                    if (objGameSettingDetails != null && objGameSettingDetails.value)
                    {

                        if (data.TrailingEdgeFlapsLeftPercent > 0 && lflaps != (float)data.TrailingEdgeFlapsLeftPercent)
                        {
                            // Percent*100*speed/100 equals percent*speed. The result is not capped
                            // here; sendDataToMotors then scales it by intensity/255.
                            amplitude = (UInt32)((data.TrailingEdgeFlapsLeftPercent * 100 * SpeedKnots) / 100);
                            lflaps = (float)data.TrailingEdgeFlapsLeftPercent;
                            sendDataToMotors(objGameSettingDetails, duration, amplitude, true);
                        }
                        else
                        {
                            amplitude = (UInt32)((data.TrailingEdgeFlapsLeftPercent * 100 * data.AirspeedTrueInKnot) / 100);
                            sendDataToMotors(objGameSettingDetails, duration, amplitude, true);
                        }

                        // The right flap is checked on its own against rflaps, so one call can
                        // send two flap commands.
                        if (data.TrailingEdgeFlapsRightPercent > 0 && rflaps != (float)data.TrailingEdgeFlapsRightPercent)
                        {
                            amplitude = (UInt32)((data.TrailingEdgeFlapsRightPercent * 100 * SpeedKnots) / 100);
                            rflaps = (float)data.TrailingEdgeFlapsRightPercent;
                            sendDataToMotors(objGameSettingDetails, duration, amplitude, true);
                        }
                        else
                        {
                            amplitude = (UInt32)((data.TrailingEdgeFlapsRightPercent * 100 * data.AirspeedTrueInKnot) / 100);
                            sendDataToMotors(objGameSettingDetails, duration, amplitude, true);
                        }
                    }
                }

                // The G-force rows are read before the G value is checked. They hold only rows
                // whose value flag is on, each picked by the FRONT or REAR control name.
                List<GameSettingDetailsModel> lstGForceMotors = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.G_FORCE.GetHashCode()).ToList().Where(x => x.value).ToList();
                if (data.GForce > 0 || data.GForce < 0)
                {
                    // G-force only plays while SimOnGround is false. Positive g
                    // drives the FRONT motors and negative g drives the REAR motors.
                    if (lstGForceMotors.Count > 0 && !data.SimOnGround)
                    {
                        duration = 16;
                        // The amplitude is the absolute G value times 25, with the fraction
                        // dropped. For example, 2 g gives 50 and -1.5 g gives 37.
                        amplitude = (UInt32)Math.Abs(data.GForce * 100 / 4);
                        if (data.GForce > 0)
                        {
                            sendDataToMotors(lstGForceMotors.Where(x => x.ControlName.ToUpper() == "FRONT").FirstOrDefault(), duration, amplitude, true);
                        }
                        else if (data.GForce < 0)
                        {
                            sendDataToMotors(lstGForceMotors.Where(x => x.ControlName.ToUpper() == "REAR").FirstOrDefault(), duration, amplitude, true);
                        }
                    }
                }

                // Air brake follows the same scheme as the flaps. lSpoilers and rSpoilers hold the
                // last handle positions, and unchanged or zero positions are sent with the raw
                // airspeed.
                objGameSettingDetails = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.SPEED_AIR_BREAK.GetHashCode()).FirstOrDefault();
                if (data.SpoilersHandleLeftPosition > 0 || data.SpoilersHandleRightPosition > 0)
                {
                    if (objGameSettingDetails != null && objGameSettingDetails.value)
                    {
                        if (data.SpoilersHandleLeftPosition > 0 && lSpoilers != (float)data.SpoilersHandleLeftPosition)
                        {
                            amplitude = (UInt32)((data.SpoilersHandleLeftPosition * 100 * SpeedKnots) / 100);
                            lSpoilers = (float)data.SpoilersHandleLeftPosition;
                            sendDataToMotors(objGameSettingDetails, duration, amplitude, true);
                        }
                        else
                        {
                            amplitude = (UInt32)((data.SpoilersHandleLeftPosition * 100 * data.AirspeedTrueInKnot) / 100);
                            sendDataToMotors(objGameSettingDetails, duration, amplitude, true);
                        }

                        if (data.SpoilersHandleRightPosition > 0 && rSpoilers != (float)data.SpoilersHandleRightPosition)
                        {
                            amplitude = (UInt32)((data.SpoilersHandleRightPosition * 100 * SpeedKnots) / 100);
                            rSpoilers = (float)data.SpoilersHandleRightPosition;
                            sendDataToMotors(objGameSettingDetails, duration, amplitude, true);
                        }
                        else
                        {
                            amplitude = (UInt32)((data.SpoilersHandleRightPosition * 100 * data.AirspeedTrueInKnot) / 100);
                            sendDataToMotors(objGameSettingDetails, duration, amplitude, true);
                        }
                    }
                }

                // Stall strength falls as the indicator rises, as 255 minus 1.4 times it. For
                // example, 100 gives 115 and 179 gives 4. It plays only below 180 and while the
                // airspeed is positive.
                if (data.AngleOfAttackIndicator < 180)
                {
                    if (data.AngleOfAttackIndicator < 180 && data.AirspeedTrueInKnot > 0)
                    {
                        amplitude = (UInt32)Math.Max((255 - (data.AngleOfAttackIndicator * 1.4)), 0);
                        objGameSettingDetails = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.STALL.GetHashCode()).FirstOrDefault();
                        if (objGameSettingDetails != null && objGameSettingDetails.value)
                        {
                            sendDataToMotors(objGameSettingDetails, duration, amplitude, true);
                        }
                    }
                }

                // Suspension plays only on the ground with positive airspeed.
                if (data.SimOnGround)
                {
                    if (data.SimOnGround && data.AirspeedTrueInKnot > 0)
                    {
                        // Ground roll is 1.41 times the raw true airspeed, so 100 knots gives 141.
                        // It only plays while SimOnGround is true.
                        amplitude = (UInt32)(data.AirspeedTrueInKnot * 1.41);
                        objGameSettingDetails = Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.Suspension.GetHashCode()).FirstOrDefault();
                        if (objGameSettingDetails != null && objGameSettingDetails.value)
                        {
                            sendDataToMotors(objGameSettingDetails, duration, amplitude, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("telemetryDataMSFS", ex, IXLANO.Api.Log.LogLeval.ERROR, true);
            }
        }
        #endregion
    }
}
