/*
 * Starts the program as a single-instance Windows Forms application, but only when
 * VistaSecurity.IsAdmin reports administrator rights; otherwise it calls
 * VistaSecurity.RestartElevated instead. A first argument of "-a" sets the static autoLaunch flag
 * before the application runs. Later launches do not open a second main form: their command line
 * goes to the existing CasMainFm through its BringToFront delegate.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Windows.Forms;
using System.IO;

namespace CallAccountingSystem
{
    class Program
    {
        public static bool autoLaunch = false;

        [STAThread]
        static void Main(string[] args)
        {
            Log objLog = new Log(ConstantValue.INIPath);
            // Only the first argument is checked, so "-a" in any later position leaves autoLaunch
            // false.
            if (args.Length > 0)
                if (args[0] == "-a")
                    autoLaunch = true;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            CallAccount SIApp = new CallAccount();

            if (VistaSecurity.IsAdmin())
            {
                try
                {
                    // Only FileNotFoundException is caught and logged here; any other exception
                    // escapes Main.
                    SIApp.Run(args);
                }
                catch (FileNotFoundException ex)
                {
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                }
            }
            else
            {
                VistaSecurity.RestartElevated();
            }
        }

        private class CallAccount : WindowsFormsApplicationBase
        {
            private Log objLog = new Log(ConstantValue.INIPath);

            public CallAccount()
            {
                CasMainFm.realClose = true;
                // With this set, later launches raise StartupNextInstance in the running instance
                // instead of creating another main form.
                this.IsSingleInstance = true;
                this.EnableVisualStyles = true;
                this.StartupNextInstance += new Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventHandler(SIApp_StartupNextInstance);
            }

            protected override void OnCreateMainForm()
            {
                this.MainForm = new CasMainFm();
            }

            protected void SIApp_StartupNextInstance(object sender, Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs eventArgs)
            {
                try
                {
                    string[] strargs = new string[eventArgs.CommandLine.Count];
                    eventArgs.CommandLine.CopyTo(strargs, 0);
                    CasMainFm _mainFm = (CasMainFm)this.MainForm;
                    // Invoke runs BringToFront synchronously on the form's owning thread, passing
                    // the form and the copied arguments.
                    _mainFm.Invoke(new CasMainFm.BringToFrontDelegate(_mainFm.BringToFront), _mainFm, strargs);
                }
                catch (Exception ex)
                {
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                }
            }
        }
    }
}
