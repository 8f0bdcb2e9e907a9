extern alias client;
extern alias service;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using client::CallAccountingSystem;
using Xunit;
using ServiceControllerStatus = System.ServiceProcess.ServiceControllerStatus;
using WinService = service::CallAccountingSystem.CallAccountingSystemWinService;

namespace CallAccounting.Tests
{
    /// <summary>
    /// Client jobs C1 (start), C2 (start and watch the service), C3 (PBX list), C13 (licence
    /// expiry) and C16 (tray): the main window made and shown as Program does, on the test's X
    /// display. The window starts the service through the client's ServiceController stand-in as a
    /// mono-service process of the test folder; each test stops it again.
    /// </summary>
    [Collection("service")]
    public class ClientStartTests : IDisposable
    {
        const BindingFlags Member = BindingFlags.NonPublic | BindingFlags.Instance;
        const string Expired = "Call Accounting System has expired, PBX connections have been disabled.";
        readonly List<string> dialogs = new List<string>();
        readonly System.Threading.Timer answering;
        readonly ServiceController service = new ServiceController { ServiceName = "CACallAccountWebServer" };
        CasMainFm form;

        public ClientStartTests()
        {
            Install.FreshDatabase();
            MoveServiceListener(0);
            answering = new System.Threading.Timer(_ => Answer(), null, 100, 100);
        }

        public void Dispose()
        {
            answering.Dispose();
            foreach (FieldInfo timer in typeof(CasMainFm).GetFields(Member).Where(f => f.FieldType == typeof(System.Windows.Forms.Timer) && form != null))
                ((System.Windows.Forms.Timer)timer.GetValue(form))?.Stop();
            service.Stop();
            new ServiceController { ServiceName = "UltiDev Cassini Web Server for ASP.NET 2.0" }.Stop();
            CasMainFm.realClose = true;
            form?.Dispose();
            var ini = new client::IniFile(client::ConstantValue.INIPath);
            ini.IniWriteValue("CAS_WinService", "interval", "30");
            ini.IniWriteValue("CAS_WinService", "waittime", "20");
            MoveServiceListener(48888);
        }

        /// <summary>
        /// The service tests run the service in this process, and its listener (a static of the
        /// service) holds 127.0.0.1:48888 from then on. While the service runs as its own process
        /// here, that listener waits on a spare port.
        /// </summary>
        static void MoveServiceListener(int port)
        {
            FieldInfo field = typeof(service::CallAccountingSystem.ServerListener).GetField("tcpListener", Member);
            object listener = WinService.objListener;
            var old = (TcpListener)field.GetValue(listener);
            PropertyInfo active = typeof(TcpListener).GetProperty("Active", Member);
            for (int i = 0; i < 20 && !(bool)active.GetValue(old); i++) Thread.Sleep(100);
            var moved = new TcpListener(IPAddress.Loopback, port);
            moved.Start();
            field.SetValue(listener, moved);
            old.Stop();
        }

        /// <summary>Answers the dialogs of the code under test: OK to the language, closes message boxes.</summary>
        void Answer()
        {
            try
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f != form).ToArray())
                {
                    if (dialog is CasInitialDisplayLanguageFm)
                        dialog.BeginInvoke((Action)dialog.AcceptButton.PerformClick);
                    else if (dialog.GetType().Name == "MessageBoxForm")
                    {
                        lock (dialogs) dialogs.Add((string)dialog.GetType().GetField("msgbox_text", Member).GetValue(dialog));
                        dialog.BeginInvoke((Action)dialog.Close);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // the list of open forms changed meanwhile; the next tick looks again
            }
        }

        /// <summary>Makes and shows the main window as Program does (Main, then OnCreateMainForm and Run).</summary>
        void Start(bool autoLaunch)
        {
            typeof(CasMainFm).Assembly.GetType("CallAccountingSystem.Program").GetField("autoLaunch").SetValue(null, autoLaunch);
            form = new CasMainFm();
            form.Show();
        }

        T Get<T>(string field) { return (T)typeof(CasMainFm).GetField(field, Member).GetValue(form); }

        /// <summary>Whether the window is on the screen (mapped), which is what minimised means with no window manager.</summary>
        bool OnScreen()
        {
            Type hwnd = typeof(Form).Assembly.GetType("System.Windows.Forms.Hwnd");
            object window = hwnd.GetMethod("ObjectFromHandle").Invoke(null, new object[] { form.Handle });
            return (bool)hwnd.GetProperty("Mapped").GetValue(window);
        }

        bool Said(string text, int times = 1, int waits = 50)
        {
            for (int i = 0; ; i++, Thread.Sleep(100))
            {
                lock (dialogs) if (dialogs.Count(d => d == text) >= times) return true;
                if (i >= waits) return false;
            }
        }

