/*
 * Implements the call-record search page. Users filter rows of the SQLite smdr table by PBX,
 * section, extension, call type and an optional date range, then view, export, print or delete the
 * matches. On the first request Page_Load fills the drop-down lists and default dates. A search
 * runs SetFilterParameters, which builds an SQL condition and saves the choices in session, then
 * FilterSearch, which stores the match count, charge total and result DataSet in session. Binding,
 * grid events, export, print and delete all work from that session state, so they reflect the last
 * search; dates are kept as UTC file times.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SQLite;
using System.Globalization;
using System.Text;
using System.Threading;

namespace IxmeNo
{
    /// <summary>
    /// Main Page
    /// Used for design and editting user interface of Main Page. 
    /// This interface is resposible for the following:
    /// 1. perform SMDR filtering
    /// 2. export filtered SMDR to CSV
    /// 3. print SMDR
    /// </summary>
    public class Main : GeneralPage
    {
        // constant values for Main page
        public const int MAX_PHONE_NAME_LENGTH = 25;
        /// <summary>
        /// Limit on the length of one formatted call charge in FormatCallCharge: with zero decimals
        /// a string of 8 or more characters is replaced by seven nines, otherwise a string longer
        /// than 8 is replaced by nines around the decimal separator.
        /// </summary>
        public const int MAX_CALL_CHARGE_LENGTH = 8;
        /// <summary>
        /// Maximum number of integer digits in the total call charge before FilterSearch and
        /// FormatTotalCallCharge replace it with ten nines; dgv_filter_PreRender also uses it as
        /// the character limit for grid column 9.
        /// </summary>
        public const int MAX_TOTAL_CALL_CHARGE_LENGTH = 10;
        /// <summary>
        /// Print is refused when the last search's MAIN_TOTAL_RECORD exceeds this count; the
        /// message text in btn_main_print_Click repeats the number, so both must change together.
        /// </summary>
        public const int MAX_PRINT_RECORDS = 1000;
        /// <summary>
        /// Application-relative URL of this page, returned by GetPath and used by OnError to reload
        /// the page after a request validation failure.
        /// </summary>
        public const string Path = "~/Main.aspx";

        // page controls
        protected Label lbl_f_pbx;
        protected DropDownList ddl_main_pbx;
        protected Label lbl_f_callType;
        protected DropDownList ddl_main_calltype;
        protected Label lbl_f_sectionName;
        protected DropDownList ddl_main_section;
        protected Label lbl_f_startDate;
        /// <summary>
        /// Each date is typed into three text boxes; the suffix 0, 1 or 2 is the position in the
        /// current culture's short date pattern, not a fixed day, month or year role, so code that
        /// needs a role goes through GetDateInput or the pattern split in SetDateFormat. The check
        /// box decides whether the date joins the filter.
        /// </summary>
        protected HtmlInputCheckBox chk_startdate;
        protected HtmlInputText tbx_startdate0;
        protected Label lbl_dateseparator1;
        protected HtmlInputText tbx_startdate1;
        protected Label lbl_dateseparator2;
        protected HtmlInputText tbx_startdate2;
        protected HtmlImage img_main_startdate;
        protected Label lbl_f_extensions;
        protected DropDownList ddl_main_extension;
        protected Label lbl_f_endDate;
        /// <summary>
        /// The end date trio works like the start one, but the value searched is exclusive, one day
        /// after the date typed, which is why every place that shows the stored end date subtracts
        /// a day.
        /// </summary>
        protected HtmlInputCheckBox chk_enddate;
        protected HtmlInputText tbx_enddate0;
        protected Label lbl_dateseparator3;
        protected HtmlInputText tbx_enddate1;
        protected Label lbl_dateseparator4;
        protected HtmlInputText tbx_enddate2;
        protected HtmlImage img_main_enddate;
        protected Button btn_main_search;
        protected Button btn_main_clear;
        /// <summary>
        /// Table holding the result grid, totals and buttons; BindData shows it only when the
        /// session dataset has at least one row.
        /// </summary>
        protected HtmlTable main_table;
        protected Panel p_top_button;
        protected Button btn_main_top_export;
        protected Button btn_main_top_print;
        protected Button btn_main_top_delete;
        protected Label lbl_main_totaltitle;
        protected Label lbl_main_total;
        protected Label lbl_main_top_rowcount;
        /// <summary>
        /// Its cell indexes (0 call type, 1 date and time, 7 charge, and the per-column truncation
        /// limits) are assumed by dgv_filter_PreRender, so reordering its columns in markup must be
        /// matched there.
        /// </summary>
        protected GridView dgv_filter;
        protected Label lbl_main_bottom_rowcount;
        protected Panel p_bottom_button;
        protected Button btn_main_bottom_export;
        protected Button btn_main_bottom_print;
        protected Button btn_main_bottom_delete;
        /// <summary>
        /// Cleared at the start of every Page_Load, before any handler runs, so text assigned on an
        /// earlier request is not shown again.
        /// </summary>
        protected Literal Literal1;
        protected Label lbl_0_records_msg;

        // declaration for date time format
        public string strDateTimeFormat = "";
        /// <summary>
        /// Both fields are refilled from the current culture at the start of each Page_Load;
        /// SetDateFormat and GetDateInput split the pattern on the separator's first character, and
        /// the search code joins the three box values with the whole separator.
        /// </summary>
        public string strDateTimeSeparator = "";

        /// <summary>
        /// This even set the PageSelected in Master page.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreLoad(EventArgs e)
        {
            // Runs before Page_Load on every request, first visits and postbacks alike, so the
            // selection is in place whatever branch the load takes.
            this.PageSelected = typeof(Main);
        }

        /// <summary>
        /// Override OnLoad and perform appropriate checks.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Literal1.Text = "";
            // Provide datetime format according to current .net framework
            strDateTimeSeparator = DateTimeFormatInfo.CurrentInfo.DateSeparator;
            // Read on every request because these fields are not kept between requests; the search
            // handler and SetFilterParameters rebuild the typed date from them on postbacks. Under
            // the pattern M/d/yyyy, for example, the separator is a slash.
            strDateTimeFormat = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
            // The first visit builds the whole page; later postbacks only resynchronise the
            // enabled state of the date boxes and do not rebuild the drop-down lists.
            if (!Page.IsPostBack)
            {
                // enable / disable the date text boxes when the check boxes are clicked
                this.chk_startdate.Attributes["onclick"] = "CheckBoxChange(this,'" + this.tbx_startdate0.ClientID + "','" + this.tbx_startdate1.ClientID + "','" + this.tbx_startdate2.ClientID + "');";
                this.chk_enddate.Attributes["onclick"] = "CheckBoxChange(this,'" + this.tbx_enddate0.ClientID + "','" + this.tbx_enddate1.ClientID + "','" + this.tbx_enddate2.ClientID + "');";

                // set date format based on format string
                SetDateFormat();

                // set control initial values
                if (!SetDefaultDate())
                {
                    // SetDateFormat, called just before, attaches the per-box scripts, year box
                    // length and calendar popups and needs the culture fields set above.
                    // SetDefaultDate fails when the content placeholder is missing or today's date
                    // does not split into three parts; loading still continues after the message.
                    this.ShowError("Error setting default date.", false);
                }

                // get the master page control
                ContentPlaceHolder c = null;
                // Without the content placeholder the load stops here, skipping translation,
                // drop-down filling, grid binding and also the padding call at the end of
                // Page_Load.
                if (this.Page.Master.FindControl("content") != null)
                {
                    c = (ContentPlaceHolder)this.Page.Master.FindControl("content");
                    // Translates texts of labels, buttons, links, check boxes and grid headers
                    // under the placeholder, recursing through child controls; drop-down items are
                    // translated separately as they are added.
                    this.SetLanguage(c.Controls);
                }
                else
                {
                    this.logger.Debug(DEBUGLOG.FILTER, "Ln 78", "Master page null");
                    return;
                }

                // The translated text is placed inside a single-quoted script string; if the user
                // cancels the confirm box the script returns false and the delete postback is not
                // sent.
                string strConfirmDelete = this.objMultilingual.GetText("Are you sure you want to delete the displayed SMDR logs?");
                this.btn_main_top_delete.Attributes.Add("onclick", "return confirm('" + strConfirmDelete + "');");
                this.btn_main_bottom_delete.Attributes.Add("onclick", "return confirm('" + strConfirmDelete + "');");

                // Fills call type, extension, PBX and section lists from the database; the
                // extension list starts with a blank item and then All, so index 1, selected just
                // below, is All.
                this.PopulateData();

                // set drop down list default index
                this.ddl_main_extension.SelectedIndex = 1;

                // bind datagrid with dataset
                this.BindData();

                // FilterSearch writes MAIN_TOTAL_RECORD; the default -1 means no count has been
                // stored, so only an exact 0 shows the empty-result message here, whereas the
                // search handler shows it for any value up to 0. SetDropDownListVal runs last so
                // selections restored from the previous search override the defaults set above.
                int iTotalRecord = SessionData<int>.GetSessionData(Session, "MAIN_TOTAL_RECORD", -1);
                // if there are no records found
                if (iTotalRecord == 0)
                {
                    this.lbl_0_records_msg.Visible = true;
                    this.lbl_0_records_msg.Text = "0 " + objMultilingual.GetText("record(s) found");
                }

                // show the error message if and only if error message is there
                this.ShowErrorIfPresent();

                // set session drop down list values if page is redirected from other pages
                this.SetDropDownListVal(sender, e);
            }
            else
            {
                // A disabled input does not post its value, so on every postback the disabled
                // state is rebuilt from the check box to match what the client-side script did.
                if (this.chk_startdate.Checked)
                {
                    this.tbx_startdate0.Disabled = false;
                    this.tbx_startdate1.Disabled = false;
                    this.tbx_startdate2.Disabled = false;
                }
                else
                {
                    this.tbx_startdate0.Disabled = true;
                    this.tbx_startdate1.Disabled = true;
                    this.tbx_startdate2.Disabled = true;
                }

                if (this.chk_enddate.Checked)
                {
                    this.tbx_enddate0.Disabled = false;
                    this.tbx_enddate1.Disabled = false;
                    this.tbx_enddate2.Disabled = false;
                }
                else
                {
                    this.tbx_enddate0.Disabled = true;
                    this.tbx_enddate1.Disabled = true;
                    this.tbx_enddate2.Disabled = true;
                }
            }

            // Runs on first visits and postbacks alike: left-pads the day and month boxes of both
            // dates to two digits, so 7 becomes 07; the year boxes are padded only by the search
            // handler.
            PadStartEndDateTextBoxes();
        }

        /// <summary>
        /// Resets the filter inputs to their initial state without touching the session dataset, so
        /// the grid keeps showing the last search until a new one runs.
        /// </summary>
        protected void btn_main_clear_Click(object sender, EventArgs e)
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 139", "btn_main_clear_Click: Start");

            // clear all values
            this.chk_startdate.Checked = false;
            this.chk_enddate.Checked = false;
            this.tbx_startdate0.Disabled = true;
            this.tbx_startdate1.Disabled = true;
            this.tbx_startdate2.Disabled = true;
            this.tbx_enddate0.Disabled = true;
            this.tbx_enddate1.Disabled = true;
            this.tbx_enddate2.Disabled = true;
            // A SelectedIndex of -1 clears the selection; a drop-down list with nothing selected
            // renders its first item, All for PBX, call type and section, as selected.
            this.ddl_main_pbx.SelectedIndex = -1;
            this.ddl_main_extension.SelectedIndex = -1;
            this.ddl_main_calltype.SelectedIndex = -1;
            this.ddl_main_section.SelectedIndex = -1;

            // set control initial values
            if (!this.SetDefaultDate())
            {
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 160", "Error setting default date");
                this.ShowError("Error setting default date.", true);
            }
            // Rebuilds the section and extension lists for all PBXs, since the current lists may
            // have been narrowed by an earlier PBX or section choice; a failure shows the database
            // message but the handler carries on.
            if (!this.PopulateSectionAndExtensionList("All"))
            {
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 168", "Error populate drop down list");
                this.ShowError("Please check database.", true);
            }

            // Index 1 of the rebuilt extension list is All, after the blank item at index 0.
            this.ddl_main_extension.SelectedIndex = 1;

            // Padding is applied again because SetDefaultDate has just rewritten the boxes with
            // today's date, whose day and month may have one digit in the culture pattern.
            PadStartEndDateTextBoxes();

            this.logger.Debug(DEBUGLOG.FILTER, "Ln 172", "btn_main_clear_Click: End");
        }

        /// <summary>
        /// Method for deleting records from the database. If query is successfully executed, the corresponding
        /// records will be deleted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btn_main_delete_Click(object sender, EventArgs e)
        {
            // DeleteSearch returns 0 on success, 1 when the session holds no rows, 2 when the
            // database is busy or locked, 3 for other SQLite errors and 4 for any other exception;
            // each non-zero code maps to a user message below.
            int status = this.DeleteSearch();
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 195", "Delete status: " + status.ToString());
            switch (status)
            {
                case 1:
                    this.ShowError("No dataset to delete.", true);
                    break;
                case 2:
                    this.ShowError("Server is busy. Please try again later.", true);
                    break;
                case 3:
                    this.ShowError("Please check database.", true);
                    break;
                case 4:
                    this.ShowError("An unexpected error encountered. Please try again later.", true);
                    break;
                case 0: break;
                default:
                    this.ShowError("An unexpected error encountered. Please try again later.", true);
                    break;
            }

            // The session dataset is cleared whatever the status, so after BindData below the
            // result table is hidden even when the delete did not take place.
            SessionData<DataSet>.GetSessionData(Session, "MAIN_DATASET", SessionData<DataSet>.DEFAULT_LIST_MAIN_DATASET).Clear();

            this.BindData();
            // Drop-down lists are rebuilt because the removed rows may have been the only ones for
            // some extension or section; rebuilding also resets every filter selection.
            this.PopulateData();
            this.ddl_main_extension.SelectedIndex = 1;

            this.logger.Debug(DEBUGLOG.FILTER, "Ln 234", "btn_main_delete_Click: End");
        }

        /// <summary>
        /// Method for exporting filtered SMDR information to CSV file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btn_main_export_Click(object sender, EventArgs e)
        {
            // The culture's list separator joins each filter label to its value, for example a
            // comma under en-US or a semicolon under many European cultures.
            string str_delimeter = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            SessionData<int>.GetSessionData(Session, "APPLICATION_DECIMAL_MAIN", 0);
            // Works from the dataset of the last search, so the file lists all matched rows, not
            // only the grid page on screen; with no rows the handler returns without any output.
            DataSet dsData = SessionData<DataSet>.GetSessionData(Session, "MAIN_DATASET", SessionData<DataSet>.DEFAULT_LIST_MAIN_DATASET);

            // check whether the given dataset is valid.
            if (dsData.Tables.Count < 1 || dsData.Tables[0].Rows.Count < 1)
            {
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 261", "Table not found in dataset");
                return;
            }

            // The file name is csv plus a timestamp in WebConst.CSV_FILENAME_FORMAT; the download
            // step looks for this same name inside the folder held in the APPLICATION_DATA_FOLDER
            // session value.
            string str_CSV = "csv" + DateTime.Now.ToString(WebConst.CSV_FILENAME_FORMAT) + ".csv";
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 266", "Filename: " + str_CSV);

            CsvWriter objWriter = null;
            int iCounter = 0;
            // iCounter walks the dataset columns and iIndex the output positions; they differ
            // because some columns are skipped and the datetime column fills two fields.
            int iIndex = 0;

            // added on 20120803, populate filter information
            string[] filters = new string[] {
                objMultilingual.GetText("PBX:")+str_delimeter+"All",
                objMultilingual.GetText("Section:")+str_delimeter+"All",
                objMultilingual.GetText("Extension:")+str_delimeter+"All",
                objMultilingual.GetText("Call Type:")+str_delimeter+"All",
                objMultilingual.GetText("Start Date:")+str_delimeter+"-",
                objMultilingual.GetText("End Date:")+str_delimeter+"-",
                objMultilingual.GetText("Total Call Charge:")+str_delimeter+"0"
            };

            // SetFilterParameters saves each drop-down as the selected index, a bar, then the item
            // text (PBX, extension) or value (section, call type), for example 2|3:Main; the
            // defaults in the array stay when a key is empty.
            string str_pbx = SessionData<string>.GetSessionData(Session, "MAIN_FILTER_PBX", "");
            string str_section = SessionData<string>.GetSessionData(Session, "MAIN_FILTER_SECTION", "");
            string str_ext = SessionData<string>.GetSessionData(Session, "MAIN_FILTER_EXT", "");
            string str_calltype = SessionData<string>.GetSessionData(Session, "MAIN_FILTER_CALLTYPE", "");
            // MAIN_TOTAL holds the charge total already formatted with currency, as written by
            // FilterSearch.
            string str_ct = SessionData<string>.GetSessionData(Session, "MAIN_TOTAL", "0");
            // Dates are UTC file times, -1 when that date was not part of the search.
            long l_std = SessionData<long>.GetSessionData(Session, "MAIN_FILTER_START_DATE", -1);
            long l_etd = SessionData<long>.GetSessionData(Session, "MAIN_FILTER_END_DATE", -1);
            int iFindFirst = 0;
            if (!str_pbx.Equals(""))
            {
                // Keeps the text after the first bar, so 2|3:Main gives 3:Main; the length test
                // always passes because IndexOf returns -1 or a position inside the string, and
                // with no bar Substring(0) keeps the whole value.
                iFindFirst = str_pbx.IndexOf("|");
                if (str_pbx.Length > iFindFirst)
                {
                    filters[0] = objMultilingual.GetText("PBX:") + str_delimeter + str_pbx.Substring(iFindFirst + 1);
                }
            }

            if (!str_section.Equals(""))
            {
                iFindFirst = str_section.IndexOf("|");
                string strTmp = "";
                if (str_section.Length > iFindFirst)
                {
                    strTmp = str_section.Substring(iFindFirst + 1);
                    // All and Others are item values that need translating for the file; any other
                    // section name is written as stored.
                    strTmp = (strTmp.Equals("All") || strTmp.Equals("Others")) ? objMultilingual.GetText(strTmp) : strTmp;
                    filters[1] = objMultilingual.GetText("Section:") + str_delimeter + strTmp;
                }
            }

            if (!str_ext.Equals(""))
            {
                iFindFirst = str_ext.IndexOf("|");
                if (str_ext.Length > iFindFirst)
                {
                    filters[2] = objMultilingual.GetText("Extension:") + str_delimeter + str_ext.Substring(iFindFirst + 1);
                }
            }

            if (!str_calltype.Equals(""))
            {
                iFindFirst = str_calltype.IndexOf("|");
                if (str_calltype.Length > iFindFirst)
                {
                    str_calltype = str_calltype.Substring(iFindFirst + 1);
                    // The stored call type is the item value: 1 to 4 for the record kinds, or All
                    // for the first item, which falls to the default case.
                    switch (str_calltype)
                    {
                        case "1": str_calltype = objMultilingual.GetText("Incoming No Answer Call"); break;
                        case "2": str_calltype = objMultilingual.GetText("Incoming Answered Call"); break;
                        case "3": str_calltype = objMultilingual.GetText("Outgoing Call"); break;
                        case "4": str_calltype = objMultilingual.GetText("Others"); break;
                        default: str_calltype = objMultilingual.GetText("All"); break;
                    }
                    filters[3] = objMultilingual.GetText("Call Type:") + str_delimeter + str_calltype;
                }
            }

            // for extraction, both start date and end date are inclusive. add 1 day to end date
            if (l_std != -1)
                filters[4] = objMultilingual.GetText("Start Date:") + str_delimeter + DateTime.FromFileTimeUtc(l_std).ToShortDateString();

            // SetFilterParameters stores the end date as midnight of the day after the one typed,
            // to make the range inclusive, so one day is subtracted for display: a search ending
            // on the 15th is stored as the 16th and written as the 15th.
            if (l_etd != -1)
            {
                TimeSpan tsMinus1Day = new TimeSpan(1, 0, 0, 0);
                filters[5] = objMultilingual.GetText("End Date:") + str_delimeter + DateTime.FromFileTimeUtc(l_etd).Subtract(tsMinus1Day).ToShortDateString();
            }

            // The total comes from the session as already formatted, with currency, and is not
            // recomputed from the rows.
            filters[6] = objMultilingual.GetText("Total Call Charge:") + str_delimeter + str_ct;

            try
            {
                objWriter = new CsvWriter(str_CSV);

                // write headers
                objWriter.WriteHeader(filters[0]);
                // Seven filter lines come before the column header row, in the order PBX, section,
                // extension, call type, start date, end date and total.
                objWriter.WriteHeader(filters[1]);
                objWriter.WriteHeader(filters[2]);
                objWriter.WriteHeader(filters[3]);
                objWriter.WriteHeader(filters[4]);
                objWriter.WriteHeader(filters[5]);
                objWriter.WriteHeader(filters[6]);

                string sHeader = "";
                // Fourteen headings match the fields written per record: call type, then date and
                // time split from the datetime column, then ext, co, phone name, phone number,
                // ring, duration, charges, account code, cd, PBX and section.
                string[] arrHeader = new string[14];
                for (int i = 0; i < 14; i++)
                {
                    switch (i)
                    {
                        case 0: sHeader = objMultilingual.GetText("Call Type"); break;
                        case 1: sHeader = objMultilingual.GetText("Date"); break;
                        case 2: sHeader = objMultilingual.GetText("Time"); break;
                        case 3: sHeader = objMultilingual.GetText("Extension"); break;
                        case 4: sHeader = objMultilingual.GetText("CO"); break;
                        case 5: sHeader = objMultilingual.GetText("Phone Name"); break;
                        case 6: sHeader = objMultilingual.GetText("Phone Number"); break;
                        case 7: sHeader = objMultilingual.GetText("Ring"); break;
                        case 8: sHeader = objMultilingual.GetText("Duration"); break;
                        case 9: sHeader = objMultilingual.GetText("Charges"); break;
                        case 10: sHeader = objMultilingual.GetText("Account Code"); break;
                        case 11: sHeader = objMultilingual.GetText("CD"); break;
                        case 12: sHeader = objMultilingual.GetText("PBX"); break;
                        case 13: sHeader = objMultilingual.GetText("Section"); break;
                    }

                    arrHeader[i] = sHeader;
                }
                objWriter.WriteLine(arrHeader);

                iCounter = 0;
                long lTmp = 0;
                // Dates use the culture's short date pattern and times its long time pattern,
                // adjusted below to two-digit hours and no seconds.
                string dateFormat = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
                string timeFormat = DateTimeFormatInfo.CurrentInfo.LongTimePattern;

                // fix for hour format = 'h'
                if (!timeFormat.Contains("hh"))
                {
                    // A one-letter hour gives a one-digit hour before ten o'clock; doubling it
                    // pads the hour, so h:mm:ss tt becomes hh:mm:ss tt.
                    timeFormat = timeFormat.Replace("h", "hh");
                }

                // fix for hour format = 'H'
                if (!timeFormat.Contains("HH"))
                {
                    // The same for the 24-hour letter: H:mm:ss becomes HH:mm:ss.
                    timeFormat = timeFormat.Replace("H", "HH");
                }

                // Seconds are removed; :ss is replaced before :s so no stray s is left behind,
                // turning hh:mm:ss tt into hh:mm tt.
                if (timeFormat.Contains(":ss") || timeFormat.Contains(":s"))
                {
                    timeFormat = timeFormat.Replace(":ss", "");
                    timeFormat = timeFormat.Replace(":s", "");
                }

                // Clone the table so that will it doesn't affect the datatable in the session
                DataTable objCloned = dsData.Tables[0].Copy();

                // retrieve all records
                DataRow[] drDBCollection;
                // sort by datetime in ascending order
                drDBCollection = objCloned.Select("", "sortdatetime asc, id asc");
                // Records go out oldest first by sortdatetime and then id, the reverse of the
                // grid, which BindData sorts newest first.
                foreach (DataRow dr in drDBCollection)
                {
                    // The array is sized by the dataset's 16 columns, but only 14 positions are
                    // filled: three columns are skipped and datetime fills two.
                    string[] strArrayInfo = new string[dsData.Tables[0].Columns.Count];
                    iIndex = 0;
                    iCounter = 0;
                    foreach (object o in dr.ItemArray)
                    {
                        // Columns are recognised by name compared in lower case; iCounter must be
                        // advanced on every path, including each continue, or it would drift from
                        // the position in ItemArray.
                        if (dsData.Tables[0].Columns[iCounter].ToString().ToLower().Equals("datetime"))
                        {
                            if (o.ToString() != "")
                            {
                                // exception handling if there is error during conversion
                                if (!long.TryParse(o.ToString(), out lTmp))
                                {
                                    // A datetime that is not a whole number writes neither date
                                    // nor time for this record.
                                    iCounter++;
                                    continue;
                                }
                                // The stored long is a Windows file time, read back as UTC.
                                DateTime dtTmp = DateTime.FromFileTimeUtc(lTmp);
                                // write date
                                strArrayInfo[iIndex++] = dtTmp.ToString(dateFormat);
                                // write time
                                strArrayInfo[iIndex++] = dtTmp.ToString(timeFormat);
                            }
                        }
                        else if (dsData.Tables[0].Columns[iCounter].ToString().ToLower().Equals("call_type"))
                        {
                            // Codes 1 to 4 get full names here, unlike the short grid labels; any
                            // other code is written as Others, the same as 4.
                            switch (o.ToString())
                            {
                                case "1":
                                    strArrayInfo[iIndex++] = this.objMultilingual.GetText("Incoming No Answer Call");
                                    break;
                                case "2":
                                    strArrayInfo[iIndex++] = this.objMultilingual.GetText("Incoming Answered Call");
                                    break;
                                case "3":
                                    strArrayInfo[iIndex++] = this.objMultilingual.GetText("Outgoing Call");
                                    break;
                                case "4":
                                    strArrayInfo[iIndex++] = this.objMultilingual.GetText("Others");
                                    break;
                                default:
                                    strArrayInfo[iIndex++] = this.objMultilingual.GetText("Others");
                                    break;
                            }
                        }
                        else if (dsData.Tables[0].Columns[iCounter].ToString().ToLower().Equals("call_charges"))
                        {
                            // Charges are rounded to the session's decimal places and capped by
                            // FormatCallCharge, so the file shows the same values as the grid.
                            strArrayInfo[iIndex++] = this.FormatCallCharge(o.ToString());
                        }
                        else if (dsData.Tables[0].Columns[iCounter].ToString().ToLower().Equals("id"))
                        {
                            // The id column only serves deletion and ordering and is left out of
                            // the file.
                            iCounter++;
                            continue;
                        }
                        // added for CR 76356
                        else if (dsData.Tables[0].Columns[iCounter].ToString().ToLower().Equals("sortdatetime"))
                        {
                            // sortdatetime is only used for ordering and is not exported.
                            iCounter++;
                            continue;
                        }
                        // added for CR 76356
                        else if (dsData.Tables[0].Columns[iCounter].ToString().ToLower().Equals("phone_name_number"))
                        {
                            // phone_name_number is a display column built by the query; the file
                            // carries phone name and phone number separately instead.
                            iCounter++;
                            continue;
                        }
                        else
                        {
                            // Every other column is written as its text; a database null becomes
                            // an empty string through DBNull.ToString.
                            strArrayInfo[iIndex++] = o.ToString();
                        }

                        iCounter++;
                    }
                    objWriter.WriteLine(strArrayInfo);
                }

                // get the total string
                string strTotal = objWriter.Close();

                // Output, NOTE: File might start with PIN number hence we cannnot pass "strTotal" to Response.Output
                // Use Response.TransmitFile
                string filemypath = SessionData<string>.GetSessionData(this.Page.Session, "APPLICATION_DATA_FOLDER", SessionData<string>.DEFAULT_APPLICATION_DATA_FOLDER);
                // A ThreadAbortException is rethrown automatically at the end of every catch block
                // that handles it, so the one raised when DisplayDownloadDialog ends the response
                // reaches this method too and is swallowed below rather than reported as an export
                // error.
                DisplayDownloadDialog(filemypath + str_CSV, strTotal);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Other failures, such as an I/O error while writing the file, are logged and
                // shown as an export error.
                this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                this.ShowError("Error exporting CSV.", true);
            }

            this.logger.Debug(DEBUGLOG.FILTER, "Ln 458", "btn_main_export_Click: End");
        }

        /// <summary>
        /// Method to populate the results of filtering received and display them in the print page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btn_main_print_Click(object sender, EventArgs e)
        {
            // check if total record has exceeded 1000
            int iTotalRecord = SessionData<int>.GetSessionData(this.Page.Session, "MAIN_TOTAL_RECORD", -1);
            // MAIN_TOTAL_RECORD is the count from the last search; the default -1, when no count
            // has been stored, passes this check.
            if (iTotalRecord > MAX_PRINT_RECORDS)
            {
                StringBuilder strTotal = new StringBuilder();
                this.MessageBox("The result of data search exceeds 1000 records. Please change filter settings.");
                return;
            }

            // populate string builder with html code
            string str = this.GenerateTableRows();

            // find the control container
            Control tableContainer = this.Page.Master.FindControl("printContainer");
            // The HTML from GenerateTableRows is placed in the master page's printContainer
            // element; if that element is absent the print dialog still opens, just without the
            // table.
            if (tableContainer != null)
            {
                ((HtmlGenericControl)tableContainer).InnerHtml = str;
            }

            // Then print the 1st table and set style
            Page.ClientScript.RegisterStartupScript(typeof(Main), "print", "window.print();", true);

            this.logger.Debug(DEBUGLOG.FILTER, "Ln 481", "btn_main_print_Click: End");
        }

        /// <summary>
        /// Method to use to filter results according to user needs.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btn_main_search_Click(object sender, EventArgs e)
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 490", "btn_main_search_Click: Start");
            // Passing false ignores user overrides from the machine's regional settings, so the
            // same typed date parses the same way for every user of a given culture.
            IFormatProvider formatSearch = new CultureInfo(CultureInfo.CurrentCulture.Name, false);

            // add for internal bug - for the case where year = 2013, the sql condition could try to
            // drop up to year 1913 instead of year 2013
            HtmlInputText tbxTmp;
            // GetDateInput finds the box that holds the year for the current pattern; padding to
            // four digits makes TryParse read a short year literally, so 13 becomes 0013 and is
            // parsed as year 13 instead of being widened by the calendar's two-digit year rule.
            tbxTmp = this.GetDateInput('y', true);
            if (tbxTmp != null)
            {
                tbxTmp.Value = tbxTmp.Value.PadLeft(4, '0');
            }
            // The end date's year box gets the same padding.
            tbxTmp = this.GetDateInput('y', false);
            if (tbxTmp != null)
            {
                tbxTmp.Value = tbxTmp.Value.PadLeft(4, '0');
            }
            // end bug fix

            // Validation for date before setting the filtering condition
            if (this.chk_startdate.Checked && this.chk_enddate.Checked)
            {
                // Verify that the Start Date and End Date has valid input
                DateTime dtSD = new DateTime();
                // The three box values are joined in box order with the culture separator, so they
                // follow the short date pattern; under M/d/yyyy the boxes hold month, day and
                // year.
                bool bStartValid = DateTime.TryParse(tbx_startdate0.Value + strDateTimeSeparator + tbx_startdate1.Value + strDateTimeSeparator + tbx_startdate2.Value, formatSearch, DateTimeStyles.None, out dtSD);
                DateTime dtED = new DateTime();
                bool bEndValid = DateTime.TryParse(tbx_enddate0.Value + strDateTimeSeparator + tbx_enddate1.Value + strDateTimeSeparator + tbx_enddate2.Value, formatSearch, DateTimeStyles.None, out dtED);
                // The search stops when either date fails to parse, the start is later than the
                // end, or Common.ValidateDateTime rejects either one; equal start and end dates
                // are allowed and cover that single day.
                if (bEndValid == false || bStartValid == false || (DateTime.Compare(dtSD, dtED) > 0) || !Common.ValidateDateTime(dtSD) || !Common.ValidateDateTime(dtED))
                {
                    this.ShowError("Invalid date format.", false);
                    return;
                }
            }
            else if (this.chk_startdate.Checked)
            {
                DateTime dtSD = new DateTime();
                // Only the start date is checked when the end box is off, so open-ended ranges are
                // allowed.
                bool bStartValid = DateTime.TryParse(tbx_startdate0.Value + strDateTimeSeparator + tbx_startdate1.Value + strDateTimeSeparator + tbx_startdate2.Value, formatSearch, DateTimeStyles.None, out dtSD);
                if (bStartValid == false || !Common.ValidateDateTime(dtSD))
                {
                    this.ShowError("Invalid date format.", false);
                    return;
                }
            }
            else if (this.chk_enddate.Checked)
            {
                DateTime dtED = new DateTime();
                // Only the end date is checked when the start box is off.
                bool bEndValid = DateTime.TryParse(tbx_enddate0.Value + strDateTimeSeparator + tbx_enddate1.Value + strDateTimeSeparator + tbx_enddate2.Value, formatSearch, DateTimeStyles.None, out dtED);
                if (bEndValid == false || !Common.ValidateDateTime(dtED))
                {
                    this.ShowError("Invalid date format.", false);
                    return;
                }
            }

            // set the filter condition
            string strCond = this.SetFilterParameters();

            // do nothing and fail silently
            if (strCond == "-1")
            {
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 507", "btn_main_search_Click: End");
                return;
            }

            // FilterSearch runs the count, total and row queries for the condition and refreshes
            // the session values; when it fails the grid is still rebound below, showing whatever
            // dataset the session already holds.
            bool bStatus = this.FilterSearch(strCond);
            if (bStatus == false)
            {
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 501", "Search fail because filter error.");
                this.ShowError("Please check database.", true);
            }

            // A new result set always starts on the first page, since the old page index could lie
            // beyond its last page.
            this.dgv_filter.PageIndex = 0;
            this.BindData();

            // if there are no records found
            int iTotalRecord = SessionData<int>.GetSessionData(this.Page.Session, "MAIN_TOTAL_RECORD", -1);
            // Any count up to zero, including the -1 default when no count was stored, shows the
            // empty-result message.
            if (iTotalRecord <= 0)
            {
                this.lbl_0_records_msg.Visible = true;
                this.lbl_0_records_msg.Text = "0 " + objMultilingual.GetText("record(s) found");
            }

            this.logger.Debug(DEBUGLOG.FILTER, "Ln 507", "btn_main_search_Click: End");
        }

        /// <summary>
        /// Method to filter and obtain extensions and sections when new PBX is chosen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ddl_main_pbx_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 518", "ddl_main_pbx_SelectedIndexChanged: Start");
            // SelectedValue is All or a PBX number; PopulateSectionAndExtensionList rebuilds both
            // dependent lists for it, which also drops any section or extension chosen before.
            bool bStatus = this.PopulateSectionAndExtensionList(this.ddl_main_pbx.SelectedValue);
            if (!bStatus)
            {
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 523", "Error populating drop down list");
                this.ShowError("Please check database.", false);
            }
            // After the rebuild, index 1 is the All item that follows the blank item at index 0.
            this.ddl_main_extension.SelectedIndex = 1;
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 527", "ddl_main_pbx_SelectedIndexChanged: End");
        }

        /// <summary>
        /// Method to obtain the names of extension depending on state of current drop down lists.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ddl_main_section_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 536", "ddl_main_section_SelectedIndexChanged: Start");
            // Connect to database
            string strConnection = SessionData<string>.GetSessionData(this.Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);
            // The extension list is narrowed to the chosen PBX and section: six query forms cover
            // PBX All or a number, crossed with section Others (null or empty section), All, or
            // one named section.
            using (SQLiteConnection sqlConnection = new SQLiteConnection(strConnection))
            {
                SQLiteCommand sqlCommand;

                // populate extensions according to the selection made
                // If "all" pbx is selected
                if (this.ddl_main_pbx.SelectedValue == "All")
                {
                    // if "others" section is selected
                    if (this.ddl_main_section.SelectedValue == "Others")
                    {
                        sqlCommand = new SQLiteCommand("SELECT DISTINCT smdr.ext,smdr.contact_name FROM smdr,pbx WHERE smdr.pbx_number=pbx.pbx_number AND pbx.name <> '' AND pbx.name is not null AND (smdr.section is null or smdr.section = '')", sqlConnection);
                    }
                    else if (this.ddl_main_section.SelectedValue == "All")
                    {
                        sqlCommand = new SQLiteCommand("SELECT DISTINCT smdr.ext,smdr.contact_name FROM smdr,pbx WHERE smdr.pbx_number=pbx.pbx_number AND pbx.name <> '' AND pbx.name is not null", sqlConnection);
                    }
                    else
                    {
                        sqlCommand = new SQLiteCommand("SELECT DISTINCT smdr.ext,smdr.contact_name FROM smdr,pbx WHERE smdr.pbx_number=pbx.pbx_number AND pbx.name <> '' AND pbx.name is not null AND smdr.section=@section", sqlConnection);
                        // The section name is bound as a parameter rather than placed in the SQL
                        // text.
                        sqlCommand.Parameters.Add("@section", DbType.String).Value = this.ddl_main_section.SelectedValue;
                    }
                }
                else
                {
                    // if "others" section is selected
                    if (this.ddl_main_section.SelectedValue == "Others")
                    {
                        sqlCommand = new SQLiteCommand("SELECT DISTINCT smdr.ext,smdr.contact_name FROM smdr,pbx WHERE smdr.pbx_number=pbx.pbx_number AND pbx.name <> '' AND pbx.name is not null AND smdr.pbx_number=@pbx AND (smdr.section is null or smdr.section = '')", sqlConnection);
                        // The PBX value is the number from the PBX list item, passed as an Int32
                        // parameter.
                        sqlCommand.Parameters.Add("@pbx", DbType.Int32).Value = this.ddl_main_pbx.SelectedValue;
                    }
                    else if (this.ddl_main_section.SelectedValue == "All")
                    {
                        sqlCommand = new SQLiteCommand("SELECT DISTINCT smdr.ext,smdr.contact_name FROM smdr,pbx WHERE smdr.pbx_number=pbx.pbx_number AND smdr.pbx_number=@pbx AND pbx.name <> '' AND pbx.name is not null", sqlConnection);
                        sqlCommand.Parameters.Add("@pbx", DbType.Int32).Value = this.ddl_main_pbx.SelectedValue;
                    }
                    else
                    {
                        sqlCommand = new SQLiteCommand("SELECT DISTINCT smdr.ext,smdr.contact_name FROM smdr,pbx WHERE smdr.pbx_number=pbx.pbx_number AND pbx.name <> '' AND smdr.pbx_number=@pbx AND pbx.name is not null AND smdr.section=@section", sqlConnection);
                        sqlCommand.Parameters.Add("@pbx", DbType.Int32).Value = this.ddl_main_pbx.SelectedValue;
                        sqlCommand.Parameters.Add("@section", DbType.String).Value = this.ddl_main_section.SelectedValue;
                    }
                }

                try
                {
                    // For a password-protected System.Data.SQLite database, SetPassword has to be
                    // called before Open.
                    sqlConnection.SetPassword(WebConst.DB_PWD);
                    sqlConnection.Open();

                    // With CloseConnection, closing the reader also closes the connection.
                    SQLiteDataReader sqlReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    // The list is rebuilt with the layout used everywhere on this page: blank item
                    // at index 0, All at 1, then one item per extension, so callers can select
                    // index 1 for All.
                    this.ddl_main_extension.Items.Clear();
                    this.ddl_main_extension.Items.Add(new ListItem("", ""));
                    this.ddl_main_extension.Items.Add(new ListItem(this.objMultilingual.GetText("All"), "All"));

                    string str_pbx;
                    while (sqlReader.HasRows && sqlReader.Read())
                    {
                        // Rows with an empty extension are left out of the list; the blank item at
                        // index 0 stands for them in SetFilterParameters.
                        if (sqlReader.GetValue(0).ToString() != "")
                        {
                            // Items read extension, colon, contact name, for example
                            // 201:Reception, with the same text as value; an extension starting
                            // with an asterisk gets no name, such as *123:. SetFilterParameters
                            // later splits the value on the colon to rebuild the condition.
                            str_pbx = sqlReader.GetValue(0).ToString() + ":";
                            if (!str_pbx.StartsWith("*"))
                            {
                                str_pbx = str_pbx + sqlReader.GetValue(1).ToString();
                            }
                            this.ddl_main_extension.Items.Add(new ListItem(str_pbx, str_pbx));
                        }
                    }

                    this.ddl_main_extension.SelectedIndex = 1;
                }
                catch (SQLiteException ex)
                {
                    // Busy or locked errors and other SQLite errors are handled alike: only
                    // logged, with no message to the user, and the list may be left partly filled.
                    if (ex.ResultCode == SQLiteErrorCode.Busy || ex.ResultCode == SQLiteErrorCode.Locked)
                    {
                        this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                    else
                    {
                        this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                }
                finally
                {
                    try
                    {
                        // Calling Close on a connection the reader already closed does nothing;
                        // errors while closing are only logged.
                        sqlConnection.Close();
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Changes to the next page index on the current page.
        /// The behavior of the next method is determined by the setting of GridView.
        /// </summary>
        protected void dgv_filter_pageIndexChanging(Object sender, GridViewPageEventArgs e)
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 765", "dgv_filter_pageIndexChanging: Start");

            // Do not proceed if the NewPageIndex is lesser than 0
            if (e.NewPageIndex < 0)
            {
                // A negative index leaves the grid on its current page.
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 770", "NewPageIndex < 0");
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 771", "dgv_filter_pageIndexChanging: End");
                return;
            }

            // Assign the new page and rebind
            this.dgv_filter.PageIndex = e.NewPageIndex;
            // The grid's data source is not kept across postbacks, so the session dataset is bound
            // again for the new page.
            this.BindData();

            this.logger.Debug(DEBUGLOG.FILTER, "Ln 797", "dgv_filter_pageIndexChanging: End");
        }

        /// <summary>
        /// Select and Prerender all rows.
        /// </summary>
        protected void dgv_filter_PreRender(Object sender, EventArgs e)
        {
            // Runs after binding and rewrites the text of the visible rows: call type labels,
            // combined date and time, formatted charges, then truncation and encoding of every
            // cell.
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 929", "dgv_filter_PreRender: Start");

            int decimalCharge = SessionData<int>.GetSessionData(Session, "APPLICATION_DECIMAL_MAIN", 0);
            DataSet dsData = SessionData<DataSet>.GetSessionData(Session, "MAIN_DATASET", SessionData<DataSet>.DEFAULT_LIST_MAIN_DATASET);
            // Rows per page must match the PageSize that BindData set from the same session key
            // and default, because each grid row is mapped back to the view by position: page
            // index 2, 20 rows per page and grid row 3 give view row 43.
            int iRowPerPage = SessionData<int>.GetSessionData(Session, "APPLICATION_ROWS_PER_PAGE", 20);

            // If there is no table in the dataset or there are no records, abort
            if (dsData.Tables.Count > 0 && dsData.Tables[0].Rows.Count > 0)
            {
                string dateFormat = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
                string timeFormat = DateTimeFormatInfo.CurrentInfo.LongTimePattern;
                string strDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                // fix for hour format = 'h'
                if (!timeFormat.Contains("hh"))
                {
                    timeFormat = timeFormat.Replace("h", "hh");
                }

                // fix for hour format = 'H'
                if (!timeFormat.Contains("HH"))
                {
                    timeFormat = timeFormat.Replace("H", "HH");
                }

                if (timeFormat.Contains(":ss") || timeFormat.Contains(":s"))
                {
                    timeFormat = timeFormat.Replace(":ss", "");
                    timeFormat = timeFormat.Replace(":s", "");
                }

                string sCallCharge = "";
                string sDatetime = "";
                string strCallType = "";
                string strTemp = "";
                int maxLength = 0;

                // Loop thru all rows and format the displayed values
                for (int i = 0; i < this.dgv_filter.Rows.Count; i++)
                {
                    // If it is not a header or footer
                    if (this.dgv_filter.Rows[i].RowType == DataControlRowType.DataRow)
                    {
                        // The view is the table's DefaultView, sorted newest first by BindData, so
                        // the computed position lines up with what the grid shows.
                        strCallType = dsData.Tables[0].DefaultView[this.dgv_filter.PageIndex * iRowPerPage + i]["call_type"].ToString();
                        // Short labels suit the narrow grid column; codes other than 1 to 4 show
                        // as Others.
                        switch (strCallType)
                        {
                            case "4": strCallType = this.objMultilingual.GetText("Others"); break;
                            case "1": strCallType = this.objMultilingual.GetText("Incoming N/A"); break;
                            case "2": strCallType = this.objMultilingual.GetText("Incoming Ans"); break;
                            case "3": strCallType = this.objMultilingual.GetText("Outgoing"); break;
                            default: strCallType = this.objMultilingual.GetText("Others"); break;
                        }
                        this.dgv_filter.Rows[i].Cells[0].Text = strCallType;

                        long tmpLong = 0;
                        // The datetime text is a file time; if it does not parse, cell 1 keeps its
                        // bound text.
                        sDatetime = dsData.Tables[0].DefaultView[this.dgv_filter.PageIndex * iRowPerPage + i]["datetime"].ToString();
                        if (long.TryParse(sDatetime, out tmpLong))
                        {
                            this.dgv_filter.Rows[i].Cells[1].Text = (DateTime.FromFileTimeUtc(tmpLong)).ToString(dateFormat + " " + timeFormat);
                        }

                        // Cell 7 is first set to the raw charge and then overwritten with the
                        // value formatted by FormatCallCharge.
                        sCallCharge = this.dgv_filter.Rows[i].Cells[7].Text = dsData.Tables[0].DefaultView[this.dgv_filter.PageIndex * iRowPerPage + i]["call_charges"].ToString();
                        this.dgv_filter.Rows[i].Cells[7].Text = FormatCallCharge(sCallCharge);

                        // truncate and encode the cell text
                        for (int iColumn = 0; iColumn < this.dgv_filter.Columns.Count; iColumn++)
                        {
                            strTemp = HttpUtility.HtmlDecode(dgv_filter.Rows[i].Cells[iColumn].Text);

                            // Per-column character limits: 12 for column 0, 5 for 2, 2 for 3, 25
                            // for 4, 4 for 5, 8 for 6 and 10 for 9; columns 1 and 7 and any others
                            // are never cut. A 30-character value in column 4, for example, keeps
                            // its first 25 characters.
                            switch (iColumn)
                            {
                                case 0:
                                    maxLength = 12;
                                    break;
                                case 2:
                                    maxLength = 5;
                                    break;
                                case 3:
                                    maxLength = 2;
                                    break;
                                case 4:
                                    maxLength = MAX_PHONE_NAME_LENGTH;
                                    break;
                                case 5:
                                    maxLength = 4;
                                    break;
                                case 6:
                                    maxLength = 8;
                                    break;
                                case 9:
                                    maxLength = MAX_TOTAL_CALL_CHARGE_LENGTH;
                                    break;
                                default:
                                    maxLength = strTemp.Length; // do not truncate rest
                                    break;
                            }

                            // The text was decoded above so it can be shortened by characters,
                            // then encoded again. Spaces become &nbsp; so the cells do not wrap.
                            this.dgv_filter.Rows[i].Cells[iColumn].Text = strTemp.Length > maxLength ? HttpUtility.HtmlEncode(strTemp.Substring(0, maxLength)).Replace(" ", "&nbsp;") : HttpUtility.HtmlEncode(strTemp).Replace(" ", "&nbsp;");

                        }

                    }
                }
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 993", "dgv_filter_PreRender: End");
            }
        }

        /// <summary>
        /// Handle the DataBound event in order to add New Page and Previous Page link buttons
        /// </summary>
        protected void dgv_filter_DataBound(Object sender, EventArgs e)
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 797", "dgv_filter_DataBound: Start");

            int iTotalRecords = SessionData<int>.GetSessionData(Session, "MAIN_TOTAL_RECORD", -1);
            // The same rows-per-page value as BindData's PageSize, needed to compute the page
            // count.
            int iRowPerPage = SessionData<int>.GetSessionData(Session, "APPLICATION_ROWS_PER_PAGE", 20);
            GridViewRow topPagerRow = this.dgv_filter.TopPagerRow;
            GridViewRow bottomPagerRow = this.dgv_filter.BottomPagerRow;

            // Do not display the pager if there are no paging and no records found
            if (iTotalRecords <= iRowPerPage)
            {
                // When all records fit on one page, or there are none, both pager rows are hidden
                // and nothing else is done; at 20 rows per page, 20 records or fewer hide them.
                if (topPagerRow != null)
                    topPagerRow.Visible = false;
                if (bottomPagerRow != null)
                    bottomPagerRow.Visible = false;
                return;
            }

            // Perform checks on the container - if not null, populate the container with
            // next / prev grid view buttons.
            if (topPagerRow != null)
            {
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 819", "Grid view pager control null");
                // calculate total number of pages
                int iTotalPages = 0;
                // Ceiling division: 45 records at 20 per page give 2 full pages and a remainder of
                // 5, so 3 pages.
                iTotalPages = iTotalRecords / iRowPerPage;
                if ((iTotalRecords % iRowPerPage) != 0)
                    iTotalPages++;

                LinkButton linkPrev = null;
                LinkButton linkNext = null;
                LinkButton linkPrevBot = null;
                LinkButton linkNextBot = null;

                try
                {
                    // Find the prev / next link to the container (both top and bottom)
                    linkPrev = (LinkButton)topPagerRow.FindControl("GridView_Previous");
                    // The links are looked up by ID in the pager rows; a missing link or bottom
                    // pager row raises an exception that the catch below only logs, leaving the
                    // pager text unset.
                    linkNext = (LinkButton)topPagerRow.FindControl("GridView_Next");
                    linkPrevBot = (LinkButton)bottomPagerRow.FindControl("GridView_Previous");
                    linkNextBot = (LinkButton)bottomPagerRow.FindControl("GridView_Next");

                    // Top and bottom links share the same translated text.
                    linkPrev.Text = linkPrevBot.Text = "< " + this.objMultilingual.GetText("Prev");
                    linkNext.Text = linkNextBot.Text = this.objMultilingual.GetText("Next") + " >";

                    // set appropriate paging of grid view
                    if (this.dgv_filter.PageIndex >= iTotalPages - 1)
                    {
                        // On the last page Next is hidden: with 3 pages, page index 2 meets the
                        // test.
                        linkNext.Visible = false;
                        linkNextBot.Visible = false;
                    }
                    if (this.dgv_filter.PageIndex <= 0)
                    {
                        // On the first page, index 0, Prev is hidden.
                        linkPrev.Visible = false;
                        linkPrevBot.Visible = false;
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                }
            }

            this.logger.Debug(DEBUGLOG.FILTER, "Ln 920", "dgv_filter_DataBound: End");
        }

        /// <summary>
        /// Method to cache and download file exported in CSV.
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="str"></param>
        protected void DisplayDownloadDialog(string filepath, string str)
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1003", "DisplayDownloadDialog: Start");

            try
            {
                // FileInfo supplies the bare file name for the download header and the length to
                // transmit; a missing file makes reading Length throw, which the catch below
                // reports.
                FileInfo fi = new FileInfo(filepath);
                // CSV data is not actually direct string output
                Response.Clear();
                // Clearing headers as well as content removes anything the page wrote before, so
                // the browser receives only the CSV response.
                Response.ClearHeaders();
                Response.ContentType = "text/csv";
                // Only the file name, not the server folder, is offered to the browser as the
                // suggested name.
                Response.AddHeader("content-disposition", "attachment; filename=" + fi.Name);
                // TransmitFile writes the file straight to the response without loading it into
                // memory.
                Response.TransmitFile(filepath, 0, fi.Length);
                // Flushing pushes the file to the client before the finally block deletes it.
                Response.Flush();
                // Under Mono, Response.End can complete the request without stopping the page: the
                // page rendered after the CSV is then not sent.
                Response.SuppressContent = true;
                // Response.End stops the request; under the .NET Framework it raises
                // ThreadAbortException, caught next and, being rethrown automatically, also seen
                // by the caller's catch.
                Response.End();
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                // Other failures are logged and reported on the page.
                this.ShowError("Fail to generate csv file.", false);
            }
            finally
            {
                // The export file is removed on every path, success, abort or failure, so exported
                // files do not build up in the data folder.
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
            }

            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1025", "DisplayDownloadDialog: End");
        }

        /// <summary>
        /// Walks a control tree and replaces each supported control's text with
        /// objMultilingual.GetText of that text, using the current text as the lookup key. Types
        /// are matched by exact full type name, so a subclass of Label or Button is not translated
        /// unless it is listed, as IxmeNo.GridView is.
        /// </summary>
        protected void SetLanguage(ControlCollection ctrl)
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1029", "SetLanguage: Start");

            foreach (Control c in ctrl)
            {
                if (c.GetType().ToString() == "System.Web.UI.WebControls.Label")
                {
                    Label l = (Label)c;
                    l.Text = this.objMultilingual.GetText(l.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.Button")
                {
                    Button b = (Button)c;
                    b.Text = this.objMultilingual.GetText(b.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.LinkButton")
                {
                    LinkButton lb = (LinkButton)c;
                    lb.Text = this.objMultilingual.GetText(lb.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.HyperLink")
                {
                    HyperLink hl = (HyperLink)c;
                    hl.Text = this.objMultilingual.GetText(hl.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.GridView")
                {
                    GridView gv = (GridView)c;
                    for (int i = 0; i < gv.Columns.Count; i++)
                    {
                        // Grid column headers are translated one by one; cell contents are left as
                        // they are.
                        gv.Columns[i].HeaderText = this.objMultilingual.GetText(gv.Columns[i].HeaderText);
                    }
                }
                else if (c.GetType().ToString() == "IxmeNo.GridView")
                {
                    GridView gv = (GridView)c;
                    for (int i = 0; i < gv.Columns.Count; i++)
                    {
                        gv.Columns[i].HeaderText = this.objMultilingual.GetText(gv.Columns[i].HeaderText);
                    }
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.FileUpload")
                {
                    FileUpload fu = (FileUpload)c;
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.CheckBox")
                {
                    CheckBox cb = (CheckBox)c;
                    cb.Text = this.objMultilingual.GetText(cb.Text);
                }

                // Children are visited for every control, whether or not its own type was matched,
                // so controls nested in containers are covered.
                if (c.HasControls())
                {
                    this.logger.Debug(DEBUGLOG.FILTER, "Ln 1096", "Has child controls");
                    this.SetLanguage(c.Controls);
                }
            }
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1101", "SetLanguage: End");
        }

        /// <summary>
        /// Method to populate the database drop-down list according to last search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void SetDropDownListVal(object sender, EventArgs e)
        {
            // Read the session for selection made
            string strPbx = SessionData<string>.GetSessionData(Session, "MAIN_FILTER_PBX", "");
            // These keys are written by SetFilterParameters; each value has the form index, bar,
            // text or value, for example 3|2 for the third call type item.
            string strSection = SessionData<string>.GetSessionData(Session, "MAIN_FILTER_SECTION", "");
            string strExt = SessionData<string>.GetSessionData(Session, "MAIN_FILTER_EXT", "");
            string strCallType = SessionData<string>.GetSessionData(Session, "MAIN_FILTER_CALLTYPE", "");
            SessionData<string>.GetSessionData(Session, "MAIN_TOTAL", "0");
            long l_sd = SessionData<long>.GetSessionData(Session, "MAIN_FILTER_START_DATE", -1);
            // Start and end are UTC file times; -1 means that date was not part of the last
            // search.
            long l_ed = SessionData<long>.GetSessionData(Session, "MAIN_FILTER_END_DATE", -1);

            int iFindFirst = 0;
            int iIndex = 0;

            // Set PBX selection
            if (!String.IsNullOrEmpty(strPbx))
            {
                // FORMAT: INDEX|strDatabase
                iFindFirst = strPbx.IndexOf("|");
                // An index is taken only when at least one character precedes the bar: 2|3:Main
                // gives 2, while a missing bar or a non-number gives -1, which clears the
                // selection.
                if (iFindFirst > 0) // fix internal bug - zero length exception
                {
                    if (int.TryParse(strPbx.Substring(0, iFindFirst), out iIndex) == false)
                    {
                        iIndex = -1;
                    }
                }
                else
                {
                    iIndex = -1;
                }

                this.ddl_main_pbx.SelectedIndex = iIndex;
                // The handler is called directly so the section and extension lists are rebuilt
                // for that PBX before their saved indexes are applied; applying them first would
                // point into the old lists.
                this.ddl_main_pbx_SelectedIndexChanged(sender, e);
            }

            // Set Section selection
            if (!String.IsNullOrEmpty(strSection))
            {
                iFindFirst = strSection.IndexOf("|");
                if (iFindFirst > 0)
                {
                    if (int.TryParse(strSection.Substring(0, iFindFirst), out iIndex) == false)
                    {
                        iIndex = -1;
                    }
                }
                else
                {
                    iIndex = -1;
                }

                // Selection is restored by position, so it relies on the rebuilt list holding the
                // same items in the same order as when the search was saved.
                this.ddl_main_section.SelectedIndex = iIndex;
                // Rebuilds the extension list for the restored PBX and section, again before the
                // extension index is applied.
                this.ddl_main_section_SelectedIndexChanged(sender, e);
            }

            // Set extension selection
            if (!String.IsNullOrEmpty(strExt))
            {
                // REASON: Data from PBX could not be added to the schema
                // PBX allows user to use completely illegal sets of numbers
                // Extensions that contain characters are modified to only accept
                // the first 4 chars are using it as the extension. Then, when searching
                // for entries in the PBX relations, it uses name instead.
                iFindFirst = strExt.IndexOf("|");
                if (iFindFirst > 0)
                {
                    if (int.TryParse(strExt.Substring(0, iFindFirst), out iIndex) == false)
                    {
                        iIndex = -1;
                    }
                }
                else
                {
                    iIndex = -1;
                }

                // The extension index refers to the list as rebuilt by the section handler just
                // above.
                this.ddl_main_extension.SelectedIndex = iIndex;
            }

            // Set call type
            if (!String.IsNullOrEmpty(strCallType))
            {
                // FORMAT: INDEX|strDatabase
                iFindFirst = strCallType.IndexOf("|");
                if (iFindFirst > 0)
                {
                    if (int.TryParse(strCallType.Substring(0, iFindFirst), out iIndex) == false)
                    {
                        iIndex = -1;
                    }
                }
                else
                {
                    iIndex = -1;
                }

                // Call type items are fixed by PopulateData, so their saved index keeps its
                // meaning.
                this.ddl_main_calltype.SelectedIndex = iIndex;
            }

            // Populate the datepicker
            ContentPlaceHolder cph = null;
            // The date boxes are looked up inside the content placeholder; without it the dates
            // are not restored.
            if (this.Page.Master.FindControl("content") != null)
            {
                cph = (ContentPlaceHolder)this.Page.Master.FindControl("content");
            }
            else
            {
                return;
            }

            // A positive file time means the start date was part of the last search: the check box
            // is ticked and the boxes enabled so their values post back.
            if (l_sd > 0)
            {
                this.chk_startdate.Checked = true;
                this.tbx_startdate0.Disabled = false;
                this.tbx_startdate1.Disabled = false;
                this.tbx_startdate2.Disabled = false;
                string dateFormat = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
                DateTime dt = DateTime.FromFileTimeUtc(l_sd);
                string tmp = dt.ToString(dateFormat);
                string dateSeparator = DateTimeFormatInfo.CurrentInfo.DateSeparator;
                char[] dateSeparatorArr = dateSeparator.ToCharArray();
                // The stored date is formatted with the short date pattern and split on the
                // separator's first character into three parts, written to boxes 0 to 2 in pattern
                // order; a one-digit day or month is padded later by PadStartEndDateTextBoxes.
                string[] splitstr = tmp.Split(dateSeparatorArr[0]);
                for (int i = 0; i < 3; i++)
                {
                    HtmlInputText tbx_ct = (HtmlInputText)cph.FindControl("tbx_startdate" + i.ToString());
                    tbx_ct.Value = splitstr[i];
                }
            }

            if (l_ed > 0)
            {
                this.chk_enddate.Checked = true;
                this.tbx_enddate0.Disabled = false;
                this.tbx_enddate1.Disabled = false;
                this.tbx_enddate2.Disabled = false;
                string dateFormat = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
                TimeSpan ts = new TimeSpan(1, 0, 0, 0);
                DateTime dt = DateTime.FromFileTimeUtc(l_ed);
                // The stored end is the day after the last day searched, so one day is subtracted
                // to show the date the user typed.
                string tmp = dt.Subtract(ts).ToString(dateFormat);
                string dateSeparator = DateTimeFormatInfo.CurrentInfo.DateSeparator;
                char[] dateSeparatorArr = dateSeparator.ToCharArray();
                string[] splitstr = tmp.Split(dateSeparatorArr[0]);
                for (int i = 0; i < 3; i++)
                {
                    HtmlInputText tbx_ct = (HtmlInputText)cph.FindControl("tbx_enddate" + i.ToString());
                    tbx_ct.Value = splitstr[i];
                }
            }
        }

        /// <summary>
        /// Verify and populate data to the data grid view - this method provides common behavior
        /// for bounding data to data grid view in any page where needed.
        /// </summary>
        protected void BindData()
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1108", "BindData: Start");
            // The dataset comes from session, as stored by FilterSearch; it is bound again on each
            // call because the grid does not keep its data source between requests.
            DataSet dsdata = SessionData<DataSet>.GetSessionData(Session, "MAIN_DATASET", SessionData<DataSet>.DEFAULT_LIST_MAIN_DATASET);

            // Displays the resulting set if there are records - else hide the display
            if (dsdata.Tables.Count > 0 && dsdata.Tables[0].Rows.Count > 0)
            {
                // Set the page size and assign to datagrid
                this.dgv_filter.PageSize = SessionData<int>.GetSessionData(Session, "APPLICATION_ROWS_PER_PAGE", 20);
                // Newest first, with id breaking ties; dgv_filter_PreRender maps grid rows to view
                // rows by position and depends on this sort being set before binding.
                dsdata.Tables[0].DefaultView.Sort = "sortdatetime desc, id desc"; // ISSUE 2014/04/17
                this.dgv_filter.DataSource = dsdata.Tables[0].DefaultView;
                // DataBind raises the grid's DataBound event, where the pager links are set up;
                // its PreRender later formats the cells.
                this.dgv_filter.DataBind();

                // Set the label at top / bottom
                this.lbl_main_top_rowcount.Text = this.lbl_main_bottom_rowcount.Text
                    = SessionData<int>.GetSessionData(Session, "MAIN_TOTAL_RECORD", -1).ToString()
                    + " " + this.objMultilingual.GetText("record(s) found");
                // The total text already includes currency and any capping applied by
                // FilterSearch.
                this.lbl_main_total.Text = SessionData<string>.GetSessionData(Session, "MAIN_TOTAL", "0");

                // Set visibility and positioning
                this.main_table.Visible = true;
                this.lbl_0_records_msg.Visible = false; // overwrite default
            }
            else
            {
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 1132", "No table in dataset");
                // An empty result or a dataset without tables hides the whole result area.
                this.main_table.Visible = false;
            }
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1136", "BindData: End");
        }

        /// <summary>
        /// Populate the drop down list with PBX and SMDR filters.
        /// </summary>
        protected void PopulateData()
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1143", "PopulateData: Start");

            // Connect to database
            string strConnection = SessionData<string>.GetSessionData(Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);

            // populate call type
            this.ddl_main_calltype.Items.Clear();
            // Call type list: All at index 0, then values 1 to 4; SetFilterParameters adds a
            // condition only for an index above 0 and uses the value as the call_type.
            this.ddl_main_calltype.Items.Add(new ListItem(this.objMultilingual.GetText("All"), "All"));
            this.ddl_main_calltype.Items.Add(new ListItem(this.objMultilingual.GetText("Incoming No Answer Call"), "1"));
            this.ddl_main_calltype.Items.Add(new ListItem(this.objMultilingual.GetText("Incoming Answered Call"), "2"));
            this.ddl_main_calltype.Items.Add(new ListItem(this.objMultilingual.GetText("Outgoing Call"), "3"));
            this.ddl_main_calltype.Items.Add(new ListItem(this.objMultilingual.GetText("Others"), "4"));

            // create sqlconnection object
            using (SQLiteConnection sqlConnection = new SQLiteConnection(strConnection))
            {
                try
                {
                    sqlConnection.SetPassword(WebConst.DB_PWD);
                    // The three queries below share this one opened connection.
                    sqlConnection.Open();

                    // populate extension
                    SQLiteCommand sqlCommand = new SQLiteCommand("SELECT DISTINCT smdr.ext,smdr.contact_name FROM smdr,pbx WHERE smdr.pbx_number=pbx.pbx_number AND pbx.name <> '' AND pbx.name is not null AND error=0", sqlConnection);
                    // Only records with error=0 whose PBX has a non-empty name supply extensions.
                    SQLiteDataReader sqlReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    this.ddl_main_extension.Items.Clear();
                    this.ddl_main_extension.Items.Add(new ListItem("", ""));
                    this.ddl_main_extension.Items.Add(new ListItem(this.objMultilingual.GetText("All"), "All"));

                    string str_pbx;
                    while (sqlReader.HasRows && sqlReader.Read())
                    {
                        if (sqlReader.GetValue(0).ToString() != "")
                        {
                            str_pbx = sqlReader.GetValue(0).ToString() + ":";
                            if (!str_pbx.StartsWith("*"))
                            {
                                str_pbx = str_pbx + sqlReader.GetValue(1).ToString();
                            }
                            this.ddl_main_extension.Items.Add(new ListItem(str_pbx, str_pbx));
                        }
                    }

                    // populate PBX
                    sqlCommand = new SQLiteCommand("SELECT pbx_number,name FROM pbx WHERE pbx.name <> '' AND pbx.name is not null", sqlConnection);
                    sqlReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    this.ddl_main_pbx.Items.Clear();
                    // Each PBX item shows number and name, such as 3:Main, with the number alone
                    // as value; that value is what the pbx_number condition and the PBX change
                    // handler use.
                    this.ddl_main_pbx.Items.Add(new ListItem(this.objMultilingual.GetText("All"), "All"));

                    while (sqlReader.HasRows && sqlReader.Read())
                    {
                        this.ddl_main_pbx.Items.Add(new ListItem(
                            (sqlReader.GetValue(0).ToString() + ":" + sqlReader.GetValue(1).ToString()),
                            sqlReader.GetValue(0).ToString()));
                    }

                    // populate section
                    sqlCommand = new SQLiteCommand("SELECT DISTINCT smdr.section FROM smdr,pbx WHERE smdr.pbx_number=pbx.pbx_number AND pbx.name <> '' AND pbx.name is not null and error=0", sqlConnection);
                    sqlReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    this.ddl_main_section.Items.Clear();
                    this.ddl_main_section.Items.Add(new ListItem(this.objMultilingual.GetText("All"), "All"));

                    // Blank or single-space sections are not listed individually; if any exist,
                    // one Others item is appended last, which SetFilterParameters turns into a
                    // null-or-empty section condition.
                    bool bEmptySect = false;

                    while (sqlReader.HasRows && sqlReader.Read())
                    {
                        if (sqlReader.GetValue(0).ToString() == "" || sqlReader.GetValue(0).ToString() == " ")
                        {
                            bEmptySect = true;
                        }
                        else
                        {
                            this.ddl_main_section.Items.Add(new ListItem(sqlReader.GetValue(0).ToString(), sqlReader.GetValue(0).ToString()));
                        }
                    }

                    if (bEmptySect)
                    {
                        this.ddl_main_section.Items.Add(new ListItem(this.objMultilingual.GetText("Others"), "Others"));
                    }
                }
                catch (SQLiteException ex)
                {
                    // Errors are only logged; the lists keep whatever items were added before the
                    // failure.
                    if (ex.ResultCode == SQLiteErrorCode.Busy || ex.ResultCode == SQLiteErrorCode.Locked)
                    {
                        this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                    else
                    {
                        this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                }
                finally
                {
                    try
                    {
                        sqlConnection.Close();
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
            }
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1258", "PopulateData: End");
        }

        /// <summary>
        /// Set the date drop-down lists accordingly to the format provided.
        /// </summary>
        protected void SetDateFormat()
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1267", "SetDateFormat: Start");

            // get the current culture info settings and divide into 3
            char[] dateTimeSeparator = strDateTimeSeparator.ToCharArray();
            // The short date pattern is split on the separator's first character, so M/d/yyyy
            // gives M, d and yyyy, and dd.MM.yyyy gives dd, MM and yyyy; the lowercased first
            // letter of each part gives that box's role.
            string[] strArray = this.strDateTimeFormat.Split(dateTimeSeparator[0]);

            // attach javascript to onchange textbox event [for auto-next-focus purposes]
            string js_startDateTextboxOnChange = "Validate_" + strArray[0][0].ToString().ToLower() + "(this);";
            string js_endDateTextboxOnChange = "Validate_" + strArray[1][0].ToString().ToLower() + "(this);";
            string js_curDateTextboxOnChange = "Validate_" + strArray[2][0].ToString().ToLower() + "(this);";

            // attach javascript to onblur textbox event [for auto-left-pad if newly attempted validation is successful]
            string js_startDateTextboxOnBlur = "Pad_" + strArray[0][0].ToString().ToLower() + "(this);";
            string js_endDateTextboxOnBlur = "Pad_" + strArray[1][0].ToString().ToLower() + "(this);";
            string js_curDateTextboxOnBlur = "Pad_" + strArray[2][0].ToString().ToLower() + "(this);";

            // attach javascript for final validation
            // will warn user when datetime has been left empty during submission
            // otherwise a parse error will be resulted - internal bug
            string js_startDateTextboxOnSubmit = "Validate_empty(this,'" + strArray[0][0].ToString().ToLower() + "');";
            string js_endDateTextboxOnSubmit = "Validate_empty(this,'" + strArray[1][0].ToString().ToLower() + "');";
            string js_curDateTextboxOnSubmit = "Validate_empty(this,'" + strArray[2][0].ToString().ToLower() + "');";

            // attach javascript to the both start and end date to enable auto-focus feature
            // auto-jump as soon as 2 characters have been entered
            // works for day and month
            this.tbx_startdate0.Attributes.Add("onkeyup", js_startDateTextboxOnChange);
            // Boxes at the same position in the start and end trios share the same scripts, since
            // both follow one pattern.
            this.tbx_enddate0.Attributes.Add("onkeyup", js_startDateTextboxOnChange);

            this.tbx_startdate1.Attributes.Add("onkeyup", js_endDateTextboxOnChange);
            this.tbx_enddate1.Attributes.Add("onkeyup", js_endDateTextboxOnChange);

            this.tbx_startdate2.Attributes.Add("onkeyup", js_curDateTextboxOnChange);
            this.tbx_enddate2.Attributes.Add("onkeyup", js_curDateTextboxOnChange);

            // attach javascript to both start and end date to enable back-fill feature
            // auto-backfill as soon as user has change focus to another control
            // works for day and month
            this.tbx_startdate0.Attributes.Add("onchange", js_startDateTextboxOnChange + js_startDateTextboxOnSubmit + js_startDateTextboxOnBlur);
            // On change, the role check, the empty check and the padding run in that order.
            this.tbx_enddate0.Attributes.Add("onchange", js_startDateTextboxOnChange + js_startDateTextboxOnSubmit + js_startDateTextboxOnBlur);

            this.tbx_startdate1.Attributes.Add("onchange", js_endDateTextboxOnChange + js_endDateTextboxOnSubmit + js_endDateTextboxOnBlur);
            this.tbx_enddate1.Attributes.Add("onchange", js_endDateTextboxOnChange + js_endDateTextboxOnSubmit + js_endDateTextboxOnBlur);

            this.tbx_startdate2.Attributes.Add("onchange", js_curDateTextboxOnChange + js_curDateTextboxOnSubmit + js_curDateTextboxOnBlur);
            this.tbx_enddate2.Attributes.Add("onchange", js_curDateTextboxOnChange + js_curDateTextboxOnSubmit + js_curDateTextboxOnBlur);

            // The same sequence runs when the box loses focus.
            this.tbx_startdate0.Attributes.Add("onblur", js_startDateTextboxOnChange + js_startDateTextboxOnSubmit + js_startDateTextboxOnBlur);
            this.tbx_enddate0.Attributes.Add("onblur", js_startDateTextboxOnChange + js_startDateTextboxOnSubmit + js_startDateTextboxOnBlur);

            this.tbx_startdate1.Attributes.Add("onblur", js_endDateTextboxOnChange + js_endDateTextboxOnSubmit + js_endDateTextboxOnBlur);
            this.tbx_enddate1.Attributes.Add("onblur", js_endDateTextboxOnChange + js_endDateTextboxOnSubmit + js_endDateTextboxOnBlur);

            this.tbx_startdate2.Attributes.Add("onblur", js_curDateTextboxOnChange + js_curDateTextboxOnSubmit + js_curDateTextboxOnBlur);
            this.tbx_enddate2.Attributes.Add("onblur", js_curDateTextboxOnChange + js_curDateTextboxOnSubmit + js_curDateTextboxOnBlur);

            // Set the max length of the text boxes
            int iDayIndex = 0, iMonthIndex = 0, iYearIndex = 0;
            // The loop records which position holds day, month and year; only the year boxes get a
            // maximum length, equal to the length of the year part, such as 4 for yyyy.
            for (int i = 0; i < 3; i++)
            {
                // Any part whose first letter is neither d nor m is treated as the year.
                if (strArray[i][0].ToString().ToLower() == "d")
                {
                    iDayIndex = i;
                }
                else if (strArray[i][0].ToString().ToLower() == "m")
                {
                    iMonthIndex = i;
                }
                else
                {
                    // set maximum length based on culture info
                    iYearIndex = i;
                    if (i == 0)
                    {
                        tbx_startdate0.MaxLength = strArray[i].Trim().Length;
                        tbx_enddate0.MaxLength = strArray[i].Trim().Length;
                    }
                    else if (i == 1)
                    {
                        tbx_startdate1.MaxLength = strArray[i].Trim().Length;
                        tbx_enddate1.MaxLength = strArray[i].Trim().Length;
                    }
                    else
                    {
                        tbx_startdate2.MaxLength = strArray[i].Trim().Length;
                        tbx_enddate2.MaxLength = strArray[i].Trim().Length;
                    }
                }
            }

            // attach the calendar popup to the date picker images
            img_main_startdate.Attributes.Add("onclick", "Calendar('" + chk_startdate.ClientID + "','"
                + Page.Master.FindControl("Content").ClientID + "_tbx_startdate" + iDayIndex.ToString() + "','"
                + Page.Master.FindControl("Content").ClientID + "_tbx_startdate" + iMonthIndex.ToString() + "','"
                + Page.Master.FindControl("Content").ClientID + "_tbx_startdate" + iYearIndex.ToString() + "')");
            // The calendar popups receive the check box ID and the box IDs in day, month, year
            // order, built from the content placeholder's client ID and the box ID joined by an
            // underscore, so they depend on that form of client ID.
            img_main_enddate.Attributes.Add("onclick", "Calendar('" + chk_enddate.ClientID + "','"
                + Page.Master.FindControl("Content").ClientID + "_tbx_enddate" + iDayIndex.ToString() + "','"
                + Page.Master.FindControl("Content").ClientID + "_tbx_enddate" + iMonthIndex.ToString() + "','"
                + Page.Master.FindControl("Content").ClientID + "_tbx_enddate" + iYearIndex.ToString() + "')");

            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1339", "SetDateFormat: End");
        }

        /// <summary>
        /// Left-pads the day and month boxes of both dates to two digits; PadLeft never shortens,
        /// so longer values stay as they are, and a box GetDateInput cannot find is skipped.
        /// </summary>
        private void PadStartEndDateTextBoxes()
        {
            // The following padding is still needed - if this is removed, if validation cannot
            // catch the error, it will return an additional zero char that would fail CompareValidator

            // retrieve / draw the handles
            HtmlInputText tbxTmp;

            tbxTmp = this.GetDateInput('d', true);
            if (tbxTmp != null)
            {
                tbxTmp.Value = tbxTmp.Value.PadLeft(2, '0');
            }

            tbxTmp = this.GetDateInput('m', true);
            if (tbxTmp != null)
            {
                tbxTmp.Value = tbxTmp.Value.PadLeft(2, '0');
            }

            tbxTmp = this.GetDateInput('d', false);
            if (tbxTmp != null)
            {
                tbxTmp.Value = tbxTmp.Value.PadLeft(2, '0');
            }

            tbxTmp = this.GetDateInput('m', false);
            if (tbxTmp != null)
            {
                tbxTmp.Value = tbxTmp.Value.PadLeft(2, '0');
            }
        }

        /// <summary>
        /// Returns the box of the start or end trio whose pattern part starts with the given
        /// letter, d, m or y, comparing the lowercased first letter; if several parts match the
        /// last one wins, and null is returned when none does.
        /// </summary>
        private HtmlInputText GetDateInput(char timeCategory, bool startDate)
        {
            char[] dateTimeSeparator = strDateTimeSeparator.ToCharArray();
            string[] strArray = this.strDateTimeFormat.Split(dateTimeSeparator[0]);
            Control c = null;
            for (int i = 0; i < 3; i++) // day index
            {
                if (strArray[i][0].ToString().ToLower().Equals(timeCategory.ToString()))
                {
                    if (startDate)
                    {
                        // The box is found by ID inside the master page's Content placeholder.
                        c = this.Master.FindControl("Content").FindControl("tbx_startdate" + i);
                    }
                    else
                    {
                        c = this.Master.FindControl("Content").FindControl("tbx_enddate" + i);
                    }
                }
            }
            if (c == null)
            {
                return null;
            }
            return (HtmlInputText)c;
        }

        /// <summary>
        /// Populate the start and end date text boxes with today's date
        /// </summary>
        protected bool SetDefaultDate()
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1346", "SetDefaultDate: Start");

            // get the master page control
            ContentPlaceHolder c = null;
            if (this.Page.Master.FindControl("content") != null)
            {
                c = (ContentPlaceHolder)this.Page.Master.FindControl("content");
            }
            else
            {
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 1356", "Fail to get master page control");
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 1357", "SetDefaultDate: End");
                return false;
            }

            string dateFormat = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
            string dateFormatted = DateTime.Today.ToString(dateFormat);
            string dateSeparator = DateTimeFormatInfo.CurrentInfo.DateSeparator;
            char[] dateSeparatorArr = dateSeparator.ToCharArray();
            // Today's date is formatted with the short date pattern and split on the separator's
            // first character into three parts in pattern order; both trios get the same values,
            // so ticking both boxes searches today only.
            string[] splitstr = dateFormatted.Split(dateSeparatorArr[0]);

            // Populate date separator
            this.lbl_dateseparator1.Text = dateSeparator;
            // The four separator labels between the boxes show the culture's separator, such as a
            // slash or a dot.
            this.lbl_dateseparator2.Text = dateSeparator;
            this.lbl_dateseparator3.Text = dateSeparator;
            this.lbl_dateseparator4.Text = dateSeparator;

            // Set control initial values
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    // A missing box or a date that splits into fewer than three parts throws here;
                    // the catch logs it and returns false, leaving the remaining boxes unset.
                    HtmlInputText tbx_ct = (HtmlInputText)c.FindControl("tbx_startdate" + i.ToString());
                    tbx_ct.Value = splitstr[i];
                    tbx_ct = (HtmlInputText)c.FindControl("tbx_enddate" + i.ToString());
                    tbx_ct.Value = splitstr[i];
                }
                catch (Exception ex)
                {
                    this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    this.logger.Debug(DEBUGLOG.FILTER, "Ln 1418", "SetDefaultDate: End");
                    return false;
                }
            }

            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1423", "SetDefaultDate: End");
            return true;
        }

        /// <summary>
        /// Builds the WHERE fragment for the current selections, each piece ending in AND followed
        /// by a space so FilterSearch can strip the last five characters, and records the
        /// selections and dates in session for restore, export and print. Returns an empty string
        /// when the guard below fails.
        /// </summary>
        protected string SetFilterParameters()
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1547", "SetFilterParameters: Start");
            StringBuilder strCond = new StringBuilder();
            // Because && binds tighter than ||, the middle test is extension index at least 0 and
            // not 1; together with index above 0, the guard passes whenever any extension item is
            // selected. When it fails, no session key is rewritten and the previous filter values
            // remain.
            if (this.ddl_main_pbx.SelectedIndex > 0 || this.ddl_main_extension.SelectedIndex > 0 || this.ddl_main_extension.SelectedIndex >= 0
                && this.ddl_main_extension.SelectedIndex != 1 || this.ddl_main_section.SelectedIndex != 0 || this.ddl_main_calltype.SelectedIndex > 0
                || this.chk_startdate.Checked || this.chk_enddate.Checked)
            {
                char[] splitArr = { ':' };
                ListItem li;
                string[] strTemp;

                // pbx selected
                if (this.ddl_main_pbx.SelectedIndex > 0)
                {
                    li = this.ddl_main_pbx.SelectedItem;
                    // The PBX value is quoted into the SQL text with single quotes doubled, so a
                    // value a'b would be written as a''b.
                    strCond.Append("smdr.pbx_number = '" + li.Value.Replace("'", "''") + "' AND ");
                }

                // extension selected
                if (this.ddl_main_extension.SelectedIndex >= 0 && this.ddl_main_extension.SelectedIndex != 1)
                {
                    // Index 0 is the blank item and matches records whose extension is empty;
                    // index 1, All, adds no condition.
                    if (this.ddl_main_extension.SelectedIndex == 0)
                    {
                        strCond.Append("smdr.ext = '' AND ");
                    }
                    else
                    {
                        li = this.ddl_main_extension.SelectedItem;
                        // The value splits on the colon: 201:Reception gives ext 201 and contact
                        // name Reception, while *123: gives only the ext condition because the
                        // name part is empty.
                        strTemp = li.Value.Split(splitArr);
                        strTemp[0] = strTemp[0].Trim();
                        strCond.Append("smdr.ext = '" + strTemp[0].Replace("'", "''") + "' AND ");
                        if (strTemp[1] != "")
                        {
                            strCond.Append("smdr.contact_name = '" + strTemp[1].Replace("'", "''") + "' AND ");
                        }
                    }
                }

                // section selected
                if (this.ddl_main_section.SelectedIndex > 0)
                {
                    // does not translate - for others there is no need to translate
                    if (this.ddl_main_section.SelectedValue.Equals("Others"))
                    {
                        // Others matches records with a null or empty section, the ones
                        // PopulateData folds into that item.
                        strCond.Append("(smdr.section is null OR smdr.section='') AND ");
                    }
                    else
                    {
                        li = this.ddl_main_section.SelectedItem;
                        strCond.Append("smdr.section = '" + li.Value.Replace("'", "''") + "' AND ");
                    }
                }

                // calltype selected
                if (this.ddl_main_calltype.SelectedIndex > 0)
                {
                    li = this.ddl_main_calltype.SelectedItem;
                    // The call type value is the code 1 to 4 set by PopulateData.
                    strCond.Append("smdr.call_type = '" + li.Value.Replace("'", "''") + "' AND ");
                }

                // start date
                if (this.chk_startdate.Checked)
                {
                    DateTime dt = new DateTime();
                    IFormatProvider format = new CultureInfo(CultureInfo.CurrentCulture.Name, false);
                    bool datevalid = DateTime.TryParse(tbx_startdate0.Value + strDateTimeSeparator + tbx_startdate1.Value + strDateTimeSeparator + tbx_startdate2.Value, format, DateTimeStyles.None, out dt);
                    if (datevalid)
                    {
                        long l = dt.ToFileTimeUtc();
                        string str = l.ToString();
                        // The file time is quoted as text after left-padding with zeros to 18
                        // digits; file times reach 18 digits after 10^17 units of 100 ns, about
                        // 317 years past their epoch, so for later dates the padding adds nothing.
                        str = str.PadLeft(18, '0');

                        // Output as a 64-bit file time format
                        strCond.Append(String.Format("datetime >= '{0}' AND ", str));
                        // The start is saved as a UTC file time for restoring the form and for the
                        // export and print headers.
                        SessionData<long>.SetIntSessionData(Session, "MAIN_FILTER_START_DATE", dt.ToFileTimeUtc());
                    }
                    else
                    {
                        // An unparsable start date is dropped from the search instead of stopping
                        // it, and the form and session are updated to match.
                        this.ShowError("Invalid start date. Start date will not take into consideration for searching.", false);
                        this.chk_startdate.Checked = false;
                        this.tbx_startdate0.Disabled = true;
                        this.tbx_startdate1.Disabled = true;
                        this.tbx_startdate2.Disabled = true;
                        SessionData<long>.SetIntSessionData(Session, "MAIN_FILTER_START_DATE", -1);
                    }
                }
                else
                {
                    SessionData<long>.SetIntSessionData(Session, "MAIN_FILTER_START_DATE", -1);
                }

                // end date
                if (this.chk_enddate.Checked)
                {
                    DateTime dt = new DateTime();
                    IFormatProvider format = new CultureInfo(CultureInfo.CurrentCulture.Name, false);
                    bool datevalid = DateTime.TryParse(tbx_enddate0.Value + strDateTimeSeparator + tbx_enddate1.Value + strDateTimeSeparator + tbx_enddate2.Value, format, DateTimeStyles.AllowWhiteSpaces, out dt);
                    if (datevalid)
                    {
                        // add 1 day to current date to include all records in search
                        dt = dt.AddDays(1);
                        // Records before midnight of the day after the typed end date match, so
                        // the whole last day is included: an end of the 15th keeps records up to
                        // the end of the 15th.
                        string str = dt.ToFileTimeUtc().ToString();
                        str = str.PadLeft(18, '0');

                        // Output as a 64-bit file time format
                        strCond.Append(String.Format("datetime < '{0}' AND ", str));
                        // The saved end is the exclusive next-day value, which is why every reader
                        // of this key subtracts a day.
                        SessionData<long>.SetIntSessionData(Session, "MAIN_FILTER_END_DATE", dt.ToFileTimeUtc());
                    }
                    else
                    {
                        this.ShowError("Invalid end date. End date will not take into consideration for searching.", false);
                        this.chk_enddate.Checked = false;
                        this.tbx_enddate0.Disabled = true;
                        this.tbx_enddate1.Disabled = true;
                        this.tbx_enddate2.Disabled = true;
                        SessionData<long>.SetIntSessionData(Session, "MAIN_FILTER_END_DATE", -1);
                    }
                }
                else
                {
                    SessionData<long>.SetIntSessionData(Session, "MAIN_FILTER_END_DATE", -1);
                }

                // Set session for the drop down list values
                if (this.ddl_main_pbx.SelectedIndex >= 0)
                {
                    // PBX and extension save index and item text, section and call type save index
                    // and value; selecting the third PBX item 3:Main, for example, saves 2|3:Main.
                    // SetDropDownListVal uses the index, the export and print headers the part
                    // after the bar.
                    SessionData<string>.SetIntSessionData(Session, "MAIN_FILTER_PBX", this.ddl_main_pbx.SelectedIndex + "|" + this.ddl_main_pbx.SelectedItem.Text);
                }
                else
                {
                    SessionData<string>.SetIntSessionData(Session, "MAIN_FILTER_PBX", "");
                }

                if (this.ddl_main_extension.SelectedIndex >= 0)
                {
                    SessionData<string>.SetIntSessionData(Session, "MAIN_FILTER_EXT", this.ddl_main_extension.SelectedIndex + "|" + this.ddl_main_extension.SelectedItem.Text);
                }
                else
                {
                    SessionData<string>.SetIntSessionData(Session, "MAIN_FILTER_EXT", "");
                }

                if (this.ddl_main_section.SelectedIndex >= 0)
                {
                    SessionData<string>.SetIntSessionData(Session, "MAIN_FILTER_SECTION", this.ddl_main_section.SelectedIndex + "|" + this.ddl_main_section.SelectedValue);
                }
                else
                {
                    SessionData<string>.SetIntSessionData(Session, "MAIN_FILTER_SECTION", "");
                }

                if (this.ddl_main_calltype.SelectedIndex >= 0)
                {
                    SessionData<string>.SetIntSessionData(Session, "MAIN_FILTER_CALLTYPE", this.ddl_main_calltype.SelectedIndex + "|" + this.ddl_main_calltype.SelectedValue);
                }
                else
                {
                    SessionData<string>.SetIntSessionData(Session, "MAIN_FILTER_CALLTYPE", "");
                }
            }

            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1727", "SetFilterParameters: End");
            return strCond.ToString();
        }

        protected bool FilterSearch(string strCond)
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1736", "FilterSearch: Start");
            bool strStatus = false;
            int iCount = 0;
            int iRowPerPage = SessionData<int>.GetSessionData(Session, "APPLICATION_ROWS_PER_PAGE", 20);

            // get the decimals and currency from application table
            int iDecimal = 0;
            string strCurrency = "";
            // GetApplicationSettings returns 0 on success; on any failure the decimals and
            // currency fall back to 0 and an empty string.
            if (this.GetApplicationSettings(ref iDecimal, ref strCurrency) != 0)
            {
                // default:
                iDecimal = 0;
                strCurrency = "";
            }
            // Saved so FormatCallCharge and the export and print code format charges with the same
            // number of decimals as the total below.
            SessionData<int>.SetIntSessionData(Session, "APPLICATION_DECIMAL_MAIN", iDecimal);
            SessionData<string>.SetIntSessionData(Session, "APPLICATION_CURRENCY_MAIN", strCurrency);

            // retrieves the decimal separator of the current culture
            string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // Retrieve count of all the items that match the filter condition
            string benchmarkDecimal = String.Format("SELECT COUNT(smdr.id) FROM smdr,pbx WHERE smdr.error=0 AND (smdr.call_type between 1 and 4) AND smdr.pbx_number=pbx.pbx_number AND pbx.name<>'' AND pbx.name is not null");
            // The base condition keeps records with error=0, call type 1 to 4 and a PBX with a
            // non-empty name; the same base is used in all three queries so count, total and rows
            // agree.
            StringBuilder strSqlCount = new StringBuilder(benchmarkDecimal);
            if (strCond.Length > 0)
            {
                strSqlCount.Append(" AND ");
                strSqlCount.Append(strCond.ToString());
                // The last piece of the condition ends in AND with a space on each side, five
                // characters, which are removed, so a condition holding one ext test plus that
                // ending becomes just the ext test.
                strSqlCount.Remove(strSqlCount.Length - 5, 5);
            }

            // Connect to database
            string strConnection = SessionData<string>.GetSessionData(Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);

            // create the sqlconnection object
            using (SQLiteConnection sqlConnection = new SQLiteConnection(strConnection))
            {
                try
                {
                    this.logger.Debug(DEBUGLOG.FILTER, "Ln 1786", "Get total records");
                    sqlConnection.SetPassword(WebConst.DB_PWD);
                    sqlConnection.Open();

                    SQLiteCommand sqlCommand = new SQLiteCommand(strSqlCount.ToString(), sqlConnection);
                    SQLiteDataReader sqlReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    // COUNT without grouping returns one row even when nothing matches, so the
                    // count is stored on every successful run; a value that does not parse leaves
                    // 0.
                    if (sqlReader.HasRows && sqlReader.Read())
                    {
                        int.TryParse(sqlReader.GetValue(0).ToString(), out iCount);
                        SessionData<int>.SetIntSessionData(Session, "MAIN_TOTAL_RECORD", iCount);
                    }
                    sqlReader.Close();
                    // The reader has already closed the connection; it is opened again for the
                    // next query.
                    sqlConnection.Close();

                    // Retrieve total call charge of all the items & ROUND TO THE DECIMAL APPROPRIATELY
                    sqlConnection.SetPassword(WebConst.DB_PWD);
                    sqlConnection.Open();
                    // Each charge is rounded to the configured decimals before summing, and TOTAL
                    // adds them per group of section, extension and contact name; the group sums
                    // are added up in C# below.
                    benchmarkDecimal = String.Format("SELECT TOTAL(ROUND(smdr.call_charges,{0})) FROM smdr,pbx WHERE smdr.error=0 AND (smdr.call_type between 1 and 4) AND smdr.pbx_number=pbx.pbx_number AND pbx.name<>'' AND pbx.name is not null", iDecimal);// round was added for bug fix CR - duration sql could not calculate rounding sum - changed modulo maths formula to round()
                    strSqlCount.Length = 0;
                    strSqlCount.Append(benchmarkDecimal);
                    if (strCond.Length > 0)
                    {
                        strSqlCount.Append(" AND ");
                        strSqlCount.Append(strCond.ToString());
                        strSqlCount.Remove(strSqlCount.Length - 5, 5);
                    }

                    // retrieve total call charges group by section, ext
                    strSqlCount.Append(" group by smdr.section,smdr.ext,smdr.contact_name ");

                    // The same command object is reused with new text and the reopened connection.
                    sqlCommand.CommandText = strSqlCount.ToString();
                    sqlCommand.Connection = sqlConnection;
                    sqlReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    // With no matching records there are no groups, so MAIN_TOTAL is written only
                    // when at least one group is returned.
                    if (sqlReader.HasRows)
                    {
                        decimal dTotal = 0;
                        decimal dTmp = 0;
                        while (sqlReader.HasRows && sqlReader.Read())
                        {
                            // Group sums that do not parse as decimal are skipped.
                            if (decimal.TryParse(sqlReader.GetValue(0).ToString(), out dTmp))
                            {
                                dTotal = dTotal + dTmp;
                            }
                        }
                        // Formatting uses the current culture, so with 2 decimals 1234.5 becomes
                        // 1234.50 or 1234,50, and it is split on the same culture's decimal
                        // separator.
                        string strTotalCharge = String.Format("{0:F" + iDecimal + "}", dTotal);
                        string[] tmpSplit = strTotalCharge.Split(decimalSeparator.ToCharArray());
                        string strTotal = "0";
                        if (tmpSplit[0].Length > MAX_TOTAL_CALL_CHARGE_LENGTH)
                        {
                            // More than ten integer digits caps the total at ten nines, and with
                            // decimals adds the separator and nines up to a length of 11 plus the
                            // decimals: with 2 decimals the text is 9999999999.99, then the
                            // currency.
                            strTotal = "9999999999";
                            if (iDecimal != 0)
                            {
                                strTotal += decimalSeparator;
                                strTotal = strTotal.PadRight(11 + iDecimal, '9') + " " + strCurrency;
                            }
                            else
                            {
                                strTotal = strTotal + " " + strCurrency;
                            }
                        }
                        else
                        {
                            // Otherwise the formatted total gets a space and the currency text,
                            // such as 1234.50 followed by the currency.
                            strTotal = strTotalCharge + " " + strCurrency;
                        }
                        SessionData<string>.SetIntSessionData(Session, "MAIN_TOTAL", strTotal);
                    }
                    sqlReader.Close();
                    sqlConnection.Close();

                    // Only obtain records and populate the dataset when count > 0
                    if (iCount <= 0)
                    {
                        // With no matches the session dataset is cleared instead of being queried,
                        // so BindData hides the grid.
                        this.logger.Debug(DEBUGLOG.FILTER, "Ln 1831", "total record <= 0");
                        object objTmp = SessionData<DataSet>.GetSessionData(Session, "MAIN_DATASET", SessionData<DataSet>.DEFAULT_LIST_MAIN_DATASET);
                        if (objTmp != null)
                            SessionData<DataSet>.GetSessionData(Session, "MAIN_DATASET", SessionData<DataSet>.DEFAULT_LIST_MAIN_DATASET).Clear();
                    }
                    else
                    {
                        // Modify command to query for the requisite records
                        strSqlCount = new StringBuilder(@"SELECT smdr.id,
                                                     smdr.call_type,
                                                     smdr.datetime,
                                                     smdr.ext,
                                                     smdr.co,
                                                     smdr.phone_name,
                                                     smdr.phone_number,
                                                     CASE WHEN phone_name = '' THEN phone_number 
	                                                 WHEN phone_name <> '' THEN phone_name
                                                     END as phone_name_number,
                                                     smdr.ring, 
                                                     smdr.duration,
                                                     smdr.call_charges,
                                                     smdr.acc_code,
                                                     smdr.cd,
                                                     smdr.pbx_number,
                                                     smdr.section,
                                                     smdr.sortdatetime
                                                     FROM smdr,pbx
                                                     WHERE smdr.error=0 and (smdr.call_type between 1 and 4) and smdr.pbx_number=pbx.pbx_number and pbx.name<>'' AND pbx.name is not null");
                        // The row query above lists 16 columns in a fixed order; GenerateTableRows
                        // reads them by position and skips several by index, so adding, removing
                        // or reordering columns here must be reflected there.
                        if (strCond.Length > 0)
                        {
                            strSqlCount.Append(" AND ");
                            strSqlCount.Append(strCond.ToString());
                            strSqlCount.Remove(strSqlCount.Length - 5, 5);
                        }

                        // Populate dataset (action: dispose any pre-existing dataset)
                        DataSet rdataset = SessionData<DataSet>.GetSessionData(Session, "MAIN_DATASET", SessionData<DataSet>.DEFAULT_LIST_MAIN_DATASET);
                        // The previous dataset is disposed before the new one replaces it under
                        // the same key.
                        rdataset.Dispose();
                        DataSet dsdata = new DataSet();
                        sqlConnection.SetPassword(WebConst.DB_PWD);
                        sqlCommand = new SQLiteCommand(strSqlCount.ToString(), sqlConnection);
                        SQLiteDataAdapter sqlAdapter = new SQLiteDataAdapter(sqlCommand);
                        // Fill opens the connection itself when it is closed and closes it again
                        // afterwards.
                        sqlAdapter.Fill(dsdata);

                        SessionData<DataSet>.SetIntSessionData(Session, "MAIN_DATASET", dsdata);
                    }

                    // Success is reported even when the count is zero; only an exception gives
                    // false.
                    strStatus = true;
                }
                catch (SQLiteException ex)
                {
                    this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    strStatus = false;
                }
                catch (Exception ex)
                {
                    this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    strStatus = false;
                }
                finally
                {
                    try
                    {
                        // The connection is closed only when still open; errors while closing are
                        // logged.
                        if (sqlConnection.State != ConnectionState.Closed)
                        {
                            sqlConnection.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
            }
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 1992", "FilterSearch: End");
            return strStatus;
        }

        /// <summary>
        /// Delete all the records from the table.
        /// </summary>
        /// <returns></returns>
        protected int DeleteSearch()
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 2008", "DeleteSearch: Start");
            int status = 0;
            // Deletes by id every row of the last search's dataset, not just the grid page on
            // screen; each id is quoted in the list, giving a statement such as id in('5','9').
            StringBuilder strSqlDelete = new StringBuilder("DELETE FROM smdr WHERE id in(");

            // Get dataset
            DataSet rdataset = SessionData<DataSet>.GetSessionData(Session, "MAIN_DATASET", SessionData<DataSet>.DEFAULT_LIST_MAIN_DATASET);

            // check whether the given dataset is valid.
            if (rdataset.Tables.Count < 1 || rdataset.Tables[0].Rows.Count < 1)
            {
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 2018", "Nothing to delete");
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 2019", "DeleteSearch: End");
                return 1;
            }

            foreach (DataRow row in rdataset.Tables[0].Rows)
            {
                // Looking up a DataRow column by name ignores case, so ID finds the id column
                // returned by the query.
                strSqlDelete.Append("'" + row["ID"] + "',");
            }
            // remove the last ','
            strSqlDelete.Remove(strSqlDelete.Length - 1, 1);
            strSqlDelete.Append(")");

            // retrieve connection string
            string strConnection = SessionData<string>.GetSessionData(Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);

            // create the sqlconnection object
            using (SQLiteConnection sqlConnection = new SQLiteConnection(strConnection))
            {
                // connect to the database
                SQLiteTransaction sqlTrans;
                SQLiteCommand sqlCommand = new SQLiteCommand(strSqlDelete.ToString(), sqlConnection);
                try
                {
                    sqlConnection.SetPassword(WebConst.DB_PWD);
                    sqlConnection.Open();
                    // The delete runs inside a serializable transaction that is committed right
                    // after the statement; an exception before Commit leaves it uncommitted, and
                    // the connection is closed in finally.
                    sqlTrans = sqlConnection.BeginTransaction(IsolationLevel.Serializable);
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();
                    sqlTrans.Commit();

                    status = 0; //no error
                }
                catch (SQLiteException ex)
                {
                    if (ex.ResultCode == SQLiteErrorCode.Busy || ex.ResultCode == SQLiteErrorCode.Locked)
                    {
                        this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                        status = 2; //run again
                    }
                    else
                    {
                        this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                        status = 3; //otherError
                    }
                }
                catch (Exception ex)
                {
                    status = 4; //Other Error
                    this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                }
                finally
                {
                    try
                    {
                        sqlConnection.Close();
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
            }
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 2083", "DeleteSearch: End");
            return status;
        }

        /// <summary>
        /// Builds seven two-cell table rows, label and value, summarising the last search from the
        /// same session keys as the CSV header: PBX, section, extension, call type, start date, end
        /// date and total charge.
        /// </summary>
        protected string GenerateTableHeader()
        {
            StringBuilder ph = new StringBuilder();
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 2093", "GenerateTableHeader: Start");
            // get the total record from session
            string strFilterPBX = SessionData<string>.GetSessionData(Session, "MAIN_FILTER_PBX", "");
            string strFilterSection = SessionData<string>.GetSessionData(Session, "MAIN_FILTER_SECTION", "");
            string strFilterExt = SessionData<string>.GetSessionData(Session, "MAIN_FILTER_EXT", "");
            string strFilterCalltype = SessionData<string>.GetSessionData(Session, "MAIN_FILTER_CALLTYPE", "");
            string strFilterCallCharges = SessionData<string>.GetSessionData(Session, "MAIN_TOTAL", "0");
            long startdate = SessionData<long>.GetSessionData(Session, "MAIN_FILTER_START_DATE", -1);
            long enddate = SessionData<long>.GetSessionData(Session, "MAIN_FILTER_END_DATE", -1);
            string strTmpDate1 = "-", strTmpDate2 = "-";
            int iFindFirst = 0;
            TimeSpan ts;
            // Dates that were not part of the search show a dash.
            if (startdate != -1)
            {
                DateTime tmptoDate = DateTime.FromFileTimeUtc(startdate);
                strTmpDate1 = tmptoDate.ToShortDateString();
            }
            if (enddate != -1)
            {
                ts = new TimeSpan(1, 0, 0, 0);
                DateTime tmptoDate = DateTime.FromFileTimeUtc(enddate);
                // The stored end is the exclusive next day, so one day is subtracted for display.
                strTmpDate2 = tmptoDate.Subtract(ts).ToShortDateString();
            }

            if (!strFilterPBX.Equals(""))
            {
                // The part after the first bar is kept, as in the CSV export, so 2|3:Main shows
                // 3:Main.
                iFindFirst = strFilterPBX.IndexOf("|");
                if (strFilterPBX.Length > iFindFirst)
                {
                    strFilterPBX = strFilterPBX.Substring(iFindFirst + 1);
                }
            }

            if (!strFilterExt.Equals(""))
            {
                iFindFirst = strFilterExt.IndexOf("|");
                if (strFilterExt.Length > iFindFirst)
                {
                    strFilterExt = strFilterExt.Substring(iFindFirst + 1);
                }
            }

            if (!strFilterSection.Equals(""))
            {
                iFindFirst = strFilterSection.IndexOf("|");
                if (strFilterSection.Length > iFindFirst)
                {
                    strFilterSection = strFilterSection.Substring(iFindFirst + 1);
                    // Only the All and Others values are translated; real section names are shown
                    // as stored.
                    strFilterSection = (strFilterSection.Equals("Others") || strFilterSection.Equals("All")) ? objMultilingual.GetText(strFilterSection) : strFilterSection;
                }
            }

            if (!strFilterCalltype.Equals(""))
            {
                iFindFirst = strFilterCalltype.IndexOf("|");
                if (strFilterCalltype.Length > iFindFirst)
                {
                    strFilterCalltype = strFilterCalltype.Substring(iFindFirst + 1);
                    // Call type codes 1 to 4 become their full names; All, the first item's value,
                    // falls to the default case.
                    switch (strFilterCalltype)
                    {
                        case "1": strFilterCalltype = this.objMultilingual.GetText("Incoming No Answer Call") ; break;
                        case "2": strFilterCalltype = this.objMultilingual.GetText("Incoming Answered Call") ; break;
                        case "3": strFilterCalltype = this.objMultilingual.GetText("Outgoing Call") ; break;
                        case "4": strFilterCalltype = this.objMultilingual.GetText("Others"); break;
                        default: strFilterCalltype = this.objMultilingual.GetText("All"); break;
                    }
                }
            }

            // write in table data
            // the list of constraints
            // from then on, write in the data
            ph.Append("<tr>");
            ph.Append("<td>" + this.objMultilingual.GetText("PBX:") + "</td>");
            ph.Append("<td>");
            // Values taken from the database are HTML-encoded; section and extension also turn
            // spaces into non-breaking spaces so they do not wrap.
            ph.Append(HttpUtility.HtmlEncode(strFilterPBX));
            ph.Append("</td>");
            ph.Append("</tr>");

            // from then on, write in the data
            ph.Append("<tr>");
            ph.Append("<td>" + this.objMultilingual.GetText("Section:") + "</td>");
            ph.Append("<td>");
            ph.Append(HttpUtility.HtmlEncode(strFilterSection).Replace(" ", "&nbsp;"));
            ph.Append("</td>");
            ph.Append("</tr>");

            // from then on, write in the data
            ph.Append("<tr>");
            ph.Append("<td>" + this.objMultilingual.GetText("Extension:") + "</td>");
            ph.Append("<td>");
            ph.Append(HttpUtility.HtmlEncode(strFilterExt).Replace(" ", "&nbsp;"));
            ph.Append("</td>");
            ph.Append("</tr>");

            // from then on, write in the data
            ph.Append("<tr>");
            ph.Append("<td>" + this.objMultilingual.GetText("Call Type:") + "</td>");
            ph.Append("<td>");
            ph.Append(strFilterCalltype);
            ph.Append("</td>");
            ph.Append("</tr>");

            // from then on, write in the data
            ph.Append("<tr>");
            ph.Append("<td>" + this.objMultilingual.GetText("Start Date:") + "</td>");
            ph.Append("<td>");
            ph.Append(strTmpDate1);
            ph.Append("</td>");
            ph.Append("</tr>");

            // from then on, write in the data
            ph.Append("<tr>");
            ph.Append("<td>" + this.objMultilingual.GetText("End Date:") + "</td>");
            ph.Append("<td>");
            ph.Append(strTmpDate2);
            ph.Append("</td>");
            ph.Append("</tr>");

            // from then on, write in the data
            ph.Append("<tr>");
            ph.Append("<td>" + this.objMultilingual.GetText("Total Call Charge:") + "</td>");
            ph.Append("<td>");
            ph.Append(HttpUtility.HtmlEncode(strFilterCallCharges));
            ph.Append("</td>");
            ph.Append("</tr>");
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 2239", "GenerateTableHeader: End");
            return ph.ToString();
        }

        /// <summary>
        /// Builds the print HTML: a first table with the filter summary, then a second table with a
        /// header row and one row per record of the last search, oldest first.
        /// </summary>
        protected string GenerateTableRows()
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 2247", "GenerateTableRows: Start");
            StringBuilder print = new StringBuilder();

            print.Append("<table id=\"filter_printout\" style=\"font-size: 9pt; font-family: Arial; text-align: left;\" cellpadding=\"0\" cellspacing=\"0\">");

            // get table header first
            print.Append(this.GenerateTableHeader());

            // retrieve dataset
            DataSet dsData = SessionData<DataSet>.GetSessionData(Session, "MAIN_DATASET", SessionData<DataSet>.DEFAULT_LIST_MAIN_DATASET);
            int decimalCharge = SessionData<int>.GetSessionData(Session, "APPLICATION_DECIMAL_MAIN", 0);
            string currency = SessionData<string>.GetSessionData(Session, "APPLICATION_CURRENCY_MAIN", "");
            string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // write in table data
            string dateFormat = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
            string timeFormat = DateTimeFormatInfo.CurrentInfo.LongTimePattern;
            string str = "";

            // fix for hour format = 'h'
            if (!timeFormat.Contains("hh"))
            {
                // Hours are made two digits and seconds removed below, in the same way as in the
                // export and the grid.
                timeFormat = timeFormat.Replace("h", "hh");
            }

            // fix for hour format = 'H'
            if (!timeFormat.Contains("HH"))
            {
                timeFormat = timeFormat.Replace("H", "HH");
            }

            if (timeFormat.Contains(":ss") || timeFormat.Contains(":s"))
            {
                timeFormat = timeFormat.Replace(":ss", "");
                timeFormat = timeFormat.Replace(":s", "");
            }

            // The first table holds only the summary rows, so it is closed before the record table
            // opens.
            print.Append("</table>");

            // add second table for second column
            print.Append("<table id=\"filter_printout2\" style=\"font-size: 9pt; font-family: Arial; text-align: left;\" cellpadding=\"0\" cellspacing=\"0\">");

            // Seven headed columns match the seven fields written per record below.
            string strHeader2 = "<tr>";
            strHeader2 += "<td style=\"width: 170px;border-bottom: #000000 1px solid;\">";
            strHeader2 += this.objMultilingual.GetText("Date/Time");
            strHeader2 += "</td>";
            strHeader2 += "<td style=\"width: 98px;border-bottom: #000000 1px solid;\">";
            strHeader2 += this.objMultilingual.GetText("Extension");
            strHeader2 += "</td>";
            strHeader2 += "<td style=\"width: 35px;border-bottom: #000000 1px solid;\">";
            strHeader2 += this.objMultilingual.GetText("CO");
            strHeader2 += "</td>";
            strHeader2 += "<td style=\"width: 250px;border-bottom: #000000 1px solid;\">";
            strHeader2 += this.objMultilingual.GetText("Phone Name/Number");
            strHeader2 += "</td>";
            strHeader2 += "<td style=\"width: 53px;border-bottom: #000000 1px solid;\">";
            strHeader2 += this.objMultilingual.GetText("Ring");
            strHeader2 += "</td>";
            strHeader2 += "<td style=\"width: 88px;border-bottom: #000000 1px solid;\">";
            strHeader2 += this.objMultilingual.GetText("Duration");
            strHeader2 += "</td>";
            strHeader2 += "<td style=\"width: 88px;border-bottom: #000000 1px solid;text-align:right;\">";
            strHeader2 += this.objMultilingual.GetText("Charges");
            strHeader2 += "</td>";
            strHeader2 += "</tr>";
            print.Append(strHeader2);

            // Without a table in the dataset only the header row is printed.
            if (dsData.Tables.Count > 0)
            {
                long lTmp = 0;
                // Clone the table so that will it doesn't affect the datatable in the session
                DataTable objCloned = dsData.Tables[0].Copy();

                // retrieve all records
                DataRow[] drDBCollection;
                // sort by datetime in ascending order
                drDBCollection = objCloned.Select("", "sortdatetime asc, id asc");

                foreach (DataRow dr in drDBCollection)
                {
                    print.Append("<tr>");
                    // Positions follow the SELECT in FilterSearch: 0 id, 1 call type, 2 datetime,
                    // 3 ext, 4 co, 5 phone name, 6 phone number, 7 phone name or number, 8 ring, 9
                    // duration, 10 charges, 11 account code, 12 cd, 13 pbx number, 14 section, 15
                    // sortdatetime. Positions 2, 3, 4, 7, 8, 9 and 10 are printed, matching the
                    // seven header columns.
                    for (int i = 0; i < dr.ItemArray.Length; i++)
                    {
                        switch (i)
                        {
                            // ISSUE 2014/04/17
                            case 0: continue;
                            case 12: continue;
                            // END ISSUE 2014/04/17
                            default:
                                if (i == 11 || // 11: account code
                                    i == 1 || // 1: call type
                                    i == 13 || // 13: pbx number
                                    i == 14 || // 14: section
                                    i == 15 || // 15: sort datetime
                                    i == 5 || // 5: phone name
                                    i == 6) // 6: phone number
                                {
                                    continue; // supressed
                                }
                                else if (i == 2) // parse datetime only
                                {
                                    print.Append("<td>");
                                    // An empty datetime prints an empty cell.
                                    if (dr.ItemArray[2].ToString() != "")
                                    {
                                        // exception handling if there is error during conversion
                                        if (!long.TryParse(dr.ItemArray[2].ToString(), out lTmp))
                                        {
                                            continue;
                                        }
                                        DateTime dtTmp = DateTime.FromFileTimeUtc(lTmp);

                                        // write date'time
                                        print.Append(dtTmp.ToString(dateFormat + " " + timeFormat));
                                    }
                                    else
                                    {
                                        print.Append("");
                                    }
                                }

                                // chop off character
                                else if (i == 7)
                                {
                                    print.Append("<td>");
                                    str = dr.ItemArray[7].ToString();
                                    // The combined name or number is cut to 25 characters, so a
                                    // 30-character name keeps its first 25, then encoded with
                                    // non-breaking spaces.
                                    str = str.Length > MAX_PHONE_NAME_LENGTH ? str.Substring(0, MAX_PHONE_NAME_LENGTH) : str;

                                    print.Append(HttpUtility.HtmlEncode(str).Replace(" ", "&nbsp;"));
                                }
                                // format call charge
                                else if (i == 10)
                                {
                                    print.Append("<td style=\"text-align:right;\">");
                                    // Charges go through FormatCallCharge, so decimals and capping
                                    // match the grid and the CSV, and the cell is right-aligned
                                    // under the Charges heading.
                                    str = FormatCallCharge(dr.ItemArray[i].ToString());

                                    print.Append(str);
                                }
                                else
                                {
                                    print.Append("<td>");
                                    // The remaining printed fields, ext, co, ring and duration,
                                    // are HTML-encoded as plain text.
                                    print.Append(HttpUtility.HtmlEncode(dr.ItemArray[i].ToString()));
                                }

                                print.Append("</td>");

                                break;
                        }
                    }
                    print.Append("</tr>");
                }
            }
            else
            {
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 2376", "Table not found in dataset");
                this.logger.Debug(DEBUGLOG.FILTER, "Ln 2377", "GenerateTableRows: End");
            }

            print.Append("</table>");
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 2383", "GenerateTableRows: End");

            return print.ToString();
        }

        /// <summary>
        /// Returns this page's URL constant to the base page class.
        /// </summary>
        public override string GetPath()
        {
            return Path;
        }

        /// <summary>
        /// Rebuilds the section and extension lists for pbx, which is All or a PBX number, and
        /// returns true only when both queries finish; on failure the lists may be left partly
        /// rebuilt.
        /// </summary>
        protected bool PopulateSectionAndExtensionList(String pbx)
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 2394", "PopulateSectionAndExtensionList: Start");
            bool strStatus = false;

            // Connect to database
            string strConnection = SessionData<string>.GetSessionData(Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);

            // create the sqlconnection object
            using (SQLiteConnection sqlConnection = new SQLiteConnection(strConnection))
            {
                SQLiteCommand sqlCommand;
                bool bEmptySect = false;
                try
                {
                    sqlConnection.SetPassword(WebConst.DB_PWD);
                    sqlConnection.Open();

                    // Retrieve section
                    if (pbx.Equals("All"))
                    {
                        // For All, sections come from records joined to PBXs with a non-empty name
                        // and error=0.
                        sqlCommand = new SQLiteCommand("SELECT DISTINCT smdr.section FROM smdr,pbx WHERE pbx.pbx_number=smdr.pbx_number AND pbx.name <> '' AND pbx.name is not null and error=0", sqlConnection);
                    }
                    else
                    {
                        // For one PBX the records are read without joining the pbx table, filtered
                        // only by number and error=0.
                        sqlCommand = new SQLiteCommand("SELECT DISTINCT smdr.section FROM smdr WHERE pbx_number=@pbx and error=0", sqlConnection);
                        sqlCommand.Parameters.Add("@pbx", DbType.Int32).Value = pbx;
                    }

                    // Read regardless of status (in future development, set blank section as Others)
                    SQLiteDataReader sqlReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    this.ddl_main_section.Items.Clear();
                    this.ddl_main_section.Items.Add(new ListItem(this.objMultilingual.GetText("All"), "All"));

                    bEmptySect = false;
                    // Blank or single-space sections collapse into a single Others item added
                    // after the named ones.
                    while (sqlReader.HasRows && sqlReader.Read())
                    {
                        // Check if there are any blanks - if it has a blank - set bEmptySect to true
                        if (sqlReader.GetValue(0).ToString() == "" || sqlReader.GetValue(0).ToString() == " ")
                        {
                            bEmptySect = true;
                        }
                        else
                        {
                            string str_section = sqlReader.GetValue(0).ToString();
                            this.ddl_main_section.Items.Add(new ListItem(str_section, str_section));
                        }
                    }

                    // If empty section exists in database, add "others" button
                    if (bEmptySect)
                    {
                        this.ddl_main_section.Items.Add(new ListItem(this.objMultilingual.GetText("Others"), "Others"));
                    }

                    // Retrieve extensions
                    if (pbx.Equals("All"))
                    {
                        sqlCommand = new SQLiteCommand("SELECT DISTINCT smdr.ext,smdr.contact_name FROM smdr,pbx WHERE pbx.pbx_number=smdr.pbx_number AND pbx.name <> '' AND pbx.name is not null and error=0", sqlConnection);
                    }
                    else
                    {
                        sqlCommand = new SQLiteCommand("SELECT DISTINCT ext,contact_name FROM smdr WHERE pbx_number=@pbx and error=0", sqlConnection);
                        sqlCommand.Parameters.Add("@pbx", DbType.Int32).Value = pbx;
                    }

                    sqlReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    this.ddl_main_extension.Items.Clear();
                    // The blank item at index 0 and All at index 1 keep the layout that other
                    // methods rely on when they select index 1.
                    this.ddl_main_extension.Items.Add(new ListItem("", ""));
                    this.ddl_main_extension.Items.Add(new ListItem(this.objMultilingual.GetText("All"), "All"));

                    string str_pbx;
                    while (sqlReader.HasRows && sqlReader.Read())
                    {
                        if (sqlReader.GetValue(0).ToString() != "")
                        {
                            str_pbx = sqlReader.GetValue(0).ToString() + ":";
                            if (!str_pbx.StartsWith("*"))
                            {
                                str_pbx = str_pbx + sqlReader.GetValue(1).ToString();
                            }
                            // Item text and value are ext:name, or just ext: for an extension
                            // starting with an asterisk.
                            this.ddl_main_extension.Items.Add(new ListItem(str_pbx, str_pbx));
                        }
                    }

                    strStatus = true;
                }
                catch (SQLiteException ex1)
                {
                    strStatus = false;
                    if (ex1.ResultCode == SQLiteErrorCode.Busy || ex1.ResultCode == SQLiteErrorCode.Locked)
                    {
                        this.logger.Error(ex1.Source, ex1.StackTrace, ex1.Message);
                    }
                    else
                    {
                        this.logger.Error(ex1.Source, ex1.StackTrace, ex1.Message);
                    }
                }
                catch (Exception ex1)
                {
                    strStatus = false;
                    this.logger.Error(ex1.Source, ex1.StackTrace, ex1.Message);
                }
                finally
                {
                    // Only a connection that is still open is closed; errors while closing are
                    // logged.
                    if (sqlConnection.State != ConnectionState.Closed)
                    {
                        try
                        {
                            sqlConnection.Close();
                        }
                        catch (Exception ex1)
                        {
                            this.logger.Error(ex1.Source, ex1.StackTrace, ex1.Message);
                        }
                    }
                }
            }
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 2521", "Status: " + strStatus);
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 2394", "PopulateSectionAndExtensionList: End");
            return strStatus;
        }

        /// <summary>
        /// Handles page errors; when the cause is ASP.NET request validation, such as posted text
        /// that looks like markup, the browser is redirected to this page, which drops the rejected
        /// postback. Other errors are not handled here.
        /// </summary>
        protected override void OnError(EventArgs e)
        {
            if (this.Server.GetLastError().GetBaseException() is HttpRequestValidationException)
            {
                this.Response.Redirect(Path);
            }
        }

        /// <summary>
        /// Formats a total as FilterSearch does but without currency: rounded to the session's
        /// decimals with the current culture, and capped at ten nines plus separator and nines when
        /// the integer part exceeds ten digits. With 2 decimals, 12345678901.5 becomes
        /// 9999999999.99; text that does not parse counts as 0, giving 0.00.
        /// </summary>
        protected string FormatTotalCallCharge(string strCallCharge)
        {
            int iDecimalCharge = SessionData<int>.GetSessionData(Session, "APPLICATION_DECIMAL_MAIN", 0);
            string strDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            decimal lTmp = 0;
            // round to decimal - issue: not consistent with application output since it only truncates
            if (!Decimal.TryParse(strCallCharge, out lTmp))
            {
                lTmp = 0;
            }
            string strTmp = String.Format("{0:F" + iDecimalCharge + "}", lTmp);
            string[] strTemp = strTmp.Split(strDecimalSeparator.ToCharArray());
            string strCallChargeOut = "0";
            if (strTemp[0].Length > MAX_TOTAL_CALL_CHARGE_LENGTH)
            {
                strCallChargeOut = "9999999999";
                if (iDecimalCharge != 0)
                {
                    strCallChargeOut += strDecimalSeparator;
                    strCallChargeOut = strCallChargeOut.PadRight(11 + iDecimalCharge, '9');
                }
            }
            else
            {
                strCallChargeOut = strTmp;
            }
            return strCallChargeOut;
        }

        /// <summary>
        /// Formats one record's charge with the session's decimals and caps long values. With 0
        /// decimals a result of 8 or more characters becomes 9999999, so 12345678 shows as 9999999
        /// while 1234567 stays. With decimals a result over 8 characters becomes the separator and
        /// one nine per decimal, left-padded with nines to 8 characters: with 2 decimals 123456.78
        /// becomes 99999.99. Text that does not parse counts as 0.
        /// </summary>
        protected string FormatCallCharge(string strCallCharge)
        {
            string strCallChargeOut = "";
            int iDecimalCharge = SessionData<int>.GetSessionData(Session, "APPLICATION_DECIMAL_MAIN", 0);
            string strDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            decimal lTmp = 0;
            // rounded to decimal - issue: not consistent with application output since it only truncates
            if (!Decimal.TryParse(strCallCharge, out lTmp))
            {
                lTmp = 0;
            }
            // Both the parsing above and this formatting use the current culture's number format.
            string strTmp = String.Format("{0:F" + iDecimalCharge + "}", lTmp);
            if (iDecimalCharge == 0)
            {
                if (strTmp.Length >= MAX_CALL_CHARGE_LENGTH)
                {
                    strCallChargeOut = "9999999";
                }
                else
                {
                    strCallChargeOut = strTmp;
                }
            }
            else
            {
                if (strTmp.Length > MAX_CALL_CHARGE_LENGTH) // If after formatting the decimal places it exceeded 8 digits,
                {                                            // Set Call Charge to maximum accepted value
                    strCallChargeOut = strDecimalSeparator;
                    for (int i = 0; i < iDecimalCharge; i++)
                    {
                        strCallChargeOut += "9";
                    }
                    strCallChargeOut = strCallChargeOut.PadLeft(8, '9');
                }
                else
                {
                    strCallChargeOut = strTmp;
                }
            }
            return strCallChargeOut;
        }

        /// <summary>
        /// Read the decimal places and currency from the settings table.
        /// </summary>
        protected int GetApplicationSettings(ref int iDecimal, ref string strCurrency)
        {
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 163", "GetApplicationSettings: Start");
            int iStatus = 0;

            // Connect to database
            string strConnection = SessionData<string>.GetSessionData(Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);

            // create the sqlconnection object
            using (SQLiteConnection sqlConnection = new SQLiteConnection(strConnection))
            {
                // Only the first row of settings is read; with no row the ref values are left as
                // the caller passed them and 0 is still returned.
                SQLiteCommand cmd = new SQLiteCommand("SELECT Decimal,Currency FROM settings", sqlConnection);
                try
                {
                    sqlConnection.SetPassword(WebConst.DB_PWD);
                    sqlConnection.Open();
                    SQLiteDataReader r = cmd.ExecuteReader();

                    if (r.HasRows && r.Read())
                    {
                        // A Decimal value that is not an integer becomes 0.
                        iDecimal = Int32.TryParse(r.GetValue(0).ToString(), out iDecimal) ? iDecimal : 0;
                        strCurrency = r.GetValue(1).ToString();
                    }
                    r.Close();
                    cmd.Dispose();
                    sqlConnection.Close();
                }
                catch (SQLiteException ex)
                {
                    // Any exception sets the status to 1, which FilterSearch treats as a failure
                    // and answers by replacing both values with defaults.
                    iStatus = 1;
                    if (ex.ResultCode == SQLiteErrorCode.Busy || ex.ResultCode == SQLiteErrorCode.Locked)
                    {
                        this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                    else
                    {
                        this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    iStatus = 1;
                    this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                }
                finally
                {
                    try
                    {
                        sqlConnection.Close();
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
            }
            this.logger.Debug(DEBUGLOG.FILTER, "Ln 172", "GetApplicationSettings: End");
            return iStatus;
        }
    }
}
