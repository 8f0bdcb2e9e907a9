/*
 * Builds the connection strings and folder paths the site uses, once per app domain in the static
 * constructor, from the site's own folder and its parent. Database files, the language folder, the
 * log folders and Limitation.ini live in the parent folder, while Data and Data/Demo live inside
 * the site folder. Folder values end with a separator so a file name can be appended directly. If
 * a step throws, the empty catch leaves that field and every field assigned after it null, while
 * the const fields are unaffected.
 */
using System.IO;
using System.Web;

namespace IxmeNo
{
    public static class WebConst
    {
        static WebConst()
        {
            try
            {
                // The site's folder, and its parent: the install folder of the service and the
                // desktop client (cas.db, Limitation.ini, Language, Log). Real separators, since
                // the native SQLite open and the site's own paths are not mapped by MONO_IOMAP.
                string site = HttpRuntime.AppDomainAppPath;
                // AppDomainAppPath ends with a separator, and Directory.GetParent on such a path
                // returns the folder itself, so the separator is trimmed first. For example,
                // "/srv/app/web/" gives the parent "/srv/app".
                string parent = Directory.GetParent(site.TrimEnd(Path.DirectorySeparatorChar)).ToString();
                string sep = Path.DirectorySeparatorChar.ToString();
                // The path is quoted so spaces stay part of the Data Source value; for example,
                // Data Source="/srv/app/cas.db".
                DB_CONN = "Data Source=\"" + Path.Combine(parent, "cas.db") + "\"";
                DEMO_DB_CONN = "Data Source=\"" + Path.Combine(parent, "demo_cas.db") + "\"";
                DATA = Path.Combine(site, "Data") + sep;
                DEMO_DATA = Path.Combine(site, "Data", "Demo") + sep;
                LANGUAGE = Path.Combine(parent, "Language") + sep;
                DEBUG_LOG = Path.Combine(parent, "Log", "Debug") + sep;
                ERROR_LOG = Path.Combine(parent, "Log", "Error", "WebClient") + sep;
                SETTINGS_INI = Path.Combine(parent, "Limitation.ini");
                // File names only, with no folder attached.
                HELP_FILE_EN = "Call_Charge_Calculation_Help-EN.pdf";
                HELP_FILE_DE = "Call_Charge_Calculation_Help-DE.pdf";
                HELP_FILE_ES = "Call_Charge_Calculation_Help-ES.pdf";
                HELP_FILE_FR = "Call_Charge_Calculation_Help-FR.pdf";
                HELP_FILE_IT = "Call_Charge_Calculation_Help-IT.pdf";
                HELP_FILE_US = "Call_Charge_Calculation_Help-US.pdf";
                DB_PWD = "1234";
                // A DateTime format string that yields 14 digits, from the four-digit year down to
                // the seconds.
                CSV_FILENAME_FORMAT = "yyyyMMddHHmmss";
            }
            catch
            {
            }
            
        }

        public static string DB_CONN;
        public static string DEMO_DB_CONN;
        public static string DATA;
        public static string DEMO_DATA;
        public static string LANGUAGE;
        public static string DEBUG_LOG;
        public static string ERROR_LOG;
        public static string SETTINGS_INI;
        public static string HELP_FILE_EN;
        public static string HELP_FILE_DE;
        public static string HELP_FILE_ES;
        public static string HELP_FILE_FR;
        public static string HELP_FILE_IT;
        public static string HELP_FILE_US;
        public static string DB_PWD;
        public static string CSV_FILENAME_FORMAT;
        /// <summary>
        /// Declared as constants, so they hold their values even if the static constructor fails.
        /// </summary>
        public const string LOG_START = ": Start";
        public const string LOG_END = ": End";
    }
}
