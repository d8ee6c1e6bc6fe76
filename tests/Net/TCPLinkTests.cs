using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CALBETOR.UtilitiesLibrary.Net;
using Xunit;

namespace CALBETOR.UtilitiesLibrary.Tests.Net
{
    /// <summary>
    /// TCPLink over 127.0.0.1, against a TcpListener on a free port.
    /// </summary>
    public class TCPLinkTests : IDisposable
    {
        private static readonly TimeSpan m_Wait = TimeSpan.FromSeconds(5);

        private readonly TcpListener m_Listener;
        private readonly int m_Port;
        private readonly TCPLink m_Link = new TCPLink();
        private readonly BlockingCollection<NetworkDataReceivedEventArgs> m_Received = new BlockingCollection<NetworkDataReceivedEventArgs>();

        public TCPLinkTests()
        {
            m_Listener = new TcpListener(IPAddress.Loopback, 0);
            m_Listener.Start();
            // The real port chosen for port 0 is only known from LocalEndpoint after Start.
            m_Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            m_Link.ReceivedDataEvent += (s, e) => m_Received.Add(e);
        }

        public void Dispose()
        {
            m_Link.Disconnect();
            m_Listener.Stop();
        }

        /// <summary>
        /// Fails the test instead of blocking forever when no event arrives within m_Wait.
        /// </summary>
        private NetworkDataReceivedEventArgs NextReceived()
        {
            NetworkDataReceivedEventArgs args;
            Assert.True(m_Received.TryTake(out args, m_Wait), "no ReceivedDataEvent");
            return args;
        }

        [Fact]
        public void Connect_SendsAndRaisesEachRead()
        {
            m_Link.Connect(IPAddress.Loopback, m_Port);

            // The listener queues the pending connection, so accepting after Connect still pairs
            // this peer with the link.
            using (TcpClient peer = m_Listener.AcceptTcpClient())
            {
                Assert.True(m_Link.Connected);
                Assert.Equal(IPAddress.Loopback, m_Link.RemoteIP);
                Assert.Equal(m_Port, m_Link.RemotePort);
                Assert.Equal(IPAddress.Loopback, m_Link.LocalIP);
                // The link's local port is the remote port as the peer sees it, which shows both
                // ends belong to the same connection.
                Assert.Equal(((IPEndPoint)peer.Client.RemoteEndPoint).Port, m_Link.LocalPort);

                m_Link.Send(new byte[] { 1, 2, 3 });
                byte[] sent = new byte[3];
                // The read timeout keeps a missing send from hanging the test. The loop covers TCP
                // delivering the three bytes across several reads.
                peer.GetStream().ReadTimeout = (int)m_Wait.TotalMilliseconds;
                int read = 0;
                while (read < sent.Length)
                    read += peer.GetStream().Read(sent, read, sent.Length - read);
                Assert.Equal(new byte[] { 1, 2, 3 }, sent);

                // TimeReceived must fall between this moment, with one second of slack, and the
                // time of the assert.
                DateTime before = DateTime.Now;
                peer.GetStream().Write(new byte[] { 4, 5 }, 0, 2);
                NetworkDataReceivedEventArgs args = NextReceived();
                Assert.Equal(new byte[] { 4, 5 }, args.Data);
                Assert.Equal(IPAddress.Loopback, args.SenderIP);
                // RemotePort in the event is the listener's port, the far end of this connection.
                Assert.Equal(m_Port, args.RemotePort);
                Assert.Equal(m_Link.LocalPort, args.LocalPort);
                Assert.True(args.TimeReceived >= before.AddSeconds(-1) && args.TimeReceived <= DateTime.Now);
            }
        }

        [Fact]
        public void Connect_FromChosenLocalEndpoint()
        {
            // A probe listener finds a currently free loopback port, then releases it so the link
            // can bind that port as its local endpoint.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int localPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The local address and port come first, then the remote address and port, as the
            // asserts on localPort and m_Port show.
            m_Link.Connect(IPAddress.Loopback, localPort, IPAddress.Loopback, m_Port);

            using (TcpClient peer = m_Listener.AcceptTcpClient())
            {
                Assert.Equal(localPort, ((IPEndPoint)peer.Client.RemoteEndPoint).Port);
                peer.GetStream().Write(new byte[] { 9 }, 0, 1);
                Assert.Equal(localPort, NextReceived().LocalPort);
            }
        }

