/*
 * Tests the main window's add, modify and delete of PBX connections. MainWindow builds CasMainFm
 * by reflection without running its constructor and sets only the fields these jobs use. It also
 * links the window to the service listener already running in this process. Each test first uses
 * WhenShown to schedule what to do in a dialog, then presses a button; the press blocks inside the
 * modal dialog until that scheduled action closes it. Results are checked through the service's
 * ReadConnectionInfo or through SQL on the fresh database.
 */
extern alias client;
extern alias service;
using System;
using System.Data.SQLite;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using client::CallAccountingSystem;
using Xunit;
using WinService = service::CallAccountingSystem.CallAccountingSystemWinService;

namespace CallAccounting.Tests
{
    /// <summary>
    /// The main window as its constructor joins the PBX list and the service messages: designer
    /// controls, cas.db open, the list and its buttons, the pop-up counter, and a ClientListener to
    /// the service's listener on 127.0.0.1:48888 (the service code of this test process). The
    /// constructor's service and web-server start, watchdogs and timers are left out.
    /// </summary>
    sealed class MainWindow : IDisposable
    {
        const BindingFlags Member = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// GetUninitializedObject runs neither the constructor nor the field initializers, so every
        /// field the called methods touch must be set by hand below.
        /// </summary>
        public readonly CasMainFm Form = (CasMainFm)FormatterServices.GetUninitializedObject(typeof(CasMainFm));
        readonly ClientListener listener;

        public MainWindow()
        {
            // The window's ClientListener connects to this static listener, so the test stops here
            // if the service code has not created it.
            Assert.NotNull(WinService.objListener);
            // Runs the base Form constructor on the bare object, so the Windows Forms state exists
            // before InitializeComponent adds the designer controls.
            typeof(Form).GetConstructor(Type.EmptyTypes).Invoke(Form, null);
            // Dispose below disposes the form explicitly, so the finalizer is suppressed for this
            // half-built object.
            GC.SuppressFinalize(Form);
            Call("InitializeComponent");
            var connection = new SQLiteConnection("Data Source=" + Install.Path("cas.db"));
            // The password is set before Open, because an encrypted SQLite file needs its key when
            // it is opened.
            connection.SetPassword(Install.Password);
            connection.Open();
            Set("objLog", new client::Log(client::ConstantValue.INIPath));
            Set("objConnection", connection);
            Set("objRefresh", new System.Windows.Forms.Timer());
            Set("objPopOutCounter", new PopOutCounter());
            listener = new ClientListener();
            Set("objListener", listener);
            // The service's messages reach the window only through this handler, as they do from
            // the real constructor.
            listener.responseFromService += new ResponseEventHandler(Form.GetMessage);
            Form.Show();
            Call("InitializeList");
            Call("SetBtnStatus");
        }

        public void Dispose()
        {
            ((TcpClient)Get(listener, "client")).Close();
            ((SQLiteConnection)Get(Form, "objConnection")).Close();
            bool realClose = CasMainFm.realClose;   // false only hides the window (close to tray)
            // With realClose false, Dispose would only hide the window. The previous value is put
            // back afterwards so later tests find the static as it was.
            CasMainFm.realClose = true;
            Form.Dispose();
            CasMainFm.realClose = realClose;
        }

        /// <summary>
        /// Get looks up the field on the target's runtime type, so it works on the form, on both
        /// listeners and on message box forms. Set and Call always use CasMainFm.
        /// </summary>
        static object Get(object target, string field) { return target.GetType().GetField(field, Member).GetValue(target); }
        void Set(string field, object value) { typeof(CasMainFm).GetField(field, Member).SetValue(Form, value); }
        void Call(string method) { typeof(CasMainFm).GetMethod(method, Member).Invoke(Form, null); }

        /// <summary>Selects a row as a click on it does, then presses a button.</summary>
        public void Press(string button, int row)
        {
            var grid = (DataGridView)Get(Form, "dgvMain");
            // Setting CurrentCell does not raise the click handler, so SetBtnStatus is called next
            // to enable the buttons for the selected row.
            grid.CurrentCell = grid.Rows[row].Cells["name"];
            Call("SetBtnStatus");
            // PerformClick returns only after any modal dialog it opens has closed, so the caller
            // schedules WhenShown before calling Press.
            Click(Form, button);
        }

