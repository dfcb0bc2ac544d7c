/*
 * Startup check that lets the app run only on Windows 10 or later and otherwise shows a warning to
 * the user.
 */
using System;
using System.Windows;

namespace App.Login
{
    /// <summary>
    /// 启动前检查：需要 Windows 10 或更高版本
    /// </summary>
    internal static class LaunchGuard
    {
        /// <summary>
        /// 系统满足要求时返回 true，否则提示并返回 false
        /// </summary>
        public static bool IsSystemSupported()
        {
            if (OperatingSystem.IsWindowsVersionAtLeast(10))
            {
                return true;
            }
            // The message box is modal, so callers get false only after the user dismisses the
            // warning.
            MessageBox.Show("Lingji 需要 Windows 10 或更高版本。", "Lingji", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
    }
}
