using System;
using System.Linq;
using System.Net.Sockets;

using CALBETOR.UtilitiesLibrary.Extensions;
using CALBETOR.UtilitiesLibrary.IO.Logging;
using System.IO;
using System.Threading.Tasks;
using System.Net;
using System.Threading;

namespace CALBETOR.UtilitiesLibrary.Net
{
    /// <summary>
    /// Wrapper class for communicating over a TCPClient.  Provides useful events and the processing of an entire byte transmission
    /// </summary>
    public class TCPLink
    {
        /// <summary>
        /// Event fired when data is published from the TCP client.
        /// </summary>
        public event EventHandler<NetworkDataReceivedEventArgs> ReceivedDataEvent;

        /// <summary>
        /// Event fired when the TCP client (TCPLink) is being stopped and will no longer listen for transmitted data.
        /// </summary>
        public event EventHandler<TCPLinkEventArgs> DisconnectingEvent;

        /// <summary>
        /// The underlying network client that handles the TCP data.
        /// </summary>
        private TcpClient m_TCPClient;

        /// <summary>
        /// The read buffer in which the data is read into.
        /// </summary>
        private byte[] m_ReadDataBuffer;

        /// <summary>
        /// True while the link is disconnecting, otherwise false.
        /// </summary>
        private bool m_IsDisconnecting;

        /// <summary>
        /// Gets whether or not the TCPClient is connected
        /// </summary>
        public bool Connected
        {
            // False before the first Connect and after Disconnect, because Disconnect sets the
            // client to null.
            get
            {
                if (m_TCPClient == null)
                    return false;
                else
                    return m_TCPClient.Connected;
            }
        }

        /// <summary>
        /// Gets the remote IP address
        /// </summary>
        public IPAddress RemoteIP
        {
            get
            {
                // Null whenever there is no client, which includes any time after Disconnect; the
                // endpoint is read from the socket on each call.
                IPAddress ip = null;

                if (m_TCPClient != null)
                    ip = ((IPEndPoint)m_TCPClient.Client.RemoteEndPoint).Address;

                return ip;
            }
        }

        /// <summary>
        /// Gets the remote port
        /// </summary>
        public int RemotePort
        {
            get
            {
                // 0 when there is no client, which callers can treat as the link being down.
                int port = 0;

                if (m_TCPClient != null)
                    port = ((IPEndPoint)m_TCPClient.Client.RemoteEndPoint).Port;

                return port;
            }
        }

        /// <summary>
        /// Gets the local IP address
        /// </summary>
        public IPAddress LocalIP
        {
            get
            {
                IPAddress ip = null;

                if (m_TCPClient != null)
                    ip = ((IPEndPoint)m_TCPClient.Client.LocalEndPoint).Address;

                return ip;
            }
        }

        /// <summary>
        /// Gets the local port
        /// </summary>
        public int LocalPort
        {
            get
            {
                int port = 0;

                if (m_TCPClient != null)
                    port = ((IPEndPoint)m_TCPClient.Client.LocalEndPoint).Port;

                return port;
            }
        }

        /// <summary>
        /// Gets the underlying TcpClient that this object is wrapping. 
        /// </summary>
        public TcpClient Client { get { return m_TCPClient; } }

        /// <summary>
        /// Initializes a new instance of TCPLink with a read buffer of the given size.
        /// The link is not connected until one of the Connect methods is called.
        /// </summary>
        /// <param name="readBufferSize">The size in bytes of the read buffer. Default = 1024</param>
        public TCPLink(int readBufferSize = 1024)
        {
            // The buffer size caps how many bytes one ReceivedDataEvent carries. TCP is a byte
            // stream, so a 3000-byte message read through the default 1024-byte buffer arrives as
            // at least three events, and two small sends may arrive together in one. A negative
            // size throws here.
            m_ReadDataBuffer = new byte[readBufferSize];
        }

        /// <summary>
        /// Connect to a remote host IP and port without specifying a local port and local IP.
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public void Connect(IPAddress ip, int port)
        {
            // Verify this instance is not connected yet.
            if (Connected)
                throw new InvalidOperationException("The TCPLink is already connected");

            // If we are already associated with a client...close it out.
            if (m_TCPClient != null)
                m_TCPClient.Close();

            m_TCPClient = new TcpClient();
            // Connect blocks until the remote host accepts or throws SocketException; the read
            // task is only started after it succeeds.
            m_TCPClient.Connect(ip, port);

            // Start the read thread
            Task.Factory.StartNew(() => Run());
        }

        /// <summary>
        /// Connect to a remote host IP and port using a specific local IP and port.
        /// </summary>
        /// <param name="localIP"></param>
        /// <param name="localPort"></param>
        /// <param name="remoteIP"></param>
        /// <param name="remotePort"></param>
        public void Connect(IPAddress localIP, int localPort, IPAddress remoteIP, int remotePort)
        {
            // Verify this instance is not connected yet.
            if (Connected)
                throw new InvalidOperationException("The TCPLink is already connected");

            // If we are already associated with a client...close it out.
            if (m_TCPClient != null)
                m_TCPClient.Close();

            // The constructor binds the local endpoint, so a local port already in use fails here,
            // before any connection attempt.
            m_TCPClient = new TcpClient(new IPEndPoint(localIP, localPort));
            m_TCPClient.Connect(remoteIP, remotePort);

            // Start the read thread
            Task.Factory.StartNew(() => Run());
        }

