/*
 * Holds the program's fixed paths and settings in ConstantValue, and in Connection the state of
 * one PBX link plus two methods that write that state to the PBX table. Each method opens its own
 * SQLite connection in a using block, sets the shared password before Open, and runs one
 * parameterized UPDATE. Database errors are logged instead of thrown.
 * UpdatedConnectStatusToDatabase sets the Valid flag of a PBX, and UpdatedLastDataTransmit stamps
 * Last_Date with the current time.
 */
using System;
using System.Xml.XPath;
using System.Data;
using System.Data.SQLite;
using System.Threading;

using System.Windows.Forms;
using System.ComponentModel;

/// <summary>
/// Every path here is built from the folder of the executable (under mono-service
/// Application.StartupPath is mono's own folder), so the files are expected to sit beside it.
/// </summary>
public static class ConstantValue
    {
        /// <summary>
        /// Trailing separators are trimmed so that the backslash appended by the paths below does
        /// not double up.
        /// </summary>
        public static readonly string startupPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        //directory path in software installed.
        public static readonly string databasePath = System.IO.Path.Combine(startupPath, "cas.db");

        public static readonly string databasePath_demo = startupPath + "\\demo_cas.db";
        public static readonly string databasePath_backup = startupPath + "\\demo_cas.db.bak";
        public static readonly string autoSavePath = startupPath;
        public static readonly string Sound = startupPath + "\\Big Alarm Tone_5 x 5.wav";
        public static readonly string debugLogPath = startupPath + "\\Log\\Debug\\";
        public static readonly string errorLogPath = startupPath + "\\Log\\Error\\WebServer\\";
        public static readonly string duplicateLogPath = startupPath + "\\Log\\Error\\";
        public static readonly string duplicateLog = startupPath + "\\Log\\Error\\Duplicate_SMDR.log";
        public static readonly int expireDate = 103366088;
      /// <summary>
      /// Passed to SetPassword before each Open in ChargeClass and Connection.
      /// </summary>
      public static readonly string casPassWord = "1234";

        //temporary directory in operationg system
        public static readonly string INIEx = @"C:\WINDOWS\system32\$syssettings.ini$";

        //directory path in software installed.
        public static readonly string INIPath = startupPath + "\\Limitation.ini";


        public static readonly string version = "V1.0.5.2";

        // Serial (RS-232C) connection: the debug log's screen name, the status word the client
        // matches, and the line ends of a serial line.
        public static readonly string serviceName = "Web Server Window service";
        public static readonly string disconnectStatus = "Disconnect";
        public static readonly string delimiter = "\r\n";
        public static readonly string delimiter1 = "\r";
    }

namespace CallAccountingSystem
{

/// <summary>
/// Holds the state of one PBX link: its index, name, type, the thread serving it and the flags used
/// for reconnecting. Each value is both a public field and a property over that same field, so a
/// write through either is seen by both.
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
        /// <summary>
        /// Starts true, unlike reconnectNow, which starts false. Neither is changed in this class.
        /// </summary>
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
            // Mirrors the status as 1 or 0 for the Valid column and the debug log.
            int SaveVar = 0;
            try
            {
                // A null PBX_Name throws here and is caught by the outer catch, so no update and
                // no log happen. An empty name skips the update the same way.
                if (PBX_Name.Length > 0)
                {
                    // The data source is CallAccountingSystemWinService.dbConnString, not the
                    // ConstantValue.databasePath that ChargeClass uses.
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
                                    // ConnectedStatus changes before the UPDATE runs, so the
                                    // in-memory flag follows the request even when the UPDATE
                                    // fails.
                                    ConnectedStatus = true;
                                    cmd.CommandText = "UPDATE PBX SET Valid ='" + SaveVar + "' WHERE PBX_Number = @pbx_number";
                                }
                                else
                                {
                                    //update status if disconnected
                                    SaveVar = 0;
                                    ConnectedStatus = false;
                                    // Disconnecting also blanks Last_Date, which only
                                    // UpdatedLastDataTransmit fills again.
                                    cmd.CommandText = "UPDATE PBX SET Valid ='" + SaveVar + "', Last_Date=''  WHERE PBX_Number = @pbx_number";
                                }
                                // Only pbx_number is a parameter. The Valid value is always 0 or 1
                                // from SaveVar.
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

        public void UpdatedLastDataTransmit(string pbx_number)
        {
            // Holds the current local time in the current culture's default format, stored as text
            // in Last_Date, so its exact form depends on the machine's regional settings.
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
                            // An UPDATE that matches no PBX_Number changes nothing and raises no
                            // error, yet the debug log entry below is still written.
                            cmd.ExecuteNonQuery();
                        }
                        catch (SQLiteException ex)
                        {
                            objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                        }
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
