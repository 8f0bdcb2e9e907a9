/*
 * Feeds single call-record lines to ManipulateSMDR for PBX 1 and checks the parsed fields, the
 * contact lookups and the computed charge, each test on a freshly rebuilt cas.db. Line builds the
 * 80-column record and Process parses it on a new instance. ChargeOnCo01 switches CO 01 to
 * charging and rewrites one seeded rate row of table 1, so every pricing test starts from the
 * shipped rates plus its own edits.
 */
extern alias service;
using service::CallAccountingSystem;
using Xunit;

namespace CallAccounting.Tests
{
    /// <summary>
    /// One SMDR line through ManipulateSMDR as the LAN and serial readers call it (PBX 1): the
    /// parse rules, contact names and sections, and the call charge from the tables of cas.db.
    /// </summary>
    [Collection("service")]
    public class ServiceRecordTests
    {
        public ServiceRecordTests()
        {
            Install.FreshDatabase();
            // These static settings are shared by the whole service collection, and ServiceTests
            // sets MAX_LAN_CONNECT to 0, so they are reset before every test. xUnit runs a
            // collection's tests one at a time, so no other test changes them meanwhile.
            CallAccountingSystemWinService.MAX_LAN_CONNECT = 8;
            Settings.SMDRDateFormat = 0;
            ManipulateSMDR.IsSMDRTypeA = true;
        }

        /// <summary>An 80-column call record in the PBX's column layout.</summary>
        public static string Line(string date, string time, string ext, string co, string dial,
            string ring = "0'05", string duration = "00:01'23", string cd = "")
        {
            // The widths add up to 80: 8+1+7+1+5+1+2+1+25+1+4+1+8+1+10+1+3. The extension is
            // right-aligned in 5 columns, and the 10-column field is always blank.
            return string.Format("{0,-8} {1,-7} {2,5} {3,-2} {4,-25} {5,-4} {6,-8} {7,-10} {8,-3}",
                date, time, ext, co, dial, ring, duration, "", cd);
        }

        static ManipulateSMDR Process(string line)
        {
            var smdr = new ManipulateSMDR { PBX_Number = 1 };
            smdr.ProcessSMDR(line);
            return smdr;
        }

        static void ChargeOnCo01(string ope, int location, string leading, double flat, int flatSeconds, double unit, int unitSeconds)
        {
            Install.Execute("UPDATE CO_Table SET Charge_Calculation = 1 WHERE PBX_Number = 1 AND CO = '01'");
            Install.Execute("UPDATE Charge_Table SET Leading_Number = @p0, Flat_Charge = @p1, Flat_Charge_Duration = @p2, " +
                "Unit_Charge = @p3, Unit_Charge_Duration = @p4 WHERE PBX_Number = 1 AND Table_Number = 1 AND OPE = @p5 " +
                "AND Location_Number = @p6", leading, flat, flatSeconds, unit, unitSeconds, ope, location);
        }

        /// <summary>
        /// Format 0 reads mm/dd/yy, 1 dd/mm/yy, 2 yy/mm/dd and 3 yy/dd/mm. For example, 24/02/01 is
        /// 1 February under format 2 but 2 January under format 3. Month 13 gives Error 3 and an
        /// empty SortDateTime.
        /// </summary>
        [Theory]
        [InlineData(0, "02/01/24", 0, "202402011405")]
        [InlineData(1, "02/01/24", 0, "202401021405")]
        [InlineData(2, "24/02/01", 0, "202402011405")]
        [InlineData(3, "24/01/02", 0, "202402011405")]
        [InlineData(0, "13/01/24", 3, "")]
        [InlineData(3, "24/02/01", 0, "202401021405")]
        public void DateFollowsTheSmdrDateFormat(int format, string date, int error, string sortDateTime)
        {
            Settings.SMDRDateFormat = format;
            var smdr = Process(Line(date, "14:05", "101", "02", "<I>0398765432"));
            Assert.Equal(error, smdr.Error);
            Assert.Equal(sortDateTime, smdr.SortDateTime);
        }

