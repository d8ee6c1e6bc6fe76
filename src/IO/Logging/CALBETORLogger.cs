using System;
using System.Diagnostics;

namespace CALBETOR.UtilitiesLibrary.IO.Logging
{
    /// <summary>
    /// Static debug sink for this library; TCPLink passes it exceptions raised while closing a
    /// connection, and UDPServer the exceptions thrown by its event handlers.
    /// </summary>
    public static class CALBETORLogger
    {
        /// <summary>
        /// Method overload for debugging
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void WriteDebugLine(string format, params Object[] args)
        {
            Debug.WriteLine(format, args);
        }

        /// <summary>
        /// Method overload for debugging
        /// </summary>
        /// <param name="o"></param>
        public static void WriteDebugLine(object o)
        {
            Debug.WriteLine(o);
        }
    }
}