        /// <summary>Whether the service's listener has taken this window's connection.</summary>
        bool Accepted()
        {
            // Matches this window's local port with the remote port of the connection the service
            // accepted. For example, local 51234 equal to peer remote 51234 means the service took
            // this window's connection and not an older one.
            int port = ((IPEndPoint)((TcpClient)Get(listener, "client")).Client.LocalEndPoint).Port;
            var peer = (TcpClient)Get(WinService.objListener, "tcpClient");
            return peer != null && ((IPEndPoint)peer.Client.RemoteEndPoint).Port == port;
        }

        /// <summary>Sends a message from the service's listener once it has taken this window's connection.</summary>
        public void FromService(string msg)
        {
            // WaitFor gives up after 200 rounds of 50 ms sleeps, about ten seconds.
            Assert.True(WaitFor(Accepted));
            WinService.objListener.SendMessageToClient(msg);
        }

        /// <summary>The service closes this window's connection; once both ends have let it go, a request connects again.</summary>
        public void DropAndRequest()
        {
            Assert.True(WaitFor(Accepted));
            ((TcpClient)Get(WinService.objListener, "tcpClient")).Close();
            // The request is sent only once the window's listen thread has ended and the service
            // has cleared its tcpClient, so the new connection does not meet the old one.
            Assert.True(WaitFor(() => !listener.listenThread.IsAlive && Get(WinService.objListener, "tcpClient") == null));
            listener.SendRequest("50");
        }

        public static void Click(Control form, string button) { ((Button)Get(form, button)).PerformClick(); }
        public static T Field<T>(Form form, string field) { return (T)Get(form, field); }

        /// <summary>
        /// Does act on the first visible form that matches, from a timer of this thread: it runs
        /// while the code under test waits in ShowDialog or MessageBox.Show.
        /// </summary>
        public static void WhenShown(Func<Form, bool> match, Action<Form> act)
        {
            // A Windows Forms timer ticks on this thread, including inside the nested message loop
            // of ShowDialog or MessageBox.Show.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (shown == null) return;
                // The timer is disposed before act, so a tick during act's own modal loops cannot
                // run act a second time.
                timer.Dispose();
                act(shown);
            };
            timer.Start();
        }

        /// <summary>
        /// The message box form is matched by its type name, not by a type reference.
        /// </summary>
        public static bool IsMessageBox(Form form) { return form.GetType().Name == "MessageBoxForm"; }
        public static string MessageText(Form box) { return (string)Get(box, "msgbox_text"); }

