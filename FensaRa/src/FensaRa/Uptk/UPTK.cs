/*
 * Two custom marshalers for platform-invoke calls. The string one turns a managed string into a
 * zero-terminated byte buffer, after passing it through
 * UPTK_Extension_Wrapper.ToUTF8StringFromString, and reads zero-terminated UTF-8 bytes back into a
 * string. The byte-array one packs an array behind a 4-byte little-endian length header and
 * unpacks buffers in that same layout. Each class hands out one lazily created instance from
 * GetInstance, which the interop runtime calls with the cookie. Buffers made here come from the
 * CoTaskMem allocator and go back to it in CleanUpNativeData.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Windows.Forms;
using UPTK_Extension;
using System.Text;

namespace FensaRa.Uptk
{
#pragma warning disable CA1401
    internal class UTF8StringMarshaler : ICustomMarshaler
    {
        private static UTF8StringMarshaler marshaler;

        [DllImport("kernel32.dll", EntryPoint = "lstrlenA", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern int lstrlenA(IntPtr ptr);

        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (marshaler == null)
                marshaler = new UTF8StringMarshaler();
            return marshaler;
        }

        public void CleanUpManagedData(object ManagedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeCoTaskMem(pNativeData);
            pNativeData = IntPtr.Zero;
        }

        public int GetNativeDataSize()
        {
            // Returning -1 tells the interop layer that the native data is not a fixed-size value
            // type.
            return -1;
        }

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            // Anything other than a string becomes a null native pointer.
            if (!(ManagedObj is string))
                return IntPtr.Zero;
            // The buffer comes from CoTaskMem, which matches the FreeCoTaskMem call in
            // CleanUpNativeData.
            IntPtr val = Marshal.StringToCoTaskMemAnsi(UPTK_Extension_Wrapper.ToUTF8StringFromString((string)ManagedObj));
            return val;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return PtrUtf8ToStringAnsi(pNativeData);
        }

        private static bool IsWin32Atom(IntPtr ptr)
        {
            // A value that fits entirely in the low 16 bits (0x00C1 does, 0x10000 does not) is
            // read as an atom rather than a string address, so the caller returns null without
            // dereferencing it.
            long num = (long)ptr;
            return (num & 0xFFFF) == num;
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
            int length;
            // lstrlenA counts bytes up to the first zero byte, so length is a byte count, not a
            // character count.
            if ((length = lstrlenA(ptr)) == 0)
            {
                return string.Empty;
            }
            // The counted bytes are decoded as UTF-8, so the two bytes C3 A9 become the single
            // character 'é'.
            return new string((sbyte*)(void*)ptr, 0, length, Encoding.UTF8);

        }
    }

    internal class ByteArrayMarshaler : ICustomMarshaler
    {
        private static ByteArrayMarshaler marshaler;

        [DllImport("kernel32.dll", EntryPoint = "lstrlenA", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern int lstrlenA(IntPtr ptr);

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
            Marshal.FreeCoTaskMem(pNativeData);
            pNativeData = IntPtr.Zero;
        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            // The native layout is a 4-byte size followed by the payload bytes, the same layout
            // MarshalNativeToManaged reads.
            if (ManagedObj is byte[] ManagedByteArray)
            {
                int bytesize = ManagedByteArray.Length;
                // For a 300-byte array this allocates 304 bytes.
                IntPtr AlignIntPtr = Marshal.AllocCoTaskMem(4 + bytesize);

                if (AlignIntPtr == IntPtr.Zero)
                {
                    throw new OutOfMemoryException();
                }

                // The length is written low byte first regardless of platform, so 300 is stored as
                // 2C 01 00 00.
                Marshal.WriteByte(AlignIntPtr, 0, (byte)((bytesize & 0x000000FF) >> 0));
                Marshal.WriteByte(AlignIntPtr, 1, (byte)((bytesize & 0x0000FF00) >> 8));
                Marshal.WriteByte(AlignIntPtr, 2, (byte)((bytesize & 0x00FF0000) >> 16));
                Marshal.WriteByte(AlignIntPtr, 3, (byte)((bytesize & 0xFF000000) >> 24));
                Marshal.Copy(ManagedByteArray, 0, AlignIntPtr + 4, bytesize);

                return AlignIntPtr;
            }
            return IntPtr.Zero;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (IntPtr.Zero == pNativeData)
                return null;

            byte tmp_h0 = Marshal.ReadByte(pNativeData, 0);
            uint tmp_h1 = (uint)Marshal.ReadByte(pNativeData, 1) << 8;
            uint tmp_h2 = (uint)Marshal.ReadByte(pNativeData, 2) << 16;
            uint tmp_h3 = (uint)Marshal.ReadByte(pNativeData, 3) << 24;
            // The four header bytes are recombined in the same order they were written, so 2C 01
            // 00 00 gives 300.
            uint data_size = tmp_h0 + tmp_h1 + tmp_h2 + tmp_h3;

            // A zero length in the header yields an empty array, while a null pointer yields null.
            if (data_size > 0)
            {
                byte[] buffer = new byte[data_size];
                Marshal.Copy(pNativeData + 4, buffer, 0, (int)data_size);
                return buffer;
            }
            else
            {
                return new byte[0];
            }
        }

        private static bool IsWin32Atom(IntPtr ptr)
        {
            long num = (long)ptr;
            return (num & 0xFFFF) == num;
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
            int length;
            if ((length = lstrlenA(ptr)) == 0)
            {
                return string.Empty;
            }
            return new string((sbyte*)(void*)ptr, 0, length, Encoding.UTF8);
        }
    }
#pragma warning restore CA1401
} 
