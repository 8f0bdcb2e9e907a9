/*
 * Drives the site's real pages over HTTP with Browser against the shared WebHost, checking what
 * each returned page shows and what changed in the database through Install. LogIn, Search and
 * Fields build the posts a browser would send, and InsertCalls seeds SMDR with six known calls so
 * filter counts can be checked exactly. Every test that logs in as admin first clears retry_next
 * and retry_count, so failures counted by other tests cannot suspend the user. Changes to
 * Limitation.ini and the display language are undone in finally.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace CallAccounting.Tests
{
    /// <summary>
    /// The web site's log-in, filter, export, print, delete, menus, language and error page,
    /// through the real pages over HTTP.
    /// </summary>
    [Collection("Web")]
    public class WebTests
    {
        /// <summary>
        /// Prefix of the form names of controls inside the master page's content area.
        /// </summary>
        const string C = "ctl00$Content$";

        /// <summary>
        /// Loads Default.aspx first so that Post has the login form's current fields and action. A
        /// null chk_demo value drops the field, which is how an unchecked box is sent. Returns the
        /// page reached after redirects.
        /// </summary>
        public static string LogIn(Browser b, string user, string password, bool demo = false)
        {
            b.Get("Default.aspx");
            return b.Post("tbx_username", user, "tbx_password", password, "chk_demo", demo ? "on" : null, "btn_login", "Login");
        }

        /// <summary>
        /// The final path after redirects shows where a post landed, for example /Main.aspx after a
        /// good login or /Default.aspx after a refusal.
        /// </summary>
        static string Path(Browser b) { return b.Address.AbsolutePath; }

        [Fact]
        public void LogInRefusesSuspendsLogsOutAndKeepsOneBrowserPerUser()
        {
            Assert.Contains("id=\"tbx_username\"", WebHost.FirstPage);
            Install.Execute("UPDATE Users SET retry_next = '', retry_count = 0");
            var a = new Browser();
            Assert.Contains("Invalid user or password.", LogIn(a, "admin", "wrong"));
            LogIn(a, "admin", "wrong");
            LogIn(a, "admin", "wrong");
            // [browser] Login Retry = 3 failures: the next attempt suspends the user.
            Assert.Contains("User suspended.", LogIn(a, "admin", "admin"));
            // A second correct password is refused too: the suspension lasts until the retry
            // columns are cleared below.
            Assert.Contains("User suspended.", LogIn(a, "admin", "admin"));

            // Clearing the two retry columns lifts the suspension.
            Install.Execute("UPDATE Users SET retry_next = '', retry_count = 0");
            LogIn(a, "admin", "admin");
            Assert.Equal("/Main.aspx", Path(a));
            var b = new Browser();
            // A second browser logs in as the same user; a's next request is sent back to
            // Default.aspx with a message, so only the latest session stays valid.
            LogIn(b, "admin", "admin");
            a.Get("Main.aspx");
            Assert.Equal("/Default.aspx", Path(a));
            Assert.Contains("User logged in on another machine.", a.Html);

            // Logout is a LinkButton, so it is raised as a postback event.
            b.PostBack("ctl00$lb_menu_logout");
            Assert.Equal("/Default.aspx", Path(b));
            b.Get("Main.aspx");
            Assert.Contains("You have been logged out of the system.", b.Html);

            // Demo mode logs in on demo_cas.db, where this user alone exists.
            using (var conn = Install.Open("demo_cas.db"))
                new SQLiteCommand("INSERT INTO Users (username, password, retry_count, active_session, display) SELECT 'demo', password, 0, '', 20 FROM Users WHERE username = 'admin'", conn).ExecuteNonQuery();
            // The demo user exists only in demo_cas.db and reuses admin's password value. Without
            // the demo box the login is refused; with it, the login reaches Main.aspx.
            var d = new Browser();
            Assert.Contains("Invalid user or password.", LogIn(d, "demo", "admin"));
            LogIn(d, "demo", "admin", true);
            Assert.Equal("/Main.aspx", Path(d));
        }

        [Fact]
        public void LogInCountsFailuresSinceTheLastSuccessAndKeepsDefaultsForBlankLimits()
        {
            Install.Execute("UPDATE Users SET retry_next = '', retry_count = 0");
            string ini = Install.Path("Limitation.ini"), limits = File.ReadAllText(ini);
            // "$1=" keeps each key and drops its number, so for example "Login Retry=3" becomes
            // "Login Retry=".
            File.WriteAllText(ini, Regex.Replace(limits, "(Connect|Login Retry|Login Interval|Session Timeout)=\\d+", "$1="));
            try
            {
                // Blank limits keep their defaults (10 users, 3 tries); two failures before a
                // success and one after it suspend no one.
                var a = new Browser();
                LogIn(a, "admin", "wrong");
                LogIn(a, "admin", "wrong");
                LogIn(a, "admin", "admin");
                Assert.Equal("/Main.aspx", Path(a));
                // After a success, a single failure only reports an invalid password; the next
                // success shows the count started over.
                Assert.Contains("Invalid user or password.", LogIn(a, "admin", "wrong"));
                LogIn(a, "admin", "admin");
                Assert.Equal("/Main.aspx", Path(a));
            }
            finally
            {
                File.WriteAllText(ini, limits);
            }
        }

        /// <summary>Six calls on 1-6 March 2026 at 10:00: PBX 1 Tokyo and 2 Osaka.</summary>
        static void InsertCalls()
        {
            // Removes all calls and names both PBXs, so the PBX drop-down shows entries such as
            // "2:Osaka".
            Install.Execute("DELETE FROM SMDR");
            Install.Execute("UPDATE PBX SET name = 'Tokyo' WHERE PBX_Number = 1");
            Install.Execute("UPDATE PBX SET name = 'Osaka' WHERE PBX_Number = 2");
            // Each entry is PBX, extension, section ("-" means none) and call type; for example,
            // "2 202 - 4" is PBX 2, extension 202, no section, call type 4.
            var calls = new[] { "1 101 Sales 3", "1 102 Sales 1", "1 103 Support 2", "2 201 Support 3", "2 202 - 4", "1 101 Sales 3" };
            for (int i = 0; i < calls.Length; i++)
            {
                string[] c = calls[i].Split(' ');
                // Call i happens on day i + 1 of March at 10:00 UTC; its file time fills both
                // SortDateTime and DateTime.
                long time = new DateTime(2026, 3, i + 1, 10, 0, 0, DateTimeKind.Utc).ToFileTimeUtc();
                // The charge is 1.5 + i and the number is "0312345" + i, so the first call costs
                // 1.50 and dials 03123450, which the export test expects.
                Install.Execute("INSERT INTO SMDR (SortDateTime, Error, Section, Contact_Name, Call_Type, DateTime, Ext, CO, Ring, Duration, ACC_Code, CD, Call_Charges, PBX_Number, Phone_Number, Phone_Name) " +
                    "VALUES (@p0, 0, @p1, @p2, @p3, @p4, @p5, '01', '0005', '00:01:00', '', '', @p6, @p7, @p8, '')",
                    time.ToString(), c[2] == "-" ? "" : c[2], "Name" + c[1], int.Parse(c[3]), time, c[1], 1.5 + i, int.Parse(c[0]), "0312345" + i);
            }
        }

        /// <summary>Clears Main's filter and searches with the given one (null: date unchecked); returns the count.</summary>
        static int Search(Browser b, string pbx, string section, string ext, string callType, DateTime? start = null, DateTime? end = null)
        {
            // Clear is posted first so that filters left from an earlier search in the same
            // session do not carry over.
            b.Get("Main.aspx");
            b.Post(C + "btn_main_clear", "Clear");
            // The end date fields are added first and the start date fields after them; the order
            // does not matter, because each name is set once in the posted values.
            b.Post(Fields(b, "start", start, Fields(b, "end", end, new[] { C + "btn_main_search", "Search",
                C + "ddl_main_pbx", pbx, C + "ddl_main_section", section, C + "ddl_main_extension", ext, C + "ddl_main_calltype", callType })));
            // -1 when the page shows no count, so the assertion that compares it fails visibly.
            Match m = Regex.Match(b.Html, "(\\d+) record\\(s\\) found");
            return m.Success ? int.Parse(m.Groups[1].Value) : -1;
        }

        /// <summary>The check box and the three date boxes, in the order the calendar link names them.</summary>
        static string[] Fields(Browser b, string which, DateTime? date, string[] fields)
        {
            // With no date, the date check box is not posted as checked, so that date limit stays
            // off.
            if (date == null) return fields;
            // The page's Calendar call names the day, month and year boxes in that order, and
            // their numeric suffixes are not 0, 1, 2 in that order (day is startdate1, month
            // startdate0), so the suffixes are read from the page.
            Match m = Regex.Match(b.Html, "Calendar\\(&#39;[^&]*&#39;,&#39;\\w*_tbx_" + which + "date(\\d)&#39;,&#39;\\w*_tbx_" + which + "date(\\d)&#39;,&#39;\\w*_tbx_" + which + "date(\\d)");
            DateTime d = date.Value;
            string box = C + "tbx_" + which + "date";
            // Example: 5 March 2026 posts "05" to the day box, "03" to the month box and "2026" to
            // the year box, plus the checked box.
            var more = new[] { C + "chk_" + which + "date", "on", box + m.Groups[1].Value, d.Day.ToString("00"),
                box + m.Groups[2].Value, d.Month.ToString("00"), box + m.Groups[3].Value, d.Year.ToString() };
            var all = new string[fields.Length + more.Length];
            fields.CopyTo(all, 0);
            more.CopyTo(all, fields.Length);
            return all;
        }

        [Fact]
        public void MainFiltersPagesAndPicksDates()
        {
            // display = 2 shows two rows a page, which the paging check relies on.
            InsertCalls();
            Install.Execute("UPDATE Users SET display = 2, retry_next = '', retry_count = 0");
            var b = new Browser();
            LogIn(b, "admin", "admin");
            Assert.Contains("<option value=\"2\">2:Osaka</option>", b.Html);
            Assert.Equal(6, Search(b, "All", "All", "All", "All"));
            // PBX 1 holds calls 1, 2, 3 and 6, so 4. Sales holds calls 1, 2 and 6, so 3. The call
            // with no section is listed under Others, so 1.
            Assert.Equal(4, Search(b, "1", "All", "All", "All"));
            Assert.Equal(3, Search(b, "All", "Sales", "All", "All"));
            Assert.Equal(1, Search(b, "All", "Others", "All", "All"));
            // Extension 101 made calls 1 and 6, so 2. Call type 3 covers calls 1, 4 and 6, so 3. 2
            // to 5 March includes both ends, so calls 2 to 5, which makes 4.
            Assert.Equal(2, Search(b, "All", "All", "101:Name101", "All"));
            Assert.Equal(3, Search(b, "All", "All", "All", "3"));
            Assert.Equal(4, Search(b, "All", "All", "All", "All", new DateTime(2026, 3, 2), new DateTime(2026, 3, 5)));

            // Two rows a page, newest first: the next page holds 4 and 3 March.
            Search(b, "All", "All", "All", "All");
            Assert.Contains(new DateTime(2026, 3, 6).ToShortDateString(), b.Html);
            // The pager's Next target is read from its __doPostBack link, because its full control
            // name comes from the page.
            b.PostBack(Regex.Match(b.Html, "__doPostBack\\(&#39;([^&]*GridView_Next)").Groups[1].Value);
            Assert.Contains(new DateTime(2026, 3, 4).ToShortDateString(), b.Html);
            Assert.DoesNotContain(new DateTime(2026, 3, 6).ToShortDateString(), b.Html);

            // The calendar shows the opener's date and writes the picked day back into its boxes.
            b.Get("popup/Calendar.aspx?day=" + Uri.EscapeDataString(C + "tbx_startdate1") + "&month=" + Uri.EscapeDataString(C + "tbx_startdate0")
                + "&year=" + Uri.EscapeDataString(C + "tbx_startdate2"));
            Assert.Contains("GetDate();", b.Html);
            // The hidden fields carry the opener's date, 5 March 2026, so the calendar opens on
            // March 2026; day 17's postback argument is then read from the link whose text is 17.
            b.Post("day_hidden", "05", "month_hidden", "03", "year_hidden", "2026");
            b.PostBack("cal_select", Regex.Match(b.Html, "cal_select','(\\d+)'\\)\"[^>]*>17<").Groups[1].Value);
            // The reply writes the picked day into the day box named in the query (tbx_startdate1)
            // and the month into tbx_startdate0.
            Assert.Contains("parent.document.aspnetForm." + C + "tbx_startdate1.value='17';", b.Html);
            Assert.Contains("tbx_startdate0.value='03';", b.Html);
        }

        [Fact]
        public void MainExportsPrintsAndDeletesTheRowsShown()
        {
            InsertCalls();
            // display = 20 fits all four PBX 1 calls on one page, so all of them count as shown.
            Install.Execute("UPDATE Users SET display = 20, retry_next = '', retry_count = 0");
            var b = new Browser();
            LogIn(b, "admin", "admin");
            Assert.Equal(4, Search(b, "1", "All", "All", "All"));
            // The export reply replaces Html and Address, so the search page is kept here and put
            // back before Print is posted.
            string page = b.Html;
            Uri address = b.Address;

            string csv = b.Post(C + "btn_main_top_export", "Export to CSV");
            Assert.StartsWith("text/csv", b.ContentType);
            string[] lines = csv.Trim().Split('\n');
            // lines[8] is the 1 March call from 101 (03123450, charge 1.5 + 0 = 1.50), whose call
            // type 3 is written as Outgoing Call.
            Assert.Equal(12, lines.Length);
            Assert.Equal("PBX:,1:Tokyo", lines[0].Trim('\uFEFF', '\r'));
            Assert.StartsWith("Outgoing Call,", lines[8]);
            Assert.EndsWith(",101,01,,03123450,0005,00:01:00,1.50,,,1,Sales", lines[8].TrimEnd('\r'));
            // The CSV is sent in the reply, and no csv file may be left behind in Web/Data.
            Assert.Empty(Directory.GetFiles(Install.Path("Web/Data"), "csv*.csv"));

            b.Html = page;
            b.Address = address;
            b.Post(C + "btn_main_top_print", "Print");
            Assert.Contains("window.print();", b.Html);
            // The print page holds the filter table and, after it, the 6 March call (03123455).
            Assert.Matches("id=\"ctl00_printContainer\"[^>]*><table id=\"filter_printout\".*03123455", b.Html);

            // Delete removes the rows shown, which are PBX 1's four calls; PBX 2's two calls
            // remain.
            b.Post(C + "btn_main_top_delete", "Delete");
            Assert.Equal(0L, Install.Scalar("SELECT COUNT(*) FROM SMDR WHERE PBX_Number = 1"));
            Assert.Equal(2L, Install.Scalar("SELECT COUNT(*) FROM SMDR"));
        }

        [Fact]
        public void OptionsMenuMasterMenuAndBreadcrumb()
        {
            Install.Execute("UPDATE Users SET retry_next = '', retry_count = 0");
            var b = new Browser();
            LogIn(b, "admin", "admin");
            Assert.Contains("id=\"ctl00_Master_Menu_Filter\" class=\"menu_currentView\"", b.Html);
            Assert.Contains("<span>Main</span>", b.Html);

            // The menu's links post across to their pages; Options lists the option pages.
            b.PostTo("Options.aspx", "__EVENTTARGET", "ctl00$lb_menu_options");
            Assert.Contains("id=\"ctl00_Master_Menu_Options\" class=\"menu_currentView\"", b.Html);
            Assert.Contains("<span>Options</span>", b.Html);
            // Option links appear inside HTML-encoded quotes (&quot;) in the page's markup.
            foreach (string link in new[] { "module/CallChargeSetting/CallChargeSetting.aspx", "module/ContactList/UploadContactList.aspx", "module/Setting/Setting.aspx", "Main.aspx", "Total.aspx" })
                Assert.Contains("&quot;" + link + "&quot;", b.Html);

            // An option page's breadcrumb leads back to Options.
            b.PostTo("module/Setting/Setting.aspx", "__EVENTTARGET", C + "lb_options_othersettings");
            Assert.Contains("<span>Other Settings</span>", b.Html);
            // The path is relative to module/Setting/, so ../../ leads back to the site root.
            b.PostTo("../../Options.aspx", "__EVENTTARGET", "ctl00$Options");
            Assert.Contains("<span>Options</span>", b.Html);
            b.PostTo("Main.aspx", "__EVENTTARGET", "ctl00$lb_menu_filter");
            Assert.Contains("id=\"ctl00_Master_Menu_Filter\" class=\"menu_currentView\"", b.Html);
        }

        [Fact]
        public void PagesShowTheDisplayLanguageAndItsCulture()
        {
            // Writes a language file with culture de-DE and two messages, registers it as language
            // 20 and makes it the display language.
            Directory.CreateDirectory(Install.Path("Language"));
            File.WriteAllText(Install.Path("Language/web-test.xml"), "<language><descriptor><culture_info>de-DE</culture_info></descriptor>"
                + "<category><item id=\"User Name:\"><message>Benutzername:</message></item><item id=\"Search\"><message>Suchen</message></item></category></language>");
            Install.Execute("INSERT OR REPLACE INTO Languages VALUES (20, 'Deutsch', 'web-test.xml')");
            Install.Execute("UPDATE Settings SET Display_Languages = 20");
            Install.Execute("UPDATE Users SET retry_next = '', retry_count = 0");
            try
            {
                var b = new Browser();
                // The login page is translated even before anyone logs in.
                Assert.Contains(">Benutzername:<", b.Get("Default.aspx"));
                LogIn(b, "admin", "admin");
                Assert.Contains("value=\"Suchen\"", b.Html);
                // The date separator comes from the de-DE culture, which writes dates with ".".
                Assert.Contains("lbl_dateseparator1\">.<", b.Html);
            }
            finally
            {
                // Puts back display language 100.
                Install.Execute("UPDATE Settings SET Display_Languages = 100");
            }
        }

        [Fact]
        public void AnUnknownErrorLandsOnTheErrorPage()
        {
            var b = new Browser();
            b.Get("Default.aspx");
            // A __VIEWSTATE the page cannot read makes the post fail, and the site redirects to
            // its error page.
            b.Post("__VIEWSTATE", "not a view state", "btn_login", "Login");
            Assert.Equal("/error/DefaultError.aspx", Path(b));
            Assert.Contains("lbl_errormessage1", b.Html);
        }
    }
}