        /// <summary>
        /// Connect to a remote host using an already connected tcpClient object.
        /// This is handy when running a TCPServer where a TCP connection is established.
        /// </summary>
        /// <param name="tcpClient"></param>
        public void Connect(TcpClient tcpClient)
        {
            // Verify the client has not been previously defined.
            if (Connected)
                throw new InvalidOperationException("The TCPLink is already connected");

            if (tcpClient == null)
                throw new ArgumentNullException("tcpClient");

            if (tcpClient.Connected == false)
                throw new ArgumentException("tcpClient must be connected before a link can be established.");

            // If we are already associated with a client...close it out.
            if (m_TCPClient != null)
                m_TCPClient.Close();

            // The link takes over tcpClient from here on; Disconnect shuts it down and closes it.
            m_TCPClient = tcpClient;

            // Start the read thread
            Task.Factory.StartNew(() => Run());
        }

        /// <summary>
        /// Disconnects from the remote host.
        /// Unlike its counterpart Connect(), the method will not throw an exception if there is currently no
        /// connection attached.
        /// </summary>
        public void Disconnect()
        {
            // The flag stops re-entry, for example a DisconnectingEvent handler calling Disconnect
            // while this disconnect is still running.
            if (m_TCPClient != null && m_IsDisconnecting == false)
            {
                m_IsDisconnecting = true;

                try
                {
                    // Close the client out
                    if (m_TCPClient.Client != null)
                    {
                        // Shutdown comes before Close so the remote side sees an orderly end in
                        // both directions; the blocked Read in Run then ends with 0 bytes or one
                        // of the exceptions it catches.
                        m_TCPClient.Client.Shutdown(SocketShutdown.Both);
                        m_TCPClient.Client.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Errors from closing, such as Shutdown on a link that has already dropped, are
                    // only logged, so the client is still closed, the event below is still raised
                    // and the flag is still cleared.
                    CALBETORLogger.WriteDebugLine(ex);
                }
                finally
                {
                    m_TCPClient.Close();
                    m_TCPClient = null;
                }

                // Notify everyone we disconnected
                DisconnectingEvent.SafeInvoke(this, new TCPLinkEventArgs(this));

                m_IsDisconnecting = false;
            }
        }

        /// <summary>
        /// Sends an array of data to the remote host all in one packet.
        /// The data is not copied from the array, so do not modify the array between the time you call this method and the time it returns.
        /// </summary>
        /// <param name="data"></param>
        public void Send(byte[] data)
        {
            // Verify this instance is connected.
            if (Connected == false)
                throw new InvalidOperationException("The TCPLink must be started before sending data");

            // The stream write below blocks until all bytes are handed to the socket, and an
            // IOException from a dropped connection reaches this caller rather than the read task.
            if (data == null)
                throw new ArgumentNullException("data");

            // Send data
            m_TCPClient.GetStream().Write(data, 0, data.Length);
        }

        /// <summary>
        /// Read loop run on the Task started by Connect. Events are raised on that worker thread,
        /// not the UI thread, so handlers touching WPF objects must marshal, for example through
        /// WPFHelperMethods.
        /// </summary>
        private void Run()
        {
            if ((m_TCPClient == null) || (m_TCPClient.Connected == false))
                return;

            NetworkStream stream = m_TCPClient.GetStream();

            try
            {
                while (Connected)
                {
                    // Read blocks until at least one byte arrives, the peer closes, or Disconnect
                    // closes the socket. The buffer is reused by the next read, so each event gets
                    // its own copy of the bytes.
                    int readBytes = stream.Read(m_ReadDataBuffer, 0, m_ReadDataBuffer.Length);

                    // Check the number of bytes we read...
                    // not sure why this happens but it will once the other side disconnects
                    if (readBytes == 0)
                    {
                        // A zero-byte read is how a stream reports that the peer has closed its
                        // sending side, so no more data can come.
                        Disconnect();
                        // This ends the thread
                        return;
                    }

                    // Create a new byte array to hold all the data we read
                    byte[] receivedData = new byte[readBytes];
                    // Copy over the data from the read buffer to the new byte array
                    Buffer.BlockCopy(m_ReadDataBuffer, 0, receivedData, 0, readBytes);

                    // Notify subscribers the data came in
                    ReceivedDataEvent.SafeInvoke(this, new NetworkDataReceivedEventArgs(receivedData,
                                                            RemoteIP, RemotePort, LocalPort, DateTime.Now));
                }
            }
            // I/O exceptions come when the peer resets the connection or the network drops, so the
            // link is ended as for a zero-byte read.
            catch (IOException)
            {
                Disconnect();
            }
            // If I/O exceptions do not happen, it normally means that Dispose was called while we were reading
            catch (ObjectDisposedException) { }
            // It tells us we were trashed too
            catch (InvalidOperationException) { }
            // If something went really wrong and we didn't expect it, disconnect and then re-throw the error.
            catch (Exception)
            {
                // Handler exceptions arrive here as the AggregateException thrown by SafeInvoke,
                // so a failing subscriber also ends the link.
                Disconnect();
                throw;
            }
        }
    }
}
