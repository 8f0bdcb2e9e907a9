/*
 * Serves the page where a user picks a PBX and opens its CO, time table, holiday table or charge
 * table settings page. On first load it translates the page's text controls, fills the PBX
 * dropdown from the pbx table and preselects the PBX given by the id query parameter. Each link
 * button redirects with the selected PBX number and name in the query string. The time table
 * button first reads the four time tables for that PBX from SQLite, reshapes them into day-by-hour
 * grids and stores the grids and a copy of them in session. Dropdown changes are recorded in
 * session as SELECTED_PBX.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SQLite;
using System.IO;
using System.IO.Ports;

namespace IxmeNo
{
    public partial class CallChargeSetting : GeneralPage
    {
        /// <summary>
        /// App-relative address of this page; OnError redirects here.
        /// </summary>
        public const string Path = "~/module/CallChargeSetting/CallChargeSetting.aspx";
        
        protected override void OnPreLoad(EventArgs e)
        {
            // Records this page's type in the inherited PageSelected member on every request,
            // before Page_Load runs.
            PageSelected = typeof(CallChargeSetting);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.GENERAL, "Ln 28", "[CallChargeSetting]Page_Load: Start");

            // Everything below runs only on the first GET, so on postbacks the dropdown is not
            // rebuilt and the user's selection is not overwritten.
            if (!this.Page.IsPostBack)
            {
                ContentPlaceHolder content = null;
                // Without the master's content placeholder, translation, data loading and id
                // handling are all skipped and the page renders untranslated and empty.
                if (this.Page.Master.FindControl("content") != null)
                    content = (ContentPlaceHolder)this.Page.Master.FindControl("content");
                else
                    return;
                SetLanguage(content.Controls);
                
                // The dropdown must be filled before the id is applied, because SelectedValue can
                // only select an item that already exists.
                PopulateData();

                // Check whether page redirect has id parameter
                try
                {
                    int id = 0;
                    if (Request.QueryString.Get("id") != null)
                    {
                        // A non-numeric id makes Int32.Parse throw; the catch below only logs it,
                        // and the dropdown keeps its default selection.
                        id = Int32.Parse(Request.QueryString.Get("id"));
                        ddl_callcharge_pbx.SelectedValue = id.ToString();
                    }
                    else
                    {
                        // Without an id, the session's selected PBX is reset to 0 rather than
                        // taken from the dropdown.
                        SessionData<int>.SetIntSessionData(this.Page.Session, "SELECTED_PBX", 0);
                    }
                }
                catch
                {
                    logger.Debug(DEBUGLOG.GENERAL, "Ln 61", "[CallChargeSetting]: Incorrect PBX query string");                    
                }
            }

            logger.Debug(DEBUGLOG.GENERAL, "Ln 28", "[CallChargeSetting]Page_Load: End");
        }

        protected void PopulateData()
        {
            logger.Debug(DEBUGLOG.GENERAL, "Ln 74", "[CallChargeSetting]PopulateData: Start");

            // The connection string comes from session, falling back to the default passed here
            // when the session holds none.
            string _connectionstring = SessionData<string>.GetSessionData(Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);
            SQLiteConnection conn = new SQLiteConnection(_connectionstring);
            
            try
            {
                // SetPassword is applied before Open, which System.Data.SQLite requires for
                // opening a password-protected database.
                conn.SetPassword(WebConst.DB_PWD);
                conn.Open();

                SQLiteCommand command = new SQLiteCommand("SELECT pbx_number,name FROM pbx", conn);
                SQLiteDataReader PBXreader = command.ExecuteReader(CommandBehavior.CloseConnection);

                ddl_callcharge_pbx.Items.Clear();
                // With no PBX rows the four link buttons are disabled, since each click handler
                // reads SelectedItem, which is null on an empty list.
                if (!PBXreader.HasRows)
                {
                    lb_callcharge_co.Enabled = false;
                    lb_callcharge_timetable.Enabled = false;
                    lb_callcharge_holidaytable.Enabled = false;
                    lb_callcharge_chargetable.Enabled = false;
                }
                
                while (PBXreader.HasRows && PBXreader.Read())
                {
                    // Item text is "number:name" and the value is the number; the click handlers
                    // strip the first two characters of the text to recover the name, e.g.
                    // "3:Main" gives "Main".
                    ddl_callcharge_pbx.Items.Add(new ListItem(PBXreader.GetValue(0).ToString() + ":" + PBXreader.GetValue(1).ToString(), PBXreader.GetValue(0).ToString()));
                }

                conn.Close();
            }
            catch (SQLiteException e1)
            {
                // Busy or Locked and other SQLite errors are logged the same way and both call
                // ShowDatabaseError, while non-SQLite exceptions are only logged.
                if (e1.ResultCode == SQLiteErrorCode.Busy || e1.ResultCode == SQLiteErrorCode.Locked)
                {
                    logger.Error(e1.Source, e1.StackTrace, e1.Message);                    
                }                
                else
                {
                    logger.Error(e1.Source, e1.StackTrace, e1.Message);
                }
                ShowDatabaseError();
            }
            catch (Exception e2)
            {
                logger.Error(e2.Source, e2.StackTrace, e2.Message);
            }
            finally
            {
                // close connection
                try
                {
                    // Guarded close so an exception path that left the connection open still
                    // releases it; a failure while closing is logged instead of propagating.
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
                catch (Exception e3)
                {
                    logger.Error(e3.Source, e3.StackTrace, e3.Message);
                }
            }

            logger.Debug(DEBUGLOG.GENERAL, "Ln 138", "[CallChargeSetting]PopulateData: End");
        }

        protected void lb_callcharge_co_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.GENERAL, "Ln 149", "[CallChargeSetting]lb_callcharge_co_Click: Start");
            
            string id = ddl_callcharge_pbx.SelectedValue;
            string name = ddl_callcharge_pbx.SelectedItem.Text.Substring(2);
            // Response.Redirect with one argument ends the response, so the closing debug log
            // after it is not reached.
            Response.Redirect("~/module/CallChargeSetting/CO.aspx?id=" + id + "&name=" + HttpUtility.UrlEncode(name));

            logger.Debug(DEBUGLOG.GENERAL, "Ln 153", "[CallChargeSetting]lb_callcharge_co_Click: End");
        }

        protected void lb_callcharge_timetable_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.GENERAL, "Ln 162", "[CallChargeSetting]lb_callcharge_timetable_Click: Start");
            // Written before the redirect, since nothing on this page runs after
            // Response.Redirect.
            SessionData<int>.SetIntSessionData(this.Page.Session, "SELECTED_TABLE", 1); // the 1st table
            // Must run before the redirect: it reads the time tables for the PBX currently
            // selected in the dropdown and puts them in session.
            InitTimeTableDataFromDatabase();
            string id = ddl_callcharge_pbx.SelectedValue;
            string name = ddl_callcharge_pbx.SelectedItem.Text.Substring(2);
            Response.Redirect(TimeTable.Path + "?id=" + id + "&name=" + HttpUtility.UrlEncode(name));
            logger.Debug(DEBUGLOG.GENERAL, "Ln 168", "[CallChargeSetting]lb_callcharge_timetable_Click: End");
        }

        protected void lb_callcharge_holidaytable_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.GENERAL, "Ln 177", "[CallChargeSetting]lb_callcharge_holidaytable_Click: Start");
            
            string id = ddl_callcharge_pbx.SelectedValue;
            string name = ddl_callcharge_pbx.SelectedItem.Text.Substring(2);
            Response.Redirect("~/module/CallChargeSetting/HolidayTable.aspx?id=" + id + "&name=" + HttpUtility.UrlEncode(name));

            logger.Debug(DEBUGLOG.GENERAL, "Ln 181", "[CallChargeSetting]lb_callcharge_holidaytable_Click: End");
        }

        protected void lb_callcharge_chargetable_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.GENERAL, "Ln 190", "[CallChargeSetting]lb_callcharge_chargetable_Click: Start");
            // Same reset as for the time table link, but no time-table data is loaded for this
            // destination.
            SessionData<int>.SetIntSessionData(this.Page.Session, "SELECTED_TABLE", 1); // refresh last selected table
            
            string id = ddl_callcharge_pbx.SelectedValue;
            string name = ddl_callcharge_pbx.SelectedItem.Text.Substring(2);
            Response.Redirect("~/module/CallChargeSetting/ChargeTable.aspx?id=" + id + "&name=" + HttpUtility.UrlEncode(name));

            logger.Debug(DEBUGLOG.GENERAL, "Ln 194", "[CallChargeSetting]lb_callcharge_chargetable_Click: End");
        }

        /// <summary>
        /// Builds two session entries from the database: TIME_SETTING_DATASET holds the grids and
        /// TIME_SETTING_DATASET_TEMP holds a separate Copy of them, so edits to one leave the other
        /// unchanged. CopyTable later replaces the TEMP entry after copying between tables.
        /// </summary>
        protected void InitTimeTableDataFromDatabase() // create data set
        {
            logger.Debug(DEBUGLOG.GENERAL, "Ln 204", "[CallChargeSetting]InitTimeTableDataFromDatabase: Start");
            DataSet dataset = GetDatasetFromDatabase();

            DataSet timeSetting = GetTimeSetting(dataset) as DataSet;
            SessionData<DataSet>.SetIntSessionData(Session, "TIME_SETTING_DATASET", timeSetting);

            DataSet dtCopieds = new DataSet();
            dtCopieds = timeSetting.Copy();

            SessionData<DataSet>.SetIntSessionData(Session, "TIME_SETTING_DATASET_TEMP", dtCopieds);
            logger.Debug(DEBUGLOG.GENERAL, "Ln 215", "[CallChargeSetting]InitTimeTableDataFromDatabase: End");
        }

        /// <summary>
        /// Turns the four flat time_table results in ds, tables "1" to "4" with one row per stored
        /// day and hour, into four grids with the same names: a Day column, hour columns "0" to
        /// "23" and a Table column holding the table number. Each grid has eight rows, Sunday to
        /// Saturday then Holiday, so the row index equals the day number stored in the database. It
        /// reads ds tables by those names.
        /// </summary>
        protected DataSet GetTimeSetting(DataSet ds)
        {
            logger.Debug(DEBUGLOG.GENERAL, "Ln 229", "[CallChargeSetting]GetTimeSetting: Start");
            DataSet set = new DataSet();
            
            for (int j = 0; j < 4; j++)
            {
                int _j = j + 1;
                DataTable table = new DataTable(_j.ToString());

                // Add Day Column
                DataColumn Day = new DataColumn();
                Day.ColumnName = "Day";
                table.Columns.Add(Day);

                // Add hour columns
                for (int k = 0; k < 24; k++)
                {
                    DataColumn hour = new DataColumn();
                    hour.ColumnName = k.ToString();
                    table.Columns.Add(hour);
                }

                // Add Hidden Table Column
                DataColumn hiddenTable = new DataColumn();
                hiddenTable.ColumnName = "Table";
                table.Columns.Add(hiddenTable);

                // Add Data into columns
                for (int l = 0; l < 8; l++)
                {
                    // Row l stands for day number l as named by GetDay, 0 for Sunday up to 7 for
                    // Holiday.
                    DataRow row = table.NewRow();
                    row["Day"] = GetDay(l);
                    row["Table"] = (j + 1).ToString();

                    // Column index m is offset by one because index 0 is Day, so index m holds
                    // hour m-1: m=1 is column "0" and m=24 is column "23".
                    for (int m = 1; m < 25; m++)
                    {
                        // Every source row is scanned for every cell and each matching row's OPE
                        // value is written, so if several rows share a day and hour the last one
                        // wins; cells with no match stay DBNull. Example: a source row with Day 2
                        // and Time 9 fills the Tuesday row's column "9".
                        for (int n = 0; n < ds.Tables[(j + 1).ToString()].Rows.Count; n++)
                        {
                            if (ds.Tables[(j + 1).ToString()].Rows[n]["Day"].ToString() == l.ToString())
                            {
                                if (ds.Tables[(j + 1).ToString()].Rows[n]["Time"].ToString() == (m - 1).ToString())
                                {
                                    row[m] = ds.Tables[(j + 1).ToString()].Rows[n]["OPE"].ToString();
                                }
                            }
                        }
                    }
                    table.Rows.Add(row);
                }

                // AcceptChanges marks the built rows as unchanged, so later edits can be told
                // apart from this initial load through RowState.
                table.AcceptChanges();
                
                set.Tables.Add(table); // add into dataset
            }
            logger.Debug(DEBUGLOG.GENERAL, "Ln 281", "[CallChargeSetting]GetTimeSetting: End");
            return set;
        }
        /// <summary>
        /// Loads four result sets, table_number 1 to 4, for the selected PBX into DataTables named
        /// "1" to "4", ordered by day and time. On an exception the error is logged and shown, and
        /// the tables filled so far are returned.
        /// </summary>
        protected DataSet GetDatasetFromDatabase()
        {
            logger.Debug(DEBUGLOG.GENERAL, "Ln 290", "[CallChargeSetting]GetDatasetFromDatabase: Start");
            DataSet dataset = new DataSet();
            DataTable table;
            
            string _connectionstring = SessionData<string>.GetSessionData(Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);
            SQLiteConnection conn = new SQLiteConnection(_connectionstring);
            
            try
            {
                // The connection is never opened here; SQLiteDataAdapter.Fill opens a closed
                // connection itself and closes it again afterwards.
                SQLiteCommand command = new SQLiteCommand(conn);
                SQLiteDataAdapter dataadapter = new SQLiteDataAdapter();
                
                for (int i = 0; i < 4; i++)
                {
                    command.CommandText = "SELECT * FROM time_table WHERE pbx_number = @pbx AND table_number = @table ORDER BY day,time";
                    // The PBX number comes from the dropdown's current value, so the loaded tables
                    // follow the selection at click time.
                    command.Parameters.Add("@pbx", DbType.Int32).Value = ddl_callcharge_pbx.SelectedValue;
                    command.Parameters.Add("@table", DbType.Int32).Value = (i + 1);
                    
                    table = new DataTable((i + 1).ToString());
                    // The password is set before each Fill, while the connection is closed, so
                    // Fill opens the database with it.
                    conn.SetPassword(WebConst.DB_PWD);
                    dataadapter.SelectCommand = command;
                    dataadapter.Fill(table);

                    dataset.Tables.Add(table);
                }
            }
            catch (Exception e1)
            {
                logger.Error(e1.Source, e1.StackTrace, e1.Message);
                ShowDatabaseError();
            }

            logger.Debug(DEBUGLOG.GENERAL, "Ln 321", "[CallChargeSetting]GetDatasetFromDatabase: End");
            return dataset;
        }

        /// <summary>
        /// Maps a day number to an English name: 0 to 6 are Sunday to Saturday, 7 is Holiday, and
        /// any other number gives an empty string.
        /// </summary>
        protected string GetDay(int iDay)
        {
            string strDay = "";
            switch (iDay)
            {
                case 0:
                    strDay = "Sunday";
                    break;
                case 1:
                    strDay = "Monday";
                    break;
                case 2:
                    strDay = "Tuesday";
                    break;
                case 3:
                    strDay = "Wednesday";
                    break;
                case 4:
                    strDay = "Thursday";
                    break;
                case 5:
                    strDay = "Friday";
                    break;
                case 6:
                    strDay = "Saturday";
                    break;
                case 7:
                    strDay = "Holiday";
                    break;
                default:
                    break;
            }
            return strDay;
        }

        /// <summary>
        /// Recursively replaces the text of labels, buttons, link buttons and hyperlinks with the
        /// translation looked up by that text. Types are compared by exact full name, so a subclass
        /// of these controls is not translated itself, though its children are still visited.
        /// </summary>
        protected void SetLanguage(ControlCollection ctrl)
        {
            foreach (Control c in ctrl)
            {
                if (c.GetType().ToString() == "System.Web.UI.WebControls.Label")
                {
                    Label l = (Label)c;
                    l.Text = objMultilingual.GetText(l.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.Button")
                {
                    Button b = (Button)c;
                    b.Text = objMultilingual.GetText(b.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.LinkButton")
                {
                    LinkButton lb = (LinkButton)c;
                    lb.Text = objMultilingual.GetText(lb.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.HyperLink")
                {
                    HyperLink lb = (HyperLink)c;
                    lb.Text = objMultilingual.GetText(lb.Text);
                }
                if (c.HasControls())
                {
                    SetLanguage(c.Controls);
                }
            }
        }

        protected void ddl_callcharge_pbx_SelectedIndexChanged(object sender, EventArgs e)
        {
            int iSelectedPbx = 0;
            // A missing or non-numeric selection is stored as 0.
            if (int.TryParse(ddl_callcharge_pbx.SelectedValue, out iSelectedPbx) == false)
                iSelectedPbx = 0;
            SessionData<int>.SetIntSessionData(this.Page.Session, "SELECTED_PBX", iSelectedPbx);
        }
        
        /// <summary>
        /// Only request-validation failures, such as posted input that looks like markup, send the
        /// user back to a fresh copy of this page; other errors are not handled here.
        /// </summary>
        protected override void OnError(EventArgs e)
        {
            Exception lastErr = Server.GetLastError().GetBaseException();
            if (lastErr is HttpRequestValidationException)
            {
                Response.Redirect(CallChargeSetting.Path);
            }
        }

        protected void btn_help_Click(object sender, EventArgs e)
        {
            // The help file follows the UI culture's two-letter prefix: "de-AT" becomes "de" and
            // selects HELP_FILE_DE. For "en" and any unlisted language the full name decides:
            // "en-GB" gets HELP_FILE_EN, anything else, e.g. "en-US" or "ja-JP", gets
            // HELP_FILE_US.
            string lang = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
            string _filePath = "";
            string _actualPath = "";
            lang = lang.Length > 2 ? lang.Substring(0, 2) : lang;
            switch (lang)
            {
                case "en":
                    _filePath = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString().Equals("en-GB") ? WebConst.HELP_FILE_EN : WebConst.HELP_FILE_US;
                    break;
                case "de":
                    _filePath = WebConst.HELP_FILE_DE;
                    break;
                case "es":
                    _filePath = WebConst.HELP_FILE_ES;
                    break;
                case "fr":
                    _filePath = WebConst.HELP_FILE_FR;
                    break;
                case "it":
                    _filePath = WebConst.HELP_FILE_IT;
                    break;
                default:
                    // Defaults to English
                    _filePath = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString().Equals("en-GB") ? WebConst.HELP_FILE_EN : WebConst.HELP_FILE_US;
                    break;
            }

            // The file is checked on disk through its mapped physical path before the browser is
            // told to open it.
            _actualPath = HttpContext.Current.Server.MapPath("~//" + _filePath);
            if (File.Exists(_actualPath))
            {
                // The browser opens the file in a window named help, from a site-root path built
                // from the same relative file name.
                this.Page.ClientScript.RegisterStartupScript(typeof(CallChargeSetting), "helpfile", "window.open('/" + _filePath + "','help',null,null);", true);
            }
            else
            {
                // Shown as an alert on this page rather than by redirecting.
                ShowError("The specified file was not found.", false);
            }
        }
    }
}
