/*
 * Checks IOUtilities' conversion between byte arrays and a struct with Pack = 1, and that
 * CALBETORLogger.WriteDebugLine output reaches the System.Diagnostics.Trace listeners. The logging
 * test adds a capturing listener to the process-wide Trace.Listeners collection and removes it in
 * finally, so later tests do not keep writing into it.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using CALBETOR.UtilitiesLibrary.IO;
using CALBETOR.UtilitiesLibrary.IO.Logging;
using Xunit;

namespace CALBETOR.UtilitiesLibrary.Tests.IO
{
    /// <summary>
    /// Packed-struct conversion and the library's debug log.
    /// </summary>
    public class IOUtilitiesTests
    {
        /// <summary>
        /// Pack = 1 leaves no padding: 4 bytes of Id, 1 of Flag and 3 of Tail make the 8 bytes the
        /// tests use.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Packet
        {
            public int Id;
            public byte Flag;
            /// <summary>
            /// ByValArray with SizeConst 3 stores Tail inline as exactly three bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] Tail;
        }

        private class CapturingListener : TraceListener
        {
            public readonly StringBuilder Text = new StringBuilder();

            public override void Write(string message)
            {
                // Locked because listeners in Trace.Listeners can be called from any thread that
                // traces.
                lock (Text)
                {
                    Text.Append(message);
                }
            }

            public override void WriteLine(string message)
            {
                Write(message + "\n");
            }
        }

        [Fact]
        public void PackedStruct_RoundTripsThroughBytes()
        {
            // The test expects bytes 1,0,0,0 to give Id = 1, which is little-endian order. Flag
            // then reads 7, and Tail reads 9,8,6.
            byte[] bytes = { 1, 0, 0, 0, 7, 9, 8, 6 };

            Packet packet = IOUtilities.BytesToPackedStruct<Packet>(bytes);

            Assert.Equal(1, packet.Id);
            Assert.Equal(7, packet.Flag);
            Assert.Equal(new byte[] { 9, 8, 6 }, packet.Tail);
            Assert.Equal(bytes, IOUtilities.PackedStructToBytes(packet));

            // GetNewPackedStruct is expected to give Tail three zero bytes rather than null, so
            // the empty struct converts to eight zero bytes.
            Packet empty = IOUtilities.GetNewPackedStruct<Packet>();
            Assert.Equal(new byte[3], empty.Tail);
            Assert.Equal(new byte[8], IOUtilities.PackedStructToBytes(empty));
        }

        [Fact]
        public void BytesToPackedStruct_RejectsNullAndWrongLength()
        {
            Assert.Throws<ArgumentNullException>(() => IOUtilities.BytesToPackedStruct<Packet>(null));
            // Seven bytes is one short of the struct's eight, so a length mismatch must throw.
            Assert.Throws<ArgumentException>(() => IOUtilities.BytesToPackedStruct<Packet>(new byte[7]));
        }

        [Fact]
        public void WriteDebugLine_ReachesTheTraceListeners()
        {
            CapturingListener listener = new CapturingListener();
            Trace.Listeners.Add(listener);
            try
            {
                CALBETORLogger.WriteDebugLine("packet {0} of {1}", 3, 5);
                CALBETORLogger.WriteDebugLine(new InvalidOperationException("link fault"));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            string text = listener.Text.ToString();
            Assert.Contains("packet 3 of 5", text);
            Assert.Contains("link fault", text);
        }
    }
}
