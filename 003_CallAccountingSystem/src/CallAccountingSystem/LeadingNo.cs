/*
 * Finds the longest prefix of a phone number string, up to 10 characters, that appears as a
 * Leading_Number in Charge_Table for the given PBX, table number and OPE. The constructor does all
 * the work on one password-protected SQLite connection, trying prefixes from longest to shortest
 * and stopping at the first hit. LeadingNumber then holds the matched prefix, an empty string when
 * no prefix matched, or null when the loop never ran or an exception was logged.
 */
using System;
using System.Data.SQLite;

namespace CallAccountingSystem
{
    class LeadingNo
    {
        private String leadingNumber;
        private Log objLog = new Log(ConstantValue.INIPath);

        /// <summary>
        /// A null OPE is sent as an empty string. Any exception, including a null phoneNo or a
        /// failed open, is logged and swallowed, and the finally block closes the connection in
        /// every case.
        /// </summary>
        public LeadingNo(String OPE,int tableNo,String phoneNo,int PBXNo)
        {
            using (SQLiteConnection cnn = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    try
                    {
                        cnn.SetPassword(ConstantValue.casPassWord);
                        cnn.Open();
                        int num;
                        num = 0;

                        // Prefixes are capped at 10 characters: a 12-character number tries its
                        // first 10, then 9, down to 1; an empty number runs no query.
                        if (phoneNo.Length >= 10)
                        {
                            num = 10;
                        }
                        else
                        {
                            num = phoneNo.Length;
                        }

                        for (int i=num; i>0; i-- )
                        {
                            string subString;
                            subString = phoneNo.Substring(0, i);
                            cmd.CommandText = "SELECT Leading_Number FROM Charge_Table where PBX_Number =" + PBXNo + " and Table_Number =" + tableNo + " and OPE = @ope and Leading_Number = @leadingNumber";
                            // The one command is reused on every pass, so old parameters must be
                            // cleared or AddWithValue would keep adding more @ope and
                            // @leadingNumber entries.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@ope", OPE ?? "");
                            cmd.Parameters.AddWithValue("@leadingNumber", subString);
                            using (SQLiteDataReader rdr = cmd.ExecuteReader())
                            {
                                if (rdr.HasRows == true)
                                {
                                    // The first hit is the longest matching prefix, since lengths
                                    // only go down.
                                    leadingNumber = subString;
                                    break;
                                }
                                else
                                {
                                    // Reset on each miss so that, once every prefix fails, the
                                    // result is an empty string rather than null.
                                    leadingNumber = "";
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        objLog.Error(e.Source, e.StackTrace, e.Message);
                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
            }
        }

        public string LeadingNumber
        {
            get { return leadingNumber; }
            set { leadingNumber = value; }
        }

    }
}
