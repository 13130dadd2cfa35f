using System;
using System.Collections.Concurrent;
using System.IO.MemoryMappedFiles;
using System.Text;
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
            ("Gear", 2), ("RPM", 4), ("Speed", 4), ("IsOnTrack", 1), ("BrakeRaw", 4), ("LFshockDefl", 4)
        };

        private const int HeaderSize = 112, VarHeaderSize = 144, BufLen = 4 * 6, NumBuf = 3;
        private const int FirstBuf = HeaderSize + 6 * VarHeaderSize;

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
                    view.Write(48 + b * 16 + 4, FirstBuf + b * BufLen);
                }
                view.Write(4, 1); // irsdk_stConnected
            }

            /// <summary>Fills buffer tick % 3, then publishes it by writing its tick count.</summary>
            public void writeFrame(int tick, int gear, float rpm, float brakeRaw)
            {
                int b = tick % NumBuf;
                long data = FirstBuf + b * BufLen;
                view.Write(data, gear);
                view.Write(data + 4, rpm);
                view.Write(data + 8, 30f);
                view.Write(data + 12, (byte)1);
                view.Write(data + 16, brakeRaw);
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

        [Fact]
        public void FramesWrittenIntoTheMapReachTheEvent()
        {
            var frames = new BlockingCollection<IRacingDataEventArgs>();
            using (var sim = new SimMap())
            {
                var wrapper = new ClsRSDKWrapper();
                wrapper.OnReciveDataFromGame += (sender, e) => frames.Add(e);
                try
                {
                    for (int tick = 1; tick <= 4; tick++)
                    {
                        sim.writeFrame(tick, tick, 1000f * tick, 0f);
                        IRacingDataEventArgs e = next(frames);
                        Assert.Equal(tick, e.gameData.Gear.Value);
                        Assert.Equal(1000f * tick, e.gameData.RPM.Value);
                        Assert.Equal(30f, e.gameData.Speed.Value);
                        Assert.True(e.gameData.IsOnTrack.Value);
                        // Not in this sim's map: the default value.
                        Assert.False(e.gameData.IsReplayPlaying.Value);
                        Assert.Contains("LFshockDefl", e.varHeader.Keys);
                    }
                }
                finally
                {
                    wrapper.Dispose();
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
                    Assert.Null(ClsRSDKWrapper.GetWrraperData("BrakeABSactive"));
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
