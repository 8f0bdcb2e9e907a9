/*
 * Lets an operator attach one CSV contact list to each PBX and remove it again, using nine fixed
 * sets of row controls whose numeric suffix is used both to find a row's controls and as the PBX
 * number sent to the database. On the first request the page translates its texts and fills the
 * rows from a query over the pbx and contacts tables. Each row then shows either an upload field
 * or the stored file name with a delete button. An upload runs GetContactListDataset, which saves,
 * parses and validates the file, then checks the size limit from GetMaxContactList, then runs
 * SaveContactListToDatabase, which inserts every row and records the file name in one transaction.
 * A delete removes the rows and the name in one transaction and then deletes the saved file. Each
 * step returns a numeric status that ShowErrorMessage turns into a message box.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Text;
using System.IO;
using IxmeNo;
using System.Diagnostics;
using System.Web.Configuration;

namespace IxmeNo
{
    public partial class UploadContactList : GeneralPage
    {
        /// <summary>
        /// Target of the redirect in OnError, so a rejected request lands back on a fresh copy of
        /// this page.
        /// </summary>
        public const String Path = "~/module/ContactList/UploadContactList.aspx";

        /// <summary>
        /// One object shared by every request in the process; SaveContactListToDatabase and
        /// DeleteContactListFromDatabase both hold it, while the read queries in
        /// CheckContactListFilename and GetDatasetFromDatabase run without it.
        /// </summary>
        private static object databaseLock = new object();

        protected override void OnPreLoad(EventArgs e)
        {
            // Records this page's type in the base class member before Page_Load runs.
            PageSelected = typeof(UploadContactList);
        }

        /// <summary>
        /// Loading event
        /// Display all PBX in the database
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 34", "Page_Load: Start");

            // Only the first request builds the table. On postbacks, the texts and visibility set
            // here and by the click handlers are carried in view state. Translating again would
            // pass already translated texts back to GetText as keys.
            if (!Page.IsPostBack)
            {
                ContentPlaceHolder cp;

                // Without a "content" placeholder on the master page, the method returns early,
                // leaving the page untranslated and the rows unfilled.
                if (Page.Master.FindControl("content") != null)
                {
                    cp = (ContentPlaceHolder)Page.Master.FindControl("content");
                }
                else
                {
                    logger.Debug(DEBUGLOG.UPLOAD, "Ln 45", "Master page null");
                    return;
                }

                SetLanguage(cp.Controls);   // Set the label to selected language
                // The query result decides for each row whether it offers an upload or a delete;
                // an empty result leaves every row as declared in the markup.
                DataSet ds = GetDatasetFromDatabase();   // Get PBX in the system      
                DisplayTable(ds);   // Display the list of upload / delete
            }
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 54", "Page_Load: End");
        }

        #region Button Event
        /// <summary>
        /// Upload contact list button event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btn_contactlist_okClick(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 66", "btn_contactlist_okClick: Start");
            Button btn = (Button)sender;

            // Takes the last character of the clicked button's ID, e.g. "btn_contactlist_ok3"
            // gives "3". The value finds the row's other controls and is also the PBX number saved
            // with the contacts, so the scheme relies on single-digit suffixes.
            String strPBX = btn.ID.Substring(btn.ID.Length - 1);
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 69", "PBX selected: " + strPBX);
            DataSet ds = null;
            String strFilename = "";
            // ds and strFilename are filled by reference; ds stays null on an extension failure,
            // so it is read only once getStatus is 0.
            int getStatus = GetContactListDataset(strPBX, ref ds, ref strFilename);
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 111", "getStatus: " + getStatus.ToString());

            if (getStatus == 0)  // Contact file is valid.
            {
                // The limit is read fresh from the settings file on every upload.
                int iMaxContact = GetMaxContactList();
                // A list of exactly the limit is accepted: with the default of 2000, a file with
                // 2000 rows passes and one with 2001 is refused before anything is written.
                if (ds.Tables[0].Rows.Count > iMaxContact)
                {
                    logger.Debug(DEBUGLOG.UPLOAD, "Ln 81", "contact list exceeded maximum");
                    logger.Debug(DEBUGLOG.UPLOAD, "Ln 82", "btn_contactlist_okClick: End");

                    String script = objMultilingual.GetText("The number of contacts exceeded the maximum of ") + iMaxContact.ToString();
                    MessageBox(script);
                    return;
                }

                int saveStatus = SaveContactListToDatabase(ds, strPBX, strFilename);
                // On success the row switches to the same look DisplayTable gives a PBX whose
                // action is Delete: the delete button and file name are shown, and the upload
                // button and file field are hidden.
                if (saveStatus == 0)    // Upload is successful                                    
                {
                    Button btnDelete = (Button)pnl_contactlist.FindControl("btn_contactlist_delete" + strPBX);
                    btnDelete.Visible = true;

                    btn.Visible = false;

                    Label lblFilePath = (Label)pnl_contactlist.FindControl("lbl_contactlist_path" + strPBX);
                    lblFilePath.Visible = true;
                    lblFilePath.Text = strFilename;

                    FileUpload fu = (FileUpload)pnl_contactlist.FindControl("fld_contactlist" + strPBX);
                    fu.Visible = false;
                }

                // Called on success and on failure alike, so a successful save also produces a
                // message box.
                ShowErrorMessage(saveStatus);
            }
            else
            {
                ShowErrorMessage(getStatus);
            }

            logger.Debug(DEBUGLOG.UPLOAD, "Ln 114", "btn_contactlist_okClick: End");
        }

        /// <summary>
        /// Delete contact list button event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btn_contactlist_deleteClick(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 123", "btn_contactlist_deleteClick: Start");
            Button btn = (Button)sender;

            String strPBX = btn.ID.Substring(btn.ID.Length - 1);
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 123", "PBX Selected: " + strPBX);
            int deleteStatus = DeleteContactListFromDatabase(strPBX);
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 123", "deleteStatus: " + deleteStatus.ToString());

            // Only this status changes the row; on a failed delete, the delete button and stored
            // file name stay shown.
            if (deleteStatus == 7)  // Deletion Successful.
            {
                Button btnUpload = (Button)pnl_contactlist.FindControl("btn_contactlist_ok" + strPBX);
                btnUpload.Visible = true;
                // The upload button comes back disabled; the onchange script set below enables it
                // once the user picks a file.
                btnUpload.Enabled = false;

                btn.Visible = false;

                // Delete file
                String appDataFolder = SessionData<String>.GetSessionData(
                    Page.Session, "APPLICATION_DATA_FOLDER",
                    SessionData<String>.DEFAULT_APPLICATION_DATA_FOLDER);
                Label lblFilePath = (Label)pnl_contactlist.FindControl("lbl_contactlist_path" + strPBX);
                // The file is removed only after the database delete has committed. The label text
                // is appended directly to the folder string with no separator added.
                if (File.Exists(appDataFolder + lblFilePath.Text))
                    File.Delete(appDataFolder + lblFilePath.Text);

                lblFilePath.Visible = false;

                FileUpload fu = (FileUpload)pnl_contactlist.FindControl("fld_contactlist" + strPBX);
                fu.Visible = true;
                String script = objMultilingual.GetText("Cannot load a file with incorrect extension.");
                // DisplayTable passes the button's client ID to checkFileExtension as a third
                // argument. This handler instead enables the button itself, then calls
                // checkFileExtension with two arguments.
                fu.Attributes["onchange"] = "window.document.getElementById('" + btnUpload.ClientID + "').disabled = false;"
                                        + "checkFileExtension(this,'" + script + "');";
            }

            ShowErrorMessage(deleteStatus);
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 146", "btn_contactlist_deleteClick: End");
        }
        #endregion

        #region Function
        /// <summary>
        /// Save contact list into database
        /// </summary>
        /// <param name="dataset">Contact list data</param>
        /// <param name="strPBX">PBX number</param>
        /// <param name="strFilename">Contact list filename</param>
        /// <returns></returns>
        private int SaveContactListToDatabase(DataSet dataset, String strPBX, String strFilename)
        {        
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 162", "SaveContactListToDatabase: Start");
            // 0 is returned when every insert and the final update commit; the catch blocks below
            // replace it with 5, 4 or 6.
            int status = 0;
            // The lock is static, so saves of all requests run one at a time; other writers (the
            // service) are told apart by the Busy and Locked handling below.
            lock (databaseLock)
            {
                String str = SessionData<String>.GetSessionData(Page.Session, "APPLICATION_CONNECTION_STRING",
                    SessionData<String>.DEFAULT_APPLICATION_CONNECTION_STRING);
                SQLiteConnection sqlconnect = new System.Data.SQLite.SQLiteConnection(str);
                StringBuilder strBld = new StringBuilder();

                int count = 0;
                int strLength = 0;
                String strVal = "";

                try
                {
                    // The password is set before Open, so the connection opens the database with
                    // that key.
                    sqlconnect.SetPassword(WebConst.DB_PWD);
                    sqlconnect.Open();
                    SQLiteCommand command = new SQLiteCommand();
                    // All inserts and the final update run on this connection inside one
                    // transaction. If anything throws before Commit, nothing is committed, and the
                    // partly inserted rows are dropped when finally closes the connection.
                    SQLiteTransaction myTrans = sqlconnect.BeginTransaction(IsolationLevel.Serializable);

                    int contactVer = 1;

                    // The column count picks the layout. 23 or 24 columns use CONTACTLIST and 25
                    // or more use CONTACTLISTV2, the same test that IsContactListValid applies.
                    if (dataset.Tables[0].Columns.Count >= 25)
                    {
                        contactVer = 2;   
                    }

                    // Maps each value's position in the INSERT to the DataTable column that value
                    // is read from.
                    List<int> eEnumColumn = EnumToList(contactVer);

                    foreach (DataRow dr in dataset.Tables[0].Rows)
                    {
                        // Counter, builder and parameters are reset for each row because one
                        // command object serves all rows.
                        count = 0;
                        strBld.Length = 0;
                        command.Parameters.Clear();
                        strBld.Append("INSERT INTO contacts (ext_flag, contact_name, last_name, first_name, " +
                                    "contact_type, door_no, sensor_no, phone_office, phone_mobile, phone_home, email, company_name, department, section, address, " +
                                    "postcode, fax, image_url, ring_url, st_url, nd_url, th_url, memo, pbx_id)" +
                                    " VALUES (");

                        int colCount = dataset.Tables[0].Columns.Count;
                        // The loop variable item is not read. The loop only advances count, the
                        // values come from dr through eEnumColumn, and reading stops past
                        // EILLEGAL_END even when the row has more columns.
                        foreach (var item in dr.ItemArray)
                        {
                            if (count > (int)CONTACTLISTV2.EILLEGAL_END)
                                break;

                            Object val = dr[eEnumColumn[count]];
                            // Positions from the list entry at EPHONE_OFFICE up to the one at
                            // EPHONE_HOME are treated as phone fields and go through ValidatePhone
                            // instead of the per-field truncation. These bounds are indexed with
                            // CONTACTLIST members even when the list comes from CONTACTLISTV2.
                            if (count >= eEnumColumn[(int)CONTACTLIST.EPHONE_OFFICE] &&
                                count <= eEnumColumn[(int)CONTACTLIST.EPHONE_HOME])
                            {
                               strBld.Append("@p" + count + ", ");
                               // Parameter names follow the position, @p0, @p1 and so on, so the
                               // placeholder text and the bound values stay in step.
                               command.Parameters.AddWithValue("@p" + count, ValidatePhone(val.ToString())); // Validate the phone number
                            }
                            else
                            {
                                if (count > (int)CONTACTLISTV2.EILLEGAL_END)
                                    break;

                                switch (count)
                                {
                                    // The cut is at 32 UTF-8 bytes, not 32 characters: a name of
                                    // 40 bytes keeps its first 32 bytes, which are then decoded
                                    // back into a string.
                                    case (int)CONTACTLIST.ECONTACT_NAME:
                                        // Truncate contact names longer than 32 bytes
                                        strLength = System.Text.Encoding.UTF8.GetByteCount(val.ToString());
                                        if (strLength > 32)
                                        {
                                            byte[] tempBuffer = System.Text.Encoding.UTF8.GetBytes(val.ToString());
                                            byte[] buffer = new byte[32];
                                            for (int i = 0; i < 32; i++)
                                            {
                                                buffer[i] = tempBuffer[i];
                                            }
                                            strVal = System.Text.Encoding.UTF8.GetString(buffer);
                                        }
                                        else
                                        {
                                            strVal = val.ToString();
                                        }
                                        break;

                                    case (int)CONTACTLIST.ECONTACT_TYPE:
                                    case (int)CONTACTLIST.EDOOR_NO:
                                        // Truncate contact types and door numbers longer than 20 bytes
                                        strLength = System.Text.Encoding.UTF8.GetByteCount(val.ToString());
                                        if (strLength > 20)
                                        {
                                            byte[] tempBuffer = System.Text.Encoding.UTF8.GetBytes(val.ToString());
                                            byte[] buffer = new byte[20];
                                            for (int i = 0; i < 20; i++)
                                            {
                                                buffer[i] = tempBuffer[i];
                                            }
                                            strVal = System.Text.Encoding.UTF8.GetString(buffer);
                                        }
                                        else
                                        {
                                            strVal = val.ToString();
                                        }
                                        break;

                                    case (int)CONTACTLISTV2.EPHONE_OFFICE_INTERNAL:
                                    case (int)CONTACTLISTV2.EPHONE_MOBILE_INTERNAL:
                                    case (int)CONTACTLISTV2.EPHONE_HOME_INTERNAL:
                                        strVal = val.ToString();
                                        // Truncate Phone office internal/phone mobile internal/phone home internal number longer than 64 bytes
                                        if (strVal.Length > (int)CONTACTLISTV2.PHONE_INTERNAL_MAXLENGTH)
                                            strVal = strVal.Substring(0, (int)CONTACTLISTV2.PHONE_INTERNAL_MAXLENGTH);
                                        break;

                                    // IsContactListValid lets a memo through at up to 256
                                    // characters, so a memo that passed validation can still be
                                    // shortened here.
                                    case (int)CONTACTLIST.EMEMO:
                                        // Truncate memo longer than 64 bytes
                                        strLength = System.Text.Encoding.UTF8.GetByteCount(val.ToString());
                                        if (strLength > 64)
                                        {
                                            byte[] tempBuffer = System.Text.Encoding.UTF8.GetBytes(val.ToString());
                                            byte[] buffer = new byte[64];
                                            for (int i = 0; i < 64; i++)
                                            {
                                                buffer[i] = tempBuffer[i];
                                            }
                                            strVal = System.Text.Encoding.UTF8.GetString(buffer);
                                        }
                                        else
                                        {
                                            strVal = val.ToString();
                                        }
                                        break;

                                    // Other fields, such as company, address and URLs, are stored
                                    // as read; their lengths were checked only by
                                    // IsContactListValid.
                                    default:
                                        strVal = val.ToString();
                                        break;                                        
                                }

                                strBld.Append("@p" + count + ", ");
                                command.Parameters.AddWithValue("@p" + count, strVal);
                            }
                            count++;
                        }
                        // The final value is the PBX number, bound to pbx_id after all file
                        // columns.
                        strBld.Append("@pbx)");
                        command.Parameters.AddWithValue("@pbx", strPBX);

                        command.CommandText = strBld.ToString();
                        command.Connection = sqlconnect;
                        command.ExecuteNonQuery();
                        // The same command object is used for the next row, because its text,
                        // connection and parameters are set again each time.
                    }

                    strBld.Length = 0;
                    command.Parameters.Clear();
                    // Records the stored file name for this PBX. GetDatasetFromDatabase later
                    // shows this name, and CheckContactListFilename checks new names against it.
                    strBld.Append("UPDATE pbx SET contact_list=@filename WHERE pbx_number = @pbx");
                    command.Parameters.AddWithValue("@filename", strFilename);
                    command.Parameters.Add("@pbx", DbType.Int32).Value = strPBX;
                    command.CommandText = strBld.ToString();
                    command.Connection = sqlconnect;
                    command.ExecuteNonQuery();
                    command.Dispose();

                    myTrans.Commit();
                }
                catch (SQLiteException ex)
                {
                    logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    // Busy or Locked means another connection held the database; this is reported
                    // as 5 so that the user is told to retry later rather than to check the
                    // database.
                    if (ex.ResultCode == SQLiteErrorCode.Busy || ex.ResultCode == SQLiteErrorCode.Locked)
                    {
                        status = 5; // Database is busy
                    }
                    else
                    {
                        status = 4; // Database error
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    status = 6; // Undefined error
                }
                finally
                {
                    try
                    {
                        // Close has its own guard, so a failure here is only logged and cannot
                        // replace the status already chosen.
                        sqlconnect.Close();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
            }

            logger.Debug(DEBUGLOG.UPLOAD, "Ln 343", "status: " + status.ToString());
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 344", "SaveContactListToDatabase: Start");
            return status;
        }

        /// <summary>
        /// Remove contact list from database
        /// </summary>
        /// <param name="strPbx">PBX number</param>
        /// <returns></returns>
        private int DeleteContactListFromDatabase(String strPbx)
        {
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 359", "DeleteContactListFromDatabase: Start");
            // Starts at 7, the value btn_contactlist_deleteClick treats as success; only the catch
            // blocks change it.
            int status = 7;
            lock (databaseLock)
            {
                String str = SessionData<String>.GetSessionData(Page.Session, "APPLICATION_CONNECTION_STRING",
                    SessionData<String>.DEFAULT_APPLICATION_CONNECTION_STRING);
                SQLiteConnection sqlconnect = new System.Data.SQLite.SQLiteConnection(str);
                StringBuilder strBld = new StringBuilder();

                try
                {
                    sqlconnect.SetPassword(WebConst.DB_PWD);
                    sqlconnect.Open();
                    SQLiteTransaction myTrans = sqlconnect.BeginTransaction(IsolationLevel.Serializable);
                    // The delete and the clearing of the file name below are committed together or
                    // not at all.
                    SQLiteCommand command = new SQLiteCommand("DELETE FROM contacts WHERE pbx_id = @id", sqlconnect, myTrans);
                    command.Parameters.Add("@id", DbType.Int32).Value = strPbx;
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                    command.CommandText = "UPDATE PBX SET contact_list = '' WHERE pbx_number = @id";
                    command.Parameters.Add("@id", DbType.Int32).Value = strPbx;
                    command.ExecuteNonQuery();

                    command.Dispose();
                    // A failure before this line leaves both the contacts and the stored name as
                    // they were.
                    myTrans.Commit();
                }
                catch (SQLiteException ex)
                {
                    logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    if (ex.ResultCode == SQLiteErrorCode.Busy || ex.ResultCode == SQLiteErrorCode.Locked)
                    {
                        status = 5; // Database is busy
                    }
                    else
                    {
                        status = 4; // Database error
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    status = 6; // Undefined error
                }
                finally
                {
                    try
                    {
                        sqlconnect.Close();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
            }
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 425", "status: " + status.ToString());
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 426", "DeleteContactListFromDatabase: End");
            return status;
        }                          

        /// <summary>
        /// Show error message box
        /// </summary>
        /// <param name="saveStatus"></param>
        private void ShowErrorMessage(int saveStatus)
        {
            // Maps the numeric status from the upload, save and delete paths to a fixed message;
            // any code not listed falls back to the invalid-CSV text.
            switch (saveStatus)
            {
                case (int)UPLOADERROR.NO_ERROR:
                    MessageBox("Contact list successfully loaded.");
                    break;
                case (int)UPLOADERROR.NO_FILE:
                    MessageBox("The specified file was not found.");
                    break;
                case (int)UPLOADERROR.INVALID_CSV:
                    MessageBox("CSV file loading failed. The CSV might be incorrect.");
                    break;
                case (int)UPLOADERROR.UNSUPPORTED_TYPE:
                    MessageBox("Cannot load a file with incorrect extension.");
                    break;
                case (int)UPLOADERROR.DB_ERROR:
                    MessageBox("Please check database.");
                    break;
                case (int)UPLOADERROR.DB_BUSY:
                    MessageBox("Server is busy, please try again later.");
                    break;
                case (int)UPLOADERROR.UNDEFINED:
                    MessageBox("Contact list failed to load.");
                    break;
                case (int)UPLOADERROR.CONTACT_DELETE_SUCCESSFUL:
                    MessageBox("Contact list successfully deleted.");
                    break;
                default:
                    MessageBox("CSV file loading failed. The CSV might be incorrect.");
                    break;
            }
        }
        
        /// <summary>
        /// Reads the maximum number of contacts from the contact section's Limit key. When the
        /// settings file is absent, it creates the file with a full set of default entries and
        /// returns the default.
        /// </summary>
        protected int GetMaxContactList()
        {
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 474", "GetMaxContactList: Start");

            // 2000 is kept when the settings file is missing, a read fails or Limit is blank or
            // not a number.
            int iMaxContact = 2000;

            try
            {
                if (File.Exists(WebConst.SETTINGS_INI))
                {
                    IniFile ini = new IniFile(WebConst.SETTINGS_INI);
                    // TryParse sets its out value to 0 when it fails, so the default is put back:
                    // Limit = "abc" gives 2000. A value that parses as 0 is kept, and then every
                    // non-empty list is refused.
                    if (!Int32.TryParse(ini.IniReadValue("contact", "Limit"), out iMaxContact))
                        iMaxContact = 2000;
                }
                else
                {
                    //create file.
                    File.Create(WebConst.SETTINGS_INI).Close();

                    IniFile ini = new IniFile(WebConst.SETTINGS_INI);
                    ini.IniWriteValue("errorlog", "Capacity", "10");
                    ini.IniWriteValue("errorlog", "Filecount", "5");
                    ini.IniWriteValue("debuglog", "Valid", "1");
                    ini.IniWriteValue("debuglog", "Capacity", "10");
                    ini.IniWriteValue("debuglog", "Filecount", "5");
                    ini.IniWriteValue("Client", "Regist", "10");
                    ini.IniWriteValue("Client", "Connect", "10");
                    ini.IniWriteValue("browser", "Session Timeout", "600");
                    ini.IniWriteValue("browser", "Login Retry", "3");
                    ini.IniWriteValue("browser", "Login Interval", "10");
                    ini.IniWriteValue("contact", "Limit", "2000");
                    ini.IniWriteValue("SMDR", "regist", "100000");
                    ini.IniWriteValue("LAN connect", "connect", "8");
                    ini.IniWriteValue("LAN connect", "retry", "3");
                    ini.IniWriteValue("LAN connect", "interval", "10");
                    ini.IniWriteValue("LAN connect", "wait", "10");
                    ini.IniWriteValue("RS232C connect", "connect", "1");
                    ini.IniWriteValue("RS232C connect", "retry", "3");
                    ini.IniWriteValue("RS232C connect", "interval", "10");
                    ini.IniWriteValue("WakeUp", "char", "timed reminder/no answer");
                    ini.IniWriteValue("WakeUp", "popup", "10");
                    ini.IniWriteValue("SoundSetting", "MaxValue", "999");
                    ini.IniWriteValue("WEBserver", "retry", "5");
                    ini.IniWriteValue("WEBserver", "interval", "30");
                    ini.IniWriteValue("WEBserver", "waittime", "20");
                    ini.IniWriteValue("Duplicate SMDR", "records", "150");
                    ini.IniWriteValue("CAS_WinService", "interval", "30");
                    ini.IniWriteValue("CAS_WinService", "retry", "5");
                    ini.IniWriteValue("CAS_WinService", "waittime", "20");


                }
            }
            catch (Exception ex)
            {
                // After an error, iMaxContact keeps its current value, which is 2000 unless a
                // parsed Limit was already stored in it.
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
            }

            logger.Debug(DEBUGLOG.UPLOAD, "Ln 520", "iMaxContact: " + iMaxContact.ToString());
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 521", "GetMaxContactList: End");
            return iMaxContact;
        }

        /// <summary>
        /// Converts a contact list file into a dataset
        /// </summary>
        /// <param name="strPBX">The selected PBX</param>
        /// <param name="dataset">A dataset to store the data in</param>
        /// <param name="strFilename">Closest available filename to the given file</param>
        /// <returns>Error code</returns>
        protected int GetContactListDataset(String strPBX, ref DataSet dataset, ref String strFilename)
        {
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 537", "GetContactListDataset: Start");
            int status = 0;
            FileUpload fu = (FileUpload)pnl_contactlist.FindControl("fld_contactlist" + strPBX);
            // The extension is checked before HasFile. Submitting with no file chosen gives an
            // empty extension and reports the unsupported-type status, not NO_FILE. NO_FILE is
            // reached for a .csv name whose upload is empty, since HasFile is false for a file
            // with no content.
            String fileType = System.IO.Path.GetExtension(fu.FileName);

            // The comparison ignores case, so "LIST.CSV" passes.
            if (fileType.ToLower() != ".csv")   // File type is not supported
            {
                logger.Debug(DEBUGLOG.UPLOAD, "Ln 545", "Invalid extension");
                status = (int)UPLOADERROR.UNSUPPORTED_TYPE;
            }
            else if (fu.HasFile)
            {
                // Only the name part of the client path is kept, then made unique against the
                // names already stored for any PBX.
                strFilename = CheckContactListFilename(System.IO.Path.GetFileName(fu.FileName));

                String appDataFolder = SessionData<String>.GetSessionData(Page.Session,
                    "APPLICATION_DATA_FOLDER", SessionData<String>.DEFAULT_APPLICATION_DATA_FOLDER);
                try
                {
                    String filepath = appDataFolder + strFilename;
                    // The file is written before it is parsed and checked, and it stays in the
                    // folder whatever the result.
                    fu.SaveAs(filepath); // Save the file in application data folder

                    logger.Debug(DEBUGLOG.UPLOAD, "Ln 559", "filepath: " + filepath.ToString());
                    CSVReader reader = new CSVReader();
                    dataset = reader.CSVToDataSet(filepath);
                    if (!IsContactListValid(dataset))
                    {
                        status = (int)UPLOADERROR.INVALID_CSV;
                    }
                }
                catch (Exception)
                {
                    // Any failure to save, read or parse the file is reported as an invalid CSV;
                    // the exception itself is not logged.
                    status = (int)UPLOADERROR.INVALID_CSV;
                }
            }
            else    // File not found
            {
                status = (int)UPLOADERROR.NO_FILE;
            }

            logger.Debug(DEBUGLOG.UPLOAD, "Ln 580", "status: " + status.ToString());
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 581", "GetContactListDataset: End");
            return status;
        }

        /// <summary>
        /// Check to see if the contact list filename is already in
        /// the database, if filename is already in the database,
        /// rename the contact list and return the new filename
        /// </summary>
        /// <param name="filename">Contact list filename</param>
        /// <returns>New contact list filename</returns>
        protected String CheckContactListFilename(String filename)
        {
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 592", "CheckContactListFilename: Start");
            String strConnString = SessionData<String>.GetSessionData(Session, "APPLICATION_CONNECTION_STRING",
                SessionData<String>.DEFAULT_APPLICATION_CONNECTION_STRING);

            DataSet ds = new DataSet();
            // The Replace is case-sensitive. For "LIST.CSV", origName keeps its extension, and a
            // clash yields "Copy (1) of LIST.CSV.csv".
            String origName = filename.Replace(".csv", "");
            Boolean bFilenameMatch = false;
            int iCopyCount = 0;

            try
            {
                SQLiteConnection sqlConnect = new System.Data.SQLite.SQLiteConnection(strConnString);
                sqlConnect.SetPassword(WebConst.DB_PWD);

                SQLiteCommand cmd = new SQLiteCommand("SELECT Contact_List FROM PBX WHERE contact_list <> '' and contact_list is not null", sqlConnect);
                SQLiteDataAdapter myAdapter = new SQLiteDataAdapter(cmd);
                // Fill opens the closed connection and closes it again afterwards, so the method
                // never opens it explicitly.
                myAdapter.Fill(ds);

                // Each pass rescans all stored names for the current candidate, so the loop ends
                // at the first copy number not in use.
                while (true)
                {
                    bFilenameMatch = false;
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        if (ds.Tables[0].Rows[i]["Contact_List"].ToString() == filename)
                        {
                            bFilenameMatch = true;
                        }
                    }
                    if (bFilenameMatch == true)
                    {
                        iCopyCount++;
                        filename = filename.Replace(".csv", "");
                        filename = "Copy (" + iCopyCount + ") of " + origName + ".csv";
                    }
                    else
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                // When the query fails, the error is shown and the name passed in is returned
                // unchanged.
                ShowDatabaseError();
            }

            logger.Debug(DEBUGLOG.UPLOAD, "Ln 661", "filename: " + filename);
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 662", "CheckContactListFilename: End");
            return filename;
        }
        

        /// <summary>
        /// set the label to selected language
        /// </summary>
        /// <param name="ctrl"></param>
        protected void SetLanguage(ControlCollection ctrl)
        {
            foreach (Control control in ctrl)
            {
                // Types are matched by exact full name, so a class derived from one of these
                // controls is not translated itself, although its children are still visited.
                if (control.GetType().ToString() == "System.Web.UI.WebControls.Label")
                {
                    Label label = (Label)control;
                    label.Text = objMultilingual.GetText(label.Text);
                }
                else if (control.GetType().ToString() == "System.Web.UI.WebControls.Button")
                {
                    Button button = (Button)control;
                    button.Text = objMultilingual.GetText(button.Text);
                }
                else if (control.GetType().ToString() == "System.Web.UI.WebControls.LinkButton")
                {
                    LinkButton button = (LinkButton)control;
                    button.Text = objMultilingual.GetText(button.Text);
                }
                else if (control.GetType().ToString() == "System.Web.UI.WebControls.HyperLink")
                {
                    HyperLink link = (HyperLink)control;
                    link.Text = objMultilingual.GetText(link.Text);
                }
                else if (control.GetType().ToString() == "IxmeNo.GridView")
                {
                    GridView gv = (GridView)control;
                    for (int i = 0; i < gv.Columns.Count; i++)
                    {
                        gv.Columns[i].HeaderText = objMultilingual.GetText(gv.Columns[i].HeaderText);
                    }
                }
                else if (control.GetType().ToString() == "System.Web.UI.WebControls.CheckBox")
                {
                    CheckBox chkbox = (CheckBox)control;
                    chkbox.Text = objMultilingual.GetText(chkbox.Text);
                }
                // Recursion reaches the labels and buttons inside pnl_contactlist, which sit below
                // the placeholder passed in from Page_Load.
                if (control.HasControls())
                {
                    // Iterate through all controls in a control, recursive function
                    SetLanguage(control.Controls);
                }
            }
        }

        /// <summary>
        /// Loads contact list information into the upload contact list table
        /// </summary>
        /// <param name="ds">The dataset of contact list information</param>
        protected void DisplayTable(DataSet ds)
        {
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 736", "DisplayTable: Start");
            // Row index count selects the control set with the same suffix. The markup declares
            // sets 0 to 8, so a tenth row finds no controls, throws on lblPBX, and is only logged.
            for (int count = 0; ds.Tables.Count > 0 && count < ds.Tables[0].Rows.Count; count++)
            {
                try
                {
                    Label lblPBX = (Label)pnl_contactlist.FindControl("lbl_contactlist_pbx" + count.ToString());
                    // Shows the "number: name" text built by the query in GetDatasetFromDatabase.
                    lblPBX.Text = ds.Tables[0].Rows[count]["pbx"].ToString();
                    FileUpload fu = (FileUpload)pnl_contactlist.FindControl("fld_contactlist" + count.ToString());
                    Label lblPath = (Label)pnl_contactlist.FindControl("lbl_contactlist_path" + count.ToString());
                    // Rows from the first half of the query, PBXs that have contacts, show the
                    // stored file name and a delete button; rows from the second half show an
                    // upload field.
                    if (ds.Tables[0].Rows[count]["action"].ToString() == "Delete")
                    {
                        Button btnDelete = (Button)pnl_contactlist.FindControl("btn_contactlist_delete" + count.ToString());
                        Button btnUpload = (Button)pnl_contactlist.FindControl("btn_contactlist_ok" + count.ToString());
                        btnDelete.Visible = true;
                        btnUpload.Visible = false;
                        lblPath.Visible = true;
                        lblPath.Text = ds.Tables[0].Rows[count]["contact_list"].ToString();
                        fu.Visible = false;
                    }
                    else
                    {
                        Button btnDelete = (Button)pnl_contactlist.FindControl("btn_contactlist_delete" + count.ToString());
                        Button btnUpload = (Button)pnl_contactlist.FindControl("btn_contactlist_ok" + count.ToString());
                        btnDelete.Visible = false;
                        btnUpload.Visible = true;
                        // The upload button stays disabled until the client script
                        // checkFileExtension, given the button's client ID, accepts the chosen
                        // file.
                        btnUpload.Enabled = false;

                        lblPath.Visible = false;    

                        fu.Visible = true;
                        String script = objMultilingual.GetText("Cannot load a file with incorrect extension.");
                        fu.Attributes["onchange"] = "checkFileExtension(this,'" + script + "','"
                            + btnUpload.ClientID + "');";
                        // Blocking key input on the file field leaves the browse dialog as the
                        // only way to choose a file.
                        fu.Attributes["onkeydown"] = "javascript:return false;";
                        fu.Attributes["onkeypress"] = "javascript:return false;";
                    }                    
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Source, ex.StackTrace, ex.Message);
                }
            }

            logger.Debug(DEBUGLOG.UPLOAD, "Ln 787", "DisplayTable: End");
        }

        /// <summary>
        /// Checks the validity of a contact list
        /// </summary>
        /// <param name="ds">The contact list's data</param>
        /// <returns>Is the contact list valid</returns>
        protected Boolean IsContactListValid(DataSet ds)
        {
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 796", "IsContactListValid: Start");

            // Fewer than 23 columns cannot supply the fields the INSERT in
            // SaveContactListToDatabase reads.
            if (ds.Tables[0].Columns.Count < 23)
            {
                logger.Debug(DEBUGLOG.UPLOAD, "Ln 799", "Invalid contact list column [<23]");
                logger.Debug(DEBUGLOG.UPLOAD, "Ln 800", "IsContactListValid: End");
                return false;
            }
            // A first column named "0" or "1", the two values allowed for the ext flag, is what
            // the log reports as a missing header line.
            if (ds.Tables[0].Columns[0].ColumnName.Equals("0") || ds.Tables[0].Columns[0].ColumnName.Equals("1"))
            {
                logger.Debug(DEBUGLOG.UPLOAD, "Ln 806", "Missing contact list header");
                logger.Debug(DEBUGLOG.UPLOAD, "Ln 807", "IsContactListValid: End");
                return false;
            }
                        
            int contactVer = 1;

            if (ds.Tables[0].Columns.Count >= 25)
            {
                contactVer = 2;
            }

            List<int> eEnumColumn = EnumToList(contactVer);

            // Validate each row
            for (int count = 0; count < ds.Tables[0].Rows.Count; count++)
            {
                // A single failing row rejects the whole file. The ext flag must be exactly "0" or
                // "1", the contact type may be at most 1 character, and door and sensor numbers at
                // most 2. The other limits run from 16 for the postcode to 256 for the memo and
                // URLs, all counted in characters. Name and phone fields are not checked here;
                // SaveContactListToDatabase truncates or filters them.
                if ((ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EEXT_FLAG]].ToString() != "1" &&
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EEXT_FLAG]].ToString() != "0") ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ECONTACT_TYPE]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ECONTACT_TYPE]].ToString().Length > 1 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EDOOR_NO]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EDOOR_NO]].ToString().Length > 2 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ESENSOR_NO]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ESENSOR_NO]].ToString().Length > 2 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EMEMO]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EMEMO]].ToString().Length > 256 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ECOMPANY_NAME]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ECOMPANY_NAME]].ToString().Length > 64 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EDEPARTMENT]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EDEPARTMENT]].ToString().Length > 64 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EADDRESS]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EADDRESS]].ToString().Length > 128 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EPOSTCODE]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EPOSTCODE]].ToString().Length > 16 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EFAX]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EFAX]].ToString().Length > 64 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EIMAGE_URL]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EIMAGE_URL]].ToString().Length > 256 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ERING_URL]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ERING_URL]].ToString().Length > 256 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ESTART_URL]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ESTART_URL]].ToString().Length > 256 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ENEXT_URL]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ENEXT_URL]].ToString().Length > 256 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ETHIRD_URL]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.ETHIRD_URL]].ToString().Length > 256 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EFOURTH_URL]].ToString().Length < 0 ||
                    ds.Tables[0].Rows[count][eEnumColumn[(int)CONTACTLIST.EFOURTH_URL]].ToString().Length > 256
                    )
                {
                    logger.Debug(DEBUGLOG.UPLOAD, "Ln 830", "Invalid contact list");
                    logger.Debug(DEBUGLOG.UPLOAD, "Ln 831", "IsContactListValid: End");
                    return false;
                }
            }
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 836", "IsContactListValid: End");
            return true;
        }

        /// <summary>
        /// Determines whether a string is a valid integer
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        protected Boolean IsDigit(String str)
        {
            // Char.IsNumber accepts any Unicode numeric character, such as full-width digits, not
            // only 0 to 9; an empty string returns true.
            foreach (Char c in str)
                if (!Char.IsNumber(c))
                    return false;

            return true;
        }

        /// <summary>
        /// Strips characters out of a string that are not valid entries in a phone number
        /// </summary>
        /// <param name="strPhone">The phone number string to be validated</param>
        /// <returns>A valid phone number string</returns>
        protected String ValidatePhone(String strPhone)
        {
            StringBuilder strBld = new StringBuilder();

            for (int i = 0; i < strPhone.Length; i++)
            {
                if (IsDigit(strPhone[i].ToString()) || (strPhone[i] == '*') || (strPhone[i] == '#'))
                {
                    strBld.Append(strPhone[i]);
                }
            }
            return strBld.ToString();
        }

        /// <summary>
        /// Stores information about PBXs in a dataset
        /// </summary>
        /// <returns>A dataset containing information about PBXs</returns>
        protected DataSet GetDatasetFromDatabase()
        {
            logger.Debug(DEBUGLOG.UPLOAD, "Ln 831", "GetDatasetFromDatabase: Start");
            String strConnString = SessionData<String>.GetSessionData(Session, "APPLICATION_CONNECTION_STRING",
                SessionData<String>.DEFAULT_APPLICATION_CONNECTION_STRING);
            DataSet ds = new DataSet();

            // Stores information about all PBXs from the PBX table in a dataset
            try
            {
                SQLiteConnection sqlConnect = new System.Data.SQLite.SQLiteConnection(strConnString);
                sqlConnect.SetPassword(WebConst.DB_PWD);

                // The first SELECT gives each PBX that has contacts, with action 'Delete' and its
                // stored file name. The second gives the remaining PBXs, with action 'Upload' and
                // an empty name. The pbx column joins the number and name with ": ".
                SQLiteCommand cmd = new SQLiteCommand("SELECT distinct pbx_number as id, pbx_number || ': ' || name as pbx, pbx.contact_list as contact_list, 'Delete' as action FROM contacts,pbx WHERE contacts.pbx_id = pbx.pbx_number union SELECT distinct pbx_number as id, pbx_number || ': ' || name as pbx, '' as contact_list, 'Upload' as action FROM pbx WHERE pbx_number not in(select distinct pbx_id from contacts)", sqlConnect);
                SQLiteDataAdapter myAdapter = new SQLiteDataAdapter(cmd);
                myAdapter.Fill(ds);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                // On failure the empty DataSet has no tables, and DisplayTable shows no rows.
                ShowDatabaseError();
            }

            logger.Debug(DEBUGLOG.UPLOAD, "Ln 904", "GetDatasetFromDatabase: End");
            return ds;
        }

        /// <summary>
        /// Handles only request validation failures, such as posted text that looks like markup, by
        /// sending the browser back to this page; other errors are left to the default handling.
        /// </summary>
        protected override void OnError(EventArgs e)
        {
            Exception exc = Server.GetLastError().GetBaseException();
            if (exc is HttpRequestValidationException)
            {
                Response.Redirect(Path);
            }
        }

        /// <summary>
        /// Returns the numeric values of CONTACTLIST for version 1, or of CONTACTLISTV2 for any
        /// other version, in the sorted order Enum.GetValues gives. Callers index this list by enum
        /// member to get a DataTable column position.
        /// </summary>
        protected List<int> EnumToList(int contactVersion)
        {
            Type myEnum = null;
            if (contactVersion == 1)
                myEnum = typeof(CONTACTLIST);
            else
                myEnum = typeof(CONTACTLISTV2);

            Array array = Enum.GetValues(myEnum);
            List<int> list = new List<int>(array.Length);

            foreach (int val in array)
            {
                // Parsing the number's text gives back the same member, so each entry equals the
                // enum value itself.
                list.Add((int)Enum.Parse(myEnum, val.ToString()));
            }

            return list;
        }
        #endregion
    }

}
