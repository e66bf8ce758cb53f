/*
 * Custom P/Invoke marshaler that hands a byte array to native code as a CoTaskMem block: a 4-byte
 * little-endian length followed by the bytes. It reads such a block back into a new array. The
 * runtime gets the shared instance through GetInstance, calls MarshalManagedToNative for the call,
 * and calls CleanUpNativeData afterwards to free the block. PtrUtf8ToStringAnsi separately decodes
 * a null-terminated native string as UTF-8.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace FensaRa.Uptk
{
    // https://stackoverflow.com/questions/2192272/pinvoke-deserialize-byte-array-in-struct-field

    internal class ByteArrayMarshaler : ICustomMarshaler
    {
        private static ByteArrayMarshaler marshaler;

        [DllImport("kernel32.dll")]
        internal static extern int lstrlenA(IntPtr ptr);

        /// <summary>
        /// The cookie is ignored. The first call creates the instance, and later calls return the
        /// same one.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (marshaler == null)
                marshaler = new ByteArrayMarshaler();
            return marshaler;
        }

        public void CleanUpManagedData(object ManagedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            // WARNING: don't use this marshaler to marshal out-strings from native code - will cause memory-leaks
            Marshal.FreeCoTaskMem(pNativeData);
            pNativeData = IntPtr.Zero;
        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            // e.g. in-parameters
            byte[] Buffer = ManagedObj as byte[];
            if (Buffer != null)
            {
                int size = Buffer.Length;

                // The block is the length prefix followed by the payload. A 300-byte array writes
                // 2C 01 00 00 and then the 300 bytes, 304 bytes in all.
                IntPtr Ptr = Marshal.AllocCoTaskMem(4 + size);
                if (Ptr == IntPtr.Zero)
                {
                    throw new OutOfMemoryException();
                }

                // Write int length in little-endian
                Marshal.WriteByte(Ptr, 0, (byte)((size >> 0) & 0xff));
                Marshal.WriteByte(Ptr, 1, (byte)((size >> 8) & 0xff));
                Marshal.WriteByte(Ptr, 2, (byte)((size >> 16) & 0xff));
                Marshal.WriteByte(Ptr, 3, (byte)((size >> 24) & 0xff));

                // Write rest as content
                Marshal.Copy(Buffer, 0, Ptr + 4, size);

                return Ptr;
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (IntPtr.Zero == pNativeData)
            {
                return null;
            }

            //assume that the count is stored in little-endian format
            byte v0 = Marshal.ReadByte(pNativeData, 0);
            uint v1 = (uint)Marshal.ReadByte(pNativeData, 1) << 8;
            uint v2 = (uint)Marshal.ReadByte(pNativeData, 2) << 16;
            uint v3 = (uint)Marshal.ReadByte(pNativeData, 3) << 24;

            uint size = (v0 + v1 + v2 + v3);

            if (size > 0)
            {
                byte[] Buffer = new byte[size];

                Marshal.Copy(pNativeData + 4, Buffer, 0, (int)size);

                return Buffer;
            }
            else
            {
                return new byte[0];
            }
        }

        static bool IsWin32Atom(IntPtr ptr)
        {
            long num = (long)ptr;
            // Values with all bits above the low 16 clear, that is below 0x10000, are treated as
            // atoms rather than string addresses.
            return (num & ~0xffffL) == 0;
        }

        [SecurityCritical]
        public static unsafe string PtrUtf8ToStringAnsi(IntPtr ptr)
        {
            if (IntPtr.Zero == ptr)
            {
                return null;
            }

            if (IsWin32Atom(ptr))
            {
                return null;
            }

            int num;
            // lstrlenA counts bytes up to the terminating zero byte. So num is the byte count the
            // UTF-8 decode below consumes, not a character count.
            if ((num = lstrlenA(ptr)) == 0)
            {
                return string.Empty;
            }

            return new string((sbyte*)(void*)ptr, 0, num, Encoding.UTF8);
        }
    }
}
