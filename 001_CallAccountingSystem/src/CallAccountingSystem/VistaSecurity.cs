using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Forms;

namespace CallAccountingSystem
{
    /// <summary>
    /// Administrator check of the start-up: the client controls services, so it runs with
    /// administrator rights, and without them starts itself again asking for them.
    /// </summary>
    public static class VistaSecurity
    {
        public static bool IsAdmin()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Starts this program again with the "runas" verb (the elevation prompt). A refused
        /// prompt ends here, and so does this copy.
        /// </summary>
        public static void RestartElevated()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = true;
            startInfo.WorkingDirectory = Environment.CurrentDirectory;
            startInfo.FileName = Application.ExecutablePath;
            startInfo.Verb = "runas";
            try
            {
                Process.Start(startInfo);
            }
            catch (Win32Exception ex)
            {
                Log objLog = new Log(ConstantValue.INIPath);
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }
    }
}
