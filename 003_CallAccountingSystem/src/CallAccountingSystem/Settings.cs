/*
 * Reads the desktop program's settings table into public fields, one value for each getter method.
 * Each getter calls SetupDatabaseConnection, which opens the database, fills the whole table and
 * closes it again. The getter then copies one column of the first row into its field. Callers must
 * call a getter before reading its field; until then the field keeps its type's default. A failing
 * getter logs the error and leaves the previous value in place. emergencyNo and SMDRDateFormat are
 * static and shared by every instance, while the other fields belong to the instance that read
 * them.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.ComponentModel;

namespace CallAccountingSystem
{
/// <summary>
/// Each getter call reopens the database, so reading n settings costs n full reads of the table.
/// </summary>
public class Settings
    {
        /// <summary>
        /// Filled by GetLanguageID from Display_Languages and by GetLanguagePreOrAdd from
        /// Display_Pre_Add.
        /// </summary>
        public int displayLanguageID, displayLanguagePreOrAdd;
        
        /// <summary>
        /// Both radio flags come from the one Display_Minimize column; the taskbar flag is the
        /// negation of the tray flag.
        /// </summary>
        public bool displayRadioButtonTrayChecked;
        public bool displayRadioButtonTaskbarChecked;

        /// <summary>
        /// Colours are held as the integers stored in the colour columns.
        /// </summary>
        public int emergencyFontColour;
        public int emergencyBGColour;
        public bool emergencyBlinkChecked;
        public string emergencySound;

        public int wakeUpFontColour;
        public int wakeUpBGColour;
        public bool wakeUpBlinkChecked;
        public string wakeUpSound;

        public bool autoSaveChecked;
        public string autoSavePath;

        /// <summary>
        /// Static, so a value read through one Settings instance is seen through all of them.
        /// </summary>
        public static string emergencyNo;
        public int autoSaveDayOfWeek, autoSaveDayOfMonth;
        /// <summary>
        /// Both are filled by Convert.ToDateTime, so a stored text value is parsed under the
        /// current culture.
        /// </summary>
        public DateTime SMDRAutoSaveDateTime, SMDRAutoSaveTime;
        public static int SMDRDateFormat;

        public double emergencySoundDuration, wakeUpSoundDuration;
        /// <summary>
        /// The ring, interval and repeat values are read together by the two sound-settings
        /// getters; decimalPoint comes from the Decimal column.
        /// </summary>
        public int autoSaveFreq, emergencyRingDuration, emergencyInterval, emergencyRepeat, wakeUpRingDuration, wakeUpInterval, wakeUpRepeat, decimalPoint;

        /// <summary>
        /// Each instance writes its errors through its own Log, created from the INI path.
        /// </summary>
        Log objLog = new Log(ConstantValue.INIPath);
        
        public int reset;

        ///<summary>
        /// Setup connection with the database
        /// </summary>
        /// 
        private DataTable SetupDatabaseConnection()
        {
            // The using block disposes the connection on every path, including the returns inside
            // the catch blocks.
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                try
                {
                    conn.SetPassword(ConstantValue.casPassWord);
                   
                    conn.Open();
                    SQLiteDataAdapter cmd;

                    // Every column of the table is fetched; each getter then uses only row 0.
                    cmd = new SQLiteDataAdapter("SELECT*FROM settings", conn);

                    DataSet ds = new DataSet("DS");
                    cmd.Fill(ds, "settings");

                    DataTable dtb;
                    dtb = ds.Tables["settings"];
                    DataColumn[] PrimaryKeys = new DataColumn[1];
                    // The key column becomes the table's primary key; the getters read row 0
                    // directly and do not look rows up by key.
                    PrimaryKeys[0] = dtb.Columns["key"];
                    dtb.PrimaryKey = PrimaryKeys;

                    conn.Close();

                    return dtb;
                }
                catch (SQLiteException ex)
                {
                    // After a SQLite error null is returned, so the caller's dtb.Rows access
                    // throws and the caller's own catch logs a second error.
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);

                    return null;
                }
                catch (Win32Exception ex)
                {
                    conn.Close();
                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);

                    return null;
                }
            }
        }

        public void GetDisplayRadioButtonTrayChecked()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // Convert.ToInt32 followed by ToBoolean maps 0 to false and any other number to
                // true; a DBNull value throws and is caught, leaving the field unchanged.
                displayRadioButtonTrayChecked = Convert.ToBoolean(Convert.ToInt32(dtb.Rows[0]["Display_Minimize"]));
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetDisplayRadioButtonTaskbarChecked()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // Negated, so for one stored value exactly one flag is true; for example 1 gives
                // tray true and taskbar false.
                displayRadioButtonTaskbarChecked = !Convert.ToBoolean(Convert.ToInt32(dtb.Rows[0]["Display_Minimize"]));
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetLanguagePreOrAdd()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // Display_Pre_Add is kept as its raw integer.
                displayLanguagePreOrAdd = Convert.ToInt32(dtb.Rows[0]["Display_Pre_Add"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetLanguageID()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // Display_Languages holds the language ID as an integer.
                displayLanguageID = Convert.ToInt32(dtb.Rows[0]["Display_Languages"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetEmergencySoundSettings()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // The three values come from one read, but they are assigned in turn. A bad
                // Emergency_Repeat leaves the new interval assigned while the repeat and duration
                // keep their old values.
                emergencyInterval = Convert.ToInt32(dtb.Rows[0]["Emergency_Interval"]);
                emergencyRepeat = Convert.ToInt32(dtb.Rows[0]["Emergency_Repeat"]);
                emergencyRingDuration = Convert.ToInt32(dtb.Rows[0]["Emergency_Duration"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetEmergencySoundDuration()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // Read as a double, so a fractional stored duration such as 2.5 is kept whole.
                emergencySoundDuration = Convert.ToDouble(dtb.Rows[0]["EmergencySoundDuration"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetEmergencyFontColour()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                emergencyFontColour = Convert.ToInt32(dtb.Rows[0]["Emergency_FontColour"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetEmergencyBGColour()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                emergencyBGColour = Convert.ToInt32(dtb.Rows[0]["Emergency_BGColour"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetEmergencyBlinkChecked()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                emergencyBlinkChecked = Convert.ToBoolean(Convert.ToInt32(dtb.Rows[0]["Emergency_BlinkChecked"]));
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetEmergencySound()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // ToString turns a DBNull value into an empty string rather than throwing.
                emergencySound = dtb.Rows[0]["Emergency_Sound"].ToString();
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetEmergencyNo()
        {
            // Unlike the other getters, this one reads the database inside the try. Any failure is
            // swallowed without logging, leaving emergencyNo as it was.
            try
            {
                DataTable dtb = SetupDatabaseConnection();
                emergencyNo = dtb.Rows[0]["Emergency_No"].ToString();
            }
            catch (Exception ex) { }
        }

        public void GetWakeUpSoundSettings()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // The same rule as the emergency settings applies: a failing column stops the
                // later assignments but keeps the earlier ones.
                wakeUpInterval = Convert.ToInt32(dtb.Rows[0]["WakeUp_Interval"]);
                wakeUpRepeat = Convert.ToInt32(dtb.Rows[0]["WakeUp_Repeat"]);
                wakeUpRingDuration = Convert.ToInt32(dtb.Rows[0]["WakeUp_Duration"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetWakeUpSoundDuration()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // Read as a double like the emergency duration, so fractional seconds are kept.
                wakeUpSoundDuration = Convert.ToDouble(dtb.Rows[0]["WakeUpSoundDuration"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetWakeUpFontColour()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                wakeUpFontColour = Convert.ToInt32(dtb.Rows[0]["WakeUp_FontColour"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetWakeUpBGColour()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                wakeUpBGColour = Convert.ToInt32(dtb.Rows[0]["WakeUp_BGColour"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetWakeUpBlinkChecked()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // Non-zero means blinking is on, the same mapping as the emergency flag.
                wakeUpBlinkChecked = Convert.ToBoolean(Convert.ToInt32(dtb.Rows[0]["WakeUp_BlinkChecked"]));
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetWakeUpSound()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                wakeUpSound = dtb.Rows[0]["WakeUp_Sound"].ToString();
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetSMDRDateFormat()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // SMDRDateFormat is static, so this call changes the format seen by every
                // instance.
                SMDRDateFormat = Convert.ToInt32(dtb.Rows[0]["DateFormat"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetAutoSaveChecked()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                autoSaveChecked = Convert.ToBoolean(Convert.ToInt32(dtb.Rows[0]["AutoSave_Checked"]));
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetAutoSavePath()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // A missing path reads as an empty string, since DBNull.ToString returns one.
                autoSavePath = dtb.Rows[0]["AutoSave_Path"].ToString();
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetDayOfWeek()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // Stored as a plain integer; nothing here checks its range.
                autoSaveDayOfWeek = Convert.ToInt32(dtb.Rows[0]["AutoSave_DayOfWeek"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetDayOfMonth()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // Kept as a plain integer, with no check against the days of any month.
                autoSaveDayOfMonth = Convert.ToInt32(dtb.Rows[0]["AutoSave_DayOfMonth"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetAutoSaveFrequency()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                autoSaveFreq = Convert.ToInt32(dtb.Rows[0]["AutoSave_Frequency"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }


        public void GetSMDRAutoSaveDateTime()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // Convert.ToDateTime throws a FormatException on unparseable text; it is logged
                // and the field is left unchanged.
                SMDRAutoSaveDateTime = Convert.ToDateTime(dtb.Rows[0]["AutoSave_DateTime"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetSMDRAutoSaveTime()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // The time is held in a full DateTime, whose date part is whatever the stored
                // value carries.
                SMDRAutoSaveTime = Convert.ToDateTime(dtb.Rows[0]["AutoSave_Time"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetDecimalPoint()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // decimalPoint takes the Decimal column as an integer.
                decimalPoint = Convert.ToInt32(dtb.Rows[0]["Decimal"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        public void GetReset()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // reset takes the Reset column as an integer.
                reset = Convert.ToInt32(dtb.Rows[0]["Reset"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }
    }
}
