/*
 * Runs the main window of a call-accounting front end: it watches two Windows services, shows the
 * PBX connection slots stored in an SQLite table, and reacts to messages the service sends back.
 * The constructor starts both services, opens the shared password-protected connection, fills the
 * grid, and wires timers and handlers; CasMainFm_Load then handles the first-run language choice,
 * expiry and opening the web client. Several timers share the form's state on the UI thread: a 1.5
 * s grid reload, a minute-aligned expiry check, an auto-save scheduler, two service watchdogs
 * whose restart attempts run on worker threads, and a 20 ms animation tick. Requests reach the
 * service through ClientListener.SendRequest, and replies come back through GetMessage, which
 * moves them onto the UI thread. Closing the window only hides it; realClose must be set first so
 * that FormClosed stops the services, kills their processes and ends the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Data.SQLite;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace CallAccountingSystem
{
    /// <summary>
    /// Main Form for Call Accounting System
    /// </summary>
    public partial class CasMainFm : System.Windows.Forms.Form
    {
        #region Variable Declartion

        /// <summary>
        /// Matches GetMessage, so that a call arriving on another thread can be passed to Invoke
        /// and run again on the UI thread.
        /// </summary>
        delegate void GetMsgCallBack(string msg);

        /// <summary>
        /// Signature of the public BringToFront method below, which takes a sender and an argument
        /// array.
        /// </summary>
        public delegate void BringToFrontDelegate(object sender, string[] args);

        /// <summary>
        /// Log writer built from the INI path; every handler in the form writes its debug and error
        /// entries through this one instance.
        /// </summary>
        Log objLog = new Log(ConstantValue.INIPath);

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.DataGridView dgvMain;
        private System.Windows.Forms.NotifyIcon nicoSystemTray;
        private System.Windows.Forms.ContextMenuStrip ctxtmstrpMenu;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemRestore;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemExit;



        private System.Windows.Forms.Label lblCopyRight;

        private System.Windows.Forms.PictureBox pboxGear;
        private System.Windows.Forms.Button button1;

        /// <summary>
        /// Call categories with explicit codes 1 to 4; the enum's default value 0 matches none of
        /// them.
        /// </summary>
        private enum CallType
        {
            Incoming_No_Answer = 1,
            Incoming_Answered = 2,
            Outgoing_Call = 3,
            Others = 4
        };

        /// <summary>
        /// Window handle taken in the constructor from the foreground window before
        /// InitializeComponent runs. GetMessage compares it with the current foreground window
        /// before it stops a running screen saver.
        /// </summary>
        IntPtr hThisWnd = IntPtr.Zero;
        private System.Windows.Forms.Label lblURL;
        private System.Windows.Forms.TextBox txtLink;
        /// <summary>
        /// Watchdog for the web-server service. initializeCheckCassini creates and starts it, with
        /// an interval from the WEBserver INI section.
        /// </summary>
        private System.Windows.Forms.Timer objCassiniTimer;
        private System.Windows.Forms.Button btnModify;
        private System.Windows.Forms.PictureBox pboxLAN2;

        /// <summary>
        /// Counts failed watchdog checks of the web-server service. objCassiniTimer_Tick raises it,
        /// a successful restart in SleepBeforeStartCassiniPort sets it back to 0, and when it
        /// equals cassiniCounterMax the checking ends.
        /// </summary>
        private int cassiniCounter = 0;
        /// <summary>
        /// Default retry limit of 3; initializeCheckCassini replaces it with the WEBserver retry
        /// value.
        /// </summary>
        private int cassiniCounterMax = 3;
        /// <summary>
        /// Drives objTimerAnimation1_Tick every 20 ms once InitializeAnimation starts it.
        /// </summary>
        private System.Windows.Forms.Timer objTimerAnimation1 = new System.Windows.Forms.Timer();
        /// <summary>
        /// Eight frames shown in turn on pboxGear; gearSequence indexes them and wraps from 8 back
        /// to 0.
        /// </summary>
        private System.Drawing.Bitmap[] gears = new System.Drawing.Bitmap[8];
        private int gearSequence;
        /// <summary>
        /// Number of eight-frame gear cycles finished in the current pause. At gearCounterMax (10)
        /// the pause ends, so one pause lasts 80 frame ticks plus one reset tick.
        /// </summary>
        private int gearCounter;
        private int gearCounterMax = 10;
        /// <summary>
        /// Position in the animation script, from 0 to 691. It is static, so every instance of the
        /// form shares it.
        /// </summary>
        private static int animationCounter;
        private System.Windows.Forms.PictureBox pboxLAN1;
        private System.Windows.Forms.PictureBox pboxRS;
        /// <summary>
        /// Current positions of the three moving dots. The tick handler changes them and applies
        /// them with SetBounds, and its last branch resets them to these start values.
        /// </summary>
        private int xLAN1Current = 126;
        private int yLAN1Current = 156;
        private int xLAN2Current = 153;
        private int yLAN2Current = 185;
        private int xRSCurrent = 149;
        private int yRSCurrent = 281;
        /// <summary>
        /// Index of the last selected grid row, as found by SetBtnStatus. InitializeList puts the
        /// current cell back on it after each rebind, so it must stay below the row count.
        /// </summary>
        private int dgvSelectedRow;
        private ToolStrpMain toolStrpMainMenu;
        private System.Windows.Forms.ToolStripButton toolstrpBtnExit;
        private System.Windows.Forms.ToolStripButton toolstrpBtnOptions;
        /// <summary>
        /// Unbound image column at index 0 of the grid. dgvMain_CellFormatting fills it with the
        /// cross or tick image, based on each row's valid value.
        /// </summary>
        private System.Windows.Forms.DataGridViewImageColumn columnConnected;
        /// <summary>
        /// Schedules the CSV auto-save. CheckForAutoSave starts or stops it, and
        /// objAutoSaveTimer_Tick switches its interval between 1 s and 60 s.
        /// </summary>
        private System.Windows.Forms.Timer objAutoSaveTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Reloads the grid and the button states every 1.5 s. A mouse-down or a navigation key
        /// press pauses it, and the matching click or key release restarts it.
        /// </summary>
        private System.Windows.Forms.Timer objRefresh = new System.Windows.Forms.Timer();

        /// <summary>
        /// Shared settings reader. Each Get call loads one value into the matching public field,
        /// and the caller reads that field right after.
        /// </summary>
        Settings objSettings = new Settings();
        /// <summary>
        /// Connection used by most of the form's queries. The constructor sets its password and
        /// opens it; clearAllConnection opens and closes it on its own.
        /// </summary>
        SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + ConstantValue.databasePath);
        /// <summary>
        /// The next moment an auto-save is due. It is read from the settings and moved on by
        /// objAutoSaveTimer_Tick each time it is reached.
        /// </summary>
        private DateTime saveTime = new DateTime();
        // One copy of each status image serves every cell formatting.
        private static readonly Bitmap icoCross = global::CACallAccountingSystem.Properties.Resources.ico_cross;
        private static readonly Bitmap icoTick = global::CACallAccountingSystem.Properties.Resources.ico_tick;
        /// <summary>
        /// Fields of the last emergency or wake-up message. GetMessage fills them just before
        /// calling the pop-out that reads them.
        /// </summary>
        private string date;
        private string time;
        private string ext;
        private string extName;
        /// <summary>
        /// Shows the emergency and wake-up pop-outs for EmergencyPopOut and WakeUpPopOut.
        /// </summary>
        private PopOutCounter objPopOutCounter = new PopOutCounter();
        /// <summary>
        /// Runs the expiry check. It starts at 1 s and switches to 60 s once a tick lands on second
        /// 0.
        /// </summary>
        private System.Windows.Forms.Timer objExpireTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// True while objExpireTimer still has to be aligned to a whole minute;
        /// SystemEvents_TimeChanged sets it again when the clock changes.
        /// </summary>
        private bool resetExpireTimer = true;

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Hidden auto-sizing label that holds the same text as txtLink; the width it takes for
        /// that text is copied to txtLink.
        /// </summary>
        private System.Windows.Forms.Label lblAutoSize;

        /// <summary>
        /// Values of the selected grid row, cached by getDataRowData; connectionType is what the
        /// add dialog receives.
        /// </summary>
        private string connectionType;
        private string name;
        private string connectionPortLAN;
        private string connectionPortRS;
        private string baudRate;
        private string ip;
        private System.Windows.Forms.PictureBox pictureBox1;
        /// <summary>
        /// Watchdog for the call-accounting Windows service. initializeCheckWinService sets it up
        /// from the CAS_WinService INI section.
        /// </summary>
        private System.Windows.Forms.Timer objWinServiceTimer;
        /// <summary>
        /// Failed watchdog checks of the Windows service. objWinServiceTimer_Tick raises it, a
        /// successful restart sets it back to 0, and when it equals winServiceCounterMax the
        /// checking ends.
        /// </summary>
        private int winServiceCounter = 0;
        private int winServiceCounterMax = 3;
        /// <summary>
        /// Delay in milliseconds before the worker checks port 48888. The INI waittime is
        /// multiplied by 100, so a value of 30 gives 3000.
        /// </summary>
        private int winServiceWaitTimeForPortStart;
        /// <summary>
        /// Worker that sleeps and then tries a restart. It is null when no worker is pending, and
        /// only then does StartWaitTimeWinServicePort create a new one.
        /// </summary>
        private Thread winServiceWaitTimeThread;
        /// <summary>
        /// Result of the last worker run. It is true when the restart failed or the port was
        /// already in use, and false after a successful restart; the next watchdog tick reads it.
        /// </summary>
        private static bool winServiceWaitTimeUp;

        /// <summary>
        /// Screen resolution read from the form's Graphics in the constructor; SetURLFontSize
        /// compares both axes with 120.
        /// </summary>
        public static float DPI_X;
        public static float DPI_Y;

        /// <summary>
        /// Set only just before an explicit exit. FormClosing, FormClosed and Dispose all branch on
        /// it, and while it is false the window is hidden instead of closed.
        /// </summary>
        public static bool realClose;

        /// <summary>
        /// First-run language dialog, shown by CasMainFm_Load when the stored language ID is 100.
        /// </summary>
        CasInitialDisplayLanguageFm casInitialDisplayLanguageFm;
        /// <summary>
        /// Link to the Windows service. SendRequest sends codes to the service, and the
        /// responseFromService event delivers its replies to GetMessage.
        /// </summary>
        private ClientListener objListener;

        public string[] Args;

        /// <summary>
        /// Delay in milliseconds before the worker checks port 10008; the WEBserver waittime is
        /// multiplied by 100, so 30 gives 3000.
        /// </summary>
        private int cassiniWaitTimeForPortStart;
        private Thread cassiniWaitTimeThread;
        /// <summary>
        /// Result of the last web-server worker run, read by the next objCassiniTimer_Tick: true
        /// after a failed start or when the port was in use, false after a restart.
        /// </summary>
        private static bool WaitTimeUp;
        #endregion
        #region Main Form Code

        /// <summary>
        /// Constructor
        /// </summary>
        public CasMainFm()
        {
            // Cleared first so that closing the window before an explicit exit only hides the
            // form; see CasMainFm_FormClosing and CasMainFm_FormClosed.
            realClose = false;
            objLog.DebugHeader();
            objLog.Debug("Main Screen", "Constructor", "160", "Initializing main screen");
            Multilingual objMultilingual = new Multilingual();
            // One ServiceController serves both services; its ServiceName is switched between the
            // two try blocks.
            ServiceController objService = new ServiceController();
            try
            {
                objService.ServiceName = "CACallAccountWebServer";
                // The service is started only when it reports Stopped; other states, such as a
                // pending start, are left alone. Reading Status throws InvalidOperationException
                // when no service of this name exists, and Start can throw Win32Exception. Each
                // handler below logs the error, shows a message unless Program.autoLaunch is set,
                // and calls clearAllConnection.
                if (objService.Status == ServiceControllerStatus.Stopped)
                {
                    objService.Start();
                    objLog.Debug("Main Screen", "Constructor", "172", "CACallAccountWebServer started.");
                }
            }
            catch (Win32Exception objWin32Ex)
            {
                objLog.Error(objWin32Ex.Source, objWin32Ex.StackTrace, objWin32Ex.Message);
                if (!Program.autoLaunch)
                {
                    MessageBox.Show(objMultilingual.GetText("Unable to start CACallAccountWebServer window service.",
                        "Unable to start CACallAccountWebServer window service."), objMultilingual.GetText("Call Accounting - Web Server", "Call Accounting - Web Server"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Runs while objConnection is still closed. clearAllConnection needs that, because
                // it opens and closes the connection itself; the constructor opens the connection
                // again further down.
                clearAllConnection();
                objLog.Debug("Main Screen", "Constructor", "181", "CACallAccountWebServer fail to start.");
            }
            catch (ArgumentException objArgException)
            {
                objLog.Error(objArgException.Source, objArgException.StackTrace, objArgException.Message);
                if (!Program.autoLaunch)
                {
                    MessageBox.Show(objMultilingual.GetText("Unable to start CACallAccountWebServer window service.",
                        "Unable to start CACallAccountWebServer window service."), objMultilingual.GetText("Call Accounting - Web Server", "Call Accounting - Web Server"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                clearAllConnection();
                objLog.Debug("Main Screen", "Constructor", "181", "CACallAccountWebServer fail to start.");
            }
            catch (InvalidOperationException objInvalidEx)
            {
                objLog.Error(objInvalidEx.Source, objInvalidEx.StackTrace, objInvalidEx.Message);
                if (!Program.autoLaunch)
                {
                    MessageBox.Show(objMultilingual.GetText("Unable to start CACallAccountWebServer window service.",
                        "Unable to start CACallAccountWebServer window service."), objMultilingual.GetText("Call Accounting - Web Server", "Call Accounting - Web Server"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                clearAllConnection();
                objLog.Debug("Main Screen", "Constructor", "181", "CACallAccountWebServer fail to start.");
            }
            try
            {
                // The web-server service gets the same start-if-stopped handling, but a failure
                // here leaves the PBX rows untouched.
                objService.ServiceName = "UltiDev Cassini Web Server for ASP.NET 2.0";
                if (objService.Status == ServiceControllerStatus.Stopped)
                {
                    objService.Start();
                    objLog.Debug("Main Screen", "Constructor", "194", "Cassini Web Server is started.");
                }
            }
            catch (Win32Exception objWin32Ex)
            {
                objLog.Error(objWin32Ex.Source, objWin32Ex.StackTrace, objWin32Ex.Message);
                if (!Program.autoLaunch)
                {
                    MessageBox.Show(objMultilingual.GetText("Unable to start Cassini Web Server service.",
                        "Unable to start Cassini Web Server service."), objMultilingual.GetText("Call Accounting - Web Server",
                        "Call Accounting - Web Server"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                objLog.Debug("Main Screen", "Constructor", "214", "Cassini Web Server is fail to start.");
            }
            catch (ArgumentException objArgEx)
            {
                objLog.Error(objArgEx.Source, objArgEx.StackTrace, objArgEx.Message);
                if (!Program.autoLaunch)
                {
                    MessageBox.Show(objMultilingual.GetText("Unable to start Cassini Web Server service.",
                        "Unable to start Cassini Web Server service."), objMultilingual.GetText("Call Accounting - Web Server",
                        "Call Accounting - Web Server"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                objLog.Debug("Main Screen", "Constructor", "214", "Cassini Web Server is fail to start.");
            }
            catch (InvalidOperationException objInvalidEx)
            {
                objLog.Error(objInvalidEx.Source, objInvalidEx.StackTrace, objInvalidEx.Message);
                if (!Program.autoLaunch)
                {
                    MessageBox.Show(objMultilingual.GetText("Unable to start Cassini Web Server service.",
                        "Unable to start Cassini Web Server service."), objMultilingual.GetText("Call Accounting - Web Server",
                        "Call Accounting - Web Server"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                objLog.Debug("Main Screen", "Constructor", "214", "Cassini Web Server is fail to start.");
            }
            // Taken before InitializeComponent, so the handle belongs to whatever window was in
            // front while the form was being built.
            hThisWnd = ScreenSaver.GetForegroundWindow();
            InitializeComponent();
            txtLink.Text = txtLink.Text.Replace("localhost", GetIPAdress());
            // lblAutoSize sizes itself to the new text, and that width is then copied to the link
            // box.
            lblAutoSize.Text = txtLink.Text;
            txtLink.Width = lblAutoSize.Width;

            InitializeAnimation();
            try
            {
                // The password must be set before Open. A failed open is only logged, and
                // InitializeList and SetBtnStatus then run against a connection that may not be
                // open.
                objConnection.SetPassword(ConstantValue.casPassWord);
                objConnection.Open();
            }
            catch (SQLiteException objSQLEx)
            {
                objLog.Error(objSQLEx.Source, objSQLEx.StackTrace, objSQLEx.Message);
            }
            // InitializeList must bind the grid before SetBtnStatus reads its rows. Both must come
            // before SetLanguage, which sets the headers of the bound columns by name.
            InitializeList();
            SetBtnStatus();
            SetLanguage(this.Controls);
            // Loads autoSaveChecked, which CheckForAutoSave reads on the next line.
            objSettings.GetAutoSaveChecked();

            CheckForAutoSave();

            // The DPI is read from a Graphics object for this form and kept in static fields;
            // SetURLFontSize uses them next.
            Graphics objGrap = this.CreateGraphics();
            DPI_X = objGrap.DpiX;
            DPI_Y = objGrap.DpiY;
            SetURLFontSize();
            // Both watchdog timers start here, before the service listener exists. Their ticks
            // arrive through the message loop, so the first one comes after the constructor has
            // returned.
            initializeCheckCassini();
            initializeCheckWinService();

            this.FormClosing += new FormClosingEventHandler(CasMainFm_FormClosing);
            this.FormClosed += new FormClosedEventHandler(CasMainFm_FormClosed);
            this.SizeChanged += new EventHandler(CasMainFm_SizeChanged);
            this.Load += new EventHandler(CasMainFm_Load);
            dgvMain.KeyDown += new KeyEventHandler(dgvMain_KeyDown);
            dgvMain.KeyUp += new KeyEventHandler(dgvMain_KeyUp);
            dgvMain.CellFormatting += new DataGridViewCellFormattingEventHandler(dgvMain_CellFormatting);
            dgvMain.MouseClick += new MouseEventHandler(dgvMain_MouseClick);
            dgvMain.MouseDown += new MouseEventHandler(dgvMain_MouseDown);
            txtLink.Click += new EventHandler(txtLink_Click);
            nicoSystemTray.MouseClick += new MouseEventHandler(nicoSystemTray_MouseClick);
            toolStripMenuItemRestore.Click += new EventHandler(toolStripMenuItemRestore_Click);
            // The refresh and expiry timers get their handlers and intervals here. CasMainFm_Load
            // starts them, and only when the software has not expired.
            objRefresh.Tick += new EventHandler(objRefresh_Tick);
            objRefresh.Interval = 1500;
            objExpireTimer.Tick += new EventHandler(objExpireTimer_Tick);
            objExpireTimer.Interval = 1000;
            // A clock change sends the minute-aligned timers back to 1 s, so that they align
            // again.
            SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);

            // wait 1 second for windows service to be properly started
            Thread.Sleep(1000);
            // The listener is created after the one-second pause and after the service starts
            // above. From here on, GetMessage receives every reply.
            objListener = new ClientListener();            
            objListener.responseFromService += new CallAccountingSystem.ResponseEventHandler(GetMessage);

            // The demo database setup runs on its own thread, so the constructor does not wait for
            // it; if the thread fails to start, this is only logged.
            Thread objDemoInitializationThread = new Thread(new ThreadStart(InitializeDemo.initializeDemoDB));

            try
            {
                objDemoInitializationThread.Start();
            }
            catch (ThreadStartException objThreadStartEx)
            {
                objLog.Error(objThreadStartEx.Source, objThreadStartEx.StackTrace, objThreadStartEx.Message);
            }
            catch (InvalidOperationException objInvalidOpEx)
            {
                objLog.Error(objInvalidOpEx.Source, objInvalidOpEx.StackTrace, objInvalidOpEx.Message);
            }

        }

        /// <summary>
        /// Marks every PBX slot as not connected (valid 0) and clears its last transmission date.
        /// objConnection must be closed on entry, because Open on an open connection throws. The
        /// connection is closed again when both updates succeed; SQLite errors are only logged.
        /// </summary>
        private void clearAllConnection()
        {
            try
            {
                objConnection.SetPassword(ConstantValue.casPassWord);
                objConnection.Open();

                // Neither update has a WHERE clause, so both change every row of the PBX table.
                string query = "update PBX  set valid = 0";

                SQLiteCommand objCom = new SQLiteCommand(query, objConnection);
                objCom.ExecuteNonQuery();
                objCom.Dispose();

                query = "update PBX  set Last_Date = \"\"";
                objCom = new SQLiteCommand(query, objConnection);
                objCom.ExecuteNonQuery();
                objCom.Dispose();
                objConnection.Close();
            }
            catch (SQLiteException objSQLEx)
            {
                objLog.Error(objSQLEx.Source, objSQLEx.StackTrace, objSQLEx.Message);
            }
        }

        /// <summary>
        /// Builds the watchdog for the call-accounting service from the CAS_WinService INI section:
        /// interval in seconds (multiplied by 1000), a retry count, and waittime in tenths of a
        /// second (multiplied by 100). A value Convert.ToInt32 cannot parse falls back to 30000 ms,
        /// 3 retries or 3000 ms. A negative retry or waittime falls back the same way. Example:
        /// interval 10, retry 5 and waittime 20 give a 10000 ms tick, five counted failures and a
        /// 2000 ms wait.
        /// </summary>
        private void initializeCheckWinService()
        {
            IniFile objIni = new IniFile(ConstantValue.INIPath);
            objWinServiceTimer = new System.Windows.Forms.Timer();
            objWinServiceTimer.Tick += new EventHandler(objWinServiceTimer_Tick);

            try
            {
                objWinServiceTimer.Interval = Convert.ToInt32(objIni.IniReadValue("CAS_WinService", "interval")) * 1000;
                if (objWinServiceTimer.Interval < 0)
                {
                    // Thrown as FormatException so that the catch below sets the default.
                    throw new FormatException();
                }
            }
            catch (FormatException)
            {
                objWinServiceTimer.Interval = 30000;
            }

            try
            {
                winServiceCounterMax = Convert.ToInt32(objIni.IniReadValue("CAS_WinService", "retry"));
                if (winServiceCounterMax < 0)
                {
                    throw new FormatException();
                }
            }
            catch (FormatException)
            {
                winServiceCounterMax = 3;
            }

            try
            {
                winServiceWaitTimeForPortStart = Convert.ToInt32(objIni.IniReadValue("CAS_WinService", "waittime")) * 100;
                if (winServiceWaitTimeForPortStart < 0)
                {
                    throw new FormatException();
                }
            }
            catch (FormatException)
            {
                winServiceWaitTimeForPortStart = 3000;
            }

            objWinServiceTimer.Start();
        }

        /// <summary>
        /// Same setup as initializeCheckWinService, for the web-server watchdog, read from the
        /// WEBserver INI section with the same units, defaults and fallbacks.
        /// </summary>
        private void initializeCheckCassini()
        {
            IniFile objIni = new IniFile(ConstantValue.INIPath);
            objCassiniTimer = new System.Windows.Forms.Timer();
            objCassiniTimer.Tick += new EventHandler(objCassiniTimer_Tick);

            try
            {
                objCassiniTimer.Interval = Convert.ToInt32(objIni.IniReadValue("WEBserver", "interval")) * 1000;
                if (objCassiniTimer.Interval < 0)
                {
                    throw new FormatException();
                }
            }
            catch (FormatException)
            {
                objCassiniTimer.Interval = 30000;
            }

            try
            {
                cassiniCounterMax = Convert.ToInt32(objIni.IniReadValue("WEBserver", "retry"));
                if (cassiniCounterMax < 0)
                {
                    throw new FormatException();
                }
            }
            catch (FormatException)
            {
                cassiniCounterMax = 3;
            }

            try
            {
                cassiniWaitTimeForPortStart = Convert.ToInt32(objIni.IniReadValue("WEBserver", "waittime")) * 100;
                if (cassiniWaitTimeForPortStart < 0)
                {
                    throw new FormatException();
                }
            }
            catch (FormatException)
            {
                cassiniWaitTimeForPortStart = 3000;
            }

            objCassiniTimer.Start();
        }

        /// <summary>
        /// Method to check IP changes
        /// </summary>
        public void IPCheckingLoop()
        {
            // Runs for the life of the process on the thread CasMainFm_Load starts; the loop has
            // no exit condition.
            while (true)
            {
                IntPtr handle = (IntPtr)0;
                // Called with a null handle and no overlapped structure, this Win32 call blocks
                // until the local IP address table changes.
                NotifyAddrChange(ref handle, (IntPtr)0);

                // The 4 s wait comes before the update. Invoke is needed because txtLink belongs
                // to the UI thread, and it blocks this thread until updateIPAddr has run.
                Thread.Sleep(4000);
                this.Invoke(new updateIPHandler(updateIPAddr));
            }
        }

        /// <summary>
        /// Delegate for update of IP address
        /// </summary>
        public delegate void updateIPHandler();

        /// <summary>
        /// Method to update ip address
        /// </summary>
        private void updateIPAddr()
        {
            // The text is reset to the localhost template first, because the previous replacement
            // removed the word localhost that the next line looks for.
            txtLink.Text = "http://localhost:10008/DEFAULT.ASPX";
            txtLink.Text = txtLink.Text.Replace("localhost", GetIPAdress());
            lblAutoSize.Text = txtLink.Text;
            txtLink.Width = lblAutoSize.Width;
        }

        /// <summary>
        /// At exactly 120 DPI on both axes, the link, the hidden measuring label and the grid get
        /// smaller sans-serif fonts; at any other DPI the designer fonts stay.
        /// </summary>
        private void SetURLFontSize()
        {
            if (DPI_X == 120f && DPI_Y == 120f)
            {
                txtLink.Font = new Font(System.Drawing.FontFamily.GenericSansSerif, 7.0f, System.Drawing.FontStyle.Underline);
                lblAutoSize.Font = new Font(System.Drawing.FontFamily.GenericSansSerif, 7.0f);

                DataGridViewCellStyle objDGVStyle = dgvMain.ColumnHeadersDefaultCellStyle;
                objDGVStyle.Font = new Font(System.Drawing.FontFamily.GenericSansSerif, 6.0f);

                objDGVStyle = dgvMain.DefaultCellStyle;
                objDGVStyle.Font = new Font(System.Drawing.FontFamily.GenericSansSerif, 6.0f);

                // The smaller font changes the text width, so lblAutoSize is measured again and
                // its width copied to txtLink.
                txtLink.Text = txtLink.Text.Replace("localhost", GetIPAdress());
                lblAutoSize.Text = txtLink.Text;
                txtLink.Width = lblAutoSize.Width;
            }
        }

        /// <summary>
        /// Asks a new IsExpired instance whether the software has expired, and logs when it has. It
        /// is checked before each add, modify or delete is passed to the service, and on every
        /// expiry timer tick.
        /// </summary>
        private bool Expired()
        {
            IsExpired objExpired = new IsExpired();
            if (objExpired.Expire)
            {
                objLog.Debug("Main Screen", "Expired", "311", "Software expired.");
            }
            return objExpired.Expire;
        }

        /// <summary>
        /// Hides the form while the stored language ID is 100, the value for which CasMainFm_Load
        /// shows the first-run language dialog, and shows it otherwise. It uses its own Settings
        /// instance, so the fields of the shared objSettings do not change.
        /// </summary>
        public void BringToFront(Object sender, string[] args)
        {
            Settings objSettings = new Settings();
            objSettings.GetLanguageID();
            if (objSettings.displayLanguageID == 100)
            {
                this.Visible = false;
            }
            else
                this.Visible = true;
        }

        private string GetIPAdress()
        {
            objLog.Debug("Main Screen", "GetIPAdress", "343", "Getting system IP address.");
            try
            {
                String strHostName = Dns.GetHostName();
                IPHostEntry entry = Dns.GetHostEntry(strHostName);
                IPAddress[] aryIP = entry.AddressList;

                for (int i = 0; i < aryIP.Length; ++i)
                {
                    if (aryIP[i].ToString().IndexOf(":") == -1)
                    {
                        return aryIP[i].ToString();
                    }
                }
            }
            catch (SocketException ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
            catch (ArgumentException ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
            return "127.0.0.1";
        }

        /// <summary>
        /// Handles a batch of text lines from the Windows service. When called off the UI thread it
        /// calls itself again through Invoke, so all the work below runs on the UI thread. The text
        /// is split on CR and LF characters with empty pieces dropped, so a trailing line break
        /// adds no line. Each line is matched by substring in the order Disconnect, Emergency,
        /// WakeUp, and a line with none of them is ignored.
        /// </summary>
        public void GetMessage(string msg)
        {
            objLog.Debug("Main Screen", "GetMessage", "368", "Receive mseeage from Window Service: " + msg);
            if (this.InvokeRequired == true)
            {
                GetMsgCallBack objCallback = new GetMsgCallBack(GetMessage);
                // Invoke blocks the calling thread until the UI thread has run this method again
                // with the same message.
                this.Invoke(objCallback, new object[] { msg });
            }
            else
            {

                string[] data = msg.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < data.Length; i++)
                {
                    if (data[i].IndexOf("Disconnect") != -1)
                    {
                        Multilingual objMultilingual = new Multilingual();
                        // Fields are separated by '^'. Field 1 is the PBX_Number of the slot that
                        // replaces "(X)" in the text.
                        String[] disconnectData = data[i].Split('^');
                        // The box is modal, so the remaining lines of the same batch wait until it
                        // is closed.
                        MessageBox.Show(objMultilingual.GetText("Unable to connect to PBX (X). Please check connection parameters.",
                            "Unable to connect to PBX (X). Please check connection parameters.").Replace("(X)", disconnectData[1]),
                            objMultilingual.GetText("Connection Failure", "Connection Failure"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);

                    }
                    else if (data[i].IndexOf("Emergency") != -1)
                    {
                        // The fields after the keyword are extension, extension name, date and
                        // time, in that order. For example, Emergency^E^N^D^T sets ext E, extName
                        // N, date D and time T. Each such line must have at least five
                        // '^'-separated fields.
                        String[] emergencyCallData = data[i].Split('^');
                        ext = emergencyCallData[1];
                        extName = emergencyCallData[2];
                        date = emergencyCallData[3];
                        time = emergencyCallData[4];
                        // The pop-out reads the four fields just set, so they must be assigned
                        // before this call.
                        EmergencyPopOut();
                        // Acts only when a screen saver is enabled. A running one is stopped
                        // unless the foreground window is the handle taken at construction; an
                        // enabled but idle one gets SetScreenSaverActive(1).
                        if (ScreenSaver.GetScreenSaverActive())
                        {
                            if (ScreenSaver.GetScreenSaverRunning())
                            {
                                if ((IntPtr)ScreenSaver.GetForegroundWindow() != hThisWnd)
                                {
                                    ScreenSaver.KillScreenSaver();
                                }
                            }
                            else
                            {
                                ScreenSaver.SetScreenSaverActive(1);
                            }
                        }
                    }
                    else if (data[i].IndexOf("WakeUp") != -1)
                    {
                        // Same field layout and screen-saver handling as the emergency branch, but
                        // the wake-up pop-out is shown.
                        String[] WakeUpCallData = data[i].Split('^');
                        ext = WakeUpCallData[1];
                        extName = WakeUpCallData[2];
                        date = WakeUpCallData[3];
                        time = WakeUpCallData[4];
                        WakeUpPopOut();
                        if (ScreenSaver.GetScreenSaverActive())
                        {
                            if (ScreenSaver.GetScreenSaverRunning())
                            {
                                if ((IntPtr)ScreenSaver.GetForegroundWindow() != hThisWnd)
                                {
                                    ScreenSaver.KillScreenSaver();
                                }

                            }
                            else
                            {
                                ScreenSaver.SetScreenSaverActive(1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the eight gear frames, shows the first one and starts the 20 ms animation timer.
        /// Only pboxRS starts visible; the first tick hides it again and shows pboxLAN1.
        /// </summary>
        private void InitializeAnimation()
        {
            gears[0] = global::CACallAccountingSystem.Properties.Resources.screen1;
            gears[1] = global::CACallAccountingSystem.Properties.Resources.screen2;
            gears[2] = global::CACallAccountingSystem.Properties.Resources.screen3;
            gears[3] = global::CACallAccountingSystem.Properties.Resources.screen4;
            gears[4] = global::CACallAccountingSystem.Properties.Resources.screen5;
            gears[5] = global::CACallAccountingSystem.Properties.Resources.screen6;
            gears[6] = global::CACallAccountingSystem.Properties.Resources.screen7;
            gears[7] = global::CACallAccountingSystem.Properties.Resources.screen8;
            pboxLAN1.Visible = false;
            pboxLAN2.Visible = false;
            pboxRS.Visible = true;
            pboxGear.BackgroundImage = gears[0];
            objTimerAnimation1.Interval = 20;
            objTimerAnimation1.Tick += new EventHandler(objTimerAnimation1_Tick);
            objTimerAnimation1.Start();
            objLog.Debug("Main Screen", "InitializeAnimation", "529", "Initialized animation.");
        }

        /// <summary>
        /// Translates the form caption and each control that sits directly in the given collection,
        /// passing the control's current text as both arguments of GetText. The loop does not reach
        /// controls nested in containers, so the three buttons in tableLayoutPanel1, the tool strip
        /// buttons, the grid headers, the tray icon and its menu are set one by one. Because the
        /// lookup uses the current text, OriginalText must restore the English texts before this
        /// runs again after a language change.
        /// </summary>
        private void SetLanguage(Control.ControlCollection objCollection)
        {
            Multilingual objMultilingualSetting = new Multilingual();
            this.Text = objMultilingualSetting.GetText("Call Accounting - Web Server", "Call Accounting - Web Server");

            foreach (Control objControl in objCollection)
            {
                objControl.Text = objMultilingualSetting.GetText(objControl.Text, objControl.Text);
            }
            toolstrpBtnOptions.Text = objMultilingualSetting.GetText("Options", "Options");
            toolstrpBtnOptions.Font = new Font("Microsoft Sans Serif", 8.25f);
            toolstrpBtnExit.Text = objMultilingualSetting.GetText("Exit", "Exit");
            toolstrpBtnExit.Font = new Font("Microsoft Sans Serif", 8.25f);

            // Looking up a header by column name gives null while the grid is not bound, and the
            // NullReferenceException this causes is logged; the rest of the method still runs.
            try
            {
                columnConnected.HeaderText = objMultilingualSetting.GetText("Connected", "Connected");
                dgvMain.Columns["name"].HeaderText = objMultilingualSetting.GetText("PBX Name", "PBX Name");
                dgvMain.Columns["conn_type"].HeaderText = objMultilingualSetting.GetText("Connection", "Connection");
                dgvMain.Columns["ip"].HeaderText = objMultilingualSetting.GetText("IP Address", "IP Address");
                dgvMain.Columns["Last_Date"].HeaderText = objMultilingualSetting.GetText("Last Data Transmission", "Last Data Transmission");
            }
            catch (NullReferenceException objNullException)
            {
                objLog.Error(objNullException.Source, objNullException.StackTrace, objNullException.Message);
            }

            nicoSystemTray.Text = objMultilingualSetting.GetText("Call Accounting - Web Server", "Call Accounting - Web Server");
            ctxtmstrpMenu.Items[0].Text = objMultilingualSetting.GetText("Restore", "Restore");
            ctxtmstrpMenu.Items[1].Text = objMultilingualSetting.GetText("Exit", "Exit");

            // An & before a letter makes that letter the button's Alt access key.
            btnAdd.Text = objMultilingualSetting.GetText("Add(&A)", "Add (&A)");
            btnDelete.Text = objMultilingualSetting.GetText("Delete (&D)", "Delete (&D)");
            btnModify.Text = objMultilingualSetting.GetText("Modify (&M)", "Modify (&M)");
        }

        /// <summary>
        /// Enables Add, Modify and Delete based on two facts: whether any PBX slot after the first
        /// has an empty Name, and which grid row is selected. Add is enabled only when a free slot
        /// exists and a row other than 0 is selected. Row 0 always enables Modify, and Delete
        /// always needs a named row. Example: with nine rows, row 3 unnamed and named row 5
        /// selected, all three buttons are enabled; with every row named, Add is disabled whatever
        /// is selected.
        /// </summary>
        private void SetBtnStatus()
        {
            try
            {
                // Keeps the index of the selected row. The grid allows a single selection, so at
                // most one row matches; with none selected, the previous index stays.
                for (int i = 0; i < dgvMain.Rows.Count; i++)
                {
                    if (dgvMain.Rows[i].Selected)
                    {
                        dgvSelectedRow = i;
                    }
                }
            }

            catch (ArgumentOutOfRangeException objArgOutOFRangeEx)
            {
                objLog.Error(objArgOutOFRangeEx.Source, objArgOutOFRangeEx.StackTrace, objArgOutOFRangeEx.Message);
            }
            bool empty = true;
            // The whole PBX table is read again from the database instead of the grid, so the
            // free-slot test sees the stored values.
            SQLiteDataAdapter objAdaptor = new SQLiteDataAdapter("SELECT*FROM pbx", objConnection);
            DataSet objDataSet = new DataSet("DS");

            try
            {
                objAdaptor.Fill(objDataSet, "PBX");
            }
            catch (SQLiteException objSQLException)
            {
                objLog.Error(objSQLException.Source, objSQLException.StackTrace, objSQLException.Message);
                MessageBox.Show("Fail to read database. The database may be corrupted. Call Accounting System will be terminated.", "Database Connection Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // After a failed read the user is told the program will be terminated, and a
                // Compress object is created. objTable below is then null, and the
                // NullReferenceException from the loop is caught and logged.
                Compress objExit = new Compress();
            }
            DataTable objTable = objDataSet.Tables["PBX"];
            try
            {
                // The loop starts at row 1, so an empty Name in the first row never counts as a
                // free slot. empty stays true when the table has one row or none.
                for (int i = 1; i < objTable.Rows.Count; i++)
                {
                    if (objTable.Rows[i]["Name"].ToString() == "")
                    {
                        empty = false;
                        break;
                    }
                    else
                    {
                        empty = true;
                    }
                }
                // Here, empty means that no free slot was found.
                if (empty)
                {
                    if (dgvMain.Rows[dgvSelectedRow].Cells["Name"].Value.ToString() == "")
                    {
                        btnModify.Enabled = true;
                        btnDelete.Enabled = false;
                        btnAdd.Enabled = false;
                    }
                    else if (dgvMain.Rows[dgvSelectedRow].Cells["Name"].Value.ToString() != "")
                    {
                        btnModify.Enabled = true;
                        btnDelete.Enabled = true;
                        btnAdd.Enabled = false;
                    }
                }
                else if (dgvSelectedRow != 0)
                {
                    // A free slot exists and a row other than 0 is selected: Add is enabled, and
                    // Modify and Delete depend on whether the row has a name.
                    if (dgvMain.Rows[dgvSelectedRow].Cells["Name"].Value.ToString() == "")
                    {
                        btnModify.Enabled = false;
                        btnDelete.Enabled = false;
                        btnAdd.Enabled = true;
                    }
                    else
                    {
                        btnModify.Enabled = true;
                        btnDelete.Enabled = true;
                        btnAdd.Enabled = true;
                    }
                }
                else if (dgvMain.Rows[dgvSelectedRow].Cells["Name"].Value.ToString() == "" && dgvSelectedRow == 0)
                {
                    // Row 0, with a free slot elsewhere, behaves like the no-free-slot case: Add
                    // stays off and Modify stays on.
                    btnModify.Enabled = true;
                    btnDelete.Enabled = false;
                    btnAdd.Enabled = false;
                }
                else if (dgvMain.Rows[dgvSelectedRow].Cells["Name"].Value.ToString() != "" && dgvSelectedRow == 0)
                {
                    btnModify.Enabled = true;
                    btnDelete.Enabled = true;
                    btnAdd.Enabled = false;
                }
            }
            catch (NullReferenceException objNullReferenceEx)
            {
                objLog.Error(objNullReferenceEx.Source, objNullReferenceEx.StackTrace, objNullReferenceEx.Message);
            }
        }

        /// <summary>
        /// When the program was launched automatically, the window starts minimised and off the
        /// taskbar; CasMainFm_Load calls this as its last step.
        /// </summary>
        private void SetCheckAutoLaunch()
        {
            if (Program.autoLaunch)
            {
                WindowState = FormWindowState.Minimized;
                this.ShowInTaskbar = false;
            }

        }

        /// <summary>
        /// When auto-save is on, starts the auto-save timer at 1 s and loads the due time;
        /// otherwise stops the timer. The handler is removed before it is added, so repeated calls,
        /// such as after the options dialog, leave exactly one subscription.
        /// </summary>
        private void CheckForAutoSave()
        {
            if (objSettings.autoSaveChecked)
            {
                objAutoSaveTimer.Interval = 1000;
                objAutoSaveTimer.Start();
                objSettings.GetSMDRAutoSaveDateTime();
                saveTime = objSettings.SMDRAutoSaveDateTime;
                objAutoSaveTimer.Tick -= new EventHandler(objAutoSaveTimer_Tick);
                objAutoSaveTimer.Tick += new EventHandler(objAutoSaveTimer_Tick);
            }
            else
                objAutoSaveTimer.Stop();
        }

        /// <summary>
        /// Copies values of the first selected grid row into fields. Buttons_Click calls it before
        /// every button action, so a row must be selected. The last two values are read by column
        /// position instead of by name.
        /// </summary>
        private void getDataRowData()
        {
            connectionType = dgvMain.SelectedRows[0].Cells["conn_type"].Value.ToString();
            name = dgvMain.SelectedRows[0].Cells["name"].Value.ToString();
            connectionPortLAN = dgvMain.SelectedRows[0].Cells["Port_LAN"].Value.ToString();
            connectionPortRS = dgvMain.SelectedRows[0].Cells["Port_RS"].Value.ToString();
            baudRate = dgvMain.SelectedRows[0].Cells[5].Value.ToString();
            ip = dgvMain.SelectedRows[0].Cells[3].Value.ToString();
        }

        /// <summary>
        /// Reads both display options and shows the form in the taskbar when the taskbar option is
        /// set.
        /// </summary>
        private void InitializeDisplay()
        {
            objSettings.GetDisplayRadioButtonTaskbarChecked();
            objSettings.GetDisplayRadioButtonTrayChecked();
            if (objSettings.displayRadioButtonTaskbarChecked)
            {
                this.ShowInTaskbar = true;
            }
        }

        /// <summary>
        /// Reads the sixteen listed PBX columns again and binds a copy of the table to the grid.
        /// Only conn_type, Name, ip and Last_Date stay visible, with fixed widths and no sorting,
        /// beside the unbound image column. The hidden columns still carry data read from the row,
        /// such as valid for the status icon and PBX_Number for Modify. The first nine rows get
        /// height 22, so the table must have at least nine rows, and the current cell goes back to
        /// dgvSelectedRow.
        /// </summary>
        private void InitializeList()
        {
            SQLiteDataAdapter objAdaptor = new SQLiteDataAdapter("Select conn_type,Name,ip,last_date,save,password,port_lan,nlcode,flow_control,parity,stop_bit,length,baud_rate,port_rs,valid,pbx_number " +
                " FROM  pbx", objConnection);
            DataSet objDataSet = new DataSet("DS");
            try
            {
                objAdaptor.Fill(objDataSet, "PBX");
            }
            catch (SQLiteException objSQLException)
            {
                // A failed read stops the 1.5 s refresh, so later ticks no longer reload. The null
                // table then causes a NullReferenceException below, which is logged.
                objRefresh.Stop();
                objLog.Error(objSQLException.Source, objSQLException.StackTrace, objSQLException.Message);
            }

            DataTable objTable = objDataSet.Tables["pbx"];
            SQLiteCommandBuilder objCommandBuilder = new SQLiteCommandBuilder(objAdaptor);

            try
            {
                // Copy gives the grid its own table, separate from objDataSet, on each reload.
                dgvMain.DataSource = objTable.Copy();
                dgvMain.Columns["save"].Visible = false;
                dgvMain.Columns["Password"].Visible = false;
                dgvMain.Columns["Port_LAN"].Visible = false;
                dgvMain.Columns["nlcode"].Visible = false;
                dgvMain.Columns["Flow_Control"].Visible = false;
                dgvMain.Columns["Parity"].Visible = false;
                dgvMain.Columns["Stop_Bit"].Visible = false;
                dgvMain.Columns["Length"].Visible = false;
                dgvMain.Columns["baud_rate"].Visible = false;
                dgvMain.Columns["Port_RS"].Visible = false;
                dgvMain.Columns["valid"].Visible = false;
                dgvMain.Columns["PBX_Number"].Visible = false;
                dgvMain.Columns["name"].SortMode = DataGridViewColumnSortMode.NotSortable;
                dgvMain.Columns["name"].Width = 110;
                dgvMain.Columns["conn_type"].SortMode = DataGridViewColumnSortMode.NotSortable;
                dgvMain.Columns["conn_type"].Width = 97;
                dgvMain.Columns["ip"].SortMode = DataGridViewColumnSortMode.NotSortable;
                dgvMain.Columns["ip"].Width = 103;
                dgvMain.Columns["Last_Date"].SortMode = DataGridViewColumnSortMode.NotSortable;
                dgvMain.Columns["Last_Date"].Width = 165;

                // Binding creates new rows, so the fixed height is set again after every reload.
                for (int i = 0; i < 9; i++)
                {
                    dgvMain.Rows[i].Height = 22;
                }

                try
                {
                    // In full-row mode, setting CurrentCell also selects that row, so the
                    // selection survives the rebind. An index past the last row is logged.
                    dgvMain.CurrentCell = dgvMain.Rows[dgvSelectedRow].Cells[0];
                }
                catch (ArgumentOutOfRangeException objArgOutOfRangeEx)
                {
                    objLog.Error(objArgOutOfRangeEx.Source, objArgOutOfRangeEx.StackTrace, objArgOutOfRangeEx.Message);
                }
            }
            catch (NullReferenceException objNullException)
            {
                objLog.Error(objNullException.Source, objNullException.StackTrace, objNullException.Message);
            }
        }

        /// <summary>
        /// Puts the English designer texts back on the buttons, the URL label and the tray icon.
        /// SetLanguage looks up translations by current text, so it needs these English texts after
        /// a language change.
        /// </summary>
        private void OriginalText()
        {
            btnAdd.Text = "Add (&A)";
            btnDelete.Text = "Delete (&D)";
            btnModify.Text = "Modify (&M)";
            lblURL.Text = "URL For Web Client :";

            nicoSystemTray.Text = "Call Accounting - Web Server";
        }

        /// <summary>
        /// Clears the selected PBX slot after the user answers Yes. The row keeps its place in the
        /// table, but its name and settings are reset to blanks or defaults (baud_rate 5, the rest
        /// 0 or empty), and valid becomes 0. Returns true only when that change was written. It
        /// returns false when not exactly one row is selected, when the answer is No, or when the
        /// write fails.
        /// </summary>
        private bool DeleteConnection()
        {
            objLog.Debug("Main Screen", "DeleteConnection", "931", "Deleting connection.");
            Multilingual objMultilingual = new Multilingual();
            if (dgvMain.SelectedRows.Count == 1)
            {
                DialogResult result = MessageBox.Show(objMultilingual.GetText("Are you sure you want to delete ",
                    "Are you sure you want to delete ") + dgvMain.SelectedRows[0].Cells["name"].Value.ToString() + " ?", objMultilingual.GetText("PBX Connection",
                    "PBX Connection"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    // The table is read fresh from the database, so the write-back starts from the
                    // current stored values.
                    SQLiteDataAdapter objAdaptor = new SQLiteDataAdapter("Select * FROM  PBX ",
                        objConnection);
                    DataSet objDataSet = new DataSet("DS");

                    try
                    {
                        objAdaptor.Fill(objDataSet, "pbx");
                    }
                    catch (SQLiteException objSQLException)
                    {
                        objLog.Error(objSQLException.Source, objSQLException.StackTrace, objSQLException.Message);
                        objLog.Debug("Main Screen", "DeleteConnection", "952", "Fail to read database.");
                        MessageBox.Show("Fail to read database. The database may be corrupted. Call Accounting System will be terminated.", "Database Connection Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Compress objExit = new Compress();
                    }

                    DataTable objTable = objDataSet.Tables["pbx"];
                    SQLiteCommandBuilder objCommandBuilder = new SQLiteCommandBuilder(objAdaptor);

                    // make the PBX number column the primary key
                    DataColumn[] keys = new DataColumn[1];
                    // With PBX_Number as the primary key, Find looks for the key equal to the
                    // selected grid row's index. So grid row n must be the slot whose PBX_Number
                    // is n.
                    keys[0] = objTable.Columns["PBX_Number"];

                    objTable.PrimaryKey = keys;
                    DataRow oneRecord = objTable.Rows.Find(dgvMain.SelectedRows[0].Index);
                    oneRecord["Valid"] = 0;
                    oneRecord["Save"] = 0;
                    oneRecord["Password"] = "";
                    oneRecord["Port_LAN"] = "";
                    oneRecord["ip"] = "";
                    oneRecord["Last_Date"] = "";
                    oneRecord["nlcode"] = 0;
                    oneRecord["Flow_Control"] = 0;
                    oneRecord["Parity"] = 0;
                    oneRecord["Stop_Bit"] = 0;
                    oneRecord["Length"] = 0;
                    oneRecord["baud_rate"] = 5;
                    oneRecord["Port_RS"] = 0;
                    oneRecord["Name"] = "";

                    try
                    {
                        // The three Update calls write deleted, then modified, then added rows
                        // inside one transaction, using the SQL that the command builder attached
                        // to objAdaptor generates. If any call throws, the transaction is disposed
                        // without Commit and none of the changes stay.
                        using (SQLiteTransaction Transact = objConnection.BeginTransaction())
                        {
                            objAdaptor.Update(objTable.Select(null, null, DataViewRowState.Deleted));
                            objAdaptor.Update(objTable.Select(null, null, DataViewRowState.ModifiedCurrent));
                            objAdaptor.Update(objTable.Select(null, null, DataViewRowState.Added));
                            Transact.Commit();
                            objCommandBuilder.Dispose();
                            objAdaptor.Dispose();
                        }//using
                    }// try
                    catch (SQLiteException objSQLEx)
                    {
                        objLog.Error(objSQLEx.Source, objSQLEx.StackTrace, objSQLEx.Message);
                        objLog.Debug("Main Screen", "DeleteConnection", "952", "Fail to write database.");
                        Multilingual objMultilingual1 = new Multilingual();
                        MessageBox.Show(objMultilingual1.GetText("Fail to write database. The database maybe used by other processes, please try again later.",
                             "Fail to write database. The database maybe used by other processes, please try again later."),
                             objMultilingual1.GetText("Database Connection Fail", "Database Connection Fail"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    catch (DBConcurrencyException objDBConExc)
                    {
                        // Raised when an UPDATE matched no row, meaning the stored row no longer
                        // has the values read above.
                        objLog.Error(objDBConExc.Source + "CASMainFM - Ln1016", objDBConExc.StackTrace, objDBConExc.Message);
                        MessageBox.Show(objMultilingual.GetText("Fail to write database. The database maybe used by other processes, please try again later.",
                             "Fail to write database. The database maybe used by other processes, please try again later."), objMultilingual.GetText("Database Connection Fail",
                             "Database Connection Fail"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    return true;
                }
                else
                    return false;
            }//if
            else
                return false;
        }

        /// <summary>
        /// Passes the four fields that GetMessage has just filled to the pop-out helper.
        /// </summary>
        private void EmergencyPopOut()
        {
            objPopOutCounter.EmergencyPopOut(date, time, ext, extName);
        }

        private void WakeUpPopOut()
        {
            objPopOutCounter.WakeUpPopOut(date, time, ext, extName);
        }

        /// <summary>
        /// Starts the delayed restart worker unless one is still pending. The watchdog tick clears
        /// winServiceWaitTimeThread before calling this, so a new worker starts on each tick that
        /// finds the service stopped.
        /// </summary>
        private void StartWaitTimeWinServicePort()
        {
            if (winServiceWaitTimeThread == null)
            {
                winServiceWaitTimeThread = new Thread(new ThreadStart(SleepBeforeStartWinServicePort));
                try
                {
                    winServiceWaitTimeThread.Start();
                }
                catch (ThreadStartException ex1)
                {
                    objLog.Error(ex1.Source, ex1.StackTrace, ex1.Message);
                }
                catch (InvalidOperationException ex2)
                {
                    objLog.Error(ex2.Source, ex2.StackTrace, ex2.Message);
                }
            }
        }

        /// <summary>
        /// Worker body. It waits winServiceWaitTimeForPortStart ms, takes a free port 48888 to mean
        /// the service is down, and tries to start it. On success the failure count goes back to 0,
        /// a new ClientListener replaces the old one with GetMessage subscribed again, and the user
        /// is told. A start error, or a port already in use, sets winServiceWaitTimeUp for the next
        /// tick to count.
        /// </summary>
        private void SleepBeforeStartWinServicePort()
        {
            Thread.Sleep(winServiceWaitTimeForPortStart);
            ServiceController sc = new ServiceController();
            if (!CheckPortIfActive(48888))
            {
                objLog.Debug("Main Screen", "SleepBeforeStartWinServicePort", "1342", "Try restart counter. Attempt:" + Convert.ToString(winServiceCounter + 1));
                try
                {
                    sc.ServiceName = "CACallAccountWebServer";
                    sc.Start();
                    winServiceCounter = 0;
                    objLog.Debug("Main Screen", "SleepBeforeStartWinServicePort", "1359", "CAS_WinService.exe restart successful");
                    // The new listener must be subscribed again, or replies from the restarted
                    // service would not reach GetMessage.
                    objListener = null;
                    objListener = new ClientListener();
                    objListener.responseFromService += new CallAccountingSystem.ResponseEventHandler(GetMessage);
                    Multilingual objMultilingual = new Multilingual();
                    MessageBox.Show(objMultilingual.GetText("CAS_WinService.exe reopened automatically.",
                    "CAS_WinService.exe reopened automatically."),
                    objMultilingual.GetText("Call Accounting - Web Server", "Call Accounting - Web Server"), MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                    winServiceWaitTimeUp = false;
                }
                catch (InvalidOperationException)
                {
                    winServiceWaitTimeUp = true;
                }
                catch (Win32Exception)
                {
                    winServiceWaitTimeUp = true;
                }
                catch (ArgumentException)
                {
                    winServiceWaitTimeUp = true;
                }
            }
            else
            {
                winServiceWaitTimeUp = true;
            }
        }

        /// <summary>
        /// Same single-worker rule as StartWaitTimeWinServicePort, for the web-server restart
        /// worker.
        /// </summary>
        private void StartWaitTimeCassiniPort()
        {
            if (cassiniWaitTimeThread == null)
            {
                cassiniWaitTimeThread = new Thread(new ThreadStart(SleepBeforeStartCassiniPort));
                try
                {
                    cassiniWaitTimeThread.Start();
                }
                catch (ThreadStartException ex1)
                {
                    objLog.Error(ex1.Source, ex1.StackTrace, ex1.Message);
                }
                catch (InvalidOperationException ex2)
                {
                    objLog.Error(ex2.Source, ex2.StackTrace, ex2.Message);
                }
            }
        }

        /// <summary>
        /// Worker body for the web server: waits cassiniWaitTimeForPortStart ms, then tries to
        /// start the service when port 10008 is free. WaitTimeUp records whether the next tick
        /// should count a failure.
        /// </summary>
        private void SleepBeforeStartCassiniPort()
        {
            Thread.Sleep(cassiniWaitTimeForPortStart);
            ServiceController sc = new ServiceController();
            if (!CheckPortIfActive(10008))
            {
                objLog.Debug("Main Screen", "objCassiniTimer_Tick", "1025", "Try restart counter. Attempt:" + Convert.ToString(cassiniCounter + 1));
                try
                {
                    sc.ServiceName = "UltiDev Cassini Web Server for ASP.NET 2.0";
                    sc.Start();
                    cassiniCounter = 0;
                    objLog.Debug("Main Screen", "objCassiniTimer_Tick", "1025", "Restart successful");
                    WaitTimeUp = false;
                }
                catch (InvalidOperationException)
                {
                    WaitTimeUp = true;
                }
                catch (Win32Exception)
                {
                    WaitTimeUp = true;
                }
                catch (ArgumentException)
                {
                    WaitTimeUp = true;
                }
            }
            else
            {
                WaitTimeUp = true;
            }
        }

        /// <summary>
        /// Tests whether a TCP port on the loopback address is taken by trying to bind it. A
        /// successful bind means nothing holds the port, so the socket is closed and false
        /// returned. A SocketException, such as address already in use, returns true. Example: with
        /// the web server listening on 10008, the bind fails and the result is true.
        /// </summary>
        private bool CheckPortIfActive(int port)
        {
            try
            {
                using (Socket sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    IPEndPoint ipep = new IPEndPoint(IPAddress.Parse("127.0.0.1"), port);
                    sck.Bind(ipep);
                    sck.Close();
                    return false;
                }
            }
            catch (SocketException)
            {
                return true;
            }
        }

        #endregion
        #region Event Handler

        /// <summary>
        /// Watchdog tick for the call-accounting service. When the service reports Stopped, any
        /// pending restart worker is aborted and a new one started. A true winServiceWaitTimeUp was
        /// left by an earlier worker, because the new one is still sleeping; it becomes an
        /// InvalidOperationException and is counted. Reading Status for a missing service throws
        /// the same exception and is counted as well.
        /// </summary>
        private void objWinServiceTimer_Tick(Object sender, EventArgs e)
        {
            ServiceController sc = new ServiceController();
            try
            {
                sc.ServiceName = "CACallAccountWebServer";
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    if (winServiceWaitTimeThread != null)
                    {
                        try
                        {
                            // Abort ends a worker that may still be sleeping; the field is then
                            // cleared so that StartWaitTimeWinServicePort creates a new one.
                            winServiceWaitTimeThread.Abort();
                        }
                        catch (ThreadStartException objEx)
                        {
                            objLog.Error(objEx.Source, objEx.StackTrace, objEx.Message);
                        }
                        winServiceWaitTimeThread = null;
                    }
                    StartWaitTimeWinServicePort();
                    if (winServiceWaitTimeUp)
                    {
                        throw new InvalidOperationException();
                    }
                }
            }
            catch (Win32Exception objWin32Ex)
            {
                objLog.Error(objWin32Ex.Source, objWin32Ex.StackTrace, objWin32Ex.Message);
            }
            catch (ArgumentException objArgEx)
            {
                objLog.Error(objArgEx.Source, objArgEx.StackTrace, objArgEx.Message);
            }
            catch (InvalidOperationException)
            {
                winServiceCounter++;
            }

            // Compared with ==, so this runs on the tick where the count reaches the limit. With
            // retry 3 that is the third counted tick; with retry 0 it is the very first tick,
            // since the count starts at 0.
            if (winServiceCounter == winServiceCounterMax)
            {
                objWinServiceTimer.Stop();
                Multilingual objMultilingual = new Multilingual();
                objLog.Debug("Main Screen", "objWinServiceTimer_Tick", "1416", "CAS_WinService.exe stop working, terminate application after attempt:" + Convert.ToString(winServiceCounter + 1));
                MessageBox.Show(objMultilingual.GetText("CAS_WinService.exe is not running. Please restart PC.", "CAS_WinService.exe is not running. Please restart PC"),
                    objMultilingual.GetText("Call Accounting - Web Server", "Call Accounting - Web Server"), MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                Compress objExit = new Compress();
            }
        }

        /// <summary>
        /// Same watchdog for the web-server service, counting into cassiniCounter and reading
        /// WaitTimeUp.
        /// </summary>
        private void objCassiniTimer_Tick(Object sender, EventArgs e)
        {
            ServiceController sc = new ServiceController();
            try
            {
                sc.ServiceName = "UltiDev Cassini Web Server for ASP.NET 2.0";
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    if (cassiniWaitTimeThread != null)
                    {
                        try
                        {
                            cassiniWaitTimeThread.Abort();
                            // Join waits for the aborted worker to end before a new one is
                            // started.
                            cassiniWaitTimeThread.Join();
                        }
                        catch (ThreadStartException objEx)
                        {
                            objLog.Error(objEx.Source, objEx.StackTrace, objEx.Message);
                        }
                        cassiniWaitTimeThread = null;
                    }
                    StartWaitTimeCassiniPort();
                    if (WaitTimeUp)
                    {
                        throw new InvalidOperationException();
                    }
                }
            }
            catch (Win32Exception objWin32Ex)
            {
                objLog.Error(objWin32Ex.Source, objWin32Ex.StackTrace, objWin32Ex.Message);
            }
            catch (ArgumentException objArgEx)
            {
                objLog.Error(objArgEx.Source, objArgEx.StackTrace, objArgEx.Message);
            }
            catch (InvalidOperationException)
            {
                cassiniCounter++;
            }

            if (cassiniCounter == cassiniCounterMax)
            {
                objCassiniTimer.Stop();
                Multilingual objMultilingual = new Multilingual();
                objLog.Debug("Main Screen", "objCassiniTimer_Tick", "1040", "Cassini stop working, terminate application after attempt:" + Convert.ToString(cassiniCounter + 1));
                MessageBox.Show(objMultilingual.GetText("Web Server is not running. Please restart PC.", "Web Server is not running. Please restart PC."),
                    objMultilingual.GetText("Call Accounting - Web Server", "Call Accounting - Web Server"), MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                Compress objExit = new Compress();
            }
        }

        /// <summary>
        /// Arrow and Enter presses pause the periodic reload; dgvMain_KeyUp updates the buttons and
        /// restarts it when the key is released.
        /// </summary>
        private void dgvMain_KeyDown(Object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Enter)
            {
                objRefresh.Stop();
            }
        }

        /// <summary>
        /// Sends both minute-aligned timers back to 1 s after a clock change. resetExpireTimer lets
        /// the expiry timer align again, and the auto-save tick aligns again by itself.
        /// </summary>
        private void SystemEvents_TimeChanged(Object sender, EventArgs e)
        {
            objLog.Debug("Main Screen", "SystemEvents_TimeChanged", "1047", "System time changed.");
            objAutoSaveTimer.Interval = 1000;
            objExpireTimer.Interval = 1000;
            resetExpireTimer = true;
        }

        /// <summary>
        /// The first tick that lands on second 0 switches to a 60 s interval, so later checks fall
        /// close to whole minutes. When Expired reports true, the first nine PBX slots get valid 0
        /// in the database and the grid is reloaded. Both timers stop, code 99 goes to the service,
        /// and the grid and buttons are disabled before the user is told. No further ticks follow,
        /// because the timer has stopped.
        /// </summary>
        private void objExpireTimer_Tick(Object sender, EventArgs e)
        {
            // Example: after a tick at 14 seconds past the minute, ticks keep a 1 s interval until
            // one arrives at second 0.
            if (DateTime.Now.Second == 0 && resetExpireTimer)
            {
                objExpireTimer.Interval = 60000;
                resetExpireTimer = false;
            }
            if (Expired())
            {
                SQLiteDataAdapter objAdaptor = new SQLiteDataAdapter("SELECT*FROM PBX ", objConnection);
                DataSet objDataSet = new DataSet("DS");
                try
                {
                    objAdaptor.Fill(objDataSet, "PBX");
                }
                catch (SQLiteException objSQLException)
                {
                    objLog.Error(objSQLException.Source, objSQLException.StackTrace, objSQLException.Message);
                    MessageBox.Show("Fail to read database. The database may be corrupted. Call Accounting System will be terminated.", "Database Connection Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Compress objExit = new Compress();
                }
                DataTable objTable = objDataSet.Tables["PBX"];
                SQLiteCommandBuilder objCommandBuilder = new SQLiteCommandBuilder(objAdaptor);
                // Needs at least nine rows in the PBX table, as the grid code does.
                for (int i = 0; i < 9; i++)
                {
                    objTable.Rows[i]["valid"] = 0;
                }

                try
                {
                    using (SQLiteTransaction Transact = objConnection.BeginTransaction())
                    {
                        objAdaptor.Update(objTable.Select(null, null, DataViewRowState.Deleted));
                        objAdaptor.Update(objTable.Select(null, null, DataViewRowState.ModifiedCurrent));
                        objAdaptor.Update(objTable.Select(null, null, DataViewRowState.Added));
                        Transact.Commit();
                        objCommandBuilder.Dispose();
                        objAdaptor.Dispose();
                    }//using
                }
                catch (SQLiteException objSQLException)
                {
                    objLog.Error(objSQLException.Source, objSQLException.StackTrace, objSQLException.Message);
                }
                InitializeList();
                objExpireTimer.Stop();
                objRefresh.Stop();

                // The request code is sent after the database change and the reload, and before
                // the controls are disabled.
                objListener.SendRequest("99");//to Window Service
                dgvMain.SelectionMode = DataGridViewSelectionMode.CellSelect;
                dgvMain.Enabled = false;
                btnAdd.Enabled = false;
                btnModify.Enabled = false;
                btnDelete.Enabled = false;
                dgvMain.SelectionMode = DataGridViewSelectionMode.CellSelect;
                Multilingual objMultilingual = new Multilingual();
                MessageBox.Show(objMultilingual.GetText("Call Accounting System has expired, PBX connections have been disabled.",
                    "Call Accounting System has expired, PBX connections have been disabled."), objMultilingual.GetText
                    ("Call Accounting - Web Server", "Call Accounting - Web Server"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void dgvMain_MouseDown(Object sender, MouseEventArgs e)
        {
            objRefresh.Stop();
        }

        /// <summary>
        /// Reloads the grid and the button states every 1.5 s, then sets the fixed row heights once
        /// more after SetBtnStatus.
        /// </summary>
        private void objRefresh_Tick(Object sender, EventArgs e)
        {
            InitializeList();
            SetBtnStatus();
            for (int i = 0; i < 9; i++)
            {
                dgvMain.Rows[i].Height = 22;
            }
        }

        /// <summary>
        /// Checks on each tick whether the due time saveTime has been reached. A tick at second 0
        /// sets a 60 s interval and any other tick a 1 s interval, so ticking settles on whole
        /// minutes. A save runs only when a tick falls in saveTime's minute, from its second to 5
        /// seconds after it. Whenever now is at or past saveTime, the next due time is computed
        /// from the frequency setting (0 daily, 1 weekly, 2 monthly) and written to the Settings
        /// table, and only then does the save thread start.
        /// </summary>
        private void objAutoSaveTimer_Tick(Object sender, EventArgs e)
        {
            bool performAutoSave = false;
            // Example: a tick at second 0 sets 60 s, so the next one also lands near second 0; any
            // drift to another second drops back to 1 s until second 0 comes round.
            if (DateTime.Now.Second == 0)
            {
                objAutoSaveTimer.Interval = 60000;
            }
            else
                objAutoSaveTimer.Interval = 1000;
            // The date, hour and minute must match the due time, and the second must be the due
            // second or up to 5 after it.
            if (DateTime.Now.Day == saveTime.Day && DateTime.Now.Month == saveTime.Month &&
                DateTime.Now.Year == saveTime.Year && DateTime.Now.Hour == saveTime.Hour &&
                DateTime.Now.Minute == saveTime.Minute && (DateTime.Now.Second == saveTime.Second ||
                DateTime.Now.Second == saveTime.AddSeconds(1).Second || DateTime.Now.Second == saveTime.AddSeconds(2).Second ||
                DateTime.Now.Second == saveTime.AddSeconds(3).Second || DateTime.Now.Second == saveTime.AddSeconds(4).Second ||
                DateTime.Now.Second == saveTime.AddSeconds(5).Second))
            {
                performAutoSave = true;
                objLog.Debug("Main Screen", "objAutoSaveTimer_Tick", "1438", "Set performAutoSave to true.");
            }

            // The due time is computed again on the first tick at or after saveTime, whether or
            // not that tick set performAutoSave. So a due time that passed while no tick matched
            // moves on without a save.
            if (DateTime.Compare(DateTime.Now, saveTime) >= 0)
            {
                objSettings.GetSMDRAutoSaveTime();
                // Only the hour of the configured time is used. Every next due time falls on that
                // hour with zero minutes and seconds, so a 02:30 setting gives 02:00.
                int saveTimeHour = objSettings.SMDRAutoSaveTime.Hour;
                DateTime now = DateTime.Now;
                objSettings.GetAutoSaveFrequency();
                int autoSaveFrequency = objSettings.autoSaveFreq;
                if (autoSaveFrequency == 0)       // Daily
                {
                    objLog.Debug("Main Screen", "objAutoSaveTimer_Tick", "1116", "Calculating next daily auto save date.");

                    // Compared with the whole configured DateTime: if it is still ahead, the next
                    // save is today at its hour, otherwise tomorrow at its hour. Example: hour 2
                    // reached at 02:00 gives 02:00 on the next day.
                    int compareDate = DateTime.Compare(now, Convert.ToDateTime(objSettings.SMDRAutoSaveTime));
                    if (compareDate < 0)
                    {
                        saveTime = now.Date.AddHours((double)saveTimeHour);
                    }
                    else
                    {
                        saveTime = now.Date.AddDays(1);
                        saveTime = saveTime.Date.AddHours((double)saveTimeHour);
                    }
                }
                else if (autoSaveFrequency == 2)  // Monthly
                {
                    objSettings.GetDayOfMonth();
                    int autoSaveDayOfMonth;
                    // A stored day of 0 is treated as day 31, which the steps below clamp to a
                    // month's last day.
                    if (objSettings.autoSaveDayOfMonth != 0)
                    {
                        autoSaveDayOfMonth = objSettings.autoSaveDayOfMonth;
                    }
                    else
                    {
                        autoSaveDayOfMonth = 31;
                    }
                    objLog.Debug("Main screen", "objAutoSaveTimer_Tick", "1177", "Calculating next monthly auto save date, day of month selected:" + autoSaveDayOfMonth);
                    // tempSaveTimeDay = day − 1 − today. It is −1 when today is the chosen day,
                    // below −1 when that day has passed this month, and 0 or more when it is still
                    // ahead. Example: day 5 on the 20th gives −16; day 25 on the 10th gives 14.
                    int tempSaveTimeDay = autoSaveDayOfMonth - 1 - now.Day;
                    saveTime = now.Date.AddHours((double)saveTimeHour);

                    if (tempSaveTimeDay < 0)  // if the day is later(this month)
                    {
                        // Today is the chosen day: the due time stays at today's hour, unless now
                        // is already at or past the configured time; then it moves one month on,
                        // and AddMonths clamps the day to that month's length.
                        if (tempSaveTimeDay == -1)
                        {
                            tempSaveTimeDay = DateTime.Compare(now, Convert.ToDateTime(objSettings.SMDRAutoSaveTime));
                            if (tempSaveTimeDay >= 0)
                            {
                                saveTime = saveTime.AddMonths(1);
                            }
                        }
                        else
                        {
                            // The chosen day has passed: move one month ahead, then back by (today
                            // + 1 − day − shift) days. shift is 1 when next month has today's day
                            // number, and today − nextDay + 1 when AddMonths clamped it. Example:
                            // on the 20th with day 5, shift is 1, and next month's 20th minus 15
                            // days is its 5th. On the 31st before a 30-day month with day 5, shift
                            // is 2, and the 30th minus 25 days is the 5th.
                            int dayShiftForNextMonth = 0;
                            if (DateTime.Now.Day == DateTime.Now.AddMonths(1).Day)
                            {
                                dayShiftForNextMonth = 1;
                            }
                            else
                            {
                                dayShiftForNextMonth = DateTime.Now.Day - DateTime.Now.AddMonths(1).Day + 1;
                            }
                            saveTime = saveTime.AddMonths(1);
                            TimeSpan ts = new TimeSpan(-tempSaveTimeDay - dayShiftForNextMonth, 0, 0, 0, 0);
                            saveTime = saveTime.Subtract(ts);
                            // If the subtraction left next month, going back saveTime.Day more
                            // days lands on the last day of the month before.
                            if (saveTime.Month != now.AddMonths(1).Month)
                            {
                                ts = new TimeSpan(saveTime.Day, 0, 0, 0, 0);
                                saveTime = saveTime.Subtract(ts);
                            }
                        }
                    }
                    else  // if the day is sooner
                    {
                        // The chosen day is still ahead. On the last day of a month, the whole day
                        // number is added; for example, on the 30th of a 30-day month, day 31
                        // gives day 31 of a following 31-day month.
                        if ((DateTime.Now.Day == DateTime.DaysInMonth
                            (DateTime.Now.Year, DateTime.Now.Month)) && (autoSaveDayOfMonth >
                            DateTime.Now.Day))
                        {
                            saveTime = saveTime.AddDays(autoSaveDayOfMonth);
                        }
                        else
                        {
                            // Otherwise the due time steps forward (day − today) days, so day 25
                            // on the 10th adds 15 and lands on the 25th. If that runs into next
                            // month, going back by the new day number gives this month's last day:
                            // day 31 on day 10 of a 28-day month reaches day 3, then falls back to
                            // day 28.
                            for (int i = 0; i < tempSaveTimeDay + 1; i++)
                            {
                                saveTime = saveTime.AddDays(1);
                            }
                            if (saveTime.Month != now.Month)
                            {
                                TimeSpan ts = new TimeSpan(saveTime.Day, 0, 0, 0, 0);
                                saveTime = saveTime.Subtract(ts);
                            }
                        }
                    }
                }
                else if (autoSaveFrequency == 1) // Weekly
                {
                    objSettings.GetDayOfWeek();
                    int autoSaveDayOfWeek = objSettings.autoSaveDayOfWeek;
                    objLog.Debug("Main screen", "objAutoSaveTimer_Tick", "1240", "Calculating next weekly auto save date, day of week selected:" + autoSaveDayOfWeek);
                    saveTime = now.Date.AddHours((double)saveTimeHour);
                    // GetHashCode turns the DayOfWeek value into its number, Sunday 0 to Saturday
                    // 6, which is compared with the stored setting. On the chosen weekday the due
                    // time stays today only before 01:00; from 01:00 on it moves 7 days ahead.
                    if (autoSaveDayOfWeek == now.DayOfWeek.GetHashCode())
                    {
                        if (now.Hour >= 1)
                        {
                            saveTime = saveTime.AddDays(7);
                        }
                    }
                    else
                    {
                        // On other weekdays the due time steps forward one day at a time; going
                        // from a Wednesday to a Monday setting takes five steps.
                        while (saveTime.DayOfWeek.GetHashCode() != autoSaveDayOfWeek)
                        {
                            saveTime = saveTime.AddDays(1);
                        }
                    }
                }
                // The new due time goes to row 0 of Settings as saveTime.ToString(), so its text
                // follows the current culture's date format.
                SQLiteDataAdapter objAdaptor = new SQLiteDataAdapter("select * from Settings", objConnection);
                DataSet objDataSet = new DataSet("DS");
                try
                {
                    objAdaptor.Fill(objDataSet, "Settings");
                }
                catch (SQLiteException)
                {
                    objLog.Debug("Main Screen", "objAutoSaveTimer_Tick", "1214", "Updated autosave time to Fail to read database.");
                    MessageBox.Show("Fail to read database. The database may be corrupted. Call Accounting System will be terminated.", "Database Connection Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Compress objExit = new Compress();
                }
                DataTable objTable = objDataSet.Tables["Settings"];
                SQLiteCommandBuilder objCommandBuilder = new SQLiteCommandBuilder(objAdaptor);
                objTable.Rows[0]["AutoSave_DateTime"] = saveTime.ToString();
                try
                {
                    using (SQLiteTransaction Transact = objConnection.BeginTransaction())
                    {
                        objAdaptor.Update(objTable.Select(null, null, DataViewRowState.Deleted));
                        objAdaptor.Update(objTable.Select(null, null, DataViewRowState.ModifiedCurrent));
                        objAdaptor.Update(objTable.Select(null, null, DataViewRowState.Added));
                        Transact.Commit();
                        objCommandBuilder.Dispose();
                        objAdaptor.Dispose();
                        objLog.Debug("Main Screen", "objAutoSaveTimer_Tick", "1235", "Updated autosave time to " + saveTime.ToString());
                    }//using
                }
                catch (SQLiteException objSQLException)
                {
                    objLog.Error(objSQLException.Source, objSQLException.StackTrace, objSQLException.Message);
                }

                // saveTime has already moved on, so later ticks in the same 5-second window no
                // longer match, and each due time starts at most one save thread.
                if (performAutoSave == true)
                {
                    CSVAutoSave objAutoSave = new CSVAutoSave();
                    System.Threading.Thread objAutoSaveThread = new Thread(new ThreadStart(objAutoSave.preformAutoSave));
                    objLog.Debug("Main Screen", "objAutoSaveTimer_Tick", "1186", "Start Auto-Save Thread");
                    try
                    {
                        objAutoSaveThread.Start();
                    }
                    catch (ThreadStartException objThreadStartEx)
                    {
                        objLog.Error(objThreadStartEx.Source, objThreadStartEx.StackTrace, objThreadStartEx.Message);
                    }
                    catch (InvalidOperationException objInvalidOpEx)
                    {
                        objLog.Error(objInvalidOpEx.Source, objInvalidOpEx.StackTrace, objInvalidOpEx.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Minimising hides the window when the tray option is set; returning to normal puts it
        /// back on the taskbar and resets the first nine row heights.
        /// </summary>
        private void CasMainFm_SizeChanged(Object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {

                objSettings.GetDisplayRadioButtonTrayChecked();
                if (objSettings.displayRadioButtonTrayChecked)
                {
                    this.Visible = false;
                }
            }


            else if (WindowState == FormWindowState.Normal)
            {
                this.ShowInTaskbar = true;
                for (int i = 0; i < 9; i++)
                {
                    dgvMain.Rows[i].Height = 22;
                }
            }
        }

        /// <summary>
        /// Moves through a fixed animation script, one step per 20 ms tick, keyed by
        /// animationCounter. pboxLAN1 moves right, down and right, hides, and drops briefly. At 170
        /// the gear frames play (10 cycles of 8 frames, then one reset tick), after which LAN1
        /// rises, jumps and moves right. pboxRS then moves right, pauses at 426 for a second gear
        /// run, rises, jumps, and travels right, down and right before everything resets. One full
        /// pass takes 852 ticks, about 17 s at the nominal interval.
        /// </summary>
        private void objTimerAnimation1_Tick(Object sender, EventArgs e)
        {
            if (animationCounter < 58)
            {
                pboxRS.Visible = false;
                this.pboxLAN1.Visible = true;
                // The 58 ticks of this branch move LAN1 from x 126 to 184; the next branch's 25
                // ticks move y from 156 to 181.
                xLAN1Current += 1;
                animationCounter++;
            }
            else if (animationCounter >= 58 && animationCounter < 83)
            {
                yLAN1Current += 1;
                animationCounter++;
            }
            else if (animationCounter >= 83 && animationCounter < 157)
            {
                xLAN1Current += 1;
                animationCounter++;
            }
            else if (animationCounter >= 157 && animationCounter < 162)
            {
                animationCounter++;
                pboxLAN1.Visible = false;
                xLAN1Current = 296;
                yLAN1Current = 201;
            }
            else if (animationCounter >= 162 && animationCounter < 170)
            {
                pboxLAN1.Visible = true;
                yLAN1Current += 1;
                animationCounter++;
            }
            else if (animationCounter == 170)
            {
                // The counter stays at 170 while the gears play, and moves on only on the reset
                // tick after gearCounterMax cycles.
                pboxLAN1.Visible = false;
                pboxRS.Visible = false;
                if (gearCounter < gearCounterMax)
                {
                    pboxGear.BackgroundImage = gears[gearSequence];
                    gearSequence++;
                    if (gearSequence == 8)
                    {
                        gearSequence = 0;
                        gearCounter += 1;
                    }
                }
                else
                {
                    gearCounter = 0;
                    gearSequence = 0;
                    animationCounter++;
                }
            }
            else if (animationCounter >= 170 && animationCounter < 179)
            {
                // Reached from 171, because the branch above takes 170; LAN1 rises 8 pixels over
                // these ticks.
                pboxLAN1.Visible = true;
                yLAN1Current -= 1;
                animationCounter++;
            }
            else if (animationCounter >= 179 && animationCounter < 184)
            {
                pboxLAN1.Visible = false;
                animationCounter++;
                xLAN1Current = 331;
                yLAN1Current = 182;
            }
            else if (animationCounter >= 184 && animationCounter < 338)
            {
                pboxLAN1.Visible = true;
                xLAN1Current += 1;
                animationCounter++;
            }
            else if (animationCounter >= 338 && animationCounter < 426)
            {
                pboxLAN1.Visible = false;
                pboxRS.Visible = true;
                xRSCurrent += 1;
                animationCounter++;
            }
            else if (animationCounter == 426)
            {
                pboxRS.Visible = false;
                xRSCurrent = 296;
                yRSCurrent = 209;
                if (gearCounter < gearCounterMax)
                {
                    pboxGear.BackgroundImage = gears[gearSequence];
                    gearSequence++;
                    if (gearSequence == 8)
                    {
                        gearSequence = 0;
                        gearCounter += 1;
                    }
                }
                else
                {
                    gearCounter = 0;
                    gearSequence = 0;
                    animationCounter++;
                }
            }
            else if (animationCounter >= 427 && animationCounter < 435)
            {
                pboxRS.Visible = true;
                yRSCurrent -= 1;
                animationCounter++;
            }
            else if (animationCounter >= 435 && animationCounter < 440)
            {
                pboxRS.Visible = false;
                xRSCurrent = 331;
                yRSCurrent = 182;
                animationCounter++;
            }
            else if (animationCounter >= 440 && animationCounter < 531)
            {
                pboxRS.Visible = true;
                xRSCurrent += 1;
                animationCounter++;
            }
            else if (animationCounter >= 531 && animationCounter < 627)
            {
                yRSCurrent += 1;
                animationCounter++;
            }
            else if (animationCounter >= 627 && animationCounter < 691)
            {
                xRSCurrent += 1;
                animationCounter++;
            }
            else
            {
                // After step 690, every position returns to its start value and the script begins
                // again at 0.
                pboxRS.Visible = false;
                animationCounter = 0;
                xLAN1Current = 126;
                yLAN1Current = 156;
                xLAN2Current = 153;
                yLAN2Current = 185;
                xRSCurrent = 149;
                yRSCurrent = 281;
            }
            // The positions are applied once per tick for all three boxes, whichever branch ran.
            pboxLAN1.SetBounds(xLAN1Current, yLAN1Current, pboxLAN1.Width, pboxLAN1.Height);
            pboxLAN2.SetBounds(xLAN2Current, yLAN2Current, pboxLAN2.Width, pboxLAN2.Height);
            pboxRS.SetBounds(xRSCurrent, yRSCurrent, pboxRS.Width, pboxRS.Height);
        }

        /// <summary>
        /// Options opens CasOptionsFm as a modal dialog. A Retry result opens it again on the tab
        /// it reports through SelectedNode, OK applies the language and auto-save settings again,
        /// and any other result ends the loop. Exit sets realClose before Close so that the closing
        /// handlers let the window go.
        /// </summary>
        private void toolStripBtn_Click(object sender, EventArgs e)
        {
            if (sender == toolstrpBtnOptions)
            {
                int selectedTabIndex = 0;
                CasOptionsFm objOptions;
                while (true)
                {
                    objOptions = new CasOptionsFm(selectedTabIndex, objListener);
                    objOptions.ShowDialog();
                    if (objOptions.DialogResult == DialogResult.OK)
                    {
                        // OriginalText must come first, because SetLanguage looks up translations
                        // by the current English text.
                        OriginalText();
                        SetLanguage(this.Controls);
                        // saveTime is read here and read again inside CheckForAutoSave when
                        // auto-save is on.
                        objSettings.GetSMDRAutoSaveDateTime();
                        saveTime = objSettings.SMDRAutoSaveDateTime;
                        objSettings.GetAutoSaveChecked();
                        CheckForAutoSave();
                        break;
                    }
                    else if (objOptions.DialogResult == DialogResult.Retry)
                    {
                        selectedTabIndex = objOptions.SelectedNode;
                        continue;
                    }

                    else
                        break;
                }
                // A cancelled dialog also applies the current language to the form again.
                if (objOptions.DialogResult == DialogResult.Cancel)
                {
                    SetLanguage(this.Controls);
                }
                if (objOptions != null)
                {
                    objOptions.Dispose();
                    objOptions = null;
                }
            }
            else if (sender == toolstrpBtnExit)
            {
                realClose = true;
                Close();
            }
        }

        /// <summary>
        /// Runs the start-up steps that need the window: the first-run language choice, expiry
        /// handling, storing an indicator from the second INI file, starting the IP watch thread,
        /// opening the web client in the browser and, last, the auto-launch minimise. It opens its
        /// own connection in a using block; that connection hides the form's objConnection inside
        /// this method and is disposed at the end of the block.
        /// </summary>
        private void CasMainFm_Load(object sender, EventArgs e)
        {
            // Load runs once; Mono raises it again whenever it makes the window anew (ShowInTaskbar).
            this.Load -= new EventHandler(CasMainFm_Load);
            Settings objSettings = new Settings();
            using (SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                try
                {
                    objConnection.SetPassword(ConstantValue.casPassWord);
                    objConnection.Open();
                }
                catch (SQLiteException objSQLException)
                {
                    objLog.Error(objSQLException.Source, objSQLException.StackTrace, objSQLException.Message);
                    objLog.Debug("Main Screen", "CasMainFm_Load", "1524", "Fail to read database.");
                    MessageBox.Show("Fail to read database. The database may be corrupted. Call Accounting System will be terminated.", "Database Connection Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Compress objCompress = new Compress();
                }
                // objTable and objAdaptor from this read stay in use until the end of the block,
                // where CurrentValue is written back through them.
                SQLiteDataAdapter objAdaptor = new SQLiteDataAdapter("SELECT*FROM Settings", objConnection);
                DataSet objDataSet = new DataSet("DS");
                try
                {
                    objAdaptor.Fill(objDataSet, "Settings");
                }
                catch (SQLiteException objSQLException)
                {
                    objLog.Error(objSQLException.Source, objSQLException.StackTrace, objSQLException.Message);
                    objLog.Debug("Main Screen", "CasMainFm_Load", "1524", "Fail to read database.");
                    MessageBox.Show("Fail to read database. The database may be corrupted. Call Accounting System will be terminated.", "Database Connection Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Compress objCompress = new Compress();
                }
                DataTable objTable = objDataSet.Tables["Settings"];
                SQLiteCommandBuilder objCommandBuilder = new SQLiteCommandBuilder(objAdaptor);
                //Check the language
                objSettings.GetLanguageID();
                // For ID 100 the first-run language dialog is shown. OK translates the form and
                // resets three stored paths to their defaults; any other result closes the
                // program.
                if (objSettings.displayLanguageID == 100)
                {

                    casInitialDisplayLanguageFm = new CallAccountingSystem.CasInitialDisplayLanguageFm();
                    casInitialDisplayLanguageFm.ShowDialog();
                    if (casInitialDisplayLanguageFm.DialogResult == DialogResult.OK)
                    {
                        SetLanguage(this.Controls);

                        // reset the fields in the db's Setting table
                        // that are pointing to the default folder
                        // for the installer's 
                        string query = "update settings set Emergency_Sound = @value";
                        SQLiteCommand objCom = new SQLiteCommand(query, objConnection);
                        objCom.Parameters.AddWithValue("@value", ConstantValue.Sound);
                        objCom.ExecuteNonQuery();

                        query = "update settings set WakeUp_Sound = @value";
                        objCom = new SQLiteCommand(query, objConnection);
                        objCom.Parameters.AddWithValue("@value", ConstantValue.Sound);
                        objCom.ExecuteNonQuery();

                        query = "update settings set AutoSave_Path = @value";
                        objCom = new SQLiteCommand(query, objConnection);
                        objCom.Parameters.AddWithValue("@value", ConstantValue.autoSavePath);
                        // Only the third update has its own handler; if it fails, a write error is
                        // reported and the start-up goes on.
                        try
                        {
                            objCom.ExecuteNonQuery();
                        }
                        catch (SQLiteException objSQLEx)
                        {
                            Multilingual objMultilingual = new Multilingual();
                            objLog.Error(objSQLEx.Source, objSQLEx.StackTrace, objSQLEx.Message);
                            objLog.Debug("Main Screen", "CasMainFm_Load", "1509", "Fail to write database.");
                            MessageBox.Show(objMultilingual.GetText("Fail to write database. The database maybe used by other processes, please try again later.",
                                "Fail to write database. The database maybe used by other processes, please try again later."),
                                objMultilingual.GetText("Database Connection Fail", "Database Connection Fail"),
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        this.nicoSystemTray.Visible = true;
                    }
                    else
                    {
                        // Setting realClose first lets FormClosing pass, so FormClosed stops the
                        // services and ends the process.
                        realClose = true;
                        Close();
                    }
                }
                else
                {
                    this.nicoSystemTray.Visible = true;
                }

                /////Change the datagridview.
                dgvMain.Height = 230;
                dgvMain.Width = 562;

                for (int i = 0; i < 9; i++)
                {
                    dgvMain.Rows[i].Height = 22;
                }

                /////Check whether the system is expire.
                if (Expired())
                {
                    // Expired at start-up: the first nine slots are set invalid as in
                    // objExpireTimer_Tick, only modified rows are written, and the refresh and
                    // expiry timers are never started.
                    SQLiteDataAdapter objAdaptor1 = new SQLiteDataAdapter("SELECT*FROM PBX ", objConnection);
                    DataSet objDataSet1 = new DataSet("DS");
                    try
                    {
                        objAdaptor1.Fill(objDataSet1, "PBX");
                    }
                    catch (SQLiteException objSQLException)
                    {
                        objLog.Error(objSQLException.Source, objSQLException.StackTrace, objSQLException.Message);
                        objLog.Debug("Main Screen", "CasMainFm_Load", "1547", "Fail to read database.");
                        MessageBox.Show("Fail to read database. The database may be corrupted. Call Accounting System will be terminated.", "Database Connection Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Compress objCompress = new Compress();
                    }
                    DataTable objTable1 = objDataSet1.Tables["PBX"];
                    SQLiteCommandBuilder objCommandBuilder1 = new SQLiteCommandBuilder(objAdaptor1);
                    for (int i = 0; i < 9; i++)
                    {
                        objTable1.Rows[i]["valid"] = 0;
                    }
                    using (SQLiteTransaction Transact = objConnection.BeginTransaction())
                    {
                        objAdaptor1.Update(objTable1.Select(null, null, DataViewRowState.ModifiedCurrent));
                        Transact.Commit();
                        objAdaptor1.Dispose();
                    }
                    InitializeList();
                    dgvMain.Enabled = false;
                    btnAdd.Enabled = false;
                    btnModify.Enabled = false;
                    btnDelete.Enabled = false;
                    dgvMain.SelectionMode = DataGridViewSelectionMode.CellSelect;
                    Multilingual objMultilingual = new Multilingual();
                    MessageBox.Show(objMultilingual.GetText("Call Accounting System has expired, PBX connections have been disabled.",
                        "Call Accounting System has expired, PBX connections have been disabled."), objMultilingual.GetText("Call Accounting - Web Server",
                        "Call Accounting - Web Server"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    // Only a non-expired start runs the 1.5 s refresh and the minute-aligned
                    // expiry checks.
                    objRefresh.Start();
                    objExpireTimer.Start();
                }

                {
                    // Copies the indicator value from section ACC-V1 of the INIEx file into
                    // CurrentValue of Settings row 0; any failure of this write is logged and
                    // start-up continues.
                    IniFile objIni = new IniFile(ConstantValue.INIEx);
                    objTable.Rows[0]["CurrentValue"] = objIni.IniReadValue("ACC-V1", "indicator");
                    try
                    {
                        using (SQLiteTransaction Transact = objConnection.BeginTransaction())
                        {
                            objAdaptor.Update(objTable.Select(null, null, DataViewRowState.Deleted));
                            objAdaptor.Update(objTable.Select(null, null, DataViewRowState.ModifiedCurrent));
                            objAdaptor.Update(objTable.Select(null, null, DataViewRowState.Added));
                            Transact.Commit();
                            objCommandBuilder.Dispose();
                            objAdaptor.Dispose();
                        }//using
                    }
                    catch (Exception objEx)
                    {
                        objLog.Debug("Main Screen", "CasMainFm_Load", "1660", "Fail to read database.");
                        objLog.Error(objEx.Source, objEx.StackTrace, objEx.Message);
                    }
                }
            }
            //Check IP
            Thread objIPThread = new Thread(new ThreadStart(IPCheckingLoop));
            // The IP watch thread starts here and calls back into the form through Invoke.
            try
            {
                objIPThread.Start();
            }
            catch (ThreadStartException objThreadStartEx)
            {
                objLog.Error(objThreadStartEx.Source, objThreadStartEx.StackTrace, objThreadStartEx.Message);
            }
            catch (InvalidOperationException objInvalidOpEx)
            {
                objLog.Error(objInvalidOpEx.Source, objInvalidOpEx.StackTrace, objInvalidOpEx.Message);
            }
            //Open Browse
            {
                // The browser is opened through the shell at the localhost address of the web
                // client, whatever address txtLink shows.
                ServiceController sc = new ServiceController();
                try
                {
                    sc.ServiceName = "UltiDev Cassini Web Server for ASP.NET 2.0";
                    System.Diagnostics.Process.Start("http://localhost:10008/DEFAULT.ASPX");
                }
                catch (Win32Exception ex)
                {
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                }
                catch (ObjectDisposedException ex)
                {
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                }
                catch (ArgumentException ex)
                {
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                }
                catch (InvalidOperationException ex)
                {
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                }
            }

            // Runs last, so an automatic launch minimises the form after all the steps above are
            // done.
            SetCheckAutoLaunch();
        }

        /// <summary>
        /// A left click brings the window back. TopMost is set and cleared around Focus to bring
        /// the form in front of other windows, and the taskbar entry follows the stored option.
        /// Right clicks open the icon's context menu.
        /// </summary>
        private void nicoSystemTray_MouseClick(Object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.Show();
                TopMost = true;
                this.Focus();
                TopMost = false;
                objSettings.GetDisplayRadioButtonTaskbarChecked();
                if (objSettings.displayRadioButtonTaskbarChecked)
                {
                    this.ShowInTaskbar = true;
                }
                WindowState = FormWindowState.Normal;
                for (int i = 0; i < 9; i++)
                {
                    dgvMain.Rows[i].Height = 22;
                }
                this.Focus();
            }
        }

        /// <summary>
        /// Closing the window before an explicit exit only hides it in the tray: the close is
        /// cancelled, because the form's message loop would end with it.
        /// </summary>
        private void CasMainFm_FormClosing(Object sender, FormClosingEventArgs e)
        {
            if (!realClose)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// With realClose set, stops both services if they are not stopped, kills the first process
        /// found under each of two names, hides the tray icon and ends the process with
        /// Environment.Exit. Without it nothing happens, since FormClosing has already cancelled
        /// the close.
        /// </summary>
        private void CasMainFm_FormClosed(Object sender, FormClosedEventArgs e)
        {
            if (realClose)
            {
                // GetMessage is detached first, so no further replies reach the form during
                // shutdown.
                objListener.responseFromService -= new CallAccountingSystem.ResponseEventHandler(GetMessage);
                Multilingual objMultilingual = new Multilingual();
                ServiceController objService = new ServiceController();
                try
                {
                    objService.ServiceName = "CACallAccountWebServer";
                    if (objService.Status != ServiceControllerStatus.Stopped)
                    {
                        objService.Stop();
                    }
                }
                catch (InvalidOperationException ex)
                {
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                    MessageBox.Show(objMultilingual.GetText("Unable to stop CACallAccountWebServer window service.", "Unable to stop CACallAccountWebServer window service."),
                            objMultilingual.GetText("Call Accounting - Web Server", "Call Accounting - Web Server"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Win32Exception ex)
                {
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                    MessageBox.Show(objMultilingual.GetText("Unable to stop CACallAccountWebServer window service.", "Unable to stop CACallAccountWebServer window service."),
                            objMultilingual.GetText("Call Accounting - Web Server", "Call Accounting - Web Server"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                try
                {
                    objService.ServiceName = "UltiDev Cassini Web Server for ASP.NET 2.0";
                    if (objService.Status != ServiceControllerStatus.Stopped)
                    {
                        objService.Stop();
                    }
                }
                catch (InvalidOperationException ex)
                {
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                    MessageBox.Show(objMultilingual.GetText("Unable to stop Cassini Web Server service.", "Unable to stop Cassini Web Server service."),
                            objMultilingual.GetText("Call Accounting - Web Server", "Call Accounting - Web Server"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Win32Exception ex)
                {
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                    MessageBox.Show(objMultilingual.GetText("Unable to stop Cassini Web Server service.", "Unable to stop Cassini Web Server service."),
                            objMultilingual.GetText("Call Accounting - Web Server", "Call Accounting - Web Server"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                Process[] listProcess;
                try
                {
                    string processname = "UltiDevCassinWebServer2a";
                    listProcess = Process.GetProcessesByName(processname);
                    // The loop stops after the first process, whether Kill succeeded or not.
                    foreach (Process procName in listProcess)
                    {
                        try
                        {
                            procName.Kill();
                            objLog.Debug("Main Screen", "CasMainFm_FormClosed", "1705", "UltiDevCassinWebServer2a.exe");
                            break;
                        }
                        catch (Win32Exception ex)
                        {
                            objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                            break;
                        }
                    }
                }
                catch (Win32Exception objWin32Ex)
                {
                    objLog.Error(objWin32Ex.Source, objWin32Ex.StackTrace, objWin32Ex.Message);
                }
                catch (ArgumentException objArgEx)
                {
                    objLog.Error(objArgEx.Source, objArgEx.StackTrace, objArgEx.Message);
                }
                catch (InvalidOperationException objInvalidEx)
                {
                    objLog.Error(objInvalidEx.Source, objInvalidEx.StackTrace, objInvalidEx.Message);
                }
                try
                {
                    string win_servicename = "CAS_WinService";
                    listProcess = Process.GetProcessesByName(win_servicename);
                    foreach (Process winProcess in listProcess)
                    {
                        try
                        {
                            winProcess.Kill();
                            objLog.Debug("Main Screen", "CasMainFm_FormClosed", "1775", "Killed CAS_WinService.EXE");
                            break;
                        }
                        catch (Win32Exception ex)
                        {
                            objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                            break;
                        }
                    }
                }
                catch (Win32Exception objWin32Ex)
                {
                    objLog.Error(objWin32Ex.Source, objWin32Ex.StackTrace, objWin32Ex.Message);
                }
                catch (ArgumentException objArgEx)
                {
                    objLog.Error(objArgEx.Source, objArgEx.StackTrace, objArgEx.Message);
                }
                catch (InvalidOperationException objInvalidEx)
                {
                    objLog.Error(objInvalidEx.Source, objInvalidEx.StackTrace, objInvalidEx.Message);
                }
                // The tray icon is hidden before the exit, so it does not stay in the notification
                // area.
                this.nicoSystemTray.Visible = false;
                // Environment.Exit ends every thread, including the endless IP watch loop.
                Environment.Exit(Environment.ExitCode);
            }
        }

        /// <summary>
        /// Handles Add, Modify and Delete, which share this handler; getDataRowData runs first for
        /// all three. After a dialog returns OK, and only while the software has not expired, the
        /// service is told which device changed. For a LAN type this is the character at index 3 of
        /// the returned ConnType (LAN2 gives 2); for any other type it is 0. Each path then reloads
        /// the grid and the button states.
        /// </summary>
        private void Buttons_Click(Object sender, EventArgs e)
        {
            getDataRowData();
            if (sender == btnAdd)
            {
                CasConnectFm objConnect = new CasConnectFm(connectionType);
                objConnect.ShowDialog();
                if (objConnect.DialogResult == DialogResult.OK && !Expired())
                {
                    objLog.Debug("Main Screen", "Buttons_Click", "1810", "Add PBX : " + dgvMain.SelectedRows[0].Index.ToString());
                    if (objConnect.ConnType.IndexOf("LAN") != -1)
                    {
                        string pbx_number = objConnect.ConnType.Substring(3, 1);
                        objListener.SendRequest(pbx_number);//to Window Service
                    }
                    else
                    {
                        objListener.SendRequest("0");//to Window Service
                    }
                    InitializeList();
                    SetBtnStatus();
                }
            }
            else if (sender == btnModify)
            {
                objLog.Debug("Main Screen", "Buttons_Click", "1857", "Modify PBX : " + dgvMain.SelectedRows[0].Index.ToString());
                // Modify opens the dialog with the row's PBX_Number, while Add passes the selected
                // row's connection type.
                CasConnectFm objConnect = new CasConnectFm(Convert.ToInt32(dgvMain.SelectedRows[0].Cells["PBX_Number"].Value.ToString()));
                try
                {
                    objConnect.ShowDialog();
                }
                catch (ObjectDisposedException objObjectDisposedEx)
                {
                    objLog.Error(objObjectDisposedEx.Source, objObjectDisposedEx.StackTrace, objObjectDisposedEx.Message);
                }

                if (objConnect.DialogResult == DialogResult.OK && !Expired())
                {
                    string modifiedDevice = "0";
                    if (objConnect.ConnType.IndexOf("LAN") != -1)
                    {
                        modifiedDevice = objConnect.ConnType.Substring(3, 1);
                        objListener.SendRequest(modifiedDevice);//to Window Service
                    }
                    else
                    {
                        objListener.SendRequest("0");//to Window Service
                    }

                    try
                    {
                        // Clears the last transmission date of the slot whose PBX_Number equals
                        // the code just sent; for a non-LAN connection that is slot 0.
                        string query = "UPDATE pbx SET Last_Date = '' WHERE PBX_Number = @pbxNumber";
                        SQLiteCommand objCom = new SQLiteCommand(query, objConnection);
                        objCom.Parameters.AddWithValue("@pbxNumber", modifiedDevice);
                        objCom.ExecuteNonQuery();
                    }
                    catch (SQLiteException objSQLEx)
                    {
                        objLog.Error(objSQLEx.Source, objSQLEx.StackTrace, objSQLEx.Message);
                    }

                    InitializeList();
                    SetBtnStatus();
                }
            }
            else if (sender == btnDelete)
            {
                // After a confirmed delete, code 98 is sent only while the service reports
                // Running; any error from that check is logged.
                if (DeleteConnection() && !Expired())
                {
                    ServiceController objService = new ServiceController();
                    try
                    {
                        objService.ServiceName = "CACallAccountWebServer";
                        if (objService.Status == ServiceControllerStatus.Running)
                        {
                            objLog.Debug("Main Screen", "Buttons_Click", "2710", "Send 98 to service.");
                            objListener.SendRequest("98");//to Window Service
                        }
                    }
                    catch (Exception ex)
                    {
                        objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                    InitializeList();
                    SetBtnStatus();
                    objLog.Debug("Main Screen", "Buttons_Click", "1928", "Deleted connection.");
                }
            }
        }

        /// <summary>
        /// Same restore steps as a left click on the tray icon.
        /// </summary>
        private void toolStripMenuItemRestore_Click(object sender, EventArgs e)
        {
            this.Show();
            TopMost = true;
            this.Focus();
            TopMost = false;
            objSettings.GetDisplayRadioButtonTaskbarChecked();
            if (objSettings.displayRadioButtonTaskbarChecked)
            {
                this.ShowInTaskbar = true;
            }
            WindowState = FormWindowState.Normal;
            for (int i = 0; i < 9; i++)
            {
                dgvMain.Rows[i].Height = 22;
            }
        }

        /// <summary>
        /// Exit from the tray menu: with realClose set, the closing handlers end the program.
        /// </summary>
        private void toolStripMenuItemExit_Click(object sender, EventArgs e)
        {
            realClose = true;
            Close();
        }

        /// <summary>
        /// Fills column 0 from the row's hidden valid value: 0 shows the cross, any other value the
        /// tick. Any error, such as a missing valid value, is logged.
        /// </summary>
        private void dgvMain_CellFormatting(Object sender, DataGridViewCellFormattingEventArgs e)
        {
            try
            {
                if (e.ColumnIndex == 0)
                {
                    if (dgvMain.Rows[e.RowIndex].Cells["Valid"].Value.ToString() == "0")
                    {
                        Bitmap bmp = icoCross;
                        e.Value = bmp;
                    }
                    else
                    {
                        Bitmap bmp1 = icoTick;
                        e.Value = bmp1;
                    }

                }
            }
            catch (Exception objEx)
            {
                objLog.Error(objEx.Source, objEx.StackTrace, objEx.Message);
            }
        }

        /// <summary>
        /// Clicking the read-only link opens the localhost web client in the default browser; shell
        /// errors are logged.
        /// </summary>
        private void txtLink_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://localhost:10008/DEFAULT.ASPX");
            }
            catch (Win32Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
            catch (ObjectDisposedException ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
            catch (ArgumentException ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
            catch (InvalidOperationException ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        /// <summary>
        /// Tab, or the second key value, moves the current cell to column 0 of the selected row.
        /// LButton (1) | Back (8) is 9, the Tab code, so the second value equals Shift+Tab.
        /// </summary>
        private void dgvMain_KeyUp(Object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Tab || e.KeyCode == (Keys)(Keys.LButton | Keys.Back | Keys.Shift))
            {
                for (int i = 0; i < dgvMain.Rows.Count; i++)
                {
                    if (dgvMain.Rows[i].Selected)
                    {
                        dgvMain.CurrentCell = dgvMain.Rows[i].Cells[0];
                    }
                }
            }
            // Arrow and Enter releases update the buttons and restart the refresh that
            // dgvMain_KeyDown paused.
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Enter)
            {
                SetBtnStatus();
                objRefresh.Start();
            }
        }

        /// <summary>
        /// A completed click updates the buttons and restarts the refresh that dgvMain_MouseDown
        /// paused.
        /// </summary>
        private void dgvMain_MouseClick(Object sender, MouseEventArgs e)
        {
            SetBtnStatus();
            objRefresh.Start();
        }

        #endregion

        #region Interface
        /// <summary>
        /// Gives other forms access to this form's ShowInTaskbar.
        /// </summary>
        public bool Taskbar
        {
            get { return ShowInTaskbar; }
            set
            {
                ShowInTaskbar = value;
            }
        }

        /// <summary>
        /// Gives other forms access to whether the tray icon is shown.
        /// </summary>
        public bool Tray
        {
            get { return nicoSystemTray.Visible; }
            set
            {
                nicoSystemTray.Visible = value;
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Before an explicit exit, disposal leaves the form alive and only minimises and hides it.
        /// The components and the base form are disposed only once realClose is set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (realClose == false)
            {
                this.WindowState = FormWindowState.Minimized;
                this.ShowInTaskbar = false;
                this.Visible = false;
            }
            else
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CasMainFm));
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.dgvMain = new System.Windows.Forms.DataGridView();
            this.columnConnected = new System.Windows.Forms.DataGridViewImageColumn();
            this.nicoSystemTray = new System.Windows.Forms.NotifyIcon(this.components);
            this.ctxtmstrpMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemRestore = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.lblCopyRight = new System.Windows.Forms.Label();
            this.pboxGear = new System.Windows.Forms.PictureBox();
            this.button1 = new System.Windows.Forms.Button();
            this.lblURL = new System.Windows.Forms.Label();
            this.txtLink = new System.Windows.Forms.TextBox();
            this.btnModify = new System.Windows.Forms.Button();
            this.pboxLAN2 = new System.Windows.Forms.PictureBox();
            this.pboxLAN1 = new System.Windows.Forms.PictureBox();
            this.pboxRS = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblAutoSize = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.toolStrpMainMenu = new CallAccountingSystem.ToolStrpMain();
            this.toolstrpBtnOptions = new System.Windows.Forms.ToolStripButton();
            this.toolstrpBtnExit = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMain)).BeginInit();
            this.ctxtmstrpMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pboxGear)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pboxLAN2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pboxLAN1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pboxRS)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.toolStrpMainMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnAdd
            // 
            this.btnAdd.AutoSize = true;
            this.btnAdd.BackColor = System.Drawing.SystemColors.Control;
            this.btnAdd.Location = new System.Drawing.Point(3, 3);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(74, 23);
            this.btnAdd.TabIndex = 1;
            this.btnAdd.Text = "Add (&A)";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.Buttons_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.AutoSize = true;
            this.btnDelete.BackColor = System.Drawing.SystemColors.Control;
            this.btnDelete.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnDelete.Location = new System.Drawing.Point(162, 3);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(75, 23);
            this.btnDelete.TabIndex = 3;
            this.btnDelete.Text = "Delete (&D)";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.Buttons_Click);
            // 
            // dgvMain
            // 
            this.dgvMain.AllowUserToAddRows = false;
            this.dgvMain.AllowUserToDeleteRows = false;
            this.dgvMain.AllowUserToResizeColumns = false;
            this.dgvMain.AllowUserToResizeRows = false;
            this.dgvMain.BackgroundColor = System.Drawing.Color.White;
            this.dgvMain.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.AliceBlue;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvMain.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvMain.ColumnHeadersHeight = 30;
            this.dgvMain.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgvMain.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnConnected});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvMain.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvMain.EnableHeadersVisualStyles = false;
            this.dgvMain.GridColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.dgvMain.Location = new System.Drawing.Point(16, 361);
            this.dgvMain.MultiSelect = false;
            this.dgvMain.Name = "dgvMain";
            this.dgvMain.ReadOnly = true;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvMain.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dgvMain.RowHeadersVisible = false;
            this.dgvMain.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.dgvMain.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.dgvMain.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvMain.ShowCellToolTips = false;
            this.dgvMain.Size = new System.Drawing.Size(562, 120);
            this.dgvMain.StandardTab = true;
            this.dgvMain.TabIndex = 1;
            // 
            // columnConnected
            // 
            this.columnConnected.HeaderText = "Connected";
            this.columnConnected.Name = "columnConnected";
            this.columnConnected.ReadOnly = true;
            this.columnConnected.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.columnConnected.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.columnConnected.Width = 84;
            // 
            // nicoSystemTray
            // 
            this.nicoSystemTray.ContextMenuStrip = this.ctxtmstrpMenu;
            this.nicoSystemTray.Icon = ((System.Drawing.Icon)(resources.GetObject("nicoSystemTray.Icon")));
            this.nicoSystemTray.Text = "Call Accounting - Web Server";
            // 
            // ctxtmstrpMenu
            // 
            this.ctxtmstrpMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemRestore,
            this.toolStripMenuItemExit});
            this.ctxtmstrpMenu.Name = "contextMenuStrip1";
            this.ctxtmstrpMenu.Size = new System.Drawing.Size(113, 48);
            // 
            // toolStripMenuItemRestore
            // 
            this.toolStripMenuItemRestore.Name = "toolStripMenuItemRestore";
            this.toolStripMenuItemRestore.Size = new System.Drawing.Size(112, 22);
            this.toolStripMenuItemRestore.Text = "Restore";
            this.toolStripMenuItemRestore.Click += new System.EventHandler(this.toolStripMenuItemRestore_Click);
            // 
            // toolStripMenuItemExit
            // 
            this.toolStripMenuItemExit.Name = "toolStripMenuItemExit";
            this.toolStripMenuItemExit.Size = new System.Drawing.Size(112, 22);
            this.toolStripMenuItemExit.Text = "Exit";
            this.toolStripMenuItemExit.Click += new System.EventHandler(this.toolStripMenuItemExit_Click);
            // 
            // lblCopyRight
            // 
            this.lblCopyRight.BackColor = System.Drawing.Color.CornflowerBlue;
            this.lblCopyRight.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCopyRight.ForeColor = System.Drawing.Color.White;
            this.lblCopyRight.Location = new System.Drawing.Point(0, 637);
            this.lblCopyRight.Name = "lblCopyRight";
            this.lblCopyRight.Size = new System.Drawing.Size(595, 23);
            this.lblCopyRight.TabIndex = 16;
            this.lblCopyRight.Text = "© Lorvolin System Networks Co., Ltd. 2008";
            this.lblCopyRight.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pboxGear
            // 
            this.pboxGear.BackColor = System.Drawing.Color.Transparent;
            this.pboxGear.Location = new System.Drawing.Point(322, 244);
            this.pboxGear.Name = "pboxGear";
            this.pboxGear.Size = new System.Drawing.Size(45, 34);
            this.pboxGear.TabIndex = 18;
            this.pboxGear.TabStop = false;
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.Transparent;
            this.button1.Location = new System.Drawing.Point(346, 2);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(249, 23);
            this.button1.TabIndex = 0;
            this.button1.TabStop = false;
            this.button1.Text = "refresh dgv";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Visible = false;
            // 
            // lblURL
            // 
            this.lblURL.AutoSize = true;
            this.lblURL.BackColor = System.Drawing.Color.White;
            this.lblURL.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblURL.Location = new System.Drawing.Point(13, 595);
            this.lblURL.Name = "lblURL";
            this.lblURL.Size = new System.Drawing.Size(128, 13);
            this.lblURL.TabIndex = 22;
            this.lblURL.Text = "URL For Web Client :";
            // 
            // txtLink
            // 
            this.txtLink.BackColor = System.Drawing.Color.White;
            this.txtLink.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtLink.Cursor = System.Windows.Forms.Cursors.Hand;
            this.txtLink.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtLink.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.txtLink.Location = new System.Drawing.Point(16, 611);
            this.txtLink.Multiline = true;
            this.txtLink.Name = "txtLink";
            this.txtLink.ReadOnly = true;
            this.txtLink.Size = new System.Drawing.Size(39, 20);
            this.txtLink.TabIndex = 3;
            this.txtLink.Text = "http://localhost:10008/DEFAULT.ASPX";
            // 
            // btnModify
            // 
            this.btnModify.AutoSize = true;
            this.btnModify.BackColor = System.Drawing.SystemColors.Control;
            this.btnModify.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnModify.Location = new System.Drawing.Point(83, 3);
            this.btnModify.Name = "btnModify";
            this.btnModify.Size = new System.Drawing.Size(73, 23);
            this.btnModify.TabIndex = 2;
            this.btnModify.Text = "Modify (&M)";
            this.btnModify.UseVisualStyleBackColor = true;
            this.btnModify.Click += new System.EventHandler(this.Buttons_Click);
            // 
            // pboxLAN2
            // 
            this.pboxLAN2.BackColor = System.Drawing.Color.Transparent;
            this.pboxLAN2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pboxLAN2.Image = global::CACallAccountingSystem.Properties.Resources.ball_good;
            this.pboxLAN2.Location = new System.Drawing.Point(486, 278);
            this.pboxLAN2.Name = "pboxLAN2";
            this.pboxLAN2.Size = new System.Drawing.Size(18, 18);
            this.pboxLAN2.TabIndex = 19;
            this.pboxLAN2.TabStop = false;
            this.pboxLAN2.Visible = false;
            // 
            // pboxLAN1
            // 
            this.pboxLAN1.BackColor = System.Drawing.Color.Transparent;
            this.pboxLAN1.Image = ((System.Drawing.Image)(resources.GetObject("pboxLAN1.Image")));
            this.pboxLAN1.Location = new System.Drawing.Point(184, 155);
            this.pboxLAN1.Name = "pboxLAN1";
            this.pboxLAN1.Size = new System.Drawing.Size(18, 18);
            this.pboxLAN1.TabIndex = 35;
            this.pboxLAN1.TabStop = false;
            this.pboxLAN1.Visible = false;
            // 
            // pboxRS
            // 
            this.pboxRS.BackColor = System.Drawing.Color.Transparent;
            this.pboxRS.Image = global::CACallAccountingSystem.Properties.Resources.ball_good;
            this.pboxRS.Location = new System.Drawing.Point(236, 281);
            this.pboxRS.Name = "pboxRS";
            this.pboxRS.Size = new System.Drawing.Size(18, 18);
            this.pboxRS.TabIndex = 36;
            this.pboxRS.TabStop = false;
            this.pboxRS.Visible = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.White;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.btnAdd, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnModify, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnDelete, 2, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(343, 600);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(242, 34);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // lblAutoSize
            // 
            this.lblAutoSize.AutoSize = true;
            this.lblAutoSize.Location = new System.Drawing.Point(14, 624);
            this.lblAutoSize.Name = "lblAutoSize";
            this.lblAutoSize.Size = new System.Drawing.Size(198, 13);
            this.lblAutoSize.TabIndex = 39;
            this.lblAutoSize.Text = "http://localhost:10008/DEFAULT.ASPX";
            this.lblAutoSize.Visible = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(17, 144);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(562, 208);
            this.pictureBox1.TabIndex = 40;
            this.pictureBox1.TabStop = false;
            // 
            // toolStrpMainMenu
            // 
            this.toolStrpMainMenu.AutoSize = false;
            this.toolStrpMainMenu.BackColor = System.Drawing.Color.Transparent;
            this.toolStrpMainMenu.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrpMainMenu.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrpMainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolstrpBtnOptions,
            this.toolstrpBtnExit});
            this.toolStrpMainMenu.Location = new System.Drawing.Point(0, 67);
            this.toolStrpMainMenu.Name = "toolStrpMainMenu";
            this.toolStrpMainMenu.Size = new System.Drawing.Size(595, 52);
            this.toolStrpMainMenu.TabIndex = 4;
            this.toolStrpMainMenu.TabStop = true;
            this.toolStrpMainMenu.Text = "toolStrpMain1";
            // 
            // toolstrpBtnOptions
            // 
            this.toolstrpBtnOptions.AutoSize = false;
            this.toolstrpBtnOptions.AutoToolTip = false;
            this.toolstrpBtnOptions.Image = ((System.Drawing.Image)(resources.GetObject("toolstrpBtnOptions.Image")));
            this.toolstrpBtnOptions.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolstrpBtnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolstrpBtnOptions.Name = "toolstrpBtnOptions";
            this.toolstrpBtnOptions.Size = new System.Drawing.Size(65, 49);
            this.toolstrpBtnOptions.Text = "Options";
            this.toolstrpBtnOptions.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.toolstrpBtnOptions.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolstrpBtnOptions.Click += new System.EventHandler(this.toolStripBtn_Click);
            // 
            // toolstrpBtnExit
            // 
            this.toolstrpBtnExit.AutoSize = false;
            this.toolstrpBtnExit.AutoToolTip = false;
            this.toolstrpBtnExit.Image = ((System.Drawing.Image)(resources.GetObject("toolstrpBtnExit.Image")));
            this.toolstrpBtnExit.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolstrpBtnExit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolstrpBtnExit.Name = "toolstrpBtnExit";
            this.toolstrpBtnExit.Size = new System.Drawing.Size(65, 49);
            this.toolstrpBtnExit.Text = "Exit";
            this.toolstrpBtnExit.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.toolstrpBtnExit.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolstrpBtnExit.Click += new System.EventHandler(this.toolStripBtn_Click);
            // 
            // CasMainFm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(594, 658);
            this.Controls.Add(this.toolStrpMainMenu);
            this.Controls.Add(this.pboxLAN1);
            this.Controls.Add(this.lblURL);
            this.Controls.Add(this.pboxRS);
            this.Controls.Add(this.txtLink);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.pboxGear);
            this.Controls.Add(this.pboxLAN2);
            this.Controls.Add(this.dgvMain);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblCopyRight);
            this.Controls.Add(this.lblAutoSize);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CasMainFm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Call Accounting - Web Server";
            ((System.ComponentModel.ISupportInitialize)(this.dgvMain)).EndInit();
            this.ctxtmstrpMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pboxGear)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pboxLAN2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pboxLAN1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pboxRS)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.toolStrpMainMenu.ResumeLayout(false);
            this.toolStrpMainMenu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
