/*
 * Tests the seat pad library JalreRex_Class against a SeatPad object. The SeatPad serves the pad's
 * side of port COM7 and records each text command the library sends, with its arrival time.
 * connect plugs the pad in, opens the library, turns audio mode and logging off, and waits until
 * communication starts. Tests then play, stop, close or unplug and check the recorded commands: M
 * plus a motor digit and a level on a 0 to 100 scale, A0 or A1 for audio mode, and P for a poll.
 * Dispose stops and closes the library before disposing the SeatPad, then restores the current
 * directory and XDG_DATA_HOME.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BRIVODOR.Properties;
using FakePad;
using IXLANO.Common;
using IXLANO.Games.Forza;
using JalreRex;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// The seat pad library against the fake pad (stubs/FakePad) on a pseudo-terminal, called as DashboardViewModel,
    /// GameControlEffects, GameViewModel and TroubleshootViewModel call it. Needs the modem-line shim that
    /// tests/run.sh preloads.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// This is the USB instance id under which the seat is found. The first test uses a
        /// different id that the library does not accept.
        /// </summary>
        private const string PadId = @"USB\VID_0483&PID_EE96\PAD01";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ixlano-device-" + Guid.NewGuid().ToString("N"));
        private readonly string previousDirectory = Environment.CurrentDirectory;
        private readonly string previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        /// <summary>
        /// connect creates both objects, so Dispose checks them for null when a test did not
        /// connect.
        /// </summary>
        private SeatPad fake;
        private JalreRex_Class pad;

        public DeviceTests()
        {
            Directory.CreateDirectory(dir);
            // Mono opens the port "COM7" in the current directory, where the WMI stand-in lists the serial ports.
            Environment.CurrentDirectory = dir;
            // The library's log file (LocalApplicationData).
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
        }

        public void Dispose()
        {
            if (pad != null)
            {
                // This runs while the SeatPad still exists, because closing writes a zero level to
                // every motor.
                pad.StopVibration();
                pad.Close();
            }
            fake?.Dispose();
            Environment.CurrentDirectory = previousDirectory;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previousDataHome);
            Directory.Delete(dir, true);
        }

        /// <summary>Plugs the pad in and connects it as DashboardViewModel.usbControlConnection(true) does.</summary>
        private void connect(uint intensity = 128)
        {
            // Intensity is the value the pad reports back as its vibration intensity, as the
            // settings test reads it.
            fake = new SeatPad(dir, "COM7", PadId) { Intensity = intensity };
            pad = new JalreRex_Class(true);
            // Detection by device id must succeed before Open.
            Assert.True(pad.CheckIfDevConnected());
            Assert.True(pad.Open());
            pad.SetAudioMode(false);
            pad.LogFile_Control(false);
            // Communication becomes active only after Open returns, so it is polled for up to 3 s.
            Assert.True(waitUntil(() => pad.DeviceCommunicationActive, 3000));
        }

        private static bool waitUntil(Func<bool> condition, int timeoutMs)
        {
            // Checks the condition every 10 ms and returns false once the deadline has passed.
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }

        private static SeatPad.Command[] motorCommands(IEnumerable<SeatPad.Command> commands, int motor) =>
            commands.Where(c => c.Text.StartsWith("M" + motor)).ToArray();

        /// <summary>
        /// The level is the text after the two-character prefix, so M174 gives 74.
        /// </summary>
        private static uint level(SeatPad.Command command) => uint.Parse(command.Text.Substring(2));

        [Fact]
        public void SeatIsFoundOnItsPortOpenedAndPolled()
        {
            // A port whose device id is not the seat is neither detected nor opened. It is
            // disposed before the seat is plugged in.
            using (new SeatPad(dir, "COM3", @"USB\VID_0403&PID_6001\A100"))
            {
                JalreRex_Class absent = new JalreRex_Class(true);
                Assert.False(absent.CheckIfDevConnected());
                Assert.False(absent.Open());
            }

            connect();

            Assert.True(fake.WaitFor(c => c.Any(x => x.Text == "A0") && c.Count(x => x.Text == "P") >= 3, 3000));
            SeatPad.Command[] polls = fake.Received.Where(c => c.Text == "P").ToArray();
            // The average spacing is the span from first to last poll divided by the gap count.
            // For example, 3 polls spanning 700 ms give 350 ms.
            double interval = (polls.Last().Time - polls.First().Time).TotalMilliseconds / (polls.Length - 1);
            Assert.InRange(interval, 250, 450);
        }

        [Fact]
        public void AudioAndUsbModeSwitchThePadAndItsReportComesBack()
        {
            connect(intensity: 180);
            List<Tuple<bool, uint>> reports = new List<Tuple<bool, uint>>();
            // The list is locked both where reports are added and where it is read, since the
            // handler and the test may run on different threads.
            pad.OnSettingsUpdated += (sender, audioCaptureMode, vibrationIntencity) =>
            {
                lock (reports) reports.Add(Tuple.Create(audioCaptureMode, vibrationIntencity));
            };

            pad.SetAudioMode(true);
            Assert.True(fake.WaitFor(c => c.Any(x => x.Text == "A1"), 3000));
            // The report after A1 carries audio on and the intensity 180 given to the pad.
            Assert.True(waitUntil(() => { lock (reports) return reports.Contains(Tuple.Create(true, 180u)); }, 3000));
            Assert.True(pad.AudioCaptureModeActive);
            Assert.Equal(180u, pad.VibrationIntencityValue);

            lock (reports) reports.Clear();
            // GameControlEffects switches audio off on its own, never-opened instance.
            new JalreRex_Class().SetAudioMode(false);
            // The command sent through the unopened instance reaches the pad, and the opened
            // instance picks up the reported change.
            Assert.True(fake.WaitFor(c => c.Last(x => x.Text.StartsWith("A")).Text == "A0", 3000));
            Assert.True(waitUntil(() => { lock (reports) return reports.Contains(Tuple.Create(false, 180u)); }, 3000));
            Assert.False(pad.AudioCaptureModeActive);
        }

        [Fact]
        public void MotorTestIsOnePulseOnThatMotorAtTheSliderGain()
        {
            connect();
            ManualResetEventSlim completed = new ManualResetEventSlim();
            pad.OnPlayCompleted += (sender, id) => { if (id == 3) completed.Set(); };

            // DashboardViewModel.TestMotorWithEffectGain(3) with the slider at 50.
            Assert.True(pad.PlayVibration(1u << 3, false, new uint[] { 250 }, new uint[] { 255 }, 3, null));
            pad.SetEffectGain(3, 50);

            Assert.True(fake.WaitFor(c => c.Any(x => x.Text == "M30"), 3000));
            Assert.True(completed.Wait(1000));
            SeatPad.Command[] motors = fake.Received.Where(c => c.Text.StartsWith("M")).ToArray();
            Assert.All(motors, c => Assert.StartsWith("M3", c.Text));
            // The last two commands are the pulse at gain 50 (M350) and its end (M30), about the
            // 250 ms point length apart.
            Assert.Equal(new[] { "M350", "M30" }, motors.Skip(motors.Length - 2).Select(c => c.Text));
            Assert.InRange((motors.Last().Time - motors.First().Time).TotalMilliseconds, 200, 600);
        }

        [Fact]
        public void VibrationRampsUpAndDownThroughItsPoints()
        {
            connect();

            // 0, rising to 255 over 500 ms, falling to 0 over 500 ms, on motor 1.
            Assert.True(pad.PlayVibration(1u << 1, false, new uint[] { 0, 500, 500 }, new uint[] { 0, 255, 0 }, 20, null));

            Assert.True(fake.WaitFor(c => c.Any(x => x.Text == "M10"), 3000));
            SeatPad.Command[] motor1 = motorCommands(fake.Received, 1);
            uint[] levels = motor1.Select(level).ToArray();
            // This is the first index of the highest level. The 255 point maps to the pad's top
            // level, 100.
            int peak = Array.IndexOf(levels, levels.Max());
            Assert.Equal(100u, levels[peak]);
            // Levels rise strictly up to the peak and fall strictly after it, so no level repeats.
            // The joined levels are the failure message.
            Assert.True(levels.Take(peak + 1).Zip(levels.Skip(1).Take(peak), (a, b) => a < b).All(x => x), string.Join(" ", levels));
            Assert.True(levels.Skip(peak).Zip(levels.Skip(peak + 1), (a, b) => a > b).All(x => x), string.Join(" ", levels));
            // One second of ramps is sent as 6 to 25 steps, with the whole run lasting near 1 s.
            Assert.InRange(levels.Length, 6, 25);
            Assert.InRange((motor1.Last().Time - motor1.First().Time).TotalMilliseconds, 800, 1500);
            // No other motor received any command.
            Assert.Equal(motor1.Length, fake.Received.Count(c => c.Text.StartsWith("M")));
        }

        [Fact]
        public void StopByIdEndsThatEffectAndStopAllEndsTheRest()
        {
            connect();
            // GameControlEffects' own unopened pad object, as vibrateMotors plays a game's effect on motors 2 and 4.
            JalreRex_Class gamePad = new JalreRex_Class();
            foreach (int motorId in new[] { 2, 4 })
            {
                gamePad.SetAudioMode(false);
                // Each effect lasts 5 s so it is still playing when stopped below. Its effect id
                // equals the motor number, so StopVibrationById(2) targets motor 2.
                gamePad.PlayVibration(1u << motorId, false, new uint[] { 5000 }, new uint[] { 255 }, motorId, null);
            }
            Assert.True(fake.WaitFor(c => c.Any(x => x.Text == "M2100") && c.Any(x => x.Text == "M4100"), 3000));

            // GameViewModel stops one motor by id through the dashboard's pad.
            Assert.True(pad.StopVibrationById(2));
            // Stopping id 2 zeroes motor 2. 200 ms later, motor 4 still has not been zeroed.
            Assert.True(fake.WaitFor(c => c.Any(x => x.Text == "M20"), 1000));
            Thread.Sleep(200);
            Assert.DoesNotContain(fake.Received, c => c.Text == "M40");

            // TroubleshootViewModel stops everything before its motor test.
            pad.StopVibration();
            Assert.True(fake.WaitFor(c => c.Any(x => x.Text == "M40"), 1000));
        }

        [Fact]
        public void CloseZeroesEveryMotorAndTheNextOpenPlaysAgain()
        {
            connect();
            pad.PlayVibration(1u << 6, true, new uint[] { 200 }, new uint[] { 255 }, 6, null);
            Assert.True(fake.WaitFor(c => c.Any(x => x.Text == "M6100"), 3000));

            Assert.True(pad.Close());
            string[] zeroes = Enumerable.Range(0, 8).Select(m => "M" + m + "0").ToArray();
            // Close sends a zero to motors 0 to 7, in order, as its last eight commands.
            Assert.True(fake.WaitFor(c => c.Skip(c.Length - 8).Select(x => x.Text).SequenceEqual(zeroes), 1000));
            Assert.False(pad.DeviceCommunicationActive);

            // The seat is opened again, as on the next USB arrival, and plays a motor test.
            pad.StopVibration();
            // Commands recorded before the reopen are skipped, so only new ones count.
            int before = fake.Received.Length;
            Assert.True(pad.Open());
            pad.PlayVibration(1u << 5, false, new uint[] { 250 }, new uint[] { 255 }, 5, null);
            Assert.True(fake.WaitFor(c => c.Skip(before).Any(x => x.Text == "M5100"), 3000));
        }

        [Fact]
        public void PadThatStopsAnsweringEndsCommunication()
        {
            connect();

            DateTime unplugged = DateTime.UtcNow;
            fake.Unplug();

            Assert.True(waitUntil(() => !pad.DeviceCommunicationActive, 4000));
            // Silence is noticed only after at least 650 ms, not at once.
            Assert.InRange((DateTime.UtcNow - unplugged).TotalMilliseconds, 650, 4000);
            // usbControlConnection(false) checks the port before it drops the pad object.
            Assert.False(pad.CheckIfDevConnected());
        }

        [Fact]
        public void ForzaTelemetryReachesThePadAsMotorLevels()
        {
            connect();
            // The game page: GameControlEffects queues on its own pad object, which is never opened; the
            // dashboard's opened pad plays the library's queue.
            using var game = new Pad(GameList.FORZA_MOTORSPORT, Effects.RPMS);
            int port;
            // Binding to port 0 gets a free port from the system, which is released again before
            // ClsForza binds it.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            var forza = new ClsForza(port, "127.0.0.1");
            // As GameViewModel.telemetryDataForza for Forza Motorsport.
            forza.OnReceiveDataFromGame += (sender, e) => game.Effects.telemetryDataForza7(e.gameData);
            try
            {
                // A sled datagram: 6000 of 8000 rpm (idle 800) is 255 * 6000 / 8000 = 191 on every motor,
                // at the slider's 254 190, on the pad's 0..100 scale 74, for 16 ms.
                byte[] datagram = new byte[232];
                BitConverter.GetBytes(8000f).CopyTo(datagram, 8);
                BitConverter.GetBytes(800f).CopyTo(datagram, 12);
                BitConverter.GetBytes(6000f).CopyTo(datagram, 16);
                using (var sender = new UdpClient())
                    sender.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));

                // The wait ends when every motor 0 to 7 has received its zero, the end of the 16
                // ms pulse.
                Assert.True(fake.WaitFor(c => Enumerable.Range(0, 8).All(m => c.Any(x => x.Text == "M" + m + "0")), 3000));
                foreach (int motor in Enumerable.Range(0, 8))
                    Assert.Equal(new[] { "M" + motor + "74", "M" + motor + "0" }, motorCommands(fake.Received, motor).Select(c => c.Text));
            }
            finally
            {
                // Done in finally so the UDP port is released even when an assertion fails.
                forza.DisconnectUDP();
                forza.Dispose();
            }
        }
    }
}
