/*
 * Tests that feed game telemetry into a GameControlEffects instance and check the vibrations it
 * queues on a Pad. The telemetry arrives as structs built in the test, as UDP datagrams on
 * loopback, or as frames in a simulated iRacing shared-memory map. Each test first calls load to
 * choose a game and the effects switched on, then sends frames and drains the queue with played(),
 * comparing distinct (duration, amplitude) pairs or motor indices. Static state is shared across
 * tests: Constant.IsiRacingScreen, GameControlEffects.maxRpm, speedF1 and previousAcc, and the
 * Database.Database.gameSettingDetails list, so tests set what they rely on before use. A first
 * frame usually seeds the previous gear, revs or suspension travel, and its output is drained
 * before the frame under test.
 */
using BRIVODOR.Properties;
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Games;
using IXLANO.Games.AssettoCorsa;
using IXLANO.Games.Automobilista;
using IXLANO.Games.BeamNgDrive;
using IXLANO.Games.DirtRally;
using IXLANO.Games.Forza;
using IXLANO.Games.IRacing;
using IXLANO.Games.Minecraft;
using IXLANO.Games.MSFS2020;
using IXLANO.Games.RaceRoom.Data;
using IXLANO.Games.rFactor2.Structs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// GameControlEffects with each game's settings rows from the database template (a database
    /// of its own per test), watching what it queues on the pad: JalreRex_Class's static effects
    /// queue, which nothing plays while no pad is open.
    /// </summary>
    public class EffectsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new test class instance for every test, so the per-instance
        /// previous-frame state starts empty each time; static fields on GameControlEffects do not
        /// reset this way.
        /// </summary>
        private readonly GameControlEffects effects = new GameControlEffects();
        /// <summary>
        /// Replaced on every load call, so a test that loads two games ends up reading from the
        /// second pad.
        /// </summary>
        private Pad pad;
        /// <summary>
        /// Used to change sliders, toggles and buttons after loading; the rows themselves are read
        /// through the static gameSettingDetails list.
        /// </summary>
        private Database.Database dataBase;

        /// <summary>
        /// xUnit calls this after each test; clearing IsiRacingScreen keeps the iRacing mode that
        /// some tests switch on from leaking into later tests in the same process.
        /// </summary>
        public void Dispose()
        {
            pad?.Dispose();
            Constant.IsiRacingScreen = false;
        }

        /// <summary>
        /// Loads the game's rows (a database of its own) with every effect off but the given ones,
        /// as the user's toggles do.
        /// </summary>
        private void load(GameList game, params Effects[] on)
        {
            // Tests such as the gear and RPM ones call load a second time, so the previous pad is
            // disposed before the new one replaces it.
            pad?.Dispose();
            pad = new Pad(game, on);
            dataBase = new Database.Database();
        }

        private Models.GameControl.GameSettingDetailsModel row(Effects effect, string controlName)
        {
            // Single throws unless exactly one row matches both the effect id and the control
            // name, so the template must hold one row per pair, for example SPEED with "ALL".
            return Database.Database.gameSettingDetails.Single(x => x.Game_Setting_Id == (int)effect && x.ControlName == controlName);
        }

        /// <summary>Takes every vibration queued so far: motor index, duration, amplitude.</summary>
        private List<(int motor, uint duration, uint amplitude)> played() => pad.played(0);

        /// <summary>The distinct (duration, amplitude) pulses, whatever the motors.</summary>
        private static List<(uint, uint)> pulses(List<(int motor, uint duration, uint amplitude)> queued)
        {
            // Distinct merges the same pulse queued on several motors into one pair, and the sort
            // orders by duration and then amplitude, so queue order never matters:
            // (60,102),(16,72) becomes (16,72),(60,102).
            return queued.Select(p => (p.duration, p.amplitude)).Distinct().OrderBy(p => p).ToList();
        }

        private static List<int> motors(List<(int motor, uint duration, uint amplitude)> queued)
        {
            // Each motor appears once, in ascending order, however many pulses it got.
            return queued.Select(p => p.motor).Distinct().OrderBy(m => m).ToList();
        }

        // Motors of the template's corner rows (IsThirdMotorOn and IsFourthMotorOn are read from
        // each other's column): FRONT LEFT SeatFL, FRONT RIGHT SeatFR, REAR LEFT SeatRL, REAR
        // RIGHT SeatRR.
        private const int FL = (int)SeatMotors.SeatFL, FR = (int)SeatMotors.SeatFR, RL = (int)SeatMotors.SeatRL, RR = (int)SeatMotors.SeatRR;

        #region sendDataToMotors

        /// <summary>
        /// Both sliders are set to 80 and the master to 50. The first frame, in gear 2, only seeds
        /// the previous gear, so that the gear 3 frame counts as a shift.
        /// </summary>
        [Fact]
        public void AmplitudeIsSliderTimesMasterAndScaledBySpeedOnlyWhenAsked()
        {
            load(GameList.FORZA_MOTORSPORT, Effects.SPEED, Effects.GEAR_SHIFT);
            Assert.True(dataBase.updateVibrationIntensity((int)Effects.SPEED, 80, (int)GameList.FORZA_MOTORSPORT, 0));
            Assert.True(dataBase.updateVibrationIntensity((int)Effects.GEAR_SHIFT, 80, (int)GameList.FORZA_MOTORSPORT, 0));
            Assert.True(dataBase.updateVibrationIntensityForAllControls(50));
            effects.telemetryDataForza7(new DataPacket { Speed = 10, Gear = 2 });
            // Drains the first frame's pulses so the assertion sees only the second frame.
            played();

            // 2.55 * (80 * 50 / 100) = 102. Speed 50 m/s is 180 on 0..255, so the speed effect
            // plays 102 * 180 / 255 = 72; the gear shift does not scale by speed and plays 102.
            effects.telemetryDataForza7(new DataPacket { Speed = 50, Gear = 3 });
            Assert.Equal(new List<(uint, uint)> { (16, 72), (60, 102) }, pulses(played()));

            // With the master at 0 both effects still queue their pulses, but with amplitude 0, as
            // the next assertion shows.
            Assert.True(dataBase.updateVibrationIntensityForAllControls(0));
            effects.telemetryDataForza7(new DataPacket { Speed = 50, Gear = 4 });
            Assert.Equal(new List<(uint, uint)> { (16, 0), (60, 0) }, pulses(played()));
        }

        /// <summary>
        /// The speed row starts with all eight buttons on, which drives motors 0 to 7. Clearing
        /// five buttons leaves three motors.
        /// </summary>
        [Fact]
        public void OnlyTheMotorsSwitchedOnForTheEffectAreDriven()
        {
            load(GameList.FORZA_MOTORSPORT, Effects.SPEED);
            effects.telemetryDataForza7(new DataPacket { Speed = 50 });
            Assert.Equal(Enumerable.Range(0, 8).ToList(), motors(played()));

            // Game_SD_Id identifies the row that setGameSettingDetailData changes below.
            int speedRow = row(Effects.SPEED, "ALL").Game_SD_Id;
            foreach (int button in new[] { 2, 3, 5, 6, 7 })
            {
                // Writes 0 for one button of the speed row, switching that motor off for this
                // effect only.
                Assert.True(dataBase.setGameSettingDetailData(speedRow, button, 0));
            }
            effects.telemetryDataForza7(new DataPacket { Speed = 50 });
            // Buttons 1, 4 and 8 stay on.
            Assert.Equal(new List<int> { (int)SeatMotors.SeatFR, (int)SeatMotors.SeatRL, (int)SeatMotors.BackHL }, motors(played()));
        }

        /// <summary>
        /// SPEED is loaded on and then switched off through the database, so only RPMS is left to
        /// queue a pulse.
        /// </summary>
        [Fact]
        public void DisabledEffectPlaysNothing()
        {
            load(GameList.FORZA_MOTORSPORT, Effects.SPEED, Effects.RPMS);
            Assert.True(dataBase.updateSingleGameSettings((int)Effects.SPEED, false, (int)GameList.FORZA_MOTORSPORT, 0));
            effects.telemetryDataForza7(new DataPacket { Speed = 50, CurrentEngineRpm = 6000, EngineMaxRpm = 8000 });
            // Only the revs: 255 * 6000 / 8000 = 191.
            Assert.Equal(new List<(uint, uint)> { (16, Pad.full(191)) }, pulses(played()));
        }

        #endregion

        #region Rules

        /// <summary>
        /// The first frame has no earlier gear to compare with, and a repeated gear is no change,
        /// so both queue nothing. Only the 2 to 3 frame pulses.
        /// </summary>
        [Fact]
        public void GearChangePulsesAndAMissedGearPulsesToo()
        {
            load(GameList.FORZA_MOTORSPORT, Effects.GEAR_SHIFT);
            effects.telemetryDataForza7(new DataPacket { Speed = 20, Gear = 2 });
            Assert.Empty(played());
            effects.telemetryDataForza7(new DataPacket { Speed = 20, Gear = 2 });
            Assert.Empty(played());
            effects.telemetryDataForza7(new DataPacket { Speed = 20, Gear = 3 });
            Assert.Equal(new List<(uint, uint)> { (60, 254) }, pulses(played()));

            // iRacing: a change that skips a gear up is also a missed gear (200 ms); a downshift is not.
            Constant.IsiRacingScreen = true;
            // Reloading disposes the Forza pad; from here on, pulses are read from the iRacing
            // one.
            load(GameList.IRACING, Effects.GEAR_SHIFT, Effects.MISSED_GEAR);
            // A fresh instance, so the gear remembered from the Forza frames above is not compared
            // with the iRacing gears.
            var iRacing = new GameControlEffects();
            using (var sim = new IRacingSim())
            {
                // Seeds gear 2, so nothing plays yet.
                sim.frame(iRacing, ("Gear", 2));
                Assert.Empty(played());
                sim.frame(iRacing, ("Gear", 3));
                Assert.Equal(new List<(uint, uint)> { (60, 254) }, pulses(played()));
                // 3 to 5 skips gear 4, so both the 60 ms shift and the 200 ms missed-gear pulse
                // are queued.
                sim.frame(iRacing, ("Gear", 5));
                Assert.Equal(new List<(uint, uint)> { (60, 254), (200, 254) }, pulses(played()));
                // 5 to 4 is a one-gear downshift, so only the shift pulse plays.
                sim.frame(iRacing, ("Gear", 4));
                Assert.Equal(new List<(uint, uint)> { (60, 254) }, pulses(played()));
            }
        }

        /// <summary>
        /// The threshold is max minus idle: 8000 - 800 = 7200. So 7100 stays quiet and 7300 plays a
        /// full 254 for 16 ms.
        /// </summary>
        [Fact]
        public void RpmAlertAboveMaxLessIdleAndRpmScaledToThePeakSeenUntilReset()
        {
            load(GameList.FORZA_MOTORSPORT, Effects.RPM_ALERT);
            effects.telemetryDataForza7(new DataPacket { Speed = 30, CurrentEngineRpm = 7100, EngineMaxRpm = 8000, EngineIdleRpm = 800 });
            Assert.Empty(played());
            effects.telemetryDataForza7(new DataPacket { Speed = 30, CurrentEngineRpm = 7300, EngineMaxRpm = 8000, EngineIdleRpm = 800 });
            Assert.Equal(new List<(uint, uint)> { (16, 254) }, pulses(played()));

            // iRacing scales the revs against the highest seen, 7000 until more is seen; leaving
            // the game page sets maxRpm back to 0.
            Constant.IsiRacingScreen = true;
            load(GameList.IRACING, Effects.RPMS);
            // maxRpm is static, and an earlier test may have raised it, so it is cleared before
            // the first frame.
            GameControlEffects.maxRpm = 0;
            using (var sim = new IRacingSim())
            {
                // Against the 7000 fallback: 255 * 3500 / 7000 = 127.5, expected as 127.
                sim.frame(effects, ("RPM", 3500f));
                Assert.Equal(new List<(uint, uint)> { (16, Pad.full(127)) }, pulses(played()));
                sim.frame(effects, ("RPM", 8000f));
                // 8000 raises the peak, so 4000 now gives 255 * 4000 / 8000 = 127, and the 8000
                // frame itself gave 255.
                sim.frame(effects, ("RPM", 4000f));
                Assert.Equal(new List<(uint, uint)> { (16, Pad.full(127)), (16, Pad.full(255)) }, pulses(played()));
                // Clearing the peak again brings back the 7000 fallback, so 3500 plays 127 once
                // more.
                GameControlEffects.maxRpm = 0;
                sim.frame(effects, ("RPM", 3500f));
                Assert.Equal(new List<(uint, uint)> { (16, Pad.full(127)) }, pulses(played()));
            }
        }

        [Fact]
        public void RpmAlertStaysQuietWhileTheGameReportsNoMaxRpm()
        {
            // Automobilista 2: within 50 rpm of the limit; then a frame with no revs and no limit,
            // as in the menus.
            load(GameList.AMS_2, Effects.RPM_ALERT);
            // 8000 - 7960 = 40, which is inside the 50 rpm window, so an 80 ms full pulse plays.
            effects.telemetryDataAutoPC2PC3(new UDPTelemetryData { sRpm = 7960, sMaxRpm = 8000 });
            Assert.Equal(new List<(uint, uint)> { (80, 254) }, pulses(played()));
            // A default struct has 0 rpm and a 0 limit. 0 is within 50 of 0, yet nothing plays,
            // because a missing limit silences the alert.
            effects.telemetryDataAutoPC2PC3(new UDPTelemetryData());
            Assert.Empty(played());

            // DiRT Rally 2.0: within 5 of the limit, then the same empty frame.
            load(GameList.DIRT_RALLY_2, Effects.RPM_ALERT);
            // 800 - 798 = 2, which is inside the 5 rpm window.
            effects.telemetryDirtRally2(new DirtRallyEnum.DirtRallGameData { rpm = 798, max_rpm = 800 });
            Assert.Equal(new List<(uint, uint)> { (16, 254) }, pulses(played()));
            // The same all-zero frame, and the same silence as for Automobilista 2.
            effects.telemetryDirtRally2(new DirtRallyEnum.DirtRallGameData());
            Assert.Empty(played());
        }

        /// <summary>
        /// Every corner starts level at 0.4, so that the second frame's changes are measured from
        /// there.
        /// </summary>
        [Fact]
        public void SuspensionPulsesOnlyWhereTravelRises()
        {
            load(GameList.FORZA_MOTORSPORT, Effects.Suspension);
            var level = new DataPacket { Speed = 20, NormalizedSuspensionTravelFrontLeft = 0.4f, NormalizedSuspensionTravelFrontRight = 0.4f, NormalizedSuspensionTravelRearLeft = 0.4f, NormalizedSuspensionTravelRearRight = 0.4f };
            effects.telemetryDataForza7(level);
            // Drains whatever the seeding frame queued.
            played();

            // Front left rises 0.15 (1000 * 0.15 = 150), rear right falls.
            effects.telemetryDataForza7(new DataPacket { Speed = 20, NormalizedSuspensionTravelFrontLeft = 0.55f, NormalizedSuspensionTravelFrontRight = 0.4f, NormalizedSuspensionTravelRearLeft = 0.4f, NormalizedSuspensionTravelRearRight = 0.3f });
            var queued = played();
            // Only the front left rose. The rear right fell by 0.1, and a fall plays nothing.
            Assert.Equal(new List<int> { FL }, motors(queued));
            Assert.Equal(new List<(uint, uint)> { (16, Pad.full(150)) }, pulses(queued));
        }

        /// <summary>
        /// Only the front right wheel is on the strip, and only that corner has suspension travel.
        /// </summary>
        [Fact]
        public void RumbleStripPulsesTheWheelOnIt()
        {
            load(GameList.FORZA_MOTORSPORT, Effects.ROAD_RUMBLE);
            // 5 * 40 m/s * travel 0.5 = 100.
            effects.telemetryDataForza7(new DataPacket { Speed = 40, NormalizedSuspensionTravelFrontRight = 0.5f, WheelOnRumbleStripFrontRight = 1 });
            var queued = played();
            // The pulse goes to the front right motor alone.
            Assert.Equal(new List<int> { FR }, motors(queued));
            Assert.Equal(new List<(uint, uint)> { (16, Pad.full(100)) }, pulses(queued));
        }

        /// <summary>
        /// Runs once with the Forza 7 handler and once with the Horizon 5 handler, chosen below.
        /// </summary>
        [Theory]
        [InlineData(GameList.FORZA_MOTORSPORT)]
        [InlineData(GameList.FORZA_HORIZON_5)]
        public void GameWithFewerCornerRowsStillPlaysItsRearWheels(GameList game)
        {
            // A game whose rumble and suspension settings have rows for the left wheels only.
            load(game, Effects.ROAD_RUMBLE, Effects.Suspension);
            // Removes these rows from the static list for every game and effect, which leaves the
            // left corners, and any other names, in place.
            Database.Database.gameSettingDetails.RemoveAll(x => x.ControlName == "FRONT RIGHT" || x.ControlName == "REAR RIGHT");
            // The cast gives both branches of the conditional operator the same delegate type.
            Action<DataPacket> telemetry = game == GameList.FORZA_MOTORSPORT ? effects.telemetryDataForza7 : (Action<DataPacket>)effects.telemetryDataForza5;
            // Seeds zero travel at 20 m/s so the next frame's 0.5 counts as a rise.
            telemetry(new DataPacket { Speed = 20 });
            played();

            telemetry(new DataPacket { Speed = 40, NormalizedSuspensionTravelRearLeft = 0.5f, SurfaceRumbleRearLeft = 1 });
            // Suspension rise 1000 * 0.5 = 500 (scaleByIntensity: 254 * 500 / 255), rumble 5 * 40 * 0.5 = 100.
            var queued = played();
            Assert.Equal(new List<int> { RL }, motors(queued));
            // Integer division: 254 * 500 = 127000, and 127000 / 255 = 498.
            Assert.Equal(new List<(uint, uint)> { (16, Pad.full(100)), (16, 254 * 500 / 255) }, pulses(queued));
        }

        /// <summary>
        /// Assetto Corsa and F1 23, each with only the left corner rows.
        /// </summary>
        [Fact]
        public void AcAndF123SuspensionWithFewerCornerRowsStillPlayTheRearWheel()
        {
            // Assetto Corsa over UDP: a rear left rise of 2^-9 * 50000 = 97.
            load(GameList.ASSETO_CORSA, Effects.Suspension);
            Database.Database.gameSettingDetails.RemoveAll(x => x.ControlName == "FRONT RIGHT" || x.ControlName == "REAR RIGHT");
            effects.telemetryDataAC(new AcConverter.RTCarInfo { speed_Kmh = 50, suspensionHeight = new[] { 0.5f, 0.5f, 0.5f, 0.5f } });
            // Only the rear left height changes, by 0.001953125. Times 50000 this is 97.66, and 97
            // is expected, so the fraction is dropped.
            effects.telemetryDataAC(new AcConverter.RTCarInfo { speed_Kmh = 50, suspensionHeight = new[] { 0.5f, 0.5f, 0.501953125f, 0.5f } });
            var queued = played();
            Assert.Equal(new List<int> { RL }, motors(queued));
            Assert.Equal(new List<(uint, uint)> { (16, Pad.full(97)) }, pulses(queued));

            // F1 23 motion ex while moving: a rear left rise of 0.5 * 100 = 50.
            load(GameList.F1_23, Effects.Suspension);
            Database.Database.gameSettingDetails.RemoveAll(x => x.ControlName == "FRONT RIGHT" || x.ControlName == "REAR RIGHT");
            // speedF1 is static; setting it to 100 puts the car in motion before the motion
            // packets arrive.
            GameControlEffects.speedF1 = 100;
            // Every wheel sits at 10 except the rear left, which is given as the argument.
            F1_2023.MotionEx motionEx(float rearLeft) => new F1_2023.MotionEx { PacketType = F1_2023.PacketType.MotionEx, SuspensionPosition = new F1_2023.WheelDataArray { FrontLeft = 10, FrontRight = 10, RearLeft = rearLeft, RearRight = 10 } };
            // Seeds all four wheels at 10.
            effects.motionExtraTelemetryDataF12023(motionEx(10));
            effects.motionExtraTelemetryDataF12023(motionEx(10.5f));
            queued = played();
            Assert.Equal(new List<int> { RL }, motors(queued));
            Assert.Equal(new List<(uint, uint)> { (16, Pad.full(50)) }, pulses(queued));
        }

        /// <summary>
        /// Runs the same front left and rear right setup for rFactor 2, F1 25 and BeamNG.drive.
        /// </summary>
        [Fact]
        public void SuspensionRowsOfSomeCornersStillPlayTheRearRight()
        {
            // Suspension rows for the front left and the rear right only; the rear right rises.
            void corners(GameList game)
            {
                // Each call reloads, so the removal below applies to that game's freshly loaded
                // rows.
                load(game, Effects.Suspension);
                Database.Database.gameSettingDetails.RemoveAll(x => x.ControlName == "FRONT RIGHT" || x.ControlName == "REAR LEFT");
            }

            // rFactor 2: ride height 0.5 to 0.5078125, 9000 * 0.0078125 = 70 for 1 ms.
            corners(GameList.RFACTOR_2);
            // The speed is given as the z component of the local velocity. The wheel array needs
            // four entries for the four corners.
            var car = new VehicleTelemetry { mLocalVel = new Vec3 { z = 20 }, mWheels = new Wheel[4] };
            for (int i = 0; i < 4; i++) car.mWheels[i].mRideHeight = 0.5;
            // Seeds ride height 0.5 on every wheel.
            effects.telemetryDataRFactor2(car);
            // Index 3 is the wheel the assertion expects on RR.
            car.mWheels[3].mRideHeight = 0.5078125;
            effects.telemetryDataRFactor2(car);
            // The whole queue is compared, including the motor: exactly one 1 ms pulse on RR.
            Assert.Equal(new List<(int, uint, uint)> { (RR, 1, Pad.full(70)) }, played());

            // F1 25 motion ex: 0.5 to 1, 130 * 0.5 = 65.
            corners(GameList.F1_25);
            // As in the F1 23 case, speedF1 marks the car as moving.
            GameControlEffects.speedF1 = 100;
            var motionEx = new F1_2025.Packets.MotionExPacket { PacketType = F1_2025.Enums.PacketType.MotionEx, SuspensionPosition = new F1_2025.Packets.WheelDataArray { FrontLeft = 0.5f, FrontRight = 0.5f, RearLeft = 0.5f, RearRight = 0.5f } };
            effects.motionExTelemetryF12025(motionEx);
            // The packet is reused, with only the rear right changed between the two calls.
            motionEx.SuspensionPosition.RearRight = 1f;
            effects.motionExTelemetryF12025(motionEx);
            Assert.Equal(new List<(int, uint, uint)> { (RR, 16, Pad.full(65)) }, played());

            // BeamNG.drive: 0.5 to 0.5625, 1200 * 0.0625 = 75.
            corners(GameList.BEAMNG_DRIVE);
            var packet = new BeamNGTelemetryPacket { speed = 20, suspension_position_fl = 0.5f, suspension_position_fr = 0.5f, suspension_position_rl = 0.5f, suspension_position_rr = 0.5f };
            effects.beamNgDriveTelemetry(packet);
            // Rear right rises 0.0625; 1200 * 0.0625 = 75.
            packet.suspension_position_rr = 0.5625f;
            effects.beamNgDriveTelemetry(packet);
            // Again the whole queue is compared: one 16 ms pulse on RR.
            Assert.Equal(new List<(int, uint, uint)> { (RR, 16, Pad.full(75)) }, played());
        }

        /// <summary>
        /// One frame with both revs and wheel lock switched on checks that each keeps its own
        /// duration.
        /// </summary>
        [Fact]
        public void RaceRoomRevsLeaveTheLaterEffectsTheirOwnLength()
        {
            load(GameList.RACE_ROOM, Effects.RPMS, Effects.WHEEL_LOCK);
            // Revs for 1 ms; every tire stopped at 72 km/h locks its wheel for 16 ms.
            effects.telemtryRaceRoom(new Shared { CarSpeed = 20, EngineRps = 600, MaxEngineRps = 800 });
            // 20 m/s is 72 km/h. 600 of 800 rps plays 1 ms at 254, and the locked wheels play 16
            // ms at 254.
            Assert.Equal(new List<(uint, uint)> { (1, 254), (16, 254) }, pulses(played()));
        }

        /// <summary>
        /// Adds LRshockDefl as an extra float channel, which stays at 0 in every frame.
        /// </summary>
        [Fact]
        public void IRacingWheelLockAndSlipPulseTheWheelTheyHappenOn()
        {
            Constant.IsiRacingScreen = true;
            load(GameList.IRACING, Effects.WHEEL_LOCK, Effects.WHEEL_SLIP);
            using (var sim = new IRacingSim("LRshockDefl"))
            {
                // Locking: braking 0.5 at 30 m/s and -2 g; 2 * 108 km/h * 0.5 = 108.
                GameControlEffects.previousAcc = 0;
                sim.frame(effects, ("Gear", 3), ("Speed", 30f), ("Brake", 0.5f), ("LongAccel", -2.5f));
                var queued = played();
                Assert.Equal(new List<int> { RL }, motors(queued));
                // 254 * 108 = 27432, and 27432 / 255 = 107, through integer division.
                Assert.Equal(new List<(uint, uint)> { (30, 254 * 108 / 255) }, pulses(queued));

                // Spinning: full throttle, 1 g, RPM rising 50 a frame; 50 * 4 = 200.
                sim.frame(effects, ("Gear", 3), ("Speed", 30f), ("Throttle", 1f), ("LongAccel", 1.5f), ("RPM", 5000f));
                played();
                // RPM up 50 from the last frame.
                sim.frame(effects, ("Gear", 3), ("Speed", 30f), ("Throttle", 1f), ("LongAccel", 1.5f), ("RPM", 5050f));
                queued = played();
                Assert.Equal(new List<int> { RL }, motors(queued));
                Assert.Equal(new List<(uint, uint)> { (60, Pad.full(200)) }, pulses(queued));

                // RPM steady at full throttle: no slip, whatever strength the acceleration left.
                sim.frame(effects, ("Gear", 3), ("Speed", 30f), ("Throttle", 1f), ("LongAccel", 1.5f), ("RPM", 5050f));
                Assert.Empty(played());
            }
        }

        /// <summary>
        /// Only the driver count changes between frames; the car's own count stays at 2 throughout.
        /// </summary>
        [Fact]
        public void IRacingIncidentPulsesOncePerNewIncident()
        {
            Constant.IsiRacingScreen = true;
            load(GameList.IRACING, Effects.INCIDENT);
            using (var sim = new IRacingSim())
            {
                // In a team session the driver's count and the car's own count differ.
                sim.frame(effects, ("PlayerCarDriverIncidentCount", 4), ("PlayerCarMyIncidentCount", 2));
                // The first frame already counts as a new incident: 500 ms at 254.
                Assert.Equal(new List<(uint, uint)> { (500, 254) }, pulses(played()));
                sim.frame(effects, ("PlayerCarDriverIncidentCount", 4), ("PlayerCarMyIncidentCount", 2));
                // Unchanged counts play nothing.
                Assert.Empty(played());
                sim.frame(effects, ("PlayerCarDriverIncidentCount", 5), ("PlayerCarMyIncidentCount", 2));
                // The driver count 4 to 5 pulses again.
                Assert.Equal(new List<(uint, uint)> { (500, 254) }, pulses(played()));
            }
        }

        [Fact]
        public void MsfsFourEnginesPlayWhenOnlyTheSecondRuns()
        {
            load(GameList.MICROSOFT_FLIGHT_SIMULATOR, Effects.ENGINE);
            // Four engines: the app switches the engine effect to mode 0 (four corners).
            Assert.True(dataBase.updateEffectMode((int)GameList.MICROSOFT_FLIGHT_SIMULATOR, (int)Effects.ENGINE, 0, 0));
            dataBase.getSingleGameSettings((int)GameList.MICROSOFT_FLIGHT_SIMULATOR, 0);
            // Engine 2 alone at 60 % of its max RPM (GeneralEngRpm2, which the amplitude does not
            // use, left at 0), 100 knots: 60.
            effects.telemetryDataMSFS(new MSFSConnection.StructData { NumberOfEngines = 4, AirspeedTrueInKnot = 100, GeneralEngPctMaxRpm2 = 60 });
            var queued = played();
            // Contains checks only the rear left pulse; any other queued pulses are not compared.
            Assert.Contains((RL, 16u, Pad.full(60)), queued);
        }

        [Fact]
        public void MinecraftPulseTrainsStartOnceTheirSettingIsSwitchedOn()
        {
            // Loaded with no effect switched on.
            load(GameList.MINECRAFT);
            // Walking, then sprinting and sneaking, while their settings are off.
            effects.minecraftTelemetry(new MinecraftTelemetryData { X = 1 });
            effects.minecraftTelemetry(new MinecraftTelemetryData { X = 1, Sprinting = true, Sneaking = true });
            Assert.Empty(played());

            // The three settings are switched on through the database, the way the user's toggles
            // do it.
            foreach (Effects effect in new[] { Effects.MOVEMENT, Effects.SPRINT, Effects.SNEAK })
            {
                Assert.True(dataBase.updateSingleGameSettings((int)effect, true, (int)GameList.MINECRAFT, 0));
            }
            // Walking: two pulses of 200; sprinting and sneaking: four of 250 each.
            effects.minecraftTelemetry(new MinecraftTelemetryData { X = 2 });
            // Two pulses on eight motors make 16 queued entries, which is the number passed in.
            Assert.Equal(new List<(uint, uint)> { (1, Pad.full(200)) }, pulses(pad.played(16)));
            effects.minecraftTelemetry(new MinecraftTelemetryData { X = 2, Sprinting = true, Sneaking = true });
            // Four pulses each for sprint and sneak on eight motors: (4 + 4) * 8 = 64 entries.
            var trains = pad.played(64);
            Assert.Equal(64, trains.Count);
            Assert.Equal(new List<(uint, uint)> { (1, Pad.full(250)) }, pulses(trains));
        }

        #endregion

        #region Games

        /// <summary>
        /// Binds port 0 on loopback so the system picks a free port, reads that port, and releases
        /// the socket before returning.
        /// </summary>
        private static int freePort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        /// <summary>
        /// Sends one datagram to the loopback port from a throwaway client.
        /// </summary>
        private static void send(int port, byte[] datagram)
        {
            using (var sender = new UdpClient())
                sender.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <summary>
        /// A datagram arrives while nothing is subscribed; a second, sent after subscribing, must
        /// still be delivered.
        /// </summary>
        [Fact]
        public void UdpDatagramBeforeAnySubscriberDoesNotStopReceiving()
        {
            int port = freePort();
            var connection = new UdpGameConnection(port, "127.0.0.1");
            try
            {
                send(port, new byte[] { 1 });
                // Gives the receiver time to take the first datagram while there is still no
                // handler.
                Thread.Sleep(200);
                int received = 0;
                connection.OnReciveDataFromGame += (s, e) => Interlocked.Increment(ref received);
                send(port, new byte[] { 2 });
                // Polls for at most 200 * 10 ms = 2 s.
                for (int i = 0; i < 200 && received == 0; i++) Thread.Sleep(10);
                // Exactly one, so the early datagram was not handed to the handler later.
                Assert.Equal(1, received);
            }
            finally { connection.DisconnectUDP(); }
        }

        [Theory]
        [InlineData(232, GameList.FORZA_MOTORSPORT)]   // Sled
        [InlineData(311, GameList.FORZA_MOTORSPORT)]   // Forza Motorsport 7 Dash
        [InlineData(324, GameList.FORZA_HORIZON_5)]    // Forza Horizon 4/5
        [InlineData(331, GameList.FORZA_MOTORSPORT)]   // Forza Motorsport (2023) Dash
        public void ForzaDatagramReachesTheEffects(int length, GameList game)
        {
            load(game, Effects.SPEED, Effects.BREAK, Effects.RPMS);
            // The dash fields start at 244 for the 324-byte Horizon packet and at 232 for 311 and
            // 331. The 232-byte sled packet has none, shown as -1.
            int dash = length == 232 ? -1 : length == 324 ? 244 : 232;
            byte[] datagram = new byte[length];
            BitConverter.GetBytes(8000f).CopyTo(datagram, 8);   // EngineMaxRpm
            BitConverter.GetBytes(800f).CopyTo(datagram, 12);   // EngineIdleRpm
            BitConverter.GetBytes(6000f).CopyTo(datagram, 16);  // CurrentEngineRpm
            if (dash > 0)
            {
                // Speed is a float 12 bytes into the dash part.
                BitConverter.GetBytes(50f).CopyTo(datagram, dash + 12);  // Speed
                // Brake is a single byte, 72 bytes into the dash part.
                datagram[dash + 72] = 100;                                // Brake
            }

            int port = freePort();
            var forza = new ClsForza(port, "127.0.0.1");
            // As GameViewModel.telemetryDataForza picks the handler by the current game.
            forza.OnReceiveDataFromGame += (s, e) =>
            {
                // Picks the handler from the saved current game id, so the Horizon case goes to
                // telemetryDataForza5.
                if (Settings.Default.currentGameId == (int)GameList.FORZA_MOTORSPORT) effects.telemetryDataForza7(e.gameData);
                else effects.telemetryDataForza5(e.gameData);
            };
            try
            {
                send(port, datagram);
                // With a dash, brake 100, speed 50 m/s (180) and revs 255 * 6000 / 8000 = 191 all
                // play; the sled packet carries only the revs.
                var expected = dash > 0
                    ? new List<(uint, uint)> { (16, Pad.full(100)), (16, Pad.full(180)), (16, Pad.full(191)) }
                    : new List<(uint, uint)> { (16, Pad.full(191)) };
                // Each pulse is queued on eight motors, so the count passed to played is 8 per
                // expected pulse.
                Assert.Equal(expected, pulses(pad.played(8 * expected.Count)));
            }
            finally
            {
                // Stops receiving before disposing the connection.
                forza.DisconnectUDP();
                forza.Dispose();
            }
        }

        [Fact]
        public void MinecraftDatagramsReachTheEffects()
        {
            load(GameList.MINECRAFT, Effects.RECEIVE_DAMAGE, Effects.FALL, Effects.JUMP);
            int port = freePort();
            // The connection is built from a port alone; the address is set in the settings before
            // construction.
            Settings.Default.gameIpAddress = "127.0.0.1";
            var minecraft = new MinecraftConnection(port);
            // Telemetry events go straight into minecraftTelemetry, with no game-page handler in
            // between.
            minecraft.OnTelemetryReceived += effects.minecraftTelemetry;
            try
            {
                // Not a telemetry object: dropped, and receiving goes on.
                send(port, Encoding.UTF8.GetBytes("hello"));
                // Health 15.5 is taken as damage, which the next assertion expects at 250 for 16
                // ms.
                send(port, Encoding.UTF8.GetBytes("{\"X\":0,\"Z\":0,\"Health\":15.5,\"Fall\":0}"));
                // Damage: 250 for 16 ms.
                Assert.Equal(new List<(uint, uint)> { (16, Pad.full(250)) }, pulses(pad.played(8)));
                // The log folder must hold exactly one file, and the rejected "hello" datagram is
                // logged under this handler name.
                Assert.Contains("_connection_OnReciveDataFromGame", File.ReadAllText(Directory.GetFiles(Path.Combine(Constant.ApplicationDatabasePath, Log.folderName)).Single()));

                // A fall of 4.8 blocks: 4 * 25 = 100 for 30 ms; a jump in the same sample keeps
                // the defaults, 255 for 16 ms.
                send(port, Encoding.UTF8.GetBytes("{\"X\":0,\"Z\":0,\"Health\":15.5,\"Fall\":4.8,\"Jump\":true}"));
                // 4.8 blocks is counted as 4 whole blocks; 4 * 25 = 100 for the fall, next to the
                // jump's 254 for 16 ms.
                Assert.Equal(new List<(uint, uint)> { (16, 254), (30, Pad.full(100)) }, pulses(pad.played(16)));
            }
            finally
            {
                // Unsubscribes first, so no late datagram reaches the effects while the connection
                // shuts down.
                minecraft.OnTelemetryReceived -= effects.minecraftTelemetry;
                minecraft.DisconnectUDP();
                minecraft.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// iRacing's side of the telemetry map, in the public SDK layout, with the variables
        /// GameControlEffects reads (plus any extra float channels named); each frame goes through
        /// ClsRSDKWrapper's event into telemetryUpdateiRacing, as the game page joins them.
        /// </summary>
        private sealed class IRacingSim : IDisposable
        {
            /// <summary>
            /// The variable headers start right after the 112-byte header, at 144 bytes each.
            /// </summary>
            private const int HeaderSize = 112, VarHeaderSize = 144;
            /// <summary>
            /// Each entry pairs a name with the value written into its header's type field; every
            /// value takes 4 bytes in a buffer row.
            /// </summary>
            private static readonly (string name, int type)[] standard =
            {
                ("Gear", 2), ("RPM", 4), ("Speed", 4), ("Brake", 4), ("Throttle", 4), ("IsOnTrack", 1),
                ("IsReplayPlaying", 1), ("LongAccel", 4), ("ShiftIndicatorPct", 4), ("WindVel", 4),
                ("PlayerCarDriverIncidentCount", 2), ("PlayerCarMyIncidentCount", 2), ("BrakeRaw", 4),
                ("BrakeABSactive", 1), ("LFshockVel", 4), ("RFshockVel", 4), ("LRshockVel", 4),
                ("RRshockVel", 4), ("VelocityY", 4)
            };
            /// <summary>
            /// The standard entries followed by any extra float channels.
            /// </summary>
            private readonly (string name, int type)[] vars;
            /// <summary>
            /// With the 19 standard variables: 112 + 19 * 144 = 2848, where the first of three data
            /// buffers begins.
            /// </summary>
            private readonly int firstBuf;
            private readonly MemoryMappedFile map;
            private readonly MemoryMappedViewAccessor view;
            private readonly ClsRSDKWrapper wrapper;
            private readonly BlockingCollection<IRacingDataEventArgs> frames = new BlockingCollection<IRacingDataEventArgs>();
            private int tick;

            public IRacingSim(params string[] extraFloats)
            {
                vars = standard.Concat(extraFloats.Select(name => (name, 4))).ToArray();
                firstBuf = HeaderSize + vars.Length * VarHeaderSize;
                // CreateNew fails if the name is already mapped, so each sim must be disposed
                // before another is built; the tests use using blocks.
                map = MemoryMappedFile.CreateNew("Local\\IRSDKMemMapFileName", firstBuf + 3 * vars.Length * 4);
                view = map.CreateViewAccessor();
                // Writes the variable count at 24, the header offset at 28, 3 buffers at 32 and
                // the row length (4 bytes per variable) at 36.
                view.Write(24, vars.Length);
                view.Write(28, HeaderSize);
                view.Write(32, 3);
                view.Write(36, vars.Length * 4);
                for (int i = 0; i < vars.Length; i++)
                {
                    // Each variable header has its type at 0, its offset in the row at 4, a count
                    // of 1 at 8 and its ASCII name at 16.
                    long position = HeaderSize + i * VarHeaderSize;
                    view.Write(position, vars[i].type);
                    view.Write(position + 4, i * 4);
                    view.Write(position + 8, 1);
                    byte[] name = Encoding.ASCII.GetBytes(vars[i].name);
                    view.WriteArray(position + 16, name, 0, name.Length);
                }
                // Three 16-byte buffer descriptors start at 48, each holding a tick and then that
                // buffer's offset.
                for (int b = 0; b < 3; b++)
                {
                    // Tick -1: no frame yet, so the wrapper reports nothing before the first one.
                    view.Write(48 + b * 16, -1);
                    view.Write(48 + b * 16 + 4, firstBuf + b * vars.Length * 4);
                }
                view.Write(4, 1);
                // Built after the map is filled, so the wrapper finds the full layout when it
                // opens the map.
                wrapper = new ClsRSDKWrapper();
                // Frames are collected here so that frame() can wait for the one it just
                // published.
                wrapper.OnReciveDataFromGame += (sender, e) => frames.Add(e);
            }

            /// <summary>
            /// Publishes one frame (on track; anything not given is 0) and hands it to the effects.
            /// </summary>
            public void frame(GameControlEffects effects, params (string name, object value)[] values)
            {
                // Buffers rotate 1, 2, 0 as the tick goes 1, 2, 3; tick 4 writes to buffer 1
                // again.
                tick++;
                long data = firstBuf + (tick % 3) * vars.Length * 4;
                for (int i = 0; i < vars.Length; i++)
                {
                    // Takes the first value given for the name; IsOnTrack falls back to true and
                    // every other missing value to null.
                    object value = values.Where(v => v.name == vars[i].name).Select(v => v.value).FirstOrDefault()
                        ?? (vars[i].name == "IsOnTrack" ? (object)true : null);
                    // The boxed type decides the bytes written, so float channels need float
                    // values (30f, not 30). Null or any other type writes 0.
                    if (value is float f) view.Write(data + i * 4, f);
                    else if (value is int n) view.Write(data + i * 4, n);
                    else if (value is bool flag) view.Write(data + i * 4, flag ? 1 : 0);
                    else view.Write(data + i * 4, 0);
                }
                // The tick is written after the values, so it announces a buffer that is already
                // filled.
                view.Write(48 + (tick % 3) * 16, tick);
                // Waits up to 5 s for the wrapper's event and fails the test if it never comes.
                Assert.True(frames.TryTake(out IRacingDataEventArgs e, 5000), "no iRacing frame");
                // Hands the data and the variable headers from the event to the effects, as the
                // game page does.
                effects.telemetryUpdateiRacing(e.gameData, e.varHeader);
            }

            /// <summary>
            /// Disposes the wrapper before the view and the map, which frees the mapping name for
            /// the next sim.
            /// </summary>
            public void Dispose()
            {
                wrapper.Dispose();
                view.Dispose();
                map.Dispose();
            }
        }
    }
}
