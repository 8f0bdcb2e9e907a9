/*
 * Works out the charge of one recorded call through a chain of SQLite lookups, then hands the
 * chosen rates to CallChargeCalculation. The CO_Table row for the PBX number and CO value gives a
 * table number. That number, the hour of the call and the day of week select a Time_Table row, and
 * its OPE value together with the leading number found for the phone number picks a Charge_Table
 * row. GetCharge stores the result in finalCallCharge, which FinalCallCharge reads, so GetCharge
 * must run first. A lookup that returns no row sets the charge to 0.
 */
using System;
using System.Data.SQLite;
using System.Data;
using System.Windows.Forms;
using CallAccountingSystem;

namespace CallAccountingSystem
{
    class ChargeClass
    {
       
        /// <summary>
        /// Holds the result of the last GetCharge call, and is 0 whenever a lookup found no row.
        /// </summary>
        private double finalCallCharge;
        private Log objLog = new Log(ConstantValue.INIPath);
  
        public ChargeClass()
        {      
        }

        /// <summary>
        /// Database errors from Open and Fill are logged rather than rethrown, so the method
        /// carries on with whatever tables came back.
        /// </summary>
        public void GetCharge(string strDuration, string date, string CO, int PBXNo, string strTime, string PhoneNo)
        {          
            objLog.Debug("Call Charge calculation", "GetCharge", "50", "Getting all parameters related to call charge.");
            objLog.Debug("Call Charge calculation", "GetCharge", "51", "Value reveiced --> duration: " + strDuration);
            objLog.Debug("Call Charge calculation", "GetCharge", "52", "Value reveiced --> date: " + date);
            objLog.Debug("Call Charge calculation", "GetCharge", "53", "Value reveiced --> CO: " + CO);
            objLog.Debug("Call Charge calculation", "GetCharge", "54", "Value reveiced --> PBX Number: " + PBXNo);
            objLog.Debug("Call Charge calculation", "GetCharge", "55", "Value reveiced --> Time: " + strTime);
            objLog.Debug("Call Charge calculation", "GetCharge", "56", "Value reveiced --> Phone number: " + PhoneNo);

            int tableNumber, dayOfWeek, time;
            string OPE, leadingNo;
            double flatCharge, flatDuration, unitCharge, unitDuration;
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + ConstantValue.databasePath);
            