        /// <summary>Waits, handling the window messages, until done.</summary>
        public static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
            return done();
        }
    }

    /// <summary>Client jobs C4 (add), C5 (modify) and C6 (delete) of a PBX connection.</summary>
    [Collection("service")]
    public class ClientPbxTests
    {
        public ClientPbxTests()
        {
            // Each test starts from a fresh database. The slot limits fix the rows used below: row
            // 0 is a serial port, and rows 1 to 3 are LAN slots.
            Install.FreshDatabase();
            WinService.MAX_LAN_CONNECT = 8;
            WinService.MAX_RS232C_CONNECT = 1;
        }

        static void Fill(Form dialog, string name, string ip, string port, string password)
        {
            MainWindow.Field<TextBox>(dialog, "txtName").Text = name;
            MainWindow.Field<CIPTextBox>(dialog, "ciptxtIP").Text = ip;
            MainWindow.Field<TextBox>(dialog, "txtPort").Text = port;
            MainWindow.Field<TextBox>(dialog, "txtPassword").Text = password;
        }

        [Fact]
        public void AddWritesTheLanPbxThatTheServiceConnects()
        {
            // The dialog is captured so its result can be checked after the window is disposed.
            CasConnectFm dialog = null;
            using (var main = new MainWindow())
            {
                MainWindow.WhenShown(f => f is CasConnectFm, f =>
                {
                    dialog = (CasConnectFm)f;
                    Fill(f, "Head Office", "127.0.0.1", "2300", "secret");
                    MainWindow.Click(f, "btnOK");
                });
                main.Press("btnAdd", 1);
            }

            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            Assert.Equal("LAN1", dialog.ConnType);
            // Reads back what the client wrote, the way the service reads it. The single LAN entry
            // has idx "1", matching row 1.
            WinService.ReadConnectionInfo();
            var lan = WinService.listLANInfo.Single();
            Assert.Equal(new[] { "Head Office", "1", "127.0.0.1", "2300", "secret" }, new[] { lan.PBXName, lan.idx, lan.ip, lan.port, lan.passwd });
        }

        [Fact]
        public void ModifyWritesTheSerialPortSettingsAsTheServiceDecodesThem()
        {
            CasConnectFm dialog = null;
            using (var main = new MainWindow())
            {
                MainWindow.WhenShown(f => f is CasConnectFm, f =>
                {
                    dialog = (CasConnectFm)f;
                    MainWindow.Field<TextBox>(f, "txtName").Text = "Call Server";
                    // Per the assertion below, these indexes give COM3, 9600 baud, parity 2, 7
                    // data bits and 2 stop bits.
                    MainWindow.Field<ComboBox>(f, "cmbComPort").SelectedIndex = 2;
                    MainWindow.Field<ComboBox>(f, "cmbBaudRate").SelectedIndex = 4;
                    MainWindow.Field<ComboBox>(f, "cmbParity").SelectedIndex = 2;
                    MainWindow.Field<ComboBox>(f, "cmbDataBits").SelectedIndex = 1;
                    MainWindow.Field<ComboBox>(f, "cmbStopBits").SelectedIndex = 2;
                    MainWindow.Click(f, "btnOK");
                });
                main.Press("btnModify", 0);
            }

            Assert.DoesNotContain("LAN", dialog.ConnType);
            WinService.ReadConnectionInfo();
            var rs = WinService.listRS232Info.Single();
            Assert.Equal(new object[] { "Call Server", "COM3", 9600, 2, 7, 2 }, new object[] { rs.PBXName, rs.comPortName, rs.baudRate, rs.parity, rs.dataBits, rs.stopBits });
        }

        [Fact]
        public void DeleteClearsTheSlot()
        {
            // Fills slot 2 first, so the delete has values to clear.
            Install.Execute("update pbx set Name = 'Annex', ip = '10.0.0.5', Port_LAN = '2302', Password = 'x', Valid = 1 where PBX_Number = 2");
            using (var main = new MainWindow())
            {
                // Setting DialogResult on the modal box closes it and answers the confirmation
                // with Yes.
                MainWindow.WhenShown(MainWindow.IsMessageBox, box => box.DialogResult = DialogResult.Yes);
                main.Press("btnDelete", 2);
            }

            // The fields are joined with '|'. The expected '|||0|5' means empty name, ip and port,
            // Valid 0, and baud_rate 5.
            Assert.Equal("|||0|5", Install.Scalar("select Name || '|' || ip || '|' || Port_LAN || '|' || Valid || '|' || baud_rate from pbx where PBX_Number = 2"));
        }

        /// <summary>What the dialog refuses, with its message; nothing is written.</summary>
        [Theory]
        [InlineData(" ", "192.168.1.20", "2300", "Please enter the PBX name.")]
        [InlineData("PBX", "192.168.1", "2300", "Please enter a valid IP address.")]
        [InlineData("PBX", "192.168.1.20", "70000", "Please enter a port number from 1 to 65535.")]
        public void AddRefusesWhatTheDialogChecks(string name, string ip, string port, string message)
        {
            string shown = null;
            DialogResult afterOK = DialogResult.OK;
            using (var main = new MainWindow())
            {
                MainWindow.WhenShown(f => f is CasConnectFm, f =>
                {
                    Fill(f, name, ip, port, "");
                    // The message box appears only while OK is handled, so its watcher is
                    // scheduled here. It records the text and then closes the box.
                    MainWindow.WhenShown(MainWindow.IsMessageBox, box => { shown = MainWindow.MessageText(box); box.Close(); });
                    MainWindow.Click(f, "btnOK");
                    // None means OK left the dialog open. Cancel then closes it, so Press can
                    // return.
                    afterOK = f.DialogResult;
                    MainWindow.Click(f, "btnCancel");
                });
                main.Press("btnAdd", 3);
            }

            Assert.Equal(message, shown);
            Assert.Equal(DialogResult.None, afterOK);
            // The database starts fresh with no named rows, so a count of zero shows the refused
            // entry was never written.
            Assert.Equal(0L, Install.Scalar("select count(*) from pbx where Name != ''"));
        }
    }
}
