/*
 * Entry point that hands the process to the Windows service control manager, running
 * CallAccountingSystemWinService until the service stops.
 */
using System.ServiceProcess;

namespace CallAccountingSystem 
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        static void Main()
        {
            //windows service start
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new CallAccountingSystemWinService() 
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
