using System;

namespace IxmeNo
{
    public class Common
    {
        public static DateTime MaxDateTime = new DateTime(2099, 12, 31, 23, 59, 59, 999);
        public static DateTime MinDateTime = new DateTime(1601, 1, 1, 00, 00, 00, 000);

        public static bool ValidateDateTime(DateTime time)
        {
            if (DateTime.Compare(time, MaxDateTime) > 0 || DateTime.Compare(time, MinDateTime) < 0)
                return false;

            return true;
        }
    }
}