        /// <summary>
        /// Time keeps the text as written, while SortDateTime uses 24-hour time. 02:05PM becomes
        /// 1405, 12:30AM becomes 0030, and 12:30PM stays 1230.
        /// </summary>
        [Theory]
        [InlineData("14:05", "202402011405")]
        [InlineData("02:05PM", "202402011405")]
        [InlineData("02:05AM", "202402010205")]
        [InlineData("12:30AM", "202402010030")]
        [InlineData("12:30PM", "202402011230")]
        public void TimeIsTwentyFourOrTwelveHour(string time, string sortDateTime)
        {
            var smdr = Process(Line("02/01/24", time, "101", "02", "<I>0398765432"));
            Assert.Equal(time, smdr.Time);
            Assert.Equal(sortDateTime, smdr.SortDateTime);
        }

        /// <summary>
        /// NA in the last column gives type 1. A &lt;I&gt; or &lt;F&gt; prefix without it gives 2,
        /// dialled digits give 3, and the reminder text gives 4. The number is cut between = and -,
        /// and text after a space, such as SATO, is left out.
        /// </summary>
        [Theory]
        [InlineData("<I>0398765432", "NA", 1, "0398765432")]
        [InlineData("", "NA", 1, "")]
        [InlineData("<I>0398765432", "", 2, "0398765432")]
        [InlineData("<F>0398765432 SATO", "", 2, "0398765432")]
        [InlineData("9=0312345678-99", "", 3, "0312345678")]
        [InlineData("*52", "", 3, "*52")]
        [InlineData("Timed Reminder/No Answer", "", 4, "Timed Reminder/No Answer")]
        public void CallTypeAndNumberComeFromTheDialNumber(string dial, string cd, int callType, string phone)
        {
            var smdr = Process(Line("02/01/24", "14:05", "101", "02", dial, cd: cd));
            Assert.Equal(callType, smdr.Call_Type);
            Assert.Equal(phone, smdr.Phone_Number);
        }

        [Fact]
        public void ContactNameAndSectionOfTheExtensionAndCaller()
        {
            Install.Execute("INSERT INTO Contacts (ext_flag, contact_name, last_name, first_name, section, phone_office, phone_home, pbx_id) VALUES " +
                "(0, '', 'Tanaka', 'Ken', 'Sales', '101', '', 1), (1, 'Suzuki Ichiro', '', '', '', '', '0398765432', 1)");
            var smdr = new ManipulateSMDR { PBX_Number = 1 };

            smdr.ProcessSMDR(Line("02/01/24", "14:05", "101", "02", "<I>0398765432"));
            Assert.Equal("Tanaka Ken", smdr.Contact_Name);
            Assert.Equal("Sales", smdr.Section);
            Assert.Equal("Suzuki Ichiro", smdr.Phone_Name);

            // The same instance is reused, so nothing from the first record carries over.
            // Extension 102 has no contact, and the caller name falls back to the text after the
            // number.
            smdr.ProcessSMDR(Line("02/01/24", "14:06", "102", "02", "<I>0311112222 SATO"));
            Assert.Equal("", smdr.Contact_Name);
            Assert.Equal("", smdr.Section);
            Assert.Equal("SATO", smdr.Phone_Name);
        }

        [Fact]
        public void OutgoingCallIsPricedByItsTrunkTimeAndLeadingDigits()
        {
            // The default call lasts 83 s. On CO 01, 0312345678 takes the 03 row: flat 2.0 for 60
            // s plus one unit of 1.0 for the remaining 23 s, giving 3.0. CO 02 is not charging and
            // the <I> call is incoming, so both cost 0.
            ChargeOnCo01("P", 99, "", 1.0, 60, 0.5, 30);
            ChargeOnCo01("P", 1, "03", 2.0, 60, 1.0, 30);

            Assert.Equal(3.0, Process(Line("02/01/24", "14:05", "101", "01", "0312345678")).Call_Charges);
            Assert.Equal(0.0, Process(Line("02/01/24", "14:05", "101", "02", "0312345678")).Call_Charges);
            Assert.Equal(0.0, Process(Line("02/01/24", "14:05", "101", "01", "<I>0312345678")).Call_Charges);
        }

