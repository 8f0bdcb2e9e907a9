/*
 * Tests the contact-list upload page over HTTP and how the service uses the stored contacts to
 * name a call. Each test starts with OpenPage, which empties Contacts, blanks PBX 1's list name
 * and clears login retry state before logging in as admin, so no test depends on what an earlier
 * one stored. Upload posts a CSV through the page's file box and returns the text of the alert the
 * page answers with. Tests that edit Limitation.ini put its old text back in finally, so later
 * tests see the shipped limits.
 */
extern alias service;
using System;
using System.IO;
using System.Text.RegularExpressions;
using service::CallAccountingSystem;
using Xunit;

namespace CallAccounting.Tests
{
    /// <summary>Contact lists per PBX (UploadContactList.aspx) over HTTP, and the service naming calls from them.</summary>
    [Collection("Web")]
    public class WebContactTests
    {
        /// <summary>
        /// Prefix of the form names of the controls inside the master page's content area, used to
        /// build the posted field names.
        /// </summary>
        const string C = "ctl00$Content$";
        /// <summary>
        /// Header's 23 columns double as a query: Header.Replace(",", " || ',' || ") becomes a
        /// SQLite concatenation that rebuilds one CSV row from a Contacts row, so a stored row can
        /// be compared with the line that was uploaded.
        /// </summary>
        const string Header = "ext_flag,contact_name,last_name,first_name,contact_type,door_no,sensor_no,phone_office,phone_mobile,phone_home,"
            + "email,company_name,department,section,address,postcode,fax,image_url,ring_url,st_url,nd_url,th_url,memo";
        // An extension of section Sales, and an outside number (ext_flag 1) written with dashes.
        const string Ken = "0,Ken T,Tanaka,Ken,A,1,2,101,,,ken@example.com,Example,Dev,Sales,Street 1,12345,555,img,ring,u1,u2,u3,memo";
        /// <summary>
        /// Its office number is 03-1234-5678 and its mobile is 090 1111 2222; the test expects them
        /// stored as 0312345678 and 09011112222.
        /// </summary>
        const string Acme = "1,ACME,,,,,,03-1234-5678,090 1111 2222,,,ACME Inc,,,,,,,,,,,customer";

        /// <summary>
        /// Clears every contact and the login retry state, then logs in as admin and opens the
        /// upload page, returning a browser whose form is ready for Upload.
        /// </summary>
        static Browser OpenPage()
        {
            Install.Execute("DELETE FROM Contacts");
            Install.Execute("UPDATE PBX SET contact_list = '', name = 'Tokyo' WHERE PBX_Number = 1");
            Install.Execute("UPDATE Users SET retry_next = '', retry_count = 0");
            var b = new Browser();
            WebTests.LogIn(b, "admin", "admin");
            b.Get("module/ContactList/UploadContactList.aspx");
            return b;
        }

        /// <summary>
        /// Each PBX has its own file box and OK button, named with the PBX number. If the reply
        /// holds no alert, the regex fails to match and the empty group value "" is returned, which
        /// no expected message equals.
        /// </summary>
        static string Upload(Browser b, int pbx, string file, string csv)
        {
            b.PostFile(C + "fld_contactlist" + pbx, file, csv, C + "btn_contactlist_ok" + pbx, "Upload");
            return Regex.Match(b.Html, "alert\\('([^']*)'\\)").Groups[1].Value;
        }

        /// <summary>The service's reading of one call record of PBX 1 from extension 101 to 0312345678.</summary>
        static ManipulateSMDR NextCall(string time)
        {
            // These are static settings that ProcessSMDR reads, so they are set on every call
            // instead of being relied on from earlier tests.
            CallAccountingSystemWinService.MAX_LAN_CONNECT = 8;
            Settings.SMDRDateFormat = 0;
            ManipulateSMDR.IsSMDRTypeA = true;
            var smdr = new ManipulateSMDR();
            smdr.PBX_Number = 1;
            // Replaces 14:05 in ServiceTests.CallLine with the given time, so each call read here
            // has its own time.
            smdr.ProcessSMDR(ServiceTests.CallLine.Replace("14:05", time));
            return smdr;
        }

