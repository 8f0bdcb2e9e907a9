/*
 * Shows the time tables of one PBX in a grid and writes them back to the SQLite time_table. On the
 * first visit, the query string picks the PBX and the table. The session dataset
 * TIME_SETTING_DATASET_TEMP is then cloned into TIME_SETTING_DATASET, and BindData shows one table
 * from that working copy on every request. dgv_timetable_RowDataBound builds the hour headers and
 * turns the stored O, P and E codes into cell colors. The save buttons reparse the query string,
 * because page fields start fresh on each request, and SaveTimetable then writes all four tables
 * in one transaction.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Threading;
using System.Drawing;
using System.Globalization;
using System.Data;
using System.Data.SQLite;
using System.IO;
using IxmeNo;

namespace IxmeNo {
    public partial class TimeTable: GeneralPage
    {
        /// <summary>
        /// Path of this page; GetPath returns it and OnError redirects back to it.
        /// </summary>
        public static String Path = "~/module/CallChargeSetting/TimeTable.aspx";

        /// <summary>
        /// Shared by all instances of this page in the process, unlike the per-request fields
        /// below.
        /// </summary>
        private static Object databaseLock = new Object();
        /// <summary>
        /// These fields start fresh on each request, and Page_Load fills them only on the first
        /// visit, so postback handlers reparse the query string before using iPbx or strPbxName.
        /// </summary>
        public string strPbxName = "";
        public int iPbx;
        /// <summary>
        /// Table number 1 to 4; it stays 1 when the query string names no table.
        /// </summary>
        public int iTable = 1;
        
        #region Page Event
        //Login Session
        protected override void OnPreLoad(EventArgs e)
        {
            PageSelected = typeof(TimeTable);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 36", "Page_Load: Start");
            //Colors
            ColorSettings appColSetting = SessionData<ColorSettings>.GetSessionData(Session, "APPLICATION_COLOR_SETTING", SessionData<ColorSettings>.DEFAULT_APPLICATION_COLOR_SETTING);

            // Each color button shows its tariff color from the session color settings, or from
            // the default settings when the session has none.
            btn_peak_color.Style["background-color"] = ColorTranslator.ToHtml(appColSetting.Peak);
            btn_offpeak_color.Style["background-color"] = ColorTranslator.ToHtml(appColSetting.Off_Peak);
            btn_economy_color.Style["background-color"] = ColorTranslator.ToHtml(appColSetting.Economy);

            Color white = System.Drawing.Color.White;
            // The text color is the complement of the background. White's ARGB minus the color's
            // ARGB cancels the alpha of an opaque color and inverts each channel: a Peak of FF0000
            // gives 0x0000FFFF, so the text color is #00ffff. Format x6 pads the value to at least
            // six hex digits.
            btn_peak_color.Style["color"] = "#" +(white.ToArgb() - appColSetting.Peak.ToArgb()).ToString("x6");
            btn_offpeak_color.Style["color"] = "#" +(white.ToArgb() - appColSetting.Off_Peak.ToArgb()).ToString("x6");
            btn_economy_color.Style["color"] = "#" +(white.ToArgb() - appColSetting.Economy.ToArgb()).ToString("x6");
            
            // The first visit sets up scripts, translation, the drop-down and the working dataset;
            // a postback only rebinds the grid so that RowDataBound colors it again.
            if (!Page.IsPostBack)
            {
                //Display back time time table without save warning
                saveFlag.Value = "0";

                //get Save data confirmation message
                string saveDataMesg = objMultilingual.GetText("There is non saved data. Continue?");
                // Quotes are escaped because the message is placed inside a single-quoted
                // JavaScript string, so don't becomes don\'t.
                saveDataMesg = saveDataMesg.Replace("'", "\\'");
                btn_timetable_cancel.Attributes["onclick"] = "return CofirmCancel('" + saveDataMesg + "');";
                // The second argument carries the current table number; it is rewritten below, and
                // again in ddl_timetable_table_SelectedIndexChanged, when the table changes.
                btn_timetable_copy.Attributes["onclick"] = "CopyConfirmCancel('" + saveDataMesg + "','1');";
                btn_timetable_import.Attributes["onclick"] = "ImportConfirmCancel('" + saveDataMesg + "');";
                btn_timetable_export.Attributes["onclick"] = "return CofirmCancel('" + saveDataMesg + "');";

                ContentPlaceHolder phOutter = null;
                // Without the master page's content placeholder, the rest of the first-visit setup
                // is skipped, including query parsing and binding the grid.
                if (Page.Master.FindControl("content") != null)
                    phOutter = (ContentPlaceHolder)Page.Master.FindControl("content");
                else
                {
                    logger.Debug(DEBUGLOG.TIMETABLE, "Ln 57", "Master page null");
                    logger.Debug(DEBUGLOG.TIMETABLE, "Ln 36", "Page_Load: End");
                    return;
                }

                SetLanguage(phOutter.Controls);

                // The color picker popup receives, in its query string, the id of the button it
                // was opened from.
                btn_peak_color.Attributes.Add("onclick", "initPopUp();showPopWin('../../popup/ColorPicker.aspx?button=btn_peak_color',330,280,null);");
                btn_offpeak_color.Attributes.Add("onclick", "initPopUp();showPopWin('../../popup/ColorPicker.aspx?button=btn_offpeak_color',330,280,null);");
                btn_economy_color.Attributes.Add("onclick", "initPopUp();showPopWin('../../popup/ColorPicker.aspx?button=btn_economy_color',330,280,null);");

                // The drop-down must be filled before the table number from the query string can
                // be selected in it.
                InitDropDownList();

                try
                {
                    //Query string check
                    iPbx = int.Parse(Request.QueryString.Get("id"));
                    strPbxName = Request.QueryString.Get("name");
                    string strTable = Request.QueryString.Get("table");
                    // Only PBX numbers 0 to 8 and table values 1 to 4 are accepted. A missing
                    // table is allowed and leaves iTable at 1, while a missing or nonnumeric id
                    // makes int.Parse throw and reach the catch below, which also redirects.
                    if(iPbx < 0 || iPbx > 8 || (strTable != null && !strTable.Equals("1") && !strTable.Equals("2") && !strTable.Equals("3") && !strTable.Equals("4")))
                    {
                        Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx");                        
                    }

                    if(strTable != null)
                    {
                        iTable = int.Parse(strTable);
                        ddl_timetable_table.SelectedValue = iTable.ToString();

                        btn_timetable_copy.Attributes["onclick"] = "CopyConfirmCancel('" + saveDataMesg + "','" + iTable.ToString() + "');";
                    }
                    //end of check

                    if(Request.QueryString.Get("flag") != null)
                    {
                        saveFlag.Value = "1";
                    }

                    SessionData<String>.SetIntSessionData(Page.Session, "SELECTED_PBX_NAME", strPbxName);
                }
                catch
                {
                    logger.Debug(DEBUGLOG.TIMETABLE, "Ln 88", "Incorrect PBX query string");
                    Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx");
                }
                
                // The name comes from the query string, so it is HTML-encoded before it becomes
                // label text; for id 3 and name A&B the markup reads 3:A&amp;B.
                lbl_timetable_pbx.Text = iPbx.ToString() + ":" + HttpUtility.HtmlEncode(strPbxName);       
                
                //Get time_table from session for editing
                DataSet dsSession = SessionData<DataSet>.GetSessionData(Session, "TIME_SETTING_DATASET_TEMP", SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET_TEMP);
                // Copy gives the working dataset its own tables and rows, so changes made in
                // TIME_SETTING_DATASET do not reach TIME_SETTING_DATASET_TEMP.
                DataSet dsClone = dsSession.Copy();
                SessionData<DataSet>.SetIntSessionData(Session, "TIME_SETTING_DATASET", dsClone);

                BindData(iTable);
            }
            else
            {
                // On postback the posted drop-down selection decides the table; a value that is
                // not a number falls back to table 1.
                if(!int.TryParse(ddl_timetable_table.SelectedValue,out iTable))
                {
                    iTable = 1;
                }

                BindData(iTable);
            }
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 102", "Page_Load: End");
        }

        //add table list into dropdown list
        protected void InitDropDownList()
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 142", "InitDropDownList: Start");
            // Clearing first keeps the items from doubling if this runs more than once; the values
            // 1 to 4 match the table names in the dataset.
            ddl_timetable_table.Items.Clear();

            ddl_timetable_table.Items.Add(new ListItem(objMultilingual.GetText("Table 1"), "1"));
            ddl_timetable_table.Items.Add(new ListItem(objMultilingual.GetText("Table 2"), "2"));
            ddl_timetable_table.Items.Add(new ListItem(objMultilingual.GetText("Table 3"), "3"));
            ddl_timetable_table.Items.Add(new ListItem(objMultilingual.GetText("Table 4"), "4"));
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 148", "InitDropDownList: End");
        }

        //cell value after table data bind
        protected void dgv_timetable_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 114", "dgv_timetable_RowDataBound: Start");
            // RowIndex is -1 for header and footer rows, which is how the loop below picks data
            // rows only.
            int iRow = e.Row.RowIndex;

            ColorSettings appColSetting = SessionData<ColorSettings>.GetSessionData(Session, "APPLICATION_COLOR_SETTING", SessionData<ColorSettings>.DEFAULT_APPLICATION_COLOR_SETTING);
            //Hide Last Column
            e.Row.Cells[e.Row.Cells.Count - 1].CssClass = "hide";

            //Header(time)
            if (e.Row.RowType == DataControlRowType.Header)
            {
                //Get current format
                string current_time_format = DateTimeFormatInfo.CurrentInfo.LongTimePattern;

                e.Row.Cells[0].Text = objMultilingual.GetText(e.Row.Cells[0].Text);

                e.Row.Cells[0].BorderColor = ColorTranslator.FromHtml("#B8D0FF");
                e.Row.Cells[0].BorderStyle = BorderStyle.Solid;
                e.Row.Cells[0].BorderWidth = 1;

                // Cell 0 holds the day label and the last cell is hidden, so hour labels go to
                // cells 1 through Count-2, with cell i holding hour i-1.
                for (int i = 1; i < e.Row.Cells.Count - 1; i++)
                {
                    //24H format
                    if (current_time_format.Substring(0, 1).Equals("H"))
                    {
                        e.Row.Cells[i].Text = (i - 1).ToString();
                    }
                    else
                    {
                        // In 12-hour mode hour 0 shows AM:12, hour 12 shows PM:12, and an
                        // afternoon hour drops 12: cell 14 holds hour 13 and shows 1.
                        int temp = i - 1;
                        //12H format
                        if (temp == 12)
                            e.Row.Cells[i].Text = "PM:12";
                        else if (temp == 0)
                            e.Row.Cells[i].Text = "AM:12";
                        else if (i < 12)
                            e.Row.Cells[i].Text = temp.ToString();
                        else if (i > 12)
                            e.Row.Cells[i].Text = (temp - 12).ToString();
                    }
                    e.Row.Cells[i].BorderColor = ColorTranslator.FromHtml("#B8D0FF");
                    e.Row.Cells[i].BorderStyle = BorderStyle.Solid;
                    e.Row.Cells[i].BorderWidth = 1;
                }
            }

            //display title
            for (int i = 0; i < e.Row.Cells.Count; i++)
            {
                if (iRow >= 0)
                {
                    // The first column holds the day name, which is translated like the other page
                    // text.
                    if (i == 0)
                    {
                        e.Row.Cells[i].Text = objMultilingual.GetText(e.Row.Cells[i].Text);
                    }

                    //Cell Color
                    if (e.Row.Cells[i].Text == "O")
                    {
                        e.Row.Cells[i].Text = "";
                        e.Row.Cells[i].BackColor = appColSetting.Off_Peak;
                    }
                    else if (e.Row.Cells[i].Text == "P")
                    {
                        e.Row.Cells[i].Text = "";
                        e.Row.Cells[i].BackColor = appColSetting.Peak;
                    }
                    else if (e.Row.Cells[i].Text == "E")
                    {
                        e.Row.Cells[i].Text = "";
                        e.Row.Cells[i].BackColor = appColSetting.Economy;
                    }

                    // Data cells get a fixed width and the same light blue border as the header
                    // cells.
                    e.Row.Cells[i].Width = 35;
                    e.Row.Cells[i].BorderColor = ColorTranslator.FromHtml("#B8D0FF");
                    e.Row.Cells[i].BorderStyle = BorderStyle.Solid;
                    e.Row.Cells[i].BorderWidth = 1;
                }
            }
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 187", "dgv_timetable_RowDataBound: End");
        }

        //timetable selection event
        protected void ddl_timetable_table_SelectedIndexChanged(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 198", "ddl_timetable_table_SelectedIndexChanged: Start");
            // A nonnumeric selection resets iTable to 1 and returns without rebinding, so the grid
            // keeps what Page_Load bound.
            if (!int.TryParse(ddl_timetable_table.SelectedValue, out iTable))
            {
                iTable = 1;
                return;
            }

            SessionData<int>.SetIntSessionData(Page.Session, "SELECTED_TABLE", iTable);

            BindData(iTable);

            //clicking the copy button then check user edit or not
            string saveDataMesg = objMultilingual.GetText("There is non saved data. Continue?");
            saveDataMesg = saveDataMesg.Replace("'", "\\'");
            // The copy button's script gets the newly selected table number.
            btn_timetable_copy.Attributes["onclick"] = "CopyConfirmCancel('" + saveDataMesg + "','" + iTable.ToString() + "');";
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 203", "ddl_timetable_table_SelectedIndexChanged: End");
        }

        //back to time setting page
        protected void lb_timesetting_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 213", "lb_timesetting_Click: Start");
            try
            {
                // If parsing fails, iPbx keeps 0 and strPbxName stays empty, and the redirect
                // below uses those values.
                iPbx = int.Parse(Request.QueryString.Get("id"));
                strPbxName = Request.QueryString.Get("name");
            }
            catch
            {
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 88", "Incorrect PBX query string");
            }
            string strPbx = iPbx.ToString();
            string strName = this.strPbxName;
            // The table comes from the drop-down, not the query string, so the time setting page
            // opens on the table being viewed.
            string strTable = ddl_timetable_table.SelectedValue;

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 217", "lb_timesetting_Click: End");
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 218", "Redirect to time setting page");
            
            string strRedirectUrl = TimeTable_TimeSetting.Path +
                                    "?id=" + strPbx +
                                   "&name=" + HttpUtility.UrlEncode(strName) +
                                  "&table=" + strTable;

            // Passes the unsaved-edit state on; Page_Load reads it back as the flag parameter on
            // return.
            if(saveFlag.Value.Equals("1"))
            {
                strRedirectUrl += "&flag=true";
            }

            Response.Redirect(strRedirectUrl);
        }

        //back to call call setting page without save
        protected void btn_timetable_cancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Only the id is needed to return to the call charge setting page; a bad id leaves
                // iPbx at 0.
                iPbx = int.Parse(Request.QueryString.Get("id"));
            }
            catch
            {
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 88", "Incorrect PBX query string");
            }

            Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx?" + "id=" + iPbx.ToString());
        }

        //save and stay on the page
        protected void btn_timetable_apply_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 238", "btn_timetable_apply_Click: Start");
            try
            {
                // iPbx must be set before SaveTimetable runs, because every UPDATE filters on it.
                iPbx = int.Parse(Request.QueryString.Get("id"));
                strPbxName = Request.QueryString.Get("name");

                // A table in the query string also resets the drop-down; a failure part way leaves
                // the later fields at their defaults.
                if (Request.QueryString.Get("table") != null)
                {
                    iTable = int.Parse(Request.QueryString.Get("table"));
                    ddl_timetable_table.SelectedValue = iTable.ToString();
                }
            }
            catch
            {
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 88", "Incorrect PBX query string");
            }

            // The working copy bound to the grid is what gets saved, all four tables of it.
            DataSet dsSaved = SessionData<DataSet>.GetSessionData(Page.Session, "TIME_SETTING_DATASET", SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET);
            int saveStatus = SaveTimetable(dsSaved);
            // Only a successful save clears the unsaved-data flag; after a failure the warning
            // stays.
            if(saveStatus == 0)
            {
                saveFlag.Value = "0";
            }
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 238", "saveStatus: " + saveStatus);
            // The result message is shown whether the save succeeded or failed.
            ShowErrorMessage(saveStatus);
                        
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 248", "btn_timetable_apply_Click: End");
        }

        //save and back to call charge setting page
        protected void btn_timetable_ok_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 257", "btn_timetable_ok_Click: Start");
            try
            {
                iPbx = int.Parse(Request.QueryString.Get("id"));
                strPbxName = Request.QueryString.Get("name");

                if(Request.QueryString.Get("table") != null)
                {
                    iTable = int.Parse(Request.QueryString.Get("table"));
                    ddl_timetable_table.SelectedValue = iTable.ToString();
                }
            }
            catch
            {
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 88", "Incorrect PBX query string");
            }

            DataSet dsSaved = SessionData<DataSet>.GetSessionData(Page.Session, "TIME_SETTING_DATASET", SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET);
            int saveStatus = SaveTimetable(dsSaved);

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 265", "saveStatus: " + saveStatus);

            // On success the page redirects without a message; on failure it stays and shows why.
            if (saveStatus == 0)
            {
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 269", "no error, redirect");
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 270", "btn_timetable_ok_Click: End");

                try
                {
                    iPbx = int.Parse(Request.QueryString.Get("id"));
                }
                catch
                {
                    logger.Debug(DEBUGLOG.TIMETABLE, "Ln 88", "Incorrect PBX query string");
                }

                Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx?" + "id=" + iPbx.ToString());
            }
            else
            {
                ShowErrorMessage(saveStatus);
            }
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 278", "btn_timetable_ok_Click: End");
        }
        #endregion

        #region function
        //timetable data datasource and bind
        protected void BindData(int iTable)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 287", "BindData: Start");
            // The working dataset is read from session on each call, so the grid always reflects
            // the session copy.
            DataSet dsSession = SessionData<DataSet>.GetSessionData(Session, "TIME_SETTING_DATASET", SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET);

            // Tables are looked up by name, so iTable 2 binds the table named 2.
            dgv_timetable.DataSource = dsSession.Tables[iTable.ToString()];
            dgv_timetable.DataBind();

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 291", "BindData: End");
        }

        //set language into LBL, BTN, DGV, LNKBTN, HyperLink, HtmlInputButton
        protected void SetLanguage(ControlCollection ctrl)
        {
            // Walks the control tree depth first. Controls of the six handled kinds get their text
            // replaced by its translation, and the children of every control are visited whether
            // or not the control itself was handled.
            foreach (System.Web.UI.Control oControl in ctrl)
            {
                if (oControl is Label)
                {
                    Label lblTemp = (Label)oControl;
                    lblTemp.Text = objMultilingual.GetText(lblTemp.Text);
                }
                else if (oControl is Button)
                {
                    Button btnTemp = (Button)oControl;
                    btnTemp.Text = objMultilingual.GetText(btnTemp.Text);
                }
                else if (oControl is GridView)
                {
                    GridView dgvTemp = (GridView)oControl;

                    for (int i = 0; i < dgvTemp.Columns.Count; i++)
                    {
                        // For grids, only the declared column header text is translated here; the
                        // day names in the cells are translated in dgv_timetable_RowDataBound.
                        dgvTemp.Columns[i].HeaderText = objMultilingual.GetText(dgvTemp.Columns[i].HeaderText);
                    }
                }
                else if (oControl is LinkButton)
                {
                    LinkButton lnkbtnTemp = (LinkButton)oControl;
                    lnkbtnTemp.Text = objMultilingual.GetText(lnkbtnTemp.Text);
                }
                else if (oControl is HyperLink)
                {
                    HyperLink hyplnk = (HyperLink)oControl;
                    hyplnk.Text = objMultilingual.GetText(hyplnk.Text);
                }
                else if (oControl is HtmlInputButton)
                {
                    HtmlInputButton btnTemp = (HtmlInputButton)oControl;
                    btnTemp.Value = objMultilingual.GetText(btnTemp.Value);
                }

                if (oControl.HasControls())
                {
                    SetLanguage(oControl.Controls);
                }
            }
        }

        //timetable save
        protected int SaveTimetable(DataSet dataset)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 369", "SaveTimetable: Start");
            // 0 means saved. The catches below set 1, 2 or 3, which ShowErrorMessage turns into a
            // message.
            int status = 0;

            // The lock object is static, so saves of all requests run one at a time.
            lock (databaseLock)
            {
                // The connection string is read from session, with the application default as
                // fallback.
                string strConn = SessionData<String>.GetSessionData(Page.Session, "APPLICATION_CONNECTION_STRING", SessionData<String>.DEFAULT_APPLICATION_CONNECTION_STRING);
                SQLiteConnection conn = new SQLiteConnection(strConn);

                try
                {
                    conn.SetPassword(WebConst.DB_PWD);
                    conn.Open();

                    SQLiteTransaction trans;
                    // All the updates run in this one serializable transaction and are committed
                    // together by the single Commit below; if an exception occurs first, Commit is
                    // not reached.
                    trans = conn.BeginTransaction(IsolationLevel.Serializable);

                    //set data on the device one by one
                    for (int i = 1; i <= 4; i++)
                    {
                        for (int j=0; j<8; j++)
                        {
                            for (int k=0; k<24; k++)
                            {
                                SQLiteCommand command = new SQLiteCommand("UPDATE time_table SET ope = @ope WHERE pbx_number = @pbx AND table_number = @table AND day = @day AND time = @time", conn, trans);

                                // Writes the cell's code, such as P, for one hour: j=2 and k=9
                                // write row 2's column 9.
                                command.Parameters.Add("@ope", DbType.String).Value = dataset.Tables[i.ToString()].Rows[j][k.ToString()].ToString();
                                command.Parameters.Add("@pbx", DbType.Int32).Value = iPbx;
                                command.Parameters.Add("@table", DbType.Int32).Value = i.ToString();
                                // The day number comes from the row's Day text, not from j, so row
                                // order does not decide the day.
                                command.Parameters.Add("@day", DbType.Int32).Value = GetDay(dataset.Tables[i.ToString()].Rows[j]["Day"].ToString());
                                command.Parameters.Add("@time", DbType.Int32).Value = k.ToString();
                                command.ExecuteNonQuery();
                                command.Dispose();
                            }
                        }
                    }
                    trans.Commit();
                }
                catch (SQLiteException se)
                {
                    logger.Error(se.Source, se.StackTrace, se.Message);
                    // Busy or Locked means another connection holds the database; this gives
                    // status 2 and the server-busy message, while any other SQLite error gives 1.
                    if (se.ResultCode == SQLiteErrorCode.Busy || se.ResultCode == SQLiteErrorCode.Locked)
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
                    // Any failure outside SQLite, such as a missing table or column in the
                    // dataset, gives 3.
                    status = 3;
                }
                finally
                {
                    //Close DB connection
                    try
                    {
                        // A failure while closing is only logged and does not change the status.
                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
            }

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 444", "status: " + status);
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 445", "SaveTimetable: End");
            return status;
        }

        //Check param as num of day
        protected int GetDay(string strDay)
        {
            // Any other text falls through to 0, the same as Sunday. Holiday is 7, so the eight
            // day names map to days 0 to 7.
            int day = 0;
            switch (strDay)
            {
                case "Sunday":
                    day = 0;
                    break;
                case "Monday":
                    day = 1;
                    break;
                case "Tuesday":
                    day = 2;
                    break;
                case "Wednesday":
                    day = 3;
                    break;
                case "Thursday":
                    day = 4;
                    break;
                case "Friday":
                    day = 5;
                    break;
                case "Saturday":
                    day = 6;
                    break;
                case "Holiday":
                    day = 7;
                    break;
            }
            return day;
        }

        //save error message
        private void ShowErrorMessage(int saveStatus)
        {
            // Statuses 1 and 3, and any unknown value, share the not-saved message; only 2 gets
            // the busy message.
            switch (saveStatus)
            {
                case 0:
                    MessageBox("The time table was successfully saved.");
                    break;
                case 1:
                    MessageBox("The time table was not saved.");
                    break;
                case 2:
                    MessageBox("Server is busy, please try again later.");
                    break;
                case 3:
                    MessageBox("The time table was not saved.");
                    break;
                default:
                    MessageBox("The time table was not saved.");
                    break;
            }
        }

        //clicking the csv button then download time table csv
        protected void btn_timetable_export_Click(Object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 560", "btn_timetable_export_Click: Start");
            // The file name carries the current time, formatted with WebConst.CSV_FILENAME_FORMAT.
            string filename = "timetable" + DateTime.Now.ToString(WebConst.CSV_FILENAME_FORMAT) + ".csv";

            DataSet ds = SessionData<DataSet>.GetSessionData(Page.Session, "TIME_SETTING_DATASET", SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET);
            string folder = SessionData<String>.GetSessionData(Page.Session, "APPLICATION_DATA_FOLDER", SessionData<String>.DEFAULT_APPLICATION_DATA_FOLDER);
            string CSV_str = "";
            try
            {
                // GenerateCSV gets only the file name; DisplayDownloadDialog then sends the file
                // at the data folder path joined with that name.
                CSV_str = GenerateCSV(null, ds, filename);
                DisplayDownloadDialog(folder + filename, CSV_str);
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the page then renders normally.
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
            }
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 581", "btn_timetable_export_Click: End");
        }

        //send the export csv file
        protected void DisplayDownloadDialog(string filepath, string str)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 590", "DisplayDownloadDialog: Start");
            try
            {
                // The file length is read first so that exactly that many bytes are sent; a
                // missing file makes info.Length throw, and that error is logged and reported.
                FileInfo info = new FileInfo(filepath);
                // Clearing the content and headers drops anything already buffered for the page,
                // so the response carries only the CSV.
                Response.Clear();
                Response.ClearHeaders();

                Response.ContentType = "text/csv";
                Response.AddHeader("content-disposition", "attachment; filename=" + info.Name);
                Response.TransmitFile(filepath, 0, info.Length);

                Response.Flush();
                // Under Mono, Response.End can complete the request without stopping the page: the
                // page rendered after the CSV is then not sent.
                Response.SuppressContent = true;
                // Response.End raises ThreadAbortException, which the empty catch below absorbs so
                // that it is not logged as a failure.
                Response.End();
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                ShowError("Fail to generate csv file.", false);
            }
            finally
            {
                // The exported file is deleted whether or not sending worked.
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
            }
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 615", "DisplayDownloadDialog: End");
        }

        //GenerateCSV
        protected string GenerateCSV(string[] header, DataSet ds, string filename)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 625", "GenerateCSV: Start");
            string ret = "";

            try
            {
                CsvWriter objCsv = new CsvWriter(filename);

                // A null header, as in the export, writes no header lines; otherwise the header
                // strings are followed by one empty header entry.
                if (header != null)
                {
                    foreach (string strHeader in header)
                        objCsv.WriteHeader(strHeader);
                    objCsv.WriteHeader("");
                }

                // Column names come from the first table only and are written once. The rows of
                // every table follow under them in column order, so all tables must share the
                // first table's columns.
                string[] str = new string[ds.Tables[0].Columns.Count];
                for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                {
                    str[i] = ds.Tables[0].Columns[i].ToString();
                }
                objCsv.WriteLine(str);

                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    foreach (DataRow dr in ds.Tables[i].Rows)
                    {
                        string[] row = new string[ds.Tables[i].Columns.Count];
                        int j = 0;
                        foreach (var field in dr.ItemArray)
                        {
                            row[j++] = field.ToString();
                        }

                        objCsv.WriteLine(row);
                    }

                }

                // The result of Close is returned; on error ret stays empty and the export still
                // calls DisplayDownloadDialog.
                ret = objCsv.Close();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                ShowError("Fail to generate csv file.", true);
            }
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 670", "GenerateCSV: End");
            return ret;
        }

        //WriteFileToResponse
        protected void WriteFileToResponse(string filepath, string str)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 680", "WriteFileToResponse: Start");
            // Unlike DisplayDownloadDialog, this writes str straight to the response; the path
            // supplies only the download name, and the file itself is not read.
            FileInfo info = new FileInfo(filepath);
            Response.Clear();
            Response.ClearHeaders();

            Response.ContentType = "text/csv";
            Response.AddHeader("content-disposition", "attachment; filename=" + info.Name);
            Response.Write(str);
            // On ASP.NET, Response.End stops the request here, so the log call after it is not
            // reached.
            Response.End();
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 694", "WriteFileToResponse: End");
        }
        #endregion

        public override string GetPath()
        {
            return Path;
        }

        protected override void OnError(EventArgs e)
        {
            // GetBaseException returns the innermost exception, so a wrapped request validation
            // error is still recognized.
            Exception ex = Server.GetLastError().GetBaseException();
            if (ex is HttpRequestValidationException)
            {
                // Posted input that fails request validation sends the user back to a fresh load
                // of this page; other errors are not handled here.
                Response.Redirect(Path);
            }
        }

    }
}
