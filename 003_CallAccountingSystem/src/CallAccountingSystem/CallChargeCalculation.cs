/*
 * Prices one call from a duration string and one rate row, all inside the constructor, and keeps
 * the result for the CallCharge property. A call within the flat duration pays the flat charge,
 * and a longer call adds one unit charge for every unit started after it.
 */
using System;
using System.Globalization;
using CallAccountingSystem;

namespace CallAccountingSystem
{
    class CallChargeCalculation
    {
        private double callCharge;
        private Log objLog = new Log(ConstantValue.INIPath);
        private CultureInfo objCulture = CultureInfo.CurrentCulture;
        
        /// <summary>
        /// The duration must be fixed-width HH:MM:SS, and apostrophes are accepted as separators.
        /// Bad text throws from Substring or Convert before the try block and reaches the caller.
        /// </summary>
        public CallChargeCalculation(double flatCharge, double flatDuration, double unitCharge, double unitDuration, string strDuration)
        {           
            objLog.Debug("Call Charge calculation", "CallChargeCalculation", "35", "Calculating call charge.");

            strDuration=strDuration.Replace('\'', ':');

            int durHour, durMinute, durSecond;
            
            durHour= Convert.ToInt32(strDuration.Substring(0, 2));
            durMinute = Convert.ToInt32(strDuration.Substring(3, 2));
            durSecond = Convert.ToInt32(strDuration.Substring(6, 2));

            TimeSpan ts = new TimeSpan(durHour, durMinute, durSecond);

            //convert duration to seconds
            double duration = ts.TotalSeconds;

            // This early return also skips the closing debug log.
            if (duration < flatDuration)
            {
                callCharge = flatCharge;
                return;
            }

            try
            {
                int numberOfUnitCharge;
                double calSecond;
                
                // Example: 00'02'45 is 165 seconds, and with flatDuration 60 and unitDuration 30
                // this gives 3.5. A zero unitDuration yields Infinity or NaN, which is counted
                // below as zero units.
                calSecond = (duration - (flatDuration)) / unitDuration;

                if (!(double.IsInfinity(calSecond) || double.IsNaN(calSecond)))
                {
                    string strNumberOfUnitCharge = calSecond.ToString();
                    // Truncates by cutting the string at the current culture's decimal separator,
                    // which is the culture ToString used, so 3.5 becomes 3.
                    if (strNumberOfUnitCharge.IndexOf(objCulture.NumberFormat.NumberDecimalSeparator) == -1)
                    {
                        numberOfUnitCharge = Convert.ToInt32(strNumberOfUnitCharge);
                    }
                    else
                    {
                        strNumberOfUnitCharge = strNumberOfUnitCharge.Substring(0, strNumberOfUnitCharge.IndexOf(objCulture.NumberFormat.NumberDecimalSeparator));
                        numberOfUnitCharge = Convert.ToInt32(strNumberOfUnitCharge);
                    }
                }
                else
                {
                    numberOfUnitCharge = 0;
                }

                // The lone unitCharge bills the unit under way, so 3 whole units give flatCharge +
                // 4 × unitCharge, and exactly flatDuration seconds gives flatCharge + unitCharge.
                callCharge = (flatCharge + unitCharge + (unitCharge * numberOfUnitCharge));
            }
            catch (Exception ex)
            {
                // A failed conversion leaves the charge at its default of 0.
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }

            objLog.Debug("Call Charge calculation", "CallChargeCalculation", "87", "Finish calculating call charge:" + callCharge);
        }

        private int GetDecimal()
        {
            Settings set = new Settings();
            set.GetDecimalPoint();
            return set.decimalPoint;
        }

        public double CallCharge
        {
            get { return callCharge; }
            set { callCharge = value; }
        }
    }
}