        [Fact]
        public void UploadKeepsCopiesDeletesAndTheServiceNamesCallsFromTheList()
        {
            Browser b = OpenPage();
            // PBX 1 gets Ken (an extension) and Acme (an outside number) in one file.
            Assert.Equal("Contact list successfully loaded.", Upload(b, 1, "list.csv", Header + "\n" + Ken + "\n" + Acme + "\n"));
            // Every column lands in the Contacts column of its name; phone numbers keep digits only.
            Assert.Equal(Ken, Install.Scalar("SELECT " + Header.Replace(",", " || ',' || ") + " FROM Contacts WHERE pbx_id = 1 AND ext_flag = 0"));
            // Digits only: 03-1234-5678 becomes 0312345678, and 090 1111 2222 becomes 09011112222.
            Assert.Equal("0312345678|09011112222", Install.Scalar("SELECT phone_office || '|' || phone_mobile FROM Contacts WHERE pbx_id = 1 AND ext_flag = 1"));
            // The PBX row keeps the uploaded file's name, and the page shows it back in a span.
            Assert.Equal("list.csv", Install.Scalar("SELECT contact_list FROM PBX WHERE PBX_Number = 1"));
            Assert.Contains(">list.csv</span>", b.Html);

            // The same name again, in the second layout (internal phone columns added, not stored).
            Assert.Equal("Contact list successfully loaded.", Upload(b, 2, "list.csv",
                Header + ",phone_office_internal,phone_mobile_internal,phone_home_internal\n" + Ken + ",9001,9002,9003\n"));
            // The three trailing internal columns are dropped, so reading the Header columns back
            // still gives exactly Ken's line.
            Assert.Equal(Ken, Install.Scalar("SELECT " + Header.Replace(",", " || ',' || ") + " FROM Contacts WHERE pbx_id = 2"));
            // PBX 1 already holds list.csv, so PBX 2's list is stored as "Copy (1) of list.csv".
            Assert.Equal("Copy (1) of list.csv", Install.Scalar("SELECT contact_list FROM PBX WHERE PBX_Number = 2"));

            // The call from 101 on PBX 1 is matched to Ken: Contact_Name is last_name then
            // first_name ("Tanaka Ken"), and Section is his section. The dialled 0312345678
            // matches Acme's stored office number, so Phone_Name is ACME.
            ManipulateSMDR call = NextCall("14:06");
            Assert.Equal("Tanaka Ken", call.Contact_Name);
            Assert.Equal("Sales", call.Section);
            Assert.Equal("ACME", call.Phone_Name);

            // The delete button belongs to PBX 1 only.
            b.Post(C + "btn_contactlist_delete1", "Delete");
            Assert.Contains("alert('Contact list successfully deleted.')", b.Html);
            Assert.Equal(0L, Install.Scalar("SELECT COUNT(*) FROM Contacts WHERE pbx_id = 1"));
            Assert.Equal("", Install.Scalar("SELECT contact_list FROM PBX WHERE PBX_Number = 1"));
            Assert.Equal(1L, Install.Scalar("SELECT COUNT(*) FROM Contacts WHERE pbx_id = 2"));
            // PBX 2 still holds Ken, yet a PBX 1 call gets no name, so the lookup is made per PBX.
            Assert.Equal("", NextCall("14:07").Contact_Name);
        }

        /// <summary>
        /// Blanks the [contact] Limit; two contacts must still load, because a blank value keeps
        /// the default limit.
        /// </summary>
        [Fact]
        public void ABlankContactLimitKeepsTheDefaultLimit()
        {
            string ini = Install.Path("Limitation.ini"), limits = File.ReadAllText(ini);
            File.WriteAllText(ini, limits.Replace("Limit=2000", "Limit="));
            try
            {
                Assert.Equal("Contact list successfully loaded.", Upload(OpenPage(), 1, "list.csv", Header + "\n" + Ken + "\n" + Acme + "\n"));
            }
            finally
            {
                File.WriteAllText(ini, limits);
            }
        }

        /// <summary>Refusals: the file type, the [contact] Limit, and the column checks (count, header, values).</summary>
        [Theory]
        [InlineData("list.txt", 0, null, "Cannot load a file with incorrect extension.")]
        [InlineData("list.csv", -1, null, "The number of contacts exceeded the maximum of 1")]
        [InlineData("list.csv", 22, null, "CSV file loading failed. The CSV might be incorrect.")]
        [InlineData("list.csv", -2, null, "CSV file loading failed. The CSV might be incorrect.")]
        [InlineData("list.csv", 0, "2", "CSV file loading failed. The CSV might be incorrect.")]
        [InlineData("list.csv", 4, "AB", "CSV file loading failed. The CSV might be incorrect.")]
        [InlineData("list.csv", 5, "123", "CSV file loading failed. The CSV might be incorrect.")]
        [InlineData("list.csv", 15, "12345678901234567", "CSV file loading failed. The CSV might be incorrect.")]
        public void AnUploadIsRefusedWithItsMessage(string file, int column, string value, string message)
        {
            // The negative column codes always come with a null value, so row is never indexed by
            // them. -1 means Limit=1 with two rows, -2 means the header line is missing, and 22
            // means the header and row are both cut to 22 columns.
            string[] row = Ken.Split(',');
            if (value != null) row[column] = value;
            // Example: column 22 joins only the first 22 header names and values, so the memo
            // column is missing and the column count check refuses the file.
            string csv = column == 22 ? string.Join(",", Header.Split(','), 0, 22) + "\n" + string.Join(",", row, 0, 22) + "\n"
                : column == -2 ? string.Join(",", row) + "\n" + Acme + "\n"
                : Header + "\n" + string.Join(",", row) + "\n" + Acme + "\n";
            string ini = Install.Path("Limitation.ini"), limits = File.ReadAllText(ini);
            // With Limit=1, the two contacts Ken and Acme exceed the maximum.
            if (column == -1) File.WriteAllText(ini, limits.Replace("Limit=2000", "Limit=1"));
            try
            {
                Browser b = OpenPage();
                Assert.Equal(message, Upload(b, 1, file, csv));
                // A refused upload must store nothing: no contact at all, and no list name on PBX
                // 1.
                Assert.Equal(0L, Install.Scalar("SELECT COUNT(*) FROM Contacts"));
                Assert.Equal("", Install.Scalar("SELECT contact_list FROM PBX WHERE PBX_Number = 1"));
            }
            finally
            {
                File.WriteAllText(ini, limits);
            }
        }
    }
}
