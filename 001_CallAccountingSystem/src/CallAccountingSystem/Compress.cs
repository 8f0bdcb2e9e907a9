using System;

namespace CallAccountingSystem
{
    /// <summary>
    /// Ends the application at once. It is constructed after a fatal error has been shown
    /// ("... Call Accounting System will be terminated."), from the UI thread or a worker thread;
    /// the code after it must not run on with the missing data.
    /// </summary>
    public class Compress
    {
        public Compress()
        {
            Log objLog = new Log(ConstantValue.INIPath);
            objLog.Debug("Compress", "Constructor", "15", "Terminating Call Accounting System.");
            Environment.Exit(Environment.ExitCode);
        }
    }
}
