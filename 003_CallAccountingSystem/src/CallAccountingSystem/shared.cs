using System;
using System.Xml.XPath;
using System.Data;
using System.Data.SQLite;
using System.Threading;

using System.Windows.Forms;
using System.ComponentModel;

/// <summary>
/// Every path here is built from Application.StartupPath, so the files are expected to sit beside
/// the executable.
/// </summary>
public static class ConstantValue
    {
        //directory path in software installed.
        public static readonly string databasePath = Application.StartupPath + "\\cas.db";

        public static readonly string databasePath_demo = Application.StartupPath + "\\demo_cas.db";
        public static readonly string databasePath_backup = Application.StartupPath + "\\demo_cas.db.bak";
        public static readonly string autoSavePath = Application.StartupPath;
        public static readonly string Sound = Application.StartupPath + "\\Big Alarm Tone_5 x 5.wav";
        public static readonly string debugLogPath = Application.StartupPath + "\\Log\\Debug\\";
        public static readonly string errorLogPath = Application.StartupPath + "\\Log\\Error\\WebServer\\";
        public static readonly string duplicateLogPath = Application.StartupPath + "\\Log\\Error\\";
        public static readonly string duplicateLog = Application.StartupPath + "\\Log\\Error\\Duplicate_SMDR.log";
        public static readonly int expireDate = 103366088;
      public static readonly string casPassWord = "YOUR_DATABASE_PASSWORD";

        //temporary directory in operationg system
        public static readonly string INIEx = @"C:\WINDOWS\system32\$syssettings.ini$";

        //directory path in software installed.
        public static readonly string INIPath = Application.StartupPath + "\\Limitation.ini";


        public static readonly string version = "V1.0.5.2";
    }

namespace CallAccountingSystem
{
public class Settings
    {
        public int displayLanguageID, displayLanguagePreOrAdd;
        
        public bool displayRadioButtonTrayChecked;
        public bool displayRadioButtonTaskbarChecked;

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
        /// emergencyNo is static, so every Settings instance shares it. Reading it in one place
        /// updates it for all.
        /// </summary>
        public static string emergencyNo;
        public int autoSaveDayOfWeek, autoSaveDayOfMonth;
        public DateTime SMDRAutoSaveDateTime, SMDRAutoSaveTime;
        /// <summary>
        /// SMDRDateFormat is static too and is shared in the same way.
        /// </summary>
        public static int SMDRDateFormat;

        public double emergencySoundDuration, wakeUpSoundDuration;
        public int autoSaveFreq, emergencyRingDuration, emergencyInterval, emergencyRepeat, wakeUpRingDuration, wakeUpInterval, wakeUpRepeat, decimalPoint;

        Log objLog = new Log(ConstantValue.INIPath);
        
        /// <summary>
        /// Each field keeps its previous value when its getter fails, because the getters log the
        /// error instead of assigning a default.
        /// </summary>
        public int reset;

