using System.Collections.Generic;
using System.Net.Sockets;
using CALBETOR.UtilitiesLibrary.IO.Logging;
using CALBETOR.UtilitiesLibrary.Extensions;

namespace CALBETOR.UtilitiesLibrary.Net
{
    /// <summary>
    /// A singleton class that handles a list of UDPServers operating on dynamic ports
    /// </summary>
    public static class UDPManager
    {
        private static Dictionary<int, UDPServer> UDPServers;

        static UDPManager()
        {
            UDPServers = new Dictionary<int, UDPServer>();
        }

        /// <summary>
        ///  Gets the server on a given port, otherwise creates it.
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public static UDPServer GetServer(int port)
        {
            // The lock makes concurrent callers asking for the same port share one UDPServer
            // instance. Entries are never removed here, so a server stays registered for the life
            // of the application domain.
            lock (UDPServers)
            {
                if (UDPServers.ContainsKey(port))
                    return UDPServers[port];
                else
                    UDPServers[port] = new UDPServer(port);
                return UDPServers[port];
            }
        }
    }
}
