/*
 * Drives the call-charge settings pages over HTTP as the admin user, then checks what they saved
 * in cas.db and how the service prices a call from it. Open logs in and picks the PBX in the
 * menu's drop-down, and Row builds WebForms names for grid fields. Aside runs a popup or download
 * and then puts the page back so later posts go to its form, and Upload sends a file through the
 * upload popup. Cells reads rows back as text, and Price parses CallLine with a given date. Each
 * test edits its own PBX, 2 to 7, of the one database.
 */
extern alias service;
using System;
using System.IO;
using System.Linq;
using service::CallAccountingSystem;
using Xunit;

namespace CallAccounting.Tests
{
    /// <summary>
    /// The call-charge settings (menu, help, CO, charge table, leading digits, time table, holiday
    /// table) through the real pages and popups over HTTP, and the service pricing a call with what
    /// they saved. Each test works on a PBX of its own.
    /// </summary>
    [Collection("Web")]
    public class WebChargeTests
    {
        /// <summary>
        /// Prefix that ASP.NET gives controls inside the master page's Content placeholder; every
        /// posted control name starts with it.
        /// </summary>
        const string C = "ctl00$Content$";

        /// <summary>Logs in and follows a link of the call-charge settings menu for the PBX.</summary>
        static Browser Open(int pbx, string link)
        {
            // The retry columns are reset for every user, so retry state left by earlier logins
            // does not affect this one.
            Install.Execute("UPDATE Users SET retry_next = '', retry_count = 0");
            var b = new Browser();
            WebTests.LogIn(b, "admin", "admin");
            b.Get("module/CallChargeSetting/CallChargeSetting.aspx");
            // Posting the drop-down as the event target switches the page to the chosen PBX, as
            // its change event does in a browser.
            b.Post("__EVENTTARGET", C + "ddl_callcharge_pbx", C + "ddl_callcharge_pbx", pbx.ToString());
            if (link != null) b.PostBack(C + link);
            return b;
        }

        /// <summary>A field of a grid row (ctlNN numbers the rows after the pager and header rows).</summary>
        static string Row(string grid, int ctl, string field) { return C + grid + "$ctl" + ctl.ToString("00") + "$" + field; }

        /// <summary>Does something elsewhere in the same session (a popup, a download) and returns
        /// to the page, as the browser keeps the page under a popup.</summary>
        static string Aside(Browser b, Func<string> use)
        {
            // Html and Address are saved because use navigates the same Browser. Restoring them
            // makes the next Post submit the page's form again, while the popup's response is
            // still returned.
            string html = b.Html;
            Uri at = b.Address;
            string result = use();
            b.Html = html;
            b.Address = at;
            return result;
        }

        static string Upload(Browser b, string mode, string name, string csv)
        {
            return Aside(b, () => { b.Get("popup/Upload.aspx?mode=" + mode); return b.PostFile("fld_upload", name, csv, "btn_upload_ok", "OK"); });
        }

        /// <summary>The service prices an outgoing call of the PBX on CO 01 (ManipulateSMDR).</summary>
        static double Price(int pbx, string date)
        {
            CallAccountingSystemWinService.MAX_LAN_CONNECT = 8;
            Settings.SMDRDateFormat = 0;
            ManipulateSMDR.IsSMDRTypeA = true;
            var smdr = new ManipulateSMDR();
            smdr.PBX_Number = pbx;
            // The first 8 columns of CallLine are its date, so only the date changes. The rest
            // stays: a call of 1'23 on CO 01 to 0312345678.
            smdr.ProcessSMDR(date + ServiceTests.CallLine.Substring(8));
            return smdr.Call_Charges;
        }