        [Fact]
        public void Connect_TakesOverAConnectedClient()
        {
            using (TcpClient remote = new TcpClient())
            {
                remote.Connect(IPAddress.Loopback, m_Port);
                // The accepted server-side client is handed to the link, so the link is the
                // accepting side here. RemotePort is then the client's port, and LocalPort is the
                // listener's.
                m_Link.Connect(m_Listener.AcceptTcpClient());

                remote.GetStream().Write(new byte[] { 7, 8 }, 0, 2);
                NetworkDataReceivedEventArgs args = NextReceived();
                Assert.Equal(new byte[] { 7, 8 }, args.Data);
                Assert.Equal(((IPEndPoint)remote.Client.LocalEndPoint).Port, args.RemotePort);
                Assert.Equal(m_Port, args.LocalPort);
            }
        }

        [Fact]
        public void Disconnect_RaisesDisconnectingAndEndsTheLink()
        {
            TCPLinkEventArgs disconnecting = null;
            m_Link.DisconnectingEvent += (s, e) => disconnecting = e;
            m_Link.Connect(IPAddress.Loopback, m_Port);

            using (TcpClient peer = m_Listener.AcceptTcpClient())
            {
                m_Link.Disconnect();

                // There is no wait before this assert, so DisconnectingEvent must already have run
                // by the time Disconnect returns.
                Assert.Same(m_Link, disconnecting.TCPLink);
                Assert.False(m_Link.Connected);
                peer.GetStream().ReadTimeout = (int)m_Wait.TotalMilliseconds;
                // A read that returns 0 means the peer saw the connection closed.
                Assert.Equal(0, peer.GetStream().Read(new byte[1], 0, 1));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PeerClosing_RaisesDisconnectingAndEndsTheLink(bool reset)
        {
            // The link notices the peer's close asynchronously, so the test waits on an event
            // instead of checking right away.
            ManualResetEventSlim disconnecting = new ManualResetEventSlim();
            m_Link.DisconnectingEvent += (s, e) => disconnecting.Set();
            m_Link.Connect(IPAddress.Loopback, m_Port);

            // AcceptSocket returns the raw Socket, so LingerState can be set before Close.
            Socket peer = m_Listener.AcceptSocket();
            // A zero linger time makes Close send a reset instead of an orderly end.
            if (reset)
                peer.LingerState = new LingerOption(true, 0);
            peer.Close();

            Assert.True(disconnecting.Wait(m_Wait), "no DisconnectingEvent");
            Assert.False(m_Link.Connected);
        }

        [Fact]
        public void ConnectAndSend_RejectWrongState()
        {
            // Send before any Connect must fail as an invalid state.
            Assert.Throws<InvalidOperationException>(() => m_Link.Send(new byte[] { 1 }));
            Assert.Throws<ArgumentNullException>(() => m_Link.Connect(null));
            using (TcpClient unconnected = new TcpClient())
            {
                // A TcpClient that is not connected is rejected as a bad argument, not as a state
                // error.
                Assert.Throws<ArgumentException>(() => m_Link.Connect(unconnected));
            }

            m_Link.Connect(IPAddress.Loopback, m_Port);
            using (TcpClient peer = m_Listener.AcceptTcpClient())
            {
                // Once the link is connected, each of the three Connect overloads must refuse a
                // second connection.
                Assert.Throws<InvalidOperationException>(() => m_Link.Connect(IPAddress.Loopback, m_Port));
                Assert.Throws<InvalidOperationException>(() => m_Link.Connect(IPAddress.Loopback, 0, IPAddress.Loopback, m_Port));
                Assert.Throws<InvalidOperationException>(() => m_Link.Connect(peer));
            }
        }
    }
}
