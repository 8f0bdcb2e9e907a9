using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Xml;

namespace IxmeNo
{
    /// <summary>
    /// Display language of the web site. Reads the same language resource XML files as the
    /// desktop client: the Languages row of an ID names a file in the Language folder of the
    /// install folder, its //category/item[@id]/message elements translate the English texts and
    /// //descriptor/culture_info names its culture. A language without a file (English) keeps the
    /// English texts.
    /// </summary>
    public class Multilingual
    {
        private Dictionary<string, string> messages = new Dictionary<string, string>();
        private string cultureInfo = "";

        /// <summary>
        /// Loads the language file of the given language ID. Throws when the database or the
        /// named file cannot be read; the texts then stay English.
        /// </summary>
        public void ReloadXML(int languageId)
        {
            messages = new Dictionary<string, string>();
            cultureInfo = "";

            string filename = "";
            using (SQLiteConnection conn = new SQLiteConnection(WebConst.DB_CONN))
            {
                conn.SetPassword(WebConst.DB_PWD);
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("SELECT filename FROM Languages WHERE ID = @id", conn);
                cmd.Parameters.Add("@id", System.Data.DbType.Int32).Value = languageId;
                filename = Convert.ToString(cmd.ExecuteScalar());
            }
            if (filename == "")
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(Path.Combine(WebConst.LANGUAGE, filename));

            Dictionary<string, string> loaded = new Dictionary<string, string>();
            foreach (XmlNode item in doc.SelectNodes("//category/item"))
            {
                XmlAttribute id = item.Attributes["id"];
                XmlNode message = item.SelectSingleNode("message");
                if (id == null || message == null || message.InnerText == "")
                {
                    continue;
                }
                string key = id.Value.Replace("\\r\\n", "\r\n");
                if (!loaded.ContainsKey(key))
                {
                    loaded.Add(key, message.InnerText.Replace("\\r\\n", "\r\n"));
                }
            }
            XmlNode culture = doc.SelectSingleNode("//descriptor/culture_info");
            messages = loaded;
            cultureInfo = (culture == null) ? "" : culture.InnerText.Trim();
        }

        /// <summary>
        /// The translation of an English text, or the text itself.
        /// </summary>
        public string GetText(string text)
        {
            string message;
            if (text != null && messages.TryGetValue(text, out message))
            {
                return message;
            }
            return text;
        }

        /// <summary>
        /// The culture name of the loaded language, "" when it names none.
        /// </summary>
        public string GetCultureInfo()
        {
            return cultureInfo;
        }

        /// <summary>
        /// The display language currently set in the settings (Display_Languages), 1 when it
        /// cannot be read.
        /// </summary>
        public int GetLanguageID()
        {
            int iLanguageId = 1;
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(WebConst.DB_CONN))
                {
                    conn.SetPassword(WebConst.DB_PWD);
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand("SELECT Display_Languages FROM settings", conn);
                    if (!int.TryParse(Convert.ToString(cmd.ExecuteScalar()), out iLanguageId))
                    {
                        iLanguageId = 1;
                    }
                }
            }
            catch (Exception)
            {
            }
            return iLanguageId;
        }
    }
}
