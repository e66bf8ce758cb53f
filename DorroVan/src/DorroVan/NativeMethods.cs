/*
 * P/Invoke declarations for user32 functions that fetch a window's system menu, insert an item
 * into a menu and read a window's client rectangle.
 */
using System;

namespace DorroVan
{
    internal static class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern bool InsertMenu(IntPtr hMenu, Int32 wPosition, Int32 wFlags, Int32 wIDNewItem, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string lpNewItem);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// The fields follow the Win32 RECT order (left, top, right, bottom) in sequential layout,
        /// which GetClientRect fills through its out parameter.
        /// </summary>
        internal struct RECT
        {
            public Int32 left, top, right, bottom;
        }
    };
}