            try
            {            
                try
                {
                    // The password is set before Open because SQLite needs it to read the
                    // encrypted database. An open failure is only logged, and the lookups below
                    // still run.
                    conn.SetPassword(ConstantValue.casPassWord);
                  
                    conn.Open();
                }
                catch (SQLiteException ex)
                {
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                }

                SQLiteDataAdapter cmd;
                DataSet ds;
                DataTable dtb;
                DataRow dr;

                //to get table number from CO_Table
                cmd = new SQLiteDataAdapter("SELECT*FROM CO_Table where PBX_Number =" + PBXNo + " and CO = @co and Charge_Calculation = 1", conn);
                // Only CO rows flagged Charge_Calculation = 1 count, so a call on an unflagged CO
                // falls to the zero-charge branch.
                cmd.SelectCommand.Parameters.AddWithValue("@co", CO);
                ds = new DataSet("DS");

                try
                {
                    cmd.Fill(ds, "CO_Table");
                }
                catch (SQLiteException ex)
                {
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                }

                dtb = ds.Tables["CO_Table"];

                // Only the first matching CO row is used, so if there are duplicates, the earlier
                // row decides the table number. A failed read leaves no table.
                if (dtb != null && dtb.Rows.Count != 0)
                {
                    dr = dtb.Rows[0];
                    // Table_Number, together with the PBX number, keys every later Time_Table and
                    // Charge_Table lookup.
                    tableNumber = Convert.ToInt32(dr["Table_Number"]);

                    //to get time and day from time table     
                    time = determineTime(strTime, strDuration);

                    // Without a date the day is 0, so such calls match only Time_Table rows stored
                    // under day 0.
                    if (date != null)
                    {
                        DayOfWeekCalculator dt = new DayOfWeekCalculator(date, PBXNo);
                        dayOfWeek = dt.DayOfWeek;
                    }
                    else
                    {
                        dayOfWeek = 0;
                    }

                    objLog.Debug("Call Charge calculation", "GetCharge", "79", "Day of week : " + dayOfWeek);
               

                    // Each call maps to one slot. For example, a call at 14:35 on day 3 selects
                    // Day 3 and Time 14 of this table and PBX.
                    cmd = new SQLiteDataAdapter("SELECT*FROM Time_Table where Day ='" + dayOfWeek + "' and Time = '" + time + "' and Table_Number = " + tableNumber + " and PBX_Number = " + PBXNo, conn);

                    ds = new DataSet("DS");
                    try
                    {
                        cmd.Fill(ds, "Time_Table");
                    }
                    catch (SQLiteException ex)
                    {
                        objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                    dtb = ds.Tables["Time_Table"];

                    // With no Time_Table row the call is not charged, as with no CO row.
                    if (dtb.Rows.Count == 0)
                    {
                        finalCallCharge = 0;
                        return;
                    }

                    //to get operator from time table
                    dr = dtb.Rows[0];
                    // OPE from the slot filters both Charge_Table queries and is also passed to
                    // LeadingNo.
                    OPE = dr["OPE"].ToString();

                    objLog.Debug("Call Charge calculation", "GetCharge", "79", "OPE : " + OPE);

                    LeadingNo leadingNoClass = new LeadingNo(OPE, tableNumber, PhoneNo, PBXNo);
                    leadingNo = leadingNoClass.LeadingNumber;

                    objLog.Debug("Call Charge calculation", "GetCharge", "94", "Leading number : " + leadingNo);

                    //to get flat charge, duration, unit charge and duration from charge table
                    if ((leadingNo == null) || (leadingNo == ""))
                    {
                        cmd = new SQLiteDataAdapter("SELECT*FROM Charge_Table where OPE = @ope and Location_Number = 99 and Table_Number = " + tableNumber + " and PBX_Number = " + PBXNo, conn);
                        cmd.SelectCommand.Parameters.AddWithValue("@ope", OPE);

                        ds = new DataSet("DS");
                        try
                        {
                            cmd.Fill(ds, "Charge_Table");
                        }
                        catch (SQLiteException ex)
                        {
                            objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                        }
                        dtb = ds.Tables["Charge_Table"];
                        // With no rate row for this OPE the call is not charged, as with no CO row.
                        if (dtb.Rows.Count == 0)
                        {
                            finalCallCharge = 0;
                            return;
                        }
                        dr = dtb.Rows[0];


                        // Flat_Charge_Duration and Unit_Charge_Duration are compared with the call
                        // length in seconds inside CallChargeCalculation.
                        flatCharge = Convert.ToDouble(dr["Flat_Charge"]);
                        flatDuration = Convert.ToDouble(dr["Flat_Charge_Duration"]);
                        unitCharge = Convert.ToDouble(dr["Unit_Charge"]);
                        unitDuration = Convert.ToDouble(dr["Unit_Charge_Duration"]);
                    }
                    else
                    {
                        cmd = new SQLiteDataAdapter("SELECT*FROM Charge_Table where OPE = @ope and Leading_Number = @leadingNo and Table_Number = " + tableNumber + " and PBX_Number = " + PBXNo, conn);
                        cmd.SelectCommand.Parameters.AddWithValue("@ope", OPE);
                        cmd.SelectCommand.Parameters.AddWithValue("@leadingNo", leadingNo);

                        ds = new DataSet("DS");
                        try
                        {
                            cmd.Fill(ds, "Charge_Table");
                        }
                        catch (SQLiteException ex)
                        {
                            objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                        }
                        dtb = ds.Tables["Charge_Table"];
                        // With no rate row for this OPE the call is not charged, as with no CO row.
                        if (dtb.Rows.Count == 0)
                        {
                            finalCallCharge = 0;
                            return;
                        }
                        dr = dtb.Rows[0];

                        flatCharge = Convert.ToDouble(dr["Flat_Charge"]);
                        flatDuration = Convert.ToDouble(dr["Flat_Charge_Duration"]);
                        unitCharge = Convert.ToDouble(dr["Unit_Charge"]);
                        unitDuration = Convert.ToDouble(dr["Unit_Charge_Duration"]);
                    }

                    //calculate call charge
                    CallChargeCalculation ccc = new CallChargeCalculation(flatCharge, flatDuration, unitCharge, unitDuration, strDuration);
                    // CallChargeCalculation prices the call in its constructor. A malformed
                    // duration string throws from there and out of GetCharge, and the finally
                    // block still disposes the connection.
                    finalCallCharge = ccc.CallCharge;
                }
                else if (dtb == null || dtb.Rows.Count == 0)
                {
                    finalCallCharge = 0;
                }

                objLog.Debug("Call Charge calculation", "GetCharge", "132", "Call Charge : " + finalCallCharge);
                conn.Close();

            }
            finally
            {
                // Dispose also closes the connection, which covers the early returns that bypass
                // Close.
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the hour (0–23) at which the call started, for example 14 for "14:35". A null
        /// time gives 0.
        /// </summary>
        private int determineTime(string time, string duration)
        {
            DateTime Time;

            try
            {
                Time = DateTime.Parse(time);
                return Time.Hour;
            }
            catch (ArgumentNullException ex)
            {
                return 0;
            }     
       
    }

        /// <summary>
        /// Holds 0 until GetCharge has run on this instance.
        /// </summary>
        public double FinalCallCharge
        {
            get { return finalCallCharge; }
            set { finalCallCharge = value; }
        }
    }
}
