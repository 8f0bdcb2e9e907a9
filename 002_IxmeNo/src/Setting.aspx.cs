/*
 * Lets a user view and change display settings: rows per page, kept per user and in the session,
 * plus a currency text and a decimal-places choice stored in a SQLite settings table. On the first
 * request Page_Load translates labels and buttons, wires client script handlers and fills the form
 * through InitDataFromDB. Apply and OK both validate rows per page with CheckOtherSettings, then
 * write both tables in one transaction through SaveOtherSettings. The numeric status that comes
 * back drives ShowErrorMessage or, for OK, the redirect back to Options.aspx. A hidden saveFlag
 * field tracks unsaved edits between browser and server.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using FenroMex.Logger;
using System.Data.SQLite;


namespace IxmeNo
{
	/// <summary>
	/// Code-behind for the settings page; its protected control fields are bound by name to
	/// controls in the markup.
	/// </summary>
	public class Setting : GeneralPage
	{
		/// <summary>
		/// Returned by GetPath and used as the redirect target when OnError catches a request
		/// validation failure.
		/// </summary>
		public const string Path = "~/module/Setting/Setting.aspx";
	    /// <summary>
	    /// Static, so one lock object is shared by every request to this page in the process;
	    /// SaveOtherSettings holds it for its whole database write, so two saves from this page
	    /// never overlap here.
	    /// </summary>
	    private static readonly object databaseLock = new object();

		/// <summary>
		/// Holds "0" when nothing is pending; set on first load and after a successful Apply, and
		/// changed by client script when the user edits.
		/// </summary>
		protected HiddenField saveFlag;
		protected Label lbl_settings_no1;
		protected Label lbl_settings_rowsperpage;
		protected TextBox tbx_rowsperpage;
		protected Label lbl_settings_no2;
		protected Label lbl_settings_title;
		protected Label lbl_settings_currency;
		protected TextBox tbx_currency;
		protected Label lbl_settings_decimal;
		protected DropDownList ddl_decimal;
		protected Button btn_settings_ok;
		protected Button btn_settings_cancel;
		protected Button btn_settings_apply;

		#region Control Event Handlers
		protected void Page_Load(object sender, EventArgs e)
		{
			logger.Debug(DEBUGLOG.OPTIONS, "Ln 32", "Page_Load: Start");

            // Setup runs once; on postbacks the controls keep their values from view state, and
            // reloading from the database would overwrite the user's edits.
            if (!IsPostBack)
            {
                saveFlag.Value = "0";

                // for the master page	
                ContentPlaceHolder masterPageContentPlaceHolder = null;

                // Without the "content" placeholder there is nothing to translate, so the rest of
                // setup is skipped, including the data load.
                if (this.Page.Master.FindControl("content") != null)
                {
                    masterPageContentPlaceHolder = (ContentPlaceHolder)this.Page.Master.FindControl("content");
                }
                else
                {
                    logger.Debug(DEBUGLOG.OPTIONS, "Ln 44", "Master page null");
                    return;
                }

                // initialize the language for labels and buttons
                SetLanguage(masterPageContentPlaceHolder.Controls);

                // attach attributes
                tbx_rowsperpage.Attributes["onblur"] = "ValidateText(this);";
                tbx_currency.Attributes.Add("onblur", "CheckInput(this, event);");

                string strSaveConfirmation = objMultilingual.GetText("There is non saved data. Continue?");
                // The message is placed inside a single-quoted JavaScript string literal, so an
                // apostrophe in a translation is escaped to keep the script valid.
                strSaveConfirmation = strSaveConfirmation.Replace("'", "\\'");

                // An edit to any of the three inputs calls SetSaveFlag in the browser, so that
                // Cancel can ask before leaving unsaved data.
                tbx_rowsperpage.Attributes["onchange"] = "SetSaveFlag();";
                tbx_currency.Attributes["onchange"] = "SetSaveFlag();";
                ddl_decimal.Attributes["onchange"] = "SetSaveFlag();";

                btn_settings_cancel.Attributes["onclick"] = "return CofirmCancel('" + strSaveConfirmation + "');";

                InitDataFromDB();

            }
			logger.Debug(DEBUGLOG.OPTIONS, "Ln 54", "Page_Load: End");
		}

        protected void btn_settings_cancel_Click(object sender, EventArgs e)
        {
            Response.Redirect("~/Options.aspx");
        }

		protected void btn_settings_apply_Click(object sender, EventArgs e)
		{
			logger.Debug(DEBUGLOG.OPTIONS, "Ln 76", "btn_settings_apply_Click: Start");

			// Rows per page is the only field checked; currency and decimal places are saved as
			// given.
			if (!CheckOtherSettings(tbx_rowsperpage.Text))
			{
				logger.Debug(DEBUGLOG.OPTIONS, "Ln 79", "Incorrect settings");
				logger.Debug(DEBUGLOG.OPTIONS, "Ln 80", "btn_settings_apply_Click: End");

				MessageBox("Please enter a number from 1 to 100.");
				return;
			}

            int saveStatus = SaveOtherSettings();

            // On failure saveFlag is left unchanged, so the edits still count as unsaved when
            // Cancel is pressed.
            if (saveStatus == 0)
            {
                saveFlag.Value = "0";
            }

			logger.Debug(DEBUGLOG.OPTIONS, "Ln 86", "saveStatus: " + saveStatus.ToString());

			ShowErrorMessage(saveStatus);
			logger.Debug(DEBUGLOG.OPTIONS, "Ln 89", "btn_settings_apply_Click: End");
		}

		protected void btn_settings_ok_Click(object sender, EventArgs e)
		{
			logger.Debug(DEBUGLOG.OPTIONS, "Ln 97", "btn_settings_ok_Click: Start");

			if (!CheckOtherSettings(tbx_rowsperpage.Text))
			{
				logger.Debug(DEBUGLOG.OPTIONS, "Ln 101", "Incorrect settings");
				logger.Debug(DEBUGLOG.OPTIONS, "Ln 102", "btn_settings_ok_Click: End");

				MessageBox("Please enter a number from 1 to 100.");
				return;
			}

			int saveStatus = SaveOtherSettings();
			logger.Debug(DEBUGLOG.OPTIONS, "Ln 108", "saveStatus: " + saveStatus.ToString());

			if (saveStatus == 0)
			{
				logger.Debug(DEBUGLOG.OPTIONS, "Ln 112", "no error, redirect");
				logger.Debug(DEBUGLOG.OPTIONS, "Ln 113", "btn_settings_ok_Click: End");

				// Response.Redirect(string) ends the response, so the closing debug line below
				// runs only on the failure path.
				Response.Redirect("~/Options.aspx");
			}
			else
			{
				ShowErrorMessage(saveStatus);
			}

			logger.Debug(DEBUGLOG.OPTIONS, "Ln 121", "btn_settings_ok_Click: End");
		}


		#endregion // Control Event Handlers

		#region Helper Methods
        /// <summary>
        /// Walks the control tree depth-first, using each Label's or Button's current text as the
        /// key for its translation. The match is on the exact type name, so a control of a subclass
        /// of Label or Button is left untranslated, though its children are still visited.
        /// </summary>
        protected void SetLanguage(ControlCollection ctrl)
        {
            foreach (Control cntrl in ctrl)
            {
                if (cntrl.GetType().ToString() == "System.Web.UI.WebControls.Label")
                {
                    Label lbl = (Label)cntrl;
                    lbl.Text = objMultilingual.GetText(lbl.Text);
                }
                else if (cntrl.GetType().ToString() == "System.Web.UI.WebControls.Button")
                {
                    Button lbl = (Button)cntrl;
                    lbl.Text = objMultilingual.GetText(lbl.Text);
                }

                if (cntrl.HasControls())
                {
                    SetLanguage(cntrl.Controls);
                }
            }
        }

        /// <summary>
        /// 设置参数
        /// </summary>
		protected void InitDataFromSession()
		{
			logger.Debug(DEBUGLOG.OPTIONS, "Ln 163", "InitDataFromSession: Start");

			// Falls back to 20 when the session holds no value.
			int intRowsPerPage = SessionData<int>.GetSessionData(Session, "APPLICATION_ROWS_PER_PAGE", 20);

			tbx_rowsperpage.Text = intRowsPerPage.ToString();

			logger.Debug(DEBUGLOG.OPTIONS, "Ln 172", "InitDataFromSession: End");
		}


        protected void InitDataFromDB()
		{
			logger.Debug(DEBUGLOG.OPTIONS, "Ln 163", "InitDataFromSession: Start");



			// Rows per page comes from the session, not the settings table; only currency and
			// decimal places are read from the database.
			int intRowsPerPage = SessionData<int>.GetSessionData(Session, "APPLICATION_ROWS_PER_PAGE", 20);
            string strCurrency = "";
            int intDecimalPlaces = 0;
            string strConnectionString = SessionData<string>.GetSessionData(Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);
            SQLiteConnection objConnection = new SQLiteConnection(strConnectionString);
            SQLiteCommand objComm = new SQLiteCommand("SELECT Decimal,Currency FROM settings", objConnection);
            try
            {
                objConnection.SetPassword(WebConst.DB_PWD);
                objConnection.Open();
                SQLiteDataReader objReader = objComm.ExecuteReader();

                if (objReader.HasRows)
                {
                    // Only the first row of settings is read; an empty table leaves currency empty
                    // and decimal places at 0.
                    if(objReader.Read())
                    {
                        // A stored Decimal that is not an integer, such as "2.5", gives 0.
                        intDecimalPlaces = (Int32.TryParse(objReader.GetValue(0).ToString(), out intDecimalPlaces)) ? intDecimalPlaces : 0;
                        strCurrency = objReader.GetValue(1).ToString();
                    }
                }
                objReader.Close();
                objComm.Dispose();
                objConnection.Close();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                // The defaults below are not the stored settings: they are not offered for saving.
                MessageBox("Please check database.");
                btn_settings_ok.Enabled = false;
                btn_settings_apply.Enabled = false;
            }
            finally
            {
                objComm.Dispose();
                objConnection.Close();
            }
            
			tbx_rowsperpage.Text = intRowsPerPage.ToString();
            tbx_currency.Text = strCurrency;
            // Selected by position, not by value: a stored 2 selects the third item of the list.
            ddl_decimal.SelectedIndex = intDecimalPlaces;
			logger.Debug(DEBUGLOG.OPTIONS, "Ln 172", "InitDataFromSession: End");
		}
        /// <summary>
        /// 判断输入参数是否是数字
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
		protected bool IsDigit(string str)
		{
			// char.IsNumber accepts any Unicode numeric character, and an empty string returns
			// true; CheckOtherSettings guards against both itself.
			foreach (char c in str)
			{
				if (!char.IsNumber(c))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Accepts only an all-digit string whose integer value is from 1 to 100. "0050" passes as
		/// 50. "-5" and "12a" fail IsDigit. "0" and "101" fail the range check. A digit string that
		/// int.TryParse rejects, such as one too long for int, becomes 0 and so fails the range
		/// check.
		/// </summary>
		protected bool CheckOtherSettings(string strRowsPerPage)
		{
			logger.Debug(DEBUGLOG.OPTIONS, "Ln 200", "CheckOtherSettings: Start");

			if (String.IsNullOrEmpty(strRowsPerPage))
				return false;

			int intRowsPerPage = 0;

			if (!int.TryParse(strRowsPerPage, out intRowsPerPage))
				intRowsPerPage = 0;

			if (IsDigit(strRowsPerPage))
			{
				if (intRowsPerPage < 1 || intRowsPerPage > 100)
				{
					logger.Debug(DEBUGLOG.OPTIONS, "Ln 212", "Incorrect settings");
					logger.Debug(DEBUGLOG.OPTIONS,"Ln 213","CheckOtherSettings: End");

					return false;
				}
			}
			else
			{
				logger.Debug(DEBUGLOG.OPTIONS,"Ln 219","Incorrect settings");
				logger.Debug(DEBUGLOG.OPTIONS,"Ln 220","CheckOtherSettings: End");
				return false;
			}

			logger.Debug(DEBUGLOG.OPTIONS,"Ln 224","CheckOtherSettings: End");
			return true;
		}
        /// <summary>
        /// 显示错误消息
        /// </summary>
        /// <param name="saveStatus"></param>
		private void ShowErrorMessage(int saveStatus)
		{
			// Status codes come from SaveOtherSettings: 0 means saved and 2 means the database was
			// busy or locked, while 1, 3 and any other value share one failure message.
			switch (saveStatus)
			{
				case 0:
					MessageBox("The settings have been successfully saved.");
					break;
				case 1:
					MessageBox("An error occurred, and the settings could not be saved.");
					break;
                case 2:
                    MessageBox("Server is busy, please try again later.");
                    break;
				case 3:
					MessageBox("An error occurred, and the settings could not be saved.");
					break;
				default:
					MessageBox("An error occurred, and the settings could not be saved.");
					break;
			}
		}

		/// <summary>
		/// 保存其他设置
		/// 修改users表里的display
		/// 添加设置Currency和Decimal
		/// </summary>
		protected int SaveOtherSettings()
		{
			logger.Debug(DEBUGLOG.OPTIONS, "Ln 270", "SaveOtherSettings: Start");

			int status = 0;

            lock (databaseLock)
            {


			    string strConnectionString = SessionData<string>.GetSessionData(this.Page.Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);
			    SQLiteConnection objConnection = new SQLiteConnection(strConnectionString);
			    SQLiteTransaction objTrans = null;
			    // The username comes from the session, falling back to the library default when
			    // absent.
			    string strUser = SessionData<string>.GetSessionData(this.Page.Session, "USER_USERNAME", SessionData<string>.DEFAULT_USER_USERNAME);

                SQLiteCommand objComm;

                try
                {
                    objConnection.SetPassword(WebConst.DB_PWD);
                    objConnection.Open();
                    objTrans = objConnection.BeginTransaction(System.Data.IsolationLevel.Serializable);

                    objComm = new SQLiteCommand("UPDATE users SET display = @display WHERE username = @user", objConnection, objTrans);
                    // The raw text box value is bound to an Int32 parameter; CheckOtherSettings
                    // has already limited it to digits from 1 to 100.
                    objComm.Parameters.Add("@display", System.Data.DbType.Int32).Value = tbx_rowsperpage.Text;
                    objComm.Parameters.Add("@user", System.Data.DbType.String).Value = strUser;
                    objComm.ExecuteNonQuery();
                    objComm.Dispose();

                    int intRowsPerPage = 0;

                    // Parsed separately so the session receives the same number that is written to
                    // users; validation has already ensured this parse succeeds.
                    if (!int.TryParse(tbx_rowsperpage.Text, out intRowsPerPage))
                        intRowsPerPage = 0;

                    // There is no WHERE clause, so every row of settings gets the same currency
                    // and decimal values.
                    objComm = new SQLiteCommand("UPDATE settings SET Currency = @val, Decimal = @dec", objConnection, objTrans);
                    objComm.Parameters.Add("@val", System.Data.DbType.String).Value = tbx_currency.Text;
                    // Stores the selected item's value, while InitDataFromDB restores the
                    // selection by using the stored number as an index.
                    objComm.Parameters.Add("@dec", System.Data.DbType.String).Value = ddl_decimal.SelectedValue;
                    objComm.ExecuteNonQuery();
                    objComm.Dispose();



                    objTrans.Commit();

                    // The session takes the new rows-per-page value once it is saved.
                    SessionData<int>.SetIntSessionData(Session, "APPLICATION_ROWS_PER_PAGE", intRowsPerPage);
                }
                catch (SQLiteException dbEx)
                {
                    logger.Error(dbEx.Source, dbEx.StackTrace, dbEx.Message);
                    // Busy and Locked mean another connection holds the database, which
                    // ShowErrorMessage reports as a retry-later message.
                    if (dbEx.ResultCode == SQLiteErrorCode.Busy || dbEx.ResultCode == SQLiteErrorCode.Locked)
                    {
                        status = 2;
                    }
                    else
                    {
                        status = 1;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    status = 3;
                }
                finally
                {
                    // A failure while closing is only logged, so it never replaces the status
                    // already set.
                    try
                    {
                        objConnection.Close();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
            }

			logger.Debug(DEBUGLOG.OPTIONS,"Ln 353","status: " + status.ToString());
			logger.Debug(DEBUGLOG.OPTIONS,"Ln 354","SaveOtherSettings: End");

			return status;
		}

		/// <summary>
		/// 返回当前页面
		/// </summary>
		/// <returns></returns>
		public override string GetPath()
		{
			return Path;
		}
		#endregion // Helper Methods

		protected override void OnPreLoad(EventArgs e)
		{
			// Records this page's type in the base page's PageSelected before Page_Load runs.
			PageSelected = typeof(Setting);
		}

		#region Exception Handling
        protected override void OnError(EventArgs e)
        {
            // Only request validation failures, such as markup-like input in a text box, are
            // handled here, by sending the user to a fresh copy of this page; other errors are not
            // handled in this method.
            if (Server.GetLastError().GetBaseException() is HttpRequestValidationException)
            {
                Response.Redirect(Path);
            }
        }
		#endregion // Exception Handling
	}
}
