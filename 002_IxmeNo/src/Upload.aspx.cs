/*
 * Runs a popup page that takes a CSV upload and merges it into one of three session tables: time
 * table, charge table or holiday table, chosen by the "mode" query value. On OK, the file is saved
 * under a new GUID name in the session's data folder, read into a DataSet by CSVReader and checked
 * by the matching Is...Valid method. It is then copied cell by cell into the session DataSet,
 * which is stored back only when the whole copy succeeds. Each upload method returns 0 for
 * success, 1 when no usable file was posted and 2 for any read, format or copy failure, and
 * ShowErrorMessage turns that status into a translated alert. Texts come from objMultilingual,
 * which InitializeCulture and OnPreLoad load from the session language before Page_Load translates
 * the controls.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Threading;
using System.Globalization;

namespace IxmeNo
{
    public partial class Upload : System.Web.UI.Page
    {
        /// <summary>
        /// Every method that shows text uses this object. ReloadLanguageXML must load it before
        /// GetText is called, and InitializeCulture does this first in the page cycle.
        /// </summary>
        protected Multilingual objMultilingual = new Multilingual();

        /// <summary>
        /// Loads the language file again and sets the popup title from it. InitializeCulture has
        /// already run ReloadLanguageXML earlier in the same request.
        /// </summary>
        protected override void OnPreLoad(EventArgs e)
        {
            ReloadLanguageXML();
            this.Title = objMultilingual.GetText("Select File");
        }
        
        protected void Page_Load(object sender, EventArgs e)
        {
            // Cleared on every request, so the close-window script written by
            // btn_upload_cancel_Click is sent only in the response to that click.
            Literal1.Text = "";
            if (!Page.IsPostBack)
            {
                // Set the UI language
                SetLanguage(Controls);
                // SetLanguage runs only on the first load and uses each control's current text as
                // the lookup key for its translation.
                Title = objMultilingual.GetText("Select File");

                // reigister the JavaScript event hanlder with the buttons' on the client side.
                btn_upload_cancel.Attributes.Add("onclick", "parent.hidePopWin(false);");

                // Check File Extension
                string strMsg = objMultilingual.GetText("Cannot load a file with incorrect extension.");
                // When the chosen file changes, the client-side checkFileExtension receives the
                // translated wrong-extension message as a single-quoted argument.
                fld_upload.Attributes.Add("onchange", "return checkFileExtension(this,'" + strMsg + "');");
                // Key presses in the file box are cancelled, so a path can only come from the
                // browse dialog.
                fld_upload.Attributes.Add("onkeydown", "javascript:return false;");
                fld_upload.Attributes.Add("onkeypress", "javascript:return false;");
            }
        }

        private void ReloadLanguageXML()
        {
            try
            {
                // The language id comes from session, defaulting to 1 when unset;
                // InitializeCulture reads the same id again.
                int iLanguage = SessionData<int>.GetSessionData(Page.Session, "APPLICATION_LANGUAGE", 1);
                objMultilingual.ReloadXML(iLanguage);
            }
            catch
            {
                // A failure while loading is shown as an alert without a redirect, so the request
                // carries on.
                ShowError("Fail to load language file. Defaults to English.", false);
            }
        }

        public void MessageBox(string message)
        {
            // The message is a lookup key and is translated first. Single quotes are then escaped
            // so the text stays inside the JavaScript string of alert; for example, Can't becomes
            // Can\'t.
            message = objMultilingual.GetText(message);
            message = message.Replace("'", "\\'");
            // Registered with type Main and key "message". ASP.NET registers a startup script only
            // once per type and key, so a second MessageBox in the same request does not replace
            // the first alert.
            this.Page.ClientScript.RegisterStartupScript(typeof(Main), "message", "alert('" + message + "')", true);
        }

        protected void ShowError(string message, bool redirect)
        {
            if (redirect)
            {
                // With redirect set, the response ends here and Default.aspx receives error=True
                // and the untranslated message in its query string.
                Response.Redirect(String.Format("{0}?error=True&message={1}", "~/Default.aspx", message), true);
            }
            else
            {
                MessageBox(message);
            }
        }

        protected void ShowErrorIfPresent()
        {
            // Shows whatever the "error" query value holds, translated by MessageBox.
            string message = Request.QueryString["error"];
            if (!String.IsNullOrEmpty(message))
            {
                MessageBox(message);
            }
        }

        protected int GetDay(string strDay)
        {
            // Returns 0 to 6 for Sunday through Saturday, 7 for "Holiday" and -1 for any other
            // text, matched case-sensitively. UploadTimeTable uses the result as a row index, so
            // "Holiday" writes row 7 of a time-setting table.
            int iDay = -1;
            switch (strDay)
            {
                case "Sunday":
                    iDay = 0;
                    break;
                case "Monday":
                    iDay = 1;
                    break;
                case "Tuesday":
                    iDay = 2;
                    break;
                case "Wednesday":
                    iDay = 3;
                    break;
                case "Thursday":
                    iDay = 4;
                    break;
                case "Friday":
                    iDay = 5;
                    break;
                case "Saturday":
                    iDay = 6;
                    break;
                case "Holiday":
                    iDay = 7;
                    break;
            }

            return iDay;
        }

        protected int UploadTimeTable()
        {
            // 0 means success, 1 means no usable file and 2 means any failure; ShowErrorMessage
            // maps these codes to messages.
            int status = 0;

            try
            {
                if (fld_upload.HasFile)
                {
                    String APPLICATION_DATA_FOLDER = SessionData<String>.GetSessionData(Page.Session, "APPLICATION_DATA_FOLDER", SessionData<String>.DEFAULT_APPLICATION_DATA_FOLDER);
                    String strFileName = fld_upload.FileName;
                    // The new GUID name stops uploads from overwriting one another, and only the
                    // original extension is kept. For example, week.csv is saved as a GUID
                    // followed by .csv in the data folder.
                    String strPath = APPLICATION_DATA_FOLDER + Guid.NewGuid().ToString() + System.IO.Path.GetExtension(strFileName);
                    fld_upload.SaveAs(strPath);

                    CSVReader csvReader = new CSVReader();
                    DataSet dsUpload = csvReader.CSVToDataSet(strPath);
                    // Validation runs before the session DataSet is read, so a rejected file
                    // leaves the time settings untouched.
                    if (!IsTimeTableValid(dsUpload))
                    {
                        status = 2;
                    }
                    else
                    {
                        DataSet dsTimeSetting = SessionData<DataSet>.GetSessionData(Page.Session, "TIME_SETTING_DATASET", SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET);
                        // Each CSV row fills one day row of one time-setting table: the "Table"
                        // column names the table, GetDay picks the row, and columns "0" to "23"
                        // are copied by name. For example, Day "Monday", Table "2" and column "5"
                        // = "P" sets dsTimeSetting.Tables["2"].Rows[1]["5"] to "P".
                        for (int i = 0; i < dsUpload.Tables[0].Rows.Count; i++)
                        {
                            DataRow row = dsUpload.Tables[0].Rows[i];
                            if (row["Day"] != null)
                            {
                                int iDay = GetDay(row["Day"].ToString());
                                for (int j = 0; j < 24; j++)
                                {
                                    try
                                    {
                                        // Hour columns are looked up by the names "0" to "23",
                                        // while IsTimeTableValid checks them by index 1 to 24. A
                                        // CSV whose headers are not these names throws here and
                                        // ends with status 2.
                                        string strTime = row[j.ToString()].ToString();

                                        // A "Table" value with no matching table in dsTimeSetting
                                        // throws here and is caught as status 2.
                                        DataRow timeSettingRow = dsTimeSetting.Tables[row["Table"].ToString()].Rows[iDay];
                                        if (timeSettingRow[j.ToString()] != null)
                                            timeSettingRow[j.ToString()] = strTime;
                                    }
                                    catch (Exception ex)
                                    {
                                        status = 2;
                                        // Returning here skips the SetIntSessionData call below.
                                        return status;
                                    }
                                }
                            }
                        }
                        // Stores the DataSet back under the same session key, reached only after
                        // every row has been copied.
                        SessionData<DataSet>.SetIntSessionData(Page.Session, "TIME_SETTING_DATASET", dsTimeSetting);
                        
                    }
                }
                else if (fld_upload.PostedFile.ContentLength == 0 && System.IO.File.Exists(fld_upload.PostedFile.FileName))
                {
                    // A zero-length post whose file name exists as a path on the server counts as
                    // a failed read (2), not as a missing file.
                    status = 2;
                }
                else
                {                    
                    // Anything else without a file is reported as file not found.
                    status = 1;
                }
            }
            catch (Exception ex)
            {
                // Any exception from saving, reading or validating, such as a DataSet with no
                // tables, ends as status 2.
                status = 2;
            }

            return status;
        }

        protected int UploadChargeTable()
        {
            int status = 0;
            string strFlatCharge = "";
            string strFlatChargeDuration = "";
            string strUnitCharge = "";
            string strUnitChargeDuration = "";

            try
            {
                if (fld_upload.HasFile)
                {
                    String APPLICATION_DATA_FOLDER = SessionData<String>.GetSessionData(Page.Session, "APPLICATION_DATA_FOLDER", SessionData<String>.DEFAULT_APPLICATION_DATA_FOLDER);
                    String strFileName = fld_upload.FileName;
                    String strPath = APPLICATION_DATA_FOLDER + Guid.NewGuid().ToString() + System.IO.Path.GetExtension(strFileName);
                    fld_upload.SaveAs(strPath);

                    CSVReader csvReader = new CSVReader();
                    DataSet dsUpload = csvReader.CSVToDataSet(strPath);
                    // Rejected before the session DataSet is read, so a bad file leaves the charge
                    // tables unchanged.
                    if (!IsChargeTableValid(dsUpload))
                    {
                        status = 2;
                        return status;
                    }

                    // Each table in this DataSet takes its four charge values from CSV columns
                    // prefixed by that table's name.
                    DataSet dsChargeTable = SessionData<DataSet>.GetSessionData(Page.Session, "CHARGE_TABLE_DATASET", SessionData<DataSet>.DEFAULT_CHARGE_TABLE_DATASET);
                    for (int i = 0; i < dsUpload.Tables[0].Rows.Count; i++)
                    {
                        DataRow rowUpload = dsUpload.Tables[0].Rows[i];
                        string strLocationNumber = rowUpload["Location_Number"].ToString();
                        
                        if (strLocationNumber != null)
                        {
                            // For a table named X, the CSV row must supply X_Flat_Charge,
                            // X_Flat_Charge_Duration, X_Unit_Charge and X_Unit_Charge_Duration. A
                            // missing column throws on access and the catch returns 2.
                            for (int j = 0; j < dsChargeTable.Tables.Count; j++)
                            {
                                strFlatCharge = dsChargeTable.Tables[j].TableName + "_Flat_Charge";
                                strFlatChargeDuration = dsChargeTable.Tables[j].TableName + "_Flat_Charge_Duration";
                                strUnitCharge = dsChargeTable.Tables[j].TableName + "_Unit_Charge";
                                strUnitChargeDuration = dsChargeTable.Tables[j].TableName + "_Unit_Charge_Duration";

                                for (int k = 0; k < dsChargeTable.Tables[0].Rows.Count; k++)
                                {
                                    DataRow rowChargeTable = dsChargeTable.Tables[j].Rows[k];
                                    try
                                    {
                                        // Rows match on the exact text of Location_Number, so "5"
                                        // and "05" count as different locations.
                                        if (rowChargeTable["Location_Number"] != null && rowChargeTable["Location_Number"].ToString() == strLocationNumber)
                                        {
                                            if (rowChargeTable["Leading_Number"] == null ||
                                                rowUpload["Leading_Number"] == null ||
                                                rowChargeTable["Flat_Charge"] == null ||
                                                rowUpload[strFlatCharge] == null ||
                                                rowChargeTable["Flat_Charge_Duration"] == null ||
                                                rowUpload[strFlatChargeDuration] == null ||
                                                rowChargeTable["Unit_Charge"] == null ||
                                                rowUpload[strUnitCharge] == null ||
                                                rowChargeTable["Unit_Charge_Duration"] == null ||
                                                rowUpload[strUnitChargeDuration] == null)
                                            {
                                                status = 2;
                                                return status;
                                            }
                                            else
                                            {
                                                // Leading_Number from the CSV row goes into the
                                                // matching row of every table, while the four charge
                                                // values come from that table's own prefixed
                                                // columns. All values are stored as text.
                                                rowChargeTable["Leading_Number"] = rowUpload["Leading_Number"].ToString();
                                                rowChargeTable["Flat_Charge"] = rowUpload[strFlatCharge].ToString();
                                                rowChargeTable["Flat_Charge_Duration"] = rowUpload[strFlatChargeDuration].ToString();
                                                rowChargeTable["Unit_Charge"] = rowUpload[strUnitCharge].ToString();
                                                rowChargeTable["Unit_Charge_Duration"] = rowUpload[strUnitChargeDuration].ToString();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        status = 2;
                                        return status;
                                    }

                                }
                            }                            
                        }
                    }

                    // Reached only after every CSV row has been merged without an exception.
                    SessionData<DataSet>.SetIntSessionData(Page.Session, "CHARGE_TABLE_DATASET", dsChargeTable);
                }
                else if (fld_upload.PostedFile.ContentLength == 0 && System.IO.File.Exists(fld_upload.PostedFile.FileName))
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
                status = 2;
            }

            return status;
        }

        protected int UploadHolidayTable()
        {
            int status = 0;
            try
            {
                if (fld_upload.HasFile)
                {
                    String APPLICATION_DATA_FOLDER = SessionData<String>.GetSessionData(Page.Session, "APPLICATION_DATA_FOLDER", SessionData<String>.DEFAULT_APPLICATION_DATA_FOLDER);
                    String strFileName = fld_upload.FileName;
                    String strPath = APPLICATION_DATA_FOLDER + Guid.NewGuid().ToString() + System.IO.Path.GetExtension(strFileName);
                    fld_upload.SaveAs(strPath);

                    CSVReader csvReader = new CSVReader();
                    DataSet dsUpload = csvReader.CSVToDataSet(strPath);
                    // As with the other tables, a rejected file returns before the session holiday
                    // table is read.
                    if (!IsHolidayTableValid(dsUpload))
                    {
                        status = 2;
                        return status;
                    }
                    DataSet dsHolidayTable = SessionData<DataSet>.GetSessionData(Page.Session, "HOLIDAY_TABLE_DATASET", SessionData<DataSet>.DEFAULT_HOLIDAY_TABLE_DATASET);
                    for (int i = 0; i < dsUpload.Tables[0].Rows.Count; i++)
                    {
                        DataRow rowUpload = dsUpload.Tables[0].Rows[i];
                        // Holiday rows are matched to CSV rows on the text of the "Number" column.
                        string strLocationNumber = rowUpload["Number"].ToString();
                        
                        if (strLocationNumber != null)
                        {
                            for (int j = 0; j < dsHolidayTable.Tables[0].Rows.Count; j++)
                            {
                                try
                                {
                                    // Only the first table of the holiday DataSet is searched for
                                    // matching rows.
                                    DataRow rowHolidayTable = dsHolidayTable.Tables[0].Rows[j];

                                    if (rowHolidayTable["Number"] != null && rowHolidayTable["Number"].ToString() == strLocationNumber)
                                    {
                                        if (rowHolidayTable["Enable"] == null ||
                                            rowUpload["Enable"] != null ||
                                            rowHolidayTable["Start_Day"] == null ||
                                            rowUpload["Start_Day"] != null ||
                                            rowHolidayTable["Start_Month"] == null ||
                                            rowUpload["Start_Month"] != null ||
                                            rowHolidayTable["End_Day"] == null ||
                                            rowUpload["End_Day"] != null ||
                                            rowHolidayTable["End_Month"] == null ||
                                            rowUpload["End_Month"] != null)
                                        {
                                            // Overwrites the stored Enable, start day, start
                                            // month, end day and end month with the CSV row's
                                            // values as text.
                                            rowHolidayTable["Enable"] = rowUpload["Enable"].ToString();
                                            rowHolidayTable["Start_Day"] = rowUpload["Start_Day"].ToString();
                                            rowHolidayTable["Start_Month"] = rowUpload["Start_Month"].ToString();
                                            rowHolidayTable["End_Day"] = rowUpload["End_Day"].ToString();
                                            rowHolidayTable["End_Month"] = rowUpload["End_Month"].ToString();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    status = 2;
                                    return status;
                                }
                            }
                        }
                    }
                    // Stored back under the same session key, reached only when no copy step
                    // threw.
                    SessionData<DataSet>.SetIntSessionData(Page.Session, "HOLIDAY_TABLE_DATASET", dsHolidayTable);
                }
                else if (fld_upload.PostedFile.ContentLength == 0 && System.IO.File.Exists(fld_upload.PostedFile.FileName))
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
                status = 2;
            }

            return status;
        }

        protected void btn_upload_ok_Click(object sender, EventArgs e)
        {
            // The mode query value picks both the upload method and the parent-page refresh call
            // that runs after a success.
            string strMode = Request.QueryString.Get("mode");
            string strJavaScript = "";
            int status = 0;

            // Check File Extension
            string ext = System.IO.Path.GetExtension(fld_upload.FileName);
            // Only a .csv extension, in any letter case, goes further. Anything else returns with
            // no message, including no file chosen, which gives an empty extension.
            if (ext.ToLower() != ".csv")
            {
                return;
            }

            // Any mode other than these three leaves status at 0, so the success script below runs
            // with nothing uploaded.
            if (strMode == "chargetable")
            {
                status = UploadChargeTable();
                strJavaScript = "parent.RefreshChargeTable();";
            }
            else if (strMode == "timetable")
            {
                status = UploadTimeTable();
                // The time-table mode adds no refresh call of its own.
                strJavaScript = "";
            }
            else if(strMode == "holidaytable")
            {
                status = UploadHolidayTable();
                strJavaScript = "parent.RefreshHolidayTable();";
            }
            
            // Return backup status to main page
            if (status == 0)
            {
                // After the mode's refresh call, the parent page sets its save flag, submits its
                // form and closes this popup, in that order.
                strJavaScript += "parent.SetSaveFlag();parent.document.aspnetForm.submit();parent.hidePopWin(false);";
                
                Page.ClientScript.RegisterStartupScript(typeof(Upload), "success", strJavaScript, true);
            }
            else
            {
                // Any nonzero status is shown as an alert and the popup stays open.
                ShowErrorMessage(status);
            }
        }

        private void ShowErrorMessage(int saveStatus)
        {
            // The message texts are lookup keys that MessageBox translates. Status 0 shows
            // nothing, and any code other than 0, 1 and 2 gets the generic failure text.
            switch (saveStatus)
            {
                case 1:
                    MessageBox("The specified file was not found.");
                    break;
                case 2:
                    MessageBox("Failed to load CSV file. The CSV format might be incorrect.");
                    break;
                case 0:
                    break;
                default:
                    MessageBox("Fail to upload.");
                    break;
            }
        }

        protected void btn_upload_cancel_Click(object sender, EventArgs e)
        {
            // The script is written as raw markup into Literal1 and runs when the response loads;
            // Page_Load clears it on the next request.
            string strJavaScript = "<script language='javascript'>";
            strJavaScript += "window.close();";
            strJavaScript += "</script>";

            Literal1.Text = strJavaScript;
            Literal1.Text = strJavaScript.ToString();
        }

        /// <summary>
        /// Returns false at the first bad cell, and a file with no data rows passes. A DataSet
        /// without tables throws, and the caller's catch turns that into status 2.
        /// </summary>
        protected bool IsTimeTableValid(DataSet ds)
        {
            // Do table column count check
            if (ds.Tables[0].Columns.Count != 26)
            {
                return false;
            }

            // The 26 columns are laid out as index 0 for the day name, 1 to 24 for the hourly
            // codes and 25 for the table number, which UploadTimeTable uses as a table name.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // The table number must be exactly one of the strings "1" to "4", so " 1" or "01"
                // fail.
                if (ds.Tables[0].Rows[i][25].ToString() != "1" &&
                    ds.Tables[0].Rows[i][25].ToString() != "2" &&
                    ds.Tables[0].Rows[i][25].ToString() != "3" &&
                    ds.Tables[0].Rows[i][25].ToString() != "4")
                {
                    return false;
                }

                // Do data check
                if (GetDay(ds.Tables[0].Rows[i][0].ToString()) == -1)
                {
                    return false;
                }

                // Every hourly cell must be exactly O, P or E in upper case; a lower-case or empty
                // cell fails.
                for (int j = 1; j < 25; j++)
                {
                    if (ds.Tables[0].Rows[i][j].ToString() != "O" &&
                        ds.Tables[0].Rows[i][j].ToString() != "P" &&
                        ds.Tables[0].Rows[i][j].ToString() != "E")
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Requires 50 columns: column 0 is an integer from 0 to 99, column 1 holds leading digits,
        /// and from index 2 the columns alternate between a decimal of up to 8 characters at even
        /// indexes and digits of up to 4 characters at odd indexes. For example, "12", "0#",
        /// "0.25", "180" passes the first four columns.
        /// </summary>
        protected bool IsChargeTableValid(DataSet ds)
        {
            // Do table column count check
            if (ds.Tables[0].Columns.Count != 50)
            {
                return false;
            }

            int number = 0;
            bool flag = false;

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                {

                    switch (j)
                    {
                        case 0:
                            // int.TryParse also accepts surrounding spaces and a sign, so " 7"
                            // passes as 7 and "-0" as 0.
                            flag = int.TryParse(ds.Tables[0].Rows[i][j].ToString(), out number);
                            if (!flag || (number > 99 || number < 0))
                                return false;
                            break;

                        case 1:
                            if (!IsLeadingDigits(ds.Tables[0].Rows[i][j].ToString()))
                                return false;
                            break;
                    }

                    if (j >= 2)
                    {
                        if (j % 2 == 0)
                        {
                            // An empty even-indexed cell fails because Double.TryParse rejects it.
                            // The accepted decimal separator follows the thread culture set in
                            // InitializeCulture.
                            if (ds.Tables[0].Rows[i][j].ToString().Length > 8 || !IsDecimal(ds.Tables[0].Rows[i][j].ToString()))
                                return false;
                        }
                        else
                        {
                            // An empty odd-indexed cell passes, because IsDigit returns true for
                            // an empty string.
                            if (ds.Tables[0].Rows[i][j].ToString().Length > 4 || !IsDigit(ds.Tables[0].Rows[i][j].ToString()))
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks only the column count and that the second column is exactly "1" or "0". The day
        /// and month columns are not range-checked here.
        /// </summary>
        protected bool IsHolidayTableValid(DataSet ds)
        {
            // Do table column count check
            if (ds.Tables[0].Columns.Count != 6)
            {
                return false;
            }

            // Do data check
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                if (!ds.Tables[0].Rows[i][1].ToString().Equals("1") &&
                    !ds.Tables[0].Rows[i][1].ToString().Equals("0"))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Char.IsNumber accepts any Unicode numeric character, such as superscripts or digits of
        /// other scripts, not only 0 to 9. An empty string returns true.
        /// </summary>
        protected bool IsDigit(string str)
        {
            foreach (char chr in str)
            {
                if (!Char.IsNumber(chr))
                {
                    return false;
                }
            }

            return true;
        }

        protected bool IsDecimal(string str)
        {
            double number;
            // Parsing uses the current thread culture, so "0,5" or "0.5" may be read differently
            // depending on the session language.
            bool bIsDecimal = Double.TryParse(str, out number);
            if (!bIsDecimal)
                return false;
            return true;
        }

        /// <summary>
        /// Allows numeric characters plus '*' and '#', and returns true for an empty string.
        /// </summary>
        protected bool IsLeadingDigits(string str)
        {
            foreach (char chr in str)
            {
                if (!Char.IsNumber(chr) && !chr.Equals('*') && !chr.Equals('#'))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// ASP.NET calls this before the page's controls are initialised, which is why the language
        /// file is loaded here before the culture name is read from it.
        /// </summary>
        protected override void InitializeCulture()
        {
            ReloadLanguageXML();
            int language = SessionData<int>.GetSessionData(Page.Session, "APPLICATION_LANGUAGE", 1);
            // Language id 10 leaves both thread cultures unchanged.
            if (language != 10)
            {
                string strCultureName = objMultilingual.GetCultureInfo();
                CultureInfo cultureInfo = new CultureInfo(strCultureName, true);

                if (strCultureName != null && strCultureName != "")
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
                    // CreateSpecificCulture turns a neutral name such as "de" into a specific one
                    // such as "de-DE" for formatting and parsing, while the UI culture keeps the
                    // name as given.
                    System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(cultureInfo.Name);
                }
            }
        }

        /// <summary>
        /// Walks the control tree recursively and replaces each text with its translation, using
        /// the current text as the key. Types are matched by exact full type name, so subclasses of
        /// these controls are not translated.
        /// </summary>
        protected void SetLanguage(ControlCollection ctrl)
        {
            foreach (Control c in ctrl)
            {
                // Label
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
                    LinkButton l = (LinkButton)c;
                    l.Text = objMultilingual.GetText(l.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.HyperLink")
                {
                    HyperLink l = (HyperLink)c;
                    l.Text = objMultilingual.GetText(l.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.GridView")
                {
                    GridView g = (GridView)c;
                    for (int i = 0; i < g.Columns.Count; i++)
                    {
                        // Only GridView column header texts are translated here; cell contents are
                        // left as they are.
                        g.Columns[i].HeaderText = objMultilingual.GetText(g.Columns[i].HeaderText);
                    }
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.FileUpload")
                {
                    FileUpload f = (FileUpload)c;
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.CheckBox")
                {
                    CheckBox c1 = (CheckBox)c;
                    c1.Text = objMultilingual.GetText(c1.Text);
                }

                if (c.HasControls())
                {
                    // Recursion reaches controls nested inside panels, forms and other containers.
                    SetLanguage(c.Controls);
                }
            }
        }
    }
}