        [Theory]
        [InlineData("0312345678", 4.0)]
        [InlineData("0398765432", 2.0)]
        [InlineData("0212345678", 1.0)]
        [InlineData("912345678", 9.0)]
        public void LongestLeadingDigitsChooseTheRate(string number, double charge)
        {
            // With 30 s calls and no unit charge, the result is the flat charge of the longest
            // matching prefix. 0312 gives 4.0, 03 gives 2.0 and 0 gives 1.0. 912345678 matches
            // none and falls to location 99 at 9.0.
            ChargeOnCo01("P", 1, "0", 1.0, 60, 0, 60);
            ChargeOnCo01("P", 2, "03", 2.0, 60, 0, 60);
            ChargeOnCo01("P", 3, "0312", 4.0, 60, 0, 60);
            ChargeOnCo01("P", 99, "", 9.0, 60, 0, 60);
            Assert.Equal(charge, Process(Line("02/01/24", "14:05", "101", "01", number, duration: "00:00'30")).Call_Charges);
        }

        [Theory]
        [InlineData("12/28/23", 5.0)]
        [InlineData("01/03/24", 5.0)]
        [InlineData("01/05/24", 5.0)]
        [InlineData("01/10/24", 1.0)]
        [InlineData("12/20/23", 1.0)]
        [InlineData("06/15/24", 1.0)]
        public void HolidayRangeOverTheYearEndUsesTheHolidayDay(string date, double charge)
        {
            // The holiday runs from 25 December over the year end to 5 January, end day included.
            // The day 7 row set to E prices such dates at 5.0 and all other dates at the P rate of
            // 1.0 (mm/dd/yy under format 0).
            Install.Execute("UPDATE Holiday_Table SET Enable = 1, Start_Day = 25, Start_Month = 12, End_Day = 5, End_Month = 1 WHERE PBX_Number = 1 AND Number = 1");
            Install.Execute("UPDATE Time_Table SET OPE = 'E' WHERE PBX_Number = 1 AND Table_Number = 1 AND Day = 7");
            ChargeOnCo01("P", 99, "", 1.0, 60, 0, 60);
            ChargeOnCo01("E", 99, "", 5.0, 60, 0, 60);
            Assert.Equal(charge, Process(Line(date, "14:05", "101", "01", "912345678", duration: "00:00'30")).Call_Charges);
        }

        [Theory]
        [InlineData("DELETE FROM Time_Table WHERE PBX_Number = 1 AND Table_Number = 1 AND Time = 14")]
        [InlineData("DELETE FROM Charge_Table WHERE PBX_Number = 1 AND Table_Number = 1 AND OPE = 'P' AND Location_Number = 99")]
        public void CallWithNoTimeOrRateRowIsNotCharged(string delete)
        {
            ChargeOnCo01("P", 99, "", 1.0, 60, 0.5, 30);
            Install.Execute(delete);
            Assert.Equal(0.0, Process(Line("02/01/24", "14:05", "101", "01", "912345678")).Call_Charges);
        }

        [Theory]
        [InlineData("00:00'59", 1.0)]
        [InlineData("00:01'00", 1.5)]
        [InlineData("00:01'29", 1.5)]
        [InlineData("00:01'30", 2.0)]
        [InlineData("00:02'35", 3.0)]
        public void FlatChargeThenUnitCharges(string duration, double charge)
        {
            // Under 60 s only the flat 1.0 applies. From 60 s on, one unit of 0.5 is added plus
            // one more per full 30 s past 60. So 60 s and 89 s give 1.5, 90 s gives 2.0, and 155 s
            // (95 s past) gives 1.0 + 4 × 0.5 = 3.0.
            ChargeOnCo01("P", 99, "", 1.0, 60, 0.5, 30);
            Assert.Equal(charge, Process(Line("02/01/24", "14:05", "101", "01", "912345678", duration: duration)).Call_Charges);
        }
    }
}
