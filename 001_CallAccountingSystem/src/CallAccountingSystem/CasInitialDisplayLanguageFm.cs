using System;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Windows.Forms;

namespace CallAccountingSystem
{
    /// <summary>
    /// First-run dialog: the user picks the display language among the pre-installed ones. The
    /// texts of the dialog follow the choice. OK stores it in Settings (Display_Languages, which
    /// is then no longer the first-run value 100); Cancel leaves Settings as it is.
    /// </summary>
    public class CasInitialDisplayLanguageFm : System.Windows.Forms.Form
    {
        private Label lblSelect;
        private ComboBox cboLanguage;
        private Button btnOK;
        private Button btnCancel;

        Log objLog = new Log(ConstantValue.INIPath);

        public CasInitialDisplayLanguageFm()
        {
            InitializeComponent();
            objLog.Debug("Initial Display Language", "Constructor", "27", "Initializing display language screen");

            // Row 10 is the slot of a language added from the options screen, not a pre-installed
            // one.
            DataTable objTable = new DataTable("Languages");
            using (SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                try
                {
                    objConnection.SetPassword(ConstantValue.casPassWord);
                    objConnection.Open();
                    SQLiteDataAdapter objAdaptor = new SQLiteDataAdapter("Select ID, Language from Languages where ID <> 10 order by ID", objConnection);
                    objAdaptor.Fill(objTable);
                }
                catch (SQLiteException objSQLException)
                {
                    objLog.Error(objSQLException.Source, objSQLException.StackTrace, objSQLException.Message);
                }
            }
            cboLanguage.DisplayMember = "Language";
            cboLanguage.ValueMember = "ID";
            cboLanguage.DataSource = objTable;
            cboLanguage.SelectedIndexChanged += new EventHandler(cboLanguage_SelectedIndexChanged);
            SetLanguage();
        }

        /// <summary>
        /// Shows the dialog's texts in the selected language.
        /// </summary>
        private void SetLanguage()
        {
            Multilingual objMultilingual = cboLanguage.SelectedValue == null ? new Multilingual()
                : new Multilingual(Convert.ToInt32(cboLanguage.SelectedValue));
            this.Text = objMultilingual.GetText("Call Accounting - Web Server", "Call Accounting - Web Server");
            lblSelect.Text = objMultilingual.GetText("Please select the display language.", "Please select the display language.");
            btnOK.Text = objMultilingual.GetText("OK", "OK");
            btnCancel.Text = objMultilingual.GetText("Cancel", "Cancel");
        }

        private void cboLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetLanguage();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            using (SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                try
                {
                    objConnection.SetPassword(ConstantValue.casPassWord);
                    objConnection.Open();
                    SQLiteCommand objCom = new SQLiteCommand("update settings set Display_Languages = @id, Display_Pre_Add = 0", objConnection);
                    objCom.Parameters.AddWithValue("@id", Convert.ToInt32(cboLanguage.SelectedValue));
                    objCom.ExecuteNonQuery();
                    objLog.Debug("Initial Display Language", "btnOK_Click", "75", "Display language set to " + cboLanguage.Text);
                    this.DialogResult = DialogResult.OK;
                }
                catch (SQLiteException objSQLEx)
                {
                    objLog.Error(objSQLEx.Source, objSQLEx.StackTrace, objSQLEx.Message);
                    Multilingual objMultilingual = new Multilingual();
                    MessageBox.Show(objMultilingual.GetText("Fail to write database. The database maybe used by other processes, please try again later.",
                        "Fail to write database. The database maybe used by other processes, please try again later."),
                        objMultilingual.GetText("Database Connection Fail", "Database Connection Fail"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void InitializeComponent()
        {
            this.lblSelect = new System.Windows.Forms.Label();
            this.cboLanguage = new System.Windows.Forms.ComboBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblSelect
            // 
            this.lblSelect.AutoSize = true;
            this.lblSelect.Location = new System.Drawing.Point(12, 15);
            this.lblSelect.Name = "lblSelect";
            this.lblSelect.Text = "Please select the display language.";
            // 
            // cboLanguage
            // 
            this.cboLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboLanguage.Location = new System.Drawing.Point(15, 40);
            this.cboLanguage.Name = "cboLanguage";
            this.cboLanguage.Size = new System.Drawing.Size(250, 21);
            this.cboLanguage.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(109, 78);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(190, 78);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            // 
            // CasInitialDisplayLanguageFm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(280, 113);
            this.Controls.Add(this.lblSelect);
            this.Controls.Add(this.cboLanguage);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CasInitialDisplayLanguageFm";
            this.ShowInTaskbar = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Call Accounting - Web Server";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
