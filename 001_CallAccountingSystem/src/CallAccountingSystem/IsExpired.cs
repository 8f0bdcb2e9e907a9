/*
 * Decides at construction whether the usage period has ended by comparing the clock with a date
 * read from CAS.DAT in the startup folder. calculateExpireDate reads a 32-bit integer from that
 * file and subtracts it from 123456789. It reads an eight-digit result as year, month and day and
 * falls back to a built-in default date otherwise. The result goes into the static expireDate,
 * which isDateExpired compares against the current time. The indicator helpers compare SHA-1 hex
 * strings of small numbers kept in an INI file. checkReset also writes 99 into the settings
 * table's Reset column inside a transaction.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace CallAccountingSystem
{
    /// <summary>
    /// This class checks whether the usage period is over
    /// </summary>
    public class IsExpired
    {
        /// <summary>
        /// Set once by the constructor; Expire returns it without checking the clock again.
        /// </summary>
        private bool expired;                   // expired flag
        private string currentValue;            // current indicator value
        /// <summary>
        /// Static, so constructing any IsExpired recomputes the date that every caller of
        /// isDateExpired sees.
        /// </summary>
        public static DateTime expireDate;      // expire date

        Log objLog = new Log(ConstantValue.INIPath);            // log object
        IniFile objIni = new IniFile(ConstantValue.INIEx);      // indicator ini file

        #region " Construct "
        /// <summary>
        /// calculate expire date and check it
        /// </summary>
        public IsExpired()
        {
            expireDate = calculateExpireDate();

            if (isDateExpired())
                expired = true;
            else
                expired = false;
        }
        #endregion

        #region " Check expiry "
        /// <summary>
        /// check whether the expire date is reached
        /// </summary>
        /// <returns></returns>
        public bool isDateExpired()
        {
            DateTime expire = expireDate;

            // Compare is negative only while now is earlier than the stored date, so the moment
            // the date is reached already counts as expired.
            if (DateTime.Compare(DateTime.Now, expire) < 0)
                return false;

            return true;
        }

        /// <summary>
        /// check whether the indicator file is expired
        /// </summary>
        /// <returns></returns>
        private bool isFileExpired()
        {
            // The indicator is stored as a hash, so it is matched by hashing each accepted number
            // and comparing strings. Only the hashes of 0 to 4 count as not expired; any other
            // value counts as expired.
            currentValue = objIni.IniReadValue("ACC-V1", "indicator");

            if (currentValue == Encrypt("0") || currentValue == Encrypt("1") || currentValue == Encrypt("2") ||
                currentValue == Encrypt("3") || currentValue == Encrypt("4"))
                return false;

            return true;
        }
        #endregion

        #region " Check reset "
        /// <summary>
        /// update indicator according to reset setting
        /// </summary>
        private void checkReset()
        {
            // A missing indicator file is created with the hash of 0 and marked hidden. Assigning
            // Attributes replaces every other attribute on the file.
            if (!File.Exists(ConstantValue.INIEx))
            {
                objIni.IniWriteValue("ACC-V1", "indicator", Encrypt("0"));
                FileInfo newFile = new FileInfo(ConstantValue.INIEx);
                newFile.Attributes = FileAttributes.Hidden;
            }

            currentValue = objIni.IniReadValue("ACC-V1", "indicator");

            Settings settings = new Settings();
            settings.GetReset();
            int reset = settings.reset;

            // A reset value of 99 leaves both the indicator and the database untouched. Any other
            // value goes on to write 99 into the database below.
            if (reset == 99)
                return;

            // The indicator is stepped only when it equals the hash of the reset value and that
            // value is 10 to 14, each becoming itself minus nine. For example, reset 12 with the
            // indicator at the hash of 12 writes the hash of 3. Any other match leaves the
            // indicator as it is.
            if (currentValue == Encrypt(reset.ToString()))
            {
                FileInfo iniFile = new FileInfo(ConstantValue.INIEx);

                if (currentValue == Encrypt("10"))
                    objIni.IniWriteValue("ACC-V1", "indicator", Encrypt("1"));
                else if (currentValue == Encrypt("11"))
                    objIni.IniWriteValue("ACC-V1", "indicator", Encrypt("2"));
                else if (currentValue == Encrypt("12"))
                    objIni.IniWriteValue("ACC-V1", "indicator", Encrypt("3"));
                else if (currentValue == Encrypt("13"))
                    objIni.IniWriteValue("ACC-V1", "indicator", Encrypt("4"));
                else if (currentValue == Encrypt("14"))
                    objIni.IniWriteValue("ACC-V1", "indicator", Encrypt("5"));

                iniFile.Attributes = FileAttributes.Hidden;
            }

            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                // The password is set before Open so the connection can read the protected
                // database.
                connection.SetPassword(ConstantValue.casPassWord);
                connection.Open();

                SQLiteDataAdapter adapter = new SQLiteDataAdapter("SELECT*FROM settings", connection);
                DataSet ds = new DataSet("DS");

                try
                {
                    adapter.Fill(ds, "settings");
                }
                catch (SQLiteException se)
                {
                    objLog.Error(se.Source, se.StackTrace, se.Message);
                    MessageBox.Show("Fail to read database. The database may be corrupted. Call Accounting System will be terminated.",
                        "Database Connection Fail", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    new Compress();
                }

                // If Fill failed, the table is absent and table.Rows below throws a
                // NullReferenceException, which is caught and logged.
                DataTable table = ds.Tables["settings"];
                SQLiteCommandBuilder builder = new SQLiteCommandBuilder(adapter);

                try
                {
                    // Only row 0 is changed, because the code reads and writes the Reset setting
                    // in the first row of the settings table.
                    table.Rows[0]["Reset"] = 99;
                }
                catch (NullReferenceException ne)
                {
                    objLog.Error(ne.Source, ne.StackTrace, ne.Message);
                }
                catch (ArgumentException ae)
                {
                    objLog.Error(ae.Source, ae.StackTrace, ae.Message);
                    MessageBox.Show("Fail to read database. The database may be corrupted. Call Accounting System will be terminated.",
                        "Database Connection Fail", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    new Compress();
                }

                try
                {
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        // Deleted, modified and added rows are sent in that order inside one
                        // transaction, so the Reset change is committed fully or not at all. The
                        // adapter and builder are disposed only after a successful commit.
                        adapter.Update(table.Select(null, null, DataViewRowState.Deleted));
                        adapter.Update(table.Select(null, null, DataViewRowState.ModifiedCurrent));
                        adapter.Update(table.Select(null, null, DataViewRowState.Added));
                        transaction.Commit();

                        adapter.Dispose();
                        builder.Dispose();
                    }
                }
                catch (SQLiteException se)
                {
                    objLog.Error(se.Source, se.StackTrace, se.Message);

                    Multilingual mu = new Multilingual();
                    MessageBox.Show(mu.GetText("Fail to write database. The database maybe used by other processes, please try again later.", "Fail to write database. The database maybe used by other processes, please try again later."),
                        mu.GetText("Database Connection Fail", "Database Connection Fail"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                catch (NullReferenceException ne)
                {
                    objLog.Error(ne.Source, ne.StackTrace, ne.Message);
                }
            }
        }
        #endregion

        #region " Encrypt "
        /// <summary>
        /// hash the value as hex string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string Encrypt(string value)
        {
            // Each byte is written as hex without zero padding (0x0A becomes A), so the length
            // varies. The same input always gives the same string, which is all the indicator
            // comparisons rely on.
            byte[] hash = new SHA1CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(value));
            string result = "";

            foreach (byte b in hash)
                result += b.ToString("X");

            return result;
        }
        #endregion

        #region " Calculate expire date "
        /// <summary>
        /// read expire date from data file
        /// </summary>
        /// <returns></returns>
        public static DateTime calculateExpireDate()
        {
            DateTime expire = new DateTime(2009, 7, 1);         // calculated expire date
            DateTime defaultDate = new DateTime(2009, 7, 1);    // default expire date
            DateTime maxDate = new DateTime(3000, 1, 1);        // upper limit
            DateTime minDate = new DateTime(1601, 1, 1);        // lower limit
            int stored = 0;                                      // value stored in data file

            if (File.Exists(ConstantValue.startupPath + "\\CAS.DAT"))
            {
                FileStream fs = File.OpenRead(ConstantValue.startupPath + "\\CAS.DAT");
                BinaryReader reader = new BinaryReader(fs);

                try
                {
                    try
                    {
                        // A file shorter than four bytes makes ReadInt32 throw, and the value is
                        // then treated as 0.
                        stored = reader.ReadInt32();
                    }
                    catch (Exception)
                    {
                        stored = 0;
                    }
                }
                finally
                {
                    fs.Close();
                    reader.Close();
                }
            }
            else
            {
                // The missing file is created with ConstantValue.expireDate, but stored stays 0
                // for this call. 123456789 then has nine digits, so the default date is returned.
                FileStream fs = File.Create(ConstantValue.startupPath + "\\CAS.DAT");
                BinaryWriter writer = new BinaryWriter(fs);
                writer.Write(ConstantValue.expireDate);
                fs.Close();
                writer.Close();
            }

            int value = 123456789 - stored;

            // Only an eight-digit difference is read as a date, split as four digits of year, two
            // of month and two of day. Any other length, including results of negative stored
            // values, keeps the default.
            if (value.ToString().Length == 8)
            {
                try
                {
                    // An impossible date such as 12345678 (month 56) makes the constructor throw
                    // and falls back to the default. 10000101 builds a valid date, but it is below
                    // minDate and is reset the same way.
                    expire = new DateTime(Convert.ToInt32(value.ToString().Substring(0, 4)),
                                          Convert.ToInt32(value.ToString().Substring(4, 2)),
                                          Convert.ToInt32(value.ToString().Substring(6, 2)));

                    if (expire < minDate || expire > maxDate)
                        expire = defaultDate;
                }
                catch (ArgumentOutOfRangeException)
                {
                    expire = defaultDate;
                }
            }

            return expire;
        }
        #endregion

        /// <summary>
        /// expired or not
        /// </summary>
        public bool Expire
        {
            get { return expired; }
        }
    }
}
