/*
 * Works out a weekday number for a date string and a PBX, or 7 when one of that PBX's enabled
 * holiday rows covers the date. The constructor reads day, month and two-digit year from fixed
 * positions, then calls determineHoliday, which reads the enabled Holiday_Table rows for that PBX
 * and tests each month/day range. A hit sets 7; otherwise it picks a month code, one lower for
 * January and February when determineLeapYear says the year is leap, and reduces a sum modulo 7.
 * All work runs in the constructor, so DayOfWeek holds its value as soon as the object exists.
 */
using System;
using System.Data.SQLite;
using System.Data;

namespace CallAccountingSystem
{
    class DayOfWeekCalculator
    {
        /// <summary>
        /// year holds only the last two digits, so the leap-year test and the weekday sum both work
        /// on 0 to 99.
        /// </summary>
        private int year;
        private int month;
        private int day;
        /// <summary>
        /// 0 to 6 from the weekday sum, or 7 when determineHoliday finds a matching row.
        /// </summary>
        private int dayOfWeek;
        private Log objLog = new Log(ConstantValue.INIPath);
        /// <summary>
        /// Constant term added to every weekday sum; changing it shifts every computed weekday by
        /// the same amount.
        /// </summary>
        private int C = 6;

        /// <summary>
        /// Expects at least 8 characters: a two-digit day at 0, month at 3 and year at 6, with the
        /// characters at 2 and 5 skipped; a shorter string or a non-digit field throws from
        /// Substring or Convert.ToInt32 before any lookup runs.
        /// </summary>
        public DayOfWeekCalculator(String date,int PBXNo)
        { 
            year = Convert.ToInt32(date.Substring(6, 2));
            month = Convert.ToInt32(date.Substring(3, 2));
            day = Convert.ToInt32(date.Substring(0, 2));

            //判斷是否為連續假日
            if (determineHoliday(PBXNo)) 
            {
                // 7 lies outside the 0 to 6 range of the sum below, so a holiday never collides
                // with a weekday value.
                dayOfWeek = 7;
            }
            else
            {
                bool leapYear = determineLeapYear();
                int n  = 0;
                // Month codes; in leap years January and February use one less modulo 7 (0 becomes
                // 6, 3 becomes 2). A month outside 1 to 12 matches no case and keeps n at 0.
                switch (month)
                {
                    case 1:
                        if (leapYear == true)
                        {
                            n = 6;
                        }
                        else 
                        {
                            n = 0;
                        }
                        break;
                    case 2:
                        if (leapYear == true)
                        {
                            n = 2;
                        }
                        else
                        {
                            n = 3;
                        }
                        break;
                    case 3:
                        n = 3;
                        break;
                    case 4:
                        n = 6;
                        break;
                    case 5:
                        n = 1;
                        break;
                    case 6:
                        n = 4;
                        break;
                    case 7:
                        n = 6;
                        break;
                    case 8:
                        n = 2;
                        break;
                    case 9:
                        n = 5;
                        break;
                    case 10:
                        n = 0;
                        break;
                    case 11:
                        n = 3;
                        break;
                    case 12:
                        n = 5;
                        break;
                }
                // year / 4 is integer division. Example: day 15, month 3, year 24 gives n = 3 and
                // temp = 6 + 24 + 6 + 15 + 3 = 54, and 54 mod 7 is 5.
                int temp = C + year + year / 4 + day + n;
                dayOfWeek = Convert.ToInt32(decimal.Remainder(Convert.ToDecimal(temp),7));

            }
        }
    