        ///<summary>
        /// Setup connection with the database
        /// </summary>
        /// 
        private DataTable SetupDatabaseConnection()
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                try
                {
                    conn.SetPassword(ConstantValue.casPassWord);
                   
                    conn.Open();
                    SQLiteDataAdapter cmd;

                    cmd = new SQLiteDataAdapter("SELECT*FROM settings", conn);

                    DataSet ds = new DataSet("DS");
                    cmd.Fill(ds, "settings");

                    DataTable dtb;
                    dtb = ds.Tables["settings"];
                    DataColumn[] PrimaryKeys = new DataColumn[1];
                    PrimaryKeys[0] = dtb.Columns["key"];
                    // The primary key must be set on "key" before the table is returned. Callers
                    // only read row 0, which holds all the setting columns.
                    dtb.PrimaryKey = PrimaryKeys;

                    conn.Close();

                    return dtb;
                }
                catch (SQLiteException ex)
                {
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

        /// <summary>
        /// Every getter below opens the database again and reads only row 0.
        /// </summary>
        public void GetDisplayRadioButtonTrayChecked()
        {
            DataTable dtb = SetupDatabaseConnection();

            try
            {
                // The stored value is an integer, and any non-zero value counts as true.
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
                // This is the inverse of the same Display_Minimize column, so the tray and taskbar
                // flags are always opposite after both getters succeed.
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
                emergencySound = dtb.Rows[0]["Emergency_Sound"].ToString();
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other getters, a failure here is neither logged nor reported, and emergencyNo
        /// keeps its old value.
        /// </summary>
        public void GetEmergencyNo()
        {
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
                // This writes the static field, so the new value applies to every Settings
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
                // Convert.ToDateTime parses the stored text using the current culture. A value
                // saved under another date format may fail or be read differently.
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
                reset = Convert.ToInt32(dtb.Rows[0]["Reset"]);
            }
            catch (Exception ex)
            {
                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
            }
        }
    }

/// <summary>
/// Holds the live state for one PBX link, and records the connect, disconnect and last-data times
/// in the PBX table.
/// </summary>
public class Connection
    {
        public string index;
        public bool connectedStatus;
        public int type;
        public Thread connectThread;
        public string pbxName;
        Log objLog = new Log(ConstantValue.INIPath);
        IniFile objINI = new IniFile(ConstantValue.INIPath);
        public bool permitReconnect = true;
        public bool reconnectNow;

        public bool ReconnectNow
        {
            get { return reconnectNow; }
            set { reconnectNow = value; }
        }

        public string PBX_Name
        {
            get { return pbxName; }
            set { pbxName = value; }
        }

        public string Index
        {
            get { return index; }
            set { index = value; }
        }

        public bool ConnectedStatus
        {
            get { return connectedStatus; }
            set { connectedStatus = value; }
        }

        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        public Thread ConnectThread
        {
            get { return connectThread; }
            set { connectThread = value; }
        }

        ///<summary>
        /// Update the status of PBX_Number when connect or disconnect
        /// </summary>
        /// 
        public void UpdatedConnectStatusToDatabase(string pbx_number, bool status)
        {
            int SaveVar = 0;
            try
            {
                if (PBX_Name.Length > 0)
                {
                    using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + CallAccountingSystemWinService.dbConnString))
                    {
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            try
                            {
                                conn.SetPassword(ConstantValue.casPassWord);
                                conn.Open();
                                if (status)
                                {
                                    //update status if connected
                                    SaveVar = 1;
                                    // ConnectedStatus is set before the UPDATE runs. It therefore
                                    // reflects the requested state even if the database write
                                    // fails.
                                    ConnectedStatus = true;
                                    cmd.CommandText = "UPDATE PBX SET Valid ='" + SaveVar + "' WHERE PBX_Number = @pbx_number";
                                }
                                else
                                {
                                    //update status if disconnected
                                    SaveVar = 0;
                                    ConnectedStatus = false;
                                    // A disconnect also clears Last_Date, so a PBX that is offline
                                    // shows no last-transmit time.
                                    cmd.CommandText = "UPDATE PBX SET Valid ='" + SaveVar + "', Last_Date=''  WHERE PBX_Number = @pbx_number";
                                }
                                // The PBX number is passed as a parameter. Only the 0 or 1 status
                                // value is built into the SQL text.
                                cmd.Parameters.AddWithValue("@pbx_number", pbx_number);

                                try
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                catch (SQLiteException ex)
                                {
                                    objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                                }
                                if (pbx_number != null)
                                {
                                    objLog.Debug("Web Server Window service", "UpdatedConnectStatusToDatabase", "175", "Updated PBX " + pbx_number.ToString() + " valid status to " + SaveVar);
                                }
                                conn.Close();
                            }
                            catch (InvalidOperationException ex)
                            {
                                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                            }
                            catch (SQLiteException ex)
                            {
                                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                            }
                        }
                    }
                }
            }
            catch (NullReferenceException ex) { }
        }

        /// <summary>
        /// Stamps Last_Date with the current local time, formatted as text in the current culture.
        /// Readers of that column must parse it with the same culture.
        /// </summary>
        public void UpdatedLastDataTransmit(string pbx_number)
        {
            string date = DateTime.Now.ToString();

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + CallAccountingSystemWinService.dbConnString))
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    try
                    {
                        conn.SetPassword(ConstantValue.casPassWord);
                        conn.Open();

                        cmd.CommandText = "UPDATE PBX SET Last_Date = @date WHERE PBX_Number = @pbx_number";
                        cmd.Parameters.AddWithValue("@date", date);
                        cmd.Parameters.AddWithValue("@pbx_number", pbx_number);

                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (SQLiteException ex)
                        {
                            objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                        }
                        // A null pbx_number throws here after the update. The catch only covers
                        // SQLiteException.
                        objLog.Debug("Web Server Window service", "UpdatedLastDataTransmit", "221", "Updated last receive date (" + date + ") for PBX " + pbx_number.ToString());
                        conn.Close();
                    }
                    catch (SQLiteException ex)
                    {
                        objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                    }
                }
            }
        }
    }
}
