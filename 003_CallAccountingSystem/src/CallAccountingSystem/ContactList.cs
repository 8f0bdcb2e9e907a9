/*
 * Looks up display names for calls in the Contacts table of a password-protected SQLite database,
 * always scoped to one PBX id. GetContactSection finds an internal extension (ext_flag = 0) and
 * fills ContactName and SectionName. GetPhoneName_Incoming and GetPhoneName_Outgoing load that
 * PBX's contacts, and if there are any they call CompareContactList, which fills PhoneName.
 * CompareContactList searches external contacts (ext_flag = 1) by home number, then office number,
 * then mobile number, and uses DetermineName to build the name from the first matching row. The
 * PBX_Number field is written by each public method and read by CompareContactList, so a public
 * lookup must set it before the search runs. Each method opens and closes its own connection, and
 * SQLite errors are logged or swallowed rather than thrown.
 */
using System;
using System.Data;
using System.Data.SQLite;
using CallAccountingSystem.SpecialServices;

namespace CallAccountingSystem
{
    public class ContactList
    {
        int PBX_Number;
        string contactName;
        string sectionName;
        /// <summary>
        /// Result of the phone lookups. Those methods never clear it, so it keeps the previous
        /// call's value when a lookup fails before assigning it, for example when the connection
        /// can't be opened.
        /// </summary>
        string phoneName;

        public string ContactName
        {
            get { return contactName; }
            set { contactName = value; }
        }

        public string SectionName
        {
            get { return sectionName; }
            set { sectionName = value; }
        }

        public string PhoneName
        {
            get { return phoneName; }
            set { phoneName = value; }
        }

        Log objLog = new Log(ConstantValue.INIPath);
        /// <summary>
        /// PhoneName is not set here and stays null until a phone lookup assigns it.
        /// </summary>
        public ContactList()
        {
            this.ContactName = "";
            this.SectionName = "";
        }


        /*
         * To get contact name and section whose extension has been dialled
         * 
         * PBXId- the Id of the pbx 
         * exten = extension
         * 
         */
        public void GetContactSection(int PBXId, string exten)
        {
            // Reads an internal extension row (ext_flag = 0). If nothing matches, ContactName and
            // SectionName are empty.
            PBX_Number = PBXId; 
            // Cleared before the query so that values from an earlier call don't survive. The
            // catch below swallows SQLiteException without logging, so a failed open or query also
            // ends with empty names.
            ContactName = "";
            SectionName = "";
            objLog.Debug("Find name", "GetContactSection", "73", "Serching Contact name and section.");
            objLog.Debug("Find name", "GetContactSection", "74", "Value reveiced --> PBX Number: " + PBXId);
            objLog.Debug("Find name", "GetContactSection", "75", "Value reveiced --> Extension: " + exten);

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                using (SQLiteCommand local_cmd = conn.CreateCommand())
                {
                    try
                    {
                        // With System.Data.SQLite the password has to be set before Open for an
                        // encrypted database.
                        conn.SetPassword(ConstantValue.casPassWord);
                        conn.Open();

                        // Only the first matching row is read. If several internal contacts share
                        // this extension on the PBX, which one is used depends on the order in
                        // which SQLite returns the rows.
                        local_cmd.CommandText = "SELECT contact_name,last_name,first_name, section FROM Contacts WHERE phone_office = @exten"
                                                    + " AND ext_flag = 0 and pbx_id = @pbx_id";
                        local_cmd.Parameters.AddWithValue("@exten", exten);
                        local_cmd.Parameters.AddWithValue("@pbx_id", PBXId.ToString());

                        using (SQLiteDataReader objReader = local_cmd.ExecuteReader())
                        {
                            if (objReader.Read())
                            {
                                // A NULL column turns into "" through DBNull.ToString, so the
                                // checks treat NULL and empty alike. The order is "last first"
                                // when both names are present, otherwise whichever one is present,
                                // and otherwise contact_name. For example, last_name "A" and
                                // first_name "B" give "A B", while only first_name "B" gives "B".
                                if (objReader["last_name"].ToString() != "" && objReader["first_name"].ToString() != "")
                                    ContactName = objReader["last_name"].ToString() + " " + objReader["first_name"].ToString();
                                else if (objReader["last_name"].ToString() == "" && objReader["first_name"].ToString() != "")
                                    ContactName = objReader["first_name"].ToString();
                                else if (objReader["last_name"].ToString() != "" && objReader["first_name"].ToString() == "")
                                    ContactName = objReader["last_name"].ToString();
                                else if (objReader["contact_name"].ToString() != "")
                                    ContactName = objReader["contact_name"].ToString();
                                else
                                    ContactName = "";

                                // The section is taken from the matched row whether or not a name
                                // was found.
                                SectionName = objReader["section"].ToString();
                            }
                        }

                        // For an extension that begins with "*", the name is blanked even when a
                        // row matched, but the section read above is kept.
                        if (exten.StartsWith("*"))
                            ContactName = "";

                        conn.Close();
                    }
                    catch (SQLiteException)
                    {
                    }
                }
            }
            objLog.Debug("Find name", "GetContactSection", "104", "Finish Search.");
        }

