/*
 * Keeps rolling text logs for errors and debug traces. The constructor reads size limits, file
 * counts and the debug switch from an INI settings file. Error, Debug and DebugHeader each call
 * CheckLog on their file before appending to it, so a file past its limit becomes a numbered
 * backup and a new file is started. Debug output is written only when Valid is 1.
 */
using System;
using System.IO;

// Log Management Class
public class Log
{
    /// <summary>
    /// When the settings file is missing, the limits keep these defaults: 10 MB per file and 5
    /// files in all, with debug logging off.
    /// </summary>
    private int iErrorLogCapacity = 10;
    private int iErrorLogFilecount = 5;
    private int iDebugLogCapacity = 10;
    private int iDebugLogFilecount = 5;
    private int iDebugLogValid;

    // Log File Name Setting
    private string strLogError = "errorlog";
    private string strLogDebug = "CACallAccount(Server_WindowService)";
    private string strLogExt = ".txt";

    /// <summary>
    /// Settings are read only when the file exists. Otherwise the field defaults stand, and debug
    /// logging stays off because iDebugLogValid remains 0.
    /// </summary>
    public Log(string strSettingFile)
    {
        if (File.Exists(strSettingFile) == true)
        {
            IniFile iniFile = new IniFile(strSettingFile);
            try
            {
                iErrorLogCapacity = Int32.Parse(iniFile.IniReadValue(strLogError, "Capacity"));
                iErrorLogFilecount = Int32.Parse(iniFile.IniReadValue(strLogError, "Filecount"));

                iDebugLogValid = Int32.Parse(iniFile.IniReadValue("debuglog", "Valid"));
                iDebugLogCapacity = Int32.Parse(iniFile.IniReadValue("debuglog", "Capacity"));
                iDebugLogFilecount = Int32.Parse(iniFile.IniReadValue("debuglog", "Filecount"));
            }
            catch (FormatException e)
            {
                // A non-numeric value resets all five settings, including any already parsed, so a
                // partly bad file behaves like a missing one.
                iErrorLogCapacity = 10;
                iErrorLogFilecount = 5;

                iDebugLogValid = 0;
                iDebugLogCapacity = 10;
                iDebugLogFilecount = 5;
            }
        }
    }

    // File Size Change
    public void CheckLog(string strFilename, int iFilecount, int iCapacity)
    {
        // This is the highest backup suffix kept. With iFilecount 5 the backups are 1 to 4, which
        // with the live file makes five files in all.
        int FileCountEx = iFilecount - 1;

        if (File.Exists(strFilename + strLogExt) == false)
            return;

        FileInfo fileInfo = new FileInfo(strFilename + strLogExt);
        // The limit is in megabytes: a Capacity of 10 rotates the file once it reaches 10485760
        // bytes.
        if (fileInfo.Length >= (iCapacity * 1024 * 1024))
        {
            FileInfo file = new FileInfo(strFilename + (FileCountEx).ToString() + strLogExt);
            if (file.Exists == true)
                file.Delete();

            // Backups are shifted from the highest number down, so each MoveTo lands on a name
            // that has just been vacated. With FileCountEx 4 it moves 3 to 4, 2 to 3, then 1 to 2.
            for (int iIndex = (FileCountEx - 1); iIndex > 0; --iIndex)
            {
                file = new FileInfo(strFilename + iIndex.ToString() + strLogExt);
                if (file.Exists == true)
                    file.MoveTo(strFilename + (iIndex + 1).ToString() + strLogExt);
            }

            // The live file becomes backup 1. The caller then opens the base name in append mode,
            // which creates a new empty file.
            fileInfo.MoveTo(strFilename + "1" + strLogExt);

            // Removes numbered files from iFilecount up to 98, so lowering Filecount in the
            // settings trims the surplus backups at the next rotation.
            for (int i = iFilecount; i < 99; ++i)
            {
                file = new FileInfo(strFilename + i + strLogExt);
                if (file.Exists == true)
                {
                    file.Delete();
                }
            }
        }
    }

