/*
 * The Windows window functions (user32) that the wait dialogs of the add-ins call to find the
 * window of the program they wait for and bring it to the front: Privoza and Caldalix CFakeDialog,
 * PelleTix ExSelAirDialog. Off Windows, Welvidor.RevitCommonUtils.dll.config maps user32.dll to
 * the stand-in in stubs/User32.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Welvidor
{
    /// <summary>
    /// EnumWindows callback, called for each top-level window; returning false stops the enumeration.
    /// </summary>
    public delegate bool CallBackPtr(IntPtr hWnd, int lParam);

    public static unsafe class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern bool EnumWindows(CallBackPtr callBackPtr, int lParam);

        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(HWND__* hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(HWND__* hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(HWND__* hWnd);
    }
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
public unsafe struct HWND__
{
}
