// Stand-in for the Windows service control manager as the desktop client uses it
// (System.ServiceProcess.ServiceController: ServiceName, Status, Start, Stop); Mono's own
// ServiceController throws NotImplementedException off Windows. Compiled into the client in its
// namespace, so the client's `new ServiceController()` takes this class instead of the imported
// one. It maps the two services the client controls to their hosts here, in the folder of the
// client's exe:
// - "CACallAccountWebServer" (the call-record service): `mono-service -l:CAS_WinService.lock
//   -d:<folder> CAS_WinService.exe` with MONO_IOMAP=all; it runs while the process whose id
//   mono-service writes to the lock file lives. Stop sends SIGTERM (OnStop), then SIGKILL, as
//   service.sh does.
// - "UltiDev Cassini Web Server for ASP.NET 2.0" (the web site): `<folder>/web.sh start <folder>`,
//   which runs while the site is served; Stop runs `web.sh stop <folder>`.
// Status is Running while that process lives, Stopped otherwise. A service that does not start
// gives InvalidOperationException, as ServiceController does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

namespace CallAccountingSystem
{
    public class ServiceController
    {
        private const string service = "CACallAccountWebServer";
        private const string web = "UltiDev Cassini Web Server for ASP.NET 2.0";
        private static readonly string lockFile = Path.Combine(ConstantValue.startupPath, "CAS_WinService.lock");
        private static readonly string webScript = Path.Combine(ConstantValue.startupPath, "web.sh");
        private static Process webHost;

        [DllImport("libc")]
        private static extern int kill(int pid, int sig);

        public string ServiceName { get; set; }

        public ServiceControllerStatus Status
        {
            get { return Pid() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        public void Start()
        {
            if (ServiceName == service)
            {
                // mono-service refuses to start while its lock file exists; one left by a service
                // that was killed is removed first.
                if (Pid() == 0)
                    File.Delete(lockFile);
                Run("mono-service", "-l:" + lockFile + " -d:" + ConstantValue.startupPath + " CAS_WinService.exe").WaitForExit();
                // mono-service puts the service in the background and writes its id to the lock
                // file. The control manager reports a service running once its OnStart has
                // returned: here, once its listener on 127.0.0.1:48888 is open (looked up, not
                // connected to: the service keeps one client). One that ends at start, or is not
                // running within the control manager's 30 s, has not started.
                for (int i = 0; i < 300 && !(Pid() > 0 && Listening()); i++)
                {
                    if (!Alive())
                        break;
                    Thread.Sleep(100);
                }
            }
            else if (ServiceName == web && File.Exists(webScript))
            {
                webHost = Run("sh", webScript + " start " + ConstantValue.startupPath);
            }
            if (Pid() == 0 || (ServiceName == service && !Listening()))
                throw new InvalidOperationException("Cannot start service " + ServiceName + " on computer '.'.");
        }

        public void Stop()
        {
            int pid = Pid();
            if (pid == 0)
                return;
            if (ServiceName == service)
            {
                // After OnStop the service's listener thread keeps the process, and mono-service
                // has already removed its lock file.
                kill(pid, 15);
                for (int i = 0; i < 20 && IsService(pid); i++)
                    Thread.Sleep(100);
                if (IsService(pid))
                    kill(pid, 9);
                // Stopped once the ended process has closed its listener.
                for (int i = 0; i < 20 && Listening(); i++)
                    Thread.Sleep(100);
                File.Delete(lockFile);
            }
            else
            {
                Run("sh", webScript + " stop " + ConstantValue.startupPath).WaitForExit();
                webHost.WaitForExit(5000);
            }
        }

        private int Pid()
        {
            if (ServiceName == service)
            {
                try
                {
                    int pid = Convert.ToInt32(File.ReadAllLines(lockFile)[0].Trim());
                    return IsService(pid) ? pid : 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            if (ServiceName == web)
            {
                Process host = webHost;
                return host != null && !host.HasExited ? host.Id : 0;
            }
            throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
        }

        private static bool Alive()
        {
            // A process of the service lives: mono-service's, or the service it runs.
            foreach (string process in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (int.TryParse(Path.GetFileName(process), out pid) && IsService(pid))
                    return true;
            }
            return false;
        }

        private static bool Listening()
        {
            // Mono's GetActiveTcpListeners also lists connections of the port (TIME_WAIT), so the
            // listener is looked up by its state.
            return Array.Exists(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(),
                connection => connection.State == TcpState.Listen && connection.LocalEndPoint.Equals(new IPEndPoint(IPAddress.Loopback, 48888)));
        }

        private static bool IsService(int pid)
        {
            try
            {
                return File.ReadAllText("/proc/" + pid + "/cmdline").Contains("-l:" + lockFile);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static Process Run(string file, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(file, arguments);
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = ConstantValue.startupPath;
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(startInfo);
        }
    }
}