        /// <summary>
        /// Method to get phone name from database for incoming calls.
        /// </summary>
        /// <param name="PBXId"></param>
        /// <param name="PhoneNo"></param>
        /// <param name="Phone_Name"></param>
        public void GetPhoneName_Incoming(int PBXId, string PhoneNo, string Phone_Name)
        {
            // Stored so that CompareContactList queries this PBX's contacts.
            PBX_Number = PBXId; 
            objLog.Debug("Find name", "GetPhoneName_Incoming", "114", "Serching phone name.");
            objLog.Debug("Find name", "GetPhoneName_Incoming", "115", "Value reveiced --> PBX Number: " + PBXId);
            objLog.Debug("Find name", "GetPhoneName_Incoming", "116", "Value reveiced --> Phone number: " + PhoneNo);
            objLog.Debug("Find name", "GetPhoneName_Incoming", "117", "Value reveiced --> Phone name: " + Phone_Name);

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                try
                {
                    conn.SetPassword(ConstantValue.casPassWord);
                    conn.Open();

                    //Load contact table
                    SQLiteDataAdapter da = new SQLiteDataAdapter("Select * from Contacts where pbx_id = " + PBXId, conn);
                    // The table is filled only to see whether this PBX has any contacts.
                    // CompareContactList runs its own queries against the database.
                    DataSet theDataset = new DataSet("DS");

                    try
                    {
                        da.Fill(theDataset, "Contacts");
                    }
                    catch (SQLiteException sql)
                    {
                        objLog.Error(sql.Source, sql.StackTrace, sql.Message);
                    }

                    // If Fill threw, the "Contacts" table may be missing. PhoneName then stays as
                    // it was, and Phone_Name is not applied.
                    DataTable dataTable = theDataset.Tables["Contacts"];
                    if (dataTable != null)
                    {
                        if (dataTable.Rows.Count != 0)
                        {
                            // Only numbers longer than 6 characters are normalized, which also
                            // keeps Substring(1, 1) in range. An 11-character number that starts
                            // with "1" loses that digit, and then one leading "0" is removed
                            // unless the number starts with "00". For example, "10312345678"
                            // becomes "0312345678" and then "312345678", while "0012345678" is
                            // left as it is.
                            if (PhoneNo.Length > 6)
                            {
                                if (PhoneNo.Length == 11 && PhoneNo.StartsWith("1"))
                                {
                                    PhoneNo = PhoneNo.Substring(1);
                                }

                                if (PhoneNo.StartsWith("0") && !(PhoneNo.Substring(1, 1) == "0"))
                                {
                                    PhoneNo = PhoneNo.Substring(1);
                                }
                            }

                            // An empty result means no home, office or mobile match was found. The
                            // caller's Phone_Name is then used instead.
                            this.phoneName = CompareContactList(PhoneNo, dataTable);

                            if (this.phoneName == "")
                                this.phoneName = Phone_Name;
                        }
                        else
                            this.phoneName = Phone_Name;
                    }
                    conn.Close();
                }
                catch (SQLiteException sql)
                {
                    objLog.Error(sql.Source, sql.StackTrace, sql.Message);
                }
                objLog.Debug("Find name", "GetPhoneName_Incoming", "194", "Finish Search.");
            }
        }

        /// <summary>
        /// Method to get phone name from database for outgoing calls.
        /// </summary>
        /// <param name="PBXId"></param>
        /// <param name="PhoneNo"></param>
        /// <param name="Phone_Name"></param>
        public void GetPhoneName_Outgoing(int PBXId, string PhoneNo, string Phone_Name)
        {
            // Unlike the incoming lookup, this one doesn't normalize the number. An empty match
            // result stays empty, and Phone_Name is used only when the PBX has no contacts at all.
            PBX_Number = PBXId;
            objLog.Debug("Find name", "GetPhoneName_Incoming", "207", "Serching phone name.");
            objLog.Debug("Find name", "GetPhoneName_Incoming", "208", "Value reveiced --> PBX Number: " + PBXId);
            objLog.Debug("Find name", "GetPhoneName_Incoming", "209", "Value reveiced --> Phone number: " + PhoneNo);
            objLog.Debug("Find name", "GetPhoneName_Incoming", "210", "Value reveiced --> Phone name: " + Phone_Name);

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                try
                {
                    conn.SetPassword(ConstantValue.casPassWord);
                    conn.Open();

                    //Load contact table
                    SQLiteDataAdapter da = new SQLiteDataAdapter("Select * from Contacts where pbx_id = " + PBXId, conn);
                    DataSet theDataset = new DataSet("DS");

                    try
                    {
                        da.Fill(theDataset, "Contacts");
                    }
                    catch (SQLiteException sql)
                    {
                        objLog.Error(sql.Source, sql.StackTrace, sql.Message);
                    }

                    DataTable dataTable = theDataset.Tables["Contacts"];
                    if (dataTable != null)
                    {
                        if (dataTable.Rows.Count != 0)
                        {
                            // The number is passed as received, so only CompareContactList's
                            // trimming to the last 9 characters applies.
                            this.phoneName = CompareContactList(PhoneNo, dataTable);
                        }
                        else
                            this.phoneName = Phone_Name;
                    }
                    conn.Close();
                }
                catch (SQLiteException sql)
                {
                    objLog.Error(sql.Source, sql.StackTrace, sql.Message);
                }

            }
            objLog.Debug("Find name", "GetPhoneName_Incoming", "246", "Finish Search.");
        }

        /// <summary>
        /// Method to compare the phone number with phone number in phone book.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        private string CompareContactList(string number, DataTable dataTable)
        {
            // The name stays "" when nothing matches or when the connection or a query fails.
            string contactName = "";
            int start = number.Length;

            // Numbers of 11 or more characters are cut to their last 9 characters, which turns the
            // search below into a suffix match. For example, "12345678901" becomes "345678901" and
            // start becomes 9.
            if (start >= 11)
            {
                number = number.Substring(number.Length - 9, 9);
                start = number.Length;
            }

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                using (SQLiteCommand local_cmd = conn.CreateCommand())
                {
                    try
                    {
                        conn.SetPassword(ConstantValue.casPassWord);
                        conn.Open();
                    }
                    catch (SQLiteException sql)
                    {
                        objLog.Error(sql.Source, sql.StackTrace, sql.Message);
                        return contactName;
                    }

                    SQLiteDataReader objSQlite;

                    // Both parameters are bound once and reused by all three queries; only
                    // CommandText changes. A number of 5 characters or fewer must match exactly. A
                    // longer number matches any stored number that ends with it (LIKE '%' ||
                    // @number), limited to one row. For example, "345678901" matches a stored
                    // "012345678901".
                    local_cmd.Parameters.AddWithValue("@number", number);
                    local_cmd.Parameters.AddWithValue("@pbx_id", this.PBX_Number);

                    //Compare Home with incoming number
                    if (start <= 5)
                        local_cmd.CommandText = "select *  from contacts where phone_home = @number and ext_flag = 1 and pbx_id = @pbx_id";
                    else
                        local_cmd.CommandText = "select *  from contacts where phone_home like '%' || @number and ext_flag = 1 and pbx_id = @pbx_id limit 1 ";

                    try
                    {
                        objSQlite = local_cmd.ExecuteReader();

                        // HasRows doesn't move the reader forward. DetermineName calls Read itself
                        // to reach the first row.
                        if (objSQlite.HasRows == true)
                        {
                            contactName = DetermineName(objSQlite);
                        }
                        else
                        {
                            // Each failed search closes its reader before the same command runs
                            // with the next column's query.
                            objSQlite.Close();

                            //Compare Office Number with incoming number
                            if (start <= 5)
                                local_cmd.CommandText = "select *  from contacts where phone_office = @number and ext_flag = 1 and pbx_id = @pbx_id";
                            else
                                local_cmd.CommandText = "select *  from contacts where phone_office like '%' || @number and ext_flag = 1 and pbx_id = @pbx_id limit 1 ";

                            try
                            {
                                objSQlite = local_cmd.ExecuteReader();
                            }
                            catch (SQLiteException sql)
                            {
                                // objSQlite is still the closed reader of the query before.
                                objLog.Error(sql.Source, sql.StackTrace, sql.Message);
                                return contactName;
                            }

                            if (objSQlite.HasRows == true)
                            {
                                // The office query is reached only when no home number matched, so
                                // a home match takes precedence.
                                contactName = DetermineName(objSQlite);
                            }
                            else
                            {
                                objSQlite.Close();

                                //Compare Mobile with incoming number
                                if (start <= 5)
                                    local_cmd.CommandText = "select *  from contacts where phone_mobile = @number and ext_flag = 1 and pbx_id = @pbx_id";
                                else
                                    local_cmd.CommandText = "select *  from contacts where phone_mobile like '%' || @number and ext_flag = 1 and pbx_id = @pbx_id limit 1 ";

                                try
                                {
                                    objSQlite = local_cmd.ExecuteReader();
                                }
                                catch (SQLiteException sql)
                                {
                                    objLog.Error(sql.Source, sql.StackTrace, sql.Message);
                                    return contactName;
                                }

                                if (objSQlite.HasRows == true)
                                {
                                    // The mobile number is the last fallback. When it finds
                                    // nothing either, the result is empty.
                                    contactName = DetermineName(objSQlite);
                                }
                                else
                                {
                                    contactName = "";
                                }
                            }

                        }
                        // Disposes the reader from the last query that ran. The earlier readers
                        // were already closed on the no-match paths.
                        objSQlite.Dispose();
                    }
                    catch (SQLiteException sql)
                    {
                        // Errors from the home query or from DetermineName end up here and are
                        // logged. The name already found, usually "", is then returned.
                        objLog.Error(sql.Source, sql.StackTrace, sql.Message);
                    }
                }
            }
            return contactName;
        }

        /// <summary>
        /// Method is to determine whether the Last name and first name at the database has values.
        /// </summary>
        /// <param name="objReader"></param>
        /// <returns></returns>
        private string DetermineName(SQLiteDataReader objReader)
        {
            // Callers only get here after HasRows is true, so Read positions on an existing first
            // row. The fallback order matches GetContactSection, except that an empty contact_name
            // is returned as "".
            objReader.Read();
            if (objReader["last_name"].ToString() != "" && objReader["first_name"].ToString() != "")
                return objReader["last_name"].ToString() + " " + objReader["first_name"].ToString();
            else if (objReader["last_name"].ToString() == "" && objReader["first_name"].ToString() != "")
                return objReader["first_name"].ToString();
            else if (objReader["last_name"].ToString() != "" && objReader["first_name"].ToString() == "")
                return objReader["last_name"].ToString();
            else
                return objReader["contact_name"].ToString();
        }
    }
}
