using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Text;
using System.Web.Caching;
using System.Threading;
using System.Drawing;
using System.IO;

namespace IxmeNo
{
    public class LoginPage : Page
    {
        /// <summary>
        /// Target of ShowMessage's server transfer; the message and error flag are added as query
        /// string values, which ShowErrorIfPresent reads on arrival.
        /// </summary>
        public const string Path = "~/Default.aspx";
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Image img_error;
        protected Label lbl_login_msg;
        protected Label lbl_username;
        protected TextBox tbx_username;
        protected Label lbl_password;
        protected TextBox tbx_password;
        protected CheckBox chk_demo;
        protected Button btn_login;
        protected Label lbl_footer;
        /// <summary>
        /// Translation table reloaded in Page_Load for the configured language; GetText takes the
        /// displayed text itself as its lookup key.
        /// </summary>
        Multilingual objMultilingual = new Multilingual();
        Log logger = new Log(WebConst.SETTINGS_INI);
        /// <summary>
        /// Static, so every request in the application domain shares one lock; SaveRetry and
        /// SaveActiveSession hold it, so their user-row updates run one at a time within this
        /// process.
        /// </summary>
        static readonly Object databaseLock = new Object();
        /// <summary>
        /// Filled by IsUserValid from the users row: strNextRetry is a string of file-time ticks
        /// and strPassword is the stored hash that Login compares against.
        /// </summary>
        string strNextRetry = "", strPassword = "";
        /// <summary>
        /// Defaults used until GetMaxRetry reads the INI: iInterval is the lockout length in
        /// minutes, iMaxRetry the number of failed attempts allowed, and iTimeout the session
        /// timeout in seconds; iRetryCount and iCurrentSession come from the users row.
        /// </summary>
        int iInterval = 10, iMaxRetry = 3, iCurrentSession,iRetryCount = 0,iTimeout=600;
        public string callback;

        /// <summary>
        /// Runs on every request, postbacks included, so the language is looked up and the
        /// translation table reloaded before any click handler uses it.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.GENERAL, "Ln 51", "Page_Load: Start");
            lbl_footer.Text = "© Contoso Telecom Inc. 2008";
            try
            {
                // Always reads the normal database, whatever the demo checkbox says, because
                // GetLanguageID opens WebConst.DB_CONN directly rather than the session connection
                // string.
                int language = GetLanguageID(); 
                SessionData<int>.SetIntSessionData(this.Page.Session, "APPLICATION_LANGUAGE", language);
                objMultilingual.ReloadXML(language);
            }
            catch (SQLiteException)
            {
                // Only an alert is shown; the page keeps loading with whatever language state it
                // already had.
                this.ShowError("Please check database.", false);
            }
            catch
            {
                this.ShowError("Fail to load language file. Defaults to English.", false);
            }

            // Captions and client handlers are set up only on the first request, and a message
            // passed in the query string is shown only then.
            if (!IsPostBack)
            {
                SetLanguage();
                // Attaches browser-side handlers by function name; the page markup must provide
                // those script functions.
                tbx_password.Attributes.Add("onblur", "CheckInput(this, event);");
                tbx_password.Attributes.Add("onfocus", "SelectInput(this, event);");

                this.ShowErrorIfPresent();
            }
            logger.Debug(DEBUGLOG.GENERAL, "Ln 75", "Page_Load: End");            
        }

