/*
 * Declares the user32 GetWindowLong and SetWindowLong imports, which read and replace a 32-bit
 * value at a given index of a window's data, such as its style.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Login
{
    /// <summary>
    /// 窗口样式的 Win32 调用
    /// </summary>
    internal static class NativeWindowMethods
    {
        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
