using System;
using System.Diagnostics;

namespace IxmeNo
{
    public class Common
    {
        /// <summary>
        /// Both bounds are inclusive in ValidateDateTime, so exactly MaxDateTime or MinDateTime
        /// still counts as valid.
        /// </summary>
        public static DateTime MaxDateTime = new DateTime(2099, 12, 31, 23, 59, 59, 999);
        public static DateTime MinDateTime = new DateTime(1601, 1, 1, 00, 00, 00, 000);

        public static bool ValidateDateTime(DateTime time)
        {
            if (DateTime.Compare(time, MaxDateTime) > 0 || DateTime.Compare(time, MinDateTime) < 0)
                return false;

            return true;
        }

        /// <summary>
        /// The source line of the caller, for debug log entries ("0" without debug symbols).
        /// </summary>
        public static string GetLineNumber()
        {
            // Frame 1 skips this method, and true loads the line info.
            return new StackFrame(1, true).GetFileLineNumber().ToString();
        }
    }
}
