/*
 * Registers the program as a Windows service for install tools that honor RunInstaller(true). The
 * service runs under the LocalSystem account, starts automatically, and carries the name, display
 * name and description set here.
 */
using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;

namespace SimpleService
{
    [RunInstaller(true)]
    public class SimpleServiceInstall : System.Configuration.Install.Installer
    {
        public SimpleServiceInstall()
        {
            ServiceProcessInstaller process = new ServiceProcessInstaller();
            ServiceInstaller serviceAdmin = new ServiceInstaller();

            process.Account = ServiceAccount.LocalSystem;
            // With LocalSystem the Username and Password are not used, so they are left null.
            process.Username = null;
            process.Password = null;

            serviceAdmin.DisplayName = "CACallAccountWebServer";
            serviceAdmin.Description = "To retrieve SMDR from Private Branch Exchange extensions.";
            serviceAdmin.StartType = ServiceStartMode.Automatic;
            serviceAdmin.ServiceName = "CACallAccountWebServer";

            Installers.Add(process);
            Installers.Add(serviceAdmin);
        }
    }
}
