/*
 * Loads a PBX's call-charge tables into a session-held DataSet, edits them page by page in a grid,
 * validates them and writes them back to an SQLite database; it can also export them as CSV or
 * hand off to copy and leading-number screens. On the first request Page_Load reads all twelve
 * tables (table numbers 1 to 4, each with P, O and E variants) into one DataSet and stores it in
 * session. Every later postback works on that session copy. SetChargeTable copies the visible
 * grid's text boxes into it before any selection change, save, export, copy or navigation.
 * CheckChargeTable validates all twelve tables and SaveChargeTable then writes every row in one
 * transaction. The hidden field selectedTable holds the key of the table the grid currently shows,
 * such as "2P", and is how SetChargeTable knows which DataTable the posted grid belongs to.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using IxmeNo;
using System.IO;
using System.Data.SQLite;
using System.Globalization;
using System.Threading;

namespace IxmeNo
{
    /// <summary>
    /// The page's grid and the session DataSet must stay in step: any handler that changes what the
    /// grid shows first calls SetChargeTableToSession, or edits in the visible rows are lost.
    /// </summary>
    public class ChargeTable : GeneralPage
    {

        public ChargeTable()
        {
        }

        /// <summary>
        /// Set from the "name" query-string value on the first request only; postbacks create a
        /// fresh page object, so it is empty again unless a handler re-reads the query string.
        /// </summary>
        public string strPbxName = "";
        public const string Path = "~/module/CallChargeSetting/ChargeTable.aspx";
        /// <summary>
        /// Table number and OPE letter from the query string, read on the first request; null when
        /// the parameter is absent, in which case the drop-down keeps its first item.
        /// </summary>
        public string table = "";
        public string ope = "";
        /// <summary>
        /// Static, so a single lock object is shared by every request in the application domain;
        /// SaveChargeTable holds it while writing.
        /// </summary>
        private static object databaseLock = new Object();
        /// <summary>
        /// Client-side postback calls for the two drop-downs and the leading-number link, rebuilt
        /// on every request in Page_Load; they are public so page markup can emit them.
        /// </summary>
        public string strFuncTable = "";
        public string strFuncOPE = "";
        public string strFuncLeadingDigits = "";
        /// <summary>
        /// Static, so one value is shared by every page instance and user; it is overwritten with
        /// the current culture's decimal separator on each first (non-postback) load.
        /// </summary>
        public static string g_strCurrencyDecimal = ".";

        #region Member Variables
        /// <summary>
        /// Save flag, true if this page has data to be saved.
        /// Storage place: HiddenField on browser.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField saveFlag;

        /// <summary>
        /// Selected table and ope.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField selectedTable;

        protected System.Web.UI.WebControls.HiddenField hidden_table;
        protected System.Web.UI.WebControls.HiddenField hidden_ope;

        /// <summary>
        /// Title, value of pbx name.
        /// </summary>
        protected System.Web.UI.WebControls.Label lbl_chargetable_pbxtitle;
        protected System.Web.UI.WebControls.Label lbl_chargetable_pbx;

        /// <summary>
        /// Drop down list - Table .
        /// </summary>
        protected System.Web.UI.WebControls.Label lbl_chargetable_tabletitle;
        protected System.Web.UI.WebControls.DropDownList ddl_chargetable_table;

        /// <summary>
        /// Drop down list - OPE.
        /// </summary>
        protected System.Web.UI.WebControls.Label lbl_chargetable_opetitle;
        protected System.Web.UI.WebControls.DropDownList ddl_chargetable_ope;

        /// <summary>
        /// Link button - Leading Number.
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton lb_leadingnumber;

        /// <summary>
        /// Buttons on top.
        /// </summary>
        protected System.Web.UI.WebControls.Button btn_chargetable_top_ok;
        protected System.Web.UI.WebControls.Button btn_chargetable_top_cancel;
        protected System.Web.UI.WebControls.Button btn_chargetable_top_apply;
        protected System.Web.UI.WebControls.Button btn_chargetable_top_copy;
        protected System.Web.UI.WebControls.Button btn_chargetable_top_export;
        protected System.Web.UI.HtmlControls.HtmlInputButton btn_chargetable_top_import;

        /// <summary>
        /// Main Grid view: Charge Table.
        /// </summary>
        protected GridView dgv_chargetable;

        /// <summary>
        /// Buttons on bottom.
        /// </summary>
        protected System.Web.UI.WebControls.Button btn_chargetable_bottom_ok;
        protected System.Web.UI.WebControls.Button btn_chargetable_bottom_cancel;
        protected System.Web.UI.WebControls.Button btn_chargetable_bottom_apply;
        protected System.Web.UI.WebControls.Button btn_chargetable_bottom_copy;
        protected System.Web.UI.WebControls.Button btn_chargetable_bottom_export;
        protected System.Web.UI.HtmlControls.HtmlInputButton btn_chargetable_bottom_import;

        /// <summary>
        /// Selected pbx id.
        /// </summary>
        public int iPbx;

        #endregion

        #region Member functions

        /// <summary>
        /// Marks this page type as the selected one in the base page before Load runs.
        /// </summary>
        protected override void OnPreLoad(EventArgs e)
        {
            PageSelected = typeof(ChargeTable);
        }

        /// <summary>
        /// On first load of page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 36", "Page_Load: Start");

            // The "args" argument is the event argument that the generated client call passes back
            // on postback.
            strFuncTable = ClientScript.GetPostBackEventReference(ddl_chargetable_table, "args").ToString();
            strFuncOPE = ClientScript.GetPostBackEventReference(ddl_chargetable_ope, "args").ToString();
            strFuncLeadingDigits = GetPostBackEventReference(lb_leadingnumber).ToString();

            if (!this.Page.IsPostBack)
            {
                //decimal separator
                ChargeTable.g_strCurrencyDecimal = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

                //Init save flag to false
                saveFlag.Value = "0";

                //Init confirm cancel
                string cancelMsg = objMultilingual.GetText("There is non saved data. Continue?");
                // The message is placed inside a single-quoted JavaScript string, so apostrophes
                // are escaped; for example a translation containing "don't" becomes "don\'t" in
                // the onclick attribute.
                cancelMsg = cancelMsg.Replace("'", "\\'");
                this.btn_chargetable_top_cancel.Attributes["onclick"] = "return CofirmCancel('" + cancelMsg + "');";
                this.btn_chargetable_bottom_cancel.Attributes["onclick"] = "return CofirmCancel('" + cancelMsg + "');";
                this.btn_chargetable_top_copy.Attributes["onclick"] = "return CofirmCancel('" + cancelMsg + "');";
                this.btn_chargetable_bottom_copy.Attributes["onclick"] = "return CofirmCancel('" + cancelMsg + "');";
                this.btn_chargetable_top_export.Attributes["onclick"] = "return CofirmCancel('" + cancelMsg + "');";
                this.btn_chargetable_bottom_export.Attributes["onclick"] = "return CofirmCancel('" + cancelMsg + "');";
                // Unlike the other buttons, the import buttons' handlers do not return the
                // confirmation result, so the click is not cancelled by it.
                this.btn_chargetable_top_import.Attributes["onclick"] = "ImportConfirmCancel('" + cancelMsg + "');";
                this.btn_chargetable_bottom_import.Attributes["onclick"] = "ImportConfirmCancel('" + cancelMsg + "');";
                this.lb_leadingnumber.Attributes["onclick"] = "return CofirmCancel('" + cancelMsg + "');";

                //Set language for text
                //get content place holder
                ContentPlaceHolder cph = null;
                // Without the "content" placeholder there is nothing to translate, and the method
                // stops before the drop-downs, query string and data are set up.
                if (this.Page.Master.FindControl("content") != null)
                {
                    cph = (ContentPlaceHolder)this.Page.Master.FindControl("content");
                }
                else
                {
                    //Master page not found
                    logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 48", "Master page null");
                    return;
                }
                SetLanguage(cph.Controls);

                //Init drop down lits
                InitDropDownList();

                //Get query string values
                try
                {
                    // A missing or non-numeric id makes int.Parse throw, which the catch below
                    // turns into a redirect back to the call charge setting page.
                    iPbx = int.Parse(Request.QueryString.Get("id"));
                    strPbxName = Request.QueryString.Get("name");
                    table = Request.QueryString.Get("table");
                    ope = Request.QueryString.Get("ope");
                    // Accepted ranges: PBX id 0 to 8, table "1" to "4", OPE "O", "P" or "E". Table
                    // and OPE may be absent. Example: id=9 or ope=X redirects; id=3 with no table
                    // is accepted.
                    if (iPbx < 0 || iPbx > 8 ||
                        (table != null && !(table.Equals("1") || table.Equals("2") || table.Equals("3") || table.Equals("4"))) ||
                        (ope != null && !(ope.Equals("O") || ope.Equals("P") || ope.Equals("E"))))
                    {
                        Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx");
                    }

                    //Get selected table and ope
                    if (table != null)
                    {
                        ddl_chargetable_table.SelectedValue = table;
                    }
                    if (ope != null)
                    {
                        ddl_chargetable_ope.SelectedValue = ope;
                    }

                    //Get from session when returning from leading number page
                    if (Request.QueryString.Get("leading") != null)
                    {
                        // A "leading" parameter overrides the query-string table and OPE with the
                        // values stored in session by the drop-down handlers, defaulting to table
                        // 1, Off Peak, when none were stored.
                        table = SessionData<int>.GetSessionData(this.Page.Session, SessionData<int>.SELECTED_TABLE, 1).ToString();
                        ope = SessionData<string>.GetSessionData(this.Page.Session, SessionData<string>.SELECTED_OPE, "O");
                        ddl_chargetable_table.SelectedValue = table;
                        ddl_chargetable_ope.SelectedValue = ope;
                    }

                    //Store pbx info
                    SessionData<string>.SetIntSessionData(this.Page.Session, SessionData<string>.SELECTED_PBX_NAME, strPbxName);
                }
                catch
                {
                    logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 64", "Incorrect PBX id query string");
                    Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx");
                }

                //Display PBX Name
                lbl_chargetable_pbx.Text = iPbx.ToString() + ":" + HttpUtility.HtmlEncode(strPbxName);

                //Get all 12 tables of this pbx from db into dataset
                DataSet ds = GetDatasetFromDatabase();
                // From here on, all postbacks read and modify this session DataSet; the database
                // is only read again on the next non-postback load.
                SessionData<DataSet>.SetIntSessionData(Session, SessionData<DataSet>.CHARGE_TABLE_DATASET, ds);

                //Show page 1
                string strSel = ddl_chargetable_table.SelectedValue + ddl_chargetable_ope.SelectedValue;
                // Table names in the DataSet are table number followed by OPE letter, so table 2
                // with Peak gives "2P", matching the names built in GetDatasetFromDatabase.
                selectedTable.Value = strSel;
                BindData(strSel);

                //Set confirm message
                string strErrMsg = objMultilingual.GetText("Number of digits error.");
                // Client-side checks run on change before the postback; the message is not
                // apostrophe-escaped here as the cancel message is.
                this.ddl_chargetable_table.Attributes["onchange"] = "CheckTable(this,'table','" + strErrMsg + "');";
                this.ddl_chargetable_ope.Attributes["onchange"] = "CheckTable(this,'ope','" + strErrMsg + "');";
            }
            else if (Request.Form["refresh"] != null)
            {
                // After an import (RefreshChargeTable) the grid shows the imported session values
                // instead of the posted text boxes.
                RefreshChargeTableGrid();
            }
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 84", "Page_Load: End");
        }

        /// <summary>
        /// The item values (1 to 4, O/P/E) are the same codes accepted from the query string and
        /// used to build DataTable names, so they must stay consistent with GetDatasetFromDatabase.
        /// </summary>
        protected void InitDropDownList()
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 84", "InitDropDownList: Start");
            //Drop down list - OPE
            ddl_chargetable_ope.Items.Clear();
            ddl_chargetable_ope.Items.Add(new ListItem(objMultilingual.GetText("Off Peak"), "O"));
            ddl_chargetable_ope.Items.Add(new ListItem(objMultilingual.GetText("Peak"), "P"));
            ddl_chargetable_ope.Items.Add(new ListItem(objMultilingual.GetText("Economy"), "E"));

            //Drop down list - Table
            ddl_chargetable_table.Items.Clear();
            ddl_chargetable_table.Items.Add(new ListItem(objMultilingual.GetText("Table 1"), "1"));
            ddl_chargetable_table.Items.Add(new ListItem(objMultilingual.GetText("Table 2"), "2"));
            ddl_chargetable_table.Items.Add(new ListItem(objMultilingual.GetText("Table 3"), "3"));
            ddl_chargetable_table.Items.Add(new ListItem(objMultilingual.GetText("Table 4"), "4"));
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 98", "InitDropDownList: End");
        }

        /// <summary>
        /// Read data from database
        /// </summary>
        protected DataSet GetDatasetFromDatabase()
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 109", "GetDatasetFromDatabase: Start");
            DataTable dt = null;
            string ope = "";
            // Connection string comes from session, falling back to a default when none is stored.
            string connstr = SessionData<string>.GetSessionData(Session, SessionData<string>.APPLICATION_CONNECTION_STRING, SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);
            DataSet ds = new DataSet();
            try
            {
                SQLiteConnection sqlconn = new SQLiteConnection(connstr);
                SQLiteCommand sqlcmd = new SQLiteCommand(sqlconn);
                SQLiteDataAdapter sqldataadapter = new SQLiteDataAdapter();

                int i, j;
                // Twelve queries in all: for each table 1 to 4, the OPE letters P, O and E in that
                // order, so the DataSet's table order is 1P, 1O, 1E, 2P and so on;
                // CheckChargeTable, SaveChargeTable and GenerateCSV iterate in this order.
                for (i = 1; i < 5; i++)
                {
                    for (j = 0; j < 3; j++)
                    {
                        if (j == 0)
                        {
                            ope = "P";
                        }
                        else if (j == 1)
                        {
                            ope = "O";
                        }
                        else
                        {
                            ope = "E";
                        }
                        sqlcmd.CommandText = "SELECT PBX_Number,Location_Number,OPE, Table_Number, Leading_Number,Flat_Charge,Flat_Charge_Duration,Unit_Charge,Unit_Charge_Duration FROM charge_table WHERE pbx_number = @id AND table_number = @table AND ope = @ope ORDER BY location_number;";
                        sqlcmd.Parameters.Add("@id", DbType.Int32).Value = this.iPbx;
                        sqlcmd.Parameters.Add("@table", DbType.Int32).Value = i;
                        sqlcmd.Parameters.Add("@ope", DbType.String).Value = ope;

                        // The DataTable name is the lookup key used by BindData and
                        // SetChargeTable, for example "3E" for table 3, Economy.
                        dt = new DataTable(i.ToString() + ope);
                        sqlconn.SetPassword(WebConst.DB_PWD);
                        sqldataadapter.SelectCommand = sqlcmd;
                        // The adapter opens the connection for the fill when it is closed and
                        // closes it again afterwards, so no explicit Open is needed in this loop.
                        sqldataadapter.Fill(dt);
                        ds.Tables.Add(dt);
                    }
                }
                sqlcmd.Dispose();
            }
            catch (Exception ex)
            {
                // On a database error the DataSet returned may hold only the tables filled before
                // the failure, or none; CheckChargeTable then reports status 3 if the first table
                // is missing or empty.
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                ShowDatabaseError();
            }
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 150", "GetDatasetFromDatabase: End");
            return ds;
        }

        /// <summary>
        /// Refresh charge table gridview according to drop down lists
        /// </summary>
        protected void RefreshChargeTableGrid()
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 158", "RefreshChargeTableGrid: Start");
            // Rebuilds the key from the drop-downs rather than from selectedTable, then binds the
            // session copy, so imported session values replace what was typed.
            string strSel = ddl_chargetable_table.SelectedValue + ddl_chargetable_ope.SelectedValue;
            BindData(strSel);
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 160", "RefreshChargeTableGrid: End");
        }

        /// <summary>
        /// BindData
        /// </summary>
        protected void BindData(string strSel)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 158", "BindData: Start");

            //Get latest dataset from session
            DataSet ds = SessionData<DataSet>.GetSessionData(this.Session, SessionData<DataSet>.CHARGE_TABLE_DATASET, SessionData<DataSet>.DEFAULT_CHARGE_TABLE_DATASET);

            //Set data source
            this.dgv_chargetable.DataSource = ds.Tables[strSel];
            // Binding to a name that is not in the DataSet gives a null data source and an empty
            // grid.
            this.dgv_chargetable.DataBind();

            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 174", "BindData: End");
        }

        /// <summary>
        /// Store the values of the current grid into the session dataset
        /// </summary>
        protected void SetChargeTableToSession()
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 181", "SetChargeTableToSession: Start");

            //Get latest dataset from session
            DataSet ds = SessionData<DataSet>.GetSessionData(this.Page.Session, SessionData<DataSet>.CHARGE_TABLE_DATASET, SessionData<DataSet>.DEFAULT_CHARGE_TABLE_DATASET);

            //Assign grid to session dataset
            SetChargeTable(ref ds);

            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 184", "SetChargeTableToSession: End");
        }

        /// <summary>
        /// Get the value of current gridview and set to dataset
        /// </summary>
        protected void SetChargeTable(ref DataSet dataset)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 193", "SetChargeTable: Start");
            // Must still hold the key of the table that was displayed when the form was posted;
            // the drop-down handlers update it only after this method has run.
            string selText = selectedTable.Value;
            DataTable table = dataset.Tables[selText];
            decimal convTemp = 0;

            // Only rows on the grid's current page exist in dgv_chargetable.Rows, so each call
            // saves just the visible page; other rows keep their earlier session values.
            for (int i = 0; i < this.dgv_chargetable.Rows.Count; i++)
            {
                for (int j = 0; j < table.Rows.Count; j++)
                {
                    // Grid and DataTable rows are paired by location number text in the first grid
                    // cell, not by position, which keeps the match correct on any grid page.
                    if (table.Rows[j]["location_number"].ToString() == this.dgv_chargetable.Rows[i].Cells[0].Text)
                    {
                        try
                        {
                            TextBox text_flat = (TextBox)this.dgv_chargetable.Rows[i].FindControl("txt_flatcharge");
                            TextBox text_flat_duration = (TextBox)this.dgv_chargetable.Rows[i].FindControl("txt_flatcharge_duration");
                            TextBox text_unit = (TextBox)this.dgv_chargetable.Rows[i].FindControl("txt_unitcharge");
                            TextBox text_unit_duration = (TextBox)this.dgv_chargetable.Rows[i].FindControl("txt_unitcharge_duration");

                            // Parsing uses the current culture. Text that fails to parse, or
                            // parses to zero, is stored as "0"; otherwise the original text is
                            // kept unchanged. Example: "0.00" and "abc" both become "0", while
                            // "1.50" is stored as "1.50".
                            convTemp = decimal.TryParse(text_flat.Text, out convTemp) ? convTemp : 0;
                            table.Rows[j]["flat_charge"] = String.IsNullOrEmpty(text_flat.Text) || convTemp == 0 ? "0" : text_flat.Text;

                            convTemp = decimal.TryParse(text_flat_duration.Text, out convTemp) ? convTemp : 0;
                            table.Rows[j]["flat_charge_duration"] = String.IsNullOrEmpty(text_flat_duration.Text) || convTemp == 0 ? "0" : text_flat_duration.Text;

                            convTemp = decimal.TryParse(text_unit.Text, out convTemp) ? convTemp : 0;
                            table.Rows[j]["unit_charge"] = String.IsNullOrEmpty(text_unit.Text) || convTemp == 0 ? "0" : text_unit.Text;

                            convTemp = decimal.TryParse(text_unit_duration.Text, out convTemp) ? convTemp : 0;
                            table.Rows[j]["unit_charge_duration"] = String.IsNullOrEmpty(text_unit_duration.Text) || convTemp == 0 ? "0" : text_unit_duration.Text;
                        }
                        catch (Exception e)
                        {
                            // A missing text box or a failed cast on one row is logged, and the
                            // loop continues with the next row.
                            logger.Error(e.Source, e.StackTrace, e.Message);
                        }
                    }
                }
            }

            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 223", "SetChargeTable: End");
        }

        /// <summary>
        /// Set text in this page to selected language
        /// </summary>
        protected void SetLanguage(ControlCollection ctrl)
        {
            // Walks the whole control tree depth-first, replacing each control's current text with
            // its translation, so it must run once per first load; running it again would look up
            // already translated text.
            foreach (Control c in ctrl)
            {
                // Compares the exact type name, so controls derived from Label are not translated
                // by this branch.
                if (c.GetType().ToString() == "System.Web.UI.WebControls.Label")
                {
                    Label lbl = (Label)c;
                    lbl.Text = objMultilingual.GetText(lbl.Text);
                }
                else if (c is Button)
                {
                    Button btn = (Button)c;
                    btn.Text = objMultilingual.GetText(btn.Text);
                }
                else if (c is HtmlInputButton)
                {
                    HtmlInputButton btn = (HtmlInputButton)c;
                    btn.Value = objMultilingual.GetText(btn.Value);
                }
                else if (c is LinkButton)
                {
                    LinkButton btn = (LinkButton)c;
                    btn.Text = objMultilingual.GetText(btn.Text);
                }
                else if (c is HyperLink)
                {
                    HyperLink btn = (HyperLink)c;
                    btn.Text = objMultilingual.GetText(btn.Text);
                }
                else if (c is GridView)
                {
                    GridView grid = (GridView)c;
                    for (int i = 0; i < grid.Columns.Count; i++)
                    {
                        grid.Columns[i].HeaderText = objMultilingual.GetText(grid.Columns[i].HeaderText);
                    }
                }
                else if (c is CheckBox)
                {
                    CheckBox chk = (CheckBox)c;
                    chk.Text = objMultilingual.GetText(chk.Text);
                }
                // Recursion happens for every control with children, including those already
                // translated above.
                if (c.HasControls())
                {
                    SetLanguage(c.Controls);
                }
            }
        }

        /// <summary>
        /// Returns null when the master page has no "content" control.
        /// </summary>
        private ContentPlaceHolder GetContentPlaceHolder()
        {
            ContentPlaceHolder cph = null;
            if (this.Page.Master.FindControl("content") != null)
            {
                cph = (ContentPlaceHolder)this.Page.Master.FindControl("content");
            }
            return cph;
        }

        protected bool IsDigit(string str)
        {
            // char.IsNumber also accepts non-ASCII numeric characters, and an empty string returns
            // true since the loop never runs.
            foreach (char digit in str)
            {
                if (!char.IsNumber(digit))
                {
                    return false;
                }
            }
            return true;
        }

        protected bool IsDecimal(string str)
        {
            double result;
            // Uses the current culture and default float styles, so separators and signs are
            // accepted as that culture defines them.
            bool parsed = double.TryParse(str, out result);
            if (!parsed)
            {
                return false;
            }
            return true;
        }

        protected bool IsLeadingDigits(string str)
        {
            foreach (char c in str)
            {
                // Allowed characters are numerals plus '*' and '#'; for example "0*9#" passes and
                // "12-3" fails.
                if (!char.IsNumber(c) && !c.Equals('*') && !c.Equals('#'))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validations before save.
        /// </summary>
        protected int CheckChargeTable()
        {
            // Return codes: 0 valid, 1 invalid entry, 2 too many digits, 3 no data. It stops at
            // the first failing value in table order, and it also writes "0" into empty charge
            // fields of the session rows.
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 401", "CheckChargeTable: Start");
            Boolean digitParsed = false;
            int digitResult = 0;
            string[] strSplit;
            // Read afresh on each call rather than from g_strCurrencyDecimal, so it follows the
            // current request's culture.
            string strDecimalSeperate = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            DataSet ds = SessionData<DataSet>.GetSessionData(this.Page.Session, SessionData<DataSet>.CHARGE_TABLE_DATASET, SessionData<DataSet>.DEFAULT_CHARGE_TABLE_DATASET);

            // Only the first table is checked for rows; when it is empty the whole set is reported
            // as having no data.
            if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
            {
                // All twelve tables are validated, not just the one on screen, because
                // SaveChargeTable writes them all.
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    DataTable dt = ds.Tables[i];
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        DataRow dr = dt.Rows[j];

                        //Leading Number
                        if ((dr["Leading_Number"].ToString() != "") && (!this.IsLeadingDigits(dr["Leading_Number"].ToString())))
                        {
                            // An empty leading number is allowed and is saved as empty text.
                            return 1;
                        }

                        //Flat Charge
                        if (dr["flat_charge"].ToString() != "")
                        {
                            if (!this.IsDecimal(dr["flat_charge"].ToString()))
                            {
                                return 1;
                            }

                            // A whole number up to 9999999 passes. Example: "12345678" parses to
                            // 12345678, which is over the limit, so status 2 is returned.
                            digitParsed = int.TryParse(dr["flat_charge"].ToString(), out digitResult);
                            if (digitParsed)
                            {
                                if (digitResult > 9999999)
                                {
                                    return 2;
                                }
                            }
                            else
                            {
                                // Splits on the culture decimal separator; a value with more than
                                // one separator is invalid, and one with none is a whole number
                                // too large for an int.
                                strSplit = dr["flat_charge"].ToString().Split(strDecimalSeperate.ToCharArray());
                                // Reached for decimals and for whole numbers too big for int.
                                // Example with "." as separator: "12.5" splits into "12" and "5",
                                // which is two parts.
                                if (strSplit.Length > 2)
                                {
                                    return 1;
                                }

                                // we allow "1234567." also.
                                if (strSplit.Length < 2 || strSplit[1].Length > 6)
                                {
                                    // Too few parts means a whole number too large for int, such
                                    // as "12345678901"; otherwise the fraction may have at most 6
                                    // digits, so "1.1234567" returns 2 and "1234567." passes with
                                    // an empty fraction.
                                    return 2;
                                }
                            }

                        }
                        else
                        {
                            // The DataRow is modified in place, so the session DataSet itself now
                            // holds "0" for the empty charge.
                            dr["flat_charge"] = "0";
                        }

                        //Flat Charge Duration
                        if (dr["flat_charge_duration"].ToString() != "")
                        {
                            // Durations must be whole digit strings; "1.5" or "-3" returns 1.
                            if (!this.IsDigit(dr["flat_charge_duration"].ToString()))
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            dr["flat_charge_duration"] = "0";
                        }

                        //Unit Charge
                        if (dr["unit_charge"].ToString() != "")
                        {
                            if (!this.IsDecimal(dr["unit_charge"].ToString()))
                            {
                                return 1;
                            }

                            // Same rules as the flat charge above: at most 9999999 as a whole
                            // number, otherwise one separator and at most 6 fraction digits.
                            digitParsed = int.TryParse(dr["unit_charge"].ToString(), out digitResult);
                            if (digitParsed)
                            {
                                if (digitResult > 9999999)
                                {
                                    return 2;
                                }
                            }
                            else
                            {
                                strSplit = dr["unit_charge"].ToString().Split(strDecimalSeperate.ToCharArray());
                                if (strSplit.Length > 2)
                                {
                                    return 1;
                                }

                                // we allow "1234567." also.
                                if (strSplit.Length < 2 || strSplit[1].Length > 6)
                                {
                                    return 2;
                                }
                            }

                        }
                        else
                        {
                            dr["unit_charge"] = "0";
                        }

                        //Unit Charge Duration
                        if (dr["unit_charge_duration"].ToString() != "")
                        {
                            if (!this.IsDigit(dr["unit_charge_duration"].ToString()))
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            dr["unit_charge_duration"] = "0";
                        }

                    }
                }
            }
            else
            {
                // Status 3 has no message in the OK and Apply handlers; they fall through to
                // saving.
                return 3;
            }
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 471", "CheckChargeTable: End");
            return 0;
        }
        #endregion

        #region Events

        /// <summary>
        /// When Table Number changes
        /// </summary>
        protected void ddl_chargetable_table_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Order matters: the grid is copied to session first, while selectedTable still names
            // the previously shown table, and only then is the hidden field changed to the new
            // selection.
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 484", "ddl_chargetable_table_SelectedIndexChanged: Start");
            //Backup page
            SetChargeTableToSession();

            //Get and store selection
            string strSel = ddl_chargetable_table.SelectedValue;
            int tableNo = 0;
            // An unparsable value is stored as table 0.
            if (!int.TryParse(ddl_chargetable_table.SelectedValue, out tableNo))
            {
                tableNo = 0;
            }
            // The stored table number is what Page_Load reads back when returning with the
            // "leading" parameter.
            SessionData<int>.SetIntSessionData(this.Page.Session, SessionData<int>.SELECTED_TABLE, tableNo);
            strSel = ddl_chargetable_table.SelectedValue + ddl_chargetable_ope.SelectedValue;
            // Updated here so the next postback's SetChargeTable writes into the newly shown
            // table.
            selectedTable.Value = strSel;

            //Show currect grid
            BindData(strSel);
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 495", "ddl_chargetable_table_SelectedIndexChanged: End");
        }

        /// <summary>
        /// onSelectedIndexChanged - Operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ddl_chargetable_ope_SelectedIndexChanged(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 505", "ddl_chargetable_ope_SelectedIndexChanged: Start");

            //Backup page
            SetChargeTableToSession();

            //Get selection
            string strSel = ddl_chargetable_ope.SelectedValue;
            // Stores the OPE letter that Page_Load reads back when returning with the "leading"
            // parameter; the backup above has already used the old selectedTable value.
            SessionData<int>.SetIntSessionData(this.Page.Session, SessionData<int>.SELECTED_OPE, strSel);
            strSel = ddl_chargetable_table.SelectedValue + ddl_chargetable_ope.SelectedValue;
            selectedTable.Value = strSel;

            //Show currect grid
            BindData(strSel);
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 510", "ddl_chargetable_ope_SelectedIndexChanged: End");
        }

        protected void btn_chargetable_cancel_Click(object sender, EventArgs e)
        {
            //Return to call charge setting
            try
            {
                // On a postback iPbx starts at 0, so if the id cannot be parsed the redirect
                // carries id=0.
                iPbx = int.Parse(Request.QueryString.Get("id"));
            }
            catch
            {
                logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 64", "Incorrect PBX id query string");
            }
            Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx?id=" + iPbx.ToString());
        }

        /// <summary>
        /// OK button pressed, save and return to call charge setting
        /// </summary>
        protected void btn_chargetable_ok_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 528", "btn_chargetable_ok_Click: Start");
            //Store selection
            SetChargeTableToSession();
            // The grid is copied to session before validation so the check sees the latest edits
            // on the current page.
            int validStatus = CheckChargeTable();
            if (validStatus == 1)
            {
                MessageBox("Charge table contains invalid entry.");
                return;
            }
            else if (validStatus == 2)
            {
                MessageBox("Number of digits error.");
                return;
            }

            //Save to db
            DataSet ds = SessionData<DataSet>.GetSessionData(this.Page.Session, SessionData<DataSet>.CHARGE_TABLE_DATASET, SessionData<DataSet>.DEFAULT_CHARGE_TABLE_DATASET);
            // All twelve tables from session are written, not only the visible one.
            int saveStatus = SaveChargeTable(ds);

            // logging
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 542", "saveStatus: " + saveStatus.ToString());
            //Return to call charge setting
            if (saveStatus == 0)
            {
                logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 546", "Save charge table success");
                logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 547", "btn_chargetable_ok_Click: End");
                try
                {
                    // Re-read because iPbx is only set during the first load; a parse failure
                    // leaves 0.
                    iPbx = int.Parse(Request.QueryString.Get("id"));
                }
                catch
                {
                    logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 64", "Incorrect PBX id query string");
                }
                Response.Redirect("~/module/CallChargeSetting/CallChargeSetting.aspx?id=" + iPbx.ToString());
                return;
            }
            else
            {
                // Only failures reach here, since success redirects away.
                ShowErrorMessage(saveStatus);
            }
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 555", "btn_chargetable_ok_Click: End");
        }

        /// <summary>
        /// Apply button pressed, save and stay
        /// </summary>
        protected void btn_chargetable_apply_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 564", "btn_chargetable_apply_Click: Start");
            //Store selection
            SetChargeTableToSession();
            // Same backup-validate-save sequence as OK, but the page stays open afterwards.
            int validStatus = CheckChargeTable();
            if (validStatus == 1)
            {
                MessageBox("Charge table contains invalid entry.");
                return;
            }
            else if (validStatus == 2)
            {
                MessageBox("Number of digits error.");
                return;
            }

            //Save to db
            DataSet ds = SessionData<DataSet>.GetSessionData(this.Page.Session, SessionData<DataSet>.CHARGE_TABLE_DATASET, SessionData<DataSet>.DEFAULT_CHARGE_TABLE_DATASET);
            int saveStatus = SaveChargeTable(ds);

            //Init save flag
            if (saveStatus == 0)
            {
                // Clearing the flag tells the browser side there are no unsaved changes; it is
                // left as is when the save fails.
                saveFlag.Value = "0";
            }

            //Show message
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 564", "saveStatus: " + saveStatus.ToString());
            // Called for every status, including 0, so a successful apply shows the success
            // message.
            ShowErrorMessage(saveStatus);

            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 582", "btn_chargetable_apply_Click: End");
        }

        /// <summary>
        /// Paging inside grid view
        /// </summary>
        protected void dgv_chargetable_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 592", "dgv_chargetable_PageIndexChanging: Start");
            // A negative page index is ignored without saving or validating.
            if (e.NewPageIndex < 0)
            {
                return;
            }
            //Store current selection
            SetChargeTableToSession();
            // Page changes only when all tables validate, so invalid input cannot be left behind
            // on a page the user can no longer see.
            int validStatus = CheckChargeTable();
            if (validStatus == 0)
            {
                //Change page
                dgv_chargetable.PageIndex = e.NewPageIndex;
                // The hidden field, not the drop-downs, chooses the table to rebind, keeping the
                // grid on the table whose page changed.
                string strSel = selectedTable.Value;

                //Show currect grid
                BindData(strSel);
            }
            else if (validStatus == 1)
            {
                MessageBox("Charge table contains invalid entry.");
                return;

            }
            else if (validStatus == 2)
            {
                MessageBox("Number of digits error.");
                return;
            }
            // With status 3 neither branch runs, so the page index stays unchanged and no message
            // is shown.
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 602", "dgv_chargetable_PageIndexChanging: End");
        }

        protected void lb_leadingnumber_Click(object sender, EventArgs e)
        {
            //Get pbx id & name
            try
            {
                // Grid edits are saved to session before the redirect, so they survive the trip to
                // the leading-digits page; the name is URL-encoded because it is placed in a query
                // string.
                iPbx = int.Parse(Request.QueryString.Get("id"));
                strPbxName = Request.QueryString.Get("name");
            }
            catch
            {
                logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 64", "Incorrect PBX id query string");
            }

            //Backup 
            SetChargeTableToSession();

            //Go to leading number
            Response.Redirect("~/module/CallChargeSetting/ChargeTable_LeadingDigits.aspx?id=" + iPbx.ToString() + "&name=" + HttpUtility.UrlEncode(strPbxName));
        }

        /// <summary>
        /// Save charge table to database.
        /// </summary>
        protected int SaveChargeTable(DataSet dataset)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 628", "SaveChargeTable: Start");
            // Status codes: 0 saved, 1 SQLite error, 2 database busy or locked, 3 any other
            // exception; ShowErrorMessage turns them into messages.
            int status = 0;
            // The lock is static, so saves of all requests run one at a time.
            lock (databaseLock)
            {
                // Connection string is read from session, as in GetDatasetFromDatabase.
                string connstr = SessionData<string>.GetSessionData(this.Page.Session, SessionData<string>.APPLICATION_CONNECTION_STRING, SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);
                SQLiteConnection sqlconn = new SQLiteConnection(connstr);

                DataTable table = null;
                try
                {
                    //Create custom sql command
                    sqlconn.SetPassword(WebConst.DB_PWD);
                    sqlconn.Open();
                    // One transaction covers every row of all tables, so an exception before
                    // Commit leaves none of the updates committed.
                    SQLiteTransaction transaction = sqlconn.BeginTransaction(IsolationLevel.Serializable);


                    for (int i = 0; i < dataset.Tables.Count; i++)
                    {
                        table = dataset.Tables[i];
                        for (int j = 0; j < table.Rows.Count; j++)
                        {

                            // Only UPDATE statements run: rows are matched by table number, OPE,
                            // PBX number and location number, and a row with no match in
                            // charge_table changes nothing and is not inserted.
                            SQLiteCommand sqlcmd = new SQLiteCommand(
                                @"UPDATE charge_table SET leading_number = @leading,
                                                                    flat_charge = @flat,
                                                                    flat_charge_duration = @flatduration,
                                                                    unit_charge = @unit,
                                                                    unit_charge_duration = @unitduration
                                            WHERE table_number = @table AND ope = @ope AND pbx_number = @pbx AND location_number = @location",
                                                    sqlconn, transaction);

                            // Values are passed as strings from the DataRow; the declared DbType
                            // governs how the provider converts them, so charges keep the
                            // validated text form such as "1.50".
                            sqlcmd.Parameters.Add("@leading", DbType.String).Value = (table.Rows[j]["leading_number"].ToString());
                            sqlcmd.Parameters.Add("@flat", DbType.Decimal).Value = (table.Rows[j]["flat_charge"].ToString());
                            sqlcmd.Parameters.Add("@flatduration", DbType.Decimal).Value = (table.Rows[j]["flat_charge_duration"].ToString());
                            sqlcmd.Parameters.Add("@unit", DbType.Decimal).Value = (table.Rows[j]["unit_charge"].ToString());
                            sqlcmd.Parameters.Add("@unitduration", DbType.Decimal).Value = (table.Rows[j]["unit_charge_duration"].ToString());
                            //Where Conditions
                            sqlcmd.Parameters.Add("@table", DbType.Int32).Value = (table.Rows[j]["table_number"].ToString());
                            sqlcmd.Parameters.Add("@ope", DbType.String).Value = (table.Rows[j]["ope"].ToString());
                            sqlcmd.Parameters.Add("@pbx", DbType.Int32).Value = (table.Rows[j]["pbx_number"].ToString());
                            sqlcmd.Parameters.Add("@location", DbType.Int32).Value = (table.Rows[j]["location_number"].ToString());

                            // A command is created and disposed per row; a failure on any row
                            // jumps to the catch blocks and skips Commit.
                            sqlcmd.ExecuteNonQuery();
                            sqlcmd.Dispose();
                        }
                    }
                    //Commit
                    transaction.Commit();

                }
                catch (SQLiteException e)
                {
                    logger.Error(e.Source, e.StackTrace, e.Message);
                    //Different response depending on error code
                    if ((e.ResultCode == SQLiteErrorCode.Busy) || (e.ResultCode == SQLiteErrorCode.Locked))
                    {
                        // Busy and Locked are split out so the user is told to retry rather than
                        // that the save failed.
                        status = 2;
                    }
                    else
                    {
                        status = 1;
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e.Source, e.StackTrace, e.Message);
                    // Non-SQLite failures, such as a missing column or a bad conversion, give
                    // status 3.
                    status = 3;
                }
                finally
                {
                    //Close db
                    try
                    {
                        // Close runs whether or not the save succeeded; its own failure is only
                        // logged so the status is kept.
                        sqlconn.Close();
                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Source, e.StackTrace, e.Message);
                    }
                }
            }
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 711", "Status: " + status.ToString());
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 712", "SaveChargeTable: End");
            return status;
        }

        private void ShowErrorMessage(int saveStatus)
        {
            // Statuses 1, 3 and any unknown code all show the same not-saved message.
            switch (saveStatus)
            {
                case 0:
                    MessageBox("Charge table was successfully saved.");
                    break;
                case 1:
                    MessageBox("Charge table was not saved.");
                    break;
                case 2:
                    MessageBox("Server is busy, please try again later.");
                    break;
                case 3:
                    MessageBox("Charge table was not saved.");
                    break;
                default:
                    MessageBox("Charge table was not saved.");
                    break;
            }
        }
        /// <summary>
        /// Path is also the redirect target in OnError.
        /// </summary>
        public override string GetPath()
        {
            return Path;
        }

        protected void btn_chargetable_export_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 755", "btn_chargetable_export_Click: Start");
            //Backup current page to session
            SetChargeTableToSession();

            //Generate CSV and download
            string filename = "chargetable" + DateTime.Now.ToString(WebConst.CSV_FILENAME_FORMAT) + ".csv";
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 757", "Filename: " + filename);

            //Get Dataset from session
            DataSet ds = SessionData<DataSet>.GetSessionData(this.Page.Session, SessionData<DataSet>.CHARGE_TABLE_DATASET, SessionData<DataSet>.DEFAULT_CHARGE_TABLE_DATASET);

            //Get CSV file as string
            string folder = SessionData<string>.GetSessionData(this.Page.Session, SessionData<string>.APPLICATION_DATA_FOLDER, SessionData<string>.DEFAULT_APPLICATION_DATA_FOLDER);
            string str;
            try
            {
                // GenerateCSV writes the file itself; the file that is downloaded is the data
                // folder plus the timestamped name, so both must refer to the same location.
                str = GenerateCSV(null, ds, filename);
                DisplayDownloadDialog(folder + filename, str);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
            }
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 777", "btn_chargetable_export_Click: End");
        }

        protected void DisplayDownloadDialog(string filepath, string str)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 786", "DisplayDownloadDialog: Start");
            try
            {
                // Size of the existing file is taken here, so a missing file throws and is
                // reported as a CSV failure.
                FileInfo f = new FileInfo(filepath);
                Response.Clear();
                Response.ClearHeaders();
                Response.ContentType = "text/csv";
                Response.AddHeader("content-disposition", "attachment; filename=" + f.Name);
                // Streams the file body without loading it into memory first; Flush sends it
                // before the request is ended.
                Response.TransmitFile(filepath, 0, f.Length);
                Response.Flush();
                // Under Mono, Response.End can complete the request without stopping the page: the
                // page rendered after the CSV is then not sent.
                Response.SuppressContent = true;
                // Response.End normally throws ThreadAbortException to stop the page; it is caught
                // and ignored below so it is not logged as an error.
                Response.End();
            }
            catch (ThreadAbortException)
            {
                // supress the thread abort exception
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                ShowError("Fail to generate csv file.", false);
            }
            finally
            {
                // Runs after success or failure, so the exported file never remains in the data
                // folder after a download attempt.
                if (System.IO.File.Exists(filepath))
                {
                    System.IO.File.Delete(filepath);
                }
            }

            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 812", "DisplayDownloadDialog: End");
        }

        /// <summary>
        /// Convert DataSet into CSV.
        /// </summary>
        protected string GenerateCSV(string[] header, DataSet ds, string filename)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 822", "GenerateCSV: Start");
            DataSet dsExport = new DataSet();
            DataTable dt;
            DataTable dtExport = new DataTable();
            DataColumn dcExport;
            DataRow drExport;
            string flatCharge = "";
            string flatChargeDuration = "";
            string unitCharge = "";
            string unitChargeDuration = "";

            // Builds one wide table: one row per location and, after Location_Number and
            // Leading_Number, four columns per DataTable; with twelve tables that gives 2 + 48 =
            // 50 columns.
            dcExport = new DataColumn();
            dcExport.ColumnName = "Location_Number";
            dtExport.Columns.Add(dcExport);

            dcExport = new DataColumn();
            dcExport.ColumnName = "Leading_Number";
            dtExport.Columns.Add(dcExport);

            // An empty DataSet yields "" and no file is written.
            if ((ds.Tables.Count <= 0) || (ds.Tables[0].Rows.Count <= 0))
            {
                dsExport.Dispose();
                return "";
            }

            // Row count comes from the first table, so every table must have at least that many
            // rows in the same location order; the ORDER BY location_number in the load keeps the
            // orders aligned.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                drExport = dtExport.NewRow();
                for (int j = 0; j < ds.Tables.Count; j++)
                {
                    dt = ds.Tables[j];

                    // Column names are prefixed with the table name. Example: table "2O"
                    // contributes "2O_Flat_Charge", "2O_Flat_Charge_Duration", "2O_Unit_Charge"
                    // and "2O_Unit_Charge_Duration".
                    flatCharge = dt.TableName + "_Flat_Charge";
                    flatChargeDuration = dt.TableName + "_Flat_Charge_Duration";
                    unitCharge = dt.TableName + "_Unit_Charge";
                    unitChargeDuration = dt.TableName + "_Unit_Charge_Duration";

                    // Columns are added only while filling the first output row, so each table's
                    // four columns are created once, in DataSet order.
                    if (i == 0)
                    {
                        dcExport = new DataColumn();
                        dcExport.ColumnName = flatCharge;
                        dtExport.Columns.Add(dcExport);

                        dcExport = new DataColumn();
                        dcExport.ColumnName = flatChargeDuration;
                        dtExport.Columns.Add(dcExport);

                        dcExport = new DataColumn();
                        dcExport.ColumnName = unitCharge;
                        dtExport.Columns.Add(dcExport);

                        dcExport = new DataColumn();
                        dcExport.ColumnName = unitChargeDuration;
                        dtExport.Columns.Add(dcExport);
                    }

                    // These two cells are rewritten for every table, so the exported location and
                    // leading number are those of the last table in the DataSet.
                    drExport["Location_Number"] = dt.Rows[i]["Location_Number"].ToString();
                    drExport["Leading_Number"] = dt.Rows[i]["Leading_Number"].ToString();
                    drExport[flatCharge] = dt.Rows[i]["Flat_Charge"].ToString();
                    drExport[flatChargeDuration] = dt.Rows[i]["Flat_Charge_Duration"].ToString();
                    drExport[unitCharge] = dt.Rows[i]["Unit_Charge"].ToString();
                    drExport[unitChargeDuration] = dt.Rows[i]["Unit_Charge_Duration"].ToString();
                }
                dtExport.Rows.Add(drExport);
            }

            dsExport.Tables.Add(dtExport);

            String filepath = "";
            try
            {
                // Optional header lines come first and are followed by an empty header line, then
                // the column-name row, then one row per location.
                CsvWriter cw = new CsvWriter(filename);
                if (header != null)
                {
                    foreach (String s in header)
                        cw.WriteHeader(s);
                    // Written only when a header array is supplied; the export button passes null.
                    cw.WriteHeader("");
                }

                //Write column names
                String[] arrayTitle = new String[dsExport.Tables[0].Columns.Count];
                // The column names of the wide table become the CSV's first data line.
                for (int i = 0; i < dsExport.Tables[0].Columns.Count; i++)
                {
                    arrayTitle[i] = dsExport.Tables[0].Columns[i].ToString();
                }
                cw.WriteLine(arrayTitle);

                //Write data
                for (int k = 0; k < dsExport.Tables.Count; k++)
                {
                    foreach (DataRow dr in dsExport.Tables[k].Rows)
                    {
                        String[] array = new String[dsExport.Tables[k].Columns.Count];
                        int counter = 0;
                        // Cells are written in column order, matching the column-name row above.
                        foreach (Object field in dr.ItemArray)
                        {
                            array[counter++] = field.ToString();
                        }
                        cw.WriteLine(array);
                    }
                }
                // The path returned by Close is this method's result; after a write failure it
                // stays "".
                filepath = cw.Close();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                ShowError("Fail to generate csv file.", true);
            }

            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 867", "GenerateCSV: End");
            return filepath;
        }

        /// <summary>
        /// write to browser.
        /// </summary>
        protected void WriteFileToResponse(string filepath, string str)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 878", "WriteFileToResponse: Start");
            // Unlike DisplayDownloadDialog, this sends the string itself as the body and only
            // takes the name from the path, so no file needs to exist.
            FileInfo f = new FileInfo(filepath);
            Response.Clear();
            Response.ClearHeaders();
            Response.ContentType = "text/csv";
            Response.AddHeader("content-disposition", "attachment; filename=" + f.Name);
            Response.Write(str);
            Response.End();
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 893", "WriteFileToResponse: End");
        }

        protected void btn_chargetable_copy_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 898", "btn_chargetable_copy_Click: Start");
            //Backup current page to session
            SetChargeTableToSession();
            //Open popup window for copying
            string popup = "initPopUp();showPopWin('../../popup/CopyTable.aspx?mode=chargetable&table=" + ddl_chargetable_table.SelectedValue + "',250,130,null);";
            // The popup opens after the page reloads, and the grid has already been saved to
            // session so the copy screen works from current values.
            this.Page.ClientScript.RegisterStartupScript(typeof(ChargeTable), "copytable", popup, true);
            logger.Debug(DEBUGLOG.CHARGETABLE, "Ln 898", "btn_chargetable_copy_Click: End");
        }

        protected override void OnError(EventArgs e)
        {
            // Posted text that ASP.NET request validation rejects sends the user back to a fresh
            // load of this page.
            if (Server.GetLastError().GetBaseException() is HttpRequestValidationException)
            {
                Response.Redirect(Path);
            }
        }
        #endregion

        protected void dgv_chargetable_DataBound(object sender, EventArgs e)
        {
            // Pager rows exist only when the grid has more than one page; otherwise they are null
            // and the code below fails into the catch, which just logs it.
            GridViewRow topRow = dgv_chargetable.TopPagerRow;
            GridViewRow bottomRow = dgv_chargetable.BottomPagerRow;

            LinkButton topPrev = null;
            LinkButton topNext = null;
            LinkButton botPrev = null;
            LinkButton botNext = null;

            try
            {
                // The pager template is expected to contain link buttons with these IDs in both
                // the top and bottom pager rows.
                topPrev = (LinkButton)topRow.FindControl("GridView_Previous");
                topNext = (LinkButton)topRow.FindControl("GridView_Next");

                botPrev = (LinkButton)bottomRow.FindControl("GridView_Previous");
                botNext = (LinkButton)bottomRow.FindControl("GridView_Next");

                topPrev.Text = botPrev.Text = "< " + objMultilingual.GetText("Prev");
                topNext.Text = botNext.Text = objMultilingual.GetText("Next") + " >";

                // Next is hidden from page index 4 onward and Prev on the first page, in both
                // pager rows.
                if (dgv_chargetable.PageIndex >= 4)
                {
                    topNext.Visible = false;
                    botNext.Visible = false;
                }
                if (dgv_chargetable.PageIndex <= 0)
                {
                    topPrev.Visible = false;
                    botPrev.Visible = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        protected void dgv_chargetable_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                // The second header cell is styled as a link and its click runs a client-side
                // confirm before going to the leading-digits screen.
                TableCell leadingNumber = e.Row.Cells[1];
                string confirmMsg = objMultilingual.GetText("There is non saved data. Continue?");
                confirmMsg = confirmMsg.Replace("'", "\\'");
                leadingNumber.Attributes["onclick"] = "LeadingDigitsCofirmCancel('" + confirmMsg + "');";
                leadingNumber.Style["text-decoration"] = "underline";
                leadingNumber.Style["cursor"] = "pointer";
                leadingNumber.Style["color"] = "blue";
            }
        }
    }

}