        /// <summary>
        /// Returns true when any enabled row for this PBX covers the parsed month and day; rows
        /// hold only month and day, so a row matches the same dates in every year. A failed open is
        /// logged and reported as no holiday.
        /// </summary>
        private bool determineHoliday(int PBXNo)
        {
            //取得固定假日
            using (SQLiteConnection cnn = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                try
                {
                    cnn.SetPassword(ConstantValue.casPassWord);
                    cnn.Open();
                }
                catch (SQLiteException e)
                {
                    objLog.Error(e.Source, e.StackTrace, e.Message);
                    return false;
                }

                SQLiteDataAdapter adapter = new SQLiteDataAdapter("SELECT*FROM Holiday_Table where PBX_Number =" + PBXNo + " and enable = 1", cnn);
                DataSet ds = new DataSet("DS");
                try
                {
                    adapter.Fill(ds, "Holiday_Table");
                }
                catch (SQLiteException e)
                {
                    objLog.Error(e.Source, e.StackTrace, e.Message);
                }
                DataTable dt = ds.Tables["Holiday_Table"];
                // The connection is closed before the rows are scanned; the filled DataTable keeps
                // its rows.
                cnn.Close();
                
                
                int startDay, startMonth,endDay,endMonth;
                int row_count;
                // A failed read leaves no table, and then no holiday.
                row_count = (dt == null) ? 0 : dt.Rows.Count;
                for (int i = 0; i < row_count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    // A DBNull column value makes Convert.ToInt32 throw out of the constructor.
                    startDay = Convert.ToInt32(dr["Start_Day"]);
                    startMonth = Convert.ToInt32(dr["Start_Month"]);
                    endDay = Convert.ToInt32(dr["End_Day"]);
                    endMonth = Convert.ToInt32(dr["End_Month"]);

                    int monthOffset, dayOffset, dayOffsetABS, monthOffsetABS,startDayOffset,endDayOffset;
                    //判斷月份遞增或遞減
                    monthOffset = endMonth - startMonth;
                    //判斷天數遞增或遞減
                    dayOffset = endDay - startDay;
                    // These hold the signed distances from the start month and from the end month
                    // to the parsed month; their product is negative only when the month lies
                    // strictly between the two, and zero when it equals either.
                    monthOffsetABS = startMonth - month;
                    dayOffsetABS = endMonth - month;
                    // A positive startDayOffset means the date is before the start day; a negative
                    // endDayOffset means it is after the end day.
                    startDayOffset = startDay - day;
                    endDayOffset = endDay - day;

                    //====================================================================
                    //跨月寫法
                    if (monthOffset != 0)
                    {
                        //遞增
                        if (monthOffset > 0)
                        {
                            //起始月份==月份，假日落在同月份
                            if (startMonth == month)
                            {
                                //起始日等於日期，或小於日期
                                if (startDayOffset <= 0)
                                {
                                    // In the start month, any day from startDay on counts,
                                    // whatever endDay is.
                                    return true;
                                }
                                else
                                {
                                    continue;
                                }

                            }
                            //結束月份==月份，假日落在同月份
                            else if (endMonth == month)
                            {
                                //檢查當天日期在注音月之間
                                if (endDayOffset >= 0)
                                {
                                    // In the end month, any day up to endDay counts.
                                    return true;
                                }
                                else
                                {
                                     {
                                        // Both branches move to the next row, so a day after
                                        // endDay in the end month is never covered by this row.
                                        if (startDayOffset >= 0)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            continue;
                                        }

                                    }
                                }
                            }
                            //當天日期不是落在假日月份
                            else if (monthOffsetABS * dayOffsetABS > 0)
                            {
                                // A positive product means the month is before the start or after
                                // the end, e.g. start 3, end 5, month 7 gives (3-7)*(5-7) = 8.
                                continue;
                            }
                            else
                            {
                                // A negative product means the month lies strictly between start
                                // and end, so every day in it counts.
                                return true;
                            }
                        }
                        //遞減
                        else if (monthOffset < 0)
                        {
                            // An end month before the start month wraps across the year end: the
                            // range covers the start month, the end month and every month outside
                            // the gap between them.
                            if (monthOffset < 0)
                            {
                                //起始月份==月份，假日落在同月份
                                if (startMonth == month)
                                {
                                    //起始日等於日期，或小於日期
                                    if (startDayOffset <= 0)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        continue;
                                    }

                                }
                                //結束月份==月份，假日落在同月份
                                else if (endMonth == month)
                                {
                                    //檢查當天日期在注音月之間
                                    if (endDayOffset >= 0)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        {
                                            if (startDayOffset >= 0)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                continue;
                                            }

                                        }
                                    }
                                }
                                //當天日期不是落在假日月份
                                else if (monthOffsetABS * dayOffsetABS < 0)
                                {
                                    // Example: start 12, end 1, month 6 gives (12-6)*(1-6) = -30,
                                    // a month inside the gap, so this row does not match.
                                    continue;
                                }
                                else
                                {
                                    // Example: start 11, end 2, month 12 gives (11-12)*(2-12) =
                                    // 10, so the whole month counts.
                                    return true;
                                }
                            }
                        }
                    }
                    //====================================================================
                    //單月份寫法
                    else
                    {
                        //假日遞增寫法
                        if (dayOffset > 0)
                        {
                            //當日月份前往假日月份
                            if (startMonth == month)
                            {
                                //結束天數==當天日期或在假日月份內
                                if ((endDayOffset * startDayOffset) < 0 || (endDayOffset * startDayOffset) == 0)
                                {
                                    // A product of zero or below means day lies from startDay
                                    // through endDay, e.g. range 10 to 20 with day 20 gives 0 *
                                    // -10 = 0.
                                    return true;
                                }
                                //當天日期不是落在假日月份
                                else if ((endDayOffset * startDayOffset) > 0)
                                {
                                    // A day outside the range moves on; a row in another month
                                    // also falls through to the next row.
                                    continue;
                                }
                            }
                        }
                        //假日遞減寫法
                        else if (dayOffset < 0)
                        {
                            // An end day before the start day in one month wraps over the whole
                            // year: only the days strictly between endDay and startDay of that
                            // month are excluded, and every other month is a holiday.
                            if (startMonth == month)
                            {
                                // The start and end days themselves are holidays.
                                if ((endDayOffset * startDayOffset) < 0)
                                {
                                    // Example: start 20, end 10, day 15 gives (10-15)*(20-15) =
                                    // -25, so day 15 is excluded.
                                    continue;
                                }
                                else if ((endDayOffset * startDayOffset) >= 0)
                                {
                                    return true;
                                }
                            }
                            else 
                            { 
                                return true;
                            }
                        }
                        else if (dayOffset == 0)
                        {
                            // Equal start and end days make a single-day holiday that matches only
                            // its own month and day.
                            if ((day == startDay) && (month == startMonth))
                            {
                                return true;
                            }
                        }
                    }
                }

                // No row matched, including when the table was empty or missing.
                return false;
            }
        }

        /// <summary>
        /// Tests the two-digit year only, so year 0 counts as leap; decimal.Remainder gives the
        /// same result as year % 4.
        /// </summary>
        private bool determineLeapYear() 
        {
            if (decimal.Remainder(Convert.ToDecimal(year),4) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The setter does not recompute anything; a value written here replaces the computed one.
        /// </summary>
        public int DayOfWeek
        {
            get { return dayOfWeek; }
            set { dayOfWeek = value; }
        }
    }
}
