using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;

namespace IxmeNo
{
    /// <summary>
    /// CO page class
    /// extends from GeneralPage
    /// </summary>
    public class CO : GeneralPage
    {
        #region Fields and Constants
        /// <summary>
        /// CO.aspx URL
        /// </summary>
        public const string Path = "~/module/CallChargeSetting/CO.aspx";

        /// <summary>
        /// Flag telling whether there is unsaved data
        /// </summary>
        protected HiddenField saveFlag;

        /// <summary>
        /// PBX title label
        /// </summary>
        protected Label lbl_co_pbxtitle;

        /// <summary>
        /// PBX number and name label
        /// </summary>
        protected Label lbl_co_pbx;

        /// <summary>
        /// Top buttons
        /// </summary>
        protected Button btn_co_top_ok;
        protected Button btn_co_top_cancel;
        protected Button btn_co_top_apply;

        /// <summary>
        /// CO grid
        /// </summary>
        protected GridView dgv_co;

        /// <summary>
        /// Bottom buttons
        /// </summary>
        protected Button btn_co_bottom_ok;
        protected Button btn_co_bottom_cancel;
        protected Button btn_co_bottom_apply;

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
            PageSelected = typeof(CO);
            #endregion
        }
        #endregion

        #region Page_Load
        /// <summary>
        /// Page_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            #region Page_Load
            logger.Debug(DEBUGLOG.CO, "Ln 42", "Page_Load: Start");

            if (!Page.IsPostBack)
            {
                saveFlag.Value = "0";

                string strConfirmationMsg = objMultilingual.GetText("There is non saved data. Continue?");
                strConfirmationMsg = strConfirmationMsg.Replace("'", "\\'");

                // Quotes were escaped with a backslash above so the translated text can sit inside
                // this single-quoted script argument.
                btn_co_top_cancel.Attributes["onclick"] = "return CofirmCancel('" + strConfirmationMsg + "');";
                btn_co_bottom_cancel.Attributes["onclick"] = "return CofirmCancel('" + strConfirmationMsg + "');";


                //Loop and set language
                ContentPlaceHolder ctrl = null;
                // Without the master page's "content" placeholder the page stops here, leaving
                // labels untranslated and the grid unbound.
                if (Page.Master.FindControl("content") != null)
                {
                    ctrl = (ContentPlaceHolder)Page.Master.FindControl("content");
                }
                else
                {
                    return;
                }

                SetLanguage(ctrl.Controls);

                try
                {
                    iPbx = int.Parse(Request.QueryString.Get("id"));
                    strPbxName = Request.QueryString.Get("name");                    
                    // Valid exchange numbers are 0 to 8; any other value goes back to the list
                    // page.
                    if (iPbx < 0 || iPbx > 8)
                    {
                        Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx");
                    }
                }
                catch
                {
                    logger.Debug(DEBUGLOG.CO, "Ln 68", "Incorrect PBX id query string");
                    // A missing or non-numeric id makes int.Parse throw, and this also sends the
                    // user back to the list page.
                    Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx");
                }

                // The name comes from the query string, so it is HTML-encoded before being shown;
                // the number is an int and needs no encoding.
                lbl_co_pbx.Text = iPbx.ToString() + ":" + HttpUtility.HtmlEncode(strPbxName);
                //Populate data

                DataSet dsCommon = GetDatasetFromDatabase();
                // The grid edits the copy kept in session and is saved to the database only by
                // Apply or OK, so edits survive page changes without a database round trip.
                SessionData<DataSet>.SetIntSessionData(Session, "CO_DATASET", dsCommon);
                BindData();
            }
            logger.Debug(DEBUGLOG.CO, "Ln 81", "Page_Load: End");
            #endregion
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// dgv_co_PageIndexChanging
        /// When user clicks previous, next, etc. in the page indexing area
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void dgv_co_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            #region PageIndexChanging
            logger.Debug(DEBUGLOG.CO, "Ln 94", "dgv_co_PageIndexChanging: Start");
            
            // Only pages 0 to 5 are allowed; any other index leaves the grid where it is.
            if (e.NewPageIndex < 0 || e.NewPageIndex > 5)
            {
                logger.Debug(DEBUGLOG.CO, "Ln 94", "Incorrect index, not allowed to switch page");
                logger.Debug(DEBUGLOG.CO, "Ln 94", "dgv_co_PageIndexChanging: End"); 
                return;
            }

            // The checkbox and drop-down values on the page being left are copied into the session
            // dataset first, or switching pages would lose them.
            SetCOTableToSession();

