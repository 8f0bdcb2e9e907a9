/*
 * Lets a user edit the leading digits of each location in one PBX's charge table, where the PBX is
 * chosen by the "id" and "name" query-string values. On the first request, Page_Load translates
 * the controls and loads the matching rows from the SQLite charge_table into a DataSet kept in
 * session, then binds that DataSet to the grid. On every paging, OK and Apply postback,
 * SetLeadingDigits first copies the visible text boxes back into that session DataSet. OK and
 * Apply then validate the values with CheckLeadingNumber and write all rows in one transaction
 * through SaveLeadingDigit. SaveLeadingDigit returns a status code 0–3, which ShowErrorMessage
 * turns into a message. Each button handler reads iPbx again from the query string, because a new
 * page instance serves every request and its fields start empty.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Threading;
using System.Data.SQLite;

namespace IxmeNo
{
    public partial class ChargeTable_LeadingDigits : GeneralPage
    {
        /// <summary>
        /// Used by OnError to send the user back to this page.
        /// </summary>
        public const string Path = "~/module/CallChargeSetting/ChargeTable_LeadingDigits.aspx";
        public string strPbxName = "";
        /// <summary>
        /// Selects the PBX rows in both the SELECT and the UPDATE, so it must be set from the query
        /// string before either runs.
        /// </summary>
        public int iPbx;
        /// <summary>
        /// Static, so it is shared by every request in the application domain and lets only one
        /// SaveLeadingDigit run at a time in this process.
        /// </summary>
        private static object databaseLock = new object();

        protected override void OnPreLoad(EventArgs e)
        {
            // Records this page's type in the GeneralPage base before Load runs.
            base.PageSelected = typeof(ChargeTable_LeadingDigits);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 32", "[LeadingDigits]Page_Load: Start");
            // Loads only on the first request; a postback must keep the session DataSet that holds
            // the user's unsaved edits.
            if (!Page.IsPostBack)
            {
                // Reset here and again by Apply after a successful save.
                saveFlag.Value = "0";
                string strCancelMsg = this.objMultilingual.GetText("There is non saved data. Continue?");

                //javascript cannot have \', so Server.HtmlEncode cannot be used
                strCancelMsg = strCancelMsg.Replace("'", "\\'");
                // The handler returns whatever CofirmCancel returns, so a false result stops the
                // form submit and the server-side cancel never runs.
                btn_leadingdigit_top_cancel.Attributes["onclick"] = "return CofirmCancel('" + strCancelMsg + "');";
                btn_leadingdigit_bottom_cancel.Attributes["onclick"] = "return CofirmCancel('" + strCancelMsg + "');";
                
                // Without a "content" placeholder, Page_Load returns before loading data, and the
                // grid stays empty.
                ContentPlaceHolder mcph;
                //Master Page setting
                if (Page.Master.FindControl("content") != null)
                    mcph = (ContentPlaceHolder)Page.Master.FindControl("content");
                else
                    return;

                SetLanguage(mcph.Controls);
                
                //PBX index and name
                try
                {
                    // A missing id passes null to int.Parse, and a non-numeric or overflowing id
                    // also makes int.Parse throw; the catch redirects in those cases too. Only ids
                    // 0 to 8 are kept, so id=9 redirects.
                    iPbx = int.Parse(Request.QueryString.Get("id"));
                    strPbxName = Request.QueryString.Get("name");
                    if(iPbx < 0 || iPbx > 8)
                    {
                        Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx");
                    }
                }
                catch
                {
                    logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 59", "[LeadingDigits]PBX id query string incorrect");
                    Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx");
                }

                //Fill in title
                lbl_leadingnumber_pbx.Text = iPbx.ToString() + ":" + HttpUtility.HtmlEncode(strPbxName);
                
                // Must run before BindData, which reads the DataSet this call stores in session.
                InitDataFromDatabase();
                BindData();
            }
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 74","[LeadingDigits]Page_Load: End");
        }

        /// <summary>
        /// Translate the website language.
        /// </summary>
        /// <param name="ctrl">Current Page</param>
        protected void SetLanguage(System.Web.UI.ControlCollection ctrl)
        {
            // Translates the text of known control types by matching their exact runtime type
            // name, so a class derived from Label is not matched.
            foreach (System.Web.UI.Control c in ctrl)
            {
                if (c.GetType().ToString() == "System.Web.UI.WebControls.Label")
                {
                    System.Web.UI.WebControls.Label l = (System.Web.UI.WebControls.Label)c;
                    l.Text = objMultilingual.GetText(l.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.Button")
                {
                    System.Web.UI.WebControls.Button b = (System.Web.UI.WebControls.Button)c;
                    b.Text = objMultilingual.GetText(b.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.LinkButton")
                {
                    System.Web.UI.WebControls.LinkButton lb = (System.Web.UI.WebControls.LinkButton)c;
                    lb.Text = objMultilingual.GetText(lb.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.HyperLink")
                {
                    System.Web.UI.WebControls.HyperLink hl = (System.Web.UI.WebControls.HyperLink)c;
                    hl.Text = objMultilingual.GetText(hl.Text);
                }
                else if (c.GetType().ToString() == "IxmeNo.GridView")
                {
                    // Only column headers are translated, not the cell content.
                    GridView dgv = (GridView)c;
                    for (int j = 0; j < dgv.Columns.Count; j++)
                    {
                        dgv.Columns[j].HeaderText = objMultilingual.GetText(dgv.Columns[j].HeaderText);
                    }
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.FileUpload")
                {
                    System.Web.UI.WebControls.FileUpload file = (System.Web.UI.WebControls.FileUpload)c;
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.CheckBox")
                {
                    CheckBox cb = (CheckBox)c;
                    cb.Text = objMultilingual.GetText(cb.Text);
                }

                // Descends into every child whether or not the parent matched, so labels inside
                // grids and panels are reached too.
                if (c.HasControls())
                {
                    SetLanguage(c.Controls);
                }
            }
        }

        /// <summary>
        /// Bind the data to the DataGridView
        /// </summary>
        protected void BindData()
        {
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 142","[LeadingDigits]BindData: Start");
            //Bind the data to the DataGridView
            DataSet ds = (DataSet)SessionData<DataSet>.GetSessionData(Session, "CHARGE_TABLE_LEADING_DIGIT_DATASET",
                SessionData<DataSet>.DEFAULT_CHARGE_TABLE_LEADING_DIGIT_DATASET);

            // With a DataSet as its source and no DataMember, the grid shows the first table,
            // which is the one SetLeadingDigits and CheckLeadingNumber use as Tables[0].
            dgv_leadingdigit.DataSource = ds;
            dgv_leadingdigit.DataBind();
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 153", "[LeadingDigits]BindData: End");
        }

        /// <summary>
        /// Initialise data from Database
        /// </summary>
        protected void InitDataFromDatabase()
        {
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 161", "[LeadingDigits]InitDataFromDatabase: Start");

            // If the query fails, this DataSet has no tables, and later Tables[0] lookups throw.
            DataSet tempDataSet = GetDatasetFromDatabase(); //Get New Dataset

            SessionData<DataSet>.SetIntSessionData(Session, "CHARGE_TABLE_LEADING_DIGIT_DATASET", tempDataSet);
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 164", "[LeadingDigits]InitDataFromDatabase: End");
        }

        /// <summary>
        /// Gets the dataset from the database
        /// </summary>
        /// <returns>Dataset</returns>
        protected DataSet GetDatasetFromDatabase()
        {
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 175", "[LeadingDigits]GetDatasetFromDatabase: Start");
            string conString = SessionData<string>.GetSessionData(Session, "APPLICATION_CONNECTION_STRING", 
                SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);

            DataSet tempDataSet = new DataSet();
            try
            {
                // The connection is not opened here; Fill opens a closed connection and closes it
                // again. SetPassword has to come before that open.
                SQLiteConnection conn = new SQLiteConnection(conString);
                conn.SetPassword(WebConst.DB_PWD);
                // Reads only table 1 with ope 'P' for the current PBX; the adapter puts the result
                // in the DataSet's first table.
                SQLiteCommand cmd = new SQLiteCommand("SELECT location_number,leading_number FROM charge_table WHERE pbx_number = "
                + "@id AND table_number = @table AND ope = 'P'", conn);
                cmd.Parameters.Add("@id", DbType.Int32).Value = iPbx;
                cmd.Parameters.Add("@table", DbType.Int32).Value = 1;
                SQLiteDataAdapter dataadapter = new SQLiteDataAdapter(cmd);
                dataadapter.Fill(tempDataSet);
                cmd.Dispose();
                dataadapter.Dispose();
                conn.Dispose();
            }
            catch (Exception ex)
            {
                // On failure the error is shown and the empty or partly filled DataSet is still
                // returned.
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                ShowDatabaseError();
            }

            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 175", "[LeadingDigits]GetDatasetFromDatabase: End");
            return tempDataSet;
        }

        /// <summary>
        /// Set all the leading digits from the table to Session
        /// </summary>
        protected void SetLeadingDigits()
        {
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 203","[LeadingDigits]SetLeadingDigits: Start");
            
            // Matches each grid row to DataSet rows by comparing cell 0's text with
            // location_number. Only the current page's rows exist in the grid, so edits from other
            // pages come from earlier calls. If two rows share a location number, both get the
            // same text.
            DataSet tempDataSet = (DataSet)SessionData<DataSet>.GetSessionData(Page.Session, "CHARGE_TABLE_LEADING_DIGIT_DATASET",
                SessionData<DataSet>.DEFAULT_CHARGE_TABLE_LEADING_DIGIT_DATASET);

            try
            {
                for (int i = 0; i < dgv_leadingdigit.Rows.Count; i++)
                {
                    for (int j = 0; j < tempDataSet.Tables[0].Rows.Count; j++)
                    {
                        if (tempDataSet.Tables[0].Rows[j]["location_number"].ToString() == dgv_leadingdigit.Rows[i].Cells[0].Text)
                        {
                            TextBox txtLeading = (TextBox)dgv_leadingdigit.Rows[i].FindControl("txt_leadingnumber");
                            tempDataSet.Tables[0].Rows[j]["leading_number"] = txtLeading.Text;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
            }
            // Stored even if the loop threw partway, so edits copied before the error are kept.
            SessionData<DataSet>.SetIntSessionData(Page.Session, "CHARGE_TABLE_LEADING_DIGIT_DATASET", tempDataSet);
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 240","[LeadingDigits]SetLeadingDigits: End");
        }

        /// <summary>
        /// Accepts Char.IsNumber characters plus '*' and '#'. For example "12*#" gives true and
        /// "1a" gives false; an empty string gives true.
        /// </summary>
        protected bool IsDigit(string str)
        {
            foreach (char chr in str)
            {
                if (!(Char.IsNumber(chr) || chr.Equals('*') || chr.Equals('#')))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the comma-separated location numbers whose non-empty leading_number fails
        /// IsDigit, or "" when all are valid. For example, location 3 with "9x" and location 7 with
        /// "0-" give "3,7". A DBNull value turns into "" and counts as valid.
        /// </summary>
        protected string CheckLeadingNumber(DataSet dataset)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 265","[LeadingDigits]CheckLeadingNumber: Start");
            
            string str = "";
            string numLocations = "";
            for (int i = 0; i < dataset.Tables[0].Rows.Count; i++)
            {
                str = dataset.Tables[0].Rows[i]["leading_number"].ToString();

                if (str != "" && !IsDigit(str))
                {
                    numLocations += dataset.Tables[0].Rows[i]["location_number"].ToString();
                    numLocations += ",";
                }
            }
            if (numLocations != "")
            {
                // Removes the comma left after the last location.
                numLocations = numLocations.TrimEnd(',');
            }
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 289","[LeadingDigits]return: " + numLocations);
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 290","[LeadingDigits]CheckLeadingNumber: End");
            return numLocations;
        }

        /// <summary>
        /// Saves the charge table data to the database.
        /// </summary>
        /// <returns>Error codes</returns>
        protected int SaveLeadingDigit(DataSet dataset)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 307","[LeadingDigits]SaveLeadingDigit: Start");
            // Local status code, separate from the saveFlag hidden field: 0 saved, 1 other SQLite
            // error, 2 busy or locked, 3 any other exception.
            int saveFlag = 0;
            int locationRow = 0;
            lock (databaseLock)
            {
                string npgDatabase = SessionData<string>.GetSessionData(Page.Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);

                SQLiteConnection conn = new SQLiteConnection(npgDatabase);
                try
                {
                    conn.SetPassword(WebConst.DB_PWD);
                    conn.Open();

                    // Commit is reached only after every row's UPDATE succeeds, so a failure on
                    // any row commits none of them.
                    SQLiteTransaction trans = conn.BeginTransaction(IsolationLevel.Serializable); //Lock database
                    #region execute command
                    for (int i = 0; i < dataset.Tables[0].Rows.Count; i++)
                    {
                        // A location number that does not parse as an int is written against
                        // location 0.
                        if (!int.TryParse(dataset.Tables[0].Rows[i]["location_number"].ToString(), out locationRow))
                        { //Checking whether location number is int type
                            locationRow = 0;
                        }
                        // Filters only on PBX and location, so every charge_table row for that
                        // pair gets the value, whatever its table_number or ope.
                        SQLiteCommand cmd = new SQLiteCommand("UPDATE charge_table SET leading_number = @lead\r\n" +
                                            "                                                WHERE pbx_number = @pbx AND location_number = @location", conn, trans);
                        // A DBNull leading_number is written as "".
                        cmd.Parameters.Add("@lead", DbType.String).Value = dataset.Tables[0].Rows[i]["leading_number"].ToString();
                        cmd.Parameters.Add("@pbx", DbType.Int32).Value = iPbx;
                        cmd.Parameters.Add("@location", DbType.Int32).Value = locationRow;
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    #endregion execute command

                    trans.Commit();
                }
                #region database exception handler
                catch (SQLiteException exSQL)
                {
                    logger.Error(exSQL.Source, exSQL.StackTrace, exSQL.Message);
                    // Busy and Locked map to 2, which ShowErrorMessage reports as the server being
                    // busy.
                    if (exSQL.ResultCode == SQLiteErrorCode.Busy || exSQL.ResultCode == SQLiteErrorCode.Locked)
                    {
                        saveFlag = 2;
                    }
                    else
                    {
                        saveFlag = 1;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    saveFlag = 3;
                }
                #endregion database exception handler

                finally
                {
                    try
                    {
                        // Runs on every path; a failure while closing is only logged and does not
                        // change the status.
                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
            }
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 374","[LeadingDigits]SaveLeadingDigit: Status: " + saveFlag.ToString());
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 375","[LeadingDigits]SaveLeadingDigit: End");
            return saveFlag;
        }

        protected void btn_leadingdigit_ok_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 387","[LeadingDigits]btn_leadingdigit_ok_Click: Start");
            //PBX index and name
            try
            {
                // If id is missing or invalid, iPbx keeps its default 0, and the save below
                // targets PBX 0.
                iPbx = int.Parse(Request.QueryString.Get("id"));
                strPbxName = Request.QueryString.Get("name");
            }
            catch
            {
                logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 59", "[LeadingDigits]PBX id query string incorrect");
            }

            // Copies the current page's text boxes into the session DataSet first, so validation
            // and save see the latest edits.
            SetLeadingDigits();
            DataSet ds = (DataSet)SessionData<DataSet>.GetSessionData(Page.Session, "CHARGE_TABLE_LEADING_DIGIT_DATASET",
                SessionData<DataSet>.DEFAULT_CHARGE_TABLE_LEADING_DIGIT_DATASET);

            // Any invalid location blocks the whole save.
            string invalidLeading = CheckLeadingNumber(ds);
            if (!string.IsNullOrEmpty(invalidLeading))
            {
                MessageBox("Leading digits contains invalid entry at location " + invalidLeading);
                return;
            }

            int saveStatus = SaveLeadingDigit(ds);
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 407","[LeadingDigits]saveStatus: " + saveStatus.ToString());

            if (saveStatus == 0) //No Problem, Redirect back to Charge Table
            {
                logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 411","[LeadingDigits]No error, redirect");
                logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 412","[LeadingDigits]btn_leadingdigit_ok_Click: End");
                // Only a full success leaves the page; any error code keeps the user here with the
                // edits still in session.
                Response.Redirect("~/module/CallChargeSetting/ChargeTable.aspx?id=" + iPbx.ToString() +
                    "&name=" + HttpUtility.UrlEncode(strPbxName) + "&leading=true");
            }
            else
            {
                ShowErrorMessage(saveStatus);
            }
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 420","[LeadingDigits]btn_leadingdigit_ok_Click: End");
        }

        /// <summary>
        /// Saves nothing; edits held in session are simply left behind when the page redirects.
        /// </summary>
        protected void btn_leadingdigit_cancel_Click(object sender, EventArgs e)
        {
            //PBX index and name
            try
            {
                iPbx = int.Parse(Request.QueryString.Get("id"));
                strPbxName = Request.QueryString.Get("name");
            }
            catch
            {
                logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 59", "[LeadingDigits]PBX id query string incorrect");
            }
            Response.Redirect("~/module/CallChargeSetting/ChargeTable.aspx?id=" + iPbx.ToString() +
                   "&name=" + HttpUtility.UrlEncode(strPbxName) + "&leading=true");
        }

        /// <summary>
        /// Works like OK but stays on the page and shows a message even on success.
        /// </summary>
        protected void btn_leadingdigit_apply_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 438","[LeadingDigits]btn_leadingdigit_apply_Click: Start");
            //PBX index and name
            try
            {
                iPbx = int.Parse(Request.QueryString.Get("id"));
                strPbxName = Request.QueryString.Get("name");
            }
            catch
            {
                logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 59", "[LeadingDigits]PBX id query string incorrect");
            }

            SetLeadingDigits();
            DataSet ds = (DataSet)SessionData<DataSet>.GetSessionData(Page.Session, "CHARGE_TABLE_LEADING_DIGIT_DATASET",
                SessionData<DataSet>.DEFAULT_CHARGE_TABLE_LEADING_DIGIT_DATASET);

            string invalidLeading = CheckLeadingNumber(ds);
            if (!string.IsNullOrEmpty(invalidLeading))
            {
                logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 453","[LeadingDigits]Invalid leading number");
                logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 454","[LeadingDigits]btn_leadingdigit_apply_Click: End");
                MessageBox("Leading digits contains invalid entry at location " + invalidLeading);
                return;
            }

            int saveStatus = SaveLeadingDigit(ds);
            // The hidden flag is cleared only when the save fully succeeded.
            if (saveStatus == 0)
                saveFlag.Value = "0";
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 438","[LeadingDigits]saveStatus:" + saveStatus.ToString());
            ShowErrorMessage(saveStatus);
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 438","[LeadingDigits]btn_leadingdigit_apply_Click: End");
        }

        protected void dgv_leadingnumber_pageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 472","[LeadingDigits]dgv_leadingnumber_pageIndexChanging: Start");
            // A negative page index is ignored.
            if (e.NewPageIndex < 0)
                return;
            // Stores this page's edits before the grid is rebuilt from session for the new page.
            SetLeadingDigits();
            DataSet tempDataSet = (DataSet)SessionData<DataSet>.GetSessionData(this.Page.Session, "CHARGE_TABLE_LEADING_DIGIT_DATASET",
                SessionData<DataSet>.DEFAULT_CHARGE_TABLE_LEADING_DIGIT_DATASET);

            //Reset current index
            dgv_leadingdigit.PageIndex = e.NewPageIndex;
            dgv_leadingdigit.DataSource = tempDataSet;
            dgv_leadingdigit.DataBind();
            logger.Debug(DEBUGLOG.CHARGETABLE,"Ln 488","[LeadingDigits]dgv_leadingnumber_pageIndexChanging: End");
        }

        /// <summary>
        /// Codes 1, 3 and any unknown value all show the same "not saved" message.
        /// </summary>
        private void ShowErrorMessage(int saveStatus)
        {
            switch (saveStatus)
            {
                case 0:
                    MessageBox("The leading digits information was successfully saved.");
                    break;
                case 1:
                    MessageBox("Leading digits not saved.");
                    break;
                case 2:
                    MessageBox("Server is busy, please try again later.");
                    break;
                case 3:
                    MessageBox("Leading digits not saved.");
                    break;
                default:
                    MessageBox("Leading digits not saved.");
                    break;
            }
        }

        protected override void OnError(EventArgs e)
        {
            // After a request-validation failure, such as markup typed into a text box, the page
            // redirects to Path without a query string. Page_Load then gets a null id, int.Parse
            // throws, and the user lands on the CallChargeSetting page. Other errors are not
            // handled here, and base.OnError is not called.
            Exception exc = Server.GetLastError().GetBaseException();
            if (exc is HttpRequestValidationException)
            {
                Response.Redirect(ChargeTable_LeadingDigits.Path);
            }
        }

        protected void dgv_leadingdigit_DataBound(object sender, EventArgs e)
        {
            // Both pager rows can be null, for example when the grid has only one page;
            // FindControl then throws, and the catch only logs it.
            GridViewRow topPagerRow = (GridViewRow)dgv_leadingdigit.TopPagerRow;
            GridViewRow bottomPagerRow = (GridViewRow)dgv_leadingdigit.BottomPagerRow;
            LinkButton topGridView_Previous = null;
            LinkButton topGridView_Next = null;
            LinkButton bottomGridView_Previous = null;
            LinkButton bottomGridView_Next = null;
            try
            {
                topGridView_Previous = (LinkButton)topPagerRow.FindControl("GridView_Previous");
                topGridView_Next = (LinkButton)topPagerRow.FindControl("GridView_Next");
                bottomGridView_Previous = (LinkButton)bottomPagerRow.FindControl("GridView_Previous");
                bottomGridView_Next = (LinkButton)bottomPagerRow.FindControl("GridView_Next");

                topGridView_Previous.Text = bottomGridView_Previous.Text = "< " + objMultilingual.GetText("Prev");
                topGridView_Next.Text = bottomGridView_Next.Text = objMultilingual.GetText("Next") + " >";
                
                // Next is hidden from PageIndex 4, the fifth page, onward, whatever the grid's
                // real page count.
                if (dgv_leadingdigit.PageIndex >= 4)
                {
                    topGridView_Next.Visible = false;
                    bottomGridView_Next.Visible = false;
                }

                // Previous is hidden on the first page.
                if (dgv_leadingdigit.PageIndex <= 0)
                {
                    topGridView_Previous.Visible = false;
                    bottomGridView_Previous.Visible = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }
    }
}