        /// <summary>
        /// Reads the form, runs Login, and on status 1 stores the demo flag and redirects; any
        /// other status is shown as a message.
        /// </summary>
        protected void btn_login_Click(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.GENERAL,"Ln 88", "btn_login_Click: Start");
            String strUsername = tbx_username.Text;
            String strPassword = tbx_password.Text;
            Boolean blnDemoMode = chk_demo.Checked;
            int iIndex = Login(strUsername, strPassword, blnDemoMode);
            if (iIndex == 1)
            {
                logger.Debug(DEBUGLOG.GENERAL, "Ln 88", "Login Status: 1");
                logger.Debug(DEBUGLOG.GENERAL, "Ln 88", "btn_login_Click: End");
                if (blnDemoMode == true)
                {
                    // Stored under DEMO_MODE, beside the connection string and data folder that
                    // Login has already put in session for the chosen mode.
                    SessionData<Boolean>.SetIntSessionData(Session, "DEMO_MODE", true);
                }
                else
                {
                    SessionData<Boolean>.SetIntSessionData(Session, "DEMO_MODE", false);
                }
                
                // Response.Redirect with one argument ends the response, so the closing debug line
                // below does not run after a successful login.
                Response.Redirect("~/Main.aspx");
            }
            else
            {
                ShowLoginErrorMessage(iIndex);             
            }
            logger.Debug(DEBUGLOG.GENERAL, "Ln 88", "btn_login_Click: End");
        }

        /// <summary>
        /// Maps a Login status to label text. Codes 5 and 6 give the same message, so the page does
        /// not reveal whether the name or the password was wrong. Code 0 shows nothing, and codes
        /// outside 0 to 7 leave the label unchanged.
        /// </summary>
        protected void ShowLoginErrorMessage(int status)
        {
            switch (status)
            {
                    case 0:      //Default
                    break;
                
                    case 1:      //Access Granted
                        // btn_login_Click handles status 1 itself and calls this method only for
                        // the other codes.
                        Response.Redirect("~/Main.aspx");
                        break;  
              
                    case 2:      //Maximum Users
                        lbl_login_msg.Text = objMultilingual.GetText("Maximum number of users exceeded.");
                    break;
                
                    case 3:      //User Suspended
                        lbl_login_msg.Text = objMultilingual.GetText("User suspended.");
                    break;
                
                    case 4:      //Error Suspending User, Save Errors
                        lbl_login_msg.Text = objMultilingual.GetText("Please check database.");
                    break;
                
                    case 5:      //Invalid User
                        lbl_login_msg.Text = objMultilingual.GetText("Invalid user or password.");
                    break;
                
                    case 6:      //Invalid Password
                        lbl_login_msg.Text = objMultilingual.GetText("Invalid user or password.");
                    break;

                    case 7:      //Demo Mode User Exist
                        lbl_login_msg.Text = objMultilingual.GetText("Only one user allowed in demo mode.");
                    break;
            }

        }

        /// <summary>
        /// Returns 1 granted, 2 user limit reached, 3 suspended, 4 database or settings failure, 5
        /// unknown user, 6 wrong password, 7 demo already in use. The checks run in a fixed order
        /// (demo occupancy, user limit, user lookup, suspension window, retry limit, password), and
        /// any of them can end the call early.
        /// </summary>
        public int Login(string username, string password, bool demo)
        {
            logger.Debug(DEBUGLOG.GENERAL, "Ln 171", "Login: Start");
            string cacheUser = username;
            // An empty result means this key has no live cache entry; that decides later whether
            // the user limit applies and whether a new entry is inserted.
            string cacheSession = Convert.ToString(Page.Cache.Get(cacheUser));

            if (demo == true)
            {
                logger.Debug(DEBUGLOG.GENERAL, "Ln 179", "Demo Mode");
                // The later helpers read the connection string from session, so it must be set
                // before IsUserValid and the save methods run. In demo mode the cache key becomes
                // the shared "Demo", so all demo users share one slot.
                SessionData<String>.SetIntSessionData(Session, "APPLICATION_CONNECTION_STRING", WebConst.DEMO_DB_CONN);
                SessionData<String>.SetIntSessionData(Session, "APPLICATION_DATA_FOLDER", WebConst.DEMO_DATA);
                cacheUser = "Demo";
                cacheSession = Convert.ToString(Page.Cache.Get(cacheUser));
            }
            else
            {
                logger.Debug(DEBUGLOG.GENERAL, "Ln 184", "Normal Mode");
                SessionData<String>.SetIntSessionData(Session, "APPLICATION_CONNECTION_STRING", WebConst.DB_CONN);
                SessionData<String>.SetIntSessionData(Session, "APPLICATION_DATA_FOLDER", WebConst.DATA);
            }

            // Checked before the user limit, so a second demo login gets status 7 even when the
            // cache is below the limit.
            if (demo == true && this.IsDemoLoggedIn())
            {
                logger.Debug(DEBUGLOG.GENERAL, "Ln 192", "Demo mode user exist [Status:7]");
                return 7;  //Demo Mode User Exists
            }

            // A user whose key is already cached gets past a full limit, since signing in again
            // adds no new entry.
            if (this.IsMaxUser())
            {
                if (String.IsNullOrEmpty(cacheSession))
                {
                    logger.Debug(DEBUGLOG.GENERAL, "Ln 192", "Maximum user exceeded [Status:2]");
                    return 2;  //Maximum Users
                }
            }

            // Besides checking that the name exists, this loads the fields the steps below rely
            // on; if it were skipped they would see stale or default values.
            if (this.IsUserValid(username))
            {
                if (this.IsUserSuspended())
                {
                    logger.Debug(DEBUGLOG.GENERAL, "Ln 202", "User suspended [Status:3]");
                    return 3;  //User Suspended
                }

                // Also refreshes iInterval and iTimeout from the INI as a side effect; the lockout
                // and the cache insert below use both.
                int iRetry = GetMaxRetry();

                // Example with the defaults: once three failures are stored, the next attempt
                // lands here before the password is checked. The count is reset to 0 and the
                // next-retry time set to now plus 10 minutes, so logins get status 3 until that
                // time.
                if (iRetryCount >= iRetry)
                {
                    logger.Debug(DEBUGLOG.GENERAL, "Ln 216", "User suspended [Status:3]");

                    TimeSpan interval = new TimeSpan(0, iInterval, 0);
                    DateTime date = DateTime.Now;
                    DateTime newDate = date.Add(interval);
                    // ToFileTime converts local time to UTC file-time ticks, which matches
                    // IsUserSuspended reading them back with FromFileTimeUtc and ToLocalTime.
                    long ticks = newDate.ToFileTime();
                    // Local variable that hides the field; only the lockout time is saved here,
                    // while the success path below uses the field value read from the database.
                    String strNextRetry = ticks.ToString();

                    if (!this.SaveRetry(0, strNextRetry))
                    {
                        logger.Debug(DEBUGLOG.GENERAL, "Ln 226", "Error suspending user [Status:4]");
                        return 4;  /* Error suspending user */
                    }
                    else
                    {
                        return 3; /* User suspended */
                    }
                }
                else
                {
                    // Compares text with the stored hash, so stored values must have exactly the
                    // format SHA1Hash produces.
                    if (strPassword == SHA1Hash(password))
                    {
                        //Save User Color Settings
                        if (!this.GetUserSettings(username))
                        {
                            // GetUserSettings returns false on a database error or a non-numeric
                            // display value, and Login reports that as status 4.
                            logger.Debug(DEBUGLOG.GENERAL, "Ln 241", "User suspended [Status:3]");
                            return 4;  /* Error suspending user */
                        }

                        // Only a key without a live cache entry gets a fresh session number and a
                        // new cache entry; a user who is still cached keeps the incremented number
                        // from IsUserValid.
                        if (String.IsNullOrEmpty(cacheSession))
                        {
                            // Example: with active_session stored as 3, a user still in the cache
                            // gets 4, while a user whose entry has expired restarts at 1.
                            this.iCurrentSession = 1;

                            TimeSpan timeout = new TimeSpan(0, 0, this.iTimeout);
                            // Session.Timeout takes whole minutes, so the seconds value is rounded
                            // up: 600 seconds gives 10 minutes and 90 seconds gives 2.
                            this.Session.Timeout = (int)Math.Ceiling(timeout.TotalMinutes);

                            // With a sliding expiration the entry lives iTimeout seconds past its
                            // last access, and NotRemovable keeps it from being evicted under
                            // memory pressure, so IsMaxUser counts it until it expires.
                            this.Page.Cache.Insert(cacheUser, cacheUser, null, System.Web.Caching.Cache.NoAbsoluteExpiration, timeout, CacheItemPriority.NotRemovable, null);
                        }

                        // Both writes must succeed. The retry update keeps the stored next-retry
                        // value and resets the failure count to 0; if the session save fails, the
                        // retry save is skipped by short-circuit evaluation.
                        if (this.SaveActiveSession(this.iCurrentSession, username) && this.SaveRetry(0, this.strNextRetry))
                        {
                            // These session values are set only on status 1; USER_SESSION holds
                            // the session number as text.
                            SessionData<String>.SetIntSessionData(this.Page.Session, "USER_USERNAME", username);
                            SessionData<String>.SetIntSessionData(this.Page.Session, "USER_SESSION", iCurrentSession.ToString());
                            return 1;  /* Access granted */
                        }
                        else
                        {
                            logger.Debug(DEBUGLOG.GENERAL, "Ln 250", "Error save active session [Status:4]");
                            return 4;  /* Error suspending user */
                        }
                    }
                    else
                    {
                        // The failure count is raised and saved together with the current time as
                        // next-retry; that time is already past, so only the count matters until
                        // it reaches the limit.
                        this.iRetryCount += 1;
                        string strRetryCount = DateTime.Now.ToFileTimeUtc().ToString();
                        if (!this.SaveRetry(this.iRetryCount, strRetryCount))
                        {
                            logger.Debug(DEBUGLOG.GENERAL, "Ln 290", "Error save retry [Status:4]");
                            return 4;  /* Error suspending user */
                        }
                        return 6; /* Invalid password */
                    }
                }
            }
            else
            {
                logger.Debug(DEBUGLOG.GENERAL, "Ln 300", "Invalid user [Status:5]");
                return 5; /* Invalid user */
            }
        }

        /// <summary>
        /// Walks only the direct children of form1, so controls nested in containers are not
        /// translated. Types are matched by exact full name, so derived control types are skipped.
        /// </summary>
        protected void SetLanguage()
        {
            foreach (System.Web.UI.Control c in form1.Controls)
            {
                if (c.GetType().ToString() == "System.Web.UI.WebControls.Label")
                {
                    Label lbl = (Label)c;
                    lbl.Text = objMultilingual.GetText(lbl.Text);
                }
                if (c.GetType().ToString() == "System.Web.UI.WebControls.Button")
                {
                    Button btn = (Button)c;
                    btn.Text = objMultilingual.GetText(btn.Text);
                }
                if (c.GetType().ToString() == "System.Web.UI.WebControls.CheckBox")
                {
                    CheckBox chk = (CheckBox)c;
                    chk.Text = objMultilingual.GetText(chk.Text);
                }
            }

        }

        /// <summary>
        /// Hashes the ASCII bytes of the password and writes each byte with format "X", uppercase
        /// hex with no leading zero. For example, bytes 0x0A and 0xFF give "AFF", so results can be
        /// shorter than 40 characters. Non-ASCII characters become '?' before hashing.
        /// </summary>
        private static String SHA1Hash(String pass)
        {
            byte[] buffer = (new SHA1CryptoServiceProvider()).ComputeHash(Encoding.ASCII.GetBytes(pass));
            String strSHA1 = "";
            foreach (byte b in buffer)
            {
                strSHA1 += b.ToString("X");
            }
            return strSHA1;
        }


        /// <summary>
        /// Returns true when a row with the name exists and no exception occurred; a lookup error
        /// gives false.
        /// </summary>
        protected Boolean IsUserValid(string username)
        {
            Boolean blnIsUserValid = false;
            string strActive = "";
            string strConnection = SessionData<string>.GetSessionData(this.Page.Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);
            SQLiteConnection conn = new SQLiteConnection(strConnection);

            try
            {
                conn.SetPassword(WebConst.DB_PWD);
                conn.Open();

                // The name goes in as a parameter rather than being joined into the SQL text; only
                // the first matching row is read.
                SQLiteCommand cmd = new SQLiteCommand("SELECT retry_next,retry_count,password,active_session FROM users WHERE username = @username", conn);
                cmd.Parameters.Add("@username", System.Data.DbType.String).Value = username;

                SQLiteDataReader reader = cmd.ExecuteReader();

                if (reader.HasRows && reader.Read())
                {
                    blnIsUserValid = true;

                    this.strNextRetry = reader.GetValue(0).ToString();
                    this.strPassword = reader.GetValue(2).ToString();
                    strActive = reader.GetValue(3).ToString();

                    // An empty or non-numeric retry count counts as 0 failed attempts.
                    this.iRetryCount = 0;
                    if (reader.GetValue(1).ToString() != "")
                    {
                        if (!int.TryParse(reader.GetValue(1).ToString(), out this.iRetryCount))
                        {
                            this.iRetryCount = 0;
                        }
                    }

                    // An empty next-retry value becomes the current time, which IsUserSuspended
                    // treats as not suspended because it is not in the future.
                    if (this.strNextRetry == "")
                    {
                        this.strNextRetry = DateTime.Now.ToFileTimeUtc().ToString();
                    }

                    // An empty value gives 0, while a non-numeric one gives 1 because one is added
                    // after the failed parse; "5" gives 6.
                    if (strActive == "")
                    {
                        this.iCurrentSession = 0;
                    }
                    else
                    {
                        if (!int.TryParse(strActive, out this.iCurrentSession))
                        {
                            this.iCurrentSession = 0;
                        }

                        this.iCurrentSession += 1;

                    }
                }
                reader.Close();
                
                conn.Close();
            }
            catch (SQLiteException sqlEx)
            {
                logger.Error(sqlEx.Source, sqlEx.StackTrace, sqlEx.Message);
                blnIsUserValid = false;
            }
            catch(Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
                blnIsUserValid = false;
            }
            finally
            {
                // Closing can itself throw; that is ignored so the method still returns its
                // result.
                try
                {
                    if (conn.State != System.Data.ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
                catch
                {
                }
            }

            return blnIsUserValid;
        }

        /// <summary>
        /// Reads strNextRetry as UTC file-time ticks and reports a suspension only while that
        /// moment is in the future; an unparsable value counts as not suspended. IsUserValid must
        /// fill the field first.
        /// </summary>
        protected Boolean IsUserSuspended()
        {
            long lNextRetry = 0;

            bool convert = long.TryParse(this.strNextRetry, out lNextRetry);

            if (convert)
            {
                DateTime retryDate = DateTime.FromFileTimeUtc(lNextRetry).ToLocalTime();
                if (DateTime.Now < retryDate)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares the count loaded by IsUserValid with the limit; calling GetMaxRetry also
        /// refreshes iInterval and iTimeout.
        /// </summary>
        protected Boolean IsMaxRetry()
        {
            if (this.iRetryCount >= this.GetMaxRetry())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Treats the total number of items in the application cache as the number of active
        /// sessions, so any other cached item counts too. If the count cannot be read it is taken
        /// as 0. Example: with a limit of 10, ten cached items gives true.
        /// </summary>
        protected Boolean IsMaxUser()
        {
            int iActiveSession = 0;
            try
            {
                iActiveSession = this.Page.Cache.Count;
            }
            catch
            {
            }

            if (iActiveSession >= this.GetMaxUser())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives true when the cache holds at least one item and the "Demo" key has a non-empty
        /// value; each pass of the loop reads the same key, so the first pass decides the result.
        /// </summary>
        protected Boolean IsDemoLoggedIn()
        {
            int iActiveSession = this.Page.Cache.Count;
            string demo = "";
            for (int i = 0; i < iActiveSession; i++)
            {
                demo = Convert.ToString(Page.Cache.Get("Demo"));
                    if(!String.IsNullOrEmpty(demo))
                    {
                        return true;
                    }                
            }
            return false;
        }

        /// <summary>
        /// Reads the client limit from Client/Connect and falls back to 10 when the value is
        /// missing or non-numeric; exceptions are swallowed.
        /// </summary>
        private int GetMaxUser()
        {
            int iMaxUser = 10;
            try
            {
                if (System.IO.File.Exists(WebConst.SETTINGS_INI))
                {
                    IniFile myIni = new IniFile(WebConst.SETTINGS_INI);

                    if (!int.TryParse(myIni.IniReadValue("Client", "Connect"), out iMaxUser))
                        iMaxUser = 10;
                }
                else
                {
                    // If not present, create new ini and write default values
                    IniFile myIni = new IniFile(WebConst.SETTINGS_INI);
                    // When the INI file is absent it is created with this default set, the same
                    // one GetMaxRetry writes, and the default of 10 is returned; a default changed
                    // here should be changed in both places.
                    myIni.IniWriteValue("errorlog", "Capacity", "10");
                    myIni.IniWriteValue("errorlog", "Filecount", "5");
                    myIni.IniWriteValue("debuglog", "Valid", "1");
                    myIni.IniWriteValue("debuglog", "Capacity", "10");
                    myIni.IniWriteValue("debuglog", "Filecount", "5");
                    myIni.IniWriteValue("Client", "Regist", "10");
                    myIni.IniWriteValue("Client", "Connect", "10");
                    myIni.IniWriteValue("browser", "Session Timeout", "600");
                    myIni.IniWriteValue("browser", "Login Retry", "3");
                    myIni.IniWriteValue("browser", "Login Interval", "10");
                    myIni.IniWriteValue("contact", "Limit", "2000");
                    myIni.IniWriteValue("SMDR", "regist", "100000");
                    myIni.IniWriteValue("LAN connect", "connect", "8");
                    myIni.IniWriteValue("LAN connect", "retry", "15");
                    myIni.IniWriteValue("LAN connect", "interval", "30");
                    myIni.IniWriteValue("LAN connect", "wait", "10");
                    myIni.IniWriteValue("RS232C connect", "connect", "1");
                    myIni.IniWriteValue("RS232C connect", "retry", "15");
                    myIni.IniWriteValue("RS232C connect", "interval", "30");
                    myIni.IniWriteValue("WakeUp", "char", "timed reminder/no answer");
                    myIni.IniWriteValue("WakeUp", "popup", "10");
                    myIni.IniWriteValue("SoundSetting", "MaxValue", "999");
                    myIni.IniWriteValue("WEBserver", "retry", "5");
                    myIni.IniWriteValue("WEBserver", "interval", "30");
                    myIni.IniWriteValue("WEBserver", "waittime", "20");
                    myIni.IniWriteValue("Duplicate SMDR", "records", "150");
                    myIni.IniWriteValue("CAS_WinService", "interval", "30");
                    myIni.IniWriteValue("CAS_WinService", "retry", "5");
                    myIni.IniWriteValue("CAS_WinService", "waittime", "20");
                }
            }
            catch (Exception) { }
            return iMaxUser;
        }

        /// <summary>
        /// Loads the retry limit, the lockout interval in minutes and the session timeout in
        /// seconds into fields, and returns the retry limit. The first two are reset to their
        /// defaults on every call; iTimeout is not, so it keeps its last value when the INI is
        /// absent.
        /// </summary>
        private int GetMaxRetry()
        {
            this.iMaxRetry = 3;
            this.iInterval = 10;

            try
            {
                if (System.IO.File.Exists(WebConst.SETTINGS_INI))
                {
                    IniFile myIni = new IniFile(WebConst.SETTINGS_INI);

                    if (!int.TryParse(myIni.IniReadValue("browser", "Login Retry"), out this.iMaxRetry))
                        this.iMaxRetry = 3;
                    if (!int.TryParse(myIni.IniReadValue("browser", "Login Interval"), out this.iInterval))
                        this.iInterval = 10;
                    if (!int.TryParse(myIni.IniReadValue("browser", "Session Timeout"), out this.iTimeout))
                        this.iTimeout = 600;
                }
                else
                {
                    // If not present, create new ini and write default values
                    IniFile myIni = new IniFile(WebConst.SETTINGS_INI);
                    // Same default set as in GetMaxUser; on this path the defaults set at the top
                    // of the method are what is returned.
                    myIni.IniWriteValue("errorlog", "Capacity", "10");
                    myIni.IniWriteValue("errorlog", "Filecount", "5");
                    myIni.IniWriteValue("debuglog", "Valid", "1");
                    myIni.IniWriteValue("debuglog", "Capacity", "10");
                    myIni.IniWriteValue("debuglog", "Filecount", "5");
                    myIni.IniWriteValue("Client", "Regist", "10");
                    myIni.IniWriteValue("Client", "Connect", "10");
                    myIni.IniWriteValue("browser", "Session Timeout", "600");
                    myIni.IniWriteValue("browser", "Login Retry", "3");
                    myIni.IniWriteValue("browser", "Login Interval", "10");
                    myIni.IniWriteValue("contact", "Limit", "2000");
                    myIni.IniWriteValue("SMDR", "regist", "100000");
                    myIni.IniWriteValue("LAN connect", "connect", "8");
                    myIni.IniWriteValue("LAN connect", "retry", "15");
                    myIni.IniWriteValue("LAN connect", "interval", "30");
                    myIni.IniWriteValue("LAN connect", "wait", "10");
                    myIni.IniWriteValue("RS232C connect", "connect", "1");
                    myIni.IniWriteValue("RS232C connect", "retry", "15");
                    myIni.IniWriteValue("RS232C connect", "interval", "30");
                    myIni.IniWriteValue("WakeUp", "char", "timed reminder/no answer");
                    myIni.IniWriteValue("WakeUp", "popup", "10");
                    myIni.IniWriteValue("SoundSetting", "MaxValue", "999");
                    myIni.IniWriteValue("WEBserver", "retry", "5");
                    myIni.IniWriteValue("WEBserver", "interval", "30");
                    myIni.IniWriteValue("WEBserver", "waittime", "20");
                    myIni.IniWriteValue("Duplicate SMDR", "records", "150");
                    myIni.IniWriteValue("CAS_WinService", "interval", "30");
                    myIni.IniWriteValue("CAS_WinService", "retry", "5");
                    myIni.IniWriteValue("CAS_WinService", "waittime", "20");
                }
            }
            catch (Exception ex) 
            {
                // Logs the error and still returns whatever iMaxRetry holds at that point.
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
            }
            return this.iMaxRetry;
        }

        /// <summary>
        /// Writes the failure count and next-retry value for the name typed in the username textbox
        /// rather than a parameter. Returns true once the commit succeeds, even if no row matched;
        /// any exception gives false.
        /// </summary>
        protected Boolean SaveRetry(int iCount, string strDatetime)
        {
            Boolean blnSaveRetry = false;

            string strConnection = SessionData<string>.GetSessionData(this.Page.Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);

            lock (databaseLock)
            {
                SQLiteConnection conn = new SQLiteConnection(strConnection);
                try
                {
                    conn.SetPassword(WebConst.DB_PWD);
                    conn.Open();

                    // Serializable transaction around a single update, made while databaseLock is
                    // held.
                    SQLiteTransaction sqlTransaction = conn.BeginTransaction(System.Data.IsolationLevel.Serializable);

                    SQLiteCommand command = new SQLiteCommand("UPDATE users SET retry_next = @next, retry_count = @count WHERE username = @user", conn, sqlTransaction);

                    command.Parameters.Add("@next", System.Data.DbType.String).Value = strDatetime;
                    command.Parameters.Add("@count", System.Data.DbType.Int32).Value = iCount;
                    command.Parameters.Add("@user", System.Data.DbType.String).Value = this.tbx_username.Text;
                    command.ExecuteNonQuery();
                    command.Dispose();

                    sqlTransaction.Commit();

                    blnSaveRetry = true;
                    conn.Close();
                }
                catch (Exception)
                {
                    //Error Saving
                }
                finally
                {
                    try
                    {
                        if (conn.State != System.Data.ConnectionState.Closed)
                        {
                            conn.Close();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return blnSaveRetry;
        }

        /// <summary>
        /// Stores the session number in the user's active_session column and returns true only
        /// after the commit; errors are swallowed and give false.
        /// </summary>
        protected Boolean SaveActiveSession(int iActive, string username)
        {
            Boolean blnSaveActive = false;

            lock (databaseLock)
            {
                SQLiteConnection conn = new SQLiteConnection(SessionData<string>.GetSessionData(this.Page.Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING));
                try
                {
                    conn.SetPassword(WebConst.DB_PWD);

                    conn.Open();

                    SQLiteTransaction sqlTransaction = conn.BeginTransaction(System.Data.IsolationLevel.Serializable);

                    SQLiteCommand command = new SQLiteCommand("UPDATE users SET active_session=@active WHERE username = @user", conn, sqlTransaction);

                    command.Parameters.Add("@active", System.Data.DbType.String).Value = iActive;
                    command.Parameters.Add("@user", System.Data.DbType.String).Value = username;
                    command.ExecuteNonQuery();
                    command.Dispose();

                    sqlTransaction.Commit();

                    blnSaveActive = true;
                }
                catch (SQLiteException)
                {
                }
                catch (Exception)
                {
                }
                finally
                {
                    try
                    {
                        conn.Close();
                    }
                    catch
                    {
                    }
                }
            }
            return blnSaveActive;
        }

        /// <summary>
        /// Loads the three colours from the first settings row into session, then the user's
        /// rows-per-page value. Returns false on a database error or a non-numeric display value; a
        /// missing row still gives true but leaves the matching session value unset.
        /// </summary>
        protected bool GetUserSettings(string username)
        {
            string strConnection = SessionData<string>.GetSessionData(this.Session, "APPLICATION_CONNECTION_STRING", SessionData<string>.DEFAULT_APPLICATION_CONNECTION_STRING);
            SQLiteConnection conn = new SQLiteConnection(strConnection);
            SQLiteCommand cmd = new SQLiteCommand("SELECT PeakColor,OffPeakColor,EconomyColor FROM settings", conn);
            ColorSettings colorSetting = new ColorSettings();
            try
            {
                conn.SetPassword(WebConst.DB_PWD);
                conn.Open();

                SQLiteDataReader reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    if (reader.Read())
                    {
                        // FromHtml accepts values such as "#FF0000" or a colour name; a value it
                        // cannot read throws, and the catch below turns that into false.
                        colorSetting.Peak = ColorTranslator.FromHtml(reader.GetValue(0).ToString());
                        colorSetting.Off_Peak = ColorTranslator.FromHtml(reader.GetValue(1).ToString());
                        colorSetting.Economy = ColorTranslator.FromHtml(reader.GetValue(2).ToString());
                        SessionData<ColorSettings>.SetIntSessionData(this.Session, "APPLICATION_COLOR_SETTING", colorSetting);
                    }
                }
                reader.Close();
                cmd.Dispose();

                // Get Display
                cmd = new SQLiteCommand("SELECT display FROM users WHERE username = @user", conn);
                cmd.Parameters.Add("@user", System.Data.DbType.String).Value = username;
                reader = cmd.ExecuteReader();
                if (reader.HasRows && reader.Read())
                {
                    // An empty display value sets rows per page to 20 and writes 20 back to the
                    // row. Example: a stored "50" gives 50, while "abc" returns false.
                    if (reader.GetValue(0).ToString() != "")
                    {
                        int value = 0;
                        Boolean bConvert = int.TryParse(reader.GetValue(0).ToString(), out value);
                        if (!bConvert)
                        {
                            return false;   //Error Converting Parsing
                        }
                        SessionData<int>.SetIntSessionData(this.Session, "APPLICATION_ROWS_PER_PAGE", value);
                    }
                    else
                    {
                        SessionData<int>.SetIntSessionData(this.Session, "APPLICATION_ROWS_PER_PAGE", 20);

                        // The reader is disposed before the update runs on the same connection.
                        reader.Dispose();
                        cmd = new SQLiteCommand("UPDATE users SET display=20 WHERE username = @user", conn);
                        cmd.Parameters.Add("@user", System.Data.DbType.String).Value = username;
                        cmd.ExecuteNonQuery();
                    }
                    // Returns from inside the try; the finally block still closes the connection.
                    reader.Close();
                    return true;
                }
                cmd.Dispose();
                conn.Close();

                return true;
            }
            catch (SQLiteException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    if (conn.State != System.Data.ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the language ID from the normal database's settings table; a missing row, a
        /// non-numeric value or any error leaves it at 1. Errors are logged, not thrown.
        /// </summary>
        protected int GetLanguageID()
        {
            int iLanguageId = 1;
            SQLiteConnection conn = new SQLiteConnection(WebConst.DB_CONN);
            SQLiteCommand cmd = new SQLiteCommand("SELECT Display_Languages FROM settings", conn);

            try
            {
                conn.SetPassword(WebConst.DB_PWD);

                conn.Open();

                SQLiteDataReader reader = cmd.ExecuteReader();

                if (reader.HasRows && reader.Read())
                {
                    int iTempId = 0;
                    if (int.TryParse(reader.GetValue(0).ToString(), out iTempId))
                    {
                        iLanguageId = iTempId;
                    }
                    else
                    {
                        iLanguageId = 1;
                    }
                }
                reader.Close();

                cmd.Dispose();
                conn.Close();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);
            }
            finally
            {
                try
                {
                    if (conn.State != System.Data.ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
                catch
                {
                }
            }

            return iLanguageId;
        }
        /// <summary>
        /// Only request validation failures, such as markup typed into a text box, are redirected
        /// to the default page; other exceptions get no handling here.
        /// </summary>
        protected override void OnError(EventArgs e)
        {
            Exception exc = Server.GetLastError().GetBaseException();

            if (exc is HttpRequestValidationException)
            {
                Response.Redirect("Default.aspx");
            }
        }
        
        /// <summary>
        /// Translates the text, then escapes it for a single-quoted JavaScript string. Backslashes
        /// go first so the escapes added next are not doubled; quotes are escaped so the literal is
        /// not ended early; "&lt;" becomes \x3C so the text cannot close the script element; line
        /// breaks become \r and \n. Example: It's becomes It\'s. Only one alert can be registered
        /// under the key per request.
        /// </summary>
        public void MessageBox(string message)
        {
            message = this.objMultilingual.GetText(message);
            message = message.Replace("\\", "\\\\");
            message = message.Replace("'", "\\'");
            message = message.Replace("<", "\\x3C").Replace("\r", "\\r").Replace("\n", "\\n");
            this.Page.ClientScript.RegisterStartupScript(typeof(LoginPage), "message", "alert('" + message + "')", true);
        }
        /// <summary>
        /// With redirect, the URL-encoded message is passed by a server-side transfer to the
        /// default page, and the current form and query values are not carried over. Otherwise it
        /// shows at once as an alert, the same way whether or not it is marked as a server error.
        /// </summary>
        protected void ShowMessage(string message, bool redirect, bool serverError)
        {
            if (redirect)
            {
                string messageUrl = String.Format("{0}?message={1}&error={2}", Path, HttpUtility.UrlEncode(message), serverError.ToString());
                this.Server.Transfer(messageUrl, false);
            }
            else
            {
                if (serverError)
                {
                    this.MessageBox(message);
                }
                else
                {
                    this.MessageBox(message);
                }
            }
        }
        /// <summary>
        /// Shorthand that marks the message as a server error.
        /// </summary>
        protected void ShowError(string message, bool redirect)
        {
            this.ShowMessage(message, redirect, true);
        }
        /// <summary>
        /// Shows a message carried in the query string, as sent by ShowMessage's transfer; an error
        /// flag that is missing or not a valid Boolean parses as false.
        /// </summary>
        protected void ShowErrorIfPresent()
        {
            string message = Request.QueryString["message"];
            if (!String.IsNullOrEmpty(message))
            {
                string error = Request.QueryString["error"];
                Boolean iserror = false;
                bool.TryParse(error, out iserror);

                if (iserror)
                {
                    this.ShowError(message, false);
                }
                else
                {
                    this.ShowMessage(message, false, false);
                }
            }
        }
    }
}
