using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Games.IRacing;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// ClsRSDKWrapper reading iRacing's telemetry map, which the test creates in this process in
    /// the public SDK layout: irsdk_header, the variable headers, three rotating buffers.
    /// </summary>
    public class IRacingTests
    {
        private static readonly (string name, int type)[] vars =
        {
            ("Gear", 2), ("RPM", 4), ("Speed", 4), ("IsOnTrack", 1), ("BrakeRaw", 4), ("LFshockDefl", 4),
            ("ShiftIndicatorPct", 4), ("BrakeABSactive", 1), ("LFshockVel", 4), ("RFshockVel", 4), ("LRshockVel", 4),
            ("RRshockVel", 4), ("TireLF_RumblePitch", 4), ("TireRR_RumblePitch", 4), ("VelocityY", 4)
        };

        private const int HeaderSize = 112, VarHeaderSize = 144, NumBuf = 3;
        private static readonly int BufLen = 4 * vars.Length, FirstBuf = HeaderSize + vars.Length * VarHeaderSize;

        /// <summary>The sim's side: creates the map and writes one frame per call.</summary>
        private sealed class SimMap : IDisposable
        {
            private readonly MemoryMappedFile map = MemoryMappedFile.CreateNew("Local\\IRSDKMemMapFileName", 1164 * 1024);
            private readonly MemoryMappedViewAccessor view;

            public SimMap()
            {
                view = map.CreateViewAccessor();
                view.Write(24, vars.Length);
                view.Write(28, HeaderSize);
                view.Write(32, NumBuf);
                view.Write(36, BufLen);
                for (int i = 0; i < vars.Length; i++)
                {
                    long position = HeaderSize + i * VarHeaderSize;
                    view.Write(position, vars[i].type);
                    view.Write(position + 4, i * 4);
                    view.Write(position + 8, 1);
                    byte[] name = Encoding.ASCII.GetBytes(vars[i].name);
                    view.WriteArray(position + 16, name, 0, name.Length);
                }
                for (int b = 0; b < NumBuf; b++)
                {
                    // Tick -1: no frame yet, so the wrapper reports nothing before the first one.
                    view.Write(48 + b * 16, -1);
                    view.Write(48 + b * 16 + 4, FirstBuf + b * BufLen);
                }
                view.Write(4, 1); // irsdk_stConnected
            }

            /// <summary>
            /// Fills buffer tick % 3 (30 m/s, on track; the variables after BrakeRaw as given, else
            /// 0), then publishes it by writing its tick count.
            /// </summary>
            public void writeFrame(int tick, int gear, float rpm, float brakeRaw, params (string name, object value)[] values)
            {
                int b = tick % NumBuf;
                long data = FirstBuf + b * BufLen;
                view.Write(data, gear);
                view.Write(data + 4, rpm);
                view.Write(data + 8, 30f);
                view.Write(data + 12, (byte)1);
                view.Write(data + 16, brakeRaw);
                for (int i = 5; i < vars.Length; i++)
                {
                    object value = values.Where(v => v.name == vars[i].name).Select(v => v.value).FirstOrDefault();
                    if (value is bool flag) view.Write(data + i * 4, flag ? 1 : 0);
                    else view.Write(data + i * 4, value is float f ? f : 0f);
                }
                view.Write(48 + b * 16, tick);
            }

            public void Dispose()
            {
                view.Dispose();
                map.Dispose();
            }
        }

        private static IRacingDataEventArgs next(BlockingCollection<IRacingDataEventArgs> frames)
        {
            Assert.True(frames.TryTake(out IRacingDataEventArgs e, 5000), "no telemetry event");
            return e;
        }

        /// <summary>Motor masks: each wheel's seat motor.</summary>
        private const uint FL = 1u << (int)SeatMotors.SeatFL, RR = 1u << (int)SeatMotors.SeatRR;

        /// <summary>The distinct (duration, amplitude, motors) of the pulses queued on the pad.</summary>
        private static List<(uint, uint, uint)> pulses(List<(int motor, uint duration, uint amplitude)> queued)
        {
            return queued.GroupBy(p => (p.duration, p.amplitude))
                .Select(g => (g.Key.duration, g.Key.amplitude, g.Aggregate(0u, (mask, p) => mask | 1u << p.motor)))
                .OrderBy(p => p).ToList();
        }

        [Fact]
        public void FramesWrittenIntoTheMapReachTheEventAndThePad()
        {
            var frames = new BlockingCollection<IRacingDataEventArgs>();
            using var pad = new Pad(GameList.IRACING, Effects.BREAK, Effects.RPM_ALERT, Effects.ABS_ACTIVE, Effects.Suspension, Effects.ROAD_RUMBLE);
            // The effects read the wrapper's newest buffer, so each frame is written only after
            // the last one was handled. Gear, missed gear, the RPM level, wheel lock and slip and
            // incidents are in EffectsTests.
            var expected = new (float rpm, float brakeRaw, (string, object)[] values, List<(uint, uint, uint)> pulses)[]
            {
                // Nothing on the pad: no brake, ABS, shock movement or kerb.
                (1000f, 0f, new (string, object)[0], new List<(uint, uint, uint)>()),
                // Brake 0.5 at 30 m/s: 0.5 * 30 * 8 = 120, scaled.
                (2000f, 0.5f, new (string, object)[0], new List<(uint, uint, uint)> { (16, Pad.full(120), 0xFF) }),
                // The shift light above 98 % above 6000 rpm: 0.99 * 255 = 252, not scaled.
                (7000f, 0f, new (string, object)[] { ("ShiftIndicatorPct", 0.99f) }, new List<(uint, uint, uint)> { (16, 254, 0xFF) }),
                // ABS working: 255, scaled.
                (4000f, 0f, new (string, object)[] { ("BrakeABSactive", true) }, new List<(uint, uint, uint)> { (16, Pad.full(255), 0xFF) }),
                // Shock velocity in m/s times 1000 on each wheel moving up: front left 50, rear right 120.
                (5000f, 0f, new (string, object)[] { ("LFshockVel", 0.05f), ("RFshockVel", -0.1f), ("RRshockVel", 0.12f) },
                    new List<(uint, uint, uint)> { (16, Pad.full(50), FL), (16, Pad.full(120), RR) }),
                // Front left on a kerb: 30 m/s * 8 = 240 for 500 - 60 = 440 ms.
                (6000f, 0f, new (string, object)[] { ("TireLF_RumblePitch", 40f) }, new List<(uint, uint, uint)> { (440, Pad.full(240), FL) }),
            };
            using (var sim = new SimMap())
            {
                // As GameViewModel.connectIRacing joins the wrapper to the effects (telemetryDataIRacing inlined).
                Constant.IsiRacingScreen = true;
                var wrapper = new ClsRSDKWrapper();
                wrapper.OnReciveDataFromGame += (sender, e) =>
                {
                    if (e != null) pad.Effects.telemetryUpdateiRacing(e.gameData, e.varHeader);
                };
                wrapper.OnReciveDataFromGame += (sender, e) => frames.Add(e);
                try
                {
                    for (int tick = 1; tick <= expected.Length; tick++)
                    {
                        var frame = expected[tick - 1];
                        sim.writeFrame(tick, tick, frame.rpm, frame.brakeRaw, frame.values);
                        IRacingDataEventArgs e = next(frames);
                        Assert.Equal(tick, e.gameData.Gear.Value);
                        Assert.Equal(frame.rpm, e.gameData.RPM.Value);
                        Assert.Equal(30f, e.gameData.Speed.Value);
                        Assert.True(e.gameData.IsOnTrack.Value);
                        // Not in this sim's map: the default value.
                        Assert.False(e.gameData.IsReplayPlaying.Value);
                        Assert.Contains("LFshockDefl", e.varHeader.Keys);
                        Assert.Equal(frame.pulses, pulses(pad.played(0)));
                    }
                }
                finally
                {
                    wrapper.Dispose();
                    Constant.IsiRacingScreen = false;
                }
            }
        }

        [Fact]
        public void GetWrraperDataReadsANamedVariableOfTheNewestBuffer()
        {
            var frames = new BlockingCollection<IRacingDataEventArgs>();
            using (var sim = new SimMap())
            {
                var wrapper = new ClsRSDKWrapper();
                wrapper.OnReciveDataFromGame += (sender, e) => frames.Add(e);
                try
                {
                    sim.writeFrame(7, 3, 5000f, 0.25f);
                    next(frames);
                    Assert.Equal(0.25f, (float)ClsRSDKWrapper.GetWrraperData("BrakeRaw"));

                    // Tick 8 goes into the buffer after tick 7's; the higher tick count wins.
                    sim.writeFrame(8, 3, 5000f, 0.75f);
                    next(frames);
                    Assert.Equal(0.75f, (float)ClsRSDKWrapper.GetWrraperData("BrakeRaw"));
                    Assert.Equal(3, ClsRSDKWrapper.GetWrraperData("Gear"));
                    Assert.Null(ClsRSDKWrapper.GetWrraperData("WindVel"));
                }
                finally
                {
                    wrapper.Dispose();
                }
            }
        }

        [Fact]
        public void WithoutTheMapTheWrapperWaitsAndConnectsOnceTheSimStarts()
        {
            var frames = new BlockingCollection<IRacingDataEventArgs>();
            var wrapper = new ClsRSDKWrapper();
            wrapper.OnReciveDataFromGame += (sender, e) => frames.Add(e);
            try
            {
                Assert.False(frames.TryTake(out _, 1200));
                Assert.Null(ClsRSDKWrapper.GetWrraperData("Gear"));

                using (var sim = new SimMap())
                {
                    sim.writeFrame(1, 2, 3000f, 0f);
                    Assert.Equal(2, next(frames).gameData.Gear.Value);
                    wrapper.Dispose();
                }
            }
            finally
            {
                wrapper.Dispose();
            }
        }
    }
}
