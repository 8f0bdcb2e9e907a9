/*
 * Works out a call's start date and time by subtracting a duration of hours, minutes and seconds
 * from a given date and time. The date is parsed in the format picked by Settings.SMDRDateFormat.
 * StartDate and StartTime are set only when a duration is supplied, so with an empty duration they
 * keep their earlier values.
 */
using System;
using System.Globalization;
using CallAccountingSystem.SpecialServices;

namespace CallAccountingSystem
{    
    class StartTimeCalculation
    {
        string startDate;
        string startTime;
        Settings objSettings;
        Log objLog = new Log(ConstantValue.INIPath);

        public StartTimeCalculation()
        {
            this.objSettings = new Settings();
        }

        public void GetStartTimeCalculation(string duration, string time, string date)
        {
            objLog.Debug("Calculate start time.", "GetStartTimeCalculation", "40", "Start calculate");
            objLog.Debug("Calculate start time.", "GetStartTimeCalculation", "41", "Value reveiced --> duration: " + duration);
            objLog.Debug("Calculate start time.", "GetStartTimeCalculation", "42", "Value reveiced -->time: " + time);
            objLog.Debug("Calculate start time.", "GetStartTimeCalculation", "43", "Value reveiced --> date: " + date);

            // Values 0 to 3 choose the date pattern. Any other value leaves customFormat empty,
            // and the date text then can't match in ParseExact, which throws a FormatException.
            int DateFormat = Settings.SMDRDateFormat;
            DateTime TimeValue = DateTime.Parse(time);
            // TimeOfDay.ToString gives a 24-hour hh:mm:ss with no AM or PM marker. For example,
            // "2:05:09 PM" becomes "14:05:09", which fits the HH:mm:ss pattern below.
            time = TimeValue.TimeOfDay.ToString().Replace("AM", string.Empty);
            time = TimeValue.TimeOfDay.ToString().Replace("PM", string.Empty);
            
            string customFormat = "";
            
            switch (DateFormat)
            {
                case 0: customFormat = "MM/dd/yy"; break;
                case 1: customFormat = "dd/MM/yy"; break;
                case 2: customFormat = "yy/MM/dd"; break;
                case 3: customFormat = "yy/dd/MM"; break;
            }
            objLog.Debug("Calculate start time.", "GetStartTimeCalculation", "82", "Date format:" + customFormat);

            // A new DateTimeFormatInfo is culture-invariant, so "/" in the patterns matches a
            // literal slash. For example, format 0 parses "03/15/24 14:05:09".
            IFormatProvider culture = new System.Globalization.DateTimeFormatInfo();
            DateTime startTimeInDateTime = DateTime.ParseExact(date + " " + time, customFormat + " HH:mm:ss", culture);

            if (duration != "")
            {
                // The duration needs two-digit fields at positions 0, 3 and 6. For example,
                // "00:12:30" is 12 minutes 30 seconds, and 14:05:09 minus that gives 13:52:39. A
                // subtraction that crosses midnight also moves the date back a day.
                TimeSpan Deurationtime = new TimeSpan(Convert.ToInt32(duration.Substring(0, 2)), Convert.ToInt32(duration.Substring(3, 2)), Convert.ToInt32(duration.Substring(6, 2)));
                DateTime calTime = startTimeInDateTime.Subtract(Deurationtime);
                // "t" is the current culture's short time, without seconds, with the spaces
                // removed. Under en-US, 13:52 becomes "1:52PM", which is 6 characters, so it is
                // padded to "01:52PM".
                time = calTime.ToString("t").Replace(" " , string.Empty);

                if (time.Length == 6)
                    time = "0" + time;
                
                
                // StartDate is always written as dd/MM/yy, whatever the input format and the
                // machine's date separator.
                startDate = calTime.Date.ToString("dd/MM/yy", culture);
                startTime = time;


            }
            objLog.Debug("Calculate start time.", "GetStartTimeCalculation", "101", "Start time:" + StartTime);
        }

        //Property to grab the Start date
        public string StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }

        //property to grab the start time
        public string StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
    }
}
