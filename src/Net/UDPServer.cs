using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using CALBETOR.UtilitiesLibrary.Extensions;
using CALBETOR.UtilitiesLibrary.IO.Logging;

namespace CALBETOR.UtilitiesLibrary.Net
{
    /// <summary>
    /// Listens for UDP datagrams on one port of all local addresses and raises each one as an event.
    /// Servers are shared per port through UDPManager.GetServer.
    /// </summary>
    public class UDPServer
    {
        /// <summary>
        /// Event fired for every datagram that reaches the port.
        /// </summary>
        public event EventHandler<NetworkDataReceivedEventArgs> ReceivedDataEvent;

        /// <summary>
        /// The underlying network client bound to the port.
        /// </summary>
        private UdpClient m_UDPClient;

        /// <summary>
        /// The port this server listens on.
        /// </summary>
        private int m_Port;

        /// <summary>
        /// Initializes a new instance of UDPServer bound to the given port on all local addresses, so it
        /// also hears broadcasts, and starts reading.
        /// </summary>
        /// <param name="port">The local port to listen on.</param>
        public UDPServer(int port)
        {
            m_Port = port;
            m_UDPClient = new UdpClient(port);

            // Start the read thread
            Task.Factory.StartNew(() => Run());
        }

        /// <summary>
        /// Read loop run on the Task started by the constructor. Events are raised on that worker thread.
        /// </summary>
        private void Run()
        {
            while (true)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = m_UDPClient.Receive(ref sender);

                try
                {
                    // Notify subscribers the data came in
                    ReceivedDataEvent.SafeInvoke(this, new NetworkDataReceivedEventArgs(data,
                                                            sender.Address, sender.Port, m_Port, DateTime.Now));
                }
                catch (AggregateException ex)
                {
                    // The server is shared by every caller of this port, so one failing subscriber
                    // is only logged and the others keep receiving.
                    CALBETORLogger.WriteDebugLine(ex);
                }
            }
        }
    }
}
