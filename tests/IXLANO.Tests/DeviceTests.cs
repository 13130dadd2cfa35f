using JalreRex;
using Xunit;

namespace IXLANO.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void VibrationIsQueuedAndStoppedById()
        {
            var pad = new JalreRex_Class();
            Assert.False(pad.DeviceCommunicationActive);
            Assert.True(pad.PlayVibration(1, false, new uint[] { 100 }, new uint[] { 50 }, 4242, ""));
            Assert.True(pad.StopVibrationById(4242));
        }
    }
}
