/*
 * Converts strings between managed code and the native library as UTF-8 for every parameter
 * declared with this marshaler. Outgoing strings are copied into COM task memory that
 * CleanUpNativeData releases; incoming pointers are read up to their first zero byte and decoded
 * as UTF-8.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace UPEM_Wrapper
{
    class UTF8StringMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// A single shared instance serves every marshaling site, and the cookie is ignored.
        /// </summary>
        static UTF8StringMarshaler marshaler;

        [DllImport("KERNEL32", SetLastError = false, CharSet = CharSet.Ansi)]
        internal extern static int lstrlenA(IntPtr ptr);

        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (marshaler == null) marshaler = new UTF8StringMarshaler();
            return marshaler;
        }

        public void CleanUpManagedData(Object ManagedObj)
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

        public IntPtr MarshalManagedToNative(Object ManagedObj)
        {
            if (!(ManagedObj is String str)) { return IntPtr.Zero; }
            return Marshal.StringToCoTaskMemAnsi(ToUTF8StringFromString(str));
        }

        public static string ToUTF8StringFromString(string str)
        {
            // The UTF-8 bytes are decoded with Encoding.Default so that the later ANSI copy writes
            // those same bytes back. With code page 1252, é becomes bytes C3 A9, read as "Ã©",
            // then stored again as C3 A9.
            byte[] UTF8bytearray = Encoding.UTF8.GetBytes(str);
            char[] charar = new char[Encoding.Default.GetCharCount(UTF8bytearray, 0, UTF8bytearray.Length)];
            Encoding.Default.GetChars(UTF8bytearray, 0, UTF8bytearray.Length, charar, 0);
            return new string(charar);
        }
        
        public Object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return PtrUtf8ToStringAnsi(pNativeData);
        }

        private static bool IsWin32Atom(IntPtr ptr)
        {
            long num = (long)ptr;
            // A pointer with only its low 16 bits set, such as 0x1234, is treated as a Win32 atom
            // rather than a string and yields null.
            return (num & ~(long)0xFFFF) == 0;
        }

        [System.Security.SecurityCritical]
        public static unsafe String PtrUtf8ToStringAnsi(IntPtr ptr)
        {
            if (IntPtr.Zero == ptr)
            {
                return null;
            }
            if (IsWin32Atom(ptr))
            {
                return null;
            }
            // lstrlenA counts bytes up to the terminator, which for UTF-8 text is the byte length
            // to decode.
            int iSrcLen = lstrlenA(ptr);
            if (0 == iSrcLen)
            {
                return String.Empty;
            }
            return new String((sbyte*)ptr, 0, iSrcLen, Encoding.UTF8);
        }
    }

}
