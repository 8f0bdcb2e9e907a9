/*
 * Master page wrapped around the web client's pages: on each load it checks that the login still
 * has an entry in the application cache and, outside demo mode, that the session's token matches
 * the active_session column of the SQLite Users table, ending the session and redirecting to the
 * login page when either check fails. It then reloads the language resource for the session's
 * language ID, translates the options menu, and shows a one-time alert when the session language
 * differs from the ID the Multilingual object reports. Last, it reads PageSelected, a Type kept in
 * session, to highlight one of three top menu items and build a breadcrumb trail in LinkPanel.
 * Trail links carry the selected PBX id, name, table and ope from session in their URLs, and some
 * trails get client-side confirmations about unsaved data.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Data.SQLite;

namespace IxmeNo
{
    public class CAS : System.Web.UI.MasterPage
    {
        /// <summary>
        /// Server controls declared in the master page markup; Page_Load switches the menu cells,
        /// labels and link buttons, and fills LinkPanel with the trail.
        /// </summary>
        protected HtmlGenericControl printContainer;
        protected HtmlForm form1;
        protected HtmlGenericControl options_menu;
        protected Table Master_Menu;
        protected TableCell Master_Menu_Filter;
        protected LinkButton lb_menu_filter;
        protected Label lbl_menu_filter;
        protected TableCell Master_Menu_Total;
        protected LinkButton lb_menu_total;
        protected Label lbl_menu_total;
        protected TableCell Master_Menu_Options;
        protected LinkButton lb_menu_options;
        protected Label lbl_menu_options;
        protected LinkButton lb_menu_logout;
        protected Panel LinkPanel;
        protected ContentPlaceHolder Content;
        protected Label lbl_footer;

        /// <summary>
        /// Built from the settings INI file; in this class it writes only the debug line for a
        /// missing cache entry.
        /// </summary>
        protected Log logger = new Log(WebConst.SETTINGS_INI);
        /// <summary>
        /// Translator for this request; ReloadXML loads the session's language, and GetText takes
        /// English text as the lookup key.
        /// </summary>
        protected Multilingual objMultilingual = new Multilingual();

        /// <summary>
        /// Session slot "Application_Page" holding the current page's Type; Page_Load matches it
        /// against known page types to choose the menu item and the trail.
        /// </summary>
        public Type PageSelected
        {
            get
            {
                // The session lock makes the check for a missing value, the storing of the default
                // and the read one unit, so an unset slot becomes typeof(Main) and stays that way
                // for later reads.
                System.Threading.Monitor.Enter(Session.SyncRoot);
                Object objPage = Session["Application_Page"];
                if (objPage == null)
                    Session["Application_Page"] = typeof(Main);
                Type type = (Type)Session["Application_Page"];
                System.Threading.Monitor.Exit(Session.SyncRoot);
                return type;
            }
            set
            {
                // Any Type can be stored; a type that none of Page_Load's branches match leaves
                // the trail empty and the menu cells as the markup set them.
                System.Threading.Monitor.Enter(Session.SyncRoot);
                Session["Application_Page"] = (Type)value;                
                System.Threading.Monitor.Exit(Session.SyncRoot);
            }
        }

        /// <summary>
        /// Checks run in this order: cache entry, database session token, language, then trail.
        /// Response.Redirect(string) ends the response, so a failed check stops the rest of this
        /// method.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Set on the first load only; postbacks do not reassign it.
            if (!Page.IsPostBack)
            {
                lbl_footer.Text = "© Example Networks Co., Ltd. 2008";
            }

            // Redirects through Logout(true) when the login has no cache entry.
            LogoutIfUserNotFound();

            // USER_SESSION is the token compared below with the value stored for this username in
            // the database.
            String sSessionUser = SessionData<String>.GetSessionData(Page.Session, "USER_SESSION", SessionData<string>.DEFAULT_USER_SESSION);
            bool bDemoMode = SessionData<bool>.GetSessionData(Page.Session, "DEMO_MODE", false);
            string sUser = SessionData<string>.GetSessionData(Page.Session, "USER_USERNAME", SessionData<string>.DEFAULT_USER_USERNAME);
            if (!bDemoMode)
            {
                // CheckActiveSession returns an empty string when no row matches or on a
                // non-SQLite error, and this session's own token on an SQLite error, so a database
                // fault passes the comparison below.
                String sActiveSession = CheckActiveSession(sUser);

                //check if session is the same with the session in database
                if (String.IsNullOrEmpty(sActiveSession))      // user deleted
                {
                    // An empty token means the username has no row, so the session is cleared and
                    // the user is sent to the login page with a message; error is passed as
                    // "False", the text bool.ToString gives.
                    Session.RemoveAll();
                    Session.Abandon();
                    String message = objMultilingual.GetText("User deleted.");
                    string path = string.Format("{0}?error={1}&message={2}",
                        "~/Default.aspx", false.ToString(), message);
                    Response.Redirect(path);
                }
                else if (!sSessionUser.Equals(sActiveSession))
                {
                    // A different stored token means another login for this username replaced the
                    // stored value, so this session is ended instead.
                    Session.RemoveAll();
                    Session.Abandon();
                    string message = objMultilingual.GetText("User logged in on another machine.");
                    string path = string.Format("{0}?error={1}&message={2}",
                        "~/Default.aspx", false.ToString(), message);
                    Response.Redirect(path);
                }
            }
     
            // Reloading before SetLanguage and the trail builders means their GetText calls use
            // the session's language.
            ReloadLanguageXML();
            SetLanguage(options_menu.Controls);

            // Language 1 is used when none is stored. Example: session language 2, GetLanguageID
            // returns 1, flag 0: the flag becomes 1 and the alert is registered; on later loads
            // the flag is 1 and no alert appears.
            int iSessionLanguage = SessionData<int>.GetSessionData(Page.Session, "APPLICATION_LANGUAGE", 1);
            int iSessionLanChanged = SessionData<int>.GetSessionData(Page.Session, "APPLICATION_LANGUAGE_CHANGED_FLAG", 0);
            if (iSessionLanguage != objMultilingual.GetLanguageID() && iSessionLanChanged == 0)
            {
                SessionData<int>.SetIntSessionData(Page.Session, "APPLICATION_LANGUAGE_CHANGED_FLAG", 1);
                // Single quotes are escaped as \' so the translated text cannot end the JavaScript
                // string literal early.
                Page.ClientScript.RegisterStartupScript(typeof(CAS), "message",
                    "alert('" + objMultilingual.GetText("The language has been changed. Please re-login to Web Client.").Replace("'", "\\'")
                    + "');", true);
            }

            //set pagelink based on the last accessed page.
            LinkPanel.Controls.Clear();
            // The trail is cleared and rebuilt on every load. Each branch highlights a menu item,
            // adds a link for each ancestor page, adds plain text for the current page, then
            // returns.
            if (PageSelected.Equals(typeof(Main)))
            {
                SetMainMenu(typeof(Main));
                AddText(typeof(Main));
                return;
            }
            if (PageSelected.Equals(typeof(Total)))
            {
                SetMainMenu(typeof(Total));
                AddText(typeof(Total));
                return;
            }
            if (PageSelected.Equals(typeof(Options)))
            {
                SetMainMenu(typeof(Options));
                AddText(typeof(Options));
                return;
            }

            // Call Charge Settings lives under the Options menu, so the Options menu item is
            // highlighted and Options becomes the first trail link.
            if (PageSelected.Equals(typeof(CallChargeSetting)))
            {
                SetMainMenu(typeof(Options));
                AddLink(typeof(Options));
                AddText(typeof(CallChargeSetting));
                return;
            }

            // SELECTED_PBX defaults to 0 when unset. AddAttributes must follow the AddLink calls
            // because it walks the links already in LinkPanel.
            if (PageSelected.Equals(typeof(ChargeTable)))
            {
                int id = SessionData<int>.GetSessionData(Page.Session, "SELECTED_PBX", 0);

                SetMainMenu(typeof(Options));
                AddLink(typeof(Options));
                AddLink(typeof(CallChargeSetting), id);
                AddText(typeof(ChargeTable));
                AddAttributes();

                return;
            }

            // Defaults when unset: PBX 0, name "", table 1, ope "O". The trail reads "Options >
            // Call Charge Settings > Charge Table > Leading Digits", with the first three as
            // links.
            if (PageSelected.Equals(typeof(ChargeTable_LeadingDigits)))
            {
                int id = SessionData<int>.GetSessionData(Page.Session, "SELECTED_PBX", 0);
                String name = SessionData<string>.GetSessionData(Page.Session, "SELECTED_PBX_NAME", "");
                int table = SessionData<int>.GetSessionData(Page.Session, "SELECTED_TABLE", 1);
                String ope = SessionData<String>.GetSessionData(Page.Session, "SELECTED_OPE", "O");

                SetMainMenu(typeof(Options));
                AddLink(typeof(Options));
                AddLink(typeof(CallChargeSetting), id);
                AddLink(typeof(ChargeTable), id, name, table, ope);
                AddText(typeof(ChargeTable_LeadingDigits));
                AddAttributes();

                return;
            }
            // Same trail shape and unsaved-data confirmation as the Charge Table page, ending in
            // "CO".
            if (PageSelected.Equals(typeof(CO)))
            {
                int id = SessionData<int>.GetSessionData(Page.Session, "SELECTED_PBX", 0);
                SetMainMenu(typeof(Options));
                AddLink(typeof(Options));
                AddLink(typeof(CallChargeSetting), id);
                AddText(typeof(CO));
                AddAttributes();
                return;
            }
            if (PageSelected.Equals(typeof(HolidayTable)))
            {
                int id = SessionData<int>.GetSessionData(Page.Session, "SELECTED_PBX", 0);
                SetMainMenu(typeof(Options));
                AddLink(typeof(Options));
                AddLink(typeof(CallChargeSetting), id);
                AddText(typeof(HolidayTable));
                AddAttributes();
                return;
            }
            if (PageSelected.Equals(typeof(TimeTable)))
            {
                int id = SessionData<int>.GetSessionData(Page.Session, "SELECTED_PBX", 0);
                SetMainMenu(typeof(Options));
                AddLink(typeof(Options));
                AddLink(typeof(CallChargeSetting), id);
                AddText(typeof(TimeTable));
                AddAttributes();
                return;
            }
            // The three attribute calls overwrite one another in order. Result: Options and
            // CallChargeSetting links get CofirmTimeTableCancel, the TimeTable link gets
            // CofirmTimeSettingCancel, the TimeTable_TimeSetting link keeps CofirmCancel, and
            // filter, total and logout end with CofirmTimeSettingCancel.
            if (PageSelected.Equals(typeof(TimeTable_MultiSetting)))
            {
                int id = SessionData<int>.GetSessionData(Page.Session, "SELECTED_PBX", 0);
                String name = SessionData<string>.GetSessionData(Page.Session, "SELECTED_PBX_NAME", "");
                int table = SessionData<int>.GetSessionData(Page.Session, "SELECTED_TABLE", 1);

                SetMainMenu(typeof(Options));
                AddLink(typeof(Options));
                AddLink(typeof(CallChargeSetting), id);
                AddLink(typeof(TimeTable), id, name, table);
                AddLink(typeof(TimeTable_TimeSetting), id, name, table);
                AddText(typeof(TimeTable_MultiSetting));
                AddAttributes();
                AddTimeTableAttributes();
                AddTimeSettingAttributes();
                return;
            }
            // After both calls, the Options and CallChargeSetting links and the filter, total and
            // logout items use CofirmTimeTableCancel, and the TimeTable link keeps CofirmCancel.
            if (PageSelected.Equals(typeof(TimeTable_TimeSetting)))
            {
                int id = SessionData<int>.GetSessionData(Page.Session, "SELECTED_PBX", 0);
                String name = SessionData<string>.GetSessionData(Page.Session, "SELECTED_PBX_NAME", "");
                int table = SessionData<int>.GetSessionData(Page.Session, "SELECTED_TABLE", 1);

                SetMainMenu(typeof(Options));
                AddLink(typeof(Options));
                AddLink(typeof(CallChargeSetting), id);
                AddLink(typeof(TimeTable), id, name, table);
                AddText(typeof(TimeTable_TimeSetting));
                AddAttributes();
                AddTimeTableAttributes();
                return;
            }
            // This trail gets no unsaved-data confirmation.
            if (PageSelected.Equals(typeof(UploadContactList)))
            {
                SetMainMenu(typeof(Options));
                AddLink(typeof(Options));
                AddText(typeof(UploadContactList));
                return;
            }
            if (PageSelected.Equals(typeof(Setting)))
            {
                SetMainMenu(typeof(Options));
                AddLink(typeof(Options));
                AddText(typeof(Setting));
                AddAttributes();
                return;
            }

        }
        /// <summary>
        /// Gives every link button in the trail, plus the filter, total and logout menu items, an
        /// onclick that returns CofirmCancel's result, so a false result stops the link from
        /// posting. lb_menu_options is skipped; it is hidden whenever these callers highlight
        /// Options.
        /// </summary>
        private void AddAttributes()
        {
            LinkButton lbLink = null;
            string message = objMultilingual.GetText("There is non saved data. Continue?");
            // Example: a translation containing "it's" becomes "it\'s", keeping the quoted script
            // argument intact.
            message = message.Replace("'", "\\'");
            for (int i = 0; i < LinkPanel.Controls.Count; i++)
            {
                // Labels, both the " > " separators and the current-page text, are skipped.
                if (LinkPanel.Controls[i] is LinkButton)
                {
                    lbLink = (LinkButton)LinkPanel.Controls[i];
                    lbLink.Attributes["onclick"] = "return CofirmCancel('" + message + "');";
                }
            }
            lb_menu_filter.Attributes["onclick"] = "return CofirmCancel('" + message + "');";
            lb_menu_total.Attributes["onclick"] = "return CofirmCancel('" + message + "');";
            lb_menu_logout.Attributes["onclick"] = "return CofirmCancel('" + message + "');";

        }
        /// <summary>
        /// Run after AddAttributes. It overrides onclick only on the Options and CallChargeSetting
        /// links, found by the IDs AddLink gives them from the type name, and on the three menu
        /// items.
        /// </summary>
        private void AddTimeTableAttributes()
        {
            LinkButton lbLink = null;
            string message = objMultilingual.GetText("There is non saved data. Continue?");
            message = message.Replace("'", "\\'");
            for (int i = 0; i < LinkPanel.Controls.Count; i++)
            {
                if (LinkPanel.Controls[i] is LinkButton)
                {
                    lbLink = (LinkButton)LinkPanel.Controls[i];
                    if (lbLink.ID.Equals("CallChargeSetting") || lbLink.ID.Equals("Options"))
                        lbLink.Attributes["onclick"] = "return CofirmTimeTableCancel('" + message + "');";
                }
            }
            lb_menu_filter.Attributes["onclick"] = "return CofirmTimeTableCancel('" + message + "');";
            lb_menu_total.Attributes["onclick"] = "return CofirmTimeTableCancel('" + message + "');";
            lb_menu_logout.Attributes["onclick"] = "return CofirmTimeTableCancel('" + message + "');";

        }
        /// <summary>
        /// Run last on the multi-setting page. It overrides onclick only on the TimeTable link and
        /// the three menu items.
        /// </summary>
        private void AddTimeSettingAttributes()
        {
            LinkButton lbLink = null;
            string message = objMultilingual.GetText("There is non saved data. Continue?");
            message = message.Replace("'", "\\'");
            for (int i = 0; i < LinkPanel.Controls.Count; i++)
            {
                if (LinkPanel.Controls[i] is LinkButton)
                {
                    lbLink = (LinkButton)LinkPanel.Controls[i];
                    if (lbLink.ID.Equals("TimeTable"))
                        lbLink.Attributes["onclick"] = "return CofirmTimeSettingCancel('" + message + "');";
                }
            }
            lb_menu_filter.Attributes["onclick"] = "return CofirmTimeSettingCancel('" + message + "');";
            lb_menu_total.Attributes["onclick"] = "return CofirmTimeSettingCancel('" + message + "');";
            lb_menu_logout.Attributes["onclick"] = "return CofirmTimeSettingCancel('" + message + "');";

        }

        /// <summary>
        /// A " &gt; " separator label goes before each entry except the first. Example:
        /// AddLink(Options) then AddText(CallChargeSetting) gives [Options link][" &gt; "][Call
        /// Charge Settings label].
        /// </summary>
        private void AddLink(Type type)
        {
            if (LinkPanel.Controls.Count > 0)
            {
                Label seperator = new Label();
                seperator.Text = " > ";
                LinkPanel.Controls.Add(seperator);
            }

            String text = GetControlText(type);
            String link = GetControlPostbackURL(type);
            LinkButton lblLink = new LinkButton();

            // The ID is the type name, which the attribute methods match on, such as "TimeTable".
            lblLink.ID = type.Name.ToString();
            lblLink.Text = text;
            // PostBackUrl posts the page to the target URL; an unmapped type gets "" here and for
            // its text.
            lblLink.PostBackUrl = link;
            LinkPanel.Controls.Add(lblLink);
        }
        private void AddLink(Type type, int pbx)
        {
            if (LinkPanel.Controls.Count > 0)
            {
                Label seperator = new Label();
                seperator.Text = " > ";
                LinkPanel.Controls.Add(seperator);
            }

            String text = GetControlText(type);
            String link = GetControlPostbackURL(type);
            LinkButton lblLink = new LinkButton();

            lblLink.ID = type.Name.ToString();
            lblLink.Text = text;
            // Example: pbx 3 for CallChargeSetting gives
            // "~/module/CallChargeSetting/CallChargeSetting.aspx?id=3".
            lblLink.PostBackUrl = link + "?id=" + pbx.ToString();
            LinkPanel.Controls.Add(lblLink);
        }
        private void AddLink(Type type, int pbx, string name, int table)
        {
            if (LinkPanel.Controls.Count > 0)
            {
                Label seperator = new Label();
                seperator.Text = " > ";
                LinkPanel.Controls.Add(seperator);
            }



            String text = GetControlText(type);
            String link = GetControlPostbackURL(type);
            LinkButton lblLink = new LinkButton();

            lblLink.ID = type.Name.ToString();
            lblLink.Text = text;
            // The name is URL-encoded. Example: id 3, name "PBX A", table 2 gives
            // "?id=3&name=PBX+A&table=2".
            lblLink.PostBackUrl = link + "?id=" + pbx.ToString() + 
                "&name=" + HttpUtility.UrlEncode(name) + "&table=" + table.ToString();
            // If the current request's query string has any "flag" value, the link gets
            // "&flag=true" appended.
            if (Request.QueryString.Get("flag") != null) 
            {
                lblLink.PostBackUrl = link
                + "?id=" + pbx.ToString()
                + "&name=" + HttpUtility.UrlEncode(name)
                + "&table=" + table.ToString()
                + "&flag=true";
            }
            LinkPanel.Controls.Add(lblLink);
        }
        private void AddLink(Type type, int pbx, string name, int table, string ope)
        {
            if (LinkPanel.Controls.Count > 0)
            {
                Label seperator = new Label();
                seperator.Text = " > ";
                LinkPanel.Controls.Add(seperator);
            }

            String text = GetControlText(type);
            String link = GetControlPostbackURL(type);
            LinkButton lblLink = new LinkButton();

            lblLink.ID = type.Name.ToString();
            lblLink.Text = text;
            // Example: id 3, name "A", table 1, ope "O" gives
            // "~/module/CallChargeSetting/ChargeTable.aspx?id=3&name=A&table=1&ope=O".
            lblLink.PostBackUrl = link + "?id=" + pbx.ToString()
                + "&name=" + HttpUtility.UrlEncode(name)
                + "&table=" + table.ToString()
                + "&ope=" + ope;
            LinkPanel.Controls.Add(lblLink);
        }

        /// <summary>
        /// The current page is shown as a Label with no ID, so it cannot be clicked and the
        /// attribute loops skip it.
        /// </summary>
        private void AddText(Type type)
        {
            if (LinkPanel.Controls.Count > 0)
            {
                Label seperator = new Label();
                seperator.Text = " > ";
                LinkPanel.Controls.Add(seperator);
            }

            String text = GetControlText(type);
            Label lblText = new Label();

            lblText.Text = text;
            LinkPanel.Controls.Add(lblText);
        }

        /// <summary>
        /// Maps each known page type to its app-relative URL, where "~" is the application root;
        /// TimeTable and TimeTable_TimeSetting use those classes' Path members. Other types give
        /// "".
        /// </summary>
        private String GetControlPostbackURL(Type type)
        {
            if (type.Equals(typeof(Main)))
                return "~/Main.aspx";
            if (type.Equals(typeof(Total)))
                return "~/Total.aspx";
            if (type.Equals(typeof(Options)))
                return "~/Options.aspx";

            if (type.Equals(typeof(CallChargeSetting)))
                return "~/module/CallChargeSetting/CallChargeSetting.aspx";

            if (type.Equals(typeof(ChargeTable)))
                return "~/module/CallChargeSetting/ChargeTable.aspx";

            if (type.Equals(typeof(ChargeTable_LeadingDigits)))
                return "~/module/CallChargeSetting/ChargeTable_LeadingDigits.aspx";

            if (type.Equals(typeof(CO)))
                return "~/module/CallChargeSetting/CO.aspx";

            if (type.Equals(typeof(HolidayTable)))
                return "~/module/CallChargeSetting/HolidayTable.aspx";

            if (type.Equals(typeof(TimeTable)))
                return TimeTable.Path;

            if (type.Equals(typeof(TimeTable_MultiSetting)))
                return "~/module/CallChargeSetting/TimeTable_MultiSetting.aspx";

            if (type.Equals(typeof(TimeTable_TimeSetting)))
                return TimeTable_TimeSetting.Path;
            if (type.Equals(typeof(UploadContactList)))
                return "~/module/ContactList/UploadContactList.aspx";
            if (type.Equals(typeof(Setting)))
                return "~/module/Setting/Setting.aspx";

            return "";
        }
        /// <summary>
        /// Translated display names for the trail; other types give an untranslated "".
        /// </summary>
        private String GetControlText(Type type)
        {
            if (type.Equals(typeof(Main)))
                return objMultilingual.GetText("Main");
            if (type.Equals(typeof(Total)))
                return objMultilingual.GetText("Total");
            if (type.Equals(typeof(Options)))
                return objMultilingual.GetText("Options");

            if (type.Equals(typeof(CallChargeSetting)))
                return objMultilingual.GetText("Call Charge Settings");

            if (type.Equals(typeof(ChargeTable)))
                return objMultilingual.GetText("Charge Table");

            if (type.Equals(typeof(ChargeTable_LeadingDigits)))
                return objMultilingual.GetText("Leading Digits");

            if (type.Equals(typeof(CO)))
                return objMultilingual.GetText("CO");

            if (type.Equals(typeof(HolidayTable)))
                return objMultilingual.GetText("Holiday Table");

            if (type.Equals(typeof(TimeTable)))
                return objMultilingual.GetText("Time Table");

            if (type.Equals(typeof(TimeTable_MultiSetting)))
                return objMultilingual.GetText("Day Multi Setting");

            if (type.Equals(typeof(TimeTable_TimeSetting)))
                return objMultilingual.GetText("Time Setting");
            if (type.Equals(typeof(UploadContactList)))
                return objMultilingual.GetText("Contact List Upload");
            if (type.Equals(typeof(Setting)))
                return objMultilingual.GetText("Other Settings");


            return "";
        }
        /// <summary>
        /// Each top item has a cell, a label and a link button. The chosen item's cell gets
        /// "menu_currentView" and shows its label instead of its link, so it cannot be clicked; the
        /// other two get "menu_items" and show their links. Other types change nothing.
        /// </summary>
        public void SetMainMenu(Type type)
        {
            if (type.Equals(typeof(Main)))
            {
                Master_Menu_Filter.CssClass = "menu_currentView";
                Master_Menu_Options.CssClass = "menu_items";
                Master_Menu_Total.CssClass = "menu_items";

                lbl_menu_filter.Visible = true;
                lbl_menu_options.Visible = false;
                lbl_menu_total.Visible = false;

                lb_menu_filter.Visible = false;
                lb_menu_options.Visible = true;
                lb_menu_total.Visible = true;


                return;
            }
            if (type.Equals(typeof(Total)))
            {
                Master_Menu_Total.CssClass = "menu_currentView";
                Master_Menu_Options.CssClass = "menu_items";
                Master_Menu_Filter.CssClass = "menu_items";

                lbl_menu_filter.Visible = false;
                lbl_menu_options.Visible = false;
                lbl_menu_total.Visible = true;

                lb_menu_filter.Visible = true;
                lb_menu_options.Visible = true;
                lb_menu_total.Visible = false;

                return;
            }
            if (type.Equals(typeof(Options)))
            {
                Master_Menu_Options.CssClass = "menu_currentView";
                Master_Menu_Total.CssClass = "menu_items";
                Master_Menu_Filter.CssClass = "menu_items";

                lbl_menu_filter.Visible = false;
                lbl_menu_options.Visible = true;
                lbl_menu_total.Visible = false;

                lb_menu_filter.Visible = true;
                lb_menu_options.Visible = false;
                lb_menu_total.Visible = true;

                return;
            }
        }

        /// <summary>
        /// this function check the active session with that is found in database
        /// </summary>
        /// <param name="strUsername"></param>
        /// <returns>the active session in the database</returns>
        protected string CheckActiveSession(string strUsername)
        {
            // The empty default is what callers read as "no row for this username".
            String sSession = "";
            SQLiteConnection myConn = new SQLiteConnection(WebConst.DB_CONN);
            SQLiteCommand myCmd = new SQLiteCommand("SELECT active_session FROM Users WHERE username = @username", myConn);

            try
            {
                // The password is set before Open so the connection can open the encrypted
                // database.
                myConn.SetPassword(WebConst.DB_PWD);    // done because of data encryption
                myConn.Open();

                // Passing the username as a parameter keeps it from being read as SQL.
                myCmd.Parameters.Add("@username", DbType.String).Value = strUsername;
                SQLiteDataReader myReader = myCmd.ExecuteReader();
                // Only the first matching row is read. An unknown username leaves the result as an
                // empty string; a database error returns the session's own value, since it does
                // not show that the user was deleted or logged in elsewhere.
                if (myReader.HasRows && myReader.Read())
                {
                    sSession = myReader.GetValue(0).ToString();
                }
                myReader.Close();
                myCmd.Dispose();
            }
            catch (SQLiteException)
            {
                sSession = SessionData<String>.GetSessionData(Page.Session, "USER_SESSION", SessionData<string>.DEFAULT_USER_SESSION);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Cleanup failures are swallowed so they cannot replace the result already chosen.
                try
                {
                    myCmd.Dispose();
                    myConn.Close();
                }
                catch (Exception)
                {
                }
            }


            // Any non-SQLite exception leaves the empty default, which Page_Load treats as a
            // deleted user.
            return sSession;
        }
        /// <summary>
        /// The application cache holds one entry per login ID ("Demo" for every demo session). A
        /// missing entry is logged as a session timeout and ends the session through Logout(true).
        /// </summary>
        private void LogoutIfUserNotFound()
        {
            String strLoginId = "";
            bool bDemoMode = SessionData<Boolean>.GetSessionData(Page.Session, "DEMO_MODE", false);
            if (bDemoMode)
            {
                strLoginId = "Demo";
            }
            else
            {
                strLoginId = SessionData<String>.GetSessionData(Session, "USER_USERNAME", SessionData<String>.DEFAULT_USER_USERNAME);
            }
            // Convert.ToString turns a missing (null) cache item into "", so a missing entry and
            // an empty value are handled alike.
            String strCachedUsername = Convert.ToString(Page.Cache.Get(strLoginId));

            //if no cached item found
            if (String.IsNullOrEmpty(strCachedUsername))
            {
                logger.Debug(DEBUGLOG.GENERAL, "LogoutIfUserNotFound", "Session Timeout");
                Logout(true);
            }
        }

        /// <summary>
        /// use language resource xml file based on language ID currently on the session
        /// </summary>
        protected void ReloadLanguageXML()
        {
            // Any exception is swallowed so the page still loads with whatever resources the
            // object already holds.
            try
            {
                int iLangID
                    = SessionData<int>.GetSessionData(Page.Session, "APPLICATION_LANGUAGE", 1);
                objMultilingual.ReloadXML(iLangID);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Walks the control tree depth-first, replacing each Label, Button, LinkButton or
        /// HyperLink text with its translation, using the current text as the key. Only the first
        /// matching type applies to each control, and children are visited whatever the parent's
        /// type.
        /// </summary>
        protected void SetLanguage(ControlCollection ctrl)
        {
            foreach (Control control in ctrl)
            {
                if (control is Label)
                {
                    Label objLabel = (Label)control;
                    objLabel.Text = objMultilingual.GetText(objLabel.Text);

                }
                else
                    if (control is Button)
                    {
                        Button objButton = (Button)control;
                        objButton.Text = objMultilingual.GetText(objButton.Text);

                    }
                    else
                        if (control is LinkButton)
                        {
                            LinkButton objLinkButton = (LinkButton)control;
                            objLinkButton.Text = objMultilingual.GetText(objLinkButton.Text);

                        }
                        else
                            if (control is HyperLink)
                            {
                                HyperLink objHyperLink = (HyperLink)control;
                                objHyperLink.Text = objMultilingual.GetText(objHyperLink.Text);

                            }
                if (control.HasControls())
                {
                    SetLanguage(control.Controls);
                }
            }
        }


        /// <summary>
        /// will destroy all session for the current user, redirects the user to the login page
        /// </summary>
        /// <param name="timeout">if session state validity has reached its max</param>
        protected void Logout(bool timeout)
        {
            // Uses the same cache key as LogoutIfUserNotFound, so removing it fails that check on
            // any later request for this login ID.
            String strLoginId = "";
            bool bDemoMode = SessionData<Boolean>.GetSessionData(Page.Session, "DEMO_MODE", false);
            if (bDemoMode)
            {
                strLoginId = "Demo";
            }
            else
            {
                strLoginId = SessionData<String>.GetSessionData(Page.Session, "USER_USERNAME", SessionData<Boolean>.DEFAULT_USER_USERNAME);
            }
            Page.Cache.Remove(strLoginId);

            //clean all session for current user
            this.Session.RemoveAll();
            // Session values are removed before Abandon so nothing else reads them during the rest
            // of this request.
            this.Session.Abandon();

            // A timeout logout shows a message on the login page; a user-initiated one redirects
            // without a message.
            if (timeout)
            {
                String message = objMultilingual.GetText("You have been logged out of the system.");
                string path = string.Format("{0}?error={1}&message={2}",
                "~/Default.aspx", false.ToString(), message);
                Response.Redirect(path);
            }
            else
                Response.Redirect("~/Default.aspx");
        }

        /// <summary>
        /// Logout button handler; a user-initiated logout, so no timeout message is shown.
        /// </summary>
        protected void btn_logout_Click(object sender, EventArgs e)
        {
            Logout(false);
        }
    }
}
