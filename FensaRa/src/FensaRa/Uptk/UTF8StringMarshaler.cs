/*
 * Custom P/Invoke marshaler for strings. Outgoing strings pass through UPTK_Extension_Wrapper and
 * are copied into CoTaskMem memory, which CleanUpNativeData frees after the call. Incoming
 * pointers are read as null-terminated UTF-8 bytes: null pointers and atom-range values come back
 * as null, and zero-length strings come back as empty.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using UPTK_Extension;

namespace FensaRa.Uptk
{
    internal class UTF8StringMarshaler : ICustomMarshaler
    {
        private static UTF8StringMarshaler marshaler;

        [DllImport("kernel32.dll")]
        static internal extern int lstrlenA(IntPtr ptr);

        /// <summary>
        /// The cookie is ignored, and one shared instance serves every call.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (marshaler == null)
                marshaler = new UTF8StringMarshaler();
            return marshaler;
        }

        #region ICustomMarshaler Members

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
            if (!(ManagedObj is string)) return IntPtr.Zero;
            // Anything that is not a string, null included, is passed as a null pointer. Otherwise
            // the wrapper's result is copied with StringToCoTaskMemAnsi, and CleanUpNativeData
            // releases that allocation with FreeCoTaskMem.
            return Marshal.StringToCoTaskMemAnsi(UPTK_Extension_Wrapper.ToUTF8StringFromString((string)ManagedObj));
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return PtrUtf8ToStringAnsi(pNativeData);
        }

        static bool IsWin32Atom(IntPtr ptr)
        {
            long num = (long)ptr;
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
            if ((num = lstrlenA(ptr)) == 0)
            {
                return string.Empty;
            }

            return new string((sbyte*)(void*)ptr, 0, num, Encoding.UTF8);
        }

        #endregion
    }
}