        static string Cells(string sql, params object[] values)
        {
            using (var conn = Install.Open())
            using (var cmd = new System.Data.SQLite.SQLiteCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                var r = cmd.ExecuteReader();
                var rows = new System.Collections.Generic.List<string>();
                while (r.Read()) rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r.GetValue(i).ToString())));
                // Columns are joined with | and rows with a space, so three rows read like 01|1|2
                // 02|0|1 12|1|3.
                return string.Join(" ", rows);
            }
        }

        [Fact]
        public void MenuOpensEachSettingAndTheHelpOfTheUsersLanguage()
        {
            // Time table 2 without its holiday row: fewer rows than table 1.
            Install.Execute("DELETE FROM Time_Table WHERE PBX_Number = 7 AND Table_Number = 2 AND Day = 7");
            // Each menu link has to open its page for PBX 7 with an empty name.
            foreach (string page in new[] { "co:CO", "timetable:TimeTable", "holidaytable:HolidayTable", "chargetable:ChargeTable" })
            {
                var b = Open(7, "lb_callcharge_" + page.Split(':')[0]);
                Assert.Equal("/module/CallChargeSetting/" + page.Split(':')[1] + ".aspx?id=7&name=", b.Address.PathAndQuery);
            }
            var h = Open(7, "btn_help");
            // With the default language the help button opens the US PDF, and that file is served
            // as a PDF.
            Assert.Contains("window.open('/Call_Charge_Calculation_Help-US.pdf'", h.Html);
            Assert.StartsWith("%PDF", h.Get("Call_Charge_Calculation_Help-US.pdf"));

            // A language file whose culture is de-DE, made the display language, switches the help
            // to the DE PDF. The finally block sets Display_Languages back to 100 so later tests
            // see the default again.
            Directory.CreateDirectory(Install.Path("Language"));
            File.WriteAllText(Install.Path("Language/help-test.xml"), "<language><descriptor><culture_info>de-DE</culture_info></descriptor></language>");
            Install.Execute("INSERT OR REPLACE INTO Languages VALUES (21, 'Deutsch', 'help-test.xml')");
            Install.Execute("UPDATE Settings SET Display_Languages = 21");
            try
            {
                Assert.Contains("window.open('/Call_Charge_Calculation_Help-DE.pdf'", Open(7, "btn_help").Html);
            }
            finally
            {
                Install.Execute("UPDATE Settings SET Display_Languages = 100");
            }
        }

        [Fact]
        public void CoSetToChargeWithATableIsSaved()
        {
            var b = Open(2, "lb_callcharge_co");
            // Row ctl03, the first data row after the pager and header rows, is CO 01. It is set
            // to charge with table 2 and saved with Apply.
            b.Post(Row("dgv_co", 3, "chkChargeCalc"), "on", Row("dgv_co", 3, "ddl_co_table"), "2", C + "btn_co_top_apply", "Apply");
            Assert.Contains("alert('The settings have been successfully saved.')", b.Html);
            // On the next page row ctl04 is CO 12, saved with OK, which returns to the menu. CO 02
            // keeps charging off and table 1.
            b.PostBack(C + "dgv_co$ctl01$GridView_Next");
            b.Post(Row("dgv_co", 4, "chkChargeCalc"), "on", Row("dgv_co", 4, "ddl_co_table"), "3", C + "btn_co_top_ok", "OK");
            Assert.Equal("/module/CallChargeSetting/CallChargeSetting.aspx?id=2", b.Address.PathAndQuery);
            Assert.Equal("01|1|2 02|0|1 12|1|3", Cells("SELECT CO, Charge_Calculation, Table_Number FROM CO_Table WHERE PBX_Number = 2 AND CO IN ('01', '02', '12') ORDER BY CO"));
        }

        [Fact]
        public void ChargeTableEditedExportedImportedAndCopiedIsSavedAndPricesTheNextCall()
        {
            var b = Open(3, "lb_callcharge_chargetable");
            // Table 2 and OPE P are picked, then four Next clicks reach the page showing location
            // 99, whose row is ctl22.
            b.Post("__EVENTTARGET", C + "ddl_chargetable_table", "__EVENTARGUMENT", "args", C + "ddl_chargetable_table", "2");
            b.Post("__EVENTTARGET", C + "ddl_chargetable_ope", "__EVENTARGUMENT", "args", C + "ddl_chargetable_ope", "P");
            for (int i = 0; i < 4; i++) b.PostBack(C + "dgv_chargetable$ctl01$GridView_Next");
            Assert.Contains("<td>99</td>", b.Html);
            // A charge too large for an int is refused, in either charge column.
            Assert.Contains("alert('Number of digits error.')", b.Post(Row("dgv_chargetable", 22, "txt_flatcharge"), "12345678901", C + "btn_chargetable_top_apply", "Apply"));
            Assert.Contains("alert('Number of digits error.')", b.Post(Row("dgv_chargetable", 22, "txt_flatcharge"), "1",
                Row("dgv_chargetable", 22, "txt_unitcharge"), "12345678901", C + "btn_chargetable_top_apply", "Apply"));
            b.Post(Row("dgv_chargetable", 22, "txt_flatcharge"), "1.5", Row("dgv_chargetable", 22, "txt_unitcharge"), "0.5",
                Row("dgv_chargetable", 22, "txt_unitcharge_duration"), "30", C + "btn_chargetable_top_apply", "Apply");
            Assert.Contains("alert('Charge table was successfully saved.')", b.Html);

            string csv = Aside(b, () => b.Post(C + "btn_chargetable_top_export", "Export"));
            string[] lines = csv.Split('\n');
            int column = Array.IndexOf(lines[0].TrimStart('\uFEFF').Split(','), "2P_Flat_Charge");
            Assert.Equal("1.5", lines[100].Split(',')[column]);
            string[] cells = lines[100].Split(',');
            cells[column] = "2.5";
            lines[100] = string.Join(",", cells);
            // The upload with 2.5x fails as a bad CSV. The upload named c.txt sets no save flag.
            // The valid CSV refreshes the table and sets the flag, and the refresh post then shows
            // 2.5.
            Assert.Contains("alert('Failed to load CSV file. The CSV format might be incorrect.')", Upload(b, "chargetable", "c.csv", string.Join("\n", lines).Replace(",2.5,", ",2.5x,")));
            Assert.DoesNotContain("parent.SetSaveFlag()", Upload(b, "chargetable", "c.txt", string.Join("\n", lines)));
            Assert.Contains("parent.RefreshChargeTable();parent.SetSaveFlag();", Upload(b, "chargetable", "c.csv", string.Join("\n", lines)));
            b.Post("refresh", "1");
            Assert.Contains("value=\"2.5\"", b.Html);

            // Copy opens the CopyTable popup for table 2. Choosing table 4 there, posting the page
            // and applying gives table 4 the same rates as table 2.
            b.Post(C + "btn_chargetable_top_copy", "Copy");
            Assert.Contains("showPopWin('../../popup/CopyTable.aspx?mode=chargetable&table=2'", b.Html);
            Aside(b, () => { b.Get("popup/CopyTable.aspx?mode=chargetable&table=2"); return b.Post("ddl_table", "4", "btn_ok", "OK"); });
            b.Post();
            b.Post(C + "btn_chargetable_top_apply", "Apply");
            Assert.Equal("2|2.5|60|0.5|30 4|2.5|60|0.5|30", Cells("SELECT Table_Number, Flat_Charge, Flat_Charge_Duration, Unit_Charge, Unit_Charge_Duration FROM Charge_Table WHERE PBX_Number = 3 AND Location_Number = 99 AND OPE = 'P' AND Table_Number IN (2, 4)"));

            // A call of 1'23 on a CO of table 4: flat 2.5 for 60 s, then one unit of 0.5.
            Install.Execute("UPDATE CO_Table SET Charge_Calculation = 1, Table_Number = 4 WHERE PBX_Number = 3 AND CO = '01'");
            Assert.Equal(3.0, Price(3, "02/01/24"));
        }

        [Fact]
        public void LeadingDigitsApplyToEveryTableAndOpeOfTheLocation()
        {
            var b = Open(4, "lb_callcharge_chargetable");
            b.PostBack(C + "lb_leadingnumber");
            // Row ctl08 holds location 5, as the alert names it; the entry 0a is refused.
            b.Post(Row("dgv_leadingdigit", 8, "txt_leadingnumber"), "0a", C + "btn_leadingdigit_top_apply", "Apply");
            Assert.Contains("alert('Leading digits contains invalid entry at location 5')", b.Html);
            // OK saves 03 for location 5 and returns to the charge table in leading mode. Then 12
            // rows of location 5, one per table and OPE, carry 03.
            b.Post(Row("dgv_leadingdigit", 8, "txt_leadingnumber"), "03", C + "btn_leadingdigit_top_ok", "OK");
            Assert.Equal("/module/CallChargeSetting/ChargeTable.aspx?id=4&name=&leading=true", b.Address.PathAndQuery);
            Assert.Equal("12", Cells("SELECT COUNT(*) FROM Charge_Table WHERE PBX_Number = 4 AND Location_Number = 5 AND Leading_Number = '03'"));

            // The call to 0312345678 is priced with location 5.
            Install.Execute("UPDATE Charge_Table SET Flat_Charge = 4 WHERE PBX_Number = 4 AND Location_Number = 5");
            Install.Execute("UPDATE CO_Table SET Charge_Calculation = 1 WHERE PBX_Number = 4 AND CO = '01'");
            Assert.Equal(4.0, Price(4, "02/01/24"));
        }

        [Fact]
        public void TimeTableCellsColourCopyExportAndImportAreSaved()
        {
            var b = Open(5, "lb_callcharge_timetable");
            b.PostBack(C + "lb_timesetting");
            // Opening table 2 in another window of the same session leaves this page on table 1,
            // as the address after Save shows.
            Aside(b, () => b.Get("module/CallChargeSetting/TimeTable_TimeSetting.aspx?id=5&name=&table=2"));   // table 2 in another window
            // Monday 09 (AM) to economy, Monday 14 (PM) to off-peak.
            b.Post("__EVENTTARGET", C + "lb_timesetting_pm", Row("dgv_timesetting_am", 3, "ddl_timesetting_ope9"), "E");
            b.Post(Row("dgv_timesetting_pm", 3, "ddl_timesetting_ope2"), "O", C + "btn_timesetting_multisetting", "Day Multi Setting");
            // Wednesday 00-05 to economy.
            b.Post("__EVENTTARGET", C + "ddl_multisetting_week", C + "ddl_multisetting_week", "3");
            b.Post(C + "ddl_multisetting_ope", "E", C + "chk_multisetting_0", "on", C + "chk_multisetting_5", "on", C + "btn_multisetting_ok", "OK");
            // Monday copied to Saturday.
            b.Post(C + "btn_timesetting_copy", "Copy Day");
            Assert.Contains("showPopWin('../../popup/CopyDay.aspx?Table=1'", b.Html);
            Assert.Contains("parent.RefreshTimeSetting();", Aside(b, () =>
            {
                b.Get("popup/CopyDay.aspx?Table=1");
                b.Post("__EVENTTARGET", "ddl_day_from", "ddl_day_from", "1");
                return b.Post("ddl_day_to", "6", "btn_ok", "OK");
            }));
            b.Get(b.Address.PathAndQuery);   // RefreshTimeSetting: the page again, with timesettingflag
            b.Post(C + "btn_timesetting_save", "Save");
            Assert.Equal("/module/CallChargeSetting/TimeTable.aspx?id=5&name=&table=1&flag=true", b.Address.PathAndQuery);

            // Red is refused. A picker opened by a second Browser does not disturb this session's
            // picker, which saves #123456 as the peak colour. A picker for an unknown button
            // reports a failed save.
            Assert.Contains("alert('Invalid color entered.')", Aside(b, () =>
            {
                b.Get("popup/ColorPicker.aspx?button=btn_peak_color");
                string refused = b.Post("tbx_selected_color", "red", "btn_ok", "OK");
                new Browser().Get("popup/ColorPicker.aspx?button=btn_economy_color");   // another user's popup
                b.Post("tbx_selected_color", "#123456", "btn_ok", "OK");
                b.Get("popup/ColorPicker.aspx?button=btn_none");
                Assert.Contains("alert('An error occurred, and the settings could not be saved.')", b.Post("tbx_selected_color", "#654321", "btn_ok", "OK"));
                return refused;
            }));
            // Table 1 is copied to table 2, and the next post shows the new peak colour.
            Aside(b, () => { b.Get("popup/CopyTable.aspx?mode=timetable&table=1"); return b.Post("ddl_table", "2", "btn_ok", "OK"); });
            Assert.Contains("background-color:#123456", b.Post());

            string[] lines = Aside(b, () => b.Post(C + "btn_timetable_export", "Export")).Split('\n');
            // The export has 33 non-blank lines, ending with the Holiday line, which is edited
            // before it is imported and applied.
            Assert.Equal(33, lines.Count(l => l.Trim() != ""));
            Assert.StartsWith("Holiday,P,", lines[32]);
            lines[32] = lines[32].Replace("P,4", "E,4");
            Assert.Contains("parent.SetSaveFlag();", Upload(b, "timetable", "t.csv", string.Join("\n", lines)));
            b.Post();
            b.Post(C + "btn_timetable_apply", "Apply");
            Assert.Contains("alert('The time table was successfully saved.')", b.Html);

            // Non-P cells are listed by day, with OPE descending so O comes before E: Monday 14 O
            // and 9 E, Wednesday 0 and 5 E, and Saturday as copied from Monday. Replacing " |"
            // with " 1|" or " 2|" puts the table number on each entry, because tables 1 and 2 are
            // now equal.
            string week = "|1|14|O |1|9|E |3|0|E |3|5|E |6|14|O |6|9|E ";
            Assert.Equal("1" + week.Replace(" |", " 1|") + "2" + week.Replace(" |", " 2|") + "4|7|23|E",
                Cells("SELECT Table_Number, Day, Time, OPE FROM Time_Table WHERE PBX_Number = 5 AND OPE <> 'P' ORDER BY Table_Number, Day, OPE DESC, Time"));
            Assert.Equal("#123456", Cells("SELECT PeakColor FROM Settings"));
        }

        [Fact]
        public void HolidayPeriodIsSavedAndACallOnItUsesTheHolidayRow()
        {
            var b = Open(6, "lb_callcharge_holidaytable");
            // Row ctl02 is holiday 1, enabled from 1 February to 1 February.
            b.Post(Row("dgv_holidaytable", 2, "chk_holiday_enable"), "on", Row("dgv_holidaytable", 2, "ddl_holiday_startday"), "1",
                Row("dgv_holidaytable", 2, "ddl_holiday_startmonth"), "2", Row("dgv_holidaytable", 2, "ddl_holiday_endday"), "1",
                Row("dgv_holidaytable", 2, "ddl_holiday_endmonth"), "2", C + "btn_holidaytable_apply", "Apply");
            Assert.Contains("alert('The holiday table was successfully saved.')", b.Html);
            // Uploading h.csv has to leave the data folder's file of the same name unchanged.
            File.WriteAllText(Install.Path("Web/Data/h.csv"), "kept");   // a file of the same name in the data folder
            Assert.Contains("parent.RefreshHolidayTable();", Upload(b, "holidaytable", "h.csv",
                "Number,Enable,Start_Day,Start_Month,End_Day,End_Month\r\n2,1,25,12,26,12\r\n"));
            Assert.Equal("kept", File.ReadAllText(Install.Path("Web/Data/h.csv")));
            b.Post("refresh", "1");
            b.Post(C + "btn_holidaytable_ok", "OK");
            Assert.Equal("/module/CallChargeSetting/CallChargeSetting.aspx?id=6", b.Address.PathAndQuery);
            // Row 1 keeps the page edit, row 2 takes the uploaded 25/12 to 26/12 period, and row 3
            // stays disabled.
            Assert.Equal("1|1|1|2|1|2 2|1|25|12|26|12 3|0|1|1|1|1",
                Cells("SELECT Number, Enable, Start_Day, Start_Month, End_Day, End_Month FROM Holiday_Table WHERE PBX_Number = 6 AND Number < 4"));

            // 1 February is priced with the Holiday row (day 7: economy at 14:00), 2 February not.
            Install.Execute("UPDATE CO_Table SET Charge_Calculation = 1 WHERE PBX_Number = 6 AND CO = '01'");
            Install.Execute("UPDATE Time_Table SET OPE = 'E' WHERE PBX_Number = 6 AND Table_Number = 1 AND Day = 7");
            Install.Execute("UPDATE Charge_Table SET Flat_Charge = 3 WHERE PBX_Number = 6 AND Table_Number = 1 AND OPE = 'E' AND Location_Number = 99");
            Assert.Equal(3.0, Price(6, "02/01/24"));
            Assert.Equal(0.0, Price(6, "02/02/24"));
        }
    }
}
