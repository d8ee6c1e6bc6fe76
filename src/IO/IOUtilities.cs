using System;
using System.Runtime.InteropServices;

namespace CALBETOR.UtilitiesLibrary.IO
{
    /// <summary>
    /// A class containing some really neat IO utilities for use in reading and writing streams
    /// </summary>
    public static class IOUtilities
    {
        /// <summary>
        /// Converts a byte array into a packed struct of the given type.  The struct must appropriately
        /// define the Length attribute/field in order to bend the struct around the given byte array.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static T BytesToPackedStruct<T>(byte[] bytes) where T : struct
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            // The size compared is the marshalled size, which follows StructLayout packing: an int
            // followed by a byte is 5 bytes with Pack = 1 but 8 with default packing.
            if (bytes.Length != Marshal.SizeOf(typeof(T)))
                throw new ArgumentException("The provided bytes must be the same length as the structure size.");

            // Pinning stops the garbage collector moving the array while PtrToStructure reads from
            // its address; Free in finally releases the handle even when marshalling throws.
            GCHandle pinnedPacket = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                pinnedPacket.Free();
            }
        }

        /// <summary>
        /// Create a new packet structure of the given size for the given structure type
        /// </summary>
        public static T GetNewPackedStruct<T>() where T : struct
        {
            // Create a zeroed byte array
            byte[] data = new byte[Marshal.SizeOf(typeof(T))];

            // Pin the memory for the pointer
            GCHandle pinnedPacket = GCHandle.Alloc(data, GCHandleType.Pinned);

            // Marshal the packet out
            try
            {
                // Marshalling from zeroed bytes, unlike default(T), allocates ByValArray fields at
                // their declared SizeConst length.
                return (T)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                pinnedPacket.Free();
            }
        }

        /// <summary>
        /// Converts a packed struct to a byte array.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] PackedStructToBytes<T>(T str) where T : struct
        {
            int rawSize = Marshal.SizeOf(str);
            IntPtr buffer = Marshal.AllocHGlobal(rawSize);
            try
            {
                // false because the freshly allocated block holds no earlier structure whose
                // contents would need freeing.
                Marshal.StructureToPtr(str, buffer, false);
                byte[] rawDatas = new byte[rawSize];
                Marshal.Copy(buffer, rawDatas, 0, rawSize);
                return rawDatas;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
