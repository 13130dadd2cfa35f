/*
 * Checks that MSFSConnection raises receiveMSFSData once for each user-aircraft frame passed to
 * SimConnect.supplySimObjectData, with the frame's fields unchanged. It also checks that no
 * further frames are delivered once the connection is closed and both of its timers are off.
 */
using System.Collections.Concurrent;
using IXLANO.Games.MSFS2020;
using Microsoft.FlightSimulator.SimConnect;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// MSFSConnection on the SimConnect stand-in; the test plays the simulator by supplying the
    /// user aircraft's data frames.
    /// </summary>
    public class MsfsTests
    {
        [Fact]
        public void SimObjectDataFramesReachReceiveMSFSData()
        {
            var frames = new BlockingCollection<MSFSConnection.StructData>();
            var connection = new MSFSConnection();
            connection.receiveMSFSData += (sender, e) => frames.Add(e);
            try
            {
                SimConnect.supplySimObjectData(new MSFSConnection.StructData { NumberOfEngines = 2, AirspeedTrueInKnot = 140, GeneralEngPctMaxRpm2 = 85, SimOnGround = true });
                // Waits up to 5 s, because delivery happens off the test's thread.
                Assert.True(frames.TryTake(out MSFSConnection.StructData first, 5000));
                Assert.Equal(2, first.NumberOfEngines);
                Assert.Equal(140, first.AirspeedTrueInKnot);
                Assert.Equal(85, first.GeneralEngPctMaxRpm2);
                Assert.True(first.SimOnGround);

                SimConnect.supplySimObjectData(new MSFSConnection.StructData { NumberOfEngines = 4 });
                Assert.True(frames.TryTake(out MSFSConnection.StructData second, 5000));
                Assert.Equal(4, second.NumberOfEngines);
            }
            finally
            {
                connection.closeConnection();
                // Turned off along with closeConnection, which is the shutdown the final check
                // depends on.
                connection.receiveDataTimer.Enabled = false;
                connection.reconnectTimer.Enabled = false;
            }

            // Closed as GameViewModel closes it: later frames no longer arrive.
            SimConnect.supplySimObjectData(new MSFSConnection.StructData { NumberOfEngines = 1 });
            // The wait only has to show that nothing arrives.
            Assert.False(frames.TryTake(out _, 300));
        }
    }
}
