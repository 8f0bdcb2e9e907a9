/*
 * Lets the user set one operation code (O, P or E) on chosen hours of one day in a time table held
 * in the session DataSet under TIME_SETTING_DATASET, then returns to the time setting page. The
 * first request reads table, id and name from the query string and sends out-of-range values to
 * the call charge setting page. It then translates the visible texts, fills the day and code lists
 * and binds the table's grid at page 0. Changing the day clears the 24 hour check boxes and
 * rebinds. OK writes the checked hours into the DataSet and redirects; Cancel redirects without
 * writing. Each handler re-reads the query string, because the fields start at their initial
 * values on every request.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;

namespace IxmeNo
{
    public partial class TimeTable_MultiSetting : GeneralPage
    {
        /// <summary>
        /// Used by OnError as the page to reload.
        /// </summary>
        public const string Path = "~/module/CallChargeSetting/TimeTable_MultiSetting.aspx";

        /// <summary>
        /// Filled from the query string in each handler; a new page object serves every request, so
        /// without that read they stay 1, 0 and empty.
        /// </summary>
        public int iTable = 1;
        public int iPbx = 0;
        public string strSelectedPbxName = "";

        protected override void OnPreLoad(EventArgs e)
        {
            PageSelected = typeof(TimeTable_MultiSetting);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 29", "Page_Load: Start");

            if (!Page.IsPostBack)
            {
                // Hidden fields carry the pending-save state across postbacks; "1" means the
                // caller passed flag or timesettingflag, and Cancel forwards that state.
                saveFlag.Value = "0";
                localSaveFlag.Value = "0";
                timesettingSaveFlag.Value = "0";

                String strMsg = objMultilingual.GetText("There is non saved data. Continue?");
                // Escapes apostrophes so the translated message stays inside the single-quoted
                // JavaScript string of the onclick handler, whose return value decides whether the
                // click posts back.
                strMsg = strMsg.Replace("'", "\\'");
                btn_multisetting_cancel.Attributes["onclick"] = "return CofirmCancel('" + strMsg + "');";

                ContentPlaceHolder content = null;
                if (Page.Master.FindControl("content") != null)
                {
                    content = (ContentPlaceHolder)Page.Master.FindControl("content");
                }
                else
                {
                    logger.Debug(DEBUGLOG.TIMETABLE, "Ln 42", "Master page null");
                    return;
                }

                // Set multilingual
                SetLanguage(content.Controls);

                try
                {
                    // A missing parameter makes Parse throw on null, and a non-number throws
                    // FormatException; either case lands in the catch, which redirects.
                    iTable = Int32.Parse(Request.QueryString.Get("table"));
                    iPbx = Int32.Parse(Request.QueryString.Get("id"));
                    strSelectedPbxName = Request.QueryString.Get("name");
                    // Accepted ranges are id 0 to 8 and table 1 to 4, so table=5 or id=-1 goes
                    // back to the call charge setting page.
                    if (iPbx < 0 || iPbx > 8 || iTable < 1 || iTable > 4)
                    {
                        Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx");
                    }

                    String strFlag = Request.QueryString.Get("flag");
                    // Only presence is checked, so any value, even an empty one, sets the flag.
                    if (strFlag != null)
                    {
                        saveFlag.Value = "1";
                    }

                    strFlag = Request.QueryString.Get("timesettingflag");
                    if (strFlag != null)
                    {
                        timesettingSaveFlag.Value = "1";
                    }
                }
                catch
                {
                    logger.Debug(DEBUGLOG.TIMETABLE, "Ln 58", "Incorrect query string");
                    Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx");
                }

                InitDayDropDownList();
                // Binds the requested table at page index 0, which matches day 0 (Sunday), the
                // first entry of the freshly filled day list.
                BindData(iTable, 0);
            }

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 63", "Page_Load: End");
        }

        protected void dg_timesetting_OnDataBound(object sender, GridViewRowEventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 75", "dg_timesetting_OnDataBound: Start");

            for (int i = 0; i < e.Row.Cells.Count; i++)
            {
                // Every cell of the reported row is passed through GetText, so cell texts that
                // match a translation key are shown translated.
                e.Row.Cells[i].Text = objMultilingual.GetText(e.Row.Cells[i].Text);
            }

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 79", "dg_timesetting_OnDataBound: End");
        }

        protected void dgv_multisetting_onRowCreated(object sender, GridViewRowEventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 88", "dgv_multisetting_onRowCreated: Start");

            // Only the header is rewritten: cell i gets hour i - 1, and cell 0 keeps its text.
            if (e.Row.RowType == DataControlRowType.Header)
            {
                String strLongTimePattern = System.Globalization.DateTimeFormatInfo.CurrentInfo.LongTimePattern;
                for (int i = 1; i < e.Row.Cells.Count; i++)
                {
                    // A long time pattern that starts with "H" is a 24-hour format in .NET, so the
                    // hours show as 0 to 23. Otherwise cell 1 shows "AM:12", cell 13 shows
                    // "PM:12", cell 10 shows 9 and cell 15 shows 2.
                    if (strLongTimePattern.Substring(0, 1).Equals("H"))
                    {
                        e.Row.Cells[i].Text = (i - 1).ToString();
                    }
                    else
                    {
                        int number = i - 1;
                        if (number == 12)
                        {
                            e.Row.Cells[i].Text = "PM:12";
                        }
                        else if (number == 0)
                        {
                            e.Row.Cells[i].Text = "AM:12";
                        }
                        else if (number < 12)
                        {
                            e.Row.Cells[i].Text = number.ToString();
                        }
                        else if (i > 12)
                        {
                            e.Row.Cells[i].Text = (number - 12).ToString();
                        }
                    }
                }
            }

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 126", "dgv_multisetting_onRowCreated: End");
        }

        protected void btn_multisetting_ok_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 135", "btn_multisetting_ok_Click: Start");

            try
            {
                // On a postback the fields hold their initial values, so the query string is read
                // again; if that fails, 1, 0 and an empty name are used.
                iTable = Int32.Parse(Request.QueryString.Get("table"));
                iPbx = Int32.Parse(Request.QueryString.Get("id"));
                strSelectedPbxName = Request.QueryString.Get("name");
            }
            catch
            {
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 58", "Incorrect query string");
            }

            // 0 means every checked hour was written; 1 means an exception stopped the writing.
            int saveStatus = StoreMultisetting();

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 137", "saveStatus:" + saveStatus.ToString());

            if (saveStatus == 0)
            {
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 140", "No error, redirect");
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 141", "btn_multisetting_ok_Click: End");

                // The PBX name is URL-encoded so spaces or ampersands in it keep the query string
                // intact; a successful save always adds timesettingflag=true.
                string url = TimeTable_TimeSetting.Path + "?id=" + (iPbx) + "&name=" +
                    HttpUtility.UrlEncode(strSelectedPbxName) + "&table=" + iTable + "&timesettingflag=true";

                // The flag parameter is passed along so it survives the round trip.
                if (Request.QueryString.Get("flag") != null)
                {
                    url += "&flag=true";
                }

                Response.Redirect(url);
            }
            else
            {
                // The user stays on this page; rows written before the exception stay changed in
                // the DataSet, which has already been stored back.
                MessageBox("The time settings were not saved.");
            }

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 148", "btn_multisetting_ok_Click: End");
        }

        protected void btn_multisetting_cancel_Click(object sender, EventArgs e)
        {
            try
            {
                iTable = Int32.Parse(Request.QueryString.Get("table"));
                iPbx = Int32.Parse(Request.QueryString.Get("id"));
                strSelectedPbxName = Request.QueryString.Get("name");
            }
            catch
            {
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 58", "Incorrect query string");
            }

            string url = TimeTable_TimeSetting.Path + "?id=" + (iPbx) + "&name=" + HttpUtility.UrlEncode(strSelectedPbxName) + "&table=" + iTable;
            // Either hidden field at "1" makes Cancel pass timesettingflag on to the next page.
            if (localSaveFlag.Value.Equals("1") || timesettingSaveFlag.Value.Equals("1"))
            {
                url += "&timesettingflag=true";
            }

            if (Request.QueryString.Get("flag") != null)
            {
                url += "&flag=true";
            }

            Response.Redirect(url);
        }

        private int StoreMultisetting()
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 202", "StoreMultisetting: Start");

            int iSaved = 0;

            int iDayOfWeek = 0;
            // The day index 0 to 7 from the week list is used as the row number in the table; an
            // unparsable value falls back to row 0.
            if (!Int32.TryParse(ddl_multisetting_week.SelectedValue, out iDayOfWeek))
            {
                iDayOfWeek = 0;
            }

            // With the empty default DataSet the table lookup gives null, so the first checked
            // hour throws and the status becomes 1.
            DataSet ds = SessionData<DataSet>.GetSessionData(Page.Session, SessionData<DataSet>.TIME_SETTING_DATASET,
                SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET); // All time setting

            try
            {
                iTable = Int32.Parse(Request.QueryString.Get("table"));
                iPbx = Int32.Parse(Request.QueryString.Get("id"));
                strSelectedPbxName = Request.QueryString.Get("name");
            }
            catch
            {
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 58", "Incorrect query string");
            }

            try
            {
                // Example: table 2, day 3, code P and boxes 9 and 10 checked set
                // ds.Tables["2"].Rows[3]["9"] and ["10"] to "P"; unchecked hours keep their
                // earlier codes.
                for (int i = 0; i < 24; i++)
                {
                    // Check boxes are found by name inside the content placeholder, and a missing
                    // box is skipped.
                    Object selCheckBox = Page.Master.FindControl("content").FindControl("chk_multisetting_" + i.ToString());
                    if (selCheckBox != null)
                    {
                        HtmlInputCheckBox checkBox = (HtmlInputCheckBox)selCheckBox;

                        if (checkBox.Checked)
                        {
                            ds.Tables[iTable.ToString()].Rows[iDayOfWeek][i.ToString()] = ddl_multisetting_ope.SelectedValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                iSaved = 1;
            }

            // Written back whatever the status, so a partial update stays in the session.
            SessionData<DataSet>.SetIntSessionData(Page.Session, SessionData<DataSet>.TIME_SETTING_DATASET, ds);

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 240", "status:" + iSaved.ToString());
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 241", "StoreMultisetting: End");

            return iSaved;
        }

        private void BindData(int iSelTable, int iSelDay)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 247", "BindData: Start");

            DataSet ds = SessionData<DataSet>.GetSessionData(Page.Session, SessionData<DataSet>.TIME_SETTING_DATASET,
                SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET);

            // The page index is the day number, so the grid's paging decides which rows are shown
            // for the selected day.
            dgv_multisetting.PageIndex = iSelDay;
            // Tables are looked up by the table number as text, so table 3 uses ds.Tables["3"].
            dgv_multisetting.DataSource = ds.Tables[iSelTable.ToString()];
            dgv_multisetting.DataBind();

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 255", "BindData: End");
        }

        private void InitDayDropDownList()
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 262", "InitDayDropDownList: Start");

            ddl_multisetting_week.Items.Clear();
            // Eight entries with values 0 to 7, Sunday to Saturday plus Holiday, matching the row
            // numbers StoreMultisetting writes to.
            for (int i = 0; i < 8; i++)
            {
                ddl_multisetting_week.Items.Add(new ListItem(objMultilingual.GetText(GetDay(i)), i.ToString()));
            }

            ddl_multisetting_ope.Items.Clear();
            // The codes O, P and E are both the stored values and the translation keys for their
            // display text.
            ddl_multisetting_ope.Items.Add(new ListItem(objMultilingual.GetText("O"),
                "O"));
            ddl_multisetting_ope.Items.Add(new ListItem(objMultilingual.GetText("P"),
                "P"));
            ddl_multisetting_ope.Items.Add(new ListItem(objMultilingual.GetText("E"),
                "E"));

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 268", "InitDayDropDownList: End");
        }

        protected string GetDay(int iDay)
        {
            String strRetValue = "";

            switch (iDay)
            {
                case 0: strRetValue = "Sunday"; break;
                case 1: strRetValue = "Monday"; break;
                case 2: strRetValue = "Tuesday"; break;
                case 3: strRetValue = "Wednesday"; break;
                case 4: strRetValue = "Thursday"; break;
                case 5: strRetValue = "Friday"; break;
                case 6: strRetValue = "Saturday"; break;
                case 7: strRetValue = "Holiday"; break;
                // Any number outside 0 to 7 returns an empty string.
                default: break;
            }

            return strRetValue;
        }

        protected void ddl_multisetting_week_SelectedIndexChanged(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 323", "ddl_multisetting_week_SelectedIndexChanged: Start");

            ContentPlaceHolder content = GetContentPlaceHolder();

            try
            {
                // Unchecks all 24 hour boxes so choices made for the previous day are not carried
                // into the new one; a missing box or placeholder throws, and the exception is
                // logged.
                for (int i = 0; i < 24; i++)
                {
                    HtmlInputCheckBox checkbox = (HtmlInputCheckBox)content.FindControl("chk_multisetting_" + i.ToString());
                    checkbox.Checked = false;
                }

                iTable = Int32.Parse(Request.QueryString.Get("table"));
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.ToString());
            }

            int iSelDay = 0;
            // An unparsable day ends the handler without rebinding.
            if (!Int32.TryParse(ddl_multisetting_week.SelectedValue, out iSelDay))
            {
                return;
            }

            // bind data
            BindData(iTable, iSelDay);

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 345", "ddl_multisetting_week_SelectedIndexChanged: End");
        }

        private ContentPlaceHolder GetContentPlaceHolder()
        {
            ContentPlaceHolder content = null;

            // Returns null when the master page has no control named content, so callers must
            // handle null.
            if (this.Page.Master.FindControl("content") != null)
            {
                content = (ContentPlaceHolder)this.Page.Master.FindControl("content");
            }
            return content;
        }

        #region Set multilingual
        protected void SetLanguage(ControlCollection ctrl)
        {
            foreach (Control c in ctrl)
            {
                if (c.GetType().ToString() == "System.Web.UI.WebControls.Label")
                {
                    Label lbl = (Label)c;
                    lbl.Text = objMultilingual.GetText(lbl.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.Button")
                {
                    Button btn = (Button)c;
                    btn.Text = objMultilingual.GetText(btn.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.LinkButton")
                {
                    LinkButton lb = (LinkButton)c;
                    lb.Text = objMultilingual.GetText(lb.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.HyperLink")
                {
                    HyperLink hl = (HyperLink)c;
                    hl.Text = objMultilingual.GetText(hl.Text);
                }
                else if (c.GetType().ToString() == "IxmeNo.GridView")
                {
                    GridView gv = (GridView)c;
                    for (int i = 0; i < gv.Columns.Count; i++)
                    {
                        gv.Columns[i].HeaderText = objMultilingual.GetText(gv.Columns[i].HeaderText);
                    }
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.CheckBox")
                {
                    CheckBox cb = (CheckBox)c;
                    cb.Text = objMultilingual.GetText(cb.Text);
                }
                if (c.HasControls())
                {
                    SetLanguage(c.Controls);
                }
            }
        }

        #endregion

        protected override void OnError(EventArgs e)
        {
            // The reload uses the bare path with no query string, so Page_Load then finds no table
            // parameter and sends the user on to the call charge setting page.
            if (Server.GetLastError().GetBaseException() is HttpRequestValidationException)
            {
                Response.Redirect(Path);
            }
        }
    }
}