            dgv_co.PageIndex = e.NewPageIndex;
            BindData();           
            
            logger.Debug(DEBUGLOG.CO, "Ln 94", "dgv_co_PageIndexChanging: End"); 
            #endregion
        }

        /// <summary>
        /// btn_co_apply_Click
        /// Click Apply button
        /// This will change values in the Session
        /// and also save the values in the Session to the Database
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btn_co_apply_Click(object sender, EventArgs e)
        {
            #region btn_co_apply_Click
            logger.Debug(DEBUGLOG.CO, "Ln 116", "btn_co_apply_Click: Start");

            // Edits on the current grid page are copied into session before saving, so the rows on
            // screen are included.
            SetCOTableToSession();

            DataSet dsCommon = SessionData<DataSet>.GetSessionData(Page.Session, "CO_DATASET", SessionData<DataSet>.DEFAULT_CO_DATASET);

            int saveStatus = SaveCO(dsCommon);

            if (saveStatus == 0) //Successful
            {
                // A failed save leaves the flag as it was, so the cancel button still asks for
                // confirmation.
                saveFlag.Value = "0";
            }

            logger.Debug(DEBUGLOG.CO, "Ln 124", "saveStatus:" + saveStatus.ToString());            

            ShowErrorMessage(saveStatus);            

            logger.Debug(DEBUGLOG.CO, "Ln 127", "btn_co_apply_Click: End");
            #endregion
        }

        /// <summary>
        /// btn_co_ok_Click
        /// Click OK button
        /// This will change values in the Session
        /// and save values in Session to the Database
        /// If there is no error, then redirect to CallChargeSetting.aspx
        /// If there is error, do not redirect, and show popup error message
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btn_co_ok_Click(object sender, EventArgs e)
        {
            #region btn_co_ok_Click
            logger.Debug(DEBUGLOG.CO, "Ln 136", "btn_co_ok_Click: Start");

            SetCOTableToSession();

            DataSet dsCommon = SessionData<DataSet>.GetSessionData(Page.Session, "CO_DATASET", SessionData<DataSet>.DEFAULT_CO_DATASET);


            int saveStatus = SaveCO(dsCommon);

            logger.Debug(DEBUGLOG.CO, "Ln 147", "saveStatus:" + saveStatus.ToString());

            if (saveStatus == 0)//Successful
            {
                logger.Debug(DEBUGLOG.CO, "Ln 151", "No eror, redirect");
                logger.Debug(DEBUGLOG.CO, "Ln 152", "btn_co_ok_Click: End");

                try
                {
                    // iPbx is not kept across postbacks, so it is read again from the query
                    // string; if that fails it is still 0.
                    iPbx = int.Parse(Request.QueryString.Get("id"));
                }
                catch
                {
                    logger.Debug(DEBUGLOG.CO, "Ln 68", "Incorrect PBX id query string");                    
                }

                // Response.Redirect ends the request, so the end log line below runs only on
                // failure.
                Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx" + "?id=" + iPbx.ToString());
            }
            else
            {
                ShowErrorMessage(saveStatus);
            }

            logger.Debug(DEBUGLOG.CO, "Ln 160", "btn_co_ok_Click: End");
            #endregion
        }

        /// <summary>
        /// ShowErrorMessage
        /// Show different JavaScript popup alert messages depending on status 
        /// </summary>
        /// <param name="saveStatus"></param>
        private void ShowErrorMessage(int saveStatus)
        {
            #region ShowErrorMessage
            // The status codes come from SaveCO: 0 saved, 1 database error, 2 database busy or
            // locked, 3 any other exception.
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
            #endregion
        }

        /// <summary>
        /// btn_co_cancel_Click
        /// Click Cancel button
        /// Discard unsaved changes and redirect to CallChargeSetting.aspx
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btn_co_cancel_Click(object sender, EventArgs e)
        {
            #region btn_co_cancel_Click
            try
            {
                // As in the OK handler, iPbx falls back to 0 when the id cannot be read.
                iPbx = int.Parse(Request.QueryString.Get("id"));
            }
            catch
            {
                logger.Debug(DEBUGLOG.CO, "Ln 68", "Incorrect PBX id query string");                
            }

            Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx" + "?id=" + iPbx.ToString());
            #endregion
        }
        
        /// <summary>
        /// SetLanguage
        /// Loop through controls and translate text/heading/labels.
        /// If there is a need for this function to work for other controls as well,
        /// this is where you add else if (which will also be added to Multilingual.cs
        /// as well)
        /// </summary>
        /// <param name="ctrl"></param>
        protected void SetLanguage(ControlCollection ctrl)
        {
            #region SetLanguage
            foreach (System.Web.UI.Control c in ctrl)
            {
                // Types are matched by exact full name, so a subclass of any of these controls is
                // not translated.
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
                    LinkButton lbtn = (LinkButton)c;
                    lbtn.Text = objMultilingual.GetText(lbtn.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.HyperLink")
                {
                    HyperLink link = (HyperLink)c;
                    link.Text = objMultilingual.GetText(link.Text);
                }
                else if (c.GetType().ToString() == "IxmeNo.GridView")
                {
                    GridView grd = (GridView)c;
                    for (int i = 0; i < grd.Columns.Count; i++)
                    {
                        grd.Columns[i].HeaderText = objMultilingual.GetText(grd.Columns[i].HeaderText);
                    }
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.CheckBox")
                {
                    CheckBox chk = (CheckBox)c;
                    chk.Text = objMultilingual.GetText(chk.Text);
                }

                if (c.HasControls())
                {
                    // Recursing into child controls reaches labels inside panels, templates and
                    // grid rows.
                    SetLanguage(c.Controls);
                }
            }
            #endregion
        }
        #endregion

        #region Database function
        /// <summary>
        /// InitDataFromDatabase
        /// Used to restore Session data from last time data was saved in the database
        /// </summary>
        protected void InitDataFromDatabase()
        {
            #region InitDataFromDatabase
            logger.Debug(DEBUGLOG.CO, "Ln 267", "InitDataFromDatabase: Start");

            DataSet dsCommon = GetDatasetFromDatabase();
            SessionData<DataSet>.SetIntSessionData(Session, "CO_DATASET", dsCommon);

            logger.Debug(DEBUGLOG.CO, "Ln 272", "InitDataFromDatabase: End");
            #endregion
        }

        /// <summary>
        /// GetDatasetFromDatabase
        /// Used to get information from the database
        /// </summary>
        /// <returns></returns>
        protected DataSet GetDatasetFromDatabase()
        {
            #region GetDatasetFromDatabase
            logger.Debug(DEBUGLOG.CO, "Ln 282", "GetDatasetFromDatabase: Start");

            string strCon = SessionData<String>.GetSessionData(Session, "APPLICATION_CONNECTION_STRING", SessionData<String>.DEFAULT_APPLICATION_CONNECTION_STRING);
            DataSet dsCommon = new DataSet();

            try
            {
                SQLiteConnection conCSV = new SQLiteConnection(strCon);
                conCSV.SetPassword(WebConst.DB_PWD);

                SQLiteCommand commCSV = new SQLiteCommand("SELECT * FROM co_table WHERE pbx_number = @id",
                    conCSV);
                // The query is limited to one exchange, so the grid and the saved rows cover only
                // the lines of iPbx.
                commCSV.Parameters.Add("@id", DbType.Int32).Value = iPbx;

                SQLiteDataAdapter adptCSV = new SQLiteDataAdapter(commCSV);
                adptCSV.Fill(dsCommon); // fill dsCsv with data    
                commCSV.Dispose();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                // On failure the session is cleared and the user is sent to the start page, so the
                // empty dataset below is not bound.
                ShowDatabaseError();
            }

            logger.Debug(DEBUGLOG.CO, "Ln 301", "GetDatasetFromDatabase: End");

            return dsCommon;
            #endregion
        }
        #endregion

        #region BindData
        /// <summary>
        /// BindData
        /// Used to populate the GridView with data
        /// </summary>
        protected void BindData()
        {
            #region BindData
            logger.Debug(DEBUGLOG.CO, "Ln 310", "BindData: Start");

            DataSet dsCommon = SessionData<DataSet>.GetSessionData(Session, "CO_DATASET", SessionData<DataSet>.DEFAULT_CO_DATASET);

            dgv_co.DataSource = dsCommon;
            dgv_co.DataBind();

            for (int i = 0; i < dgv_co.Rows.Count; i++)
            {
                try
                {
                    DropDownList ddlTable = (DropDownList)dgv_co.Rows[i].FindControl("ddl_co_table");
                    ddlTable.Items.Clear();
                    ddlTable.Items.Add(new ListItem(objMultilingual.GetText("Table 1"), "1"));
                    ddlTable.Items.Add(new ListItem(objMultilingual.GetText("Table 2"), "2"));
                    ddlTable.Items.Add(new ListItem(objMultilingual.GetText("Table 3"), "3"));
                    ddlTable.Items.Add(new ListItem(objMultilingual.GetText("Table 4"), "4"));

                    // Rows in the grid are numbered per page, so the dataset row is found by the
                    // page offset. Example: page 2 with page size 10, grid row 3 is dataset row
                    // 23.
                    int index = dgv_co.PageIndex * dgv_co.PageSize + i;

                    // A stored table number other than 1 to 4 makes SelectedValue throw; the error
                    // is logged and the list keeps its first item.
                    ddlTable.SelectedValue = dsCommon.Tables[0].Rows[index]["Table_Number"].ToString();
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Source, ex.StackTrace, ex.Message);
                }
            }

            logger.Debug(DEBUGLOG.CO, "Ln 333", "BindData: End");
            #endregion
        }

        /// <summary>
        /// IsActive
        /// Returns true or false depending on sender
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        protected bool IsActive(object sender)
        {
            if (sender.ToString() == "1")
                return true;
            else
                return false;
        }
        #endregion
        
        #region SaveCO & SetCOTable
        /// <summary>
        /// SaveCO
        /// Used to save the values in the Session 
        /// into the database
        /// </summary>
        /// <param name="dataset"></param>
        /// <returns></returns>
        protected int SaveCO(DataSet dataset)
        {
            #region SaveCO
            logger.Debug(DEBUGLOG.CO, "Ln 360", "SaveCO: Start");

            int iStatus = 0;
            int iChargeCalc = 0;
            int iTableNo = 0;
            // This local hides the iPbx field, so every update uses the exchange number stored in
            // that row instead of the page's value.
            int iPbx = 0;

            //iStatus
            //0 - Save OK
            //1 - Error Occurred
            //2 - Busy
            //3 - Unknown Error

            lock (databaseLock)
            {
                //Save ordinarily, similar to common based pages
                string strCon = SessionData<String>.GetSessionData(Page.Session, "APPLICATION_CONNECTION_STRING", SessionData<String>.DEFAULT_APPLICATION_CONNECTION_STRING);

                //To handle database not closing properly before save can occur
                SQLiteConnection conCSV = new SQLiteConnection(strCon);

                try
                {
                    conCSV.SetPassword(WebConst.DB_PWD);
                    conCSV.Open();

                    // All rows are written in one transaction, so a failure on any row commits
                    // none of them.
                    SQLiteTransaction transaction = conCSV.BeginTransaction(IsolationLevel.Serializable);

                    for (int i = 0; i < dataset.Tables[0].Rows.Count; i++)
                    {
                        DataRow row = dataset.Tables[0].Rows[i];

                        //Save row or CO entry
                        if (!int.TryParse(row["Charge_Calculation"].ToString(), out iChargeCalc)) { iChargeCalc = 1; }
                        // Unreadable values fall back to table 1 and charge calculation on.
                        if (!int.TryParse(row["Table_Number"].ToString(), out iTableNo)) { iTableNo = 1; }
                        if (!int.TryParse(row["PBX_Number"].ToString(), out iPbx)) { iPbx = 0; }

                        SQLiteCommand command = new SQLiteCommand("UPDATE co_table SET charge_calculation = @val,table_number = @table WHERE co = @co and pbx_number = @id",
                            conCSV, transaction);

                        command.Parameters.Add("@val", DbType.Int32).Value = iChargeCalc;
                        command.Parameters.Add("@table", DbType.Int32).Value = iTableNo;
                        // CO keys are stored as two digits, so 5 becomes "05"; SetCOTable compares
                        // against the grid cell in the same form.
                        command.Parameters.Add("@co", DbType.String).Value = row["CO"].ToString().PadLeft(2, '0');
                        command.Parameters.Add("@id", DbType.Int32).Value = iPbx;

                        command.ExecuteNonQuery();
                        command.Dispose();

                    }

                    transaction.Commit();
                }
                catch (SQLiteException ex)
                {
                    logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    // Busy and Locked mean another connection holds the database, so the user is
                    // asked to retry instead of being shown a general error.
                    if (ex.ResultCode == SQLiteErrorCode.Busy || ex.ResultCode == SQLiteErrorCode.Locked)
                    {
                        iStatus = 2; //busy
                    }
                    else
                    {
                        iStatus = 1; //error
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    iStatus = 3; //unknown error
                }
                finally
                {
                    try
                    {
                        // The connection is closed in every case so the database file is not left
                        // locked for the next save.
                        conCSV.Close();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
            }

            logger.Debug(DEBUGLOG.CO, "Ln 428", "Status: " + iStatus);
            logger.Debug(DEBUGLOG.CO, "Ln 429", "SaveCO: End");

            return iStatus;
            #endregion
        }

        /// <summary>
        /// SetCOTableToSession
        /// Overloading for SetCOTable()
        /// </summary>
        protected void SetCOTableToSession()
        {
            #region SetCOTableToSession
            logger.Debug(DEBUGLOG.CO, "Ln 437", "SetCOTableToSession: Start");

            DataSet dsCommon = SessionData<DataSet>.GetSessionData(Page.Session, "CO_DATASET", SessionData<DataSet>.DEFAULT_CO_DATASET);

            SetCOTable(ref dsCommon);

            logger.Debug(DEBUGLOG.CO, "Ln 440", "SetCOTableToSession: End");
            #endregion
        }

        /// <summary>
        /// SetCOTable
        /// Used to set the values in the Session
        /// </summary>
        /// <param name="dataset"></param>
        protected void SetCOTable(ref DataSet dataset)
        {
            #region SetCOTable
            logger.Debug(DEBUGLOG.CO, "Ln 440", "SetCOTable: Start");

            for (int count = 0; count < dgv_co.Rows.Count; count++)
            {
                for (int j = 0, l = dataset.Tables[0].Rows.Count; j < l; j++)
                {
                    // Grid rows are matched to dataset rows by CO text, not by position, so only
                    // the rows on the current grid page are updated.
                    if (dataset.Tables[0].Rows[j]["CO"].ToString().PadLeft(2, '0') == dgv_co.Rows[count].Cells[0].Text)
                    {
                        try
                        {
                            CheckBox chkChargeCalc = (CheckBox)dgv_co.Rows[count].FindControl("chkChargeCalc");
                            DropDownList ddlTable = (DropDownList)dgv_co.Rows[count].FindControl("ddl_co_table");

                            // A bool is written into the column; SaveCO later reads it with
                            // ToString and int.TryParse, where "True" or "False" does not parse
                            // and falls back to 1.
                            dataset.Tables[0].Rows[j]["Charge_Calculation"] = chkChargeCalc.Checked;
                            dataset.Tables[0].Rows[j]["Table_Number"] = ddlTable.SelectedValue;
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex.Source, ex.StackTrace, ex.Message);
                        }
                    }
                }
            }

            logger.Debug(DEBUGLOG.CO, "Ln 472", "SetCOTable: End");
            #endregion
        }
        #endregion

        #region Events
        /// <summary>
        /// OnError
        /// Overriding the built in error handling, it will cause redirect to CO.aspx
        /// if error is thrown due to HttpRequestValidationException
        /// </summary>
        /// <param name="e"></param>
        protected override void OnError(EventArgs e)
        {
            #region OnError
            // Only request validation failures, such as markup typed into a field, reload the
            // page; other errors go on to the default handling.
            Exception theException = Server.GetLastError().GetBaseException();
            if (theException is HttpRequestValidationException)
            {
                Response.Redirect(Path);
            }
            #endregion
        }

        /// <summary>
        /// dgv_co_DataBound
        /// When column values are populated, this will modify the text of the
        /// buttons (prev, next) in the pager, as specified in the function.
        /// In addition, it will also hide the buttons (prev, next) if there
        /// are no more pages left before or after
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void dgv_co_DataBound(object sender, EventArgs e)
        {
            #region dgv_co_DataBound
            GridViewRow topPageArea = dgv_co.TopPagerRow;
            GridViewRow bottomPageArea = dgv_co.BottomPagerRow;

            LinkButton topPreviousButton = null;
            LinkButton topNextButton = null;
            LinkButton bottomPreviousButton = null;
            LinkButton bottomNextButton = null;

            try
            {
                topPreviousButton = (LinkButton)topPageArea.FindControl("GridView_Previous");
                topNextButton = (LinkButton)topPageArea.FindControl("GridView_Next");
                bottomPreviousButton = (LinkButton)bottomPageArea.FindControl("GridView_Previous");
                bottomNextButton = (LinkButton)bottomPageArea.FindControl("GridView_Next");

                topPreviousButton.Text = bottomPreviousButton.Text = "< " + objMultilingual.GetText("Prev");
                topNextButton.Text = bottomNextButton.Text = objMultilingual.GetText("Next") + " >";

                // The Next button is hidden from page index 4 on, while the index handler accepts
                // up to 5.
                if (dgv_co.PageIndex >= 4)
                {
                    topNextButton.Visible = false;
                    bottomNextButton.Visible = false;
                }

                if (dgv_co.PageIndex <= 0)
                {
                    topPreviousButton.Visible = false;
                    bottomPreviousButton.Visible = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
            }
            #endregion
        }
        
        #endregion
    }
}