    /// <summary>
    /// Appends a multi-line entry: a timestamp with the version header, the name, the message,
    /// strLine as given, then blank lines as a separator. Every exception is caught, so a failed
    /// write never reaches the caller.
    /// </summary>
    public void Error(string strName, string strLine, string strError)
    {
        try
        {
            //Log Folder Exists Check
            if (Directory.Exists(ConstantValue.errorLogPath) == false)
            {
                try
                {
                    //Create Log Folder
                    Directory.CreateDirectory(ConstantValue.errorLogPath);
                }
                catch{}
            }

            // Rotation runs before the writer opens, so the file is not held open by this method
            // while it is being moved.
            CheckLog(ConstantValue.errorLogPath + strLogError, iErrorLogFilecount, iErrorLogCapacity);

            string strHeader;
            strHeader = ConstantValue.version;

            StreamWriter streamWriter = new StreamWriter((ConstantValue.errorLogPath + strLogError + strLogExt), true);
            
            string strTime = System.DateTime.Now.ToString();
            string strLog = "";

            // Error Log Contents Setting
            strLog = strTime + ": " + "[CA Call Account Web Server]" + "[" + strHeader + "]";
            streamWriter.WriteLine(strLog);

            strLog = "Error  : " + strName;
            streamWriter.WriteLine(strLog);

            strLog = "Message: " + strError;
            streamWriter.WriteLine(strLog);

            strLog = strLine;
            streamWriter.WriteLine(strLog);

            strLog = "\r\n";
            streamWriter.WriteLine(strLog);

            streamWriter.Flush();
            streamWriter.Close();
        }
        catch (Exception e) { }
    }

    /// <summary>
    /// Writes one line per call, in the form "time: [Screen: Main][Load][Line: 42] - text", and
    /// only when Valid is 1.
    /// </summary>
    public void Debug(string screen, string strMethod, string line, string strError)
    {
        if (iDebugLogValid == 1)
        {
            // Unlike in Error, folder creation here sits outside the try, so an exception from
            // CreateDirectory reaches the caller.
            if (Directory.Exists(ConstantValue.debugLogPath) == false)
            {
                    //Create Log Folder
                    Directory.CreateDirectory(ConstantValue.debugLogPath);
            }

            try
            {
                CheckLog(ConstantValue.debugLogPath + strLogDebug, iDebugLogFilecount, iDebugLogCapacity);

                StreamWriter streamWriter = new StreamWriter((ConstantValue.debugLogPath + strLogDebug + strLogExt), true);

                String strTime = System.DateTime.Now.ToString();
                String strLog = "";

                // Debug Log Contents Setting
                strLog = strTime + ": " + "[Screen: " + screen + "][" + strMethod + "][Line: " + line + "] - " + strError;
                streamWriter.WriteLine(strLog);

                streamWriter.Flush();
                streamWriter.Close();
            }
            catch (Exception e) { }
        }
    }

    /// <summary>
    /// Writes one line with the product label and ConstantValue.version, without a timestamp, and
    /// only when debug logging is on. It rotates the file first, the same way Debug does.
    /// </summary>
    public void DebugHeader()
    {
        if (iDebugLogValid == 1)
        {
            try
            {
                if (Directory.Exists(ConstantValue.debugLogPath) == false)
                {
                    Directory.CreateDirectory(ConstantValue.debugLogPath);
                }

                CheckLog(ConstantValue.debugLogPath + strLogDebug, iDebugLogFilecount, iDebugLogCapacity);

                StreamWriter streamWriter = new StreamWriter((ConstantValue.debugLogPath + strLogDebug + strLogExt), true);

                string strTime = System.DateTime.Now.ToString();
                string strLog = "";
                strLog = "CA Call Account Server GUI" + " [" + ConstantValue.version + "]";
                streamWriter.WriteLine(strLog);

                streamWriter.Flush();
                streamWriter.Close();
            }
            catch (Exception e) { }
        }
    }
}