        [Fact]
        public void FirstStartAsksTheLanguageStartsTheServiceAndShowsTheExpiredSlots()
        {
            Install.Execute("update PBX set valid = 1");

            Start(autoLaunch: false);

            Assert.Equal(1L, Install.Scalar("select Display_Languages from Settings"));
            Assert.Equal(client::ConstantValue.Sound, Install.Scalar("select Emergency_Sound from Settings"));
            Assert.Equal(ServiceControllerStatus.Running, service.Status);
            using (var client = new TcpClient()) client.Connect("127.0.0.1", 48888);
            var grid = Get<DataGridView>("dgvMain");
            Assert.Equal(9, grid.Rows.Count);
            Assert.Equal(Enumerable.Range(0, 9), grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToInt32(r.Cells["PBX_Number"].Value)));
            Assert.False(grid.Enabled);
            Assert.False(Get<Button>("btnAdd").Enabled || Get<Button>("btnModify").Enabled || Get<Button>("btnDelete").Enabled);
            Assert.Equal(0L, Install.Scalar("select count(*) from PBX where valid <> 0"));
            Assert.True(Said(Expired));
            Assert.Equal("http://" + Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(a => a.AddressFamily == AddressFamily.InterNetwork) + ":10008/DEFAULT.ASPX",
                Get<TextBox>("txtLink").Text);

            // each refresh shows what the service wrote: a tick for a valid connection, else a cross
            Install.Execute("update PBX set valid = 1, Last_Date = '2024/02/01 14:05' where PBX_Number = 3");
            typeof(CasMainFm).GetMethod("objRefresh_Tick", Member).Invoke(form, new object[] { null, EventArgs.Empty });
            Assert.Equal("2024/02/01 14:05", grid.Rows[3].Cells["Last_Date"].Value);
            Assert.Equal(new[] { true, false }, new[] { 3, 4 }.Select(row => ((Bitmap)grid.Rows[row].Cells[0].FormattedValue).GetPixel(8, 8).G > 128));

            // the check of every minute finds it expired as well and tells the service
            Install.Execute("update PBX set valid = 1");
            grid.Enabled = true;
            typeof(CasMainFm).GetMethod("objExpireTimer_Tick", Member).Invoke(form, new object[] { null, EventArgs.Empty });

            Assert.Equal(0L, Install.Scalar("select count(*) from PBX where valid <> 0"));
            Assert.False(grid.Enabled);
            Assert.True(Said(Expired, 2));
        }

        [Fact]
        public void AutoStartIsMinimisedAndTheTrayAndASecondLaunchBringItBack()
        {
            Install.Execute("update Settings set Display_Languages = 1");

            Start(autoLaunch: true);

            Assert.False(OnScreen());
            Assert.False(form.ShowInTaskbar);
            Get<ToolStripMenuItem>("toolStripMenuItemRestore").PerformClick();
            Assert.True(OnScreen());

            form.Close();
            Assert.False(OnScreen());
            Assert.False(form.IsDisposed);
            Assert.Equal(ServiceControllerStatus.Running, service.Status);

            form.Invoke(new CasMainFm.BringToFrontDelegate(form.BringToFront), form, new string[0]);
            Assert.True(OnScreen());
        }

        [Fact]
        public void WatchdogStartsTheServiceAgainAfterItEnds()
        {
            var ini = new client::IniFile(client::ConstantValue.INIPath);
            ini.IniReadValue("CAS_WinService", "interval");
            ini.IniWriteValue("CAS_WinService", "interval", "1");
            ini.IniWriteValue("CAS_WinService", "waittime", "5");
            Install.Execute("update Settings set Display_Languages = 1");
            Start(autoLaunch: true);
            int pid = int.Parse(System.IO.File.ReadAllLines(Install.Path("CAS_WinService.lock"))[0]);

            Process.GetProcessById(pid).Kill();

            var restart = Stopwatch.StartNew();
            while (restart.Elapsed.TotalSeconds < 20 && !Said("CAS_WinService.exe reopened automatically.", 1, 0))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(Said("CAS_WinService.exe reopened automatically."));
            Assert.Equal(ServiceControllerStatus.Running, service.Status);
            Assert.NotEqual(pid, int.Parse(System.IO.File.ReadAllLines(Install.Path("CAS_WinService.lock"))[0]));
            // the client listens to the restarted service again, so its messages reach the main window
            var listener = Get<ClientListener>("objListener");
            Assert.True(listener.listenThread != null && listener.listenThread.IsAlive);
        }
    }
}
