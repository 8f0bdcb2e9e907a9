using System;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CallAccountingSystem
{
    /// <summary>
    /// Options dialog. A tree on the left picks the page: display, language, emergency call,
    /// wake-up call, SMDR and CSV auto-save. OK writes the Settings row and returns OK, or Retry
    /// when the display language changed so that the main form builds the dialog again in the new
    /// language on the page given back in SelectedNode. Cancel writes nothing.
    /// </summary>
    public class CasOptionsFm : System.Windows.Forms.Form
    {
        #region Variable Declaration

        /// <summary>
        /// The page the dialog shows; read by the main form after Retry to reopen on the same page.
        /// </summary>
        public int SelectedNode;

        Log objLog = new Log(ConstantValue.INIPath);
        Settings objSettings = new Settings();
        Multilingual objMultilingual = new Multilingual();
        ClientListener objListener;

        // Values as loaded, to tell what the user changed.
        int languageID, languagePreOrAdd, dateFormat;
        string languageFile, emergencyNo;

        private TreeView tvOptions;
        private Panel[] pages = new Panel[6];
        private Button btnOK, btnCancel;
        private RadioButton rbTray, rbTaskbar, rbPreInstalled, rbAdded;
        private ComboBox cboLanguage, cboDateFormat, cboFrequency, cboDayOfWeek, cboDayOfMonth, cboTime;
        private TextBox txtLanguageFile, txtEmergencyNo, txtAutoSavePath;
        private CheckBox chkAutoSave;
        private AlertPage emergency, wakeUp;

        /// <summary>
        /// The controls of one alert page; the emergency and wake-up pages have the same set.
        /// </summary>
        private class AlertPage
        {
            public Button btnFontColour, btnBGColour;
            public CheckBox chkBlink;
            public TextBox txtSound, txtInterval, txtRepeat, txtDuration, txtSoundDuration;
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor. Builds the pages, fills them from the database and opens the dialog on
        /// page selectedTabIndex; listener is the main form's connection to the service.
        /// </summary>
        public CasOptionsFm(int selectedTabIndex, ClientListener listener)
        {
            objListener = listener;
            InitializeComponent();
            LoadSettings();
            SelectedNode = selectedTabIndex;
            tvOptions.SelectedNode = tvOptions.Nodes[selectedTabIndex];
            objLog.Debug("Options", "Constructor", "60", "Options dialog opened on page " + selectedTabIndex + ".");
        }
        #endregion

        #region Layout
        /// <summary>
        /// Builds the dialog: the tree of pages, one panel per page with its controls, OK and
        /// Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = objMultilingual.GetText("Options", "Options");
            this.ClientSize = new Size(600, 400);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;

            tvOptions = new TreeView();
            tvOptions.Name = "tvOptions";
            tvOptions.Location = new Point(10, 10);
            tvOptions.Size = new Size(150, 340);
            tvOptions.HideSelection = false;
            string[] nodes = { "Display", "Language", "Emergency Call", "Wake-Up Call", "SMDR", "CSV Auto-Save" };
            for (int i = 0; i < nodes.Length; i++)
            {
                tvOptions.Nodes.Add(objMultilingual.GetText(nodes[i], nodes[i]));
                pages[i] = new Panel();
                pages[i].Location = new Point(170, 10);
                pages[i].Size = new Size(420, 340);
                pages[i].Visible = false;
                this.Controls.Add(pages[i]);
            }
            tvOptions.AfterSelect += new TreeViewEventHandler(tvOptions_AfterSelect);
            this.Controls.Add(tvOptions);

            // Display
            rbTray = Add<RadioButton>(pages[0], "rbTray", "Display in system tray", 10, 10, 0);
            rbTaskbar = Add<RadioButton>(pages[0], "rbTaskbar", "Display in taskbar", 10, 40, 0);

            // Language
            rbPreInstalled = Add<RadioButton>(pages[1], "rbPreInstalled", "Pre-installed language", 10, 10, 0);
            cboLanguage = Add<ComboBox>(pages[1], "cboLanguage", "", 30, 38, 200);
            rbAdded = Add<RadioButton>(pages[1], "rbAdded", "Added language file", 10, 80, 0);
            txtLanguageFile = Add<TextBox>(pages[1], "txtLanguageFile", "", 30, 108, 280);

            // Emergency call and wake-up call
            Add<Label>(pages[2], "", "Emergency numbers (separate with commas)", 10, 10, 0);
            txtEmergencyNo = Add<TextBox>(pages[2], "txtEmergencyNo", "", 10, 30, 400);
            emergency = AddAlertPage(pages[2], "emergency", 70);
            wakeUp = AddAlertPage(pages[3], "wakeUp", 10);

            // SMDR
            Add<Label>(pages[4], "", "SMDR date format", 10, 13, 0);
            cboDateFormat = Add<ComboBox>(pages[4], "cboDateFormat", "", 180, 10, 150);
            cboDateFormat.Items.AddRange(new object[] { "MM/DD/YY", "DD/MM/YY", "YY/MM/DD", "YY/DD/MM" });

            // CSV auto-save
            chkAutoSave = Add<CheckBox>(pages[5], "chkAutoSave", "Auto-save SMDR to CSV", 10, 10, 0);
            Add<Label>(pages[5], "", "Folder", 10, 45, 0);
            txtAutoSavePath = Add<TextBox>(pages[5], "txtAutoSavePath", "", 10, 65, 300);
            Add<Label>(pages[5], "", "Frequency", 10, 108, 0);
            cboFrequency = Add<ComboBox>(pages[5], "cboFrequency", "", 180, 105, 150);
            cboFrequency.Items.AddRange(new object[] { objMultilingual.GetText("Daily", "Daily"), objMultilingual.GetText("Weekly", "Weekly"), objMultilingual.GetText("Monthly", "Monthly") });
            Add<Label>(pages[5], "", "Day of week", 10, 143, 0);
            cboDayOfWeek = Add<ComboBox>(pages[5], "cboDayOfWeek", "", 180, 140, 150);
            foreach (string day in new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" })
            {
                cboDayOfWeek.Items.Add(objMultilingual.GetText(day, day));
            }
            Add<Label>(pages[5], "", "Day of month", 10, 178, 0);
            cboDayOfMonth = Add<ComboBox>(pages[5], "cboDayOfMonth", "", 180, 175, 150);
            for (int day = 1; day <= 31; day++)
            {
                cboDayOfMonth.Items.Add(day.ToString());
            }
            Add<Label>(pages[5], "", "Time", 10, 213, 0);
            cboTime = Add<ComboBox>(pages[5], "cboTime", "", 180, 210, 150);
            for (int hour = 0; hour < 24; hour++)
            {
                cboTime.Items.Add(hour.ToString("00") + ":00");
            }

            btnOK = AddButton(this, "btnOK", "OK", 410, 362, new EventHandler(btnOK_Click));
            btnCancel = AddButton(this, "btnCancel", "Cancel", 505, 362, null);
            btnCancel.DialogResult = DialogResult.Cancel;
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// Adds the controls of one alert page to page from the height top down; their names start
        /// with name ("emergency" or "wakeUp").
        /// </summary>
        private AlertPage AddAlertPage(Panel page, string name, int top)
        {
            AlertPage objAlert = new AlertPage();
            Add<Label>(page, "", "Font colour", 10, top + 3, 0);
            objAlert.btnFontColour = AddButton(page, name + "FontColour", "", 180, top, new EventHandler(btnColour_Click));
            Add<Label>(page, "", "Background colour", 10, top + 33, 0);
            objAlert.btnBGColour = AddButton(page, name + "BGColour", "", 180, top + 30, new EventHandler(btnColour_Click));
            objAlert.chkBlink = Add<CheckBox>(page, name + "Blink", "Blink", 10, top + 60, 0);
            Add<Label>(page, "", "Sound file", 10, top + 93, 0);
            objAlert.txtSound = Add<TextBox>(page, name + "Sound", "", 100, top + 90, 210);
            Add<Label>(page, "", "Interval (seconds)", 10, top + 123, 0);
            objAlert.txtInterval = Add<TextBox>(page, name + "Interval", "", 180, top + 120, 80);
            Add<Label>(page, "", "Repeat (times)", 10, top + 153, 0);
            objAlert.txtRepeat = Add<TextBox>(page, name + "Repeat", "", 180, top + 150, 80);
            Add<Label>(page, "", "Ring duration (seconds)", 10, top + 183, 0);
            objAlert.txtDuration = Add<TextBox>(page, name + "Duration", "", 180, top + 180, 80);
            Add<Label>(page, "", "Sound duration (seconds)", 10, top + 213, 0);
            objAlert.txtSoundDuration = Add<TextBox>(page, name + "SoundDuration", "", 180, top + 210, 80);
            return objAlert;
        }

        /// <summary>
        /// Adds a control with its text in the display language; a width of 0 sizes it to its text.
        /// </summary>
        private T Add<T>(Control parent, string name, string text, int x, int y, int width) where T : Control, new()
        {
            T objControl = new T();
            objControl.Name = name;
            objControl.Text = objMultilingual.GetText(text, text);
            objControl.Location = new Point(x, y);
            if (width > 0)
                objControl.Width = width;
            else
                objControl.AutoSize = true;
            if (objControl is ComboBox)
                (objControl as ComboBox).DropDownStyle = ComboBoxStyle.DropDownList;
            parent.Controls.Add(objControl);
            return objControl;
        }

        /// <summary>
        /// Adds a button 85 wide; click, when given, handles its Click.
        /// </summary>
        private Button AddButton(Control parent, string name, string text, int x, int y, EventHandler click)
        {
            Button objButton = Add<Button>(parent, name, text, x, y, 85);
            if (click != null)
                objButton.Click += click;
            return objButton;
        }
        #endregion

        #region Load settings
        /// <summary>
        /// Fills the pages from the Settings row and the Languages table.
        /// </summary>
        private void LoadSettings()
        {
            objSettings.GetDisplayRadioButtonTrayChecked();
            rbTray.Checked = objSettings.displayRadioButtonTrayChecked;
            rbTaskbar.Checked = !objSettings.displayRadioButtonTrayChecked;

            objSettings.GetLanguageID();
            objSettings.GetLanguagePreOrAdd();
            languageID = objSettings.displayLanguageID;
            languagePreOrAdd = objSettings.displayLanguagePreOrAdd;
            languageFile = "";
            DataTable objTable = ReadTable("select ID, Language, filename from Languages order by ID");
            cboLanguage.DisplayMember = "Language";
            cboLanguage.ValueMember = "ID";
            if (objTable != null)
            {
                // Row 10 holds the added language file; the others are the pre-installed ones.
                foreach (DataRow objRow in objTable.Select("ID = 10"))
                {
                    languageFile = objRow["filename"].ToString();
                    objRow.Delete();
                }
                objTable.AcceptChanges();
                cboLanguage.DataSource = objTable;
                cboLanguage.SelectedValue = (long)(languagePreOrAdd == 0 ? languageID : 1);
            }
            rbPreInstalled.Checked = languagePreOrAdd == 0;
            rbAdded.Checked = languagePreOrAdd != 0;
            txtLanguageFile.Text = languageFile;

            objSettings.GetEmergencyNo();
            emergencyNo = Settings.emergencyNo;
            txtEmergencyNo.Text = emergencyNo;
            objSettings.GetEmergencyFontColour();
            objSettings.GetEmergencyBGColour();
            objSettings.GetEmergencyBlinkChecked();
            objSettings.GetEmergencySound();
            objSettings.GetEmergencySoundSettings();
            objSettings.GetEmergencySoundDuration();
            ShowAlert(emergency, objSettings.emergencyFontColour, objSettings.emergencyBGColour, objSettings.emergencyBlinkChecked, objSettings.emergencySound,
                objSettings.emergencyInterval, objSettings.emergencyRepeat, objSettings.emergencyRingDuration, objSettings.emergencySoundDuration);

            objSettings.GetWakeUpFontColour();
            objSettings.GetWakeUpBGColour();
            objSettings.GetWakeUpBlinkChecked();
            objSettings.GetWakeUpSound();
            objSettings.GetWakeUpSoundSettings();
            objSettings.GetWakeUpSoundDuration();
            ShowAlert(wakeUp, objSettings.wakeUpFontColour, objSettings.wakeUpBGColour, objSettings.wakeUpBlinkChecked, objSettings.wakeUpSound,
                objSettings.wakeUpInterval, objSettings.wakeUpRepeat, objSettings.wakeUpRingDuration, objSettings.wakeUpSoundDuration);

            objSettings.GetSMDRDateFormat();
            dateFormat = Settings.SMDRDateFormat;
            cboDateFormat.SelectedIndex = dateFormat >= 0 && dateFormat <= 3 ? dateFormat : 0;

            objSettings.GetAutoSaveChecked();
            objSettings.GetAutoSavePath();
            objSettings.GetAutoSaveFrequency();
            objSettings.GetDayOfWeek();
            objSettings.GetDayOfMonth();
            objSettings.GetSMDRAutoSaveTime();
            chkAutoSave.Checked = objSettings.autoSaveChecked;
            txtAutoSavePath.Text = objSettings.autoSavePath;
            cboFrequency.SelectedIndex = objSettings.autoSaveFreq >= 0 && objSettings.autoSaveFreq <= 2 ? objSettings.autoSaveFreq : 0;
            cboDayOfWeek.SelectedIndex = objSettings.autoSaveDayOfWeek >= 0 && objSettings.autoSaveDayOfWeek <= 6 ? objSettings.autoSaveDayOfWeek : 0;
            // Day 0 is read as the 31st by the auto-save schedule.
            cboDayOfMonth.SelectedIndex = objSettings.autoSaveDayOfMonth >= 1 && objSettings.autoSaveDayOfMonth <= 31 ? objSettings.autoSaveDayOfMonth - 1 : 30;
            cboTime.SelectedIndex = objSettings.SMDRAutoSaveTime.Hour;
        }

        /// <summary>
        /// Shows the values of one alert; the colours are ARGB values.
        /// </summary>
        private void ShowAlert(AlertPage alert, int fontColour, int bgColour, bool blink, string sound, int interval, int repeat, int duration, double soundDuration)
        {
            alert.btnFontColour.BackColor = Color.FromArgb(fontColour);
            alert.btnBGColour.BackColor = Color.FromArgb(bgColour);
            alert.chkBlink.Checked = blink;
            alert.txtSound.Text = sound;
            alert.txtInterval.Text = interval.ToString();
            alert.txtRepeat.Text = repeat.ToString();
            alert.txtDuration.Text = duration.ToString();
            alert.txtSoundDuration.Text = soundDuration.ToString();
        }

        /// <summary>
        /// Reads the result of query from the database. Returns null when the database cannot be
        /// read.
        /// </summary>
        private DataTable ReadTable(string query)
        {
            using (SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                try
                {
                    objConnection.SetPassword(ConstantValue.casPassWord);
                    objConnection.Open();
                    DataSet objDataSet = new DataSet("DS");
                    SQLiteDataAdapter objAdaptor = new SQLiteDataAdapter(query, objConnection);
                    objAdaptor.Fill(objDataSet, "Table");
                    return objDataSet.Tables["Table"];
                }
                catch (SQLiteException objSQLEx)
                {
                    objLog.Error(objSQLEx.Source, objSQLEx.StackTrace, objSQLEx.Message);
                    return null;
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Shows the page of the selected node.
        /// </summary>
        private void tvOptions_AfterSelect(object sender, TreeViewEventArgs e)
        {
            SelectedNode = e.Node.Index;
            for (int i = 0; i < pages.Length; i++)
            {
                pages[i].Visible = i == SelectedNode;
            }
        }

        /// <summary>
        /// A colour button: the colour picked becomes its background colour.
        /// </summary>
        private void btnColour_Click(object sender, EventArgs e)
        {
            using (ColorDialog objColorDialog = new ColorDialog())
            {
                objColorDialog.Color = ((Button)sender).BackColor;
                if (objColorDialog.ShowDialog(this) == DialogResult.OK)
                    ((Button)sender).BackColor = objColorDialog.Color;
            }
        }

        /// <summary>
        /// Checks every page, writes the Settings row, tells the service "50" when the date format
        /// or the emergency numbers changed, and closes with Retry when the language changed.
        /// A refused value shows its message and keeps the dialog open on its page.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            int maxValue;
            IniFile objIni = new IniFile(ConstantValue.INIPath);
            if (!int.TryParse(objIni.IniReadValue("SoundSetting", "MaxValue "), out maxValue))
                maxValue = 999;

            int[] emergencyValues = CheckAlert(emergency, 2, maxValue);
            if (emergencyValues == null)
                return;
            int[] wakeUpValues = CheckAlert(wakeUp, 3, maxValue);
            if (wakeUpValues == null)
                return;

            // The language: a pre-installed row, or row 10 with the added file copied into the
            // Language folder, where Multilingual looks for it.
            int newLanguageID = 10, newPreOrAdd = 1;
            string newLanguageFile = languageFile;
            if (rbPreInstalled.Checked)
            {
                newLanguageID = Convert.ToInt32(cboLanguage.SelectedValue);
                newPreOrAdd = 0;
            }
            else if (txtLanguageFile.Text != languageFile)
            {
                Multilingual.wrongXML = !File.Exists(txtLanguageFile.Text) || !objMultilingual.CheckText(txtLanguageFile.Text);
                if (Multilingual.wrongXML)
                {
                    Refuse(1, txtLanguageFile, "The language resource file is missing or corrupted.");
                    return;
                }
                newLanguageFile = Path.GetFileName(txtLanguageFile.Text);
                string languagePath = Path.Combine(ConstantValue.startupPath, "Language");
                Directory.CreateDirectory(languagePath);
                if (Path.GetFullPath(txtLanguageFile.Text) != Path.Combine(languagePath, newLanguageFile))
                    File.Copy(txtLanguageFile.Text, Path.Combine(languagePath, newLanguageFile), true);
            }
            else if (languageFile == "")
            {
                Refuse(1, txtLanguageFile, "The language resource file is missing or corrupted.");
                return;
            }
            bool languageChanged = newLanguageID != languageID || newPreOrAdd != languagePreOrAdd || newLanguageFile != languageFile;

            string query = "update settings set Display_Minimize = @displayMinimize, Display_Languages = @languageID, Display_Pre_Add = @preOrAdd, " +
                "Emergency_No = @emergencyNo, Emergency_FontColour = @emergencyFontColour, Emergency_BGColour = @emergencyBGColour, " +
                "Emergency_BlinkChecked = @emergencyBlink, Emergency_Sound = @emergencySound, Emergency_Interval = @emergencyInterval, " +
                "Emergency_Repeat = @emergencyRepeat, Emergency_Duration = @emergencyDuration, EmergencySoundDuration = @emergencySoundDuration, " +
                "WakeUp_FontColour = @wakeUpFontColour, WakeUp_BGColour = @wakeUpBGColour, WakeUp_BlinkChecked = @wakeUpBlink, " +
                "WakeUp_Sound = @wakeUpSound, WakeUp_Interval = @wakeUpInterval, WakeUp_Repeat = @wakeUpRepeat, WakeUp_Duration = @wakeUpDuration, " +
                "WakeUpSoundDuration = @wakeUpSoundDuration, DateFormat = @dateFormat, AutoSave_Checked = @autoSaveChecked, " +
                "AutoSave_Path = @autoSavePath, AutoSave_Frequency = @autoSaveFrequency, AutoSave_DayOfWeek = @dayOfWeek, " +
                "AutoSave_DayOfMonth = @dayOfMonth, AutoSave_Time = @autoSaveTime, AutoSave_DateTime = @autoSaveDateTime";
            using (SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                try
                {
                    objConnection.SetPassword(ConstantValue.casPassWord);
                    objConnection.Open();
                    using (SQLiteTransaction Transact = objConnection.BeginTransaction())
                    {
                        SQLiteCommand objCommand = new SQLiteCommand(query, objConnection);
                        objCommand.Parameters.AddWithValue("@displayMinimize", rbTray.Checked ? 1 : 0);
                        objCommand.Parameters.AddWithValue("@languageID", newLanguageID);
                        objCommand.Parameters.AddWithValue("@preOrAdd", newPreOrAdd);
                        objCommand.Parameters.AddWithValue("@emergencyNo", txtEmergencyNo.Text.Trim());
                        AddAlertParameters(objCommand, "@emergency", emergency, emergencyValues);
                        AddAlertParameters(objCommand, "@wakeUp", wakeUp, wakeUpValues);
                        objCommand.Parameters.AddWithValue("@dateFormat", cboDateFormat.SelectedIndex);
                        objCommand.Parameters.AddWithValue("@autoSaveChecked", chkAutoSave.Checked ? 1 : 0);
                        objCommand.Parameters.AddWithValue("@autoSavePath", txtAutoSavePath.Text);
                        objCommand.Parameters.AddWithValue("@autoSaveFrequency", cboFrequency.SelectedIndex);
                        objCommand.Parameters.AddWithValue("@dayOfWeek", cboDayOfWeek.SelectedIndex);
                        objCommand.Parameters.AddWithValue("@dayOfMonth", cboDayOfMonth.SelectedIndex + 1);
                        objCommand.Parameters.AddWithValue("@autoSaveTime", cboTime.Text);
                        // Already due, so the main form's auto-save timer works out the first save
                        // time from the new schedule on its next tick; half a minute back keeps
                        // that tick out of the few seconds in which it would save at once.
                        objCommand.Parameters.AddWithValue("@autoSaveDateTime", DateTime.Now.AddSeconds(-30).ToString());
                        objCommand.ExecuteNonQuery();

                        objCommand = new SQLiteCommand("update languages set filename = @filename where ID = 10", objConnection);
                        objCommand.Parameters.AddWithValue("@filename", newLanguageFile);
                        objCommand.ExecuteNonQuery();
                        Transact.Commit();
                    }
                }
                catch (SQLiteException objSQLEx)
                {
                    objLog.Error(objSQLEx.Source, objSQLEx.StackTrace, objSQLEx.Message);
                    objLog.Debug("Options", "btnOK_Click", "440", "Fail to write database.");
                    MessageBox.Show(objMultilingual.GetText("Fail to write database. The database maybe used by other processes, please try again later.",
                        "Fail to write database. The database maybe used by other processes, please try again later."),
                        objMultilingual.GetText("Database Connection Fail", "Database Connection Fail"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            objLog.Debug("Options", "btnOK_Click", "448", "Options saved.");

            // The service keeps the date format and the emergency numbers in memory.
            if (cboDateFormat.SelectedIndex != dateFormat || txtEmergencyNo.Text.Trim() != emergencyNo)
            {
                objListener.SendRequest("50");
            }

            if (languageChanged)
            {
                objLog.Debug("Options", "btnOK_Click", "458", "Display language changed, the dialog is built again.");
                this.DialogResult = DialogResult.Retry;
            }
            else
                this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Reads interval, repeat, ring duration and sound duration of one alert page, each from 0
        /// to the INI [SoundSetting] maximum. Returns null after refusing a value.
        /// </summary>
        private int[] CheckAlert(AlertPage alert, int page, int maxValue)
        {
            TextBox[] boxes = { alert.txtInterval, alert.txtRepeat, alert.txtDuration };
            int[] values = new int[3];
            for (int i = 0; i < boxes.Length; i++)
            {
                if (!int.TryParse(boxes[i].Text, out values[i]) || values[i] < 0 || values[i] > maxValue)
                {
                    Refuse(page, boxes[i], "Please enter a whole number from 0 to " + maxValue + ".");
                    return null;
                }
            }
            double soundDuration;
            if (!double.TryParse(alert.txtSoundDuration.Text, out soundDuration) || soundDuration < 0 || soundDuration > maxValue)
            {
                Refuse(page, alert.txtSoundDuration, "Please enter a number from 0 to " + maxValue + ".");
                return null;
            }
            return values;
        }

        /// <summary>
        /// Adds the values of one alert page to the Settings update, its parameter names starting
        /// with prefix; values are those CheckAlert returned.
        /// </summary>
        private void AddAlertParameters(SQLiteCommand objCommand, string prefix, AlertPage alert, int[] values)
        {
            objCommand.Parameters.AddWithValue(prefix + "FontColour", alert.btnFontColour.BackColor.ToArgb());
            objCommand.Parameters.AddWithValue(prefix + "BGColour", alert.btnBGColour.BackColor.ToArgb());
            objCommand.Parameters.AddWithValue(prefix + "Blink", alert.chkBlink.Checked ? 1 : 0);
            objCommand.Parameters.AddWithValue(prefix + "Sound", alert.txtSound.Text);
            objCommand.Parameters.AddWithValue(prefix + "Interval", values[0]);
            objCommand.Parameters.AddWithValue(prefix + "Repeat", values[1]);
            objCommand.Parameters.AddWithValue(prefix + "Duration", values[2]);
            objCommand.Parameters.AddWithValue(prefix + "SoundDuration", double.Parse(alert.txtSoundDuration.Text));
        }

        /// <summary>
        /// Refuses a value: shows page with control focused and the message in the display
        /// language.
        /// </summary>
        private void Refuse(int page, Control control, string message)
        {
            objLog.Debug("Options", "Refuse", "500", "Refused: " + message);
            tvOptions.SelectedNode = tvOptions.Nodes[page];
            control.Focus();
            MessageBox.Show(objMultilingual.GetText(message, message), objMultilingual.GetText("Options", "Options"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        #endregion
    }
}
