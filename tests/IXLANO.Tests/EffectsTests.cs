using IXLANO.Games;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace IXLANO.Tests
{
    public class EffectsTests
    {
        static int freePort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        static void send(int port, byte[] datagram)
        {
            using (var sender = new UdpClient())
                sender.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        static bool waitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(10);
            return condition();
        }

        [Fact]
        public void UdpDatagramBeforeAnySubscriberDoesNotStopReceiving()
        {
            int port = freePort();
            var connection = new UdpGameConnection(port, "127.0.0.1");
            try
            {
                send(port, new byte[] { 1 });
                Thread.Sleep(200);
                int received = 0;
                connection.OnReciveDataFromGame += (s, e) => Interlocked.Increment(ref received);
                send(port, new byte[] { 2 });
                Assert.True(waitFor(() => received == 1));
            }
            finally { connection.DisconnectUDP(); }
        }
    }
}
