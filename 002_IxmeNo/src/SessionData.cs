/*
 * Holds the session keys the pages use, each paired with the value returned when the session has
 * nothing usable under that key, plus two static helpers that read and write entries.
 * GetSessionData keeps a stored value only when it is non-null and of type T; otherwise it writes
 * the default into the session, so a read also initialises the entry. SetIntSessionData overwrites
 * an entry with any object. Keys are plain strings, so two constants with equal text address one
 * entry. T only types the helpers, and the constants carry the same values whatever T is.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.SessionState;

namespace IxmeNo
{
    /// <summary>
    /// This is the class to manage (GET/SET) the Session Data
    /// </summary>
    public class SessionData<T>
    {
        /// <summary>
        /// The trailing type comments name what is stored under each key; GetSessionData must be
        /// called with that T, because a value of another type fails the type test and is replaced
        /// by the default.
        /// </summary>
        public const String USER_USERNAME = "USER_USERNAME"; // STRING
        /// <summary>
        /// Non-const defaults are static fields, and a generic class has a separate copy of each
        /// per constructed type, so SessionData&lt;string&gt;.DEFAULT_USER_USERNAME and
        /// SessionData&lt;int&gt;.DEFAULT_USER_USERNAME are two different fields.
        /// </summary>
        public static String DEFAULT_USER_USERNAME = String.Empty;

        public const String USER_COUNTER = "USER_COUNTER"; // INT
        public const int DEFAULT_USER_COUNTER = -1;

        public const String USER_SESSION = "USER_SESSION"; // STRING
        public static String DEFAULT_USER_SESSION = String.Empty;

        public const String LOGIN_STATUS = "LOGIN_STATUS"; // INT
        public const String DEMO_MODE = "DEMO_MODE"; // BOOL

        public const int DEFAULT_LOGIN_STATUS = 0;
        public const bool DEFAULT_DEMO_MODE = false;

        public const String CONTACT_LIST_RETURN_VALUE = "CONTACT_LIST_RETURN_VALUE"; // INT
        public const ERROR DEFAULT_LIST_RETURN_VALUE = ERROR.ERR_NO;

        public const String MAIN_TOTAL_RECORD = "MAIN_TOTAL_RECORD"; // INT
        public const String MAIN_PBX_ID = "MAIN_PBX_ID"; // INT
        public const String MAIN_FILTER_PBX = "MAIN_FILTER_PBX"; // STRING
        public const String MAIN_FILTER_SECTION = "MAIN_FILTER_SECTION"; // STRING
        public const String MAIN_FILTER_EXT = "MAIN_FILTER_EXT"; // STRING
        public const String MAIN_FILTER_CALLTYPE = "MAIN_FILTER_CALLTYPE"; // STRING
        public const String MAIN_FILTER_START_DATE = "MAIN_FILTER_START_DATE"; // LONG
        public const String MAIN_FILTER_END_DATE = "MAIN_FILTER_END_DATE"; // LONG
        public const String MAIN_TOTAL = "MAIN_TOTAL"; // TIMESPAN STRING
        public const String MAIN_GRIDVIEW_CURRENTPAGE = "MAIN_GRIDVIEW_CURRENTPAGE"; // INT
        public const String MAIN_GRIDVIEW_FIRSTPAGE = "MAIN_GRIDVIEW_FIRSTPAGE"; // INT
        public const String MAIN_GRIDVIEW_LASTPAGE = "MAIN_GRIDVIEW_LASTPAGE"; // INT

        public const String MAIN_DATASET = "MAIN_DATASET"; // DATASET

        /// <summary>
        /// The pager defaults give current page 1, first page 1 and last page 10 in a session that
        /// has stored nothing yet.
        /// </summary>
        public const int DEFAULT_LIST_MAIN_TOTAL_RECORD = -1;
        public const int DEFAULT_LIST_MAIN_PBX_ID = -1;
        public const String DEFAULT_LIST_MAIN_FILTER_PBX = "";
        public const String DEFAULT_LIST_MAIN_FILTER_SECTION = "";
        public const String DEFAULT_LIST_MAIN_FILTER_EXT = "";
        public const String DEFAULT_LIST_MAIN_FILTER_CALLTYPE = "";
        /// <summary>
        /// Date filters are stored as long values; -1 is what a read returns before any date has
        /// been stored.
        /// </summary>
        public const long DEFAULT_LIST_MAIN_FILTER_START_DATE = -1;
        public const long DEFAULT_LIST_MAIN_FILTER_END_DATE = -1;
        public const String DEFAULT_LIST_MAIN_TOTAL = "0";
        public const int DEFAULT_LIST_MAIN_GRIDVIEW_CURRENTPAGE = 1;
        public const int DEFAULT_LIST_MAIN_GRIDVIEW_FIRSTPAGE = 1;
        public const int DEFAULT_LIST_MAIN_GRIDVIEW_LASTPAGE = 10;

        /// <summary>
        /// Each read of an object default (DataSet, Hashtable, ColorSettings) gives a new object,
        /// so no two sessions that fall back to it share one.
        /// </summary>
        public static DataSet DEFAULT_LIST_MAIN_DATASET { get { return new DataSet(); } }

        // For Total page
        public const String TOTAL_PBX = "TOTAL_PBX"; // STRING
        public const String TOTAL_SECTION = "TOTAL_SECTION"; // STRING
        public const String TOTAL_START_DATE = "TOTAL_START_DATE"; // LONG
        public const String TOTAL_END_DATE = "TOTAL_END_DATE"; // LONG
        public const String TOTAL_DATASET = "TOTAL_DATASET"; // DATASET
        public const String TOTAL_CONTROLS = "TOTAL_CONTROLS"; // TABLE

        // The same keys under the names the Total page uses
        public const String TOTAL_PBX_SES = TOTAL_PBX;
        /// <summary>
        /// Each _SES name is the same string as its counterpart above, so reading through either
        /// name sees the same entry.
        /// </summary>
        public const String TOTAL_SECTION_SES = TOTAL_SECTION;
        public const String TOTAL_START_DATE_SES = TOTAL_START_DATE;
        public const String TOTAL_END_DATE_SES = TOTAL_END_DATE;
        public const String TOTAL_DATASET_SES = TOTAL_DATASET;
        public const String TOTAL_CONTROLS_SES = TOTAL_CONTROLS;
        /// <summary>
        /// These hold the same text as APPLICATION_DECIMAL_TOTAL, APPLICATION_CURRENCY_TOTAL,
        /// APPLICATION_CONNECTION_STRING and APPLICATION_DATA_FOLDER, so they share entries with
        /// those keys.
        /// </summary>
        public const String APPLICATION_DECIMAL_TOTAL_SES = "APPLICATION_DECIMAL_TOTAL";
        public const String APPLICATION_CURRENCY_TOTAL_SES = "APPLICATION_CURRENCY_TOTAL";
        public const String APPLICATION_CONNECTION_STRING_SES = "APPLICATION_CONNECTION_STRING";
        public const String APPLICATION_DATA_FOLDER_SES = "APPLICATION_DATA_FOLDER";

        public const String DEFAULT_TOTAL_PBX = "";
        public const String DEFAULT_TOTAL_SECTION = "";
        public const long DEFAULT_TOTAL_START_DATE = -1;
        public const long DEFAULT_TOTAL_END_DATE = -1;
        public static DataSet DEFAULT_TOTAL_DATASET { get { return new DataSet(); } }
        /// <summary>
        /// With this null default, GetSessionData writes null under the key and returns null until
        /// a table is stored, so callers must check for null.
        /// </summary>
        public static Table DEFAULT_TOTAL_CONTROLS = null;

        // For Application Level
        public const String APPLICATION_PAGE_SELECTED = "APPLICATION_PAGE_SELECTED";
        public const String APPLICATION_CONNECTION_STRING = "APPLICATION_CONNECTION_STRING";
        public const String APPLICATION_RETURN_VALUE = "APPLICATION_RETURN_VALUE"; //BOOLEAN
        public const String APPLICATION_STATUS = "APPLICATION_STATUS"; //INT
        public const String APPLICATION_OPERATION_TYPE = "APPLICATION_OPERATION_TYPE"; //OBJECT
        public const String APPLICATION_SETTING = "APPLICATION_SETTING"; //HASHTABLE
        public const String APPLICATION_COLOR_SETTING = "APPLICATION_COLOR_SETTING"; //COLOR SETTINGS
        public const String APPLICATION_DECIMAL_TOTAL = "APPLICATION_DECIMAL_TOTAL";
        public const String APPLICATION_DECIMAL_MAIN = "APPLICATION_DECIMAL_MAIN";
        public const String APPLICATION_CURRENCY_TOTAL = "APPLICATION_CURRENCY_TOTAL";
        public const String APPLICATION_CURRENCY_MAIN = "APPLICATION_CURRENCY_MAIN";
        public const String APPLICATION_ROWS_PER_PAGE = "APPLICATION_ROWS_PER_PAGE";
        public const String APPLICATION_LANGUAGE = "APPLICATION_LANGUAGE";
        public const String APPLICATION_LANGUAGE_CHANGED_FLAG = "APPLICATION_LANGUAGE_CHANGED_FLAG";
        public const String APPLICATION_DATA_FOLDER = "APPLICATION_DATA_FOLDER";

        /// <summary>
        /// Read from WebConst when each closed SessionData&lt;T&gt; type is first initialised;
        /// every such type keeps its own copy.
        /// </summary>
        public static String DEFAULT_APPLICATION_CONNECTION_STRING = WebConst.DB_CONN;
        public const bool DEFAULT_APPLICATION_RETURN_VALUE = false;
        public const int DEFAULT_APPLICATION_STATUS = 0;
        public const OperationTypeEnum DEFAULT_APPLICATION_OPERATION_TYPE = OperationTypeEnum.NONE;
        public static System.Collections.Hashtable DEFAULT_APPLICATION_SETTING { get { return new System.Collections.Hashtable(); } }
        public static ColorSettings DEFAULT_APPLICATION_COLOR_SETTING { get { return new ColorSettings(); } }
        public const int DEFAULT_APPLICATION_DECIMAL_TOTAL = 0;
        public const int DEFAULT_APPLICATION_DECIMAL_MAIN = 0;
        public const String DEFAULT_APPLICATION_CURRENCY_TOTAL = "";
        public const String DEFAULT_APPLICATION_CURRENCY_MAIN = "";
        public const int DEFAULT_APPLICATION_ROWS_PER_PAGE = 20;
        public const int DEFAULT_APPLICATION_LANGUAGE = 1;
        public const int DEFAULT_APPLICATION_LANGUAGE_CHANGED_FLAG = 0;
        public static String DEFAULT_APPLICATION_DATA_FOLDER = WebConst.DATA;

        public const String SELECTED_TABLE = "SELECTED_TABLE";
        public const String SELECTED_PBX = "SELECTED_PBX";
        public const String SELECTED_PBX_NAME = "SELECTED_PBX_NAME";
        public const String SELECTED_OPE = "SELECTED_OPE";
        public const int DEFAULT_SELECTED_TABLE = 1;
        public const int DEFAULT_SELECTED_PBX = 0;
        public const String DEFAULT_SELECTED_PBX_NAME = "";
        /// <summary>
        /// Matches the "O" value in the operation list of the time table multi-setting page, which
        /// offers "O", "P" and "E".
        /// </summary>
        public const String DEFAULT_SELECTED_OPE = "O";
        public static System.Data.DataSet DEFAULT_CO_DATASET { get { return new System.Data.DataSet(); } }

        public const String CO_DATASET = "CO_DATASET";

        public static System.Data.DataSet DEFAULT_CHARGE_TABLE_DATASET { get { return new System.Data.DataSet(); } }
        public static System.Data.DataSet DEFAULT_CHARGE_TABLE_LEADING_DIGIT_DATASET { get { return new System.Data.DataSet(); } }
        public const String CHARGE_TABLE_DATASET = "CHARGE_TABLE_DATASET";
        public const String CHARGE_TABLE_LEADING_DIGIT_DATASET = "CHARGE_TABLE_LEADING_DIGIT_DATASET";
        public const String CHARGE_TABLE_SELECTED_TABLE_NAME = "CHARGE_TABLE_SELECTED_TABLE_NAME";
        public const String DEFAULT_CHARGE_TABLE_SELECTED_TABLE_NAME = "";

        public static System.Data.DataSet DEFAULT_TIME_TABLE_DATASET { get { return new System.Data.DataSet(); } }
        public static System.Data.DataSet DEFAULT_TIME_SETTING_DATASET { get { return new System.Data.DataSet(); } }
        public static System.Data.DataSet DEFAULT_TIME_SETTING_DATASET_TEMP { get { return new System.Data.DataSet(); } }
        public const String TIME_TABLE_DATASET = "TIME_TABLE_DATASET";
        public const String TIME_TABLE_SELECTED_TABLE = "TIME_TABLE_SELECTED_TABLE";
        public const String TIME_SETTING_DATASET = "TIME_SETTING_DATASET";
        public const String TIME_SETTING_DATASET_TEMP = "TIME_SETTING_DATASET_TEMP";
        /// <summary>
        /// -1 is what a read returns while no time table has been chosen in this session.
        /// </summary>
        public const int DEFAULT_TIME_TABLE_SELECTED_TABLE = -1;

        public static DataSet DEFAULT_HOLIDAY_TABLE_DATASET { get { return new DataSet(); } }
        public const String HOLIDAY_TABLE_DATASET = "HOLIDAY_TABLE_DATASET";

        public const String CALL_CHARGE_COPY_SOURCE = "CALL_CHARGE_COPY_SOURCE";
        public const int DEFAULT_CALL_CHARGE_COPY_SOURCE = -1;

        /// <summary>
        /// This method is used to get and set the session value of a specific key
        /// </summary>
        public static T GetSessionData(HttpSessionState session, String key, T defaultValue)
        {
            // Read once for the type test; the cast below reads the entry again.
            Object actualValue = session[key];
            T retValue = defaultValue;
            // A value type T works through boxing: a boxed 5 under USER_COUNTER passes the test
            // for int and 5 is returned, while a string "5" under the same key fails it, so -1 is
            // returned and also written over the string.
            if ((actualValue != null) && (actualValue is T))
            {
                retValue = (T)session[key];
            }
            else
            {
                // The default object itself is placed in the session; the object defaults are
                // new objects at each read, so the session holds an object of its own.
                session[key] = retValue;
            }
            return retValue;
        }

        /// <summary>
        /// This method is used to set the session value of a specific key
        /// </summary>
        public static void SetIntSessionData(HttpSessionState session, String key, Object value)
        {
            // Stores the value as given, of any type, with no check against the type noted for the
            // key; the time table page saves a DataSet through it.
            session[key] = value;
        }
    }
}
