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
        /// prompt ends here, and so does this copy. Where the system offers no such verb, the new
        /// copy would run without the rights as well, so none is started.
        /// </summary>
        public static void RestartElevated()
        {
            Log objLog = new Log(ConstantValue.INIPath);
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = true;
            startInfo.WorkingDirectory = Environment.CurrentDirectory;
            startInfo.FileName = Application.ExecutablePath;
            if (Array.IndexOf(startInfo.Verbs, "runas") < 0)
            {
                objLog.Debug("VistaSecurity", "RestartElevated", "35", "No administrator rights, and no way to ask for them.");
                return;
            }
            startInfo.Verb = "runas";
            try
            {
                Process.Start(startInfo);
            }
            catch (Win32Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }
    }
}
