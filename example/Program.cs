using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

using CALBETOR.UtilitiesLibrary.Net;

namespace CALBETOR.UtilitiesLibrary.Example
{
    /// <summary>
    /// A short example of the library: each message from the command line goes over a TCPLink to an echo
    /// server and back, and as a datagram to the shared UDPServer of a port.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The port of the example's UDPServer.
        /// </summary>
        private const int UdpPort = 47000;

        /// <summary>
        /// How long to wait for each event.
        /// </summary>
        private static readonly TimeSpan m_Wait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Sends each message given on the command line, or "hello", and prints what comes back.
        /// </summary>
        /// <param name="args">The messages to send.</param>
        public static void Main(string[] args)
        {
            string[] messages = args.Length > 0 ? args : new[] { "hello" };

            // An echo server on 127.0.0.1 for the TCPLink to talk to
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Factory.StartNew(() => Echo(listener.AcceptTcpClient()));

            BlockingCollection<NetworkDataReceivedEventArgs> tcpReceived = new BlockingCollection<NetworkDataReceivedEventArgs>();
            bool disconnecting = false;
            TCPLink link = new TCPLink();
            link.ReceivedDataEvent += (s, e) => tcpReceived.Add(e);
            link.DisconnectingEvent += (s, e) => disconnecting = true;
            link.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);

            BlockingCollection<NetworkDataReceivedEventArgs> udpReceived = new BlockingCollection<NetworkDataReceivedEventArgs>();
            UDPManager.GetServer(UdpPort).ReceivedDataEvent += (s, e) => udpReceived.Add(e);

            using (UdpClient udp = new UdpClient())
            {
                foreach (string message in messages)
                {
                    byte[] data = Encoding.UTF8.GetBytes(message);

                    link.Send(data);
                    Print("TCP", tcpReceived);

                    udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, UdpPort));
                    Print("UDP", udpReceived);
                }
            }

            link.Disconnect();
            Console.WriteLine("TCP: DisconnectingEvent {0}, Connected = {1}", disconnecting ? "came" : "did not come", link.Connected);
            listener.Stop();
        }

        /// <summary>
        /// Waits for the next received event and prints it.
        /// </summary>
        private static void Print(string protocol, BlockingCollection<NetworkDataReceivedEventArgs> received)
        {
            NetworkDataReceivedEventArgs e;
            if (received.TryTake(out e, m_Wait))
                Console.WriteLine("{0}: \"{1}\" from {2}:{3} to local port {4}", protocol,
                                  Encoding.UTF8.GetString(e.Data), e.SenderIP, e.RemotePort, e.LocalPort);
            else
                Console.WriteLine("{0}: nothing received within {1} s", protocol, m_Wait.TotalSeconds);
        }

        /// <summary>
        /// Writes back everything the client sends until it closes.
        /// </summary>
        private static void Echo(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] buffer = new byte[1024];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    stream.Write(buffer, 0, read);
            }
        }
    }
}
