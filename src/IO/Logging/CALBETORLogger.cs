using System;

namespace CALBETOR.UtilitiesLibrary.IO.Logging
{
    /// <summary>
    /// Static debug sink for this library; TCPLink passes it exceptions raised while closing a
    /// connection.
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
        }

        /// <summary>
        /// Method overload for debugging
        /// </summary>
        /// <param name="o"></param>
        public static void WriteDebugLine(object o)
        {
        }
    }
}
