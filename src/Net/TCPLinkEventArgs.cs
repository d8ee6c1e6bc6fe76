using System;
using System.Linq;
using CALBETOR.UtilitiesLibrary.Net;
using System.Net;

namespace CALBETOR.UtilitiesLibrary.Net
{
    /// <summary>
    /// Carries the link that raised the event. For DisconnectingEvent the link has already dropped
    /// its client, so Connected is false and the endpoint properties return null or 0.
    /// </summary>
    public class TCPLinkEventArgs : EventArgs
    {
        public TCPLink TCPLink { get; private set; }

        public TCPLinkEventArgs(TCPLink link)
        {
            TCPLink = link;
        }

    }

    /// <summary>
    /// Event arguments for any network-related event.  Contains additional meta-data for network events.
    /// </summary>
    public abstract class NetworkEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the IP address of the sender of the received information.  On local/UDP broadcast, the
        /// IP address is the IP address of the device that sent the data and not the broadcast IP address.
        /// </summary>
        public IPAddress SenderIP { get; private set; }

        /// <summary>
        /// Udp broadcasts have no remote port (port that the source of the packet came from)
        /// </summary>
        public int RemotePort { get; private set; }

        /// <summary>
        /// Gets the port that the UDPManager is listening on.  This value is only non-zero on ReceivedDataEvent
        /// </summary>
        public int LocalPort { get; private set; }

        /// <summary>
        /// The time that the RECEIVED event was signaled. This means that the time may be delayed at time of reading by the time
        /// the event is raised.
        /// </summary>
        public DateTime TimeReceived { get; private set; }

        /// <summary>
        /// Initialize a new instance of a NetworkEventArgs object with the given sender IP address.
        /// </summary>
        /// <param name="senderIP"></param>
        public NetworkEventArgs(IPAddress senderIP, int remotePort, int localPort, DateTime timeReceived)
        {
            // When TCPLink builds these args, senderIP and remotePort come from the remote
            // endpoint and localPort from the local one, all read as the event is raised;
            // timeReceived is local time from DateTime.Now.
            SenderIP = senderIP;

            RemotePort = remotePort;
            LocalPort = localPort;

            TimeReceived = timeReceived;
        }
    }

    /// <summary>
    /// An event-args class that handles a byte-array encapsulated network datagram.  The EventArgs represents
    /// the received data in it's raw form.  That is after the datagram has been reassembled into a full-size
    /// data packet but no additional header information has been processed.
    /// </summary>
    public class NetworkDataReceivedEventArgs : NetworkEventArgs
    {
        /// <summary>
        /// Initialize a new instance of the NetworkDataReceivedEventArgs object.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="senderIP"></param>
        public NetworkDataReceivedEventArgs(byte[] data, IPAddress senderIP, int remotePort, int localPort, DateTime time)
            : base(senderIP, remotePort, localPort, time)
        {
            // The array is stored as given, not copied; TCPLink passes each event a new array, so
            // handlers may keep it.
            Data = data;
        }

        /// <summary>
        /// The data that has been processed (before additional processing by protocol constraints)
        /// </summary>
        public byte[] Data { get; private set; }
    }
}
