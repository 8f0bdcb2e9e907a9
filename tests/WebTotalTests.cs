/*
 * Drives the totals report and the settings page through a Browser that is logged in as a web
 * user, after seeding the SMDR table with a fixed set of calls. InsertCalls resets the shared
 * database rows that each test reads. ApplyMarch loads Total.aspx, selects PBX 1 and posts a 1 to
 * 31 March range. Text flattens the returned HTML so assertions compare visible text. The tests
 * check the rounding and grouping of charges, CSV export and print output, per-session date
 * cultures, and that saved settings change what Main.aspx and Total.aspx show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace CallAccounting.Tests
{
    /// <summary>The totals report (Total.aspx) and the other settings (Setting.aspx), over HTTP.</summary>
    [Collection("Web")]
    public class WebTotalTests
    {
        /// <summary>
        /// Name prefix of every posted form control; each field name is this plus the control ID.
        /// </summary>
        const string C = "ctl00$Content$";

        /// <summary>PBX 1 Tokyo: Sales 101 Alice 1.25 + 2.5 and 102 Bob 0.333, no section 103 1.1 (March),
        /// 101 100 (April); PBX 2 Osaka: 201 7.777 (March).</summary>
        static void InsertCalls()
        {
            // Clears all calls first, so the totals reflect only the six rows inserted below.
            Install.Execute("DELETE FROM SMDR");
            Install.Execute("UPDATE PBX SET name = 'Tokyo' WHERE PBX_Number = 1");
            Install.Execute("UPDATE PBX SET name = 'Osaka' WHERE PBX_Number = 2");
            // Resets every user's rows-per-page to 20 and clears retry state, because the settings
            // test changes display and asserts 20 before saving.
            Install.Execute("UPDATE Users SET display = 20, retry_next = '', retry_count = 0");
            foreach (string call in new[] { "1 Sales 101 Alice 1.25 10", "1 Sales 101 Alice 2.5 11", "1 Sales 102 Bob 0.333 12",
                "1 - 103 - 1.1 12", "1 Sales 101 Alice 100 40", "2 Support 201 Carol 7.777 15" })
            {
                // Fields in order are PBX, section, extension, contact, charge and day counted
                // from 1 March; '-' stands for an empty section or contact.
                string[] c = call.Split(' ');
                // Day 40 gives 1 March plus 39 days, which is 9 April 10:00 UTC, so that call of
                // 100 falls outside the March range; the time is stored as a Windows file time.
                long time = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc).AddDays(int.Parse(c[5]) - 1).ToFileTimeUtc();
                Install.Execute("INSERT INTO SMDR (Error, PBX_Number, Section, Ext, Contact_Name, Call_Charges, DateTime, Call_Type) VALUES (0, @p0, @p1, @p2, @p3, @p4, @p5, 3)",
                    int.Parse(c[0]), c[1] == "-" ? "" : c[1], c[2], c[3] == "-" ? "" : c[3], double.Parse(c[4]), time);
            }
        }

        /// <summary>Total.aspx for PBX 1, 1-31 March 2026: the date boxes in the order the calendar link names them;
        /// before runs just before Apply.</summary>
        static string ApplyMarch(Browser b, Action before = null)
        {
            b.Get("Total.aspx");
            b.Post("__EVENTTARGET", C + "ddl_total_pbx", C + "ddl_total_pbx", "1");
            // The date boxes carry digit suffixes, and the calendar link lists them with
            // HTML-encoded quotes; the three captures give the boxes in the order the link names
            // them.
            Match s = Regex.Match(b.Html, "Calendar\\(&#39;[^&]*&#39;,&#39;\\w*_tbx_tot_startdate(\\d)&#39;,&#39;\\w*_tbx_tot_startdate(\\d)&#39;,&#39;\\w*_tbx_tot_startdate(\\d)");
            string[] dmy = { "01", "03", "2026" }, end = { "31", "03", "2026" };
            var f = new List<string> { C + "btn_t_apply", "Apply", C + "chk_tot_startdate", "on", C + "chk_tot_enddate", "on" };
            // The i-th box named by the link gets the i-th of day, month and year, so the post
            // works whichever digit each box carries.
            for (int i = 0; i < 3; i++)
                f.AddRange(new[] { C + "tbx_tot_startdate" + s.Groups[i + 1].Value, dmy[i], C + "tbx_tot_enddate" + s.Groups[i + 1].Value, end[i] });
            // Runs after the page is loaded and the fields are built, so another session can act
            // between this session's load and its Apply.
            if (before != null) before();
            return b.Post(f.ToArray());
        }

        /// <summary>
        /// Tags become spaces before entities are decoded and whitespace collapsed, so each cell
        /// boundary reads as a single space.
        /// </summary>
        static string Text(string html) { return Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")), "\\s+", " "); }

        [Fact]
        public void TotalsBySectionExtensionAndContactExportAndPrint()
        {
            InsertCalls();
            Install.Execute("UPDATE Settings SET Decimal = 2, Currency = 'EUR'");
            var b = new Browser();
            WebTests.LogIn(b, "admin", "admin");
            string page = ApplyMarch(b);
            Uri address = b.Address;
            // Charges rounded to 2 places per call and summed per extension and contact, per section.
            Assert.Equal("Section :Sales 4.08 EUR 101 Alice 3.75EUR 102 Bob 0.33EUR Section :Others 1.10 EUR 103 1.10EUR",
                Text(Regex.Match(page, "id=\"ctl00_Content_pnl_total\">(.*?)</table>", RegexOptions.Singleline).Groups[1].Value).Trim());

            // Trimming the byte order mark and the trailing newlines leaves one array element per
            // CSV row.
            string[] csv = b.Post(C + "btn_total_top_export", "Export to CSV").Trim('\uFEFF', '\n').Split('\n');
            Assert.StartsWith("text/csv", b.ContentType);
            Assert.Equal(new[] { "PBX:,1:Tokyo", "Section:,All" }, new[] { csv[0], csv[1] });
            // For Sales, Alice's 1.25 + 2.50 gives 3.75 and Bob's 0.333 gives 0.33, so the section
            // is 4.08; the April call and the Osaka call are left out.
            Assert.Equal(new[] { "Section :Sales,4.08 EUR, ", "101,Alice,3.75EUR,102,Bob,0.33EUR, ", "Section :Others,1.10 EUR, ", "103,,1.10EUR, ,,, " },
                new[] { csv[5], csv[6], csv[7], csv[8] });

            // The export replaced the browser's page and address, so both are restored to let
            // Print post back from the report.
            b.Html = page;
            b.Address = address;
            b.Post(C + "btn_total_bottom_print", "Print");
            Assert.Contains("window.print();", b.Html);
            Assert.Contains("1:Tokyo Section: All Start Date: " + new DateTime(2026, 3, 1).ToShortDateString() + " End Date: "
                + new DateTime(2026, 3, 31).ToShortDateString() + " Section :Sales 4.08 EUR 101 Alice 3.75EUR 102 Bob 0.33EUR Section :Others 1.10 EUR 103 1.10EUR",
                Text(Regex.Match(b.Html, "id=\"ctl00_printContainer\"[^>]*>(.*?</table>)</div>", RegexOptions.Singleline).Groups[1].Value));
        }

        [Fact]
        public void TotalsReadTheDatesInTheCultureOfTheirOwnSession()
        {
            InsertCalls();
            // INSERT OR IGNORE keeps an existing clerk row, so a rerun doesn't fail; the clerk
            // gets admin's stored password.
            Install.Execute("INSERT OR IGNORE INTO Users (username, password, retry_count, active_session, display) SELECT 'clerk', password, 0, '', 20 FROM Users WHERE username = 'admin'");
            Directory.CreateDirectory(Install.Path("Language"));
            File.WriteAllText(Install.Path("Language/web-ja.xml"), "<language><descriptor><culture_info>ja-JP</culture_info></descriptor></language>");
            Install.Execute("INSERT OR REPLACE INTO Languages VALUES (21, 'Japanese', 'web-ja.xml')");
            var a = new Browser();
            WebTests.LogIn(a, "admin", "admin");
            // Set after admin has logged in, so admin's session opens before the change and the
            // clerk's login opens after it.
            Install.Execute("UPDATE Settings SET Display_Languages = 21");
            try
            {
                // A user of a year-first culture opens the totals between the first user's load and Apply.
                var b = new Browser();
                // The clerk logs in and loads Total.aspx inside the callback; a Sales section in
                // admin's result shows that admin's March dates were still read correctly.
                string page = ApplyMarch(a, () => { WebTests.LogIn(b, "clerk", "admin"); b.Get("Total.aspx"); });
                Assert.Contains("Section :Sales", Text(page));
            }
            finally
            {
                // Restores the setting even when an assertion fails, because later tests share the
                // database.
                Install.Execute("UPDATE Settings SET Display_Languages = 100");
            }
        }

        [Fact]
        public void SettingsSaveRowsPerPageCurrencyAndDecimalsThatMainAndTotalShow()
        {
            InsertCalls();
            Install.Execute("UPDATE Settings SET Decimal = 2, Currency = ''");
            var b = new Browser();
            WebTests.LogIn(b, "admin", "admin");
            b.Get("module/Setting/Setting.aspx");
            string page = b.Html;
            foreach (string refused in new[] { "0", "101", "5a" })
            {
                // Each refused value is posted from the freshly loaded form, not from the previous
                // alert response.
                b.Html = page;
                Assert.Contains("alert('Please enter a number from 1 to 100.')", b.Post(C + "tbx_rowsperpage", refused, C + "btn_settings_apply", "Apply"));
            }
            Assert.Equal(20L, Install.Scalar("SELECT display FROM Users WHERE username = 'admin'"));

            // The currency's leading space is kept, as the stored value checked below shows.
            b.Post(C + "tbx_rowsperpage", "4", C + "tbx_currency", " USD", C + "ddl_decimal", "3", C + "btn_settings_ok", "OK");
            Assert.Equal("/Options.aspx", b.Address.AbsolutePath);
            Assert.Equal(4L, Install.Scalar("SELECT display FROM Users WHERE username = 'admin'"));
            Assert.Equal("3| USD", Install.Scalar("SELECT Decimal || '|' || Currency FROM Settings"));

            // With three decimals, Bob's 0.333 stays 0.333 and Sales sums to 4.083.
            Assert.Contains("Sales 4.083 USD 101 Alice 3.750 USD 102 Bob 0.333 USD", Text(ApplyMarch(b)));
            b.Get("Main.aspx");
            b.Post(C + "btn_main_search", "Search");
            // 112.960 is the sum of all six calls, 1.25 + 2.5 + 0.333 + 1.1 + 100 + 7.777.
            Assert.Contains("112.960  USD", b.Html);
            // Four three-decimal charge cells out of six calls match the four rows per page saved
            // above.
            Assert.Equal(4, Regex.Matches(b.Html, "\\d\\.\\d{3}</td>").Count);
        }
    }
}
