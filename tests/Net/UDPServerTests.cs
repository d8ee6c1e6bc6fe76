using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using CALBETOR.UtilitiesLibrary.Net;
using Xunit;

namespace CALBETOR.UtilitiesLibrary.Tests.Net
{
    /// <summary>
    /// UDPManager and UDPServer over 127.0.0.1, each test on its own free port.
    /// </summary>
    public class UDPServerTests
    {
        private static readonly TimeSpan m_Wait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Binds port 0 to get a free port from the system, reads the port back, and releases it on
        /// dispose.
        /// </summary>
        private static int FreePort()
        {
            using (UdpClient probe = new UdpClient(0))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        [Fact]
        public void GetServer_SharesOneServerPerPortAndRaisesEachDatagram()
        {
            int port = FreePort();
            UDPServer server = UDPManager.GetServer(port);
            // A second call for the same port must return the same instance rather than bind the
            // port again.
            Assert.Same(server, UDPManager.GetServer(port));

            BlockingCollection<NetworkDataReceivedEventArgs> received = new BlockingCollection<NetworkDataReceivedEventArgs>();
            server.ReceivedDataEvent += (s, e) => received.Add(e);

            using (UdpClient sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                sender.Send(new byte[] { 1, 2, 3 }, 3, new IPEndPoint(IPAddress.Loopback, port));

                NetworkDataReceivedEventArgs args;
                Assert.True(received.TryTake(out args, m_Wait), "no ReceivedDataEvent");
                Assert.Equal(new byte[] { 1, 2, 3 }, args.Data);
                Assert.Equal(IPAddress.Loopback, args.SenderIP);
                Assert.Equal(((IPEndPoint)sender.Client.LocalEndPoint).Port, args.RemotePort);
                Assert.Equal(port, args.LocalPort);
            }
        }

        [Fact]
        public void FailingHandler_DoesNotStopTheServer()
        {
            int port = FreePort();
            UDPServer server = UDPManager.GetServer(port);
            BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();
            // The throwing handler is added first, so the second handler runs only if raising the
            // event goes on past the failure.
            server.ReceivedDataEvent += (s, e) => { throw new InvalidOperationException("subscriber fault"); };
            server.ReceivedDataEvent += (s, e) => received.Add(e.Data);

            using (UdpClient sender = new UdpClient())
            {
                byte[] data;
                sender.Send(new byte[] { 1 }, 1, new IPEndPoint(IPAddress.Loopback, port));
                Assert.True(received.TryTake(out data, m_Wait), "first datagram not raised");
                // A second datagram shows that receiving continued after a handler threw on the
                // first one.
                sender.Send(new byte[] { 2 }, 1, new IPEndPoint(IPAddress.Loopback, port));
                Assert.True(received.TryTake(out data, m_Wait), "second datagram not raised");
                Assert.Equal(new byte[] { 2 }, data);
            }
        }
    }
}
