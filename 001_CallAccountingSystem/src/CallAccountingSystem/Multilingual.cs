/*Object   : Multilingual
 * Summary : Get Language Resource XML File and Retrun message
 * Date    : July 02, 2014
 * Version : 1.0.0*/

using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Resources;
using System.Data.SQLite;
using System.Data;
using System.ServiceProcess;

namespace CallAccountingSystem
{
    /// <summary>
    /// Finds the language resource XML file from the Languages table in the encrypted SQLite
    /// database, then reads translated messages and culture information from that file. If anything
    /// fails, it falls back to the default text the caller passes in. The constructor runs
    /// GetLanguage, which sets XMLPath, and GetText and GetCultureInfo both read XMLPath.
    /// </summary>
    public class Multilingual
    {
        /// <summary>
        /// Static, so it is shared by all instances; only the int constructor sets it, and only the
        /// initial lookup reads it.
        /// </summary>
        private static int language = 0;
        
        /// <summary>
        /// Stays null if the database lookup fails. File.Exists then returns false, so GetText
        /// returns defaults and the null check skips the missing-file prompt.
        /// </summary>
        private string XMLPath;
        private Log objLog = new Log(ConstantValue.INIPath);
        private Settings objSettings = new Settings();

        public static bool wrongXML = false;
        /// <summary>
        /// Static, so once any instance reports a missing file, later GetText calls on any instance
        /// skip the prompt and database update until a file exists again.
        /// </summary>
        public static bool gotFile = true;

        #region constructor
        //Use it to get the language display language category description
        public Multilingual()
        {
            // With initial false, the language ID comes from the saved settings through
            // GetLanguageID.
            bool initial = false;
            GetLanguage(initial);
        }

        //Use it to get display language only use for intial form
        public Multilingual(int languageIndex)
        {
            // Must be stored before GetLanguage runs, because the initial branch builds its query
            // from this static field.
            language = languageIndex;
            bool initial = true;

            GetLanguage(initial);
        }
        #endregion
        
        #region GetLanguage
        /*PURPOSES: To Check the language display name with the current language directory.
        RETURN: None.*/

