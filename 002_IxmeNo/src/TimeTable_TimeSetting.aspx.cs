/*
 * Edits one of four time tables for a PBX: an 8-row grid of 24 hourly O/P/E choices held in a
 * DataSet in session under TIME_SETTING_DATASET, where each DataTable is named by its table
 * number. The PBX id, the PBX name and the table number come from the query string. The hours are
 * shown as two 12-column grids, AM and PM, both bound to the same DataTable; the handlers disable
 * the link of the half on screen, and BindData and StoreTimeSetting use that enabled state to pick
 * a grid. Switching halves, saving, copying and bulk editing first write the visible dropdowns
 * back into the session table; save, cancel and bulk edit then redirect, while copy opens a popup.
 * Two hidden fields carry the flag and timesettingflag markers across postbacks so each redirect
 * can pass them on.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using LogFacility;

namespace IxmeNo
{
    public partial class TimeTable_TimeSetting : GeneralPage
    {
        /// <summary>
        /// Runs before Page_Load on every request, GET or postback, and sets PageSelected to this
        /// page's type.
        /// </summary>
        protected override void OnPreLoad(EventArgs e)
        {
            PageSelected = typeof(TimeTable_TimeSetting);
        }

        /// <summary>
        /// Address of this page with no query string. OnError redirects here, and because id is
        /// then missing, Page_Load sends the user on to the call charge setting page.
        /// </summary>
        public static string Path = "~/module/CallChargeSetting/TimeTable_TimeSetting.aspx";
        /// <summary>
        /// A plain field, reset on each request. The AM/PM, save, cancel, copy and bulk-edit
        /// handlers parse it again from the query string before using it.
        /// </summary>
        public int iTable = 1;
        /// <summary>
        /// PBX number from the id query value; Page_Load accepts only 0 to 8. It is a plain field,
        /// so if a handler fails to parse id, it stays 0.
        /// </summary>
        public int iPbx;
        /// <summary>
        /// PBX name from the query string. It is shown HTML-encoded and passed on URL-encoded in
        /// redirects.
        /// </summary>
        public String strPbxName = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 33", "Page_Load: Start");

            // Setup runs only on the first GET; on postbacks this method only logs and leaves the
            // work to the event handlers.
            if (!Page.IsPostBack)
            {
                localSaveFlag.Value = "0";
                String confirmValue = objMultilingual.GetText("There is non saved data. Continue?");
                // Escapes single quotes so the translated text can sit inside the single-quoted
                // JavaScript string built below, e.g. it's becomes it\'s.
                confirmValue = confirmValue.Replace("'", "\\'");
                btn_timesetting_cancel.Attributes.Add("onclick", "return CofirmCancel('" + confirmValue + "');");
                btn_timesetting_copy.Attributes.Add("onclick", "return CofirmCancel('" + confirmValue + "');");
                ContentPlaceHolder content = null;
                // Without the content placeholder the page stops here, so nothing is translated or
                // bound.
                if (Page.Master.FindControl("content") != null)
                    content = (ContentPlaceHolder)Page.Master.FindControl("content");
                else
                {
                    logger.Debug(DEBUGLOG.TIMETABLE, "Ln 45", "Master page is null");
                    return;
                }
                SetLanguage(content.Controls);

                try
                {
                    // int.Parse throws on a missing or non-numeric id or table, and the catch
                    // turns that into a redirect back to the call charge setting page.
                    iPbx = int.Parse(Request.QueryString.Get("id"));
                    strPbxName = Request.QueryString.Get("name");
                    iTable = int.Parse(Request.QueryString.Get("table"));
                    // Allowed ranges are PBX 0 to 8 and table 1 to 4; the table number is also the
                    // DataTable name. Response.Redirect ends the request by throwing
                    // ThreadAbortException, which the catch below also receives and answers with
                    // the same redirect.
                    if (iPbx < 0 || iPbx > 8 || iTable < 1 || iTable > 4)
                        Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx");

                    // Only the presence of these markers counts, not their value; the hidden
                    // fields keep them for the postback handlers.
                    if (Request.QueryString.Get("timesettingflag") != null)
                        localSaveFlag.Value = "1";

                    if (Request.QueryString.Get("flag") != null)
                        saveFlag.Value = "1";
                }
                catch (Exception ex)
                {          
                    logger.Debug(DEBUGLOG.TIMETABLE, "Ln 62", ex.Message);
                    Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx");
                }

                // The name comes from the query string, and Label text is rendered as is, hence
                // the HTML encoding.
                lbl_timesetting_pbx.Text = iPbx.ToString() + ":" + HttpUtility.HtmlEncode(strPbxName);
                // The translation key is built from the number, e.g. table 3 looks up "Table 3".
                lbl_timesetting_table.Text = objMultilingual.GetText("Table " + iTable.ToString());
                BindData();
            }

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 78", "Page_Load: End");
        }

        /// <summary>
        /// Walks the control tree depth first. It passes the text of each label, button, link
        /// button, hyperlink and check box, and each grid column header, through the translator.
        /// Matching is on the exact runtime type name, so controls of derived types are not
        /// translated, though their children still are.
        /// </summary>
        protected void SetLanguage(ControlCollection ctrl)
        {
            foreach (Control c in ctrl)
            {
                if (c.GetType().ToString() == "System.Web.UI.WebControls.Label")
                {
                    Label lbl = (Label)c;
                    lbl.Text = objMultilingual.GetText(lbl.Text);
                }
                if (c.GetType().ToString() == "System.Web.UI.WebControls.Button")
                {
                    Button btn = (Button)c;
                    btn.Text = objMultilingual.GetText(btn.Text);
                }
                if (c.GetType().ToString() == "System.Web.UI.WebControls.LinkButton")
                {
                    LinkButton lbtn = (LinkButton)c;
                    lbtn.Text = objMultilingual.GetText(lbtn.Text);
                }
                if (c.GetType().ToString() == "System.Web.UI.WebControls.HyperLink")
                {
                    HyperLink lnk = (HyperLink)c;
                    lnk.Text = objMultilingual.GetText(lnk.Text);
                }
                if (c.GetType().ToString() == "System.Web.UI.WebControls.GridView")
                {
                    GridView gdv = (GridView)c;
                    for (int i = 0; i < gdv.Columns.Count; i++)
                    {
                        gdv.Columns[i].HeaderText = objMultilingual.GetText(gdv.Columns[i].HeaderText);
                    }
                }
                if (c.GetType().ToString() == "System.Web.UI.WebControls.CheckBox")
                {
                    CheckBox chk = (CheckBox)c;
                    chk.Text = objMultilingual.GetText(chk.Text);
                }

                if (c.HasControls())
                    SetLanguage(c.Controls);
            }
        }

        /// <summary>
        /// Maps a stored cell value to the index of its dropdown item, which BindData adds in the
        /// order O, P, E. For example, "E" gives 2. Any other text, lower case included, falls back
        /// to 0, so the dropdown shows O.
        /// </summary>
        protected int GetOPE(string ope)
        {
            if (ope == "O")
                return 0;
            if (ope == "P")
                return 1;
            if (ope == "E")
                return 2;
            return 0;
        }

        protected void RefreshTimeSetting()
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 166", "RefreshTimeSetting: Start");

            BindData();
            
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 168", "RefreshTimeSetting: End");
        }

        /// <summary>
        /// Binds both grids to the current table, then fills the twelve dropdowns per row of only
        /// the half on screen. The table must have at least eight rows and twenty-five columns.
        /// Column 0 is not read here; AM hours come from ordinals 1 to 12 and PM hours from 13 to
        /// 24.
        /// </summary>
        protected void BindData()
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 175", "BindData: Start");

            DataSet timeSettingDataSet = SessionData<DataSet>.GetSessionData(Session, "TIME_SETTING_DATASET",
                SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET);

            StringBuilder ddlTimesetting_Id = new StringBuilder();

            // iTable must be set before this runs, because the DataTable is looked up by its
            // number as a name. An unknown name returns null, and the loops below then throw.
            dgv_timesetting_am.DataSource = timeSettingDataSet.Tables[iTable.ToString()];
            dgv_timesetting_am.DataBind();

            dgv_timesetting_pm.DataSource = timeSettingDataSet.Tables[iTable.ToString()];
            dgv_timesetting_pm.DataBind();

            for (int i = 0; i < 8; i++ )
            {
                for (int j = 0; j < 12; j++)
                {
                    // Clears and reuses the builder to form the ids ddl_timesetting_ope0 to
                    // ddl_timesetting_ope11, one per hour column in each grid row.
                    ddlTimesetting_Id.Length = 0;
                    ddlTimesetting_Id.Append("ddl_timesetting_ope");
                    ddlTimesetting_Id.Append(j.ToString());
                    // An enabled PM link means the AM grid is shown. For example, row 2 with j 5
                    // sets the AM dropdown from ordinal column 6; in the PM half the same j reads
                    // ordinal 18.
                    if (lb_timesetting_pm.Enabled)
                    {
                        DropDownList ddl = (DropDownList)dgv_timesetting_am.Rows[i].FindControl(ddlTimesetting_Id.ToString());
                        ddl.Items.Clear();
                        ddl.Items.Add(new ListItem(objMultilingual.GetText("O"), "O"));
                        ddl.Items.Add(new ListItem(objMultilingual.GetText("P"), "P"));
                        ddl.Items.Add(new ListItem(objMultilingual.GetText("E"), "E"));
                        ddl.SelectedIndex = GetOPE(timeSettingDataSet.Tables[iTable.ToString()].Rows[i][j + 1].ToString());
                    }
                    else
                    {
                        DropDownList ddl = (DropDownList)dgv_timesetting_pm.Rows[i].FindControl(ddlTimesetting_Id.ToString());
                        ddl.Items.Clear();
                        ddl.Items.Add(new ListItem(objMultilingual.GetText("O"), "O"));
                        ddl.Items.Add(new ListItem(objMultilingual.GetText("P"), "P"));
                        ddl.Items.Add(new ListItem(objMultilingual.GetText("E"), "E"));
                        ddl.SelectedIndex = GetOPE(timeSettingDataSet.Tables[iTable.ToString()].Rows[i][j + 13].ToString());
                    }
                }
            }

            // Picks the header style from the current culture's long time pattern. A leading
            // upper-case H means a 24-hour clock. A pattern starting with h, or with the AM/PM
            // designator, takes the 12-hour branch.
            string formatString = System.Globalization.DateTimeFormatInfo.CurrentInfo.LongTimePattern;

            if (formatString.Substring(0, 1).Equals("H"))
            {
                // for 24 Hour Format 
                lb_timesetting_am.Text = "00-11";
                lb_timesetting_pm.Text = "12-23";

                // Header cell 0 is left as is, and cells 1 to 12 are hours. For example, j 1 gives
                // 0 and 12, and j 12 gives 11 and 23.
                for (int j = 1; j < 13; j++)
                {
                    dgv_timesetting_am.HeaderRow.Cells[j].Text = (j - 1).ToString();
                    dgv_timesetting_pm.HeaderRow.Cells[j].Text = (j + 11).ToString();
                }
            }
            else
            {
                // for AM-PM format
                lb_timesetting_am.Text = "AM";
                lb_timesetting_pm.Text = "PM";

                // In 12-hour style both halves show 12, 1, ..., 11, so j 1 is labelled 12 and j 5
                // is labelled 4.
                for (int j = 1; j < 13; j++)
                {
                    if (j == 1)
                    {
                        dgv_timesetting_am.HeaderRow.Cells[j].Text = "12";
                        dgv_timesetting_pm.HeaderRow.Cells[j].Text = "12";
                    }
                    else
                    {
                        dgv_timesetting_am.HeaderRow.Cells[j].Text = (j - 1).ToString();
                        dgv_timesetting_pm.HeaderRow.Cells[j].Text = (j - 1).ToString();
                    }
                }
            }

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 241", "BindData: End");
        }

        /// <summary>
        /// Copies the twelve dropdown values of each of the eight rows of the visible half into the
        /// session table, then stores the DataSet back. An enabled AM link means the PM grid is
        /// shown. Unlike BindData, columns here are addressed by name: PM j 3 writes the column
        /// named "15", and AM j 3 writes the column named "3".
        /// </summary>
        protected void StoreTimeSetting()
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 249", "StoreTimeSetting: Start");

            string ddlTimesetting_Id = "";
            DataSet timeSettingDataSet = SessionData<DataSet>.GetSessionData(Session, "TIME_SETTING_DATASET",
                SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET);

            if (lb_timesetting_am.Enabled)
            {
                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 12; j++)
                    {
                        ddlTimesetting_Id = "ddl_timesetting_ope" + j.ToString();
                        DropDownList ddl = (DropDownList)dgv_timesetting_pm.Rows[i].FindControl(ddlTimesetting_Id);
                        timeSettingDataSet.Tables[iTable.ToString()].Rows[i][(j + 12).ToString()] = ddl.SelectedValue;
                    }
                }
            }
            else
            {
                for (int i = 0; i < 8; i++)
                {
                    for (int j = 0; j < 12; j++)
                    {
                        ddlTimesetting_Id = "ddl_timesetting_ope" + j.ToString();
                        DropDownList ddl = (DropDownList)dgv_timesetting_am.Rows[i].FindControl(ddlTimesetting_Id);
                        timeSettingDataSet.Tables[iTable.ToString()].Rows[i][(j).ToString()] = ddl.SelectedValue;
                    }
                }
            }

            SessionData<DataSet>.SetIntSessionData(Session, "TIME_SETTING_DATASET", timeSettingDataSet);

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 290", "StoreTimeSetting: End");
        }

        /// <summary>
        /// Switches to the PM half. The AM grid, still holding the user's choices, is read into
        /// ordinal columns 1 to 12, e.g. ddl_timesetting_ope0 of row 0 goes to Rows[0][1].
        /// </summary>
        protected void lb_timesetting_pm_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 308", "lb_timesetting_pm_Click: Start");

            lb_timesetting_pm.Enabled = false;
            lb_timesetting_am.Enabled = true;
            dgv_timesetting_pm.Visible = true;
            dgv_timesetting_am.Visible = false;
            iTable = int.Parse(Request.QueryString.Get("table"));

            string ddlTimesetting_Id = "";
            DataSet timeSettingDataSet = SessionData<DataSet>.GetSessionData(Session, "TIME_SETTING_DATASET",
                SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET);
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 12; j++)
                {
                    ddlTimesetting_Id = "ddl_timesetting_ope" + j.ToString();
                    DropDownList ddl = (DropDownList)dgv_timesetting_am.Rows[i].FindControl(ddlTimesetting_Id);
                    timeSettingDataSet.Tables[iTable.ToString()].Rows[i][j + 1] = ddl.SelectedValue;
                }
            }
            SessionData<DataSet>.GetSessionData(Session, "TIME_SETTING_DATASET", timeSettingDataSet);
            
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 330", "lb_timesetting_pm_Click: End");
        }

        /// <summary>
        /// Mirror of the PM switch: it shows the AM grid and reads the PM dropdowns 0 to 11 into
        /// ordinal columns 13 to 24. For example, j 12 reads ddl_timesetting_ope0 into column 13.
        /// </summary>
        protected void lb_timesetting_am_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 340", "lb_timesetting_am_Click: Start");

            lb_timesetting_am.Enabled = false;
            lb_timesetting_pm.Enabled = true;
            dgv_timesetting_am.Visible = true;
            dgv_timesetting_pm.Visible = false;
            iTable = int.Parse(Request.QueryString.Get("table"));

            string ddlTimesetting_Id = "";
            DataSet timeSettingDataSet = SessionData<DataSet>.GetSessionData(Session, "TIME_SETTING_DATASET",
                SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET);
            for (int i = 0; i < 8; i++)
            {
                for (int j = 12; j < 24; j++)
                {
                    ddlTimesetting_Id = "ddl_timesetting_ope" + (j - 12).ToString();
                    DropDownList ddl = (DropDownList)dgv_timesetting_pm.Rows[i].FindControl(ddlTimesetting_Id);
                    timeSettingDataSet.Tables[iTable.ToString()].Rows[i][j + 1] = ddl.SelectedValue;
                }
            }
            SessionData<DataSet>.GetSessionData(Session, "TIME_SETTING_DATASET", timeSettingDataSet);
            
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 362", "lb_timesetting_am_Click: End");
        }

        /// <summary>
        /// Writes the visible half into the session table, keeps a copy of the whole DataSet under
        /// TIME_SETTING_DATASET_TEMP, and returns to the timetable page.
        /// </summary>
        protected void btn_timesetting_save_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 367", "btn_timesetting_save_Click: Start");

            try
            {
                iPbx = int.Parse(Request.QueryString.Get("id"));
                strPbxName = Request.QueryString.Get("name");
                iTable = int.Parse(Request.QueryString.Get("table"));
                StoreTimeSetting();
            }
            catch (Exception ex)
            {
                // After a parse or store failure, the copy and redirect below still run with
                // whatever was parsed. If id fails, the redirect carries PBX 0, an empty name and
                // table 1.
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 62", "Incorrect query string");
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                MessageBox("Time settings not saved.");
            }

            DataSet timeSettingDataSet = SessionData<DataSet>.GetSessionData(Session, "TIME_SETTING_DATASET",
                SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET);

            DataSet timeSettingDataSet_temp = new DataSet();

            // DataSet.Copy duplicates structure and rows, so later edits to the session DataSet
            // leave this copy unchanged.
            timeSettingDataSet_temp = timeSettingDataSet.Copy();

            SessionData<DataSet>.SetIntSessionData(Session, "TIME_SETTING_DATASET_TEMP", timeSettingDataSet_temp);

            String value = iPbx.ToString();

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 371", "Redirect to timetable page");
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 372", "btn_timesetting_save_Click: End");

            string url = TimeTable.Path + "?id=" + value + "&name=" + HttpUtility.UrlEncode(strPbxName) + "&table=" + iTable.ToString();
            // Either marker, the one from the timetable page or the one kept from the bulk edit
            // page, is passed on as flag=true.
            if (saveFlag.Value == "1" || localSaveFlag.Value == "1")
                url += "&flag=true";

            Response.Redirect(url);
        }

        /// <summary>
        /// Leaves without storing the grids; the client-side confirm attached in Page_Load runs
        /// first. Only saveFlag is passed on here, not localSaveFlag.
        /// </summary>
        protected void btn_timesetting_cancel_Click(object sender, EventArgs e)
        {
            try
            {
                iPbx = int.Parse(Request.QueryString.Get("id"));
                strPbxName = Request.QueryString.Get("name");
                iTable = int.Parse(Request.QueryString.Get("table"));
            }
            catch
            {
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 62", "Incorrect query string");
            }

            String value = iPbx.ToString();

            string url = TimeTable.Path + "?id=" + value + "&name=" + HttpUtility.UrlEncode(strPbxName) + "&table=" + iTable.ToString();
            if (saveFlag.Value == "1")
            {
                url += "&flag=true";
            }
            Response.Redirect(url);
        }

        /// <summary>
        /// Stores the visible half, then opens the bulk edit page for the same PBX and table.
        /// localSaveFlag is sent as timesettingflag, the marker Page_Load turns back into
        /// localSaveFlag.
        /// </summary>
        protected void btn_timesetting_multisetting_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 390", "btn_timesetting_multisetting_Click: Start");

            try
            {
                iPbx = int.Parse(Request.QueryString.Get("id"));
                strPbxName = Request.QueryString.Get("name");
                iTable = int.Parse(Request.QueryString.Get("table"));
            }
            catch
            {
                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 62", "Incorrect query string");
            }

            StoreTimeSetting();

            String value = iPbx.ToString();

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 394", "Redirect to multisetting page");
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 395", "btn_timesetting_multisetting_Click: End");

            string path = "~/module/CallChargeSetting/TimeTable_MultiSetting.aspx";
            string url = path + "?id=" + value + "&name=" + HttpUtility.UrlEncode(strPbxName) + "&table=" + iTable.ToString();
            if (localSaveFlag.Value.Equals("1"))
                url += "&timesettingflag=true";
            if (saveFlag.Value == "1")
                url += "&flag=true";

            Response.Redirect(url);
        }

        /// <summary>
        /// Raised for each row the grids create, header included, so the cell 0 text of every such
        /// row passes through the translator.
        /// </summary>
        protected void dgv_timesetting_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 401", "dgv_timesetting_RowDataBound: Start");

            e.Row.Cells[0].Text = objMultilingual.GetText(e.Row.Cells[0].Text);

            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 404", "dgv_timesetting_RowDataBound: End");
        }

        /// <summary>
        /// Stores the visible half so the session table holds the on-screen choices before the
        /// popup opens. It then registers a startup script that opens CopyDay.aspx with the table
        /// number; passing true makes ASP.NET add the script tags.
        /// </summary>
        protected void btn_timesetting_copy_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 410", "btn_timesetting_copy_Click: Start");

            try
            {
                iPbx = int.Parse(Request.QueryString.Get("id"));
                strPbxName = Request.QueryString.Get("name");
                iTable = int.Parse(Request.QueryString.Get("table"));
            }
            catch
            {

                logger.Debug(DEBUGLOG.TIMETABLE, "Ln 62", "Incorrect query string");
            }

            StoreTimeSetting();

            string strConfirmValue = "initPopUp();showPopWin('../../popup/CopyDay.aspx?Table=" + iTable.ToString() + "',300,150,null);";
            Page.ClientScript.RegisterStartupScript(typeof(TimeTable_TimeSetting), "copytable", strConfirmValue, true);
            
            logger.Debug(DEBUGLOG.TIMETABLE, "Ln 415", "btn_timesetting_copy_Click: End");
        }

        /// <summary>
        /// Handles only request validation failures, such as markup-like text in a posted field, by
        /// redirecting to this page's bare address. Other errors are not handled here.
        /// </summary>
        protected override void OnError(EventArgs e)
        {
            var ex = Server.GetLastError().GetBaseException();

            if (ex is HttpRequestValidationException)
            {
                Response.Redirect(Path);
            }
        }

    }
}
