/*
 * Serves a report that totals call charges per extension, grouped by section, from the smdr and
 * pbx tables of a SQLite database, filtered by PBX, section and optional start and end dates.
 * Apply checks the dates, then SetFilterParameters saves the filter, decimal places and currency
 * in session and builds the SQL. TotalSearch stores the resulting DataSet in session, and
 * GenerateTotalReport turns it into a Table control that is also stored in session. Every request
 * adds that Table to pnl_total again, because controls added in code are not kept across
 * postbacks. Print renders the same DataSet as HTML into the master page's printContainer and asks
 * the browser to print; export flattens the stored Table into CSV rows and streams the file. Each
 * date is typed into three boxes ordered by the culture's short date pattern, and the first load
 * restores the last filter from session after both lists are filled.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;

using System.Globalization;
using System.Data.SQLite;
using System.Text;

namespace IxmeNo
{
    public partial class Total : GeneralPage
    {
        /// <summary>
        /// Returned by GetPath and used by OnError as the redirect target for this page.
        /// </summary>
        public const String Path = "~/Total.aspx";

        /// <summary>
        /// The date pattern and separator of the culture of this request, set at each load.
        /// </summary>
        public String strDateTimeFormat = "";
        /// <summary>
        /// Only its first character is used when splitting the pattern and the typed dates into
        /// their three parts.
        /// </summary>
        public String strDateTimeSeparator = "";

        /// <summary>
        /// Sets the inherited PageSelected to this page type before Page_Load runs; nothing else
        /// happens in the pre-load step here.
        /// </summary>
        protected override void OnPreLoad(EventArgs e)
        {
            PageSelected = typeof(Total);
        }

        #region Event Handlers

        /// <summary>
        /// On the first request it wires client scripts to the date controls, fills today's date,
        /// translates texts, fills both lists and restores the previous filter and result from
        /// session. On postbacks it only syncs the date boxes' Disabled state with their checkboxes
        /// and leaves the rest to the button and list handlers, which run after load. Both paths
        /// end by padding the day and month boxes.
        /// </summary>
        protected void Page_Load(Object sender, EventArgs e)
        {
            // Every method here brackets its work with LOG_START and LOG_END debug entries, tagged
            // with the method name.
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            // Get Date Time Separator
            strDateTimeSeparator = DateTimeFormatInfo.CurrentInfo.DateSeparator;

            //get date time format
            strDateTimeFormat = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;

            if (!IsPostBack)
            {
                // The client-side CheckBoxChange gets the checkbox and the client IDs of
                // start-date boxes 0, 1 and 2, which follow the culture's short date pattern
                // rather than a fixed day, month, year order. HtmlControl attributes are kept in
                // view state, so setting them on the first request is enough.
                chk_tot_startdate.Attributes["onclick"] = "CheckBoxChange(this,'"
                    + tbx_tot_startdate0.ClientID + "','"
                    + tbx_tot_startdate1.ClientID + "','"
                    + tbx_tot_startdate2.ClientID + "');";

                // Same wiring for the three end-date boxes.
                chk_tot_enddate.Attributes["onclick"] = "CheckBoxChange(this,'"
                    + tbx_tot_enddate0.ClientID + "','"
                    + tbx_tot_enddate1.ClientID + "','"
                    + tbx_tot_enddate2.ClientID + "');";

                // SetDateFormat reads strDateTimeFormat and strDateTimeSeparator, so it has to
                // follow the two assignments above.
                SetDateFormat();

                // A failure here only shows an error and loading carries on. Failure means the
                // content placeholder is missing, a date box is missing or of another type, or
                // today's date splits into fewer than three parts.
                if (!SetDefaultDate())
                {
                    ShowError("Error setting default date.", false);
                }


                // Dynamically change the language
                ContentPlaceHolder f = null;
                // Without the content placeholder the method returns here, so language, lists, the
                // saved table, the filter restore and the padding at the end are all skipped for
                // this request.
                if (Page.Master.FindControl("content") != null)
                    f = (ContentPlaceHolder)Page.Master.FindControl("content");
                else
                {
                    logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "Master page null");
                    return;
                }
                // SetLanguage walks the whole control tree under the placeholder. It runs only on
                // the first request because translated texts stay in view state, and a second pass
                // would feed already translated text back to GetText as a key.
                SetLanguage(f.Controls);

                // Populate data from datasource
                PopulateData();

                // display total_table by session data
                Table t = SessionData<Table>.GetSessionData(Session, SessionData<Table>.TOTAL_CONTROLS_SES, SessionData<Table>.DEFAULT_TOTAL_CONTROLS);
                // Controls added in code are not rebuilt by ASP.NET on later requests, so each
                // request that should show the result adds the Table that GenerateTotalReport left
                // in session again.
                if (t != null)
                {
                    pnl_total.Controls.Add(t);
                }
                else
                {
                    // With no stored table the surrounding result area is hidden.
                    total_table.Visible = false;
                }

                ShowErrorIfPresent();

                // Must run after PopulateData: the session keeps list positions, which only mean
                // something once the lists are filled.
                SetDropDownListVal(sender, e);
            }
            else
            {
                // The boxes follow the posted checkbox state, so they are enabled or disabled
                // correctly before any click handler reads or resets them.
                if (chk_tot_startdate.Checked)
                {
                    tbx_tot_startdate0.Disabled = false;
                    tbx_tot_startdate1.Disabled = false;
                    tbx_tot_startdate2.Disabled = false;
                }
                else
                {
                    tbx_tot_startdate0.Disabled = true;
                    tbx_tot_startdate1.Disabled = true;
                    tbx_tot_startdate2.Disabled = true;
                }
                if (chk_tot_enddate.Checked)
                {
                    tbx_tot_enddate0.Disabled = false;
                    tbx_tot_enddate1.Disabled = false;
                    tbx_tot_enddate2.Disabled = false;
                }
                else
                {
                    tbx_tot_enddate0.Disabled = true;
                    tbx_tot_enddate1.Disabled = true;
                    tbx_tot_enddate2.Disabled = true;
                }
            }

            // Runs on both the first load and postbacks, so a day or month typed as one digit is
            // shown as two, for example "5" becomes "05".
            PadStartEndDateTextBoxes();

            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
        }//end of page load

        /// <summary>
        /// Finds each box by date part, because which box holds the day or month depends on the
        /// culture: for "M/d/yyyy" the month is box 0 and the day is box 1. PadLeft leaves values
        /// of two or more characters unchanged, so only one-digit or empty entries change, and an
        /// empty box becomes "00". Year boxes are padded to four digits in btn_t_apply_Click
        /// instead.
        /// </summary>
        private void PadStartEndDateTextBoxes()
        {
            HtmlInputText tbx = GetDateInput('d', true); //start date
            if (tbx != null)
                tbx.Value = tbx.Value.PadLeft(2, '0');
            tbx = GetDateInput('m', true); //start month
            if (tbx != null)
                tbx.Value = tbx.Value.PadLeft(2, '0');

            tbx = GetDateInput('d', false); //end date
            if (tbx != null)
                tbx.Value = tbx.Value.PadLeft(2, '0');
            tbx = GetDateInput('m', false); //end month
            if (tbx != null)
                tbx.Value = tbx.Value.PadLeft(2, '0');
        }

        /// <summary>
        /// Maps a date part letter to its box by splitting the short date pattern on the
        /// separator's first character and testing the lowercased first letter of each part. For
        /// "dd/MM/yyyy" with '/', the parts are "dd", "MM" and "yyyy", so 'm' matches index 1, and
        /// with startDate true the result is tbx_tot_startdate1. timeCategory must be lowercase to
        /// match, and the pattern must split into at least three parts or the indexing throws.
        /// </summary>
        private HtmlInputText GetDateInput(char timeCategory, bool startDate)
        {
            char[] convert = strDateTimeSeparator.ToCharArray();
            String[] dayMonth = strDateTimeFormat.Split(convert[0]);

            Control tbxDate = null;

            // If several parts start with the same letter, the last one wins.
            for (int i=0; i<3; i++)
            {
                if (dayMonth[i][0].ToString().ToLower().Equals(timeCategory.ToString()))
                {
                    if(startDate)
                        tbxDate = Master.FindControl("Content").FindControl("tbx_tot_startdate" + i); 
                    else
                        tbxDate = Master.FindControl("Content").FindControl("tbx_tot_enddate" + i); 
                }
            }

            // When no part starts with the letter the result is null, and every caller skips that
            // box.
            if (tbxDate == null)
                return null;

            // The cast throws if the control found is not an HtmlInputText.
            return (HtmlInputText)tbxDate;
        }

        /// <summary>
        /// Rebuilds the section list for the selected PBX and puts the stored result table back on
        /// the panel. SetDropDownListVal also calls it directly on the first load, with the
        /// restored PBX already selected.
        /// </summary>
        protected void ddl_total_pbx_SelectedIndexChanged(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            // A DropDownList's Text is its selected value: "All" for the first entry, otherwise
            // the pbx_number of the chosen PBX.
            bool bResult = PopulateExtensionList(ddl_total_pbx.Text);
            if (bResult == false)
            {
                logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "Error populating drop down list");
                ShowError("Please check database.", false);
            }

            // display total_table by session data
            Table t = SessionData<Table>.GetSessionData(Session, SessionData<Table>.TOTAL_CONTROLS_SES, SessionData<Table>.DEFAULT_TOTAL_CONTROLS);
            // Unlike the first load, this path also makes the result area visible again when a
            // table exists.
            if (t != null)
            {
                pnl_total.Controls.Add(t);
                total_table.Visible = true;
            }
            else
            {
                total_table.Visible = false;
            }

            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
        }

        /// <summary>
        /// Builds the CSV from the Table stored in session, not from the DataSet. The file
        /// therefore holds exactly the cell texts of the on-screen report, including section header
        /// rows and blank padding cells. Four filter lines head the file. GenerateCSV writes it,
        /// and DisplayDownloadDialog streams it and then deletes it.
        /// </summary>
        protected void btn_total_export_Click(Object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            string strPrefixFileName = "total";
            DateTime date = System.DateTime.Now;
            String strFilename = strPrefixFileName + date.ToString(WebConst.CSV_FILENAME_FORMAT) + ".csv";
            // The culture's list separator (for example "," or ";") joins each label to its value
            // in the header lines and decides whether a value needs quoting.
            String strListSeparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "Filename: " + strFilename);
            String strResultPath;

            //Find Table control in Page
            Table t = SessionData<Table>.GetSessionData(Session, SessionData<Table>.TOTAL_CONTROLS_SES, SessionData<Table>.DEFAULT_TOTAL_CONTROLS);

            // Declare a collection of strings.
            String[] strArr = new String[t.Rows.Count];
            // One string per table row, header rows included; a section header row yields its
            // label, its total and the spacer cell's single space.
            for (int i = 0; i < t.Rows.Count; i++)
            {
                string temp = "";
                for (int j = 0; j < t.Rows[i].Cells.Count; j++)
                {
                    // The "&nbsp;" padding in cells becomes a space and HTML entities are decoded.
                    // Cells are joined with '|' and split again in GenerateCSV, so a '|' inside a
                    // cell's text would produce an extra column.
                    temp += HttpUtility.HtmlDecode(t.Rows[i].Cells[j].Text.Replace("&nbsp;", " ")) + "|";
                }
                // TrimEnd strips every trailing '|', so trailing empty cells vanish too: cells
                // "101", "A" and "" give "101|A||", which becomes "101|A".
                strArr[i] = temp.TrimEnd('|');

            }
           
            String sHeader = "";
            // Defaults for filters that are not set: "All" for PBX and section and "-" for each
            // date. Each entry is a label, the list separator and a value, for example "PBX:,All"
            // with a "," separator.
            String[] strHeader = { objMultilingual.GetText("PBX:") + strListSeparator + "All", objMultilingual.GetText("Section:") + strListSeparator + "All",
                                       objMultilingual.GetText("Start Date:") + strListSeparator + "-",
                                       objMultilingual.GetText("End Date:") + strListSeparator + "-"};

            // SetFilterParameters stores PBX and section as "index|text" (empty when nothing was
            // selected) and the dates as FILETIME values, with -1 for no date.
            string pbx = SessionData<string>.GetSessionData(Session, SessionData<string>.TOTAL_PBX_SES, "");
            string section = SessionData<string>.GetSessionData(Session, SessionData<string>.TOTAL_SECTION_SES, "");
            long startdate = SessionData<long>.GetSessionData(Session, SessionData<long>.TOTAL_START_DATE_SES, -1);
            long enddate = SessionData<long>.GetSessionData(Session, SessionData<long>.TOTAL_END_DATE_SES, -1);

            int ind = 0;
            // IndexOf finds the first '|' (or returns -1, and then Substring(0) keeps the whole
            // string). Length is always greater than that position, so the text after the index is
            // taken: "2|7:Main" becomes "7:Main".
            if (!pbx.Equals(""))
            {
                ind = pbx.IndexOf("|");
                if (pbx.Length > ind)
                {
                    sHeader = pbx.Substring(ind + 1);
                    // Standard CSV quoting: a value holding the separator or a quote is wrapped in
                    // quotes with inner quotes doubled, so 7:A"B becomes "7:A""B"".
                    if (sHeader.Contains(strListSeparator) || sHeader.Contains("\""))
                    {
                        sHeader = sHeader.Replace("\"", "\"\"");
                        sHeader = sHeader.Insert(0, "\"");
                        sHeader = sHeader.Insert(sHeader.Length, "\"");
                    }
                    strHeader[0] = objMultilingual.GetText("PBX:") + strListSeparator + sHeader;
                }
            }
            if (!section.Equals(""))
            {
                ind = section.IndexOf("|");
                if (section.Length > ind)
                {
                    sHeader = section.Substring(ind + 1);
                    if (sHeader.Contains(strListSeparator) || sHeader.Contains("\""))
                    {
                        sHeader = sHeader.Replace("\"", "\"\"");
                        sHeader = sHeader.Insert(0, "\"");
                        sHeader = sHeader.Insert(sHeader.Length, "\"");
                    }
                    strHeader[1] = objMultilingual.GetText("Section:") + strListSeparator + sHeader;
                }
            }
            if (startdate != -1)
            {
                // The stored start is the FILETIME of the parsed date taken as UTC, so
                // FromFileTimeUtc restores the same calendar date before it is formatted with the
                // current culture.
                DateTime dt = DateTime.FromFileTimeUtc(startdate);
                sHeader = dt.ToShortDateString();
                if (sHeader.Contains(strListSeparator) || sHeader.Contains("\""))
                {
                    sHeader = sHeader.Replace("\"", "\"\"");
                    sHeader = sHeader.Insert(0, "\"");
                    sHeader = sHeader.Insert(sHeader.Length, "\"");
                }
                strHeader[2] = objMultilingual.GetText("Start Date:") + strListSeparator + sHeader;
            }
            if (enddate != -1)
            {
                // The stored end is the exclusive bound, one day after the typed date, so a day is
                // taken off for display. An end typed as day 31 is stored as the start of day 1 of
                // the next month and shown as day 31 again.
                TimeSpan ts = new TimeSpan(1, 0, 0, 0);

                DateTime dt = DateTime.FromFileTimeUtc(enddate);
                sHeader = dt.Subtract(ts).ToShortDateString();
                if (sHeader.Contains(strListSeparator) || sHeader.Contains("\""))
                {
                    sHeader = sHeader.Replace("\"", "\"\"");
                    sHeader = sHeader.Insert(0, "\"");
                    sHeader = sHeader.Insert(sHeader.Length, "\"");
                }
                strHeader[3] = objMultilingual.GetText("End Date:") + strListSeparator + sHeader;
            }

            try
            {
                // The download path is the session's data folder joined with the same file name
                // given to GenerateCSV. DisplayDownloadDialog reads the file at that path and then
                // deletes it.
                String pathToPlaceGeneratedFile = SessionData<string>.GetSessionData(Page.Session,
                        SessionData<string>.APPLICATION_DATA_FOLDER_SES,
                        SessionData<string>.DEFAULT_APPLICATION_DATA_FOLDER);

                strResultPath = GenerateCSV(strHeader, strArr, strFilename);
                DisplayDownloadDialog(pathToPlaceGeneratedFile + strFilename, strResultPath );
            }
            catch (Exception exp)
            {
                // Errors reaching this point are only logged and no message is shown here;
                // GenerateCSV and DisplayDownloadDialog show their own messages.
                logger.Error(exp.Source, exp.StackTrace, exp.Message);
            }
           
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
        }//end of btn_total_export_Click

        /// <summary>
        /// Renders the saved filter as a four-row HTML table for the print view, with "-" for dates
        /// not set. It reads the same session values as the export header and applies the same
        /// one-day adjustment to the end date.
        /// </summary>
        protected string GenerateTotalHeader()
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            string pbx = SessionData<string>.GetSessionData(Session, SessionData<string>.TOTAL_PBX_SES, "");
            string section = SessionData<string>.GetSessionData(Session, SessionData<string>.TOTAL_SECTION_SES, "");
            long startdate = SessionData<long>.GetSessionData(Session, SessionData<long>.TOTAL_START_DATE_SES, -1);
            long enddate = SessionData<long>.GetSessionData(Session, SessionData<long>.TOTAL_END_DATE_SES, -1);
            String start = "-";
            String end = "-";
            int ind = 0;

            if (startdate != -1)
            {
                DateTime dt = DateTime.FromFileTimeUtc(startdate);
                start = dt.ToShortDateString();
            }
            if (enddate != -1)
            {
                TimeSpan ts = new TimeSpan(1, 0, 0, 0);

                DateTime dt = DateTime.FromFileTimeUtc(enddate);
                end = dt.Subtract(ts).ToShortDateString();
            }

            if (!pbx.Equals(""))
            {
                // As in the export, the "index|" prefix is dropped, leaving the text shown in the
                // list.
                ind = pbx.IndexOf("|");
                if (pbx.Length > ind)
                    pbx = pbx.Substring(ind + 1);
            }
            if (!section.Equals(""))
            {
                ind = section.IndexOf("|");
                if (section.Length > ind)
                    section = section.Substring(ind + 1);
            }

            StringBuilder strTblBuild = new StringBuilder();
            strTblBuild.Append("<table id=\"total_printout\" style=\"font-size: 9pt; font-family: Arial;\">");
            strTblBuild.Append("<tr>");
            // Labels come from GetText and are not encoded. The PBX and section texts are
            // HtmlEncoded, and the section's spaces become &nbsp; so it does not wrap.
            strTblBuild.Append("<td>" + objMultilingual.GetText("PBX:") + "</td>");
            strTblBuild.Append("<td>");
            strTblBuild.Append(HttpUtility.HtmlEncode(pbx));
            strTblBuild.Append("</td>");
            strTblBuild.Append("</tr>");

            strTblBuild.Append("<tr>");
            strTblBuild.Append("<td>" + objMultilingual.GetText("Section:") + "</td>");
            strTblBuild.Append("<td>");
            strTblBuild.Append(HttpUtility.HtmlEncode(section).Replace(" ", "&nbsp;"));
            strTblBuild.Append("</td>");
            strTblBuild.Append("</tr>");

            strTblBuild.Append("<tr>");
            strTblBuild.Append("<td>" + objMultilingual.GetText("Start Date:") + "</td>");
            strTblBuild.Append("<td>");
            // The dates come from ToShortDateString and are appended without encoding.
            strTblBuild.Append(start);
            strTblBuild.Append("</td>");
            strTblBuild.Append("</tr>");

            strTblBuild.Append("<tr>");
            strTblBuild.Append("<td>" + objMultilingual.GetText("End Date:") + "</td>");
            strTblBuild.Append("<td>");
            strTblBuild.Append(end);
            strTblBuild.Append("</td>");
            strTblBuild.Append("</tr>");
            strTblBuild.Append("</table>");

            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);

            return strTblBuild.ToString();
        }

        /// <summary>
        /// Produces the HTML for printContainer: the filter header, then a second table in which
        /// each printed row holds two extensions of three cells each (extension, contact, charge).
        /// It works on a copy of the session DataSet and makes two passes over it, first for named
        /// sections and then for "Others". Rows with an empty section therefore print last,
        /// whatever their sort position. Each section opens with a header row carrying the section
        /// name and the sum of that section's charges.
        /// </summary>
        protected string GenerateTotalTableRows()
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            StringBuilder strBuild = new StringBuilder();

            strBuild.Append(GenerateTotalHeader());

            //get dataset from session
            DataSet ds = SessionData<DataSet>.GetSessionData(Session, SessionData<DataSet>.TOTAL_DATASET_SES, SessionData<DataSet>.DEFAULT_TOTAL_DATASET);
            // get decimal and currency config
            int decimalCfg = SessionData<int>.GetSessionData(Session, SessionData<int>.APPLICATION_DECIMAL_TOTAL_SES, 0);
            string currency = SessionData<String>.GetSessionData(Session, SessionData<String>.APPLICATION_CURRENCY_TOTAL_SES, "");
            // Get CurrentCulture decimal separator
            String strDecimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // DataSet.Copy copies both structure and rows, so relabelling empty sections below
            // leaves the DataSet read from session as it was.
            DataSet ds2 = ds.Copy();

            // With no rows, the header built above is discarded as well and the print container
            // receives an empty string.
            if (ds2.Tables.Count < 1 || ds2.Tables[0].Rows.Count < 1)
            {
                logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "No table found in dataset");
                logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
                return "";
            }

            for (int i = 0; i < ds2.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds2.Tables[0].Rows[i];
                // A database NULL comes back as DBNull, whose ToString is "". Null, empty and
                // single-space sections therefore all become "Others", which lines up with the
                // HAVING clause SetFilterParameters uses for the "Others" filter.
                if (dr["section"] != null && (dr["section"].ToString().Equals("") || dr["section"].ToString().Equals(" ")))
                    dr["section"] = "Others";
            }

            // Process and generate result table rows
            string section = "";
            decimal charge = 0;

            string display = "";
            string contact = "";
            string temp = "";
            string sec = "";

            // count is the number of extensions already in the current printed row; once it
            // reaches 2, the next extension opens a new <tr>. section holds the section being
            // printed, so a change in its value marks the start of a new group.
            strBuild.Append("<table id=\"total_printout2\" style=\"font-size: 9pt; font-family: Arial;\">");
            
            int count = 0;
            for (int i = 0; i < ds2.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds2.Tables[0].Rows[i];
                // Named sections only. DataRow falls back to a case-insensitive lookup of column
                // names, so "Section" and "section" reach the same column. Grouping relies on the
                // query's ORDER BY section to keep equal sections next to each other.
                if (!dr["Section"].ToString().Equals("Others"))
                {
                    if (dr["section"] != null && dr["section"].ToString().Equals(section))
                    {
                        if (count == 2)
                        {
                            strBuild.Append("<tr>");
                            count = 0;
                        }

                        strBuild.Append("<td style=\"width:80px\">");
                        temp = ds2.Tables[0].Rows[i]["ext"].ToString();
                        // Extensions are cut to 8 characters, so "123456789" prints as "12345678".
                        display = (temp.Length > 8) ? temp.Substring(0, 8) : temp;
                        strBuild.Append(HttpUtility.HtmlEncode(display));
                        strBuild.Append("</td>");

                        strBuild.Append("<td style=\"width:170px\">");
                        // The query excludes empty extensions, so display has at least one
                        // character. An extension starting with '*' prints no contact name.
                        if (display.Substring(0, 1).Equals("*"))
                        {
                            contact = " ";
                        }
                        else
                        {
                            contact = ds2.Tables[0].Rows[i]["contact_name"].ToString();
                        }
                        // Contact names are cut to 12 characters before encoding, and their spaces
                        // become &nbsp;.
                        contact = (contact.Length > 12) ? HttpUtility.HtmlEncode(contact.Substring(0, 12)).Replace(" ", "&nbsp;") : HttpUtility.HtmlEncode(contact).Replace(" ", "&nbsp;");
                        strBuild.Append(contact);
                        strBuild.Append("</td>");

                        strBuild.Append("<td style=\"width:100px;text-align:right\">");
                        charge = 0;
                        // A NULL charge reads as DBNull, which is "" after ToString, so TryParse
                        // fails and the charge stays 0.
                        string ccharge = dr["charge"] == null ? "" : dr["charge"].ToString();
                        // TryParse and the "F" format both use the current culture, the same
                        // culture that turned the DataSet value into text.
                        decimal.TryParse(ccharge, out charge);
                        // "F" plus decimalCfg fixes the number of decimals; 12.5 with decimalCfg 2
                        // gives "12.50", using the culture's decimal separator.
                        sec = String.Format("{0:F" + decimalCfg + "}", charge);
                        string tempDisplay ="";
                        // Values too wide for the column are shown as a run of nines. With no
                        // decimals, a text of 8 or more characters ("12345678", or "-1234567",
                        // since the sign counts) becomes "9999999". With decimals, a text longer
                        // than 8 becomes the separator plus decimalCfg nines, padded on the left
                        // with nines to 8 characters: decimalCfg 2 with "." gives "99999.99". The
                        // currency follows with no space.
                        if (decimalCfg == 0)
                        {
                            if (sec.Length >= 8)
                            {
                                tempDisplay = "9999999" + currency;
                            }
                            else
                            {
                                tempDisplay = sec + currency;
                            }
                        }
                        else
                        {
                            if (sec.Length > 8)
                            {
                                tempDisplay = strDecimalSeparator;
                                for (int j = 0; j < decimalCfg; j++)
                                {
                                    tempDisplay += "9";
                                }
                                tempDisplay = tempDisplay.PadLeft(8, '9') + currency;
                            }
                            else
                            {
                                tempDisplay = sec + currency;
                            }
                        }
                        strBuild.Append(tempDisplay);
                        strBuild.Append("</td>");
                        if (count == 2)
                        {
                            strBuild.Append("</tr>");
                        }
                        count++;
                    }
                    else
                    {
                        // Before a new section starts, the current row is topped up with blank
                        // three-cell groups until it holds two, so the header row below starts on
                        // a full-width line.
                        if (count != 0)
                        {
                            for (; count != 2; count++)
                            {
                                strBuild.Append("<td style=\"width:80px\">");
                                strBuild.Append(" ");
                                strBuild.Append("</td>");
                                strBuild.Append("<td style=\"width:170px\">");
                                strBuild.Append(" ");
                                strBuild.Append("</td>");
                                strBuild.Append("<td style=\"width:100px\">");
                                strBuild.Append(" ");
                                strBuild.Append("</td>");
                                if (count == 2)
                                {
                                    strBuild.Append("</tr>");
                                }
                            }
                        }
                        if (dr["section"] != null)
                        {
                            section = dr["section"].ToString();
                        }
                        else
                        {
                            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "Section column null");
                        }
                        // header
                        strBuild.Append("<tr>");

                        // The header row's columns add up to six, the width of two extension
                        // groups: label (colspan 2), section total (colspan 2) and an empty cell
                        // (colspan 2).
                        strBuild.Append("<td colspan=\"2\" style=\"height:25px;border-bottom: #000000 1px solid;width:80px;\">");
                        strBuild.Append("<div style=\"font-size: 9pt; font-family: Arial;white-space:nowrap;overflow:hidden;width:180px;\">");
                        strBuild.Append(objMultilingual.GetText("Section"));
                        strBuild.Append(" :");
                        // Only the "Others" label is translated; real section names are shown as
                        // stored, cut to 20 characters.
                        if (section.ToString().Equals("Others"))
                        {
                            temp = objMultilingual.GetText(section);
                        }
                        else
                        {
                            temp = section;
                        }
                        temp = (temp.Length > 20) ? HttpUtility.HtmlEncode(temp.Substring(0, 20)).Replace(" ", "&nbsp;") : HttpUtility.HtmlEncode(temp).Replace(" ", "&nbsp;");
                        strBuild.Append(temp);
                        strBuild.Append("</div>");
                        strBuild.Append("</td>");
                        strBuild.Append("<td colspan=\"2\" style=\"height:25px;text-align:right;border-bottom: #000000 1px solid;\">");

                        decimal sectionCharge = 0;
                        decimal charge2 = 0;
                        String bc2 = "0";
                        // The section total is recomputed by scanning every row of the copy and
                        // summing, as decimals, the charges of rows in the same section. With s
                        // sections this means s full scans of the rows.
                        for (int j = 0; j < ds2.Tables[0].Rows.Count; j++)
                        {
                            DataRow dr3 = ds2.Tables[0].Rows[j];
                            object jSection = dr3["section"];
                            if (jSection == null)
                            {
                                logger.Debug(DEBUGLOG.TOTAL, "GenerateTableRow", "jSection null");
                                continue;
                            }
                            else if (jSection.ToString() == section)
                            {
                                charge2 = 0;
                                bc2 = dr3["charge"] == null ? "0" : dr3["charge"].ToString();
                                decimal.TryParse(bc2, out charge2);
                                sectionCharge += charge2;
                            }
                        }
                        // The total is capped on its integer part. The formatted text is split on
                        // the decimal separator, and if the part before it is longer than 10
                        // characters (sign included) it becomes ten nines. When decimals are
                        // configured, the separator and further nines are added up to 11 +
                        // decimalCfg characters, so decimalCfg 2 gives "9999999999.99". Totals
                        // have a space before the currency; single charges do not.
                        String strChargeDisplay = String.Format("{0:F" + decimalCfg.ToString() + "}", sectionCharge);
                        string[] chargeDisplay = strChargeDisplay.Split(strDecimalSeparator.ToCharArray());
                        string sDisplay = "";
                        if (chargeDisplay[0].Length > 10)
                        {
                            sDisplay = "9999999999";
                            if (decimalCfg != 0)
                            {
                                sDisplay += strDecimalSeparator;
                                sDisplay = sDisplay.PadRight(11 + decimalCfg, '9') + " " + currency;
                            }
                            else
                                sDisplay += " " + currency;
                        }
                        else
                        {
                            sDisplay = strChargeDisplay + " " + currency;
                        }
                        strBuild.Append(sDisplay);
                        strBuild.Append("</td>");

                        strBuild.Append("<td colspan=\"2\" style=\"height:25px;width:80px;border-bottom: #000000 1px solid;\">");
                        strBuild.Append("&nbsp;");
                        strBuild.Append("</td>");
                        strBuild.Append("</tr>");

                        // The row that opened the new section becomes the first entry of the
                        // section's first data row, with the same truncation and caps as above.
                        strBuild.Append("<tr>");
                        // ext cell
                        strBuild.Append("<td style=\"width:80px\">");
                        temp = dr["ext"] == null ? "" : dr["ext"].ToString();
                        display = (temp.Length > 8) ? temp.Substring(0, 8) : temp;
                        strBuild.Append(HttpUtility.HtmlEncode(display));
                        strBuild.Append("</td>");
                        // conact cell
                        strBuild.Append("<td style=\"width:170px\">");
                        if (display.Substring(0, 1).Equals("*"))
                        {
                            contact = " ";
                        }
                        else
                        {
                            string contactName = dr["contact_name"] == null ? "" : dr["contact_name"].ToString();
                            contact = contactName;
                        }
                        contact = (contact.Length > 12) ? HttpUtility.HtmlEncode(contact.Substring(0, 12)).Replace(" ", "&nbsp;") : HttpUtility.HtmlEncode(contact).Replace(" ", "&nbsp;");
                        strBuild.Append(contact);
                        strBuild.Append("</td>");
                        // charge cell
                        strBuild.Append("<td style=\"width:100px;text-align:right\">");
                        string sCharge = dr["charge"] == null ? "0" : dr["charge"].ToString();
                        decimal d = 0;
                        decimal.TryParse(sCharge, out d);
                        sec = String.Format("{0:F" + decimalCfg.ToString() + "}", d);
                        if (decimalCfg == 0)
                        {
                            if (sec.Length >= 8)
                            {
                                sDisplay = "9999999" + currency;
                            }
                            else
                            {
                                sDisplay = sec + currency;
                            }
                        }
                        else
                        {
                            if (sec.Length > 8)
                            {
                                sDisplay = strDecimalSeparator;
                                for (int j = 0; j < decimalCfg; j++)
                                {
                                    sDisplay += "9";
                                }
                                sDisplay = sDisplay.PadLeft(8, '9') + currency;
                            }
                            else
                            {
                                sDisplay = sec + currency;
                            }
                        }
                        strBuild.Append(sDisplay);
                        strBuild.Append("</td>");

                        // The new row already holds one extension.
                        count = 1;
                    }
                }
            }// end for 2
            // Tops up the last named-section row so the "Others" pass starts on a fresh row.
            if (count != 0)
            {
                for (; count != 2; count++)
                {
                    strBuild.Append("<td style=\"width:80px\">");
                    strBuild.Append(" ");
                    strBuild.Append("</td>");
                    strBuild.Append("<td style=\"width:170px\">");
                    strBuild.Append(" ");
                    strBuild.Append("</td>");
                    strBuild.Append("<td style=\"width:100px\">");
                    strBuild.Append(" ");
                    strBuild.Append("</td>");
                    if (count == 2)
                    {
                        strBuild.Append("</tr>");
                    }
                }
            }
            // Second pass over the same rows, for "Others" only. section still holds the last
            // named section here (or "" if there was none), so the first "Others" row takes the
            // new-section branch and writes its header.
            for (int i = 0; i < ds2.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds2.Tables[0].Rows[i];
                if (dr["Section"].ToString().Equals("Others"))
                {
                    if (dr["section"] != null && dr["section"].ToString().Equals(section))
                    {
                        if (count == 2)
                        {
                            strBuild.Append("<tr>");
                            count = 0;
                        }

                        strBuild.Append("<td style=\"width:80px\">");
                        temp = ds2.Tables[0].Rows[i]["ext"].ToString();
                        display = (temp.Length > 8) ? temp.Substring(0, 8) : temp;
                        strBuild.Append(HttpUtility.HtmlEncode(display));
                        strBuild.Append("</td>");

                        strBuild.Append("<td style=\"width:170px\">");
                        if (display.Substring(0, 1).Equals("*"))
                        {
                            contact = " ";
                        }
                        else
                        {
                            contact = ds2.Tables[0].Rows[i]["contact_name"].ToString();
                        }
                        contact = (contact.Length > 12) ? HttpUtility.HtmlEncode(contact.Substring(0, 12)).Replace(" ", "&nbsp;") : HttpUtility.HtmlEncode(contact).Replace(" ", "&nbsp;");
                        strBuild.Append(contact);
                        strBuild.Append("</td>");

                        strBuild.Append("<td style=\"width:100px;text-align:right\">");
                        charge = 0;
                        string ccharge = dr["charge"] == null ? "" : dr["charge"].ToString();
                        decimal.TryParse(ccharge, out charge);
                        sec = String.Format("{0:F" + decimalCfg + "}", charge);
                        string tempDisplay = "";
                        if (decimalCfg == 0)
                        {
                            if (sec.Length >= 8)
                            {
                                tempDisplay = "9999999" + currency;
                            }
                            else
                            {
                                tempDisplay = sec + currency;
                            }
                        }
                        else
                        {
                            if (sec.Length > 8)
                            {
                                tempDisplay = strDecimalSeparator;
                                for (int j = 0; j < decimalCfg; j++)
                                {
                                    tempDisplay += "9";
                                }
                                tempDisplay = tempDisplay.PadLeft(8, '9') + currency;
                            }
                            else
                            {
                                tempDisplay = sec + currency;
                            }
                        }
                        strBuild.Append(tempDisplay);
                        strBuild.Append("</td>");
                        if (count == 2)
                        {
                            strBuild.Append("</tr>");
                        }
                        count++;
                    }
                    else
                    {
                        if (count != 0)
                        {
                            for (; count != 2; count++)
                            {
                                strBuild.Append("<td style=\"width:80px\">");
                                strBuild.Append(" ");
                                strBuild.Append("</td>");
                                strBuild.Append("<td style=\"width:170px\">");
                                strBuild.Append(" ");
                                strBuild.Append("</td>");
                                strBuild.Append("<td style=\"width:100px\">");
                                strBuild.Append(" ");
                                strBuild.Append("</td>");
                                if (count == 2)
                                {
                                    strBuild.Append("</tr>");
                                }
                            }
                        }
                        if (dr["section"] != null)
                        {
                            section = dr["section"].ToString();
                        }
                        else
                        {
                            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "Section column null");
                        }
                        // header
                        strBuild.Append("<br /><tr>");

                        strBuild.Append("<td style=\"height:25px;width:100px;border-bottom: #000000 1px solid;\">");
                        strBuild.Append(objMultilingual.GetText("Section"));
                        strBuild.Append(" :");
                        if (section.ToString().Equals("Others"))
                        {
                            temp = objMultilingual.GetText(section);
                        }
                        else
                        {
                            temp = section;
                        }
                        temp = (temp.Length > 20) ? HttpUtility.HtmlEncode(temp.Substring(0, 20)).Replace(" ", "&nbsp;") : HttpUtility.HtmlEncode(temp).Replace(" ", "&nbsp;");
                        strBuild.Append(temp);
                        strBuild.Append("</td>");
                        // section total cell
                        strBuild.Append("<td colspan=\"3\" style=\"height:25px;text-align:right;border-bottom: #000000 1px solid;\">");

                        // In this pass the section total and the single charges are parsed and
                        // summed as double instead of decimal; the formatting and caps are the
                        // same as in the first pass.
                        double sectionCharge = 0;
                        double charge2 = 0;
                        string bc2 = "0";
                        for (int j = 0; j < ds2.Tables[0].Rows.Count; j++)
                        {
                            DataRow dr3 = ds2.Tables[0].Rows[j];
                            object jSection = dr3["section"];
                            if (jSection != null && jSection.ToString() == section)
                            {
                                charge2 = 0;
                                bc2 = dr3["charge"] == null ? "0" : dr3["charge"].ToString();
                                double.TryParse(bc2, out charge2);
                                sectionCharge += charge2;
                            }
                        }
                        String strChargeDisplay = String.Format("{0:F" + decimalCfg.ToString() + "}", sectionCharge);
                        string[] chargeDisplay = strChargeDisplay.Split(strDecimalSeparator.ToCharArray());
                        string sDisplay = "";
                        if (chargeDisplay[0].Length > 10)
                        {
                            sDisplay = "9999999999";
                            if (decimalCfg != 0)
                            {
                                sDisplay += strDecimalSeparator;
                                sDisplay = sDisplay.PadRight(11 + decimalCfg, '9') + " " + currency;
                            }
                            else
                                sDisplay += " " + currency;
                        }
                        else
                        {
                            sDisplay = strChargeDisplay + " " + currency;
                        }
                        strBuild.Append(sDisplay);
                        strBuild.Append("</td>");

                        strBuild.Append("<td colspan=\"2\" style=\"height:25px;width:80px;border-bottom: #000000 1px solid;\">");
                        strBuild.Append("&nbsp;");
                        strBuild.Append("</td>");
                        strBuild.Append("</tr>");

                        strBuild.Append("<tr>");
                        // ext cell
                        strBuild.Append("<td style=\"width:80px\">");
                        temp = dr["ext"] == null ? "" : dr["ext"].ToString();
                        display = (temp.Length > 8) ? temp.Substring(0, 8) : temp;
                        strBuild.Append(HttpUtility.HtmlEncode(display));
                        strBuild.Append("</td>");
                        // contact cell
                        strBuild.Append("<td style=\"width:170px\">");
                        if (display.Substring(0, 1).Equals("*"))
                        {
                            contact = " ";
                        }
                        else
                        {
                            string contactName = dr["contact_name"] == null ? "" : dr["contact_name"].ToString();
                            contact = contactName;
                        }
                        contact = (contact.Length > 12) ? HttpUtility.HtmlEncode(contact.Substring(0, 12)).Replace(" ", "&nbsp;") : HttpUtility.HtmlEncode(contact).Replace(" ", "&nbsp;");
                        strBuild.Append(contact);
                        strBuild.Append("</td>");
                        // charge cell
                        strBuild.Append("<td style=\"width:100px;text-align:right\">");
                        string sCharge = dr["charge"] == null ? "0" : dr["charge"].ToString();
                        double d = 0;
                        double.TryParse(sCharge, out d);
                        sec = String.Format("{0:F" + decimalCfg.ToString() + "}", d);
                        if (decimalCfg == 0)
                        {
                            if (sec.Length >= 8)
                            {
                                sDisplay = "9999999" + currency;
                            }
                            else
                            {
                                sDisplay = sec + currency;
                            }
                        }
                        else
                        {
                            if (sec.Length > 8)
                            {
                                sDisplay = strDecimalSeparator;
                                for (int j = 0; j < decimalCfg; j++)
                                {
                                    sDisplay += "9";
                                }
                                sDisplay = sDisplay.PadLeft(8, '9') + currency;
                            }
                            else
                            {
                                sDisplay = sec + currency;
                            }
                        }
                        strBuild.Append(sDisplay);
                        strBuild.Append("</td>");

                        count = 1;
                    }
                }
            }// end for 1
            strBuild.Append("</table>");
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);

            return strBuild.ToString();
        }

        /// <summary>
        /// Puts the stored result back on the page, renders the print HTML into the master page's
        /// printContainer, and asks the browser to print once the returned page loads. If
        /// printContainer is not found, the print dialog still opens, without the report HTML.
        /// </summary>
        protected void btn_total_print_Click(Object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            // display total_table by session data
            Table t = SessionData<Table>.GetSessionData(Session, SessionData<Table>.TOTAL_CONTROLS_SES, SessionData<Table>.DEFAULT_TOTAL_CONTROLS);
            if (t != null)
            {
                pnl_total.Controls.Add(t);
            }
            else
            {
                total_table.Visible = false;
            }

            String str = GenerateTotalTableRows();

            Control tg = Page.Master.FindControl("printContainer");

            // The cast below throws if printContainer is not an HtmlGenericControl.
            if (tg != null)
            {
                ((System.Web.UI.HtmlControls.HtmlGenericControl)tg).InnerHtml = str; //Pass data to control
            }
            // With addScriptTags true the call is wrapped in script tags and placed at the end of
            // the form; the "print" key stops it being registered twice on one page.
            Page.ClientScript.RegisterStartupScript(typeof(Total), "print", "window.print();", true);

            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
        }//end of btn_total_print_Click

        /// <summary>
        /// Resets the filter controls: both date checkboxes off, their boxes disabled and showing
        /// today, and both lists back to their first entries. The filter and result stored in
        /// session are untouched, so the previous report stays on screen until the next Apply.
        /// </summary>
        protected void btn_t_clear_Click(Object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            chk_tot_startdate.Checked = false;
            chk_tot_enddate.Checked = false;

            tbx_tot_startdate0.Disabled = true;
            tbx_tot_startdate1.Disabled = true;
            tbx_tot_startdate2.Disabled = true;

            tbx_tot_enddate0.Disabled = true;
            tbx_tot_enddate1.Disabled = true;
            tbx_tot_enddate2.Disabled = true;

            // For a DropDownList, -1 clears the selection, and the next read of SelectedIndex
            // selects the first item. ddl_total_pbx.Text below therefore reads "All", and the
            // section list is rebuilt for all PBXs.
            ddl_total_pbx.SelectedIndex = -1;

            ddl_total_section.SelectedIndex = -1;

            bool bResult = SetDefaultDate();

            if (bResult == false)
            {
                logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "Fail to set default date");
                ShowError("Error setting default date.", false);
            }

            // Populate data from datasource
            bResult = PopulateExtensionList(ddl_total_pbx.Text);

            if (bResult == false)
            {
                logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "Error populating drop down list");
                ShowError("Please check database.", false);
            }

            // display total_table by session data
            Table t = SessionData<Table>.GetSessionData(Session, SessionData<Table>.TOTAL_CONTROLS_SES, SessionData<Table>.DEFAULT_TOTAL_CONTROLS);
            if (t != null)
            {
                pnl_total.Controls.Add(t);
            }
            else
            {
                total_table.Visible = false;
            }

            // Today's date written by SetDefaultDate is padded just like a typed date.
            PadStartEndDateTextBoxes();

            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
        }//end of btn_t_clear_Click

        /// <summary>
        /// Checks the checked dates, rebuilds the query from the controls, runs it and replaces the
        /// shown table with the new result. The previous table is added first so that it stays
        /// visible when a date check below returns early.
        /// </summary>
        protected void btn_t_apply_Click(Object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            // display total_table by session data
            Table t = SessionData<Table>.GetSessionData(Session, SessionData<Table>.TOTAL_CONTROLS_SES, SessionData<Table>.DEFAULT_TOTAL_CONTROLS);
            if (t != null)
            {
                pnl_total.Controls.Add(t);
                total_table.Visible = true;
            }
            else
            {
                total_table.Visible = false;
            }

            // With useUserOverride false, parsing follows the culture's standard settings rather
            // than regional overrides on the server account.
            IFormatProvider format = new CultureInfo(CultureInfo.CurrentCulture.Name, false);

            // check date format plus Date if exists
            HtmlInputText tbxDate = GetDateInput('y', true);
            // Year boxes are left-padded to four digits before parsing, so "31" becomes "0031" and
            // is read as the four-digit year 31.
            if (tbxDate != null)
                tbxDate.Value = tbxDate.Value.PadLeft(4, '0');

            tbxDate = GetDateInput('y', false);
            if (tbxDate != null)
                tbxDate.Value = tbxDate.Value.PadLeft(4, '0');

            // Each checked date must parse and pass Common.ValidateDateTime. When both are
            // checked, the start may not be later than the end; equal dates are allowed. Each date
            // is rebuilt in box order with the culture separator, which matches the short date
            // pattern the boxes follow.
            if (chk_tot_startdate.Checked == true && chk_tot_enddate.Checked == true)
            {
                DateTime dtStartDate = new DateTime();
                bool bStartDate = DateTime.TryParse(tbx_tot_startdate0.Value + strDateTimeSeparator
                    + tbx_tot_startdate1.Value + strDateTimeSeparator + tbx_tot_startdate2.Value,
                                format,
                                DateTimeStyles.None,
                                out dtStartDate);

                DateTime dtEndDate = new DateTime();
                bool bEndDate = DateTime.TryParse(tbx_tot_enddate0.Value + strDateTimeSeparator +
                     tbx_tot_enddate1.Value + strDateTimeSeparator + tbx_tot_enddate2.Value,
                                format,
                                DateTimeStyles.None,
                                out dtEndDate);


                if (bEndDate == false || bStartDate == false ||
                    DateTime.Compare(dtStartDate, dtEndDate) > 0 ||
                    Common.ValidateDateTime(dtStartDate) == false || Common.ValidateDateTime(dtEndDate) == false)
                {
                    // Returning here leaves the session filter and the stored result unchanged.
                    ShowError("Invalid date format.", false);
                    return;
                }
            }
            //only startdate
            else if (chk_tot_startdate.Checked == true)
            {
                DateTime dtStartDate = new DateTime();
                bool bStartDate = DateTime.TryParse(tbx_tot_startdate0.Value + strDateTimeSeparator
                    + tbx_tot_startdate1.Value + strDateTimeSeparator + tbx_tot_startdate2.Value,
                                format,
                                DateTimeStyles.None,
                                out dtStartDate);

                if (bStartDate == false || Common.ValidateDateTime(dtStartDate) == false)
                {
                    ShowError("Invalid date format.", false);
                    return;
                }
            }
            //only enddate
            else if (chk_tot_enddate.Checked == true)
            {
                DateTime dtEndDate = new DateTime();
                bool bEndDate = DateTime.TryParse(tbx_tot_enddate0.Value + strDateTimeSeparator +
                    tbx_tot_enddate1.Value + strDateTimeSeparator + tbx_tot_enddate2.Value,
                               format,
                               DateTimeStyles.None,
                               out dtEndDate);

                if (bEndDate == false || Common.ValidateDateTime(dtEndDate) == false)
                {
                    ShowError("Invalid date format.", false);
                    return;
                }
            }

            // SetFilterParameters also writes the filter, decimal places and currency into
            // session. GenerateTotalReport, print and export all read them, so it must run first.
            string sql = SetFilterParameters();

            bool bResult = TotalSearch(sql);

            // A failed search leaves the session DataSet as it was, so GenerateTotalReport below
            // rebuilds the table from the earlier result or the default.
            if (bResult == false)
            {
                logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "Search failed");
                ShowError("Please check database.", true);
            }

            GenerateTotalReport();

            // display total_table by session data
            t = SessionData<Table>.GetSessionData(Session, SessionData<Table>.TOTAL_CONTROLS_SES, SessionData<Table>.DEFAULT_TOTAL_CONTROLS);
            if (t != null)
            {
                // Clear removes the table added at the top of this method before the new one goes
                // in, so only one result table is shown.
                pnl_total.Controls.Clear();
                pnl_total.Controls.Add(t);
                total_table.Visible = true;
            }
            else
            {
                total_table.Visible = false;
            }
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
        }//end of btn_t_apply_Click

        #endregion

        #region Protected Methods

        /// <summary>
        /// Translates, depth first, the Text of every Label, Button, LinkButton, HyperLink and
        /// CheckBox (subclasses included) and every GridView column header, passing the current
        /// text to GetText as its key. HTML controls, such as the date checkboxes, are not touched.
        /// </summary>
        protected void SetLanguage(ControlCollection ctrl)
        {
            foreach (Control c in ctrl)
            {
                if (c is Label)
                {
                    Label l = (Label)c;
                    l.Text = objMultilingual.GetText(l.Text);
                }
                else if (c is Button)
                {
                    Button b = (Button)c;
                    b.Text = objMultilingual.GetText(b.Text);
                }
                else if (c is LinkButton)
                {
                    LinkButton l = (LinkButton)c;
                    l.Text = objMultilingual.GetText(l.Text);
                }
                else if (c is HyperLink)
                {
                    HyperLink h = (HyperLink)c;
                    h.Text = objMultilingual.GetText(h.Text);
                }
                else if (c is GridView)
                {
                    GridView g = (GridView)c;
                    for (int i = 0; i < g.Columns.Count; i++)
                    {
                        g.Columns[i].HeaderText = objMultilingual.GetText(g.Columns[i].HeaderText);
                    }
                }//end of GridView
                else if (c is CheckBox)
                {
                    CheckBox cb = (CheckBox)c;
                    cb.Text = objMultilingual.GetText(cb.Text);
                }//checkbox
                // Children are visited whatever the parent's type, including parents that were
                // just translated.
                if (c.HasControls())
                {
                    SetLanguage(c.Controls);
                }
            }
        }

        #endregion

        #region Private method

        /// <summary>
        /// Saves the filter chosen on screen into session and returns the matching SQL. An invalid
        /// date is dropped from the filter with a message instead of stopping the search. The query
        /// returns one row per section, extension and contact with the summed charge, ordered by
        /// section.
        /// </summary>
        protected String SetFilterParameters()
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);
            //store filter parameters
            if (ddl_total_pbx.SelectedIndex >= 0)
            {
                // Stored as "position|text", for example "2|7:Main". SetDropDownListVal reuses the
                // position, and the export and print headers use the text.
                SessionData<string>.SetIntSessionData(Session, SessionData<string>.TOTAL_PBX_SES, ddl_total_pbx.SelectedIndex + "|" + ddl_total_pbx.SelectedItem.Text);
            }
            else
            {
                // An empty string marks no selection: the headers then keep "All", and
                // SetDropDownListVal restores nothing.
                SessionData<string>.SetIntSessionData(Session, SessionData<string>.TOTAL_PBX_SES, "");
            }

            if (ddl_total_section.SelectedIndex >= 0)
            {
                SessionData<string>.SetIntSessionData(Session, SessionData<string>.TOTAL_SECTION_SES, ddl_total_section.SelectedIndex + "|" + ddl_total_section.SelectedItem.Text);
            }
            else
            {
                SessionData<string>.SetIntSessionData(Session, SessionData<string>.TOTAL_SECTION_SES, "");
            }
            
            // get decimal and currency config
            int decimalCfg = 0;
            string currency = "";
            // Without settings the report uses no decimals and no currency sign.
            // GetApplicationSettings reports success when the settings table has no row, which
            // also leaves both at these starting values.
            if (GetApplicationSettings(ref decimalCfg, ref currency) == (int)DBERR.FAIL) //fail to get settings
            {
                decimalCfg = 0;
                currency = "";
            }
            SessionData<int>.SetIntSessionData(Session, SessionData<int>.APPLICATION_DECIMAL_TOTAL_SES, decimalCfg);
            SessionData<string>.SetIntSessionData(Session, SessionData<string>.APPLICATION_CURRENCY_TOTAL_SES, currency);

            // generate new sql string with filter parameters
            StringBuilder strBuild = new StringBuilder( string.Format(@"SELECT smdr.section as section,smdr.ext as ext,smdr.contact_name as contact_name,TOTAL(ROUND(call_charges,{0})) as charge FROM smdr,pbx
                                                        WHERE smdr.pbx_number=pbx.pbx_number
                                                        AND pbx.name <> '' AND pbx.name is not null
                                                        AND smdr.ext <> '' AND smdr.ext is not null",decimalCfg));

            // The query above joins smdr to pbx, skips PBXs without a name and calls without an
            // extension, and sums each call's call_charges rounded to decimalCfg places. SQLite's
            // TOTAL gives 0.0 rather than NULL when no charge is present. strCondBuild collects
            // the extra conditions, each ending in " AND ".
            StringBuilder strCondBuild = new StringBuilder();
            // The first list item is "All", so a PBX condition is added only for a real PBX. The
            // value is its pbx_number, with single quotes doubled inside the SQL literal.
            if (!ddl_total_pbx.SelectedValue.Equals("All") && ddl_total_pbx.SelectedIndex > 0)
            {
                strCondBuild.Append("smdr.pbx_number = '" + ddl_total_pbx.SelectedValue.Replace("'", "''") + "' AND ");
            }

            //check date format plus Date if exists
            bool bStartDate = false;
            if (chk_tot_startdate.Checked == true)
            {
                DateTime dtStartDate = new DateTime();
                IFormatProvider format = new CultureInfo(CultureInfo.CurrentCulture.Name, false);
                String temp = tbx_tot_startdate0.Value + strDateTimeSeparator
                     + tbx_tot_startdate1.Value + strDateTimeSeparator + tbx_tot_startdate2.Value;

                // AllowWhiteSpaces accepts spaces around the parts, which the check in
                // btn_t_apply_Click does not.
                bStartDate = DateTime.TryParse(temp,
                                format,
                                DateTimeStyles.AllowWhiteSpaces,
                                out dtStartDate);
                if (bStartDate == true)
                {
                    // The parsed date has an unspecified kind, so ToFileTimeUtc takes its ticks as
                    // UTC and FromFileTimeUtc later returns the same calendar date.
                    long lon = (dtStartDate).ToFileTimeUtc();
                    String strStartDate = lon.ToString();
                    // The bound is quoted and left-padded with zeros to 18 digits, so text order
                    // and number order agree when values are compared as text. FILETIME values for
                    // current dates already have 18 digits.
                    strStartDate = strStartDate.PadLeft(18, '0');
                    strCondBuild.Append(String.Format("datetime >= '{0}' AND ", strStartDate));
                    SessionData<long>.SetIntSessionData(Session, SessionData<long>.TOTAL_START_DATE_SES, dtStartDate.ToFileTimeUtc());
                }
                else
                {
                    // An unparsable start is dropped: the checkbox is cleared, the boxes disabled
                    // and -1 stored, and the search runs without a lower bound.
                    ShowError("Invalid start date. Start date will not take into consideration for searching.", false);
                    chk_tot_startdate.Checked = false;
                    tbx_tot_startdate0.Disabled = true;
                    tbx_tot_startdate1.Disabled = true;
                    tbx_tot_startdate2.Disabled = true; 
                    SessionData<long>.SetIntSessionData(Session, SessionData<long>.TOTAL_START_DATE_SES, -1);
                }
            }//end of start date check
            else
            {
                // -1 marks "no start date" for the headers and for SetDropDownListVal.
                SessionData<long>.SetIntSessionData(Session, SessionData<long>.TOTAL_START_DATE_SES, -1);
            }

            bool bEndDate = false;
            if (chk_tot_enddate.Checked == true)
            {
                DateTime dtEndDate = new DateTime();
                IFormatProvider format = new CultureInfo(CultureInfo.CurrentCulture.Name, false);

                bEndDate = DateTime.TryParse(tbx_tot_enddate0.Value + strDateTimeSeparator +
                    tbx_tot_enddate1.Value + strDateTimeSeparator + tbx_tot_enddate2.Value,
                               format,
                               DateTimeStyles.AllowWhiteSpaces,
                               out dtEndDate);

                if (bEndDate == true)
                {
                    // The end date becomes an exclusive bound at midnight of the next day, so
                    // calls during the whole chosen day match: an end of day 31 gives "datetime <"
                    // day 1 of the next month at 00:00. The session keeps this next-day value,
                    // which is why every reader subtracts a day.
                    dtEndDate = dtEndDate.AddDays(1);
                    String strEndDate = dtEndDate.ToFileTimeUtc().ToString();
                    strEndDate = strEndDate.PadLeft(18, '0');
                    strCondBuild.Append(String.Format("datetime < '{0}' AND ", strEndDate));
                    SessionData<long>.SetIntSessionData(Session, SessionData<long>.TOTAL_END_DATE_SES, dtEndDate.ToFileTimeUtc());
                }
                else
                {
                    ShowError("Invalid end date. End date will not take into consideration for searching.", false);
                    chk_tot_enddate.Checked = false;
                    tbx_tot_enddate0.Disabled = true;
                    tbx_tot_enddate1.Disabled = true;
                    tbx_tot_enddate2.Disabled = true;

                    SessionData<long>.SetIntSessionData(Session, SessionData<long>.TOTAL_END_DATE_SES, -1);
                }
            }//end of end date check
            else
            {
                SessionData<long>.SetIntSessionData(Session, SessionData<long>.TOTAL_END_DATE_SES, -1);
            }

            if (strCondBuild.Length > 0)
            {
                // Removes the final " AND ", which is five characters: "smdr.pbx_number = '7' AND
                // datetime >= '...' AND " then ends after the quoted bound.
                strCondBuild.Remove(strCondBuild.Length - 5, 5);
                strBuild.Append(" AND " + strCondBuild.ToString());
            }

            // Grouping by section, extension and contact gives one row per combination, so an
            // extension recorded under two contact names gives two rows.
            strBuild.Append(" group by smdr.section,smdr.ext,smdr.contact_name ");

            // The section filter goes into HAVING on a grouped column. "Others" matches NULL or
            // empty sections; any other value is compared literally, with quotes doubled.
            if (!ddl_total_section.SelectedValue.Equals("All"))
            {
                if (ddl_total_section.SelectedValue == "Others")
                {
                    strBuild.Append("HAVING (smdr.section is null OR smdr.section='') ");
                }
                else
                {
                    strBuild.Append("HAVING smdr.section = '" + ddl_total_section.SelectedValue.Replace("'", "''") + "' ");
                }
            }

            // The report builders rely on this order to find each section's rows next to each
            // other.
            strBuild.Append("ORDER BY section");

            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "return: " + strBuild.ToString());
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);

            return strBuild.ToString();
        }//end of SetFilterParameters

        /// <summary>
        /// Fills both lists on the first load. PBX entries show "number:name" with the number as
        /// value, after an "All" entry. The section list holds "All", then the distinct sections of
        /// calls without error on named PBXs, then one "Others" entry if any section was NULL,
        /// empty or a single space. Errors are logged, and the lists keep whatever was built before
        /// the error.
        /// </summary>
        protected void PopulateData()
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            //initialize
            bool haveEmptyEntry = false;

            String strDbPath = SessionData<string>.GetSessionData(Session, SessionData<string>.APPLICATION_CONNECTION_STRING_SES, SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);

            // Create Connection object
            SQLiteConnection cn = new SQLiteConnection(strDbPath);
            try
            {
                // Open and Create tables
                cn.SetPassword(WebConst.DB_PWD);
                cn.Open();

                // Only PBXs with a non-empty name are listed, the same rule the report query
                // applies.
                SQLiteCommand cmd = new SQLiteCommand("SELECT pbx_number,name FROM pbx WHERE pbx.name <> '' AND pbx.name is not null", cn);
                SQLiteDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                ddl_total_pbx.Items.Clear();
                ddl_total_pbx.Items.Add(new ListItem(objMultilingual.GetText("All"), "All"));
                // HasRows is false for an empty result, so the loop ends without calling Read.
                while (reader.HasRows && reader.Read())
                {
                    ddl_total_pbx.Items.Add(new ListItem(reader.GetValue(0).ToString() + ":" + reader.GetValue(1).ToString(), reader.GetValue(0).ToString()));
                }

                // Sections come only from calls with error=0 on named PBXs, sorted by section.
                cmd = new SQLiteCommand("SELECT DISTINCT section FROM smdr,pbx WHERE smdr.pbx_number=pbx.pbx_number AND pbx.name <> '' AND pbx.name is not null and error=0 order by section", cn);
                reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                ddl_total_section.Items.Clear();
                ddl_total_section.Items.Add(new ListItem(objMultilingual.GetText("All"), "All"));
                while (reader.HasRows && reader.Read())
                {
                    //empty entries are collected under Others
                    if (reader.IsDBNull(0) || reader.GetValue(0).Equals("") || reader.GetValue(0).Equals(" "))
                    {
                        haveEmptyEntry = true;
                        continue;
                    }
                    ddl_total_section.Items.Add(new ListItem(reader.GetValue(0).ToString(), reader.GetValue(0).ToString()));
                }

                // "Others" is added once, at the end, however many empty entries were found.
                if (haveEmptyEntry)
                {
                    ddl_total_section.Items.Add(new ListItem(objMultilingual.GetText("Others"), "Others"));
                }
            }
            catch (SQLiteException sqE)
            {
                if (sqE.ResultCode == SQLiteErrorCode.Locked || sqE.ResultCode == SQLiteErrorCode.Busy)
                {
                    logger.Error(sqE.Source, sqE.StackTrace, sqE.Message);
                }
                else
                {
                    logger.Error(sqE.Source, sqE.StackTrace, sqE.Message);
                }
            }
            catch (Exception exp)
            {
                logger.Error(exp.Source, exp.StackTrace, exp.Message);
            }
            finally
            {
                // The connection is closed here whenever something left it open, including after
                // an error.
                if (cn.State != ConnectionState.Closed)
                {
                    try { cn.Close(); }
                    catch (Exception re) { logger.Error(re.Source, re.StackTrace, re.Message); }
                }
            }

            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
        }//end of PopulateData

        /// <summary>
        /// Attaches client-side validation and padding handlers to the six date boxes according to
        /// the short date pattern, limits the length of the year boxes, and wires the two calendar
        /// icons. Handler names are built from the lowercased first letter of each pattern part, so
        /// under "dd/MM/yyyy" box 0 gets Validate_d, box 1 Validate_m and box 2 Validate_y.
        /// HtmlControl attributes are kept in view state, so this runs on the first request only.
        /// </summary>
        protected void SetDateFormat()
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            // float tbx for digit
            char[] convert = strDateTimeSeparator.ToCharArray();
            String[] dayMonth = strDateTimeFormat.Split(convert[0]);

            //set event for date text boxes
            String clickEvent = "Validate_" + dayMonth[0][0].ToString().ToLower() + "(this);";
            // clickEvent, changeEvent and blurEvent hold the handlers for boxes 0, 1 and 2; the
            // Pad_ strings (onBlurEvent, onChangeEvent, onClickEvent) and the Validate_empty
            // strings follow the same box order.
            String changeEvent = "Validate_" + dayMonth[1][0].ToString().ToLower() + "(this);";
            String blurEvent = "Validate_" + dayMonth[2][0].ToString().ToLower() + "(this);";
            String onBlurEvent = string.Format(@"Pad_{0}(this);", dayMonth[0][0].ToString().ToLower());
            String onChangeEvent = string.Format(@"Pad_{0}(this);", dayMonth[1][0].ToString().ToLower());
            String onClickEvent = string.Format(@"Pad_{0}(this);", dayMonth[2][0].ToString().ToLower());
            String clickEvent2 = "Validate_empty(this,'" + dayMonth[0][0].ToString().ToLower() + "');";
            String changeEvent2 = "Validate_empty(this,'" + dayMonth[1][0].ToString().ToLower() + "');";
            String blurEvent2 = "Validate_empty(this,'" + dayMonth[2][0].ToString().ToLower() + "');";
            // On keyup a box is only validated; on change and blur it is also checked for
            // emptiness and padded by the Pad_ function for its part.
            tbx_tot_startdate0.Attributes.Add("onkeyup", clickEvent);
            tbx_tot_enddate0.Attributes.Add("onkeyup", clickEvent);
            tbx_tot_startdate1.Attributes.Add("onkeyup", changeEvent);
            tbx_tot_enddate1.Attributes.Add("onkeyup", changeEvent);
            tbx_tot_startdate2.Attributes.Add("onkeyup", blurEvent);
            tbx_tot_enddate2.Attributes.Add("onkeyup", blurEvent);

            tbx_tot_startdate0.Attributes.Add("onchange", clickEvent + clickEvent2 + onBlurEvent);
            tbx_tot_enddate0.Attributes.Add("onchange", clickEvent + clickEvent2 + onBlurEvent);
            tbx_tot_startdate1.Attributes.Add("onchange", changeEvent + changeEvent2 + onChangeEvent);
            tbx_tot_enddate1.Attributes.Add("onchange", changeEvent + changeEvent2 + onChangeEvent);
            tbx_tot_startdate2.Attributes.Add("onchange", blurEvent + blurEvent2 + onClickEvent);
            tbx_tot_enddate2.Attributes.Add("onchange", blurEvent + blurEvent2 + onClickEvent);

            tbx_tot_startdate0.Attributes.Add("onblur", clickEvent + clickEvent2 + onBlurEvent);
            tbx_tot_enddate0.Attributes.Add("onblur", clickEvent + clickEvent2 + onBlurEvent);
            tbx_tot_startdate1.Attributes.Add("onblur", changeEvent + changeEvent2 + onChangeEvent);
            tbx_tot_enddate1.Attributes.Add("onblur", changeEvent + changeEvent2 + onChangeEvent);
            tbx_tot_startdate2.Attributes.Add("onblur", blurEvent + blurEvent2 + onClickEvent);
            tbx_tot_enddate2.Attributes.Add("onblur", blurEvent + blurEvent2 + onClickEvent);

            // get d m y index for date calender onclick event acceptance
            int day = 0, month = 0, year = 0;
            // Any part not starting with d or m counts as the year. Only the year boxes get a
            // MaxLength, equal to the length of their pattern part: "yyyy" gives 4 and "yy" gives
            // 2.
            for (int i = 0; i < 3; i++)
            {
                if (dayMonth[i][0].ToString().ToLower() == "d")
                    day = i;
                else if (dayMonth[i][0].ToString().ToLower() == "m")
                    month = i;
                else
                {
                    year = i;
                    if (i == 0)
                    {
                        tbx_tot_startdate0.MaxLength = dayMonth[i].Trim().Length;
                        tbx_tot_enddate0.MaxLength = dayMonth[i].Trim().Length;
                    }
                    else if (i == 1)
                    {
                        tbx_tot_startdate1.MaxLength = dayMonth[i].Trim().Length;
                        tbx_tot_enddate1.MaxLength = dayMonth[i].Trim().Length;
                    }
                    else
                    {
                        tbx_tot_startdate2.MaxLength = dayMonth[i].Trim().Length;
                        tbx_tot_enddate2.MaxLength = dayMonth[i].Trim().Length;
                    }
                }
            }

            // Date Picker
            img_t_cal_start.Attributes.Add("onclick", "Calendar('" + chk_tot_startdate.ClientID + "','" +
                this.Page.Master.FindControl("Content").ClientID + "_tbx_tot_startdate" + day + "','" +
                     this.Page.Master.FindControl("Content").ClientID + "_tbx_tot_startdate" + month + "','" +
                     this.Page.Master.FindControl("Content").ClientID + "_tbx_tot_startdate" + year + "')");
            // Calendar receives the checkbox ID and the client IDs of the day, month and year
            // boxes, in that order. Each ID is the placeholder's ClientID plus
            // "_tbx_tot_startdate" or "_tbx_tot_enddate" and the box index found above.
            img_t_cal_end.Attributes.Add("onclick", "Calendar('" + chk_tot_enddate.ClientID + "','" +
                this.Page.Master.FindControl("Content").ClientID + "_tbx_tot_enddate" + day + "','" +
                     this.Page.Master.FindControl("Content").ClientID + "_tbx_tot_enddate" + month + "','" +
                     this.Page.Master.FindControl("Content").ClientID + "_tbx_tot_enddate" + year + "')");

            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
        }//end of SetDateFormat

        /// <summary>
        /// Shows today's date in both date rows. Today is formatted with the short date pattern and
        /// split on the separator's first character, and part i goes to box i, so the boxes follow
        /// the pattern's order. It also sets the four separator labels between the boxes and
        /// returns false if the placeholder is missing or filling any box throws.
        /// </summary>
        protected bool SetDefaultDate()
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);
            //find placeholder(default masterpage) from page class
            ContentPlaceHolder myMasterPageContents = null;
            if (Page.Master.FindControl("content") != null)
                myMasterPageContents = (ContentPlaceHolder)Page.Master.FindControl("content");
            else
            {
                logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "Master page null");
                logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
                return false;
            }

            // The pattern and separator are read again from the current culture rather than from
            // the fields, so this method does not depend on Page_Load having set them.
            string strDateFormat = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
            String strToday = DateTime.Today.ToString(strDateFormat);
            String dateSeparator = DateTimeFormatInfo.CurrentInfo.DateSeparator;
            char[] convert = dateSeparator.ToCharArray();

            String[] tempDate = strToday.Split(convert[0]);
            // The labels between the boxes show the culture's separator.
            lbl_dateseparator1.Text = dateSeparator;
            lbl_dateseparator2.Text = dateSeparator;
            lbl_dateseparator3.Text = dateSeparator;
            lbl_dateseparator4.Text = dateSeparator;

            // A missing box (null from FindControl), a box of another type, or a date with fewer
            // than three parts throws inside the try, and the method returns false, possibly after
            // filling the earlier boxes.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    HtmlInputText tbx = (HtmlInputText)myMasterPageContents.FindControl("tbx_tot_startdate" + i);
                    tbx.Value = tempDate[i];
                    tbx = (HtmlInputText)myMasterPageContents.FindControl("tbx_tot_enddate" + i);
                    tbx.Value = tempDate[i];
                }
                catch (Exception re)
                {
                    logger.Error(re.Source, re.StackTrace, re.Message);
                    logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
                    return false;
                }
            }

            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
            return true;
        }//end of SetDefaultDate

        /// <summary>
        /// Runs the given query text and stores the resulting DataSet in session for
        /// GenerateTotalReport and the print view. It returns true only after the DataSet has been
        /// stored; on any error the session keeps its previous DataSet.
        /// </summary>
        protected bool TotalSearch(Object obj)
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            Boolean flag = false;

            String strDbPath = SessionData<string>.GetSessionData(Session, SessionData<string>.APPLICATION_CONNECTION_STRING_SES, SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);

            // Create Connection object
            SQLiteConnection cn = new SQLiteConnection(strDbPath);

            try
            {
                // Open and Create tables
                cn.SetPassword(WebConst.DB_PWD);
                cn.Open();

                SQLiteCommand cmd = new SQLiteCommand(obj.ToString(), cn);
                SQLiteDataAdapter adapter;
                DataSet ds = new DataSet();

                #region data processing
                
                adapter = new SQLiteDataAdapter(cmd);
                // Fill puts the result into the DataSet's first table, which every reader of
                // TOTAL_DATASET_SES uses as Tables[0].
                adapter.Fill(ds);

                cmd.Dispose();
                SessionData<DataSet>.SetIntSessionData(Session, SessionData<DataSet>.TOTAL_DATASET_SES, ds);
                #endregion

                flag = true;
                cn.Close();
            }
            catch (SQLiteException sqE)
            {
                logger.Error(sqE.Source, sqE.StackTrace, sqE.Message);
            }
            catch (Exception exp)
            {
                logger.Error(exp.Source, exp.StackTrace, exp.Message);
            }
            finally
            {
                if (cn.State != ConnectionState.Closed)
                {
                    try { cn.Close(); }
                    catch (Exception er) { logger.Error(er.Source, er.StackTrace, er.Message); }
                }
            }
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "return: " + flag.ToString());
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);

            return flag;
        }//end of search

        /// <summary>
        /// Turns the session DataSet into the on-screen Table control and stores it in session,
        /// where later requests and the export pick it up. Each row holds up to three extension
        /// groups of three cells, and section header rows span nine columns. Like the print view,
        /// it handles named sections first and "Others" last. With no rows it stores
        /// DEFAULT_TOTAL_CONTROLS instead.
        /// </summary>
        protected void GenerateTotalReport()
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);
            bool bResult = false;
            //get dataset from session
            DataSet ds = SessionData<DataSet>.GetSessionData(Session, SessionData<DataSet>.TOTAL_DATASET_SES, SessionData<DataSet>.DEFAULT_TOTAL_DATASET);
            // get decimal and currency config
            int decimalCfg = SessionData<int>.GetSessionData(Session, SessionData<int>.APPLICATION_DECIMAL_TOTAL_SES, 0);
            string currency = SessionData<String>.GetSessionData(Session, SessionData<String>.APPLICATION_CURRENCY_TOTAL_SES, "");
            // Get CurrentCulture decimal separator
            String strDecimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                bResult = true;
            }
            else
            {
                logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "Table not found in dataset");
                logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
                SessionData<Table>.SetIntSessionData(Session, SessionData<Table>.TOTAL_CONTROLS_SES, SessionData<Table>.DEFAULT_TOTAL_CONTROLS);
                return;
            }

            if (bResult)
            {
                // if no Sections, set as Others
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = ds.Tables[0].Rows[i];
                    // Same relabelling as the print view, but here it changes the DataSet object
                    // obtained from session rather than a copy.
                    if (dr["section"] != null && (dr["section"].ToString().Equals("") || dr["section"].ToString().Equals(" ")))
                        dr["section"] = "Others";
                }

                // Process and generate result table rows
                String section = "";
                decimal charge = 0;

                //ADD THE TABLE ON
                Table t = new Table();
                t.CellPadding = 2;
                t.CellSpacing = 0;
                t.BorderWidth = 1;
                t.Width = 936;
                t.Font.Size = 8;
                t.BorderColor = ColorTranslator.FromHtml("#B8D0FF");
                t.BackColor = Color.White;
                t.Style.Add("text-align", "left");


                TableRow tr = new TableRow();
                TableCell tc = new TableCell();
                TableCell tc2 = new TableCell();
                TableCell tc3 = new TableCell();
                TableCell tc4 = new TableCell();

                string ds2 = "";
                string display = "";
                string contact = "";
                string temp = "";
                int count = 0;
                // ds2 here is a string, reused for the extension and then the formatted charge;
                // count is the number of groups in the current row, up to 3.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = ds.Tables[0].Rows[i];
                    if (!dr["Section"].ToString().Equals("Others"))
                    {
                        if (dr["section"] != null && dr["section"].ToString().Equals(section))
                        {                            
                            // A fourth entry starts a new row. Until then the same row object gets
                            // each new group and is added to the table after each one; adding a
                            // row that is already last keeps it in place, so it appears only once.
                            if (count == 3)
                            {
                                tr = new TableRow();
                                count = 0;
                            }                            
                            
                            tc = new TableCell();
                            tc.Wrap = true;
                            tc.Width = 77;                            
                            ds2 = dr["ext"] == null ? "" : dr["ext"].ToString();
                            tc.Text = HttpUtility.HtmlEncode((ds2.Length > 8) ? ds2.Substring(0, 8) : ds2);
                            tc2 = new TableCell();
                            tc2.Wrap = true;
                            tc2.Width = 168;
                            // tc.Text holds the encoded extension; encoding leaves '*' unchanged,
                            // so the test works as in the print view.
                            if (tc.Text.Substring(0, 1).Equals("*"))
                            {
                                display = "";
                            }
                            else
                            {
                                display = dr["contact_name"] == null ? "" : dr["contact_name"].ToString();
                            }
                            tc2.Text = (display.Length > 12) ? HttpUtility.HtmlEncode(display.Substring(0, 12)).Replace(" ", "&nbsp;") : HttpUtility.HtmlEncode(display).Replace(" ", "&nbsp;");
                            tc3 = new TableCell();
                            tc3.Wrap = true;
                            tc3.Width = 77;

                            charge = 0;
                            if (dr["charge"] != null)
                            {
                                decimal.TryParse(dr["charge"].ToString(), out charge);
                            }
                            // Same caps as the print view: "9999999" when there are no decimals,
                            // otherwise nines padded to 8 characters, with the currency following
                            // and no space.
                            ds2 = String.Format("{0:F" + decimalCfg.ToString() + "}", charge);

                            if (decimalCfg == 0)
                            {
                                if (ds2.Length >= 8)
                                {
                                    tc3.Text = "9999999" + currency;
                                }
                                else
                                {
                                    tc3.Text = ds2 + currency;
                                }
                            }
                            else
                            {
                                if (ds2.Length > 8)
                                {
                                    tc3.Text = strDecimalSeparator;
                                    for (int j = 0; j < decimalCfg; j++)
                                    {
                                        tc3.Text += "9";
                                    }
                                    tc3.Text = tc3.Text.PadLeft(8, '9') + currency;
                                }
                                else
                                {
                                    tc3.Text = ds2 + currency;
                                }
                            }
                            tc3.HorizontalAlign = HorizontalAlign.Right;
                            tc3.Style.Add("border-right", "#B8D0FF 1px solid");
                            tr.Cells.Add(tc);
                            tr.Cells.Add(tc2);
                            tr.Cells.Add(tc3);
                            count++;
                            t.Rows.Add(tr);
                        }
                        else if (dr["section"] != null)
                        {
                            // Pads the previous section's unfinished row with blank groups up to
                            // three. Each blank group is a cell holding a space, an empty cell,
                            // and an empty cell with the right border.
                            if (count != 0)
                            {
                                for (; count != 3; count++)
                                {
                                    tc4 = new TableCell();
                                    tc4.Wrap = true;
                                    tc4.Width = 77;
                                    tc4.Text = " ";
                                    tr.Cells.Add(tc4);

                                    tc4 = new TableCell();
                                    tc4.Wrap = true;
                                    tc4.Width = 168;
                                    tr.Cells.Add(tc4);

                                    tc4 = new TableCell();
                                    tc4.Wrap = true;
                                    tc4.Width = 77;
                                    tc4.Style.Add("border-right", "#B8D0FF 1px solid");
                                    tr.Cells.Add(tc4);
                                    t.Rows.Add(tr);
                                }
                            }
                            // can only set new section after filling the prev one up
                            section = dr["section"].ToString();
                            // section header
                            tr = new TableRow();
                            tc2 = new TableCell();
                            tc2.Wrap = true;
                            // For "Others", the translated label is appended without encoding or
                            // truncation. Other names are encoded, cut to 20 characters and made
                            // non-breaking.
                            display = objMultilingual.GetText("Section") + " :";
                            if (ds.Tables[0].Rows[i]["section"].ToString() == "Others")
                            {
                                display += objMultilingual.GetText(section);
                            }
                            else
                            {
                                display= (section.Length > 20) ? display + HttpUtility.HtmlEncode(section.Substring(0, 20)).Replace(" ", "&nbsp;") : display + HttpUtility.HtmlEncode(section).Replace(" ", "&nbsp;");
                            }
                            
                            tc2.Text = display;
                            tc2.ColumnSpan = 2;
                            tc2.BackColor = ColorTranslator.FromHtml("#EEF7FF");
                            tc2.Font.Bold = true;
                            tc2.ForeColor = System.Drawing.Color.MidnightBlue;
                            tc2.Style.Add("border-top", "#B8D0FF 1px solid");
                            tc2.Style.Add("border-bottom", "#B8D0FF 1px solid");

                            tr.Cells.Add(tc2);
                            tc3 = new TableCell();
                            tc3.Wrap = true;

                            // The section total is the decimal sum over all rows of the same
                            // section. The header row then spans 2 + 2 + 5 = 9 columns, matching
                            // three groups.
                            decimal charge2 = 0;
                            for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                            {
                                DataRow dr3 = ds.Tables[0].Rows[j];
                                if (dr3["section"] != null && dr3["section"].ToString().Equals(section) && dr3["charge"] != null)
                                {
                                    decimal charge1 = 0;
                                    decimal.TryParse(dr3["charge"].ToString(), out charge1);
                                    charge2 += charge1;
                                }
                            }

                            String strChargeDisplay = String.Format("{0:F" + decimalCfg.ToString() + "}", charge2);
                            string[] chargeDisplay = strChargeDisplay.Split(strDecimalSeparator.ToCharArray());
                            // Same ten-digit cap as the print view; decimalCfg 2 gives
                            // "9999999999.99", then a space and the currency.
                            if (chargeDisplay[0].Length > 10)
                            {
                                tc3.Text = "9999999999";
                                if (decimalCfg != 0)
                                {
                                    tc3.Text += strDecimalSeparator;
                                    tc3.Text = tc3.Text.PadRight(11 + decimalCfg, '9') + " " + currency;
                                }
                                else
                                    tc3.Text += " " + currency;
                            }
                            else
                            {
                                tc3.Text = strChargeDisplay + " " + currency;
                            }
                            tc3.ColumnSpan = 2;
                            tc3.BackColor = ColorTranslator.FromHtml("#EEF7FF");
                            tc3.HorizontalAlign = HorizontalAlign.Right;
                            tc3.Style.Add("border-top", "#B8D0FF 1px solid");
                            tc3.Style.Add("border-bottom", "#B8D0FF 1px solid");
                            tc3.Font.Bold = true;
                            tc3.ForeColor = System.Drawing.Color.MidnightBlue;
                            tr.Cells.Add(tc3);

                            tc3 = new TableCell();
                            tc3.Wrap = true;
                            tc3.Text = " ";
                            tc3.ColumnSpan = 5;
                            tc3.BackColor = ColorTranslator.FromHtml("#EEF7FF");
                            tc3.Font.Bold = true;
                            tc3.Style.Add("border-top", "#B8D0FF 1px solid");
                            tc3.Style.Add("border-bottom", "#B8D0FF 1px solid");
                            tr.Cells.Add(tc3);
                            t.Rows.Add(tr);

                            // populate first row of data
                            tr = new TableRow();
                            tc = new TableCell();
                            tc.Wrap = true;
                            tc.Width = 77;
                            ds2 = dr["ext"] == null ? "" : dr["ext"].ToString();
                            tc.Text = HttpUtility.HtmlEncode((ds2.Length > 8) ? ds2.Substring(0, 8) : ds2);
                            tc2 = new TableCell();
                            tc2.Wrap = true;
                            tc2.Width = 168;
                            if (tc.Text.Substring(0, 1).Equals("*"))
                            {
                                display = "";
                            }
                            else
                            {
                                display = dr["contact_name"] == null ? "" : dr["contact_name"].ToString();                                
                            }
                            tc2.Text = (display.Length > 12) ? HttpUtility.HtmlEncode(display.Substring(0, 12)).Replace(" ", "&nbsp;") : HttpUtility.HtmlEncode(display).Replace(" ", "&nbsp;");
                            tc3 = new TableCell();
                            tc3.Wrap = true;
                            tc3.Width = 77;
                            charge = 0;
                            temp = dr["charge"] == null ? "0" : dr["charge"].ToString();
                            decimal.TryParse(temp, out charge);
                            ds2 = String.Format("{0:F" + decimalCfg.ToString() + "}", charge);
                            if (decimalCfg == 0)
                            {
                                if (ds2.Length >= 8)
                                {
                                    tc3.Text = "9999999" + currency;
                                }
                                else
                                {
                                    tc3.Text = ds2 + currency;
                                }
                            }
                            else
                            {
                                if (ds2.Length > 8)
                                {
                                    tc3.Text = strDecimalSeparator;
                                    for (int j = 0; j < decimalCfg; j++)
                                    {
                                        tc3.Text += "9";
                                    }
                                    tc3.Text = tc3.Text.PadLeft(8, '9') + currency;
                                }
                                else
                                {
                                    tc3.Text = ds2 + currency;
                                }
                            }
                            tc3.HorizontalAlign = HorizontalAlign.Right;
                            tc3.Style.Add("border-right", "#B8D0FF 1px solid");
                            tr.Cells.Add(tc);
                            tr.Cells.Add(tc2);
                            tr.Cells.Add(tc3);
                            t.Rows.Add(tr);
                            // The new row already holds the section's first extension.
                            count = 1;
                        }
                    }
                } // end for 2
                // Tops up the last named-section row to three groups before the "Others" pass.
                if (count != 0)
                {
                    for (; count != 3; count++)
                    {
                        tc4 = new TableCell();
                        tc4.Wrap = true;
                        tc4.Width = 77;
                        tc4.Text = " ";
                        tr.Cells.Add(tc4);

                        tc4 = new TableCell();
                        tc4.Wrap = true;
                        tc4.Width = 168;
                        tr.Cells.Add(tc4);

                        tc4 = new TableCell();
                        tc4.Wrap = true;
                        tc4.Width = 77;
                        tc4.Style.Add("border-right", "#B8D0FF 1px solid");
                        tr.Cells.Add(tc4);
                        t.Rows.Add(tr);
                    }
                }
                // Second pass, for "Others" only. As in the print view, section still holds the
                // last named section, so the first "Others" row takes the new-section branch and
                // writes its header.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = ds.Tables[0].Rows[i];
                    if (dr["section"].ToString().Equals("Others"))
                    {
                        // on each current row
                        if (dr["section"] != null && dr["section"].ToString().Equals(section))
                        {
                            if (count == 3)
                            {
                                tr = new TableRow();
                                count = 0;
                            }                            
                            
                            tc = new TableCell();
                            tc.Wrap = true;
                            tc.Width = 77;
                            ds2 = dr["ext"] == null ? "" : dr["ext"].ToString();
                            tc.Text = HttpUtility.HtmlEncode((ds2.Length > 8) ? ds2.Substring(0, 8) : ds2);
                            tc2 = new TableCell();
                            tc2.Wrap = true;
                            tc2.Width = 168;
                            if (tc.Text.Substring(0, 1).Equals("*"))
                            {
                                display = "";
                            }
                            else
                            {
                                display = dr["contact_name"] == null ? "" : dr["contact_name"].ToString();
                            }
                            tc2.Text = (display.Length > 12) ? HttpUtility.HtmlEncode(display.Substring(0, 12)).Replace(" ", "&nbsp;") : HttpUtility.HtmlEncode(display).Replace(" ", "&nbsp;");
                            tc3 = new TableCell();
                            tc3.Wrap = true;
                            tc3.Width = 77;
                            charge = 0;
                            if (dr["charge"] != null)
                            {
                                decimal.TryParse(dr["charge"].ToString(), out charge);
                            }
                            ds2 = String.Format("{0:F" + decimalCfg.ToString() + "}", charge);
                            if (decimalCfg == 0)
                            {
                                if (ds2.Length >= 8)
                                {
                                    tc3.Text = "9999999" + currency;
                                }
                                else
                                {
                                    tc3.Text = ds2 + currency;
                                }
                            }
                            else
                            {
                                if (ds2.Length > 8)
                                {
                                    tc3.Text = strDecimalSeparator;
                                    for (int j = 0; j < decimalCfg; j++)
                                    {
                                        tc3.Text += "9";
                                    }
                                    tc3.Text = tc3.Text.PadLeft(8, '9') + currency;
                                }
                                else
                                {
                                    tc3.Text = ds2 + currency;
                                }
                            }
                            tc3.HorizontalAlign = HorizontalAlign.Right;
                            tc3.Style.Add("border-right", "#B8D0FF 1px solid");
                            tr.Cells.Add(tc);
                            tr.Cells.Add(tc2);
                            tr.Cells.Add(tc3);
                            count++;
                            t.Rows.Add(tr);
                        }
                        else if (dr["section"] != null)
                        {
                            if (count != 0)
                            {
                                // Check how many data left in the row, and fill grp total up
                                for (; count != 3; count++)
                                {
                                    tc4 = new TableCell();
                                    tc4.Wrap = true;
                                    tc4.Width = 77;
                                    tc4.Text = " ";
                                    tr.Cells.Add(tc4);

                                    tc4 = new TableCell();
                                    tc4.Wrap = true;
                                    tc4.Width = 168;
                                    tr.Cells.Add(tc4);

                                    tc4 = new TableCell();
                                    tc4.Wrap = true;
                                    tc4.Width = 77;
                                    tc4.Style.Add("border-right", "#B8D0FF 1px solid");
                                    tr.Cells.Add(tc4);
                                    t.Rows.Add(tr);
                                }
                            }
                            section = dr["section"].ToString();
                            // section Header
                            tr = new TableRow();
                            tc2 = new TableCell();
                            tc2.Wrap = true;
                            display = objMultilingual.GetText("Section") + " :";
                            if (ds.Tables[0].Rows[i]["section"].ToString() == "Others")
                            {
                                display += objMultilingual.GetText(section);
                            }
                            else
                            {
                                display = (section.Length > 20) ? display + HttpUtility.HtmlEncode(section.Substring(0, 20)).Replace(" ", "&nbsp;") : display + HttpUtility.HtmlEncode(section).Replace(" ", "&nbsp;");
                            }

                            tc2.Text = display;
                            tc2.ColumnSpan = 2;
                            tc2.BackColor = ColorTranslator.FromHtml("#EEF7FF");
                            tc2.Font.Bold = true;
                            tc2.ForeColor = System.Drawing.Color.MidnightBlue;
                            tc2.Style.Add("border-top", "#B8D0FF 1px solid");
                            tc2.Style.Add("border-bottom", "#B8D0FF 1px solid");
                            tr.Cells.Add(tc2);
                            tc3 = new TableCell();
                            tc3.Wrap = true;

                            // This pass sums as Double; formatting and caps match the first pass.
                            Double charge2 = 0;
                            for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                            {
                                DataRow dr3 = ds.Tables[0].Rows[j];
                                if (dr3["section"] != null && dr3["section"].ToString().Equals(section) && dr3["charge"] != null)
                                {
                                    Double charge1 = 0;
                                    Double.TryParse(dr3["charge"].ToString(), out charge1);
                                    charge2 += charge1;
                                }
                            }

                            String strChargeDisplay = String.Format("{0:F" + decimalCfg.ToString() + "}", charge2);
                            string[] chargeDisplay = strChargeDisplay.Split(strDecimalSeparator.ToCharArray());
                            if (chargeDisplay[0].Length > 10)
                            {
                                tc3.Text = "9999999999";
                                if (decimalCfg != 0)
                                {
                                    tc3.Text += strDecimalSeparator;
                                    tc3.Text = tc3.Text.PadRight(11 + decimalCfg, '9') + " " + currency;
                                }
                                else
                                    tc3.Text += " " + currency;
                            }
                            else
                            {
                                tc3.Text = strChargeDisplay + " " + currency;
                            }
                            tc3.ColumnSpan = 2;
                            tc3.BackColor = ColorTranslator.FromHtml("#EEF7FF");
                            tc3.HorizontalAlign = HorizontalAlign.Right;
                            tc3.Style.Add("border-top", "#B8D0FF 1px solid");
                            tc3.Style.Add("border-bottom", "#B8D0FF 1px solid");
                            tc3.Font.Bold = true;
                            tc3.ForeColor = System.Drawing.Color.MidnightBlue;
                            tr.Cells.Add(tc3);

                            tc3 = new TableCell();
                            tc3.Wrap = true;
                            tc3.Text = " ";
                            tc3.ColumnSpan = 5;
                            tc3.BackColor = ColorTranslator.FromHtml("#EEF7FF");
                            tc3.Font.Bold = true;
                            tc3.ForeColor = System.Drawing.Color.MidnightBlue;
                            tc3.Style.Add("border-top", "#B8D0FF 1px solid");
                            tc3.Style.Add("border-bottom", "#B8D0FF 1px solid");
                            tr.Cells.Add(tc3);
                            t.Rows.Add(tr);

                            // first row of data
                            tr = new TableRow();
                            tc = new TableCell();
                            tc.Wrap = true;
                            tc.Width = 77;
                            ds2 = dr["ext"] == null ? "" : dr["ext"].ToString();
                            tc.Text = HttpUtility.HtmlEncode((ds2.Length > 8) ? ds2.Substring(0, 8) : ds2);
                            tc2 = new TableCell();
                            tc2.Wrap = true;
                            tc2.Width = 168;
                            if (tc.Text.Substring(0, 1).Equals("*"))
                            {
                                display = "";
                            }
                            else
                            {
                                display = dr["contact_name"] == null ? "" : dr["contact_name"].ToString();
                            }
                            tc2.Text = (display.Length > 12) ? HttpUtility.HtmlEncode(display.Substring(0, 12)).Replace(" ", "&nbsp;") : HttpUtility.HtmlEncode(display).Replace(" ", "&nbsp;");
                            tc3 = new TableCell();
                            tc3.Wrap = true;
                            tc3.Width = 77;
                            charge = 0;
                            temp = dr["charge"] == null ? "0" : dr["charge"].ToString();
                            decimal.TryParse(temp, out charge);
                            ds2 = String.Format("{0:F" + decimalCfg.ToString() + "}", charge);
                            if (decimalCfg == 0)
                            {
                                if (ds2.Length >= 8)
                                {
                                    tc3.Text = "9999999" + currency;
                                }
                                else
                                {
                                    tc3.Text = ds2 + currency;
                                }
                            }
                            else
                            {
                                if (ds2.Length > 8)
                                {
                                    tc3.Text = strDecimalSeparator;
                                    for (int j = 0; j < decimalCfg; j++)
                                    {
                                        tc3.Text += "9";
                                    }
                                    tc3.Text = tc3.Text.PadLeft(8, '9') + currency;
                                }
                                else
                                {
                                    tc3.Text = ds2 + currency;
                                }
                            }
                            tc3.HorizontalAlign = HorizontalAlign.Right;
                            tc3.Style.Add("border-right", "#B8D0FF 1px solid");
                            tr.Cells.Add(tc);
                            tr.Cells.Add(tc2);
                            tr.Cells.Add(tc3);
                            t.Rows.Add(tr);
                            count = 1;
                        }
                    }
                }// end for 1
                if (count != 0)
                {
                    for (; count != 3; count++)
                    {
                        tc4 = new TableCell();
                        tc4.Wrap = true;
                        tc4.Width = 77;
                        tc4.Text = " ";
                        tr.Cells.Add(tc4);

                        tc4 = new TableCell();
                        tc4.Wrap = true;
                        tc4.Width = 168;
                        tr.Cells.Add(tc4);

                        tc4 = new TableCell();
                        tc4.Wrap = true;
                        tc4.Width = 77;
                        tc4.Style.Add("border-right", "#B8D0FF 1px solid");
                        tr.Cells.Add(tc4);
                        t.Rows.Add(tr);
                    }
                }
                // Page_Load and the handlers add this stored Table back to the page, and the
                // export reads its cells.
                SessionData<Table>.SetIntSessionData(Session, SessionData<Table>.TOTAL_CONTROLS_SES, t);
            } // end if bResult
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
        }//end of GenerateTotalReport

        /// <summary>
        /// Sends the file at filepath as a CSV attachment named after the last part of the path,
        /// then ends the response so the page is not rendered after it. The file is deleted
        /// afterwards in every case.
        /// </summary>
        protected void DisplayDownloadDialog(string filepath, string str)
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            try
            {
                System.IO.FileInfo file = new System.IO.FileInfo(filepath);
                Response.Clear();
                Response.ClearHeaders();
                // text/csv together with an attachment disposition makes the browser offer a
                // download under file.Name instead of showing the content.
                Response.ContentType = "text/csv";
                Response.AddHeader("content-disposition", "attachment; filename=" + file.Name);
                // Offset 0 and the length read through FileInfo send the whole file.
                Response.TransmitFile(filepath, 0, file.Length);
                Response.Flush();
                // Under Mono, Response.End can complete the request without stopping the page: the
                // page rendered after the CSV is then not sent.
                Response.SuppressContent = true;
                // On the .NET Framework, Response.End stops the request with a
                // ThreadAbortException, which is caught silently below; the finally block still
                // runs and deletes the file.
                Response.End();
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception exp)
            {
                logger.Error(exp.Source, exp.StackTrace, exp.Message);
                // Reached for other errors, for example a missing file when FileInfo.Length is
                // read; the finally block still removes any file at that path.
                ShowError("Fail to generate csv file.", false);
            }
            finally
            {
                if (System.IO.File.Exists(filepath))
                    System.IO.File.Delete(filepath);
            }
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
        }//end of DisplayDownloadDialog
        
        /// <summary>
        /// Writes each header line through CsvWriter, then an empty header line, then each row
        /// split back on '|' into fields, and returns what Close returns. On any error it logs,
        /// shows a message and returns "".
        /// </summary>
        protected String GenerateCSV(String[] header, String[] strArr, String filename)
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);
            
            String strFileContent = "";

            try
            {
                CsvWriter objCsvWriter = new CsvWriter(filename);

                if (header != null)
                {
                    foreach (string s in header)
                        objCsvWriter.WriteHeader(s);

                    objCsvWriter.WriteHeader("");
                }
                
                foreach (string s in strArr)
                {
                    string[] arr = s.Split('|');
                
                    objCsvWriter.WriteLine(arr);
                }
                
                strFileContent = objCsvWriter.Close();
            }
            catch (Exception exp)
            {
                logger.Error(exp.Source, exp.StackTrace, exp.Message);
                ShowError("Fail to generate csv file.", true);
            }

            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);
            return strFileContent;
        }//end of GenerateCSV

        /// <summary>
        /// Gives GeneralPage this page's app-relative URL.
        /// </summary>
        public override String GetPath()
        {
            return Path;
        }

        /// <summary>
        /// Rebuilds ddl_total_section for the given PBX value. "All" uses the same query as
        /// PopulateData. Any other value selects the distinct sections of calls without error for
        /// that pbx_number, passed as a parameter, and a non-numeric value parses to 0. Returns
        /// true only when the list was rebuilt.
        /// </summary>
        protected Boolean PopulateExtensionList(String pbx)
        {
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            //initialize
            Boolean flag = false;
            bool haveEmptyEntry = false;

            String strDbPath = SessionData<string>.GetSessionData(Session, SessionData<string>.APPLICATION_CONNECTION_STRING_SES, SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);

            // Create Connection object
            SQLiteConnection cn = new SQLiteConnection(strDbPath);

            try
            {
                // Open and Create tables
                cn.SetPassword(WebConst.DB_PWD);
                cn.Open();

                SQLiteCommand cmd;
                // pbx is "All" or a pbx_number taken from the PBX list.
                if (pbx.Equals("All"))
                    cmd = new SQLiteCommand("SELECT DISTINCT section FROM smdr,pbx WHERE smdr.pbx_number=pbx.pbx_number AND pbx.name <> '' AND pbx.name is not null and error=0 order by section", cn);
                else
                {
                    cmd = new SQLiteCommand("SELECT DISTINCT section FROM smdr WHERE pbx_number=@pbx and error=0 order by section", cn);
                    Int32 p = 0;
                    Int32.TryParse(pbx, out p);
                    cmd.Parameters.Add("pbx", DbType.Int32).Value = p;
                }
                SQLiteDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                ddl_total_section.Items.Clear();
                ddl_total_section.Items.Add(new ListItem(objMultilingual.GetText("All"), "All"));
                // DBNull gives "" after ToString, so NULL, empty and single-space sections all go
                // under one "Others" entry added at the end.
                while (reader.HasRows && reader.Read())
                {
                    //empty entries are collected under Others
                    if (reader.GetValue(0).ToString().Equals("") || reader.GetValue(0).ToString().Equals(" "))
                    {
                        haveEmptyEntry = true;
                        continue;
                    }
                    String s = reader.GetValue(0).ToString();
                    ddl_total_section.Items.Add(new ListItem(s, s));
                }
                //set empty entry selectable, label is Others
                if (haveEmptyEntry)
                {
                    ddl_total_section.Items.Add(new ListItem(objMultilingual.GetText("Others"), "Others"));
                }

                flag = true;
            }
            catch (SQLiteException sqE)
            {
                if (sqE.ResultCode == SQLiteErrorCode.Locked || sqE.ResultCode == SQLiteErrorCode.Busy)
                {
                    logger.Error(sqE.Source, sqE.StackTrace, sqE.Message);
                }
                else
                {
                    logger.Error(sqE.Source, sqE.StackTrace, sqE.Message);
                }
            }
            catch (Exception exp)
            {
                logger.Error(exp.Source, exp.StackTrace, exp.Message);
            }
            finally
            {
                if (cn.State != ConnectionState.Closed)
                {
                    try { cn.Close(); }
                    catch (Exception re) { logger.Error(re.Source, re.StackTrace, re.Message); }
                }
            }
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), "return: " + flag.ToString());
            logger.Debug(DEBUGLOG.TOTAL, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);

            return flag;
        }//end of PopulateExtensionList

        /// <summary>
        /// Restores the previous filter from session on the first load: list positions from the
        /// "index|text" strings, and both dates from their FILETIME values. sender and e are passed
        /// on to ddl_total_pbx_SelectedIndexChanged.
        /// </summary>
        protected void SetDropDownListVal(object sender, EventArgs e)
        {
            string pbx = SessionData<String>.GetSessionData(Session, SessionData<String>.TOTAL_PBX_SES, "");
            string section = SessionData<String>.GetSessionData(Session, SessionData<String>.TOTAL_SECTION_SES, "");
            long startdate = SessionData<Int64>.GetSessionData(Session, SessionData<Int64>.TOTAL_START_DATE_SES, -1);
            long enddate = SessionData<Int64>.GetSessionData(Session, SessionData<Int64>.TOTAL_END_DATE_SES, -1);
            int index = 0;

            int ind = 0;
            if (!String.IsNullOrEmpty(pbx))
            {
                // The position is the part before the first '|', so "2|7:Main" gives 2. No '|', or
                // a non-numeric part, gives -1, which leaves no selection.
                index = pbx.IndexOf("|");
                if (index < 0)
                {
                    ind = -1;
                }
                else if (!Int32.TryParse(pbx.Substring(0, index), out ind))
                {
                    ind = -1;
                }
                ddl_total_pbx.SelectedIndex = ind;
                // The section list depends on the PBX, so it is rebuilt for the restored PBX
                // before the stored section position is applied to it.
                ddl_total_pbx_SelectedIndexChanged(sender, e);
            }
            if (!String.IsNullOrEmpty(section))
            {
                index = section.IndexOf("|");
                if (index < 0)
                {
                    ind = -1;
                }
                else if (!Int32.TryParse(section.Substring(0, index), out ind))
                {
                    ind = -1;
                }
                // Positions select by place in the list as rebuilt now, so they point at the saved
                // entry only while the list contents have not changed since the filter was saved.
                ddl_total_section.SelectedIndex = ind;
            }

            ContentPlaceHolder myMasterPageContents = null;
            if (Page.Master.FindControl("content") != null)
                myMasterPageContents = (ContentPlaceHolder)Page.Master.FindControl("content");
            
            // Only positive stored values count, since -1 means no date. The date is formatted
            // with the short date pattern and split on the separator's first character, and part i
            // goes to box i.
            if (startdate > 0)
            {
                chk_tot_startdate.Checked = true;
                tbx_tot_startdate0.Disabled = false;
                tbx_tot_startdate1.Disabled = false;
                tbx_tot_startdate2.Disabled = false;
                string dateFormat = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
                DateTime dt = DateTime.FromFileTimeUtc(startdate);
                string toDate = dt.ToString(dateFormat);
                string dateSeparator = DateTimeFormatInfo.CurrentInfo.DateSeparator;
                char[] convert = dateSeparator.ToCharArray();

                string[] result = toDate.Split(convert[0]);
                for (int i = 0; i < 3; i++)
                {
                    HtmlInputText tbx = (HtmlInputText)myMasterPageContents.FindControl("tbx_tot_startdate" + i);
                    tbx.Value = result[i];
                }
                 
            }
            
            if (enddate > 0)
            {
                chk_tot_enddate.Checked = true;
                tbx_tot_enddate0.Disabled = false;
                tbx_tot_enddate1.Disabled = false;
                tbx_tot_enddate2.Disabled = false;
                string dateFormat = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
                // The stored end is the exclusive next-day bound, so a day is subtracted to show
                // the date that was typed.
                TimeSpan ts = new TimeSpan(1, 0, 0, 0);
                DateTime dt = DateTime.FromFileTimeUtc(enddate);
                string toDate = dt.Subtract(ts).ToString(dateFormat);
                string dateSeparator = DateTimeFormatInfo.CurrentInfo.DateSeparator;
                char[] convert = dateSeparator.ToCharArray();

                string[] result = toDate.Split(convert[0]);
                for (int i = 0; i < 3; i++)
                {
                    HtmlInputText tbx = (HtmlInputText)myMasterPageContents.FindControl("tbx_tot_enddate" + i);
                    tbx.Value = result[i];
                }
                
            }
           
        }//end of SetDropDownListVal

        /// <summary>
        /// Posted input rejected by request validation, such as text containing markup, sends the
        /// browser back to this page with a fresh GET. Response.Redirect resolves the "~/" in Path.
        /// Other errors are not handled here.
        /// </summary>
        protected override void OnError(EventArgs e)
        {
            if (Server.GetLastError().GetBaseException() is HttpRequestValidationException)
            {
                Response.Redirect(Path);
            }
        }//end of OnError

        /// <summary>
        /// Reads Decimal and Currency from the first row of the settings table into the ref
        /// arguments. It returns DBERR.SUCC, or DBERR.FAIL on any error; with no row, both
        /// arguments keep the values passed in. It logs under the FILTER category.
        /// </summary>
        protected int GetApplicationSettings(ref int iDecimal, ref string strCurrency)
        {
            logger.Debug(DEBUGLOG.FILTER, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_START);

            Int32 iResult = (int)DBERR.SUCC;

            String strDbPath = SessionData<String>.GetSessionData(Session, SessionData<String>.APPLICATION_CONNECTION_STRING_SES, SessionData<String>.DEFAULT_APPLICATION_CONNECTION_STRING);

            // Create Connection object
            SQLiteConnection cn = new SQLiteConnection(strDbPath);
            SQLiteCommand com = new SQLiteCommand("SELECT Decimal,Currency FROM settings", cn);

            try
            {
                // Open and Create tables
                cn.SetPassword(WebConst.DB_PWD);
                cn.Open();

                SQLiteDataReader reader = com.ExecuteReader();

                if (reader.HasRows && reader.Read())
                {
                    String tempInt = reader.GetValue(0).ToString();
                    // A Decimal value that is not a whole number gives 0 decimals.
                    iDecimal = int.TryParse(tempInt, out iDecimal) ? iDecimal : 0;
                    strCurrency = reader.GetValue(1).ToString();
                }
                reader.Close();
                com.Dispose();
                cn.Close();
            }
            catch (SQLiteException sqE)
            {
                iResult = (int)DBERR.FAIL;
                if (sqE.ResultCode == SQLiteErrorCode.Locked || sqE.ResultCode == SQLiteErrorCode.Busy)
                {
                    logger.Error(sqE.Source, sqE.StackTrace, sqE.Message);
                }
                else
                {
                    logger.Error(sqE.Source, sqE.StackTrace, sqE.Message);
                }
            }
            catch (Exception exp)
            {
                iResult = (int)DBERR.FAIL;
                logger.Error(exp.Source, exp.StackTrace, exp.Message);
            }
            finally
            {
                // Close is called again in finally so the connection is also released after an
                // error.
                try { cn.Close(); }
                catch (Exception re) { logger.Error(re.Source, re.StackTrace, re.Message); }
            }

            logger.Debug(DEBUGLOG.FILTER, Common.GetLineNumber(), GetFunctionName() + WebConst.LOG_END);

            return iResult;
        }//end of getApplicationSettings
        #endregion
    }
}