        private void GetLanguage(bool initial)
        {
            // Built with the real separator, so that Path.GetFileName of a row with no filename
            // (the built-in English texts) is empty on every system.
            string path = Path.Combine(ConstantValue.startupPath, "Language") + Path.DirectorySeparatorChar;
            // Each of the three branches below assigns it, so Fill always has an adapter.
            SQLiteDataAdapter sdaSetting;

            // Collapses a doubled backslash when StartupPath already ends with one, as at a drive
            // root; the leading one of a network share path stays.
            path = path.Substring(0, 1) + path.Substring(1).Replace("\\\\", "\\");
            
            //Database connection.
            using (SQLiteConnection cnn = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                try
                {
                    // The password is set before Open so the encrypted database can be read.
                    cnn.SetPassword(ConstantValue.casPassWord);
                    cnn.Open();
                    // Fills displayLanguagePreOrAdd, which the next line tests; without this call
                    // the field keeps whatever it last held.
                    objSettings.GetLanguagePreOrAdd();
                    // Any value other than 0 reads row ID 10. GetText may have blanked that row's
                    // filename, in which case the path ends at the Language folder.
                    if (objSettings.displayLanguagePreOrAdd == 0)
                    { //Check  the pre-add languages or added languages from optionsForm 0 = pre-add, 1 = add

                        if (initial)
                        {//For the first run of the program.
                            // language is an int, so the query text is plain digits, e.g. index 3
                            // gives "where ID =3".
                            sdaSetting = new SQLiteDataAdapter("Select * from Languages where ID =" + language, cnn);
                        }
                        else
                        {
                            objSettings.GetLanguageID();
                            sdaSetting = new SQLiteDataAdapter("Select * from Languages where ID =" + objSettings.displayLanguageID, cnn);
                        }
                    }
                    else
                    {  //For the added languages.
                        
                        //Show the default language (English).
                        sdaSetting = new SQLiteDataAdapter("Select * from Languages where ID = 10", cnn);
                    }

                    DataSet resultsSetting = new DataSet("DS");
                    try
                    {
                        // The table name "PBX" given here is the name read back from the DataSet
                        // below.
                        sdaSetting.Fill(resultsSetting, "PBX");
                    }
                    catch (SQLiteException sqlError)
                    {
                        objLog.Error(sqlError.Source, sqlError.StackTrace, sqlError.Message);
                        MessageBox.Show("Fail to read database. The database may be corrupted. Call Accounting System will be terminated.", "Database Connection Fail", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        Compress objCompress = new Compress();
                    }

                    DataTable table = resultsSetting.Tables["PBX"];
                    // Only the first row is used. An empty result throws here and lands in the
                    // outer catch, leaving XMLPath null. Example: path "C:\App\Language\" plus
                    // "fr.xml" gives "C:\App\Language\fr.xml".
                    XMLPath = path + table.Rows[0]["filename"].ToString();
                    
                }
                catch (Exception ex)
                {
                    // Every failure, including opening the connection, is only logged, so the
                    // object is still built and GetText returns the default strings.
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                }
                finally
                {
                    cnn.Close();
                }
            }
        }
        #endregion

        #region GetText
        /*PURPOSES: To get the message of the given item from the language resource file.
        RETURN: string*/

        public string GetText(string defaultString, string item)
        {
            // Returned unchanged when the file is absent, fails to load, or has no non-empty
            // message for the item.
            string message = defaultString;

            // File.Exists is false for a folder path, so a blank filename reaches the else-if.
            // There, the GetFileName check stops the prompt.
            if (File.Exists(XMLPath))
            {
                gotFile = true;
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading does not fetch external resources that the file
                // references.
                doc.XmlResolver = null;
                try
                {
                    doc.Load(XMLPath);
                    //Select Only Category Nodes
                    XmlNodeList categoryNodes = doc.SelectNodes("//category/item");
                    foreach (XmlNode node in categoryNodes)
                    {
                        XmlNodeReader reader = new XmlNodeReader(node);

                        //To Read each node
                        
                        string _id = "";
                        // Walks one item's subtree. The id read from the item element is kept
                        // until a message element is reached, and is compared after the literal
                        // text \r\n is turned into a real line break.
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "item")
                            {
                                _id = reader.GetAttribute("id");
                                _id = _id.Replace("\\r\\n", "\r\n");
                                _id = _id.Replace("\\r\\n\\r\\n", "\r\n");
                            }
                            //Check if id is equal to the item look for messages
                            else if (reader.Name == "message" && _id == item)
                            {
                                // An empty message leaves the current value in place.
                                string _message = reader.ReadString();
                                if (_message != "")
                                {
                                    message = _message;
                                    message = message.Replace("\\r\\n", "\r\n");
                                    message = message.Replace("\\r\\n\\r\\n", "\r\n");
                                }
                                // This leaves only the while loop; the foreach goes on. If an id
                                // appears in several items, the last non-empty message wins.
                                break;
                            }
                        }
                    }
                }
                catch (XmlException)
                {
                }
                catch (IOException)
                {
                }
            }
            else if (gotFile && objSettings.displayLanguageID != 100 && XMLPath != null && Path.GetFileName(XMLPath) != "")
            {
                // Shown once while gotFile stays false. Language ID 100 and a blank filename skip
                // it.
                MessageBox.Show("The language resource file " + XMLPath + " was not found.\nEnglish will be displayed.", "File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                gotFile = false;
                objLog.Debug("Multilingual Class", "GetText", "172", "The selected language file is missing");

                
                using (SQLiteConnection cnn = new SQLiteConnection("Data Source =" + ConstantValue.databasePath))
                {
                    try
                    {
                        
                        // Reloads the ID, because the initial constructor path never called
                        // GetLanguageID on this Settings object.
                        objSettings.GetLanguageID();
                        // For any language other than 10, only the settings row is rewritten.
                        if (objSettings.displayLanguageID != 10)
                        {
                            cnn.SetPassword(ConstantValue.casPassWord);
                            cnn.Open();
                            string query = "update settings  set Display_Languages = 1, Display_Pre_Add =0";
                            SQLiteCommand sqlcmd = new SQLiteCommand(query, cnn);
                            sqlcmd.ExecuteNonQuery();
                        }
                        else
                        {
                            cnn.SetPassword(ConstantValue.casPassWord);
                            cnn.Open();
                            // For ID 10, the English row's filename is also blanked. Later paths
                            // then end at the folder, and the GetFileName check stops the prompt
                            // from repeating.
                            string query = "update languages set filename = '' where ID = 10";
                            SQLiteCommand sqlcmd = new SQLiteCommand(query, cnn);
                            sqlcmd.ExecuteNonQuery();
                            query = "update settings  set Display_Languages = 1, Display_Pre_Add =0";
                            sqlcmd = new SQLiteCommand(query, cnn);
                            sqlcmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
            }

            // Every branch ends here; a missing file still returns the caller's default.
            return message;

        }
        #endregion

        #region CheckText
        /*PURPOSES: Check if the language resource file is missing or corrupted.
        RETURN: bool*/

        public bool CheckText(string XMLPath)
        {
            // Only XmlException yields false. Other load errors, such as a missing file, are not
            // caught here and reach the caller.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(XMLPath);
            }
            catch (XmlException)
            {
                return false;
            }
            return true;
        }
        #endregion 

        #region GetCultureInfo
        /*PURPOSES: To display the currency change with the languages that were select.
        RETURN: string*/

        public string GetCultureInfo()
        {
            string cultureinfo = "";

            if (File.Exists(XMLPath))
            {
                gotFile = true;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                
                try
                {
                   
                    doc.Load(XMLPath);
                    // Any exception while loading or reading this node is swallowed by the catch
                    // below, leaving the empty string.
                    XmlNode node = doc.SelectSingleNode("//descriptor/culture_info");
                    XmlReader reader = new XmlNodeReader(node);
                    while (reader.Read())
                    {
                        // Each node that has a value overwrites cultureinfo, so the last one read
                        // is returned.
                        if (reader.HasValue)
                        {
                            cultureinfo = reader.ReadString();
                            
                        }
                    }
                }
                catch (Exception)
                {
                }
                return cultureinfo;
            }
            // A missing file returns empty without changing gotFile or showing any prompt.
            return "";
        }

        #endregion
    }
}
