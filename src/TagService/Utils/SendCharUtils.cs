using System;
using System.Runtime.InteropServices;

namespace TagService.Utils
{
    /// <summary>
    /// Куда можно печатать в режиме "клавиатура". Windows only, like the user32 calls in
    /// MainWindow.
    /// </summary>
    public static class SendCharUtils
    {
        /// <summary>
        /// The foreground window shows no text cursor.
        /// </summary>
        public const int WORKMODE_NONE = 0;

        /// <summary>
        /// The foreground window shows a text cursor, so typed codes land in a text field.
        /// </summary>
        public const int WORKMODE_CARET = 1;

        public static int GetWorkMode()
        {
            var info = new GUITHREADINFO { cbSize = Marshal.SizeOf(typeof(GUITHREADINFO)) };
            var threadId = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            if (!GetGUIThreadInfo(threadId, ref info))
                return WORKMODE_NONE;

            return info.hwndCaret != IntPtr.Zero ? WORKMODE_CARET : WORKMODE_NONE;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct GUITHREADINFO
        {
            public int cbSize;
            public uint flags;
            public IntPtr hwndActive;
            public IntPtr hwndFocus;
            public IntPtr hwndCapture;
            public IntPtr hwndMenuOwner;
            public IntPtr hwndMoveSize;
            public IntPtr hwndCaret;
            public RECT rcCaret;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);

        [DllImport("user32.dll")]
        private static extern bool GetGUIThreadInfo(uint idThread, ref GUITHREADINFO info);
    }
}
