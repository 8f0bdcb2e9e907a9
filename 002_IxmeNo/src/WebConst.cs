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
                DB_CONN = "Data Source=\"" + Directory.GetParent(HttpContext.Current.Server.MapPath("")).ToString() + "\\cas.db\"";
                DEMO_DB_CONN = "Data Source=\"" + Directory.GetParent(HttpContext.Current.Server.MapPath("")).ToString() + "\\demo_cas.db\"";
                DATA = HttpContext.Current.Server.MapPath("~//Data//");
                DEMO_DATA = HttpContext.Current.Server.MapPath("~//Data//Demo//");
                LANGUAGE = Directory.GetParent(HttpContext.Current.Server.MapPath("")).ToString()  + "\\Language\\";
                DEBUG_LOG = Directory.GetParent(HttpContext.Current.Server.MapPath("")).ToString() + "\\Log\\Debug\\";
                ERROR_LOG = Directory.GetParent(HttpContext.Current.Server.MapPath("")).ToString() + "\\Log\\Error\\WebClient\\";
                SETTINGS_INI = Directory.GetParent(HttpContext.Current.Server.MapPath("")).ToString() + "\\Limitation.ini";
                HELP_FILE_EN = "Call_Charge_Calculation_Help-EN.pdf";
                HELP_FILE_DE = "Call_Charge_Calculation_Help-DE.pdf";
                HELP_FILE_ES = "Call_Charge_Calculation_Help-ES.pdf";
                HELP_FILE_FR = "Call_Charge_Calculation_Help-FR.pdf";
                HELP_FILE_IT = "Call_Charge_Calculation_Help-IT.pdf";
                HELP_FILE_US = "Call_Charge_Calculation_Help-US.pdf";
                DB_PWD = "1234";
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
    }
}
