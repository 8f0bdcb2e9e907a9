// Stand-in for the desktop's screen saver as the client's main screen uses it (on Windows the
// user32 calls GetForegroundWindow and SystemParametersInfo SPI_GETSCREENSAVEACTIVE,
// SPI_SETSCREENSAVEACTIVE and SPI_GETSCREENSAVERRUNNING, and closing the screen saver). There is
// no such desktop service here: no screen saver is active or running, and there is no foreground
// window to report.
using System;

namespace CallAccountingSystem
{
    public static class ScreenSaver
    {
        public static IntPtr GetForegroundWindow()
        {
            return IntPtr.Zero;
        }

        public static bool GetScreenSaverActive()
        {
            return false;
        }

        public static bool GetScreenSaverRunning()
        {
            return false;
        }

        public static void KillScreenSaver()
        {
        }

        public static void SetScreenSaverActive(int active)
        {
        }
    }
}
