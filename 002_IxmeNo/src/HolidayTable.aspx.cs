/*
 * Edits the holiday periods of one PBX, numbered 0 to 8, as a grid. Each row has an enable check
 * box and lists for the start and end day and month. The first request reads the PBX's
 * holiday_table rows into a DataSet kept in the session, and every later bind and save works on
 * that session copy. BindData draws the copy into the grid, SetHolidayTableToSession copies the
 * edited controls back into it, and SaveHolidayTable writes it to the database in one transaction.
 * iPbx comes from the id query string and is parsed again on postbacks, since page fields start
 * fresh on each request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SQLite;

namespace IxmeNo
{
    /// <summary>
    /// HolidayTable page class
    /// extends from GeneralPage
    /// Holiday periods of a PBX; a call that starts inside an enabled period is priced with the
    /// Holiday row of the time table (day 7).
    /// </summary>
    public class HolidayTable : GeneralPage
    {
        #region Fields and Constants
        /// <summary>
        /// HolidayTable.aspx URL
        /// </summary>
        public const string Path = "~/module/CallChargeSetting/HolidayTable.aspx";

        /// <summary>
        /// Flag telling whether there is unsaved data
        /// </summary>
        protected HiddenField saveFlag;

        /// <summary>
        /// PBX number and name label
        /// </summary>
        protected Label lbl_holidaytable_pbx;

        /// <summary>
        /// Holiday table grid
        /// </summary>
        protected GridView dgv_holidaytable;

        /// <summary>
        /// Buttons
        /// </summary>
        protected Button btn_holidaytable_cancel;
        /// <summary>
        /// Declared as an HtmlInputButton, so SetLanguage translates its Value rather than Text.
        /// Its onclick script does not return the confirmation result, unlike the cancel button's
        /// script.
        /// </summary>
        protected HtmlInputButton btn_holidaytable_import;

        /// <summary>
        /// pbx number
        /// </summary>
        public int iPbx;

        /// <summary>
        /// pbx name
        /// </summary>
        public string strPbxName = "";

        /// <summary>
        /// object to lock when database operations
        /// </summary>
        private static object databaseLock = new object();
        #endregion

        #region OnPreLoad
        /// <summary>
        /// OnPreLoad
        /// This function is called before the page load
        /// Sets page type in session
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreLoad(EventArgs e)
        {
            #region PreLoad
            PageSelected = typeof(HolidayTable);
            #endregion
        }
        #endregion

        #region Page_Load
        /// <summary>
        /// Page_Load
        /// Loads the holiday rows of the PBX into the session on the first request; after an
        /// import (RefreshHolidayTable) the grid is bound again from the session.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            #region Page_Load
            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 95", "Page_Load: Start");

            // Only the first request sets the scripts, translations and session data; a later
            // postback rebinds only when the refresh field is posted.
            if (!Page.IsPostBack)
            {
                // 0 marks the freshly loaded grid as having no unsaved changes; the apply handler
                // sets it back to 0 after a successful save.
                saveFlag.Value = "0";

                string strConfirmationMsg = objMultilingual.GetText("There is non saved data. Continue?");
                // The message goes into a single-quoted JavaScript string, so each apostrophe is
                // escaped: a translated text such as Don't becomes Don\'t.
                strConfirmationMsg = strConfirmationMsg.Replace("'", "\\'");
                // Returning the script's result lets a false value cancel the click, so no
                // postback reaches btn_holidaytable_cancel_Click then.
                btn_holidaytable_cancel.Attributes["onclick"] = "return CofirmCancel('" + strConfirmationMsg + "');";
                btn_holidaytable_import.Attributes["onclick"] = "ImportConfirmCancel('" + strConfirmationMsg + "');";

                // Without the master page's content placeholder, the method returns before the PBX
                // is parsed or any data is loaded.
                if (Page.Master.FindControl("content") == null)
                {
                    logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 107", "Master page null");
                    return;
                }
                SetLanguage(Page.Master.FindControl("content").Controls);

                try
                {
                    // int.Parse throws on a missing or non-numeric id, which the catch below turns
                    // into the same redirect as an out-of-range number.
                    iPbx = int.Parse(Request.QueryString.Get("id"));
                    strPbxName = Request.QueryString.Get("name");
                    // Valid PBX numbers are 0 to 8; for example id=9 or id=-1 sends the user back
                    // to the call charge setting page.
                    if (iPbx < 0 || iPbx > 8)
                    {
                        Response.Redirect(CallChargeSetting.Path);
                    }
                }
                catch
                {
                    logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 123", "Incorrect PBX id query string");
                    Response.Redirect(CallChargeSetting.Path);
                }

                // The name comes from the query string and is HTML-encoded before it becomes label
                // text; for PBX 3 named A&B the markup shows 3:A&amp;B.
                lbl_holidaytable_pbx.Text = iPbx.ToString() + ":" + HttpUtility.HtmlEncode(strPbxName);

                // BindData, SetHolidayTableToSession and SaveHolidayTable all work from the copy
                // stored under HOLIDAY_TABLE_DATASET, so it must be stored before any of them
                // runs.
                SessionData<DataSet>.SetIntSessionData(Session, SessionData<DataSet>.HOLIDAY_TABLE_DATASET, GetDatasetFromDatabase());
                BindData();
            }
            else if (Request.Form["refresh"] != null)
            {
                // A postback carrying a refresh form field rebinds the grid from the session
                // dataset without rereading the database.
                BindData();
            }
            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 136", "Page_Load: End");
            #endregion
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// btn_holidaytable_apply_Click
        /// Saves the grid and stays on the page
        /// </summary>
        protected void btn_holidaytable_apply_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 148", "btn_holidaytable_apply_Click: Start");

            // The grid's current controls are copied into the session dataset first, then that
            // dataset is written.
            int saveStatus = SaveHolidayTable(SetHolidayTableToSession());
            // saveFlag is cleared only on success, so after a failed save the page still counts
            // its data as unsaved.
            if (saveStatus == 0)
            {
                saveFlag.Value = "0";
            }
            ShowErrorMessage(saveStatus);

            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 157", "btn_holidaytable_apply_Click: End");
        }

        /// <summary>
        /// btn_holidaytable_ok_Click
        /// Saves the grid and returns to CallChargeSetting.aspx; on error stays and shows it
        /// </summary>
        protected void btn_holidaytable_ok_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 166", "btn_holidaytable_ok_Click: Start");

            // SaveHolidayTable also sets iPbx from the id query string, and the redirect below
            // uses that value.
            int saveStatus = SaveHolidayTable(SetHolidayTableToSession());
            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 169", "saveStatus:" + saveStatus.ToString());
            if (saveStatus == 0)
            {
                // Response.Redirect ends the request here, so ShowErrorMessage runs only for a
                // non-zero status.
                Response.Redirect(CallChargeSetting.Path + "?id=" + iPbx.ToString());
            }
            ShowErrorMessage(saveStatus);

            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 176", "btn_holidaytable_ok_Click: End");
        }

        /// <summary>
        /// btn_holidaytable_cancel_Click
        /// Discards unsaved changes and returns to CallChargeSetting.aspx
        /// </summary>
        protected void btn_holidaytable_cancel_Click(object sender, EventArgs e)
        {
            // iPbx is not kept between requests, so it is parsed again; a missing or bad id leaves
            // it 0 and the redirect carries id=0.
            int.TryParse(Request.QueryString.Get("id"), out iPbx);
            Response.Redirect(CallChargeSetting.Path + "?id=" + iPbx.ToString());
        }

        /// <summary>
        /// ShowErrorMessage
        /// 0 saved, 1 database error, 2 database busy or locked, 3 any other exception
        /// </summary>
        private void ShowErrorMessage(int saveStatus)
        {
            // Status 1 (database error) and status 3 (other exception) share the default text;
            // only 2, a busy or locked database, gets its own message.
            switch (saveStatus)
            {
                case 0:
                    MessageBox("The holiday table was successfully saved.");
                    break;
                case 2:
                    MessageBox("Server is busy, please try again later.");
                    break;
                default:
                    MessageBox("The holiday table was not saved.");
                    break;
            }
        }

        /// <summary>
        /// OnError
        /// Reloads the page when the request fails input validation
        /// </summary>
        protected override void OnError(EventArgs e)
        {
            // Only request validation failures are handled. The redirect goes to Path without an
            // id, so the new first request cannot parse one and ends on the call charge setting
            // page.
            if (Server.GetLastError().GetBaseException() is HttpRequestValidationException)
            {
                Response.Redirect(Path);
            }
        }
        #endregion

        #region SetLanguage
        /// <summary>
        /// SetLanguage
        /// Loop through controls and translate labels, buttons and grid headings
        /// </summary>
        protected void SetLanguage(ControlCollection ctrl)
        {
            // Walks the control tree depth first, using each control's current text as the lookup
            // key, so the markup must hold the English texts that the language file translates.
            foreach (Control c in ctrl)
            {
                if (c is Label)
                {
                    ((Label)c).Text = objMultilingual.GetText(((Label)c).Text);
                }
                else if (c is Button)
                {
                    ((Button)c).Text = objMultilingual.GetText(((Button)c).Text);
                }
                else if (c is HtmlInputButton)
                {
                    ((HtmlInputButton)c).Value = objMultilingual.GetText(((HtmlInputButton)c).Value);
                }
                else if (c is GridView)
                {
                    // GridView here is IxmeNo.GridView, because the page's own namespace takes
                    // precedence, so only grids of that class get their column headers translated.
                    foreach (DataControlField column in ((GridView)c).Columns)
                    {
                        column.HeaderText = objMultilingual.GetText(column.HeaderText);
                    }
                }
                // Children are visited whatever the control's type, so labels and lists inside
                // grids or panels are translated as well.
                if (c.HasControls())
                {
                    SetLanguage(c.Controls);
                }
            }
        }
        #endregion

        #region Database function
        /// <summary>
        /// GetDatasetFromDatabase
        /// The holiday rows (slots) of the PBX
        /// </summary>
        protected DataSet GetDatasetFromDatabase()
        {
            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 262", "GetDatasetFromDatabase: Start");

            string strCon = SessionData<String>.GetSessionData(Session, SessionData<String>.APPLICATION_CONNECTION_STRING, SessionData<String>.DEFAULT_APPLICATION_CONNECTION_STRING);
            DataSet dsHoliday = new DataSet();
            try
            {
                // The connection is not opened here; SQLiteDataAdapter.Fill opens it for the query
                // and closes it again.
                SQLiteConnection conn = new SQLiteConnection(strCon);
                conn.SetPassword(WebConst.DB_PWD);
                SQLiteCommand command = new SQLiteCommand("SELECT Number, Enable, Start_Day, Start_Month, End_Day, End_Month FROM holiday_table WHERE pbx_number = @id ORDER BY number", conn);
                // iPbx must already hold the parsed PBX number, which Page_Load sets before it
                // calls this method.
                command.Parameters.Add("@id", DbType.Int32).Value = iPbx;
                // Rows arrive ordered by number, and BindData pairs grid rows with table rows in
                // this order.
                new SQLiteDataAdapter(command).Fill(dsHoliday);
                command.Dispose();
            }
            catch (Exception ex)
            {
                // On failure the error is logged and shown, and the DataSet returned holds no
                // table.
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                ShowDatabaseError();
            }

            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 280", "GetDatasetFromDatabase: End");
            return dsHoliday;
        }

        /// <summary>
        /// SaveHolidayTable
        /// Writes every row of the session dataset in one transaction
        /// </summary>
        /// <returns>0 saved, 1 database error, 2 busy, 3 unknown error</returns>
        protected int SaveHolidayTable(DataSet dataset)
        {
            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 291", "SaveHolidayTable: Start");
            // 0 stays the result unless one of the catch blocks below changes it.
            int iStatus = 0;
            // Re-read because iPbx starts fresh on each postback; it is the pbx_number every
            // UPDATE below targets.
            int.TryParse(Request.QueryString.Get("id"), out iPbx);

            // The static lock allows only one save at a time, across all requests to this page in
            // the application.
            lock (databaseLock)
            {
                string strCon = SessionData<String>.GetSessionData(Page.Session, SessionData<String>.APPLICATION_CONNECTION_STRING, SessionData<String>.DEFAULT_APPLICATION_CONNECTION_STRING);
                SQLiteConnection conn = new SQLiteConnection(strCon);
                try
                {
                    conn.SetPassword(WebConst.DB_PWD);
                    conn.Open();
                    // All updates share one serializable transaction. Commit is reached only after
                    // every row's UPDATE has run, so a failing row leaves the earlier ones
                    // uncommitted.
                    SQLiteTransaction transaction = conn.BeginTransaction(IsolationLevel.Serializable);

                    // Each row is matched by pbx_number and number; an UPDATE that finds no row
                    // changes nothing and raises no error.
                    foreach (DataRow row in dataset.Tables[0].Rows)
                    {
                        SQLiteCommand command = new SQLiteCommand("UPDATE holiday_table SET enable = @enable, start_day = @startday, start_month = @startmonth, end_day = @endday, end_month = @endmonth WHERE pbx_number = @id AND number = @number",
                            conn, transaction);
                        command.Parameters.Add("@enable", DbType.Int32).Value = row["Enable"];
                        command.Parameters.Add("@startday", DbType.Int32).Value = row["Start_Day"];
                        command.Parameters.Add("@startmonth", DbType.Int32).Value = row["Start_Month"];
                        command.Parameters.Add("@endday", DbType.Int32).Value = row["End_Day"];
                        command.Parameters.Add("@endmonth", DbType.Int32).Value = row["End_Month"];
                        command.Parameters.Add("@id", DbType.Int32).Value = iPbx;
                        command.Parameters.Add("@number", DbType.Int32).Value = row["Number"];
                        command.ExecuteNonQuery();
                        command.Dispose();
                    }

                    transaction.Commit();
                }
                catch (SQLiteException ex)
                {
                    logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    // SQLite's Busy and Locked result codes, such as a write held by another
                    // connection, give 2; any other SQLite error gives 1.
                    iStatus = (ex.ResultCode == SQLiteErrorCode.Busy || ex.ResultCode == SQLiteErrorCode.Locked) ? 2 : 1;
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    // Failures outside SQLite, for example a session dataset without a table, give
                    // 3.
                    iStatus = 3;
                }
                finally
                {
                    // The connection is closed on every path, after success or any caught failure.
                    conn.Close();
                }
            }

            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 336", "SaveHolidayTable: End, status " + iStatus);
            return iStatus;
        }
        #endregion

        #region BindData & SetHolidayTable
        /// <summary>
        /// BindData
        /// Binds the session dataset and sets the check box and the day and month lists of each row
        /// </summary>
        protected void BindData()
        {
            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 348", "BindData: Start");

            // The session copy is bound, not the database; before the first load this is the
            // default dataset.
            DataSet dsHoliday = SessionData<DataSet>.GetSessionData(Session, SessionData<DataSet>.HOLIDAY_TABLE_DATASET, SessionData<DataSet>.DEFAULT_HOLIDAY_TABLE_DATASET);
            dgv_holidaytable.DataSource = dsHoliday;
            dgv_holidaytable.DataBind();

            // Grid row i is paired with table row i, since both come from the same binding in the
            // same order.
            for (int i = 0; i < dgv_holidaytable.Rows.Count; i++)
            {
                DataRow row = dsHoliday.Tables[0].Rows[i];
                GridViewRow gridRow = dgv_holidaytable.Rows[i];
                ((CheckBox)gridRow.FindControl("chk_holiday_enable")).Checked = row["Enable"].ToString() == "1";
                // Day lists hold 1 to 31 for every month and month lists hold 1 to 12; the stored
                // value selects the matching item.
                FillDropDownList((DropDownList)gridRow.FindControl("ddl_holiday_startday"), 31, row["Start_Day"]);
                FillDropDownList((DropDownList)gridRow.FindControl("ddl_holiday_startmonth"), 12, row["Start_Month"]);
                FillDropDownList((DropDownList)gridRow.FindControl("ddl_holiday_endday"), 31, row["End_Day"]);
                FillDropDownList((DropDownList)gridRow.FindControl("ddl_holiday_endmonth"), 12, row["End_Month"]);
            }

            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 365", "BindData: End");
        }

        /// <summary>
        /// Items 1..count; a stored value outside them leaves the first item selected
        /// </summary>
        private void FillDropDownList(DropDownList ddl, int count, object value)
        {
            ddl.Items.Clear();
            // Items are added as strings, so each item's value equals its text, for example "7".
            for (int i = 1; i <= count; i++)
            {
                ddl.Items.Add(i.ToString());
            }
            // The stored value is compared as text: a Start_Day of 15 selects item "15", while 0
            // or 32 finds no item.
            ListItem item = ddl.Items.FindByValue(value.ToString());
            if (item != null)
            {
                item.Selected = true;
            }
        }

        /// <summary>
        /// SetHolidayTableToSession
        /// Copies the grid into the session dataset, matching rows by their number
        /// </summary>
        protected DataSet SetHolidayTableToSession()
        {
            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 390", "SetHolidayTableToSession: Start");

            DataSet dsHoliday = SessionData<DataSet>.GetSessionData(Page.Session, SessionData<DataSet>.HOLIDAY_TABLE_DATASET, SessionData<DataSet>.DEFAULT_HOLIDAY_TABLE_DATASET);
            // Every grid row is compared with every data row; a grid row whose first cell matches
            // no Number leaves the dataset unchanged.
            foreach (GridViewRow gridRow in dgv_holidaytable.Rows)
            {
                foreach (DataRow row in dsHoliday.Tables[0].Rows)
                {
                    // The first cell's text must equal the Number as text, for example "3" for
                    // slot 3, so the first grid column has to show Number.
                    if (row["Number"].ToString() == gridRow.Cells[0].Text)
                    {
                        // The enable flag is stored as 1 or 0, the form BindData tests against
                        // "1".
                        row["Enable"] = ((CheckBox)gridRow.FindControl("chk_holiday_enable")).Checked ? 1 : 0;
                        // List values are stored as strings such as "15" and reach the UPDATE as
                        // Int32 parameters.
                        row["Start_Day"] = ((DropDownList)gridRow.FindControl("ddl_holiday_startday")).SelectedValue;
                        row["Start_Month"] = ((DropDownList)gridRow.FindControl("ddl_holiday_startmonth")).SelectedValue;
                        row["End_Day"] = ((DropDownList)gridRow.FindControl("ddl_holiday_endday")).SelectedValue;
                        row["End_Month"] = ((DropDownList)gridRow.FindControl("ddl_holiday_endmonth")).SelectedValue;
                    }
                }
            }

            logger.Debug(DEBUGLOG.HOLIDAYTABLE, "Ln 408", "SetHolidayTableToSession: End");
            // The updated dataset is returned so that it can be passed straight to
            // SaveHolidayTable.
            return dsHoliday;
        }
        #endregion
    }
}
